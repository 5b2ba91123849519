using System.Collections.Generic;
using System.Linq;

namespace BoardSharedStructures
{
    public partial class Cube
    {
        /// <summary>The entities the cube is stored by, in a new list.</summary>
        public List<int> GetCubeEntityIdxs()
        {
            return Structure.ToList();
        }
    }
}
