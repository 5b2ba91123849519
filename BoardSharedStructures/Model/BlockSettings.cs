using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Media;

namespace BoardSharedStructures
{
    /// <summary>A colour band of a block's alerts; the value after it starts the next band.</summary>
    [Serializable]
    public class BrushWrapper
    {
        private string _color;

        /// <summary>The band's colour; null for none.</summary>
        public Brush Brush
        {
            get { return _color == null ? null : new SolidColorBrush((Color)ColorConverter.ConvertFromString(_color)); }
            set { _color = value is SolidColorBrush ? ((SolidColorBrush)value).Color.ToString() : null; }
        }

        public ValueWrapper ValueWrapper { get; set; }
    }

    /// <summary>A threshold between two colour bands of a block's alerts.</summary>
    [Serializable]
    public class ValueWrapper
    {
        public double Value { get; set; }

        /// <summary>Whether a value equal to the threshold falls in the next band.</summary>
        public bool UseEqualsOnNext { get; set; }

        public BrushWrapper BrushWrapper { get; set; }
    }

    /// <summary>Edits the chain of colour bands and thresholds of a block's alerts.</summary>
    public static class AlertUtils
    {
        public static BrushWrapper GetLastBrushWrapper(BrushWrapper first)
        {
            var last = first;
            while (last.ValueWrapper != null && last.ValueWrapper.BrushWrapper != null)
                last = last.ValueWrapper.BrushWrapper;
            return last;
        }

        /// <summary>Inserts a threshold and a band after the band; the threshold starts at the next one's value.</summary>
        public static void AddNewWrapper(BrushWrapper wrapper)
        {
            var next = wrapper.ValueWrapper;
            wrapper.ValueWrapper = new ValueWrapper
            {
                Value = next == null ? 0 : next.Value,
                BrushWrapper = new BrushWrapper { ValueWrapper = next }
            };
        }

        /// <summary>Removes the band with the threshold before it (after it, for the first band); the last band left stays.</summary>
        public static void RemoveWrapper(Block block, BrushWrapper wrapper)
        {
            if (wrapper == block.FirstAlert)
            {
                if (wrapper.ValueWrapper != null && wrapper.ValueWrapper.BrushWrapper != null)
                    block.FirstAlert = wrapper.ValueWrapper.BrushWrapper;
                return;
            }
            for (var band = block.FirstAlert; band.ValueWrapper != null; band = band.ValueWrapper.BrushWrapper)
            {
                if (band.ValueWrapper.BrushWrapper == wrapper)
                {
                    band.ValueWrapper = wrapper.ValueWrapper;
                    return;
                }
            }
        }
    }

    public enum SuggestedValuesType
    {
        None,
        Block,
        Entity,
        List
    }

    /// <summary>What data entry in a block offers: the values of another block, the members of an entity, or a list.</summary>
    [Serializable]
    public class SuggestedValues
    {
        public Guid BlockID { get; set; }
        public int EntityIdx { get; set; }
        /// <summary>With an entity: only its members that hold data in this cube.</summary>
        public string BasedOnCubeName { get; set; }
        public DisplayEnum EntityDisplayEnum { get; set; }
        public List<string> List { get; set; } = new List<string>();

        public SuggestedValuesType GetSuggestedValuesType()
        {
            if (BlockID != Guid.Empty)
                return SuggestedValuesType.Block;
            if (EntityIdx > 0)
                return SuggestedValuesType.Entity;
            return List.Count > 0 ? SuggestedValuesType.List : SuggestedValuesType.None;
        }
    }

    /// <summary>A condition the values entered in a block must meet.</summary>
    [Serializable]
    public class DataEntryValidationRule
    {
        public string Rule { get; set; }
    }

    public enum VarianceModeEnum
    {
        None,
        Delta,
        DeltaPercent
    }

    /// <summary>The variance of a cube (e.g. its change on the previous period), shown as a cube of its own.</summary>
    [Serializable]
    public class CubeVariance : Cube
    {
        public VarianceModeEnum VarianceMode { get; set; }
    }
}

namespace BoardUtilities
{
    /// <summary>A string a list can edit in place.</summary>
    [Serializable]
    public class StringWrapper
    {
        public StringWrapper() { }

        public StringWrapper(string value)
        {
            String = value;
        }

        public string String { get; set; }

        public override string ToString()
        {
            return String;
        }
    }

    /// <summary>The texts an enum value's attributes give it.</summary>
    public static class EnumUtils
    {
        private static T Attribute<T>(Enum value) where T : Attribute
        {
            var field = value.GetType().GetField(value.ToString());
            return field == null ? null : (T)field.GetCustomAttributes(typeof(T), false).FirstOrDefault();
        }

        /// <summary>The [Description] of the value, else its name.</summary>
        public static string GetDescription(this Enum value)
        {
            var attribute = Attribute<DescriptionAttribute>(value);
            return attribute == null ? value.ToString() : attribute.Description;
        }

        /// <summary>The [Category] of the value; null when it has none.</summary>
        public static string GetCategory(Enum value)
        {
            var attribute = Attribute<CategoryAttribute>(value);
            return attribute == null ? null : attribute.Category;
        }
    }
}
