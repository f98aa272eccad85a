/*
 * Represents one inventory stack: a building or tile-group setting with a count, and a category
 * that decides which of the two settings is used. Count starts at 1, grows through TryStack and
 * shrinks through TryRemove. CompareTo lets Inventory sort stacks by category.
 */
using UnityEngine;
using System;
using Newtonsoft.Json;
using DataSystem;

[JsonObject(MemberSerialization.OptIn)]
public class Item : IComparable<Item>
{
    [JsonProperty]
    public Categorys Category { get; private set; }
    [JsonProperty]
    public int Count { get; private set; } = 1;
    [JsonProperty]
    public BuildingSetting BuildingSetting { get; private set; }
    [JsonProperty]
    public TileGroupSetting TileGroupSetting { get; private set; }
    public IBuildableSetting Obj
    {
        get
        {
            if (Category == Categorys.Building) return BuildingSetting;
            else return TileGroupSetting;
        }
    }
    /// <summary>
    /// A setting of neither type leaves Category None, so Obj returns null and SettingName returns
    /// an empty string.
    /// </summary>
    public Item(IBuildableSetting buildableSetting)
    {
        if(buildableSetting is BuildingSetting building)
        {
            Category = Categorys.Building;
            BuildingSetting = building;
        }
        else if(buildableSetting is TileGroupSetting tileGroup)
        {
            // Tile groups become Platform when their own category is Platform, and Ground
            // otherwise.
            Category = tileGroup.Category == TileGroupSetting.Categorys.Platform ? Categorys.Platform : Categorys.Ground; 
            TileGroupSetting = tileGroup;
        }
    }
    public bool TryStack(IBuildableSetting buildableSetting)
    {
        // Interface-typed operands compare by reference, so only the same setting instance stacks.
        if (buildableSetting != Obj)
        {
            return false;
        }
        if(Stackable)
        {
            Count++;
            return true;
        }
        return false;
    }
    public bool TryRemove(int count = 1)
    {
        // Fails without change when too few remain; e.g. Count 3 with count 5 returns false and
        // keeps 3.
        if(Count >= count)
        {
            Count -= count;
            return true;
        }
        return false;
    }
    public bool Stackable
    {
        get
        {
            switch (Category)
            {
                case Categorys.Ground:
                case Categorys.Platform:
                case Categorys.Building:
                    return true;
                default:
                    return false;
            }
        }
    }
    public string SettingName
    {
        get
        {
            if(Category == Categorys.Ground || Category == Categorys.Platform)
            {
                return TileGroupSetting?.SettingName;
            }
            else if (Category == Categorys.Building)
            {
                return BuildingSetting?.SettingName;
            }
            return "";
        }
    }
    public enum Categorys
    {  
        None,
        Ground,     //地皮
        Platform,   //平台
        Building    //建筑
    } 
    public int CompareTo(Item other)
    {
        if (other == null) return 1;

        // Orders only by category value, so None comes before Ground, Platform and Building, and
        // items of the same category compare equal.
        if (Category != other.Category)
        {
            if (Category > other.Category) return 1;
            return -1;
        }
        return 0;
    }
}
