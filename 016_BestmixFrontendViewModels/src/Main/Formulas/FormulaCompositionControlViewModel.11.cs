using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.Grid.Cells;
using Norrorel.Framework.Frontend.Enums;
using Norrorel.Framework.Frontend.Exceptions;
using Norrorel.Framework.Frontend.Helper;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Frontend.ViewModels.Base.Grid;
using Norrorel.Framework.Frontend.ViewModels.GridSelectionControl.PriceListGridSelection;
using Norrorel.Framework.Frontend.ViewModels.Log;
using Bestmix.Business.Calculation;
using Bestmix.Business.Helpers.UnitConverter;
using Bestmix.Business.Helpers.UnitConverter.ValueConverter;
using Bestmix.Business.Services.ApiServices.NorrorelGridControlEventApiService.Command;
using Bestmix.Business.SharedFunctionExecutors;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjectFunctionPermissions;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainObjects.System;
using Bestmix.Domain.Dtos;
using Bestmix.Domain.Dtos.Debug;
using Bestmix.Domain.Dtos.Formulas;
using Bestmix.Domain.Dtos.Formulas.Dialogs;
using Bestmix.Domain.Dtos.ProductMaster;
using Bestmix.Domain.Dtos.Search;
using Bestmix.Domain.Enums;
using Bestmix.Domain.FunctionArguments;
using Bestmix.Domain.FunctionArguments.Formulas;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.Helpers.DeclarationHelper;
using Bestmix.Domain.ListObjects.Formulas;
using Bestmix.Domain.Security;
using Bestmix.Domain.Security.FormulaEditLockStrategy;
using Bestmix.Domain.SharedFunctionArgs;
using Bestmix.Domain.SharedFunctions.Base;
using Bestmix.Domain.System;
using Bestmix.Domain.TranslateTokens;
using Bestmix.EquationKeywordParser.Parser;
using Bestmix.Frontend.ViewModels.Builders;
using Bestmix.Frontend.ViewModels.Common.CleanUp;
using Bestmix.Frontend.ViewModels.Common.CommentsControl;
using Bestmix.Frontend.ViewModels.Common.CommentsControl.Dialogs.Main;
using Bestmix.Frontend.ViewModels.Common.CostPriceMarginControl;
using Bestmix.Frontend.ViewModels.Common.CostPriceMarginControl.Dialogs.Main;
using Bestmix.Frontend.ViewModels.Common.DeclarationControl.Dialogs.Main;
using Bestmix.Frontend.ViewModels.Common.DeclarationControl.Dialogs.Sub;
using Bestmix.Frontend.ViewModels.Common.DocumentControl.Dialogs.Main;
using Bestmix.Frontend.ViewModels.Common.DocumentControl.Dialogs.Sub;
using Bestmix.Frontend.ViewModels.Common.DocumentControl.Helpers;
using Bestmix.Frontend.ViewModels.Common.DocumentPickerControl;
using Bestmix.Frontend.ViewModels.Common.GraphControl;
using Bestmix.Frontend.ViewModels.Common.GraphControl.Dialogs.Main;
using Bestmix.Frontend.ViewModels.Common.MultiUserDataControl;
using Bestmix.Frontend.ViewModels.Common.MultiUserDataControl.EntityLockHelper;
using Bestmix.Frontend.ViewModels.Common.MultiUserDataControl.Exceptions;
using Bestmix.Frontend.ViewModels.Common.MultiUserDataControl.MdcDialogBuilder;
using Bestmix.Frontend.ViewModels.Common.MultiUserDataControl.MdcPreviewHelper;
using Bestmix.Frontend.ViewModels.Common.TranslationControl;
using Bestmix.Frontend.ViewModels.Common.TranslationControl.Reporting;
using Bestmix.Frontend.ViewModels.Common.YieldAnalysis;
using Bestmix.Frontend.ViewModels.Common.YieldAnalysis.Dialogs.Main;
using Bestmix.Frontend.ViewModels.Constants;
using Bestmix.Frontend.ViewModels.Dtos.Copy;
using Bestmix.Frontend.ViewModels.Dtos.Formulas;
using Bestmix.Frontend.ViewModels.Dtos.Formulas.Grid;
using Bestmix.Frontend.ViewModels.Dtos.Ingredient;
using Bestmix.Frontend.ViewModels.Dtos.Messages;
using Bestmix.Frontend.ViewModels.Dtos.PriceComparison;
using Bestmix.Frontend.ViewModels.Dtos.TableSelectors;
using Bestmix.Frontend.ViewModels.Enums;
using Bestmix.Frontend.ViewModels.Extensions;
using Bestmix.Frontend.ViewModels.Helpers;
using Bestmix.Frontend.ViewModels.Helpers.ReverseFormulation;
using Bestmix.Frontend.ViewModels.Interfaces.Formulas;
using Bestmix.Frontend.ViewModels.Interfaces.UserSettingsPanelViewModel;
using Bestmix.Frontend.ViewModels.Main.Analysis.ChartControl.DataSelector;
using Bestmix.Frontend.ViewModels.Main.Analysis.ChartControl.TimeSelector;
using Bestmix.Frontend.ViewModels.Main.CommentControl.Dialog.Sub;
using Bestmix.Frontend.ViewModels.Main.CommunicationControl;
using Bestmix.Frontend.ViewModels.Main.CommunicationControl.Dialogs.Main;
using Bestmix.Frontend.ViewModels.Main.FinancialControl.Dialog.Main;
using Bestmix.Frontend.ViewModels.Main.FinancialControl.Dialog.Sub;
using Bestmix.Frontend.ViewModels.Main.Formulas.Controller;
using Bestmix.Frontend.ViewModels.Main.Formulas.Flyout.PackagingFlyout;
using Bestmix.Frontend.ViewModels.Main.Formulas.Grid;
using Bestmix.Frontend.ViewModels.Main.Formulas.Grid.Helper;
using Bestmix.Frontend.ViewModels.Main.Formulas.Grid.MarqueeSelection;
using Bestmix.Frontend.ViewModels.Main.Formulas.Grid.Validation;
using Bestmix.Frontend.ViewModels.Main.Formulas.GridSelectionControl;
using Bestmix.Frontend.ViewModels.Main.Formulas.Header;
using Bestmix.Frontend.ViewModels.Main.Formulas.Helper;
using Bestmix.Frontend.ViewModels.Main.Formulas.PriceComparer;
using Bestmix.Frontend.ViewModels.Main.Formulas.ProductMasterControl.Dialog.Main;
using Bestmix.Frontend.ViewModels.Main.Formulas.ProductMasterControl.Dialog.Sub;
using Bestmix.Frontend.ViewModels.Main.Formulas.RecipeSupplierMarkup.ViewModel;
using Bestmix.Frontend.ViewModels.Main.Formulas.SanityChecker;
using Bestmix.Frontend.ViewModels.Main.HeaderControl;
using Bestmix.Frontend.ViewModels.Main.HeaderControl.Dialog.Main;
using Bestmix.Frontend.ViewModels.Main.HeaderControl.Dialog.Sub;
using Bestmix.Frontend.ViewModels.Main.Reporting.Deklaration.Dialog.Main;
using Bestmix.Frontend.ViewModels.Main.SourcingControl.Dialog.Main;
using Bestmix.Frontend.ViewModels.Main.SourcingControl.Dialog.Sub;
using Bestmix.Frontend.ViewModels.Main.TraceabilityControl;
using Bestmix.Frontend.ViewModels.Main.TraceabilityControl.Dialog.Main;
using Bestmix.Frontend.ViewModels.Messages.Main;
using Bestmix.Frontend.ViewModels.Models.EWay;
using Bestmix.Frontend.ViewModels.Models.PriceChart;
using Bestmix.Frontend.ViewModels.UserSettings.Helper.EwayControl;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Business.Services.ApiServices.DocumentGenerationResultApiService.Query;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Enums.ChangeManagement;
using Bestmix.Domain.SharedFunctions;
using Bestmix.Frontend.ViewModels.CellRenderTemplateDto.MainMenu;
using Bestmix.Frontend.ViewModels.Dialogs.MessageBox;
using Bestmix.Frontend.ViewModels.Enums.PriceListsControl;
using Bestmix.Frontend.ViewModels.Helpers.DeclarationHelper;
using Bestmix.Frontend.ViewModels.Helpers.Export;
using Bestmix.Frontend.ViewModels.Interfaces;
using Bestmix.Frontend.ViewModels.ListObjects.CostModule;
using Bestmix.Frontend.ViewModels.ListObjects.Generic;
using Bestmix.Frontend.ViewModels.Main.Analysis;
using Bestmix.Frontend.ViewModels.Main.CommentControl.Dialog.Main;
using Bestmix.Frontend.ViewModels.Main.Formulas.Builders;
using Bestmix.Frontend.ViewModels.Main.Formulas.Flyout;
using Bestmix.Frontend.ViewModels.Main.Formulas.Flyout.FlyoutThreeColumnGridSelection;
using Bestmix.Frontend.ViewModels.Main.Formulas.Flyout.QualFactorsFlyout;
using Bestmix.Frontend.ViewModels.Main.Formulas.Flyout.ReverseFormulationFlyout;
using Bestmix.Frontend.ViewModels.Main.Formulas.Grid.Validation.Messages;
using Bestmix.Frontend.ViewModels.Main.Formulas.Helper.PriceComparisonControl;
using Bestmix.Frontend.ViewModels.Main.Formulas.Helper.ReverseFormulationControl;
using Bestmix.Frontend.ViewModels.Main.Formulas.Helper.ViewComponentRefresher;
using Bestmix.Frontend.ViewModels.Main.Formulas.Helper.ViewComponentRefresher.Args;
using Bestmix.Frontend.ViewModels.Main.Formulas.QualFactor.Tooltips;
using Bestmix.Frontend.ViewModels.Main.Formulas.TempTable;
using Bestmix.Frontend.ViewModels.Main.HeaderControl.Dialog.PriceConversionDialog;
using Bestmix.Frontend.ViewModels.Main.Processing;
using Bestmix.Frontend.ViewModels.Main.Processing.ProcessingGrid.Validation;
using Bestmix.Frontend.ViewModels.Main.Reporting;
using Bestmix.Frontend.ViewModels.Main.Reporting._Common_.StackReports;
using Bestmix.Frontend.ViewModels.Mapping;
using Bestmix.Frontend.ViewModels.Services.ApiServices.FrontendViewModelApiServices.Command;
using Bestmix.Frontend.ViewModels.Services.FinancialControl;
using Bestmix.Reporting.Enums;
using Bestmix.Reporting.Modules.Data.Converters;
using Bestmix.Reporting.Modules.Data.Converters.CostModule;
using Bestmix.Reporting.Modules.Data.Converters.Recipe;
using Bestmix.Reporting.Services;
using Caliburn.Micro;

