/*
 * Represents one ingredient and nutrient row of an analysis overlay grid, whose lookups, identity
 * and security all come from two integer ids. Setting NutrientId or IngredientId stores the id and
 * raises change notifications for every property computed from it, so bound views re-read the
 * resolved list objects, the DomainKey and the permissions. Nutrient, Ingredient and
 * AnalysisMethod are resolved through GetListObject on each read, and the security members forward
 * to the resolved nutrient. Cell values per overlay live in OverlaysByOverlayEntityId as
 * AnalysisOverlayValue objects. The derived members are marked JsonIgnore, so Newtonsoft.Json
 * writes only the stored ids, names and settings.
 */
namespace Bestmix.Domain.Dtos.AnalysisOverlay
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Runtime.CompilerServices;
    using Norrorel.Framework.Core;
    using Norrorel.Framework.DomainObjectInterfaces;
    using Norrorel.Framework.Enums;
    using Bestmix.Domain.NorrorelEnums;
    using Bestmix.Domain.DomainObjects;
    using Bestmix.Domain.DomainObjectInterfaces;
    using Bestmix.Domain.ListObjects;
    using Newtonsoft.Json;

    public class AnalysisOverlayRow : OverwritableObjectWithListObjects, ISecurityItem, ICanBeBlockedBySecurity, IHasNutrient
    {
        private int nutrientId;

        public int NutrientId
        {
            get => this.nutrientId;
            set
            {
                // An equal value returns early and fires nothing. A new nutrient changes the
                // nutrient lookup, its analysis method chain and every forwarded permission value,
                // which is why the list of notifications is long.
                if (this.nutrientId == value) return;
                this.nutrientId = value;
                this.NotifyOfPropertyChange(nameof(this.Nutrient));
                this.NotifyOfPropertyChange(nameof(this.AnalysisMethodId));
                this.NotifyOfPropertyChange(nameof(this.AnalysisMethod));
                this.NotifyOfPropertyChange(nameof(this.AnalysisMethodDescription));
                this.NotifyOfPropertyChange(nameof(this.BlockedBySecurity));
                this.NotifyOfPropertyChange(nameof(this.Permission));
                this.NotifyOfPropertyChange(nameof(this.HasReadPermission));
                this.NotifyOfPropertyChange(nameof(this.HasUpdatePermission));
                this.NotifyOfPropertyChange(nameof(this.HasDeletePermission));
                this.NotifyOfPropertyChange(nameof(this.DomainKey));
                this.NotifyOfPropertyChange(nameof(this.NutrientId));
            }
        }

        [JsonIgnore]
        public ListNutrient Nutrient => this.GetListObject<ListNutrient>(this.NutrientId, true);

        private int ingredientId;

        public int IngredientId
        {
            get => this.ingredientId;
            set
            {
                // Only Ingredient and DomainKey depend on this id, so fewer notifications fire
                // here than for NutrientId.
                if (this.ingredientId == value) return;
                this.ingredientId = value;
                this.NotifyOfPropertyChange(nameof(this.Ingredient));
                this.NotifyOfPropertyChange(nameof(this.DomainKey));
                this.NotifyOfPropertyChange(nameof(this.IngredientId));
            }
        }

        [JsonIgnore]
        public ListIngredient Ingredient => this.GetListObject<ListIngredient>(this.IngredientId, true);

        private int numberOfDecimals;

        public int NumberOfDecimals
        {
            get => this.numberOfDecimals;
            set
            {
                if (this.numberOfDecimals == value) return;
                this.numberOfDecimals = value;
                this.NotifyOfPropertyChange(nameof(this.NumberOfDecimals));
            }
        }

        private string? weightBaseUnitDescription;

        public string? WeightBaseUnitDescription
        {
            get => this.weightBaseUnitDescription;
            set
            {
                // The comparison ignores case. A change that only alters casing, such as "KG" to
                // "kg", keeps the old text and raises nothing.
                if (string.Equals(this.weightBaseUnitDescription, value, StringComparison.InvariantCultureIgnoreCase)) return;
                this.weightBaseUnitDescription = value;
                this.NotifyOfPropertyChange(nameof(this.WeightBaseUnitDescription));
            }
        }

        private string? analysisBaseName;

        public string? AnalysisBaseName
        {
            get => this.analysisBaseName;
            set
            {
                if (string.Equals(this.analysisBaseName, value, StringComparison.InvariantCultureIgnoreCase)) return;
                this.analysisBaseName = value;
                // AnalysisBase is looked up from this name, so it is notified as well. Case-only
                // changes are ignored here too.
                this.NotifyOfPropertyChange(nameof(this.AnalysisBase));
                this.NotifyOfPropertyChange(nameof(this.AnalysisBaseName));
            }
        }

        [JsonIgnore]
        public BestmixAnalysisBase? AnalysisBase => BestmixAnalysisBase.GetByName(this.AnalysisBaseName);

        [JsonIgnore]
        public virtual Dictionary<int, AnalysisOverlayValue> OverlaysByOverlayEntityId { get; }

        /// <summary>
        /// True when at least one overlay value reports a persisted value; an empty dictionary
        /// gives false.
        /// </summary>
        [JsonIgnore]
        public bool HasPersistedValue =>
            this.OverlaysByOverlayEntityId.Values.Any(x => x.HasPersistedValue);

        /// <summary>
        /// Joins both ids with an underscore: ingredient 12 and nutrient 7 give "12_7".
        /// </summary>
        [JsonIgnore]
        public string DomainKey => $"{this.IngredientId}_{this.NutrientId}";

        /// <summary>
        /// Read through the resolved Nutrient, so the analysis method follows whatever nutrient
        /// NutrientId currently points to.
        /// </summary>
        [JsonIgnore]
        public int? AnalysisMethodId => this.Nutrient.AnalysisMethodId;

        [JsonIgnore]
        public ListAnalysisMethod? AnalysisMethod => this.GetListObject<ListAnalysisMethod>(this.AnalysisMethodId, true);

        [JsonIgnore]
        public string? AnalysisMethodDescription => this.AnalysisMethod?.DescriptionOrNoDescriptionWithoutWhitespaces;
        /// <summary>
        /// Security state comes from the nutrient and cannot be set here. Assigning the current
        /// value does nothing; any other value throws NotSupportedException.
        /// </summary>
        [JsonIgnore]
        public bool BlockedBySecurity
        {
            get => this.Nutrient.BlockedBySecurity;
            set
            {
                if (this.BlockedBySecurity == value) return;
                throw new NotSupportedException();
            }
        }
        /// <summary>
        /// The same rule as BlockedBySecurity applies: only the nutrient's current permission is
        /// accepted, and assigning it changes nothing.
        /// </summary>
        [JsonIgnore]
        public EntityPermission Permission
        {
            get => this.Nutrient.Permission;
            set
            {
                if (this.Permission == value) return;
                throw new NotSupportedException();
            }
        }
        [JsonIgnore]
        public bool HasReadPermission => this.Nutrient.HasReadPermission;
        [JsonIgnore]
        public bool HasUpdatePermission => this.Nutrient.HasUpdatePermission;
        [JsonIgnore]
        public bool HasDeletePermission => this.Nutrient.HasDeletePermission;
    }
}
