/*
 * Shows a settings dialog for a list of toolbox controls. The constructor builds the tabs for
 * those controls and collects the configuration controls they produce. OK runs a settings check
 * and writes every control's values only when the check leaves the click unhandled. Dispose
 * empties the tab tree depth-first and clears the bindings. OkButton and CancelButton give the
 * caller the two XAML buttons.
 */
namespace BoardToolboxControlConfigurator
{
    using BoardBaseClasses;
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Controls;
    using TelriVio;
    using BoardClientLibrary;
    using System;
    using System.Windows.Data;

    public partial class ToolboxControlConfiguratorWindow : BoardBindableUserControl, IBoardBaseWindow, IDisposable
    {
        /// <summary>
        /// Backs IsOfficeAddIn; its setter raises a change notice for BannerHorizontalImagePath,
        /// not for IsOfficeAddIn, so bindings on that path are read again when the flag changes.
        /// </summary>
        private bool m_isOffice;
        private string m_title;
        /// <summary>
        /// Filled by CreateSettingWindow through a ref argument in the constructor, which is the
        /// only place a readonly field can be passed by ref. The OK check, Apply and the ApplyOnOk
        /// switch all use this same list.
        /// </summary>
        private readonly List<BoardSharedStructures.BoardBaseClasses.IConfigurationControl> m_allTheControls;

        public Button OkButton
        {
            get { return this.ButtonOk; }
        }

        public Button CancelButton
        {
            get { return this.ButtonCancel; }
        }

        /// <summary>
        /// The setter raises a change notice, so bindings to Title pick up the text the constructor
        /// sets.
        /// </summary>
        public string Title
        {
            get
            {
                return m_title;
            }
            set
            {
                m_title = value;
                this.NotifyPropertyChanged("Title");
            }
        }

        public bool IsOfficeAddIn
        {
            get
            {
                return m_isOffice;
            }
            set
            {
                m_isOffice = value;
                NotifyPropertyChanged("BannerHorizontalImagePath");
            }
        }

        public ToolboxControlConfiguratorWindow(List<BoardBaseControl> toolboxControls, string selectedObjectName, bool showOnlySpecificTabs = false)
        {
            InitializeComponent();
            // With no object name the generic text is localized; otherwise the template is
            // localized first and the name is inserted, so "Chart1" gives the localized form of
            // "Configure the Chart1 Settings".
            Title = String.IsNullOrEmpty(selectedObjectName) ? BoardUtilities.Globalization.Localize.Me("Configure the Settings") : String.Format(BoardUtilities.Globalization.Localize.Me("Configure the {0} Settings"), selectedObjectName);
            // Builds the setting tabs inside _tabControl for the given controls and returns the
            // configuration controls in m_allTheControls.
            TabControlUtilities.CreateSettingWindow(_tabControl, toolboxControls, ref m_allTheControls, TabControlUtilities.SpecifictTabToShow.AllTabs);
            // The settings go into the controls on OK only, so Cancel leaves them as they were.
            m_allTheControls.ForEach(c => c.ApplyOnOk = true);
        }

        /// <summary>
        /// Validation is delegated with the event args passed by ref, so the checker can mark the
        /// click handled and keep the dialog open when a setting is invalid; once it accepted them,
        /// the settings are written into the controls.
        /// </summary>
        private void ButtonOk_Click(object sender, RoutedEventArgs e)
        {
            BoardClientUtils.CheckSettings(ref e, m_allTheControls);
            if (!e.Handled)
                m_allTheControls.ForEach(c => c.Apply());
        }

        private void ButtonCancel_Click(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Expects each tab's content to be a ContentControl that wraps a Panel. That panel's
        /// children are released before the tab's content is dropped, and then the tab items are
        /// cleared, the tab control reference is set to null and every binding on this control is
        /// cleared.
        /// </summary>
        public virtual void Dispose()
        {
            foreach (TabItem ti in _tabControl.Items)
            {
                ClearChildren(((ti.Content as ContentControl).Content as Panel).Children);
                ti.Content = null;
            }
            _tabControl.Items.Clear();

            if (this._tabControl != null)
            {
                this._tabControl.Items.Clear();
            }
            this._tabControl = null;

            BindingOperations.ClearAllBindings(this);
        }

        private static void ClearChildren(UIElementCollection children)
        {
            // Each pass handles the child at index 0 and removes it at the end, so the loop stops
            // once no child is left. For example, [Grid{TextBox}, Label] clears the TextBox inside
            // the Grid, removes the Grid and then the Label.
            while (children.Count != 0)
            {
                var child = children[0];

                // Referenced objects are detached before anything below disposes the child or its
                // content.
                if (child is BoardSharedStructures.BoardBaseClasses.IConfigurationControl)
                {
                    (child as BoardSharedStructures.BoardBaseClasses.IConfigurationControl).ReferenceObjs = null;
                }

                if (child is ItemsControl)
                {
                    (child as ItemsControl).ItemsSource = null;
                }


                if (child is ContentControl)
                {
                    // A panel held as content is emptied but stays in place; any other content is
                    // disposed if it is IDisposable and then detached.
                    if ((child as ContentControl).Content is Panel)
                    {
                        ClearChildren(((child as ContentControl).Content as Panel).Children);
                    }
                    else
                    {
                        if ((child as ContentControl).Content is IDisposable)
                        {
                            ((child as ContentControl).Content as IDisposable).Dispose();
                        }

                        (child as ContentControl).Content = null;
                    }
                }

                // Nested panels are emptied recursively, so a whole subtree is cleared before its
                // root is disposed and removed.
                if (child is Panel)
                    ClearChildren((child as Panel).Children);

                if (child is IDisposable)
                    (child as IDisposable).Dispose();


                children.RemoveAt(0);
            }
        }

        private void Window_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Enter typed into any text box is marked handled, so later handlers on the route that
            // skip handled events do not act on it.
            if (e.Key == System.Windows.Input.Key.Enter && e.OriginalSource is TextBox)
            {
                e.Handled = true;
            }
        }
    }
}
