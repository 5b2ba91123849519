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

    /// <summary>What clicking a cell of the relations matrix edits (the first four), and how the relations are read.</summary>
    public enum RelationsAccessModeEnum
    {
        Analytic,
        Residual,
        Summarized,
        Default,
        ManyToOne,
        OneToMany,
        Bidirectional
    }
}
