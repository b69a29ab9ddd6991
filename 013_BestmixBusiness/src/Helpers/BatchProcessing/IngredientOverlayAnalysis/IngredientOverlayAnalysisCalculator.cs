/*
 * Keeps an ingredient overlay's analysis values consistent across persisted, on-product,
 * on-dry-matter, absolute, on-reference-nutrient and unit-system display forms. The constructor
 * picks the overlay's merged analysis when it has entries, or else its own analysis, and caches
 * the dry-matter, moisture and reference-nutrient entries that later conversions divide or
 * multiply by. Edits enter through SetAnalysisValue, which works in this order: it writes the
 * edited value, derives the persisted value, keeps dry matter and moisture complementary and
 * refreshes display values. It can then run nutrient expressions, and it copies the touched merged
 * values back into the entity's own analysis. Unit conversions go to UnitConverterNutrient, and
 * per-value arithmetic goes to AnalysisCalculator.
 */
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Bestmix.Business.Calculation;
using Bestmix.Business.Extensions;
using Bestmix.Business.Helpers.UnitConverter;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.Enums;
using Bestmix.Domain.Helpers;

namespace Bestmix.Business.Helpers.BatchProcessing.IngredientOverlayAnalysis;

/// <summary>
/// All conversions mutate the AnalysisValue objects of the working collection in place; the
/// calculator keeps no separate copy of the values.
/// </summary>
public class IngredientOverlayAnalysisCalculator : IAnalysisCalculator
{
    /// <summary>
    /// Read only by Unit; the test constructor passes null here, so Unit needs the data-driven
    /// constructor.
    /// </summary>
    private readonly Dictionary<int, IUnit> _unitsById;
    /// <summary>
    /// The overlay entity; its own Analysis is read and written by the syncing, dry-matter and
    /// clearing methods, beside the working collection.
    /// </summary>
    private readonly IIngredientOverlay _hasAnalysis;
    /// <summary>
    /// Taken from the converter, so it is null when the test constructor passes no converter;
    /// display calculation, creating new entries and Formatter all dereference it.
    /// </summary>
    private readonly IUnitSystem _unitSystem;
    private readonly int _dryMatterNutrientId;
    private readonly int _moistureNutrientId;
    private readonly bool _perBaseForAnalysisUnit;
    private readonly UnitConverterNutrient _unitConverterNutrient;
    /// <summary>
    /// Working collection: the merged analysis when it is non-empty, otherwise the overlay's own
    /// Analysis.
    /// </summary>
    private readonly AnalysisValueCollection _analysis;
    /// <summary>
    /// Read only in SetAnalysisValue, to borrow dry-matter or moisture display values when the
    /// edited one is cleared across a base change.
    /// </summary>
    private readonly AnalysisValueCollection _parentAnalysis;
    /// <summary>
    /// Dry-matter and moisture entries of the working collection;
    /// CheckDryMatterOrMoistureValueChanged compares them by reference, and GetAnalysisValue fills
    /// them when they start out null.
    /// </summary>
    private AnalysisValue _dryMatter;
    private AnalysisValue _moisture;
    /// <summary>
    /// Set only when the overlay has both a reference nutrient id and a reference base; otherwise
    /// null.
    /// </summary>
    private readonly AnalysisValue? _referenceNutrientValue;
    private readonly double? _referenceNutrientBase;
    /// <summary>
    /// When set, on-product values are derived from absolute values and absolute display values are
    /// converted on their own; when null, the absolute display copies the on-product display.
    /// </summary>
    private readonly double? _analysisBaseValue;
    /// <summary>
    /// Entries whose PersistedValue drives the product/dry-matter conversions and the 1 - x
    /// complement; they point at the same objects as _dryMatter and _moisture.
    /// </summary>
    private AnalysisValue? _dryMatterInherited;
    private AnalysisValue? _moistureInherited;
    /// <summary>
    /// Lazy, so the expression calculator is only built once expressions actually run.
    /// </summary>
    private readonly Lazy<NutrientExpressionsCalculator> _lazyNutrientExpressionsCalculator;

    public int? DryMatterNutrientId => _dryMatterNutrientId;
    public int? ReferenceNutrientId => _hasAnalysis.ReferenceNutrientId;
    /// <summary>
    /// Exposes the reference base amount, not the reference AnalysisValue entry.
    /// </summary>
    public double? ReferenceNutrientValue => _referenceNutrientBase;
    public double? AnalysisBaseValue => _analysisBaseValue;
    /// <summary>
    /// Tells whether PersistedValue is expressed on product or on dry matter; it starts as the
    /// overlay's base and SetBaseAnalysisForAnalysisBase can change it.
    /// </summary>
    public BestmixAnalysisBase AnalysisBase { get; private set; }

    public bool BaseOnDryMatter => AnalysisBase == BestmixAnalysisBase.OnDryMatter;

    public AnalysisValueCollection Analysis => _analysis;
    public Dictionary<int, INutrient> NutrientsById { get; }
    public UnitConverterNutrient UnitConverterNutrient => _unitConverterNutrient;

    // called by items, most of the time
    public IngredientOverlayAnalysisCalculator(IIngredientOverlay hasAnalysis,
        AnalysisValueCollection? parentAnalysis, AnalysisCalculatorData analysisCalculatorData, bool perBaseForAnalysisUnit)
    : this(hasAnalysis, parentAnalysis, analysisCalculatorData.UnitConverterNutrient,
        analysisCalculatorData.NutrientsById, analysisCalculatorData.UnitsById,
            analysisCalculatorData.ApplicationSettings.SystemNutrientDryMatterId,
            analysisCalculatorData.ApplicationSettings.SystemNutrientMoistureId,
            analysisCalculatorData.LazyNutrientExpressionsCalculator, perBaseForAnalysisUnit)
    { }

