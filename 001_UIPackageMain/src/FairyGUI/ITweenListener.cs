/*
 * Receives a tweener's start, update and completion callbacks, each passed the tweener itself.
 */
namespace FairyGUI
{
	public interface ITweenListener
	{
		void OnTweenStart(GTweener tweener);
		void OnTweenUpdate(GTweener tweener);
		void OnTweenComplete(GTweener tweener);
	}
}
