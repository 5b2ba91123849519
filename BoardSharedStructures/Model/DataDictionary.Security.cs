using System.Linq;

namespace BoardSharedStructures
{
    public partial class Cube
    {
        /// <summary>Where the cube is listed: the server numbers the cubes in order.</summary>
        public int AssignedPosition
        {
            get { return Idx; }
        }
    }

    public partial class DataDictionary
    {
        public Cube GetCube(string name)
        {
            return Cubes.FirstOrDefault(c => c.Name == name);
        }
    }
}