    // can also be called by tests
    public IngredientOverlayAnalysisCalculator(IIngredientOverlay hasAnalysis,
        AnalysisValueCollection? parentAnalysis, Dictionary<int, INutrient> nutrientsById,
        ApplicationSettings applicationSettings, bool perBaseForAnalysisUnit)
        : this(hasAnalysis, parentAnalysis, 
            null as UnitConverterNutrient, nutrientsById, null,
            applicationSettings.SystemNutrientDryMatterId, applicationSettings.SystemNutrientMoistureId,
            new Lazy<NutrientExpressionsCalculator>(() => new NutrientExpressionsCalculator(nutrientsById)), perBaseForAnalysisUnit)
    { }

    /// <summary>
    /// Both public constructors end here; the first takes the converter, units and shared lazy
    /// calculator from AnalysisCalculatorData, and the second passes no converter or units and
    /// builds its own lazy expression calculator.
    /// </summary>
    private IngredientOverlayAnalysisCalculator(IIngredientOverlay hasAnalysis,
        AnalysisValueCollection? parentAnalysis, UnitConverterNutrient? unitConverterNutrient, 
        Dictionary<int, INutrient> nutrientsById, Dictionary<int, IUnit>? unitsById, int? dryMatterNutrientId, 
        int? moistureNutrientId, Lazy<NutrientExpressionsCalculator> lazyNutrientExpressionsCalculator, bool perBaseForAnalysisUnit)
    {
        // The ids are nullable settings, so a missing one fails here with a message rather than
        // later at the Value access.
        Ensure.That(dryMatterNutrientId.HasValue, "DryMatter nutrient in ApplicationSettings not set");
        Ensure.That(moistureNutrientId.HasValue, "Moisture nutrient in ApplicationSettings not set");

        _unitConverterNutrient = unitConverterNutrient;
        NutrientsById = nutrientsById;
        _unitsById = unitsById;
        _unitSystem = unitConverterNutrient?.UnitSystem;
        _dryMatterNutrientId = dryMatterNutrientId!.Value;
        _moistureNutrientId = moistureNutrientId!.Value;
        _perBaseForAnalysisUnit = perBaseForAnalysisUnit;
        // A null or empty merged analysis falls back to the overlay's own Analysis, so later
        // writes land directly in the entity.
        _analysis = hasAnalysis.MergedAnalysis.IsNullOrEmpty() ? hasAnalysis.Analysis : hasAnalysis.MergedAnalysis;
        // The same looked-up entry is cached twice, once as the current value and once as the
        // inherited value used for conversions.
        _dryMatterInherited = _dryMatter = _analysis.GetByNutrientId(dryMatterNutrientId.Value);
        _moistureInherited = _moisture = _analysis.GetByNutrientId(moistureNutrientId.Value);
        _parentAnalysis = parentAnalysis;
        // Only a non-empty analysis must hold both entries; an empty one may lack them until
        // GetAnalysisValue creates them.
        if (_analysis.Any())
        {
            Ensure.That(_dryMatterInherited != null);
            Ensure.That(_moistureInherited != null);
        }

        _referenceNutrientBase = hasAnalysis.ReferenceNutrientBase;
        // Both the base and the id are needed; with either missing, on-reference values are
        // computed against a null reference.
        _referenceNutrientValue = hasAnalysis.ReferenceNutrientBase != null && hasAnalysis.ReferenceNutrientId != null
            ? _analysis.GetByNutrientId(hasAnalysis.ReferenceNutrientId!.Value) : null;
        _hasAnalysis = hasAnalysis;
        // Copied so a temporary base switch changes only this calculator, not the overlay.
        AnalysisBase = _hasAnalysis.AnalysisBase;

        // Also added in UnitConverterNutrient - required for changes in analysis, otherwise DisplayValueOnProduct does not change.
        _analysisBaseValue = _hasAnalysis.AnalysisBaseValue;
        _lazyNutrientExpressionsCalculator = lazyNutrientExpressionsCalculator;
    }

    /// <summary>
    /// Recomputes every entry of the working collection.
    /// </summary>
    public void CalculateAnalysisDisplayValues()
        => CalculateAnalysisDisplayValues(_analysis);

    /// <summary>
    /// Calculates the ValueOnProduct, ValueOnDryMatter and DisplayValues in UnitSystem starting with the ValueOnRefNutr and PersistedValue for nutrients with a value.
    /// Make sure the BaseOnProduct in the analysis is set in the UnitSystem (so as to display items/mixes a percentage or g/100g for example)
    /// </summary>
    public void CalculateAnalysisDisplayValues(AnalysisValueCollection analysisValues)
    {
        // BAS-588
        if (_referenceNutrientValue != null)
        {
            // The reference entry is refreshed first, so its on-product value is current when the
            // other entries' on-reference values, which receive it, are computed.
            ConvertPersistedValueToDisplayValues(_referenceNutrientValue);
        }

        // The supplied collection may differ from the working one, but conversions still use this
        // calculator's dry matter, reference entry and base.
        foreach (var analysisValue in analysisValues)
        {
            ConvertPersistedValueToDisplayValues(analysisValue);
        }
    }

    /// <summary>
    /// Same order as the display refresh, reference first, but only base values are recomputed and
    /// display values are left alone.
    /// </summary>
    public void ConvertPersistedValueToOnProductAndOnDMValues()
    {
        if (_referenceNutrientValue != null)
        {
            var nutrient = GetNutrient(_referenceNutrientValue.NutrientId);
            ConvertPersistedValueToValueOnProduct(_referenceNutrientValue, nutrient);
            ConvertPersistedValueToValueOnDryMatter(_referenceNutrientValue, nutrient);
        }

        foreach (var analysisValue in _analysis)
        {
            var nutrient = GetNutrient(analysisValue.NutrientId);
            ConvertPersistedValueToValueOnProduct(analysisValue, nutrient);
            ConvertPersistedValueToValueOnDryMatter(analysisValue, nutrient);
        }
    }

