/*
 * Runs a feeding sheet over a ration in one of two modes: stepping one ration parameter from a
 * start value to an end value, or walking a list of individual animal rows. The constructor stores
 * its inputs, makes sure the stepped parameter has a value on the ration, and computes the
 * ration's total non-balanced and balanced visual amounts. It then resets the stepping state. The
 * caller invokes FeedingSheetNextStep repeatedly until it returns false. The first call sets up
 * the model standard, and each later call calculates one step, reports it through a callback and
 * moves to the next value or row.
 */
using Norrorel.Framework.Cloning;
using Norrorel.Framework.Helpers;
using Norrorel.Framework.Scripting.Wrappers;
using Bestmix.Business.Calculation;
using Bestmix.Business.Helpers;
using Bestmix.Business.SharedFunctionExecutors;
using Bestmix.Domain.Blobs.RationTemplate;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.Equations;
using static Bestmix.Business.Helpers.FeedingSheetModelStandard;
using Bestmix.Domain.DomainObjects;
using Bestmix.Business.Helpers.UnitConverter;

namespace Bestmix.Business.Equations;

/// <summary>
/// The _first flag, the row index and Value are the state shared between FeedingSheetInitialize,
/// FeedingSheetNextStep and the Value setter.
/// </summary>
public class EquationFeedingSheetExecutor : NorrorelScriptFunctionExecutor, IEquationFeedingSheetExecutor
{
    public EquationFeedingSheetExecutor(
		IBestmixSharedBusinessServices services,
		ParameterCalculator parameterCalculator,
		UnitConverterComposition unitConverterComposition,
		Ration ration,
		bool feedingSheet,
		NutrientSelectionFeedingSheetValueCollection nutrientSelectionFeedingSheet,
		List<RationIndividualAnimalFeedingRow> rationIndividualAnimalFeedingRows,
		Action<double, double, CompositionValueCollection, List<AnalysisResult>> setFeedingSheetResult,
		Action<string, string, int, double, CompositionValueCollection, List<AnalysisResult>> setIndividualAnimalFeedingResult)
    {
		// Stored before the branch so that, when false, every other field stays default:
		// FeedingSheetInitialize does nothing and FeedingSheetNextStep returns false at once.
		_feedingSheet = feedingSheet;
		if (feedingSheet)
        {
			_services = services;
            _parameterCalculator = parameterCalculator;
			_ration = ration;
			_nutrientSelectionFeedingSheet = nutrientSelectionFeedingSheet;
			_rationIndividualAnimalFeedingRows = rationIndividualAnimalFeedingRows;
			_setFeedingSheetResult = setFeedingSheetResult;
            _setIndividualAnimalFeedingResult = setIndividualAnimalFeedingResult;
            _originalParameterValues = null;
            // Range mode only: reuse the ration's existing value for the stepped parameter, or
            // create one and add it to the ration so the Value setter has a target.
            if (_rationIndividualAnimalFeedingRows == null && _ration.FeedingSheetParameterId.HasValue)
            {
                _parameterValue = _ration.ParameterValues.FirstOrDefault(x => x.ParameterId == _ration.FeedingSheetParameterId.Value);
                if (_parameterValue == null)
                {
                    _parameterValue = new ParameterValue(_ration.FeedingSheetParameterId.Value);
                    _ration.ParameterValues.Add(_parameterValue);
                }
            }
			var formulaHelper = new FormulaHelper(_services);
            // The unmixed composition values are matched below on main id, main material type name
            // and concentrate flag.
            var compositionValueWithCustomerSites = formulaHelper.UnmixComposition(ration, ration, true, null, null, null, false);
            // Left join of material constraints to formula material infos on DomainKey. A
            // constraint with no matching info gets null, and null?.Balance != true keeps it. A
            // constraint with a Balance info is dropped. A constraint appears once per
            // non-balanced info it matches.
            var formulaMaterialInfos = ration.MaterialConstraints.GroupJoin(
									ration.FormulaMaterialInfos,
									basisMaterialConstraint => basisMaterialConstraint.DomainKey,
									formulaMaterialInfo => formulaMaterialInfo.DomainKey,
									(basisMaterialConstraint, leftJoined) => new { basisMaterialConstraint, leftJoined = leftJoined.DefaultIfEmpty() })
								.SelectMany(
									a => a.leftJoined,
									(a, formulaMaterialInfo) => new {a, formulaMaterialInfo })
								.Where(a => a.formulaMaterialInfo?.Balance != true)
								.Select(a => a.a.basisMaterialConstraint)
								.ToList();
            // The tuple key needs all three parts to match. Entries with a null or zero value are
            // removed before summing.
            var nonBalancedVisualAmounts = formulaMaterialInfos
                .Join(
                    compositionValueWithCustomerSites,
                    a => (basisMaterialConstraint: a.Id, a.MaterialTypeName, a.IsConcentrate),
					compositionValueWithCustomerSite => (basisMaterialConstraint: compositionValueWithCustomerSite.MainId, MaterialTypeName: compositionValueWithCustomerSite.MainMaterialTypeName, compositionValueWithCustomerSite.IsConcentrate),
					(a, compositionValueWithCustomerSite) => new { a, compositionValueWithCustomerSite })
                .Where(a => a.compositionValueWithCustomerSite.Value != null && a.compositionValueWithCustomerSite.Value != 0)
                .Select(a => a.compositionValueWithCustomerSite)
                .ToList();
			// Sum skips null values. A null conversion result becomes 0.
			ration.TotalNonBalancedVisualAmount = unitConverterComposition.ConvertValueFromBaseToUnitSystem(nonBalancedVisualAmounts.Sum(x => x.Value)) ?? 0;
			// No zero filter is applied here, since zero values add nothing to the sum.
			var balancedVisualAmounts = ration.FeedingSheetParameterMaterials()
				.Join(
					compositionValueWithCustomerSites,
					formulaMaterialInfo => (basisMaterialConstraint: formulaMaterialInfo.Id, formulaMaterialInfo.MaterialTypeName, formulaMaterialInfo.IsConcentrate),
					compositionValueWithCustomerSite => (basisMaterialConstraint: compositionValueWithCustomerSite.MainId, MaterialTypeName: compositionValueWithCustomerSite.MainMaterialTypeName, compositionValueWithCustomerSite.IsConcentrate),
					(formulaMaterialInfo, compositionValueWithCustomerSite) => compositionValueWithCustomerSite)
				.ToList();
			ration.TotalBalancedVisualAmount = unitConverterComposition.ConvertValueFromBaseToUnitSystem(balancedVisualAmounts.Sum(x => x.Value)) ?? 0;
            FeedingSheetInitialize();
        }
    }

