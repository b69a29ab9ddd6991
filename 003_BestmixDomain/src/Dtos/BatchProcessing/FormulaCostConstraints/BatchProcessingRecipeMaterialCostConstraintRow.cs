/*
 * Holds one material's cost constraint for a recipe and turns the editable display values into
 * stored values on a MaterialCostConstraint. The material is identified by MaterialId and
 * MaterialTypeName. Material prefers ActiveProduct and otherwise looks the material up by type and
 * id, and Image, Customer, Status, Site and Version all derive from it. The Visual* and Use
 * properties read and write through CostConstraint, so it must be assigned before any of them is
 * touched. Each of their setters calls FlagAsChanged, which makes HasChanges true.
 */
using System;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Newtonsoft.Json;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Core;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.ListObjects.Formulas;
using Bestmix.Domain.TranslateTokens;

namespace Bestmix.Domain.Dtos.BatchProcessing.FormulaCostConstraints
{
    /// <summary>
    /// Newtonsoft skips every JsonIgnore member, so the serialized state is the ids, names,
    /// UseVersions, factors, MaterialConstraint and CostConstraint; all else is recomputed on read.
    /// </summary>
    public class BatchProcessingRecipeMaterialCostConstraintRow : OverwritableObjectWithListObjects
    {
        /*
         *  Key properties
         */

        [JsonIgnore]
        public string DomainKey => CreateDomainKey(MaterialId, MaterialTypeName);

        private int materialId;
        [DomainKeyField(1)]
        public int MaterialId
        {
            get => materialId;
            set
            {
                if (materialId == value)
                    return;
                materialId = value;
                // DomainKey, MaterialTypedId and every Material-derived property read MaterialId,
                // so each is re-announced when it changes.
                NotifyOfPropertyChange("DomainKey");
                NotifyOfPropertyChange("Material");
                NotifyOfPropertyChange("Image");
                NotifyOfPropertyChange("Customer");
                NotifyOfPropertyChange("Status");
                NotifyOfPropertyChange("Site");
                NotifyOfPropertyChange("Version");
                NotifyOfPropertyChange("MaterialTypedId");
                NotifyOfPropertyChange("MaterialId");
            }
        }

        private string materialTypeName;
        [EnumNameField("MaterialType")]
        public string MaterialTypeName
        {
            get => materialTypeName;
            set
            {
                // The comparison is ordinal, so names that differ only in case count as a change
                // and re-raise every dependent notification.
                if (String.Equals(materialTypeName, value, StringComparison.Ordinal))
                    return;
                materialTypeName = value;
                NotifyOfPropertyChange("DomainKey");
                NotifyOfPropertyChange("MaterialType");
                NotifyOfPropertyChange("Material");
                NotifyOfPropertyChange("Image");
                NotifyOfPropertyChange("Customer");
                NotifyOfPropertyChange("Status");
                NotifyOfPropertyChange("Site");
                NotifyOfPropertyChange("Version");
                NotifyOfPropertyChange("MaterialTypedId");
                NotifyOfPropertyChange("MaterialTypeName");
            }
        }

        [JsonIgnore]
        public NorrorelDomainType MaterialType => NorrorelDomainType.GetByName(MaterialTypeName);

        /// <summary>
        /// ActiveProduct wins whenever it implements IMaterial. Otherwise GetListObject resolves
        /// the material by MaterialType and MaterialId, and a result that is not IMaterial yields
        /// null.
        /// </summary>
        [JsonIgnore]
        public IMaterial Material => ActiveProduct as IMaterial ?? GetListObject(MaterialType, MaterialId) as IMaterial;

