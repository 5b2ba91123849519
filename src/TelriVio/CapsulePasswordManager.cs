using System;
using System.Collections.Generic;
using System.Windows;
using BoardSharedStructures;
using TelriVio;
using BoardUtilities;
using BoardCommandSystem;
using BoardSharedStructures.Exceptions;
using BoardSharedStructures.ProtocolMessages;
using System.Windows.Controls;

namespace TelriVio
{
    public static class CapsulePasswordManager
    {
        /// <summary>
        /// Checks the protection password of a capsule, asking the user to type it up to three times if it is not saved.
        /// </summary>
        /// <param name="capsule">The capsule which has to be checked for correct protection password.</param>
        /// <param name="title">The title of the capsule to be showed in a called modal window, if needed.</param>
        /// <param name="action">The operation for which the password is checked.</param>
        /// <returns>True if the capsule protected by password is accessible for the requested operation, False otherwise.</returns>
        public static bool CheckPassword(Capsule capsule, string title, SECURITYTOKENACTION action)
        {
            string securityToken = "";

            switch (action)
            {
                case SECURITYTOKENACTION.EDIT:
                    securityToken = capsule.EditingSecurityToken;
                    break;
                case SECURITYTOKENACTION.OPEN:
                    securityToken = capsule.OpeningSecurityToken;
                    break;
            }


            if (IsPasswordSaved(capsule))
            {
                return true;
            }
            else
            {
                /* The password has to be typed by the user. */

                bool pwdOk = false;
                bool savePwd = false;
                string savedPwd = null;
                /* Loop several times waiting for a valid manually typed password */
                for (int i = 0; i < 3; i++)
                {
                    /* Display the password modal window to the user, waiting for OK or Cancel */
                    AskCapsulePasswordDialog dialog = new AskCapsulePasswordDialog(title);
                    BoardModalWindow modalWindow = new BoardModalWindow(dialog, dialog.ButtonOk, dialog.ButtonCancel);
                    modalWindow.Title = BoardUtilities.Globalization.Localize.Me("Capsule Protection");
                    modalWindow.ShowDialog();

                    if (!dialog.Result)
                    {
                        return false;
                    }

                    if (ServerSettings.Default.ForceSHA1 == false)
                    {
                        BoardSharedStructures.Security.CheckPasswordResult result = Utils.isPwdOk(dialog.Password, securityToken);
                        if (result != BoardSharedStructures.Security.CheckPasswordResult.PwdKO)
                        {
                            pwdOk = true;
                            savePwd = dialog.SavePassword;
                            savedPwd = dialog.Password;
                            /* Update password hash to the current protocol for subsequent clients */
                            if (result == BoardSharedStructures.Security.CheckPasswordResult.SameCapsuleHashOldProtocol)
                            {
                                switch (action)
                                {
                                    case SECURITYTOKENACTION.EDIT:
                                        capsule.EditingSecurityToken = Utils.ComputeHash(dialog.Password);
                                        break;


                                    case SECURITYTOKENACTION.OPEN:
                                        capsule.OpeningSecurityToken = Utils.ComputeHash(dialog.Password);
                                        break;
                                }
                            }
                            break;
                        }
                        /* Explain erroneus handling */
                        BoardMessageBox.Show("The provided password is incorrect.", "Invalid Password", MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                    else
                    {

                        /* Forced SHA1 hashing mode */
                        if (Utils.ComputeHashSHA1(dialog.Password) == securityToken)
                        {
                            pwdOk = true;
                            savePwd = dialog.SavePassword;
                            savedPwd = dialog.Password;
                            break;
                        }
                        BoardMessageBox.Show("The provided password is incorrect.", "Invalid Password", MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                    
                }



                /* The password is OK */
                if (pwdOk)
                {
                    /* If the user decided to do so, save the password in its profile */
                    if (savePwd && !string.IsNullOrEmpty(savedPwd))
                    {
                        SavePassword(savedPwd);
                    }

                    return true;
                }
                else
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// Asks the user for a new password to be set on the capsule.
        /// </summary>
        /// <param name="passwordIsCurrentlySet">Tells if password is currently assigned to the capsule</param>
        /// <returns>The hash of the new password, or null if the user cancelled.</returns>
        public static string GiveMeNewPassword(bool passwordIsCurrentlySet)
        {
            NewPasswordDialog dialog = new NewPasswordDialog(passwordIsCurrentlySet);
            BoardModalWindow modalWindow = new BoardModalWindow(dialog, dialog.ButtonOk, dialog.ButtonCancel, dialog.ButtonClearPassword);
            modalWindow.Title = BoardUtilities.Globalization.Localize.Me("Please enter a new password");
            modalWindow.ShowDialog();

            if (!dialog.Result)
            {
                return null;
            }
            else
            {
                string pwd = dialog.NewPassword;
                return Utils.ComputeHash(pwd);
            }
        }

        #region ************** Saved password resetting *************

        /// <summary>
        /// Resets all the password saved for the current user
        /// </summary>
        public static void ResetSavedPasswords()
        {
            ClientSettings.Default.ScreensUserData.Clear();
            ClientSettings.Default.Save(true);
        }

        /// <summary>
        /// Gets all saved (and still valid) passwords
        /// </summary>
        /// <returns>A list of passwords still valid</returns>
        public static List<string> GetSavedPasswords()
        {
            List<string> slist = new List<string>();

            List<string> tbrlist = new List<string>();

            foreach (string passw in ClientSettings.Default.ScreensUserData)
            {
                try
                {
                    string decrpwd = Utils.Decrypt(passw);
                    slist.Add(decrpwd);
                }
                catch (System.Security.Cryptography.CryptographicException)
                {
                    tbrlist.Add(passw);
                }
            }

            foreach (string wrongpasswd in tbrlist)
            {
                ClientSettings.Default.ScreensUserData.Remove(wrongpasswd);
            }

            ClientSettings.Default.Save(true);

            return slist;
        }

        /// <summary>
        /// Saves a password to the collection of locally-saved passwords.
        /// </summary>
        /// <param name="pwd">The password to save.</param>
        private static void SavePassword(string pwd)
        {
            string epass = Utils.Encrypt(pwd);
            if (!ClientSettings.Default.ScreensUserData.Contains(epass))
            {
                ClientSettings.Default.ScreensUserData.Add(epass);
            }
        }

        /// <summary>
        /// Returns true if the password for the specified capsule has already been saved.
        /// </summary>
        /// <param name="capsule">The capsule which protection has been checked.</param>
        /// <returns>True if password was found cached in user profile.</returns>
        public static bool IsPasswordSaved(Capsule capsule)
        {
            return Utils.IsPasswordSaved(capsule);
        }
        #endregion
    }
}
