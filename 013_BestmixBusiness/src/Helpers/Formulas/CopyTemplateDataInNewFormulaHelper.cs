/*
 * Fills a new or copied formula with settings from a formula template, so the formula starts from
 * the template's parameters, library values, equations and price lists.
 * CopyTemplateDataInNewFormula is the entry point. When no template is passed, GetTemplate reuses
 * the template held in the formula's related data, or loads it through the FormulaGetTemplate API
 * function and deserializes it as a recipe or ration template. The isCopyFormula flag picks one of
 * two branches: the full set of defaults for a new formula, or only the equation ids for a copy.
 * Several referenced ids are copied only when the security manager grants read permission on that
 * entity.
 */
using Norrorel.Framework.ApiInterfaces;
using Norrorel.Framework.Core;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Notifications.Interfaces;
using Norrorel.Framework.Security;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.SharedFunctions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Bestmix.Business.SharedFunctionExecutors;
using System.Security.Cryptography;
using Newtonsoft.Json;
using Norrorel.Framework.NorrorelEnums;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.NorrorelEnums;

namespace Bestmix.Business.Helpers.Formulas
{
    /// <summary>
    /// Holds no state of its own besides the shared services, so one instance can serve several
    /// formulas in turn.
    /// </summary>
    public class CopyTemplateDataInNewFormulaHelper
    {
        /// <summary>
        /// Gives access to the list and domain object caches, the security manager, API and shared
        /// function execution, and the working data set.
        /// </summary>
        private IBestmixSharedBusinessServices _services;

        public CopyTemplateDataInNewFormulaHelper(IBestmixSharedBusinessServices sharedBestmixBusinessServices)
        {
            _services = sharedBestmixBusinessServices;
        }

