/*
 * Checks whether a Word template has a building block entry with a given name.
 */
using System;
using System.Runtime.CompilerServices;
using NetOffice.WordApi;

namespace PRILATO.Common.XbrlMapping
{
    internal class MappingValidation
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static bool BuildingBlockExists(Template template, string name)
        {
            BuildingBlock buildingBlock = null;
            if (template != null)
            {
                try
                {
                    // A null template or any exception from this lookup leaves buildingBlock null,
                    // so the result is false.
                    buildingBlock = template.BuildingBlockEntries[name];
                }
                catch (Exception)
                {
                }
            }
            return buildingBlock != null;
        }
    }
}
