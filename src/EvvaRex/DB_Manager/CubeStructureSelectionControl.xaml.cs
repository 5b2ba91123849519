/*
 * Lets the user pick entities from all normal roots of a data dictionary, starting from a given
 * selection. When OK is clicked, the selected entities are copied, ordered by the dictionary's
 * `SortByGroup`, and exposed as a read-only `ReturnList`. Cancel closes without touching
 * `ReturnList`, so a caller can tell the two outcomes apart by the clicked button or by a null
 * list.
 */
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;

using BoardSilverlightSharedStructures;
using TelriVio;
using BoardSharedStructures;
using BoardUtilities;
using ActiproSoftware.Windows.Controls.Ribbon.Controls;
using Button = System.Windows.Controls.Button;

namespace EvvaRex.DB_Manager
{
	public partial class CubeStructureSelectionControl : AbstractDBManagerControl
	{
		#region Fields

		private Button _okButton;
		private Button _cancelButton;
		/// <summary>
		/// Must be assigned before `InitializeComponent` and before `Entities` is read in the
		/// constructor, since both rely on it.
		/// </summary>
		private readonly DataDictionary _dataDictionary;

		#endregion
		#region Properties

		public Button OkButton
		{
			get { return _okButton; }
		}

		public Button CancelButton
		{
			get { return _cancelButton; }
		}

		public ReadOnlyCollection<Entity> ReturnList { get; private set; }

		#endregion

		public CubeStructureSelectionControl(ReadOnlyCollection<Entity> structuralLeastAggregateEntities, DataDictionary dataDictionary)
		{
			_dataDictionary = dataDictionary;

			InitializeComponent();

			// The list shows every normal root entity, and the entities passed in are
			// pre-selected.
			ListViews.List = new ArrayList(Entities);
			ListViews.SelectedItems = new ArrayList(structuralLeastAggregateEntities);
		}

		public ReadOnlyCollection<Entity> Entities
		{
			get
			{
				return _dataDictionary.Roots_NormalAll;
			}
		}

		#region Socks Voodoo

		public override Button[] GetFooterButtons()
		{
			return new Button[] { _okButton, _cancelButton };
		}

		public override Button[] GetClosingButtons()
		{
			// Both buttons close the dialog; the caller checks which one was clicked before
			// reading `ReturnList`.
			return new Button[] { _okButton, _cancelButton };
		}

		protected override void InitializeButtons()
		{
			_cancelButton = new Button() { Content = BoardUtilities.Globalization.Localize.Me(@"Cancel"), IsCancel = true };
			_okButton = new Button() { Content = BoardUtilities.Globalization.Localize.Me(@"OK"), IsDefault = true };
			_okButton.Click += new RoutedEventHandler(_okButton_Click);
		}

		#endregion

		/// <summary>
		/// `ReturnList` stays null until OK is clicked, and each click replaces it with the current
		/// selection in group order.
		/// </summary>
		private void _okButton_Click(object sender, RoutedEventArgs e)
		{
			List<Entity> lst = new List<Entity>();

			foreach (Entity ent in ListViews.SelectedItems)
			{
				lst.Add(ent);
			}
			_dataDictionary.SortByGroup(lst);
			ReturnList = new ReadOnlyCollection<Entity>(lst);
		}
	}
}
