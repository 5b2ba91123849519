using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Xml;
using BoardBaseClasses;
using BoardClientLibrary;
using BoardSharedStructures;
using BoardUtilities;
using BoardUtilities.Globalization;

namespace BoardCapsuleManager
{
    /// <summary>
    /// Creates, reads and writes capsules, kept as files on disk or in the server's capsule tree, and
    /// opens, saves and closes their screens.
    /// </summary>
    public static partial class CapsuleManager
    {
        public const string Extension = ".cpsx";

        /// <summary>
        /// A capsule with one screen on the first database. A template other than "Blank" becomes a
        /// screen template of that name, which the screen follows.
        /// </summary>
        public static Capsule NewCapsule(string template)
        {
            var capsule = new Capsule { Name = Localize.Me("New Capsule") };
            capsule.SiteMapDefinition.Root.Name = capsule.Name;
            string database = BoardContext.Current.AvailableDatabases.FirstOrDefault();
            var mask = new Screen { ScreenName = template, DefaultDatabase = database };
            if (!string.IsNullOrEmpty(template) && template != "Blank")
            {
                capsule.Screens[mask.Guid] = mask;
                capsule.ScreenTemplateList[mask.Guid] = template;
            }
            var screen = AddScreen(capsule, Guid.NewGuid(), capsule.GetFreshScreenName(capsule.ScreenList.Values.ToList(), Localize.Me("Screen")), database, mask.Guid);
            screen.IsChanged = false;
            return capsule;
        }

        /// <summary>Reads a capsule file, or a capsule of the server's tree.</summary>
        public static Capsule OpenCapsule(string path, LocationEnum location)
        {
            Capsule capsule;
            if (location == LocationEnum.Remote)
                capsule = BoardServerInterface.BoardServerInterface.GetCapsule(path);
            else
            {
                try
                {
                    capsule = Capsule.FromXml(File.ReadAllText(path));
                }
                catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException || ex is XmlException || ex is System.Runtime.Serialization.SerializationException)
                {
                    throw new BoardClientException(string.Format(Localize.Me("The capsule '{0}' cannot be read: {1}"), path, ex.Message), ex);
                }
            }
            capsule.Path = path;
            capsule.Location = location;
            capsule.Name = NameOf(path);
            return capsule;
        }

        /// <summary>"Sales\Budget.cpsx" gives "Budget", whichever separator the path uses.</summary>
        public static string NameOf(string path)
        {
            return Path.GetFileNameWithoutExtension(path.Split('\\', '/').Last());
        }

        /// <summary>
        /// Writes the capsule where it was read from, with its open screens as they are now. A capsule
        /// never saved is saved as (ApplicationCommands.SaveAs on the main window); false when it was not.
        /// </summary>
        public static bool SaveCapsule(Capsule capsule)
        {
            if (capsule.Path == null)
                return AskWhereToSave(capsule);
            foreach (var screen in capsule.Screens.Values.Where(s => s.PageDesigner != null))
                KeepControls(screen);
            try
            {
                if (capsule.Location == LocationEnum.Remote)
                    BoardServerInterface.BoardServerInterface.SaveCapsule(capsule.Path, capsule);
                else
                    File.WriteAllText(capsule.Path, capsule.ToXml());
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException || ex is BoardClientException)
            {
                ReportSaveError(ex);
                return false;
            }
            foreach (var screen in capsule.Screens.Values)
                screen.IsChanged = false;
            return true;
        }

        private static void ReportSaveError(Exception ex)
        {
            BoardMessageBox.Show(string.Format(Localize.Me("The capsule cannot be saved: {0}"), ex.Message), Localize.Me("Error"), MessageBoxButton.OK, MessageBoxImage.Warning);
        }

        private static bool AskWhereToSave(Capsule capsule)
        {
            ApplicationCommands.SaveAs.Execute(capsule, BoardContext.Current.MainWindow);
            return capsule.Path != null;
        }

        public static bool SaveCapsuleAs(Capsule capsule, string path, LocationEnum location)
        {
            string oldPath = capsule.Path;
            LocationEnum oldLocation = capsule.Location;
            capsule.Path = path;
            capsule.Location = location;
            if (SaveCapsule(capsule))
            {
                capsule.Name = NameOf(path);
                return true;
            }
            capsule.Path = oldPath;
            capsule.Location = oldLocation;
            return false;
        }

        /// <summary>The screen with its page designer, drawn from the controls the capsule keeps.</summary>
        public static Screen OpenScreen(Capsule capsule, Guid screenGuid)
        {
            var screen = capsule.Screens[screenGuid];
            if (screen.PageDesigner == null)
                screen.PageDesigner = new BoardPageDesigner(screen);
            return screen;
        }

        private static void KeepControls(Screen screen)
        {
            screen.ControlsXaml = ((BoardPageDesigner)screen.PageDesigner).SaveControls();
        }