namespace Bestmix.Frontend.ViewModels.Main.Formulas
{
    public partial class FormulaCompositionControlViewModel<TFormula> : ViewModelBase, IFormulaCompositionControlViewModel, IHasEntity, IHandle<RecipeSwingHelper.SwingConstraintsChanged>, IHandle<RecipeSwingHelper.SwingUseConstraintsChanged>, INorrorelGridPasteContentHandler where TFormula : Formula
    {
        private async Task Replace(NorrorelObservableCollection<CompositionRow> selection, string toMaterialTypeName)
        {
            if (selection.Count != 1)
            {
                DialogProvider.ShowMessageBox(this, BestmixToken.MsgBox_OneMaterialMustBeSelected, BestmixToken.MsgBox_ReplaceMaterialTitle, MsgBoxButton.OK, MsgBoxImage.Warning, checkCancelExecuteDelegate: false);
            }
            else
            {
                // Stays null when the user cancels the selection dialog or the type name matches
                // neither branch. UpdateGridAfterReplace treats null like true and still rebuilds;
                // only an explicit false skips the refresh.
                bool? replacedSucceeded = null;
                var material = selection.First();

                // Check replace allowed
                if (material.IsProductMaterial)
                {
                    DialogProvider.ShowMessageBox(this, BestmixToken.MsgBox_NotAllowedReplaceMaterialFromProduct, BestmixToken.MsgBox_ReplaceMaterialTitle, MsgBoxButton.OK, MsgBoxImage.Warning, checkCancelExecuteDelegate: false);
                }
                else if (_formulaOpenedFrom == FormulaOpenedFrom.Multiblend_MainRecipe && !material.IsTopLevel)
                {
                    DialogProvider.ShowMessageBox(this, BestmixToken.MsgBox_NotAllowedReplaceMaterialInIncludeFromMultiblend, BestmixToken.MsgBox_ReplaceMaterialTitle, MsgBoxButton.OK, MsgBoxImage.Warning, checkCancelExecuteDelegate: false);
                }
                else
                {
                    // The recipe that holds the selected row. A row whose parent is the opened
                    // formula belongs to that formula, except in concentrate mode, where it
                    // belongs to the included concentrate sub-formula. First() throws if no
                    // included sub-formula is a concentrate. Any other parent id is looked up as a
                    // sub-formula.
                    Formula containingRecipe = material.ParentFormulaTypedId == Formula.GetTypedId() ? (!_isConcentrate ? Formula : Formula.IncludedSubFormulas.First(x => x.IsConcentrate)) : Formula.GetSubFormula(material.ParentFormulaTypedId);

                    if (toMaterialTypeName == BestmixDomainType.Ingredient.Name)
                    {
                        // Availability is checked per site of the containing recipe, not of the
                        // opened formula. Sub-recipes may be on another site.
                        var availableIngredientIds = new HashSet<int>(await GetAllIngredientsAvailableForSite(containingRecipe.SiteId));
                        // Overlays are looked up for the containing recipe's customer, limited to
                        // the ingredients available on that site.
                        var ingredientsWithOverlays = await GetIngredientsWithOverlays(containingRecipe.CustomerId, availableIngredientIds);
                        FormulaListIngredientWrapper toMaterial = await CommonDialogs.SelectFromListSingle(this, await FilterIngredients(containingRecipe), ingredientsWithOverlays);

                        if (toMaterial != null)
                        {
                            var toMaterialId = NorrorelTypedId.Create(toMaterialTypeName, toMaterial.Id);
                            var replaceDeclarationViewModelHelper = new ReplaceDeclarationViewModelHelper(this);
                            var containingRecipeId = NorrorelTypedId.Create(containingRecipe.MaterialTypeName, containingRecipe.DatabaseId);
                            // The declaration choice is asked before the replace runs, while the
                            // row still carries the old material id.
                            replaceDeclarationViewModelHelper.ShowChooseDeclarationActionDialog(Formula, material, toMaterialId, containingRecipeId);
                            replacedSucceeded = await ReplaceMaterial(material.ParentFormulaTypedId, material.MaterialTypedId, toMaterialId, material.MaterialConstraint.IsConcentrate);

                            if (replacedSucceeded == true)
                            {
                                // Runs only after a confirmed replace, so the declaration is never
                                // moved to a material that did not end up in the composition.
                                replaceDeclarationViewModelHelper.UpdateDeclarationAfterReplaceMaterial(Formula, material.MaterialTypedId, toMaterialId);
                            }
                        }
                    }

                    if (toMaterialTypeName == BestmixDomainType.Recipe.Name)
                    {
                        // Stays empty when material availability is not applied.
                        // DetermineRecipeAvailable then gets an empty set for every recipe.
                        var availableRecipeIds = new HashSet<int>();
                        if (ApplyMaterialAvailability)
                        {
                            var availableCustomerIds = await GetAllRecipesAvailableForSite(containingRecipe.SiteId);
                            availableRecipeIds = new HashSet<int>(availableCustomerIds);
                        }

                        // Every recipe list object is loaded and wrapped, not only the available
                        // ones. The availability flag travels with each wrapper.
                        var wrappedRecipes = (await ApiClient.GetListObjects<ListRecipe>()).Select(r => new FormulaListRecipeWrapper(r.Id, DetermineRecipeAvailable(r, availableRecipeIds))).ToList();

                        var toMaterial = await CommonDialogs.SelectFromListSingle<FormulaListRecipeWrapper>(this, FilterRecipes(containingRecipe), wrappedRecipes);

                        if (toMaterial != null)
                        {
                            var replaceDeclarationViewModelHelper = new ReplaceDeclarationViewModelHelper(this);
                            var containingRecipeId = NorrorelTypedId.Create(containingRecipe.MaterialTypeName, containingRecipe.DatabaseId);
                            // The declaration dialog gets a Recipe-typed id built from the domain
                            // type. The replace uses an id built from the name passed in; on this
                            // branch both refer to the recipe type.
                            replaceDeclarationViewModelHelper.ShowChooseDeclarationActionDialog(Formula, material, NorrorelTypedId.Create(BestmixDomainType.Recipe, toMaterial.Id),
                                containingRecipeId);
                            var toMaterialId = NorrorelTypedId.Create(toMaterialTypeName, toMaterial.Id);
                            replacedSucceeded = await ReplaceMaterial(material.ParentFormulaTypedId, material.MaterialTypedId, toMaterialId, material.MaterialConstraint.IsConcentrate);

                            if (replacedSucceeded == true)
                            {
                                replaceDeclarationViewModelHelper.UpdateDeclarationAfterReplaceMaterial(Formula, material.MaterialTypedId, toMaterialId);
                            }
                        }
                    }

                    // Runs for both branches and also when nothing was selected, because null
                    // counts as "refresh".
                    await UpdateGridAfterReplace(replacedSucceeded, material, containingRecipe);
                }
            }
        }

