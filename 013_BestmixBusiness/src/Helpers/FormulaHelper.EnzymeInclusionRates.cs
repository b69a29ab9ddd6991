/*
 * Sets site-availability flags on material constraints and applies enzyme inclusion rates to the
 * recipe-base constraints of a formula. SetEnzymeInclusionRates first collapses the stored rates
 * to one per enzyme model and loads the formula cache. It then attaches cached ingredients to the
 * enzyme models and chooses a model for each recipe-base constraint. SetEnzymesInclusionRates
 * scales that model by the inclusion rate and, for constraints flagged as
 * enzyme-on-inclusion-rate, pins an Amount constraint to a fixed value. For a sub formula that
 * Amount constraint lives on the main formula.
 */
using Norrorel.Framework.Cloning;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Extensions;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainObjects.Ingredients;
using Bestmix.Domain.Dtos.Formulas;
using Bestmix.Domain.Exceptions;
using Bestmix.Business.Helpers.Formulas;
using Bestmix.Domain;
using Bestmix.Domain.ListObjects.Formulas;

namespace Bestmix.Business.Helpers
{
    //Made into non-static, so it can be (mocked) injected in tests
    //And to allow more than one calculation at the same time.
    //FormulaHelper has no own context, but works with db-tables, so will benefit from FormulaHelper being per user (had to do for nested use in enzyme calcuation)
    public sealed partial class FormulaHelper
    {
        public async Task CalculateProduction(Formula mainFormula, Formula formula,
            IEnumerable<MaterialConstraint> materialConstraints, bool availabilityEnabled, bool generalSubRecipesUnavailable)
        {
            // One helper serves the whole loop, so every IsAvailable lookup shares the same main
            // formula and formula.
            var helper = new FormulaCalculateProductionPropertiesHelper(_businessServices, mainFormula, formula);
            foreach (var materialConstraint in materialConstraints)
            {
                materialConstraint.AvailabilityEnabled = availabilityEnabled;

                if (generalSubRecipesUnavailable)
                {
                    // Only written when the flag is set, so otherwise the previous value stays;
                    // true for a Recipe or ListRecipe without a customer.
                    materialConstraint.UnavailableBecauseGeneralSubRecipeInCustomerRecipe =
                        materialConstraint.Material is Recipe { HasCustomer: false}
                        or ListRecipe { HasCustomer: false };
                }

                // For a saved product (Id above zero), the stored per-material info wins, keyed by
                // typed id plus concentrate flag; the helper is asked only when that info is
                // missing or its IsAvailable is null.
                if (mainFormula is Product && formula.Id > 0)
                {
                    var info = formula.FormulaMaterialInfos.GetByDomainKey(new MaterialInfo(materialConstraint.MaterialTypedId, materialConstraint.IsConcentrate).DomainKey);
                    materialConstraint.AvailableForSite = info?.IsAvailable 
                            ?? await helper.IsAvailable(materialConstraint.MaterialTypeName, materialConstraint.Id);
                }
                else if (materialConstraint.IsRecipeBase && formula == mainFormula && materialConstraint.IsConcentrate)
                    materialConstraint.AvailableForSite = true;
                else
                    materialConstraint.AvailableForSite = await helper.IsAvailable(materialConstraint.MaterialTypeName, materialConstraint.Id);
            }
        }

