/*
 * A dialog control for editing the elements of one entity. Adding, deleting and editing elements
 * does not touch the server right away: each change becomes an operation in PendingChanges.
 * CheckElementCode and CheckElementDescription validate changes before they are queued, and the
 * two converters make the element list show pending edits. OK sends the whole queue to the server
 * in one commit call. Two extract buttons run a server extraction while the main grid is disabled.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Collections.ObjectModel;
using ActiproSoftware.Windows.Controls.Ribbon.Controls;
using ActiproSoftware.Windows.Controls.Ribbon.Controls.Primitives;
using BoardSharedStructures;
using BoardClientLibrary;
using BoardServerInterface;
using BoardUtilities;
using BoardUtilities.Globalization;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;
using BoardServerInterface.ServerActions.Workspace;
using Button = System.Windows.Controls.Button;
using TextBox = System.Windows.Controls.TextBox;

namespace EvvaRex.DB_Manager
{
    public partial class ElementsConfigurationControl
    {
        #region Data members ***************************************************

        /// <summary>
        /// The entity whose elements are edited; it is set once in the constructor through
        /// CurrentEntity so that bound properties get notified.
        /// </summary>
        private Entity _currentEntity;
        private string _dbName;
        /// <summary>
        /// Queue of add, remove and edit operations, kept in the order the user made them; created
        /// on first access through PendingChanges.
        /// </summary>
        private ObservableCollection<Operation> _pendingChanges;
        /// <summary>
        /// Fixed at construction and combined with the entity's own flag in IsDescriptionEnabled.
        /// </summary>
        private readonly bool m_disableDescEditing;

        #endregion

        #region Public properties **********************************************


        public string DbName
        {
            get { return _dbName; }
            set
            {
                _dbName = value;
                NotifyPropertyChanged("DbName");
            }
        }

        /// <summary>
        /// Both widths return Int32.MaxValue whatever the entity, yet they are re-notified when
        /// CurrentEntity changes.
        /// </summary>
        public int CodeWidth { get { return Int32.MaxValue; } }
        public int DescWidth { get { return Int32.MaxValue; } }

        public Entity CurrentEntity
        {
            get { return _currentEntity; }
            // CanAddRemoveElements, CodeWidth and DescWidth are raised too, since bindings on them
            // depend on the entity.
            private set
            {
                _currentEntity = value;
                NotifyPropertyChanged("CurrentEntity");
                NotifyPropertyChanged("CanAddRemoveElements");
                NotifyPropertyChanged("CodeWidth");
                NotifyPropertyChanged("DescWidth");
            }
        }

        /// <summary>
        /// Checked again by the add and delete handlers, so a default temporal entity cannot gain
        /// or lose elements even if a button is reached.
        /// </summary>
        public bool CanAddRemoveElements
        {
            get
            {
                if (CurrentEntity == null)
                    return false;
                if (CurrentEntity.IsDefaultTemporal)
                    return false;
                return true;
            }
        }

        public Button OkButton
        {
            get { return _okButton; }
        }

        public Button CancelButton
        {
            get { return _cancelButton; }
        }

        /// <summary>
        /// Visible only for an entity that is not stand-alone and has at least one MoreAggregate
        /// entry; ExtractTreeButton_Click repeats this test.
        /// </summary>
        public Visibility CanExtractTree
        {
            get
            {
                if (_currentEntity == null || _currentEntity.IsStandAlone || _currentEntity.MoreAggregate == null || _currentEntity.MoreAggregate.Count < 1)
                    return Visibility.Collapsed;
                return Visibility.Visible;
            }
        }

        public ObservableCollection<Operation> PendingChanges { get { return _pendingChanges ?? (_pendingChanges = new ObservableCollection<Operation>()); } }

        #endregion

        #region Constructor ****************************************************

        /// <summary>
        /// DbName and CurrentEntity are assigned before InitializeComponent so that bindings
        /// created there already see them.
        /// </summary>
        public ElementsConfigurationControl(Entity entity, string dbName, bool disableDescEditing)
        {
            m_disableDescEditing = disableDescEditing;
            DbName = dbName;
            CurrentEntity = entity;
            InitializeComponent();
        }

        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
            // Need to do it from here and not in InitializeComponent due to databinding nuances.
            _elementsControl.DatabaseName = DbName;
            // CurrentEntity must be non-null here, or the access throws.
            _elementsControl.EntityIdx = CurrentEntity.Idx;
        }

        #endregion

        public bool IsDescriptionEnabled
        {
            get { return !m_disableDescEditing && CurrentEntity.IsDescriptionEnabled; }
        }

        #region Events/user actions ********************************************

        /// <summary>
        /// Reads code and description from the input boxes; an empty description leaves Description
        /// unset. The code is checked for format and for duplicates against the displayed elements
        /// and the pending operations, and the description is checked for length. Only a valid
        /// element is queued as an AddElementOperation, after which the inputs are cleared and
        /// focus returns to the code box for the next entry.
        /// </summary>
        private void AddNewElement_Click(object sender, RoutedEventArgs e)
        {
            if (CurrentEntity == null || !CanAddRemoveElements)
                return;

            var newElement = new Element {Code = NewElementCode.Text};

            if (!String.IsNullOrEmpty(NewElementDesc.Text))
                newElement.Description = NewElementDesc.Text;

            if (!CheckElementCode(newElement, CurrentEntity, DbName, _elementsControl.ElementsToDisplay, PendingChanges, true))
                return;
            if (!CheckElementDescription(newElement, CurrentEntity))
                return;

            var addOp = new AddElementOperation(newElement);
            PendingChanges.Add(addOp);
            RefreshPendingChanges();

            NewElementCode.Text = String.Empty;
            NewElementDesc.Text = String.Empty;
            NewElementCode.Focus();
        }

        private void DeleteButton_Click(object sender, ExecuteRoutedEventArgs e)
        {
            if (!CanAddRemoveElements)
                return;
            var deleteBtn = sender as FrameworkElement;
            if (deleteBtn == null)
                return;

            var elementToDelete = deleteBtn.Tag as Element;
            if (elementToDelete == null)
                return;

            // At most one pending operation per element index: a delete is refused if any add,
            // edit or remove already targets this Idx.
            if (PendingChanges.Any(op => op.Element.Idx == elementToDelete.Idx))
            {
                BoardMessageBox.Show("There is already a pending change on this element.");
                return;
            }

            var removeOp = new RemoveElementOperation(elementToDelete);
            PendingChanges.Add(removeOp);
            RefreshPendingChanges();
        }

        /// <summary>
        /// Return commits the edit at once and marks the key handled so it is not processed
        /// further.
        /// </summary>
        private void TextBoxCode_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                PerformEditElement((TextBox)sender, true);
                e.Handled = true;
            }
        }

        private void TextBoxDesc_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                PerformEditElement((TextBox)sender, false);
                e.Handled = true;
            }
        }

        private void TextBoxCode_LostFocus(object sender, RoutedEventArgs e)
        {
            PerformEditElement((TextBox)sender, true);
        }

        private void TextBoxDesc_LostFocus(object sender, RoutedEventArgs e)
        {
            PerformEditElement((TextBox)sender, false);
        }

        /// <summary>
        /// The text box Tag holds the element as originally loaded, and nothing happens when the
        /// text still equals its value. A copy with only the edited field replaced is validated; on
        /// failure the box text reverts to the original value. A valid edit merges into an existing
        /// edit operation for the same element, or becomes a new one.
        /// </summary>
        private void PerformEditElement(TextBox sender, bool IsCode)
        {
            var oldElementAttributes = sender.Tag as Element;

            if (oldElementAttributes == null)
                return;

            if (IsCode && oldElementAttributes.Code == sender.Text)
                return;
            if (!IsCode && oldElementAttributes.Description == sender.Text)
                return;

            var editedElementAttributes = IsCode
                                              ? new Element(oldElementAttributes.Idx, sender.Text, oldElementAttributes.Description)
                                              : new Element(oldElementAttributes.Idx, oldElementAttributes.Code, sender.Text);

            // Only a code change gets the format and duplicate check; the description check below
            // runs in both cases because the copy carries the current description.
            if (IsCode)
                if (!CheckElementCode(editedElementAttributes, CurrentEntity, DbName, _elementsControl.ElementsToDisplay, PendingChanges, true))
                {
                    sender.Text = oldElementAttributes.Code;
                    return;
                }
            if (!CheckElementDescription(editedElementAttributes, CurrentEntity))
            {
                sender.Text = IsCode ? oldElementAttributes.Code : oldElementAttributes.Description;
                return;
            }
            // Applied after validation: an emptied description becomes the code truncated to
            // DescWidth, e.g. code "ABC12" with DescWidth 3 gives "ABC".
            if (!IsCode)
                if (String.IsNullOrEmpty(editedElementAttributes.Description))
                {
                    editedElementAttributes.Description = editedElementAttributes.Code.Substring(0, Math.Min(editedElementAttributes.Code.Length, (int)CurrentEntity.CoreEntity.DescWidth));
                }

            bool found = false;
            foreach (Operation op in PendingChanges)
            {
                // An element already queued for removal cannot be edited; the text is reverted and
                // the edit dropped.
                if (op is RemoveElementOperation && op.Element.Idx == editedElementAttributes.Idx)
                {
                    BoardMessageBox.Show("This element is already marked for deletion.");
                    sender.Text = IsCode ? oldElementAttributes.Code : oldElementAttributes.Description;
                    return;
                }

                // The existing edit operation is updated in place and only the field being edited
                // is overwritten, so a code edit followed by a description edit ends up as one
                // operation carrying both.
                if (op is EditElementOperation && op.Element.Idx == oldElementAttributes.Idx)
                {
                    if (IsCode)
                        op.Element.Code = editedElementAttributes.Code;
                    else
                        op.Element.Description = editedElementAttributes.Description;
                    found = true;
                    break;
                }
            }
            if (!found)
            {
                // A new edit records the code and description from before the edit, taken from the
                // Tag element.
                var editOp = new EditElementOperation(editedElementAttributes, oldElementAttributes.Code, oldElementAttributes.Description);
                PendingChanges.Add(editOp);
            }

            RefreshPendingChanges();
        }

        /// <summary>
        /// The Tag must be an Operation; removing it from the observable collection drops that
        /// change from the queue.
        /// </summary>
        private void RemovePendingChange_Click(object sender, ExecuteRoutedEventArgs e)
        {
            var button = sender as FrameworkElement;
            if (button == null)
                return;
            if (button.Tag == null || button.Tag is Operation == false)
                return;
            PendingChanges.Remove((Operation) button.Tag);
        }

        /// <summary>
        /// With an empty queue nothing is sent. Otherwise each operation becomes an element/action
        /// pair, in queue order, and all of them go to the server in one CommitElementsChanges call
        /// for this entity.
        /// </summary>
        private void okButton_Click(object sender, RoutedEventArgs e)
        {
            if (PendingChanges.Count == 0)
                return;
            MainGrid.IsEnabled = false;

            var elementsManagementParams = new ElementsManagementParams
                {
                    EntityIdx = CurrentEntity.Idx,
                    ElementsChanges = new List<TypedPair<Element, DBActionEnum>>()

                };

            foreach (Operation op in PendingChanges)
                elementsManagementParams.ElementsChanges.Add(new TypedPair<Element, DBActionEnum>(op.Element, op.Action));

            BoardServerInterface.BoardServerInterface.CommitElementsChanges(DbName, elementsManagementParams);
        }


        private void ExtractTreeButton_Click(object sender, RoutedEventArgs e)
        {
            if (CanExtractTree != Visibility.Visible)
                return;

            // Dispatcher.Invoke runs the delegate synchronously on the UI thread. The finally
            // block re-enables the grid even when extraction throws, but the completion message is
            // shown only when no exception occurred.
            ExtractDelegate del = delegate()
            {
                MainGrid.IsEnabled = false;
                try
                {
                    BoardServerInterface.BoardServerInterface.ExtractTree(DbName, CurrentEntity.Idx, true);
                }
                finally
                {
                    MainGrid.IsEnabled = true;
                }
                BoardMessageBox.Show("Operation completed.");
            };

            Dispatcher.Invoke(DispatcherPriority.Normal, del);
        }

        private delegate void ExtractDelegate();

        /// <summary>
        /// Same flow as the tree extraction, but without the CanExtractTree check.
        /// </summary>
        private void ExtractEntitytButton_Click(object sender, RoutedEventArgs e)
        {
            ExtractDelegate del = delegate()
            {
                MainGrid.IsEnabled = false;
                try
                {
                    BoardServerInterface.BoardServerInterface.ExtractEntity(DbName,
                                                                            CurrentEntity.Idx, true);
                }
                finally
                {
                    MainGrid.IsEnabled = true;
                }
                BoardMessageBox.Show("Operation completed.");
            };
            Dispatcher.Invoke(DispatcherPriority.Normal, del);
        }
        #endregion


        #region Misc functions *************************************************

        /// <summary>
        /// Editing the element of an existing operation in place raises no collection notification,
        /// so the list box items are re-read explicitly.
        /// </summary>
        void RefreshPendingChanges()
        {
            // Dirty hack to force the list box to refresh
            ListBoxPendingChanges.Items.Refresh();
        }


        /// <summary>
        /// Delegates to CheckElement.DescriptionIsValid; on failure it shows a warning that
        /// includes DescWidth, then returns the result. It is static, so callers outside this
        /// control can use it.
        /// </summary>
        public static bool CheckElementDescription(Element element, Entity entity)
        {
            bool ret = CheckElement.DescriptionIsValid(element.Description, entity);

            if (!ret)
            {
                BoardMessageBox.Show(
                    String.Format(Localize.Me("Description '{0}' is not valid. Descriptions must be at most {1} characters long."), 
                        element.Description, entity.CoreEntity.DescWidth), Localize.Me("Invalid Description"),
                    MessageBoxButton.OK, MessageBoxImage.Warning, false);
            }

            return ret;
        }

        /// <summary>
        /// The format check runs first and stops at the first failure. The duplicate check runs
        /// only when checkIfAlreadyExists is true and compares against the given elements and
        /// pending changes. Each failure shows its own warning before returning false.
        /// </summary>
        public static bool CheckElementCode(Element element, Entity entity, string DbName, IList<Element> elements,
            ObservableCollection<Operation> pendingChanges, bool checkIfAlreadyExists)
        {
            if (!CheckElement.CodeIsValid(element.Code, entity))
            {
                BoardMessageBox.Show(
                    String.Format(Localize.Me("Code '{0}' is not valid. Codes must be {1} characters long."),
                        element.Code, entity.CoreEntity.CodeWidth), Localize.Me("Invalid Code"),
                    MessageBoxButton.OK, MessageBoxImage.Warning, false);
                return false;
            }

            if (checkIfAlreadyExists)
                if (CheckElement.CodeExists(element, entity, DbName, element.Code, elements, pendingChanges))
                {
                    BoardMessageBox.Show(String.Format(Localize.Me("An element with code '{0}' already exist."),
                                            element.Code), Localize.Me("Invalid code"),
                                         MessageBoxButton.OK, MessageBoxImage.Warning, false);
                    return false;
                }
            return true;
        }
        #endregion
    }

    # region value converters ----------------------------------------------------------------------------------------

    public class CodeChangedConverter : System.Windows.Data.IMultiValueConverter
    {
        #region IMultiValueConverter Members

        /// <summary>
        /// values[0] is the displayed element and values[1] the pending operations. The code of the
        /// first edit operation with the same Idx is returned, so the row shows the edited code.
        /// "n/a" is returned for malformed input, and the element's own code is returned when no
        /// operation collection is supplied.
        /// </summary>
        public object Convert(object[] values, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (values == null || values.Length != 2)
                return "n/a";
            if (values[0] == null || !(values[0] is Element))
                return "n/a";
            if (values[1] == null || !(values[1] is ObservableCollection<Operation>))
                return ((Element)values[0]).Code;

            foreach (var op in (ObservableCollection<Operation>)values[1])
                if (op.Action == DBActionEnum.Edit && op.Element != null && op.Element.Idx == ((Element)values[0]).Idx)
                    return op.Element.Code;

            return ((Element)values[0]).Code;
        }

        /// <summary>
        /// One-way only: the binding never writes back through this converter.
        /// </summary>
        public object[] ConvertBack(object value, System.Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        #endregion
    }

    public class DescChangedConverter : System.Windows.Data.IMultiValueConverter
    {
        #region IMultiValueConverter Members

        /// <summary>
        /// Mirrors CodeChangedConverter but returns the description, preferring a pending edit's
        /// description over the stored one.
        /// </summary>
        public object Convert(object[] values, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (values == null || values.Length != 2)
                return "n/a";
            if (values[0] == null || !(values[0] is Element))
                return "n/a";
            if (values[1] == null || !(values[1] is ObservableCollection<Operation>))
                return ((Element)values[0]).Description;

            foreach (var op in (ObservableCollection<Operation>)values[1])
                if (op.Action == DBActionEnum.Edit && op.Element != null && op.Element.Idx == ((Element)values[0]).Idx)
                    return op.Element.Description;

            return ((Element)values[0]).Description;
        }

        public object[] ConvertBack(object value, System.Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        #endregion
    }
    # endregion
}
