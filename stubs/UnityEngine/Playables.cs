// Stand-in for Unity's Playables API (UnityEngine.Playables, UnityEngine.Animations) with a time model and no
// poses: PlayableGraph.Evaluate(dt) walks from the outputs through the connected inputs, advances the time of
// each playable, marks it done once its time reaches its duration, and calls PrepareFrame on script behaviours.
// Inputs and weights are kept. PlayableDirector is plain state.
using System;
using System.Collections.Generic;
using UnityEngine.Playables;

namespace UnityEngine.Playables
{
    public enum DirectorUpdateMode { DSPClock = 0, GameTime = 1, UnscaledGameTime = 2, Manual = 3 }

    public enum PlayState { Paused = 0, Playing = 1 }

    internal sealed class GraphData
    {
        internal bool destroyed;
        internal readonly List<OutputNode> outputs = new List<OutputNode>();
        internal ulong frameId;
    }

    internal sealed class PlayableNode
    {
        internal GraphData graph;
        internal readonly List<PlayableNode> inputs = new List<PlayableNode>();
        internal readonly List<float> weights = new List<float>();
        internal double time, duration = double.MaxValue;
        internal bool done;
        internal IPlayableBehaviour behaviour;

        internal bool Valid => !graph.destroyed;

        internal void EnsureInputs(int count)
        {
            while (inputs.Count < count) { inputs.Add(null); weights.Add(0f); }
        }
    }

    internal sealed class OutputNode
    {
        internal GraphData graph;
        internal PlayableNode source;
    }

    public struct PlayableHandle
    {
        internal PlayableNode node;
        internal PlayableHandle(PlayableNode n) => node = n;
        public bool IsValid() => node != null && node.Valid;
    }

    public struct PlayableOutputHandle
    {
        internal OutputNode node;
        internal PlayableOutputHandle(OutputNode n) => node = n;
        public bool IsValid() => node != null && !node.graph.destroyed;
    }

    public interface IPlayable
    {
        PlayableHandle GetHandle();
    }

    public interface IPlayableOutput
    {
        PlayableOutputHandle GetHandle();
    }

    public struct FrameData
    {
        public ulong frameId { get; internal set; }
        public float deltaTime { get; internal set; }
        public float weight { get; internal set; }
        public float effectiveWeight { get; internal set; }
    }

    public interface IPlayableBehaviour
    {
        void PrepareFrame(Playable playable, FrameData info);
    }

    /// <summary>
    /// Only PrepareFrame exists and is called in this stub. Unity's PlayableBehaviour also has
    /// OnGraphStart, OnBehaviourPlay, ProcessFrame and other callbacks, which Unity calls during
    /// evaluation.
    /// </summary>
    public abstract class PlayableBehaviour : IPlayableBehaviour
    {
        public virtual void PrepareFrame(Playable playable, FrameData info) { }
    }

    public struct Playable : IPlayable, IEquatable<Playable>
    {
        private readonly PlayableHandle m_Handle;
        internal Playable(PlayableHandle handle) => m_Handle = handle;
        internal Playable(PlayableNode node) => m_Handle = new PlayableHandle(node);

        public static Playable Null => default;
        public PlayableHandle GetHandle() => m_Handle;

        public bool Equals(Playable other) => m_Handle.node == other.m_Handle.node;
        public override bool Equals(object o) => o is Playable p && Equals(p);
        public override int GetHashCode() => m_Handle.node?.GetHashCode() ?? 0;
    }

    public struct ScriptPlayable<T> : IPlayable where T : class, IPlayableBehaviour, new()
    {
        private readonly PlayableHandle m_Handle;
        internal ScriptPlayable(PlayableHandle handle) => m_Handle = handle;

        public PlayableHandle GetHandle() => m_Handle;

        public static ScriptPlayable<T> Create(PlayableGraph graph, int inputCount = 0) => Create(graph, new T(), inputCount);

        public static ScriptPlayable<T> Create(PlayableGraph graph, T template, int inputCount)
        {
            var node = graph.AddNode(inputCount);
            node.behaviour = template ?? new T();
            return new ScriptPlayable<T>(new PlayableHandle(node));
        }

        public T GetBehaviour() => m_Handle.node?.behaviour as T;
    }

