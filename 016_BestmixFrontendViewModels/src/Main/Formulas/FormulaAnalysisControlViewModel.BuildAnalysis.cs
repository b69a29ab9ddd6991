/*
 * Builds the rows of a formula's nutrient analysis grid. It combines nutrient list data, the
 * formula's analysis values, historical and active product analysis, remarks and nutrient
 * constraints into one `AnalysisRow` per nutrient and constraint type. The set of constraint types
 * comes from the formula's composition, feeding rate, concentrate, reference-nutrient and density
 * settings. Each row gets display values, units, decimals and read-only flags from
 * `AnalysisDisplayValueHelper`. Servings are applied to the finished collection when allowed. The
 * method relies on `Initialized` and on `Formula` being set before it is called.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Bestmix.Business.Helpers;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.Dtos.Formulas;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Frontend.ViewModels.Dtos.Formulas;
using Bestmix.Frontend.ViewModels.Helpers;
using Bestmix.Frontend.ViewModels.Interfaces;

namespace Bestmix.Frontend.ViewModels.Main.Formulas;

public partial class FormulaAnalysisControlViewModel<TFormula> : ViewModelBase, IFormulaAnalysisControlViewModel where TFormula : Formula
{
    #region multiple buttons
    #endregion

    #region multiple methods
    /// <summary>
    /// Returns the collection that was filled; callers should use the return value, because it may
    /// be a new instance rather than the `analysis` argument.
    /// </summary>
    public async Task<AnalysisRowCollection> BuildAnalysis(AnalysisRowCollection analysis, AnalysisValueCollection formulaAnalysis,
        NutrientConstraintCollection formulaNutrientConstraints, List<ProductAnalysisValue> productAnalysis = null,
        bool? hasProductManualAnalysis = null, bool refresh = false, AnalysisRemarkValueCollection analysisRemarks = null)
    {
        // Before initialization the incoming collection is returned untouched, which may be null.
        if (!Initialized) return analysis;

        // With `refresh` a fresh collection is always made; otherwise the caller's collection is
        // reused and emptied in place, so anyone holding that reference sees it repopulated.
        analysis = refresh ? new() : (analysis ?? new());
        analysis.Clear();

        // Without project permission the caller gets an empty collection rather than stale rows.
        if (!HasEnoughPermissionForFormulaProject)
        {
            return analysis;
        }
        

        var nutrients = (await ApiClient.GetListObjects<ListNutrient>())
            .OrderBy(x => x.Id);
        
        // A missing remarks collection becomes an empty one so the remark left join below still
        // yields rows, just with null remarks.
        analysisRemarks ??= new AnalysisRemarkValueCollection();

        // -----------------------------------------
        // Oorspronkelijke lijst met nutrient constraint types afhankelijk van formuleer type
        // -----------------------------------------
        List<BestmixFormulaNutrientValueType> nutrientConstraintTypes = new();
        // Picks one of four helper lists from two tests. For example, a formula with neither
        // absolute composition nor feeding rate, formulated as concentrate, where
        // `formulaAnalysis` is the formula's own `Analysis`, gets `GetAllNonAbsolute`. The same
        // formula built from another analysis collection gets `GetNonAbsolute`.
        nutrientConstraintTypes =
            !Formula.HasAbsoluteComposition && !Formula.HasFeedingRate
                ? Formula.FormulateAsConcentrate && formulaAnalysis == Formula.Analysis
                    ? FormulaNutrientConstraintHelper.GetAllNonAbsolute(Formula.LiquidRecipe)
                    : FormulaNutrientConstraintHelper.GetNonAbsolute(Formula.LiquidRecipe)
                : Formula.FormulateAsConcentrate && formulaAnalysis == Formula.Analysis
                    ? FormulaNutrientConstraintHelper.GetAll(Formula.LiquidRecipe)
                    : FormulaNutrientConstraintHelper.GetAllNonConcentrate(Formula.LiquidRecipe);

        // Stored in a field so other members of the view model can read the feeding-rate state of
        // the last build.
        _hasWeightFeedingRateValue = Formula.HasFeedingRate;

        if (Formula.HasInvalidReferenceNutrientAndValue)
        {
            // On-reference rows are dropped when the formula's reference nutrient or value is
            // invalid.
            nutrientConstraintTypes.Remove(BestmixFormulaNutrientValueType.OnRef);
        }

        if (Formula.Density == null)
        {
            // Without a density, per-volume values cannot be shown, so that constraint type is
            // dropped.
            nutrientConstraintTypes.Remove(BestmixFormulaNutrientValueType.OnVolume);
        }

        // -----------------------------------------
        // haal de andere vereiste gegevens op
        // -----------------------------------------        
        int unitSystemId = WorkingDataSet.UnitSystemId ?? 0;
        // True for every formula that is not a `Ration`; for rations the application setting
        // decides. It only affects the dry-matter row's `DisAllowSuboptimal` flag.
        var allowSuboptimalDM = Formula is not Ration || ApplicationSettings.RationAllowSuboptimalDM;
        int? systemNutrientDryMatterId = ApplicationSettings.SystemNutrientDryMatterId;
        
        // Nutrients from the API list and from the analysis are merged and sorted by Id, so rows
        // come out in nutrient Id order.
        var nutrientsInAnalysis = nutrients
            .Union(formulaAnalysis.Select(x => x.Nutrient))
            .OrderBy(x => x.Id);
        
        // Falls back to an empty list so the historical left join works when there is no product
        // data.
        var historicalAnalysis = Formula.FormulaRelatedData.ProductData?.HistoricalProductAnalysis ?? new List<ProductAnalysisValue>();
        // Left joins analysis values and historical values by nutrient Id, then pairs every result
        // with every allowed constraint type through the constant key 1. After that it left joins
        // remarks and constraints on nutrient Id plus constraint type name. For example, two
        // nutrients and three constraint types, with single matches, give six tuples. Only the
        // analysis value, remark and constraint are kept; historical values are looked up again
        // below by dictionary.
        var analysisRows = nutrientsInAnalysis
            .GroupJoin(
                formulaAnalysis,
                nutrient => nutrient.Id,
                analysisValue => analysisValue.NutrientId,
                (nutrient, leftJoined1) => new { nutrient, leftJoined1 })
            .SelectMany(
                a => a.leftJoined1.DefaultIfEmpty(),
                (a, analysisValue) => new { a, analysisValue })
            .GroupJoin(
                historicalAnalysis,
                a => a.a.nutrient.Id,
                historicalValue => historicalValue.NutrientId,
                (a, leftJoinedHistorical) => new { a, leftJoinedHistorical })
            .SelectMany(
                a => a.leftJoinedHistorical.DefaultIfEmpty(),
                (a, historicalValue) => new { a, historicalValue })
            .Join(
                nutrientConstraintTypes,
                a => 1,
                nutrientConstraintType => 1,
                (a, nutrientConstraintType) => new { a, nutrientConstraintType })
                
            .GroupJoin(
                analysisRemarks,
                a => new { NutrientId = a.a.a.a.a.nutrient.Id, nutrientConstraintType = a.nutrientConstraintType.Name },
                analysisRemark => new { analysisRemark.NutrientId, nutrientConstraintType = analysisRemark.NutrientConstraintName },
                (a, leftJoinedRemark) => new { a, leftJoinedRemark })
            .SelectMany(
                a => a.leftJoinedRemark.DefaultIfEmpty(),
                (a, analysisRemark) => new { a, analysisRemark })
            .GroupJoin(
                formulaNutrientConstraints,
                a => new { NutrientId = a.a.a.a.a.a.a.nutrient.Id, nutrientConstraintType = a.a.a.nutrientConstraintType.Name },
                nutrientConstraint => new { nutrientConstraint.NutrientId, nutrientConstraintType = nutrientConstraint.ConstraintTypeName },
                (a, leftJoined2) => new { a, leftJoined2 })
            .SelectMany(
                a => a.leftJoined2.DefaultIfEmpty(),
                (a, nutrientConstraint) =>
                (
                    analysisValue: a.a.a.a.a.a.a.analysisValue,
                    analysisRemark: a.a.analysisRemark,
                    nutrientConstraint: nutrientConstraint
                ));
        
        var productAnalysisInActiveProject = productAnalysis != null;        
        // `ToDictionary` throws if two historical values share a `NutrientId`.
        var historicalProductAnalysis = Formula.FormulaRelatedData.ProductData?.HistoricalProductAnalysis?.ToDictionary(x => x.NutrientId)
                                     ?? new Dictionary<int, ProductAnalysisValue>();

        // Without active product analysis an empty dictionary is used, and every row is marked as
        // having no active product selected.
        var activeProductAnalysis = !productAnalysisInActiveProject
            ? new Dictionary<int, ProductAnalysisValue>()
            : productAnalysis.ToDictionary(x => x.NutrientId);
        
        var formulaHasAbsoluteComposition = Formula.HasAbsoluteComposition;
        var formulaHasFeedingRate = Formula.HasFeedingRate;
        
        foreach (var (analysisValue, analysisRemark, nutrientConstraint) in analysisRows)
        {
            // Nutrients that come only from the API list have no analysis value and produce no
            // row.
            if (analysisValue is null) continue;
            // Values are stamped with the working data set's unit system, or 0 when none is set,
            // before any display value is computed from them.
            analysisValue.UnitSystemId = unitSystemId;

            var constraintType = nutrientConstraint.ConstraintType;
            var productAnalysisRow = historicalProductAnalysis.GetValueForKey(analysisValue.Nutrient.Id);
            // Supply-from-equation rows use the supply display helper; a null row counts as not
            // from an equation.
            var historicalProductDisplayValue = productAnalysisRow?.SupplyFromEquation == true
                ? AnalysisDisplayValueHelper.DisplayProductSupplyValueOnType(productAnalysisRow, constraintType)
                : AnalysisDisplayValueHelper.DisplayProductValueOnType(productAnalysisRow, constraintType);

            var activeProductAnalysisRow = activeProductAnalysis.GetValueForKey(analysisValue.Nutrient.Id);
            var activeProductDisplayValue = activeProductAnalysisRow?.SupplyFromEquation == true
                ? AnalysisDisplayValueHelper.DisplayProductSupplyValueOnType(activeProductAnalysisRow, constraintType)
                : AnalysisDisplayValueHelper.DisplayProductValueOnType(activeProductAnalysisRow, constraintType);
            
            // In multiblend mode the cost per unit is computed and awaited per row, one after
            // another.
            if (_isOpenedFromMultiblend && nutrientConstraint.VisualCostUnit is not null)
            {
                nutrientConstraint.VisualStdCostPerUnit = await CalculateVisualStdCostPerUnit(nutrientConstraint.VisualCostUnit.Value, Formula.Id);
            }

            if (Formula is IHasPremixOption premix && premix.CalculateAnalysisOnEndProduct)
            {
                // On premix formulas shown on end product, only recalculated or sum nutrients are
                // scaled. An unset inclusion rate counts as 1. Only the active product value is
                // adjusted; the historical product value is left as is.
                if (analysisValue.Nutrient.RecalculateInEndProduct || analysisValue.Nutrient.IsSum)
                {
                    double inclusion = premix.InclusionRate ?? 1;
                    activeProductDisplayValue = AnalysisDisplayValueHelper.ApplyProductDisplayFactor(
                        inclusion,
                        activeProductDisplayValue,
                        analysisValue.Nutrient.Id,
                        constraintType,
                        ApplicationSettings,
                        Formula.HasValidReferenceNutrientAndValue,
                        Formula.ReferenceNutrient?.RecalculateInEndProduct == true);
                }
            }

            var displayValueOnType = AnalysisDisplayValueHelper.DisplayValueOnType(analysisValue, constraintType);
            var displaySupplyValueOnType = AnalysisDisplayValueHelper.DisplaySupplyValueOnType(analysisValue, constraintType);

            // Each row gets display values through the helpers for its own constraint type.
            // `IsReadOnly` is set for absolute rows when the formula has a feeding rate but no
            // absolute composition, and for every per-volume row. `IsValueReadOnly` is set
            // whenever manual analysis is off, and otherwise for non-quantitative nutrients or
            // on-reference constraints.
            var row = new AnalysisRow
                {
                    NutrientId = analysisValue.Nutrient.Id,
                    AnalysisValue = analysisValue,
                    NutrientConstraint = nutrientConstraint,
                    NutrientValueType = constraintType,
                    DisplayValueOnType = displayValueOnType,
                    DisplaySupplyValueOnType = displaySupplyValueOnType,
                    ReferenceVisualSupply = AnalysisDisplayValueHelper.ReferenceVisualSupply(analysisValue, constraintType),
                    ReferenceDisplayValueOnType = AnalysisDisplayValueHelper.ReferenceDisplayValueOnType(analysisValue, constraintType),
                    PreviousSolutionDisplayValueOnType = AnalysisDisplayValueHelper.PreviousSolutionDisplayValueOnType(analysisValue, constraintType),
                    PreviousSolutionVisualSupply = AnalysisDisplayValueHelper.PreviousSolutionVisualSupply(analysisValue, constraintType),
                    NumberOfDecimals = AnalysisDisplayValueHelper.NumberOfDecimals(analysisValue, constraintType),
                    NumberOfDecimalsAbsolute = analysisValue.NutrientDisplayFormatter.AbsoluteNumberOfDecimals,
                    Unit = AnalysisDisplayValueHelper.Unit(analysisValue, constraintType),
                    WeightBaseUnit = analysisValue.NutrientDisplayFormatter.WeightBaseUnit,
                    AbsoluteUnit = analysisValue.NutrientDisplayFormatter.AbsoluteUnit,
                    DisAllowSuboptimal = analysisValue.Nutrient.Id == systemNutrientDryMatterId && !allowSuboptimalDM,
                    ProductDisplayValue = activeProductDisplayValue,
                    HistoricalProductDisplayValue = historicalProductDisplayValue,
                    ProductSupplyFromEquation = activeProductAnalysisRow?.SupplyFromEquation,
                    ProductAllowManualAnalysis = hasProductManualAnalysis.HasValue && hasProductManualAnalysis.Value,
                    IsActiveProductSelected = productAnalysisInActiveProject,
                    IsReadOnly = (constraintType.Name == BestmixFormulaNutrientValueType.Absolute.Name && !formulaHasAbsoluteComposition) && formulaHasFeedingRate || constraintType.Name == BestmixFormulaNutrientValueType.OnVolume.Name,
                    IsTargetReadOnly = (constraintType.Name == BestmixFormulaNutrientValueType.Absolute.Name && !formulaHasAbsoluteComposition) && formulaHasFeedingRate,
                    IsValueReadOnly = !AllowManualAnalysis || (AllowManualAnalysis && (!analysisValue.Nutrient.IsQuantitative || nutrientConstraint.ConstraintTypeName == BestmixFormulaNutrientValueType.OnRef.Name)),
                    AllowManualAnalysis = AllowManualAnalysis,
                    _analysisRemark = analysisRemark,
                };

            // Rows are added in join order, meaning nutrient Id, then constraint type order.
            analysis.Add(row);
        }

        // Servings are applied only after every row exists, and only with a readable selected
        // serving on an initialized view model.
        if (HasServings && SelectedServing.HasReadPermission && IsInitialized)
        {
            await ApplyServings(analysis);
        }
        // Returns the filled collection, which is the reused argument or the new instance created
        // above.
        return analysis;
    }
    #endregion

    #region event handlers
    #endregion

    #region event raisers
    #endregion

    #region single buttons
    #endregion

    #region single methods
    #endregion

    #region window behaviour
    #endregion
}
