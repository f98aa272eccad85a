/*
 * Declares system-plugin data fields: the level number when the plugin was gained and whether each
 * of its two effects is active.
 */
using Utility.DataSystem.Attributes;

namespace Fields
{
    [FieldEnum(prefix = "系统插件/")]
    [ContextFlags(ContextFlags.SystemPlugin)]
    [IsContextLocal]
    public enum F_SystemPlugin
    {
        [Number("获得时回合数")]
        SystemPlugin_LevelNumberOfGain,
        [Bool("效果一在生效")]
        SystemPlugin_Effect1IsActive,
        [Bool("效果二在生效")]
        SystemPlugin_Effect2IsActive,
    }
}
