/*
 * Holds one ingredient row of a consolidated composition for a flash report. It stores an
 * ingredient id plus numbers: a percentage, weights, and the minimum/maximum, limit and root
 * bounds, each with a separately stored visual counterpart. Every material property (code,
 * descriptions, customer, folder) is resolved from the id on read through the inherited
 * GetListObject and is marked JsonIgnore, which keeps it out of Newtonsoft serialization. Each
 * setter skips equal values and otherwise announces its own name and the names computed from it,
 * so bound views also refresh the derived values.
 */
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.ListObjects;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Reporting;
using Newtonsoft.Json;

namespace Bestmix.Domain.Dtos.FlashReport
{
    /// <summary>
    /// Satisfies IHasIngredientOverlayDescription through IngredientOverlayDescription; ingredient,
    /// customer and folder lookups use GetListObject inherited from
    /// OverwritableObjectWithListObjects.
    /// </summary>
    public class FlashReportConsolidatedCompositionDto 
        : OverwritableObjectWithListObjects, IHasIngredientOverlayDescription, IMetaModelObject
    {
        #region attributes

        private int recipeId;
        private int ingredientId;
        private string ingredientOverlayDescription;
        /// <summary>
        /// Percentage has no stored visual twin because VisualPercentage is computed from it,
        /// unlike the weight and bound pairs below, which keep both values as separate fields.
        /// </summary>
        private double? percentage;
        private double? ingoingWeight;
        private double? visualIngoingWeight;
        private string constraintTypeName;
        private double? minimum;
        private double? visualMinimum;
        private double? maximum;
        private double? visualMaximum;
        private double? lowerLimit;
        private double? visualLowerLimit;
        private double? upperLimit;
        private double? visualUpperLimit;
        private double? rootMinimum;
        private double? visualRootMinimum;
        private double? rootMaximum;
        private double? visualRootMaximum;
        private int sequence;

        #endregion

        #region properties
    
        public int RecipeId
        {
            get { return this.recipeId; }
            set
            {
                // Returning early on an equal id avoids raising a change notification when a
                // binding writes back the same value.
                if (this.recipeId == value) return;
                this.recipeId = value;
                this.NotifyOfPropertyChange("RecipeId");
            }
        }

        public int IngredientId
        {
            get { return this.ingredientId; }
            set
            {
                if (this.ingredientId == value) return;
                this.ingredientId = value;
                // Every property that reads Ingredient, directly or through MaterialCode or the
                // report descriptions, is announced here because none holds a value of its own and
                // each must be re-read after the id changes.
                this.NotifyOfPropertyChange("Ingredient");
                this.NotifyOfPropertyChange("MaterialCode");
                this.NotifyOfPropertyChange("Code");
                this.NotifyOfPropertyChange("MaterialDescription");
                this.NotifyOfPropertyChange("MaterialExtendedDescription");
                this.NotifyOfPropertyChange("ReportMaterialDescription");
                this.NotifyOfPropertyChange("Description");
                this.NotifyOfPropertyChange("ReportMaterialExtendedDescription");
                this.NotifyOfPropertyChange("ExtendedDescription");
                this.NotifyOfPropertyChange("MaterialCustomer");
                this.NotifyOfPropertyChange("MaterialFolder");
                this.NotifyOfPropertyChange("IngredientId");
            }
        }

        [JsonIgnore]
        public ListIngredient Ingredient
        {
            // The ingredient is looked up from the id on each read, and the properties below use
            // ?. on it, so a null result gives null material values instead of throwing.
            get { return GetListObject<ListIngredient>(this.IngredientId, true); }
        }

        [JsonIgnore]
        public string MaterialCode
        {
            get { return this.Ingredient?.Code; }
        }

        [JsonIgnore]
        public string MaterialDescription
        {
            // GetText(1) is only reached when Ingredient is non-null; with no ingredient the
            // result is null.
            get { return this.Ingredient?.Description.GetText(1); }
        }

        [JsonIgnore]
        public string MaterialExtendedDescription
        {
            get { return this.Ingredient?.ExtendedDescription.GetText(1); }
        }

        [JsonIgnore]
        public IMultiLanguageTextRead ReportMaterialDescription
        {
            get
            {
                // A whitespace-only overlay such as "  " counts as absent, so the ingredient's own
                // description is used; a non-blank overlay is wrapped as language-independent text
                // so callers read it like any multilingual text.
                if (!string.IsNullOrWhiteSpace(this.IngredientOverlayDescription))
                    return new LanguageIndependentMultiLanguageTextRead(this.IngredientOverlayDescription);
                return this.Ingredient?.Description;
            }
        }

        [JsonIgnore]
        public string IngredientOverlayDescription
        {
            get { return this.ingredientOverlayDescription; }
            set
            {
                // Ordinal comparison makes a case-only edit such as "mix" to "Mix" count as a
                // change; Description and ReportMaterialDescription depend on this value and are
                // announced with it.
                if (string.Equals(this.ingredientOverlayDescription, value, System.StringComparison.Ordinal)) return;
                this.ingredientOverlayDescription = value;
                this.NotifyOfPropertyChange("ReportMaterialDescription");
                this.NotifyOfPropertyChange("Description");
                this.NotifyOfPropertyChange("IngredientOverlayDescription");
            }
        }

        [JsonIgnore]
        public IMultiLanguageTextRead ReportMaterialExtendedDescription
        {
            get { return this.Ingredient?.ExtendedDescription; }
        }

        [JsonIgnore]
        public ListCustomer MaterialCustomer
        {
            // The ingredient is cast to IHasCustomerId to read its customer id; with no ingredient
            // the id is null and null is passed to the lookup.
            get { return GetListObject<ListCustomer>(((IHasCustomerId)this.Ingredient)?.CustomerId, true); }
        }

        [JsonIgnore]
        public ListFolder MaterialFolder
        {
            // Follows the same pattern as MaterialCustomer, using the ingredient's folder id
            // instead.
            get { return GetListObject<ListFolder>(((IHasFolderId)this.Ingredient)?.FolderId, true); }
        }

        public double? Percentage
        {
            get { return this.percentage; }
            set
            {
                // Nullable.Equals treats two nulls as equal, so clearing an already-null value
                // raises nothing; Amount and VisualPercentage both derive from this value and are
                // announced with it.
                if (System.Nullable.Equals(this.percentage, value)) return;
                this.percentage = value;
                this.NotifyOfPropertyChange("VisualPercentage");
                this.NotifyOfPropertyChange("Amount");
                this.NotifyOfPropertyChange("Percentage");
            }
        }

        [JsonIgnore]
        public double? VisualPercentage => this.Percentage*100;

        public double? IngoingWeight
        {
            get { return this.ingoingWeight; }
            set
            {
                if (System.Nullable.Equals(this.ingoingWeight, value)) return;
                this.ingoingWeight = value;
                this.NotifyOfPropertyChange("IngoingWeight");
            }
        }

        /// <summary>
        /// This value is stored independently of IngoingWeight, so setting one leaves the other
        /// unchanged.
        /// </summary>
        public double? VisualIngoingWeight
        {
            get { return this.visualIngoingWeight; }
            set
            {
                if (System.Nullable.Equals(this.visualIngoingWeight, value)) return;
                this.visualIngoingWeight = value;
                this.NotifyOfPropertyChange("VisualIngoingWeight");
            }
        }

        public string ConstraintTypeName
        {
            get { return this.constraintTypeName; }
            set
            {
                if (string.Equals(this.constraintTypeName, value, System.StringComparison.Ordinal)) return;
                this.constraintTypeName = value;
                this.NotifyOfPropertyChange("ConstraintTypeName");
            }
        }

        public double? Minimum
        {
            get { return this.minimum; }
            set
            {
                if (System.Nullable.Equals(this.minimum, value)) return;
                this.minimum = value;
                this.NotifyOfPropertyChange("Minimum");
            }
        }

        /// <summary>
        /// Each Visual* bound from here through VisualRootMaximum is likewise its own field and is
        /// not computed from its counterpart.
        /// </summary>
        public double? VisualMinimum
        {
            get { return this.visualMinimum; }
            set
            {
                if (System.Nullable.Equals(this.visualMinimum, value)) return;
                this.visualMinimum = value;
                this.NotifyOfPropertyChange("VisualMinimum");
            }
        }

        public double? Maximum
        {
            get { return this.maximum; }
            set
            {
                if (System.Nullable.Equals(this.maximum, value)) return;
                this.maximum = value;
                this.NotifyOfPropertyChange("Maximum");
            }
        }

        public double? VisualMaximum
        {
            get { return this.visualMaximum; }
            set
            {
                if (System.Nullable.Equals(this.visualMaximum, value)) return;
                this.visualMaximum = value;
                this.NotifyOfPropertyChange("VisualMaximum");
            }
        }

        public double? LowerLimit
        {
            get { return this.lowerLimit; }
            set
            {
                if (System.Nullable.Equals(this.lowerLimit, value)) return;
                this.lowerLimit = value;
                this.NotifyOfPropertyChange("LowerLimit");
            }
        }

        public double? VisualLowerLimit
        {
            get { return this.visualLowerLimit; }
            set
            {
                if (System.Nullable.Equals(this.visualLowerLimit, value)) return;
                this.visualLowerLimit = value;
                this.NotifyOfPropertyChange("VisualLowerLimit");
            }
        }

        public double? UpperLimit
        {
            get { return this.upperLimit; }
            set
            {
                if (System.Nullable.Equals(this.upperLimit, value)) return;
                this.upperLimit = value;
                this.NotifyOfPropertyChange("UpperLimit");
            }
        }

        public double? VisualUpperLimit
        {
            get { return this.visualUpperLimit; }
            set
            {
                if (System.Nullable.Equals(this.visualUpperLimit, value)) return;
                this.visualUpperLimit = value;
                this.NotifyOfPropertyChange("VisualUpperLimit");
            }
        }

        public double? RootMinimum
        {
            get { return this.rootMinimum; }
            set
            {
                if (System.Nullable.Equals(this.rootMinimum, value)) return;
                this.rootMinimum = value;
                this.NotifyOfPropertyChange("RootMinimum");
            }
        }

        public double? VisualRootMinimum
        {
            get { return this.visualRootMinimum; }
            set
            {
                if (System.Nullable.Equals(this.visualRootMinimum, value)) return;
                this.visualRootMinimum = value;
                this.NotifyOfPropertyChange("VisualRootMinimum");
            }
        }

        public double? RootMaximum
        {
            get { return this.rootMaximum; }
            set
            {
                if (System.Nullable.Equals(this.rootMaximum, value)) return;
                this.rootMaximum = value;
                this.NotifyOfPropertyChange("RootMaximum");
            }
        }

        public double? VisualRootMaximum
        {
            get { return this.visualRootMaximum; }
            set
            {
                if (System.Nullable.Equals(this.visualRootMaximum, value)) return;
                this.visualRootMaximum = value;
                this.NotifyOfPropertyChange("VisualRootMaximum");
            }
        }

        [JsonIgnore]
        public string Code
        {
            // Code, Description, ExtendedDescription and Amount only alias other properties, which
            // is why the IngredientId, overlay and Percentage setters announce their names.
            get { return this.MaterialCode; }
        }

        [JsonIgnore]
        public string Description
        {
            // The current data language text is taken from the report description, so a non-blank
            // overlay replaces the ingredient's description here as well.
            get { return this.ReportMaterialDescription.GetCurrentDataLanguageText();}
        }
    
        [JsonIgnore]
        public string ExtendedDescription
        {
            // Unlike Description, this has no overlay and reflects only the ingredient's extended
            // description.
            get { return this.ReportMaterialExtendedDescription.GetCurrentDataLanguageText();}
        }
    
        [JsonIgnore]
        public double? Amount
        {
            // Amount returns the raw Percentage, not the value scaled by 100.
            get { return this.Percentage; }
        }

        public int Sequence
        {
            get { return this.sequence; }
            set
            {
                // The sequence is stored as given, and no ordering or uniqueness is enforced here.
                if (this.sequence == value) return;
                this.sequence = value;
                this.NotifyOfPropertyChange("Sequence");
            }
        }

        #endregion
    }
}