        /// <summary>
        /// Refreshes only when the replace did not report failure (null or true). The grid is
        /// rebuilt before the new-state reset and the constraint notification, because both act on
        /// the rebuilt rows.
        /// </summary>
        private async Task UpdateGridAfterReplace(bool? replacedSucceeded, CompositionRow material, Formula containingRecipe)
        {
            if (replacedSucceeded == null || replacedSucceeded == true)
            {
                //Always rebuild entire grid since replaced material can have subcomposition
                await BuildComposition(material);
                // The material was added or swapped by this action. The reset keeps it from being
                // shown as new after the rebuild.
                ResetNewStateForNewlyAddedMaterial(material);

                // Notifies the controller about the recipe that actually changed, which may be a
                // sub-recipe rather than the opened formula.
                Controller.OnMaterialConstraintEdited(containingRecipe);

                Controller.RefreshPriceComparisonScreen();

                // Allergens and claims are recalculated only for recipes. Other formula types skip
                // the shared function and the dirty flags.
                if (Formula is RecipeBase)
                {
                    await ExecuteSharedFunction(SharedFunction.FormulaCalculateAllergensAndClaims, Formula);
                    Controller.RefreshAllergensAndClaims();
                    await Controller.InvalidateAllergenControl();
                    await Controller.InvalidateClaimControl();
                    // Flagged dirty after the recalculation so the recalculated allergens and
                    // claims are part of the next save.
                    Formula.ChangeManagement.FormulaChanges.MakeDirty(SingleFormulaChanges.AllergenChanged);
                    Formula.ChangeManagement.FormulaChanges.MakeDirty(SingleFormulaChanges.ClaimChanged);
                }
            }
        }

