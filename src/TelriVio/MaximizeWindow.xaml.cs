namespace TelriVio
{
    using System;
    using System.Windows;
    using System.Windows.Controls;

    using ActiproSoftware.Windows.Controls.Ribbon;
    using ActiproSoftware.Windows.Controls.Ribbon.Controls;
    using ActiproSoftware.Windows.Controls.Ribbon.Themes;

    using BoardClientLibrary;

    /// <summary>
    ///     Interaction logic for MaximizeWindow.xaml
    /// </summary>
    public partial class MaximizeWindow : RibbonWindow, IDisposable
    {
        /// <summary>
        /// Gets or sets ContentGrid.
        /// </summary>
        public Grid ContentGrid
        {
            get
            {
                // This is the grid inside the ScrollViewer that carries the scale transform, so
                // content placed here zooms with the slider.
                return this.contenctGrid;
            }

            set
            {
                this.contenctGrid = value;
            }
        }

        #region Constructors & Destructors

        /// <summary>
        ///     Initializes a new instance of the <see cref="MaximizeWindow" /> class.
        /// </summary>
        public MaximizeWindow()
        {
            this.InitializeComponent();
            var currentScreen = BoardClientUtils.GetScreenSizeInRealPixels();
            // The window is sized from the screen. A 1920 x 1080 screen gives a height of 720 and
            // a width of about 1129.
            this.Height = currentScreen.Height / 1.5;
            this.Width = currentScreen.Width / 1.7;

            // set the owner to the MainWindow of the current application
            this.Owner = Application.Current == null ? null : Application.Current.MainWindow;

            // FindResource throws if the ribbon theme key cannot be resolved, so the ribbon theme
            // resources must be reachable when the window is built.
            this.Background =
                (System.Windows.Media.Brush)this.FindResource(RibbonCommonDictionary.RibbonBackgroundBrushKey);
        }

        #endregion

        #region methods

        /// <summary>
        /// The button_ click.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The e.
        /// </param>
        private void Button_Click(object sender, ExecuteRoutedEventArgs e)
        {
            ((System.Windows.Media.ScaleTransform)this.FindResource("transform")).ScaleX = 1;
        }

        public void Dispose()
        {
        }

        #endregion
    }
}
