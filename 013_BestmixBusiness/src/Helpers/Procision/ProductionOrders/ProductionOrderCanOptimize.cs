/*
 * Presents a production order, together with its product, as an ICanOptimize so the optimizer can
 * work on it. The constructor reads the order once to fill the typed id, the composition and the
 * material constraint collections. Most members either pass through to ProductionOrder or Product
 * or return fixed values. GetSelfOrInclude and GetSelfOrSubFormula find this object or one of its
 * Includes by typed id. After an optimization, SyncCompositionAfterOptimize writes the composition
 * back into the order's lot and include compositions.
 */
namespace Bestmix.Business.Helpers.Procision.ProductionOrders
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Norrorel.Framework.Core;
    using Norrorel.Framework.DomainObjects;
    using Bestmix.Business.Helpers.Procision.Lots;
    using Bestmix.Domain.NorrorelEnums;
    using Bestmix.Domain.Blobs;
    using Bestmix.Domain.Blobs.Labels;
    using Bestmix.Domain.Blobs.Swing.Constraints;
    using Bestmix.Domain.DomainObjectInterfaces;
    using Bestmix.Domain.DomainObjects.Formulas;
    using Bestmix.Domain.DomainObjects.Procision;
    using Bestmix.Domain.DomainTypes;
    using Newtonsoft.Json;

    public partial class ProductionOrderCanOptimize : ICanOptimize
    {
        public ProductionOrderCanOptimize(ProductionOrder productionOrder, Product product, int ingredientPricelistId, BestmixFormulaOptimizationType optimizationType, double? allowedDeviation, string leadingWeightName = null)
        {
            this.ProductionOrder = productionOrder;
            this.Product = product;
            // TypedId is read once here, so GetTypedId and GetSelfOrInclude compare against this
            // stored value and do not ask the order again.
            this.TypedId = this.ProductionOrder.GetTypedId();
            this.IngredientPricelistId = ingredientPricelistId;
            this.OptimizationType = optimizationType;
            this.AllowedDeviation = allowedDeviation;
            this.Includes = new List<ICanOptimize>();
            this.Composition = new CompositionValueCollection(productionOrder.ProductionOrderComposition);
            // Lot constraints are joined with the order's material constraints, including added
            // ones, but the IsProductionOrder filter applies only to that second sequence.
            this.MaterialConstraints = new MaterialConstraintCollection(
                productionOrder.ProductionOrderLotConstraints.Concat(productionOrder.ProductionOrderMaterialConstraintsWithAddedMaterialConstraints().Where(x => x.IsProductionOrder))
            );
            // The main, internal and external constraint collections start empty, and the lot
            // parts per storage bin id start as an empty dictionary.
            this.MainMaterialConstraints = new MainMaterialConstraintCollection();
            this.InternalMaterialConstraints = new InternalMaterialConstraintCollection();
            this.ExternalMaterialConstraints = new ExternalMaterialConstraintCollection();
            this.DeclarationConstraintSets = null;
            this.LotPartsPerStorageBinId = new Dictionary<int, IEnumerable<UnloadingHelper.LotPart>>();
            this.CloneFromId = 0;
        }

        /// <summary>
        /// Weet niet waarom er een sync nodig is, maar anders worden de huidige waarden niet gebruikt.
        /// </summary>
        public void SyncCompositionAfterOptimize()
        {
            // An entry is added only when the target collection has no entry with the same
            // DomainKey, so repeated syncs do not duplicate entries. For example, if lot key A is
            // already present and include key B is not, only B is added.
            foreach (var c in this.Composition)
            {
                if (c.MaterialTypeName == BestmixDomainType.Lot.Name)
                {
                    if (this.ProductionOrder.ProductionOrderLotComposition.GetByDomainKey(c.DomainKey) == null)
                    {
                        this.ProductionOrder.ProductionOrderLotComposition.Add(c);
                    }
                }
                else if (c.MaterialTypeName == BestmixDomainType.ProductionOrder.Name)
                {
                    if (this.ProductionOrder.ProductionOrderIncludeComposition.GetByDomainKey(c.DomainKey) == null)
                    {
                        this.ProductionOrder.ProductionOrderIncludeComposition.Add(c);
                    }
                }
                else
                {
                    // Any other material type stops the loop with an exception, and entries
                    // handled before it stay added.
                    throw new NotImplementedException($"BestmixDomainType {c.MaterialTypeName}");
                }
            }
        }

        /// <summary>
        /// These fixed answers tell the optimizer to work on the total, with a free, percentual and
        /// absolute composition that is never a concentrate.
        /// </summary>
        public bool FormulateAsConcentrate => false;

        public BestmixFormulaOptimizationOn OptimizationOn => BestmixFormulaOptimizationOn.OptimizationOnTotal;

        public bool HasFixedComposition => false;

        public bool IsConcentrate => false;

        public bool IsPercentual => true;

        public bool HasAbsoluteComposition => true;

        /// <summary>
        /// The evaporation settings come from the product, not the order.
        /// </summary>
        public string EvaporationMethodName => this.Product.EvaporationMethodName;

        public double EvaporationFactor => this.Product.EvaporationFactor;

        public double OptimizationEvaporationFactor => this.Product.OptimizationEvaporationFactor;

        public double? EvaporationTill => this.Product.EvaporationTill;

        public bool HasEvaporationTill => this.Product.HasEvaporationTill;

        public bool HasValidReferenceNutrientAndValue
        {
            get
            {
                // Both parts must be set. For example, reference nutrient id 5 with no value gives
                // false.
                if (this.ProductionOrder.ReferenceNutrientId.HasValue)
                {
                    return this.ProductionOrder.ReferenceNutrientValue.HasValue;
                }

                return false;
            }
        }

        public string CompositionStateIncName => BestmixFormulaCompositionState.Free.Name;

        public bool BlockedRecipe => false;

        [JsonIgnore]
        public Dictionary<int, double> AmountsByContractId => null;

        /// <summary>
        /// Only the order's nutrient constraints are supplied; the basis and concentrate variants
        /// are null.
        /// </summary>
        public NutrientConstraintCollection NutrientConstraints => this.ProductionOrder.ProductionOrderNutrientConstraints;

        public NutrientConstraintCollection BasisNutrientConstraints => null;

        public NutrientConstraintCollection ConcentrateNutrientConstraints => null;

        public ConcentrateRatioConstraintCollection ConcentrateRatioConstraints => null;

        /// <summary>
        /// Without multilevel, each read returns a new empty collection, so anything added to it is
        /// not kept.
        /// </summary>
        public ConsolidatedMaterialConstraintCollection ConsolidatedMaterialConstraints => !this.ProductionOrder.AllowMultilevel ? new ConsolidatedMaterialConstraintCollection() : this.ProductionOrder.ProductionOrderConsolidatedMaterialConstraints;

        public GeneralConstraintCollection GeneralConstraints => null;

        public SwingConstraints SwingConstraints => null;

        public bool SwingUseConstraints => false;

        public MaterialInfoCollection MaterialInfos => this.Product.MaterialInfos;

        public AnalysisValueCollection Analysis => this.Product.Analysis;

        public int CustomerId => -1;

        public double? VisualAddedCost => this.Product.VisualAddedCost;

        public double? VisualProductionCost => this.Product.VisualProductionCost;

        public double? VisualMargin => this.Product.VisualMargin;

        public double? VisualOverlayPrice => null;

        public int? ReferenceNutrientId => this.ProductionOrder.ReferenceNutrientId;

        public double? ReferenceNutrientValue => this.ProductionOrder.ReferenceNutrientValue;

        public double? BatchWeight => this.ProductionOrder.BatchWeight;

        public double? BatchWeightOverride => null;

        /// <summary>
        /// The setter writes through to the order, so DatabaseId reflects the new id. The stored
        /// TypedId does not change.
        /// </summary>
        public int Id
        {
            get => this.ProductionOrder.Id;
            set => this.ProductionOrder.Id = value;
        }

        public int SiteId => 0;

        public ICanOptimize GetSelfOrInclude(NorrorelTypedId norrorelTypedId)
        {
            // A non-matching id gives the first include with that typed id, or null. Includes is
            // empty after construction, so the result is null until includes are added.
            if (norrorelTypedId != this.TypedId)
            {
                return this.Includes.FirstOrDefault(x => x.GetTypedId() == norrorelTypedId);
            }

            return this;
        }

        public NorrorelTypedId GetTypedId()
        {
            return this.TypedId;
        }

        public bool IsMain(ICanOptimize entity)
        {
            // The comparison uses references, so only this exact instance counts as main.
            return entity == this;
        }

        public bool Premix => false;

        public int ProductMasterId => 0;

        public SensitivityData SensitivityData { get => null; set => throw new NotImplementedException(); }

        public bool HasHistoricalPrice => false;

        [JsonIgnore]
        public string UseAnalysisOptionName { get => BestmixProductMasterUseOption.Recalculated.Name; set => throw new NotImplementedException(); }

        [JsonIgnore]
        public bool AllowManualAnalysis => false;

        public IBackup CreateBackup()
        {
            throw new NotImplementedException();
        }

        public List<ListIngredientsSettingValue> ListIngredientsSettingValuesForOptimization()
        {
            var blob = this.ProductionOrder.ProductionOrderListIngredientsSettings;
            // Without a settings blob the result is null.
            if (blob == null)
            {
                return null;
            }

            // A setting is kept when at least one entry in its collection is used for optimization
            // and has a detail row with a constraint. If none qualify, the list is empty.
            var settingsNeedingOptimization = blob?
                .Where(x => x.Collection.Any(c => c.Settings.UseForOptimization && c.Details.DetailRows.Any(a => a.HasConstraint())));

            if (settingsNeedingOptimization == null)
            {
                return null;
            }

            return settingsNeedingOptimization.ToList();
        }

        /// <summary>
        /// Accessed through IDeclarationFormula, this returns all of the order's material
        /// constraints, including added ones, without the IsProductionOrder filter and without lot
        /// constraints. Each read builds a new collection.
        /// </summary>
        MaterialConstraintCollection IDeclarationFormula.MaterialConstraints => new MaterialConstraintCollection(this.ProductionOrder.ProductionOrderMaterialConstraintsWithAddedMaterialConstraints());

        public RecipeDeclarationSettings RecipeDeclarationSettings => this.ProductionOrder.ProductionOrderRecipeDeclarationSettings;

        public int DatabaseId => this.ProductionOrder.Id;

        public bool IsProduct => false;

        public IDeclarationFormula GetSelfOrSubFormula(NorrorelTypedId formulaTypedId)
        {
            // The cast yields null when no match is found or when the match is not an
            // IDeclarationFormula.
            return this.GetSelfOrInclude(formulaTypedId) as IDeclarationFormula;
        }

        public Dictionary<string, int> ProductIdByIngredientSiteKey => throw new NotImplementedException();

        /// <summary>
        /// This returns false rather than null, so callers always receive a definite answer.
        /// </summary>
        public bool? IgnoreIngredientRehydrationFactor => false;
    }
}