        private ListProduct activeProduct;
        [JsonIgnore]
        public ListProduct ActiveProduct
        {
            get => activeProduct;
            set
            {
                if (Equals(activeProduct, value))
                    return;
                activeProduct = value;
                // Only the source of Material changes here, so DomainKey and MaterialTypedId,
                // which depend on id and type alone, are not re-announced.
                NotifyOfPropertyChange("Material");
                NotifyOfPropertyChange("Image");
                NotifyOfPropertyChange("Customer");
                NotifyOfPropertyChange("Status");
                NotifyOfPropertyChange("Site");
                NotifyOfPropertyChange("Version");
                NotifyOfPropertyChange("ActiveProduct");
            }
        }

        [JsonIgnore]
        public NorrorelImage Image 
        {
            get
            {
                var image = FormulaMaterialImageHelper.GetFormulaChangeCompositionProcessingRowImage(Material);
                // The helper picks an image from the material alone. If it chooses the
                // active-product image while no ActiveProduct is attached to this row, the plain
                // product image is shown instead.
                if (image == BestmixImage.ActiveProduct && ActiveProduct == null)
                    return BestmixImage.Product;
                return image;
            }
        }

        [JsonIgnore]
        public NorrorelTypedId MaterialTypedId => NorrorelTypedId.Create(MaterialTypeName, MaterialId);

        /// <summary>
        /// Customer, Status, Site and Version are null when Material is null or lacks the matching
        /// interface.
        /// </summary>
        [JsonIgnore]
        public ListCustomer Customer => (Material as IHasCustomer)?.Customer;

        [JsonIgnore]
        public ListStatus Status => (Material as IHasStatus)?.Status;

        [JsonIgnore]
        public ListSite Site => (Material as IHasSite)?.Site;

        [JsonIgnore]
        public int? Version => (Material as Norrorel.Framework.DomainObjectInterfaces.IHasVersion)?.DisplayVersion;

        private string changeCostConstraintResultName;
        public string ChangeCostConstraintResultName
        {
            get => changeCostConstraintResultName;
            set
            {
                if (String.Equals(changeCostConstraintResultName, value, StringComparison.Ordinal))
                    return;
                changeCostConstraintResultName = value;
                // ChangeCostConstraintResult and HasChanges are both derived from this name, so
                // both are re-announced.
                NotifyOfPropertyChange("ChangeCostConstraintResult");
                NotifyOfPropertyChange("HasChanges");
                NotifyOfPropertyChange("ChangeCostConstraintResultName");
            }
        }

        [JsonIgnore]
        public BestmixChangeCompositionResult ChangeCostConstraintResult => NorrorelEnum.GetByName<BestmixChangeCompositionResult>(ChangeCostConstraintResultName);

        /// <summary>
        /// Only the Update result counts as a change; any other name, including null, gives false.
        /// </summary>
        [JsonIgnore]
        public bool HasChanges => ChangeCostConstraintResultName == BestmixChangeCompositionResult.Update.Name;

        /// <summary>
        /// Every Visual* setter and the Use setter call this after writing to CostConstraint.
        /// Setting CostConstraint or the factors directly does not.
        /// </summary>
        public void FlagAsChanged()
        {
            ChangeCostConstraintResultName = BestmixChangeCompositionResult.Update.Name;
        }

        private int recipeId;
        public int RecipeId
        {
            get => recipeId;
            set
            {
                if (recipeId == value)
                    return;
                recipeId = value;
                // Recipe and RecipeInformation are looked up from RecipeId on each read.
                NotifyOfPropertyChange("Recipe");
                NotifyOfPropertyChange("RecipeInformation");
                NotifyOfPropertyChange("RecipeId");
            }
        }

        private int? currencyId;
        /// <summary>
        /// The row's currency. The maximal-cost setters copy it onto CostConstraint and compare the
        /// two to detect a currency switch. Changing it alone leaves CostConstraint untouched.
        /// </summary>
        public int? CurrencyId
        {
            get => currencyId;
            set
            {
                if (currencyId == value)
                    return;
                currencyId = value;
                NotifyOfPropertyChange("CurrencyId");
            }
        }

        [JsonIgnore]
        public ListRecipe Recipe => GetListObject<ListRecipe>(RecipeId, true);

