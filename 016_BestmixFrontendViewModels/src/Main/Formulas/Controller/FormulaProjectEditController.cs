/*
 * Adapts the formula composition contract to the formula project edit screen, where each formula
 * is edited as part of a project. The constructor stores the edit view model and lock strategy.
 * Initialize must run before any member that reads the template id, project or template, because
 * it stores them, reads the decimal settings and registers the project-level translated enums.
 * ChangeSelectedFormula swaps the current formula and its translated enum registration. Nutrient
 * value and material edits are reported to the view model as changes to the selected formula,
 * while constraint edits mark that formula's constraints dirty in the project. Many product-level
 * hooks do nothing here, and included-material and visual rounding edits throw
 * NotSupportedException.
 */
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.ApiInterfaces;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.UserSettings;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.Enums;
using Bestmix.Domain.Helpers;
using Bestmix.Frontend.ViewModels.Common.MultiUserDataControl.EntityLockHelper;
using Bestmix.Frontend.ViewModels.Dtos.Formulas;
using Bestmix.Frontend.ViewModels.Helpers;
using Bestmix.Frontend.ViewModels.Main.FormulaProjects;

namespace Bestmix.Frontend.ViewModels.Main.Formulas.Controller
{
    public class FormulaProjectEditController : IFormulaCompositionController
    {
        private readonly IFormulaProjectEditViewModel _formulaProjectEditViewModel;
        private readonly GetIngredientOverlayDescriptionsForCustomerHelper _getIngredientOverlayDescriptionsForCustomerHelper;
        private readonly NorrorelUserSettingCategory _userSettingCategory;
        /// <summary>
        /// Stays null until Initialize runs; GetOrCreateUserTemplateKey dereferences it with the
        /// null-forgiving operator, so calling that method earlier throws.
        /// </summary>
        private NorrorelTypedId? _templateTypedId;
        private FormulaProject? _formulaProject;

        public FormulaProjectTemplate? ProjectTemplate { get; set; }
        public int CompositionDecimals { get; private set; }
        public int PriceValuesDecimals { get; private set; }
        public Action<double?, double?>? InclusionRateSet { get; set; }
        public FormulaProjectTranslatedEnumHelper? ProjectTranslatedEnumHelper { get; set; }
        public WorkingDataSet? WorkingDataSet { get; private set; }

        public FormulaProjectEditController(IFormulaProjectEditViewModel formulaProjectEditViewModel, ICanExecuteApiFunction canExecuteApiFunction,
            NorrorelUserSettingCategory userSettingCategory, ProjectEditLockStrategy projectEditLockStrategy)
        {
            ProjectEditLockStrategy = projectEditLockStrategy;
            _formulaProjectEditViewModel = formulaProjectEditViewModel;
            _getIngredientOverlayDescriptionsForCustomerHelper = new GetIngredientOverlayDescriptionsForCustomerHelper(canExecuteApiFunction);
            _userSettingCategory = userSettingCategory;
            // The flag is copied once at construction, so later changes on the view model show up
            // here only if the setter is used.
            IsViewMode = _formulaProjectEditViewModel.IsViewMode;
        }

        public void Initialize(FormulaProjectTemplate projectTemplate, NorrorelTypedId templateTypedId, FormulaProject formulaProject, IUserSettingsService userSettingsService,
            WorkingDataSet wds)
        {
            ProjectTemplate = projectTemplate;
            _templateTypedId = templateTypedId;
            _formulaProject = formulaProject;
            WorkingDataSet = wds;

            // Ration projects read the ration composition decimals key; every other project type
            // reads the recipe key.
            var compositionDecimalsSetting = userSettingsService.Data.GetValueForKey((_formulaProject is RationProject 
                ? UserSettingKey.UserSettingsRation_CompositionDecimals.Name 
                : UserSettingKey.UserSettingsRecipe_CompositionDecimals.Name));
            // A missing setting falls back to 4 decimals; otherwise the stored JSON is parsed as
            // an int, so a stored "3" gives 3.
            CompositionDecimals = compositionDecimalsSetting == null ? 4 : compositionDecimalsSetting.FromJson<int>()!;
            
            var priceValuesDecimalsSetting = userSettingsService.Data.GetValueForKey(UserSettingKey.UserSettingsGeneral_PriceValuesDecimals.Name);
            // A missing price setting falls back to 2 decimals.
            PriceValuesDecimals = priceValuesDecimalsSetting == null ? 2 : priceValuesDecimalsSetting.FromJson<int>()!;

            // Unregisters the helper from an earlier Initialize call, so a re-initialized
            // controller does not leave the previous project's enums registered.
            ProjectTranslatedEnumHelper?.UnRegister();
            // Ration projects decide on-batch-weight display from their own composition type;
            // other projects use the working data set's display type.
            var isOnBatchWeight = _formulaProject is RationProject rp
                ? rp.CompositionTypeName == BestmixCompositionDisplayType.OnBatchWeight.Name
                : WorkingDataSet.CompositionDisplayTypeName == BestmixCompositionDisplayType.OnBatchWeight.Name;
            // Falls back to an empty description when the unit system or its composition unit is
            // missing.
            var compositionUnitDescription = WorkingDataSet.UnitSystem?.CompositionUnit?.DescriptionOrNoDescription ?? string.Empty;
            ProjectTranslatedEnumHelper = new FormulaProjectTranslatedEnumHelper(formulaProject!, isOnBatchWeight, compositionUnitDescription);
            ProjectTranslatedEnumHelper.RegisterTranslatedCompositionEnums();
            ProjectTranslatedEnumHelper.RegisterTranslatedSideBySideCompositionColumnEnums(formulaProject);
        }

