/*
 * Lists the current capsule's screen templates together with the screens assigned to each. The
 * list is rebuilt from the capsule's ScreenTemplateList and TemplatesMapping on every TemplateList
 * read. Handlers either dispatch workspace commands to the main window or edit TemplatesMapping
 * directly. They then raise a TemplateList change so bindings read the property again and see the
 * updated data.
 */
using System;
using System.Collections;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Data;
using GalaSoft.MvvmLight.Messaging;
using BoardSharedStructures.Security;
using BoardSharedStructures;
using BoardBaseClasses;
using BoardServerInterface;
using BoardUtilities;
using GalaSoft.MvvmLight.Command;
using Telerik.Windows.Controls;
using BoardCapsuleManager;
using BoardClientLibrary;
using EvvaRex;

namespace TelriVio
{
    /// <summary>
    /// Interaction logic for ScreenTemplateManager.xaml
    /// </summary>
    public partial class ScreenTemplateManager : BoardBindableUserControl, IBoardBaseWindow, IDisposable
    {
        public BoardModalWindow ModalDialog { get; set; }

        /// <summary>
        /// The collection object is reused, but every get clears and refills it. A value assigned
        /// through the setter is therefore replaced on the next read.
        /// </summary>
        private ObservableCollection<ScreenTemplateViewerTemplateEntity> m_templateList;
        public ObservableCollection<ScreenTemplateViewerTemplateEntity> TemplateList
        {
            get
            {
                if (m_templateList == null)
                {
                    this.m_templateList = new ObservableCollection<ScreenTemplateViewerTemplateEntity>();
                }
                m_templateList.Clear();
                // ScreenTemplateList maps template Guid to name, and TemplatesMapping maps screen
                // Guid to template Guid. Every template scans the whole mapping: with S1→T1, S2→T1
                // and S3→T2, template T1 lists S1 and S2.
                foreach (DictionaryEntry dictEntry in BoardContext.Current.CurrentCapsule.ScreenTemplateList)
                {
                    ScreenTemplateViewerTemplateEntity template = new ScreenTemplateViewerTemplateEntity();
                    template.Guid = (Guid)dictEntry.Key;
                    template.Name = (string)dictEntry.Value;

                    foreach (DictionaryEntry dictEntry2 in BoardContext.Current.CurrentCapsule.TemplatesMapping)
                    {
                        if ((Guid)dictEntry2.Value == template.Guid)
                        {
                            // The screen's display name is read from ScreenList using the mapped
                            // screen Guid.
                            template.ScreenList.Add(new ScreenTemplateViewerScreenListEntity((Guid)dictEntry2.Key, BoardContext.Current.CurrentCapsule.ScreenList[(Guid)dictEntry2.Key]));
                        }
                    }
                    m_templateList.Add(template);
                }

                return m_templateList;
            }
            set
            {
                m_templateList = value;
            }
        }

        private bool m_isOffice = false;
        public bool IsOfficeAddIn
        {
            get
            {
                return this.m_isOffice;
            }
            set
            {
                this.m_isOffice = value;
            }
        }


        public Button ButtonClose
        {
            get
            {
                return this.CloseButton;
            }
        }

        public ScreenTemplateManager() : base()
        {
            InitializeComponent();
        }

        private void DeleteTemplate_Click(object sender, RoutedEventArgs e)
        {
            // The button's Tag must hold the template Guid, otherwise the cast throws.
            Guid deletedTemplateGuid = (Guid)((Button)sender).Tag;
            WorkspaceCommands.RemoveTemplateFromManager.Execute(deletedTemplateGuid, Application.Current.MainWindow);
            // Raising the change makes the binding rebuild the list from the capsule, so the
            // removed template disappears.
            NotifyPropertyChanged("TemplateList");
        }

        private void EditTemplate_Click(object sender, RoutedEventArgs e)
        {
            // Here the Tag holds the template name, not its Guid.
            string editedTemplateName = (string)((Button)sender).Tag;
            WorkspaceCommands.GoToScreenTemplate.Execute(editedTemplateName, Application.Current.MainWindow);
            if (this.ModalDialog != null)
            {
                // The reference is cleared before Close, so a later click finds null and skips
                // closing again.
                BoardModalWindow dialog = this.ModalDialog;
                this.ModalDialog = null;
                dialog.Close(this);
            }
        }

        private void AddScreenToTemplate_Click(Guid templateGuid, Guid screenGuid)
        {
            // Assigning through the indexer keyed by screen Guid means a screen maps to at most
            // one template. Adding it again moves it.
            BoardContext.Current.CurrentCapsule.TemplatesMapping[screenGuid] = templateGuid;
            NotifyPropertyChanged("TemplateList");
            // Called after the mapping change, so it sees the updated entry for this screen.
            CapsuleManager.ApplyScreenTemplateBasedOnScreenGuid(BoardContext.Current.CurrentCapsule, screenGuid);
        }

        private void DeleteScreenFromTemplate_Click(Guid templateGuid, Guid screenGuid)
        {
            // Removal uses only the screen Guid. The templateGuid argument is not consulted.
            BoardContext.Current.CurrentCapsule.TemplatesMapping.Remove(screenGuid);
            NotifyPropertyChanged("TemplateList");
            CapsuleManager.ApplyScreenTemplateBasedOnScreenGuid(BoardContext.Current.CurrentCapsule, screenGuid);
        }


        public virtual void Dispose()
        {
            // Clears every binding set on this control.
            BindingOperations.ClearAllBindings(this);
            BindingOperations.ClearAllBindings(this);
        }
    }
}
