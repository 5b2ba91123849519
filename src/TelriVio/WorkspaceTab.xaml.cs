/*
 * Tab item that passes saving, closing and disposal on to its Content. It turns clicks on its
 * template's PART_Close and PART_Save buttons into the Close and Save application commands, with
 * the tab as both parameter and target. The save and close members cast Content to ISaveAndClose
 * without a check, so the hosted content must implement it. The admin, procedure and beam tab
 * items add only constructors.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ActiproSoftware.Windows.Controls.Ribbon.Controls;
using BoardBaseClasses;

namespace TelriVio
{
    public class BoardWorkspaceTabItem : TabItem, ISaveAndClose, IDisposable, System.ComponentModel.INotifyPropertyChanged
    {
        public static readonly DependencyProperty TabScrollBarVisibilityProperty = DependencyProperty.Register("TabScrollBarVisibility", typeof(ScrollBarVisibility), typeof(BoardWorkspaceTabItem), new FrameworkPropertyMetadata(ScrollBarVisibility.Auto));

        public BoardWorkspaceTabItem() : base()
        { }

        /// <summary>
        /// The event uses an explicit backing field so the field can carry NonSerialized, which
        /// keeps attached handlers out of serialization.
        /// </summary>
        [NonSerialized]
        private System.ComponentModel.PropertyChangedEventHandler PropertyChangedHandler;
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged
        {
            add { PropertyChangedHandler += value; }
            remove { PropertyChangedHandler -= value; }
        }

        /// <summary>
        /// Raises PropertyChanged only when a handler is attached.
        /// </summary>
        protected virtual void NotifyPropertyChanged(string info)
        {
            if (PropertyChangedHandler != null)
            {
                PropertyChangedHandler(this, new System.ComponentModel.PropertyChangedEventArgs(info));
            }
        }

        public ScrollBarVisibility TabScrollBarVisibility
        {
            get { return (ScrollBarVisibility)GetValue(TabScrollBarVisibilityProperty); }
            set { SetValue(TabScrollBarVisibilityProperty, value); }
        }

        /// <summary>
        /// Template parts are looked up each time a template is applied; a part that is missing, or
        /// is not a ribbon Button, is skipped.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            var closeButton = GetTemplateChild("PART_Close") as ActiproSoftware.Windows.Controls.Ribbon.Controls.Button;
            if (closeButton != null)
            {
                closeButton.Click += closeButton_Click;
            }

            var saveButton = GetTemplateChild("PART_Save") as ActiproSoftware.Windows.Controls.Ribbon.Controls.Button;
            if (saveButton != null)
            {
                saveButton.Click += saveButton_Click;
            }
        }

        protected virtual void closeButton_Click(object sender, ExecuteRoutedEventArgs e)
        {
            // Passing the tab as both parameter and target lets Close command handlers receive
            // this tab.
            ApplicationCommands.Close.Execute(this, this);
        }

        protected virtual void saveButton_Click(object sender, ExecuteRoutedEventArgs e)
        {

            ApplicationCommands.Save.Execute(this, this);
        }


        // ISaveAndClose Members

        public virtual bool CanClose()
        {
            // The cast throws if Content does not implement ISaveAndClose.
            return (((ISaveAndClose)Content).CanClose());
        }

        public virtual void Close()
        {
            ((ISaveAndClose)Content).Close();
        }

        public virtual bool Save()
        {
            return (((ISaveAndClose)Content).Save());
        }

        public virtual void Dispose()
        {
            // Content that does not implement IDisposable is left alone.
            if (Content is IDisposable)
            {
                ((IDisposable)Content).Dispose();
            }
        }
    }

    public class BoardAdminTabItem : BoardWorkspaceTabItem
    {
        public BoardAdminTabItem() : base()
        { }
    }

    public class BoardProcedureTabItem : BoardWorkspaceTabItem
    {
        public BoardProcedureTabItem() : base()
        { }
    }

    public class BoardBeamTabItem : BoardWorkspaceTabItem
    {
        public BoardBeamTabItem() : base()
        { }
    }
}
