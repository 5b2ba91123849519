using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Data;
using BoardSharedStructures;

namespace BoardLayoutConfigurator
{
    /// <summary>
    /// Given an entity in the first position of the argument array and a
    /// list of entities (forming a list structure with Next references, head
    /// entity followed by its list of descendants, etc.) this converter
    /// returns a string suitable for printing in a row/col selection tree view.
    /// We indent the Extended name of the Entity based on it's IsAncestor relation with
    /// entities before it in the list.  Since the Entities can be part of multiple
    /// list structures (since they are organized hierarchically) the entity referenced
    /// in the first value may appear more than once in the list, so we search the
    /// list for the first instance of the entity.
    /// </summary>
    public class RowOrColEntityLabelConverter : IMultiValueConverter
    {   
        #region IMultiValueConverter Members

        /// <summary>
        /// Returns an empty string rather than throwing when the inputs are not an entity and a
        /// read-only entity collection, since a binding can supply unset values while loading.
        /// </summary>
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (values == null || values.Length < 2 || values[0] == null || !(values[0] is BoardSharedStructures.Entity))
                return String.Empty;

            if (values[1] == null || !(values[1] is ReadOnlyCollection<Entity>))
                return String.Empty;

            // We are suuposed to operate on an Enity
            Entity entity = (BoardSharedStructures.Entity)values[0];

            // Each ancestor directly above the entity adds two spaces; an entity preceded by two
            // ancestors in a row gets four.
            int addedSpaces = 0;

            // IndexOf finds the first occurrence, so repeated entries indent by their first
            // position. If the entity is absent it returns -1 and the loop does not run, giving no
            // indent.
            List<Entity> entityList = new List<Entity>((ReadOnlyCollection<Entity>)values[1]);

            // Find the 'root', first instance of the entity in the list structure
            for (int idx = entityList.IndexOf(entity); idx > 0; idx--)
            {

                // Walks upward only while each entry is an ancestor of the one after it; the first
                // break in that chain ends the count.
                if (!entityList[idx - 1].IsAncestor(entityList[idx]))
                    break;
                else
                    addedSpaces++;
            }

            // PadLeft to the name length plus the indent adds exactly that many leading spaces.
            return entity.Extended.PadLeft(entity.Extended.Length + (addedSpaces * 2), ' ');
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        #endregion
    }
}
