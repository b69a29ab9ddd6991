/*
 * Turns a formula's nutrient analysis into display rows and fills in per-serving values for those
 * rows. BuildIngoingAnalysis joins the full nutrient list with the formula's analysis values and
 * ingoing constraints, and emits one IngoingAnalysisRow for each analysed nutrient and matching
 * constraint. ApplyServings loads the selected serving's portion, reference table and optional
 * dilutor data, then writes serving, per-day and reference-intake values onto the qualifying rows.
 * RebindAnalysis reloads every analysis collection from the current Formula and then invalidates
 * the nutrient control.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Enums;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Bestmix.Business;
using Bestmix.Business.Helpers;
using Bestmix.Business.Helpers.Formulas;
using Bestmix.Business.Helpers.UnitConverter;
using Bestmix.Business.SharedFunctionExecutors;
using Bestmix.Domain;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Dtos.Formulas;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.SharedFunctions;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Dtos.Formulas;
using Bestmix.Frontend.ViewModels.Helpers;
using Bestmix.Frontend.ViewModels.Interfaces;
using Bestmix.Frontend.ViewModels.Main.Formulas.Controller;
using Caliburn.Micro;
using Newtonsoft.Json;

namespace Bestmix.Frontend.ViewModels.Main.Formulas;

public partial class FormulaAnalysisControlViewModel<TFormula> : ViewModelBase, IFormulaAnalysisControlViewModel, IHasEntity, IHasNutrientSelectionTable, IHandle<RecipeSwingHelper.SwingConstraintsChanged>,
    IHandle<RecipeSwingHelper.SwingUseConstraintsChanged> where TFormula : Formula
{
    private async Task<IngoingAnalysisRowCollection> BuildIngoingAnalysis(IngoingAnalysisRowCollection analysis, AnalysisValueCollection formulaAnalysis,
        IngoingNutrientConstraintCollection formulaNutrientConstraints, bool refresh = false)
    {
        // Before initialization, the caller's collection comes back untouched, not cleared, so
        // rows already on display stay.
        if (!Initialized) return analysis;

        // With refresh the caller's instance is dropped and a new collection is built. Without it,
        // the same instance is cleared and refilled, so anything bound to that object sees the new
        // rows.
        analysis = refresh ? null : analysis;
        analysis ??= new IngoingAnalysisRowCollection();
        analysis.Clear();
        // Without project permission the result is an empty collection, never null.
        if (!HasEnoughPermissionForFormulaProject) return analysis;

        // Nutrients are fetched through the API client on every build.
        var nutrients = (await ApiClient.GetListObjects<ListNutrient>(null, false)).OrderBy(x => x.Id);
        var formulaNutrientValueTypes = new List<BestmixFormulaNutrientValueType> { BestmixFormulaNutrientValueType.OnProduct };
        // A working data set with no unit system falls back to 0, which is then stamped on every
        // analysis value.
        var unitSystemId = WorkingDataSet.UnitSystemId ?? 0;

        // Each nutrient yields one row per entry in formulaNutrientValueTypes, which holds only
        // OnProduct, so each nutrient gives one row per matching constraint. The Union keeps
        // analysed nutrients missing from the fetched list. Nutrients without an analysis value
        // are skipped, and a row without a matching constraint uses the joined value type.
        foreach (var joinedData in nutrients.Union(formulaAnalysis.Select(x => x.Nutrient))
                     .OrderBy(x => x.Id)
                     .GroupJoin(formulaAnalysis, a => a.Id, nav => nav.NutrientId, (a, nav) => new { a, nav })
                     .SelectMany(x => x.nav.DefaultIfEmpty(), (x, anl) => new { x, anl })
                     .SelectMany(y => formulaNutrientValueTypes, (y, type) => new { y, type })
                     .GroupJoin(formulaNutrientConstraints, x => new { NutrientId = x.y.x.a.Id, ConstraintTypeName = x.type.Name }, ntc => new { ntc.NutrientId, ntc.ConstraintTypeName }, (x, ntcs) => new { x, ntcs })
                     .SelectMany(y => y.ntcs.DefaultIfEmpty(), (x, ntc) => new { AnalysisValue = x.x.y.anl, NutrientConstraint = ntc, Type = x.x.type }))
        {
            if (joinedData.AnalysisValue == null) continue;
            // This writes onto the analysis value object itself, so the display helpers below read
            // values in the working data set's unit system.
            joinedData.AnalysisValue.UnitSystemId = unitSystemId;
            var nutrient = joinedData.AnalysisValue.Nutrient;
            var nutrientConstraint = joinedData.NutrientConstraint;
            // When no constraint matched, the joined type is used, which is always OnProduct here.
            var constraintType = nutrientConstraint?.ConstraintType ?? joinedData.Type;
            // Display value, decimals and unit are all derived from the same value/type pair, so
            // they stay consistent within a row.
            var displayValue = AnalysisDisplayValueHelper.DisplayValueOnType(joinedData.AnalysisValue, constraintType);
            var ingoingAnalysisRow = new IngoingAnalysisRow
            {
                NutrientId = nutrient.Id,
                AnalysisValue = joinedData.AnalysisValue,
                NutrientConstraint = nutrientConstraint,
                NutrientValueType = constraintType,
                DisplayValueOnType = displayValue,
                NumberOfDecimals = AnalysisDisplayValueHelper.NumberOfDecimals(joinedData.AnalysisValue, constraintType),
                Unit = AnalysisDisplayValueHelper.Unit(joinedData.AnalysisValue, constraintType),
                AllowManualAnalysis = AllowManualAnalysis,
                NotifyChange = NotifyChange
            };
            analysis.Add(ingoingAnalysisRow);
        }

        return analysis;
    }

    /// <summary>
    /// Delegates to the composition view model so both views compute standard cost the same way.
    /// </summary>
    private Task<double?> CalculateVisualStdCostPerUnit(double visualCostPerUnit, int mainRecipeId)
    {
        return FormulaCompositionViewModel.CalculateVisualStdCostPerUnit(visualCostPerUnit, mainRecipeId);
    }

    private async Task ApplyServings(AnalysisRowCollection analysis)
    {
        // The reference table stays null when the serving has none, and the calculator receives
        // that null.
        NutrientReferenceTable nutrientReferenceTable = null;
        if (SelectedServing.NutrientReferenceTableId != null)
            nutrientReferenceTable = await ApplicationServices.SharedBusinessServices.DomainObjectCache.Cache<NutrientReferenceTable>(SelectedServing.NutrientReferenceTableId.Value);
        var portion = await ApplicationServices.SharedBusinessServices.DomainObjectCache.Cache<Portion>(SelectedServing.PortionId);
        AnalysisValueCollection dilutorAnalysis = null;
        double? dilutorDensity = null;

        // A liquid recipe without density stops the whole calculation before any row is touched,
        // so rows keep their previous serving values.
        if (Formula.LiquidRecipe && (Formula.Density == null))
        {
            DialogProvider.ShowMessageBox(this, BestmixToken.MsgBox_MissingDensityForRecipe,
                BestmixDomainType.Serving.TranslateTokenPlural, MsgBoxButton.Ok, MsgBoxImage.Warning);
            return;
        }

        if (SelectedServing.HasDilutor)
        {
            // Dilutor weight and typed id are sent to a shared function, which returns the
            // dilutor's analysis and density as JSON.
            var result = await ExecuteSharedFunction<Formula>(SharedFunction.FormulaGetDilutorData, Formula,
                new FunctionArgument()
                    .WithDouble(SelectedServing.WeightDilutor)
                    .WithTypedId(NorrorelTypedId.Create(SelectedServing.DilutorTypeName, SelectedServing.DilutorId)));

            var dilutorData = result.Result.Json.FromJson<DilutorData>();
            dilutorAnalysis = dilutorData.Analysis;
            dilutorDensity = dilutorData.DensityValue;

            // A volume-based serving needs the dilutor density to convert volume to weight.
            // Without it the user is warned and nothing is calculated.
            if (SelectedServing.Unit.UnitType.Name == BestmixUnitType.VolumeUnit.Name && dilutorDensity == null)
            {
                DialogProvider.ShowMessageBox(this, BestmixToken.MsgBox_MissingDensityForDilutor.WithParams(SelectedServing.Code),
                    BestmixDomainType.Serving.TranslateTokenPlural, MsgBoxButton.Ok, MsgBoxImage.Warning);
                return;
            }
        }

        var servingsHelper = new ServingCalculator(SelectedServing, nutrientReferenceTable, dilutorAnalysis, dilutorDensity,
            _unitSystemNutrientConverter, WorkingDataSet, new BestmixSharedBusinessServices(ApplicationServices.SharedBusinessServices));

        // Serving weights must be computed before GetServingValues is called on the same
        // calculator, since the per-row values are derived from them.
        await servingsHelper.CalculateServingWeights(portion, Formula);
        // Only OnProduct rows are converted, plus OnVolume rows when the recipe is liquid. Other
        // constraint types keep whatever serving values they had.
        foreach (var analysisRow in analysis.Where(x => x.NutrientConstraint.ConstraintTypeName == BestmixFormulaNutrientValueType.OnProduct.Name ||
                                                        (Formula.LiquidRecipe && x.NutrientConstraint.ConstraintTypeName == BestmixFormulaNutrientValueType.OnVolume.Name)))
        {
            // The first argument is true only for OnVolume rows. The product display value is
            // passed so the calculator can derive the product-based columns.
            var servingValues = servingsHelper.GetServingValues(analysisRow.NutrientConstraint.ConstraintTypeName == BestmixFormulaNutrientValueType.OnVolume.Name, analysisRow.AnalysisValue,
                null, null, null, productDisplayValue: analysisRow.ProductDisplayValue);
            // Each row gets all ten serving fields overwritten from one result, so no stale mix of
            // old and new values remains.
            analysisRow.ServingOnProductValue = servingValues.ServingOnProductValue;
            analysisRow.PerServingValue = servingValues.PerServingValue;
            analysisRow.PerDayValue = servingValues.PerDayValue;
            analysisRow.ServingOnProductProductValue = servingValues.ServingOnProductProductValue;
            analysisRow.PerServingProductValue = servingValues.PerServingProductValue;
            analysisRow.PerDayProductValue = servingValues.PerDayProductValue;
            analysisRow.Ri = servingValues.Ri;
            analysisRow.PerServingPercentageRi = servingValues.PerServingPercentageRi;
            analysisRow.ServingOnProductPercentageRi = servingValues.ServingOnProductPercentageRi;
            analysisRow.PerDayPercentageRi = servingValues.PerDayPercentageRi;
        }
    }

    public void RebindAnalysis()
    {
        // A missing Formula or uninitialized view model skips the rebind, and the nutrient control
        // is not invalidated either.
        if (!Initialized || Formula is null) return;

        // Only the main analysis carries the formula's remark. Basis and concentrate analyses are
        // rebound without one.
        RebindAnalysis(Analysis, Formula.Analysis, Formula.NutrientConstraints, Formula.AnalysisRemark);
        RebindAnalysis(BasisAnalysis, Formula.BasisAnalysis, Formula.BasisNutrientConstraints, null);
        RebindAnalysis(ConcentrateAnalysis, Formula.ConcentrateAnalysis, Formula.ConcentrateNutrientConstraints, null);
        // The ingoing analysis goes through its own rebind path with a true flag, unlike the three
        // analysis collections above.
        RebindIngoingAnalysis(IngoingAnalysis, Formula.IngoingAnalysis, Formula.IngoingNutrientConstraints, true);
        // Invalidation comes last so the nutrient control refreshes only after every collection
        // has been rebound.
        Controller.InvalidateNutrientControl(false);
    }
}
