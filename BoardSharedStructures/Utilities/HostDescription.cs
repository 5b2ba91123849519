/*
 * Holds one server entry whose setters raise PropertyChanged with the property's name, so bound
 * views refresh. The password lives only in EncUserData, written and read through SetPassword and
 * GetPassword.
 */
using System;
using System.ComponentModel;

namespace BoardUtilities
{
    /// <summary>
    /// A server the client can connect to, with the credentials the user keeps for it.
    /// The password is kept encrypted for the current Windows user.
    /// </summary>
    [Serializable]
    public class HostDescription : INotifyPropertyChanged
    {
        private string _title;
        private string _host;
        /// <summary>
        /// New entries start on port 9700, expecting a password and a remote host; the other flags
        /// start false.
        /// </summary>
        private int _basePort = 9700;
        private string _username;
        private bool _isDefault;
        private bool _isConnected;
        private bool _providesPassword = true;
        private bool _savePassword;
        private bool _isRemoteHost = true;
        private bool _useSAML;
        private bool _useSSL;

        /// <summary>
        /// The event's backing field is not serialized, so subscribers are not carried into a
        /// serialized copy and need not be serializable themselves.
        /// </summary>
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Setters notify even when the value is unchanged.
        /// </summary>
        public string Title { get { return _title; } set { _title = value; OnPropertyChanged("Title"); } }
        public string Host { get { return _host; } set { _host = value; OnPropertyChanged("Host"); } }
        public int BasePort { get { return _basePort; } set { _basePort = value; OnPropertyChanged("BasePort"); } }
        public string Username { get { return _username; } set { _username = value; OnPropertyChanged("Username"); } }
        public bool IsDefault { get { return _isDefault; } set { _isDefault = value; OnPropertyChanged("IsDefault"); } }
        public bool IsConnected { get { return _isConnected; } set { _isConnected = value; OnPropertyChanged("IsConnected"); } }
        public bool ProvidesPassword { get { return _providesPassword; } set { _providesPassword = value; OnPropertyChanged("ProvidesPassword"); } }
        public bool SavePassword { get { return _savePassword; } set { _savePassword = value; OnPropertyChanged("SavePassword"); } }
        public bool IsRemoteHost { get { return _isRemoteHost; } set { _isRemoteHost = value; OnPropertyChanged("IsRemoteHost"); } }
        public bool UseSAML { get { return _useSAML; } set { _useSAML = value; OnPropertyChanged("UseSAML"); } }
        public bool UseSSL { get { return _useSSL; } set { _useSSL = value; OnPropertyChanged("UseSSL"); } }

        /// <summary>The password, encrypted for the current user (Utils.Encrypt); empty when none is set.</summary>
        public string EncUserData { get; set; }

        public void SetPassword(string password)
        {
            // Null or empty stores an empty string without encrypting anything.
            EncUserData = string.IsNullOrEmpty(password) ? string.Empty : Utils.Encrypt(password);
        }

        public string GetPassword()
        {
            // An entry without a password gives an empty string without calling Decrypt.
            return string.IsNullOrEmpty(EncUserData) ? string.Empty : Utils.Decrypt(EncUserData);
        }

        private void OnPropertyChanged(string name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }
}
