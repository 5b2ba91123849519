using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;

namespace BoardUtilities
{
    /// <summary>Where a folder picker browses: this computer's folders or the server's capsule folders.</summary>
    public enum LocationEnum
    {
        Local,
        Remote
    }

    /// <summary>A folder, drive or file that a folder picker shows.</summary>
    public interface ISelectableDirectory
    {
        string Name { get; }
        string Path { get; }
        bool IsFile { get; }
        bool IsDrive { get; }
        ReadOnlyCollection<ISelectableDirectory> SubDirectories { get; }
    }

    /// <summary>A folder or drive of this computer. A folder reads its subfolders when first asked; a drive when populated.</summary>
    public class SelectableDirectory : ISelectableDirectory, INotifyPropertyChanged
    {
        private ReadOnlyCollection<ISelectableDirectory> _subDirectories;

        public SelectableDirectory(DriveInfo drive)
        {
            Name = Path = drive.Name;
            IsDrive = true;
        }

        public SelectableDirectory(string path)
        {
            Path = path;
            Name = System.IO.Path.GetFileName(path.TrimEnd('\\', '/'));
            if (string.IsNullOrEmpty(Name))
                Name = path;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public string Name { get; private set; }
        public string Path { get; private set; }
        public bool IsFile { get { return false; } }
        public bool IsDrive { get; private set; }

        public ReadOnlyCollection<ISelectableDirectory> SubDirectories
        {
            get
            {
                if (_subDirectories == null && !IsDrive)
                    _subDirectories = ReadSubDirectories();
                return _subDirectories;
            }
        }

        /// <summary>Reads the drive's folders (once), when its node is expanded.</summary>
        public void PopulateDrive()
        {
            if (_subDirectories != null)
                return;
            _subDirectories = ReadSubDirectories();
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("SubDirectories"));
        }

        private ReadOnlyCollection<ISelectableDirectory> ReadSubDirectories()
        {
            try
            {
                return Directory.GetDirectories(Path).Select(d => (ISelectableDirectory)new SelectableDirectory(d)).ToList().AsReadOnly();
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
            {
                return new List<ISelectableDirectory>().AsReadOnly();
            }
        }
    }

    /// <summary>A capsule folder of the server with its whole subtree, or (IsFile) a capsule.</summary>
    [Serializable]
    public class FullSelectableDirectory : ISelectableDirectory
    {
        private readonly List<ISelectableDirectory> _subDirectories = new List<ISelectableDirectory>();

        public string Name { get; set; }

        /// <summary>The path below the root folder, separated by backslashes; the root's is empty.</summary>
        public string Path { get; set; }

        public bool IsFile { get; set; }
        public bool IsDrive { get { return false; } }

        /// <summary>Whether the root folder itself can be picked, and so is shown.</summary>
        public bool IsSelectable { get; set; }

        public ReadOnlyCollection<ISelectableDirectory> SubDirectories
        {
            get { return _subDirectories.AsReadOnly(); }
        }

        public void Add(FullSelectableDirectory item)
        {
            _subDirectories.Add(item);
        }
    }
}
