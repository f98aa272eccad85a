/*
 * Makes one input of a playable fully weighted and all the others zero; a port outside 0 to
 * count-1 leaves every input at zero.
 */
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Animations;

namespace UnityEngine.Playables
{
/// <summary>
///     切换权重
/// </summary>
public static class PlayableUtilityExtensions
{
    public static void SwitchWeight(this Playable playable, int port)
    {
        var count = playable.GetInputCount();

        for (var i = 0; i < count; i++)
        {
            playable.SetInputWeight(i, i == port ? 1 : 0);
        }
    }
}
}
