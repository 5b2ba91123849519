/*
 * Edits a clone of a rule record, in which each element of the chosen entity can carry a formula.
 * The formulas are shown through a lazily built virtualized list, and a wrapper is recorded as
 * edited when one of its bindings pushes a value back. RuleElementTypes merges those edited
 * wrappers with the rule's original element entries, keyed by element index, and drops empty
 * formulas. Choosing another entity after the first selection resets the rule's elements and every
 * tracked edit. Import and export read and write lines holding an element code, a tab and a
 * formula, and OK, Import and Export show an error while no entity is selected.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using BoardClientLibrary;
using BoardClientLibrary.DataStructures;
using BoardProcedures;
using BoardSharedStructures;
using BoardSharedStructures.Security;
using TelriVio;
using BoardUtilities;
using BoardUtilities.Globalization;
using Microsoft.Win32;

namespace EvvaRex.DB_Manager
{
	/// <summary>
	/// Interaction logic for EditRuleControl.xaml
	/// </summary>
	public partial class EditRuleControl : AbstractDBManagerControl
	{
		public RecordRule Rule { get; private set; }
		public DataDictionary DataDictionary { get; private set; }
		private readonly string _dbName;

		public string DbName
		{
			get { return _dbName; }
		}

		public string Title
		{
			get { return Rule.Title; }
			set
			{
				Rule.Title = value;
				NotifyPropertyChanged("Title");
			}
		}

		public List<RuleElementType> ElementRules
		{
			// Returns a copy, so changing the list does not alter Rule.RuleElement.
			get { return new List<RuleElementType>(Rule.RuleElement); }
		}

		public Entity SelectedEntity
		{
			// An index of 0 means no entity is chosen; any other value is looked up in the data
			// dictionary's entities.
			get { return Rule.EntityIdx == 0 ? null : DataDictionary.Entities[Rule.EntityIdx]; }
		}

		private VirtualizedRulesList _items;
		private List<RuleElementWrapper> _itemsChangedList;
		private bool _firstSelection = true;
		/// <summary>
		/// Element entries of the record passed to the constructor, not of the clone; set to null
		/// when the entity changes.
		/// </summary>
		private RuleElementType[] _oldRuleElementTypes;

		public List<RuleElementWrapper> ItemsChangedList
		{
			// Created on first access; setting the field to null makes the next access start an
			// empty list.
			get {return _itemsChangedList ?? (_itemsChangedList = new List<RuleElementWrapper>());}
		}

		public RuleElementType[] RuleElementTypes
		{
			get
			{
				// Keyed by ElementIdx so the first entry for an element wins, e.g. edits for
				// elements 5 and 7 with originals 5, 7 and 9 give edited 5 and 7 plus original 9.
				var toReturn = new Dictionary<int, RuleElementType>();
				var allRules = _oldRuleElementTypes != null ? new List<RuleElementType>(_oldRuleElementTypes) : new List<RuleElementType>();
				foreach (var rightControlRulese in ItemsChangedList)
				{
					var item = rightControlRulese.RuleElementType;

					// An edited element with an empty formula is left out, and because its
					// originals are removed next, it drops out of the result entirely.
					if (!toReturn.ContainsKey(item.ElementIdx) && !item.Formula.Equals(string.Empty)) { toReturn.Add(item.ElementIdx, item); }

					// Removes the original entries for the edited element, so that element is
					// never taken from the originals below.
					allRules.RemoveAll(r => r.ElementIdx == item.ElementIdx);
				}

				foreach (var rightControlRulese in allRules)
				{
					if (!toReturn.ContainsKey(rightControlRulese.ElementIdx) && !rightControlRulese.Formula.Equals(string.Empty)) { toReturn.Add(rightControlRulese.ElementIdx, rightControlRulese); }
				}

				return new List<RuleElementType>(toReturn.Values).ToArray();
			}
		}

		public VirtualizedRulesList Items
		{
			get
			{
				// Built only once an entity and database name exist; setting _items to null
				// elsewhere makes the next read rebuild it from the current ElementRules.
				if (_items == null && SelectedEntity != null && DbName != null)
				{
					_items = new VirtualizedRulesList(SelectedEntity, DbName, ElementRules);
					return _items;
				}
				return _items;
			}
		}
		public EditRuleControl(RecordRule rule, DataDictionary dataDictionary, string dbName)
		{
			DataDictionary = dataDictionary;
			// Edits go to the clone, not to the record passed in, while _oldRuleElementTypes keeps
			// that record's elements for merging.
			Rule = Cloner.Clone(rule);
			_oldRuleElementTypes = rule.RuleElement;
			_dbName = dbName;
			InitializeComponent();
			DataContext = this;
			// _firstSelection makes NewSelectedEntity treat the first entity selection as the
			// existing one and keep the rule's elements.
			if (SelectedEntity != null)
			{
				_firstSelection = true;
				_EntityCombo.SelectedItem = SelectedEntity;
			}
			else
			{
				_firstSelection = false;
				_EntityCombo.SelectedItem = null;
			}

			// Bound values pushed back to their sources arrive here, which is how edited wrappers
			// get recorded.
			AddHandler(Binding.SourceUpdatedEvent, new EventHandler<DataTransferEventArgs>(OnSourceUpdated));
			SaveButton.Visibility = ImportButton.Visibility = GetButtonVisibility();
		}


		public void OnSourceUpdated(object sender, DataTransferEventArgs args)
		{
			if (sender is FrameworkElement)
			{
				// Reads the binding of the element that raised the event for the changed property;
				// only wrappers are tracked, each once.
				var binding = ((FrameworkElement)args.OriginalSource).GetBindingExpression(args.Property);
				if (binding != null && binding.DataItem is RuleElementWrapper)
				{
					var elmWrapper = (RuleElementWrapper)binding.DataItem;
					if (!ItemsChangedList.Contains(elmWrapper)) { ItemsChangedList.Add(elmWrapper); }
				}
			}
		}

		private void NewSelectedEntity(object sender, SelectionChangedEventArgs e)
		{
			// Selections adding no item or several items are ignored.
			if (e.AddedItems.Count != 1) { return; }
			var selectedEntity = e.AddedItems[0] as Entity;
			if (selectedEntity != null)
			{
				// After the first selection, a new entity points the rule at it and discards
				// elements, originals, tracked edits and the list, since those belong to the
				// previous entity.
				if (!_firstSelection)
				{
					Rule.EntityIdx = selectedEntity.Idx;
					Rule.RuleElement = new RuleElementType[0];
					_oldRuleElementTypes = null;
					_itemsChangedList = null;
					_items = null;
				}
				NotifyPropertyChanged("Items");
				_firstSelection = false;
			}
		}

		protected override void EnableGUI()
		{
			_mainContainer.IsEnabled = true;
			SaveButton.IsEnabled = true;
		}

		protected override void DisableGUI()
		{
			_mainContainer.IsEnabled = false;
			SaveButton.IsEnabled = false;
		}

		private void DisableSelection(object sender, SelectionChangedEventArgs e)
		{
			// Any selection is cleared at once, so rows in the element list never stay selected.
			if (e.AddedItems.Count > 0)
			{
				ElementsRulesListView.SelectedIndex = -1;
				e.Handled = true;
			}
		}

		public Button SaveButton { get; private set; }

		public Button CancelButton { get; private set; }

		public Button ExportButton { get; private set; }

		public Button ImportButton { get; private set; }

		public override Button[] GetFooterButtons()
		{
			return new Button[] { ExportButton, ImportButton, SaveButton, CancelButton };
		}

		public override Button[] GetClosingButtons()
		{
			return new Button[] { SaveButton, CancelButton };
		}

		protected override void InitializeButtons()
		{
			SaveButton = new Button {Content = Localize.Me("OK")};
			SaveButton.Click += _saveButton_Click;
			CancelButton = new Button { Content = Localize.Me("Cancel"), IsCancel = true};
			ImportButton = new Button { Content = Localize.Me("Import")};
			ImportButton.Click += _importButton_Click;
			ExportButton = new Button { Content = Localize.Me("Export") };
			ExportButton.Click += _exportButton_Click;
		}

		/// <summary>
		/// Shown for the Board license, for the Valet license only on user-created rules, and
		/// hidden otherwise.
		/// </summary>
		private Visibility GetButtonVisibility()
		{
			if (LicenseUtils.IsExactly(LicenseType.Board)) { return Visibility.Visible; }
			if (LicenseUtils.IsExactly(LicenseType.Valet))
			{
				if (!Rule.IsUserCreated) { return Visibility.Collapsed; }
				return Visibility.Visible;
			}
			return Visibility.Collapsed;
		}

		private void _importButton_Click(object sender, RoutedEventArgs e)
		{
			if (Rule.EntityIdx == 0)
			{
				CheckEntityIdx(e);
				return;
			}
			var fileName = GetFileForImport();
			if (string.IsNullOrWhiteSpace(fileName)) { return; }
			// Tracked edits are cleared; each imported line adds its wrapper, so RuleElementTypes
			// reflects the file.
			ItemsChangedList.Clear();
			var ruleElements = new List<RuleElementType>();
			foreach (var line in File.ReadLines(fileName))
			{
				var keyValue = line.Split('\t');
				// A line needs exactly one tab: "A1\tx+1" gives code "A1" and formula "x+1", while
				// "A1" or "A1\tx\ty" are skipped.
				if(keyValue == null || keyValue.Length != 2) {continue;}
				var elements = new EntityElementsList(DataDictionary.GetEntity(Rule.EntityIdx), DbName, null, BoardUtilities.SearchOption.WithElementsAndItsGroups);
				// Codes not found among the entity's elements skip the line.
				var el = elements.GetElementByCode(keyValue[0]);
				var elWrapper = new RuleElementWrapper(el);
				if (el == null) { continue; }
				// A blank formula still records the element as edited, without setting a formula
				// on it.
				if (!string.IsNullOrWhiteSpace(keyValue[1]))
				{
						var newRuleElement = new RuleElementType { ElementIdx = el.Idx, Formula = keyValue[1] };
						ruleElements.Add(newRuleElement);
						elWrapper.Formula = newRuleElement.Formula;
				}
				ItemsChangedList.Add(elWrapper);
			}

			// The rule's elements are replaced and the list rebuilt only if at least one formula
			// was read.
			if (ruleElements.Count > 0)
			{
				Rule.RuleElement = ruleElements.ToArray();
				_items = null;
			}
			NotifyPropertyChanged("Items");
			e.Handled = true;
		}

		private static string GetFileName(FileDialog dialog)
		{
			dialog.CheckPathExists = true;
			dialog.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.MyComputer);
			var dialogResult = dialog.ShowDialog();
			// Returns null when the dialog is cancelled or closed, which callers treat as abort.
			if (!dialogResult.HasValue || !dialogResult.Value) { return null; }
			return dialog.FileName;
		}

		private static string GetFileForImport()
		{
			var openFileDialog1 = new OpenFileDialog { CheckFileExists = true};
			return GetFileName(openFileDialog1);
		}

		private static string GetFileForExport()
		{
			var openFileDialog1 = new SaveFileDialog();
			return GetFileName(openFileDialog1);
		}

		private void _exportButton_Click(object sender, RoutedEventArgs e)
		{
			if (Rule.EntityIdx == 0)
			{
				CheckEntityIdx(e);
				return;
			}
			var fileName = GetFileForExport();
			if (string.IsNullOrWhiteSpace(fileName)) { return; }
			var elements = new EntityElementsList(DataDictionary.GetEntity(Rule.EntityIdx), DbName, null, BoardUtilities.SearchOption.WithElementsAndItsGroups);
			elements.LoadElements();
			// Any existing file is removed first because the loop below only appends.
			File.Delete(fileName);
			// One line per element: code, tab, merged formula if there is one, then CRLF;
			// RuleElementTypes is recomputed for each element.
			foreach (var el in elements.Elements)
			{
				File.AppendAllText(fileName,el.Code + "\t");
				var verificationResult = RuleElementTypes.FirstOrDefault(asd => asd.ElementIdx == el.Idx);
				if (verificationResult != null)
				{
					File.AppendAllText(fileName,verificationResult.Formula);
				}
				File.AppendAllText(fileName, "\r\n");
			}
			e.Handled = true;
		}

		private void _saveButton_Click(object sender, RoutedEventArgs e)
		{
			CheckEntityIdx(e);
		}

		private void CheckEntityIdx(RoutedEventArgs e)
		{
			// An entity index of 0 shows the error and marks the routed click as handled.
			if (Rule.EntityIdx == 0)
			{
				BoardMessageBox.Show("You have to select an entity to save a rule.", "Server Error",
				                     MessageBoxButton.OK, MessageBoxImage.Error);
				e.Handled = true;
			}
		}
	}
}