        /// <summary>
        /// Copy actions are available only from the overview in edit mode. They need exactly one
        /// selected top-level recipe row that resolves to a sub-formula. A blocked recipe is
        /// allowed only with the ignore-blocked permission; one blocked by security is never
        /// allowed.
        /// </summary>
        private bool CanExecuteCopyAndAddOrReplaceSubRecipe()
        {
            if (!Initialized)
            {
                return false;
            }

            if (_formulaOpenedFrom != FormulaOpenedFrom.Overview)
            {
                return false;
            }

            if (IsViewMode)
            {
                return false;
            }

            var selectedItem = CompositionContext.SelectedItem;
            if (selectedItem == null || !selectedItem.IsRecipe || !selectedItem.IsTopLevel)
            {
                return false;
            }

            // Uses SelectedItem, which the check above has already proved non-null.
            var subRecipe = Formula.GetSubFormula(CompositionContext.SelectedItem.MaterialTypedId);
            var permissionIgnoreBlockedRecipe = Permissions.HasFunctionPermission(BestmixFunctionPermission.RecipeFunction_IgnoreBlockedRecipe);
            if (subRecipe == null || (!permissionIgnoreBlockedRecipe && subRecipe.BlockedRecipe) || subRecipe.BlockedBySecurity)
            {
                return false;
            }

            return true;
        }

