using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Xml.Serialization;
using BoardUtilities;

namespace BoardSharedStructures.Security
{
    /// <summary>How a profile's licences are given: Static ones are taken by each user of the profile.</summary>
    public enum LicenseMode
    {
        Static,
        Dynamic
    }

    /// <summary>What a folder profile rule leaves of a capsule folder.</summary>
    public enum TSECURITYACCESS
    {
        INVISIBLE
    }

    /// <summary>A security profile: what its users may do on the server, their licence and their profile on each database.</summary>
    [Serializable]
    public class BoardSecurityProfile : INotifyPropertyChanged
    {
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        public void NotifyChanged(string name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        private string _profileName;

        public string ProfileName
        {
            get { return _profileName; }
            set { _profileName = value; NotifyChanged("ProfileName"); }
        }

        public bool IsAdmin { get; set; }
        public LicenseType License { get; set; }
        public LicenseMode LicenseAssignMode { get; set; }
        public bool IsMSOfficeEnabled { get; set; }
        public bool IsMobileEnabled { get; set; }
        public bool AllowValet { get; set; }
        public bool DenyExportAndPrint { get; set; }
        public string CapsuleLanguage { get; set; }

        /// <summary>The capsule folders its users may open (lower case).</summary>
        public List<string> CapsulesFolders { get; set; } = new List<string>();

        /// <summary>The Ids of the folder profiles applied to its users.</summary>
        public List<Guid> FolderProfiles { get; set; } = new List<Guid>();

        /// <summary>The database profile of its users, by database.</summary>
        [XmlIgnore]
        public GenericSerializableHashtable<string, string> DatabaseProfiles { get; set; } = new GenericSerializableHashtable<string, string>();

        [XmlIgnore]
        public List<TypedPair<string, string>> DatabaseProfilesList
        {
            get { return DatabaseProfiles.Select(p => new TypedPair<string, string>(p.Key, p.Value)).ToList(); }
        }
    }

    /// <summary>A rule of a folder profile: what is left of a capsule folder (and, if propagated, of its subfolders).</summary>
    [Serializable]
    public class FolderProfileRule
    {
        public string Folder { get; set; }
        public TSECURITYACCESS AccessLevel { get; set; }
        public bool PropagateAccessLevel { get; set; }
    }

    /// <summary>A named set of capsule-folder rules that security profiles can be given.</summary>
    [Serializable]
    public class FolderProfile
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public ObservableCollection<FolderProfileRule> Rules { get; set; } = new ObservableCollection<FolderProfileRule>();
    }

    /// <summary>The users each licence type allows, by (int)LicenseType (-1: no limit), and those who may use MS Office.</summary>
    [Serializable]
    public class GetAvailableLicensesResponse
    {
        public Hashtable LicenseCounter { get; set; } = new Hashtable();
        public int MSOfficeCounter { get; set; }
    }

    public partial class BoardAuthenticationObject
    {
        /// <summary>The name of its security profile.</summary>
        public string CommonProfile { get; set; }

        /// <summary>Whether it was created on the cloud portal, where it is better managed.</summary>
        public bool CloudUser { get; set; }

        public string TypeDescription
        {
            get { return this is WinGroup ? "Windows Group" : "User"; }
        }
    }

    [Serializable]
    public class BoardUser : BoardAuthenticationObject
    {
        /// <summary>A user who signs in with a password, given as its hash.</summary>
        public BoardUser(string name, string passwordHash)
        {
            Name = name;
            PasswordHash = passwordHash;
            PasswordEnabled = true;
        }

        /// <summary>A user who signs in with a password, or (passwordEnabled false) as the Windows account of that name.</summary>
        public BoardUser(string name, bool passwordEnabled)
        {
            Name = name;
            PasswordEnabled = passwordEnabled;
        }

        public bool PasswordEnabled { get; set; }

        /// <summary>A new password's hash; null keeps the one the server has.</summary>
        public string PasswordHash { get; set; }

        public bool ForceOnNextLogin { get; set; }
        public List<string> LastPasswords { get; set; } = new List<string>();

        /// <summary>The Windows group the user was created through, if any.</summary>
        public string WindowsGroup { get; set; }
    }

    /// <summary>A Windows group, whose members sign in as their Windows accounts.</summary>
    [Serializable]
    public class WinGroup : BoardAuthenticationObject
    {
        public WinGroup(string name)
        {
            Name = name;
        }
    }
}
