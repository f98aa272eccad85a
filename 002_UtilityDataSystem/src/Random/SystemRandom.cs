using System;
using System.Collections.Generic;
using System.Linq;

namespace Utility.Random
{
   /// <summary>A source of uniform floats in [0, 1).</summary>
   public interface IRandom
   {
      float GetFloat();
   }

   /// <summary>The game's random numbers, on System.Random.</summary>
   public class SystemRandom : IRandom
   {
      public static SystemRandom Inst { get; } = new SystemRandom();

      private readonly System.Random _random = new System.Random();

      public float GetFloat() => (float)_random.NextDouble();

      /// <summary>True with probability p.</summary>
      public bool GetBool(double p) => _random.NextDouble() < p;

      /// <summary>An int from min to max, both included.</summary>
      public int GetInt(int min, int max) => _random.Next(min, max + 1);

      /// <summary>+1 with probability pPositive, else -1.</summary>
      public int GetSign(double pPositive) => GetBool(pPositive) ? 1 : -1;

      /// <summary>A uniformly chosen item; default when there is none.</summary>
      public T GetElement<T>(IEnumerable<T> items)
      {
         var list = items as IList<T> ?? items.ToList();
         return list.Count == 0 ? default : list[_random.Next(list.Count)];
      }

      /// <summary>
      /// An item chosen with probability weight / total weight. Items weighing 0 or less are never
      /// chosen; default when nothing weighs more than 0.
      /// </summary>
      public T GetWeightedElement<T>(IEnumerable<T> items, Func<T, float> weight)
      {
         var weighted = items.Select(item => (item, weight: weight(item))).Where(p => p.weight > 0).ToList();
         double pick = _random.NextDouble() * weighted.Sum(p => (double)p.weight);
         foreach (var p in weighted)
         {
            pick -= p.weight;
            if (pick < 0) return p.item;
         }
         return weighted.Count > 0 ? weighted[weighted.Count - 1].item : default;
      }

      /// <summary>Fisher-Yates, in place.</summary>
      public void Shuffle<T>(IList<T> list)
      {
         for (int i = list.Count - 1; i > 0; i--)
         {
            int j = _random.Next(i + 1);
            (list[i], list[j]) = (list[j], list[i]);
         }
      }

      /// <summary>
      /// A float whose likelihood peaks at weight and falls linearly to nothing at weight - range
      /// and weight + range (a triangular distribution); it may leave [0, 1].
      /// </summary>
      public float LinearWeightedFloat(float weight, float range)
      {
         return weight + (float)(_random.NextDouble() - _random.NextDouble()) * range;
      }
   }

   /// <summary>The engine's generator (UnityEngine.Random), for presentation such as hit positions.</summary>
   public class UnityRandom : IRandom
   {
      public static UnityRandom Inst { get; } = new UnityRandom();

      public float GetFloat() => UnityEngine.Random.value;
   }
}
