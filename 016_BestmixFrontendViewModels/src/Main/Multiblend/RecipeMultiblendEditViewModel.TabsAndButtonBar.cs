/*
 * Sets up the tab, header-form and toolbar side of the multiblend recipe editor. A lock mode is
 * derived from view mode and the entity's dimension-only flag. It is passed to a shared function
 * that configures shared state, together with a flag saying whether the consolidated-materials or
 * extra-constraints tab is shown. Initial tab selection reads the template's default tab name and
 * checks parameter validity, may activate the formulas tab first, and falls back to the General
 * tab wherever the wanted tab is hidden. Header and toolbar customization both run the base
 * implementation and adjust or extend its result, with each toolbar button gated on a feature
 * flag.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjects.Multiblend;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.Enums;
using Bestmix.Domain.SharedFunctions;
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.FunctionArguments.Multiblend;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels;
using Newtonsoft.Json;
using Bestmix.Frontend.ViewModels.Helpers;
using Microsoft.Win32;
using Bestmix.Domain;
using Bestmix.Domain.DomainObjects;
using Bestmix.Business.Validators.Common;
using TabKeys=Bestmix.Domain.NorrorelEnums.TabKeys;
using FormFieldKeys = Bestmix.Domain.NorrorelEnums.FormFieldKeys;

namespace Bestmix.Frontend.ViewModels.Main.Multiblend
{
    public sealed partial class RecipeMultiblendEditViewModel : EditViewModelBase<RecipeMultiblend>, IHasRelatedData
    {
        /// <summary>
        /// The second argument is true when either the consolidated-materials or the
        /// extra-constraints tab is visible; the shared-function task is returned unawaited, so any
        /// failure surfaces to whoever awaits this method.
        /// </summary>
        private Task ConfigureSharedState(MultiblendLockMode entityLockMode)
        {
            return _viewModelHelper.ExecuteFunctionPassingSharedState(SharedFunction.RecipeMultiblendConfigureSharedState, new RecipeMultiblendConfigureSharedStateArg(entityLockMode, IsConsolidatedMaterialsVisible || IsExtraConstraintsVisible));
        }

        /// <summary>
        /// The checks run in order, so view mode wins: a view-mode entity gets NoLocks even when
        /// OnlySaveDimensionChanges is set; otherwise that flag selects DimensionOnly, and every
        /// other case locks both recipe and dimension.
        /// </summary>
        private MultiblendLockMode DetermineEntityLockMode()
        {          
            if (IsViewMode)
                return MultiblendLockMode.NoLocks;
            if (Entity.OnlySaveDimensionChanges)
                return MultiblendLockMode.DimensionOnly;
            return MultiblendLockMode.RecipeAndDimension;
        }

        private async Task ShowInitialTab()
        {
            var defaultTabName = _viewModelHelper.ProjectTemplate.TemplateSettings.TabSettings.DefaultTabName;
            // Parameters are forced open only when their tab is visible and the entity's parameter
            // values fail the template's validation for the current data language; a hidden
            // parameters tab never forces itself open.
            var shouldParametersBeShown = IsParametersVisible && !ParameterValuesValidator.AreParametersValidAccordingToTemplate(_viewModelHelper.ProjectTemplate, Entity.ParameterValues,
                Wds.DataLanguageId);
            
            // extraCheck is false only when parameters are not forced and the default tab name
            // equals the Recipes tab key name; in that one case the formulas tab is left to the
            // default-tab step instead of being activated here.
            var extraCheck = shouldParametersBeShown || defaultTabName != TabKeys.FormulaProjectTabKey.Recipes.Name;
            // Example: with default "Nutrients", valid parameters and the formulas tab visible,
            // the formulas tab is activated first, then the Nutrients tab if IsNutrientsVisible,
            // else General.
            if (IsFormulasVisible && extraCheck)
            {
                await ActivateItemAsync(FormulaMultiblendFormulasViewModel);
            }
            
            // Invalid parameters override the template default, so the user lands on the
            // parameters tab; otherwise the default tab name decides.
            if (shouldParametersBeShown)
            {
                await ActivateItemAsync(FormulaMultiblendParametersViewModel);
            }
            else
            {
                await ActivateDefaultTab(defaultTabName);
            }
        }

        private async Task ActivateDefaultTab(string defaultTabName)
        {
            // Each known name activates its tab only if that tab is visible and otherwise falls
            // back to General, which has no visibility check; an unrecognised name activates
            // nothing, leaving any tab activated earlier, such as the formulas tab from
            // ShowInitialTab, in place.
            switch (defaultTabName)
            {
                case "General":
                    await ActivateItemAsync(FormulaMultiblendGeneralViewModel);
                    break;
                case "Parameters":
                    if (IsParametersVisible)
                    {
                        await ActivateItemAsync(FormulaMultiblendParametersViewModel);
                    }
                    else
                    {
                        await ActivateItemAsync(FormulaMultiblendGeneralViewModel);
                    }

                    break;
                case "Recipes":
                    if (IsFormulasVisible)
                    {
                        await ActivateItemAsync(FormulaMultiblendFormulasViewModel);
                    }
                    else
                    {
                        await ActivateItemAsync(FormulaMultiblendGeneralViewModel);
                    }

                    break;
                case "Materials":
                    if (IsMaterialsVisible)
                    {
                        await ActivateItemAsync(FormulaMultiblendMaterialsViewModel);
                    }
                    else
                    {
                        await ActivateItemAsync(FormulaMultiblendGeneralViewModel);
                    }

                    break;
                case "ConsolidatedMaterials":
                    if (IsConsolidatedMaterialsVisible)
                    {
                        await ActivateItemAsync(FormulaMultiblendConsolidatedMaterialsViewModel);
                    }
                    else
                    {
                        await ActivateItemAsync(FormulaMultiblendGeneralViewModel);
                    }

                    break;
                case "ConsolidatedExternalConstraints":
                    if (IsExtraConstraintsVisible)
                    {
                        await ActivateItemAsync(FormulaMultiblendExternalConstraintsViewModel);
                    }
                    else
                    {
                        await ActivateItemAsync(FormulaMultiblendGeneralViewModel);
                    }

                    break;
                case "Nutrients":
                    if (IsNutrientsVisible)
                    {
                        await ActivateItemAsync(FormulaMultiblendNutrientsViewModel);
                    }
                    else
                    {
                        await ActivateItemAsync(FormulaMultiblendGeneralViewModel);
                    }

                    break;
                // The "Overview" name maps to the parameters overview tab, gated by
                // IsParametersOverviewVisible.
                case "Overview":
                    if (IsParametersOverviewVisible)
                    {
                        await ActivateItemAsync(FormulaMultiblendParametersOverviewViewModel);
                    }
                    else
                    {
                        await ActivateItemAsync(FormulaMultiblendGeneralViewModel);
                    }
                    break;
                default:
                    break;
            }
        }

        public override async Task CustomizeHeaderFormContext(NorrorelFormContext<RecipeMultiblend> formContext)
        {
            var codeField = formContext.GetField(x => x.Code);
            // While the base customization runs, the Code field carries the formula key and, for a
            // new entity, is read-only; the project key replaces that key only after the base call
            // returns.
            codeField.Key = FormFieldKeys.FormulaFormFieldKey.Code;

            if (IsNewlyCreatedEntity)
            {
                codeField.IsReadOnly = true;
            }

            formContext.LabelWidth = HeaderLabelWidth;

            // Keys set before this await are in effect while the base implementation runs; the
            // keys assigned after it are the ones left in place.
            await base.CustomizeHeaderFormContext(formContext);
            
            formContext.GetField(x => x.Code).Key = FormFieldKeys.FormulaProjectFormFieldKey.Code;
            formContext.GetField(x => x.Description).Key = FormFieldKeys.FormulaProjectFormFieldKey.Descr;
            formContext.GetField(x => x.ExtendedDescription).Key = FormFieldKeys.FormulaProjectFormFieldKey.ExtDescr;

            // A new entity takes the field for Folder itself, while an existing one takes the
            // field for Folder.DisplayValue; both receive the same project folder key.
            if (IsNewlyCreatedEntity)
            {
                formContext.GetField(x => x.Folder).Key = FormFieldKeys.FormulaProjectFormFieldKey.Folder;
            }
            else
            {
                formContext.GetField(x => x.Folder.DisplayValue).Key = FormFieldKeys.FormulaProjectFormFieldKey.Folder;
            }
        }

        public override async Task CustomizeGroupedButtonBar(NorrorelMenuItemGroupCollection buttonGroupsCollection)
        {
            // Base buttons are added first; every block below adds to a numbered group only when
            // its HasFunction flag is set, and access checks are passed as delegates rather than
            // fixed values.
            await base.CustomizeGroupedButtonBar(buttonGroupsCollection);

            // The site filter is a DynamicFilteredList button shown only while IsMultiSiteType
            // holds; picking an entry from SitesForFilter runs SiteFilterUpdated, and entries
            // display their DescriptionOrNoDescription property.
            if (HasFunctionSiteFilter)
            {
                var siteFilter = new NorrorelMenuButton(() => SiteFilterToken, () => BestmixImage.SiteFilter, null, () => HasAccessRead, 80, BestmixToken.Button_SiteFilter.Name)
                {
                    Type = NorrorelMenuButton.ButtonType.DynamicFilteredList
                };

                siteFilter.WithDynamicIsVisible(() => IsMultiSiteType);

                var multiSiteFilterButtonList = new NorrorelMenuButtonList(SitesForFilter, null, null, CommandBuilder.CreateAsync(SiteFilterUpdated), () => true)
                {
                    DisplayMemberPath = "DescriptionOrNoDescription"
                };

                siteFilter.Items.Add(multiSiteFilterButtonList);
                buttonGroupsCollection.AddToSpecificGroup(20, siteFilter);
            }

            // Same structure as the site filter, but over DimensionsForFilter, shown only for
            // multi-dimension types and calling DimensionFilterUpdated; both filters go into group
            // 20.
            if (HasFunctionDimensionFilter)
            {
                var dimensionFilter = new NorrorelMenuButton(() => DimensionFilterToken, () => BestmixImage.DimensionFilter, null, () => HasAccessRead, 82, BestmixToken.Button_DimensionFilter.Name)
                {
                    Type = NorrorelMenuButton.ButtonType.DynamicFilteredList
                };

                dimensionFilter.WithDynamicIsVisible(() => IsMultiDimensionType);

                var dimensionFilterButtonList = new NorrorelMenuButtonList(DimensionsForFilter, null, NorrorelImage.None, CommandBuilder.CreateAsync(DimensionFilterUpdated), () => true)
                {
                    DisplayMemberPath = "DescriptionOrNoDescription"
                };

                dimensionFilter.Items.Add(dimensionFilterButtonList);
                buttonGroupsCollection.AddToSpecificGroup(20, dimensionFilter);
            }

            // The root and cost-constraint buttons are nested under HasFunctionOptimize, so they
            // are only added alongside the standard Optimize button, which F5 triggers; all three
            // call Optimize with a different OptimizationType.
            if (HasFunctionOptimize)
            {
                buttonGroupsCollection.AddToSpecificGroup(40,
                    new NorrorelMenuButton(() => OptimizeToken, () => OptimizeImage, CommandBuilder.CreateAsync(() => Optimize(OptimizationType.Standard), null, Key.F5),
                        () => HasAccessRead, 110, BestmixToken.Button_Optimize.Name));

                if (HasFunctionRootOptimization)
                {
                    buttonGroupsCollection.AddToSpecificGroup(40,
                        new NorrorelMenuButton(BestmixToken.Button_RootOptimization,
                            BestmixImage.OptimizeRoot, CommandBuilder.CreateAsync(() => Optimize(OptimizationType.Root)), () => HasAccessRead,
                            111, false));
                }

                if (HasFunctionOptimizeWithCostConstraints)
                {
                    buttonGroupsCollection.AddToSpecificGroup(40,
                        new NorrorelMenuButton(() => OptimizeWithCostConstraintsToken, () => BestmixImage.OptimizeCostConstraint,
                            CommandBuilder.CreateAsync(() => Optimize(OptimizationType.CostConstraints)), () => HasAccessRead, 112,
                            BestmixToken.Button_OptimizeWithCostConstraints.Name));
                }
            }

            // Parametrics can run only once SolutionAvailable is true and is hidden for batch
            // project types.
            if (HasFunctionOptimizationParametrics)
            {
                buttonGroupsCollection.AddToSpecificGroup(40,
                    new NorrorelMenuButton(BestmixToken.Button_Parametrics, BestmixImage.OptimizationParametrics, CommandBuilder.CreateAsync(ShowOptimizationParametricsWizard, () => SolutionAvailable),
                            () => HasAccessRead, 140, false)
                        .WithDynamicIsVisible(() => IsNotBatchProjectType));
            }

            // Post-processing is bound to F6 and enabled by CanPostProcTemp.
            if (HasFunctionPostProcessing)
            {
                buttonGroupsCollection.AddToSpecificGroup(40,
                    new NorrorelMenuButton(BestmixToken.UILabel_PostProcessing, BestmixImage.PostProcessing,
                        CommandBuilder.CreateAsync(ApplyPostProcessing, () => CanPostProcTemp, Key.F6), () => HasAccessRead,  150, false));
            }

            // The equation and batch-processing buttons are hidden for multi-dimension types,
            // while sensitivity is hidden for batch project types and needs an available solution.
            if (HasFunctionCalculateEquation)
            {
                buttonGroupsCollection.AddToSpecificGroup(40,
                    new NorrorelMenuButton(BestmixToken.Button_Multiblend_CalculateEquation, BestmixImage.Equation,
                        CommandBuilder.CreateAsync(ExecuteRecipeMultiblendEquation, () => CalculateEquationAvailable),
                        () => HasAccessRead, 160, false).WithDynamicIsVisible(() => IsNotMultiDimensionType));
            }

            if (HasFunctionCalculateSensitivity)
            {
                buttonGroupsCollection.AddToSpecificGroup(40,
                    new NorrorelMenuButton(BestmixToken.Field_CalculateSensitivity, BestmixImage.CalculateSensitivity,
                        CommandBuilder.CreateAsync(CalculateSensitivity, () => SolutionAvailable),
                        () => HasAccessRead, 160, false).WithDynamicIsVisible(() => IsNotBatchProjectType));
            }

            // Both load buttons pass true to their load method; the load-constraints button is
            // shown only for site-specific types.
            if (HasFunctionLoadResults)
            {
                buttonGroupsCollection.AddToSpecificGroup(40,
                    new NorrorelMenuButton(BestmixToken.Button_LoadResults, BestmixImage.LoadResults,
                        CommandBuilder.CreateAsync(() => LoadResults(true), () => CanLoadResults),
                        () => HasAccessRead,  165, false));
            }

            if (HasFunctionLoadConstraints)
            {
                buttonGroupsCollection.AddToSpecificGroup(40,
                    new NorrorelMenuButton(BestmixToken.Button_LoadConstraints, BestmixImage.LoadConstraints,
                        CommandBuilder.CreateAsync(() => LoadConstraints(true), () => CanLoadConstraints),
                        () => HasAccessRead,  170, false).WithDynamicIsVisible(() => IsSiteSpecificType));
            }

            if (HasFunctionBatchProcessing)
            {
                buttonGroupsCollection.AddToSpecificGroup(40,
                    new NorrorelMenuButton(BestmixToken.Button_Multiblend_BatchProcessing, BestmixImage.BatchProcessing,
                            CommandBuilder.CreateAsync(BatchProcessing, () => CanBatchProcTemp), () => HasAccessRead,  171, false)
                        .WithDynamicIsVisible(() => IsNotMultiDimensionType));
            }

            // The report buttons share group 70, each enabled by its own availability flag; the
            // prices report uses a constructor overload without the numeric argument the other two
            // pass.
            if (HasFunctionMaterialConsumptionReport)
            {
                var consumptionReportButton = new NorrorelMenuButton(BestmixToken.Button_MaterialConsumptionReport, BestmixImage.MaterialConsumption, CommandBuilder.CreateAsync(MaterialConsumptionReport, () => MaterialConsumptionReportAvailable), () => HasAccessRead, 0, false);
                buttonGroupsCollection.AddToSpecificGroup(70, consumptionReportButton);
            }

            if (HasFunctionRecipePricesReport)
            {
                var pricesReportButton = new NorrorelMenuButton(BestmixToken.Button_RecipePricesReport, BestmixImage.Price, CommandBuilder.CreateAsync(PricesReport, () => RecipePriceReportAvailable), () => HasAccessRead, false);
                buttonGroupsCollection.AddToSpecificGroup(70, pricesReportButton);
            }

            if (HasFunctionItemReport)
            {
                var itemReportButton = new NorrorelMenuButton(BestmixToken.Button_RecipeItemReport, BestmixImage.ItemReportsRecipe, CommandBuilder.CreateAsync(ItemReport, () => ItemReportAvailable), () => HasAccessRead, 0, false);
                buttonGroupsCollection.AddToSpecificGroup(70, itemReportButton);
            }

            if (HasFunctionTakeSnapshot)
            {
                // The snapshot parent has no execute action of its own and only gates on
                // SnapshotAvailable; its two child items do the work, taking a snapshot on
                // Ctrl+Shift+J and comparing snapshots on Ctrl+J.
                var snapshotButton = new NorrorelMenuButton(BestmixToken.Button_Snapshot, BestmixImage.Snapshot, CommandBuilder.CreateAsync(null, () => SnapshotAvailable), () => HasAccessRead, 160, false)
                {
                    Type = NorrorelMenuButton.ButtonType.DynamicFilteredList
                };

                snapshotButton.Items.Add(new NorrorelMenuButton(BestmixToken.Button_TakeSnapshot,
                    BestmixImage.Snapshot, CommandBuilder.CreateAsync(() => TakeSnapshot(), () => SnapshotAvailable, Key.J, ModifierKeys.Control | ModifierKeys.Shift), () =>
                        HasAccessRead, false
                ));
                snapshotButton.Items.Add(new NorrorelMenuButton(BestmixToken.Button_Snapshot_Comparison_Multiblend,
                    BestmixImage.CompareSnapshot, CommandBuilder.CreateAsync(SnapshotComparison, () => SnapshotAvailable, Key.J, ModifierKeys.Control), () =>
                        HasAccessRead, false
                ));
                
                // Snapshots get their own group 71, separate from the reports in group 70.
                var snapshotSection = 71;
                buttonGroupsCollection.AddToSpecificGroup(snapshotSection, snapshotButton);
            }

            // Export goes to group 80 and needs an available solution.
            if (HasFunctionExport)
            {
                buttonGroupsCollection.AddToSpecificGroup(80,
                    new NorrorelMenuButton(BestmixToken.Button_ExportMultiblendProject, BestmixImage.ExportRecipeProjects,
                            CommandBuilder.CreateAsync(ShowExportWizard, () => SolutionAvailable),
                            () => HasAccessRead, 230, false));
            }
        }

        /// <summary>
        /// A missing template or equation counts as not blocked: with a null ProjectTemplate the ??
        /// yields false, so the result equals HasAccessRead; only an equation with
        /// BlockedBySecurity set to true denies access.
        /// </summary>
        public bool HasAccessRunProjectEquation => HasAccessRead && !(_viewModelHelper.ProjectTemplate?.Equation?.BlockedBySecurity ?? false);
    }
}