        public async Task SetEnzymeInclusionRates(Formula mainFormula, Formula formula, int animalTypeId, double? inclusionRate,
            Func<Task<FormulaCache>> getFormulaCache, Func<Task<List<IngredientAnalysisValues>>> getAnalyses, bool correctEnzymeInclusion = true)
        {
            // Calculated constraints take precedence over the initial ones when present.
            var materialConstraints = formula.CalcMaterialConstraints ?? formula.InitialMaterialConstraints;

            var isMainFormula = mainFormula == formula;

            // Rates live on the formula if it implements the interface, otherwise on the main
            // formula; that cast throws InvalidCastException when neither does.
            var entity = (formula as IHasEnzymeInclusionRate) ?? (IHasEnzymeInclusionRate)mainFormula;

            entity.EnzymeInclusionRates ??= [];
            
            // Keeps one rate per EnzymeUseEnzymeModelId, the one with the highest Id; rates with
            // Ids 3 and 7 for the same model leave only 7.
            entity.EnzymeInclusionRates = entity.EnzymeInclusionRates.GroupBy(x => x.EnzymeUseEnzymeModelId)
                .Select(x => x.OrderByDescending(g => g.Id).First()).ToList();

            var cache = await getFormulaCache();
            // Union drops repeated models, so a model found in both the cache and the stored rates
            // is handled once.
            var allEnzymeModelsUnfiltered = cache.EnzymaticProductMatabolisableEnergies.Select(x => x.EnzymeModel ?? x.EnzymeModel)
                .Union(entity.EnzymeInclusionRates.Select(x => x.EnzymeModel));
            
            // Ingredients must be attached here because the selection below filters on each
            // model's Ingredient.
            foreach (var enzymeModel in allEnzymeModelsUnfiltered)
            {
                enzymeModel.Ingredient = cache.Ingredients.GetById(enzymeModel.Id);
            }
            // Fallback model, used for any constraint whose own selection yields null.
            var enzymeModelForIngredientRaise = GetEnzymeModelForIngredientRaise(allEnzymeModelsUnfiltered, formula.GetTypedId());
            
            // Pairs each recipe-base constraint that does not point at this formula with a model
            // chosen from its own ConcentrateOrEnzymeModel. For a sub formula it adds the single
            // self-referencing constraint, paired with a new model holding clones of the formula's
            // rates; Single throws unless exactly one exists. For the main formula that extra pair
            // has a null constraint and the Where removes it.
            foreach (var materialConstraintTuple in materialConstraints.Where(x => x.IsRecipeBase &&
                (formula.GetTypedId().DomainTypeName != x.MaterialTypeName ||
                x.Id != ((DomainObject)formula).Id)).Select(x => (MaterialConstraint: x, EnzymeModel: GetEnzymeModelForIngredientRaise(x.ConcentrateOrEnzymeModel, x.GetTypedId())))
                .Concat((IEnumerable<(MaterialConstraint MaterialConstraint, EnzymeModel? EnzymeModel)>) [new (isMainFormula ? null : materialConstraints.Single(x => x.IsRecipeBase &&
                    formula.GetTypedId().DomainTypeName == x.MaterialTypeName &&
                    x.Id == ((DomainObject)formula).Id), new EnzymeModel(null)
                    {
                        EnzymeInclusionRates = formula.EnzymeInclusionRates?.Select(y => y.Clone()).ToList()
                    })]).Where(t => t.MaterialConstraint != null))
            {
                // Concentrates receive no inclusion rate, so their model amounts are not scaled.
                await SetEnzymesInclusionRates(mainFormula, formula, animalTypeId, materialConstraintTuple.MaterialConstraint.IsConcentrate ? null : inclusionRate,
                    materialConstraintTuple.MaterialConstraint, materialConstraintTuple.EnzymeModel ?? enzymeModelForIngredientRaise,
                    getFormulaCache, getAnalyses, entity.EnzymeInclusionRates, correctEnzymeInclusion, isMainFormula);
            }
        }

