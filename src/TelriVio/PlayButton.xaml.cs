/*
 * Ribbon button that adds a right-click command. The constructor loads the XAML and subscribes to
 * MouseRightButtonUp, and the handler runs RightClickCommand with the button's own
 * CommandParameter and CommandTarget.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using BoardClientLibrary;

namespace TelriVio
{
    public partial class PlayButton : ActiproSoftware.Windows.Controls.Ribbon.Controls.Button
    {
        /// <summary>
        /// Null by default, in which case right-clicks are left to other handlers.
        /// </summary>
        public static readonly DependencyProperty RightClickCommandProperty = DependencyProperty.Register("RightClickCommand", typeof(RoutedCommand), typeof(PlayButton), new PropertyMetadata(null));
        public RoutedCommand RightClickCommand
        {
            get { return (RoutedCommand)GetValue(RightClickCommandProperty); }
            set { SetValue(RightClickCommandProperty, value); }
        }
        public PlayButton()
        {
            InitializeComponent();
            MouseRightButtonUp += PlayButton_MouseRightButtonUp;

        }

        /// <summary>
        /// With a command set, the event is marked handled even when CanExecute returns false, so
        /// the right-click goes no further; with none, the event passes on.
        /// </summary>
        private void PlayButton_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (RightClickCommand != null)
            {
                if (RightClickCommand.CanExecute(CommandParameter, CommandTarget))
                {
                    RightClickCommand.Execute(CommandParameter, CommandTarget);
                }
                e.Handled = true;
            }
        }
    }
}
