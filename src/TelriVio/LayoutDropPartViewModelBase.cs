/*
 * Common base for layout drop parts. It gives each instance a unique MyId and holds the owning
 * control in the OwnerControl dependency property. A change to that property calls the virtual
 * OnOwnerChanged. It also offers null-safe access to the owner's layout and raises
 * INotifyPropertyChanged.
 */
using System;
using System.ComponentModel;
using System.Windows;
using BoardClientLibrary;
using BoardSharedStructures;
using BoardUtilities;

namespace TelriVio
{
    public class LayoutDropPartViewModelBase : DependencyObject, INotifyPropertyChanged
    {
        /// <summary>
        /// Generated once per instance. Drag code stores it as the drag source, so a target can
        /// tell its own drags from others.
        /// </summary>
        private readonly Guid _myId = Guid.NewGuid();

        /// <summary>
        /// Registered with a change callback, so assigning a new owner, directly or through a
        /// binding, runs OnOwnerChanged.
        /// </summary>
        public static readonly DependencyProperty OwnerControlProperty = DependencyProperty.Register("OwnerControl",
                                                                                                     typeof(
                                                                                                         IBoardToolboxControlWithLayout),
                                                                                                     typeof(
                                                                                                         LayoutDropPartViewModelBase
                                                                                                         ),
                                                                                                     new PropertyMetadata(
                                                                                                         OwnerControlChanged));
        
        public IBoardToolboxControlWithLayout OwnerControl
        {
            get
            {
                return (IBoardToolboxControlWithLayout)GetValue(OwnerControlProperty);
            }
            set
            {
                SetValue(OwnerControlProperty, value);
            }
        }

        public Guid MyId
        {
            get
            {
                return _myId;
            }
        }

        /// <summary>
        /// Returns null when there is no owner or the owner has no layout yet; callers check for
        /// null before using it.
        /// </summary>
        protected CoreLayout GetLayout()
        {
            if (OwnerControl == null || OwnerControl.Layout == null)
            {
                return null;
            }
            return OwnerControl.Layout.CoreLayout;
        }

        protected Layout GetFullLayout()
        {
            if (OwnerControl == null || OwnerControl.Layout == null)
            {
                return null;
            }
            return OwnerControl.Layout;
        }

        /// <summary>
        /// A static callback, as dependency property metadata requires; it forwards to the
        /// instance.
        /// </summary>
        private static void OwnerControlChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            LayoutDropPartViewModelBase viewModel = sender as LayoutDropPartViewModelBase;
            if (viewModel != null)
            {
                viewModel.OnOwnerChanged();
            }
        }

        protected virtual void OnOwnerChanged()
        {
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void RaisePropertyChanged(string propName)
        {
            // Copies the delegate first, so a subscriber detaching between the check and the call
            // can't cause a null invocation.
            PropertyChangedEventHandler handler = PropertyChanged;
            if(handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propName));
            }
        }
    }
}
