/*
 * Fills two grids with property/value rows, one for the server license and one for the client
 * license. Server details are shown only to administrators. They come from the server when
 * connected, or as a single "N/A" row otherwise. Client details are always attempted from the
 * client license key properties. FillDetails appends one auto-height row per entry and leaves a
 * grid untouched when there is nothing to show.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using BoardServerInterface;
using BoardUtilities;
using BoardSharedStructures;
using BoardSharedStructures.Licensing;
using BoardUtilities.Globalization;

namespace TelriVio
{
    /// <summary>
    /// Interaction logic for ServerLicenseDetails.xaml
    /// </summary>
    public partial class ServerLicenseDetails : BoardBaseClasses.BoardBindableUserControl
    {
        public Button OkButton
        {
            get
            {
                return ButtonOk;
            }
        }

        public ServerLicenseDetails() : base()
        {
            InitializeComponent();
        }

        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);

            // Non-administrators skip this block, so the server grid keeps only what the XAML
            // defines.
            if (BoardBaseClasses.BoardContext.Current.IsAdministrator)
            {
                List<TypedPair<string, string>> details = new List<TypedPair<string, string>>();
                Dictionary<string, string> converted = new Dictionary<string, string>();

                if (BoardBaseClasses.BoardContext.Current.IsConnected)
                {
                    // The server returns pairs. They are copied into a dictionary below, where Add
                    // throws if two pairs share the same First value.
                    details = BoardServerInterface.BoardServerInterface.GetServerLicenseDescription();
                }
                else
                {
                    details.Add(new TypedPair<string, string>(Localize.Me("N/A"), Localize.Me("You are not connected to a Board Server.")));
                }

                foreach (TypedPair<string, string> pair in details)
                {
                    converted.Add(pair.First, pair.Second);
                }
                FillDetails(serverDetailsGrid, converted);
            }

            {
                // The client block runs for every user, whatever their role.
                Dictionary<string, string> details = new Dictionary<string, string>();

                if (BoardBaseClasses.BoardContext.Current.ClientLicense != null)
                {
                    details = BoardBaseClasses.BoardContext.Current.ClientLicense.GetKeyProperties();

                    // A null result from GetKeyProperties is replaced by an empty dictionary. With
                    // no license at all the dictionary also stays empty, so FillDetails adds
                    // nothing.
                    if (details == null)
                    {
                        details = new Dictionary<string, string>();
                    }
                }

                FillDetails(clientDetailsGrid, details);
            }
        }

        private void FillDetails(Grid targetGrid, Dictionary<string, string> details)
        {
            if (details == null || details.Count == 0)
            {
                return;
            }

            int row = 0;
            // Each key gets its own row: the key plus ":" is right-aligned in column 0 and the
            // value sits in column 1. For example, "Users"→"10" becomes "Users:" and "10" in row
            // 0.
            foreach (string property in details.Keys)
            {
                RowDefinition rowDef = new RowDefinition();
                rowDef.Height = GridLength.Auto;
                targetGrid.RowDefinitions.Add(rowDef);
                TextBlock tb1 = new TextBlock();
                tb1.Text = property + ":";
                tb1.Margin = new Thickness(2);
                tb1.VerticalAlignment = System.Windows.VerticalAlignment.Center;
                tb1.HorizontalAlignment = System.Windows.HorizontalAlignment.Right;


                TextBlock tb2 = new TextBlock();
                tb2.Text = details[property];
                tb2.Margin = new Thickness(2);
                tb2.VerticalAlignment = System.Windows.VerticalAlignment.Center;
                
                targetGrid.Children.Add(tb1);
                targetGrid.Children.Add(tb2);

                // Row indices start at 0 on every call, so they count from the first row of the
                // grid.
                Grid.SetRow(tb1, row);
                Grid.SetRow(tb2, row);
                Grid.SetColumn(tb2, 1);
                row++;
            }
        }

    }
}
