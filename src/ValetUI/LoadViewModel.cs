/*
 * Drives the load step. It shows the cubes and entity tree of the selected database, holds the
 * discover, replace and big-data options, and runs the merge. MergeCommand calls Merge, which
 * blends the model on the server, optionally runs discovery, and then sends CloseValetMessage. A
 * RefreshValetModelMessage re-reads the lists and sets the discover and replace options back to
 * checked.
 */
namespace ValetUI
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;
    using GalaSoft.MvvmLight.Messaging;
    using GalaSoft.MvvmLight;

    using GalaSoft.MvvmLight.Command;
    using BoardClientLibrary.Valet;
    using BoardSharedStructures;
    using System.Windows.Threading;
    using BoardUtilities;

    public class LoadViewModel : ValetViewModelBase
    {
        private ValetModel _model;
        private string m_selectedDataBase = string.Empty;
        private DataDictionary m_DataDictionary;
        /// <summary>
        /// Starts collapsed. Merge makes it visible, and only a failing Blend collapses it again.
        /// </summary>
        private Visibility m_ProcessingVisibility = Visibility.Collapsed;
        private bool m_IsDiscoverChecked;
        private bool m_replaceChecked;            

        public RelayCommand MergeCommand { get; private set; }
        /// <summary>
        /// The model.
        /// </summary>
        public ValetModel Model
        {
            get
            {
                return _model;
            }
            set
            {
                _model = value;
                RaisePropertyChanged(() => Model);
            }
        }

        public List<CubeClass> Cubes
        {
            get
            {
                return Model.GetCubeList(DataDictionary);
            }
        }

        public List<LoadEnt> Entities
        {
            get
            {
                // The dictionary is fetched from the server on every read, not taken from the
                // cached DataDictionary property.
                var stuff = Model.GetEntitiesTree(ServerCallService.Service.GetDataDictionary(Model.SelectedDatabase)).Select(
                    entcl => new LoadEnt() { EntityClass = entcl }).ToList();

                return stuff;
            }
        }

        private DataDictionary DataDictionary
        {
            get
            {
                if (string.IsNullOrEmpty(Model.SelectedDatabase))
                {
                    throw new Exception(BoardUtilities.Globalization.Localize.Me("No db selected"));
                }
                else if (m_DataDictionary == null || m_selectedDataBase != Model.SelectedDatabase)
                {
                    m_DataDictionary = ServerCallService.Service.GetDataDictionary(Model.SelectedDatabase);
                    m_selectedDataBase = Model.SelectedDatabase;
                }

                return m_DataDictionary;
            }
        }

        public bool IsDiscoverChecked
        {
            get { return m_IsDiscoverChecked; }
            set { m_IsDiscoverChecked = value; RaisePropertyChanged(() => IsDiscoverChecked); }
        }

        public bool IsReplaceChecked
        {
            get { return m_replaceChecked; }
            set { m_replaceChecked = value; RaisePropertyChanged(() => IsReplaceChecked); }
        }

        public bool IsBigDataChecked
        {
            // The value lives on the model, so a change made elsewhere reaches the view only when
            // a refresh raises this property.
            get { return Model.IsBigData; }
            set { Model.IsBigData = value; RaisePropertyChanged(() => IsBigDataChecked); }
        }

        public Visibility ProcessingVisibility
        {
            get
            {
                return m_ProcessingVisibility;
            }
            set
            {
                m_ProcessingVisibility = value; RaisePropertyChanged(() => ProcessingVisibility);

            }
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="model">The model.</param>
        public LoadViewModel(ValetModel model)
        {
            Messenger.Default.Register<RefreshValetModelMessage>(this, (mess) => RefreshValetModel());

            MergeCommand = new RelayCommand(Merge);
            Model = model;
        }

        private void Merge()
        {
            // Set before the work is queued, so the visible state can be drawn before the blocking
            // server call.
            ProcessingVisibility = Visibility.Visible;
            // Invoke waits until the callback has run. ApplicationIdle priority lets queued work
            // of higher priority, such as layout and rendering, run first.
            Dispatcher.CurrentDispatcher.Invoke(DispatcherPriority.ApplicationIdle,
            new DispatcherOperationCallback((o) => 
            {
                BoardUtilities.MouseManager.SetWait();
                try
                {
                    ServerCallService.Service.Blend(this.Model, this.IsReplaceChecked);
                }
                catch
                {
                    // On failure the panel is hidden and the exception passes to the caller. The
                    // finally block restores the cursor in both cases.
                    ProcessingVisibility = Visibility.Collapsed;
                    throw;
                }
                finally
                {
                    BoardUtilities.MouseManager.SetToNull();
                }

                // Discovery runs only after Blend returns without throwing, and only when the
                // option is checked. It receives the current capsule from BoardContext.
                if (this.IsDiscoverChecked)
                {
                    ServerCallService.Service.Discover(this.Model, BoardBaseClasses.BoardContext.Current.CurrentCapsule);
                }

                // Reached only when the blend, and discovery if chosen, returned without throwing.
                Messenger.Default.Send(new CloseValetMessage());

                return null; }), null);
           
        }

        private void RefreshValetModel()
        {
            RaisePropertyChanged(() => Cubes);
            RaisePropertyChanged(() => Entities);
            // Each refresh turns discover and replace back on, which discards the user's previous
            // choice.
            this.IsDiscoverChecked = true;
            this.IsReplaceChecked = true;
            RaisePropertyChanged(() => this.IsBigDataChecked);           
        }       

        protected override bool IsFormValid()
        {
            return true;
        }
    }
}
