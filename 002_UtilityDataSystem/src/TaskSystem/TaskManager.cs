using System;
using System.Collections.Generic;
using UnityEngine;

namespace Utility.TaskSystem
{
   public class TaskContext
   {
      public TaskContext(Task task)
      {
         Task = task;
      }

      public Task Task { get; }
   }

   public class TaskEvent
   {
      private readonly List<Action<TaskContext>> _listeners = new List<Action<TaskContext>>();

      public void AddListener(Action<TaskContext> listener) => _listeners.Add(listener);

      internal void Invoke(TaskContext context)
      {
         foreach (var listener in _listeners.ToArray()) listener(context);
      }
   }

   /// <summary>A piece of work that TaskManager advances once per frame until it is done.</summary>
   public abstract class Task
   {
      /// <summary>Raised once, on the frame the task completes.</summary>
      public TaskEvent E_OnDone { get; } = new TaskEvent();

      public bool IsDone { get; private set; }

      /// <summary>Advances the task by one frame; true once it is done.</summary>
      protected abstract bool Tick();

      internal bool Step()
      {
         if (!IsDone && Tick())
         {
            IsDone = true;
            E_OnDone.Invoke(new TaskContext(this));
         }
         return IsDone;
      }
   }

   public static class UnityTasks
   {
      /// <summary>Done once this many seconds of frame time (Time.deltaTime) have passed.</summary>
      public static Task WaitSeconds(float seconds) => new WaitSecondsTask(seconds);

      private class WaitSecondsTask : Task
      {
         private float _left;

         public WaitSecondsTask(float seconds)
         {
            _left = seconds;
         }

         protected override bool Tick()
         {
            _left -= Time.deltaTime;
            return _left <= 0;
         }
      }
   }

   /// <summary>Runs added tasks from its Update, once per frame.</summary>
   public class TaskManager : SingletonBehaviour<TaskManager>
   {
      private readonly List<Task> _tasks = new List<Task>();

      public static T Add<T>(T task) where T : Task
      {
         Inst._tasks.Add(task);
         return task;
      }

      private void Update()
      {
         // Tasks added by a callback start on the next frame.
         foreach (var task in _tasks.ToArray())
            if (task.Step()) _tasks.Remove(task);
      }
   }
}