        private bool useVersions;
        public bool UseVersions
        {
            get => useVersions;
            set
            {
                if (useVersions == value)
                    return;
                useVersions = value;
                // UseVersions only adds or drops the version text in RecipeInformation.
                NotifyOfPropertyChange("RecipeInformation");
                NotifyOfPropertyChange("UseVersions");
            }
        }

        /// <summary>
        /// Example: code R1, description D, UseVersions true with version V, site S and CustomerId
        /// 7 with customer C give "R1 - D V -  {site label} S - {customer label} C". A CustomerId
        /// of -1 drops the whole customer part.
        /// </summary>
        [JsonIgnore]
        public string RecipeInformation =>
            Recipe.Code + " - " +
            Recipe.DescriptionOrNoDescription +
            (UseVersions ? " " + Recipe.VersionDisplayValue : "") + " -  " +
            BestmixToken.Field_Site.TokenTranslatedValue + " " + Recipe.Site.DescriptionOrNoDescription +
            (Recipe.CustomerId == -1
                ? ""
                : " - " + BestmixToken.Field_Customer.TokenTranslatedValue + " " +
                  Recipe.Customer.DescriptionOrNoDescription);

        private MaterialConstraint materialConstraint;
        public MaterialConstraint MaterialConstraint
        {
            get => materialConstraint;
            set
            {
                if (Equals(materialConstraint, value))
                    return;
                materialConstraint = value;
                NotifyOfPropertyChange("MaterialConstraint");
            }
        }

        private double? deviationFactor;
        public double? DeviationFactor
        {
            get => deviationFactor;
            set
            {
                // The VisualDeviationMinimum getter multiplies by this factor, so it is
                // re-announced. The stored deviation values are not rescaled.
                if (deviationFactor == value)
                    return;
                deviationFactor = value;
                NotifyOfPropertyChange("VisualDeviationMinimum");
                NotifyOfPropertyChange("DeviationFactor");
            }
        }

        private double? maxCostFactor;
        /// <summary>
        /// MaxCostFactor and PriceWeightUnitFactor only take effect when a maximal-cost bound is
        /// next set; changing them does not rescale the stored costs.
        /// </summary>
        public double? MaxCostFactor
        {
            get => maxCostFactor;
            set
            {
                if (maxCostFactor == value)
                    return;
                maxCostFactor = value;
                NotifyOfPropertyChange("MaxCostFactor");
            }
        }

        private double? priceWeightUnitFactor;
        public double? PriceWeightUnitFactor
        {
            get => priceWeightUnitFactor;
            set
            {
                if (priceWeightUnitFactor == value)
                    return;
                priceWeightUnitFactor = value;
                NotifyOfPropertyChange("PriceWeightUnitFactor");
            }
        }

        [JsonIgnore]
        public double? VisualDeviationMinimum
        {
            // Derived from the stored minimum: a DeviationMinimum of 0.05 with a DeviationFactor
            // of 100 reads as 5. A null on either side gives null.
            get => CostConstraint.DeviationMinimum * DeviationFactor;
            set
            {
                // The check runs against the derived value, so re-entering the value already shown
                // neither writes nor flags a change.
                if (Equals(VisualDeviationMinimum, value))
                {
                    return;
                }

                CostConstraint.VisualDeviationMinimum = value;
                // Setting 5 with a factor of 100 stores 0.05. A null factor stores null. A factor
                // of 0 gives infinity, or NaN for a value of 0, by double division.
                CostConstraint.DeviationMinimum = value / DeviationFactor;
                FlagAsChanged();
                NotifyOfPropertyChange("VisualDeviationMinimum");
            }
        }

        [JsonIgnore]
        public double? VisualDeviationMaximum
        {
            // Unlike the minimum, this getter returns the stored visual value, so it does not
            // follow later DeviationFactor changes.
            get => CostConstraint.VisualDeviationMaximum;
            set
            {
                if (Equals(VisualDeviationMaximum, value))
                {
                    return;
                }

                CostConstraint.VisualDeviationMaximum = value;
                CostConstraint.DeviationMaximum = value / DeviationFactor;
                FlagAsChanged();
                NotifyOfPropertyChange("VisualDeviationMaximum");
            }
        }