        /// <summary>
        /// With isCopyFormula true, composition state, batch weight, evaporation, animal type and
        /// price lists are left alone, and only the equation ids are taken from the template.
        /// Without a template argument, one is fetched before anything is copied.
        /// </summary>
        public async Task CopyTemplateDataInNewFormula(Bestmix.Domain.DomainObjects.Formulas.Formula formula, bool isCopyFormula, FormulaTemplate template = null)
        {
            if (template == null)
            {
                // Maak een kopie van het template om te voorkomen dat er verwijzingen ontstaan naar het template object
                template = await this.GetTemplate(formula, isCopyFormula);
            }

            // Haal alle parameter informatie en waarden op en maak daar de specifieke ParameterValueHelper bij aan
            await this._services.ListObjectCache.CacheListObjects<ListParameter>();
            // The list parameters are cached before this helper is built, and the helper is only
            // used after the template values are in place.
            var helper = await ParameterValueHelperFactory.Create(this._services);

            // The visual-value step then runs over every entry in formula.ParameterValues, both
            // the copied ones and any the formula already had.
            ParameterValueHelper.CopyTemplateParameterValuesIntoEntity(formula, template, isCopyFormula);
            // We moeten alle parameter values overlopen om visuele waarden * 100 aan te maken.. Deze kunnen niet in bovenstaande functie aangemaakt worden vanwege het per instance aanmaken van de helpers
            formula.ParameterValues.ForEach(helper.CalculateAndSetVisualValues);

            LibraryValueHelper.CopyTemplateLibraryValuesIntoNewEntity(formula, template);

            // Copied for every formula type and in both copy modes.
            formula.AutocorrectHighestAmount = template.AutocorrectHighestAmount;

            // Recipe settings, Premix included, are only taken when the formula is a Recipe and
            // the template is a RecipeTemplate; any other pairing skips this whole block.
            if (formula is Recipe entity)
            {
                if (template is RecipeTemplate recipeTemplate)
                {
                    formula.Premix = template.Premix;
                    entity.IgnoreIngredientRehydrationFactor = recipeTemplate.IgnoreIngredientRehydrationFactor;
                    entity.AllowUpdateAsSubDuringCopy = recipeTemplate.AllowUpdateAsSubDuringCopy;
                    // Gebruik templateStatus als Template Status bestaat
                    if (new ApplicationSettings(this._services.Context).UseRecipeStatuses && recipeTemplate.StatusId.HasValue && await this._services.SecurityManager.HasEntityPermission(recipeTemplate.StatusId.Value, BestmixDomainType.Status, EntityPermission.Read))
                    {
                        // When any of the three status conditions fails, an existing status is
                        // kept, and only a null status is replaced by -1.
                        entity.StatusId = recipeTemplate.StatusId.Value;
                    }
                    //anders leeg maken
                    else if (entity.StatusId == null)
                    {
                        entity.StatusId = -1;
                    }

                    // Reacts only to a change of the liquid flag. Example: the recipe is liquid
                    // and the template is not, so the flag becomes false and the volume-based data
                    // below is dropped. Turning the flag on removes nothing.
                    if (entity.LiquidRecipe != recipeTemplate.LiquidRecipe)
                    {
                        entity.LiquidRecipe = recipeTemplate.LiquidRecipe;
                        // Als het liquidrecipe niet meer aanstaat, dan mogen we de eventuele gevonden densities op het recept en de NutrientConstraints vsm m3 gebaseerd verwijderen
                        if (!entity.LiquidRecipe)
                        {
                            // ToList collects the matching constraints first, so the collection is
                            // not being enumerated while items are removed from it.
                            entity.NutrientConstraints.RemoveRange(entity.NutrientConstraints.Where(x => x.ConstraintTypeName == BestmixFormulaNutrientValueType.OnVolume.Name).ToList());
                            entity.VisualDensity = entity.Density = null;
                            entity.VisualDensityOnTop.VisualValue = entity.VisualDensityOnTop.Value = null;
                        }
                    }
                }
            }

            // Composition state comes from the template only for a new formula; a copy keeps its
            // own.
            if (template is IHasSetCompositionState hssc && !isCopyFormula)
            {
                formula.CompositionStateName = hssc.CompositionStateName;
                formula.CompositionStateIncName = hssc.CompositionStateIncName;
            }

            if (template is RationTemplate rt)
            {
                // Casting through object compiles for any formula, but it throws
                // InvalidCastException at runtime if a RationTemplate is paired with a formula
                // that is not a Ration.
                var ration = (Ration)(object)formula;
                ration.FormulateAsConcentrate = rt.FormulateRationsAsConcentrates;
                ration.OptimizationOnName = rt.OptimizationOnName;
                ration.ApplyFactor100ToCompositionTemplateSetting = rt.ApplyFactor100ToComposition;

                if (isCopyFormula)
                {
                    // The domain subtype is taken over only in copy mode.
                    ration.DomainSubTypeName = rt.DomainSubTypeName;
                }
            }

            // Als dit een ration entity is, dan alleen het voersheet kopiëren als de template ritationtemplate is.. We kunnen dan de parameter niet bepalen
            var entityHasFeedingSheet = formula as Ration;
            // Runs only for a Ration formula whose template implements IHasFeedingSheet. The
            // parameter is chosen only for a RationTemplate, but the visual values at the end are
            // recalculated in every case.
            if (entityHasFeedingSheet != null && template is IHasFeedingSheet)
            {

                if (template is RationTemplate rationTemplate)
                {
                    if (isCopyFormula)
                    {
                        // Er zit geen enkel veersheet in of het regime pakt firm aan
                        if (rationTemplate.ParameterSelectionFeedingSheet.All(p => p.ParameterId != entityHasFeedingSheet.FeedingSheetParameterId) || rationTemplate.FeedingSheetEquationId == null)
                        {
                            // The foreign key is cleared through a function call rather than a
                            // plain assignment, and the From, Till and Step range goes with it.
                            await this._services.ExecuteFunction(NorrorelApiFunction.SetForeignKey, formula, new FunctionArgument() { String = nameof(Ration.FeedingSheetParameterId), Int = null });
                            entityHasFeedingSheet.FeedingSheetFrom = null;
                            entityHasFeedingSheet.FeedingSheetTill = null;
                            entityHasFeedingSheet.FeedingSheetStep = null;
                        }
                    }
                    else
                    {
                        
                        // For a new ration, the first selection marked IsDefault becomes the
                        // feeding sheet parameter. If there is none, the key is set to null and
                        // the From, Till and Step values are left as they were.
                        var parameter = rationTemplate.ParameterSelectionFeedingSheet.FirstOrDefault(p => p.IsDefault);
                        await this._services.ExecuteSharedFunction<Formula>(SharedFunction.SetForeignKey, formula, new FunctionArgument() { String = nameof(Ration.FeedingSheetParameterId), Int = parameter?.ParameterId });

                        if (parameter != null)
                        {
                            entityHasFeedingSheet.FeedingSheetFrom = parameter.FeedingSheetFrom;
                            entityHasFeedingSheet.FeedingSheetTill = parameter.FeedingSheetTill;
                            entityHasFeedingSheet.FeedingSheetStep = parameter.FeedingSheetStep;
                        }
                    }
                }

                // Runs after the parameter and range are set, so the visual values match the final
                // feeding sheet.
                await (await HasFeedingSheetHelperFactory.Create(this._services)).SetFeedingSheetVisualValues(entityHasFeedingSheet);

            }

            // A new model animal group clears AnimalGroupCode, so a code picked under the previous
            // group does not stay with the new one.
            if (formula.ModelAnimalGroupName != template.ModelAnimalGroupName)
            {
                formula.AnimalGroupCode = null;
                formula.ModelAnimalGroupName = template.ModelAnimalGroupName;
            }

            if (!isCopyFormula)
            {
                formula.ReferenceNutrientValue = template.ReferenceNutrientValue;
                formula.OptimizeMinPricePerRefNutr = template.OptimizeMinPricePerRefNutr;
                // Evt batchweight aanpassen
                formula.BatchWeight = template.BatchWeight;
                // Called after BatchWeight is assigned so the visual batch weight is built from
                // the template's value.
                await new BatchWeightHelper(this._services).VisualizeBatchWeight(formula);

                // Without a template animal type, or without read permission on it, the formula
                // keeps its current AnimalTypeId.
                if (template.AnimalTypeId.HasValue && await this._services.SecurityManager.HasEntityPermission(template.AnimalTypeId.Value, BestmixDomainType.AnimalType, EntityPermission.Read))
                {
                    formula.AnimalTypeId = template.AnimalTypeId.Value;
                }

                // If the template does not implement IHasEvaporation, all three evaporation fields
                // become null.
                formula.EvaporationMethodName = (template as IHasEvaporation)?.EvaporationMethodName;
                formula.Evaporation = (template as IHasEvaporation)?.Evaporation;
                formula.EvaporationTill = (template as IHasEvaporation)?.EvaporationTill;
                // Visual values are the stored fraction times 100, and null stays null. Example:
                // Evaporation 0.05 gives a VisualEvaporation of 5.
                formula.VisualEvaporationOnTop.VisualValue = formula.VisualEvaporation = formula.Evaporation * 100;
                formula.VisualEvaporationTillOnTop.VisualValue = formula.VisualEvaporationTill = formula.EvaporationTill * 100;

                formula.ReferenceNutrientId = template.ReferenceNutrientId;
                // The reference nutrient id and value are set first, because the helper computes
                // the visual value from the formula itself.
                formula.VisualReferenceNutrientValue = await new ReferenceNutrientHelper(this._services).CalculateVisualReferenceNutrientValue(formula);

                if (template.IngredientPricelistId.HasValue
                        && await this._services.SecurityManager.HasEntityPermission(template.IngredientPricelistId.Value, BestmixDomainType.IngredientPricelist, EntityPermission.Read))
                {
                    // The price list is put in the list cache by id, so the Get on the next line
                    // can read it.
                    await this._services.ListObjectCache.CacheListObjects<ListIngredientPricelist>(new List<int>() { template.IngredientPricelistId.Value });

                    ListIngredientPricelist plist = this._services.ListObjectCache.Get<ListIngredientPricelist>(template.IngredientPricelistId.Value);
                    // A template price list is used only when its CustomerId is -1 or equals the
                    // formula's customer. Example: list customer 12 and formula customer 7, so
                    // nothing is assigned and the formula keeps its own price list.
                    if (plist.CustomerId != -1 && plist.CustomerId != formula.CustomerId)
                    {
                        // Cannot use formula
                    }
                    else
                    {
                        formula.FormulaIngredientPricelistId = template.IngredientPricelistId;
                    }
                }

                // Recipe-only defaults that apply to new recipes, again only when both the
                // template and the formula are of the recipe kind.
                if (template is RecipeTemplate recipeTemplate2 && formula is Recipe recipe)
                {
                    recipe.SwingUseConstraints = recipeTemplate2.SwingUseConstraints;
                    recipe.SwingPeriod = recipeTemplate2.SwingPeriod;
                    recipe.BlockedRecipe = recipeTemplate2.BlockedRecipe;

                    // Sla deze alleen op als we een noncustomer recipe hebben omdat we anders geen zicht hebben op het framework object id..
                    if (!recipe.HasCustomer)
                    {
                        recipe.PushPullFrameworkId =recipeTemplate2.PushPullFrameworkId;
                    }

                    // In het recipeTemplate stonden inzake pricelist alleen de source en het dimension id.. Daar moeten we hier derhalve nog een pricelist uit destilleren..
                    if (recipeTemplate2.PricelistSourceName != null)
                    {
                        recipe.PricelistSourceName = recipeTemplate2.PricelistSourceName;

                        // Only the Dimension source resolves to a concrete price list, and only
                        // when the working data set has a dimension. Any other source copies just
                        // the source name.
                        if (recipe.PricelistSourceName == BestmixPricelistSource.Dimension.Name && this._services.WorkingDataSet.DimensionId.HasValue )
                        {
                            // Oow, oow. We starten vanuit de dimensie op de wds !
                            Dimension dim = await this._services.DomainObjectCache.Cache<Dimension>(this._services.WorkingDataSet.DimensionId.Value, true);

                            // The dimension's price list becomes an override only if it exists and
                            // the user may read it; otherwise no override is set.
                            if (dim.PricelistId.HasValue && await this._services.SecurityManager.HasEntityPermission(dim.PricelistId.Value, BestmixDomainType.IngredientPricelist, EntityPermission.Read))
                            {
                                recipe.IngredientPricelistIdOverride = dim.PricelistId.Value;
                            }
                        }
                    }

                    // Follows the same permission check and customer rule as the ingredient price
                    // list above. A list for another customer is skipped, and MaterialPriceListId
                    // stays unchanged.
                    if (recipeTemplate2.MaterialPriceListId.HasValue && await this._services.SecurityManager.HasEntityPermission(recipeTemplate2.MaterialPriceListId.Value, BestmixDomainType.MaterialPriceList, EntityPermission.Read))
                    {
                        await this._services.ListObjectCache.CacheListObjects<ListMaterialPriceList>(new List<int>() { recipeTemplate2.MaterialPriceListId.Value });

                        ListMaterialPriceList plist = this._services.ListObjectCache.Get<ListMaterialPriceList>(recipeTemplate2.MaterialPriceListId.Value);
                        if (plist.CustomerId != -1 && plist.CustomerId != recipe.CustomerId)
                        {
                            // Cannot use formula
                        }
                        else
                        {
                            recipe.MaterialPriceListId = recipeTemplate2.MaterialPriceListId;
                        }
                    }


                    recipe.ReferenceRecipeId = recipeTemplate2.ReferenceRecipeId;
                    recipe.AllowManualAnalysis = recipeTemplate2.AllowManualAnalysis;
                    recipe.WhenUsedInMultiblendName = recipeTemplate2.WhenUsedInMultiblendName;
                }

                // Total-balanced and robot-feeding limits are copied only when the template
                // implements IHasFeedingSheet.
                if (formula is Ration rationEntity)
                {
                    if (template is IHasFeedingSheet hfs)
                    {
                        rationEntity.TotalBalancedMinimum = hfs.TotalBalancedMinimum;
                        rationEntity.TotalBalancedMaximum = hfs.TotalBalancedMaximum;
                        rationEntity.TotalBalancedConstraintTypeName = hfs.TotalBalancedConstraintTypeName;
                        rationEntity.RobotFeedingMinimum = hfs.RobotFeedingMinimum;
                        rationEntity.RobotFeedingMaximum = hfs.RobotFeedingMaximum;
                        rationEntity.RobotFeedingTotalMinimum = hfs.RobotFeedingTotalMinimum;
                        rationEntity.RobotFeedingTotalMaximum = hfs.RobotFeedingTotalMaximum;
                    }

                }
            }
            else
            {
                // bij een copy de formule
                formula.RequirementsEquationId = template.RequirementsEquationId;
                // In copy mode all four equation ids are overwritten with the template's values,
                // even when the template holds null.
                formula.EvaluationEquationId = template.EvaluationEquationId;
                formula.FinancialEquationId = template.FinancialEquationId;
                formula.OptimizationEquationId = template.OptimizationEquationId;

                if (formula is Recipe formulaAsRecipe)
                {
                    // A copy never keeps a push-pull framework; its recipe id list is cleared as
                    // well when it exists.
                    formulaAsRecipe.PushPullFrameworkId = null;
                    formulaAsRecipe.PushPullFrameworkRecipes?.EntityIds.Clear();
                }
            }
        }

