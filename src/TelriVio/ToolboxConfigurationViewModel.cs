/*
 * Lets an administrator enable toolbox tools and edit each tool's default formatting by creating a
 * live control from the tool's stored XAML. Loading reads the customization string from
 * BoardContext or falls back to the default toolbox, and moves mobile-only tools into a hidden
 * list so they are kept but not shown. Selecting a tool parses its XAML into
 * SelectedBoardBaseControl. Choosing another tool first writes the edits back through ApplyChanges
 * and disposes the old control. Save rebuilds every tool from a fresh instance that carries only
 * formatting properties, then serializes the list to the server and the context. CustomTextWriter
 * drops OwnerScreen and ID attributes from toolbox control elements during that serialization.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows.Markup;
using System.Windows.Media;
using System.Xml;
using BoardBaseClasses;
using BoardProcedures;
using BoardServerInterface;
using BoardSharedStructures;
using BoardUtilities;
using BoardUtilities.Globalization;
using Tool = BoardSharedStructures.Tool;

namespace TelriVio
{
    public class ToolboxConfigurationViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Static so the nested ToolModelWrapper can raise it when AvailableInWinClient changes;
        /// the flag is shared by every instance.
        /// </summary>
        public static bool NeedToSaveChangesToFile = false;
        private IToolBoxUtils m_ToolBox;
        /// <summary>
        /// Filled on the first SaveCustomXaml call with the names of the concrete
        /// IBoardToolboxControl types in the BoardToolbox assembly. It is then reused for the rest
        /// of the process.
        /// </summary>
        private static HashSet<string> _skipList;

        public string ToolBoxesListHelpText
        {
            get
            {
                return Localize.Me("Configure which objects of the Toolbox can be added to a screen when editing a Capsule. \nIf you wish that users don't utilize a certain object when editing a screen, un-tick the \"Enable\" check-box.\nThis will make the object's icon disabled and it won't be possible to drag&drop it on the Capsule screen.");
            }
        }

        public string FormatToolBoxHelpText
        {
            get
            {
                return Localize.Me("Define default format settings of toolbox objects such as colors and fonts in compliance to your Corporate Identity. \nSelect an object from the left panel then set properties for that object. Format settings are applied as defaults only to new objects added to a Capsule screen.\nExisting objects are not affected by changes made here.");
            }
        }

        public BoardBaseControl SelectedBoardBaseControl { get; set; }

        private ToolModelWrapper _selectedToolModel;
        public ToolModelWrapper SelectedToolModel
        {
            get
            {
                return _selectedToolModel;
            }
            set
            {
                _selectedToolModel = value;

                NotifyPropertyChanged("SelectedToolIsAvailableInWinclient");
            }
        }

        /// <summary>
        /// Mobile-only tools stay out of Controls but are appended again by Save, so they remain in
        /// the saved customization.
        /// </summary>
        private List<ToolModelWrapper> _toolExistingOnlyInMobile = new List<ToolModelWrapper>();
        private ObservableCollection<ToolModelWrapper> _tools = new ObservableCollection<ToolModelWrapper>();
        /// <summary>
        /// The setter ignores assignments; the collection instance is fixed and only changed in
        /// place.
        /// </summary>
        public ObservableCollection<ToolModelWrapper> Controls
        {
            get
            {
                return _tools;
            }
            set
            {
            }
        }

        public ToolboxConfigurationViewModel(IToolBoxUtils toolboxUtils)
        {
            m_ToolBox = toolboxUtils;
            // OnAvailableInWinClientChange is a static property, so it targets the most recently
            // constructed view model. Toggling any wrapper's AvailableInWinClient refreshes that
            // instance's AvailableControls and ThereAreAvailableControls.
            ToolModelWrapper.OnAvailableInWinClientChange = () =>
                {
                    NotifyPropertyChanged("AvailableControls");
                    NotifyPropertyChanged("ThereAreAvailableControls");
                };
        }


        public void LoadToolboxes()
        {
            string toolboxCustomization = BoardBaseClasses.BoardContext.Current.ToolboxCustomization;

            // An empty or null customization falls back to the default toolbox; otherwise the
            // stored models, with their layouts, are loaded.
            List<ToolModelWrapper> tools = string.IsNullOrEmpty(toolboxCustomization) ? LoadBoardDefaultToolboxes() : LoadCustomizedToolboxes(toolboxCustomization);

            ExcludeOnlyMobileToolsAndInsertTheOthers(tools);
        }

        /// <summary>
        /// Partitions the tools by ToolExistsOnlyForMobile while keeping their original order in
        /// each list. It then raises the derived properties because AvailableControls is computed
        /// from _tools.
        /// </summary>
        private void ExcludeOnlyMobileToolsAndInsertTheOthers(List<ToolModelWrapper> tools)
        {
            _toolExistingOnlyInMobile.Clear();

            foreach (var toolModel in tools.Where(t => m_ToolBox.ToolExistsOnlyForMobile(t.Tool)))
            {
                _toolExistingOnlyInMobile.Add(toolModel);
            }

            _tools.Clear();
            foreach (var toolModel in tools.Where(t => !m_ToolBox.ToolExistsOnlyForMobile(t.Tool)))
            {
                _tools.Add(toolModel);
            }

            NotifyPropertyChanged("AvailableControls");
            NotifyPropertyChanged("ThereAreAvailableControls");
        }

        /// <summary>
        /// Wraps every stored model as-is; unlike the default path, no Active filter is applied
        /// here.
        /// </summary>
        private List<ToolModelWrapper> LoadCustomizedToolboxes(string toolboxCustomization)
        {
            List<ToolModelWrapper> tools = new List<ToolModelWrapper>();

            var toolModels = m_ToolBox.LoadToolModels(toolboxCustomization);

            foreach (var toolModel in toolModels)
            {
                tools.Add(new ToolModelWrapper(toolModel));
            }

            return tools;
        }

        /// <summary>
        /// Reads only the first group of the default toolbox and skips any tool whose Active is not
        /// 1. These models carry no Layout, so HandleSelection builds a default layout for them.
        /// </summary>
        private List<ToolModelWrapper> LoadBoardDefaultToolboxes()
        {
            List<ToolModelWrapper> tools = new List<ToolModelWrapper>();

            var defaultToolBoxGroup = m_ToolBox.LoadDefaultBoardToolbox();
            ToolModel toolModel;

            foreach (var tool in defaultToolBoxGroup.Groups[0].Tools)
            {
                if (tool.Active != 1)
                {
                    continue;
                }

                toolModel = new ToolModel() { Tool = tool };

                tools.Add(new ToolModelWrapper(toolModel));
            }

            return tools;
        }

        /// <summary>
        /// The previous control is written back before its handler is detached and it is disposed,
        /// because ApplyChanges reads the live control.
        /// </summary>
        public void NewToolboxHasBeenSelected(ToolModelWrapper selectedToolModel)
        {
            if (SelectedToolModel != null)
            {
                ApplyChanges();
                SelectedBoardBaseControl.ConfigurationProperties.PropertyChanged -= ConfigurationProperties_PropertyChanged;
                SelectedBoardBaseControl.Dispose();
            }

            HandleSelection(selectedToolModel);
        }

        public void HandleSelection(ToolModelWrapper selectedToolModel)
        {
            // A null selection returns at once and leaves SelectedToolModel and
            // SelectedBoardBaseControl as they were.
            if (selectedToolModel == null)
            {
                return;
            }

            SelectedToolModel = selectedToolModel;

            SelectedBoardBaseControl = (BoardBaseControl)XamlReader.Parse(SelectedToolModel.Tool.Xaml);
            SelectedBoardBaseControl.OwnerScreen = BoardContext.Current.CurrentScreen.Guid;
            if (SelectedBoardBaseControl is IBoardToolboxControlWithLayout)
            {
                // Without a stored layout the control receives its default layout bound to the
                // current screen's default database. A stored layout is parsed, wired to its
                // events and rendered.
                if (SelectedToolModel.Layout == null)
                {
                    ((IBoardToolboxControlWithLayout)SelectedBoardBaseControl).Layout =
                        ((IBoardToolboxControlWithLayout)SelectedBoardBaseControl).GetDefaultLayout();
                    ((IBoardToolboxControlWithLayout)SelectedBoardBaseControl).Layout.CoreLayout.DatabaseName =
                        BoardContext.Current.CurrentScreen.DefaultDatabase;
                }
                else
                {
                    ((IBoardToolboxControlWithLayout)SelectedBoardBaseControl).Layout =
                        (Layout)XamlReader.Parse(SelectedToolModel.Layout);
                    ((IBoardToolboxControlWithLayout)SelectedBoardBaseControl).ControlEventsInitialization();
                    ((IBoardToolboxControlWithLayout)SelectedBoardBaseControl).ShowResult();
                }
            }

            // Containers other than trellis controls get one placeholder child. ApplyChanges
            // clears the child list before serializing, so the placeholder is not saved.
            if (SelectedBoardBaseControl is IBoardBaseContainerControl && !(SelectedBoardBaseControl is IBoardTrellisControl))
            {
                ((IBoardBaseContainerControl)SelectedBoardBaseControl).AddControl(new BoardBaseControl());
            }

            // The handler removes itself on the first property change, so it only marks the
            // toolbox as changed once per selection.
            SelectedBoardBaseControl.ConfigurationProperties.PropertyChanged += ConfigurationProperties_PropertyChanged;
        }

        /// <summary>
        /// Rebuilds both the visible and the mobile-only lists from the defaults, dropping stored
        /// layouts and formatting until Save persists the reset.
        /// </summary>
        public void ApplyReset()
        {
            _tools.Clear();
            var tools = LoadBoardDefaultToolboxes();
            ExcludeOnlyMobileToolsAndInsertTheOthers(tools);

            NeedToSaveChangesToFile = true;
        }

        /// <summary>
        /// Copies the live control back into the selected model. The Layout XAML is stored only
        /// when it differs and has at least one block; an empty layout keeps the previous value.
        /// The layout is then detached so the control XAML written next does not carry it, since it
        /// is kept separately in SelectedToolModel.Layout.
        /// </summary>
        void ApplyChanges()
        {
            if (SelectedBoardBaseControl is IBoardToolboxControlWithLayout && ((IBoardToolboxControlWithLayout)SelectedBoardBaseControl).Layout != null)
            {
                var layoutXaml = XamlWriter.Save(((IBoardToolboxControlWithLayout)SelectedBoardBaseControl).Layout);
                if (SelectedToolModel.Layout != layoutXaml && ((IBoardToolboxControlWithLayout)SelectedBoardBaseControl).Layout.CoreLayout.Blocks.Count > 0)
                {
                    SelectedToolModel.Layout = layoutXaml;
                    NeedToSaveChangesToFile = true;
                }

                ((IBoardToolboxControlWithLayout)SelectedBoardBaseControl).Layout = null;
            }

            if (SelectedBoardBaseControl is IBoardBaseContainerControl)
            {
                ((IBoardBaseContainerControl)SelectedBoardBaseControl).GetControlList().Clear();
            }

            SelectedToolModel.Tool.Xaml = SaveCustomXaml(SelectedBoardBaseControl);
        }

        /// <summary>
        /// Applies the selected control's pending edits first so they reach its Xaml before every
        /// tool is rebuilt.
        /// </summary>
        public void Save()
        {
            if (SelectedToolModel != null)
            {
                ApplyChanges();
            }

            // The visible tools come first, followed by the mobile-only ones.
            var allTools = new List<ToolModelWrapper>(_tools);
            foreach (var tool in _toolExistingOnlyInMobile)
            {
                allTools.Add(tool);
            }

            var toolboxToSave = allTools.Select(GetSanitizedToolboxModel).ToList();
            string toolbox = SerializationHelper.SerializeToXmlString(toolboxToSave);

            BoardServerInterface.BoardServerInterface.SaveToolboxCustomization(toolbox);

            // The context receives the same string sent to the server, so a later LoadToolboxes
            // reads what was just saved.
            BoardContext.Current.ToolboxCustomization = toolbox;
            NeedToSaveChangesToFile = false;
        }

        static ToolboxConfigurationViewModel()
        {
            
        }

        /// <summary>
        /// CurrentScreen is nulled while the control is serialized and is restored in finally, even
        /// when serialization throws.
        /// </summary>
        private string SaveCustomXaml(BoardBaseControl boardBaseControl)
        {
            var currentScreen = BoardBaseClasses.BoardContext.Current.CurrentScreen;
            try
            {
                BoardBaseClasses.BoardContext.Current.CurrentScreen = null;
                var stringBuilder = new StringBuilder();

                if (_skipList == null)
                {
                    var assembly = Assembly.Load("BoardToolbox");
                    var skipList = assembly.GetTypes().Where(t => typeof(IBoardToolboxControl).IsAssignableFrom(t) && !t.IsAbstract)
                        .Select(cond => cond.Name).ToList();
                    _skipList = new HashSet<string>(skipList);
                }


                // Pager and selector controls have their database reset before they are written.
                if (boardBaseControl is IPagerControl)
                    ((IPagerControl)boardBaseControl).ResetDataBase();
                else if (boardBaseControl is ISelectorControl)
                    ((ISelectorControl)boardBaseControl).ResetDataBase();

                // Writing through CustomTextWriter drops OwnerScreen and ID attributes on elements
                // named in _skipList.
                using (var myWriter = new CustomTextWriter(new StringWriter(stringBuilder), _skipList))
                {
                    XamlWriter.Save(boardBaseControl, myWriter);

                    string xaml = stringBuilder.ToString();
                    return xaml;
                }
            }
            finally
            {
                BoardContext.Current.CurrentScreen = currentScreen;
            }
        }

        /// <summary>
        /// Parses the stored XAML and creates a new instance of the same type through its public
        /// parameterless constructor. It copies only formatting-attributed properties plus Width
        /// and Height, so every other setting on the saved control returns to the type's defaults.
        /// Both temporary controls are disposed before returning.
        /// </summary>
        private ToolModel GetSanitizedToolboxModel(ToolModelWrapper toolModel)
        {
            var originalTool = (BoardBaseControl)XamlReader.Parse(toolModel.Tool.Xaml);
            var constructorInfo = originalTool.GetType().GetConstructor(Type.EmptyTypes);
            var cleanTool = (BoardBaseControl)constructorInfo.Invoke(null);

            CopyFormattingAttribute(originalTool, cleanTool);
            cleanTool.Width = originalTool.Width;
            cleanTool.Height = originalTool.Height;

            var wrappedToolboxModel = new ToolModel() { Tool = toolModel.Tool };
            wrappedToolboxModel.Tool.Xaml = SaveCustomXaml(cleanTool);
            wrappedToolboxModel.Layout = toolModel.Layout;

            originalTool.Dispose();
            cleanTool.Dispose();

            return wrappedToolboxModel;
        }


        private static bool IsFormattingProperty(ICustomAttributeProvider prop)
        {
            // Inherited attributes count as well because inherit is passed as true.
            return prop.GetCustomAttributes(typeof(IsFormattingSettingAttribute), true).Length > 0;
        }

        /// <summary>
        /// Only public instance properties that are both readable and writable and marked as
        /// formatting settings are transferred between the two ConfigurationProperties objects.
        /// </summary>
        private void CopyFormattingAttribute(BoardBaseControl tool, BoardBaseControl cleanTool)
        {
            var properties = tool.ConfigurationProperties.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance);
            foreach (var prop in properties)
            {
                if (prop.CanRead && prop.CanWrite)
                {
                    if (IsFormattingProperty(prop))
                    {
                        prop.SetValue(cleanTool.ConfigurationProperties,
                            prop.GetValue(tool.ConfigurationProperties, null), null);
                    }
                }
            }
        }

        /// <summary>
        /// The toolbox is marked as changed, and the handler detaches itself so later changes on
        /// the same control do nothing here.
        /// </summary>
        private void ConfigurationProperties_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            SelectedBoardBaseControl.ConfigurationProperties.PropertyChanged -= ConfigurationProperties_PropertyChanged;
            NeedToSaveChangesToFile = true;
        }

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        public void NotifyPropertyChanged(string info)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }

        #endregion 

        public List<ToolModelWrapper> _availableControls;
        /// <summary>
        /// Recomputed from Controls on every read, so it reflects the current AvailableInWinClient
        /// values.
        /// </summary>
        public List<ToolModelWrapper> AvailableControls
        {
            get
            {
                return Controls.Where(t => t.AvailableInWinClient).ToList();
            }
        }
        public bool ThereAreAvailableControls
        {
            get { return AvailableControls.Count > 0; }
        }

        /// <summary>
        /// Adapts a ToolModel for binding. Layout and Tool pass straight through to the wrapped
        /// model.
        /// </summary>
        public class ToolModelWrapper
        {
            public static Action OnAvailableInWinClientChange { get; set; }
            private readonly ToolModel _toolModel;

            public string Layout
            {
                get { return _toolModel.Layout; }
                set { _toolModel.Layout = value; }
            }

            public Tool Tool
            {
                get { return _toolModel.Tool; }
                set { _toolModel.Tool = value; }
            }

            public string ToolName
            {
                get { return Localize.Me(_toolModel.Tool.ToolName); }
            }

            public ImageSource ImageSource
            {
                // A new ImageSource is converted from the stored image string on every read.
                get { return (ImageSource)new System.Windows.Media.ImageSourceConverter().ConvertFromString(_toolModel.Tool.Image); }
            }

            /// <summary>
            /// The flag is stored as a number. Reads map 0 to false and any nonzero value to true.
            /// Writes store 1 or 0, raise the static dirty flag and invoke the static change
            /// callback.
            /// </summary>
            public bool AvailableInWinClient
            {
                get { return Convert.ToBoolean(_toolModel.Tool.AvailableInWinClient); }

                set
                {
                    NeedToSaveChangesToFile = true;
                    _toolModel.Tool.AvailableInWinClient = value ? 1 : 0;
                    OnAvailableInWinClientChange();
                }
            }

            public ToolModelWrapper(ToolModel toolModel)
            {
                _toolModel = toolModel;
            }
        }

    }

    /// <summary>
    /// An XmlTextWriter that suppresses attributes. _skip records whether the current element is in
    /// the skip list, and _elementSkipped records whether the attribute now being written is being
    /// dropped.
    /// </summary>
    public class CustomTextWriter : XmlTextWriter
    {
        private bool _elementSkipped = false;
        HashSet<string> _skipList;
        bool _skip;

        public CustomTextWriter(TextWriter w, HashSet<string> skipList) : base(w)
        {
            _skipList = skipList;
            _skip = false;
        }

        /// <summary>
        /// Drops the closing part of a suppressed attribute and resets the flag so the next
        /// attribute is written normally.
        /// </summary>
        public override void WriteEndAttribute()
        {
            if (!_elementSkipped)
                base.WriteEndAttribute();
            _elementSkipped = false;
        }

        /// <summary>
        /// Discards the attribute value while a suppressed attribute is open; otherwise the text is
        /// written unchanged.
        /// </summary>
        public override void WriteString(string text)
        {
            if (_elementSkipped)
                return;
            
            base.WriteString(text);
        }
        
        public override void WriteStartElement(string prefix, string localName, string ns)
        {
            // Decided for each start tag and not restored when a child element closes, so
            // attribute checks follow the most recently started element.
            _skip = _skipList.Contains(localName);

            base.WriteStartElement(prefix, localName, ns);
           
        }

        /// <summary>
        /// Only OwnerScreen and ID on skip-listed elements are suppressed. For example, ID="5" on
        /// such an element loses its name, value and end, while any other attribute or element is
        /// written unchanged.
        /// </summary>
        public override void WriteStartAttribute(string prefix, string localName, string ns)
        {
            if (_skip)
            {
                if (localName == "OwnerScreen" || localName == "ID")
                {
                    _elementSkipped = true;
                    return;
                }
            }
            _elementSkipped = false;
            base.WriteStartAttribute(prefix, localName, ns);
        }
    }
}
