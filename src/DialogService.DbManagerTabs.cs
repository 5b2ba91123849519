using BoardSharedStructures;
using BoardUtilities.Globalization;
using EvvaRex.DB_Manager;

namespace TelriVio
{
    public partial class DialogService
    {
        /// <summary>Opens the cube versions configurator of the DB Manager on the cube; saving goes through the owner.</summary>
        public void ShowCubeVersionsConfigurator(Cube cube, ICubeVersionsOwner owner)
        {
            var control = new CubeVersionsConfigurationControl(cube, owner);
            new BoardModalWindow(control, control.GetClosingButtons()) { Title = Localize.Me("Cube Versions") }.ShowDialog();
        }
    }
}
