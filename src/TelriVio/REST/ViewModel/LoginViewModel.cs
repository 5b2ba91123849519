/*
 * View model for the REST connection form. ManageConnection fills its properties from a stored
 * RESTConnection, the view edits them through bindings, and SaveConnection validates them, builds
 * a new RESTConnection and sends an ApplyConnectionRequestedMessage through the messenger. The
 * selected authentication type decides which parameter panel is visible, and AreConnectionChanges
 * compares the form against the inherited CurrentConnection.
 */
using System;
using System.Windows;
using BoardServerInterface;
using BoardSharedStructures;
using BoardSharedStructures.BoardConnector.Services;
using BoardSharedStructures.REST;
using TelriVio.Adapters;
using System.Collections.ObjectModel;
using BoardUtilities;
using BoardApiContract.API;


namespace TelriVio.REST.ViewModel
{
  public class LoginViewModel : ConnectionViewCommand

  {
    private readonly RESTService _restService;
    private string _connectionName;
    private string _url;
    private string _username;
    private string _password;
    private string _param1;
    private string _value1;
    private string _param2;
    private string _value2;
    private string _description;
    private int _connectionTimeout;

    /// <summary>
    /// Both auth panels start collapsed and stay so until SelectedAuthType is set to one of the
    /// handled types.
    /// </summary>
    private AUTHTYPE _selectedAtuhType;
    private Visibility _authStandardParams = Visibility.Collapsed;
    private Visibility _authCustomParams = Visibility.Collapsed;

    #region Constructor


    public LoginViewModel(RESTService service,
      ObservableCollection<BoardConnectorConnectionWrapper> connections, BoardConnectorAdapter adapter, string dbName,
      BoardConnectorConnectionWrapper selectedConnection)
      : base(adapter, dbName, selectedConnection)
    {
      _restService = service;
      // A null collection is replaced with an empty one, so the form starts with a list to bind
      // to.
      if (connections != null)
      {
        Connections = connections;
      }
      else
      {
        Connections = new ObservableCollection<BoardConnectorConnectionWrapper>();
      }
    }
    #endregion

    #region Properties
    public string ConnectionName
    {
      get
      {
        return _connectionName;
      }
      set
      {
        _connectionName = value;
        RaisePropertyChanged(() => ConnectionName);
      }
    }

    public string Url
    {
      get
      {
        return _url;
      }
      set
      {
        _url = value;
        RaisePropertyChanged(() => Url);
      }
    }

    public string Username
    {
      get
      {
        return _username;
      }
      set
      {
        _username = value;
        RaisePropertyChanged(() => Username);
      }
    }
    public string Password
    {
      get
      {
        return _password;
      }
      set
      {
        _password = value;
        RaisePropertyChanged(() => Password);
      }
    }

    public int ConnectionTimeout
    {
      get
      {
        return _connectionTimeout;
      }
      set
      {
        _connectionTimeout = value;
        RaisePropertyChanged(() => ConnectionTimeout);
      }
    }


    public string Description
    {
      get
      {
        return _description;
      }
      set
      {
        _description = value;
        RaisePropertyChanged(() => Description);
      }
    }

    public AUTHTYPE SelectedAuthType
    {
      get { return _selectedAtuhType; }
      // Raises no change notification for itself; setting it recomputes the two panel
      // visibilities, whose setters do notify.
      set
      {
        _selectedAtuhType = value;
        UpdatePanelVisibility();
      }
    }

    public Visibility AuthCustomParams
    {
      get { return _authCustomParams; }
      set
      {
        _authCustomParams = value;
        RaisePropertyChanged(() => AuthCustomParams);
      }
    }

    public Visibility AuthStandardParams
    {
      get { return _authStandardParams; }
      set
      {
        _authStandardParams = value;
        RaisePropertyChanged(() => AuthStandardParams);
      }
    }

    public string Param1
    {
      get { return _param1; }
      set
      {
        _param1 = value;
        RaisePropertyChanged(() => Param1);
      }
    }
    public string Value1
    {
      get { return _value1; }
      set
      {
        _value1 = value;
        RaisePropertyChanged(() => Value1);
      }
    }
    public string Param2
    {
      get { return _param2; }
      set
      {
        _param2 = value;
        RaisePropertyChanged(() => Param2);
      }
    }
    public string Value2
    {
      get { return _value2; }
      set
      {
        _value2 = value;
        RaisePropertyChanged(() => Value2);
      }
    }
    #endregion

    #region Methods

