using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using BoardSharedStructures;
using BoardUtilities;

namespace LayoutAnalysis
{
    /// <summary>Whether a cube version's dense block or sparse combinations are within what the engine stores.</summary>
    public static class CubeAnalysis
    {
        /// <summary>Check: large enough to be checked; Prohibited: the engine refuses it.</summary>
        [Flags]
        public enum EngineBit
        {
            None = 0,
            Check = 1,
            Prohibited = 2,
            CheckAndProhibited = Check | Prohibited
        }

        public class VersionBitCheck
        {
            /// <summary>The dense block: the product of the maximum item numbers of the dense entities.</summary>
            public EngineBit Normal { get; set; }
            /// <summary>The sparse combinations: refused with a single sparse entity.</summary>
            public EngineBit Sparse { get; set; }

            public bool IsProhibited
            {
                get { return (Normal & EngineBit.Prohibited) != 0 || (Sparse & EngineBit.Prohibited) != 0; }
            }
        }

        /// <summary>Dense blocks above this many cells are checked; above int.MaxValue they are refused.</summary>
        public const long DenseCheckCells = 1L << 24;
        /// <summary>Sparse combinations above this many are checked.</summary>
        public const long SparseCheckCombinations = 1L << 40;

        /// <summary>
        /// Rates a version from the maximum item numbers of its entities; a relational version (with a protocol) is
        /// not stored by the engine and is not rated. With checkSize, a version whose whole space does not fit in 64
        /// bits throws a BoardClientException whose inner exception is the OverflowException.
        /// </summary>
        public static VersionBitCheck CubeVersionAnalysis(bool checkSize, DataDictionary dataDictionary, CubeVersion version)
        {
            var result = new VersionBitCheck();
            if (version.ProtocolIdx != 0)
                return result;
            Func<Dimension, long> size = d => dataDictionary.Entities.ContainsKey(d.EntityIdx) ? Math.Max(1, dataDictionary.Entities[d.EntityIdx].CoreEntity.MaxItemNumber) : 1;
            long dense = 1, sparse = 1;
            try
            {
                checked
                {
                    foreach (var d in version.Dimensions)
                        if (d.IsSparse)
                            sparse *= size(d);
                        else
                            dense *= size(d);
                    long total = dense * sparse;
                }
            }
            catch (OverflowException e)
            {
                if (checkSize)
                    throw new BoardClientException("The cube version is too large.", e);
                dense = long.MaxValue;
            }
            int sparseCount = version.Dimensions.Count(d => d.IsSparse);
            if (dense > DenseCheckCells)
                result.Normal |= EngineBit.Check;
            if (dense > int.MaxValue)
                result.Normal |= EngineBit.Prohibited;
            if (sparseCount > 0 && sparse > SparseCheckCombinations)
                result.Sparse |= EngineBit.Check;
            if (sparseCount == 1)
                result.Sparse |= EngineBit.Prohibited;
            return result;
        }
    }
}

namespace BoardClientLibrary
{
    /// <summary>Warns about the cube versions the engine would refuse.</summary>
    public static class CubeAnalyzer
    {
        /// <summary>The versions of the cube the engine refuses, as a message; empty when there are none.</summary>
        public static string Analyze(DataDictionary dataDictionary, Cube cube)
        {
            var refused = new List<string>();
            foreach (var version in cube.Version)
            {
                LayoutAnalysis.CubeAnalysis.VersionBitCheck check;
                try
                {
                    check = LayoutAnalysis.CubeAnalysis.CubeVersionAnalysis(true, dataDictionary, version);
                }
                catch (BoardClientException)
                {
                    refused.Add(string.Format("{0}, version {1}: too large", cube.Extended, version.VersionNumber));
                    continue;
                }
                if (check.IsProhibited)
                    refused.Add(string.Format("{0}, version {1}: {2}", cube.Extended, version.VersionNumber, (check.Normal & LayoutAnalysis.CubeAnalysis.EngineBit.Prohibited) != 0 ? "dense block too large" : "a single sparse entity"));
            }
            return string.Join("\n", refused);
        }

        /// <summary>Shows which versions of the cube the engine refuses, unless silent.</summary>
        public static void RunAnalysis(DataDictionary dataDictionary, Cube cube, bool silent)
        {
            Report(Analyze(dataDictionary, cube), silent);
        }

        /// <summary>The same for every cube of the database (after the entities' maximum item numbers changed).</summary>
        public static void RunFullAnalysis(DataDictionary dataDictionary, bool silent)
        {
            Report(string.Join("\n", dataDictionary.Cubes.Select(c => Analyze(dataDictionary, c)).Where(m => m.Length > 0)), silent);
        }

        private static void Report(string message, bool silent)
        {
            if (!silent && message.Length > 0)
                BoardMessageBox.Show("These cube versions cannot be stored:\n" + message, "Cube Analysis", MessageBoxButton.OK, MessageBoxImage.Warning, false);
        }
    }
}
