/*
 * Drives the edit screen for a lot. Opening the entity runs tolerance calculations when a
 * tolerance table is set, then loads the lot's template. The template's tab settings and the
 * user's permissions decide which parts (general, parameters, analysis) are added and which tab is
 * shown first. OnLotAnalysisChanged and ExecuteEquation share two flags, pending analysis changes
 * and equation already run, so that ExecuteEquationBeforeSave recalculates only when the analysis
 * changed since the last run. Save and CanClose both pass through that step. Save then rejects
 * overlay values outside error tolerances and asks for confirmation when they are outside warning
 * tolerances.
 */
using TabKeys = Bestmix.Domain.NorrorelEnums.TabKeys;
namespace Bestmix.Frontend.ViewModels.Procision.Lots
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;
    using Bestmix.Business.Validators;
    using Bestmix.Domain;
    using Bestmix.Domain.NorrorelEnums;
    using Bestmix.Domain.ApiFunctions;
    using Bestmix.Domain.DomainObjectFunctionPermissions;
    using Bestmix.Domain.DomainObjects;
    using Bestmix.Domain.DomainObjects.Procision;
    using Bestmix.Domain.DomainTypes;
    using Bestmix.Domain.Dtos.Equations;
    using Bestmix.Domain.ListObjects;
    using Bestmix.Domain.TranslateTokens;
    using Bestmix.Frontend.ViewModels.Dtos;
    using Bestmix.Frontend.ViewModels.Helpers;
    using Bestmix.Frontend.ViewModels.Main.Ingredients;
    using Norrorel.Framework.NorrorelEnums;
    using Norrorel.Framework.Core;
    using Norrorel.Framework.Exceptions;
    using Norrorel.Framework.Extensions;
    using Norrorel.Framework.Frontend;
    using Norrorel.Framework.Frontend.Classes.Menu;
    using Norrorel.Framework.Frontend.Enums;
    using Norrorel.Framework.Frontend.Interfaces.ViewModels;
    using Norrorel.Framework.Frontend.ViewModels.Base;
    using Norrorel.Framework.Frontend.ViewModels.Helpers;
    using Norrorel.Framework.UserSettings;

    /// <summary>
    /// Edit view model over a Lot. OnAfterEntityOpened must assign the template before parts are
    /// built, because tab visibility reads the template.
    /// </summary>
    public class LotEditViewModel : EditViewModelBase<Lot>
    {
        /// <summary>
        /// Fetched in OnAfterEntityOpened from Entity.TemplateId. While it is null, both tab
        /// visibility properties evaluate to false.
        /// </summary>
        private LotTemplate lotTemplate;

        private LotGeneralViewModel generalViewModel;

        private LotParameterViewModel parameterViewModel;

        private LotAnalysisViewModel analysisViewModel;

        /// <summary>
        /// Set by OnLotAnalysisChanged and cleared after ExecuteEquation completes its run.
        /// ExecuteEquationBeforeSave only recalculates while it is true.
        /// </summary>
        private bool hasPendingAnalysisChanges;

        /// <summary>
        /// Keeps ExecuteEquationBeforeSave from running the equation again once it has run.
        /// OnLotAnalysisChanged resets it.
        /// </summary>
        private bool alreadyExecutedEquation;

        public LotTemplate LotTemplate
        {
            get => this.lotTemplate;
            // Raises change notifications for both visibility properties as well, since their
            // values are derived from the template.
            private set
            {
                if (Equals(this.lotTemplate, value))
                {
                    return;
                }

                this.lotTemplate = value;
                this.OnPropertyChanged(nameof(this.IsParametersVisible));
                this.OnPropertyChanged(nameof(this.IsAnalysisVisible));
                this.OnPropertyChanged(nameof(this.LotTemplate));
            }
        }

        public override bool ShouldBuildEntityHeaderForm => false;

        public LotGeneralViewModel GeneralViewModel
        {
            get => this.generalViewModel;
            set
            {
                if (Equals(this.generalViewModel, value))
                {
                    return;
                }

                this.generalViewModel = value;
                this.OnPropertyChanged(nameof(this.GeneralViewModel));
            }
        }

        public LotParameterViewModel ParameterViewModel
        {
            get => this.parameterViewModel;
            set
            {
                if (Equals(this.parameterViewModel, value))
                {
                    return;
                }

                this.parameterViewModel = value;
                this.OnPropertyChanged(nameof(this.ParameterViewModel));
            }
        }

        public LotAnalysisViewModel AnalysisViewModel
        {
            get => this.analysisViewModel;
            set
            {
                if (Equals(this.analysisViewModel, value))
                {
                    return;
                }

                this.analysisViewModel = value;
                this.OnPropertyChanged(nameof(this.AnalysisViewModel));
            }
        }

        /// <summary>
        /// Needs both the function permission and the template marking the tab visible. Any null
        /// along the template chain yields false, so a granted permission with no template still
        /// hides the tab.
        /// </summary>
        public bool IsParametersVisible => this.Permissions.HasFunctionPermission(BestmixFunctionPermission.LotEdit_Tab_Parameters) && (this.LotTemplate?.TemplateSettings?.TabSettings?.IsTabVisible(TabKeys.LotTabKey.Parameters.Name) ?? false);

        public bool IsAnalysisVisible => this.Permissions.HasFunctionPermission(BestmixFunctionPermission.LotEdit_Tab_Analysis) && (this.LotTemplate?.TemplateSettings?.TabSettings?.IsTabVisible(TabKeys.LotTabKey.Analysis.Name) ?? false);

        public bool HasPendingAnalysisChanges
        {
            get => this.hasPendingAnalysisChanges;
            set
            {
                if (this.hasPendingAnalysisChanges == value)
                {
                    return;
                }

                this.hasPendingAnalysisChanges = value;
                this.OnPropertyChanged(nameof(this.HasPendingAnalysisChanges));
            }
        }

        /// <summary>
        /// Private, but it still raises a property change like the public flags.
        /// </summary>
        private bool AlreadyExecutedEquation
        {
            get => this.alreadyExecutedEquation;
            set
            {
                if (this.alreadyExecutedEquation == value)
                {
                    return;
                }

                this.alreadyExecutedEquation = value;
                this.OnPropertyChanged(nameof(this.AlreadyExecutedEquation));
            }
        }

        /// <summary>
        /// Update-mode header: bold archived-edit or edit token, parameterised with the entity's
        /// domain type name lowercased per UI language, followed by DetailLine.
        /// </summary>
        protected override NorrorelTranslateToken DisplayTokenWithEntityStateForUpdate =>
            $"<b>{(this.Entity.IsArchived ? BestmixToken.UiLabel_EntityArchivedEditToken : NorrorelTranslateToken.EntityEditToken).WithParams(this.Entity.GetMappedDomainType().TranslateToken.TokenTranslatedValue.ToLowerWithUiLanguageCapitalization()).TokenTranslatedValue}</b> {this.DetailLine}".AsToken();

        /// <summary>
        /// Read-mode header: a white-on-red rounded view badge, an optional lowercased archived
        /// word with trailing space, then the domain type name, followed by DetailLine.
        /// </summary>
        protected override NorrorelTranslateToken DisplayTokenWithEntityStateForRead =>
            $"<b><color name=\"White\"><bg name=\"Red\" rounded=\"true\">{NorrorelTranslateToken.EntityViewToken.WithParams(string.Empty).TokenTranslatedValue}</bg></color> {(this.Entity.IsArchived ? BestmixToken.Field_Archived.TokenTranslatedValue.ToLowerWithUiLanguageCapitalization() + " " : string.Empty)}{this.Entity.GetMappedDomainType().TranslateToken.TokenTranslatedValue.ToLowerWithUiLanguageCapitalization()}</b> {this.DetailLine}".AsToken();

        /// <summary>
        /// Concatenates the parts with no separator. A lot with code L1 and description Corn, no
        /// bin, a storage location and a site gives "&lt;b&gt;L1 - Corn&lt;/b&gt; - location | Site
        /// siteDescription". The bin description is appended only when the bin has a code.
        /// </summary>
        protected override string DetailLine =>
            string.Join(
                string.Empty,
                "<b>",
                this.Entity.Code + " - " + this.Entity.DescriptionOrNoDescription,
                "</b>",
                this.Entity.StorageBinEntity?.Code == null ? string.Empty : " - " + this.Entity.StorageBinEntity?.DescriptionOrNoDescription,
                this.Entity.StorageLocation == null ? string.Empty : " - " + this.Entity.StorageLocation,
                this.Entity.Site == null ? string.Empty : $" | {BestmixToken.Field_Site.TokenTranslatedValue} {this.Entity.Site?.DescriptionOrNoDescription}");

        /// <summary>
        /// Order matters: base opening first, then the template fetch, then parts, then the default
        /// tab. The validator is created last because it takes the loaded template.
        /// </summary>
        public override async Task OnAfterEntityOpened()
        {
            await base.OnAfterEntityOpened();

            // perform initial calculations for the lot
            if (this.Entity.NutrientToleranceTableId != null)
            {
                // Tolerance calculation then visualization, run in that order and only when the
                // lot references a nutrient tolerance table.
                await this.ExecuteFunction(ApiFunction.CalculateLotTolerance, this.Entity);
                await this.ExecuteFunction(ApiFunction.VisualizeLotTolerance, this.Entity);
            }

            this.LotTemplate = await this.ApiClient.Get<LotTemplate>(this.Entity.TemplateId);
            // Must follow the template assignment; otherwise visibility is false and the parameter
            // and analysis parts are never created.
            this.AddLotEditViewModelParts();

            await this.ActivateDefaultTab();

            this.NotifyOfPropertyChange(nameof(this.HasAccessRunEquation));
            this.Validator = new LotValidator(this, this.LotTemplate);
        }

        /// <summary>
        /// Reconciles parts with current visibility. It creates the general part once, creates
        /// missing parameter or analysis parts that are now visible, and removes and nulls those no
        /// longer visible. New parts are added in one batch.
        /// </summary>
        private void AddLotEditViewModelParts()
        {
            var viewModelsToAdd = new List<IEditViewModelPart>();

            if (this.GeneralViewModel == null)
            {
                this.GeneralViewModel = new LotGeneralViewModel();
                viewModelsToAdd.Add(this.GeneralViewModel);
            }

            if (this.IsParametersVisible && this.ParameterViewModel == null)
            {
                this.ParameterViewModel = new LotParameterViewModel();
                viewModelsToAdd.Add(this.ParameterViewModel);
            }
            else if (!this.IsParametersVisible && this.ParameterViewModel != null)
            {
                // The part is removed from the screen before the field is nulled, so the remove
                // call still has the instance.
                this.RemoveEditViewModelParts([this.ParameterViewModel]);
                this.ParameterViewModel = null;
            }

            if (this.IsAnalysisVisible && this.AnalysisViewModel == null)
            {
                this.AnalysisViewModel = new LotAnalysisViewModel();
                viewModelsToAdd.Add(this.AnalysisViewModel);
            }
            else if (!this.IsAnalysisVisible && this.AnalysisViewModel != null)
            {
                this.RemoveEditViewModelParts([this.AnalysisViewModel]);
                this.AnalysisViewModel = null;
            }

            // Skips the add call when every visible part already exists, for example on a second
            // call with unchanged visibility.
            if (viewModelsToAdd.Any())
            {
                this.AddEditViewModelParts([.. viewModelsToAdd]);
            }
        }

        /// <summary>
        /// Matches the template's default tab name against fixed strings. A null or unknown name
        /// activates nothing. So does a hidden Parameters or Analysis tab, leaving the base class's
        /// active item unchanged.
        /// </summary>
        protected async Task ActivateDefaultTab()
        {
            switch (this.LotTemplate?.TemplateSettings?.TabSettings?.DefaultTabName)
            {
                case "General":
                    await this.ActivateItemAsync(this.GeneralViewModel, default);
                    break;
                case "Parameters":
                    if (this.IsParametersVisible)
                    {
                        await this.ActivateItemAsync(this.ParameterViewModel, default);
                    }

                    break;
                case "Analysis":
                    if (this.IsAnalysisVisible)
                    {
                        await this.ActivateItemAsync(this.AnalysisViewModel, default);
                    }

                    break;
            }

            await Task.CompletedTask;
        }

        /// <summary>
        /// Marks the analysis as changed and clears the executed flag, so the next save or close
        /// may run the equation again.
        /// </summary>
        public void OnLotAnalysisChanged()
        {
            this.HasPendingAnalysisChanges = true;
            this.AlreadyExecutedEquation = false;
        }

        /// <summary>
        /// Adds the calculate button to group 40. It is shown only with the equations feature and
        /// the calculate permission, and enabled by HasAccessRunEquation. A click is a manual run,
        /// so isAutomaticallyCalled is false.
        /// </summary>
        public override async Task CustomizeGroupedButtonBar(NorrorelMenuItemGroupCollection buttonGroupsCollection)
        {
            await base.CustomizeGroupedButtonBar(buttonGroupsCollection);

            buttonGroupsCollection.AddToSpecificGroup(40, new NorrorelMenuButton(
                    BestmixToken.Button_Equation_Calculate,
                    BestmixImage.Equation,
                    this.CommandBuilder.CreateAsync(() => this.ExecuteEquation(false)),
                    () => this.HasAccessRunEquation)
                .WithIsVisible(this.Permissions.HasFeature(BestmixFeature.UseEquations) &&
                               this.Permissions.HasFunctionPermission(BestmixFunctionPermission.IngredientFunction_Calculate)));
        }

        public override async Task<bool> Save()
        {
            // is there anything to process before save?
            var overlays = this.AnalysisViewModel?.OverlayValues.Where(x => x.Tolerance != null) ?? Enumerable.Empty<OverlayAnalysisValue>();

            // Runs first so the tolerance checks see values recalculated by the equation.
            await this.ExecuteEquationBeforeSave();

            // Compares index 1 of the product and dry-matter display values. An error on either
            // basis fails the save outright, before warnings are considered.
            if (overlays.Any(x => x.Tolerance.IsOutsideErrorToleranceProduct(x.DisplayValuesOnProduct[1].ActualPersistedValue) || x.Tolerance.IsOutsideErrorToleranceDM(x.DisplayValuesOnDryMatter[1].ActualPersistedValue)))
            {
                this.DialogProvider.ShowMessageBox(this, BestmixToken.MsgBox_YouNeedCorrectOutsideLotValues, NorrorelTranslateToken.MsgBox_SaveFailedTitle, MsgBoxButton.OK, MsgBoxImage.Error);
                return false;
            }

            if (overlays.Any(x => x.Tolerance.IsOutsideWarningToleranceProduct(x.DisplayValuesOnProduct[1].ActualPersistedValue) || x.Tolerance.IsOutsideWarningToleranceDM(x.DisplayValuesOnDryMatter[1].ActualPersistedValue)))
            {
                // Warnings only need confirmation. A No answer, or a null dialog result (read as
                // false), cancels the save.
                if (!this.DialogProvider.ShowMessageBox(this, BestmixToken.MsgBox_LotValuesOutsideWarningTolerances_Save, BestmixToken.MsgBox_ToleranceWarning, MsgBoxButton.YesNo, MsgBoxImage.Warning).GetValueOrDefault())
                {
                    return false;
                }
            }

            return await base.Save();
        }

        /// <summary>
        /// Passes the pre-save equation step to HandlePendingChanges only when there are pending
        /// changes; otherwise it passes null. The focus cleaner is disposed when the method
        /// returns.
        /// </summary>
        public override async Task<bool> CanClose()
        {
            using (this.UiThreadInvoker.FocusCleaner)
            {
                Func<Task> handlePendingChanges = await this.HasPendingChanges() ? this.ExecuteEquationBeforeSave : null;

                return await this.HandlePendingChanges(handlePendingChanges);
            }
        }

        /// <summary>
        /// A null entity or equation counts as not blocked, so only update access and an explicit
        /// security block decide the result.
        /// </summary>
        public bool HasAccessRunEquation => this.HasAccessUpdate && this.Entity?.Equation?.BlockedBySecurity != true;

        /// <summary>
        /// Skips when the equation already ran, the feature is off, update access is missing, or
        /// the screen is in view mode.
        /// </summary>
        private async Task ExecuteEquationBeforeSave()
        {
            if (this.AlreadyExecutedEquation || !this.Permissions.HasFeature(BestmixFeature.UseEquations) || !this.HasAccessUpdate || this.IsViewMode)
            {
                return;
            }

            // check if the user has changed the always run setting
            if (JsonExtensions.FromJson<bool?>(this.UserSettingsService.Data.GetValueForKey(UserSettingKey.UserSettingsIngredient_EquationsAlwaysExecute.Name)) ?? false)
            {
                // has the analysis changed since opening the lot (no point in setting the values again, if they are the same)
                if (this.HasPendingAnalysisChanges)
                {
                    await this.ExecuteEquation(true);
                }
            }
        }

        /// <summary>
        /// Executes the equation.
        /// </summary>
        /// <param name="isAutomaticallyCalled">Is the method automatically called (before analysis is set to the UI, when there are pending changes and the setting is not set to always run)</param>
        public async Task ExecuteEquation(bool isAutomaticallyCalled = false)
        {
            // Optional equation chosen in user settings; null when the setting is absent. With no
            // entity equation and no alternative, the method returns quietly.
            int? alternativeEquationId = JsonExtensions.FromJson<int?>(this.UserSettingsService.Data.GetValueForKey(UserSettingKey.UserSettingsIngredient_EquationId.Name));

            if (this.Entity.EquationId == null && alternativeEquationId == null)
            {
                // no equation specified
                return;
            }

            if (!this.HasAccessRunEquation)
            {
                return;
            }

            try
            {
                // should we show the intermediate screen (or do we directly save the result of the equation)
                var showIntermediateScreen = JsonExtensions.FromJson<bool?>(this.UserSettingsService.Data.GetValueForKey(UserSettingKey.UserSettingsIngredient_EquationsShowIntermediateScreen.Name)) ?? false;
                // Defaults to true, so without the intermediate screen the result is applied
                // directly.
                bool? intermediateResult = true;

                if (showIntermediateScreen)
                {
                    var equation = this.Entity.Equation;
                    var equationId = this.Entity.EquationId;

                    // An alternative id overrides the entity's own equation for the preview. It is
                    // resolved from the equation list, and the method stops if the id is not found
                    // there.
                    if (alternativeEquationId != null)
                    {
                        // fetch the equation as the entity only contain the one to used to calculate the ingredient
                        var equations = await this.ApiClient.GetListObjects<ListEquation>();
                        // Stops if the configured id is no longer in the equation list.
                        equation = equations.FirstOrDefault(s => s.Id == alternativeEquationId);
                        if (equation == null)
                        {
                            return;
                        }
                        equationId = alternativeEquationId;
                    }

                    // Preview run with the flag argument true and the chosen equation id. A failed
                    // result aborts without changing the flags.
                    var result = await this.ExecuteFunction(ApiFunction.ExecuteEquation, this.Entity, new FunctionArgument().WithBool(true).WithInt(equationId));

                    if (!result.Success)
                    {
                        return;
                    }

                    var dto = JsonExtensions.FromJson<IngredientEquationResultWrapper>(result.Result.Json);
                    var nutrientSelectionTable = await this.GetNutrientSelectionTableFromUserSettings();

                    // The dialog gets the nutrient view name and the selection table. It gets
                    // !isAutomaticallyCalled, so the automatic and manual cases differ. Its label
                    // is built from the equation's code and description and the lot's display
                    // value.
                    var resultViewModel = new IngredientEquationResultDialogViewModel(Entity, dto, nutrientSelectionTable, this.AnalysisViewModel?.NutrientViewName, !isAutomaticallyCalled, BestmixToken.UiLabel_CalculatedResultWithEquationForLot.WithParams(equation.Code, equation.DescriptionOrNoDescription, Entity.DisplayValue));
                    intermediateResult = await this.DialogProvider.ShowDialog(resultViewModel, this);
                }

                // An automatic call applies the result even when the user closes the intermediate
                // dialog without accepting.
                if (intermediateResult == true || isAutomaticallyCalled)
                {
                    // Three chained functions on the entity: execute the equation with the flag
                    // false and the alternative id, recalculate analysis display values, then
                    // recalculate lot overlay analysis.
                    var accepted = await this
                        .ChainFunction(ApiFunction.ExecuteEquation, new FunctionArgument { Bool = false }.WithInt(alternativeEquationId))
                        .ChainFunction(ApiFunction.CalculateAnalysisDisplayValues)
                        .ChainFunction(ApiFunction.CalculateLotOverlayAnalysis)
                        .Execute(this.Entity);

                    if (!accepted.Success)
                    {
                        return;
                    }

                    // Rebuilds the analysis values shown so they reflect the recalculated entity;
                    // skipped when the analysis tab is hidden.
                    if (this.AnalysisViewModel != null)
                    {
                        this.AnalysisViewModel.CreateAndSetAnalysisValueCollection();
                    }
                }

                // Reached also when a manual dialog is declined, so the flags are set without
                // applying anything. Early returns leave them unchanged.
                this.AlreadyExecutedEquation = true;
                this.HasPendingAnalysisChanges = false;
            }
            catch (NorrorelException ex)
            {
                ExceptionHandler.Handle(ex);
            }
        }

        /// <summary>
        /// Prefers the table already selected in the analysis part. Otherwise it reads a
        /// per-template user setting, and returns null when nothing is stored under that key.
        /// </summary>
        private async Task<ListNutrientSelectionTable> GetNutrientSelectionTableFromUserSettings()
        {
            // we cannot control whether a IsOverlay nutrient selection table is selected, but it will not work, so just fetch from the selection control
            if (this.AnalysisViewModel?.NutrientSelectionTable != null)
            {
                return this.AnalysisViewModel.NutrientSelectionTable;
            }

            var key = this.GetOrCreateUserTemplateKey(UserSettingKey.UserSettingsLot_NutrientSelectionTable);
            var possibleNutrientSelectionTables = NutrientSelectionTableHelper.GetPossibleNutrientSelectionTables(this.LotTemplate);

            if (this.UserSettingsService.Data.GetValueForKey(key.Name) != null)
            {
                return await NutrientSelectionTableHelper.GetSelectedNutrientSelectionTable(this, possibleNutrientSelectionTables, key);
            }

            return null;
        }

        /// <summary>
        /// Builds a key per template. For template Id 12 it is "&lt;setting name&gt;_12_&lt;lot
        /// template type name&gt;" in the Lot category. LotTemplate must already be loaded.
        /// </summary>
        private NorrorelUserSettingKey GetOrCreateUserTemplateKey(NorrorelUserSettingKey userSettingKey) =>
            NorrorelUserSettingKey.GetOrCreateKey(BestmixUserSettingCategory.Lot, $"{userSettingKey.Name}_{this.LotTemplate.Id}_{BestmixDomainType.LotTemplate.Name}");
    }
}
