using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using System.Xml;
using BoardUtilities;
using Procedures;

namespace BoardSharedStructures
{
    public partial class Capsule
    {
        public string Name { get; set; }

        /// <summary>Where the capsule was last read or written: a file, or a path in the server's capsule tree; null until saved.</summary>
        public string Path { get; set; }

        public LocationEnum Location { get; set; }

        /// <summary>The names of the screens, by Guid.</summary>
        public GuidNameTable ScreenList { get; set; } = new GuidNameTable();

        /// <summary>The names of the screen templates (masks), by Guid.</summary>
        public GuidNameTable ScreenTemplateList { get; set; } = new GuidNameTable();

        /// <summary>For each screen that follows a template, the template's Guid, by screen Guid.</summary>
        public Hashtable TemplatesMapping { get; set; } = new Hashtable();

        /// <summary>The screens and the screen templates, by Guid.</summary>
        public Dictionary<Guid, Screen> Screens { get; set; } = new Dictionary<Guid, Screen>();

        [NonSerialized]
        private SiteMapDefinition _siteMapDefinition = new SiteMapDefinition();

        public SiteMapDefinition SiteMapDefinition
        {
            get { return _siteMapDefinition; }
            set { _siteMapDefinition = value; }
        }

        // The site map as the capsule file keeps it.
        private SiteMapItem _siteMap;

        public SlidingPanelSettings SlidingPanelSettings { get; set; } = new SlidingPanelSettings();

        /// <summary>The images of the capsule, by Guid.</summary>
        public GenericSerializableHashtable<Guid, MediaMetaData> MediaMetaData { get; set; } = new GenericSerializableHashtable<Guid, MediaMetaData>();

        public GenericSerializableHashtable<Guid, PrintTemplateData> PrintTemplateList { get; set; } = new GenericSerializableHashtable<Guid, PrintTemplateData>();

        /// <summary>The screen template chosen last for a new screen.</summary>
        public Guid LastMaskSelected { get; set; }

        /// <summary>The screens added to the capsule and not saved yet.</summary>
        public List<Guid> NotYetSavedScreens { get; set; } = new List<Guid>();

        /// <summary>Adds the screen to the capsule's screens, under its name.</summary>
        public void AddScreenToOpenedScreens(Screen screen)
        {
            Screens[screen.Guid] = screen;
            ScreenList[screen.Guid] = screen.ScreenName;
        }

        /// <summary>The prefix followed by the lowest number that no name in the list has, e.g. "Screen 3".</summary>
        public string GetFreshScreenName(List<string> names, string prefix)
        {
            int number = 1;
            while (names.Contains(prefix + " " + number))
                number++;
            return prefix + " " + number;
        }

        private static DataContractSerializer Serializer()
        {
            return new DataContractSerializer(typeof(Capsule), new[] { typeof(Guid) });
        }

        /// <summary>The capsule file: the capsule and its screens as XML.</summary>
        public string ToXml()
        {
            var text = new StringBuilder();
            _siteMap = SiteMapItem.From(SiteMapDefinition.Root);
            using (var writer = XmlWriter.Create(text, new XmlWriterSettings { Indent = true }))
                Serializer().WriteObject(writer, this);
            return text.ToString();
        }

        public static Capsule FromXml(string xml)
        {
            using (var reader = XmlReader.Create(new StringReader(xml)))
            {
                var capsule = (Capsule)Serializer().ReadObject(reader);
                capsule.SiteMapDefinition = new SiteMapDefinition { Root = (SiteMapFolder)capsule._siteMap.ToContainer() };
                SiteMapDefinition.SetParent(capsule.SiteMapDefinition.Root);
                return capsule;
            }
        }
    }

    public partial class Screen : INotifyPropertyChanged, IDisposable
    {
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        public Guid Guid { get; set; } = Guid.NewGuid();

        private string _screenName;

        public string ScreenName
        {
            get { return _screenName; }
            set { _screenName = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("ScreenName")); }
        }

        /// <summary>The XAML of each control of the screen, as its page designer last kept them.</summary>
        public List<string> ControlsXaml { get; set; } = new List<string>();

        /// <summary>The controls of the template the screen follows, drawn beneath its own; null when it follows none.</summary>
        public List<string> TemplateXaml { get; set; }

        /// <summary>The XAML of the screen's background brush; null for white.</summary>
        public string BackgroundXaml { get; set; }