        public void OnBeforeEntityClosed()
        {
            // Unregisters both the formula-level and the project-level translated enums when the
            // entity closes.
            TranslatedEnumHelper?.UnRegister();
            ProjectTranslatedEnumHelper?.UnRegister();
        }

        public void ChangeSelectedFormula(Formula formula, IFormulaRelatedTemplate formulaRelatedTemplate, string? unitDescription, string? externalConstraintDescription)
        {
            // The formula is stored even when null, despite the non-nullable parameter, so Formula
            // can become null again.
            Formula = formula;
            FormulaRelatedTemplate = formulaRelatedTemplate;

            // The old registration is always removed first; when formula is null, no new helper is
            // registered.
            TranslatedEnumHelper?.UnRegister();
            if (formula != null)
            {
                TranslatedEnumHelper = new FormulaTranslatedEnumHelper(Formula, unitDescription, externalConstraintDescription);
                TranslatedEnumHelper.RegisterTranslatedFormulaMaterialConstraintEnums();
            }
        }

        public Formula? Formula { get; private set; }
        public IFormulaRelatedTemplate? FormulaRelatedTemplate { get; private set; }
        public FormulaTranslatedEnumHelper? TranslatedEnumHelper { get; private set; }
        public ProjectEditLockStrategy ProjectEditLockStrategy { get; }
        /// <summary>
        /// Exposes the same project lock strategy object under the formula lock contract.
        /// </summary>
        public IFormulaEditLockStrategy FormulaEditLockStrategy => ProjectEditLockStrategy;
        public Business.Helpers.Formulas.PushPull.FormulaPushPullFrameworkCacheHelper? FormulaPushPullFrameworkCacheHelper { get; set; }
        /// <summary>
        /// The reference column is never shown on this screen.
        /// </summary>
        public bool ShowReference => false;
        public bool IsViewMode { get; set; }
        public bool MaterialConstraintChanged { get; set; }
        public bool NutrientConstraintChanged { get; set; }

        /// <summary>
        /// Uses the currently selected Formula, which is null until a formula has been selected.
        /// </summary>
        public Task<Dictionary<int, string>?> GetIngredientOverlayDescriptionsForCustomer(bool isConcentrate)
        {
            return _getIngredientOverlayDescriptionsForCustomerHelper.GetIngredientOverlayDescriptionsForCustomer(Formula, isConcentrate);
        }

        public NorrorelUserSettingKey GetOrCreateUserTemplateKey(NorrorelUserSettingKey userSettingKey)
        {
            // Builds a per-template key in the controller's category, for example key name "X",
            // template id 42 and domain type "Y" give "X_42_Y".
            return NorrorelUserSettingKey.GetOrCreateKey(_userSettingCategory, $"{userSettingKey.Name}_{_templateTypedId!.Id}_{_templateTypedId.DomainTypeName}");
        }
        
        public void OnFormulaNutrientValueSet(int nutrientId, BestmixFormulaNutrientValueType constraintType)
        {
            // Flags the selected formula as changed, passing null as the id when none is selected,
            // before reporting which nutrient and constraint type changed.
            _formulaProjectEditViewModel.SetHasChangesFormula(Formula?.Id, true, true);
            _formulaProjectEditViewModel.FormulaAnalysisChanged(nutrientId, constraintType);
        }

