// Stand-in for the analytics server (see BoardServerInterface.cs): the calls of the layout designer.
using System;
using System.Collections.Generic;
using System.Linq;
using BoardSharedStructures;

namespace BoardServerInterface
{
    public static partial class BoardServerInterface
    {
        /// <summary>Raised with the database's name when its structure changed, so the client reads it again.</summary>
        public static event Action<string> DataDictionaryChanged;

        public static SelectResponse ResetAllSelection(string databaseName, object context)
        {
            return ResetAllSelection(databaseName);
        }

        public static Element GetElementByIdx(string databaseName, int entityIdx, int elementIdx)
        {
            return Database(databaseName).ElementsOf(entityIdx).FirstOrDefault(e => e.Idx == elementIdx);
        }

        /// <summary>
        /// Saves an algorithm block of the layout as an expression of the database: a cube computed by the
        /// block's algorithm over the layout's axes (over every entity without axes), named after the
        /// block's heading. An expression of the same name is replaced.
        /// </summary>
        public static void SaveExpression(CoreLayout layout, Guid blockId)
        {
            var database = Database(layout.DatabaseName);
            var block = layout.GetBlockByID(blockId) as AlgorithmBlock;
            if (block == null || string.IsNullOrEmpty(block.Heading))
                throw new BoardClientException("Only an algorithm block with a heading can be saved as an expression.");
            var expressions = Data.Expressions.Where(e => e.Database == database.Name).ToList();
            var expression = expressions.FirstOrDefault(e => e.Name == block.Heading);
            if (expression == null)
            {
                expression = new ServerExpression { Database = database.Name, Name = block.Heading, Idx = database.Cubes.Select(c => c.Idx).Concat(expressions.Select(e => e.Idx)).DefaultIfEmpty().Max() + 1 };
                Data.Expressions.Add(expression);
            }
            var axes = layout.ByRowIdx.Concat(layout.ByColIdx).ToList();
            expression.Structure = string.Join(" ", axes.Count > 0 ? axes : database.Entities.Select(e => e.Idx));
            expression.Algorithm = block.Algorithm ?? string.Empty;
            DataDictionaryChanged?.Invoke(layout.DatabaseName);
        }

        /// <summary>Keeps only the expressions of the database that are named in the list.</summary>
        public static void SaveExpressions(string databaseName, List<string> expressions)
        {
            Database(databaseName);
            Data.Expressions.RemoveAll(e => e.Database == databaseName && !expressions.Contains(e.Name));
            DataDictionaryChanged?.Invoke(databaseName);
        }
    }
}
