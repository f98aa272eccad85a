/*
 * Plays clips on an Animator through a manually evaluated PlayableGraph whose two-input mixer
 * holds a transition playable on input 0 and the current clip on input 1. PlayClip either swaps
 * input 1 directly or hands the current clip to the transition. Update advances the graph, and
 * once the transition is done it moves the transition's next clip back onto input 1. Update must
 * be called each frame for anything to play.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Animations;
using UnityEngine.Playables;
using Utility;

namespace BuildingSystem
{
	public class CharacterAnimPlayer
	{
		public bool InTransition { get; private set; }	// 是否在过渡中。
		/// <summary>
		/// While a transition runs this is false even though curr is null; with no transition it is
		/// true when no clip has been set or the clip's playable is done.
		/// </summary>
		public bool IsDone { get { return InTransition ? false : (curr.IsNull() || curr.IsDone()); } }	// 过渡状态不是done

		private Animator animator;
		private PlayableGraph graph;
		private PlayableOutput output;
		private Playable mixer;

		private AnimationTransitionPlayable trans;
		private Playable curr;
		private Dictionary<AnimationClip, Playable> animationClip_Playable_Dict;

		private Dictionary<AnimationClip, Playable> AnimationClip_Playable_Dict
		{
			get { return animationClip_Playable_Dict ?? (animationClip_Playable_Dict = new Dictionary<AnimationClip, Playable>()); }
		}

		public CharacterAnimPlayer(Animator animator)
		{
			this.animator = animator;
			graph = PlayableGraph.Create("ActionAnimPlayer");
			graph.SetTimeUpdateMode(DirectorUpdateMode.Manual);
			output = AnimationPlayableOutput.Create(graph, "Animation", animator);
			mixer = AnimationMixerPlayable.Create(graph, 2);
			output.SetSourcePlayable(mixer);

			var playable = AnimationTransitionPlayable.Create(graph);
			trans = playable.GetBehaviour();
			mixer.ConnectInput(0, playable, 0);

			graph.Play();
		}

		/// <summary>
		/// Dispose suppresses this finalizer, so the graph is destroyed once whichever path runs.
		/// </summary>
		~CharacterAnimPlayer()
		{
			graph.Destroy();
		}

		#region 操作
		// 更新
		public void Update(float dt)
		{
			graph.Evaluate(dt);

			// 过渡播完后切换到下一个动作。
			if (InTransition && trans.Playable.IsDone())
			{
				var nextPlayable = trans.Next;		// DONE 取出 next，不要让trans去自动reset curr
				trans.Reset();
				SetCurr(nextPlayable);
				InTransition = false;
			}
		}


		// 播放clip
		public void PlayClip(AnimationClip clip, float transDuration = 0)
		{
			if(clip == null) return;
			var nextPlayable = CreateClipPlayable(clip);

			// 若没有动画状态（刚插入的时候）或者转场持续时间<=0 则直接转移状态
			if (!curr.IsValid() || transDuration <= 0)
			{
				if (InTransition)
					trans.Reset();
				InTransition = false;

				SetCurr(nextPlayable);

				return;
			}

			// The old clip leaves input 1 because the transition takes it over as its source.
			mixer.DisconnectInput(1);
			trans.Start(curr, nextPlayable, transDuration);
			curr = Playable.Null;
			mixer.SwitchWeight(0);

			InTransition = true;
		}
		#endregion


		public void Dispose()
		{
			graph.Destroy();
			System.GC.SuppressFinalize(this);
		}



		#region 原子操作
		// 创建动作clip的playable
		private Playable CreateClipPlayable(AnimationClip clip)
		{
			// 这个作为缓存记录起来
			var p = AnimationClip_Playable_Dict.GetOrNew(clip, _clip =>
			{
				var playable = AnimationClipPlayable.Create(graph, _clip);
				// 非循环剪辑要设置duration，以便播放完毕后进入done状态。
				if (!_clip.isLooping)
					playable.SetDuration(_clip.length);
				return playable;
			});
			
			p.SetTime(0);			// 以便再回来的时候从头开始。
			// Because a cached playable is reused, its done flag from the last play must be
			// cleared too, or IsDone would report true as soon as the clip became current.
			p.SetDone(false);
			return p;
		}


		// 设置当前状态
		private void SetCurr(Playable p)
		{
			mixer.DisconnectInput(1);
			mixer.ConnectInput(1, p, 0);
			mixer.SwitchWeight(1);
			curr = p;
		}
		#endregion
	}
}
