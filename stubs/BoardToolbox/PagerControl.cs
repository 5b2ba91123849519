// Stand-in for the screen renderer's pager: it selects one member of an entity of the screen's database for
// the screen (its page), and runs its trigger procedure when a member is selected.
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using BoardBaseClasses;
using BoardClientLibrary;
using BoardSharedStructures;
using Procedures;

namespace BoardToolbox.Controls
{
    public class PagerControl : BoardBaseControl, IPagerWithTrigger
    {
        private readonly ComboBox _members = new ComboBox { DisplayMemberPath = "Description", IsEditable = false };

        public PagerControl()
        {
            Width = 200;
            Height = 26;
            Content = _members;
            Loaded += (s, e) => Fill();
            _members.SelectionChanged += (s, e) => Select(_members.SelectedItem as Element);
        }

        /// <summary>The entity the pager selects on; 0 for the first entity of the screen's database.</summary>
        public int EntityIdx { get; set; }

        public PagerTriggerCoreProcedure OnSelectCoreProcedure { get; set; }

        private Screen Screen
        {
            get
            {
                var capsule = BoardContext.Current.CurrentCapsule;
                Screen screen;
                return capsule != null && capsule.Screens.TryGetValue(OwnerScreen, out screen) ? screen : BoardContext.Current.CurrentScreen;
            }
        }

        private void Fill()
        {
            var screen = Screen;
            if (screen == null || string.IsNullOrEmpty(screen.DefaultDatabase) || !BoardContext.Current.IsConnected)
                return;
            var dd = BoardContext.Current.GetDataDictionary(screen.DefaultDatabase);
            if (EntityIdx == 0)
                EntityIdx = dd.Entities.Keys.DefaultIfEmpty().Min();
            var members = BoardServerInterface.BoardServerInterface.RetrieveElements(screen.DefaultDatabase, new BoardServerInterface.ServerActions.RetrieveElementsParams(EntityIdx, null, 0, 0, null, BoardUtilities.SearchOption.ContainsCodeAndDesc), null).Elements;
            _members.ItemsSource = new[] { new Element(0, string.Empty, string.Empty) }.Concat(members).ToList();
        }

        /// <summary>Makes the member the screen's page (none resets it) and runs the trigger; the screen is drawn again unless the trigger refreshes it.</summary>
        private void Select(Element member)
        {
            var screen = Screen;
            if (screen == null || member == null)
                return;
            var pages = new List<UserSelection>();
            if (member.Idx != 0)
            {
                var page = new UserSelection(EntityIdx, UserSelectionMode.Include);
                page.ElementsList.Add(new UserSelectionElement(member.Idx));
                pages.Add(page);
            }
            screen.Filters.Pages[screen.DefaultDatabase] = pages;
            var trigger = OnSelectCoreProcedure;
            if (trigger != null && (member.Idx != 0 || trigger.RefreshAlsoOnReset))
                ClientProcedureRunner.RunProcedure(trigger, screen.Filters, null, true);
            if (trigger == null || !trigger.DisableLayoutRefresh)
                WorkspaceCommands.RefreshScreen.Execute(null, BoardContext.Current.MainWindow);
        }
    }
}
