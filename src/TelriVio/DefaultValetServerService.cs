/*
 * Sets up the Valet wizard's server side: it lists databases, remote files, SQL connections and
 * tables, and creates new databases. Discover turns the wizard's model into screens. For each
 * model cube found in the selected database's data dictionary, it loads a screen template from an
 * embedded XAML resource. It then points that template's layouts and selectors at the cube and its
 * dimensions, and checks each layout by running it on the server. Screens that pass are moved onto
 * a screen built by a workspace command, with a limit of five per run. The last step makes the
 * capsule's first screen its home screen.
 */
using BoardBaseClasses;
using BoardClientLibrary;
using BoardClientLibrary.Valet;
using BoardServerInterface;
using BoardSharedStructures;
using BoardSharedStructures.DBManagement;
using BoardUtilities;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using ValetUI;

namespace TelriVio
{
	public class DefaultValetServerService : ValetService, IServerCallService
	{
		public IList<string> AvailableDatabases
		{
			get { return BoardContext.Current.AvailableDatabases; }
		}

		public IList<string> RemoteFiles
		{
			get { return BoardServerInterface.BoardServerInterface.GetValetRemoteFiles(); }
		}

		public IList<string> SqlConnections
		{
			get {
				// With no database there is nothing to query, so an empty list is returned instead
				// of calling the server.
				if (AvailableDatabases == null || AvailableDatabases.Count == 0)
				{
					return new List<string>();
				}
				// Only the first available database is asked. A leading '#' or '@' is trimmed, so
				// "#Sales" and "@Sales" both become "Sales" and the next step merges them into one
				// entry.
				List<string> connections = BoardServerInterface.BoardServerInterface.DataReader_GetConnectionsList(AvailableDatabases[0]).ToList().Select(a => a.TrimStart(new char[] { '#', '@' })).ToList();
				connections = connections.Distinct().ToList();
				connections.Sort();
				return connections;
			}
		}

		public void CreateNewDb(string dbName, int from, int to)
		{
			// The new time range always has day and quarter active. The years are cast to short,
			// so values outside the short range wrap.
			BoardServerInterface.BoardServerInterface.CreateNewTimeRange(new DBManager_TimeProperties { ActiveDay = true, ActiveQuarter = true, YearFrom = (short)from, YearTo = (short)to }, dbName);
			BoardContext.Current.AvailableDatabases.Add(dbName);
			List<string> l = BoardContext.Current.AvailableDatabases.ToList();
			l.Sort();
			// The sorted names go into a new ObservableCollection that replaces the context's
			// collection. Anything holding the old instance does not see the new order.
			BoardContext.Current.AvailableDatabases = new ObservableCollection<string>(l);

			BoardServerInterface.BoardServerInterface.AskDataDictionary(dbName);
		}

		public string GetCurrentDb()
		{
			return BoardUtilities.Utils.GetFirstPermittedDb(AvailableDatabases);
		}

		public DataDictionary GetDataDictionary(string databasename)
		{
			// Any exception from the callback becomes a null result.
			try
			{
				return GetDataDictionaryCallBack(databasename);
			}
			catch (Exception e)
			{
				return null;
			}
		}

		public IList<string> GetTables(string connection)
		{
			if (AvailableDatabases == null || AvailableDatabases.Count == 0 || string.IsNullOrEmpty(connection))
			{
				return new List<string>();
			}
			// Tables are listed through the first available database, with an empty string as the
			// third argument.
			return BoardServerInterface.BoardServerInterface.DataReader_GetSqlTablesList(AvailableDatabases[0], connection, string.Empty).Tables;
		}

