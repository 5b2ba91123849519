/*
 * Shows cubes in a grouped tree list that gives each newly added cube a unique default name. A
 * Move drag is left to the base class, after which the bubbling `ExecutedDragAndDrop` event is
 * raised. A Copy drag clones the source cube and opens a modal copy dialog; on OK, the dialog's
 * cube is inserted at the drop position, recorded as an Add in `ItemsChangedList`, and the same
 * event is raised. `DragAndDropEventArgs` carries the action, both lists and both indices to
 * handlers.
 */
using System.Collections.Generic;
using BoardSharedStructures;
using BoardUtilities;
using BoardSharedStructures.Grouping;
using System.Collections;
using System.Windows.Controls;
using System.Windows;
using EvvaRex.DB_Manager;
using TelriVio.TreeListView;
using TelriVio;

namespace EvvaRex.DB_Manager
{
	public class CubeTreeListViewControl : TreeListViewControl<Cube, Group<Cube>, Cube>
	{
		#region Events

		public event RoutedEventHandler ExecutedDragAndDrop
		{
			add
			{
				AddHandler(ExecutedDragAndDropEvent, value);
			}
			remove
			{
				RemoveHandler(ExecutedDragAndDropEvent, value);
			}
		}

		#endregion
		#region RoutedEvents

		/// <summary>
		/// Bubble routing lets ancestor elements handle drops from this control.
		/// </summary>
		public static readonly RoutedEvent ExecutedDragAndDropEvent = EventManager.RegisterRoutedEvent("ExecutedDragAndDrop", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(CubeTreeListViewControl));

		#endregion
		#region Dependency Properties

		/// <summary>
		/// Defaults to Move, so drags reorder unless Copy is set explicitly.
		/// </summary>
		public static readonly DependencyProperty DragAndDropActionProperty = DependencyProperty.Register("DragAndDropActionContent", typeof(DragAndDropActionEnum), typeof(CubeTreeListViewControl),
			new UIPropertyMetadata(DragAndDropActionEnum.Move));

		public DragAndDropActionEnum DragAndDropAction
		{
			get { return (DragAndDropActionEnum)GetValue(DragAndDropActionProperty); }
			set { SetValue(DragAndDropActionProperty, value); }
		}

		#endregion

		public CubeTreeListViewControl()
		{
			MenuItemLabel = BoardUtilities.Globalization.Localize.Me("New Cube");
		}

		/// <summary>
		/// Items already in `ItemsChangedList`, such as a cube inserted by `CopyCube`, keep their
		/// names. Example: with "Untitled Cube 1" and "Untitled Cube 2" present, candidate 1
		/// matches, i becomes 2 and the scan restarts, 2 matches, i becomes 3, and "Untitled Cube
		/// 3" is assigned.
		/// </summary>
		protected override void ItemAdded(Cube item)
		{
			if (ItemsChangedList.ContainsKey(item))
				return;

			int i = 1;
			string name = null;
			bool found;
			// After each clash the whole `Items` scan restarts, because containers already passed
			// were only checked against the old candidate.
			do
			{
				found = false;
				name = string.Format(BoardUtilities.Globalization.Localize.Me("Untitled Cube {0}"), i.ToString());

				foreach (TreeListViewItemContainer tlvItemContainer in Items)
				{
					if (tlvItemContainer.Data is Cube)
					{
						Cube cube = (Cube)tlvItemContainer.Data;

						if (cube.Extended == name)
						{
							found = true;
							i++;
							break;
						}
					}
				}
			} while (found);

			item.Extended = name;
		}

		/// <summary>
		/// Action values other than Move and Copy do nothing.
		/// </summary>
		protected override void ExecuteDragDropAction(IList<Cube> source, IList<Cube> destination, int sourceIndex, int destinationIndex)
		{
			if (DragAndDropAction == DragAndDropActionEnum.Move)
			{
				base.ExecuteDragDropAction(source, destination, sourceIndex, destinationIndex);

				RoutedEventArgs eventArgs = new DragAndDropEventArgs(DragAndDropAction, source, destination, sourceIndex, destinationIndex);
				RaiseEvent(eventArgs);
			}
			else if (DragAndDropAction == DragAndDropActionEnum.Copy)
			{
				GroupContainer<Cube, Group<Cube>> groupContainer = GroupContainer;
				if (groupContainer != null)
				{
					Cube cube = source[sourceIndex];
					// Cloning leaves the cube in the source list untouched; the copy gets
					// `SetNewAvailableIdx` before the user edits it.
					Cube cubeTest = BoardUtilities.Cloner.Clone(cube);
					cubeTest.SetNewAvailableIdx();

					CopyInfocubeStructureQuestionControl copyInfocubeStructureQuestionControl = new CopyInfocubeStructureQuestionControl(cubeTest, groupContainer.ItemList);
					BoardModalWindow editingDialog = new BoardModalWindow(copyInfocubeStructureQuestionControl, copyInfocubeStructureQuestionControl.GetClosingButtons());
					editingDialog.Title = BoardUtilities.Globalization.Localize.Me("Copy InfoCube Structure");
					// Insertion waits for the dialog to close and happens only on OK, using the
					// dialog's `Cube`, which may have been edited.
					editingDialog.WindowClosed += delegate(object sender, DialogCloseEventArgs args)
					{
						if(args.ClickedClosingButton == ((CopyInfocubeStructureQuestionControl)args.DialogContent).OkButton)
							CopyCube(source, destination, sourceIndex, destinationIndex, ((CopyInfocubeStructureQuestionControl)args.DialogContent).Cube, DragAndDropAction);
					};
					editingDialog.ShowDialog();
				}
			}
		}
		/// <summary>
		/// An invalid destination index or a null cube skips the insert, the change record and the
		/// event alike.
		/// </summary>
		private void CopyCube(IList<Cube> source, IList<Cube> destination, int sourceIndex, int destinationIndex, Cube newCube, DragAndDropActionEnum dragAndDropAction)
		{
			if (GenericCheckers<Cube>.CheckListIndex(destination, destinationIndex) && Checkers.CheckNotNull(newCube))
			{
				destination.Insert(destinationIndex, newCube);
				ItemsChangedList.Add(newCube, DBActionEnum.Add);

				RoutedEventArgs eventArgs = new DragAndDropEventArgs(dragAndDropAction, source, destination, sourceIndex, destinationIndex);
				RaiseEvent(eventArgs);
			}
		}
	}
    /// <summary>
    /// Always bound to `ExecutedDragAndDropEvent`; the indices are positions in the lists as they
    /// stood when the event was raised.
    /// </summary>
    public class DragAndDropEventArgs : RoutedEventArgs
    {
        private DragAndDropActionEnum _dragAndDropAction;
        public DragAndDropActionEnum DragAndDropAction { get { return _dragAndDropAction; } }

        private IList<Cube> _source;
        public IList<Cube> Source { get { return _source; } }

        private int _sourceIndex;
        public int SourceIndex { get { return _sourceIndex; } }

        private IList<Cube> _destination;
        public IList<Cube> Destination { get { return _destination; } }

        private int _destinationIndex;
        public int DestinationIndex { get { return _destinationIndex; } }

        public DragAndDropEventArgs(DragAndDropActionEnum dragAndDropAction, IList<Cube> source, IList<Cube> destination, int sourceIndex, int destinationIndex) :
        base(CubeTreeListViewControl.ExecutedDragAndDropEvent)
        {
            _dragAndDropAction = dragAndDropAction;
            _source = source;
            _destination = destination;
            _sourceIndex = sourceIndex;
            _destinationIndex = destinationIndex;
        }
    }
}
