/*
 * Sets up and refreshes the analysis side of a formula editor. Initialize resolves the unit
 * converter and the default nutrient selection table, then reads user settings for premix options,
 * analysis view, nutrient value types and selection table. It builds the total analysis rows,
 * resets the basis, concentrate and ingoing state, applies the nutrient selection, creates the
 * grid context and finishes by switching tab. Each user-setting key comes in a project variant and
 * a formula variant, chosen by _isUsedInProject. Clear sets Initialized to false, so Initialize
 * must call it before setting the flag. The later methods rerun parts of this setup when filters,
 * selection tables or analysis data change.
 */
using System.ComponentModel.DataAnnotations;
using System.Linq.Dynamic.Core;
using System.Windows;
using Norrorel.Framework;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.ListObjects;
using Bestmix.Business.Calculation;
using Bestmix.Business.Helpers.Formulas;
using Bestmix.Business.Helpers.UnitConverter;
using Bestmix.Business.SharedFunctionExecutors;
using Bestmix.Domain;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.Dtos.Formulas;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Frontend.ViewModels.Dtos.Formulas;
using Bestmix.Frontend.ViewModels.Helpers;
using Bestmix.Frontend.ViewModels.Interfaces;
using Bestmix.Frontend.ViewModels.Main.Formulas.Controller;
using Caliburn.Micro;

namespace Bestmix.Frontend.ViewModels.Main.Formulas;

