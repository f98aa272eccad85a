/*
 * Cross-fades between two playables: a script playable with one input wraps a two-input
 * AnimationMixerPlayable holding curr on port 0 and next on port 1. Each frame PrepareFrame gives
 * next a weight of elapsed time over duration and curr the remainder. Instances must come from
 * Create, since the property setters use the mixer and Playable handle it assigns.
 */
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Animations;

namespace UnityEngine.Playables
{
/// <summary>
///     动画过度用
/// </summary>
public class AnimationTransitionPlayable : PlayableBehaviour
{
    private AnimationMixerPlayable mixer;

    /// <summary>
    ///     cur输出 播放 但是权重设置 `1 - normalizeTime
    /// </summary>
    private Playable curr;

    /// <summary>
    ///     next输出 播放 但是权重设置 normalizeTime
    /// </summary>
    private Playable next;

    /// <summary>
    ///     持续时间，用于控制next权重
    /// </summary>
    private float duration;

    public static ScriptPlayable<AnimationTransitionPlayable> Create(PlayableGraph graph)
    {
        //创建节点
        var playable = ScriptPlayable<AnimationTransitionPlayable>.Create(graph, 1);

        //获取节点行为
        var behavior = playable.GetBehaviour();

        //设置节点行为模块
        behavior.Playable = playable;

        //创建一个混合输出 混合curr 和next的动画
        var mixer = AnimationMixerPlayable.Create(graph, 2);
        behavior.mixer = mixer;

        //设置混合输出到要返回的节点中
        playable.ConnectInput(0, mixer, 0, 1f);

        return playable;
    }

    public static ScriptPlayable<AnimationTransitionPlayable> Create(PlayableGraph graph, Playable curr, Playable next,
        float duration)
    {
        var result = Create(graph);

        var playable = result.GetBehaviour();
        playable.Curr = curr;
        playable.Next = next;
        playable.Duration = duration;

        return result;
    }

    public ScriptPlayable<AnimationTransitionPlayable> Playable { get; private set; }

    public Playable Curr
    {
        get => curr;
        set
        {
            // Disconnecting first frees port 0 so the new playable can be connected in its place.
            mixer.DisconnectInput(0);
            mixer.ConnectInput(0, value, 0);
            curr = value;
        }
    }

    public Playable Next
    {
        get => next;
        set
        {
            mixer.DisconnectInput(1);
            mixer.ConnectInput(1, value, 0);
            next = value;
        }
    }

    public float Duration
    {
        get => duration;
        set
        {
            duration = value;
            // The script playable's own duration is what PrepareFrame reads back to compute the
            // weights.
            this.Playable.SetDuration(value);
        }
    }


    public void Reset()
    {
        Curr = UnityEngine.Playables.Playable.Null;
        Next = UnityEngine.Playables.Playable.Null;
        Duration = 0;
        // Left marked done at time 0; Start undoes both.
        this.Playable.SetDone(true);
        this.Playable.SetTime(0);
    }

    public void Start(Playable from, Playable to, float duration)
    {
        Curr = from;
        Next = to;
        Duration = duration;

        this.Playable.SetDone(false);
        this.Playable.SetTime(0);
    }

    public override void PrepareFrame(Playable playable, FrameData info)
    {
        var time = playable.GetDuration();
        // Example: duration 0.5 and time 0.2 give 0.4, so curr weighs 0.6 and next 0.4; a zero
        // duration gives 1, switching fully to next, and any time past the duration clamps to 1.
        var normalizeTime = Mathf.Clamp01((float)(time == 0 ? 1 : playable.GetTime() / time));
        var currW = 1 - normalizeTime;
        var nextW = normalizeTime;

        mixer.SetInputWeight(0, currW);
        mixer.SetInputWeight(1, nextW);

        base.PrepareFrame(playable, info);
    }
}
}