        [JsonIgnore]
        public double? VisualMaximalCostMinimum
        {
            get => CostConstraint.VisualMaximalCostMinimum;
            set
            {
                if (Equals(VisualMaximalCostMinimum, value))
                {
                    return;
                }

                // True when the constraint's currency differs from the row's, including null
                // against a value. It must be read before the next line overwrites the
                // constraint's currency.
                var hasCurrencyOld = CostConstraint.CurrencyId != CurrencyId;

                CostConstraint.CurrencyId = CurrencyId;
                CostConstraint.VisualMaximalCostMinimum = value;
                // For example, a value of 10 with a MaxCostFactor of 2 and a PriceWeightUnitFactor
                // of 4 stores 5. Any null operand stores null.
                CostConstraint.MaximalCostMinimum =
                    value * MaxCostFactor / PriceWeightUnitFactor;
                FlagAsChanged();

                // After a currency switch, the maximum was converted under the old currency. It is
                // recomputed from its visual value with the current factors so both bounds match.
                // An unset maximum stays unset.
                if (hasCurrencyOld)
                {
                    if (CostConstraint.MaximalCostMaximum != null)
                        CostConstraint.MaximalCostMaximum =
                            CostConstraint.VisualMaximalCostMaximum * MaxCostFactor / PriceWeightUnitFactor;
                }


                NotifyOfPropertyChange("VisualMaximalCostMinimum");
            }
        }

        [JsonIgnore]
        public double? VisualMaximalCostMaximum
        {
            get => CostConstraint.VisualMaximalCostMaximum;
            set
            {
                if (Equals(VisualMaximalCostMaximum, value))
                {
                    return;
                }

                // Mirrors the minimum setter: it detects a switch before stamping the row's
                // currency onto the constraint.
                var hasCurrencyOld = CostConstraint.CurrencyId != CurrencyId;

                CostConstraint.CurrencyId = CurrencyId;
                CostConstraint.VisualMaximalCostMaximum = value;
                CostConstraint.MaximalCostMaximum =
                    value * MaxCostFactor / PriceWeightUnitFactor;
                FlagAsChanged();

                // On a currency switch, the minimum is reconverted from its visual value unless it
                // is null.
                if (hasCurrencyOld)
                {
                    if (CostConstraint.MaximalCostMinimum != null)
                        CostConstraint.MaximalCostMinimum =
                            CostConstraint.VisualMaximalCostMinimum * MaxCostFactor / PriceWeightUnitFactor;
                }


                NotifyOfPropertyChange("VisualMaximalCostMaximum");
            }
        }

        [JsonIgnore]
        public bool Use
        {
            // Pure pass-through to the constraint's Use flag; the row stores no copy of its own.
            get => CostConstraint.Use;
            set
            {
                if (Use == value)
                {
                    return;
                }

                CostConstraint.Use = value;
                FlagAsChanged();
                NotifyOfPropertyChange("Use");
            }
        }

        private MaterialCostConstraint costConstraint;
        /// <summary>
        /// Holds both the stored and the visual bound values. Replacing it re-announces every
        /// property that reads through it, but it does not flag the row as changed.
        /// </summary>
        public MaterialCostConstraint CostConstraint
        {
            get => costConstraint;
            set
            {
                if (Equals(costConstraint, value))
                    return;
                costConstraint = value;

                NotifyOfPropertyChange("VisualDeviationMinimum");
                NotifyOfPropertyChange("VisualDeviationMaximum");
                NotifyOfPropertyChange("VisualMaximalCostMinimum");
                NotifyOfPropertyChange("VisualMaximalCostMaximum");
                NotifyOfPropertyChange("Use");

                NotifyOfPropertyChange("CostConstraint");
            }
        }
    }
}