    /// <summary>
    /// Anonymous and basic auth show the standard panel, custom auth shows the Param/Value panel,
    /// OAuth2 hides both, and any other value leaves both panels as they were.
    /// </summary>
    private void UpdatePanelVisibility()
    {
      switch (SelectedAuthType)
      {
        default:
          return;
        case AUTHTYPE.AUTH_ANONYMOUS:
        case AUTHTYPE.AUTH_BASIC:
          AuthStandardParams = Visibility.Visible;
          AuthCustomParams = Visibility.Collapsed;
          break;
        case AUTHTYPE.AUTH_CUSTOM:
          AuthCustomParams = Visibility.Visible;
          AuthStandardParams = Visibility.Collapsed;
          break;
          case AUTHTYPE.AUTH_OAUTH2:
          AuthCustomParams = Visibility.Collapsed;
          AuthStandardParams = Visibility.Collapsed;
          break;
      }
    }

    protected override void SaveConnection(SaveConnectionRequestedMessage message)
    {
      // Only save requests whose adapter is a RESTAdapter are handled here; name and URL must both
      // be non-empty before anything is sent.
      if (message.Adapter is RESTAdapter)
      {
        if (string.IsNullOrEmpty(ConnectionName))
        {
          BoardMessageBox.Show("Connection name is mandatory.\n\nPlease insert a connection name.", "REST Connection");
          return;
        }
        if (string.IsNullOrEmpty(Url))
        {
          BoardMessageBox.Show("URL field is mandatory.\n\nPlease insert a URL.", "REST Connection");
          return;
        }

        var cw = new BoardConnectorConnectionWrapper();
        // The new wrapper starts with an empty query list.
        cw.Queries = new ObservableCollection<BoardConnectorQueryWrapper>();
        bool isNewConnection = false;
        // A connection counts as new when none is loaded or the loaded one has an empty name.
        if (CurrentConnection == null)
        {
          isNewConnection = true;
        }
        else if(CurrentConnection.Connection.ConnectionName == "")
        {
          isNewConnection = true;
        }
        
        // The auth type and both parameter pairs are saved, and ManageConnection loads them
        // back.
        var c = new RESTConnection(ConnectionName)
        {
          Description = Description,
          ConnectionTimeout = ConnectionTimeout,
          Password = Password,
          Url = Url,
          Username = Username,
          Param1 = Param1,
          Param2 = Param2,
          Value1 = Value1,
          Value2 = Value2,
          AuthType = SelectedAuthType
        };

        cw.Connection = c;
        // The form does not change the stored connection itself; it sends the original wrapper,
        // the new one and the new-connection flag for a receiver of
        // ApplyConnectionRequestedMessage to apply.
        MessengerInstance.Send(new ApplyConnectionRequestedMessage
        {
          OriginalConnectionWrapper = CurrentConnection,
          NewConnectionWrapper = cw,
          IsNewConnection = isNewConnection
        });

      }
    }

    /// <summary>
    /// Requires CurrentConnection to be set and to hold a RESTConnection, since it is cast without
    /// a check. It compares name, description, timeout, password, URL and username; a password
    /// difference counts only when the stored password is non-empty, so a stored empty password and
    /// a typed one give false on that line.
    /// </summary>
    public override bool AreConnectionChanges()
    {
      bool areChanged = false;

      // Check main properties
      areChanged |= (CurrentConnection.Connection.ConnectionName != ConnectionName);
      areChanged |= (CurrentConnection.Connection.Description != Description);
        areChanged |= (((RESTConnection) CurrentConnection.Connection).ConnectionTimeout != ConnectionTimeout);
        areChanged |= (((RESTConnection) CurrentConnection.Connection).Password != Password && !String.IsNullOrEmpty(((RESTConnection) CurrentConnection.Connection).Password));
        areChanged |= (((RESTConnection) CurrentConnection.Connection).Url != Url);
        areChanged |= (((RESTConnection) CurrentConnection.Connection).Username != Username);

      return areChanged;
    }

    protected override void ManageConnection(ManageCurrentConnectionCommand message)
    {
      // Messages carrying any other connection type leave the form untouched.
      var ok = message.CurrentConnection as RESTConnection;
      if (ok == null) return;

      Username = ok.Username;
      Password = ok.Password;
      ConnectionName = ok.ConnectionName;
      ConnectionTimeout = ok.ConnectionTimeout;
      Url = ok.Url;
      Description = ok.Description;
      Param1 = ok.Param1;
      Value1 = ok.Value1;
      Param2 = ok.Param2;
      Value2 = ok.Value2;
      // Set last, through its setter, so the panel visibilities match the loaded auth type.
      SelectedAuthType = ok.AuthType;
    }

    #endregion
  }
}
