using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Media;
using System.Xml.Serialization;

namespace BoardSharedStructures
{
    /// <summary>A tool of the toolbox: a control that can be put on a screen, as XAML.</summary>
    [Serializable]
    public class Tool
    {
        public string ToolName { get; set; }

        /// <summary>The pack URI of the tool's icon.</summary>
        public string Image { get; set; }

        /// <summary>The XAML of the control the tool puts on a screen, with its default settings.</summary>
        public string Xaml { get; set; }

        /// <summary>1 when the tool is in the toolbox.</summary>
        public int Active { get; set; } = 1;

        /// <summary>1 when users may put the tool on screens in this client.</summary>
        public int AvailableInWinClient { get; set; } = 1;
    }

    /// <summary>A tool with the default layout (XAML) of its control, as the toolbox customization keeps it.</summary>
    [Serializable]
    public class ToolModel
    {
        public Tool Tool { get; set; }

        public string Layout { get; set; }
    }

    /// <summary>The toolbox: groups of tools.</summary>
    public class ToolBox
    {
        public List<ToolGroup> Groups { get; set; } = new List<ToolGroup>();
    }

    public class ToolGroup
    {
        public string Name { get; set; }

        public List<Tool> Tools { get; set; } = new List<Tool>();
    }

    /// <summary>The corporate colour palette and what else the colour pickers offer.</summary>
    public class CorporateColorConfigurations
    {
        public bool AllowUseOfTransparent { get; set; } = true;

        public bool AllowUseOfMoreOptions { get; set; } = true;

        public List<ColorWithComment> Colors { get; set; } = new List<ColorWithComment>();
    }

    /// <summary>A corporate colour and the guideline for its use.</summary>
    public class ColorWithComment
    {
        public Color Color { get; set; }

        public string Comment { get; set; }
    }
}

namespace BoardUtilities
{
    /// <summary>Marks the settings of a control that are formatting (colours, fonts), which the corporate identity sets as defaults.</summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class IsFormattingSettingAttribute : Attribute
    {
    }

    /// <summary>A control that shows a layout of the database.</summary>
    public interface IBoardToolboxControlWithLayout : IBoardToolboxControl
    {
        BoardSharedStructures.Layout Layout { get; set; }

        BoardSharedStructures.Layout GetDefaultLayout();

        void ControlEventsInitialization();

        void ShowResult();

        /// <summary>Gives the control a new layout of its kind, on the database of its screen.</summary>
        void CreateLayout();

        /// <summary>Whether the layout can be run (it has blocks to show).</summary>
        bool CanExecute();

        /// <summary>Readies the control to be copied into the cart, and after it was.</summary>
        void PrepareForPinboard();

        void AfterPinboard();
    }

    /// <summary>A container that repeats its content for each member (a trellis).</summary>
    public interface IBoardTrellisControl
    {
    }

    /// <summary>A control that pages through the members of an entity of a database.</summary>
    public interface IPagerControl
    {
        /// <summary>Forgets the database the control was set on.</summary>
        void ResetDataBase();
    }

    /// <summary>A control that selects members of an entity of a database.</summary>
    public interface ISelectorControl : IBoardToolboxControl
    {
        string SelectedDatabase { get; set; }

        int SelectedEntityIdx { get; set; }

        /// <summary>Forgets the database the control was set on.</summary>
        void ResetDataBase();
    }

    /// <summary>A control on a screen where the user may enter data through its layout.</summary>
    public interface IDataEntryControl : IBoardToolboxControl
    {
        BoardSharedStructures.Layout Layout { get; }
    }

    /// <summary>The toolbox of the screen renderer: its default tools and a customization read back.</summary>
    public interface IToolBoxUtils
    {
        BoardSharedStructures.ToolBox LoadDefaultBoardToolbox();

        /// <summary>The tools of a toolbox customization (SerializationHelper.SerializeToXmlString of a list of ToolModel).</summary>
        List<BoardSharedStructures.ToolModel> LoadToolModels(string toolboxCustomization);

        /// <summary>Whether the tool's control exists only in the mobile client.</summary>
        bool ToolExistsOnlyForMobile(BoardSharedStructures.Tool tool);
    }

    public static partial class SerializationHelper
    {
        public static string SerializeToXmlString<T>(T value)
        {
            using (var writer = new StringWriter())
            {
                new XmlSerializer(typeof(T)).Serialize(writer, value);
                return writer.ToString();
            }
        }

        public static T DeserializeFromXmlString<T>(string xml)
        {
            using (var reader = new StringReader(xml))
                return (T)new XmlSerializer(typeof(T)).Deserialize(reader);
        }
    }
}
