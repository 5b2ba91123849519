/*
 * Shows a five-step progress header for a ValetModel and passes the model and current step on to a
 * BreadcrumbViewModel that is the data context of the inner control. When the step changes, it
 * raises change notices for the five step background brushes, and each brush is the active one
 * when its step number is at or below the current step. The model reaches the view model through
 * the property changed callback as well as the CLR setter, so bound values also arrive.
 */
using System;
using System.Windows;
using System.ComponentModel;
using System.Windows.Controls;
using BoardClientLibrary.Valet;

namespace ValetUI
{
    public partial class Breadcrumb : UserControl, INotifyPropertyChanged, IDisposable
    {
        private BreadcrumbViewModel m_viewModel;
        
        /// <summary>
        /// Both properties are registered with change callbacks so values set through bindings,
        /// which skip the CLR setters, still reach the view model.
        /// </summary>
        public static DependencyProperty CurrentStepProperty = DependencyProperty.Register("CurrentStep", typeof(int), typeof(Breadcrumb), new PropertyMetadata(0, CurrentStepChanged));
        public static DependencyProperty ModelProperty = DependencyProperty.Register("Model", typeof(ValetModel), typeof(Breadcrumb), new PropertyMetadata(null, ModelChanged));

        public int CurrentStep
        {
            get { return (int)GetValue(CurrentStepProperty); }
            set { SetValue(CurrentStepProperty, value); }
        }

        public ValetModel Model
        {
            get { return (ValetModel)GetValue(ModelProperty); }
            set 
            { 
                SetValue(ModelProperty, value);
                ViewModel.Model = value;
            }
        }

        private static void CurrentStepChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((Breadcrumb)d).ViewModel.CurrentStep = (int)e.NewValue;

            // Raises a notice for each of StepBackground1 to StepBackground5 so bound brushes are
            // read again.
            for(int i = 1; i <= 5; i++)
                ((Breadcrumb)d).NotifyPropertyChanged("StepBackground" + i);
        }

        private static void ModelChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((Breadcrumb)d).ViewModel.Model = (ValetModel)e.NewValue;
        }

        /// <summary>
        /// Created on first use, so the dependency property callbacks and the constructor share one
        /// instance.
        /// </summary>
        public BreadcrumbViewModel ViewModel
        {
            get
            {
                return (m_viewModel ?? (m_viewModel = new BreadcrumbViewModel()));
            }
        }

        public System.Windows.Media.Brush StepBackground1
        {
            get { return NewMethod(1); }
        }

        public System.Windows.Media.Brush StepBackground2
        {
            get { return NewMethod(2); }
        }

        public System.Windows.Media.Brush StepBackground3
        {
            get { return NewMethod(3); }
        }

        public System.Windows.Media.Brush StepBackground4
        {
            get { return NewMethod(4); }
        }

        public System.Windows.Media.Brush StepBackground5
        {
            get { return NewMethod(5); }
        }

        /// <summary>
        /// Step numbers at or below CurrentStep get ActiveBrush; e.g. CurrentStep 3 makes steps 1
        /// to 3 active and 4 and 5 inactive. The brushes are looked up from MainCtrl's resources.
        /// </summary>
        private System.Windows.Media.Brush NewMethod(int number)
        {
            return ((CurrentStep >= number) ? (System.Windows.Media.Brush)MainCtrl.FindResource("ActiveBrush") : (System.Windows.Media.Brush)MainCtrl.FindResource("InactiveBrush"));
        }

        public Breadcrumb()
        {
            InitializeComponent();
            // The inner control binds to the view model, while this control's own brush properties
            // notify through its own event.
            MainCtrl.DataContext = ViewModel;
        }
        
        #region IDisposable Members

        public void Dispose()
        {
        }

        #endregion

        #region INotifyPropertyChanged Members
        public event PropertyChangedEventHandler PropertyChanged;
        protected virtual void NotifyPropertyChanged(String info)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }
        #endregion
    }
}
