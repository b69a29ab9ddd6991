/*
 * Builds the formula editor's grouped button bar by extending what the base class already put into
 * the shared collection. It fetches five groups by priority, then adds, removes or nests buttons.
 * These choices depend on whether the formula is a product, where the editor was opened from, the
 * per-function flags, and the user's permissions, features and settings. Each button pairs a
 * translation token and an image with an async command, which often has a keyboard shortcut and an
 * `Entity != null` can-execute check, plus an enabled check such as HasAccessRead. Split buttons
 * have no command of their own and only hold child entries.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjectFunctionPermissions;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Enums;
using Bestmix.Frontend.ViewModels.Helpers;
using Bestmix.Frontend.ViewModels.Interfaces.Formulas;
using Caliburn.Micro;
using System.Threading.Tasks;
using System.Windows.Input;

namespace Bestmix.Frontend.ViewModels.Main.Formulas;

public abstract partial class FormulaEditViewModel<TFormula> : EditViewModelBase<TFormula>, ISharedFormula, IFormulaCompositionViewModelConductor<TFormula>, IFormulaEditViewModel, IHandle<RecipeSwingHelper.SwingUseConstraintsChanged> where TFormula : Formula
{
    #region MethodOverrides

    protected async Task TryCreateButtonGroupsAsync(NorrorelMenuItemGroupCollection buttonGroupsCollection)
    {
        // The base call must finish first, because the code below takes the item at priority 60
        // out of the start group, and the base is what fills that group.
        await base.CustomizeGroupedButtonBar(buttonGroupsCollection);
        // GetOrCreate reuses any group the base already made at that priority instead of adding a
        // second one. A group is still created even if nothing is added to it later.
        var start = buttonGroupsCollection.GetOrCreateGroupWithPriority(10);
        var optimize = buttonGroupsCollection.GetOrCreateGroupWithPriority(40);
        var analyze = buttonGroupsCollection.GetOrCreateGroupWithPriority(70);
        var view = buttonGroupsCollection.GetOrCreateGroupWithPriority(90);
        var extra = buttonGroupsCollection.GetOrCreateGroupWithPriority(100);

        //Remove view from start group when the recipe is opened from other recipe
        if (IsOpenedFromOtherEntity && !FormulaOpenedFrom.IsAnyOf(FormulaOpenedFrom.Project))
        {
            // Runs only when the editor was opened from another entity other than a project. For
            // example, opened from another recipe removes the item, while opened from a project
            // keeps it.
            var viewButton = start.GetItemWithPriority(60);
            start.Remove(viewButton);
        }

        // Both flags leave out the two sub-recipe sources. hasOptimizeButton is reused below, so
        // the cost-constraint button inherits the same exclusion.
        var hasOptimizeButton = HasFunctionOptimize && FormulaOpenedFrom.IsNoneOf(FormulaOpenedFrom.ManageSubRecipe, FormulaOpenedFrom.Multiblend_SubRecipe);
        var hasRootOptimizationButton = HasFunctionRootOptimization && FormulaOpenedFrom.IsNoneOf(FormulaOpenedFrom.ManageSubRecipe, FormulaOpenedFrom.Multiblend_SubRecipe);

        // Products never get the plain, root or cost-constraint optimization buttons.
        if (IsProduct == false && hasOptimizeButton)
        {
            // Label and image are passed as delegates, not fixed values, so the button can read
            // them when it needs them. F5 is the shortcut, and there is no can-execute condition.
            optimize.Add(new NorrorelMenuButton(() => OptimizeToken, () => OptimizeImage, CommandBuilder.CreateAsync(OnOptimizeClicked, null, Key.F5), () => HasAccessRead, 110, BestmixToken.Button_Optimize.Name));
        }

        if (IsProduct == false && hasRootOptimizationButton)
        {
            // Has no shortcut. It can run only once an Entity is loaded.
            optimize.Add(new NorrorelMenuButton(BestmixToken.Button_RootOptimization, BestmixImage.OptimizeRoot, CommandBuilder.CreateAsync(OnRootOptimizationClicked, () => Entity != null), () => HasAccessRead, 111));
        }
        // This button depends on the IsProduct check and on the sub-recipe exclusion folded
        // into hasOptimizeButton.
        if (IsProduct == false && hasOptimizeButton && HasFunctionOptimizeWithCostConstraints)
        {
            optimize.Add(new NorrorelMenuButton(() => OptimizeWithCostConstraintsToken, () => BestmixImage.OptimizeCostConstraint, CommandBuilder.CreateAsync(OnOptimizeWithCostConstraintsClicked), () => HasAccessRead, 112, BestmixToken.Button_OptimizeWithCostConstraints.Name));
        }
        // Nutrient, allergen and claim control are gated only by their function flags, so products
        // and sub-recipe sources get them too. Their shortcuts are F8, F9 and F10.
        if (HasFunctionNutrientControl)
        {
            optimize.Add(new NorrorelMenuButton(BestmixToken.Button_NutrientControl, BestmixImage.NutrientControl, CommandBuilder.CreateAsync(ShowNutrientControl, () => Entity != null, Key.F8), () => HasAccessRead, 120));
        }
        if (HasFunctionAllergenControl)
        {
            optimize.Add(new NorrorelMenuButton(BestmixToken.Button_AllergenControl, BestmixImage.AllergenControl, CommandBuilder.CreateAsync(ShowAllergenControl, () => Entity != null, Key.F9), () => HasAccessRead, 125));
        }

        if (HasFunctionClaimControl)
        {
            optimize.Add(new NorrorelMenuButton(BestmixToken.Button_ClaimControl, BestmixImage.ClaimControl, CommandBuilder.CreateAsync(ShowClaimControl, () => Entity != null, Key.F10), () => HasAccessRead, 126));
        }

        //Hide possibility to calculate equations in the popup recipes in formula selection
        if (FormulaOpenedFrom.IsNoneOf(FormulaOpenedFrom.Multiblend_MainRecipe, FormulaOpenedFrom.Multiblend_SubRecipe))
        {
            if (IsProduct == false && HasEquationFunctions)
            {
                // The split button has a null command. Each child carries its own Shift+F1/F2/F3
                // shortcut and its own access check, such as HasAccessRunReqEquation. The
                // container is added whenever HasEquationFunctions holds, whichever child flags
                // are set.
                NorrorelMenuButton calculateEquation = new NorrorelMenuButton(BestmixToken.Button_Equation_Calculate, BestmixImage.Equation, null, () => HasAccessRead, 170)
                {
                    Type = NorrorelMenuButton.ButtonType.SplitButton
                };

                if (HasFunctionRequirementsEquation)
                {
                    calculateEquation.Add(new NorrorelMenuButton(BestmixToken.Button_Calculate_RequirementsEquation, null, CommandBuilder.CreateAsync(() => ExecuteRequirementsEquation(), null, Key.F1, ModifierKeys.Shift), () => HasAccessRunReqEquation));
                }

                if (HasFunctionEvaluationEquation)
                {
                    calculateEquation.Add(new NorrorelMenuButton(BestmixToken.Button_Calculate_EvaluationEquation, null, CommandBuilder.CreateAsync(() => ExecuteEvaluationEquation(), null, Key.F2, ModifierKeys.Shift), () => HasAccessRunEvalEquation));
                }

                if (HasFunctionFinancialEquation)
                {
                    calculateEquation.Add(new NorrorelMenuButton(BestmixToken.Button_Calculate_FinancialEquation, null, CommandBuilder.CreateAsync(() => ExecuteFinancialEquation(), null, Key.F3, ModifierKeys.Shift), () => HasAccessRunFinaEquation));
                }

                optimize.Add(calculateEquation);
            }

            if (IsProduct == false && HasFunctionShowResultParameters)
            {
                // Ctrl+U opens the result parameters, but only when an Entity is loaded.
                var popOutResultParameters = CommandBuilder.CreateAsync(ShowResultParameters, () => Entity != null, Key.U, ModifierKeys.Control);

                var resultParametersButton = new NorrorelMenuButton(BestmixToken.Button_ResultParameters, BestmixImage.PopOutResultParameters, popOutResultParameters, () => HasAccessRead, 171);

                optimize.Add(resultParametersButton);
            }

            if (HasFunctionItemReport)
            {
                // ShowReportWizard(true) opens the item report here, and ShowReportWizard(false)
                // opens the overview report below. Both buttons use EnableButtons instead of
                // HasAccessRead for their enabled state.
                analyze.Add(new NorrorelMenuButton(BestmixToken.UILabel_ItemReport, BestmixImage.Report, CommandBuilder.CreateAsync(() => ShowReportWizard(true), null, Key.R, ModifierKeys.Control), () => EnableButtons, 210));
            }

            if (IsProduct == false && HasFunctionOverviewReport)
            {
                analyze.Add(new NorrorelMenuButton(BestmixToken.UILabel_OverviewReport, BestmixImage.OverviewReports, CommandBuilder.CreateAsync(() => ShowReportWizard(false), null, Key.D, ModifierKeys.Control), () => EnableButtons, 220));
            }
        }

        // Audit trail and selections sit outside the multiblend exclusion and are offered only for
        // recipes. Their enabled check is always true, so the Entity can-execute check alone
        // decides whether they run. Several analyze buttons share the value 220.
        if (IsRecipe && Permissions.HasFunctionPermission(BestmixFunctionPermission.RecipeFunction_AuditTrail))
        {
            analyze.Add(new NorrorelMenuButton(NorrorelTranslateToken.UILabel_AuditTrail, NorrorelImage.AuditTrail, CommandBuilder.CreateAsync(ShowAuditTrail, () => Entity != null), () => true, 220));
        }
        if (IsRecipe && Permissions.HasFunctionPermission(BestmixFunctionPermission.RecipeFunction_Selections))
        {
            analyze.Add(new NorrorelMenuButton(BestmixToken.Button_Selection, BestmixImage.Selection, CommandBuilder.CreateAsync(ShowFormulaSelections, () => Entity != null), () => true, 220));
        }

        // This block and the one further down run only when the editor was opened directly, not
        // from another entity.
        if (IsOpenedFromOtherEntity == false)
        {
            if (IsProduct == false)
            {
                // The button is always added for non-products. WithDynamicIsVisible makes
                // HasFunctionCustomerValues decide its visibility at runtime, not at build time.
                // It goes into the start group at 61, next to the item at 60.
                start.Add(new NorrorelMenuButton(BestmixToken.Button_Formula_LoadCustomerParameterValues, BestmixImage.LoadCustomerValues, CommandBuilder.CreateAsync(LoadCustomerParameterValues, null, Key.F7), () => HasAccessRead, 61).WithDynamicIsVisible(() => HasFunctionCustomerValues));
            }

            if (IsProduct == false)
            {
                // The snapshot split button is built only if at least one of its two children will
                // exist, so it is never empty. Take snapshot uses Ctrl+Shift+J and comparison uses
                // Ctrl+J.
                if (HasFunctionTakeSnapshot || HasFunctionSnapshotComparison)
                {
                    NorrorelMenuButton snapshotContainer = new NorrorelMenuButton(BestmixToken.Button_Snapshot, BestmixImage.Snapshot, null, () => HasAccessRead, 221) { Type = NorrorelMenuButton.ButtonType.SplitButton };
                    if (HasFunctionTakeSnapshot)
                    {
                        snapshotContainer.Items.Add(new NorrorelMenuButton(BestmixToken.Button_TakeSnapshot, BestmixImage.Snapshot, CommandBuilder.CreateAsync(SetSnapshot, null, Key.J, ModifierKeys.Control | ModifierKeys.Shift), () => HasAccessRead));
                    }
                    if (HasFunctionSnapshotComparison)
                    {
                        snapshotContainer.Items.Add(new NorrorelMenuButton(BestmixToken.Button_Snapshot_Comparison, BestmixImage.CompareSnapshot, CommandBuilder.CreateAsync(SnapshotComparison, null, Key.J, ModifierKeys.Control), () => HasAccessRead));
                    }
                    extra.Add(snapshotContainer);
                }
            }
        }

        // All three must hold: the approval status is visible, the ApprovalRoles feature is
        // licensed, and the app setting UseApprovalRoles is on.
        if (IsApprovalStatusVisible && Permissions.HasFeature(BestmixFeature.ApprovalRoles) && _appSettings.UseApprovalRoles)
        {
            if (HasFunctionApprove)
            {
                // Approve and reject set a status on the grid rows of
                // ProductApprovalStatusViewModel. Their enabled check is always true, and
                // HasAccessUpdate, as the can-execute condition, decides whether they run.
                view.Add(new NorrorelMenuButton(BestmixToken.UILabel_ApproveProduct, BestmixImage.Approve, CommandBuilder.CreateAsync(() => ProductApprovalStatusViewModel.ApplyStatusToGridRows(BestmixApprovalStatus.Approved), () => HasAccessUpdate), () => true, 280));
            }
            if (HasFunctionReject)
            {
                view.Add(new NorrorelMenuButton(BestmixToken.UILabel_RejectProduct, BestmixImage.Reject, CommandBuilder.CreateAsync(() => ProductApprovalStatusViewModel.ApplyStatusToGridRows(BestmixApprovalStatus.Rejected), () => HasAccessUpdate), () => true, 290));
            }
        }

        if (ShouldShowPriceComparison)
        {
            // The enabled state follows PriceComparisonEnabled, not the access flags. Ctrl+K runs
            // the comparison.
            extra.Add(new NorrorelMenuButton(BestmixToken.Button_PriceComparison, BestmixImage.PriceComparison, CommandBuilder.CreateAsync(PriceComparison, null, Key.K, ModifierKeys.Control), () => PriceComparisonEnabled, 222));
        }

        if (IsOpenedFromOtherEntity == false)
        {
            // The reference split button appears only if at least one of its four children will be
            // added.
            if (IsProduct == false && (HasFunctionSetReference || HasFunctionRestoreReference || HasFunctionResetReference || HasFunctionShowReference))
            {
                var referenceButton = new NorrorelMenuButton(BestmixToken.Button_Reference, BestmixImage.Reference, null, () => HasAccessRead, 228) { Type = NorrorelMenuButton.ButtonType.SplitButton };

                if (HasFunctionSetReference)
                {
                    // Only Set Reference has a shortcut, Ctrl+Shift+I. Restore and reset have
                    // none.
                    referenceButton.Add(new NorrorelMenuButton(BestmixToken.Button_SetReference, BestmixImage.Reference, CommandBuilder.CreateAsync(SetReference, null, Key.I, ModifierKeys.Control | ModifierKeys.Shift), () => HasAccessRead));
                }

                if (HasFunctionRestoreReference)
                {
                    referenceButton.Add(new NorrorelMenuButton(BestmixToken.Button_RestoreReference, BestmixImage.RestoreReference, CommandBuilder.CreateAsync(RestoreReference), () => HasAccessRead));
                }
                if (HasFunctionResetReference)
                {
                    referenceButton.Add(new NorrorelMenuButton(BestmixToken.Button_ResetReference, BestmixImage.ResetReference, CommandBuilder.CreateAsync(ResetReference), () => HasAccessRead));
                }

                if (HasFunctionShowReference)
                {
                    // Both entries run ShowReference. IsVisibleHideReference and
                    // IsVisibleShowReference decide at runtime which label is visible, so the pair
                    // works as one toggle.
                    referenceButton.Add(new NorrorelMenuButton(BestmixToken.Button_HideReference, BestmixImage.HideReference, CommandBuilder.CreateAsync(ShowReference), () => HasAccessRead).WithDynamicIsVisible(() => IsVisibleHideReference));
                    referenceButton.Add(new NorrorelMenuButton(BestmixToken.Button_ShowReference, BestmixImage.ShowReference, CommandBuilder.CreateAsync(ShowReference), () => HasAccessRead).WithDynamicIsVisible(() => IsVisibleShowReference));
                }

                extra.Add(referenceButton);
            }

            bool hasOptimizationParametricsButton = HasFunctionOptimizationParametrics;
            // Evaluation parametrics also needs the UseEquations feature, while optimization
            // parametrics needs only its function flag.
            bool hasEvaluationParametricsButton = Permissions.HasFeature(BestmixFeature.UseEquations) && HasFunctionEvaluationParametrics;

            // Parametrics also requires the Parametrics feature and at least one child. The
            // container goes into the optimize group even though it is built inside the
            // opened-directly block.
            if (IsProduct == false && Permissions.HasFeature(BestmixFeature.Parametrics) && (hasOptimizationParametricsButton || hasEvaluationParametricsButton))
            {
                var parametricsButton = new NorrorelMenuButton(BestmixToken.Button_Parametrics, BestmixImage.EvaluationParametrics, null, () => HasAccessRead, 140) { Type = NorrorelMenuButton.ButtonType.SplitButton };
                if (hasOptimizationParametricsButton)
                {
                    // Shift+F5 and Shift+F6 pair these wizards with the F5 optimize shortcut and
                    // the F6 key.
                    parametricsButton.Add(new NorrorelMenuButton(BestmixToken.Button_OptimizationWithParametricsTooltip, BestmixImage.OptimizationParametrics, CommandBuilder.CreateAsync(ShowOptimizationParametricsWizard, null, Key.F5, ModifierKeys.Shift), () => HasAccessRead));
                }

                if (hasEvaluationParametricsButton)
                {
                    parametricsButton.Add(new NorrorelMenuButton(BestmixToken.Button_EvaluationWithParametricsTooltip, BestmixImage.EvaluationParametrics, CommandBuilder.CreateAsync(ShowEvaluationParametricsWizard, null, Key.F6, ModifierKeys.Shift), () => HasAccessRead));
                }

                optimize.Add(parametricsButton);
            }
        }
    }

    #endregion
}
