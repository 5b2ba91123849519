using System.Linq;
using System.Windows;
using System.Windows.Controls;
using BoardBaseClasses;
using BoardSharedStructures;
using BoardUtilities.Globalization;

namespace TelriVio
{
    public partial class DialogService
    {
        /// <summary>The cube's description and structure; OK has the owner save the cube with the new description.</summary>
        public void ShowCubeVersionsConfigurator(Cube cube, ICubeVersionsOwner owner)
        {
            var description = new TextBox { Text = cube.Description, Margin = new Thickness(0, 0, 0, 6) };
            var dictionary = owner.DataDictionary;
            var structure = string.Join(", ", cube.Structure.Select(dictionary.GetEntity).Where(e => e != null).Select(e => e.Description));
            var ok = new Button { Content = Localize.Me("OK"), MinWidth = 75, Margin = new Thickness(0, 0, 6, 0), IsDefault = true };
            var cancel = new Button { Content = Localize.Me("Cancel"), MinWidth = 75, IsCancel = true };
            var content = new StackPanel
            {
                Margin = new Thickness(8),
                Children =
                {
                    new TextBlock { Text = Localize.Me("Description") },
                    description,
                    new TextBlock { Text = Localize.Me("Structure: ") + structure, TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 0, 0, 6) },
                    new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right, Children = { ok, cancel } }
                }
            };
            var window = new BoardModalWindow(content, ok, cancel) { Title = Localize.Me("Cube") + " " + cube.Name };
            window.WindowClosed += (s, args) =>
            {
                if (args.ClickedClosingButton != ok || string.IsNullOrWhiteSpace(description.Text))
                    return;
                cube.Description = description.Text.Trim();
                owner.SaveCube(cube, CubeVersionsCreationMode.Default, null);
            };
            window.ShowDialog(400, 220, true);
        }
    }
}
