namespace BoardUtilities
{
    /// <summary>A control that shows its layout as a grid.</summary>
    public interface IBoardDataViewControl : IBoardToolboxControlWithLayout
    {
    }

    /// <summary>A control that plots its layout.</summary>
    public interface IBoardChartControl : IBoardToolboxControlWithLayout
    {
    }

    /// <summary>A chart of bubbles.</summary>
    public interface IBoardBubbleChartControl : IBoardToolboxControlWithLayout
    {
    }

    /// <summary>A control of gauges.</summary>
    public interface IBoardCockpitControl : IBoardToolboxControlWithLayout
    {
    }
}
