/*
 * Builds and maintains the checkbox tree a user works through to choose which parts of a recipe or
 * ration formula to copy. CreateHierarchy produces a flat list of FormulaSelectionItem objects
 * with fixed ids and parent ids, filtered by the copy context, domain type, user setting,
 * application setting and permissions. CreateTreeViewContext puts that list into a grid tree
 * context with checkboxes and routes each check change to SelectionChanged. SelectionChanged
 * cascades dependent items and toggles info messages on the view model. ApplyUserSetting restores
 * saved check states by id, and AddMissingSelectionItems realigns a stored configuration with the
 * current hierarchy.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.UserSettings;
using Bestmix.Domain.Dtos.Copy;
using Bestmix.Domain.Enums;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects.Formulas;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainTypes;
using Bestmix.Frontend.ViewModels.Interfaces;
using Bestmix.Frontend.ViewModels.Wizard.Copy;
using Caliburn.Micro;

namespace Bestmix.Frontend.ViewModels.Helpers
{
    /// <summary>
    /// Generic over the formula type only so the copy context type matches. The helper holds no
    /// per-tree state, and all selection state lives in the IsSelected values of the items passed
    /// in.
    /// </summary>
    public class SelectiveFormulaCopyHelper<TFormula> where TFormula : Formula, IDomainObject
    {
        /// <summary>
        /// Supplies user settings, permissions, the grid builder, the ClientContext, ShowPrices and
        /// Refresh. If it also implements IHasInfoMessage, SelectionChanged and
        /// SetInfoTokenVisibility switch its info messages on and off.
        /// </summary>
        private readonly ViewModelBase _viewModelBase;

        /// <summary>
        /// Read once in the constructor, so a later change to the user setting is not seen by this
        /// helper instance.
        /// </summary>
        private readonly bool _savePreviousSolutionValues;

        /// <summary>
        /// Names of the items whose check change triggers the one-time restore of the target entity
        /// from its backup in SelectionChanged.
        /// </summary>
        private readonly List<string> _list = new List<string>
        {
            BestmixFormulaSelectionItem.GeneralData.Name,
            BestmixFormulaSelectionItem.Descriptions.Name,
            BestmixFormulaSelectionItem.Memo.Name,
            BestmixFormulaSelectionItem.InputResultParameters.Name,
            BestmixFormulaSelectionItem.Settings.Name
        };

        public SelectiveFormulaCopyHelper(ViewModelBase viewModelBase)
        {
            _viewModelBase = viewModelBase;
            // A missing key, or a value that deserializes to null, becomes false through
            // GetValueOrDefault, which hides the previous-solution-values item.
            _savePreviousSolutionValues = _viewModelBase.UserSettingsService.Data
                .GetValueForKey(UserSettingKey.UserSettingsGeneral_AlwaysSavePreviousSolution.Name).FromJson<bool?>()
                .GetValueOrDefault();
        }

        /// <summary>
        /// The ids are fixed and are matched against saved user-setting tuples in
        /// ApplyCheckedStateForSelection, so changing an id makes stored selections land on the
        /// wrong node. The tree shape comes only from each item's parent id. For example,
        /// Composition has id 9 and parent 1, and its child MinimumMaximumMaterialConstraints has
        /// id 26 and parent 9. Ids 37 to 49 are assigned to items declared between lower ids, so
        /// ids do not follow declaration order.
        /// </summary>
        public List<FormulaSelectionItem> CreateHierarchy(FormulaCopyContext<TFormula> formulaCopyContext,
            string domainTypeName, FormulaSelectionItemPopulationType formulaSelectionItemPopulationType = FormulaSelectionItemPopulationType.Default)
        {
            // With a null context, every type-dependent choice below is made from domainTypeName.
            // Otherwise most choices are made from the source entity's list type.
            var passingNull = formulaCopyContext == null;

            // Root of the tree. It is the only item with a null parent, and SelectionChanged
            // treats unchecking it as clearing everything.
            var root = new FormulaSelectionItem(1, BestmixFormulaSelectionItem.AllItems.Name, parentId: null);
            // The variable is called userSettings but holds the General node. Items 3 to 5 hang
            // under it.
            var userSettings = new FormulaSelectionItem(2, BestmixFormulaSelectionItem.General.Name, root.Id);
            var generalData = new FormulaSelectionItem(3, BestmixFormulaSelectionItem.GeneralData.Name, userSettings.Id);
            var descriptions =
                new FormulaSelectionItem(4, BestmixFormulaSelectionItem.Descriptions.Name, userSettings.Id);
            var memo = new FormulaSelectionItem(5, BestmixFormulaSelectionItem.Memo.Name, userSettings.Id);
            // The variable is called settings but holds the Parameters node. Its children are
            // InputResultParameters (7) and the Settings item, held in the variable options (8).
            var settings = new FormulaSelectionItem(6, BestmixFormulaSelectionItem.Parameters.Name, root.Id);

            var inputResultsParameters = new FormulaSelectionItem(7, BestmixFormulaSelectionItem.InputResultParameters.Name, settings.Id);

            var options = new FormulaSelectionItem(8, BestmixFormulaSelectionItem.Settings.Name, settings.Id);
            var composition = new FormulaSelectionItem(9, BestmixFormulaSelectionItem.Composition.Name, root.Id);
            var analysis = new FormulaSelectionItem(10, BestmixFormulaSelectionItem.Analysis.Name, root.Id);
            // NutrientConstraints (11) is a group under Analysis (10), and items 28 to 30 hang
            // under it below.
            var nutrientConstraints = new FormulaSelectionItem(11, BestmixFormulaSelectionItem.NutrientConstraints.Name, analysis.Id);
            var targetValues =
                new FormulaSelectionItem(12, BestmixFormulaSelectionItem.TargetValues.Name, analysis.Id);
            var constraints = new FormulaSelectionItem(13, BestmixFormulaSelectionItem.GeneralConstraints.Name, root.Id);
            var previousSolutionValues =
                new FormulaSelectionItem(14, BestmixFormulaSelectionItem.PreviousSolutionValues.Name, root.Id);
            var referenceValues = new FormulaSelectionItem(15, BestmixFormulaSelectionItem.ReferenceValues.Name, root.Id);

            var productionParameters = new FormulaSelectionItem(16, BestmixFormulaSelectionItem.ProductionParameters.Name, root.Id);

            var recipePricelists = new FormulaSelectionItem(17, BestmixFormulaSelectionItem.RecipePriceLists.Name, root.Id);
            var loadingSheetData = new FormulaSelectionItem(18, BestmixFormulaSelectionItem.LoadingSheetData.Name, root.Id);
            var feedingSheetData = new FormulaSelectionItem(19, BestmixFormulaSelectionItem.FeedingSheetData.Name, root.Id);
            var library = new FormulaSelectionItem(20, BestmixFormulaSelectionItem.Library.Name, root.Id);
            var productMasters = new FormulaSelectionItem(21, BestmixFormulaSelectionItem.ProductMasters.Name, root.Id);

            var declarationSettings = new FormulaSelectionItem(22, BestmixFormulaSelectionItem.DeclarationSettings.Name, root.Id);
            var recipeDeclaration = new FormulaSelectionItem(23, BestmixFormulaSelectionItem.RecipeDeclaration.Name, root.Id);

            var listOfIngredientSettings = new FormulaSelectionItem(24, BestmixFormulaSelectionItem.ListOfIngredientSettings.Name, root.Id);

            var packagingSets = new FormulaSelectionItem(37, BestmixFormulaSelectionItem.PackagingSets.Name, root.Id);

            var otherCompositionConstraints =
                new FormulaSelectionItem(25, BestmixFormulaSelectionItem.OtherCompositionConstraints.Name, composition.Id);
            var minimumMaximumMaterialConstraints =
                new FormulaSelectionItem(26, BestmixFormulaSelectionItem.MinimumMaximumMaterialConstraints.Name, composition.Id);
            var lowerUpperLimitsMaterialConstraints =
                new FormulaSelectionItem(27, BestmixFormulaSelectionItem.LowerUpperLimitsMaterialConstraints.Name, composition.Id);

            // Consolidated composition constraints sit one level deeper than the material
            // constraints. Group 38 is under Composition, with children 39 and 40. The internal
            // and consolidated groups below follow the same pattern.
            var consolidatedCompositionConstraints =
                new FormulaSelectionItem(38, BestmixFormulaSelectionItem.ConsolidatedCompositionContraints.Name, composition.Id);
            var minimumMaximumConsolidatedCompositionConstraints =
                new FormulaSelectionItem(39, BestmixFormulaSelectionItem.MinimumMaximumConsolidatedCompositionConstraints.Name, consolidatedCompositionConstraints.Id);
            var lowerUpperLimitsConsolidatedCompositionConstraints =
                new FormulaSelectionItem(40, BestmixFormulaSelectionItem.LowerUpperLimitsConsolidatedCompositionConstraints.Name, consolidatedCompositionConstraints.Id);

            var internalConstraints =
                new FormulaSelectionItem(41, BestmixFormulaSelectionItem.InternalConstraints.Name, composition.Id);
            var minimumMaximumInternalConstraints =
                new FormulaSelectionItem(44, BestmixFormulaSelectionItem.MinimumMaximumInternalConstraints.Name, internalConstraints.Id);
            var lowerUpperLimitsInternalConstraints =
                new FormulaSelectionItem(45, BestmixFormulaSelectionItem.LowerUpperLimitsInternalConstraints.Name, internalConstraints.Id);

            var consolidatedInternalConstraints =
                new FormulaSelectionItem(42, BestmixFormulaSelectionItem.ConsolidatedInternalConstraints.Name, composition.Id);
            var minimumMaximumConsolidatedInternalConstraints =
                new FormulaSelectionItem(46, BestmixFormulaSelectionItem.MinimumMaximumConsolidatedInternalConstraints.Name, consolidatedInternalConstraints.Id);
            var lowerUpperLimitsConsolidatedInternalConstraints =
                new FormulaSelectionItem(47, BestmixFormulaSelectionItem.LowerUpperLimitsConsolidatedInternalConstraints.Name, consolidatedInternalConstraints.Id);

            var consolidatedExternalConstraints =
                new FormulaSelectionItem(43, BestmixFormulaSelectionItem.ConsolidatedExternalConstraints.Name, composition.Id);
            var minimumMaximumConsolidatedExternalConstraints =
                new FormulaSelectionItem(48, BestmixFormulaSelectionItem.MinimumMaximumConsolidatedExternalConstraints.Name, consolidatedExternalConstraints.Id);
            var lowerUpperLimitsConsolidatedExternalConstraints =
                new FormulaSelectionItem(49, BestmixFormulaSelectionItem.LowerUpperLimitsConsolidatedExternalConstraints.Name, consolidatedExternalConstraints.Id);

            var otherNutrientConstraints =
                new FormulaSelectionItem(28, BestmixFormulaSelectionItem.OtherNutrientConstraints.Name, nutrientConstraints.Id);
            var minimumMaximumNutrientConstraints =
                new FormulaSelectionItem(29, BestmixFormulaSelectionItem.MinimumMaximumNutrientConstraints.Name, nutrientConstraints.Id);
            var lowerUpperLimitsNutrientConstraints =
                new FormulaSelectionItem(30, BestmixFormulaSelectionItem.LowerUpperLimitsNutrientConstraints.Name, nutrientConstraints.Id);

            var allergens = new FormulaSelectionItem(31, BestmixFormulaSelectionItem.Allergens.Name, root.Id);
            var servings = new FormulaSelectionItem(32, BestmixFormulaSelectionItem.Servings.Name, root.Id);
            var claims = new FormulaSelectionItem(33, BestmixFormulaSelectionItem.Claims.Name, root.Id);
            var forecast =  new FormulaSelectionItem(34, BestmixFormulaSelectionItem.Forecast.Name, root.Id);
            var measures =  new FormulaSelectionItem(35, BestmixFormulaSelectionItem.Measures.Name, root.Id);
            var links = new FormulaSelectionItem(36, BestmixFormulaSelectionItem.Links.Name, root.Id);

            // Every item is constructed on each call, but only the ones added to this list are
            // returned. Each item added in either mode has its parent added as well.
            var formulaSelectionItems = new List<FormulaSelectionItem>();

            // Default mode builds the tree for an interactive copy. Its content depends on the
            // copy type, the source entity and several settings.
            if (formulaSelectionItemPopulationType == FormulaSelectionItemPopulationType.Default)
            {
                formulaSelectionItems.Add(root);
                formulaSelectionItems.Add(userSettings);
                formulaSelectionItems.Add(generalData);
                formulaSelectionItems.Add(descriptions);
                formulaSelectionItems.Add(memo);
                formulaSelectionItems.Add(settings);
                // A specification copy leaves out InputResultParameters, although its parent
                // Parameters and its sibling Settings are still added.
                if (passingNull || formulaCopyContext.CustomCopyType != CustomCopyType.SpecifcationCopy) formulaSelectionItems.Add(inputResultsParameters);
                formulaSelectionItems.Add(options);

                // This check uses domainTypeName even when a context is given, so the caller must
                // pass a type name that matches the source.
                if (domainTypeName == BestmixDomainType.Recipe.Name)
                {
                    formulaSelectionItems.Add(library);
                    formulaSelectionItems.Add(allergens);
                    formulaSelectionItems.Add(claims);
                    formulaSelectionItems.Add(servings);
                }
                formulaSelectionItems.Add(composition);
                formulaSelectionItems.Add(otherCompositionConstraints);
                formulaSelectionItems.Add(minimumMaximumMaterialConstraints);
                formulaSelectionItems.Add(lowerUpperLimitsMaterialConstraints);
                formulaSelectionItems.Add(analysis);
                formulaSelectionItems.Add(nutrientConstraints);
                formulaSelectionItems.Add(otherNutrientConstraints);
                formulaSelectionItems.Add(minimumMaximumNutrientConstraints);
                formulaSelectionItems.Add(lowerUpperLimitsNutrientConstraints);

                formulaSelectionItems.Add(consolidatedCompositionConstraints);
                formulaSelectionItems.Add(minimumMaximumConsolidatedCompositionConstraints);
                formulaSelectionItems.Add(lowerUpperLimitsConsolidatedCompositionConstraints);
                formulaSelectionItems.Add(internalConstraints);
                formulaSelectionItems.Add(minimumMaximumInternalConstraints);
                formulaSelectionItems.Add(lowerUpperLimitsInternalConstraints);
                formulaSelectionItems.Add(consolidatedInternalConstraints);
                formulaSelectionItems.Add(minimumMaximumConsolidatedInternalConstraints);
                formulaSelectionItems.Add(lowerUpperLimitsConsolidatedInternalConstraints);
                formulaSelectionItems.Add(consolidatedExternalConstraints);
                formulaSelectionItems.Add(minimumMaximumConsolidatedExternalConstraints);
                formulaSelectionItems.Add(lowerUpperLimitsConsolidatedExternalConstraints);
                formulaSelectionItems.Add(targetValues);

                // A specification copy skips this whole block. The tree then holds only the
                // General, Parameters, Composition and Analysis branches, plus target values and
                // the recipe-only items added above.
                if (passingNull || formulaCopyContext.CustomCopyType != CustomCopyType.SpecifcationCopy)
                {
                    // Without a context, any ration type name qualifies. With a context, the
                    // source must be a ListRation with FormulateAsConcentrate true. A ListRecipe
                    // source gives null from the as-cast, null == true is false, and the item is
                    // left out.
                    if ((passingNull && domainTypeName == BestmixDomainType.Ration.Name) ||
                        (!passingNull && (formulaCopyContext.SourceEntity as ListRation)?.FormulateAsConcentrate == true))
                    {
                        formulaSelectionItems.Add(constraints);
                    }

                    // Shown only when the user setting read in the constructor is true.
                    if (_savePreviousSolutionValues) formulaSelectionItems.Add(previousSolutionValues);

                    formulaSelectionItems.Add(referenceValues);
                    formulaSelectionItems.Add(productionParameters);

                    // Recipe price lists need all three conditions: prices shown, a recipe source
                    // (or recipe type name when there is no context), and the RecipePricelist
                    // feature.
                    if (_viewModelBase.ShowPrices)
                    {
                        if ((passingNull && domainTypeName == BestmixDomainType.Recipe.Name) ||
                            (!passingNull && formulaCopyContext.SourceEntity is ListRecipe))
                        {
                            if (_viewModelBase.Permissions.HasFeature(BestmixFeature.RecipePricelist))
                            {
                                formulaSelectionItems.Add(recipePricelists);
                            }
                        }
                    }

                    if ((passingNull && domainTypeName == BestmixDomainType.Recipe.Name) ||
                        (!passingNull && formulaCopyContext.SourceEntity is ListRecipe))
                    {
                        formulaSelectionItems.Add(forecast);
                    }

                    formulaSelectionItems.Add(loadingSheetData);

                    // Feeding sheet data appears for any ration type name without a context. With
                    // a context, it needs a ListRation of the AbsoluteRation subtype, so a
                    // concentrate ration without that subtype gets no feeding sheet item.
                    if ((passingNull && domainTypeName == BestmixDomainType.Ration.Name) ||
                        (!passingNull && (formulaCopyContext.SourceEntity as ListRation)?.DomainSubTypeName ==
                                          BestmixRationSubType.AbsoluteRation.Name))
                    {
                        formulaSelectionItems.Add(feedingSheetData);
                    }

                    // Like the library block, this decides by domainTypeName rather than by the
                    // source entity.
                    if (domainTypeName == BestmixDomainType.Recipe.Name)
                    {
                        formulaSelectionItems.Add(productMasters);
                        formulaSelectionItems.Add(declarationSettings);
                        formulaSelectionItems.Add(recipeDeclaration);
                        formulaSelectionItems.Add(listOfIngredientSettings);
                        
                        // A new ApplicationSettings is created on each call, so packaging is read
                        // from the client context at the time of the call.
                        if (new ApplicationSettings(_viewModelBase.ClientContext).EnablePackaging)
                        {
                            formulaSelectionItems.Add(packagingSets);
                        }

                        if (_viewModelBase.Permissions.HasFeature(BestmixFeature.Food))
                        {
                            formulaSelectionItems.Add(measures);
                        }
                    }
                    formulaSelectionItems.Add(links);
                }
            }
            else if (formulaSelectionItemPopulationType ==
                     FormulaSelectionItemPopulationType.PostProcessingMultipleSites)
            {
                // This mode ignores the copy context, the domain type, the previous-solution user
                // setting and permissions. It returns a fixed subset without the General branch,
                // with Forecast and Library included for any type.
                formulaSelectionItems.Add(root);
                formulaSelectionItems.Add(settings);
                formulaSelectionItems.Add(inputResultsParameters);
                formulaSelectionItems.Add(options);
                formulaSelectionItems.Add(library);
                formulaSelectionItems.Add(composition);
                formulaSelectionItems.Add(otherCompositionConstraints);
                formulaSelectionItems.Add(minimumMaximumMaterialConstraints);
                formulaSelectionItems.Add(lowerUpperLimitsMaterialConstraints);

                formulaSelectionItems.Add(consolidatedCompositionConstraints);
                formulaSelectionItems.Add(minimumMaximumConsolidatedCompositionConstraints);
                formulaSelectionItems.Add(lowerUpperLimitsConsolidatedCompositionConstraints);
                formulaSelectionItems.Add(internalConstraints);
                formulaSelectionItems.Add(minimumMaximumInternalConstraints);
                formulaSelectionItems.Add(lowerUpperLimitsInternalConstraints);
                formulaSelectionItems.Add(consolidatedInternalConstraints);
                formulaSelectionItems.Add(minimumMaximumConsolidatedInternalConstraints);
                formulaSelectionItems.Add(lowerUpperLimitsConsolidatedInternalConstraints);
                formulaSelectionItems.Add(consolidatedExternalConstraints);
                formulaSelectionItems.Add(minimumMaximumConsolidatedExternalConstraints);
                formulaSelectionItems.Add(lowerUpperLimitsConsolidatedExternalConstraints);
                formulaSelectionItems.Add(analysis);
                formulaSelectionItems.Add(nutrientConstraints);
                formulaSelectionItems.Add(otherNutrientConstraints);
                formulaSelectionItems.Add(minimumMaximumNutrientConstraints);
                formulaSelectionItems.Add(lowerUpperLimitsNutrientConstraints);
                formulaSelectionItems.Add(targetValues);
                formulaSelectionItems.Add(forecast);
                formulaSelectionItems.Add(links);
            }

            // Any other population type value returns an empty list.
            return formulaSelectionItems;
        }

        /// <summary>
        /// The lambda captures the same enumerable that is handed to SelectionChanged. Cascaded
        /// IsSelected changes are therefore made on the objects the tree shows. The enumerable
        /// should be a materialized list, since a re-evaluated query would yield new objects.
        /// </summary>
        public INorrorelGridContext CreateTreeViewContext(
            IEnumerable<FormulaSelectionItem> formulaSelectionItems,
            FormulaCopyContext<TFormula> formulaCopyContext = null, Func<Task> selectionChangedHandler = null)
        {
            var gridContext =
                _viewModelBase.GridContextBuilder.CreateTreeContext(() => formulaSelectionItems, null, null, true);
            gridContext.ShowCheckBoxes = true;
            // Asks the grid to recurse a node's check to its children. The dependency cascade
            // across branches is done separately in SelectionChanged.
            gridContext.CheckBoxRecurseSelection = true;
            gridContext.HighlightItemOnHover = false;
            // The internal cascade runs to completion before the caller's handler. The caller
            // therefore sees the selection after dependent items have already been checked or
            // cleared.
            gridContext.NodeCheckHandler = async o =>
            {
                await SelectionChanged(o, formulaSelectionItems, formulaCopyContext);
                if (selectionChangedHandler != null)
                {
                    await selectionChangedHandler.Invoke();
                }
            };
            // The checkbox is bound by property name, so renaming IsSelected on
            // FormulaSelectionItem would silently break the binding.
            gridContext.CheckboxFieldName = "IsSelected";

            return gridContext;
        }

        /// <summary>
        /// The grid hands over the checked node as object. This overload casts it with as and
        /// forwards it to the typed overload.
        /// </summary>
        private async Task SelectionChanged(object selectionValue,
            IEnumerable<FormulaSelectionItem> formulaSelectionItems, FormulaCopyContext<TFormula> formulaCopyContext)
        {
            await SelectionChanged(selectionValue as FormulaSelectionItem, formulaSelectionItems, formulaCopyContext);
        }

        /// <summary>
        /// IsSelected is a nullable bool, where null is a partial state. Each rule matches an exact
        /// true or false and a name. Most rules return after their cascade, so at most one cascade
        /// runs per change. The two constraint info-message rules do not return and fall through to
        /// the final completed task.
        /// </summary>
        private Task SelectionChanged(FormulaSelectionItem arg, IEnumerable<FormulaSelectionItem> formulaSelectionItems,
            FormulaCopyContext<TFormula> formulaCopyContext)
        {
            // Unchecking the root sets IsSelected false on every item in the list directly,
            // without relying on the grid's recursion.
            if (arg.IsSelected == false && arg.FormulaSelectionItemName == BestmixFormulaSelectionItem.AllItems.Name)
            {
                foreach (var s in formulaSelectionItems)
                {
                    s.IsSelected = false;
                }
            }

            // The restore happens at most once. When RefreshTargetEntity is set and the changed
            // item is one of the names in _list, the target is overwritten from the backup and the
            // flag is cleared. Later changes therefore leave the target alone.
            if (formulaCopyContext != null)
            {
                if (formulaCopyContext.RefreshTargetEntity)
                {
                    if (_list.Contains(arg.FormulaSelectionItemName))
                    {
                        formulaCopyContext.TargetEntity.OverwriteFrom(formulaCopyContext.BackupEntity, false);
                        formulaCopyContext.RefreshTargetEntity = false;
                    }
                }
            }

            // Lookups are by name. An item not built for this domain type or mode, such as
            // RecipeDeclaration for a ration, comes back null. CheckRelatedItems skips null
            // entries.
            var referenceValues = formulaSelectionItems.FirstOrDefault(x =>
                x.FormulaSelectionItemName == BestmixFormulaSelectionItem.ReferenceValues.Name);
            var previousSolutionValues = formulaSelectionItems.FirstOrDefault(x =>
                x.FormulaSelectionItemName == BestmixFormulaSelectionItem.PreviousSolutionValues.Name);
            var loadingSheetData = formulaSelectionItems.FirstOrDefault(x =>
                x.FormulaSelectionItemName == BestmixFormulaSelectionItem.LoadingSheetData.Name);
            var feedingSheetData = formulaSelectionItems.FirstOrDefault(x =>
                           x.FormulaSelectionItemName == BestmixFormulaSelectionItem.FeedingSheetData.Name);
            var inputResultsParameters = formulaSelectionItems.FirstOrDefault(x =>
                x.FormulaSelectionItemName == BestmixFormulaSelectionItem.InputResultParameters.Name);
            var composition = formulaSelectionItems.FirstOrDefault(x =>
                x.FormulaSelectionItemName == BestmixFormulaSelectionItem.Composition.Name);
            var productMasters = formulaSelectionItems.FirstOrDefault(x =>
                x.FormulaSelectionItemName == BestmixFormulaSelectionItem.ProductMasters.Name);
            var declarationSettings = formulaSelectionItems.FirstOrDefault(x =>
                x.FormulaSelectionItemName == BestmixFormulaSelectionItem.DeclarationSettings.Name);
            var recipeDeclaration = formulaSelectionItems.FirstOrDefault(x =>
                x.FormulaSelectionItemName == BestmixFormulaSelectionItem.RecipeDeclaration.Name);
            var listOfIngredientSettings = formulaSelectionItems.FirstOrDefault(x =>
                x.FormulaSelectionItemName == BestmixFormulaSelectionItem.ListOfIngredientSettings.Name);

            // Selecting an item that depends on data also selects that data's prerequisite. Here,
            // previous solution values pull in Composition.
            if (arg.IsSelected == true &&
                arg.FormulaSelectionItemName == BestmixFormulaSelectionItem.PreviousSolutionValues.Name)
            {
                return CheckRelatedItems(arg, new List<FormulaSelectionItem> {composition}, true);
            }

            // Reference values need both Composition and InputResultParameters, so checking it
            // checks both. The matching reverse rules are the Composition and
            // InputResultParameters unchecks below.
            if (arg.IsSelected == true &&
                arg.FormulaSelectionItemName == BestmixFormulaSelectionItem.ReferenceValues.Name)
            {
                return CheckRelatedItems(arg, new List<FormulaSelectionItem> {composition, inputResultsParameters}, true);
            }

            if (arg.IsSelected == true &&
                arg.FormulaSelectionItemName == BestmixFormulaSelectionItem.LoadingSheetData.Name)
            {
                return CheckRelatedItems(arg, new List<FormulaSelectionItem> {composition}, true);
            }

            if (arg.IsSelected == true &&
                arg.FormulaSelectionItemName == BestmixFormulaSelectionItem.FeedingSheetData.Name)
            {
                return CheckRelatedItems(arg, new List<FormulaSelectionItem> { composition }, true);
            }

            // Unchecking Composition clears everything that needs it: previous solution values,
            // reference values, loading and feeding sheet data, recipe declaration and
            // list-of-ingredient settings. It does not clear declaration settings or product
            // masters.
            if (arg.IsSelected == false &&
                arg.FormulaSelectionItemName == BestmixFormulaSelectionItem.Composition.Name)
            {
                return CheckRelatedItems(arg,
                    new List<FormulaSelectionItem> {previousSolutionValues, referenceValues, loadingSheetData, feedingSheetData, recipeDeclaration, listOfIngredientSettings},
                    false);
            }

            if (arg.IsSelected == false &&
                arg.FormulaSelectionItemName == BestmixFormulaSelectionItem.InputResultParameters.Name)
            {
                return CheckRelatedItems(arg, new List<FormulaSelectionItem> {referenceValues}, false);
            }

            // Unchecking ProductMasters clears declaration settings and list-of-ingredient
            // settings, which both require it when checked. RecipeDeclaration is left as it is.
            if (arg.IsSelected == false &&
                arg.FormulaSelectionItemName == BestmixFormulaSelectionItem.ProductMasters.Name)
            {
                return CheckRelatedItems(arg, new List<FormulaSelectionItem> {declarationSettings, listOfIngredientSettings}, false);
            }

            // The null check keeps the (bool) cast from running on a partial state. A partial
            // state leaves the info message unchanged.
            if (arg.IsSelected != null &&
                arg.FormulaSelectionItemName == BestmixFormulaSelectionItem.OtherCompositionConstraints.Name)
            {
                if (_viewModelBase is IHasInfoMessage hasInfoMessage)
                {
                    hasInfoMessage.InfoMessageCompositionConstraintsIsVisible = (bool) arg.IsSelected;
                }
            }

            if (arg.IsSelected != null &&
                arg.FormulaSelectionItemName == BestmixFormulaSelectionItem.OtherNutrientConstraints.Name)
            {
                if (_viewModelBase is IHasInfoMessage hasInfoMessage)
                {
                    hasInfoMessage.InfoMessageNutrientConstraintsIsVisible = (bool) arg.IsSelected;
                }
            }

            if (arg.IsSelected == true &&
                arg.FormulaSelectionItemName == BestmixFormulaSelectionItem.RecipeDeclaration.Name)
            {
                return CheckRelatedItems(arg, new List<FormulaSelectionItem> {composition}, true);
            }

            // Checking declaration settings shows its info message and checks ProductMasters,
            // which the ProductMasters uncheck rule relies on.
            if (arg.IsSelected == true &&
                arg.FormulaSelectionItemName == BestmixFormulaSelectionItem.DeclarationSettings.Name)
            {
                if (_viewModelBase is IHasInfoMessage hasInfoMessage)
                {
                    hasInfoMessage.InfoMessageDeclarationSettingsIsVisible = true;
                }
                return CheckRelatedItems(arg, new List<FormulaSelectionItem> {productMasters}, true);
            }

            // Unchecking declaration settings hides its message and clears list-of-ingredient
            // settings, because that item requires declaration settings to be checked.
            if (arg.IsSelected == false &&
                arg.FormulaSelectionItemName == BestmixFormulaSelectionItem.DeclarationSettings.Name)
            {
                if (_viewModelBase is IHasInfoMessage hasInfoMessage)
                {
                    hasInfoMessage.InfoMessageDeclarationSettingsIsVisible = false;
                }
                return CheckRelatedItems(arg, new List<FormulaSelectionItem> {listOfIngredientSettings}, false);
            }

            // List-of-ingredient settings needs ProductMasters, declaration settings and
            // Composition. All three are checked here, which is the inverse of the three uncheck
            // rules that clear it.
            if (arg.IsSelected == true &&
                arg.FormulaSelectionItemName == BestmixFormulaSelectionItem.ListOfIngredientSettings.Name)
            {
                if (_viewModelBase is IHasInfoMessage hasInfoMessage)
                {
                    hasInfoMessage.InfoMessageListOfIngredientSettingsIsVisible = true;
                }
                return CheckRelatedItems(arg, new List<FormulaSelectionItem> { productMasters, declarationSettings, composition }, true);
            }

            if (arg.IsSelected == false &&
                arg.FormulaSelectionItemName == BestmixFormulaSelectionItem.ListOfIngredientSettings.Name)
            {
                if (_viewModelBase is IHasInfoMessage hasInfoMessage)
                {
                    hasInfoMessage.InfoMessageListOfIngredientSettingsIsVisible = false;
                }
            }

            return Task.CompletedTask;
        }

        /// <summary>
        /// Sets IsSelected to action on every non-null related item, with no recursion of its own.
        /// It finishes synchronously and returns a completed task to fit the async handler chain.
        /// </summary>
        private Task CheckRelatedItems(FormulaSelectionItem arg, List<FormulaSelectionItem> relatedFormulaSelectionItems, bool action)
        {
            foreach (var citem in relatedFormulaSelectionItems)
            {
                if (citem != null)
                {
                    citem.IsSelected = action;
                }
            }

            relatedFormulaSelectionItems.Add(arg);

            return Task.CompletedTask;
        }

        /// <summary>
        /// The setting is stored as JSON, a list of (item id, selected state) tuples. A missing or
        /// null value becomes an empty list, which selects everything downstream. The HashSet drops
        /// exact duplicate pairs because Tuple compares by value. Two entries for the same id with
        /// different states are both kept, and the later lookup takes whichever comes first.
        /// </summary>
        public async Task ApplyUserSetting(string selectionUserSettingsKey,
            List<FormulaSelectionItem> formulaSelectionItems)
        {
            var selections =
                _viewModelBase.UserSettingsService.Data.GetValueForKey(selectionUserSettingsKey)
                    .FromJson<List<Tuple<int, bool?>>>() ?? new List<Tuple<int, bool?>>();
            var cleanedSelections = new HashSet<Tuple<int, bool?>>();
            cleanedSelections.AddRange(selections);
            await ApplyCheckedStateForSelection(cleanedSelections.ToList(), formulaSelectionItems);
        }

        /// <summary>
        /// With saved selections, every item without a saved entry is unchecked, and the others get
        /// their saved state, including null for partial. For example, [(1,true),(9,false)] checks
        /// the root, unchecks Composition and unchecks all the rest. With no saved selections,
        /// every item is checked and Refresh is not called.
        /// </summary>
        private Task ApplyCheckedStateForSelection(IList<Tuple<int, bool?>> selections,
            List<FormulaSelectionItem> formulaSelectionItems)
        {
            if (selections != null && selections.Any())
            {
                foreach (var formulaSelectionItem in formulaSelectionItems)
                {
                    var tuple =
                        selections.FirstOrDefault(s => s.Item1 == formulaSelectionItem.Id);
                    if (tuple == null)
                    {
                        formulaSelectionItem.IsSelected = false;
                    }
                    else
                    {
                        // The tuple is known to be non-null in this branch. A saved null state
                        // restores the partial state rather than false.
                        formulaSelectionItem.IsSelected = tuple?.Item2;
                    }
                }

                _viewModelBase.Refresh();
            }
            else
            {
                foreach (var formulaSelectionItem in formulaSelectionItems)
                {
                    formulaSelectionItem.IsSelected = true;
                }
            }
            return Task.CompletedTask;
        }

        /// <summary>
        /// Appends seven items with the same ids and names CreateHierarchy uses (7, 13, 14, 15, 16,
        /// 18, 19). They are built with the three-argument constructor whose last argument is
        /// false. Nothing checks for existing entries, so calling this on a list that already holds
        /// these items adds duplicates.
        /// </summary>
        public static void EnrichCopyArgumentForCopyRecipeToRation(List<FormulaSelectionItem> formulaSelectionItems)
        {
            var list = new List<FormulaSelectionItem>();

            var inputResultsParameters = new FormulaSelectionItem(7, BestmixFormulaSelectionItem.InputResultParameters.Name,
                false);
            var constraints =
                new FormulaSelectionItem(13, BestmixFormulaSelectionItem.GeneralConstraints.Name, false);
            var previousSolutionValues =
                new FormulaSelectionItem(14, BestmixFormulaSelectionItem.PreviousSolutionValues.Name, false);

            var referenceValues =
                new FormulaSelectionItem(15, BestmixFormulaSelectionItem.ReferenceValues.Name, false);
            var productionParameters =
                new FormulaSelectionItem(16, BestmixFormulaSelectionItem.ProductionParameters.Name, false);
            var loadingSheetData = new FormulaSelectionItem(18, BestmixFormulaSelectionItem.LoadingSheetData.Name, false);
            var feedingSheetData = new FormulaSelectionItem(19, BestmixFormulaSelectionItem.FeedingSheetData.Name, false);

            list.Add(inputResultsParameters);
            list.Add(constraints);
            list.Add(previousSolutionValues);

            list.Add(referenceValues);
            list.Add(productionParameters);
            list.Add(loadingSheetData);
            list.Add(feedingSheetData);


            formulaSelectionItems.AddRange(list);
        }

        /// <summary>
        /// Copies DisplaySequence from the matching BestmixFormulaSelectionItem by name. Items
        /// whose name is not found keep their current sequence.
        /// </summary>
        public void SetSequence(List<FormulaSelectionItem> formulaSelectionItems)
        {
            var bestmixFormulaSelectionItems = BestmixFormulaSelectionItem.GetAll();
            foreach (var formulaSelectionItem in formulaSelectionItems)
            {
                var bestmixFormulaSelectionItem =
                    bestmixFormulaSelectionItems.FirstOrDefault(x => x.Name == formulaSelectionItem.FormulaSelectionItemName);
                if (bestmixFormulaSelectionItem != null)
                {
                    formulaSelectionItem.DisplaySequence = bestmixFormulaSelectionItem.DisplaySequence;                    
                }
            }
        }

        /// <summary>
        /// Sets all four info flags from the current selection. A missing item or a partial (null)
        /// state gives false. This is needed after ApplyCheckedStateForSelection or
        /// AddMissingSelectionItems, because neither of those updates the info messages.
        /// </summary>
        public void SetInfoTokenVisibility(List<FormulaSelectionItem> formulaSelectionItems)
        {
            if (_viewModelBase is IHasInfoMessage hasInfoMessage)
            {
                var compositionConstraints =
                    formulaSelectionItems.FirstOrDefault(x =>
                        x.FormulaSelectionItemName == BestmixFormulaSelectionItem.OtherCompositionConstraints.Name);
                var nutrientConstraints =
                    formulaSelectionItems.FirstOrDefault(x =>
                        x.FormulaSelectionItemName == BestmixFormulaSelectionItem.OtherNutrientConstraints.Name);
                var declarationSettings =
                    formulaSelectionItems.FirstOrDefault(x =>
                        x.FormulaSelectionItemName == BestmixFormulaSelectionItem.DeclarationSettings.Name);
                var listOfIngredientSettings =
                    formulaSelectionItems.FirstOrDefault(x =>
                        x.FormulaSelectionItemName == BestmixFormulaSelectionItem.ListOfIngredientSettings.Name);

                hasInfoMessage.InfoMessageCompositionConstraintsIsVisible = compositionConstraints?.IsSelected == true;
                hasInfoMessage.InfoMessageNutrientConstraintsIsVisible = nutrientConstraints?.IsSelected == true;
                hasInfoMessage.InfoMessageDeclarationSettingsIsVisible = declarationSettings?.IsSelected == true;
                hasInfoMessage.InfoMessageListOfIngredientSettingsIsVisible = listOfIngredientSettings?.IsSelected == true;
            }
        }

        /// <summary>
        /// Rebuilds the default hierarchy with a null context, so type-dependent items follow
        /// configuration.DomainTypeName and the current user setting, permissions and application
        /// settings. Stored states are carried over by name. Items new to the hierarchy start
        /// unchecked, and stored items no longer in the hierarchy are dropped. For example, a
        /// stored ration configuration without FeedingSheetData gets that item added unchecked.
        /// </summary>
        public void AddMissingSelectionItems(Configuration configuration)
        {
            var formulaSelectionItems = CreateHierarchy(null, configuration.DomainTypeName);

            var formulaSelectionItemsOfRecipeOrRationConfiguration = configuration.Selections.FormulaSelectionItems.ToList();

            foreach (var selectionItem in formulaSelectionItems)
            {
                var formulaSelectionItem =
                    formulaSelectionItemsOfRecipeOrRationConfiguration.FirstOrDefault(x =>
                        x.FormulaSelectionItemName == selectionItem.FormulaSelectionItemName);
                if (formulaSelectionItem != null)
                {
                    selectionItem.IsSelected = formulaSelectionItem.IsSelected;                    
                }
                else
                {
                    selectionItem.IsSelected = false;
                }
            }

            // The stored item objects are replaced by the freshly built ones, which carry the ids
            // and parent ids from CreateHierarchy rather than any stored ids.
            configuration.Selections.FormulaSelectionItems.Clear();
            configuration.Selections.FormulaSelectionItems.AddRange(formulaSelectionItems);
        }

        /// <summary>
        /// Selects which item set CreateHierarchy returns. Default gives the full tree that depends
        /// on context and settings, and PostProcessingMultipleSites gives the fixed subset.
        /// </summary>
        public enum FormulaSelectionItemPopulationType
        {
            Default,
            PostProcessingMultipleSites,
        }
    }
}