    public struct PlayableOutput : IPlayableOutput
    {
        private readonly PlayableOutputHandle m_Handle;
        internal PlayableOutput(PlayableOutputHandle handle) => m_Handle = handle;
        public PlayableOutputHandle GetHandle() => m_Handle;
    }

    public struct PlayableGraph
    {
        internal GraphData m_Data;

        /// <summary>
        /// The name is ignored in this stub, whereas Unity gives the graph that name.
        /// </summary>
        public static PlayableGraph Create(string name) => new PlayableGraph { m_Data = new GraphData() };

        public bool IsValid() => m_Data != null && !m_Data.destroyed;

        // The game evaluates its graphs itself (DirectorUpdateMode.Manual): there is nothing to start or schedule.
        public void Play() { }
        /// <summary>
        /// The value is ignored in this stub, whereas Unity stores it and uses it to drive the
        /// graph's time once the graph plays.
        /// </summary>
        public void SetTimeUpdateMode(DirectorUpdateMode value) { }

        // Also called from a finalizer: never throws, a second call does nothing.
        public void Destroy()
        {
            if (m_Data == null || m_Data.destroyed) return;
            m_Data.destroyed = true;
        }

        public void Evaluate(float deltaTime)
        {
            if (!IsValid()) return;
            m_Data.frameId++;
            var visited = new HashSet<PlayableNode>();
            foreach (var output in m_Data.outputs.ToArray())
                if (output.source != null) Visit(output.source, deltaTime, 1f, visited);
        }

        private void Visit(PlayableNode node, float dt, float weight, HashSet<PlayableNode> visited)
        {
            if (!node.Valid || !visited.Add(node)) return;
            // Every reachable playable advances by the full delta here, with no play state or
            // speed. In Unity a paused playable keeps its time, and a playing one advances by the
            // delta times its speed.
            node.time += dt;
            if (node.time >= node.duration) node.done = true;
            node.behaviour?.PrepareFrame(new Playable(node),
                new FrameData { frameId = m_Data.frameId, deltaTime = dt, weight = weight, effectiveWeight = weight });
            for (var i = 0; i < node.inputs.Count; i++)
                if (node.inputs[i] != null) Visit(node.inputs[i], dt, weight * node.weights[i], visited);
        }

        internal PlayableNode AddNode(int inputCount)
        {
            if (!IsValid()) throw new InvalidOperationException("The PlayableGraph is invalid.");
            var node = new PlayableNode { graph = m_Data };
            node.EnsureInputs(inputCount);
            return node;
        }

        internal OutputNode AddOutput()
        {
            if (!IsValid()) throw new InvalidOperationException("The PlayableGraph is invalid.");
            var output = new OutputNode { graph = m_Data };
            m_Data.outputs.Add(output);
            return output;
        }
    }

    // Operations on an invalid handle do nothing and read as defaults.
    public static class PlayableExtensions
    {
        private static PlayableNode Node<U>(U p) where U : struct, IPlayable
        {
            var node = p.GetHandle().node;
            return node != null && node.Valid ? node : null;
        }

        public static bool IsNull<U>(this U playable) where U : struct, IPlayable => playable.GetHandle().node == null;
        public static bool IsValid<U>(this U playable) where U : struct, IPlayable => playable.GetHandle().IsValid();

        public static double GetTime<U>(this U playable) where U : struct, IPlayable => Node(playable)?.time ?? 0;
        public static void SetTime<U>(this U playable, double value) where U : struct, IPlayable { var n = Node(playable); if (n != null) n.time = value; }
        public static double GetDuration<U>(this U playable) where U : struct, IPlayable => Node(playable)?.duration ?? 0;
        public static void SetDuration<U>(this U playable, double value) where U : struct, IPlayable { var n = Node(playable); if (n != null) n.duration = value; }
        public static bool IsDone<U>(this U playable) where U : struct, IPlayable => Node(playable)?.done ?? false;
        public static void SetDone<U>(this U playable, bool value) where U : struct, IPlayable { var n = Node(playable); if (n != null) n.done = value; }

