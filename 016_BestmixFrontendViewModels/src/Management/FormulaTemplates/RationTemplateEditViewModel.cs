/*
 * Drives the edit screen for a ration formula template, adding ration-specific behaviour on top of
 * the generic formula-template editor base class. Tab visibility follows function permissions. The
 * entity's subtype (absolute or percentual) and its formulate-as-concentrate flag decide which
 * constraint types, header fields, analysis columns and user-settings tables apply. The
 * feeding-sheet tab is only offered for absolute rations, and its form is built lazily the first
 * time that tab is shown or refreshed while selected. It is disposed when the entity closes. Field
 * edits are pushed to the server through ExecuteFunction calls, and unit postfixes and derived
 * flags are recomputed afterwards so bound fields stay in step.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.Frontend.ViewModels.CommonDialogs;
using Norrorel.Framework.Notifications.Interfaces;
using Norrorel.Framework.Validation;
using Bestmix.Business.Validators;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.NorrorelEnums.GridFieldKeys;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.Blobs.RationTemplate;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.ListObjects.Formulas;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;
using Bestmix.Frontend.ViewModels.Dtos.TemplateSettings;
using Bestmix.Frontend.ViewModels.Helpers;
using Norrorel.Framework.Frontend.Interfaces.Other;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;

using Bestmix.Domain.DomainObjectFunctionPermissions;
using System.Linq.Expressions;

namespace Bestmix.Frontend.ViewModels.Management.FormulaTemplates
{
    /// <summary>
    /// Edit view model for ration templates. It also exposes the entity's field errors through
    /// IHasFieldErrors so the form layer can show them per field.
    /// </summary>
    public class RationTemplateEditViewModel : FormulaTemplateEditViewModel<RationTemplate, Ration, ListRation>,
        IHasFieldErrors
    {
    #region Object Level

    public RationTemplateEditViewModel() {}

    #endregion
    #region Properties

        /// <summary>
        /// The named tab indices below run from 0 to 9; the order here has to match the tab order
        /// of the view, because SelectedTabIndex is compared against these values.
        /// </summary>
        public override int TabCount => 11;

        protected override int TabIndexGeneral => 0;
        protected override int TabIndexSettings => 1;
        protected override int TabIndexNutrientSelection => 2;
        protected override int TabIndexParameters => 3;
        protected override int TabIndexReportSelection => 4;
        protected override int TabIndexLibrary => 5;
        /// <summary>
        /// Not an override: the feeding-sheet tab only exists for rations, so this index is
        /// compared directly in TabChangedHandle and OnAfterEntityRefreshed.
        /// </summary>
        protected int TabIndexFeedingSheet => 6;
        protected override int TabIndexConstraints => 7;
        protected override int TabIndexExtraInfoOnTop => 8;
        protected override int TabIndexNutritionalInfo => 9;

        public override bool IsScreenSettingsVisible =>
            Permissions.HasFunctionPermission(
                BestmixFunctionPermission.RationTemplateEdit_Tab_ScreenSettings);

        public override bool IsNutrientSelectionsVisible =>
            Permissions.HasFunctionPermission(
                BestmixFunctionPermission.RationTemplateEdit_Tab_NutrientSelections);

        public override bool IsParametersVisible =>
            Permissions.HasFunctionPermission(
                BestmixFunctionPermission.RationTemplateEdit_Tab_Parameters);

        /// <summary>
        /// The library tab is hidden for every ration template, whatever the user's permissions.
        /// </summary>
        public override bool IsLibraryVisible => false;

        public override bool IsReportsVisible =>
            Permissions.HasFunctionPermission(
                BestmixFunctionPermission.RationTemplateEdit_Tab_Reports);

        public override bool IsConstraintsVisible =>
            Permissions.HasFunctionPermission(
                BestmixFunctionPermission.RationTemplateEdit_Tab_Constraints);

        public override bool IsExtraInformationOnTopVisible =>
            Permissions.HasFunctionPermission(
                BestmixFunctionPermission.RationTemplateEdit_Tab_ExtraInformationOnTop);

        public override bool AdditionalNutritionalInformationVisible =>
            Permissions.HasFunctionPermission(
                BestmixFunctionPermission.RationTemplateEdit_Tab_NutritionalInfo);

        public override bool SubRecipeTemplatesVisible =>
            Permissions.HasFunctionPermission(
                BestmixFunctionPermission.RationTemplateEdit_Tab_SubRecipeTemplates);

        protected override NorrorelDomainType FormulaType => BestmixDomainType.Ration;
        protected override BestmixEquationType EquationType => BestmixEquationType.RationEquation;
        public override NorrorelTranslateToken DefaultFormulaTemplateToken => BestmixToken.DefaultRation;
        protected override NorrorelUserSettingKey FieldConfigurationsGridContextKey =>
            UserSettingKey.RationTemplate_Edit_FieldConfigurationsGrid;
        protected override NorrorelUserSettingKey TabsGridContextKey =>
            UserSettingKey.RationTemplate_Edit_TabsGrid;

        protected override NorrorelUserSettingKey SubTabsGridContextKey =>
            UserSettingKey.RationTemplate_Edit_SubTabsGrid;

        protected override NorrorelUserSettingKey CompositionColumnsGridContextKey =>
            UserSettingKey.RationTemplate_Edit_CompositionColumnsGrid;

        protected override NorrorelUserSettingKey AnalysisColumnsGridContextKey =>
            UserSettingKey.RationTemplate_Edit_AnalysisColumnsGrid;

        /// <summary>
        /// Concentrate mode allows the full set of nutrient value types; otherwise only the
        /// non-concentrate subset is offered. The value is re-read on every access, so it follows
        /// the current IsNotFormulateRationsAsConcentrates flag.
        /// </summary>
        protected override List<BestmixFormulaNutrientValueType> PossibleConstraintTypes =>
            IsFormulateRationsAsConcentrates
                ? FormulaNutrientConstraintHelper.GetAll()
                : FormulaNutrientConstraintHelper.GetAllNonConcentrate();

        protected override NorrorelUserSettingKey ExtraGeneralInformationGridSettingKey =>
            UserSettingKey.RationTemplate_Edit_ExtraGeneralParameterInformationGrid;

        /// <summary>
        /// Form for the feeding-sheet tab. It stays null until CreateFeedingSheetContext first
        /// runs, and is disposed and reset to null in OnBeforeEntityClosed.
        /// </summary>
        private NorrorelFormContext2<RationTemplateEditViewModel> _feedingSheetForm;
        public NorrorelFormContext2<RationTemplateEditViewModel> FeedingSheetForm
        {
            get => _feedingSheetForm;
            set
            {
                if (Equals(_feedingSheetForm, value))
                    return;

                _feedingSheetForm = value;
                OnPropertyChanged(nameof(FeedingSheetForm));
            }
        }

        /// <summary>
        /// Looks up the translated constraint type whose Name equals the entity's stored constraint
        /// type name. It yields null when the list is not yet filled or holds no matching name.
        /// </summary>
        public BestmixFormulaMaterialConstraintType TranslatedTotalBalancedConstraintType =>
            TranslatedFeedingSheetConstraintTypes
                .FirstOrDefault(c => c.Name == Entity.TotalBalancedConstraintTypeName);

        /// <summary>
        /// Filled by SetFeedingSheetConstraintTypes during initialisation and offered as the
        /// choices of the feeding-sheet constraint-type combobox.
        /// </summary>
        private List<BestmixFormulaMaterialConstraintType> _translatedFeedingSheetConstraintTypes;

        public List<BestmixFormulaMaterialConstraintType> TranslatedFeedingSheetConstraintTypes
        {
            get => _translatedFeedingSheetConstraintTypes;
            set
            {
                if (Equals(_translatedFeedingSheetConstraintTypes, value))
                    return;

                _translatedFeedingSheetConstraintTypes = value;
                // TranslatedTotalBalancedConstraintType is computed from this list, so it is
                // announced as changed too; otherwise a bound combobox would keep showing the
                // selection from the old list.
                OnPropertyChanged(nameof(TranslatedTotalBalancedConstraintType));
                OnPropertyChanged(nameof(TranslatedFeedingSheetConstraintTypes));
            }
        }

        /// <summary>
        /// Holds the client's unit system and composition display type. OnInitialized sets it
        /// before anything reads it for unit texts.
        /// </summary>
        private WorkingDataSet _workingDataSet;
        private WorkingDataSet WorkingDataSet
        {
            get => _workingDataSet;
            set
            {
                if (Equals(_workingDataSet, value))
                    return;
                
                _workingDataSet = value;
                OnPropertyChanged(nameof(WorkingDataSet));
            }
        }

        /// <summary>
        /// Null when no entity is loaded.
        /// </summary>
        public NorrorelFieldErrors FieldErrors => Entity?.FieldErrors;

    #endregion
    #region INorrorelViewModel

        /// <summary>
        /// Revalidation is handled by a full Refresh rather than by raising individual property
        /// notifications.
        /// </summary>
        public override void NotifyValidation()
        {
            Refresh();
        }

        /// <summary>
        /// With no entity loaded, Entity?.IsValid is null, which is not equal to true, so the
        /// screen reports validation errors rather than claiming to be valid.
        /// </summary>
        public override bool HasValidationErrors => Entity?.IsValid != true;
        public override NorrorelFieldErrors ValidationErrors => Entity?.FieldErrors;

    #endregion
    #region NorrorelViewModel

        /// <summary>
        /// WorkingDataSet must be assigned before SetFeedingSheetConstraintTypes, which reads its
        /// unit system and display type. Both run before the base initialisation, so the constraint
        /// list exists before any form is built.
        /// </summary>
        public override async Task OnInitialized()
        {
            WorkingDataSet = new WorkingDataSet(ClientContext);

            SetFeedingSheetConstraintTypes();

            await base.OnInitialized();
        }

        public override async Task OnAfterEntityOpened()
        {
            // Evaluated before the base call so the flag already holds when the base opening logic
            // runs. The feeding sheet needs both an absolute ration and the feeding-sheet tab
            // permission.
            IsFeedingSheetVisible = Entity.DomainSubTypeName ==
                                    BestmixRationSubType.AbsoluteRation.Name &&
                                    Permissions.HasFunctionPermission(
                                        BestmixFunctionPermission.RationTemplateEdit_Tab_FeedingSheet);

            // Assigning through the property raises change notifications for the
            // concentrate-dependent properties (possible constraint types, Apply Factor 100
            // visibility).
            IsNotFormulateRationsAsConcentrates = !Entity.FormulateRationsAsConcentrates;

            await base.OnAfterEntityOpened();

            CreateNutrientSelectionFeedingSheetViewModel();

            // The parameter-selection child view model is created only once, and only while the
            // feeding sheet is visible. An instance left from an earlier entity is still
            // re-pointed at the new entity on the next line.
            if (IsFeedingSheetVisible && ParameterSelectionFeedingSheetViewModel is null)
            {
                ParameterSelectionFeedingSheetViewModel = new ParameterSelectionFeedingSheetViewModel();
            }

            ParameterSelectionFeedingSheetViewModel?.UpdateEntity(Entity);

            // The validator is rebuilt on every open with the current parameter list, so it checks
            // against up-to-date parameter data.
            var allParameters = await ApiClient.GetListObjects<ListParameter>();

            Validator = new RationTemplateValidator(this, allParameters);

            // The unfiltered list is captured only on the first open. Later calls to
            // SetAllowedUserSettingTablesFilter always narrow from this captured set, not from an
            // already filtered list.
            _allUserSettingsTables ??= UserSettingsTables;
            SetAllowedUserSettingTablesFilter();
        }

        private void SetFeedingSheetConstraintTypes()
        {
            // Falls back to an empty unit text when the working data set has no unit system.
            var totalBalancedUnit = WorkingDataSet.UnitSystem?.CompositionUnit.DescriptionOrNoDescription ?? string.Empty;

            // The first argument is true only when compositions are displayed on batch weight, so
            // the translated choices can depend on that display mode as well as on the unit text.
            var types = FormulaTranslatedEnumHelper.TranslateFeedingSheetMaterialConstraintEnumsForRationTemplate(
                WorkingDataSet.CompositionDisplayTypeName == BestmixCompositionDisplayType.OnBatchWeight.Name,
                totalBalancedUnit);

            TranslatedFeedingSheetConstraintTypes = types;
        }

        private IList<ListUserSettingsTable> _allUserSettingsTables;

        /// <summary>
        /// Narrows UserSettingsTables to the one table type that matches the subtype and
        /// concentrate flag. It filters the full set captured when the entity was opened, so a
        /// second call after the mode changes starts again from that set. Any subtype
        /// other than these two leaves the list untouched.
        /// </summary>
        private void SetAllowedUserSettingTablesFilter()
        {
            // Reset to the full captured set first; without this, switching the concentrate flag
            // would filter an already narrowed list and could end up empty.
            UserSettingsTables = _allUserSettingsTables;

            switch (Entity.DomainSubTypeName)
            {
                // nameof yields the literal member name text, so these cases match only when
                // DomainSubTypeName equals "AbsoluteRation" or "PercentualRation" exactly.
                case nameof(BestmixRationSubType.AbsoluteRation):
                {
                    if (Entity.FormulateRationsAsConcentrates == false)
                    {
                        // Non-concentrate absolute rations keep only the absolute user-settings
                        // table type; for example, a list of absolute, absolute-concentrate and
                        // percentual tables is reduced to just the absolute ones.
                        UserSettingsTables = UserSettingsTables.Where(x =>
                                x.DomainSubTypeName == BestmixUserSettingsTableType.RationTemplateAbsoluteUserSettingsTable.Name)
                            .ToList();
                    }
                    else
                    {
                        UserSettingsTables = UserSettingsTables.Where(x =>
                                x.DomainSubTypeName == BestmixUserSettingsTableType.RationTemplateAbsoluteConcentrateUserSettingsTable.Name)
                            .ToList();
                    }

                    break;
                }
                // Same split for percentual rations: the percentual table type for normal mode,
                // the percentual-concentrate type for concentrate mode.
                case nameof(BestmixRationSubType.PercentualRation):
                {
                    if (Entity.FormulateRationsAsConcentrates == false)
                    {
                        UserSettingsTables = UserSettingsTables.Where(x =>
                                x.DomainSubTypeName == BestmixUserSettingsTableType.RationTemplatePercentualUserSettingsTable.Name)
                            .ToList();
                    }
                    else
                    {
                        UserSettingsTables = UserSettingsTables.Where(x =>
                                x.DomainSubTypeName == BestmixUserSettingsTableType.RationTemplatePercConcentrateUserSettingsTable.Name)
                            .ToList();
                    }

                    break;
                }
            }
        }

        /// <summary>
        /// Drops extra nutrient information rows whose constraint type is no longer allowed in the
        /// current concentrate mode, then rebuilds the sequence rows that display them.
        /// </summary>
        private void RefreshExtraNutrientInformationValues()
        {
            // Walks backwards so removing an entry does not shift the indices of entries still to
            // be visited. For example, with three rows where rows 0 and 2 are disallowed, row 2 is
            // removed first and row 0 stays at index 0.
            for (int i = Entity.ExtraNutrientInformationValues.Count - 1; i >= 0; i--)
            {
                var constraintValue = Entity.ExtraNutrientInformationValues[i];
                if (!PossibleConstraintTypes.Contains(constraintValue.ConstraintType))
                {
                    Entity.ExtraNutrientInformationValues.Remove(constraintValue);
                }
            }

            RefreshExtraInformationSequenceRows();
        }

        /// <summary>
        /// After a refresh the entity's constraint type may have changed, so the unit postfix is
        /// recomputed.
        /// </summary>
        public override async Task OnAfterEntityRefreshed()
        {
            await base.OnAfterEntityRefreshed();

            SetTotalBalancedUnit();

            // CreateFeedingSheetContext returns at once when the form already exists, so this only
            // builds the form if the feeding-sheet tab is showing and has no form yet.
            if (SelectedTabIndex == TabIndexFeedingSheet)
            {
                await CreateFeedingSheetContext();
            }
        }

        /// <summary>
        /// Duplicates in the feeding-sheet nutrient selection are removed before the base class
        /// checks for pending changes.
        /// </summary>
        public override async Task<bool> HandlePendingChanges(
            Func<Task> confirmAction = null,
            Func<Task> denyAction = null)
        {
            CleanupNutrientSelectionFeedingSheet();

            return await base.HandlePendingChanges(confirmAction, denyAction);
        }

        /// <summary>
        /// The same duplicate cleanup runs before saving, so duplicate nutrient keys are not sent
        /// along.
        /// </summary>
        public override async Task<bool> Save()
        {
            CleanupNutrientSelectionFeedingSheet();

            return await base.Save();
        }

        /// <summary>
        /// Builds one message box from up to three lines. The "wrong type selected" errors are kept
        /// out of the set used for the uniqueness and required-field checks and get their own
        /// user-settings-table message instead.
        /// </summary>
        protected override void ShowSaveFailedMessage(IDomainObject entity, FunctionResponse response = null)
        {
            var errors = entity.GetUniqueErrors();

            var nonUniqueErros = new NorrorelFieldErrors();

            // Every error except the wrong-type-selected token is copied into this collection.
            nonUniqueErros.AddRange(errors.Where(e => e.ErrorTokenName != BestmixToken.ErrMsg_WrongTypeSelected
                .Name));

            string translatedErrors = string.Empty;
            // Each applicable message is appended on its own line. If none applies, the dialog is
            // shown with an empty message text.
            if (HasUniqueErrorType(nonUniqueErros))
            {
                translatedErrors += NorrorelTranslateToken.MsgBox_CombinationNotUnique.TokenTranslatedValue + "\n";
            }

            if (HasNonUniqueErrorType(nonUniqueErros))
            {
                translatedErrors += NorrorelTranslateToken.MsgBox_StillRequiredFields.TokenTranslatedValue + "\n";
            }

            if (errors.Any(x => x.ErrorTokenName == BestmixToken.ErrMsg_WrongTypeSelected.Name))
            {
                translatedErrors += BestmixToken.ErrMsg_WrongUserSettingsTableTypeSelected.TokenTranslatedValue + "\n";
            }

            DialogProvider.ShowMessageBox(
                this,
                translatedErrors.AsToken(),
                NorrorelTranslateToken.MsgBox_SaveFailedTitle);
        }

        /// <summary>
        /// The feeding-sheet form is disposed and cleared after the base close logic. This lets
        /// CreateFeedingSheetContext build a fresh form for the next entity instead of returning
        /// early with the old one.
        /// </summary>
        public override async Task OnBeforeEntityClosed()
        {
            await base.OnBeforeEntityClosed();

            FeedingSheetForm?.Dispose();
            FeedingSheetForm = null;
        }

        /// <summary>
        /// Keeps the first entry for each DomainKey and removes every other entry. For example,
        /// keys A, B, A leave A (the first one) and B.
        /// </summary>
        private void CleanupNutrientSelectionFeedingSheet()
        {
            var valuesToKeep = new List<NutrientSelectionFeedingSheetValue>(Entity.NutrientSelectionFeedingSheet.GroupBy(x => x.DomainKey).Select(x => x.First()));
            // The removals are materialised with ToList before RemoveRange, so the collection is
            // not modified while Except is still enumerating it.
            Entity.NutrientSelectionFeedingSheet.RemoveRange(Entity.NutrientSelectionFeedingSheet.Except(valuesToKeep).ToList());
        }

    #endregion
    #region FormulaTemplateEditViewModel

        /// <summary>
        /// Passes the concentrate flag so the analysis column choices can differ between
        /// concentrate and normal rations.
        /// </summary>
        protected override NorrorelGridContext<GridColumnSettingRow> CreateAnalysisColumnsGridContext()
        {
            return TemplateSettingsHelper.CreateAnalysisColumnsGridContext<FormulaAnalysisGridFieldKey>(
                Entity.TemplateSettings.AnalysisGridSettings, AnalysisColumnsGridUserSettings, Entity.FormulateRationsAsConcentrates);
        }

        protected override async Task TabChangedHandle()
        {
            await base.TabChangedHandle();

            // The feeding-sheet form is only built when its tab is first selected, not when the
            // entity opens.
            if (SelectedTabIndex == TabIndexFeedingSheet)
            {
                await CreateFeedingSheetContext();
            }
        }

        /// <summary>
        /// Builds the constraints-parameter form. Both list requests start before either is
        /// awaited, so they run at the same time.
        /// </summary>
        protected override async Task CreateParameterConstraintsFormContext()
        {
            var ctx = new NorrorelFormContext<RationTemplate>(this);
            var allParametersTask = ApiClient.GetListObjects<ListParameter>();
            var getAllFormulasTask = ApiClient.GetListObjects<ListRation>();

            var allParameters = await allParametersTask;
            var allRations = await getAllFormulasTask;
            var filter = GetFormulaFilter();

            // Lookup for the ration used when a parameter value is undefined, limited by the
            // formula filter from GetFormulaFilter.
            ctx.AddFieldForeignKeyLookup(
                    this,
                    this,
                    DefaultFormulaTemplateToken,
                    e => e.UndefinedParameterValueRation,
                    allRations,
                    filter,
                    null,
                    null,
                    true)
                .WithDisplayWidth(DisplayWidth.Large);

            // After a parameter is picked, the server function stores it, and
            // SetConstraintsParameterUnit then updates the unit shown with it.
            ConstraintsParameterField = ctx.AddFieldForeignKeyLookup(
                this,
                this,
                NorrorelTranslateToken.Field_Parameter,
                x => x.ConstraintsParameter,
                allParameters,
                ParameterFilterHelper.ParameterFilterFieldListNoReport(),
                ApiFunction.FormulaTemplateSetConstraintsParameter,
                _ => SetConstraintsParameterUnit());

            // The form reads the entity through a lambda, so after a refresh it binds to whatever
            // Entity currently holds instead of the instance captured at build time.
            ctx.DynamicEntity = () => Entity;

            ParameterConstraintsFormContext = ctx;

            // Sets the unit once for the parameter already on the entity, because the field
            // callback only fires on user edits.
            await SetConstraintsParameterUnit();
        }
        
        /// <summary>
        /// Backing field holding the inverse of the entity's concentrate flag. It is set in
        /// OnAfterEntityOpened and FormulateAsConcentrateChanged.
        /// </summary>
        private bool _isNotFormulateRationsAsConcentrates;

        public bool IsNotFormulateRationsAsConcentrates
        {
            get => _isNotFormulateRationsAsConcentrates;
            // Only assigned inside this class. Each change also announces the properties computed
            // from this flag, because their getters have no setter of their own to raise
            // notifications.
            private set
            {
                if (_isNotFormulateRationsAsConcentrates == value)
                    return;
                _isNotFormulateRationsAsConcentrates = value;

                OnPropertyChanged(nameof(IsFormulateRationsAsConcentrates));
                OnPropertyChanged(nameof(PossibleConstraintTypes));
                OnPropertyChanged(nameof(ApplyFactor100Visible));
                OnPropertyChanged(nameof(IsNotFormulateRationsAsConcentrates));
            }
        }

        public bool IsFormulateRationsAsConcentrates => !IsNotFormulateRationsAsConcentrates;

        /// <summary>
        /// Builds the general parameters form. The three list fetches start together; the nutrient
        /// list is awaited only when the reference-nutrient lookup needs it.
        /// </summary>
        public override async Task CreateGeneralParametersFormContext()
        {
            var ctx = new NorrorelFormContext<RationTemplate>(this);
            var allAnimalTypesTask = ApiClient.GetListObjects<ListAnimalType>();
            var allPricelistsTask = ApiClient.GetListObjects<ListIngredientPricelist>();
            var allNutrientsTask = ApiClient.GetListObjects<ListNutrient>();

            var allAnimalTypes = await allAnimalTypesTask;
            var allPricelists = await allPricelistsTask;

            ctx.AddFieldEnumLookup(
                this,
                BestmixToken.Field_ModelAnimalGroup,
                x => x.ModelAnimalGroupName,
                BestmixModelAnimalGroup.GetAll(Permissions.HasFeature(BestmixFeature.Petfood)),
                ApiFunction.SetModelAnimalGroup);

            ctx.AddFieldForeignKeyLookup(
                this,
                this,
                BestmixToken.Field_AnimalType,
                x => x.AnimalType,
                allAnimalTypes,
                new NorrorelFilter<ListAnimalType>(),
                NorrorelApiFunction.SetForeignKey);


            ctx.AddFieldForeignKeyLookup(
                this,
                this,
                BestmixToken.Field_Pricelist,
                x => x.IngredientPricelist,
                allPricelists)
            .WithDisplayWidth(DisplayWidth.Large);

            // A separate working data set is created here just to read the composition unit, which
            // becomes the batch-weight postfix; the text may be null when there is no unit system.
            var workingDataSet = new WorkingDataSet(ClientContext);
            string compositionUnit = workingDataSet.UnitSystem?.CompositionUnit.DescriptionOrNoDescription;

            var batchWeightField = ctx.AddFieldNumeric(
                BestmixToken.Field_BatchWeight,
                x => x.VisualBatchWeight,
                DisplayWidth.Small,
                onFieldUserEdited: SetBatchWeight);

            batchWeightField.PostfixToken = NorrorelTranslateToken.FromText(compositionUnit);

            batchWeightField.NumberOfDecimals = 2;

            var allNutrientsForRefNutr = await allNutrientsTask;

            // Only nutrients flagged as usable as a reference nutrient are offered.
            var refNutrientFilter = new NorrorelFilter<ListNutrient>(
                x => x.CanBeReferenceNutrient,
                NorrorelFilterOperator.Equals,
                true);

            ctx.AddFieldForeignKeyLookup(
                this,
                this,
                BestmixToken.Field_ReferenceNutrient,
                x => x.ReferenceNutrient,
                allNutrientsForRefNutr,
                refNutrientFilter,
                ApiFunction.SetReferenceNutrient,
                _ => SetReferenceNutrientValueFormatting());

            ctx.AddFieldNumeric(
                BestmixToken.Field_ReferenceNutrientValue,
                x => x.VisualReferenceNutrientValue,
                DisplayWidth.Small,
                onFieldUserEdited: SetReferenceNutrientValue)
            .DynamicIsReadOnly = () => Entity.HasInvalidReferenceNutrient;

            ctx.AddFieldCheckBox(
                BestmixToken.Field_OptimizeMinPricePerRefNutr,
                x => x.OptimizeMinPricePerRefNutr)
            .DynamicIsReadOnly = () => Entity.HasInvalidReferenceNutrientAndValue;

            ctx.AddFieldCheckBox(
                BestmixToken.Field_SetReferenceWhenOpeningFormula
                        .WithParamsToLower(BestmixDomainType.Ration.TranslateToken.TokenTranslatedValue),
                x => x.SetReferenceWhenOpeningFormula);

            // Checked once when the form is built, so the autocorrect checkbox exists only if the
            // entity is percentual at that moment.
            if (IsPercentualRation)
            {
                ctx.AddFieldCheckBox(
                        BestmixToken.Field_AutocorrectHighestAmount,
                        x => x.AutocorrectHighestAmount)
                    .WithInformationTokenDialogCommand(
                        FieldInformationDialogViewModel.CreateDialogCommand(
                            Image,
                            BestmixToken.Tooltip_FieldInformation.WithParams(BestmixToken.Field_AutocorrectHighestAmount),
                            BestmixToken.Field_AutocorrectHighestAmountInfo,
                            this));
            }

            ctx.DynamicEntity = () => Entity;

            GeneralParametersFormContext = ctx;

            // Applies the formatting for the reference nutrient already stored on the entity,
            // since the lookup callback only fires on user edits.
            await SetReferenceNutrientValueFormatting();
        }

        protected override async Task AddTemplateSpecificFieldsToHeaderForm(NorrorelFormContext<RationTemplate> ctx)
        {
            // Awaits a completed task only to satisfy the async signature; the rest of the method
            // runs synchronously.
            await Task.CompletedTask;

            // The concentrate mode can be chosen only while the entity is newly created; for
            // existing templates the checkbox is read-only.
            ctx.AddFieldCheckBox(
                    BestmixToken.Field_FormulateRationsAsConcentrates,
                    x => x.FormulateRationsAsConcentrates,
                    onFieldUserEdited: FormulateAsConcentrateChanged)
                .WithIsReadOnly(!IsNewlyCreatedEntity);

            // The composition view, analysis view and optimisation target are shown indented under
            // the concentrate checkbox. Their visibility is evaluated dynamically, so toggling the
            // checkbox shows or hides them without rebuilding the form.
            ctx.AddFieldEnumLookup(
                    this,
                    BestmixToken.Field_CompositionView, 
                    x => x.CompositionViewName, 
                    BestmixFormulaCompositionView.GetAll(),
                    ApiFunction.FormulaTemplateSetCompositionView)
                .WithIndentation(25)
                .WithDynamicIsVisible(() => IsFormulateRationsAsConcentrates);

            ctx.AddFieldEnumLookup(
                    this,
                    BestmixToken.Field_AnalysisView, 
                    x => x.AnalysisViewName, 
                    BestmixFormulaAnalysisView.GetAll(),
                    ApiFunction.FormulaTemplateSetAnalysisView)
                .WithIndentation(25)
                .WithDynamicIsVisible(() => IsFormulateRationsAsConcentrates);

            ctx.AddFieldEnumLookup(
                    this,
                    BestmixToken.Field_OptimizationOn,
                    x => x.OptimizationOnName, 
                    BestmixFormulaOptimizationOn.GetAll(), 
                    ApiFunction.SetOptimizationOn)
                .WithIndentation(25)
                .WithDynamicIsVisible(() => IsFormulateRationsAsConcentrates);

            // Shown only for absolute rations formulated as concentrates; see
            // ApplyFactor100Visible.
            ctx.AddFieldCheckBox(
                    BestmixToken.Field_ApplyFactor100ToComposition, 
                    x => x.ApplyFactor100ToComposition)
                .WithIndentation(25)
                .WithDynamicIsVisible(() => ApplyFactor100Visible);

            // The use-product option exists only when the products feature is enabled, and then
            // only while concentrate mode is on.
            if (Permissions.HasFeature(BestmixFeature.UseProducts))
            {
                ctx.AddFieldCheckBox(
                        BestmixToken.Field_UseProductRation,
                        x => x.UseProduct)
                    .WithDynamicIsVisible(() => IsFormulateRationsAsConcentrates);
            }
        }

        public bool IsPercentualRation =>
            Entity.DomainSubTypeName == BestmixRationSubType.PercentualRation.Name;
        public bool IsAbsoluteRation =>
            Entity.DomainSubTypeName == BestmixRationSubType.AbsoluteRation.Name;
        /// <summary>
        /// Example: an absolute ration with concentrate mode on gives true; a percentual ration
        /// gives false whatever the flag is.
        /// </summary>
        public bool ApplyFactor100Visible => IsAbsoluteRation && IsFormulateRationsAsConcentrates;

        /// <summary>
        /// Runs when the user toggles concentrate mode. The local flag is updated first so
        /// PossibleConstraintTypes and the pruning below already see the new mode. The server is
        /// then told, and afterwards the grids and the user-settings table filter are rebuilt for
        /// that mode.
        /// </summary>
        private async Task FormulateAsConcentrateChanged(bool formulateAsConcentrate)
        {
            IsNotFormulateRationsAsConcentrates = !formulateAsConcentrate;

            // Makes sure the in-concentrate value type appears in the list exactly when
            // concentrate mode is on.
            if (IsFormulateRationsAsConcentrates && !PossibleConstraintTypes.Contains(BestmixFormulaNutrientValueType.InConcentrate))
            {
                PossibleConstraintTypes.Add(BestmixFormulaNutrientValueType.InConcentrate);
            }
            else if (!IsFormulateRationsAsConcentrates && PossibleConstraintTypes.Contains(BestmixFormulaNutrientValueType.InConcentrate))
            {
                PossibleConstraintTypes.Remove(BestmixFormulaNutrientValueType.InConcentrate);
            }

            // Extra nutrient rows whose constraint type is not valid for the new mode are removed
            // before the change is sent to the server.
            RefreshExtraNutrientInformationValues();

            await ExecuteFunction(ApiFunction.FormulaTemplateSetFormulateAsConcentrate, Entity, new FunctionArgument().WithBool(formulateAsConcentrate));

            SetFieldConfigurationScreenSettingsGridContext();
            SetCompositionScreenSettingsGridContext();
            SetAllowedUserSettingTablesFilter();
        }

        /// <summary>
        /// Lists the bound field names that belong to a tab, so validation errors can be linked to
        /// it. The general tab combines the header, general parameters and equations forms.
        /// </summary>
        public override List<string> GetFieldsOnTab(int tabIndex)
        {
            if (tabIndex == TabIndexGeneral)
            {
                return TabValidator.GetBoundFields(HeaderFormContext, GeneralParametersFormContext, EquationsFormContext);
            }
            if (tabIndex == TabIndexNutrientSelection)
            {
                // The nutrient-selection tab is represented by a single fixed field key rather
                // than by form bindings.
                return new List<string> { "MandatoryNST" };
            }
            return new List<string>();
        }

        public override List<string> GetFieldsOnSubTab(int tabIndex, int subTabIndex)
        {
            // Literal 0 here is the general tab; its sub-tabs 0, 1 and 2 map one to one to the
            // header, general parameters and equations forms. Any other tab or sub-tab yields an
            // empty list.
            if (tabIndex == 0)
            {
                switch (subTabIndex)
                {
                    case 0:
                        return TabValidator.GetBoundFields(HeaderFormContext);
                    case 1:
                        return TabValidator.GetBoundFields(GeneralParametersFormContext);
                    case 2:
                        return TabValidator.GetBoundFields(EquationsFormContext);
                }
            }
            return new List<string>();
        }

    #endregion
    #region RationTemplateEditViewModel

        private ParameterSelectionFeedingSheetViewModel _parameterSelectionFeedingSheetViewModel;
        public ParameterSelectionFeedingSheetViewModel ParameterSelectionFeedingSheetViewModel
        {
            get => _parameterSelectionFeedingSheetViewModel;
            set
            {
                if (Equals(_parameterSelectionFeedingSheetViewModel, value))
                    return;
                
                _parameterSelectionFeedingSheetViewModel = value;
                OnPropertyChanged(nameof(ParameterSelectionFeedingSheetViewModel));
            }
        }

        private NutrientSelectionFeedingSheetViewModel<
            FormulaTemplateEditViewModel<RationTemplate, Ration, ListRation>>
            _nutrientSelectionFeedingSheetViewModel;
        public NutrientSelectionFeedingSheetViewModel<FormulaTemplateEditViewModel<RationTemplate, Ration, ListRation>>
            NutrientSelectionFeedingSheetViewModel
        {
            get => _nutrientSelectionFeedingSheetViewModel;
            set
            {
                if (Equals(_nutrientSelectionFeedingSheetViewModel, value))
                    return;
                _nutrientSelectionFeedingSheetViewModel = value;
                OnPropertyChanged(nameof(NutrientSelectionFeedingSheetViewModel));
            }
        }

        /// <summary>
        /// Replaced on every entity open, so the nutrient-selection child view model always works
        /// on the newly opened entity. Its grid layout is stored under the ration-template
        /// feeding-sheet grid key.
        /// </summary>
        private void CreateNutrientSelectionFeedingSheetViewModel()
        {
            NutrientSelectionFeedingSheetViewModel = NutrientSelectionFeedingSheetViewModel<FormulaTemplateEditViewModel<RationTemplate, Ration, ListRation>>.Build(
                this,
                UserSettingKey.RationTemplate_Edit_NutrientSelectionFeedingSheetGrid
            );
        }

        /// <summary>
        /// Set in OnAfterEntityOpened from the subtype and the feeding-sheet permission.
        /// </summary>
        private bool _isFeedingSheetVisible;
        public bool IsFeedingSheetVisible
        {
            get => _isFeedingSheetVisible;
            set
            {
                if (_isFeedingSheetVisible == value)
                    return;
                _isFeedingSheetVisible = value;
                OnPropertyChanged(nameof(IsFeedingSheetVisible));
            }
        }

        /// <summary>
        /// Postfix shown beside every total and robot-feeding amount on the feeding sheet: either
        /// the composition unit or "%".
        /// </summary>
        private NorrorelTranslateToken _totalBalancedUnit;

        public NorrorelTranslateToken TotalBalancedUnit
        {
            get => _totalBalancedUnit;
            set
            {
                if (Equals(_totalBalancedUnit, value))
                    return;
                _totalBalancedUnit = value;
                OnPropertyChanged(nameof(TotalBalancedUnit));
            }
        }

        /// <summary>
        /// Builds the feeding-sheet form at most once per opened entity; it returns straight away
        /// when a form is already present.
        /// </summary>
        private async Task CreateFeedingSheetContext()
        {
            if (FeedingSheetForm is not null)
            {
                return;
            }

            var getAllNutrientsTask = ApiClient.GetListObjects<ListNutrient>();
            var getEquationsTask = ApiClient.GetListObjects<ListEquation>();

            // Waits for both list requests together instead of one after the other.
            await Task.WhenAll(
                getAllNutrientsTask,
                getEquationsTask
                );

            var ctx = new NorrorelFormContext2<RationTemplateEditViewModel>(this)
            {
                LabelWidth = 250
            };

            var allAvailableEquations = await getEquationsTask;
            // Only equations whose target domain type is Ration are offered.
            var equationTypeFilter = new NorrorelFilter<ListEquation>(
                x => x.ForDomainType.Name,
                NorrorelFilterOperator.Equals,
                BestmixDomainType.Ration.Name);

            ctx.AddFieldForeignKeyLookup<RationTemplateEditViewModel, RationTemplate, ListEquation>(
                this,
                BestmixToken.Field_FeedingSheetEquation,
                x => x.Entity.FeedingSheetEquation,
                allAvailableEquations,
                equationTypeFilter)
            .WithDynamicIsRequired(() => Entity.FeedingSheetEquationRequired);

            // Spin field for how many materials may be balanced. Each user edit goes through
            // SetMaxNumberOfComplementMaterials, which converts the value to an integer.
            ctx.AddFieldNumericSpin(
                    BestmixToken.Field_MaxNumberMaterialsToBalance, 
                    x => x.Entity.VisualFeedingSheetMaxComplementMaterials, 
                    DisplayWidth.Small,
                    false,
                    0,
                    3,
                    1,
                    true,
                    SetMaxNumberOfComplementMaterials);
            
            // Sets the unit before the amount fields are added, so their dynamic postfixes have a
            // value from the first render.
            SetTotalBalancedUnit();

            ctx.AddFieldComboboxStyleLookup(
                BestmixToken.Field_FeedingSheetConstraintType,
                x => x.TranslatedTotalBalancedConstraintType,
                () => TranslatedFeedingSheetConstraintTypes,
                async dto =>
                {
                    await ExecuteFunction(ApiFunction.SetFeedingSheetBalancedConstraintType, Entity, new FunctionArgument().WithEnum(dto));

                    SetTotalBalancedUnit();
                });

            ctx.AddFieldLabel(BestmixToken.Field_Balance);

            // Each restriction field sends its own property name with the value. This lets one
            // server function per group (balance or robot feeding) serve the minimum and the
            // maximum fields alike.
            ctx.AddFieldNumeric(BestmixToken.Field_TotalMinimum, x => x.Entity.TotalBalancedVisualMinimum,
                    DisplayWidth.Auto, onFieldUserEdited: async (o) => await SetFeedingSheetBalancedRestriction(nameof(RationTemplate.TotalBalancedVisualMinimum), o))
                .WithNumberOfDecimals(4)
                .WithDynamicPostfixToken(() => TotalBalancedUnit)
                .WithIndentation(25);

            ctx.AddFieldNumeric(
                    BestmixToken.Field_TotalMaximum, 
                    x => x.Entity.TotalBalancedVisualMaximum,
                    DisplayWidth.Auto, onFieldUserEdited: async (o) => await SetFeedingSheetBalancedRestriction(nameof(RationTemplate.TotalBalancedVisualMaximum), o))
                .WithNumberOfDecimals(4)
                .WithDynamicPostfixToken(() => TotalBalancedUnit)
                .WithIndentation(25);

            ctx.AddFieldLabel(BestmixToken.Field_RobotFeeding);

            ctx.AddFieldNumeric(BestmixToken.Field_TotalMinimum, x => x.Entity.RobotFeedingVisualTotalMinimum,
                    DisplayWidth.Auto, onFieldUserEdited: async (o) => await SetFeedingSheetRobotFeedingRestriction(nameof(RationTemplate.RobotFeedingVisualTotalMinimum), o))
                .WithNumberOfDecimals(4)
                .WithDynamicPostfixToken(() => TotalBalancedUnit)
                .WithIndentation(25);

            ctx.AddFieldNumeric(
                    BestmixToken.Field_TotalMaximum, 
                    x => x.Entity.RobotFeedingVisualTotalMaximum,
                    DisplayWidth.Auto, onFieldUserEdited: async (o) => await SetFeedingSheetRobotFeedingRestriction(nameof(RationTemplate.RobotFeedingVisualTotalMaximum), o))
                .WithNumberOfDecimals(4)
                .WithDynamicPostfixToken(() => TotalBalancedUnit)
                .WithIndentation(25);

            ctx.AddFieldNumeric(
                    BestmixToken.Field_RobotFeedingMinimum, 
                    x => x.Entity.RobotFeedingVisualMinimum,
                    DisplayWidth.Auto, onFieldUserEdited: async (o) => await SetFeedingSheetRobotFeedingRestriction(nameof(RationTemplate.RobotFeedingVisualMinimum), o))
                .WithNumberOfDecimals(4)
                .WithDynamicPostfixToken(() => TotalBalancedUnit)
                .WithIndentation(25);

            ctx.AddFieldNumeric(
                    BestmixToken.Field_RobotFeedingMaximum, 
                    x => x.Entity.RobotFeedingVisualMaximum,
                    DisplayWidth.Auto, onFieldUserEdited: async (o) => await SetFeedingSheetRobotFeedingRestriction(nameof(RationTemplate.RobotFeedingVisualMaximum), o))
                .WithNumberOfDecimals(4)
                .WithDynamicPostfixToken(() => TotalBalancedUnit)
                .WithIndentation(25);

            // Assigning raises the FeedingSheetForm change notification so the view picks up the
            // new form.
            FeedingSheetForm = ctx;
        }

        /// <summary>
        /// Absolute constraint types use the composition unit (empty when there is no unit system);
        /// every other type shows "%". For example, a relative type yields the postfix "%".
        /// </summary>
        private void SetTotalBalancedUnit()
        {
            string unit;

            if (BestmixFormulaMaterialConstraintTypeExt.IsAbsoluteConstraint(Entity.TotalBalancedConstraintType))
            {
                unit = WorkingDataSet.UnitSystem?.CompositionUnit.DescriptionOrNoDescription ?? string.Empty;
            }
            else
            {
                unit = "%";
            }

            TotalBalancedUnit = NorrorelTranslateToken.FromText(unit);
        }

        private async Task SetMaxNumberOfComplementMaterials(double? arg)
        {
            // Convert.ToInt32 on the boxed nullable value gives 0 for null and rounds halves to
            // the nearest even integer, so 2.5 becomes 2.
            var value = Convert.ToInt32(arg);

            await ExecuteFunction(ApiFunction.SetFeedingSheetMaxComplementMaterials, new FunctionArgument().WithInt(value));
        }

        /// <summary>
        /// Sends the named balance property (TotalBalancedVisualMinimum or
        /// TotalBalancedVisualMaximum) and its value, which may be null, to the server.
        /// </summary>
        private async Task SetFeedingSheetBalancedRestriction(string propertyName, double? value)
        {
            await ExecuteFunction(ApiFunction.SetFeedingSheetBalancedRestriction, new FunctionArgument().WithString(propertyName).WithDouble(value));
        }

        /// <summary>
        /// Same pattern for the robot-feeding limits: the property name chooses which of the four
        /// robot-feeding values is set.
        /// </summary>
        private async Task SetFeedingSheetRobotFeedingRestriction(string propertyName, double? value)
        {
            await ExecuteFunction(ApiFunction.SetFeedingSheetRobotFeedingRestriction, new FunctionArgument().WithString(propertyName).WithDouble(value));
        }
    #endregion
    }
}
