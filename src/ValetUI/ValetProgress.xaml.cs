/*
 * Progress view whose constructor only loads its XAML and whose Dispose has nothing to release.
 */
namespace ValetUI
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media.Animation;
    using BoardClientLibrary.Valet;

    public partial class ValetProgress : UserControl, IDisposable
    {
        public ValetProgress(ValetModel model)
        {
            InitializeComponent();
        }

        public void Dispose()
        {
        }
    }
}