    /// <summary>
    /// Sets _first so the next FeedingSheetNextStep call starts a fresh run. In range mode it also
    /// refreshes the ration's visual feeding sheet value. In row mode it clears the range settings
    /// on the ration and sets the index to -1, so the first increment lands on row 0.
    /// </summary>
    public void FeedingSheetInitialize()
    {
        if (_feedingSheet)
        {
            _first = true;
            if (_rationIndividualAnimalFeedingRows == null)
            {
                if (_parameterValue == null)
                {
                    _ration.VisualFeedingSheetValue = null;
                    return;
                }
                // The `as` cast yields null when VisualValue is not a double.
                _parameterCalculator.CalculateAndSetVisualValue(_parameterValue);
                _ration.VisualFeedingSheetValue = _parameterValue.VisualValue as double?;
                return;
            }
            _ration.FeedingSheetParameterId = null;
            _ration.FeedingSheetEquationId = null;
            _ration.FeedingSheetFrom = null;
            _ration.FeedingSheetTill = null;
            _ration.FeedingSheetStep = null;
            _ration.VisualFeedingSheetValue = null;
            _rationIndividualAnimalFeedingRowsIndex = -1;
        }
    }

    /// <summary>
    /// In row mode the setter ignores writes, so Value stays at its last range value or 0. In range
    /// mode each write is also pushed into the ration's parameter value through the calculator.
    /// </summary>
    public double Value
    {
        get
        {
            return _value;
        }

        private set
        {
            if (_rationIndividualAnimalFeedingRows == null)
            {
                _value = value;
                if (_feedingSheet && _parameterValue != null)
                {
                    _parameterCalculator.SetValue(_parameterValue, value);
                }
            }
        }
    }

