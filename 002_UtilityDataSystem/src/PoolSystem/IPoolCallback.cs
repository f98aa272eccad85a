namespace Utility.PoolSystem
{
   /// <summary>
   /// Called by a pool when it hands an object out (OnSpawn) and when it takes it back (OnDespawn).
   /// </summary>
   public interface IPoolCallback
   {
      void OnSpawn();
      void OnDespawn();
   }

   /// <summary>
   /// Also called once when the pool creates the instance (OnCreate) and when it destroys it
   /// (OnDestroy).
   /// </summary>
   public interface IPoolCallbackFull : IPoolCallback
   {
      void OnCreate();
      void OnDestroy();
   }
}
