using UnityEngine;

namespace FairyGUI
{
	/// <summary>
	/// This is a interface for event dispatcher, including add/remove/dispatch event listener.
	/// </summary>
	public interface IEventDispatcher
	{
		/// <summary>
		/// Each callback type has its own overload, so add and remove calls must use the matching
		/// one.
		/// </summary>
		void AddEventListener(string strType, EventCallback0 callback);

		void AddEventListener(string strType, EventCallback1 callback);

		void RemoveEventListener(string strType, EventCallback0 callback);

		void RemoveEventListener(string strType, EventCallback1 callback);

		bool DispatchEvent(EventContext context);
	}
}