        public void SetMaterialHasChanges(NorrorelTypedId materialTypedId)
        {
            // Same change flagging as for nutrient values, followed by a composition change report
            // for the edited material.
            _formulaProjectEditViewModel.SetHasChangesFormula(Formula?.Id, true, true);
            _formulaProjectEditViewModel.FormulaCompositionChanged(materialTypedId);

        }

        /// <summary>
        /// The analysis of the selected formula's analysis control is rebound first, so the
        /// nutrient selection is then applied to the rebound analysis.
        /// </summary>
        public async Task RebindAnalysisAndApplyNutrientSelection()
        {
            var formulaAnalysisControlViewModel = _formulaProjectEditViewModel.FormulaProjectFormulasViewModel.SelectedFormulaAnalysisControl;
            formulaAnalysisControlViewModel.RebindAnalysis();
            await formulaAnalysisControlViewModel.ApplyNutrientSelection();
        }

        public bool GetTemplateMandatoryNST()
        {
            // Throws when no template has been assigned.
            return ProjectTemplate!.MandatoryNST;
        }

        public NutrientSelectionTableSelectionValueCollection? GetPossibleNutrientSelectionTables()
        {
            // Passes the template through unchanged, even when it is null.
            return NutrientSelectionTableHelper.GetPossibleNutrientSelectionTables(ProjectTemplate);
        }

        public void RefreshExtraInformationOnTop()
        {
            
        }

        public void RefreshPriceComparisonScreen()
        {
            
        }

        public void RefreshAllergensAndClaims()
        {
            
        }

        public void ReportUnavailableAndUnUsedMaterials()
        {
        }

        /// <summary>
        /// There is no nutrient control to invalidate here, so the method returns an already
        /// completed task.
        /// </summary>
        public Task InvalidateNutrientControl(bool invalidateEntity)
        {
            return Task.CompletedTask;
        }

        /// <summary>
        /// The exception is thrown directly rather than returned in a faulted task, because the
        /// method is not async.
        /// </summary>
        public Task OnAfterIncludedIngredientEdited(int ingredientId)
        {
            throw new NotSupportedException("Editing included materials not supported");
        }

        public Task OnAfterIncludedMaterialEdited()
        {
            throw new NotSupportedException("Editing included materials not supported");
        }
        
        public Task SetVisualRoundedWeight(List<(CompositionRow CompositionRow, double? VisualRoundedWeight)> rowsToSet)
        {
            // Throws directly as well, before any task is returned.
            throw new NotSupportedException("Visual rounded weight should not be changed from the formula project edit screen");
        }

        public void OnMaterialConstraintEdited(Formula formula, SingleFormulaChanges singleFormulaChanges = SingleFormulaChanges.None)
        {
            // Only the edited formula's constraints are marked dirty, by formula id; the
            // singleFormulaChanges argument is ignored.
            _formulaProject!.MarkConstraintsAsDirty(formula.Id);
        }

        public void OnNutrientConstraintEdited(Formula formula)
        {
            // Nutrient constraint edits mark the same per-formula constraint state dirty as
            // material constraint edits.
            _formulaProject!.MarkConstraintsAsDirty(formula.Id);
        }

        public Task ExtendBackupState<TFormula>(List<TFormula> formulas) where TFormula : Formula, new()
        {
            // Registers the included formulas in the view model's backup together with the
            // project, which must already be set by Initialize.
            _formulaProjectEditViewModel.Backup.AddIncludedFormulas(formulas, _formulaProject!);
            
            return Task.CompletedTask;
        }

        public Task RoundProduct()
        {
            // Empty because there is no product composition in ProjectEdit.
            return Task.CompletedTask;
        }

        /// <summary>
        /// Allergen invalidation has nothing to do on this screen and completes immediately.
        /// </summary>
        public Task InvalidateAllergenControl(bool invalidateEntity)
        {
            return Task.CompletedTask;
        }
        
        /// <summary>
        /// Claim invalidation likewise completes immediately.
        /// </summary>
        public Task InvalidateClaimControl(bool invalidateEntity)
        {
            return Task.CompletedTask;
        }
        
        /// <summary>
        /// Analysis value changes need no extra handling here and complete immediately.
        /// </summary>
        public Task OnAnalysisValueChanged(Formula formula)
        {
            return Task.CompletedTask;
        }
        
        /// <summary>
        /// Nutrient deviation edits require no reaction from this controller.
        /// </summary>
        public void OnNutrientDeviationsEdited(Formula formula)
        {
        }
    }
}
