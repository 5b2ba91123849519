using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;

namespace BoardUtilities
{
    /// <summary>A folder or a capsule file in a folder picker.</summary>
    public interface ISelectableDirectory
    {
        string Name { get; }

        string Path { get; }

        bool IsFile { get; }

        bool IsDrive { get; }

        ReadOnlyCollection<ISelectableDirectory> SubDirectories { get; }
    }

    /// <summary>A node of the server's capsule tree; paths are relative to the root, parts separated by '\'.</summary>
    [Serializable]
    public class FullSelectableDirectory : ISelectableDirectory
    {
        public string Name { get; set; }

        public string Path { get; set; }

        public bool IsFile { get; set; }

        public bool IsDrive
        {
            get { return false; }
        }

        /// <summary>Whether capsules may be kept directly in this folder.</summary>
        public bool IsSelectable { get; set; }

        public List<FullSelectableDirectory> Children { get; set; } = new List<FullSelectableDirectory>();

        public ReadOnlyCollection<ISelectableDirectory> SubDirectories
        {
            get { return new ReadOnlyCollection<ISelectableDirectory>(Children.Cast<ISelectableDirectory>().ToList()); }
        }

        /// <summary>The paths of the capsules under this folder.</summary>
        public List<string> GetFiles()
        {
            return Children.SelectMany(c => c.IsFile ? new List<string> { c.Path } : c.GetFiles()).ToList();
        }
    }

    /// <summary>A drive, folder or capsule file of the local disks.</summary>
    public class SelectableDirectory : ISelectableDirectory, INotifyPropertyChanged
    {
        public const string CapsulePattern = "*.cpsx";

        private ReadOnlyCollection<ISelectableDirectory> _subDirectories;

        public event PropertyChangedEventHandler PropertyChanged;

        public SelectableDirectory(DriveInfo drive)
        {
            Name = Path = drive.Name;
            IsDrive = true;
        }

        public SelectableDirectory(string path) : this(path, false)
        {
        }

        private SelectableDirectory(string path, bool isFile)
        {
            Path = path;
            Name = System.IO.Path.GetFileName(path.TrimEnd(System.IO.Path.DirectorySeparatorChar));
            if (string.IsNullOrEmpty(Name))
                Name = path;
            IsFile = isFile;
        }

        public string Name { get; private set; }

        public string Path { get; private set; }

        public bool IsFile { get; private set; }

        public bool IsDrive { get; private set; }

        /// <summary>The folders and capsule files inside, read when first asked for; a drive's only once PopulateDrive has run.</summary>
        public ReadOnlyCollection<ISelectableDirectory> SubDirectories
        {
            get
            {
                if (_subDirectories == null && !IsFile && !IsDrive)
                    _subDirectories = Read();
                return _subDirectories;
            }
        }

        /// <summary>Reads the drive's folders, when it is opened.</summary>
        public void PopulateDrive()
        {
            if (_subDirectories != null)
                return;
            _subDirectories = Read();
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("SubDirectories"));
        }

        private ReadOnlyCollection<ISelectableDirectory> Read()
        {
            var items = new List<ISelectableDirectory>();
            try
            {
                items.AddRange(Directory.GetDirectories(Path).OrderBy(d => d).Select(d => new SelectableDirectory(d)));
                items.AddRange(Directory.GetFiles(Path, CapsulePattern).OrderBy(f => f).Select(f => new SelectableDirectory(f, true)));
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
            {
                // A folder that cannot be read shows empty.
            }
            return new ReadOnlyCollection<ISelectableDirectory>(items);
        }
    }
}
