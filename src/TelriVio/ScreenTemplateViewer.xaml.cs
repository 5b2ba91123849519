using System;
using System.Windows;
using System.Windows.Controls;
using BoardClientLibrary;
using BoardBaseClasses;
using ActiproSoftware.Windows.Controls.Ribbon.Controls;

namespace TelriVio
{
    public partial class ScreenTemplateViewer : BoardBaseClasses.BoardBindableUserControl
    {
        #region Class Constructors
        public ScreenTemplateViewer()
        {
            this.InitializeComponent();
        }
        #endregion

        #region Public Events
        /// <summary>
        /// Add screen to template handler
        /// </summary>
        public delegate void AddScreenToTemplateHandler(Guid templateGuid, Guid screenGuid);
        /// <summary>
        /// Add screen to template event definition
        /// </summary>
        public event AddScreenToTemplateHandler AddScreenToTemplate;

        /// <summary>
        /// Delete screen from template handler
        /// </summary>
        public delegate void DeleteScreenFromTemplateHandler(Guid templateGuid, Guid screenGuid);
        /// <summary>
        /// Delete screen from template event definition
        /// </summary>
        public event DeleteScreenFromTemplateHandler DeleteScreenFromTemplate;

        /// <summary>
        /// Delete template handler
        /// </summary>
        public delegate void TemplateDeleteHandler(object sender, RoutedEventArgs e);
        /// <summary>
        /// Delete template event definition
        /// </summary>
        public event TemplateDeleteHandler DeleteTemplate;

        /// <summary>
        /// Edit template handler
        /// </summary>
        public delegate void TemplateEditHandler(object sender, RoutedEventArgs e);
        /// <summary>
        /// Edit template event definition
        /// </summary>
        public event TemplateEditHandler EditTemplate;
        #endregion

        #region Public Dependency Properties
        /// <summary>
        /// ScreenTemplate property
        /// </summary>
        public static DependencyProperty ScreenTemplateProperty = DependencyProperty.Register("ScreenTemplate", typeof(ScreenTemplateViewerTemplateEntity), typeof(ScreenTemplateViewer));
        #endregion

        #region Public Properties
        /// <summary>
        /// Screen template property
        /// </summary>
        public ScreenTemplateViewerTemplateEntity ScreenTemplate
        {
            get { return (ScreenTemplateViewerTemplateEntity)GetValue(ScreenTemplateProperty); }
            set { SetValue(ScreenTemplateProperty, value); }
        }

        /// <summary>
        /// Available screens property
        /// </summary>
        public string[] AvailableScreens
        {
            get
            {
                // With no current capsule the combo gets no items.
                if (BoardContext.Current.CurrentCapsule == null)
                {
                    return null;
                }
                // Copies the capsule's screen names and sorts them alphabetically so the combo
                // order does not depend on the dictionary order.
                string[] screens = new string[BoardContext.Current.CurrentCapsule.ScreenList.Count];
                BoardContext.Current.CurrentCapsule.ScreenList.Values.CopyTo(screens, 0);
                Array.Sort(screens);
                return screens;
            }
        }
        #endregion

        #region Control Events
        /// <summary>
        /// Screen template remove (close button) event
        /// </summary>
        /// <param name="sender">Handle requested by</param>
        /// <param name="e">Event arguments</param>
        private void ScreenTemplateRemove_Click(object sender, ActiproSoftware.Windows.Controls.Ribbon.Controls.ExecuteRoutedEventArgs e)
        {
            // Tag holds the screen Guid bound in the item template, so the cast relies on that
            // binding.
            DeleteButton removeButton = (DeleteButton)sender;
            if (DeleteScreenFromTemplate != null)
            {
                // The control only raises the request; removing the screen from ScreenList is left
                // to the handler.
                DeleteScreenFromTemplate(this.ScreenTemplate.Guid, (Guid)removeButton.Tag);
            }
        }

        /// <summary>
        /// Screen template add button event
        /// </summary>
        /// <param name="sender">Handle requested by</param>
        /// <param name="e">Event arguments</param>
        private void ScreenTemplateAdd_Click(object sender, RoutedEventArgs e)
        {
            // The Add button's Tag is bound to the combo selection, so it is null until a screen
            // is picked and the click then does nothing.
            string item = null;
            Guid guid = Guid.Empty;
            if (((System.Windows.Controls.Button)sender).Tag != null)
            {
                item = ((System.Windows.Controls.Button)sender).Tag.ToString();
            }
            else
            {
                return;
            }
            // Looks the selected name up in the capsule screen list to get its Guid; if several
            // screens share the name, the last match wins.
            foreach (System.Collections.DictionaryEntry entry in BoardContext.Current.CurrentCapsule.ScreenList)
            {
                if (item == (string)entry.Value)
                {
                    guid = (Guid)entry.Key;
                }
            }

            // A name not found in the capsule leaves Guid.Empty, and nothing is raised.
            if ((guid != Guid.Empty) && (AddScreenToTemplate != null))
            {
                AddScreenToTemplate(this.ScreenTemplate.Guid, guid);
            }
        }
        #region Template Event Handlers
        /// <summary>
        /// Screen template edit button event
        /// </summary>
        /// <param name="sender">Handle requested by</param>
        /// <param name="e">Event arguments</param>
        private void ScreenTemplateEdit_Click(object sender, RoutedEventArgs e)
        {
            if (EditTemplate != null)
            {
                EditTemplate(sender, e);
            }
        }
        /// <summary>
        /// Screen template delete button event
        /// </summary>
        /// <param name="sender">Handle requested by</param>
        /// <param name="e">Event arguments</param>
        private void ScreenTemplateDelete_Click(object sender, RoutedEventArgs e)
        {
            if (DeleteTemplate != null)
            {
                DeleteTemplate(sender, e);
            }
        }
        #endregion
        #endregion
    }
}
