/*
 * Carries the ingredient-list details for one layout component: a recalculate-to-hundred flag, the
 * detail rows and the extra constraints, all marked for storage and JSON.
 */
using Norrorel.Framework.Attributes;
using Norrorel.Framework.DomainObjectInterfaces;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Bestmix.Domain.Blobs.Labels
{
    public class LabelingListOfIngredientsDetails : IMetaModelObject
    {
        public LabelingListOfIngredientsDetails()
        {
            // Only ExtraConstraints starts as an empty list. DetailRows stays null until assigned,
            // and ListIngredientsSettings.GetCustomBlobReferences treats that as no rows.
            this.ExtraConstraints = new List<LabelingListOfIngredientDetailExtraConstraint>();
        }

        [DatabaseField, JsonProperty()]
        public bool RecalculateToHundred { get; set; }

        [DatabaseField, JsonProperty()]
        public List<LabelingListOfIngredientDetailRow> DetailRows { get; set; }

        [DatabaseField, JsonProperty()]
        public List<LabelingListOfIngredientDetailExtraConstraint> ExtraConstraints { get; set; }
    }
}
