/*
 * Shared base for crawler view models that need a database's data dictionary from the current
 * BoardContext and that start layout drags. DoDragAndDrop announces the drag with
 * LayoutDragStartedMessage and hooks QueryContinueDrag to detect its end. It then runs WPF's
 * synchronous DoDragDrop with the item wrapped in a ReportConfiguratorDDContainer.
 */
using System.Windows;
using BoardSilverlightSharedStructures;
using TelriVio.ViewModelUtils;
using GalaSoft.MvvmLight.Messaging;
using BoardBaseClasses;

namespace TelriVio.Crawler
{
    public abstract class CrawlerDataDictionaryAwareViewModel : BoardViewModelBase
    {
        protected IDataDictionary GetDataDictionary(string database)
        {
            return BoardContext.Current.GetDataDictionary(database);
        }

        protected static void DoDragAndDrop(FrameworkElement sourceControl, ReportConfiguratorItem sourceItem)
        {
            // No drag is started when no screen is open or layout editing is denied globally or on
            // the current screen.
            if (BoardContext.Current.DenyLayout || BoardContext.Current.CurrentScreen == null || BoardContext.Current.CurrentScreen.DenyLayoutConfigurationOnScreen)
            {
                return;
            }

            Messenger.Default.Send(new LayoutDragStartedMessage(sourceItem));

            QueryContinueDragEventHandler queryContinueDrag = null;
            // The handler variable is declared first so the lambda can unhook itself. It fires
            // when the drag is dropped or cancelled, Escape is pressed or the left button is
            // released. It then sends LayoutDragCompletedMessage so listeners can pair it with the
            // start message.
            queryContinueDrag = (s, e) =>
            {
                if (e.Action != DragAction.Continue ||
                    e.EscapePressed ||
                    (e.KeyStates & DragDropKeyStates.LeftMouseButton) != DragDropKeyStates.LeftMouseButton)
                {
                    sourceControl.QueryContinueDrag -= queryContinueDrag;
                    Messenger.Default.Send(new LayoutDragCompletedMessage());
                }
            };
            sourceControl.QueryContinueDrag += queryContinueDrag;

            // Move is the only effect offered to drop targets.
            DragDrop.DoDragDrop(sourceControl, new ReportConfiguratorDDContainer(sourceItem), DragDropEffects.Move);
        }
    }
}
