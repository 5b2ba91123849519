/*
 * A window built from a database name and a list of connector connections, which it stores in
 * private fields before it loads its XAML content.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using BoardClientLibrary;
using BoardSharedStructures;

namespace TelriVio.Adapters
{
    /// <summary>
    /// Interaction logic for LoginWindow.xaml
    /// </summary>
    public partial class LoginWindow : Window
    {
        private string _dbName;
        private List<BoardConnectorConnection> _connections;
         

        public LoginWindow(string dbName, List<BoardConnectorConnection> Connections)
        {
            _dbName = dbName;
            // Only the list reference is kept, so later changes the caller makes to the list show
            // through this field.
            _connections = Connections;
            
            this.InitializeComponent();
        }
    }
}