        private async Task CopyAndAddSubRecipe()
        {
            // The copy works from a single source row. Multi-selection is rejected with a message
            // instead of copying the first item.
            if (CompositionContext.SelectedItems.Count != 1)
            {
                DialogProvider.ShowMessageBox(this, BestmixToken.MsgBox_YouCanOnlySelectOneRecipeToCopy, BestmixToken.Button_CopyAndAddSubRecipe, MsgBoxButton.OK, MsgBoxImage.Exclamation, checkCancelExecuteDelegate: false);
                return;
            }

            // Copying is refused while the formula has unsaved changes. The user is asked to save
            // first.
            if (await FormulaCompositionViewModel.FormulaEditViewModel.HasPendingChanges())
            {
                DialogProvider.ShowMessageBox(this, BestmixToken.MsgBox_YouCannotCopyAndAddSaveFirst.WithParams(Formula.GetMappedDomainType().TranslateToken.TokenTranslatedValue.ToLowerWithUiLanguageCapitalization()), BestmixToken.Button_CopyAndAddSubRecipe, MsgBoxButton.OK,
                    MsgBoxImage.Exclamation, checkCancelExecuteDelegate: false);
                return;
            }

            // The copy itself is shared with copy-and-replace; only this callback differs. It adds
            // the copy next to the original.
            Func<IDomainObject, IAfterEntityCopiedArg, Task> onEntityCopied = OnAfterCopyAddItem;
            await CopySubRecipe(onEntityCopied);
        }

