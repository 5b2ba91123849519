/*
 * Asks for the description of a new cube and writes it straight into that cube's Extended through
 * CubeName. Uniqueness against the existing cubes is checked twice. The first check goes through
 * ValidateDescriptionExistence_Delegate for binding validation. The second runs on OK, where a
 * failed check shows a message and marks the Click handled.
 */
using BoardBaseClasses;
using BoardSharedStructures;
using TelriVio;
using BoardUtilities;
using BoardUtilities.Globalization;
using System.Collections.Generic;
using System.Windows.Controls;

namespace EvvaRex.DB_Manager
{
   public partial class CopyInfocubeStructureQuestionControl : AbstractDBManagerControl
   {
      private Cube _newCube = null;
      private IList<Cube> _existingCubeList = null;

      public string CubeName
      {
         get { return _newCube.Extended; }
         // The setter changes the caller's cube object itself, so edits are visible to whoever
         // passed it in.
         set { _newCube.Extended = value; }
      }

      public Cube Cube
      {
         get { return _newCube; }
      }

      public CopyInfocubeStructureQuestionControl(Cube newCube, IList<Cube> existingCubeList)
      {
         _newCube = newCube;
         _existingCubeList = existingCubeList;
         InitializeComponent();
         this.DataContext = this;
      }

      public CustomDelegate ValidateDescriptionExistence_Delegate
      {
         get { return new CustomDelegate(ValidateCubeDescription); }
      }

      private ValidationResult ValidateCubeDescription(object value)
      {
         // Passing _newCube lets the checker skip the new cube by its Idx, so the cube never
         // clashes with itself.
         return CubeDescriptionChecker.ValidateCubeDescription(value, _newCube, _existingCubeList);
      }

      #region AbstractControl overrides

      private Button _okButton = null;
      private Button _cancelButton = null;

      public Button OkButton
      {
         get { return _okButton; }
      }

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
         _okButton = new Button() { Content = Localize.Me("OK") };
         _okButton.Click += new System.Windows.RoutedEventHandler(_okButton_Click);

         _cancelButton = new Button() { Content = Localize.Me("Cancel") };
      }

      private void _okButton_Click(object sender, System.Windows.RoutedEventArgs e)
      {
         // Marking the event handled stops the Click from routing on to later handlers that don't
         // take handled events.
         if (!CubeDescriptionChecker.CheckCubeDescription(Cube, _existingCubeList))
            e.Handled = true;
      }
      #endregion
   }
}
