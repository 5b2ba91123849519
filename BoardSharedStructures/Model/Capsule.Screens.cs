using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.Serialization;
using System.Windows.Markup;
using System.Windows.Media;
using BoardUtilities;

namespace BoardSharedStructures
{
    public partial class Capsule
    {
        /// <summary>What the sliding menu shows: the capsule's site map.</summary>
        public SiteMapDefinition SlidingMenuStructure
        {
            get { return SiteMapDefinition; }
        }

        // Capsules written before these were kept read without them. The sliding menu's look is kept as bytes,
        // so that capsules are read and written where no window library is.
        [OptionalField]
        private byte[] _slidingMenuConfigurationsData;
        [NonSerialized]
        private object _slidingMenuConfigurations;
        [OptionalField]
        private GenericSerializableHashtable<Guid, SerializableLayoutAndFilters> _cartLayouts;

        /// <summary>How the sliding menu looks.</summary>
        public SlidingMenuConfigurations SlidingMenuConfigurations
        {
            get
            {
                if (_slidingMenuConfigurations == null)
                    _slidingMenuConfigurations = _slidingMenuConfigurationsData == null ? (object)new SlidingMenuConfigurations() : Serialization.FromBytes(_slidingMenuConfigurationsData);
                return (SlidingMenuConfigurations)_slidingMenuConfigurations;
            }
            set { _slidingMenuConfigurations = value; }
        }

        [OnSerializing]
        private void KeepSlidingMenuConfigurations(StreamingContext context)
        {
            if (_slidingMenuConfigurations != null)
                _slidingMenuConfigurationsData = Serialization.ToBytes(_slidingMenuConfigurations);
        }

        /// <summary>The cart's groups, mini-screens and rooms (kept in the blackboard's capsule); null before the cart was first kept.</summary>
        [field: OptionalField]
        public Collection<CartItemModel> CartItems { get; set; }

        /// <summary>The layout and selection of each mini-screen of the cart, by its Guid.</summary>
        public GenericSerializableHashtable<Guid, SerializableLayoutAndFilters> CartLayouts
        {
            get { return _cartLayouts ?? (_cartLayouts = new GenericSerializableHashtable<Guid, SerializableLayoutAndFilters>()); }
            set { _cartLayouts = value; }
        }
    }

    public partial class Screen
    {
        /// <summary>What the screen is for, as its author describes it.</summary>
        [field: OptionalField]
        public string Description { get; set; }

        /// <summary>Whether users may not change the layouts of the screen's controls.</summary>
        [field: OptionalField]
        public bool DenyLayoutConfigurationOnScreen { get; set; }

        /// <summary>Whether users may not change the screen's selection.</summary>
        [field: OptionalField]
        public bool DenySelectOnScreen { get; set; }

        /// <summary>The elements drawn on the screen; none while it is not open.</summary>
        public IEnumerable ScreenObjects
        {
            get { return PageDesigner == null ? new object[0] : (IEnumerable)PageDesigner.Children; }
        }
    }

    /// <summary>How the sliding menu looks: its items, background, icons and whether screens open in the same tab.</summary>
    [Serializable]
    public class SlidingMenuConfigurations
    {
        public MenuItemsConfigurations MenuItemsConfigurations { get; set; } = new MenuItemsConfigurations();

        // Kept as XAML, as the site map's icons are.
        private string _backgroundXaml;

        public Brush Background
        {
            get { return string.IsNullOrEmpty(_backgroundXaml) ? Brushes.White : (Brush)XamlReader.Parse(_backgroundXaml); }
            set { _backgroundXaml = value == null ? null : XamlWriter.Save(value); }
        }

        public bool ShowImages { get; set; } = true;

        public bool SameTabCheked { get; set; } = true;
    }

    /// <summary>An item of the cart: a group, a mini-screen or a room, with the items of a group.</summary>
    [Serializable]
    public class CartItemModel
    {
        public Guid ID { get; set; } = Guid.NewGuid();

        public string Name { get; set; }

        public bool IsContainer { get; set; }

        public bool IsRoom { get; set; }

        public Collection<CartItemModel> Children { get; set; } = new Collection<CartItemModel>();
    }

    /// <summary>A mini-screen of the cart: its control and its selection, each as XAML.</summary>
    [Serializable]
    public class SerializableLayoutAndFilters
    {
        public string ControlForSerialization { get; set; }

        public string FiltersForSerialization { get; set; }
    }

    /// <summary>Objects as bytes and back (binary serialization).</summary>
    internal static class Serialization
    {
        public static byte[] ToBytes(object value)
        {
            using (var stream = new System.IO.MemoryStream())
            {
                new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter().Serialize(stream, value);
                return stream.ToArray();
            }
        }

        public static object FromBytes(byte[] data)
        {
            using (var stream = new System.IO.MemoryStream(data))
                return new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter().Deserialize(stream);
        }
    }

    public static class CartConstants
    {
        /// <summary>The cart's group of rooms.</summary>
        public static readonly Guid DEFAULT_MY_DESKTOPS_ID = new Guid("00000000-0000-0000-0000-0000000de5c5");
        public const string DEFAULT_MY_DESKTOPS_NAME = "My Desktops";
        public const string DEFAULT_MY_DESKTOP_NAME = "My Desktop";
        public const string DEFAULT_MINISCREEN_NAME = "Mini Screen";
    }

    public static class NextCounterOfWords
    {
        /// <summary>The prefix followed by one more than the highest number any word has after it, e.g. "My Desktop 3".</summary>
        public static string GetNextCount(List<string> words, string prefix)
        {
            int number;
            var used = words.Where(w => w != null && w.StartsWith(prefix) && int.TryParse(w.Substring(prefix.Length), out number)).Select(w => int.Parse(w.Substring(prefix.Length)));
            return prefix + (used.DefaultIfEmpty(0).Max() + 1);
        }
    }
}
