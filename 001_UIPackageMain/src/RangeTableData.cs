/*
 * Builds and caches sets of grid offsets for the tiles that a range shape covers around an origin.
 * GetRangeSet returns a filled shape of a given radius, or a ring when an inner radius is cut out,
 * building each set once and reusing it. GetRangeDistance gives the smallest circle radius that
 * reaches an offset. RangeTable wraps a set with lookups that can first turn a world coordinate
 * into an offset from a center.
 */
using Fields;
using System.Collections;
using System.Collections.Generic;
using System;
using UnityEngine;
using Utility;
using Utility.Math;
using DataSystem;
using static DataSystem.Building_TurretSetting;

public static class RangeTableData
{
    static RangeTable emptyTable;
    static Dictionary<RangeTypes, Dictionary<int, RangeTable>> rangeTableSets;
    static Dictionary<RangeTypes, Dictionary<Vector2Int, RangeTable>> ringTableSets;

    static RangeTableData()
    {
        emptyTable = new RangeTable(new HashSet<Vector2Int>());

        rangeTableSets = new Dictionary<RangeTypes, Dictionary<int, RangeTable>>();
        ringTableSets = new Dictionary<RangeTypes, Dictionary<Vector2Int, RangeTable>>();
        foreach (RangeTypes type in (RangeTypes[])Enum.GetValues(typeof(RangeTypes)))
        {
            Dictionary<int, RangeTable> tableSets = new Dictionary<int, RangeTable>();
            rangeTableSets.Add(type, tableSets);

            Dictionary<Vector2Int, RangeTable> ringSets = new Dictionary<Vector2Int, RangeTable>();
            ringTableSets.Add(type, ringSets);
        }
    }

    public static RangeTable GetRangeSet(RangeTypes type, int radius, int cannotRange = -1)
    {
        // A negative radius, or an inner radius at or above the outer one, gives the shared empty
        // table.
        if (radius < 0) return emptyTable;

        RangeTable set = null;
        if (cannotRange < 0)
        {

            Dictionary<int, RangeTable> tableSets = rangeTableSets[type];

            if (!tableSets.TryGetValue(radius, out set))
            {
                set = new RangeTable(CreateSet(type, radius));
                tableSets.Add(radius, set);
            }
        }
        else if (cannotRange >= radius)
        {
            set = emptyTable;
        }
        else
        {
            Vector2Int key = new Vector2Int(radius, cannotRange);
            Dictionary<Vector2Int, RangeTable> ringSets = ringTableSets[type];

            if (!ringSets.TryGetValue(key, out set))
            {
                set = new RangeTable(CreateSet(type, radius, cannotRange));
                ringSets.Add(key, set);
            }
        }
        // The returned table is the cached instance, so changing it through AddRange, RemoveRange
        // or Clear also changes what later calls with the same arguments get.
        return set;
    }

    static HashSet<Vector2Int> CreateSet(RangeTypes type, int radius)
    {
        HashSet<Vector2Int> set = new HashSet<Vector2Int>();

        // A type without a case returns an empty set.
        switch (type)
        {
            case RangeTypes.Circle:
                // Keeps cells of the square from -radius to radius whose Manhattan distance is at
                // most GetMaxD(radius); for radius 4 the limit is 5, so (4,1) is kept and (4,2) is
                // cut.
                int maxD = GetMaxD(radius);
                for (int x = -radius; x <= radius; x++)
                {
                    for (int y = -radius; y <= radius; y++)
                    {
                        if (Math.Abs(x) + Math.Abs(y) <= maxD)
                        {
                            set.Add(new Vector2Int(x, y));
                        }
                    }
                }
                break;
            case RangeTypes.SemiCircle:
                int maxD2 = GetMaxD(radius);
                for (int x = -radius; x <= radius; x++)
                {
                    for (int y = 0; y <= radius; y++)
                    {
                        if (Math.Abs(x) + Math.Abs(y) <= maxD2)
                        {
                            set.Add(new Vector2Int(x, y));
                        }
                    }
                }
                break;
            case RangeTypes.Ray:
                for (int y = 0; y <= radius; y++)
                {
                    set.Add(new Vector2Int(0, y));
                }
                break;
            case RangeTypes.Cross:
                for (int r = 0; r <= radius; r++)
                {
                    set.Add(new Vector2Int(0, r));
                    set.Add(new Vector2Int(0, -r));
                    set.Add(new Vector2Int(r, 0));
                    set.Add(new Vector2Int(-r, 0));
                }
                break;
        }

        return set;
    }

