/*
 * Edits one column of a valet model: the column's fields are copied into bindable properties,
 * edits stay here, and OkClicked writes them back. Changing the include flag, column type or code
 * column reports collateral effects through ValetModel.SetCollateral, collected in one dictionary
 * handed to ManageCollateralChanges on OK. The isInitializing flag is raised while values are
 * loaded, so those copies skip the side effects.
 */
using BoardClientLibrary;
using BoardClientLibrary.Properties;
using BoardClientLibrary.Valet;
using BoardUtilities.Forms;
using BoardUtilities.Globalization;
using BoardUtilities.Utilities;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.CommandWpf;
using GalaSoft.MvvmLight.Messaging;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using ValetSharedStructures;
using ColTypeEnum = ValetSharedStructures.TYPES_VLT.ColTypeEnum;

namespace ValetUI
{
    public class PropertyDialogViewModel : ViewModelBase
    {
        /// <summary>
        /// True only inside the Model and ValetModel setters; Include, ColumnType and ColIdCode
        /// check it to skip collateral calls while values are being loaded rather than edited.
        /// </summary>
        private bool isInitializing;
        private ValetColumn _model; 
        private ValetModel m_ValetModel;
        private Dictionary<int, ValetColumn> m_CollateralChanges;

        public RelayCommand OkCommand { get; private set; }
        public RelayCommand CancelCommand { get; private set; }

        public ValetColumn Model
        {
            get { return _model; }
            set
            {
                _model = value;
                // Raised after _model is stored: during the copies below, Include raises no
                // notification, ColumnType makes no Remove call or automatic selection, and
                // ColIdCode makes no Add call.
                isInitializing = true;

                Name = _model.BoardName;
                ColumnType = _model.Type;
                Include = _model.Include;
                PercentageOfMatch = _model.PercentageOfMatch;
                // The column stores its references as IDs, resolved here against
                // ValetModel.Columns; an ID with no match leaves the property null.
                if (ValetModel != null)
                {
                    ColIdDesc = ValetModel.Columns.FirstOrDefault(c => c.ID == _model.ColIdDesc);
                    ColIdCode = ValetModel.Columns.FirstOrDefault(c => c.ID == _model.ColIdCode);
                }

                isInitializing = false;

                RaisePropertyChanged(() => Model);
            }
        }

        private ValetModel ValetModel
        {
            get { return m_ValetModel; }
            set
            {
                isInitializing = true;
                m_ValetModel = value;
                // During construction Model is still null here, so the lookup is left to the Model
                // setter.
                if (Model != null)
                {
                    ColIdDesc = ValetModel.Columns.FirstOrDefault(c => c.ID == _model.ColIdDesc);
                    ColIdCode = ValetModel.Columns.FirstOrDefault(c => c.ID == _model.ColIdCode);
                }
                isInitializing = false;
            }
        }

        /// <summary>
        /// Created on first use; every SetCollateral call in this class receives this same
        /// dictionary, and OkClicked passes it to ManageCollateralChanges.
        /// </summary>
        private Dictionary<int, ValetColumn> CollateralChanges
        {
            get
            {
                if (m_CollateralChanges == null)
                {
                    m_CollateralChanges = new Dictionary<int, ValetColumn>();
                }
                return m_CollateralChanges;
            }
        }


        private bool m_Include;
        public bool Include
        {
            get { return m_Include; }
            set 
            {
                m_Include = value;
                if (isInitializing)
                {
                    return;
                }

                // Only un-including a Map column records a collateral change, as Exclude against
                // its description column; turning the flag on records nothing.
                if (!m_Include && ValetModel != null && ColumnType == ColTypeEnum.Map)
                {
                    ValetModel.SetCollateral(Model, ColIdDesc, CollateralChanges, CollateralActionType.Exclude);
                }

                RaisePropertyChanged(() => Include); 
            }
        }

        private string m_Name;
        public string Name
        {
            get { return m_Name; }
            set { m_Name = value; RaisePropertyChanged(() => Name); }
        }

