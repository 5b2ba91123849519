namespace EvvaRex.DB_Manager
{
    /// <summary>How an entity takes part in a cube version (a cell of the versions grid); Empty is None.</summary>
    public enum CellVersionTypeEnum
    {
        None = 0,
        Empty = None,
        Normal,
        Sparsity
    }

    /// <summary>What dropping a cube of the cube tree on another place does.</summary>
    public enum DragAndDropActionEnum
    {
        Move,
        Copy,
        CloneIn,
        CloneOrCutIn
    }
}
