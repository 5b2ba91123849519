/*
 * Checks that a cube description is present and not already used by another cube. The Check
 * methods show a message box and return a bool for button handlers. The Validate methods return a
 * ValidationResult for bindings. The overloads taking dbName fetch the cube list from
 * BoardContext.Current's data dictionary and pass it to the list overloads.
 */
using System.Windows;
using BoardSharedStructures;
using BoardUtilities;
using System.Collections.Generic;
using System.Windows.Controls;

namespace EvvaRex.DB_Manager
{
   public static class CubeDescriptionChecker
   {
      public static bool CheckCubeDescription(BoardSharedStructures.Cube cube, string dbName)
      {
         if (dbName == null)
         {
            BoardMessageBox.Show("You must specify a database.");
            return false;
         }
         return CheckCubeDescription(cube, BoardBaseClasses.BoardContext.Current.GetDataDictionary(dbName).Cubes);
      }

      public static bool CheckCubeDescription(BoardSharedStructures.Cube cube, IList<BoardSharedStructures.Cube> existingCubeList)
      {
         if (existingCubeList == null)
         {
            BoardMessageBox.Show("The existing cube list cannot be empty.");
            return false;
         }
         if (string.IsNullOrEmpty(cube.Extended))
         {
            BoardMessageBox.Show("Please enter a cube description", "Setup Error", MessageBoxButton.OK, MessageBoxImage.Warning);
            return false;
         }
         // The range check runs first, and the uniqueness check runs only when it passes. The
         // ErrorContent of whichever check failed is shown.
         var result = Checkers.StringRangeChecker(cube.Extended, 1, 0);
         if (result.IsValid)
            result = ValidateCubeDescription(cube.Extended, cube, existingCubeList);
         if (result.IsValid)
         {
            return true;
         }
         BoardMessageBox.Show(result.ErrorContent.ToString());
         return false;
      }

      public static ValidationResult ValidateCubeDescription(object value, BoardSharedStructures.Cube cubeBeingValidated, string dbName)
      {
         if (dbName == null) return new ValidationResult(false, "A database must be specified.");
         return ValidateCubeDescription(value, cubeBeingValidated, BoardBaseClasses.BoardContext.Current.GetDataDictionary(dbName).Cubes);
      }

      public static ValidationResult ValidateCubeDescription(object value, BoardSharedStructures.Cube cubeBeingValidated, IList<BoardSharedStructures.Cube> existingCubeList)
      {
         if (existingCubeList == null) return new ValidationResult(false, "Existing cube list cannot be empty.");
         foreach (var dbCube in existingCubeList)
         {
            // Cubes with the same Idx (the cube itself) and cubes without a description are
            // skipped. Both sides are trimmed and compared case-sensitively. For example, the
            // value "Sales" on cube Idx 7 fails against Idx 5 holding " Sales ", but passes
            // against Idx 7.
            if (cubeBeingValidated.Idx != dbCube.Idx && dbCube.Extended != null && dbCube.Extended.Trim().Equals(value.ToString().Trim()))
            {
               return new ValidationResult(false, "A cube with description '" + value + "' already exists.");
            }
         }
         return new ValidationResult(true, null);
      }
   }
}