        private short m_PercentageOfMatch;
        public short PercentageOfMatch
        {
            get { return m_PercentageOfMatch; }
            set { m_PercentageOfMatch = value; RaisePropertyChanged(() => PercentageOfMatch); }
        }

        private ValetColumn m_ColIdCode;
        public ValetColumn ColIdCode
        {
            get { return m_ColIdCode; }
            set 
            {
                // The outgoing code column is reported as ModCode first, even while initializing,
                // though it is null on the first load; the incoming one, possibly null, is
                // reported as Add only outside initialization.
                if (m_ColIdCode != null)
                {
                    ValetModel.SetCollateral(Model, m_ColIdCode, CollateralChanges, CollateralActionType.ModCode);
                }
                m_ColIdCode = value;
                RaisePropertyChanged(() => ColIdCode);
                RaisePropertyChanged(() => DescriptionOfValidationError);
                RaisePropertyChanged(() => DescriptionOfErrorVisibility);
                RaisePropertyChanged(() => DescriptionOfVisibility);
                
                if (isInitializing)
                {
                    return;
                }
                
                ValetModel.SetCollateral(Model, m_ColIdCode, CollateralChanges, CollateralActionType.Add);
            }
        }

        private ValetColumn m_ColIdDesc;
        public ValetColumn ColIdDesc
        {
            get { return m_ColIdDesc; }
            set { 
                m_ColIdDesc = value;
                RaisePropertyChanged(() => ColIdDesc);
            }
        }

        public bool IsDescriptionOfEnabled
        {
            get { return ColumnType == ColTypeEnum.Desc; }
        }

