using System;
using System.ComponentModel;
using System.Linq;

namespace BoardUtilities
{
    public static class EnumUtils
    {
        /// <summary>The text of the value's Description attribute; its name when it has none.</summary>
        public static string GetDescription(this Enum value)
        {
            var field = value.GetType().GetField(value.ToString());
            var attribute = field == null ? null : field.GetCustomAttributes(typeof(DescriptionAttribute), false).Cast<DescriptionAttribute>().FirstOrDefault();
            return attribute == null ? value.ToString() : attribute.Description;
        }
    }
}
