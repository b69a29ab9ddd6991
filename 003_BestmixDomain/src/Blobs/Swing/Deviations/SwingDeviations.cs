using System;
using System.Linq;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjects.Domainkeys;
using Newtonsoft.Json;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.DomainObjectInterfaces;
using Bestmix.Domain.ListObjects;

namespace Bestmix.Domain.Blobs.Swing.Deviations
{
    /// <summary>
    /// Holds the deviations of a recipe or product master for materials, nutrients and external
    /// constraints. The short JSON names are part of the stored format.
    /// </summary>
    public class SwingDeviations : BlobObject
    {
        private SwingMaterialDeviationCollection _materialDeviations;
        /// <summary>
        /// Gets or sets a collection of MaterialDeviations
        /// They conain the information on how to handle the contraints (Active, Lower and Upper values) of a Material.
        /// Default ingrdients are all Ingredients in the IngredientList of the Recipe.
        /// Default products are all products in the SubProductLink of the Recipe.
        /// </summary>
        [DatabaseField]
        [JsonProperty("MD")]
        public SwingMaterialDeviationCollection MaterialDeviations
        {
            get { return _materialDeviations; }
            set
            {
                if (Equals(_materialDeviations, value)) return;
                _materialDeviations = value;
                NotifyOfPropertyChange(nameof(MaterialDeviations));
            }
        }

        private SwingNutrientDeviationCollection _nutrientDeviations;
        /// <summary>
        /// Gets or sets a collection of NutrientDeviations
        /// They contain the information on how to handle the contraints (Active, Lower and Upper values) of a Nutrient.
        /// Default Nutrients are all Nutrients that are used in the NutrientConstraints of the Recipe and the Restrictions.
        /// </summary>
        [DatabaseField]
        [JsonProperty("ND")]
        public SwingNutrientDeviationCollection NutrientDeviations
        {
            get { return _nutrientDeviations; }
            set
            {
                if (Equals(_nutrientDeviations, value)) return;
                _nutrientDeviations = value;
                NotifyOfPropertyChange(nameof(NutrientDeviations));
            }
        }

        private SwingExternalMaterialDeviationCollection _externalMaterialDeviations;
        /// <summary>
        /// Gets or sets a collection of ExternalMaterialDeviations
        /// They contain the information on how to handle the contraints (Active, Lower and Upper values) of an ExternalMaterial.
        /// Default external materials are all external materials that are used in the ExternalMaterialConstraints of the Recipe and the products.
        /// </summary>
        [DatabaseField]
        [JsonProperty("EMD")]
        public SwingExternalMaterialDeviationCollection ExternalMaterialDeviations
        {
            get { return _externalMaterialDeviations; }
            set
            {
                if (Equals(_externalMaterialDeviations, value)) return;
                _externalMaterialDeviations = value;
                NotifyOfPropertyChange(nameof(ExternalMaterialDeviations));
            }
        }

        /// <summary>
        /// Removes deviations for materials that no longer have a constraint. The list is changed
        /// in place, and a null list is skipped.
        /// </summary>
        public static void CleanSwingDeviations(SwingMaterialDeviationCollection materialDeviationsToClean, MaterialConstraintCollection materialConstraints)
        {
            // Product ids are mapped to their product master id first. Deviations are keyed by
            // product master, so without this mapping every product deviation would be removed.
            var deviationTypeIdsToKeep = materialConstraints.Select(x => x.MaterialTypedId.ReplaceProductIdsByProductMasterId(x.Material)).ToHashSet();
     
           materialDeviationsToClean?.RemoveAll(materialDeviation => !deviationTypeIdsToKeep.Contains(materialDeviation.MaterialTypedId));
        }
    }
}
