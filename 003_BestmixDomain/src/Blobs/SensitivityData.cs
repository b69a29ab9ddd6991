/*
 * Holds one set of sensitivity results as a serializable blob: a nullable currency id plus ten
 * typed collections of cost-sensitivity rows for materials, nutrients, internal and external
 * materials, concentrate ratios, extra declarations and general constraints. Every property is
 * exposed to JSON under its own name and marked for database storage. Every setter stores a value
 * only when it differs from the current one, then raises a change notification under the property
 * name. The constructor runs Initialize so all ten collections exist before use, which Clear
 * depends on; Clear empties them in place rather than replacing them.
 */
using System;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Newtonsoft.Json;

namespace Bestmix.Domain.Blobs
{
    /// <summary>
    /// Three properties share the type SensitivityNutrientCollection: SensitivityNutrients,
    /// SensitivityBasisNutrients and SensitivityConcentrateNutrients. Initialize gives each its own
    /// instance, so adding to one leaves the other two unchanged.
    /// </summary>
    public class SensitivityData:Norrorel.Framework.Blobs.BlobObject
    {
        /// <summary>
        /// Null means no currency is set. It stays null after construction, because neither the
        /// constructor nor Initialize assigns it.
        /// </summary>
        private int? currencyId;
        private SensitivityMaterialCollection sensitivityMaterials;
        private SensitivityNutrientCollection sensitivityNutrients;
        private SensitivityConsolidatedMaterialCollection sensitivityConsolidatedMaterials;
        private SensitivityInternalMaterialCollection sensitivityInternalMaterials;
        private SensitivityExternalMaterialCollection sensitivityExternalMaterials;
        private SensitivityConcentrateRatioCollection sensitivityConcentrateRatios;
        private SensitivityExtraDeclarationCollection sensitivityExtraDeclarations;
        private SensitivityNutrientCollection sensitivityBasisNutrients;
        private SensitivityNutrientCollection sensitivityConcentrateNutrients;
        private SensitivityGeneralCollection sensitivityGeneral;

        [JsonProperty("CurrencyId")]
        [DatabaseField]
        public int? CurrencyId
        {
            get { return currencyId; }
            set
            {
                // Nullable.Equals treats two nulls as equal and treats null against any value as
                // different. So null to null, or 3 to 3, raises nothing, while null to 3 or 3 to
                // null stores the value and notifies.
                if (Nullable.Equals(currencyId, value)) return;
                currencyId = value;
                NotifyOfPropertyChange("CurrencyId");
            }
        }

        [JsonProperty("SensitivityMaterials")]
        [DatabaseField]
        public SensitivityMaterialCollection SensitivityMaterials
        {
            get { return sensitivityMaterials; }
            set
            {
                // The static object.Equals skips the assignment when both are null or both are the
                // same instance. For two distinct instances the collection type's own Equals
                // decides, so a distinct collection that compares equal would leave the old
                // instance in place.
                if (Equals(sensitivityMaterials, value)) return;
                sensitivityMaterials = value;
                NotifyOfPropertyChange("SensitivityMaterials");
            }
        }

        [JsonProperty("SensitivityNutrients")]
        [DatabaseField]
        public SensitivityNutrientCollection SensitivityNutrients
        {
            get { return sensitivityNutrients; }
            set
            {
                if (Equals(sensitivityNutrients, value)) return;
                sensitivityNutrients = value;
                NotifyOfPropertyChange("SensitivityNutrients");
            }
        }

        [JsonProperty("SensitivityConsolidatedMaterials")]
        [DatabaseField]
        public SensitivityConsolidatedMaterialCollection SensitivityConsolidatedMaterials
        {
            get { return sensitivityConsolidatedMaterials; }
            set
            {
                if (Equals(sensitivityConsolidatedMaterials, value)) return;
                sensitivityConsolidatedMaterials = value;
                NotifyOfPropertyChange("SensitivityConsolidatedMaterials");
            }
        }

        [JsonProperty("SensitivityInternalMaterials")]
        [DatabaseField]
        public SensitivityInternalMaterialCollection SensitivityInternalMaterials
        {
            get { return sensitivityInternalMaterials; }
            set
            {
                if (Equals(sensitivityInternalMaterials, value)) return;
                sensitivityInternalMaterials = value;
                NotifyOfPropertyChange("SensitivityInternalMaterials");
            }
        }

        [JsonProperty("SensitivityExternalMaterials")]
        [DatabaseField]
        public SensitivityExternalMaterialCollection SensitivityExternalMaterials
        {
            get { return sensitivityExternalMaterials; }
            set
            {
                if (Equals(sensitivityExternalMaterials, value)) return;
                sensitivityExternalMaterials = value;
                NotifyOfPropertyChange("SensitivityExternalMaterials");
            }
        }