    /// <summary>
    /// Used when an DisplayAnalysisValue is changed.
    /// </summary>
    public void CalculateAnalysisOnProductValues()
    {
        // A copy, so that removing processed entries does not alter the working collection.
        var nutrientsInAnalysis = _analysis.ToList();

        // processing order matters:
        var nutrientsOrder = new List<int> { _dryMatterNutrientId };

        // if refNutrient has not dryMatter id, process it first for RefValue conversion. 
        if (_hasAnalysis.ReferenceNutrientId != null && _hasAnalysis.ReferenceNutrientId != _dryMatterNutrientId)
            nutrientsOrder.Add(_hasAnalysis.ReferenceNutrientId!.Value);

        // Dry matter, then the reference nutrient when it differs, are converted before the rest;
        // for example with dry matter id 1 and reference id 5, the order is 1, 5, then every
        // remaining entry.
        foreach (var nutrientId in nutrientsOrder)
        {
            var analysisValue = _analysis.GetByNutrientId(nutrientId);
            // Ids in the order list that have no entry are skipped.
            if (analysisValue != null)
            {
                CalculateAnalysisOnProductValue(analysisValue);
                // remove it, so that it is not processed again in next loop
                nutrientsInAnalysis.Remove(analysisValue);
            }
        }

        foreach (var analysisValue in nutrientsInAnalysis)
        {
            CalculateAnalysisOnProductValue(analysisValue);
        }
    }

    /// <summary>
    /// Unknown nutrient ids are skipped silently here, while GetNutrient fails on them.
    /// </summary>
    private void CalculateAnalysisOnProductValue(AnalysisValue analysisvalue)
    {
        if (NutrientsById.TryGetValue(analysisvalue.NutrientId, out var nutrient))
        {
            ConvertPersistedValueToValueOnProduct(analysisvalue, nutrient);
        }
    }

    /// <summary>
    /// Used when an DisplayAnalysisValue is changed.
    /// </summary>
    public void CalculateAnalysisOnDryMatterValues()
    {
        // When _analysisBaseValue is set, the dry-matter value of non-dependent nutrients is
        // copied from ValueOnProduct, so on-product values must be current first.
        foreach (var analysisValue in _analysis)
        {
            var nutrient = GetNutrient(analysisValue.NutrientId);
            ConvertPersistedValueToValueOnDryMatter(analysisValue, nutrient);
        }
    }

    /// <summary>
    /// Rebuilds only display values from the existing base values; no persisted value is converted.
    /// </summary>
    public void CalculateDisplayValues()
    {
        foreach (var analysisValue in _analysis)
        {
            var nutrient = GetNutrient(analysisValue.NutrientId);
            CalculateDisplayValue(analysisValue, nutrient);
        }
    }

    /// <summary>
    /// Calculate display values, execute by editing dmm/moisture, to update prd/absolute
    /// </summary>
    private void CalculateAnalysisDisplayValues(int nutrientId, BestmixAnalysisBase analysisBase)
    {
        // Changing dry matter or moisture in the other base alters how every dependent nutrient
        // maps between product and dry matter. So persisted values are first re-expressed in the
        // edited base and recalculated, then switched back to the original base and recalculated
        // again. Any other edit refreshes just its own entry.
        var analysisBaseOld = AnalysisBase;
        if (analysisBase != analysisBaseOld && (nutrientId == _dryMatterNutrientId || nutrientId == _moistureNutrientId))
        {
            SetBaseAnalysisForAnalysisBase(analysisBase);
            CalculateAnalysisDisplayValues();
            SetBaseAnalysisForAnalysisBase(analysisBaseOld);
            CalculateAnalysisDisplayValues();
        }
        else
        {
            var analysisValue = _analysis.GetByNutrientId(nutrientId);
            if (analysisValue != null)
            {
                ConvertPersistedValueToDisplayValues(analysisValue);
            }
        }

        // Mirrors a changed dry matter into the overlay's DryMatterValue.
        UpdateDryMatterWhenNeeded(nutrientId);
    }

    /// <summary>
    /// Decides whether a nutrient's values depend on dry matter; every product/dry-matter
    /// conversion in this class branches on it.
    /// </summary>
    private bool RecalculateDryMatter(INutrient nutrient) =>
        AnalysisCalculator.RecalculateDryMatter(nutrient, _dryMatterNutrientId, _moistureNutrientId);

    /// <summary>
    /// Given a value return a display value
    ///
    /// Used by the ItemAnalysisEditForm, NutrientRow 
    /// </summary>
    public double? ConvertValueToDisplayValueWeightBase(double? value, int nutrientId, bool perBaseForAnalysisUnit) =>
        _unitConverterNutrient.ConvertValueFromBaseToUnitSystemWeightBase(value, nutrientId, perBaseForAnalysisUnit);
    
    /// <summary>
    /// Uses the per-base flag given at construction.
    /// </summary>
    public double? ConvertValueToDisplayValueWeightBase(double? value, int nutrientId) => ConvertValueToDisplayValueWeightBase(value, nutrientId, _perBaseForAnalysisUnit);
    

    /// <summary>
    /// baseName matches either the enum name or the property name. Absolute uses the absolute
    /// conversion, OnRef uses the weight-base conversion with the per-base flag off, and any other
    /// name uses the constructor flag.
    /// </summary>
    public double? ConvertValueToDisplayValue(double? value, int nutrientId, string baseName)
    {
        value = baseName == BestmixFormulaNutrientValueType.Absolute.Name || baseName == "ValueAbsolute"
            ? ConvertValueToDisplayValueAbsolute(value, nutrientId)
            : baseName == BestmixFormulaNutrientValueType.OnRef.Name || baseName == "ValueOnReferenceNutrient"
                ? ConvertValueToDisplayValueWeightBase(value, nutrientId, false)
                : ConvertValueToDisplayValueWeightBase(value, nutrientId);
        return value;
    }