        /// <summary>Whether the screen was changed since it was last saved.</summary>
        public bool IsChanged { get; set; }

        public OnCloseCoreProcedure OnCloseProcedure { get; set; }

        public bool ShowBackButtonInLayer { get; set; }

        public double ScreenHeightLayer { get; set; }

        public double ScreenWidthLayer { get; set; }

        // Kept untyped so that a screen loads where no window library is.
        [NonSerialized]
        private object _pageDesigner;

        /// <summary>The screen drawn, while the screen is open; null otherwise.</summary>
        public IBoardPageDesigner PageDesigner
        {
            get { return (IBoardPageDesigner)_pageDesigner; }
            set { _pageDesigner = value; }
        }

        /// <summary>Lets the drawn screen go; the screen's content stays in ControlsXaml.</summary>
        public void Dispose()
        {
            _pageDesigner = null;
        }
    }

    public static class ScreenConstants
    {
        /// <summary>The Guid of a blackboard screen until it is saved.</summary>
        public static readonly Guid DEFAULT_BLACKBOARD_SCREEN_ID = new Guid("00000000-0000-0000-0000-00000000b0ad");
    }

    /// <summary>Names by Guid, enumerated as DictionaryEntry like the capsule's callers read them.</summary>
    [Serializable]
    public class GuidNameTable : GenericSerializableHashtable<Guid, string>
    {
        public GuidNameTable() { }

        protected GuidNameTable(SerializationInfo info, StreamingContext context) : base(info, context) { }

        /// <summary>The entries as pairs, the way the lists of the capsule's dialogs read them.</summary>
        public List<TypedPair<Guid, string>> DataValuesSerialize
        {
            get { return this.Select(pair => new TypedPair<Guid, string>(pair.Key, pair.Value)).ToList(); }
        }

        public new IDictionaryEnumerator GetEnumerator()
        {
            return ((IDictionary)this).GetEnumerator();
        }
    }

    /// <summary>Which tabs of the sliding panel the capsule shows.</summary>
    [Serializable]
    public class SlidingPanelSettings
    {
        public bool IsLayoutTabVisible { get; set; } = true;

        public bool IsMenuTabVisible { get; set; } = true;

        public bool IsCrawlerTabVisible { get; set; } = true;

        public bool IsCartTabVisible { get; set; } = true;
    }

    /// <summary>An image of the capsule: its file name and its content.</summary>
    [Serializable]
    public class MediaMetaData
    {
        public string FileName { get; set; }

        public DateTime Added { get; set; }

        public byte[] Content { get; set; }

        public override string ToString()
        {
            return FileName;
        }
    }

    /// <summary>Orders media by file name.</summary>
    public class MediaMetaDataComparer : IComparer
    {
        public int Compare(object x, object y)
        {
            return string.Compare(((MediaMetaData)x).FileName, ((MediaMetaData)y).FileName, StringComparison.OrdinalIgnoreCase);
        }
    }

    /// <summary>A print template of the capsule: its cells.</summary>
    [Serializable]
    public partial class PrintTemplateData
    {
        public List<TemplateCellContent> TemplateCells { get; set; } = new List<TemplateCellContent>();
    }

    [Serializable]
    public partial class TemplateCellContent
    {
        /// <summary>The XAML of the cell's background image (a BoardBitmapImage), or empty.</summary>
        public string ImageBackgroundGuid { get; set; }
    }
}

namespace BoardUtilities
{
    /// <summary>The kinds of screens: screens, screen templates (masks), and the special ones.</summary>
    public enum ScreenType
    {
        Screen,
        Masks,
        Proactive,
        MainBlackBoard,
        HTML
    }

    /// <summary>Where a capsule is kept.</summary>
    public enum LocationEnum
    {
        Local,
        Remote,
        File
    }

    /// <summary>A drawn screen: the elements placed on it, and the controls among them.</summary>
    public interface IBoardPageDesigner
    {
        IList Children { get; }

        List<IBoardToolboxControl> AllChildren { get; }

        /// <summary>What holds the drawn screen (its tab).</summary>
        System.Windows.DependencyObject Parent { get; }
    }

    /// <summary>A control that can be put on a screen: its identity and the Guid of the screen it is on.</summary>
    public interface IBoardToolboxControl
    {
        Guid ID { get; set; }

        Guid OwnerScreen { get; set; }
    }
}