        private async Task OnAfterCopyAddItem(IDomainObject copiedEntity, IAfterEntityCopiedArg afterEntityCopiedArg)
        {
            // The callback expects an AfterRecipeCopiedArg. With any other arg type the "as" cast
            // yields null and the next line throws NullReferenceException.
            var afterRecipeCopiedArg = afterEntityCopiedArg as AfterRecipeCopiedArg;
            // The copy keeps the concentrate flag of the row it was copied from.
            await ProcessMaterialsToAdd(copiedEntity.GetTypedId(), afterRecipeCopiedArg.OriginalCompositionRow.IsConcentrate);
        }

        private async Task CopyAndReplaceSubRecipe()
        {
            if (CompositionContext.SelectedItems.Count != 1)
            {
                DialogProvider.ShowMessageBox(this, BestmixToken.MsgBox_YouCanOnlySelectOneRecipeToCopy, BestmixToken.Button_CopyAndReplaceSubRecipe, MsgBoxButton.OK, MsgBoxImage.Exclamation, checkCancelExecuteDelegate: false);
                return;
            }

            if (await FormulaCompositionViewModel.FormulaEditViewModel.HasPendingChanges())
            {
                DialogProvider.ShowMessageBox(this, BestmixToken.MsgBox_YouCannotCopyAndReplaceSaveFirst.WithParams(Formula.GetMappedDomainType().TranslateToken.TokenTranslatedValue.ToLowerWithUiLanguageCapitalization()), BestmixToken.Button_CopyAndReplaceSubRecipe,
                    MsgBoxButton.OK, MsgBoxImage.Exclamation, checkCancelExecuteDelegate: false);
                return;
            }

            Func<IDomainObject, IAfterEntityCopiedArg, Task> onEntityCopied = OnAfterCopyReplaceItem;
            await CopySubRecipe(onEntityCopied);
        }

