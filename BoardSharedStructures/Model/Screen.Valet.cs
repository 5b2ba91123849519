// The parts of the capsule, its screens and their layouts that only the Valet wizard's Discover uses
// (the capsule part owns these types: Model/Capsule.Capsules.cs).
using System;
using System.Collections;

namespace BoardSharedStructures
{
    public partial class Capsule
    {
        /// <summary>The screen the capsule opens on.</summary>
        public Guid HomeScreen { get; set; }
    }

    public partial class Screen
    {
        public ArrayList PrintList { get; set; } = new ArrayList();
        public ArrayList NotToPrintList { get; set; } = new ArrayList();
    }

    public partial class CoreLayout
    {
        /// <summary>Moves the layout to another database, keeping its axes and blocks (which move with it).</summary>
        public void SetNewDatabaseWithoutResetting(string databaseName)
        {
            DatabaseName = databaseName;
            foreach (var block in Blocks.Values)
                block.DatabaseName = databaseName;
        }
    }
}
