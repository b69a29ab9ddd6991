/*
 * Pushes a formula's ingredient pricelist down to its included sub-formulas, with one of three
 * strategies picked by the kind of formula. SetIngredientPricelistOfMain is the entry point and
 * works on the formula given to the constructor. A post-processed Product sets pricelist ids and
 * overrides by customer. A concentrate-formulated Ration splits its sub-formulas into those
 * reachable from the concentrate recipe and the rest. Any other formula puts one override on every
 * sub-formula. All changes are made in place on the sub-formula objects.
 */
using System.Collections.Generic;
using System.Linq;
using Norrorel.Framework.ApiInterfaces;
using Norrorel.Framework.SharedFunctions;
using Bestmix.Business.SharedFunctionExecutors;
using Bestmix.Domain.DomainObjects.Formulas;
using Norrorel.Framework.Extensions;

namespace Bestmix.Business.Helpers.Formulas
{
    public class FormulaPricelistOfMainHelper
    {
        private readonly IBestmixSharedBusinessServices _services;        
        private Domain.DomainObjects.Formulas.Formula _formula;

        public FormulaPricelistOfMainHelper(IBestmixSharedBusinessServices services, Domain.DomainObjects.Formulas.Formula formula)
        {
            _services = services;
            _formula = formula;
        }        

        public void SetIngredientPricelistOfMain()
        {
            // The Product check comes first, so a post-processed Product takes this branch even
            // when FormulateAsConcentrate is set.
            if (_formula is Product product && product.IsPostProcessed)
            {
                SetIngredientPricelistOfMainForNewProduct(product);
            }
            else if (_formula.FormulateAsConcentrate)
            {
                SetIngredientPricelistOfMainForConcentratedFormula();
            }
            else
            {
                SetIngredientpricelistOfMainForNotConcentratedFormula();
            }
        }

        private void SetIngredientPricelistOfMainForNewProduct(Product product)
        {
            // A nonzero override becomes the product's own FormulaIngredientPricelistId and is
            // then cleared, while an override of 0 is left unchanged.
            if (product.IngredientPricelistIdOverride.HasValue && product.IngredientPricelistIdOverride != 0)
            {                
                product.FormulaIngredientPricelistId = product.IngredientPricelistIdOverride;
                product.IngredientPricelistIdOverride = null;
            }
            // The value -1 marks that there is no customer to match. It stays -1 when
            // IngredientPricelistId is null, and also when the looked-up pricelist's CustomerId is
            // -1.
            int customerSpecificIngredientPricelistId = -1;
            if (product.IngredientPricelistId.HasValue)
            {
                customerSpecificIngredientPricelistId = ((Norrorel.Framework.ApiInterfaces.IListObjectRetriever)((Norrorel.Framework.SharedFunctions.ISharedBusinessServices)_services).ListObjectCache).Get<Domain.ListObjects.ListIngredientPricelist>(product.IngredientPricelistId.Value).CustomerId;
            }

            if (customerSpecificIngredientPricelistId != -1)
            {
                // Sub-formulas of the pricelist's customer take it as their own pricelist.
                // Sub-formulas with CustomerId -1 only get it as an override. Sub-formulas of
                // other customers are not touched.
                product.IncludedSubFormulas.Where(x => x.CustomerId == customerSpecificIngredientPricelistId).ForEach(x =>
                {
                    x.FormulaIngredientPricelistId = product.IngredientPricelistId;
                    x.IngredientPricelistIdOverride = null;
                });

                product.IncludedSubFormulas.Where(x => x.CustomerId == -1).ForEach(x =>
                {
                    x.IngredientPricelistIdOverride = product.IngredientPricelistId;
                });
            }
            else
            {
                product.IncludedSubFormulas.ForEach(x =>
                {
                    x.FormulaIngredientPricelistId = product.IngredientPricelistId;
                    x.IngredientPricelistIdOverride = null;
                });
            }
        }

        private void SetIngredientpricelistOfMainForNotConcentratedFormula()
        {
            // When the formula has no pricelist, GetValueOrDefault writes 0 as the override.
            _formula.IncludedSubFormulas.ForEach(x => x.IngredientPricelistIdOverride = _formula.IngredientPricelistId.GetValueOrDefault());
        }

        private void SetIngredientPricelistOfMainForConcentratedFormula()
        {
            // The formula must be a Ration with at least one concentrate sub-formula, since First
            // throws when there is none.
            var ration = _formula as Ration;
            var concentrateRecipe = ration.IncludedSubFormulas.First(x => x.IsConcentrate);

            var allSubformulasOfConcentrateRecipe = new HashSet<RecipeBase>();

            // Recursively gathers the included sub-formulas that the given formula references
            // through recipe-base composition items or material constraints, matched by typed id.
            void addSubFormuals(RecipeBase formula, HashSet<RecipeBase> allSubformulasOfConcentrateRecipe)
            {
                var materialIDsOfFormula = formula.Composition.Where(x => x.IsRecipeBase).Select(x => x.MaterialTypedId)
                 .Union(formula.MaterialConstraints.Where(x => x.IsRecipeBase).Select(x => x.MaterialTypedId));

                var formulasOfIDs = ration.IncludedSubFormulas.Join(materialIDsOfFormula, x => x.GetTypedId(), y => y, (x, _) => x).ToHashSet();

                //Clone object get another id and can be therefore acceesible. "Orginal" has still the old id (CloneFromId)
                var clones = ration.IncludedSubFormulas.Join(formulasOfIDs, x => (x.GetType().Name, x.CloneFromId), y => (y.GetType().Name, y.Id), (x, _) => x).ToHashSet();
                // For example, if sub-formula 5 has a clone of the same type name with CloneFromId
                // 5, the original 5 is dropped and the clone is kept, so the walk continues
                // through the clone.
                formulasOfIDs.RemoveWhere(x => clones.Select(y => y.CloneFromId).Contains(x.Id));

                formulasOfIDs.AddRange(clones);
                allSubformulasOfConcentrateRecipe.AddRange(formulasOfIDs);

                foreach (var subFormuaForChildren in formulasOfIDs)
                {
                    addSubFormuals(subFormuaForChildren, allSubformulasOfConcentrateRecipe);
                }
            }

            addSubFormuals(concentrateRecipe, allSubformulasOfConcentrateRecipe);

            // Sub-formulas reachable from the concentrate take the concentrate pricelist, falling
            // back to the main pricelist or 0.
            ration.IncludedSubFormulas.Join(allSubformulasOfConcentrateRecipe, x => x.GetTypedId(), y => y.GetTypedId(), (x, _) => x)
                .ForEach(x => x.IngredientPricelistIdOverride = ration.ConcentrateIngredientPricelistId ?? ration.IngredientPricelistId.GetValueOrDefault());

            // The remaining sub-formulas take the main pricelist. The concentrate recipe itself is
            // excluded by Id.
            ration.IncludedSubFormulas.Except(allSubformulasOfConcentrateRecipe).Where(x => x.Id != concentrateRecipe.Id)
                .ForEach(x => x.IngredientPricelistIdOverride = ration.IngredientPricelistId.GetValueOrDefault());
        }
    }
}
