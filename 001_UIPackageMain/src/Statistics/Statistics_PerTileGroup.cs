/*
 * Declares an empty struct in the Statistics namespace, holding no data.
 */
namespace Statistics
{
    public struct Statistics_PerTileGroup
    {
    }
}
