using System;
using System.Collections.Generic;

namespace Utility.FSM
{
   /// <summary>
   /// Hooks a state's script object may implement. Each has an empty default, so a script
   /// implements only the ones it needs.
   /// </summary>
   public interface IStateScript
   {
      void OnEnter(object arg) { }
      void OnExit() { }
      void OnUpdate(object arg) { }
   }

   /// <summary>
   /// A state of a hierarchical machine: a name, a script object (its hooks run if it is an
   /// IStateScript), child states with an optional default child, and signal handlers.
   /// </summary>
   public class FSMState
   {
      private readonly Dictionary<Enum, Func<object, FSMState>> _handlers = new Dictionary<Enum, Func<object, FSMState>>();

      public FSMState(string name, object script = null)
      {
         Name = name;
         Script = script;
      }

      public string Name { get; }
      public object Script { get; }
      public FSMState Parent { get; private set; }
      /// <summary>Entered right after this state; without one, this state stays the leaf.</summary>
      public FSMState DefaultChild { get; private set; }

      /// <summary>Adds child under this state and returns it.</summary>
      public FSMState AddChild(FSMState child, bool isDefault = false)
      {
         child.Parent = this;
         if (isDefault) DefaultChild = child;
         return child;
      }

      /// <summary>On signal, go to target (target itself is exited and entered again if it is active).</summary>
      public FSMState On(Enum signal, FSMState target) => On(signal, _ => target);

      /// <summary>
      /// On signal, call handler with the signal's arg; it returns the state to go to, or null to
      /// stay. A signal the leaf has no handler for goes to its parent, and so on up.
      /// </summary>
      public FSMState On(Enum signal, Func<object, FSMState> handler)
      {
         _handlers[signal] = handler;
         return this;
      }

      internal bool TryGetHandler(Enum signal, out Func<object, FSMState> handler) => _handlers.TryGetValue(signal, out handler);

      public override string ToString() => Name;
   }
}