    static HashSet<Vector2Int> CreateSet(RangeTypes type, int radius, int cannotRange)
    {
        // The inner set includes the origin, so rings exclude it; e.g. a Circle of radius 3 with
        // cannotRange 1 drops the whole 3 by 3 block around the origin, because GetMaxD(1) is 2.
        HashSet<Vector2Int> fullSet = CreateSet(type, radius);
        HashSet<Vector2Int> cannotSet = CreateSet(type, cannotRange);

        foreach (Vector2Int v in cannotSet)
        {
            fullSet.Remove(v);
        }
        return fullSet;
    }

    /// <summary>
    /// Distance limit for circles: 0 for radius 0 or less, radius + 1 for radius 1 and 2, and above
    /// that radius plus (radius - 2) / 2 in integer division; e.g. 3 gives 3, 4 gives 5 and 6 gives
    /// 8.
    /// </summary>
    static int GetMaxD(int r)
    {
        if (r <= 0) return 0;
        if (r <= 2) return r + 1;
        return r + Mathf.CeilToInt((r - 2) / 2);
    }

    /// <summary>
    /// Starts at the larger axis distance and raises the radius until GetMaxD covers the Manhattan
    /// distance; (3,2) has sum 5 and GetMaxD(3) is 3, so it moves to 4, where the limit is 5, and
    /// returns 4.
    /// </summary>
    public static int GetRangeDistance(Vector2Int coord)
    {
        int X = Math.Abs(coord.x);
        int Y = Math.Abs(coord.y);
        int d = X + Y;
        int r = Math.Max(X, Y);
        while (d > GetMaxD(r)) r++;
        return r;
    }
}

public class RangeTable : IEnumerable<Vector2Int>
{
    HashSet<Vector2Int> set;

    public RangeTable()
    {
        set = new HashSet<Vector2Int>();
    }

    /// <summary>
    /// Keeps the given set itself rather than a copy, so later changes to that set show in the
    /// table.
    /// </summary>
    public RangeTable(HashSet<Vector2Int> set)
    {
        this.set = set;
    }

    public bool Contains(Vector2Int coord)
    {
        return set.Contains(coord);
    }

    public bool Contains(Vector2Int coord, Vector2Int center)
    {
        var localCoord = CoordUtility.WorldToLocalCoord(coord, center, Rotation4.Identity);
        return set.Contains(localCoord);
    }

    public bool Contains(Vector2Int coord, Rotation4 rotation, Vector2Int center)
    {
        var localCoord = CoordUtility.WorldToLocalCoord(coord, center, rotation);
        return set.Contains(localCoord);
    }

    public int TileCount => set.Count;

    public IEnumerator<Vector2Int> GetEnumerator()
    {
        return set.GetEnumerator();
    }

    IEnumerator IEnumerable.GetEnumerator()
    {
        return set.GetEnumerator();
    }

    public void AddRange(IEnumerable<Vector2Int> setToAdd)
    {
        set?.AddRange(setToAdd);
    }

    public void RemoveRange(IEnumerable<Vector2Int> setToRemove)
    {
        // A null argument is ignored, and values not in the set are skipped.
        if (setToRemove == null) return;
        foreach (var v in setToRemove)
        {
            if (this.set.Contains(v))
            {
                this.set.Remove(v);
            }
        }
    }

    public void Clear()
    {
        set?.Clear();
    }
}
