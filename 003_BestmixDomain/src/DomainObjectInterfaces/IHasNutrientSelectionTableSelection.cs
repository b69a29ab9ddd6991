/*
 * Contract for choosing nutrient selection tables: a nullable table collection, nullable folder
 * ids, a MandatoryNST flag, the related domain type, and a default table chosen by id.
 */
#nullable enable

using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Blobs;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.ListObjects;

namespace Bestmix.Domain.DomainObjectInterfaces
{
    public interface IHasNutrientSelectionTableSelection
    {
        NutrientSelectionTableSelectionValueCollection? NutrientSelectionTables { get; set; }

        EntityIdBlobCollection? NutrientSelectionTableFolders { get; set; }

        bool MandatoryNST { get; set; }

        NorrorelDomainType RelatedDomainType { get; }

        /// <summary>
        /// The selection type is settable both as a name string and as an enum, unlike
        /// IHasProjectType, where only the name is settable.
        /// </summary>
        string? NstSelectionTypeName { get; set; }

        BestmixNstSelectionType NstSelectionType { get; set; }

        /// <summary>
        /// The id is settable while the ListNutrientSelectionTable after it is get-only and
        /// nullable.
        /// </summary>
        int? DefaultNutrientSelectionTableId { get; set; }

        ListNutrientSelectionTable? DefaultNutrientSelectionTable { get; }
    }
}