    /// <summary>
    /// Returns true while another step is pending. Each call except the first reports the result
    /// for the value or row set by the previous call.
    /// </summary>
    public bool FeedingSheetNextStep()
    {
        if (_feedingSheet)
        {
            if (_rationIndividualAnimalFeedingRows == null)
            {
                // All range fields must be set and the step must be nonzero. Otherwise the method
                // falls through and returns false without reporting anything.
                if (_ration.FeedingSheetParameterId.HasValue && _ration.FeedingSheetStep.HasValue && _ration.FeedingSheetStep != 0 && _ration.FeedingSheetFrom.HasValue && _ration.FeedingSheetTill.HasValue)
                {
                    // The first call only positions Value at From and initializes the model. The
                    // result for From is reported on the second call.
                    if (_first)
                    {
                        _first = false;
                        Value = _ration.FeedingSheetFrom.Value;
                        _ration.VisualFeedingSheetValue = _ration.VisualFeedingSheetFrom;
                        _feedingSheetModelStandard = new FeedingSheetModelStandard(_services);
                        AsyncHelpers.RunSync(async () => await _feedingSheetModelStandard.Initialize(_ration, _nutrientSelectionFeedingSheet));
                        return true;
                    }
                    // Calculates the step for the current Value and hands it to the feeding sheet
                    // callback.
                    var (nutrientProduction, compositionValueCollection, analysisResults) = _feedingSheetModelStandard.CalculateNextStep();
                    _setFeedingSheetResult(Value, nutrientProduction, compositionValueCollection, analysisResults);
                    double nextValue = Value + _ration.FeedingSheetStep.Value;
                    // The visual value advances alongside the base value by the visual step, and
                    // the clamping below moves it to the matching visual bound.
                    double nextVisualValue = _ration.VisualFeedingSheetValue.Value + _ration.VisualFeedingSheetStep.Value;
                    // Stops once nextValue equals Till plus Step within _tol, meaning the value
                    // just reported was Till. For example, with From 0, Till 7 and Step 5, the
                    // steps are 0, then 5, then 10 clamped to 7, then 12, which matches 7+5, so
                    // results are reported for 0, 5 and 7.
                    if (Math.Abs(_ration.FeedingSheetTill.Value + _ration.FeedingSheetStep.Value - nextValue) > _tol)
                    {
                        // The sign flips the comparisons for negative steps. With From 10, Till 0
                        // and Step -5, the bounds are checked as -next against -10 and -0.
                        var sign = _ration.FeedingSheetStep.Value > 0 ? 1 : -1;
                        if (nextValue * sign < _ration.FeedingSheetFrom.Value * sign)
                        {
                            nextValue = _ration.FeedingSheetFrom.Value;
                            nextVisualValue = _ration.VisualFeedingSheetFrom.Value;
                        }
                        if (nextValue * sign > _ration.FeedingSheetTill.Value * sign)
                        {
                            nextValue = _ration.FeedingSheetTill.Value;
                            nextVisualValue = _ration.VisualFeedingSheetTill.Value;
                        }
                        Value = nextValue;
                        _ration.VisualFeedingSheetValue = nextVisualValue;
                        return true;
                    }
                }
            }
            else
            {
                // The first call moves to row 0 and returns false if the list is empty.
                if (_first)
                {
                    _first = false;
                    if (++_rationIndividualAnimalFeedingRowsIndex < _rationIndividualAnimalFeedingRows.Count)
                    {
                        if (_originalParameterValues == null)
                        {
                            // The snapshot is taken once, before any row values are applied, so
                            // every row starts from the ration's own parameter values. A later
                            // re-initialization keeps that first snapshot.
                            _originalParameterValues = NorrorelCloner.Clone(_ration.ParameterValues);
                        }
                        SetParameterValues();
                        _feedingSheetModelStandard = new FeedingSheetModelStandard(_services);
                        AsyncHelpers.RunSync(async () => await _feedingSheetModelStandard.Initialize(_ration, _nutrientSelectionFeedingSheet));
                        return true;
                    }
                }
                else
                {
                    // The model standard built on the first call is reused for every row. Only the
                    // ration's parameter values change between rows.
                    var (nutrientProduction, compositionValueCollection, analysisResults) = _feedingSheetModelStandard.CalculateNextStep();
                    _setIndividualAnimalFeedingResult(
                        _rationIndividualAnimalFeedingRows[_rationIndividualAnimalFeedingRowsIndex].AnimalCode,
                        _rationIndividualAnimalFeedingRows[_rationIndividualAnimalFeedingRowsIndex].AnimalIdentifier,
                        _rationIndividualAnimalFeedingRows[_rationIndividualAnimalFeedingRowsIndex].LivestockStageId,
                        nutrientProduction,
                        compositionValueCollection,
                        analysisResults);
                    if (++_rationIndividualAnimalFeedingRowsIndex < _rationIndividualAnimalFeedingRows.Count)
                    {
                        // Restores the baseline first so that values set by the previous row but
                        // absent from this row do not carry over.
                        _ration.ParameterValues.OverwriteFrom(_originalParameterValues);
                        SetParameterValues();
                        return true;
                    }
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Matches the current row's values to the ration's values by DomainKey. Missing ones are added
    /// as clones so the row's objects are not shared, and existing ones are overwritten in place.
    /// </summary>
    private void SetParameterValues()
    {
        foreach (var rationIndividualAnimalParameterValue in _rationIndividualAnimalFeedingRows[_rationIndividualAnimalFeedingRowsIndex].ParameterValues)
        {
            var parameterValue = _ration.ParameterValues.GetByDomainKey(rationIndividualAnimalParameterValue.DomainKey);
            if (parameterValue == null)
            {
                _ration.ParameterValues.Add(rationIndividualAnimalParameterValue.Clone());
            }
            else
            {
                parameterValue.OverwriteFrom(rationIndividualAnimalParameterValue);
            }
        }
    }

    private IBestmixSharedBusinessServices _services;
    private ParameterCalculator _parameterCalculator;
    private Ration _ration;
    /// <summary>
    /// The ration's value for the stepped parameter. It is null in row mode or when no parameter id
    /// is set.
    /// </summary>
    private ParameterValue _parameterValue;
    private bool _first;
    private bool _feedingSheet;
    private NutrientSelectionFeedingSheetValueCollection _nutrientSelectionFeedingSheet;
    /// <summary>
    /// A null list selects range mode, and a non-null list selects row mode.
    /// </summary>
    private List<RationIndividualAnimalFeedingRow> _rationIndividualAnimalFeedingRows;
    private int _rationIndividualAnimalFeedingRowsIndex;
    private FeedingSheetModelStandard _feedingSheetModelStandard;
    private Action<double, double, CompositionValueCollection, List<AnalysisResult>> _setFeedingSheetResult;
    private Action<string, string, int, double, CompositionValueCollection, List<AnalysisResult>> _setIndividualAnimalFeedingResult;
    /// <summary>
    /// Baseline copy of the ration's parameter values, restored before each row after the first.
    /// </summary>
    private ParameterValueCollection _originalParameterValues;
    private double _value;
    /// <summary>
    /// Absolute tolerance for the end-of-range test in FeedingSheetNextStep.
    /// </summary>
    private double _tol = 0.00001;
}