    /// <summary>
    /// Given a value, return a display value in absolute units (new, not common)
    ///
    /// Used so far only in the import/export/format view
    /// </summary>
    public double? ConvertValueToDisplayValueAbsolute(double? value, int nutrientId) =>
        _unitConverterNutrient.ConvertValueFromBaseToUnitSystemAbsolute(value, nutrientId, _perBaseForAnalysisUnit);

    /// <summary>
    /// Given a display value return a value
    ///
    /// Used by the ItemAnalysisEditForm
    /// </summary>
    public double? ConvertDisplayValueWeightBaseToValue(double? value, int nutrientId, bool perBaseForAnalysisUnit) =>
        _unitConverterNutrient.ConvertValueFromUnitSystemWeightBaseToBase(value, nutrientId, perBaseForAnalysisUnit);
    
    /// <summary>
    /// Inverse of the weight-base display conversion, with the constructor's per-base flag.
    /// </summary>
    public double? ConvertDisplayValueWeightBaseToValue(double? value, int nutrientId) => ConvertDisplayValueWeightBaseToValue(value, nutrientId, _perBaseForAnalysisUnit);

    public double? ConvertDisplayValueAbsoluteToValue(double? value, int nutrientId) =>
        _unitConverterNutrient.ConvertValueFromUnitSystemAbsoluteToBase(value, nutrientId, _perBaseForAnalysisUnit);

    /// <summary>
    /// Mirror of ConvertValueToDisplayValue, with the same baseName dispatch, converting display
    /// values back to base values.
    /// </summary>
    public double? ConvertDisplayValueToValue(double? value, int nutrientId, string baseName)
    {
        value = baseName == BestmixFormulaNutrientValueType.Absolute.Name || baseName == "ValueAbsolute"
            ? ConvertDisplayValueAbsoluteToValue(value, nutrientId)
            : baseName == BestmixFormulaNutrientValueType.OnRef.Name || baseName == "ValueOnReferenceNutrient"
                ? ConvertDisplayValueWeightBaseToValue(value, nutrientId, false)
                : ConvertDisplayValueWeightBaseToValue(value, nutrientId);
        return value;
    }

    /// <summary>
    /// Given an analysis value, return its absolute value calculated from the persisted value
    /// </summary>
    public double? GetValueAbsolute(AnalysisValue analysisValue, bool valueOnEndProduct = false)
    {
        // The dictionary indexer throws for an unknown id; PersistedValue is interpreted according
        // to the current AnalysisBase.
        var nutrient = NutrientsById[analysisValue.NutrientId];
        return AnalysisCalculator.GetValueAbsolute(analysisValue.PersistedValue, BaseOnDryMatter, nutrient, _dryMatterNutrientId, _moistureNutrientId, _dryMatterInherited);
    }

    /// <summary>
    /// Re-calculates the ValueOnProduct, ValueOnReferenceNutrient
    /// Converts the PersistedValue to ValueOnDryMatter (this is done for all the nutrients that has PersistedValue not null)
    ///
    /// Used to change the MergedAnalysis and the Analysis when needed
    /// </summary>
    private void ConvertPersistedValueToValueOnProduct(AnalysisValue analysisValue, INutrient nutrient)
    {
        // The order matters: absolute comes from the persisted value, on-product from absolute,
        // and on-reference from on-product.
        analysisValue.ValueAbsolute = AnalysisCalculator.GetValueAbsolute(analysisValue.PersistedValue, BaseOnDryMatter, nutrient, _dryMatterNutrientId, _moistureNutrientId, _dryMatterInherited);

        analysisValue.ValueOnProduct = AnalysisCalculator.GetValueOnProduct(analysisValue.ValueAbsolute, _analysisBaseValue, nutrient.IsRatio, nutrient.IsInverse);
        analysisValue.ValueOnReferenceNutrient = AnalysisCalculator.GetValueOnReferenceNutrient(analysisValue.ValueOnProduct, nutrient, _referenceNutrientBase, _referenceNutrientValue);
    }

    /// <summary>
    /// Re-calculates the ValueOnDryMatter
    /// Valid only for quantitative nutrients
    /// Converts the PersistedValue to ValueOnDryMatter (this is done for all the nutrients that has PersistedValue not null)
    ///
    /// Used to change the MergedAnalysis and the Analysis when needed
    /// </summary>
    private void ConvertPersistedValueToValueOnDryMatter(AnalysisValue analysisvalue, INutrient nutrient)
    {
        var recalculateDryMatter = RecalculateDryMatter(nutrient);

        // With _analysisBaseValue set, a nutrient that does not depend on dry matter copies its
        // on-product value. A dry-matter base or a non-dependent nutrient copies the persisted
        // value. Otherwise the persisted on-product value is divided by dry matter, so 0.2 with
        // dry matter 0.8 gives 0.25.
        analysisvalue.ValueOnDryMatter =
            _analysisBaseValue.HasValue && !recalculateDryMatter ? analysisvalue.ValueOnProduct :              
            BaseOnDryMatter || !recalculateDryMatter ? analysisvalue.PersistedValue : ConvertPrdToDm(analysisvalue.PersistedValue);
    }

    /// <summary>
    /// Re-calculates the DisplayValues
    ///
    /// Used to change the MergedAnalysis and the Analysis when needed
    /// </summary>
    private void ConvertPersistedValueToDisplayValues(AnalysisValue analysisValue)
    {
        // Full refresh of one entry; display values read the on-product and dry-matter values
        // computed just before.
        var nutrient = GetNutrient(analysisValue.NutrientId);

        ConvertPersistedValueToValueOnProduct(analysisValue, nutrient);
        ConvertPersistedValueToValueOnDryMatter(analysisValue, nutrient);

        CalculateDisplayValue(analysisValue, nutrient);
    }