        public System.Windows.Visibility DescriptionOfVisibility
        {
            get
            {
                return ColumnType == ColTypeEnum.Desc ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        public ObservableCollection<ValetColumn> DescriptionColumns
        {
            get
            {
                // Built on every read from the current columns, with a blank placeholder at index
                // 0 whose ID -1 DescriptionOfValidationError treats as no selection.
                ObservableCollection<ValetColumn> Options = new ObservableCollection<ValetColumn>(ValetModel.Columns);
                Options.Insert(0, new ValetColumn(null) { BoardName = String.Empty, ID = -1, SourceName = String.Empty });
                return Options;
            }
        }

        public string MappedTo
        {
            get
            {
                return Model.SourceName;
            }
        }

        public string ColumnTypeValidationError
        {
            get
            {
                // Returns an empty string, so ColumnTypeErrorVisibility stays Collapsed and
                // IsFormValid rests on DescriptionOfValidationError alone.
                return String.Empty;
            }
        }

        public System.Windows.Visibility ColumnTypeErrorVisibility
        {
            get
            {
                return String.IsNullOrEmpty(ColumnTypeValidationError) ? Visibility.Collapsed : Visibility.Visible;
            }
        }

        public string DescriptionOfValidationError
        {
            get
            {
                // Only Desc columns need a code column: with ColumnType Desc and the placeholder
                // (ID -1) chosen, the localized message is returned and OK is disabled; any other
                // type returns empty.
                if (ColumnType == ColTypeEnum.Desc)
                {
                    if (ColIdCode == null || ColIdCode.ID == -1)
                    {
                        return Localize.Me("Please specify a value");
                    }
                }
                return String.Empty;
            }
        }

        public System.Windows.Visibility DescriptionOfErrorVisibility
        {
            get
            {
                return String.IsNullOrEmpty(DescriptionOfValidationError) ? Visibility.Collapsed : Visibility.Visible;
            }
        }

       


        public ColTypeEnum ColumnType
        {
            get
            {
                return m_ColumnType;
            }
            set
            {

                // Moving away from Map drops the description column: it is reported as Remove and
                // cleared while m_ColumnType still reads Map.
                if (!isInitializing && m_ColumnType == ColTypeEnum.Map && value != ColTypeEnum.Map && m_ColIdDesc != null)
                {
                    ValetModel.SetCollateral(Model, m_ColIdDesc, CollateralChanges, CollateralActionType.Remove);
                    ColIdDesc = null;
                }

                m_ColumnType = value;
                RaisePropertyChanged(() => ColumnType);
                RaisePropertyChanged(() => IsDescriptionOfEnabled);
                RaisePropertyChanged(() => DescriptionOfVisibility);
                RaisePropertyChanged(() => ColumnTypeValidationError);
                RaisePropertyChanged(() => ColumnTypeErrorVisibility);
                RaisePropertyChanged(() => DescriptionOfValidationError);
                RaisePropertyChanged(() => DescriptionOfVisibility);


                if (isInitializing)
                {
                    return;
                }

                // After a user edit, Map clears the description column and makes this column its
                // own code column, which through the ColIdCode setter records ModCode for any
                // previous code column and Add for this one; Desc makes this column its own
                // description column.
                if (m_ColumnType == ColTypeEnum.Map)
                {
                    ColIdDesc = null;
                    ColIdCode = Model;
                }
                if (m_ColumnType == ColTypeEnum.Desc)
                {
                    ColIdDesc = Model;
                }
            }
        }

        private ValetColumn OriginalModel { get; set; }
        private ColTypeEnum m_ColumnType;


        public Visibility ParentOfVisibility
        {
            get
            {
                return ParentOf == null ? Visibility.Collapsed : Visibility.Visible;
            }
        }

        public Visibility ChildOfVisibility
        {
            get
            {
                return ChildOf == null ? Visibility.Collapsed : Visibility.Visible;
            }
        }

        public string ParentOf
        {
            get
            {
                // Takes the first pair whose parent is this column and returns the child's source
                // name; null means no pair matched and collapses ParentOfVisibility.
                RelationshipPair pair = ValetModel.RelationshipPairs.FirstOrDefault(p => p.Parent.ID == Model.ID);
                if (pair != null)
                {
                    return pair.Child.SourceName;
                }
                else
                {
                    return null;
                }
            }
        }

        public string ChildOf
        {
            get
            {
                // Same as ParentOf with the roles swapped, returning the parent's source name.
                RelationshipPair pair = ValetModel.RelationshipPairs.FirstOrDefault(p => p.Child.ID  == Model.ID);
                if (pair != null)
                {
                    return pair.Parent.SourceName;
                }
                else
                {
                    return null;
                }
            }
        }

        public PropertyDialogViewModel(ValetColumn model, ValetModel valet)
        {
            // ValetModel must be set before Model so the Model setter can resolve ColIdDesc and
            // ColIdCode against its columns.
            ValetModel = valet;
            Model = model;

            OkCommand = new RelayCommand(() => OkClicked(), () => IsFormValid());
            CancelCommand = new RelayCommand(() => CancelClicked());

            Initialize();
        }



        private bool IsFormValid()
        {
            return String.IsNullOrEmpty(ColumnTypeValidationError) && String.IsNullOrEmpty(DescriptionOfValidationError);
        }

        private void CancelClicked()
        {
            // Nothing is copied back here; OkClicked is the only method that writes the edited
            // values into Model.
            return;
        }

        private void OkClicked()
        {
            Model.BoardName = Name;
            Model.Type = ColumnType;
            Model.Include = Include;
            Model.PercentageOfMatch = PercentageOfMatch;
            // A missing selection is stored as 0, and a column with no description column also
            // loses its code column: ColIdCode 7 with ColIdDesc null is saved as 0 and 0.
            Model.ColIdCode = ColIdCode == null ? 0 : ColIdCode.ID;
            Model.ColIdDesc = ColIdDesc == null ? 0 : ColIdDesc.ID;
            if (Model.ColIdDesc == 0)
            {
                Model.ColIdCode = 0;
            }
            // Collateral changes are applied after the column itself is updated, and the message
            // then tells registered view models to re-read the valet model.
            ValetModel.ManageCollateralChanges(CollateralChanges);
            Messenger.Default.Send(new RefreshValetModelMessage());
        }

        public void Initialize()
        {
        }
    }
}
