/*
 * Lets the user pick a source cube from the data dictionary's cubes other than the current one,
 * shown grouped and sorted. The control is its own data context, holds the pick in SelectedCube
 * and hands OK and Cancel buttons to its host. A double-click on the list fires the OK button's
 * Click.
 */
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using BoardBaseClasses;
using BoardSharedStructures;
using TelriVio;
using BoardUtilities;
using BoardUtilities.Globalization;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace EvvaRex.DB_Manager
{
   public partial class CopyFromCubeSelectionControl : AbstractDBManagerControl
   {
      private Button _okButton = null;
      private Button _cancelButton = null;

      public Button OkButton
      {
         get { return _okButton; }
      }

      public Button CancelButton
      {
         get { return _cancelButton; }
      }
      private DataDictionary _dataDictionary = null;
      private Cube _currentCube = null;
      private Cube _selectedCube = null;

      public Cube SelectedCube
      {
         get { return _selectedCube; }
         set { _selectedCube = value; }
      }

      private void list_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
      {
         // Routes a Click through the OK button the way a press would, so its handlers also run on
         // a double-click. _okButton is null until InitializeButtons has run.
         _okButton.RaiseEvent(new RoutedEventArgs(ButtonBase.ClickEvent));
      }

      public CopyFromCubeSelectionControl(BoardSharedStructures.Cube cube, BoardSharedStructures.DataDictionary dataDictionary)
      {
         _dataDictionary = dataDictionary;
         _currentCube = cube;
         InitializeComponent();
         this.DataContext = this;
      }

      public ListCollectionView CopyFromCubeList
      {
         get
         {
            // The list is rebuilt on each read and leaves out cubes with the current cube's Idx.
            // With cubes at Idx 1, 2 and 3 and the current cube at 2, it holds 1 and 3.
            var list = new List<Cube>();
            foreach (var cube in _dataDictionary.Cubes)
            {
               if (cube.Idx != _currentCube.Idx)
                  list.Add(cube);
            }
            ListCollectionView view = (ListCollectionView)CollectionViewSource.GetDefaultView(list);
            // Grouping by AssignedGroup and the ascending sort by AssignedPosition are added only
            // when absent, so neither is doubled on the view.
            if (view.GroupDescriptions.OfType<PropertyGroupDescription>().Count(x => x.PropertyName == "AssignedGroup") == 0)
            {
               view.GroupDescriptions.Add(new PropertyGroupDescription("AssignedGroup"));
            }
            if (view.SortDescriptions.Count(x => x.PropertyName == "AssignedPosition") == 0)
            {
               view.SortDescriptions.Add(new System.ComponentModel.SortDescription("AssignedPosition", System.ComponentModel.ListSortDirection.Ascending));
            }
            return view;
         }
      }

      #region AbstractControl overrides

      public override Button[] GetFooterButtons()
      {
         return new Button[] { _okButton, _cancelButton };
      }

      public override Button[] GetClosingButtons()
      {
         return new Button[] { _okButton, _cancelButton };
      }

      protected override void InitializeButtons()
      {
         _cancelButton = new Button() { Content = Localize.Me("Cancel"), IsCancel = true };
         // IsDefault lets Enter press OK and IsCancel lets Escape press Cancel when the control
         // sits inside a window.
         _okButton = new Button() { Content = Localize.Me("OK"), IsDefault = true };
      }

      #endregion
   }
}
