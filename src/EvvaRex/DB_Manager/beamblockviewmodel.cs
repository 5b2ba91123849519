/*
 * Wraps a BeamBlock model and the Block it points to so WPF can bind to them. Ranking, Type,
 * IsForced and MaxLag read and write the model directly and then raise change notifications.
 * Setting Block copies its ID into the model's BlockId. Setting Type first passes this instance to
 * the owner's callback and then notifies. Whether the covariate settings show depends on Type and
 * IsVisible together.
 */
using System;
using System.Windows;
using BoardSharedStructures;
using TelriVio;
using BoardUtilities.Globalization;
using GalaSoft.MvvmLight;

#pragma warning disable 1591
namespace EvvaRex.DB_Manager
{
    public class BeamBlockViewModel : ViewModelBase
    {
        /// <summary>
        /// Owner callback given to the constructor; when it is null, Type changes are not reported
        /// to anyone.
        /// </summary>
        private readonly Action<BeamBlockViewModel> _meAsAbservedAction;

        public Visibility CovariateAdvancedSettingsVisibility
        {
            // Visible only for a covariate block that is itself visible; for example, Type
            // Covariate with IsVisible Collapsed gives Collapsed.
            get { return Type == BeamBlockType.Covariate && IsVisible==Visibility.Visible ? Visibility.Visible : Visibility.Collapsed; }
        }

        private Visibility _IsVisible;
        public Visibility IsVisible {
            get { return _IsVisible; }
            set {
                _IsVisible = value;
                // CovariateAdvancedSettingsVisibility is computed from this value, so it is
                // notified as well.
                RaisePropertyChanged(() => CovariateAdvancedSettingsVisibility);
                RaisePropertyChanged(()=>IsVisible);
            }
        }

        private bool _isObservableEnabled;
        public bool IsObservableEnabled {
            get { return _isObservableEnabled; }
            set { _isObservableEnabled = value; RaisePropertyChanged(()=>IsObservableEnabled);}
        }

        public string Id { get { return Block.Letter; } }
        public string Label { get { return Block.Label; } }
       
        /// <summary>
        /// Model is assigned before Block because the Block setter writes Model.BlockId; with the
        /// order reversed, a non-null block would hit a null Model.
        /// </summary>
        public BeamBlockViewModel(BeamBlock model,Action<BeamBlockViewModel> observedAction,Block block)
        {
            _meAsAbservedAction = observedAction;
            IsObservableEnabled = true;
            Model = model;
            Block = block;
        }

        public BeamBlock Model { get; private set; }

        private Block _block;
        public Block Block { get { return _block; } set { _block = value; 
            // A null block leaves the model's BlockId unchanged.
            if (value != null) {
                Model.BlockId = _block.ID; 
            }
            RaisePropertyChanged(() => Block); 
            RaisePropertyChanged(() => Id);
            RaisePropertyChanged(() => Label);
        } }
        
        public bool Ranking { get { return Model.Ranking; } set { Model.Ranking = value; RaisePropertyChanged(() => Ranking);} }
        public BeamBlockType Type { 
            get { return Model.BlockType; } 
            set { Model.BlockType = value;
                   
            // The owner callback sees the model already updated, but this view model's own
            // notifications have not been raised yet.
            if (_meAsAbservedAction != null)
            {
                _meAsAbservedAction.Invoke(this);
            }
            RaisePropertyChanged(() => Type);
            RaisePropertyChanged(() => CovariateAdvancedSettingsVisibility);
            } }
        public bool IsForced { get { return Model.IsForced; } set { Model.IsForced = value; RaisePropertyChanged(() => IsForced);} }
        public int MaxLag { get { return Model.MaxLag; } set { Model.MaxLag = value; RaisePropertyChanged(() => MaxLag);} }
    }
}
#pragma warning restore 1591
