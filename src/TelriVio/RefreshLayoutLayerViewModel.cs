/*
 * View model for a refresh overlay that shows or hides two layers, a refresh layer and a white
 * overlay, in response to messages on the shared MVVM Light messenger. Handlers registered in the
 * constructor compare each message with the owner control's ID or its owner screen, so only the
 * matching overlay reacts. The refresh command hides both layers and asks the owner to check its
 * layout and show its result. No handler acts until the owner is set, and Dispose removes the
 * registrations.
 */
using System;
using System.Windows;
using BoardBaseClasses;
using BoardUtilities;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using BoardSilverlightSharedStructures;

namespace TelriVio
{
    /// <summary>
    /// Class for RefreshLayoutLayerViewModel
    /// </summary>
    public class RefreshLayoutLayerViewModel:   System.ComponentModel.INotifyPropertyChanged,
                                                IDisposable
    {
        #region private fields

        /// <summary>
        /// Both start out Collapsed; the constructor sets them through the properties, which raises
        /// notifications before anything has subscribed.
        /// </summary>
        Visibility _refreshLayerVisibility, _whiteOverlayVisibility;
        RelayCommand _refreshCommand;

        #endregion

        #region properties

        /// <summary>
        /// A plain property with no change notification; the view pushes it in from its
        /// OwnerControl dependency property.
        /// </summary>
        public IBoardToolboxControlWithLayout OwnerControl { get; set; }
        public Visibility RefreshLayerVisibility
        {
            get
            {
                return _refreshLayerVisibility;
            }
            set
            {
                _refreshLayerVisibility = value;
                // The change notification is raised on every set, even when the value has not
                // changed.
                RaisePropertyChanged("RefreshLayerVisibility");
            }
        }

        public Visibility WhiteOverlayVisibility
        {
            get
            {
                return _whiteOverlayVisibility;
            }
            set
            {
                _whiteOverlayVisibility = value;
                RaisePropertyChanged("WhiteOverlayVisibility");
            }
        }

        public RelayCommand RefreshCommand
        {
            get
            {
                // Created on first access and reused afterwards; no CanExecute is given, so the
                // command can always execute.
                return _refreshCommand ?? (_refreshCommand = new RelayCommand(Refresh));
            }
        }
        #endregion

        #region ctor
        public RefreshLayoutLayerViewModel()
        {
            RefreshLayerVisibility = Visibility.Collapsed;
            WhiteOverlayVisibility = Visibility.Collapsed;

            // register for refreshing stuff message
            Messenger.Default.Register<ScreenRefreshingMessage>(this,
                m =>
                {
                    // IsOnCurrentScreen already requires a non-null owner, so both layers hide
                    // only when the refresh is for the screen that is shown and that owns this
                    // control.
                    if (IsOnCurrentScreen() && GetOwnerScreenId() == m.ScreenId)
                    {
                        RefreshLayerVisibility = Visibility.Collapsed;
                        WhiteOverlayVisibility = Visibility.Collapsed;
                    }

                });

            // register for refreshing stuff message
            Messenger.Default.Register<LayoutRefreshingMessage>(this,
                m =>
                {
                    // if the owner control is not null and the refresh layout is for this control ...
                    if (OwnerControl != null && m.ControlId == OwnerControl.ID)
                    {
                        // the view can be safly collapsed
                        RefreshLayerVisibility = Visibility.Collapsed;
                        WhiteOverlayVisibility = Visibility.Collapsed;
                    }
                });

            // register for refreshing stuff message
            Messenger.Default.Register<LayoutNeedsRefreshingMessage>(this,
                m =>
                {
                    // if the owner control is not null and the refresh layout is for this control ...
                    if (OwnerControl != null && m.ControlId == OwnerControl.ID)
                    {
                        // the control needs refreshing
                        RefreshLayerVisibility = Visibility.Visible;
                    }
                });

            // register for message, that a drag and drop operation has been started
            Messenger.Default.Register<LayoutDragStartedMessage>(this, m =>
            {
                // Neither drag start nor the request to show drop targets names a control, so
                // every overlay whose owner is on the current screen shows both layers at once.
                if (IsOnCurrentScreen())
                {
                    WhiteOverlayVisibility = Visibility.Visible;
                    RefreshLayerVisibility = Visibility.Visible;
                }
            });

            // register for message to show the white layout screen
            Messenger.Default.Register<ShowLayoutDropTargetsMessage>(this, m =>
            {
                if (IsOnCurrentScreen())
                {
                    WhiteOverlayVisibility = Visibility.Visible;
                    RefreshLayerVisibility = Visibility.Visible;
                }
            });
        }

        #endregion

        #region private methods

        private void Refresh()
        {
            // Both layers are hidden before the owner checks, so the command dismisses the overlay
            // even when the owner or its layout is missing.
            RefreshLayerVisibility = Visibility.Collapsed;
            WhiteOverlayVisibility = Visibility.Collapsed;

            // if the control and the layout is not null ...
            if (OwnerControl != null && OwnerControl.Layout != null && OwnerControl.Layout.CoreLayout != null)
            {
                // correct the layout if necessary
                OwnerControl.Layout.CheckLayoutOnOK();
                // Runs after CheckLayoutOnOK, so the result is shown only once the layout check
                // has run.
                OwnerControl.ShowResult();
            }
        }

        private bool IsOnCurrentScreen()
        {
            // True only when an owner is set, a current screen exists, and the owner's screen Guid
            // equals that screen's Guid.
            return OwnerControl != null && BoardContext.Current.CurrentScreen != null &&
                   OwnerControl.OwnerScreen == BoardContext.Current.CurrentScreen.Guid;
        }

        private Guid GetOwnerScreenId()
        {
            // Guid.Empty stands for a missing owner.
            return OwnerControl == null ? Guid.Empty : OwnerControl.OwnerScreen;
        }

        #endregion

        #region override

        public void Dispose()
        {
            // Removes each of the five registrations made in the constructor, so a disposed view
            // model stops reacting to messages.
            Messenger.Default.Unregister<ScreenRefreshingMessage>(this);
            Messenger.Default.Unregister<LayoutRefreshingMessage>(this);
            Messenger.Default.Unregister<LayoutNeedsRefreshingMessage>(this);
            Messenger.Default.Unregister<LayoutDragStartedMessage>(this);
            Messenger.Default.Unregister<ShowLayoutDropTargetsMessage>(this);
        }
        #endregion

        #region notify
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        // This method is called by the Set accessor of each property.
        private void RaisePropertyChanged(String pName)
        {
            // Skips raising the event when nothing has subscribed.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(pName));
            }
        }
        #endregion
    }
}
