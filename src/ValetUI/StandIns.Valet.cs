// The smallest form of a class of the first commit that another part brings into the build, with more
// than the Valet wizard needs: drop it when that part comes in.
// - TemporaryScreen is in TelriVio/TreeCreator.xaml.cs (the capsules' screen tree).

namespace TelriVio
{
    /// <summary>The name and database of a screen to add.</summary>
    public class TemporaryScreen
    {
        public string Name { get; set; }
        public string Db { get; set; }
    }
}
