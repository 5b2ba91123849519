/*
 * Holds WPF value converters for the folder profile views. EnumDescriptionConverter shows an enum
 * value's DescriptionAttribute text, the two bool converters map a flag to Visible or Collapsed in
 * opposite directions, and FPToBoolConverter tells whether a profile's Id appears in a collection
 * of profiles. None of them converts a value back.
 */
using System;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Data;
using BoardSharedStructures.Security;

namespace TelriVio
{
    public class EnumDescriptionConverter : IValueConverter
    {
        /// <summary>
        /// Reads only the first custom attribute on the enum field: if it is a DescriptionAttribute
        /// its text is returned, otherwise, or when there are no attributes, the value's name.
        /// </summary>
        private string GetEnumDescription(Enum enumObj)
        {
            FieldInfo fieldInfo = enumObj.GetType().GetField(enumObj.ToString());

            object[] attribArray = fieldInfo.GetCustomAttributes(false);

            if (attribArray.Length == 0)
            {
                return enumObj.ToString();
            }
            else
            {
                var attrib = attribArray[0] as System.ComponentModel.DescriptionAttribute;
                return attrib != null ? attrib.Description : enumObj.ToString();
            }
        }

        object IValueConverter.Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            Enum myEnum = value as Enum;
            // Non-enum input, including null, yields null rather than a string.
            if (myEnum == null) return null;

            string description = GetEnumDescription(myEnum);
            return description;
        }

        object IValueConverter.ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Converting back always yields an empty string, never an enum value.
            return String.Empty;
        }
    }

    public class BoolToVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The cast requires a bool; null or any other type throws.
            if((bool)value)
            {
                return Visibility.Visible;
            }

            return Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    public class BoolToVisibilityInvertConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (!(bool)value)
            {
                return Visibility.Visible;
            }

            return Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    public class FPToBoolConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                // values[0] is the profile and values[1] the collection; the result is true when
                // any item in the collection has the same Id.
                var fp = values[0] as FolderProfile;
                var selFp = values[1] as ObservableCollection<FolderProfile>;
                if(selFp == null) return null;

                return selFp.Any(selectedFolderProfile => selectedFolderProfile.Id == fp.Id);
            }
            catch
            {
                return null;
            }
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
