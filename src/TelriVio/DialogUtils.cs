/*
 * File and folder actions for a FolderPickerControl, working either on the local disk or on the
 * server's store, as chosen by LocationEnum. Local deletes run on a BackgroundWorker that receives
 * the path, picker and dispatcher in an object array. After the shell delete, the worker marshals
 * a picker refresh back through the dispatcher. Local renames and folder creation run
 * synchronously and show exceptions in a message box. Every remote action requires
 * BoardContext.Current.IsAdministrator and then reloads the picker with the server's directory
 * tree, keeping its IsShowingRoot setting.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Threading;
using System.Windows;
using BoardBaseClasses;
using BoardServerInterface;
using BoardUtilities;
using BoardUtilities.Globalization;
using Microsoft.VisualBasic.FileIO;

namespace TelriVio
{
    public static class DialogUtils
    {
        /// <summary>
        /// Parameterless callback type wrapping the lambda that the delete workers pass to
        /// Dispatcher.Invoke.
        /// </summary>
        private delegate void AfterDeleteDelegate();
        
        #region deleting
        /// <summary>
        /// Drives are never deleted in either location. Local items go straight to a background
        /// worker with no prompt here. Remote items are first confirmed with a Yes/No box and only
        /// then checked for administrator rights.
        /// </summary>
        public static void DeleteFileOrDir(ISelectableDirectory dir, LocationEnum Location, FolderPickerControl FPicker, System.Windows.Threading.Dispatcher dispatcher)
        {
            if (Location == LocationEnum.Local)
            {
                if (dir.IsFile)
                {
                    BackgroundWorker bw = new BackgroundWorker();
                    bw.DoWork += new DoWorkEventHandler(deleteFile_DoWork);
                    // The array order path, picker, dispatcher is what deleteFile_DoWork and
                    // deleteFolder_DoWork unpack by index.
                    bw.RunWorkerAsync(new object[] { dir.Path, FPicker, dispatcher });
                }
                else if (!dir.IsDrive)
                {
                    BackgroundWorker bw = new BackgroundWorker();
                    bw.DoWork += new DoWorkEventHandler(deleteFolder_DoWork);
                    bw.RunWorkerAsync(new object[] { dir.Path, FPicker, dispatcher });
                }
            }
            else
            {
                if (dir.IsFile)
                {
                    if (BoardMessageBox.Show(String.Format(Localize.Me("Are you sure you want to remove '{0}'?"), dir.Path), Localize.Me("Confirm File Delete"), MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                    {
                        if (BoardContext.Current.IsAdministrator)
                        {
                            // The server call returns the updated tree, which replaces the
                            // picker's content without a separate fetch.
                            FullSelectableDirectory dctemp = BoardServerInterface.BoardServerInterface.DeleteCapsule(dir.Path);
                            FPicker.SetRemoteMode(dctemp, FPicker.IsShowingRoot);
                        }
                        else
                        {
                            BoardMessageBox.Show("You must be an Administrator to delete a file.", "Error", MessageBoxButton.OK, MessageBoxImage.Warning);
                        }
                    }
                }
                else if (!dir.IsDrive)
                {
                    if (BoardMessageBox.Show(String.Format(Localize.Me("Are you sure you want to remove the \r\nfolder '{0}' and all his content?"), dir.Path), Localize.Me("Confirm Folder Delete"), MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                    {
                        if (BoardContext.Current.IsAdministrator)
                        {
                            FullSelectableDirectory dctemp = BoardServerInterface.BoardServerInterface.DeleteDirectory(dir.Path);
                            FPicker.SetRemoteMode(dctemp, FPicker.IsShowingRoot);
                        }
                        else
                        {
                            BoardMessageBox.Show("You must be an Administrator to delete a folder.", "Error", MessageBoxButton.OK, MessageBoxImage.Warning);
                        }
                    }
                }
            }

        }

        /// <summary>
        /// Runs on a worker thread, so the picker is touched only inside the delegate sent to the
        /// dispatcher.
        /// </summary>
        static private void deleteFile_DoWork(object sender, DoWorkEventArgs e)
        {
            Thread.Sleep(100);
            string path = (e.Argument as object[])[0] as string;
            FolderPickerControl FPicker = (e.Argument as object[])[1] as FolderPickerControl;
            System.Windows.Threading.Dispatcher dispatcher = (e.Argument as object[])[2] as System.Windows.Threading.Dispatcher;
            // The shell shows its own dialogs and sends the file to the Recycle Bin. With
            // UICancelOption.DoNothing, a user cancel returns normally instead of throwing.
            Microsoft.VisualBasic.FileIO.FileSystem.DeleteFile(path, UIOption.AllDialogs, RecycleOption.SendToRecycleBin, UICancelOption.DoNothing);
            if (FPicker != null && dispatcher != null)
            {
                AfterDeleteDelegate ad = new AfterDeleteDelegate(() =>
                        {
                            // Existence is checked again because a cancelled or failed delete also
                            // reaches here. The list is reloaded only when the file is really
                            // gone, but focus returns to the picker either way.
                            if (!File.Exists(path))
                            {
                                FPicker.SetLocalMode();
                            }
                            FPicker.Focus();
                        });
                
                // Invoke is synchronous, so the worker stays alive until the UI-thread refresh
                // finishes.
                dispatcher.Invoke(ad);
                
                
            }
        }

        /// <summary>
        /// Same flow as deleteFile_DoWork but for a whole folder, which goes to the Recycle Bin
        /// together with its contents.
        /// </summary>
        static private void deleteFolder_DoWork(object sender, DoWorkEventArgs e)
        {
            Thread.Sleep(100);
            string path = (e.Argument as object[])[0] as string;
            FolderPickerControl FPicker = (e.Argument as object[])[1] as FolderPickerControl;
            System.Windows.Threading.Dispatcher dispatcher = (e.Argument as object[])[2] as System.Windows.Threading.Dispatcher;
            Microsoft.VisualBasic.FileIO.FileSystem.DeleteDirectory(path, UIOption.AllDialogs, RecycleOption.SendToRecycleBin, UICancelOption.DoNothing);
            if (FPicker != null && dispatcher != null)
            {
                AfterDeleteDelegate ad = new AfterDeleteDelegate(() =>
                {
                    if (!Directory.Exists(path))
                    {
                        FPicker.SetLocalMode();
                    }
                    FPicker.Focus();
                });
                
                dispatcher.Invoke(ad);
            }
        }
        #endregion

        #region renaming
        /// <summary>
        /// The new name comes from RenameDialog and is joined to the item's parent folder, so an
        /// item is renamed in place, never moved. Drives are skipped only after the dialog closes.
        /// </summary>
        public static void RenameFileOrDir(ISelectableDirectory dir, LocationEnum Location, FolderPickerControl FPicker)
        {
            bool isFolder = (!dir.IsFile && !dir.IsDrive);
            RenameDialog rd = new RenameDialog(dir.Name, isFolder);
            BoardModalWindow mw = new BoardModalWindow(rd, rd.ButtonOk, rd.ButtonCancel);
            mw.ShowDialog();

            // A cancelled dialog leaves everything unchanged.
            if (!rd.Result)
            {
                return;
            }
            
            string path = rd.NewFileName;


            if (dir.IsFile)
            {
                if (Location == LocationEnum.Local)
                {
                    try
                    {
                        // For example, C:\Data\a.txt renamed to b.txt becomes C:\Data\b.txt. Move
                        // errors, such as an existing target, are shown by the catch below.
                        File.Move(dir.Path, Path.GetDirectoryName(dir.Path) + "\\" + path);
                        FPicker.SetLocalMode();
                    }
                    catch (Exception ex)
                    {
                        BoardMessageBox.Show(String.Format(Localize.Me("Cannot rename file '{0}': {1}"), dir.Path, ex.Message),
                                             Localize.Me("Error"), MessageBoxButton.OK, MessageBoxImage.Warning);
                    }
                }
                else
                {
                    if (BoardContext.Current.IsAdministrator)
                    {
                        // RenameCapsule's result is not used here, so the whole capsule tree is
                        // fetched again to refresh the picker.
                        BoardServerInterface.BoardServerInterface.RenameCapsule(dir.Path, Path.GetDirectoryName(dir.Path) + "\\" + path);
                        FullSelectableDirectory f = BoardServerInterface.BoardServerInterface.GetCapsulesTree();
                        FPicker.SetRemoteMode(f, FPicker.IsShowingRoot);
                    }
                    else
                    {
                        BoardMessageBox.Show("You must be an Administrator to rename this file.", "Error", MessageBoxButton.OK, MessageBoxImage.Warning);
                    }
                }
            }
            else
            {
                if (dir.IsDrive)
                {
                    return;
                }
                if (Location == LocationEnum.Local)
                {
                    try
                    {
                        string sDir = Path.GetDirectoryName(dir.Path);
                        // GetDirectoryName keeps a trailing backslash only for a root: C:\Data
                        // gives C:\, while C:\Data\Old gives C:\Data. The separator is therefore
                        // added only when it is missing, which avoids C:\\New.
                        if (!sDir.EndsWith("\\"))
                        {
                            sDir += "\\";
                        }
                        Directory.Move(dir.Path, sDir + path);
                        
                        FPicker.SetLocalMode();
                    }
                    catch (Exception ex)
                    {
                        BoardMessageBox.Show(String.Format(Localize.Me("Cannot rename folder '{0}': {1}"), dir.Path, ex.Message),
                                             Localize.Me("Error"), MessageBoxButton.OK, MessageBoxImage.Warning);
                    }
                }
                else
                {
                    if (BoardContext.Current.IsAdministrator)
                    {
                        // Unlike the file case, the remote folder rename returns the refreshed
                        // tree directly.
                        FullSelectableDirectory f = BoardServerInterface.BoardServerInterface.RenameDirectory(dir.Path, Path.GetDirectoryName(dir.Path) + "\\" + path);
                        FPicker.SetRemoteMode(f, FPicker.IsShowingRoot);
                    }
                    else
                    {
                        BoardMessageBox.Show("You must be an Administrator to rename this folder.", "Error", MessageBoxButton.OK, MessageBoxImage.Warning);
                    }
                }
            }
        }
        #endregion

        #region creating
        /// <summary>
        /// Creates the new folder inside the selected item's path. The name comes from
        /// NewFolderDialog, and nothing happens if that dialog is cancelled.
        /// </summary>
        public static void CreateFolder(ISelectableDirectory dir, LocationEnum Location, FolderPickerControl FPicker)
        {
            NewFolderDialog nf = new NewFolderDialog();
            BoardModalWindow mw = new BoardModalWindow(nf, nf.OkButton, nf.CancelButton);
            mw.Title = Localize.Me("New Folder");

            mw.ShowDialog();
            if (!nf.Result)
            {
                return;
            }


            // Plain concatenation: C:\Data plus Reports gives C:\Data\Reports.
            string folderPath = dir.Path + "\\" + nf.FolderName;
            if (Location == LocationEnum.Local)
            {
                // An existing local folder is reported instead of being created. The remote branch
                // has no such check.
                if (!Directory.Exists(folderPath))
                {
                    try
                    {
                        Directory.CreateDirectory(folderPath);
                        FPicker.SetLocalMode();
                    }
                    catch (Exception ex)
                    {

                        BoardMessageBox.Show(String.Format(Localize.Me("Cannot create folder: {0}"), ex.Message),
                                             Localize.Me("Error"), MessageBoxButton.OK, MessageBoxImage.Warning);
                    }
                }
                else
                {
                    BoardMessageBox.Show("This directory already exists.", "Error", MessageBoxButton.OK, MessageBoxImage.Warning);
                }
            }
            else
            {
                if (BoardContext.Current.IsAdministrator)
                {
                    // MakeDirectory returns the updated tree that refreshes the picker.
                    FullSelectableDirectory f = BoardServerInterface.BoardServerInterface.MakeDirectory(folderPath);
                    FPicker.SetRemoteMode(f, FPicker.IsShowingRoot);
                }
                else
                {
                    BoardMessageBox.Show("You must be an Administrator to create a folder.", "Error", MessageBoxButton.OK, MessageBoxImage.Warning);
                }
            }
        }
        #endregion
    }
}
