/*
 * Holds one row of a material consumption report for a site, material and optional dimension. Each
 * figure is kept three ways: the raw batch value, the recipe value and the active-product value.
 * Every setter does nothing when the value is unchanged, and otherwise notifies both the property
 * and each computed property that reads it. The lookup properties resolve related list objects
 * through the inherited GetListObject. The two static methods change the rows they are given: they
 * move the raw figures into the recipe or product columns, then collapse rows that share a
 * grouping key into one row that holds the column totals.
 */
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Core;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.ListObjects.Formulas;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Bestmix.Domain.Dtos.Report
{
    /// <summary>
    /// Gets NotifyOfPropertyChange and GetListObject from BlobValue; no member here overrides how
    /// notifications are sent.
    /// </summary>
    public class ReportMaterialForecastConsumptionRow : BlobValue
    {

        /// <summary>
        /// Backing fields. The plain consumption, weight and percentage fields hold raw figures;
        /// MergeRecipeAndActiveProductRows moves these into the recipe or product fields and sets
        /// them to zero.
        /// </summary>
        private int recipeId;
        private int? dimensionId;
        private int siteId;
        private int materialId;
        private string materialTypeName;
        private int? materialVersion;
        private double consumption;
        private double? forecastValue;
        private double materialWeight;
        private double materialPercentage;
        private double? inclusionRate;
        /// <summary>
        /// Recipe-side totals. MergeRecipeAndActiveProductRows fills them only on recipe rows, and
        /// MergeRowsFromDifferentBatches adds them up.
        /// </summary>
        private double recipeConsumption;
        private double recipeMaterialWeight;
        private double recipeMaterialPercentage;
        private double recipeConsumptionPercentage;
        /// <summary>
        /// Product-side totals. They are filled only on active-product rows, and the same merge
        /// adds them up.
        /// </summary>
        private double productConsumption;
        private double productMaterialWeight;
        private double productMaterialPercentage;
        private double productConsumptionPercentage;
        private double consumptionPercentage;
        private double? materialPrice;

        [JsonIgnore]
        public override string DomainKey
        {
            get
            {
                // The key lists SiteId, MaterialId, MaterialTypeName and DimensionId in that
                // order, so the first three match the DomainKeyField numbers 1 to 3. RecipeId is
                // not part of it, so rows for different recipes can share a key.
                object[] objArray = new object[] { SiteId, MaterialId, MaterialTypeName, DimensionId };
                return OverwritableObject.CreateDomainKey(objArray);
            }
        }

        public int RecipeId
        {
            get
            {
                return recipeId;
            }
            set
            {
                // This guard keeps notifications to real changes. The setters below use the same
                // pattern.
                if (recipeId == value)
                {
                    return;
                }
                recipeId = value;
                // Recipe is notified because its getter reads RecipeId. DomainKey is not notified,
                // because RecipeId is not part of the key.
                NotifyOfPropertyChange("Recipe");
                NotifyOfPropertyChange("RecipeId");
            }
        }

        public int? DimensionId
        {
            get
            {
                return dimensionId;
            }
            set
            {
                // Nullable.Equals treats two nulls as equal, so setting null over null raises no
                // notification.
                if (Nullable.Equals(dimensionId, value))
                {
                    return;
                }
                dimensionId = value;
                // DimensionId is part of DomainKey and drives Dimension, so both are notified with
                // it.
                NotifyOfPropertyChange("DomainKey");
                NotifyOfPropertyChange("Dimension");
                NotifyOfPropertyChange("DimensionId");
            }
        }

        [JsonIgnore]
        public ListDimension Dimension
        {
            get
            {
                // A null DimensionId is passed through to the lookup unchanged.
                return GetListObject<ListDimension>(DimensionId, true);
            }
        }

        [JsonIgnore]
        public ListRecipe Recipe
        {
            get
            {
                // The cast gives the same nullable-id call shape that Dimension uses.
                return GetListObject<ListRecipe>((int?)RecipeId, true);
            }
        }

        [DomainKeyField(1)]
        public int SiteId
        {
            get
            {
                return siteId;
            }
            set
            {
                if (siteId == value)
                {
                    return;
                }
                siteId = value;
                NotifyOfPropertyChange("DomainKey");
                NotifyOfPropertyChange("SiteId");
            }
        }

        [DomainKeyField(2)]
        public int MaterialId
        {
            get
            {
                return materialId;
            }
            set
            {
                if (materialId == value)
                {
                    return;
                }
                materialId = value;
                // Material and every property derived from it read MaterialId, so each one is
                // notified together with the key.
                NotifyOfPropertyChange("DomainKey");
                NotifyOfPropertyChange("Material");
                NotifyOfPropertyChange("MaterialCustomer");
                NotifyOfPropertyChange("MaterialSite");
                NotifyOfPropertyChange("MaterialArticle");
                NotifyOfPropertyChange("MaterialTypedId");
                NotifyOfPropertyChange("MaterialId");
            }
        }

        [DomainKeyField(3)]
        public string MaterialTypeName
        {
            get
            {
                return materialTypeName;
            }
            set
            {
                // The comparison is ordinal, so a change in letter case alone counts as a change
                // and re-keys the row.
                if (string.Equals(materialTypeName, value, StringComparison.Ordinal))
                {
                    return;
                }
                materialTypeName = value;
                NotifyOfPropertyChange("DomainKey");
                NotifyOfPropertyChange("Material");
                NotifyOfPropertyChange("MaterialCustomer");
                NotifyOfPropertyChange("MaterialSite");
                NotifyOfPropertyChange("MaterialArticle");
                NotifyOfPropertyChange("MaterialTypedId");
                NotifyOfPropertyChange("MaterialTypeName");
            }
        }

        [JsonIgnore]
        public IMaterial Material
        {
            get
            {
                // The domain type is resolved from MaterialTypeName. The as-cast returns null when
                // the looked-up object is not an IMaterial.
                return base.GetListObject(NorrorelDomainType.GetByName(MaterialTypeName), MaterialId) as IMaterial;
            }
        }

        [JsonIgnore]
        public ListCustomer MaterialCustomer
        {
            get
            {
                // The result is null when Material is null or does not implement IHasCustomer.
                return (this.Material as IHasCustomer)?.Customer;
            }
        }

        [JsonIgnore]
        public ListSite MaterialSite
        {
            get
            {
                // The result is null when Material is null or does not implement IHasSite.
                return (this.Material as IHasSite)?.Site;
            }
        }

        [JsonIgnore]
        public ListArticle MaterialArticle
        {
            get
            {
                // When Material lacks IHasArticle, a null article id goes to the lookup.
                return this.GetListObject<ListArticle>((this.Material as IHasArticle)?.ArticleId, true);
            }
        }

        [JsonIgnore]
        public NorrorelTypedId MaterialTypedId
        {
            get
            {
                // Built from the same two properties whose setters notify MaterialTypedId.
                return NorrorelTypedId.Create(MaterialTypeName, (int?)MaterialId);
            }
        }

        public int? MaterialVersion
        {
            get
            {
                return materialVersion;
            }
            set
            {
                if (Nullable.Equals(materialVersion, value))
                {
                    return;
                }
                materialVersion = value;
                NotifyOfPropertyChange("MaterialVersion");
            }
        }

        public double Consumption
        {
            get
            {
                return consumption;
            }
            set
            {
                // This is an exact double comparison. ConsumptionPrice is notified because it
                // multiplies by Consumption.
                if (consumption == value)
                {
                    return;
                }
                consumption = value;
                NotifyOfPropertyChange("ConsumptionPrice");
                NotifyOfPropertyChange("Consumption");
            }
        }

        public double? ForecastValue
        {
            get
            {
                return forecastValue;
            }
            set
            {
                if (Nullable.Equals(forecastValue, value))
                {
                    return;
                }
                forecastValue = value;
                NotifyOfPropertyChange("ForecastValue");
            }
        }

        public double MaterialWeight
        {
            get
            {
                return materialWeight;
            }
            set
            {
                if (materialWeight == value)
                {
                    return;
                }
                materialWeight = value;
                NotifyOfPropertyChange("MaterialWeight");
            }
        }

        public double MaterialPercentage
        {
            get
            {
                return materialPercentage;
            }
            set
            {
                if (materialPercentage == value)
                {
                    return;
                }
                materialPercentage = value;
                NotifyOfPropertyChange("MaterialPercentage");
            }
        }

        public double? InclusionRate
        {
            get
            {
                return inclusionRate;
            }
            set
            {
                if (Nullable.Equals(inclusionRate, value))
                {
                    return;
                }
                inclusionRate = value;
                NotifyOfPropertyChange("InclusionRate");
            }
        }

        public double RecipeConsumption
        {
            get
            {
                return recipeConsumption;
            }
            set
            {
                if (recipeConsumption == value)
                {
                    return;
                }
                recipeConsumption = value;
                NotifyOfPropertyChange("RecipeConsumption");
            }
        }

        public double RecipeMaterialWeight
        {
            get
            {
                return recipeMaterialWeight;
            }
            set
            {
                if (recipeMaterialWeight == value)
                {
                    return;
                }
                recipeMaterialWeight = value;
                NotifyOfPropertyChange("RecipeMaterialWeight");
            }
        }

        public double RecipeMaterialPercentage
        {
            get
            {
                return recipeMaterialPercentage;
            }
            set
            {
                if (recipeMaterialPercentage == value)
                {
                    return;
                }
                recipeMaterialPercentage = value;
                NotifyOfPropertyChange("RecipeMaterialPercentage");
            }
        }

        public double RecipeConsumptionPercentage
        {
            get
            {
                return recipeConsumptionPercentage;
            }
            set
            {
                if (recipeConsumptionPercentage == value)
                {
                    return;
                }
                recipeConsumptionPercentage = value;
                NotifyOfPropertyChange("RecipeConsumptionPercentage");
            }
        }

        public double ProductConsumption
        {
            get
            {
                return productConsumption;
            }
            set
            {
                if (productConsumption == value)
                {
                    return;
                }
                productConsumption = value;
                NotifyOfPropertyChange("ProductConsumption");
            }
        }

        public double ProductMaterialWeight
        {
            get
            {
                return productMaterialWeight;
            }
            set
            {
                if (productMaterialWeight == value)
                {
                    return;
                }
                productMaterialWeight = value;
                NotifyOfPropertyChange("ProductMaterialWeight");
            }
        }

        public double ProductMaterialPercentage
        {
            get
            {
                return productMaterialPercentage;
            }
            set
            {
                if (productMaterialPercentage == value)
                {
                    return;
                }
                productMaterialPercentage = value;
                NotifyOfPropertyChange("ProductMaterialPercentage");
            }
        }

        public double ProductConsumptionPercentage
        {
            get
            {
                return productConsumptionPercentage;
            }
            set
            {
                if (productConsumptionPercentage == value)
                {
                    return;
                }
                productConsumptionPercentage = value;
                NotifyOfPropertyChange("ProductConsumptionPercentage");
            }
        }

        public double ConsumptionPercentage
        {
            get
            {
                return consumptionPercentage;
            }
            set
            {
                if (consumptionPercentage == value)
                {
                    return;
                }
                consumptionPercentage = value;
                NotifyOfPropertyChange("ConsumptionPercentage");
            }
        }

        public double? MaterialPrice
        {
            get
            {
                return materialPrice;
            }
            set
            {
                if (Nullable.Equals(materialPrice, value))
                {
                    return;
                }
                materialPrice = value;
                // ConsumptionPrice reads MaterialPrice, so it is notified before MaterialPrice
                // itself.
                NotifyOfPropertyChange("ConsumptionPrice");
                NotifyOfPropertyChange("MaterialPrice");
            }
        }

        /// <summary>
        /// Computed on every read and left out of JSON, so it is never stored.
        /// </summary>
        [JsonIgnore]
        public double? ConsumptionPrice
        {
            get
            {
                double num1 = Consumption;
                double? materialPrice = MaterialPrice;
                // The result is null whenever MaterialPrice is null, even when Consumption is 0.
                // For example, Consumption 120 with MaterialPrice 2.5 gives 300.
                return !materialPrice.HasValue ? null : new double?(num1 * materialPrice.GetValueOrDefault());
            }
        }

        /// <summary>
        /// All numbers start at 0, and the nullable values and MaterialTypeName start as null.
        /// </summary>
        public ReportMaterialForecastConsumptionRow()
        {
        }

        /// <summary>
        /// Changes the rows in both lists in place before merging them. Neither list may be null.
        /// </summary>
        public static List<ReportMaterialForecastConsumptionRow> MergeRecipeAndActiveProductRows(List<ReportMaterialForecastConsumptionRow> recipeRows, List<ReportMaterialForecastConsumptionRow> activeProductRows)
        {
            foreach (ReportMaterialForecastConsumptionRow recipeRow in recipeRows)
            {
                // The raw values are copied into the recipe columns before the raw columns are set
                // to zero. Reversing this order would lose them. For example, Consumption 40
                // becomes RecipeConsumption 40 with Consumption 0.
                recipeRow.RecipeConsumption = recipeRow.Consumption;
                recipeRow.RecipeMaterialWeight = recipeRow.MaterialWeight;
                recipeRow.RecipeMaterialPercentage = recipeRow.MaterialPercentage;
                recipeRow.RecipeConsumptionPercentage = recipeRow.ConsumptionPercentage;
                recipeRow.Consumption = 0;
                recipeRow.MaterialWeight = 0;
                recipeRow.MaterialPercentage = 0;
                recipeRow.ConsumptionPercentage = 0;
                // The product columns are set to zero so that a recipe row adds nothing to the
                // product totals in the merge.
                recipeRow.ProductConsumption = 0;
                recipeRow.ProductMaterialWeight = 0;
                recipeRow.ProductMaterialPercentage = 0;
                recipeRow.ProductConsumptionPercentage = 0;
            }

            foreach (ReportMaterialForecastConsumptionRow activeProductRow in activeProductRows)
            {
                // This mirrors the recipe loop: raw values move into the product columns first,
                // and then the raw and recipe columns are set to zero.
                activeProductRow.ProductConsumption = activeProductRow.Consumption;
                activeProductRow.ProductMaterialWeight = activeProductRow.MaterialWeight;
                activeProductRow.ProductMaterialPercentage = activeProductRow.MaterialPercentage;
                activeProductRow.ProductConsumptionPercentage = activeProductRow.ConsumptionPercentage;
                activeProductRow.Consumption = 0;
                activeProductRow.MaterialWeight = 0;
                activeProductRow.MaterialPercentage = 0;
                activeProductRow.ConsumptionPercentage = 0;
                activeProductRow.RecipeConsumption = 0;
                activeProductRow.RecipeMaterialWeight = 0;
                activeProductRow.RecipeMaterialPercentage = 0;
                activeProductRow.RecipeConsumptionPercentage = 0;
            }

            // Recipe rows come first in the concatenation, so the row kept for a group that has
            // any recipe row is a recipe row.
            return MergeRowsFromDifferentBatches(recipeRows.Concat(activeProductRows));
        }

        public static List<ReportMaterialForecastConsumptionRow> MergeRowsFromDifferentBatches(IEnumerable<ReportMaterialForecastConsumptionRow> rows)
        {
            // Rows merge only when every listed member matches, compared through the anonymous
            // type's member-wise equality. Because ForecastValue and MaterialVersion are part of
            // the key, rows that differ in either one stay separate.
            return rows.GroupBy((r => new { r.MaterialId, r.RecipeId, r.SiteId, r.ForecastValue, r.DimensionId, r.MaterialTypedId, r.MaterialVersion, r.DomainKey }))
                .Select(group => {
                    // The first row of the group is reused and overwritten; the other rows are
                    // dropped after their values are added in. The raw columns and MaterialPrice
                    // are not summed, so they keep the first row's values. After
                    // MergeRecipeAndActiveProductRows those raw values are 0.
                    var row = group.First();

                    // Each Sum includes the kept row's own value and is fully evaluated before the
                    // setter runs. For example, a recipe row with RecipeConsumption 40 and a
                    // product row with ProductConsumption 25 under the same key give one row with
                    // 40 and 25.
                    row.RecipeConsumption = group.Sum((r => r.RecipeConsumption));
                    row.RecipeMaterialWeight = group.Sum((r => r.RecipeMaterialWeight));
                    row.RecipeMaterialPercentage = group.Sum((r => r.RecipeMaterialPercentage));
                    row.RecipeConsumptionPercentage = group.Sum((r => r.RecipeConsumptionPercentage));

                    row.ProductConsumption = group.Sum((r => r.ProductConsumption));
                    row.ProductMaterialWeight = group.Sum((r => r.ProductMaterialWeight));
                    row.ProductMaterialPercentage = group.Sum((r => r.ProductMaterialPercentage));
                    row.ProductConsumptionPercentage = group.Sum((r => r.ProductConsumptionPercentage));

                    return row;
                }).ToList();
        }
    }
}