        [JsonProperty("SensitivityConcentrateRatios")]
        [DatabaseField]
        public SensitivityConcentrateRatioCollection SensitivityConcentrateRatios
        {
            get { return sensitivityConcentrateRatios; }
            set
            {
                if (Equals(sensitivityConcentrateRatios, value)) return;
                sensitivityConcentrateRatios = value;
                NotifyOfPropertyChange("SensitivityConcentrateRatios");
            }
        }

        [JsonProperty("SensitivityExtraDeclarations")]
        [DatabaseField]
        public SensitivityExtraDeclarationCollection SensitivityExtraDeclarations
        {
            get { return sensitivityExtraDeclarations; }
            set
            {
                if (Equals(sensitivityExtraDeclarations, value)) return;
                sensitivityExtraDeclarations = value;
                NotifyOfPropertyChange("SensitivityExtraDeclarations");
            }
        }

        [JsonProperty("SensitivityBasisNutrients")]
        [DatabaseField]
        public SensitivityNutrientCollection SensitivityBasisNutrients
        {
            get { return sensitivityBasisNutrients; }
            set
            {
                if (Equals(sensitivityBasisNutrients, value)) return;
                sensitivityBasisNutrients = value;
                NotifyOfPropertyChange("SensitivityBasisNutrients");
            }
        }

        [JsonProperty("SensitivityConcentrateNutrients")]
        [DatabaseField]
        public SensitivityNutrientCollection SensitivityConcentrateNutrients
        {
            get { return sensitivityConcentrateNutrients; }
            set
            {
                if (Equals(sensitivityConcentrateNutrients, value)) return;
                sensitivityConcentrateNutrients = value;
                NotifyOfPropertyChange("SensitivityConcentrateNutrients");
            }
        }

        [JsonProperty("SensitivityGeneral")]
        [DatabaseField]
        public SensitivityGeneralCollection SensitivityGeneral
        {
            get { return sensitivityGeneral; }
            set
            {
                if (Equals(sensitivityGeneral, value)) return;
                sensitivityGeneral = value;
                NotifyOfPropertyChange("SensitivityGeneral");
            }
        }

        /// <summary>
        /// Replaces all ten collections with new empty ones through the property setters, so each
        /// assignment goes through the equality check and raises its notification; CurrencyId is
        /// left as it is. When called from the constructor every field is still null, so every
        /// assignment takes effect. On a later call, Equals between the old and new instance
        /// decides whether each is replaced, and callers that hold the old collections keep them.
        /// </summary>
        public void Initialize()
        {
            SensitivityMaterials = new SensitivityMaterialCollection();
            SensitivityNutrients = new SensitivityNutrientCollection();
            SensitivityConsolidatedMaterials = new SensitivityConsolidatedMaterialCollection();
            SensitivityInternalMaterials = new SensitivityInternalMaterialCollection();
            SensitivityExternalMaterials = new SensitivityExternalMaterialCollection();
            SensitivityConcentrateRatios = new SensitivityConcentrateRatioCollection();
            SensitivityExtraDeclarations = new SensitivityExtraDeclarationCollection();
            SensitivityBasisNutrients = new SensitivityNutrientCollection();
            SensitivityConcentrateNutrients = new SensitivityNutrientCollection();
            SensitivityGeneral = new SensitivityGeneralCollection();
        }

        /// <summary>
        /// Calls Initialize so that no collection property is null on a new object; Clear and any
        /// code that adds rows rely on that.
        /// </summary>
        public SensitivityData()
        {
            Initialize();
        }

        /// <summary>
        /// Empties each collection in place and keeps the same instances, so anyone holding a
        /// reference sees the empty state. No setter runs, so this object raises no property
        /// notification of its own, and CurrencyId is untouched. A collection property set to null
        /// beforehand makes this throw NullReferenceException at that point, after the earlier
        /// collections have already been emptied.
        /// </summary>
        public void Clear()
        {
            SensitivityMaterials.Clear();
            SensitivityNutrients.Clear();
            SensitivityConsolidatedMaterials.Clear();
            SensitivityInternalMaterials.Clear();
            SensitivityExternalMaterials.Clear();
            SensitivityConcentrateRatios.Clear();
            SensitivityExtraDeclarations.Clear();
            SensitivityBasisNutrients.Clear();
            SensitivityConcentrateNutrients.Clear();
            SensitivityGeneral.Clear();
        }
    }
}
