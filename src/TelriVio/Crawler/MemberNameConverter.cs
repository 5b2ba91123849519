/*
 * Multi-binding converter that turns an Entity and its MembersHierarchyViewModel into display
 * text. When the view model's MoreAggregateGetIdxs maps the entity's Idx, it fetches the element
 * from the server under a wait cursor. It then picks code, description or both by the entity's
 * display setting. Otherwise it returns the entity's Extended text. Converting back is not
 * supported.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using BoardSharedStructures;
using BoardUtilities;

namespace TelriVio.Crawler
{
    public class MemberNameConverter : BaseConverter<MemberNameConverter>, IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // Any other types in the first two slots, such as an unset binding value, yield null.
            if (values[0] is Entity && values[1] is MembersHierarchyViewModel)
            {
                Entity member = (Entity)values[0];
                MembersHierarchyViewModel parent = (MembersHierarchyViewModel)values[1];

                if (parent.MoreAggregateGetIdxs.ContainsKey(member.Idx))
                {
                    MouseManager.SetWait();
                    Element el = ServiceLocator.BoardServerService.GetElementByIdx(parent.Database, member.Idx, parent.MoreAggregateGetIdxs[member.Idx]);
                    MouseManager.SetToNull();

                    switch (member.CoreEntity.Display)
                    {
                        case DisplayEnum.OnlyCode:
                            return el.Code;
                        case DisplayEnum.OnlyDescription:
                            // Falls back to the code when the element has no description.
                            return el.Description ?? el.Code;
                        case DisplayEnum.CodeAndDesc:
                            return el.CodeAndDesc;
                        default:
                            return null;
                    }
                }
                return member.Extended;
            }
            return null;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
