namespace Statistics
{
    public struct Statistics_PerTileGroup
    {
        public int count_placed;
        public bool hasMet;
    }
}