		public void Discover(ValetModel model, Capsule currentCapsule)
		{
			int screenNumber = 0;
			// Screens are only built in design mode, so the workspace is switched to it first.
			if (!BoardContext.Current.IsDesignMode)
			{
				WorkspaceCommands.DesignMode.Execute(null, BoardContext.Current.MainWindow);
			}
			DataDictionary dd = GetDataDictionary(model.SelectedDatabase);
			foreach (var valetCol in model.Cubes)
			{
				// Model cubes are matched to dictionary cubes by Extended against BoardName. Cubes
				// with no match produce no screen.
				Cube cube = dd.Cubes.FirstOrDefault(c => c.Extended == valetCol.BoardName);
				if (cube != null)
				{
					string screenName = GetScreenName(valetCol, currentCapsule);
					List<int> dimensions = model.GetReportEntities(cube, dd);

					// 0 means the cube has no temporal dimension. CreateScreen reads 0 as "use the
					// plain template".
					int temporalEntity = dimensions.FirstOrDefault(e => dd.GetEntity(e).IsTemporal);
					int entityWithItemsLessThan50 = GetEntityWithItemsLessThan(dd, dimensions, 50,0);
					// The first pick is excluded, so the two picks are different entities unless
					// neither is found.
					int entityWithItemsLessThan2000 = GetEntityWithItemsLessThan(dd, dimensions, 2000, entityWithItemsLessThan50);

					Dictionary<int, int> TranslationDictionary = new Dictionary<int, int>();
					// Template layouts use entity ids 11 and 17 as placeholders for these picks.
					// When a pick is 0, its key is left out, so TranslateEntity maps the
					// placeholder to 0 and it is dropped.
					if (entityWithItemsLessThan50 != 0)
						TranslationDictionary.Add(11, entityWithItemsLessThan50);
					if (entityWithItemsLessThan2000 != 0)
						TranslationDictionary.Add(17, entityWithItemsLessThan2000);

					//Toolbox
					List<ISelectorControl> selector2Remove = new List<ISelectorControl>();

					Screen Scr = CreateScreen(temporalEntity, ScreenTemplate, ScreenTemporalTemplate);

					bool success = SetupToolboxControls(model, dd, cube, dimensions, temporalEntity, TranslationDictionary, Scr, selector2Remove);

					if (!success)
					{
						Scr.Dispose();
					}
					else
					{
						// At most five screens are added. The loop stops as soon as the fifth one
						// is processed.
						if (screenNumber != 5)
						{
							ProcessNewScreen(model, Scr, screenName);
							screenNumber++;
							if (screenNumber == 5) break;
						}
					}
				}
			}
			try
			{
				// First throws when the capsule has no screens. The empty catch leaves the home
				// screen unchanged in that case.
				BoardContext.Current.CurrentCapsule.HomeScreen = BoardContext.Current.CurrentCapsule.Screens.Keys.First();
			}
			catch
			{
			}
		}

		private void ProcessNewScreen(ValetModel model, Screen Scr, string screenName)
		{
			WorkspaceCommands.NewScreenWithParameters.Execute(new TemporaryScreen() { Db = model.SelectedDatabase, Name = screenName }, BoardContext.Current.MainWindow);
			Screen scr = BoardContext.Current.CurrentScreen;
			// After the command runs, the current screen is the target. The template screen takes
			// the target's Guid, so ownership set below points at the target.
			Scr.DefaultDatabase = model.SelectedDatabase;
			Scr.Guid = scr.Guid;
			Scr.ScreenName = screenName;
			((IBoardConfigurableControl)scr.PageDesigner).ConfigurationProperties.Background = ((IBoardConfigurableControl)Scr.PageDesigner).ConfigurationProperties.Background;

			// Every toolbox control and top-level container is stamped with that Guid before being
			// moved.
			foreach (IBoardToolboxControl child in Scr.PageDesigner.AllChildren)
			{
				child.OwnerScreen = Scr.Guid;
			}
			foreach (IBoardBaseContainerControl item in Scr.PageDesigner.Children.OfType<IBoardBaseContainerControl>())
			{
				item.OwnerScreen = Scr.Guid;
			}

			ClientFilters scopeHeader = new ClientFilters();
			scopeHeader.Pages.Add(model.SelectedDatabase, new List<UserSelection>());
			scopeHeader.Selections.Add(model.SelectedDatabase, new List<UserSelection>());
			Scr.Filters = scopeHeader;
			Scr.PrintList = new ArrayList();
			Scr.NotToPrintList = new ArrayList();

			// Controls are first copied into a list, because the collection cannot change while it
			// is being enumerated. The template's Children is cleared before each control is added
			// to the target designer, so no control has two parents.
			List<FrameworkElement> elements = new List<FrameworkElement>();
			foreach (FrameworkElement ctrl in Scr.PageDesigner.Children.OfType<FrameworkElement>())
			{
				elements.Add(ctrl);
			}
			Scr.PageDesigner.Children.Clear();
			foreach (FrameworkElement ctrl in elements)
			{
				scr.PageDesigner.Children.Add(ctrl);
			}
			WorkspaceCommands.RefreshScreen.Execute(null, BoardContext.Current.MainWindow);
		}

