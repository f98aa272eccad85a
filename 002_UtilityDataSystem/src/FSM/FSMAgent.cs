using System;
using System.Collections.Generic;
using UnityEngine;

namespace Utility.FSM
{
   /// <summary>What an FSMAgent writes to the log.</summary>
   [Flags]
   public enum AgentLogFlag { None = 0, Signal = 1, State = 2, All = Signal | State }

   /// <summary>
   /// Runs a tree of FSMStates. Signals sent while the agent is busy (entering, exiting, updating
   /// or handling a signal) are queued and handled in order once the current work is done.
   /// </summary>
   public class FSMAgent
   {
      private readonly Queue<(Enum signal, object arg)> _queue = new Queue<(Enum, object)>();
      private bool _busy;

      public FSMAgent(FSMState root, string name = null)
      {
         Root = root;
         Name = name ?? root.Name;
      }

      public string Name { get; }
      public FSMState Root { get; }
      public AgentLogFlag LogFlag { get; set; }
      /// <summary>The current leaf state; null while the machine is not entered.</summary>
      public FSMState State { get; private set; }
      public bool IsRunning => State != null;

      /// <summary>Enters the root and its default children, each getting arg. A running machine is exited first.</summary>
      public void EnterFSM(object arg = null)
      {
         if (IsRunning) ExitFSM();
         Run(() => EnterDown(null, Root, arg));
      }

      /// <summary>Exits every active state, leaf first.</summary>
      public void ExitFSM() => Run(() => ExitUpTo(null));

      /// <summary>Updates the active states, root first.</summary>
      public void Update(object arg = null)
      {
         Run(() =>
         {
            var chain = new List<FSMState>();
            for (var s = State; s != null; s = s.Parent) chain.Insert(0, s);
            foreach (var s in chain)
               if (IsActive(s)) (s.Script as IStateScript)?.OnUpdate(arg);
         });
      }

      public void SendSignal(Enum signal, object arg = null)
      {
         if (_busy) _queue.Enqueue((signal, arg));
         else Run(() => Handle(signal, arg));
      }

      public bool IsActive(FSMState state)
      {
         for (var s = State; s != null; s = s.Parent)
            if (s == state) return true;
         return false;
      }

      private void Run(Action work)
      {
         if (_busy)
         {
            work();
            return;
         }
         _busy = true;
         try
         {
            work();
            while (_queue.Count > 0)
            {
               var (signal, arg) = _queue.Dequeue();
               Handle(signal, arg);
            }
         }
         finally
         {
            _busy = false;
         }
      }

      private void Handle(Enum signal, object arg)
      {
         for (var s = State; s != null; s = s.Parent)
         {
            if (!s.TryGetHandler(signal, out var handler)) continue;
            Log(AgentLogFlag.Signal, $"{signal} handled by {s}");
            var target = handler(arg);
            if (target != null && IsRunning) GoTo(target, arg);
            return;
         }
         Log(AgentLogFlag.Signal, $"{signal} not handled in {State?.ToString() ?? "(not entered)"}");
      }

      /// <summary>Exits up to the deepest active proper ancestor of target, then enters down to target.</summary>
      private void GoTo(FSMState target, object arg)
      {
         var keep = target.Parent;
         while (keep != null && !IsActive(keep)) keep = keep.Parent;
         ExitUpTo(keep);
         EnterDown(keep, target, arg);
      }

      private void ExitUpTo(FSMState keep)
      {
         while (State != null && State != keep)
         {
            Log(AgentLogFlag.State, $"exit {State}");
            (State.Script as IStateScript)?.OnExit();
            State = State.Parent;
         }
      }

      /// <summary>Enters the states below from down to target, then target's default children.</summary>
      private void EnterDown(FSMState from, FSMState target, object arg)
      {
         var path = new List<FSMState>();
         for (var s = target; s != null && s != from; s = s.Parent) path.Insert(0, s);
         for (var s = target.DefaultChild; s != null; s = s.DefaultChild) path.Add(s);
         foreach (var s in path)
         {
            State = s;
            Log(AgentLogFlag.State, $"enter {s}");
            (s.Script as IStateScript)?.OnEnter(arg);
         }
      }

      private void Log(AgentLogFlag flag, string message)
      {
         if ((LogFlag & flag) != 0) Debug.Log($"[FSM {Name}] {message}");
      }
   }
}