        /// <summary>A changed screen asks whether to save it first; false when the user cancels.</summary>
        public static bool CanCloseScreen(Capsule capsule, Screen screen)
        {
            if (!screen.IsChanged)
                return true;
            switch (BoardMessageBox.Show(string.Format(Localize.Me("Do you want to save the changes to '{0}'?"), screen.ScreenName), Localize.Me("Close"), MessageBoxButton.YesNoCancel, MessageBoxImage.Question, false))
            {
                case MessageBoxResult.Yes:
                    return (string.IsNullOrEmpty(capsule.EditingSecurityToken) || ServiceLocator.DialogService.CheckCapsulePassword(capsule, capsule.Name, SECURITYTOKENACTION.EDIT)) && SaveScreen(capsule, screen, null);
                case MessageBoxResult.No:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>Keeps the screen's controls in the capsule (under a new name when one is given) and saves the capsule.</summary>
        public static bool SaveScreen(Capsule capsule, Screen screen, string newName)
        {
            if (newName != null)
            {
                screen.ScreenName = newName;
                capsule.ScreenList[screen.Guid] = newName;
            }
            if (screen.PageDesigner != null)
                KeepControls(screen);
            // The screens that follow a template are drawn over what it is now.
            foreach (var follower in capsule.TemplatesMapping.Keys.Cast<Guid>().Where(g => screen.Guid.Equals(capsule.TemplatesMapping[g])).ToList())
                ApplyScreenTemplateBasedOnScreenGuid(capsule, follower);
            return SaveCapsule(capsule);
        }

        /// <summary>Drops the changes not saved: the screen opens again as the capsule keeps it.</summary>
        public static void CloseScreen(Capsule capsule, Screen screen)
        {
            screen.IsChanged = false;
        }

        /// <summary>Draws the screen over the controls of the template TemplatesMapping gives it, or over none.</summary>
        public static void ApplyScreenTemplateBasedOnScreenGuid(Capsule capsule, Guid screenGuid)
        {
            Screen screen;
            if (!capsule.Screens.TryGetValue(screenGuid, out screen))
                return;
            Screen template = null;
            object templateGuid = capsule.TemplatesMapping[screenGuid];
            if (templateGuid != null)
                capsule.Screens.TryGetValue((Guid)templateGuid, out template);
            screen.TemplateXaml = template == null ? null : template.ControlsXaml.ToList();
            screen.IsChanged = true;
            if (screen.PageDesigner != null)
                ShowTemplate(screen);
        }

        /// <summary>Removes a screen template; the screens that followed it follow none.</summary>
        public static void DeleteScreenTemplate(Capsule capsule, Guid templateGuid)
        {
            capsule.ScreenTemplateList.Remove(templateGuid);
            capsule.Screens.Remove(templateGuid);
            foreach (var follower in capsule.TemplatesMapping.Keys.Cast<Guid>().Where(g => templateGuid.Equals(capsule.TemplatesMapping[g])).ToList())
            {
                capsule.TemplatesMapping.Remove(follower);
                ApplyScreenTemplateBasedOnScreenGuid(capsule, follower);
            }
        }

        private static void ShowTemplate(Screen screen)
        {
            ((BoardPageDesigner)screen.PageDesigner).ShowTemplate(screen.TemplateXaml);
        }

        /// <summary>Sets the background of a screen (the XAML of the brush is kept with it).</summary>
        public static void SetScreenBackground(Screen screen, System.Windows.Media.Brush background)
        {
            screen.BackgroundXaml = System.Windows.Markup.XamlWriter.Save(background);
            screen.IsChanged = true;
            var page = screen.PageDesigner as BoardPageDesigner;
            if (page != null)
            {
                page.Background = background;
                page.ConfigurationProperties.Background = background;
            }
        }

        /// <summary>Adds a screen to the capsule, following the template (mask) when one is given.</summary>
        public static Screen AddScreen(Capsule capsule, Guid guid, string name, string database, Guid mask)
        {
            var screen = new Screen { Guid = guid, ScreenName = name, DefaultDatabase = database };
            capsule.AddScreenToOpenedScreens(screen);
            if (mask != Guid.Empty && capsule.ScreenTemplateList.ContainsKey(mask))
            {
                capsule.TemplatesMapping[guid] = mask;
                ApplyScreenTemplateBasedOnScreenGuid(capsule, guid);
            }
            return screen;
        }

        /// <summary>Adds an image file to the capsule's media; gives its Guid.</summary>
        public static Guid AddMedia(Capsule capsule, string file)
        {
            var guid = Guid.NewGuid();
            capsule.MediaMetaData[guid] = new MediaMetaData { FileName = Path.GetFileName(file), Added = DateTime.Now, Content = File.ReadAllBytes(file) };
            MediaMetaDataManager.WriteToCache(capsule, guid);
            return guid;
        }

        public static void DeleteMedia(Capsule capsule, Guid guid)
        {
            capsule.MediaMetaData.Remove(guid);
        }
    }

    /// <summary>Finds the capsule's media by file name and by Guid.</summary>
    public static class MediaMetaDataManager
    {
        public static Guid FindGuidFromFileName(Capsule capsule, string fileName)
        {
            return capsule.MediaMetaData.FirstOrDefault(m => m.Value.FileName == fileName).Key;
        }

        public static string FindFileNameFromGuid(Capsule capsule, Guid guid)
        {
            MediaMetaData media;
            return capsule.MediaMetaData.TryGetValue(guid, out media) ? media.FileName : null;
        }

        /// <summary>Writes the medium to TMP_MEDIA_DIRECTORY, unless it is there already; false when the capsule has no such medium.</summary>
        public static bool WriteToCache(Capsule capsule, Guid guid)
        {
            string file = BoardCapsuleManager.TMP_MEDIA_DIRECTORY + guid;
            MediaMetaData media;
            if (!File.Exists(file) && capsule != null && capsule.MediaMetaData.TryGetValue(guid, out media))
            {
                Directory.CreateDirectory(BoardCapsuleManager.TMP_MEDIA_DIRECTORY);
                File.WriteAllBytes(file, media.Content);
            }
            return File.Exists(file);
        }
    }
}