		private bool SetupToolboxControls(ValetModel model, DataDictionary dd, Cube cube, List<int> dimensions, int temporalEntity, Dictionary<int, int> TranslationDictionary, Screen Scr, List<ISelectorControl> selector2Remove)
		{
			bool success = true;
			foreach (IBoardToolboxControl child in Scr.PageDesigner.AllChildren)
			{
				if (child is IBoardToolboxControlWithLayout)
				{
					// Each layout control's ID is reset to Guid.Empty.
					child.ID = Guid.Empty;
					Layout layout = ((IBoardToolboxControlWithLayout)child).Layout;
					if (layout == null)
					{
						continue;
					}

					// A layout control with no Layout is skipped and still counts as success.
					layout.CoreLayout.SetNewDatabaseWithoutResetting(model.SelectedDatabase);

					//update the cube
					SortedList<Guid, Block> blocks = layout.CoreLayout.Blocks;
					foreach (Block block in blocks.Values)
					{
						if (block is InfocubeBlock)
						{
							((InfocubeBlock)block).Cube = cube;
						}
					}

					//update the layout dimensions
					List<int> distinctRowList = new List<int>();
					// Row and column entity ids are translated. Results of 0 and duplicates are
					// dropped, so for example rows {7, 1, 11} with no key 11 become {1}.
					foreach (int coreEntityById in layout.CoreLayout.ByRowIdx)
					{
						int num = TranslateEntity(coreEntityById, TranslationDictionary, dd, temporalEntity);
						if (!distinctRowList.Contains(num) && num != 0)
							distinctRowList.Add(num);
					}

					layout.CoreLayout.ByRowIdx = distinctRowList;

					List<int> distinctColList = new List<int>();
					foreach (int coreEntityById in layout.CoreLayout.ByColIdx)
					{
						int num = TranslateEntity(coreEntityById, TranslationDictionary, dd, temporalEntity);
						if (!distinctColList.Contains(num) && num != 0)
							distinctColList.Add(num);
					}
					layout.CoreLayout.ByColIdx = distinctColList;

					// The first layout that fails the server check stops the setup, and the caller
					// disposes the screen.
					success = CheckLayout(layout.CoreLayout, model);

					if (!success)
						return false;
				}
				else if (child is ISelectorControl)
				{
					ISelectorControl fastSelector = (ISelectorControl)child;
					fastSelector.SelectedDatabase = model.SelectedDatabase;
					if (dimensions.Count != 0)
					{
						// Selectors take dimensions in order and remove them from the caller's
						// list. With three dimensions and four selectors, the fourth selector is
						// queued for removal.
						fastSelector.SelectedEntityIdx = dimensions[0];
						dimensions.RemoveAt(0);
					}
					else
					{
						selector2Remove.Add(fastSelector);
					}
				}
			}

			// Selectors are removed only after the enumeration of AllChildren ends.
			if (selector2Remove.Count != 0)
			{
				foreach (ISelectorControl item in selector2Remove)
				{
					Scr.PageDesigner.Children.Remove(item);
				}
			}

			return true;
		}

		private bool CheckLayout(CoreLayout coreLayout, ValetModel model)
		{
			ClientFilters scopeHeader = new ClientFilters();
			scopeHeader.Pages.Add(model.SelectedDatabase, new List<UserSelection>());
			scopeHeader.Selections.Add(model.SelectedDatabase, new List<UserSelection>());
			try
			{
				// A layout is accepted when it runs on the server with empty page and selection
				// filters for the selected database. Any exception rejects it.
				BoardServerInterface.BoardServerInterface.ExecuteLayoutToSpread(coreLayout, Guid.Empty, model.SelectedDatabase, scopeHeader);
			}
			catch
			{
				return false;
			}

			return true;
		}

