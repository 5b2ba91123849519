// Stand-in for the analytics server (see BoardServerInterface.cs): the capsule folder tree, the capsules saved on the
// server and the corporate identity, kept in memory from ServerData.xml.
using System;
using System.Collections.Generic;
using System.Linq;
using BoardSharedStructures;
using BoardUtilities;

namespace BoardServerInterface
{
    public static partial class BoardServerInterface
    {
        private static string[] PartsOf(string path)
        {
            return (path ?? "").Split(new[] { '\\', '/' }, StringSplitOptions.RemoveEmptyEntries);
        }

        /// <summary>The folder at the path of the capsule tree ("" is the root); null when there is none.</summary>
        private static ServerCapsuleFolder FolderAt(IEnumerable<string> parts)
        {
            var folder = Data.CapsuleRoot;
            foreach (var part in parts)
            {
                folder = folder?.Folders.FirstOrDefault(f => string.Equals(f.Name, part, StringComparison.OrdinalIgnoreCase));
            }
            return folder;
        }

        /// <summary>The folder that holds the last part of the path, which must exist.</summary>
        private static ServerCapsuleFolder ParentOf(string path, out string name)
        {
            var user = CurrentUser;
            var parts = PartsOf(path);
            if (parts.Length == 0)
                throw new BoardClientException("The root of the capsule tree cannot be changed.");
            name = parts.Last();
            var parent = FolderAt(parts.Take(parts.Length - 1));
            if (parent == null)
                throw new BoardClientException(string.Format("The folder of '{0}' does not exist.", path));
            return parent;
        }

        private static FullSelectableDirectory Node(ServerCapsuleFolder folder, string path)
        {
            var node = new FullSelectableDirectory { Name = folder.Name, Path = path, IsSelectable = true };
            string prefix = path == "" ? "" : path + "\\";
            node.Children.AddRange(folder.Folders.OrderBy(f => f.Name).Select(f => Node(f, prefix + f.Name)));
            node.Children.AddRange(folder.Capsules.OrderBy(c => c.Name).Select(c => new FullSelectableDirectory { Name = c.Name, Path = prefix + c.Name, IsFile = true, IsSelectable = true }));
            return node;
        }

        /// <summary>The capsule tree: its root holds the folders and capsules, with paths relative to it.</summary>
        public static FullSelectableDirectory GetCapsulesTree()
        {
            var user = CurrentUser;
            return Node(Data.CapsuleRoot, "");
        }

        public static FullSelectableDirectory MakeDirectory(string path)
        {
            string name;
            var parent = ParentOf(path, out name);
            if (parent.Folders.Any(f => string.Equals(f.Name, name, StringComparison.OrdinalIgnoreCase)))
                throw new BoardClientException(string.Format("The folder '{0}' already exists.", path));
            parent.Folders.Add(new ServerCapsuleFolder { Name = name });
            return GetCapsulesTree();
        }

        public static FullSelectableDirectory RenameDirectory(string oldPath, string newPath)
        {
            string name, newName;
            var folder = ParentOf(oldPath, out name).Folders.FirstOrDefault(f => string.Equals(f.Name, name, StringComparison.OrdinalIgnoreCase));
            var newParent = ParentOf(newPath, out newName);
            if (folder == null)
                throw new BoardClientException(string.Format("The folder '{0}' does not exist.", oldPath));
            if (newParent.Folders.Any(f => f != folder && string.Equals(f.Name, newName, StringComparison.OrdinalIgnoreCase)))
                throw new BoardClientException(string.Format("The folder '{0}' already exists.", newPath));
            ParentOf(oldPath, out name).Folders.Remove(folder);
            folder.Name = newName;
            newParent.Folders.Add(folder);
            return GetCapsulesTree();
        }

        public static FullSelectableDirectory DeleteDirectory(string path)
        {
            string name;
            if (ParentOf(path, out name).Folders.RemoveAll(f => string.Equals(f.Name, name, StringComparison.OrdinalIgnoreCase)) == 0)
                throw new BoardClientException(string.Format("The folder '{0}' does not exist.", path));
            return GetCapsulesTree();
        }

        private static ServerCapsuleFile CapsuleAt(string path)
        {
            string name;
            var capsule = ParentOf(path, out name).Capsules.FirstOrDefault(c => string.Equals(c.Name, name, StringComparison.OrdinalIgnoreCase));
            if (capsule == null)
                throw new BoardClientException(string.Format("The capsule '{0}' does not exist.", path));
            return capsule;
        }

        public static void RenameCapsule(string oldPath, string newPath)
        {
            var capsule = CapsuleAt(oldPath);
            string name, newName;
            var parent = ParentOf(oldPath, out name);
            var newParent = ParentOf(newPath, out newName);
            if (newParent.Capsules.Any(c => c != capsule && string.Equals(c.Name, newName, StringComparison.OrdinalIgnoreCase)))
                throw new BoardClientException(string.Format("The capsule '{0}' already exists.", newPath));
            parent.Capsules.Remove(capsule);
            capsule.Name = newName;
            newParent.Capsules.Add(capsule);
        }

        public static FullSelectableDirectory DeleteCapsule(string path)
        {
            string name;
            ParentOf(path, out name).Capsules.Remove(CapsuleAt(path));
            return GetCapsulesTree();
        }

        public static Capsule GetCapsule(string path)
        {
            var capsule = Capsule.FromXml(CapsuleAt(path).Content);
            capsule.Path = path;
            capsule.Location = LocationEnum.Remote;
            return capsule;
        }

        /// <summary>Writes the capsule at the path of the tree, replacing the one there.</summary>
        public static void SaveCapsule(string path, Capsule capsule)
        {
            string name;
            var parent = ParentOf(path, out name);
            var file = parent.Capsules.FirstOrDefault(c => string.Equals(c.Name, name, StringComparison.OrdinalIgnoreCase));
            if (file == null)
                parent.Capsules.Add(file = new ServerCapsuleFile { Name = name });
            file.Content = capsule.ToXml();
        }

        /// <summary>A screen with data entry was closed: the database's work for it ends.</summary>
        public static void ScreenClosed(Guid screenGuid, string databaseName)
        {
            Database(databaseName);
        }

        public static string GetToolboxCustomization()
        {
            var user = CurrentUser;
            return Data.ToolboxCustomization;
        }

        public static void SaveToolboxCustomization(string toolbox)
        {
            if (!CurrentUser.IsAdministrator)
                throw new BoardClientException("Your security profile does not allow this operation.");
            Data.ToolboxCustomization = toolbox;
        }

        public static string GetColorCustomization()
        {
            var user = CurrentUser;
            return Data.ColorCustomization;
        }

        public static void SaveColorCustomization(string colors)
        {
            if (!CurrentUser.IsAdministrator)
                throw new BoardClientException("Your security profile does not allow this operation.");
            Data.ColorCustomization = colors;
        }
    }
}