    /// <summary>
    /// Re-calculates the DisplayValues, basing on the othe Display, or actual Value
    /// </summary>
    private void CalculateDisplayValue(AnalysisValue analysisValue, INutrient nutrient)
    {
        // Set DisplayValues
        if (analysisValue.DisplayValueOnProduct == null)
            analysisValue.DisplayValueOnProduct = new AnalysisDisplayValue();
        // Display objects are only created when missing, so the overlay modes of existing ones
        // survive the refresh.
        analysisValue.DisplayValueOnProduct.Value = ConvertValueToDisplayValueWeightBase(analysisValue.ValueOnProduct, analysisValue.NutrientId);

        if (analysisValue.DisplayValueAbsolute == null)
            analysisValue.DisplayValueAbsolute = new AnalysisDisplayValue();
        // Without an analysis base value there is no separate absolute scale, so the absolute
        // display repeats the on-product display.
        if (_analysisBaseValue.HasValue)
        {
            analysisValue.DisplayValueAbsolute.Value = ConvertValueToDisplayValueAbsolute(analysisValue.ValueAbsolute, analysisValue.NutrientId);
        }
        else
        {
            analysisValue.DisplayValueAbsolute.Value = analysisValue.DisplayValueOnProduct.Value;
        }

        if (analysisValue.DisplayValueOnDryMatter == null)
            analysisValue.DisplayValueOnDryMatter = new AnalysisDisplayValue();
        analysisValue.DisplayValueOnDryMatter.Value = ConvertValueToDisplayValueWeightBase(analysisValue.ValueOnDryMatter, analysisValue.NutrientId);

        if (analysisValue.DisplayValueOnReferenceNutrient == null)
            analysisValue.DisplayValueOnReferenceNutrient = new AnalysisDisplayValue();
        // The on-reference display is always converted with the per-base flag off.
        analysisValue.DisplayValueOnReferenceNutrient.Value = ConvertValueToDisplayValueWeightBase(analysisValue.ValueOnReferenceNutrient, analysisValue.NutrientId, false);

        // set UnitSystem
        analysisValue.UnitSystemId = _unitSystem.Id;

        // Persistence flags are managed only for plain nutrients and keep their overlay mode when
        // marked as changed. On a product base, the product and absolute displays are flagged as
        // persisted; on a dry-matter base, the dry-matter display is flagged.
        if (!nutrient.IsRatio && !nutrient.IsSum)
        {
            // do not overwrite the overlay mode, so as to keep a red value in the grid
            if (analysisValue.DisplayValueOnProduct.OverlayMode != AnalysisOverlayMode.OverlayAndChangedManually && analysisValue.DisplayValueOnProduct.OverlayMode != AnalysisOverlayMode.OverlayAndChangedByCalculator)
                analysisValue.DisplayValueOnProduct.IsActuallyPersistedInDatabase = analysisValue.DisplayValueAbsolute.IsActuallyPersistedInDatabase = analysisValue.PersistedValue.HasValue && !BaseOnDryMatter;

            if (analysisValue.DisplayValueOnDryMatter.OverlayMode != AnalysisOverlayMode.OverlayAndChangedManually && analysisValue.DisplayValueOnDryMatter.OverlayMode != AnalysisOverlayMode.OverlayAndChangedByCalculator)
                analysisValue.DisplayValueOnDryMatter.IsActuallyPersistedInDatabase = analysisValue.PersistedValue.HasValue && BaseOnDryMatter;
        }

        // Set the values used mainly when editing
        analysisValue.DisplayValueOnProduct.ActualPersistedValue = analysisValue.ValueOnProduct;
        // Base-unit values kept beside each display value, for use while editing.
        analysisValue.DisplayValueAbsolute.ActualPersistedValue = analysisValue.ValueAbsolute;
        analysisValue.DisplayValueOnDryMatter.ActualPersistedValue = analysisValue.ValueOnDryMatter;
        analysisValue.DisplayValueOnReferenceNutrient.ActualPersistedValue = analysisValue.ValueOnReferenceNutrient;
    }

    /// <summary>
    /// Ensure.That(false) reports an unknown id with a message; a known id returns its nutrient.
    /// </summary>
    private INutrient GetNutrient(int nutrientId)
    {
        if (!NutrientsById.TryGetValue(nutrientId, out var nutrient))
            Ensure.That(false, $"Nutrient with id {nutrientId} encountered which is not in dictionary. Could it be deleted?");

        return nutrient;
    }

    /// <summary>
    /// The edited display value becomes the on-product value. On a product base, or for a nutrient
    /// that does not depend on dry matter, it is also the persisted value; otherwise it is divided
    /// by dry matter, so 0.2 with dry matter 0.8 persists 0.25.
    /// </summary>
    private AnalysisValue SetValueOnProduct(int nutrientId, double? value)
    {
        var av = GetAnalysisValue(nutrientId);
        var nutrient = GetNutrient(nutrientId);

        av.ValueOnProduct = ConvertDisplayValueWeightBaseToValue(value, nutrientId);
        av.PersistedValue = !BaseOnDryMatter || !RecalculateDryMatter(nutrient) ? av.ValueOnProduct : ConvertPrdToDm(av.ValueOnProduct);

        ConvertPersistedValueToValueOnDryMatter(av, nutrient);

        // Runs after PersistedValue is set, so the complement uses the new dry matter or moisture.
        CheckDryMatterOrMoistureValueChanged(av);

        return av;
    }

