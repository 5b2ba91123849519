// The smallest form of the screens, their page and toolbox controls, and the layouts on them, as the
// Valet wizard's Discover makes screens from templates. The capsule and layout parts own these types.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Media;
using BoardUtilities;

namespace BoardUtilities
{
    public class ControlConfigurationProperties
    {
        public Brush Background { get; set; }
    }

    public interface IBoardConfigurableControl
    {
        ControlConfigurationProperties ConfigurationProperties { get; }
    }

    public interface IBoardToolboxControl
    {
        Guid ID { get; set; }
        Guid OwnerScreen { get; set; }
    }

    public interface IBoardToolboxControlWithLayout : IBoardToolboxControl
    {
        BoardSharedStructures.Layout Layout { get; set; }
    }

    public interface ISelectorControl : IBoardToolboxControl
    {
        string SelectedDatabase { get; set; }
        int SelectedEntityIdx { get; set; }
    }

    public interface IBoardBaseContainerControl
    {
        Guid OwnerScreen { get; set; }
    }

    /// <summary>The page a screen's controls are placed on.</summary>
    public interface IBoardPageDesigner : IBoardConfigurableControl
    {
        /// <summary>The elements placed on the page.</summary>
        IList Children { get; }

        /// <summary>The toolbox controls of the page, those inside containers too.</summary>
        IEnumerable<IBoardToolboxControl> AllChildren { get; }
    }
}

namespace BoardSharedStructures
{
    public partial class Capsule
    {
        public Dictionary<Guid, Screen> Screens { get; set; } = new Dictionary<Guid, Screen>();

        /// <summary>The screens' names, by screen.</summary>
        public GenericSerializableHashtable<Guid, string> ScreenList { get; set; } = new GenericSerializableHashtable<Guid, string>();

        /// <summary>The screen the capsule opens on.</summary>
        public Guid HomeScreen { get; set; }
    }

    public partial class Screen : IDisposable
    {
        public Guid Guid { get; set; }
        public string ScreenName { get; set; }
        [NonSerialized] private IBoardPageDesigner m_PageDesigner;
        public IBoardPageDesigner PageDesigner { get { return m_PageDesigner; } set { m_PageDesigner = value; } }
        public ArrayList PrintList { get; set; } = new ArrayList();
        public ArrayList NotToPrintList { get; set; } = new ArrayList();

        /// <summary>Takes the controls off the page.</summary>
        public void Dispose()
        {
            if (PageDesigner != null)
                PageDesigner.Children.Clear();
        }
    }

    public partial class CoreLayout
    {
        /// <summary>Moves the layout to another database, keeping its axes and blocks.</summary>
        public void SetNewDatabaseWithoutResetting(string databaseName)
        {
            DatabaseName = databaseName;
        }
    }
}