        private async Task SetEnzymesInclusionRates(Formula mainFormula, Formula formula,
            int animalTypeId, double? inclusionRate, MaterialConstraint materialConstraint, EnzymeModel enzymeModelForIngredientRaise,
            Func<Task<FormulaCache>> getFormulaCache, Func<Task<List<IngredientAnalysisValues>>> getAnalyses,
            List<EnzymeInclusionRate> enzymeInclusionRates, bool correctEnzymeInclusion, bool isMainFormula
            )
        {
            var enzymeModel = enzymeModelForIngredientRaise;

            // Scaling is skipped for a missing rate, for 0, which would divide by zero, and for 1,
            // which changes nothing; amount 0.2 with rate 0.5 becomes 0.4. Cloning first leaves
            // the shared fallback model untouched for other constraints.
            if (enzymeModel != null && inclusionRate.HasValue && inclusionRate != 0 && inclusionRate != 1)
            {
                enzymeModel = enzymeModel.Clone();

                enzymeModel.EnzymeInclusionRates.ForEach(y => y.Amount /= inclusionRate);
            }

            materialConstraint.EnzymeModel = enzymeModel;

            // Runs after the constraint's EnzymeModel has been replaced.
            SetMaterialConstraintOnAmount(mainFormula, formula, materialConstraint);

            if (materialConstraint.IsEnzymeOnInclusionRate)
            {
                IHasMaterialConstraint materialConstraintOnAmount;

                // The main formula's own constraint is fixed directly.
                if (isMainFormula)
                {
                    materialConstraintOnAmount = materialConstraint;
                }
                else
                {
                    // Sub-formula constraints are mirrored on the main formula under a key of
                    // material type, id, concentrate flag and the sub formula's type name and id.
                    var mainMaterialConstraint = new MainMaterialConstraint(materialConstraint.MaterialTypeName,
                        materialConstraint.Id, materialConstraint.IsConcentrate,
                        ((DomainObject)formula).GetTypedId().DomainTypeName, ((DomainObject)formula).Id);

                    materialConstraintOnAmount = mainFormula.MainMaterialConstraints.GetByDomainKey(mainMaterialConstraint.DomainKey);

                    if (materialConstraintOnAmount == null)
                    {
                        // Added on first use, so later runs find it by DomainKey instead of
                        // duplicating it.
                        mainFormula.MainMaterialConstraints.Add(mainMaterialConstraint);
                        materialConstraintOnAmount = mainMaterialConstraint;
                    }
                }

                materialConstraintOnAmount.ConstraintTypeName = BestmixFormulaMaterialConstraintType.Amount.Name;

                if (correctEnzymeInclusion)
                {
                    // Minimum and Maximum get the same step value, turning the constraint into a
                    // fixed amount; a missing Maximum is passed as Double.MinValue.
                    materialConstraintOnAmount.Minimum = materialConstraintOnAmount.Maximum =
                        NearestEnzymeInclusionStep(materialConstraint,
                            materialConstraintOnAmount.Maximum ?? Double.MinValue);

                    // Root bounds are fixed the same way, starting from RootMaximum.
                    materialConstraintOnAmount.RootMinimum = materialConstraintOnAmount.RootMaximum =
                        NearestEnzymeInclusionStep(materialConstraint,
                            materialConstraintOnAmount.RootMaximum ?? Double.MinValue);
                }
                
                // Limits are cleared so only the fixed amount applies.
                materialConstraintOnAmount.LowerLimit = materialConstraintOnAmount.UpperLimit = null;
            }
        }

        /// <summary>
        /// Starts one check per ingredient concurrently; Task.WhenAll returns the results in input
        /// order.
        /// </summary>
        private Task<(int EnzymeId, bool IsEnzyme)[]> IsEnzyme(IEnumerable<Ingredient> enzymes, int animalTypeId)
        {
            return Task.WhenAll(enzymes.Select(enz => IsEnzyme(enz, animalTypeId, true)));
        }

        /// <summary>
        /// Keeps models whose ingredient passes the enzyme lookup, then takes the one whose Id
        /// equals typedId.Id and which has EnzymeUseIngredientId; SingleOrDefault yields null for
        /// no match and throws for several.
        /// </summary>
        private EnzymeModel? GetEnzymeModelForIngredientRaise(IEnumerable<EnzymeModel> enzymeModels, NorrorelTypedId typedId)
        {
            // Both lookups are created per call, so nothing is shared between calls.
            var isEnzymeById = new Dictionary<int, bool>();
            var isNotEnzymeById = new Dictionary<int, bool>();

            return enzymeModels.Where(e => GetIsEnzymeAndSetDictionaries(isEnzymeById)(e.Ingredient))
                .SingleOrDefault(x => typedId.Id == x.Id && x.EnzymeUseIngredientId.HasValue &&
                                      GetIsNotEnzymeAndSetDictionaries(isNotEnzymeById)(x.Ingredient));
        }

        private Func<Ingredient, bool> GetIsEnzymeAndSetDictionaries(Dictionary<int, bool> isEnzymeById)
        {
            return e => isEnzymeById.GetValueForKey(e.Id);
        }

        private Func<Ingredient, bool> GetIsNotEnzymeAndSetDictionaries(Dictionary<int, bool> isNotEnzymeById)
        {
            // The lookup is reached only when EnzymeUseIngredientId has a value.
            return x => x.EnzymeUseIngredientId.HasValue && isNotEnzymeById.GetValueForKey(x.Id);
        }
    }
}
