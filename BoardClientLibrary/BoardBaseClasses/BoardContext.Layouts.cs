using BoardSharedStructures;

namespace BoardBaseClasses
{
    public partial class BoardContext : IDataDictionaryService
    {
        /// <summary>The block format the user copied, to paste on another block.</summary>
        public RowFormat CopiedBlockFormat { get; set; }
    }
}