        private async Task AddMaterialsProportionally()
        {
            // The lock group is requested with an empty id list. Its task is started before the
            // product masters are fetched, so both run at the same time. The lock is awaited
            // before the dialog opens.
            var entityLockHelper = new EntityLockHelper();
            var tryCreateLockGroupTask = entityLockHelper.CreateLockGroupOrShowMdc(EntityLockActionType.AddingMaterialToRecipe, new List<NorrorelTypedId>(), this);

            var recipeLinkedProductMasters = await GetRecipelinkedProductMasters();

            await tryCreateLockGroupTask;

            // Casts to Recipe, so this action assumes the opened formula is a recipe. The cast
            // throws InvalidCastException otherwise.
            var dialog = new RecipeChangeCompositionProportionallyDialogViewModel(
                (Recipe)Formula,
                WorkingDataSet,
                _materialsFlyoutHelper,
                _formulaOpenedFrom,
                _compositionDecimals,
                Controller.FormulaEditLockStrategy,
                recipeLinkedProductMasters);
            var dialogResult = await DialogProvider.ShowDialog(dialog);
            // A confirmed dialog with no materials changes nothing and does not rebuild the grid.
            if (dialogResult && dialog.Materials.Any())
            {
                var addMaterialsArg = await CalculateAddMaterialsProportionallyInput(dialog);
                await ExecuteSharedFunction(SharedFunction.FormulaAddMaterialsToComposition, Formula, addMaterialsArg);
                await BuildComposition();
            }
        }

        private async Task<FormulaAddMaterialsArg> CalculateAddMaterialsProportionallyInput(RecipeChangeCompositionProportionallyDialogViewModel dialog)
        {
            var parentFormulaTypedId = Formula.GetTypedId();
            UnitConverterComposition unitConverter = await UnitConverterFactory.BuildUnitCompositionConverter(new BestmixSharedBusinessServices(SharedBusinessServices));

            // The total is the sum of the absolute amounts. If that sum is null it becomes 0, so
            // percentage and batch values against it come out as 0.
            var totalWeight = Formula.Composition.Sum(x => x.AmountAbsolute) ?? 0;

            return new FormulaAddMaterialsArg(
            dialog.Materials.Select(item => new FormulaAddMaterialArg(
                parentFormulaTypedId,
                item.MaterialTypedId,
                false,
                RecalculateProportionalValue(item.ChangeCompositionValueTypeName, item.Value!.Value, totalWeight, unitConverter))).ToList(),
            true);
        }

