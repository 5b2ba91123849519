/*
 * Lets the user choose one InstanceModel from the Instances list and exposes the choice through
 * SelectedInstance, with both setters raising change notifications for bindings. Cancel clears the
 * choice, and a double-click on the list acts like pressing OK.
 */
namespace TelriVio
{
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Input;

    using BoardBaseClasses;
    using BoardSharedStructures;

    /// <summary>
    /// Interaction logic for InstanceList.xaml
    /// </summary>
    public partial class InstanceList : BoardBindableUserControl
    {
        /// <summary>
        /// Selected instance to return
        /// </summary>
        private InstanceModel m_SelectedInstance;

        /// <summary>
        /// Available instances for binding
        /// </summary>
        private List<InstanceModel> m_Instances;

        public InstanceList()
        {
            InitializeComponent();
        }

        public Button[] ClosingButtons
        {
            get
            {
                // A new array is built on each read, holding OK first and Cancel second, so
                // callers can attach their closing handlers to both buttons.
                return new Button[] { ButtonOk, ButtonCancel };
            }
        }

        public List<InstanceModel> Instances
        {
            get
            {
                return this.m_Instances;
            }

            set
            {
                this.m_Instances = value;
                this.NotifyPropertyChanged("Instances");
            }
        }

        public InstanceModel SelectedInstance
        {
            get
            {
                return this.m_SelectedInstance;
            }

            set
            {
                this.m_SelectedInstance = value;
                this.NotifyPropertyChanged("SelectedInstance");
            }
        }

        private void ButtonOk_OnClick(object sender, RoutedEventArgs e)
        {
        }

        private void ButtonCancel_OnClick(object sender, RoutedEventArgs e)
        {
            // Clearing the selection lets a caller read a null SelectedInstance as no instance
            // chosen.
            this.SelectedInstance = null;
        }

        private void ListBox_OnMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Raising OK's Click routed event runs whatever handlers a real OK click would, so a
            // double-click confirms the current selection.
            this.ButtonOk.RaiseEvent(new RoutedEventArgs { RoutedEvent = ButtonBase.ClickEvent });
        }
    }
}