    private AnalysisValue SetDisplayValueOnProduct(int nutrientId, double? value)
    {
        // The display keeps the value exactly as typed, and a null edit also resets the
        // persistence flags and overlay modes of all four displays.
        var av = SetValueOnProduct(nutrientId, value);
        av.DisplayValueOnProduct.Value = value;
        // clear overlay info in case values are set to null
        if (!value.HasValue)
            ClearValue(av);

        return av;
    }

    /// <summary>
    /// Mirror of SetValueOnProduct. On a product base, a dependent nutrient persists the dry-matter
    /// value multiplied by dry matter, so 0.25 with dry matter 0.8 persists 0.2.
    /// </summary>
    private AnalysisValue SetValueOnDryMatter(int nutrientId, double? value)
    {
        var av = GetAnalysisValue(nutrientId);
        var nutrient = GetNutrient(nutrientId);

        av.ValueOnDryMatter = ConvertDisplayValueWeightBaseToValue(value, nutrientId);
        av.PersistedValue = BaseOnDryMatter || !RecalculateDryMatter(nutrient) ? av.ValueOnDryMatter : ConvertDmToPrd(av.ValueOnDryMatter);

        ConvertPersistedValueToValueOnProduct(av, nutrient);

        CheckDryMatterOrMoistureValueChanged(av);

        return av;
    }

    /// <summary>
    /// The public lookup always keeps dry matter and moisture paired.
    /// </summary>
    public AnalysisValue GetAnalysisValue(int nutrientId) => GetAnalysisValue(nutrientId, true);

    /// <summary>
    /// Gets the analysis value for the nutrientId. If nutrient is DM or M then we need to update the value for DM or M as well
    /// since if DM is changed M is updated as 1 - DM.
    /// </summary>
    private AnalysisValue GetAnalysisValue(int nutrientId, bool checkDryMatterMoisure)
    {
        // A missing entry is created with the calculator's unit system id and added to the working
        // collection, so the lookup never returns null.
        var av = _analysis.GetByNutrientId(nutrientId);

        if (av == null)
        {
            av = new AnalysisValue { NutrientId = nutrientId, UnitSystemId = _unitSystem.Id };
            _analysis.Add(av);
        }

        if (checkDryMatterMoisure)
        {
            // Editing dry matter or moisture makes sure the partner entry exists, calling with
            // false to avoid recursion. It fills the caches only if they are null, and points the
            // inherited entries at the same objects.
            if (nutrientId == _dryMatterNutrientId || nutrientId == _moistureNutrientId)
            {
                var otherNutrientId = nutrientId == _dryMatterNutrientId ? _moistureNutrientId : _dryMatterNutrientId;
                GetAnalysisValue(otherNutrientId, false);

                _dryMatter ??= _analysis.GetByNutrientId(_dryMatterNutrientId);
                _moisture ??= _analysis.GetByNutrientId(_moistureNutrientId);
                _dryMatterInherited = _dryMatter;
                _moistureInherited = _moisture;
            }
        }

        return av;
    }

    /// <summary>
    /// Used by the JSON getItemAnalysis
    /// </summary>
    private AnalysisValue SetDisplayValueOnDryMatter(int nutrientId, double? value)
    {
        // Dry-matter counterpart of SetDisplayValueOnProduct: it sets the value, keeps the typed
        // display and resets flags on a null edit.
        var av = SetValueOnDryMatter(nutrientId, value);
        av.DisplayValueOnDryMatter.Value = value;

        // clear overlay info in case values are set to null
        if (!value.HasValue) 
            ClearValue(av);

        return av;
    }

    /// <summary>
    /// Resets persistence flags and overlay modes on all four displays; the values themselves are
    /// left unchanged.
    /// </summary>
    private void ClearValue(AnalysisValue analysisvalue)
    {
        analysisvalue.DisplayValueOnProduct.IsActuallyPersistedInDatabase = false;
        analysisvalue.DisplayValueOnProduct.OverlayMode = AnalysisOverlayMode.None;
        analysisvalue.DisplayValueAbsolute.IsActuallyPersistedInDatabase = false;
        analysisvalue.DisplayValueAbsolute.OverlayMode = AnalysisOverlayMode.None;
        analysisvalue.DisplayValueOnDryMatter.IsActuallyPersistedInDatabase = false;
        analysisvalue.DisplayValueOnDryMatter.OverlayMode = AnalysisOverlayMode.None;
        analysisvalue.DisplayValueOnReferenceNutrient.IsActuallyPersistedInDatabase = false;
        analysisvalue.DisplayValueOnReferenceNutrient.OverlayMode = AnalysisOverlayMode.None;
    }

    private void CheckDryMatterOrMoistureValueChanged(AnalysisValue changedAnalysisValue)
    {
        // Compares by reference. Dry matter 0.88 gives moisture 0.12 and the reverse; a null
        // source gives null through lifted arithmetic. The partner's displays are refreshed at
        // once.
        if (changedAnalysisValue == _dryMatter)
        {
            _moisture.PersistedValue = 1 - _dryMatterInherited?.PersistedValue;
            ConvertPersistedValueToDisplayValues(_moisture);
        }
        else if (changedAnalysisValue == _moisture)
        {
            _dryMatter.PersistedValue = 1 - _moistureInherited?.PersistedValue;
            ConvertPersistedValueToDisplayValues(_dryMatter);
        }
    }

    /// <summary>
    /// Rewrites every entry's PersistedValue from its dry-matter or on-product value without
    /// recalculating, so those derived values must be current before switching.
    /// </summary>
    public void SetBaseAnalysisForAnalysisBase(BestmixAnalysisBase analysisBase)
    {
        AnalysisBase = analysisBase;
        if (analysisBase == null)
            return;
        
        if (AnalysisBase == BestmixAnalysisBase.OnDryMatter)
        {
            _analysis.ForEach(x => x.PersistedValue = x.ValueOnDryMatter);
        }
        else
        {
            _analysis.ForEach(x => x.PersistedValue = x.ValueOnProduct);
        }
    }

