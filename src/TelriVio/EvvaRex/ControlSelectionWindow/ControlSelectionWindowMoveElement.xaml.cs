/*
 * A draggable window whose four arrow buttons nudge the selected control of a shared
 * ControlSelectionWindow model. A MouseDown on any button panel resets a step counter and sets the
 * step size to 1. Each click moves the control by the current step and adds one to the counter.
 * Once the counter reaches ten, the step becomes 10, so later moves in a run are larger. Done and
 * Back both close the window and send a message to switch back to the selection window.
 */
using System.Windows;
using System.Windows.Input;
using BoardAnalyzerUtils.ViewModelUtils;
using BoardClientLibrary;
using BoardSharedStructures;
using BoardUtilities;
using GalaSoft.MvvmLight.Messaging;
using BoardUtilities.Validation;
using ViewModelUtils;
using ViewModelUtils.BoardMVVM;

namespace TelriVio.EvvaRex.ControlSelectionWindow
{
    /// <summary>
    /// Interaction logic for ControlSelectionWindowMoveElement.xaml
    /// </summary>
    public partial class ControlSelectionWindowMoveElement : Window
    {
        /// <summary>
        /// Step size passed to MoveElement; it starts at 1, performMove raises it to 10, and each
        /// panel MouseDown sets it back to 1.
        /// </summary>
        private double _offsetMove = 1;
        /// <summary>
        /// Counts moves since the last panel MouseDown.
        /// </summary>
        private int _tickCounter;

        public double OffsetMove
        {
            get { return _offsetMove; }
            set { _offsetMove = value; }
        }

        public int TickCounter
        {
            get { return _tickCounter; }
            set { _tickCounter = value; }
        }
        
        public ControlSelectionWindowMoveElement(ControlSelectionWindow model)
        {
            InitializeComponent();
            DataContext = model;                       
        }
        
        private void UpButton_Click(object sender, RoutedEventArgs e)
        {
            performMove(Directions.Up);            
        }

        private void LeftButton_Click(object sender, RoutedEventArgs e)
        {
            performMove(Directions.Left);
        }

        private void RightButton_Click(object sender, RoutedEventArgs e)
        {
            performMove(Directions.Right);
        }

        private void DownButton_Click(object sender, RoutedEventArgs e)
        {
            performMove(Directions.Down);
        }              

        private void performMove(Directions direction)
        {
            // With no control selected, nothing moves and the counter is not advanced.
            if (((ControlSelectionWindow)DataContext).SelectedControl == null)
            {
                return;
            }
            // Example: after a reset, moves with the counter at 0 through 9 each use 1; at the
            // eleventh move the counter is 10, so the step becomes 10 and stays there until a
            // panel MouseDown resets it.
            if (TickCounter == 10)
            {
                OffsetMove = 10;
            }
            ((ControlSelectionWindow) DataContext).SelectedControl.MoveElement(direction, OffsetMove);            
            TickCounter++;                    
        }

        private void DoneButton_Click(object sender, RoutedEventArgs e)
        {            
            Close();
            // The message is sent after Close so the selection window can take over.
            Messenger.Default.Send(new SwitchToControlSelectionWindowMessage());
        }

        private void DownButtonPanel_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Resets the step counter and size before a new run of moves; the other three panel
            // handlers do the same.
            TickCounter = 0;
            OffsetMove = 1;
        }

        private void RightButtonPanel_MouseDown(object sender, MouseButtonEventArgs e)
        {
            TickCounter = 0;
            OffsetMove = 1;
        }

        private void LeftButtonPanel_MouseDown(object sender, MouseButtonEventArgs e)
        {
            TickCounter = 0;
            OffsetMove = 1;
        }

        private void UpButtonPanel_MouseDown(object sender, MouseButtonEventArgs e)
        {
            TickCounter = 0;
            OffsetMove = 1;
        }

        private void BackButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
            Messenger.Default.Send(new SwitchToControlSelectionWindowMessage());
        }

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
            // A left-button press on the window drags it; DragMove requires the left button to be
            // down, and this handler only runs when it is.
            DragMove();
        }

    }
}
