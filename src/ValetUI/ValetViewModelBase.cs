/*
 * Base for wizard step view models: it provides next and back commands that only send navigation
 * messages through the default messenger, leaving the page change to whoever listens. Next is
 * enabled only while the derived class's IsFormValid returns true; back is always enabled.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Messaging;
using GalaSoft.MvvmLight.CommandWpf;
using GalaSoft.MvvmLight.Ioc;
using System.Windows;

namespace ValetUI
{
    public abstract class ValetViewModelBase : ViewModelBase
    {
        public RelayCommand NavigateNextCommand { get; set; }
        public RelayCommand NavigateBackCommand { get; set; }

        public ValetViewModelBase()
        {

            this.NavigateNextCommand = new RelayCommand(() =>
            {

                Messenger.Default.Send<NavigateNextMessage>(new NavigateNextMessage());
            }, () => IsFormValid());

            this.NavigateBackCommand = new RelayCommand(() =>
            {
                Messenger.Default.Send<NavigateBackMessage>(new NavigateBackMessage());
            });
        }

        protected abstract bool IsFormValid();

        public override void Cleanup()
        {
            base.Cleanup();

        }

    }
}