        /// <summary>
        /// Turns a dialog value into an amount in the formula's terms. Percentual formulas are
        /// scaled by the evaporation factor; others by the current total weight.
        /// </summary>
        private double RecalculateProportionalValue(string changeCompositionValueTypeName, double value, double totalWeight, UnitConverterComposition unitConverter)
        {
            if (changeCompositionValueTypeName == BestmixChangeCompositionProportionallyValueType.Percentage.Name)
            {
                if (Formula.IsPercentual)
                {
                    // Example: 10 % with an evaporation factor of 1.0 gives 0.1.
                    return value / 100 * Formula.EvaporationFactor;
                }

                // Example: 10 % of a total weight of 500 gives 50.
                return value / 100 * totalWeight;
            }

            // Percentages skip the unit conversion. Batch and absolute values are first converted
            // to the base unit, and a null result becomes 0.
            value = unitConverter.ConvertValueFromUnitSystemToBase(value) ?? 0;

            if (changeCompositionValueTypeName == BestmixChangeCompositionProportionallyValueType.Batch.Name)
            {
                if (Formula.IsPercentual)
                {
                    // Without a batch weight there is nothing to scale against, so the material is
                    // added with 0 instead of dividing by a missing value.
                    if (!Formula.BatchWeight.HasValue)
                    {
                        return 0;
                    }

                    // Example: 20 in base units on a batch weight of 1000 with evaporation factor
                    // 1.0 gives 0.02.
                    return value / Formula.BatchWeight.Value * Formula.EvaporationFactor;
                }

                if (!Formula.BatchWeight.HasValue)
                {
                    return 0;
                }

                // Example: 20 on a batch weight of 1000 with a total weight of 500 gives 10.
                return value / Formula.BatchWeight.Value * totalWeight;
            }

            // Any other value type is taken as an absolute amount. For percentual formulas it is
            // read as a percentage, so 5 becomes 0.05.
            if (Formula.IsPercentual)
            {
                value = value / 100;
            }

            return value;
        }

        private async Task RemoveMaterialsProportionally()
        {
            // Repeats the guard from CanRemoveMaterialsProportionally. If the command runs with a
            // sub-level row selected anyway, it throws instead of showing a message.
            if (CompositionContext.SelectedItems.Any(c => c.IsNotTopLevel))
            {
                throw new ArgumentException("Cannot remove sub-level materials");
            }

            var proceed = DialogProvider.ShowMessageBox(this, BestmixToken.MsgBox_RemoveMaterialsProportionally, BestmixToken.MsgBox_RemoveMaterialsProportionallyTitle, MsgBoxButton.YesNo, MsgBoxImage.Question, checkCancelExecuteDelegate: false);
            if (proceed == true)
            {
                var parentFormulaTypedId = Formula.GetTypedId();
                // Only top-level rows reach here, so every material is removed from the opened
                // formula itself.
                var removeMaterialsArg = new FormulaRemoveMaterialsArg(
                    new FormulaMaterialsArg(CompositionContext.SelectedItems
                        .Select(item => new FormulaMaterialArg(parentFormulaTypedId, item.MaterialTypedId, false))
                        .ToList()),
                    AutomaticRunEvaluationEquation, AutomaticRunFinancialEquation, true);
                var result = (await ExecuteSharedFunction(SharedFunction.FormulaRemoveMaterials, Formula, removeMaterialsArg)).Result;
                // The shared-function result comes back as JSON. It is deserialized and handed to
                // the edit view model before the grid is rebuilt from the changed composition.
                var serializedResult = result.Json.FromJson<ExecutedFormulaFunctionResult>();
                await FormulaCompositionViewModel.FormulaEditViewModel.OnAfterExecutedFormulaFunction(serializedResult);
                await BuildComposition();
            }
        }

        private bool CanAddMaterialsProportionally()
        {
            return Initialized && _formulaOpenedFrom == FormulaOpenedFrom.Overview;
        }

        /// <summary>
        /// Removal needs the overview and at least one selection, and every selected row must be
        /// top-level.
        /// </summary>
        private bool CanRemoveMaterialsProportionally()
        {
            if (!Initialized)
            {
                return false;
            }

            if (_formulaOpenedFrom != FormulaOpenedFrom.Overview)
            {
                return false;
            }

            if (CompositionContext.SelectedItems.Any(c => c.IsNotTopLevel))
            {
                return false;
            }

            if (!CompositionContext.SelectedItems.Any())
            {
                return false;
            }

            return true;
        }
    }
}
