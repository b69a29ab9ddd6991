/*
 * Returns the entity id list of one of the five stored selection collections, chosen by
 * ConfigurationObjectIndex. Unlike the GetEntityIdCollection extensions, it hands back the ids
 * rather than the collection. It reports an unsupported index with ArgumentOutOfRangeException
 * instead of NotImplementedException.
 */
using Norrorel.Framework.Core;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.Enums;
using System;

namespace Bestmix.Domain.Helpers
{
    public static class ConfigurationSelectionExtensions
    {
        /// <summary>
        /// Covers only Main to Index5; Custom throws ArgumentOutOfRangeException here.
        /// </summary>
        public static NorrorelObservableCollection<int> GetEntityIds(this ConfigurationSelections selections, ConfigurationObjectIndex index)
        {
            switch (index)
            {
                case ConfigurationObjectIndex.Main:
                    return selections.ObjectCollection1.EntityIds;
                case ConfigurationObjectIndex.Index2:
                    return selections.ObjectCollection2.EntityIds;
                case ConfigurationObjectIndex.Index3:
                    return selections.ObjectCollection3.EntityIds;
                case ConfigurationObjectIndex.Index4:
                    return selections.ObjectCollection4.EntityIds;
                case ConfigurationObjectIndex.Index5:
                    return selections.ObjectCollection5.EntityIds;
                // Catches any integer cast to the enum that names none of the cases, besides
                // Custom.
                default:
                    throw new ArgumentOutOfRangeException(nameof(index));
            }
        }
    }
}