        /// <summary>
        /// Returns the template cached on FormulaRelatedData when one exists and this is not a
        /// copy. Otherwise it fetches the template again, including when the cache is already
        /// filled, and stores the result back so later calls reuse it.
        /// </summary>
        private async Task<FormulaTemplate> GetTemplate(Formula formula, bool isCopyFormula)
        {
            FormulaTemplate template = formula.FormulaRelatedData.Template as FormulaTemplate;
            if (template == null || isCopyFormula)
            {
                // Haal het oorspekronlijk of current template erbij
                var templateTypedId = formula.GetTemplateTypedId();

                // The template type is read from the formula's typed id, and that decides which
                // class the response JSON is deserialized into.
                FunctionResponse response = await this._services.ExecuteFunction(ApiFunction.FormulaGetTemplate, formula, new FunctionArgument().WithTypedId(templateTypedId));
                
                if (templateTypedId.DomainTypeName == BestmixDomainType.RecipeTemplate.Name)
                {
                    template = GetTemplate<RecipeTemplate>(response);
                }
                else if (templateTypedId.DomainTypeName == BestmixDomainType.RationTemplate.Name)
                {
                    template = GetTemplate<RationTemplate>(response);
                }
                else
                {
                    // Any template domain type other than a recipe or ration template ends the
                    // whole copy with an exception, and nothing is copied.
                    throw new Exception("Template type not yet supported");
                }

                formula.FormulaRelatedData.Template = template;
            }

            return template;
        }

        private FormulaTemplate GetTemplate<T>(FunctionResponse response) where T : FormulaTemplate
        {
            // Deserializing into the concrete type T keeps the fields that belong only to recipe
            // or ration templates, which the later type checks then read.
            return response.Result.Json.FromJson<T>();
        }
    }
}