		private static Screen CreateScreen(int temporalEntity, string templatePath, string temporalTemplatePath)
		{
			System.Reflection.Assembly assem = System.Reflection.Assembly.GetExecutingAssembly();
			// Entities 4, 5 and 9 do not count as temporal here.
			bool temporalScreen = temporalEntity != 0;
			// A nonzero temporal entity selects the temporal template, except for entities 4, 5
			// and 9.
			if (temporalScreen)
				if (temporalEntity == 4 || temporalEntity == 5 || temporalEntity == 9)
					temporalScreen = false;

			Screen scr = null;
				
			if (temporalScreen)
			{
				// The template path names a manifest resource in the executing assembly, and its
				// XAML is parsed into a Screen.
				scr = (Screen)System.Windows.Markup.XamlReader.Load(assem.GetManifestResourceStream(temporalTemplatePath));
			}
			else
			{
				scr = (Screen)System.Windows.Markup.XamlReader.Load(assem.GetManifestResourceStream(templatePath));
			}
			return scr;
		}

		private static string GetScreenName(ValetColumn valetCol, Capsule currentCapsule)
		{
			string screenName;
			// A name already used gets " - n" appended, with n starting at 2 and set to the first
			// free number. For example, if "Sales" and "Sales - 2" exist, the result is "Sales -
			// 3".
			if (currentCapsule != null && currentCapsule.ScreenList.ContainsValue(valetCol.BoardName))
			{
				int num = 2;
				while (currentCapsule.ScreenList.ContainsValue(valetCol.BoardName + " - " + num.ToString()))
				{
					num++;
				}
				screenName = valetCol.BoardName + " - " + num.ToString();
			}
			else
			{
				screenName = valetCol.BoardName;
			}
			return screenName;
		}

		private static int GetEntityWithItemsLessThan(DataDictionary dd, List<int> dimensions, int lessthen, int exclude)
		{
			Dictionary<int, int> result = new Dictionary<int, int>();
			SortedDictionary<int, int> sortedItems = new SortedDictionary<int, int>();
			foreach(int idx in dimensions)
			{
				Entity ent = dd.GetEntity(idx);
				// Candidates are the non-temporal dimensions other than exclude, keyed by item
				// count. If two entities have the same count, the first one keeps the key.
				if (ent != null && !ent.IsTemporal && !sortedItems.ContainsKey(ent.CoreEntity.ItemNumber) && idx != exclude)
					sortedItems.Add(ent.CoreEntity.ItemNumber, idx);
			}
			int previousrealentity = 0;
			int countdown = sortedItems.Keys.Count;
			// Counts are walked in ascending order. The largest count at or under the limit wins;
			// if every count is over the limit, the smallest wins. With limit 50: {12→A, 40→B,
			// 300→C} gives B, {300→C, 900→D} gives C and {12→A, 40→B} gives B. The result is 0
			// only when there are no candidates.
			foreach (int item in sortedItems.Keys)
			{
				if (item > lessthen)
				{
					return previousrealentity != 0 ? sortedItems[previousrealentity] : sortedItems[item];
				}
				else
				{
					previousrealentity = item;
					countdown--;
					if (countdown == 0) return sortedItems[item];
				}
			}
			return 0;
		}

		int TranslateEntity(int ent, Dictionary<int, int> dictionary, DataDictionary dd, int temporalEntityOfTheCube)
		{
			// Ids up to 10 are mapped to 1, 3 or 6, and any unlisted one becomes 1. Larger ids are
			// placeholders looked up in the dictionary, and a miss returns 0, which callers drop.
			if (ent <= 10)
			{
				if (ent == 7 || ent == 8 || ent == 1)
					return 1;
				if (ent == 3)
					return 3;
				if (ent == 6 || ent == 10)
					return 6;
				return 1;
			}

			if (dictionary.ContainsKey(ent))
				return dictionary[ent];

			return 0;
		}
	}
}
