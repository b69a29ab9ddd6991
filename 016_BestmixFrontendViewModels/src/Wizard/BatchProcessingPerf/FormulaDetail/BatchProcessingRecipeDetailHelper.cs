/*
 * Builds and saves the grid rows for a batch edit of recipes. GetRecipeDetailRows reads the
 * selected recipes from the list cache, applies each enabled setting as a default and converts
 * stored values to display units. It then has the server initialize the rows and marks each row
 * for clashes, missing update rights and, where needed, product-master clashes and workflow
 * changes. SiteChanged and RefreshUpdateRights run those checks again after edits. SaveChanges
 * compares each row with its recipe to find changed fields and sends the changed rows to the
 * server in chunks. The key sets and product-master data from the last load are kept for these
 * later calls.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Norrorel.Framework.DomainObjects.Domainkeys;
using Norrorel.Framework.DomainObjects.Dtos;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.SharedFunctions;
using Bestmix.Business.Helpers.UnitConverter;
using Bestmix.Business.SharedFunctionExecutors;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.Dtos.BatchProcessing.FormulaDetail;
using Bestmix.Domain.FunctionArguments.BatchProcessing;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.ListObjects.Formulas;
using Bestmix.Frontend.ViewModels.Wizard.Generic.ConfigurationBased;

namespace Bestmix.Frontend.ViewModels.Wizard.BatchProcessingPerf.FormulaDetail
{
    public partial class BatchProcessingRecipeDetailHelper
    {
        /// <summary>
        /// Configuration shared with the wizard; SiteChanged and SaveChunks read the current
        /// settings from it, not the configuration passed to GetRecipeDetailRows.
        /// </summary>
        private readonly ISharedConfiguration _sharedState;
        /// <summary>
        /// Gives access to application settings, the list object cache, the working data set,
        /// permissions and server function calls; built once from the injected services.
        /// </summary>
        private readonly BestmixSharedBusinessServices _jaldatiaSharedBusinessServices;
        private readonly UnitConverter _unitConverter;
        private readonly UnitConverterNutrient _unitConverterNutrient;
        private readonly UnitConverterComposition _unitConverterComposition;
        /// <summary>
        /// Domain keys that already exist, as returned by the last initialize call; a row whose key
        /// is in this set is marked NotUnique.
        /// </summary>
        private HashSet<string> ExistingRecipeDomainKeys { get; } = [];
        /// <summary>
        /// Product master domain keys that already exist, as returned by the server;
        /// DetermineRecipeProductMasterNotUnique checks the keys it builds against this set.
        /// </summary>
        private HashSet<string> ExistingProductMasterDomainKeys { get; } = [];
        /// <summary>
        /// Product masters per recipe id from the last initialize call; used for the product-master
        /// check and sent, reduced to ids, when saving.
        /// </summary>
        private Dictionary<int, List<ListProductMaster>> ProductMastersByRecipeId { get; set; } = [];
        /// <summary>
        /// Product master data from the last initialize call, sent back with a save when animal
        /// type, site, default version or product updates are involved.
        /// </summary>
        private BatchProcessingRecipeDetailProductMasterInfo ProductMasterInfo { get; set; } = new();

        /// <summary>
        /// Only stores the converters and state; no data is loaded until GetRecipeDetailRows is
        /// called.
        /// </summary>
        public BatchProcessingRecipeDetailHelper(ISharedBusinessServices sharedBusinessServices, ISharedConfiguration sharedState, UnitConverter unitConverter, UnitConverterNutrient unitConverterNutrient, UnitConverterComposition unitConverterComposition)
        {
            _sharedState = sharedState;
            _jaldatiaSharedBusinessServices = new BestmixSharedBusinessServices(sharedBusinessServices);
            _unitConverter = unitConverter;
            _unitConverterNutrient = unitConverterNutrient;
            _unitConverterComposition = unitConverterComposition;
        }

        /// <summary>
        /// Returns one row per recipe to show, with the enabled settings already applied, so the
        /// grid opens with the proposed values. Each setting default counts only when its DoChange
        /// flag is on, and then it replaces the recipe's own value.
        /// </summary>
        public async Task<List<BatchProcessingRecipeDetailRow>> GetRecipeDetailRows(Configuration configuration)
        {
            // The helper can be reused for a new load, so the state left by the previous load is
            // cleared before it is filled again.
            ExistingRecipeDomainKeys.Clear();
            ExistingProductMasterDomainKeys.Clear();
            ProductMasterInfo = new BatchProcessingRecipeDetailProductMasterInfo();

            // Other versions of the same formula are loaded only when versions are in use and a
            // setting that touches versions is on: animal type, site, template or default version.
            var getAllVersions = _jaldatiaSharedBusinessServices.ApplicationSettings.UseRecipeVersions && (configuration.Settings.DoChangeAnimalType || configuration.Settings.DoChangeSite || configuration.Settings.DoChangeTemplate || configuration.Settings.DoChangeDefaultVersion);
            // Status changes count only when statuses are in use and the status setting is on;
            // this gates the workflow check near the end.
            var changeStatus = _jaldatiaSharedBusinessServices.ApplicationSettings.UseRecipeStatuses && configuration.Settings.DoChangeStatus;
            var allRecipes = GetAllRecipes(configuration, getAllVersions);
            var newRows = new List<BatchProcessingRecipeDetailRow>();

            var defaultAnimalTypeId = configuration.Settings.DoChangeAnimalType ? configuration.Settings.ChangeAnimalTypeId : null;
            var defaultSiteId = configuration.Settings.DoChangeSite ? configuration.Settings.ChangeSiteId : null;
            var defaultPriceList = configuration.Settings.DoChangeIngredientPriceList ? configuration.Settings.ChangeIngredientPriceListId : null;
            // A customer id of -1 on the chosen price list means the list applies to every recipe
            // (see the price list check in the loop); without a price list the value 0 is never
            // used.
            var defaultPriceListCustomerId = defaultPriceList.HasValue ? configuration.Settings.ChangeIngredientPriceList.CustomerId : 0;

            var defaultTemplateId = configuration.Settings.DoChangeTemplate ? configuration.Settings.ChangeRecipeTemplateId : null;
            // Each default below is null unless its flag is on and the entered value passes the
            // emptiness or nonzero check. A null default makes the row keep the recipe's own
            // value, so a batch weight of 0 leaves each recipe's batch weight unchanged.
            var defaultEvaporationMethod = configuration.Settings.DoChangeEvaporationMethod && configuration.Settings.EvaporationMethod.IsNotNullOrEmpty() ? configuration.Settings.EvaporationMethod : null;
            var defaultEvaporationPercent = configuration.Settings.DoChangeEvaporationMethod && configuration.Settings.EvaporationPercent.IsNonZeroNumericValue() ? configuration.Settings.EvaporationPercent : null;
            var defaultEvaporationTill = configuration.Settings.DoChangeEvaporationMethod && configuration.Settings.EvaporationTill.IsNonZeroNumericValue() ? configuration.Settings.EvaporationTill : null;
            var defaultTypeWhenUsedInMultiblendName = configuration.Settings.DoChangeTypeWhenUsedInMultiblend && configuration.Settings.TypeWhenUsedInMultiblendName.IsNotNullOrEmpty() ? configuration.Settings.TypeWhenUsedInMultiblendName : null;
            var defaultBatchWeight = configuration.Settings.DoChangeBatchWeight && configuration.Settings.BatchWeight.IsNonZeroNumericValue() ? configuration.Settings.BatchWeight : (double?)null;
            var defaultReferenceNutrientId = configuration.Settings.DoChangeReferenceNutrient ? configuration.Settings.ReferenceNutrientId : null;
            var defaultReferenceNutrientValue = configuration.Settings.DoChangeReferenceNutrient ? configuration.Settings.ReferenceNutrientValue : null;
            var defaultProductionCost = configuration.Settings.DoChangeProductionCost && configuration.Settings.ProductionCost.IsNonZeroNumericValue() ? configuration.Settings.ProductionCost : (double?)null;
            var defaultMargin = configuration.Settings.DoChangeMargin && configuration.Settings.Margin.IsNonZeroNumericValue() ? configuration.Settings.Margin : (double?)null;
            var defaultAddedCost = configuration.Settings.DoChangeAddedCost && configuration.Settings.AddedCost.IsNonZeroNumericValue() ? configuration.Settings.AddedCost : (double?)null;
            var defaultCompositionState = configuration.Settings.DoChangeRecipeComposition ? configuration.Settings.CompositionState : null;
            var defaultCompositionStateInc = configuration.Settings.DoChangeWhenUsedAsSubRecipe ? configuration.Settings.CompositionStateInc : null;

            // The template is read from the cache because its DomainSubTypeName decides which
            // recipes it can be set on.
            var defaultTemplate = defaultTemplateId.HasValue ? _jaldatiaSharedBusinessServices.ListObjectCache.Get<ListRecipeTemplate>(defaultTemplateId.Value) : null;

            // Ids the user selected; when all versions are loaded, recipes outside this set are
            // the extra versions.
            var allRowRelatedRecipeIds = configuration.Selections.ObjectCollection1.EntityIds;

            foreach (var listRecipe in allRecipes)
            {
                // An extra version gets a row with only the animal type, site and template
                // defaults applied; its other fields keep the recipe's values.
                if (getAllVersions && !allRowRelatedRecipeIds.Contains(listRecipe.Id))
                {
                    var newVersionRow = CreateRowFromListRecipe(listRecipe, defaultAnimalTypeId, defaultSiteId, defaultTemplate);
                    newRows.Add(newVersionRow);
                    continue;
                }

                // The cast on TemplateId throws if the recipe has no template and the default
                // template is not used for it.
                var row = new BatchProcessingRecipeDetailRow
                {
                    RecipeId = listRecipe.Id,
                    FormulaMasterGuid = listRecipe.FormulaMasterGuid,
                    AnimalTypeId = defaultAnimalTypeId ?? listRecipe.AnimalTypeId,
                    SiteId = defaultSiteId ?? listRecipe.SiteId,
                    TemplateId = defaultTemplate != null && defaultTemplate.DomainSubTypeName == listRecipe.DomainSubTypeName ? defaultTemplate.Id : (int)listRecipe.TemplateId!,
                };
                // Flags rows where a default template was chosen but could not be applied. For
                // example, a template of another DomainSubTypeName leaves the recipe's own
                // TemplateId, which then differs from defaultTemplateId.
                row.WrongTemplate = defaultTemplateId.HasValue && row.TemplateId != defaultTemplateId;

                // The price list is set only for recipes of the list's customer, or for all
                // recipes when its customer id is -1; other recipes keep their own list.
                if (defaultPriceList.HasValue && (defaultPriceListCustomerId == listRecipe.CustomerId || defaultPriceListCustomerId == -1))
                {
                    row.PriceListId = defaultPriceList;
                }
                else
                {
                    row.PriceListId = listRecipe.FormulaIngredientPricelistId;
                }

                // Evaporation values are stored as fractions and shown in percent, so 0.05 becomes
                // 5. With a default method, a missing default percent or till falls back to the
                // recipe's value in percent.
                if (defaultEvaporationMethod.IsNullOrEmpty())
                {
                    row.EvaporationMethodName = listRecipe.EvaporationMethodName;
                    row.EvaporationTill = listRecipe.EvaporationTill * 100;
                    row.EvaporationPercent = listRecipe.Evaporation * 100;
                }
                else
                {
                    ApplyEvaporationDefaults(listRecipe, row, defaultEvaporationMethod!, defaultEvaporationPercent ?? listRecipe.Evaporation * 100, defaultEvaporationTill ?? listRecipe.EvaporationTill * 100);
                }

                if (defaultTypeWhenUsedInMultiblendName.IsNullOrEmpty())
                {
                    row.TypeWhenUsedInMultiblendName = listRecipe.WhenUsedInMultiblendName;
                }
                else
                {
                    row.TypeWhenUsedInMultiblendName = defaultTypeWhenUsedInMultiblendName;
                }

                // Stored values are converted to the user's units and currency so they match what
                // the user typed for the defaults; MapRecipeChanges later compares them in the
                // same units.
                row.BatchWeight = defaultBatchWeight ?? GetVisualBatchWeight(listRecipe.BatchWeight, _unitConverterComposition);
                row.Margin = defaultMargin ?? GetVisualPriceValue(listRecipe.Margin, listRecipe.CurrencyId, _unitConverter);
                row.AddedCost = defaultAddedCost ?? GetVisualPriceValue(listRecipe.AddedCost, listRecipe.CurrencyId, _unitConverter);
                row.ProductionCost = defaultProductionCost ?? GetVisualPriceValue(listRecipe.ProductionCost, listRecipe.CurrencyId, _unitConverter);
                row.ReferenceNutrientId = defaultReferenceNutrientId ?? listRecipe.ReferenceNutrientId;
                row.ReferenceNutrientValue = defaultReferenceNutrientValue ?? GetVisualReferenceNutrientValue(listRecipe.ReferenceNutrientValue, listRecipe.ReferenceNutrientId, _unitConverterNutrient);
                // Each row records the unit system of the working data set that its shown values
                // were converted into.
                row.UnitSystemId = _jaldatiaSharedBusinessServices.WorkingDataSet.UnitSystemId;
                row.BlockedRecipe = listRecipe.BlockedRecipe;
                row.CompositionStateName = defaultCompositionState ?? listRecipe.CompositionStateName;
                row.CompositionStateIncName = defaultCompositionStateInc ?? listRecipe.CompositionStateIncName;

                if (_jaldatiaSharedBusinessServices.ApplicationSettings.UseRecipeVersions)
                {
                    // The active version is only copied when versions are used; otherwise
                    // DefaultVersion stays at its initial value.
                    row.DefaultVersion = listRecipe.ActiveVersion;
                }
                if (_jaldatiaSharedBusinessServices.ApplicationSettings.UseRecipeStatuses)
                {
                    // Recipes that have a WorkflowId keep their status; the default status goes
                    // only to recipes without one and only when a status was chosen.
                    row.StatusId = listRecipe.WorkflowId == null && configuration.Settings.DoChangeStatus && configuration.Settings.ChangeStatusId != null ? configuration.Settings.ChangeStatusId : listRecipe.StatusId;
                }

                newRows.Add(row);
            }

            // The server receives the built rows and returns its own row list, which is the list
            // that gets checked and returned. It also returns existing keys and product master
            // data, which are stored in the fields for the later checks and saves.
            var result = (await _jaldatiaSharedBusinessServices.ExecuteFunction(
                ApiFunction.InitializeBatchProcessingRecipeDetail,
                new Domain.DomainObjects.Configuration(),
                new InitializeBatchProcessingRecipeDetailArg
                {
                    Rows = newRows,
                    ChangeAnimalTypeUpdateProducts = configuration.Settings.ChangeAnimalTypeUpdateProducts,
                    ChangeSiteUpdateProducts = configuration.Settings.ChangeSiteUpdateProducts,
                    ChangeAnimalType = configuration.Settings.DoChangeAnimalType,
                    ChangeVersion = configuration.Settings.DoChangeDefaultVersion,
                })).Result.Json.FromJson<InitializeBatchProcessingRecipeDetailResult>();

            ExistingRecipeDomainKeys.AddRange(result.ExistingRecipeDomainKeys);
            ExistingProductMasterDomainKeys.AddRange(result.ExistingProductMasterDomainKeys);
            ProductMastersByRecipeId = result.ProductMastersByRecipeId!;
            ProductMasterInfo = result.ProductMasterInfo!;

            // The uniqueness check runs before the rights check; neither depends on the other, but
            // both must run after the server data is stored above.
            DetermineRecipeNotUnique(result.Rows);
            DetermineRecipeUpdateRights(result.Rows);

            // The product-master check applies only when the site changes and products follow the
            // site, since only then do product master keys move to another site.
            if (configuration.Settings.DoChangeSite && configuration.Settings.ChangeSiteUpdateProducts)
            {
                DetermineRecipeProductMasterNotUnique(result.Rows!);
            }
            if (changeStatus)
            {
                // Workflow rows get their changes computed now, so rows where nothing would change
                // can be marked before saving.
                DetermineUpdatesOnWorkflowRecipes(result.Rows!);
            }

            return result.Rows!;
        }

        /// <summary>
        /// Returns the selected recipes, or, when getAllVersions is set, every cached recipe that
        /// shares a FormulaMasterGuid with a selected one. For example, selecting one version of a
        /// formula with three versions returns all three.
        /// </summary>
        private List<ListRecipe> GetAllRecipes(Configuration configuration, bool getAllVersions)
        {
            var ids = configuration.Selections.ObjectCollection1.EntityIds;

            if (getAllVersions)
            {
                var selectedRecipes = _jaldatiaSharedBusinessServices.ListObjectCache.Get<ListRecipe>(ids);
                var formulaMasterGuids = selectedRecipes.Select(x => x.FormulaMasterGuid).ToHashSet();
                // This filters the whole cached recipe list, so its cost grows with the size of
                // the cache, not the selection.
                return _jaldatiaSharedBusinessServices.ListObjectCache.Get<ListRecipe>().Where(x => formulaMasterGuids.Contains(x.FormulaMasterGuid)).ToList();
            }
            return _jaldatiaSharedBusinessServices.ListObjectCache.Get<ListRecipe>(ids);
        }

        /// <summary>
        /// The default method replaces the recipe's own; percent and till are given in percent,
        /// like the values shown in the grid.
        /// </summary>
        private static void ApplyEvaporationDefaults(ListRecipe listRecipe, BatchProcessingRecipeDetailRow row, string evaporationMethodName, double? evaporationPercent, double? evaporationTill)
        {
            row.EvaporationMethodName = evaporationMethodName;
            row.EvaporationTill = evaporationTill;
            row.EvaporationPercent = evaporationPercent;
        }

        /// <summary>
        /// Converts a stored batch weight to the user's unit system; a null weight stays null and
        /// no conversion is made.
        /// </summary>
        private static double? GetVisualBatchWeight(double? batchWeight, UnitConverterComposition unitConverterComposition)
        {
            if (batchWeight == null)
            {
                return null;
            }
            return unitConverterComposition.ConvertValueFromBaseToUnitSystem(batchWeight.Value);
        }

        /// <summary>
        /// Returns null when the recipe has no reference nutrient, whatever value is stored;
        /// otherwise converts the value for that nutrient into the user's unit system.
        /// </summary>
        private static double? GetVisualReferenceNutrientValue(double? referenceNutrientValue, int? referenceNutrientId, UnitConverterNutrient unitConverterNutrient)
        {
            if (referenceNutrientId == null)
            {
                return null;
            }
            return unitConverterNutrient.ConvertValueFromBaseToUnitSystemWeightBase(referenceNutrientValue, referenceNutrientId.Value);
        }

        /// <summary>
        /// Converts a stored price from the recipe's currency to the working currency and then to
        /// the price weight unit. A null price stays null, because multiplying a null double? gives
        /// null.
        /// </summary>
        private double? GetVisualPriceValue(double? dbPrice, int? dbCurrencyId, UnitConverter unitConverter)
        {
            var price = dbPrice;
            var workingDataSet = _jaldatiaSharedBusinessServices.WorkingDataSet;

            // 1. Eerst converteren naar base currency
            if (dbCurrencyId != null && dbCurrencyId != workingDataSet.CurrencyId)
            {
                // Finds what one unit of the recipe currency is worth in base, then converts that
                // amount to the working currency. For example, if 1 unit is 2 base and 2 base is 4
                // working units, the factor is 4 and a price of 10 becomes 40.
                var currencyToBaseFactor = unitConverter.ConvertValueFromUnitToBase(1, dbCurrencyId)!.Value;
                var currencyToGeneralFactor = unitConverter.ConvertValueFromBaseToUnit(currencyToBaseFactor, workingDataSet.CurrencyId)!.Value;
                price *= currencyToGeneralFactor;
            }

            // 2. Daarna converteren naar beoogde weight base 
            var baseToWeightBaseFactor = 1.0 / unitConverter.ConvertValueFromBaseToUnit(1, workingDataSet.PriceWeightUnitId)!.Value;
            price *= baseToWeightBaseFactor;

            return price;
        }

        /// <summary>
        /// Sets NoUpdateRights on each row by checking update permission on a descriptor built from
        /// the row's proposed site, animal type, template and status. Rights are judged on the
        /// state after the change, not on the recipe as stored. Each row must have Recipe set,
        /// because the folder and customer are read from it.
        /// </summary>
        private void DetermineRecipeUpdateRights(List<BatchProcessingRecipeDetailRow> rows)
        {
            rows.ForEach(r =>
            {
                var recipeDescriptor = new Recipe
                {
                    FolderId = r.Recipe.FolderId,
                    SiteId = r.SiteId,
                    CustomerId = r.Recipe.CustomerId,
                    AnimalTypeId = r.AnimalTypeId,
                    TemplateId = r.TemplateId,
                };
                // Without a status on the row, the descriptor's StatusId keeps its default value.
                if (r.StatusId != null)
                {
                    recipeDescriptor.StatusId = r.StatusId;
                }
                r.NoUpdateRights = !_jaldatiaSharedBusinessServices.Context.Permissions.HasDataPermission(recipeDescriptor, Norrorel.Framework.Enums.EntityPermission.Update);
            });
        }

        /// <summary>
        /// Only rows with a workflow get RecipeChanges here. NoChangedFields is set when nothing
        /// would change, including rows blocked by a uniqueness or rights flag, but it is never
        /// cleared here.
        /// </summary>
        private void DetermineUpdatesOnWorkflowRecipes(List<BatchProcessingRecipeDetailRow> rows)
        {
            var rowsWithWorkflow = rows.Where(x => x.HasWorkflow).ToList();
            foreach (var row in rowsWithWorkflow)
            {
                row.RecipeChanges = MapRecipeChanges(row);
                if (row.RecipeChanges == BatchProcessingFormulaDetailChanges.None)
                {
                    row.NoChangedFields = true;
                }
            }
        }

        /// <summary>
        /// Each row's NotUnique is first reset to whether its key already exists. Then every row
        /// that shares a DomainKey with another row is also marked. For example, two rows that both
        /// end up with key K are both marked even if K is not among the existing keys.
        /// </summary>
        private void DetermineRecipeNotUnique(List<BatchProcessingRecipeDetailRow> rows)
        {
            rows.ForEach(r => r.NotUnique = ExistingRecipeDomainKeys.Contains(r.DomainKey));

            foreach (var grp in rows.GroupBy(r => r.DomainKey))
            {
                if (grp.ToList().Count > 1)
                {
                    grp.ForEach(r => r.NotUnique = true);
                }
            }
        }

        /// <summary>
        /// Marks a row when any of its product masters, moved to the row's site, would have a key
        /// that already exists. The loop stops at the first clash; a later product master cannot
        /// clear the flag.
        /// </summary>
        private void DetermineRecipeProductMasterNotUnique(List<BatchProcessingRecipeDetailRow> changedRows)
        {
            foreach (var row in changedRows)
            {
                foreach (var pm in ProductMastersByRecipeId.GetValueOrDefault(row.RecipeId, []))
                {
                    var productMasterDescriptor = new ProductMaster
                    {
                        Code = pm.Code,
                        SiteId = row.SiteId,
                        CustomerId = pm.CustomerId,
                    };
                    // The key is built from code, the row's new site and the product master's
                    // customer, so only the site differs from the product master's current data.
                    var key = new NorrorelDomainKey(productMasterDescriptor);
                    if (ExistingProductMasterDomainKeys.Contains(key))
                    {
                        row.ProductMasterNotUnique = true;
                        break;
                    }
                    else
                    {
                        row.ProductMasterNotUnique = false;
                    }
                }
            }
        }

        /// <summary>
        /// Creates a new BatchProcessingRecipeDetailRow from a ListRecipe with default/source values,
        /// overriding specific properties with defaults from configuration when provided.
        /// </summary>
        private BatchProcessingRecipeDetailRow CreateRowFromListRecipe(
            ListRecipe listRecipe, 
            int? defaultAnimalTypeId, 
            int? defaultSiteId, 
            ListRecipeTemplate? defaultTemplate)
        {
            // Start with values from the source recipe
            var row = new BatchProcessingRecipeDetailRow
            {
                RecipeId = listRecipe.Id,
                FormulaMasterGuid = listRecipe.FormulaMasterGuid,
                PriceListId = listRecipe.FormulaIngredientPricelistId,

                // Evaporation (source values)
                EvaporationMethodName = listRecipe.EvaporationMethodName,
                EvaporationTill = listRecipe.EvaporationTill * 100,
                EvaporationPercent = listRecipe.Evaporation * 100,
                
                // Other values (source from listRecipe - same as in GetRecipeDetailRows)
                BatchWeight = GetVisualBatchWeight(listRecipe.BatchWeight, _unitConverterComposition),
                Margin = GetVisualPriceValue(listRecipe.Margin, listRecipe.CurrencyId, _unitConverter),
                AddedCost = GetVisualPriceValue(listRecipe.AddedCost, listRecipe.CurrencyId, _unitConverter),
                ProductionCost = GetVisualPriceValue(listRecipe.ProductionCost, listRecipe.CurrencyId, _unitConverter),
                ReferenceNutrientId = listRecipe.ReferenceNutrientId,
                ReferenceNutrientValue = GetVisualReferenceNutrientValue(listRecipe.ReferenceNutrientValue, listRecipe.ReferenceNutrientId, _unitConverterNutrient),
                UnitSystemId = _jaldatiaSharedBusinessServices.WorkingDataSet.UnitSystemId,
                BlockedRecipe = listRecipe.BlockedRecipe,
                CompositionStateName = listRecipe.CompositionStateName,
                CompositionStateIncName = listRecipe.CompositionStateIncName,
                TypeWhenUsedInMultiblendName = listRecipe.WhenUsedInMultiblendName,
    
                // These will be overridden if defaults provided
                AnimalTypeId = defaultAnimalTypeId ?? listRecipe.AnimalTypeId,
                SiteId = defaultSiteId ?? listRecipe.SiteId,
                TemplateId = defaultTemplate != null && defaultTemplate.DomainSubTypeName == listRecipe.DomainSubTypeName ? defaultTemplate.Id : (int)listRecipe.TemplateId!,
                
                // Version/Status
                DefaultVersion = listRecipe.ActiveVersion,
                StatusId = listRecipe.StatusId,
            };

            return row;
        }


        /// <summary>
        /// Called after site edits. Product-master clashes and rights are checked again for the
        /// edited rows only. Uniqueness is checked over all rows, since a new site on one row can
        /// clash with another row's key. The setting is read from the shared configuration.
        /// </summary>
        public void SiteChanged(List<BatchProcessingRecipeDetailRow> changedRows, List<BatchProcessingRecipeDetailRow> allRows)
        {
            if (_sharedState.Configuration.Settings.ChangeSiteUpdateProducts)
            {
                DetermineRecipeProductMasterNotUnique(changedRows);
            }
            DetermineRecipeUpdateRights(changedRows);
            DetermineRecipeNotUnique(allRows);
        }

        /// <summary>
        /// Checks update rights again for the given rows after an edit that can change permissions.
        /// </summary>
        public void RefreshUpdateRights(List<BatchProcessingRecipeDetailRow> changedRows)
        {
            DetermineRecipeUpdateRights(changedRows);
        }

        /// <summary>
        /// Sets RecipeChanges on every row and sends only rows with at least one change. It returns
        /// true both when nothing was sent and after all chunks were sent. A failing server call
        /// throws instead of returning.
        /// </summary>
        public async Task<bool> SaveChanges(List<BatchProcessingRecipeDetailRow> processingRows, AuditTrailReasonForChange reasonForChange)
        {
            var rowsWithRecipeChanges = new List<BatchProcessingRecipeDetailRow>();
            foreach (var processingRow in processingRows)
            {
                processingRow.RecipeChanges = MapRecipeChanges(processingRow);
                if (processingRow.RecipeChanges != BatchProcessingFormulaDetailChanges.None)
                {
                    rowsWithRecipeChanges.Add(processingRow);
                }
            }
            if (!rowsWithRecipeChanges.Any())
            {
                return true;
            }
            await SaveChunks(rowsWithRecipeChanges, reasonForChange);
            return true;
        }

        /// <summary>
        /// Returns the fields where the row differs from its recipe, as a flag set. Rows blocked by
        /// a uniqueness, rights or product-master flag return None and so are never saved.
        /// </summary>
        private BatchProcessingFormulaDetailChanges MapRecipeChanges(BatchProcessingRecipeDetailRow row)
        {
            if (row.NotUnique || row.NoUpdateRights || row.ProductMasterNotUnique)
            {
                return BatchProcessingFormulaDetailChanges.None;
            }

            // The recipe's current values are converted the same way as when the rows were built,
            // so an unedited row compares equal to its recipe.
            var currentBatchWeight = GetVisualBatchWeight(row.Recipe.BatchWeight, _unitConverterComposition);
            var currentReferenceNutrientValue = GetVisualReferenceNutrientValue(row.Recipe.ReferenceNutrientValue, row.Recipe.ReferenceNutrientId, _unitConverterNutrient);
            var currentProductionCost = GetVisualPriceValue(row.Recipe.ProductionCost, row.Recipe.CurrencyId, _unitConverter);
            var currentMargin = GetVisualPriceValue(row.Recipe.Margin, row.Recipe.CurrencyId, _unitConverter);
            var currentAddedCost = GetVisualPriceValue(row.Recipe.AddedCost, row.Recipe.CurrencyId, _unitConverter);

            var changes = BatchProcessingFormulaDetailChanges.None;

            (bool changed, BatchProcessingFormulaDetailChanges flag)[] changeChecks =
            [
                (row.AnimalTypeId != row.Recipe.AnimalTypeId, BatchProcessingFormulaDetailChanges.ChangeAnimalType),
                (row.SiteId != row.Recipe.SiteId, BatchProcessingFormulaDetailChanges.ChangeSite),
                (row.PriceListId != row.Recipe.FormulaIngredientPricelistId, BatchProcessingFormulaDetailChanges.ChangeIngredientPriceList),
                (row.TemplateId != row.Recipe.TemplateId, BatchProcessingFormulaDetailChanges.ChangeTemplate),
                (row.EvaporationMethodName != row.Recipe.EvaporationMethodName, BatchProcessingFormulaDetailChanges.ChangeEvaporationMethod),
                (row.Recipe.Evaporation.IsNotEqualToWithinTolerance(row.EvaporationPercent / 100.0), BatchProcessingFormulaDetailChanges.ChangeEvaporationPercent),
                (row.Recipe.EvaporationTill.IsNotEqualToWithinTolerance(row.EvaporationTill / 100.0), BatchProcessingFormulaDetailChanges.ChangeEvaporationTill),
                (row.BatchWeight.IsNotEqualToWithinTolerance(currentBatchWeight), BatchProcessingFormulaDetailChanges.ChangeBatchWeight),
                (row.ReferenceNutrientId != row.Recipe.ReferenceNutrientId, BatchProcessingFormulaDetailChanges.ChangeReferenceNutrient),
                (row.ReferenceNutrientValue.IsNotEqualToWithinTolerance(currentReferenceNutrientValue), BatchProcessingFormulaDetailChanges.ChangeReferenceNutrient),
                (row.ProductionCost.IsNotEqualToWithinTolerance(currentProductionCost), BatchProcessingFormulaDetailChanges.ChangeProductionCost),
                (row.Margin.IsNotEqualToWithinTolerance(currentMargin), BatchProcessingFormulaDetailChanges.ChangeMargin),
                (row.AddedCost.IsNotEqualToWithinTolerance(currentAddedCost), BatchProcessingFormulaDetailChanges.ChangeAddedCost),
                (row.BlockedRecipe != row.Recipe.BlockedRecipe, BatchProcessingFormulaDetailChanges.ChangeBlockedRecipe),
                (row.CompositionState != row.Recipe.CompositionState, BatchProcessingFormulaDetailChanges.ChangeRecipeCompositionState),
                (row.CompositionStateInc != row.Recipe.CompositionStateInc, BatchProcessingFormulaDetailChanges.ChangeRecipeCompositionStateInc),
                (row.DefaultVersion != row.Recipe.ActiveVersion, BatchProcessingFormulaDetailChanges.ChangeDefaultVersion),
                (row.WhenUsedInMultiblend != row.Recipe.WhenUsedInMultiblend, BatchProcessingFormulaDetailChanges.ChangeWhenUsedInMultiblend),
                (row.StatusId != row.Recipe.StatusId, BatchProcessingFormulaDetailChanges.ChangeStatus),
            ];

            foreach (var (changed, flag) in changeChecks)
            {
                if (changed)
                {
                    changes |= flag;
                }
            }

            return changes;
        }

        /// <summary>
        /// Builds one change mask from the enabled settings and sends it with each chunk. The mask
        /// is the same for every chunk, while each row carries its own RecipeChanges.
        /// </summary>
        private async Task SaveChunks(List<BatchProcessingRecipeDetailRow> rowsWithRecipeChanges, AuditTrailReasonForChange reasonForChange)
        {
            var settings = _sharedState.Configuration.Settings;

            (bool doChange, BatchProcessingFormulaDetailChanges flag)[] configChecks =
            [
                (settings.DoChangeAnimalType, BatchProcessingFormulaDetailChanges.ChangeAnimalType),
                (settings.DoChangeSite, BatchProcessingFormulaDetailChanges.ChangeSite),
                (settings.DoChangeIngredientPriceList, BatchProcessingFormulaDetailChanges.ChangeIngredientPriceList),
                (settings.DoChangeTemplate, BatchProcessingFormulaDetailChanges.ChangeTemplate),
                (settings.DoChangeEvaporationMethod, BatchProcessingFormulaDetailChanges.ChangeEvaporationMethod),
                (settings.DoChangeBatchWeight, BatchProcessingFormulaDetailChanges.ChangeBatchWeight),
                (settings.DoChangeReferenceNutrient, BatchProcessingFormulaDetailChanges.ChangeReferenceNutrient),
                (settings.DoChangeProductionCost, BatchProcessingFormulaDetailChanges.ChangeProductionCost),
                (settings.DoChangeMargin, BatchProcessingFormulaDetailChanges.ChangeMargin),
                (settings.DoChangeAddedCost, BatchProcessingFormulaDetailChanges.ChangeAddedCost),
                (settings.DoChangeBlockedRecipe, BatchProcessingFormulaDetailChanges.ChangeBlockedRecipe),
                (settings.DoChangeRecipeComposition, BatchProcessingFormulaDetailChanges.ChangeRecipeCompositionState),
                (settings.DoChangeWhenUsedAsSubRecipe, BatchProcessingFormulaDetailChanges.ChangeRecipeCompositionStateInc),
                (settings.DoChangeDefaultVersion, BatchProcessingFormulaDetailChanges.ChangeDefaultVersion),
                (settings.DoChangeTypeWhenUsedInMultiblend, BatchProcessingFormulaDetailChanges.ChangeWhenUsedInMultiblend),
                (settings.DoChangeStatus, BatchProcessingFormulaDetailChanges.ChangeStatus),
            ];

            var changes = BatchProcessingFormulaDetailChanges.None;
            foreach (var (doChange, flag) in configChecks)
            {
                if (doChange)
                {
                    changes |= flag;
                }
            }

            // Chunks are sent one after another and each call is awaited. If one call throws, the
            // chunks after it are not sent, and earlier chunks stay sent.
            foreach (var chunk in rowsWithRecipeChanges.ChunkList(100))
            {
                var arg = new BatchProcessingRecipeDetailSaveChangesArg
                {
                    ReasonForChange = reasonForChange.ReasonForChange,
                    Changes = changes,
                    Rows = chunk,
                    ChangeAnimalTypeUpdateProducts = _sharedState.Configuration.Settings.ChangeAnimalTypeUpdateProducts,
                    ChangeSiteUpdateProducts = _sharedState.Configuration.Settings.ChangeSiteUpdateProducts,
                };
                // The product master data is attached only when a change can affect products:
                // animal type, site, default version, or products following the site.
                if (arg.Changes.HasFlag(BatchProcessingFormulaDetailChanges.ChangeAnimalType) || arg.Changes.HasFlag(BatchProcessingFormulaDetailChanges.ChangeSite) || arg.ChangeSiteUpdateProducts || arg.Changes.HasFlag(BatchProcessingFormulaDetailChanges.ChangeDefaultVersion))
                {
                    // The map covers all loaded recipes, not only those in this chunk, and is
                    // rebuilt for every chunk.
                    arg.ProductMasterIdsByRecipeId = ProductMastersByRecipeId.Select(kvp => new KeyValuePair<int, List<int>>(kvp.Key, kvp.Value.Select(pm => pm.Id).ToList())).ToDictionary(i => i.Key, i => i.Value);
                    arg.ProductMasterInfo = ProductMasterInfo;
                }

                await _jaldatiaSharedBusinessServices.ExecuteFunction(ApiFunction.BatchProcessingRecipeDetailSaveChanges, new Domain.DomainObjects.Configuration(), arg);
            }
        }
    }
}
