namespace HierarchicalGraph
{
    /// <summary>How a hierarchy graph is laid out: aggregations to the right, or upwards.</summary>
    public enum HierarchicalGraphDirection
    {
        LeftToRight,
        BottomUp
    }
}
