/*
 * Holds a row formatter's name, entity name, entity index and group position, shows it by Name,
 * and treats two instances as equal by Name and EntityIdx.
 */
namespace BoardLayoutConfigurator
{
    public class RowFormatterWrapper
    {
        #region Properties

        public string EntityName { get; set; }
        public int EntityIdx { get; set; }
        public int GroupPosition { get; set; }
        public string Name { get; set; }

        #endregion

        #region Methods

        /// <summary>
        /// GroupPosition and EntityName are ignored, so wrappers differing only there (say 1 and 3)
        /// match; null or another type gives false.
        /// </summary>
        public override bool Equals(object obj)
        {
            RowFormatterWrapper rowFormatter = obj as RowFormatterWrapper;

            return (rowFormatter != null && rowFormatter.Name == Name && rowFormatter.EntityIdx == EntityIdx);
        }

        public override string ToString()
        {
            return Name;
        }

        #endregion
    }
}
