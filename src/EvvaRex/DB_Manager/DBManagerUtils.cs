/*
 * Builds a localized warning that lists entities whose max item number is zero, that are used by
 * cubes, and that appear in at least one cube with big data mode not applicable. It returns null
 * when no entity qualifies.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BoardSharedStructures;
using BoardUtilities.Globalization;

namespace EvvaRex.DB_Manager
{
    public static partial class DBManagerUtils
    {
        public static string CheckMaxItemConsistency(this DataDictionary dd, IList<Entity> entities)
        {
            string badEntitiesList = String.Empty;
            // find entities in the list which have max item nr = 0
            var badEntities = entities.Where(e => e.CoreEntity.MaxItemNumber == 0)
                                            .Where(e => dd.IsEntityUsedByCubes(e.Idx));
            if (badEntities.Count() != 0)
            {
                // find non Big Data Cubes containing those entities
                foreach (Cube cube in dd.Cubes.Where(c => c.BigDataMode == BigDataModeEnum.NotApplicable))
                {
                    foreach (Entity entity in badEntities)
                    {
                        // An entity found in several such cubes is appended once per cube, so its
                        // description can appear more than once in the list.
                        if (cube.ContainsEntity(entity.Idx))
                            badEntitiesList += entity.Description + "\n";
                    }
                }

                if (!String.IsNullOrEmpty(badEntitiesList))
                    return String.Format(Localize.Me("The following entities have the 'Max Item Nr' field set to zero, please set it in order to avoid errors on cubes:\n{0}"), badEntitiesList);
            }

            return null;
        }
    }
}