    /// <summary>
    /// Lifted arithmetic: a null value or a null dry matter yields null.
    /// </summary>
    private double? ConvertPrdToDm(double? onPrd) => onPrd / _dryMatterInherited?.PersistedValue;
    private double? ConvertPrdToRef(double? onPrd) => onPrd / _referenceNutrientValue?.ValueOnProduct * _referenceNutrientBase;
    /// <summary>
    /// Inverse of ConvertPrdToDm: multiplies by the inherited dry-matter persisted value.
    /// </summary>
    private double? ConvertDmToPrd(double? onDm) => onDm * _dryMatterInherited?.PersistedValue;

    /// <summary>
    /// Fetches and updates DryMatter in the HasAnalysis
    /// </summary>
    public void UpdateDryMatter()
    {
        // Reads the entity's own Analysis, not the working collection, so when a merged analysis
        // is used the value must already be synced back.
        var dmAnalysisValue = _hasAnalysis.Analysis.GetByNutrientId(_dryMatterNutrientId);
        _hasAnalysis.DryMatterValue = dmAnalysisValue?.PersistedValue;
    }

    /// <summary>
    /// Updates the DryMatter only for DryMatter and Moisture
    /// </summary>
    private void UpdateDryMatterWhenNeeded(int nutrientId)
    {
        // Any other nutrient leaves DryMatterValue unchanged.
        if (nutrientId == _dryMatterNutrientId || nutrientId == _moistureNutrientId)
            UpdateDryMatter();
    }

    /// <summary>
    /// Keep up with changes in MergedAnalysis due to save only in Analysis.
    /// Executed each time an analysis value is changed from onProduct to onDryMatter or vice versa.
    /// also if there are expression that change other nutrients, then sync the changed nutrients too
    /// callers: ItemSave/MixSave/MixPackageSave/PartHelper to keep the merged analysis updated
    /// </summary>
    private void ApplyOverlayAnalysisOnEntityAnalysis(int nutrientId, HashSet<int> calculatedQuantitativeNutrients,
        BestmixAnalysisBase analysisBase)
    {
        // Collects the ids to sync: the edited nutrient and its dry-matter/moisture partner, plus
        // every valued dependent nutrient of the merged analysis when a dry-matter or moisture
        // edit changes base, plus the expression results. A nutrientId of 0 syncs only the
        // expression results.
        var analysisBaseOld = AnalysisBase;
        var analysis = _hasAnalysis.Analysis;
        var mergedAnalysis = _hasAnalysis.MergedAnalysis;
        var nutrientsHash = new HashSet<int>();

        if (nutrientId != 0)
        {
            if (nutrientId == _dryMatterNutrientId)
                nutrientsHash.Add(_moistureNutrientId);
            else if (nutrientId == _moistureNutrientId)
                nutrientsHash.Add(_dryMatterNutrientId);

            if (analysisBase != analysisBaseOld && nutrientsHash.Any())
            {
                // add the other important nutrients that have been re-calculated
                nutrientsHash.AddRange(
                    mergedAnalysis.Where(x => x.PersistedValue.HasValue && RecalculateDryMatter(GetNutrient(x.NutrientId))) // don't walk through whole analysis but only to those with values and with values due to orginal analysis due to recalculation. This makes it faster.
                        .Select(x => x.NutrientId));
            }
            nutrientsHash.Add(nutrientId);
        }

        if (calculatedQuantitativeNutrients != null)
            nutrientsHash.AddRange(calculatedQuantitativeNutrients);

        // here we try to keep original analysis order
        var analysisById = analysis.Where(x => x.PersistedValue.HasValue || nutrientsHash.Contains(x.NutrientId))
            .ToDictionary(x => x.NutrientId);
        // now update: iterate over merged analysis and synch back changes
        foreach (var mergedAv in mergedAnalysis)
        {
            // Iterating the merged analysis keeps its order. Own entries that hold a value or are
            // in the set get overwritten, and ids in the set with no own entry are appended.
            analysisById.TryGetValue(mergedAv.NutrientId, out var av);
            if (av != null || nutrientsHash.Contains(mergedAv.NutrientId))
            {
                if (av == null)
                {
                    av = new AnalysisValue { NutrientId = mergedAv.NutrientId };
                    analysis.Add(av);
                    analysisById.Add(mergedAv.NutrientId, av);
                }
                av.ValueOnProduct = mergedAv.ValueOnProduct;
                av.ValueOnDryMatter = mergedAv.ValueOnDryMatter;
                av.PersistedValue = mergedAv.PersistedValue;
                av.DisplayValueOnProduct = mergedAv.DisplayValueOnProduct;
                av.DisplayValueAbsolute = mergedAv.DisplayValueAbsolute;
                av.DisplayValueOnDryMatter = mergedAv.DisplayValueOnDryMatter;
                av.DisplayValueOnReferenceNutrient = mergedAv.DisplayValueOnReferenceNutrient;
                av.AnalysisOriginName = mergedAv.AnalysisOriginName;
            }
        }
    }

    /// <summary>
    /// Returns null for a missing id, unlike GetAnalysisValue, which creates the entry.
    /// </summary>
    public AnalysisValue AnalysisValue(int nutrientId) => _analysis.GetByNutrientId(nutrientId);

    /// <summary>
    /// Gets a formatter for the nutrientid
    /// </summary>
    public NutrientDisplayFormatter Formatter(int nutrientId) =>
        _unitSystem.GetFormatter(nutrientId);

    /// <summary>
    /// Gets the units for the nutrientId
    /// </summary>
    public IUnit Unit(int nutrientId)
    {
        // The formatter's weight-base unit id is resolved through the units dictionary, failing
        // with a message if it is unknown.
        var unitId = _unitSystem.GetFormatter(nutrientId).WeightBaseUnitId;
        if (!_unitsById.TryGetValue(unitId, out var unit))
            Ensure.That(false, $"Unit with id {unitId} encountered which is not in dictionary. Could it be deleted?");

        return unit;
    }

