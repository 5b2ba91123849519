// Stand-in for the screen renderer's toolbox, which is not rebuilt: a few plain controls that can be
// put on screens, and the toolbox that lists them as tools (the XAML of each control).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Xml;
using BoardBaseClasses;
using BoardSharedStructures;
using BoardUtilities;

namespace BoardToolbox.Controls
{
    /// <summary>A text on a screen.</summary>
    public class LabelControl : BoardBaseControl
    {
        public static readonly DependencyProperty TextProperty = DependencyProperty.Register("Text", typeof(string), typeof(LabelControl), new PropertyMetadata("Label"));

        public LabelControl()
        {
            Width = 120;
            Height = 30;
            var text = new TextBlock { VerticalAlignment = VerticalAlignment.Center };
            text.SetBinding(TextBlock.TextProperty, new Binding("Text") { Source = this });
            Content = text;
        }

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }
    }

    /// <summary>A filled area on a screen (a panel behind other controls).</summary>
    public class ShapeControl : BoardBaseControl
    {
        public ShapeControl()
        {
            Width = 160;
            Height = 100;
        }
    }
}

namespace BoardToolbox
{
    /// <summary>The toolbox of this client: its tools, and a customization of them read back.</summary>
    public class ToolBoxUtils : IToolBoxUtils
    {
        private const string Namespace = "clr-namespace:BoardToolbox.Controls;assembly=BoardToolbox";

        public ToolBox LoadDefaultBoardToolbox()
        {
            var group = new ToolGroup { Name = "Objects" };
            group.Tools.Add(NewTool("Label", "LabelControl"));
            group.Tools.Add(NewTool("Shape", "ShapeControl"));
            group.Tools.Add(NewTool("Data View", "DataViewControl"));
            group.Tools.Add(NewTool("Chart", "ChartControl"));
            group.Tools.Add(NewTool("Pager", "PagerControl"));
            return new ToolBox { Groups = { group } };
        }

        private static Tool NewTool(string name, string control)
        {
            return new Tool
            {
                ToolName = name,
                Image = "pack://application:,,,/BoardToolbox;component/Images/" + control + ".png",
                Xaml = string.Format("<{0} xmlns=\"{1}\" />", control, Namespace)
            };
        }

        public List<ToolModel> LoadToolModels(string toolboxCustomization)
        {
            return SerializationHelper.DeserializeFromXmlString<List<ToolModel>>(toolboxCustomization);
        }

        /// <summary>True when the tool's control is not one of this toolbox's controls.</summary>
        public bool ToolExistsOnlyForMobile(Tool tool)
        {
            var document = new XmlDocument();
            document.LoadXml(tool.Xaml);
            var type = typeof(ToolBoxUtils).Assembly.GetType("BoardToolbox.Controls." + document.DocumentElement.LocalName);
            return type == null || !typeof(IBoardToolboxControl).IsAssignableFrom(type);
        }
    }
}
