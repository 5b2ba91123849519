/*
 * Gives crawler result panels one visibility rule that the database-manager actions in derived
 * panels can share.
 */
using System.Windows;
using BoardBaseClasses;
using BoardSharedStructures.Security;

namespace TelriVio.Crawler
{
    public abstract class AbstractCrawlerDbManagerPanelViewModel : AbstractCrawlerResultPanelViewModel
    {
        protected Visibility DBManagerAdminVisibility
        {
            get
            {
                // Collapsed if the database isn't available or its access mode isn't
                // read-and-write.
                return !BoardContext.Current.AvailableDatabases.Contains(CurrentDatabase) || BoardContext.Current.GetDbSecuritySettings(CurrentDatabase).DbAccessMode != DatabaseAccessMode.ReadAndWrite ? Visibility.Collapsed : Visibility.Visible;
            }
        }
    }
}