    /// <summary>
    /// Main edit entry: it applies editValue in the given base to one nutrient, refreshes displays,
    /// optionally runs expressions and returns the edited entry. The optional list is cleared and
    /// refilled with the nutrients that the expressions calculated.
    /// </summary>
    public AnalysisValue SetAnalysisValue(
        BestmixAnalysisBase analysisBase, int nutrientId, double? editValue, 
        bool executeExpressions, List<int> calculatedNutrientsByExpressions = null)
    {
        AnalysisValue av = null;
        
        // This branch applies when something is entered or the entity's own entry already persists
        // a value, so the result has to be synced back.
        if (editValue != null || _hasAnalysis.Analysis.GetByNutrientId(nutrientId)?.PersistedValue != null)
        {
            // editValue is set or there is a persisted value
            var dryMatterMoistureOnPrdOrDm = analysisBase != AnalysisBase
                && (nutrientId == _dryMatterNutrientId || nutrientId == _moistureNutrientId);

            var isEditUsingParent = false;
            // Clearing dry matter or moisture while viewing the other base would leave the
            // conversions without a divisor, so the parent's on-product display value is borrowed
            // instead.
            if (editValue == null && dryMatterMoistureOnPrdOrDm)
            {
                // moisture and dryMatter displays should not be null, for this use _parentAnalysis dm/m
                if (nutrientId == _dryMatterNutrientId || nutrientId == _moistureNutrientId)
                {
                    editValue = _parentAnalysis.GetByNutrientId(nutrientId)?.DisplayValueOnProduct?.Value;
                    isEditUsingParent = true;
                }
            }

            // The edit base chooses which value is treated as the input.
            if (analysisBase == BestmixAnalysisBase.OnDryMatter)
            {
                av = SetDisplayValueOnDryMatter(nutrientId, editValue);
            }
            else
            {
                av = SetDisplayValueOnProduct(nutrientId, editValue);
            }

            CalculateAnalysisDisplayValues(nutrientId, analysisBase);

            HashSet<int> calculatedQuantitativeNutrients = null;
            if (executeExpressions)
            {
                // Expressions run in overlay mode here; the ids they return join the sync set.
                calculatedQuantitativeNutrients = CalculateExpressions(this, nutrientId, true, false);
                if (calculatedNutrientsByExpressions != null)
                {
                    calculatedNutrientsByExpressions.Clear();
                    calculatedNutrientsByExpressions.AddRange(calculatedQuantitativeNutrients);
                }
            }

            // Copies the touched merged values into the entity's own analysis.
            ApplyOverlayAnalysisOnEntityAnalysis(nutrientId, calculatedQuantitativeNutrients, analysisBase);

            // after expressions so if expressions which use that nutrient is executed if changed are not set to null
            if (isEditUsingParent)
            {
                // Runs after syncing and expressions, so the borrowed parent values served the
                // calculation but the entity's own dry matter and moisture end up empty.
                SetNull(_hasAnalysis,_dryMatterNutrientId);
                SetNull(_hasAnalysis, _moistureNutrientId);
            }

            UpdateDryMatterWhenNeeded(nutrientId);
        }
        else
        {
            // editValue is null and there is no persisted value. The assignment is on current base/Prd or DM
            if (analysisBase == BestmixAnalysisBase.OnDryMatter)
            {
                // Nothing is persisted yet, so nothing is synced back, and expressions run without
                // overlay.
                av = SetDisplayValueOnDryMatter(nutrientId, editValue);
            }
            else
            {
                av = SetDisplayValueOnProduct(nutrientId, editValue);
            }

            CalculateAnalysisDisplayValues(nutrientId, analysisBase);

            if (executeExpressions)
            {
                var calculatedNutrients = CalculateExpressions(this, nutrientId, false, false);
                if (calculatedNutrientsByExpressions != null)
                {
                    calculatedNutrientsByExpressions.Clear();
                    calculatedNutrientsByExpressions.AddRange(calculatedNutrients);
                }
            }
        }

        return av;
    }

    /// <summary>
    /// Runs the expressions for the nutrient, and also for its partner when it is dry matter or
    /// moisture, returning the union of the nutrient ids they report.
    /// </summary>
    private HashSet<int> CalculateExpressions(IAnalysisCalculator analysisCalculator, int nutrientId, bool overlay, bool includeSumAndRatio)
    {
        var returnSet = new HashSet<int>();

        var analysisValues = new List<int> { nutrientId };
        if (nutrientId == _dryMatterNutrientId)
            analysisValues.Add(_moistureNutrientId);
        else if (nutrientId == _moistureNutrientId)
            analysisValues.Add(_dryMatterNutrientId);

        foreach (var nutrId in analysisValues)
        {
            returnSet.AddRange(_lazyNutrientExpressionsCalculator.Value.CalculateExpressions(analysisCalculator,
                NutrientsById[nutrId], overlay, includeSumAndRatio));
        }

        return returnSet;
    }

    /// <summary>
    /// Clears the base and display values of the entity's own entry; the overlay flags are kept,
    /// and the display objects must already exist.
    /// </summary>
    private void SetNull(IHasAnalysis hasAnalysis, int nutrientId)
    {
        var av = hasAnalysis.Analysis.GetByNutrientId(nutrientId);
        if (av != null)
        {
            av.ValueOnDryMatter = av.ValueOnProduct = av.PersistedValue = av.ValueOnReferenceNutrient = null;
            av.DisplayValueOnDryMatter.Value = av.DisplayValueAbsolute.Value = av.DisplayValueOnProduct.Value = av.DisplayValueOnReferenceNutrient.Value = null;
        }
    }
}