public partial class FormulaAnalysisControlViewModel<TFormula> : ViewModelBase, IFormulaAnalysisControlViewModel, IHasEntity,
    IHasNutrientSelectionTable, IHandle<RecipeSwingHelper.SwingConstraintsChanged>,
    IHandle<RecipeSwingHelper.SwingUseConstraintsChanged>
    where TFormula : Formula
{
    public async Task Initialize()
    {
        // This report and the matching end report bracket the whole method, so an early exception
        // leaves only the start entry.
        FormulaPerformanceTimer.Report(this.GetType().Name + "-OnInitialized-start");
        // Reset so a default table found for an earlier formula does not carry over when the
        // current template supplies none.
        _defaultNutrientSelectionTableId = null;

        // A missing unit system id falls back to the default value of its type.
        var unitSystemId = WorkingDataSet.UnitSystemId ?? default;
        _unitSystemNutrientConverter = await UnitConverterFactory.BuildUnitNutrientConverter(
            new BestmixSharedBusinessServices(ApplicationServices.SharedBusinessServices), unitSystemId);

        // Without a formula, the formula steps are skipped, but the swing constraints, state
        // reset, nutrient selection, grid context, buttons and tab change below still run.
        if (Formula != null)
        {
            var f = this.FormulaRelatedTemplate as IFormulaTemplate;
            // The default table depends on the template's selection type. Per nutrient selection
            // table uses the controller template's table flagged IsDefault. Per folder uses the
            // template's own default id. Any other type leaves the id null.
            if (FormulaRelatedTemplate.NstSelectionTypeName == BestmixNstSelectionType.PerNutrientSelectionTable.Name)
                _defaultNutrientSelectionTableId = this.Controller.FormulaRelatedTemplate?.NutrientSelectionTables
                    ?.FirstOrDefault(x => x.IsDefault)?.NutrientSelectionTableId;
            else if (FormulaRelatedTemplate.NstSelectionTypeName ==
                     BestmixNstSelectionType.PerFolder.Name)
                _defaultNutrientSelectionTableId = FormulaRelatedTemplate.DefaultNutrientSelectionTableId;

            // The cache task is started here but not awaited. It stays null when no default id was
            // found.
            _getNutrientSelectionTableTask =
                !_defaultNutrientSelectionTableId.HasValue
                    ? null
                    : ApplicationServices.SharedBusinessServices.DomainObjectCache
                        .Cache<NutrientSelectionTable>(_defaultNutrientSelectionTableId.Value, true);

            // Clear resets Initialized to false, so it has to come before the flag is set on the
            // next lines.
            Clear();

            Initialized = true;
            IsNewlyCreatedEntity = Formula.IsNew;

            // The chart needs the template to implement IFormulaTemplate (f is null otherwise),
            // non-empty nutritional info settings and project permission.
            ChartViewVisible = f?.NutritionalInfoSettings != null && !f.NutritionalInfoSettings.IsEmpty &&
                               HasEnoughPermissionForFormulaProject;
            if (ChartViewVisible)
            {
                // The chart reads Analysis through a lambda, so it sees the Analysis assigned
                // later in this method, not the value at this point.
                ChartViewModel = new FormulaChartViewModel<TFormula>(() => Analysis, f);
                ChartViewModel.UpdateEntity(Formula);
            }

            if (FormulaRelatedTemplate is RationTemplate rationTemplate)
                AnalysisViewName = rationTemplate.AnalysisViewName;

            if (Formula.Premix)
            {
                ShowValuesOnEndProductKey =
                    Controller.GetOrCreateUserTemplateKey(UserSettingKey.UserSettingsFormula_ShowValuesOnEndProduct);
                // A missing stored setting means values are not shown on the end product.
                ShowValuesOnEndProduct = UserSettingsService.Data
                    .GetValueForKey(ShowValuesOnEndProductKey!.Name)?.FromJson<bool>() ?? false;
                if (Formula is Recipe)
                {
                    UpdateConstraintsOptionKey =
                        Controller.GetOrCreateUserTemplateKey(UserSettingKey
                            .UserSettingsFormula_UpdateConstraintsOption);
                    // The option is stored by name. When nothing is stored, the name of
                    // OnEndProduct is used.
                    UpdateConstraintsOption =
                        UserSettingsService.Data.GetValueForKey(UpdateConstraintsOptionKey!.Name) ??
                        PremixFormulaUpdateConstraintsOption.OnEndProduct.Name;
                    CreateUpdateConstraintsForm();
                }
            }

            // A stored view name replaces NutrientViewName only when present. Otherwise the
            // current value is kept.
            var nutrientViewNameKey = _isUsedInProject
                ? Controller.GetOrCreateUserTemplateKey(UserSettingKey.FP_Edit_Formulas_AnalysisView)
                : Controller.GetOrCreateUserTemplateKey(UserSettingKey.UserSettingsFormula_AnalysisView);
            var nutrientViewName = UserSettingsService.Data.GetValueForKey(nutrientViewNameKey.Name);
            if (nutrientViewName != null)
                NutrientViewName = nutrientViewName;

            DetermineSelectedNutrientTypeValues();

            var nstKey = _isUsedInProject
                ? Controller.GetOrCreateUserTemplateKey(UserSettingKey.FP_Edit_Formulas_AnalysisNst)
                : Controller.GetOrCreateUserTemplateKey(UserSettingKey.UserSettingsFormula_NutrientSelectionTable);
            var nutrientSelectionTableSelectionValues = Controller.GetPossibleNutrientSelectionTables();
            // The helper assigns NutrientSelectionTable on this instance, and the next line
            // dereferences it with the null-forgiving operator.
            await NutrientSelectionTableHelper.SetSelectedNutrientSelectionTable(this, nutrientSelectionTableSelectionValues, nstKey);

            await SelectNutrientSelectionTable(NutrientSelectionTable!);

            if (HasServings)
                BuildServings();

            var productData = Formula.FormulaRelatedData.ProductData;
            // The built result replaces Analysis. Product analysis and the manual-analysis flag
            // are passed as null when the formula has no product data.
            Analysis = await BuildAnalysis(Analysis, Formula.Analysis, Formula.NutrientConstraints,
                productData?.ProductAnalysis, productData?.AllowManualAnalysis, true, Formula.AnalysisRemark);

            _isRecipe = Formula is Recipe;
        }

        // Runs whether or not a formula is set.
        SetSwingMinMaxNutrientConstraints();

        // These are cleared on every initialization. BuildAnalysis rebuilds basis and concentrate
        // only when they are non-null, so they stay unbuilt until they are assigned elsewhere.
        BasisAnalysis = null;
        ConcentrateAnalysis = null;
        NutrientWithConstraintsSequence = null;
        IngoingNutrientWithConstraintsSequence = null;
        BasisNutrientWithConstraintsSequence = null;
        ConcentrateNutrientWithConstraintsSequence = null;

        IngoingAnalysisContext = null;

        BasisAnalysisContext = null;
        ConcentrateAnalysisContext = null;
        ConcentrateRatioAnalysisContext = null;
        BasisAnalysisContextSequencer = null;
        ConcentrateAnalysisContextSequencer = null;

        await ApplyNutrientSelection();

        var settingsKey = _isUsedInProject
            ? Controller.GetOrCreateUserTemplateKey(UserSettingKey.FP_Edit_Formulas_AnalysisGrid)
            : Controller.GetOrCreateUserTemplateKey(UserSettingKey.Formula_Edit_AnalysisTotal_Grid);

        // Falls back to 2 price decimals when the general setting is missing.
        _priceValuesDecimals = UserSettingsService.Data
            .GetValueForKey(UserSettingKey.UserSettingsGeneral_PriceValuesDecimals.Name)?.FromJson<int>() ?? 2;
        MandatoryNST = Controller.GetTemplateMandatoryNST();

        // Only limit types the user may read are handed to the grid context.
        var listLimitTypes = (await ApiClient.GetListObjects<ListLimitType>()).Where(x => x.HasReadPermission).ToList();

        // The context receives lambdas for Analysis and the sequencer, so it reads their current
        // values each time. The sequencer is asserted non-null at that moment.
        AnalysisContext = CreateAnalysisContext(BestmixAnalysisSet.Total, () => Analysis, () => AnalysisContextSequencer!,
            AnalysisGridTemplateSettings, settingsKey, listLimitTypes);

        await BuildAnalysisButtons(Formula);
        SetViewAndFilterAnalysis();

        // Called last, after the context, buttons and filters exist.
        await TabChanged(true);

        FormulaPerformanceTimer.Report(this.GetType().Name + "-OnInitialized-end");
    }

    /// <summary>
    /// Rereads the stored view name and nutrient value filter, then rebuilds the buttons and
    /// reapplies the view. It does nothing without a formula.
    /// </summary>
    private async Task UpdateNutrientFilters()
    {
        if (Formula == null)
        {
            return;
        }

        var nutrientViewNameKey = _isUsedInProject
            ? Controller.GetOrCreateUserTemplateKey(UserSettingKey.FP_Edit_Formulas_AnalysisView)
            : Controller.GetOrCreateUserTemplateKey(UserSettingKey.UserSettingsFormula_AnalysisView);
        var nutrientViewName = UserSettingsService.Data.GetValueForKey(nutrientViewNameKey.Name);
        if (nutrientViewName != null)
            NutrientViewName = nutrientViewName;

        DetermineSelectedNutrientTypeValues();
        await BuildAnalysisButtons(Formula);
        SetViewAndFilterAnalysis();
    }

    /// <summary>
    /// Without a stored filter, the defaults depend on the formula. FormulateAsConcentrate gives
    /// GetAll. A formula with neither absolute composition nor feeding rate gives GetNonAbsolute.
    /// Anything else gives GetAllNonConcentrate. For example, a non-concentrate formula with
    /// HasFeedingRate true lands in the third branch. The outer else pairs with the outer if,
    /// because the inner chain ends in its own else.
    /// </summary>
    private void DetermineSelectedNutrientTypeValues()
    {
        var nutrientTypeSettingsKey = _isUsedInProject
            ? Controller.GetOrCreateUserTemplateKey(UserSettingKey.FP_Edit_Formulas_AnalysisFilter)
            : Controller.GetOrCreateUserTemplateKey(UserSettingKey.UserSettingsFormula_AnalysisFilter);
        
        var selectedNutrientTypeValuesString =
            UserSettingsService.Data.GetValueForKey(nutrientTypeSettingsKey?.Name!);
        List<BestmixFormulaNutrientValueType> userSelectedAnalysisBaseNutrientValues;
        if (string.IsNullOrWhiteSpace(selectedNutrientTypeValuesString))
            if (Formula!.FormulateAsConcentrate)
                userSelectedAnalysisBaseNutrientValues =
                    FormulaNutrientConstraintHelper.GetAll(Formula.LiquidRecipe);
            else if (!Formula!.HasAbsoluteComposition && !Formula.HasFeedingRate)
                userSelectedAnalysisBaseNutrientValues =
                    FormulaNutrientConstraintHelper.GetNonAbsolute(Formula.LiquidRecipe);
            else
                userSelectedAnalysisBaseNutrientValues =
                    FormulaNutrientConstraintHelper.GetAllNonConcentrate(Formula.LiquidRecipe);
        else
            userSelectedAnalysisBaseNutrientValues = selectedNutrientTypeValuesString
                .FromJson<List<string>>()!.Select(BestmixFormulaNutrientValueType.GetByName).ToList();

        // Both properties receive the same list instance.
        UserSelectedAnalysisBaseValues = userSelectedAnalysisBaseNutrientValues;
        SelectedNutrientTypeValues = UserSelectedAnalysisBaseValues;
    }

    private async Task SetNutrientSelectionTable()
    {
        // An override id takes precedence over user settings. If no available table has that id,
        // NutrientSelectionTable becomes null and the selection is still applied.
        if (NutrientSelectionTableIdOverride != null)
        {
            var nutrientSelectionTables = await NutrientSelectionTableHelper.GetNutrientSelectionTables(this, this.Controller.GetPossibleNutrientSelectionTables());
            NutrientSelectionTable = nutrientSelectionTables.FirstOrDefault(x => x.Id == NutrientSelectionTableIdOverride.Value);

            await ApplyNutrientSelection();
        }
        else
            await SetNutrientSelectionTableFromUserSettings();
    }

    private async Task SetNutrientSelectionTableFromUserSettings()
    {
        // Only recipes load the table from user settings, always through the formula key. Other
        // formula types keep their current table and skip reapplying the selection.
        if (Formula is Recipe)
        {
            var formulaNstKey = this.Controller.GetOrCreateUserTemplateKey(UserSettingKey.UserSettingsFormula_NutrientSelectionTable);
            var possibleNutrientSelectionTables = this.Controller.GetPossibleNutrientSelectionTables();
            var nutrientSelectionTables = await NutrientSelectionTableHelper.GetNutrientSelectionTables(this, possibleNutrientSelectionTables);
            NutrientSelectionTable = NutrientSelectionTableHelper.GetNutrientSelectionTableFromUserSettings(formulaNstKey, nutrientSelectionTables);
            
            await ApplyNutrientSelection();
        }
    }

    #region Clear

    public void Clear()
    {
        // Empties existing collections in place; any that are null are skipped.
        Analysis?.Clear();
        BasisAnalysis?.Clear();
        ConcentrateAnalysis?.Clear();
        NutrientWithConstraintsSequence?.Clear();
        IngoingNutrientWithConstraintsSequence?.Clear();
        BasisNutrientWithConstraintsSequence?.Clear();
        ConcentrateNutrientWithConstraintsSequence?.Clear();
        Initialized = false;
    }

    /// <summary>
    /// Resets the displayed standard cost per unit on the constraint of every total analysis row.
    /// </summary>
    public void ClearStdCostPerUnitValues()
    {
        foreach (var row in Analysis)
        {
            row.NutrientConstraint.VisualStdCostPerUnit = null;
        }
    }

    #endregion

    /// <summary>
    /// The total analysis is always rebuilt. Ingoing, basis and concentrate analyses are rebuilt
    /// only when they already exist. Basis and concentrate pass no product analysis and false for
    /// manual analysis. Swing constraints are recomputed afterwards, so they reflect the rebuilt
    /// rows.
    /// </summary>
    public async Task BuildAnalysis(bool refresh = false)
    {
        var productData = Formula!.FormulaRelatedData.ProductData;
        Analysis = await BuildAnalysis(Analysis, Formula.Analysis, Formula.NutrientConstraints,
            productData?.ProductAnalysis,
            productData?.AllowManualAnalysis, refresh, Formula.AnalysisRemark);
        if (IngoingAnalysis != null)
        {
            IngoingAnalysis = await BuildIngoingAnalysis(IngoingAnalysis, Formula.IngoingAnalysis, Formula.IngoingNutrientConstraints, refresh);
        }

        if (BasisAnalysis != null)
            BasisAnalysis = await BuildAnalysis(BasisAnalysis, Formula.BasisAnalysis,
                Formula.BasisNutrientConstraints, null, false, refresh);

        if (ConcentrateAnalysis != null)
            ConcentrateAnalysis = await BuildAnalysis(ConcentrateAnalysis, Formula.ConcentrateAnalysis,
                Formula.ConcentrateNutrientConstraints, null, false, refresh);

        SetSwingMinMaxNutrientConstraints();
    }
}
