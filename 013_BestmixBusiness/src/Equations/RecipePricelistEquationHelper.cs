using System.Threading.Tasks;
using System.Collections.Generic;
using System.Linq;
using Bestmix.Business.SharedFunctionExecutors;
using Bestmix.Domain.Dtos;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainTypes;
using Norrorel.Framework.Helpers;
using Norrorel.Framework.SharedFunctions;
using Jaldatia.EquationKeywordParser.Interfaces;
using Jaldatia.EquationKeywordParser.KeywordParser;

namespace Bestmix.Business.Equations
{
    /// <summary>
    /// Helper class to work with RecipePricelists in equations.
    /// </summary>
    public sealed class RecipePricelistEquationHelper
    {
        private ISharedBusinessServices _businessServices;
        private Formula _formula;
        private List<int> _recipePricelistIds;

        /// <summary>
        /// Initializes a new instance of the <see cref="RecipePricelistEquationHelper"/> class.
        /// Creates a new instance of the <see cref="RecipePricelistEquationHelper"/> class.
        /// </summary>
        /// <param name="businessServices">Business services.</param>
        /// <param name="formula">Formula.</param>
        /// <param name="recipePricelistIds">Pricelist date point ids.</param>
        public RecipePricelistEquationHelper(ISharedBusinessServices businessServices, Formula formula, List<int> recipePricelistIds)
        {
            // The id list is kept by reference, so later changes the caller makes to that list
            // change which pricelists the fetcher reads.
            _businessServices = businessServices;
            _formula = formula;
            _recipePricelistIds = recipePricelistIds;
        }

        /// <summary>
        /// RecipePriceValuesFetcher.
        /// </summary>
        /// <returns>RecipePriceCalculationCollection.</returns>
        public RecipePriceCalculationCollection RecipePriceValuesFetcher()
        {
            RecipePriceCalculationCollection recipePriceValues = null;
            // The cache call is asynchronous, but RunSync blocks until it finishes, so
            // recipePriceValues is set before it is returned.
            AsyncHelpers.RunSync(async () =>
            {
                // A recipe is looked up by its active product master, and any other formula by its
                // own product master.
                var recipe = _formula as Recipe;
                // If the active product master id is null, the where clause matches no price
                // values and the collection comes back empty.
                var globalEditFormulaId = recipe != null ? recipe.ActiveProductProductMasterId : (int?)_formula.ProductMasterId;

#pragma warning disable AsyncFixer03 // Fire-and-forget async code may crash the process
                var selectedComponentValues = from x in await _businessServices.DomainObjectCache.Cache<RecipePricelist>(_recipePricelistIds)
                                              from y in x.ProductMasterPriceValues
                                              where y.ProductMasterId == globalEditFormulaId
                                              select new RecipePriceCalculationValue
                                              {
                                                  // One result is produced per matching price value,
                                                  // so a pricelist with several entries for the same
                                                  // product master gives several rows.
                                                  RecipePricelistId = x.Id,
                                                  PricelistPrice = y.Value
                                              };
#pragma warning restore AsyncFixer03 // Fire-and-forget async code may crash the process

                recipePriceValues = new RecipePriceCalculationCollection(selectedComponentValues);
            });

            return recipePriceValues;
        }

        /// <summary>
        /// Gets recipe pricelist ids in parsed any kind of equation.
        /// E.g. if recipe X uses recipe pricelist ids 2 and 4, and if recipe Y is using recipe X
        /// then RecipePricelistId in recipe Y also have to be recalculated.
        /// </summary>
        /// <param name="equation">Equation.</param>
        /// <param name="businessServices">Business services.</param>
        /// <returns>IEnumerable int.</returns>
        public async Task<IEnumerable<int>> GetRecipePricelistIdsUsedInEquation(Equation equation, ISharedBusinessServices businessServices)
        {
            var helper = new EquationHelper(businessServices);

            // A single parser, built for the equation's own domain type, is reused for every
            // nested equation in the recursion.
            var parser = new KeywordParser(equation.ForDomainType.Name);

            var equationText = equation.EquationScript.EquationScriptText;
            var usedEntities = new List<UsedEntity>();

            // The mapping only resolves codes for pricelists and equations, the two kinds this
            // lookup needs.
            var domainTypeNames = new List<string>() { BestmixDomainType.RecipePricelist.Name, BestmixDomainType.Equation.Name };
            var idCodeMapping = new EquationIdCodeMapping(businessServices, domainTypeNames);
            await RetrieveAllUsedEntitiesRecursive(businessServices, usedEntities, parser, equationText, idCodeMapping);

            // The same pricelist can be reached through several nested equations, so Distinct
            // removes the repeated ids.
            return usedEntities.Where(x => x.DomainTypeName == BestmixDomainType.RecipePricelist.Name).Select(x => x.Id).Distinct();
        }

        /// <summary>
        /// Retrieves all used entities recursive.
        /// </summary>
        /// <param name="businessServices">Business services.</param>
        /// <param name="usedEntities">Used entities list.</param>
        /// <param name="parser">Parser.</param>
        /// <param name="equationText">EquationText.</param>
        /// <param name="idCodeMapping">idCodeMapping.</param>
        public static async Task RetrieveAllUsedEntitiesRecursive(ISharedBusinessServices businessServices, List<UsedEntity> usedEntities, KeywordParser parser, string equationText, IIdCodeMapping idCodeMapping)
        {
            // Comment and line-break positions are taken from the current text first, because the
            // parser is shared and still holds positions from the previous text.
            parser.GetCommentPositions(equationText);
            parser.GetLinebreakIndexPositions(equationText);
            var usedEntitiesList = (await parser.GetUsedEntitiesFromEquationWithCodes(equationText, idCodeMapping))
                .Select(x => new UsedEntity() { DomainTypeName = x.Item1, Id = x.Item2 }).ToList();

            // Entities are collected before the recursion, so the results from outer equations
            // come before those of the equations they use.
            usedEntities.AddRange(usedEntitiesList);

            var equationUsedEntities = usedEntitiesList.Where(x => x.DomainTypeName == BestmixDomainType.Equation.Name);
            // Nothing guards against an equation that refers back to itself, directly or through
            // others, so such a cycle never ends.
            foreach (var equationEntity in equationUsedEntities)
            {
                var equation = await businessServices.DomainObjectCache.Cache<Equation>(equationEntity.Id);
                var equationScriptText = equation.EquationScript.EquationScriptText;

                await RetrieveAllUsedEntitiesRecursive(businessServices, usedEntities, parser, equationScriptText, idCodeMapping);
            }
        }
    }
}
