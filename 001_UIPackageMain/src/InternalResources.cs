/*
 * Holds prefab, texture and prefab-list references for monsters, range indicators, war fog, path
 * arrows, roads, cursors and effects, set on an asset of this type. Code elsewhere reads them
 * through static properties, each of which goes through Inst. The first such read loads the asset
 * from Resources and caches it in one shared static field.
 */
using System.Collections.Generic;
using UnityEngine;
public class InternalResources : ScriptableObject
{
    /// <summary>
    /// Shared cache that Inst fills on first read and Register can set directly; every static
    /// property reads through it.
    /// </summary>
    private static InternalResources _inst;

    public GameObject prefab_monster;

    public GameObject rangeIndicator_blue;
    public GameObject rangeIndicator_orange;

    public GameObject warFog;
    /// <summary>
    /// These lists start empty rather than null, so a freshly created instance gives readers an
    /// empty list.
    /// </summary>
    public List<GameObject> warFog_List = new List<GameObject>();
    public List<GameObject> monsterBodySize_List = new List<GameObject>();

    public GameObject prefab_pathArrow_forward;
    public GameObject prefab_pathArrow_turnLeft;
    public GameObject prefab_pathArrow_turnRight;

    public GameObject prefab_Pedestal;

    public Texture2D tex_cursor_normal;
    public Texture2D tex_cursor_pressed;

    public Texture2D tex_cursorRemove_normal;
    public Texture2D tex_cursorRemove_pressed;

    public GameObject prefab_road_straight;
    public GameObject prefab_road_turnLeft;
    public GameObject prefab_road_tCross;
    public GameObject prefab_road_cross;
    public GameObject prefab_road_node;

    public GameObject prefab_MouseLocateEffect;

    public List<GameObject> commonVFX_List = new List<GameObject>();


    public static InternalResources Inst
    {
        get
        {
            // Unity's overloaded equality also treats a destroyed asset as null, so a destroyed
            // cached instance gets loaded again here.
            if (_inst == null)
            {
                // LoadAll with an empty path searches every Resources folder and the first result
                // is kept; if no asset of this type exists, indexing the empty array throws.
                _inst = Resources.LoadAll<InternalResources>("")[0];
            }
            return _inst;
        }
    }
    [RuntimeInitializeOnLoadMethod]
    void Register()
    {
        // Storing this instance means a later Inst read returns it without calling Resources.
        _inst = this;
    }
    public static GameObject Prefab_Monster
    {
        get { return Inst.prefab_monster; }
    }
    public static GameObject RangeIndicator_Blue
    {
        get { return Inst.rangeIndicator_blue; }
    }
    public static GameObject RangeIndicator_Orange
    {
        get { return Inst.rangeIndicator_orange; }
    }

    public static GameObject WarFog
    {
        get { return Inst.warFog; }
    }
    /// <summary>
    /// Returns the asset's own list object, so a change made through it is seen by every other
    /// reader.
    /// </summary>
    public static List<GameObject> WarFog_List
    {
        get { return Inst.warFog_List; }
    }
    public static List<GameObject> MonsterBodySize_List
    {
        get { return Inst.monsterBodySize_List; }
    }
    public static GameObject Prefab_PathArrow_Forward
    {
        get { return Inst.prefab_pathArrow_forward; }
    }
    public static GameObject Prefab_PathArrow_TurnLeft
    {
        get { return Inst.prefab_pathArrow_turnLeft; }
    }
    public static GameObject Prefab_PathArrow_TurnRight
    {
        get { return Inst.prefab_pathArrow_turnRight; }
    }
    public static GameObject Prefab_Pedestal
    {
        get { return Inst.prefab_Pedestal; }
    }
    public static Texture2D Tex_Cursor_Normal
    {
        get { return Inst.tex_cursor_normal; }
    }
    public static Texture2D Tex_Cursor_Pressed
    {
        get { return Inst.tex_cursor_pressed; }
    }
    public static Texture2D Tex_cursorRemove_normal
    {
        get { return Inst.tex_cursorRemove_normal; }
    }
    public static Texture2D Tex_CursorRemove_Pressed
    {
        get { return Inst.tex_cursorRemove_pressed; }
    }
    public static GameObject Prefab_Road_Straight
    {
        get { return Inst.prefab_road_straight; }
    }
    public static GameObject Prefab_Road_TurnLeft
    {
        get { return Inst.prefab_road_turnLeft; }
    }
    public static GameObject Prefab_Road_TCross
    {
        get { return Inst.prefab_road_tCross; }
    }
    public static GameObject Prefab_Road_Cross
    {
        get { return Inst.prefab_road_cross; }
    }

    public static GameObject Prefab_Road_Node
    {
        get { return Inst.prefab_road_node; }
    }
    public static GameObject Prefab_MouseLocateEffect
    {
        get { return Inst.prefab_MouseLocateEffect; }
    }

    public static List<GameObject> CommonVFX_List
    {
        // Like the other accessors, the first read here can be the one that triggers the Resources
        // load.
        get { return Inst.commonVFX_List; }
    }

}
