/*
 * Copies data prepared in a FormulaDataForClientResult onto a Formula. The formula adopts the
 * result's related data and template, and when no template is given it loads the type-specific
 * template from the domain object cache. It then copies prices and included sub-formulas and
 * merges per-material data into constraints and composition by DomainKey. Finally it rebuilds the
 * main material constraints and marks constraint changes dirty.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.SharedFunctions;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.Dtos.Formulas;
using Bestmix.Domain.Enums;

namespace Bestmix.Domain.Helpers
{
    public class SetFormulaRelatedDataHelper
    {
        /// <summary>
        /// Only the DomainObjectCache of these services is used in this class.
        /// </summary>
        ISharedBusinessServices _sharedBusinessServices;

        public SetFormulaRelatedDataHelper(ISharedBusinessServices sharedBusinessServices)
        {
            _sharedBusinessServices = sharedBusinessServices;
        }

        public async Task SetFormulaDataForClient(FormulaDataForClientResult formulaDataForClientResult, Formula formula, IFormulaRelatedTemplate formulaRelatedTemplate = null)
        {
            // The formula takes the result's FormulaRelatedData object itself, so the template
            // assignments below also land on that object inside the result.
            formula.FormulaRelatedData = formulaDataForClientResult.FormulaRelatedData;
            formula.FormulaRelatedData.FormulaRelatedTemplate = formulaRelatedTemplate;

            // With a template passed in, the recipe, ration and product-master template fields are
            // left as the adopted related data already holds them.
            if (formulaRelatedTemplate == null )
            {
                // A formula that is not a Recipe, Ration or Product throws here after
                // FormulaRelatedData was already replaced, and before any of the later fields are
                // copied.
                if (formula is Recipe)
                {
                    formula.FormulaRelatedData.RecipeTemplate = await _sharedBusinessServices.DomainObjectCache.Cache<RecipeTemplate>(formula.TemplateId, true);
                }
                else if (formula is Ration)
                {
                    formula.FormulaRelatedData.RationTemplate = await _sharedBusinessServices.DomainObjectCache.Cache<RationTemplate>(formula.TemplateId, true);
                }
                else if (formula is Product)
                {
                    formula.FormulaRelatedData.ProductMasterTemplate = await _sharedBusinessServices.DomainObjectCache.Cache<ProductMasterTemplate>(formula.TemplateId, true);
                }
                else
                {
                    throw new Exception("Unknow formula type");
                }
            }

            formula.Prices = formulaDataForClientResult.Prices;
            formula.IncludedSubRecipes = formulaDataForClientResult.IncludedSubRecipes;
            formula.IncludedSubProducts = formulaDataForClientResult.IncludedSubProducts;
            // Set IngredientOverlayDescription and EnzymeModel on constraints
            formula.MaterialConstraints.Join(formulaDataForClientResult.MaterialsData, x => x.DomainKey, x => x.DomainKey, (materialConstraint, materialData) => new { materialConstraint, materialData })
                .ForEach(x =>
                {
                    x.materialConstraint.IngredientOverlayDescription = x.materialData.IngredientOverlayDescription;
                    x.materialConstraint.EnzymeModel = x.materialData.EnzymeModel;
                    x.materialConstraint.EnzymeTypeName = x.materialData.EnzymeType?.Name;
                    x.materialConstraint.ConstraintTypeName = x.materialData.ConstraintTypeName;
                    x.materialConstraint.Minimum = x.materialData.Minimum;
                    x.materialConstraint.Maximum = x.materialData.Maximum;
                    x.materialConstraint.RootMinimum = x.materialData.RootMinimum;
                    x.materialConstraint.RootMaximum = x.materialData.RootMaximum;

                    // Limits are only ever cleared here, never copied from the material data, so
                    // without LimitsEmpty the constraint keeps its existing LowerLimit and
                    // UpperLimit.
                    if (x.materialData.LimitsEmpty)
                    {
                        x.materialConstraint.LowerLimit = x.materialConstraint.UpperLimit = null;
                    }
                });

            // Set Main material constraints
            formula.MainMaterialConstraints.Clear();

            // Unlike material constraints, main constraints take their LowerLimit and UpperLimit
            // directly from the data rows.
            formula.MainMaterialConstraints.AddRange(
                formulaDataForClientResult.MainMaterialsData.Select(x => new MainMaterialConstraint(x.MaterialTypeName, x.Id, x.IsConcentrate, x.FormulaTypeName, x.FormulaId) { ConstraintTypeName = x.ConstraintTypeName, Minimum = x.Minimum, Maximum = x.Maximum, LowerLimit = x.LowerLimit, UpperLimit = x.UpperLimit, RootMinimum = x.RootMinimum, RootMaximum = x.RootMaximum })
                );

            // Set Main material composition

            formula.Composition.Join(formulaDataForClientResult.MaterialsData, x => x.DomainKey, x => x.DomainKey, (compositionValue, materialRow) => new { compositionValue, materialRow })
                .ForEach(x =>
                {
                    // Composition values get only the overlay description, matched by the same
                    // DomainKey inner join as the constraints.
                    x.compositionValue.IngredientOverlayDescription = x.materialRow.IngredientOverlayDescription;
                });

            // Only recipes receive the pricelist override; other formula types keep their current
            // value.
            if (formula is Recipe)
            {
                formula.IngredientPricelistIdOverride = formulaDataForClientResult.IngredientPricelistIdOverride;
            }
            // The flag can only raise the dirty state here; a false value leaves any existing
            // change marking untouched.
            if (formulaDataForClientResult.MaterialConstraintChanged)
            {
                formula.ChangeManagement.FormulaChanges.MakeDirty(SingleFormulaChanges.MaterialConstraints);
            }
        }

        
    }
}
