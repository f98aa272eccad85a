/*
 * Tests three utilities: grid rotation of coordinates and tile passability, the nested state
 * machine's enter and exit order and its signal queue, and the object pool with its references and
 * timed despawn. UtilityTests does not derive from GameTest and joins no collection.
 * UtilityPoolTests runs in the "Engine" collection and resets EngineHost in its constructor, so
 * each test, which xUnit runs on a new instance, starts from a fresh engine. PoolProbe counts the
 * pool's callbacks so the tests can check how often an object was created, spawned and despawned.
 */
using System.Collections.Generic;
using TerrainSystem;
using UnityEngine;
using Utility.FSM;
using Utility.Math;
using Utility.PoolSystem;
using Xunit;

namespace Game.Tests
{
    public class UtilityTests
    {
        [Fact]
        public void Rotation4_TurnsCoordinatesAndPassability()
        {
            var origin = new Vector2Int(5, 5);
            // Right is a quarter turn clockwise seen from above: local forward (+y) becomes +x.
            Assert.Equal(new Vector2Int(6, 5), CoordUtility.LocalToWorldCoord(new Vector2Int(0, 1), origin, Rotation4.Right));
            // The values 0 to 3 cast to Rotation4. Local (2, -1) has unequal, non-zero parts, so a
            // wrongly swapped or negated axis would break the round trip.
            for (int i = 0; i < 4; i++)
            {
                var local = new Vector2Int(2, -1);
                var world = CoordUtility.LocalToWorldCoord(local, origin, (Rotation4)i);
                Assert.Equal(local, CoordUtility.WorldToLocalCoord(world, origin, (Rotation4)i));
            }

            // A tile left only forward and entered only from behind, turned right: now left toward
            // +x, still not toward +y.
            var p = TilePassability.Blocked;
            p.SetCanExit(Rotation4.Forward, true);
            p.SetCanEnter(Rotation4.Backward, true);
            var turned = p.Rotate(Rotation4.Right);
            var at = new Vector2Int(0, 0);
            Assert.True(turned.CanExit(at, new Vector2Int(1, 0)));
            Assert.False(turned.CanExit(at, new Vector2Int(0, 1)));
            // Rotations add: the entry side Backward, turned by Right, is Backward + Right.
            Assert.True(turned.CanEnter(Rotation4.Backward + Rotation4.Right));
            Assert.False(turned.CanEnter(Rotation4.Backward));
        }

        enum Sig { ToB, Back }

        /// <summary>
        /// Appends "+Name" on enter and "-Name" on exit. Entering runs before the "+" entry, so a
        /// signal it sends is sent while the state is only partly entered.
        /// </summary>
        class Script : IStateScript
        {
            public string Name;
            public List<string> Log;
            public System.Action Entering;
            public void OnEnter(object arg)
            {
                Entering?.Invoke();
                Log.Add("+" + Name);
            }
            public void OnExit() => Log.Add("-" + Name);
        }

        [Fact]
        public void FSM_NestedEnterExitOrder_AndSignalsSentWhileBusyAreQueued()
        {
            var log = new List<string>();
            // Every state's script writes to the same log, so the log shows the order across
            // states.
            FSMState State(string name) => new FSMState(name, new Script { Name = name, Log = log });
            var root = new FSMState("root");
            // A default child is entered automatically whenever its parent is entered.
            var a = root.AddChild(State("A"), isDefault: true);
            var a1 = a.AddChild(State("A1"), isDefault: true);
            var a2 = a.AddChild(State("A2"));
            var b = root.AddChild(State("B"));
            a.On(Sig.ToB, b);
            // B's Back leads to A2, a child of A, so A is entered again on the way.
            b.On(Sig.Back, a2);
            var agent = new FSMAgent(root);
            // B sends a signal while it is being entered; it must wait until B is fully entered.
            ((Script)b.Script).Entering = () => agent.SendSignal(Sig.Back);

            // Parents are entered before their default children.
            agent.EnterFSM();
            Assert.Equal(new[] { "+A", "+A1" }, log);

            log.Clear();
            agent.SendSignal(Sig.ToB); // A1 has no handler: its parent A takes it
            // A1 and then A exit, and B is entered. Only then does the queued Back run: B exits, A
            // is entered, and then A2 rather than the default A1.
            Assert.Equal(new[] { "-A1", "-A", "+B", "-B", "+A", "+A2" }, log);
            Assert.Same(a2.Script, agent.State.Script);

            log.Clear();
            // Exit runs from the innermost state outward and leaves no current state.
            agent.ExitFSM();
            Assert.Equal(new[] { "-A2", "-A" }, log);
            Assert.Null(agent.State);
        }
    }

    public class PoolProbe : MonoBehaviour, IPoolCallbackFull
    {
        /// <summary>
        /// Counters incremented by the pool callbacks.
        /// </summary>
        public int created, spawned, despawned;
        void IPoolCallbackFull.OnCreate() => created++;
        void IPoolCallbackFull.OnDestroy() { }
        void IPoolCallback.OnSpawn() => spawned++;
        void IPoolCallback.OnDespawn() => despawned++;
    }

    [Collection("Engine")]
    public class UtilityPoolTests
    {
        public UtilityPoolTests() => EngineHost.Reset();

        /// <summary>
        /// The prefab is kept inactive; the spawned object is still active, so activation comes
        /// from the pool.
        /// </summary>
        static GameObject Prefab()
        {
            var prefab = new GameObject("prefab");
            prefab.AddComponent<PoolProbe>();
            prefab.SetActive(false);
            return prefab;
        }

        [Fact]
        public void Despawn_EndsTheRef_AndRespawnReusesTheObjectUnderANewRef()
        {
            var prefab = Prefab();
            var first = PoolManager.Spawn(prefab).GetComponent<PoolProbe>();
            var probe = first.Component;
            Assert.True(first.IsValid);
            Assert.True(probe.gameObject.activeSelf);

            // After Despawn the old reference is invalid, compares equal to null and gives no
            // component, and the object is deactivated.
            first.Despawn();
            Assert.False(first.IsValid);
            Assert.True(first == null);
            Assert.Null(first.Component);
            Assert.False(probe.gameObject.activeSelf);

            UPRef<PoolProbe> second = PoolManager.Spawn(prefab);
            // The same object is reused, under a reference that is not equal to the old one; the
            // set therefore holds two entries.
            Assert.Same(probe, second.Component);
            Assert.False(first.IsValid);
            Assert.NotEqual(first, second);
            Assert.Equal(2, new HashSet<UPRef<PoolProbe>> { first, second, second }.Count);
            // One creation, two spawns, one despawn.
            Assert.Equal((1, 2, 1), (probe.created, probe.spawned, probe.despawned));
        }

        [Fact]
        public void TimedDespawn_FollowsTheFrameClock()
        {
            var r = PoolManager.Spawn(Prefab());
            TimedObjectsManager.Inst.TimedDespawn(r, 0.5f);
            // The 0.5 s timer has not run out after 25 frames but has after 35, so one frame
            // advances the clock by at least about 0.0143 s (0.5 / 35) and by less than about 0.02
            // s (0.5 / 25).
            EngineHost.RunFrames(25);
            Assert.True(r.IsValid);
            EngineHost.RunFrames(10);
            Assert.False(r.IsValid);
        }
    }
}