        public static int GetInputCount<U>(this U playable) where U : struct, IPlayable => Node(playable)?.inputs.Count ?? 0;
        public static void SetInputWeight<U>(this U playable, int inputIndex, float weight) where U : struct, IPlayable
        {
            var n = Node(playable);
            if (n != null && inputIndex >= 0 && inputIndex < n.weights.Count) n.weights[inputIndex] = weight;
        }

        public static bool ConnectInput<U, V>(this U playable, int inputIndex, V sourcePlayable, int sourceOutputIndex)
            where U : struct, IPlayable where V : struct, IPlayable => ConnectInput(playable, inputIndex, sourcePlayable, sourceOutputIndex, 0f);

        // A Null source leaves the port empty.
        public static bool ConnectInput<U, V>(this U playable, int inputIndex, V sourcePlayable, int sourceOutputIndex, float weight)
            where U : struct, IPlayable where V : struct, IPlayable
        {
            var n = Node(playable);
            if (n == null || inputIndex < 0) return false;
            n.EnsureInputs(inputIndex + 1);
            n.inputs[inputIndex] = Node(sourcePlayable);
            n.weights[inputIndex] = weight;
            return n.inputs[inputIndex] != null;
        }

        public static void DisconnectInput<U>(this U playable, int inputPort) where U : struct, IPlayable
        {
            var n = Node(playable);
            if (n != null && inputPort >= 0 && inputPort < n.inputs.Count) n.inputs[inputPort] = null;
        }
    }

    public static class PlayableOutputExtensions
    {
        public static void SetSourcePlayable<U, V>(this U output, V value) where U : struct, IPlayableOutput where V : struct, IPlayable
        {
            if (output.GetHandle().IsValid()) output.GetHandle().node.source = value.GetHandle().node;
        }
    }

    // Plain state: Play/Stop set the state, Stop rewinds, Evaluate applies the current time (nothing to pose).
    public class PlayableDirector : Behaviour
    {
        public bool playOnAwake { get; set; } = true;
        public double time { get; set; }
        public double duration { get; private set; }
        public PlayState state { get; private set; }

        public void Play() => state = PlayState.Playing;

        public void Stop()
        {
            state = PlayState.Paused;
            time = 0;
        }

        public void Evaluate() => time = Math.Max(0, Math.Min(time, duration));
    }
}

namespace UnityEngine.Animations
{
    public struct AnimationMixerPlayable : IPlayable
    {
        private readonly PlayableHandle m_Handle;
        private AnimationMixerPlayable(PlayableHandle handle) => m_Handle = handle;

        public PlayableHandle GetHandle() => m_Handle;

        public static AnimationMixerPlayable Create(PlayableGraph graph, int inputCount = 0) =>
            new AnimationMixerPlayable(new PlayableHandle(graph.AddNode(inputCount)));

        public static implicit operator Playable(AnimationMixerPlayable p) => new Playable(p.m_Handle);
    }

    public struct AnimationClipPlayable : IPlayable
    {
        private readonly PlayableHandle m_Handle;
        private AnimationClipPlayable(PlayableHandle handle) => m_Handle = handle;

        public PlayableHandle GetHandle() => m_Handle;

        /// <summary>
        /// The clip is ignored in this stub, so the playable holds no clip and keeps an unbounded
        /// duration, whereas Unity's playable samples the given clip.
        /// </summary>
        public static AnimationClipPlayable Create(PlayableGraph graph, AnimationClip clip) =>
            new AnimationClipPlayable(new PlayableHandle(graph.AddNode(0)));

        public static implicit operator Playable(AnimationClipPlayable p) => new Playable(p.m_Handle);
    }

    public struct AnimationPlayableOutput : IPlayableOutput
    {
        private readonly PlayableOutputHandle m_Handle;
        private AnimationPlayableOutput(PlayableOutputHandle handle) => m_Handle = handle;

        public PlayableOutputHandle GetHandle() => m_Handle;

        /// <summary>
        /// The name and the Animator are ignored here, whereas Unity names the output and binds it
        /// to that Animator as its target.
        /// </summary>
        public static AnimationPlayableOutput Create(PlayableGraph graph, string name, Animator target) =>
            new AnimationPlayableOutput(new PlayableOutputHandle(graph.AddOutput()));

        public static implicit operator PlayableOutput(AnimationPlayableOutput o) => new PlayableOutput(o.GetHandle());
    }
}
