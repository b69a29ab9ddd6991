/*
 * Converts a nutrient analysis between its stored base value (CalculatedValue, kept on product or
 * on dry matter depending on the analysis base) and its derived forms: absolute, on product, on
 * dry matter, on a reference nutrient and on volume. It also turns those forms into unit-system
 * display values, and turns edited display values back into base values. The constructors resolve
 * a context, wrapping an entity in MutableAnalysisContext, and capture the dry matter and moisture
 * entries; when the entity carries overlay layers, dry matter, moisture and the reference nutrient
 * are read from the last layer. SetAnalysisValue is the edit path: it either writes the entity
 * directly, or runs a second calculator over the last overlay layer and copies that layer back
 * onto the entity, then optionally runs nutrient expressions. Dry matter and moisture are kept at
 * a sum of 1, and premix entities calculated on the end product get display values scaled by the
 * inclusion rate.
 */
using Norrorel.Framework.Cloning;
using Norrorel.Framework.Core;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Bestmix.Business.Helpers;
using Bestmix.Business.Helpers.UnitConverter;
using Bestmix.Domain;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.Enums;
using Bestmix.Domain.Helpers;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Bestmix.Business.Calculation
{
	public partial class AnalysisCalculator : IAnalysisCalculator
	{
		/// <summary>
		/// Unit lookup by id, taken from the context; it supplies the base volume unit factor and
		/// the unit returned by Unit().
		/// </summary>
		private readonly Dictionary<int, IUnit> _unitsById;
		readonly IAnalysisCalculatorContext _context;
		readonly IHasAnalysis _hasAnalysis;
		readonly IUnitSystem _unitSystem;
		/// <summary>
		/// Ids of the system dry matter and moisture nutrients; an edit to either one also
		/// recalculates and updates the other.
		/// </summary>
		readonly int _dryMatterNutrientId;
		readonly int _moistureNutrientId;
		/// <summary>
		/// _baseUnitVolume is the Factor of the unit with _baseUnitVolumeId, or null when no id is
		/// given or the id is not in _unitsById; a null factor makes every on-volume value null.
		/// </summary>
		readonly int? _baseUnitVolumeId;
		readonly double? _baseUnitVolume;
		/// <summary>
		/// Default for the per-base flag passed to the unit converter; on-reference and on-volume
		/// display conversions pass false explicitly instead of using it.
		/// </summary>
		readonly bool _perBaseForAnalysisUnit;
		readonly UnitConverterNutrient _unitConverterNutrient;
		/// <summary>
		/// Working analysis for reference and inherited dry matter lookups: the context's analysis,
		/// or the analysis of the last overlay layer when the entity has overlay layers.
		/// </summary>
		readonly AnalysisValueCollection _analysis;
		/// <summary>
		/// _dryMatter and _moisture are the entity's own entries; the Inherited variants are the
		/// ones used in product/dry matter conversions and come from the last overlay layer when it
		/// holds them, otherwise they are the entity's entries.
		/// </summary>
		AnalysisValue _dryMatter;
		AnalysisValue _dryMatterInherited;
		AnalysisValue _moisture;
		AnalysisValue _moistureInherited;
		/// <summary>
		/// Reference nutrient entry and the base the on-reference value is scaled to; the entry is
		/// only looked up when both a base and a reference nutrient id are set.
		/// </summary>
		readonly AnalysisValue _referenceNutrientValue;
		readonly double? _referenceNutrientBase;
		/// <summary>
		/// Quantity that absolute values are divided by to get on-product values; null or 0 leaves
		/// them undivided.
		/// </summary>
		readonly double? _analysisBaseValue;
		/// <summary>
		/// Shared, lazily created expression calculator; it is handed on unchanged to every
		/// temporary calculator built in this class.
		/// </summary>
		private Lazy<NutrientExpressionsCalculator> _lazyNutrientExpressionsCalculator;

		public int? DryMatterNutrientId => _dryMatterNutrientId;
		/// <summary>
		/// Over an entity, both reference properties read the entity live, so later edits to its
		/// reference nutrient are seen; otherwise they fall back to the context id and to the entry
		/// captured at construction.
		/// </summary>
		public int? ReferenceNutrientId => _context is MutableAnalysisContext mutableContext ? mutableContext.HasAnalysis.ReferenceNutrientId : _context.ReferenceNutrientId;
		public double? ReferenceNutrientValue => _context is MutableAnalysisContext mutableContext ? mutableContext.HasAnalysis.ReferenceNutrientValue : _referenceNutrientValue?.CalculatedValue;
		public double? Density => _context.Density;
		/// <summary>
		/// AnalysisBase is the one analysis setting that changes after construction, through
		/// SetBaseAnalysisForAnalysisBase.
		/// </summary>
		public BestmixAnalysisBase AnalysisBase { get; private set; }
		public double? AnalysisBaseValue => _analysisBaseValue;
		/// <summary>
		/// Follows AnalysisBase, so it flips during the temporary base switch in the private
		/// CalculateAnalysisDisplayValues.
		/// </summary>
		public bool BaseOnDryMatter => AnalysisBase == BestmixAnalysisBase.OnDryMatter;
		public AnalysisValueCollection Analysis => _analysis;
		public Dictionary<int, INutrient> NutrientsById { get; }

		public UnitConverterNutrient UnitConverterNutrient => _unitConverterNutrient;
		#region constructors
		/// <summary>
		/// Calculator on an entity with the shared data of one unit system; the dry matter and moisture
		/// nutrients are the system nutrients of the application settings.
		/// </summary>
		public AnalysisCalculator(IHasAnalysis hasAnalysis, AnalysisCalculatorData analysisCalculatorData, bool perBaseForAnalysisUnit)
			: this(hasAnalysis,
				analysisCalculatorData.UnitConverterNutrient,
				analysisCalculatorData.NutrientsById,
				analysisCalculatorData.UnitsById,
				analysisCalculatorData.ApplicationSettings.SystemNutrientDryMatterId ?? throw new InvalidOperationException("DryMatter not set"),
				analysisCalculatorData.ApplicationSettings.SystemNutrientMoistureId ?? throw new InvalidOperationException("Moisture not set"),
				null,
				analysisCalculatorData.LazyNutrientExpressionsCalculator,
				perBaseForAnalysisUnit)
		{
		}

		/// <summary>
		/// Calculator on an entity (or an overlay of it) with the lookups of another calculator.
		/// </summary>
		public AnalysisCalculator(IHasAnalysis context, UnitConverterNutrient unitConverterNutrient, Dictionary<int, INutrient> nutrientsById, Dictionary<int, IUnit> unitsById,
			int dryMatterNutrientId, int moistureNutrientId, int? baseUnitVolumeId, Lazy<NutrientExpressionsCalculator> lazyNutrientExpressionsCalculator, bool perBaseForAnalysisUnit)
			: this(new MutableAnalysisContext(context, dryMatterNutrientId, moistureNutrientId, nutrientsById, unitsById), unitConverterNutrient, lazyNutrientExpressionsCalculator, baseUnitVolumeId)
		{
			// Overrides the flag that the chained constructor copied from the context with the
			// caller's explicit argument.
			_perBaseForAnalysisUnit = perBaseForAnalysisUnit;
		}

		/// <summary>
		/// Every other constructor ends here; ids, lookups, analysis base and base values are read
		/// from the context once, so later changes to them on the context are not seen by the
		/// fields.
		/// </summary>
		public AnalysisCalculator(IAnalysisCalculatorContext context,
			UnitConverterNutrient unitConverterNutrient, Lazy<NutrientExpressionsCalculator> lazyNutrientExpressionsCalculator, int? baseUnitVolumeId = null)
		{
			// A null context throws ArgumentNullException at once.
			_context = context ?? throw new ArgumentNullException(nameof(context));
			_unitConverterNutrient = unitConverterNutrient;
			_unitSystem = unitConverterNutrient?.UnitSystem;
			_lazyNutrientExpressionsCalculator = lazyNutrientExpressionsCalculator;
			// A context without a nutrient lookup gets an empty dictionary, so every nutrient id
			// counts as unknown.
			NutrientsById = context.NutrientsById ?? new Dictionary<int, INutrient>();
			_unitsById = context.UnitsById;
			_dryMatterNutrientId = context.DryMatterNutrientId;
			_moistureNutrientId = context.MoistureNutrientId;
			_baseUnitVolumeId = baseUnitVolumeId;
			// Example: a base volume unit id whose unit has Factor 1 gives _baseUnitVolume 1; an
			// id missing from _unitsById gives null.
			_baseUnitVolume = baseUnitVolumeId != null ? _unitsById.GetValueForKey(baseUnitVolumeId.Value)?.Factor : (double?)null;
			_perBaseForAnalysisUnit = context.PerBaseForAnalysisUnit;
			_analysis = context.Analysis;
			// The entity entry and the inherited entry start as the same object; either pair may
			// be null when the analysis lacks dry matter or moisture.
			_dryMatter = _dryMatterInherited = _analysis.GetByNutrientId(_dryMatterNutrientId);
			_moisture = _moistureInherited = _analysis.GetByNutrientId(_moistureNutrientId);
			// With at least one overlay layer, the last layer becomes the working analysis.
			if (context is MutableAnalysisContext hasAnalysis && hasAnalysis.HasAnalysis is IHasAnalysisOverlay overlayHasAnalysis && overlayHasAnalysis.OverlayAnalysisValues?.Any() == true)
			{
				// The last layer's dry matter and moisture entries, when present, replace the
				// inherited ones used for conversion; the entity's own entries stay in _dryMatter
				// and _moisture.
				_analysis = overlayHasAnalysis.OverlayAnalysisValues.Last().Analysis;
				_dryMatterInherited = _analysis.GetByNutrientId(_dryMatterNutrientId) ?? _dryMatterInherited;
				_moistureInherited = _analysis.GetByNutrientId(_moistureNutrientId) ?? _moistureInherited;
			}
			_referenceNutrientBase = context.ReferenceNutrientBase;
			// Looked up in the working analysis, so with overlay layers the reference entry comes
			// from the last layer.
			_referenceNutrientValue = (_referenceNutrientBase != null && context.ReferenceNutrientId != null) ? _analysis.GetByNutrientId(context.ReferenceNutrientId.Value) : null;
			AnalysisBase = context.AnalysisBase;
			_analysisBaseValue = context.AnalysisBaseValue;
			// _hasAnalysis is only set when the context wraps an entity; methods that read
			// _hasAnalysis need a calculator built over one.
			if (context is MutableAnalysisContext mutableContext)
			{
				_hasAnalysis = mutableContext.HasAnalysis;
				// Cleans the entity's analysis against the nutrient ids known here before any
				// conversion runs, since conversions look each entry's nutrient up in
				// NutrientsById.
				DeletedNutrientCleaner deletedNutrientCleaner = new DeletedNutrientCleaner(NutrientsById.Keys);
				deletedNutrientCleaner.CleanAnalysis(_hasAnalysis);
			}
		}
		#endregion

		#region public methods
		/// <summary>
		/// Convert valueOnEndproduct into display values for the analysis with the correct unit system
		/// </summary>
		public void CalculateAnalysisDisplayValues()
		{
			// The reference nutrient is converted before the loop because ConvertPrdToRef divides
			// every other value by the reference entry's ValueOnProduct, which must be current
			// first; the loop converts it again as an ordinary entry. Example: 0.02 on product
			// with a reference ValueOnProduct of 0.5 and a reference base of 1 gives 0.04 on the
			// reference nutrient.
			AnalysisValue referenceAnalysisValue = null;
			if (_context.ReferenceNutrientId != null)
				referenceAnalysisValue = _context.Analysis.GetByNutrientId(_context.ReferenceNutrientId.Value);
			if (referenceAnalysisValue != null)
				ConvertBaseValueToDisplayValues(referenceAnalysisValue);
			// Every entry of the context's analysis gets its derived and display values recomputed
			// from its CalculatedValue.
			foreach (AnalysisValue analysisValue in _context.Analysis)
				ConvertBaseValueToDisplayValues(analysisValue);
			// Sum nutrients are then refreshed from an end-product calculation, overwriting the
			// sum display values just computed; this does nothing unless the context is a premix
			// calculated on the end product.
			CalculateSumsOnEndProduct();
		}

		/// <summary>
		/// Convert valueOnEndproduct into display values for the analysis with the correct unit system
		/// </summary>
		public void CalculateAnalysisDisplayValuesWithoutCalculatedNutrientsOnEndProduct()
		{
			// Without an entity there is nothing to convert; unlike
			// CalculateAnalysisDisplayValues, this skips the end-product sums.
			if (_hasAnalysis == null) return;
			if (_referenceNutrientValue != null)
				ConvertBaseValueToDisplayValues(_referenceNutrientValue);
			// Uses _referenceNutrientValue, which with overlay layers is the last layer's entry
			// rather than the entity's.
			foreach (AnalysisValue analysisValue in _hasAnalysis.Analysis)
				ConvertBaseValueToDisplayValues(analysisValue);
		}

		/// <summary>
		/// Computes the sum nutrients of the end product on a throwaway copy and copies their
		/// display values back into the context's analysis; with
		/// calculateReferenceAndPreviousSolution the reference and previous-solution figures are
		/// copied too.
		/// </summary>
		public void CalculateSumsOnEndProduct(bool calculateReferenceAndPreviousSolution = false)
		{
			// Only premix contexts with CalculateAnalysisOnEndProduct set get end-product sums.
			if (!(_context is IAnalysisCalculatorPremixContext context) || context.CalculateAnalysisOnEndProduct == false)
				return;
			// Builds a throwaway entity from the context settings with a cloned analysis, so
			// expressions evaluated on the end product write into the clone and not into the
			// context's analysis.
			HasAnalysis tempHasAnalysis = new HasAnalysis(_context.AnalysisBase,
				_context.PerBaseForAnalysisUnit,
				_context.AnalysisBaseValue,
				_context.ReferenceNutrientBase,
				_context.ReferenceNutrientId,
				_context.ReferenceNutrientValue,
				_context.Density,
				_context.Analysis.Clone());

			if (_hasAnalysis is IHasPremixOption hasPremixOption)
			{
				// Premix settings of the entity are carried onto the clone so the end-product
				// calculation sees them.
				tempHasAnalysis.MapFromIHasPremixOptionEntity(hasPremixOption);
			}

			// Temporary calculator over the clone with the same lookups, ids and expression
			// calculator as this one.
			AnalysisCalculator analysisCalculatorTemp = new AnalysisCalculator(
				context: tempHasAnalysis as IHasAnalysis,
				unitConverterNutrient: _unitConverterNutrient,
				nutrientsById: NutrientsById,
				unitsById: _unitsById,
				dryMatterNutrientId: _dryMatterNutrientId,
				moistureNutrientId: _moistureNutrientId,
				baseUnitVolumeId: _baseUnitVolumeId,
				lazyNutrientExpressionsCalculator: _lazyNutrientExpressionsCalculator,
				perBaseForAnalysisUnit: tempHasAnalysis.PerBaseForAnalysisUnit
			);
			// Fills the clone's fixed end-product expressions; CopySums below reads the sum
			// nutrients out of the clone.
			_lazyNutrientExpressionsCalculator.Value.CalculateFixedExpressionsOnEndProduct(analysisCalculatorTemp);

			// A missing inclusion rate counts as 1.0; CopySums applies it only to the reference
			// and previous-solution figures, while current display values are copied unscaled.
			double inclusionRate = context.InclusionRate ?? 1.0;
			// Include fixed calculated values and ignore calculated ranges f.e. for quantitative nutrients
			CopySums(
				_context.Analysis,
				getSourceValue: nutrientId => tempHasAnalysis.Analysis.GetByNutrientId(nutrientId),
				inclusionRate,
				calculateReferenceAndPreviousSolution
			);
		}

		/// <summary>
		/// Copies display values of sum nutrients (those flagged IsSum) from getSourceValue into
		/// the matching entries of targetAnalysis; a sum nutrient the source lacks gets null in
		/// every copied field. Product and absolute values are copied for every sum entry, dry
		/// matter only when the dry matter nutrient does not recalculate in the end product, the
		/// on-reference value only when the reference nutrient does not, and on-volume only with a
		/// density.
		/// </summary>
		private void CopySums(IEnumerable<AnalysisValue> targetAnalysis, Func<int, AnalysisValue> getSourceValue, double factor, bool calculateReferenceAndPreviousSolution)
		{
			// Null inputs make this a no-op.
			if (targetAnalysis == null || getSourceValue == null) return;
			// Ids of every nutrient flagged IsSum; only entries of these nutrients are touched.
			var sums = NutrientsById
				.Where(i => i.Value.IsSum)
				.Select(i => i.Key)
				.ToHashSet();

			foreach (var analysisValue in targetAnalysis.Where(a => sums.Contains(a.NutrientId)))
			{
				AnalysisValue tempAnalysisValue = getSourceValue.Invoke(analysisValue.NutrientId);

				analysisValue.DisplayValueOnProduct.Value = tempAnalysisValue?.DisplayValueOnProduct.Value;
				analysisValue.DisplayValueAbsolute.Value = tempAnalysisValue?.DisplayValueAbsolute.Value;
				// A dry matter nutrient missing from NutrientsById is treated like one that does
				// not recalculate in the end product, so the dry matter value is copied.
				if (NutrientsById.GetValueOrDefault(_dryMatterNutrientId)?.RecalculateInEndProduct != true)
					analysisValue.DisplayValueOnDryMatter.Value = tempAnalysisValue?.DisplayValueOnDryMatter.Value;

				// NutrientsById is indexed directly here, so the reference nutrient must be in the
				// dictionary.
				if (_referenceNutrientValue != null && !NutrientsById[_referenceNutrientValue.NutrientId].RecalculateInEndProduct)
					analysisValue.DisplayValueOnReferenceNutrient.Value = tempAnalysisValue?.DisplayValueOnReferenceNutrient.Value;

				if (Density != null)
					analysisValue.DisplayValueOnVolume.Value = tempAnalysisValue?.DisplayValueOnVolume.Value;

				// Reference and previous-solution figures are scaled by factor, e.g. a source
				// value of 2.0 with factor 0.05 becomes 0.1.
				if (calculateReferenceAndPreviousSolution)
				{
					analysisValue.ReferenceDisplayValueOnProduct.Value = tempAnalysisValue?.ReferenceDisplayValueOnProduct.Value * factor;
					analysisValue.PreviousSolutionDisplayValueOnProduct.Value = tempAnalysisValue?.PreviousSolutionDisplayValueOnProduct.Value * factor;
					if (NutrientsById.GetValueOrDefault(_dryMatterNutrientId)?.RecalculateInEndProduct != true)
					{
						analysisValue.ReferenceDisplayValueOnDryMatter.Value = tempAnalysisValue?.ReferenceDisplayValueOnDryMatter.Value * factor;
						analysisValue.PreviousSolutionDisplayValueOnDryMatter.Value = tempAnalysisValue?.PreviousSolutionDisplayValueOnDryMatter.Value * factor;
					}

					if (_referenceNutrientValue != null && !NutrientsById[_referenceNutrientValue.NutrientId].RecalculateInEndProduct)
					{
						analysisValue.ReferenceDisplayValueOnReferenceNutrient.Value = tempAnalysisValue?.ReferenceDisplayValueOnReferenceNutrient.Value * factor;
						analysisValue.PreviousSolutionDisplayValueOnReferenceNutrient.Value = tempAnalysisValue?.PreviousSolutionDisplayValueOnReferenceNutrient.Value * factor;
					}

					if (Density != null)
					{
						analysisValue.ReferenceDisplayValueOnVolume.Value = tempAnalysisValue?.ReferenceDisplayValueOnVolume.Value * factor;
						analysisValue.PreviousSolutionDisplayValueOnVolume.Value = tempAnalysisValue?.PreviousSolutionDisplayValueOnVolume.Value * factor;
					}
				}
			}
		}

		/// <summary>
		/// Recomputes the derived values (absolute, on product, on reference, on volume, on dry
		/// matter) from CalculatedValue, first for the reference entry and then for every entity
		/// entry; display values are left untouched.
		/// </summary>
		public void ConvertBaseValueToOnProductAndOnDMValues()
		{
			if (_referenceNutrientValue != null)
			{
				INutrient nutrient = GetNutrient(_referenceNutrientValue.NutrientId);
				ConvertBaseValueToValueAbsoluteOnProductOnReferenceNutrientVolume(_referenceNutrientValue, nutrient);
				ConvertBaseValueToValueOnDryMatter(_referenceNutrientValue, nutrient);
			}

			foreach (AnalysisValue analysisValue in _hasAnalysis.Analysis)
			{
				INutrient nutrient = GetNutrient(analysisValue.NutrientId);

				ConvertBaseValueToValueAbsoluteOnProductOnReferenceNutrientVolume(analysisValue, nutrient);
				ConvertBaseValueToValueOnDryMatter(analysisValue, nutrient);
			}
		}

		/// <summary>
		/// Convert AnalysisValues to Product values with unitconversion for nutriens without rules
		/// </summary>
		public void CalculateAnalysisOnProductValues()
		{
			// Working copy of the entity's entries; the entries handled first are removed from it
			// so none is converted twice.
			var analysisValueListTemp = _hasAnalysis.Analysis.ToList();
			// Dry matter goes first, then the reference nutrient when it is a different one, so
			// the reference entry's ValueOnProduct is fresh before other entries are divided by it
			// in ConvertPrdToRef.
			var listDmMosture = new List<int>()
			{
				_dryMatterNutrientId
			};

			if (_hasAnalysis.ReferenceNutrientId is int referenceNutrientId &&
				referenceNutrientId != _dryMatterNutrientId)
			{
				listDmMosture.Add(referenceNutrientId);
			}

			foreach (var item in listDmMosture)
			{
				var analysisValue = _hasAnalysis.Analysis.GetByNutrientId(item);
				// A priority nutrient missing from the analysis is skipped.
				if (analysisValue != null)
				{
					CalculateAnalysisOnProductValue(analysisValue);
					analysisValueListTemp.Remove(analysisValue);
				}
			}

			// Remaining entries keep their collection order.
			foreach (AnalysisValue analysisValue in analysisValueListTemp)
			{
				CalculateAnalysisOnProductValue(analysisValue);
			}
		}

		/// <summary>
		/// Convert a single AnalysisValues to Product values with unitconversion for nutriens without rules
		/// </summary>
		private void CalculateAnalysisOnProductValue(AnalysisValue analysisvalue)
		{
			// Unlike GetNutrient, an id not in NutrientsById is skipped without any report.
			if (NutrientsById.TryGetValue(analysisvalue.NutrientId, out INutrient nutrient))
			{
				ConvertBaseValueToValueAbsoluteOnProductOnReferenceNutrientVolume(analysisvalue, nutrient);
			}
		}

		/// <summary>
		/// Convert AnalysisValues to DryMater values with unitconversion for nutriens without rules
		/// </summary>
		public void CalculateAnalysisOnDryMatterValues()
		{
			// ValueOnProduct must already be current for entries with an analysis base value whose
			// nutrient is not recalculated with dry matter, since
			// ConvertBaseValueToValueOnDryMatter copies it in that case.
			foreach (AnalysisValue analysisValue in _hasAnalysis.Analysis)
			{
				INutrient nutrient = GetNutrient(analysisValue.NutrientId);

				ConvertBaseValueToValueOnDryMatter(analysisValue, nutrient);
			}
		}

		/// <summary>
		/// Convert AnalysisValues to display values depending on the unitsystem for nutriens without rules
		/// </summary>
		public void CalculateDisplayValues()
		{
			// Only converts already derived values to display values; run the derivation methods
			// first when CalculatedValue has changed.
			foreach (AnalysisValue analysisValue in _hasAnalysis.Analysis)
			{
				INutrient nutrient = GetNutrient(analysisValue.NutrientId);

				CalculateDisplayValue(analysisValue, nutrient);
			}
		}

		/// <summary>
		/// recalcualte otherwise display values don't match the changed nutrient value
		/// </summary>
		/// <param name="nutrientId"></param>
		/// <param name="analysisBase"></param>
		private void CalculateAnalysisDisplayValues(int nutrientId, BestmixAnalysisBase analysisBase)
		{
			// Saved so the calculator's own base can be restored after the temporary switch below.
			BestmixAnalysisBase? analysisBaseTemp = AnalysisBase;
			// When dry matter or moisture was edited in the other analysis base, every value is
			// re-derived twice: first under the edited base, whose stored values become
			// CalculatedValue and are converted with the new dry matter, then under the
			// calculator's base again. For example, with base on product and a dry matter edit on
			// dry matter, on-dry-matter values stay fixed and on-product values are recomputed
			// from the new dry matter.
			if (analysisBase != analysisBaseTemp &&
				(nutrientId == _dryMatterNutrientId || nutrientId == _moistureNutrientId))
			{
				SetBaseAnalysisForAnalysisBase(analysisBase);
				CalculateAnalysisDisplayValues();
				SetBaseAnalysisForAnalysisBase(analysisBaseTemp);
				CalculateAnalysisDisplayValues();
			}
			else
			{
				// Any other edit re-derives only the edited entry.
				AnalysisValue analysisValue = _hasAnalysis.Analysis.GetByNutrientId(nutrientId);
				if (analysisValue != null)
				{
					ConvertBaseValueToDisplayValues(analysisValue);
				}
			}
			// After a dry matter or moisture edit the context is asked to update its dry matter.
			UpdateDryMatterWhenNeeded(nutrientId);
		}

		/// <summary>
		/// Check if dm needs to be recalculated.
		/// Should be true.m except for nutrients that are dm/moiture, or if recalculate is set to false. 
		/// </summary>
		/// <param name="nutrient"></param>
		/// <returns></returns>
		private bool RecalculateDryMatter(INutrient nutrient)
		{
			return RecalculateDryMatter(nutrient, _dryMatterNutrientId, _moistureNutrientId);
		}

		/// <summary>
		/// Check if dm needs to be recalculated.
		/// Should be true.m except for nutrients that are dm/moiture, or if recalculate is set to false. 
		/// </summary>
		/// <param name="nutrient"></param>
		public static bool RecalculateDryMatter(INutrient nutrient, int dryMatterNutrientId, int moistureNutrientId)
		{
			// True only for nutrients other than dry matter and moisture that carry the
			// RecalculateDryMatter flag and are neither ratio nor inverse; only these are scaled
			// between on-product and on-dry-matter values.
			return nutrient.Id != dryMatterNutrientId && nutrient.Id != moistureNutrientId && nutrient.RecalculateDryMatter && !nutrient.IsRatio && !nutrient.IsInverse;
		}
		#endregion

		#region conversion base values--> display values and from display values to calculated values

		/// <summary>
		/// The display conversions below delegate to the unit converter; the overloads without a
		/// flag use _perBaseForAnalysisUnit.
		/// </summary>
		public double? ConvertValueToDisplayValueWeightBase(double? value, int nutrientId, bool perBaseForAnalysisUnit)
		{
			return _unitConverterNutrient.ConvertValueFromBaseToUnitSystemWeightBase(value, nutrientId, perBaseForAnalysisUnit);
		}
		public double? ConvertValueToDisplayValueWeightBase(double? value, int nutrientId)
		{
			return ConvertValueToDisplayValueWeightBase(value, nutrientId, _perBaseForAnalysisUnit);
		}
		public double? ConvertValueToDisplayValueVolumeBase(double? value, int nutrientId, bool perBaseForAnalysisUnit)
		{
			return _unitConverterNutrient.ConvertValueFromBaseToUnitSystemVolumeBase(value, nutrientId, perBaseForAnalysisUnit);
		}
		public double? ConvertValueToDisplayValueVolumeBase(double? value, int nutrientId)
		{
			return ConvertValueToDisplayValueVolumeBase(value, nutrientId, _perBaseForAnalysisUnit);
		}
		/// <summary>
		/// Chooses the conversion from baseName, which may be a formula value type name or an
		/// AnalysisValue property name: absolute names use the absolute conversion, on-reference
		/// names the weight-base conversion with the per-base flag forced off, on-volume names the
		/// volume conversion, and any other name, null included, the plain weight-base conversion.
		/// </summary>
		public double? ConvertValueToDisplayValue(double? value, int nutrientId, string baseName)
		{
			value =
				baseName == BestmixFormulaNutrientValueType.Absolute.Name ||
				baseName == nameof(Bestmix.Domain.Blobs.AnalysisValue.ValueAbsolute) ? ConvertValueToDisplayValueAbsolute(value, nutrientId) :
				baseName == BestmixFormulaNutrientValueType.OnRef.Name ||
				baseName == nameof(Bestmix.Domain.Blobs.AnalysisValue.ValueOnReferenceNutrient) ? ConvertValueToDisplayValueWeightBase(value, nutrientId, false) :
				baseName == BestmixFormulaNutrientValueType.OnVolume.Name ||
				baseName == nameof(Bestmix.Domain.Blobs.AnalysisValue.ValueOnVolume) ? ConvertValueToDisplayValueVolumeBase(value, nutrientId) :
				ConvertValueToDisplayValueWeightBase(value, nutrientId);
			return value;
		}

		public double? ConvertValueToDisplayValueAbsolute(double? value, int nutrientId)
		{
			return _unitConverterNutrient.ConvertValueFromBaseToUnitSystemAbsolute(value, nutrientId, _perBaseForAnalysisUnit);
		}

		/// <summary>
		/// Inverse of the conversions above, from display units back to base values.
		/// </summary>
		public double? ConvertDisplayValueWeightBaseToValue(double? value, int nutrientId, bool perBaseForAnalysisUnit)
		{
			return _unitConverterNutrient.ConvertValueFromUnitSystemWeightBaseToBase(value, nutrientId, perBaseForAnalysisUnit);
		}
		public double? ConvertDisplayValueWeightBaseToValue(double? value, int nutrientId)
		{
			return ConvertDisplayValueWeightBaseToValue(value, nutrientId, _perBaseForAnalysisUnit);
		}
		public double? ConvertDisplayValueVolumeBaseToValue(double? value, int nutrientId, bool perBaseForAnalysisUnit)
		{
			return _unitConverterNutrient.ConvertValueFromUnitSystemVolumeBaseToBase(value, nutrientId, perBaseForAnalysisUnit);
		}
		public double? ConvertDisplayValueVolumeBaseToValue(double? value, int nutrientId)
		{
			return ConvertDisplayValueVolumeBaseToValue(value, nutrientId, _perBaseForAnalysisUnit);
		}
		public double? ConvertDisplayValueAbsoluteToValue(double? value, int nutrientId)
		{
			return _unitConverterNutrient.ConvertValueFromUnitSystemAbsoluteToBase(value, nutrientId, _perBaseForAnalysisUnit);
		}
		/// <summary>
		/// Same dispatch on baseName as ConvertValueToDisplayValue, in the reverse direction.
		/// </summary>
		public double? ConvertDisplayValueToValue(double? value, int nutrientId, string baseName)
		{
			value =
				baseName == BestmixFormulaNutrientValueType.Absolute.Name ||
				baseName == nameof(Bestmix.Domain.Blobs.AnalysisValue.ValueAbsolute) ? ConvertDisplayValueAbsoluteToValue(value, nutrientId) :
				baseName == BestmixFormulaNutrientValueType.OnRef.Name ||
				baseName == nameof(Bestmix.Domain.Blobs.AnalysisValue.ValueOnReferenceNutrient) ? ConvertDisplayValueWeightBaseToValue(value, nutrientId, false) :
				baseName == BestmixFormulaNutrientValueType.OnVolume.Name ||
				baseName == nameof(Bestmix.Domain.Blobs.AnalysisValue.ValueOnVolume) ? ConvertDisplayValueVolumeBaseToValue(value, nutrientId) :
				ConvertDisplayValueWeightBaseToValue(value, nutrientId);
			return value;
		}

		/// <summary>
		/// Absolute value of one entry computed from its CalculatedValue.
		/// </summary>
		public double? GetValueAbsolute(AnalysisValue analysisValue, bool valueOnEndProduct = false)
		{
			// NutrientsById is indexed directly, so an unknown nutrient id throws
			// KeyNotFoundException.
			var nutrient = NutrientsById[analysisValue.NutrientId];
			var result = GetValueAbsolute(analysisValue?.CalculatedValue, nutrient);
			// On the end product of a premix calculated on the end product, nutrients that
			// recalculate there are multiplied by the inclusion rate (1 when missing), e.g. 10
			// absolute with rate 0.03 gives 0.3.
			if (valueOnEndProduct && nutrient.RecalculateInEndProduct && _hasAnalysis is IHasPremixOption hasPreMixOption && hasPreMixOption.CalculateAnalysisOnEndProduct)
				result = result * (hasPreMixOption.InclusionRate ?? 1);
			return result;
		}

		/// <summary>
		/// Instance shortcuts that pass in this calculator's base, dry matter, reference and volume
		/// settings.
		/// </summary>
		private double? GetValueAbsolute(double? baseValue, INutrient nutrient)
		{
			return GetValueAbsolute(baseValue, BaseOnDryMatter, nutrient, _dryMatterNutrientId, _moistureNutrientId, _dryMatterInherited);
		}

		private double? GetValueOnReferenceNutrient(double? valueOnProduct, INutrient nutrient)
		{
			return GetValueOnReferenceNutrient(valueOnProduct, nutrient, _referenceNutrientBase, _referenceNutrientValue);
		}

		private double? GetValueOnVolume(double? valueOnProduct, INutrient nutrient)
		{
			return GetValueOnVolume(valueOnProduct, nutrient, Density, _baseUnitVolume);
		}

		/// <summary>
		/// With a base on product the base value already is the absolute value. With a base on dry
		/// matter, nutrients that recalculate with dry matter are multiplied by the dry matter's
		/// CalculatedValue, e.g. 20 on dry matter with dry matter 0.88 gives 17.6, and other
		/// nutrients pass through. A null dry matter entry or value makes the result null.
		/// </summary>
		public static double? GetValueAbsolute(double? baseValue, bool baseOnDryMatter, INutrient nutrient, int dryMatterNutrientId, int moistureNutrientId, AnalysisValue dryMatterValue)
		{
			if (!baseOnDryMatter)
			{
				return baseValue; //no calculating needed
			}

			if (baseValue != null)
			{
				if (RecalculateDryMatter(nutrient, dryMatterNutrientId, moistureNutrientId))
				{
					return ConvertDmToPrd(baseValue, dryMatterValue);
				}
				return baseValue;
			}
			return null;
		}

		public static double? GetValueOnProduct(double? valueAbsolute, double? analysisBaseValue, bool isRatioNutrient, bool isInverseNutrient)
		{
			// Divides by the analysis base value unless it is null or 0 or the nutrient is a ratio
			// or inverse; e.g. 50 absolute over a base value of 1000 gives 0.05.
			return analysisBaseValue != null && analysisBaseValue != 0 && !isRatioNutrient && !isInverseNutrient ? (valueAbsolute / analysisBaseValue) : valueAbsolute;
		}

		public static double? GetValueOnReferenceNutrient(double? valueOnProduct, INutrient nutrient, double? referenceNutrientBase, AnalysisValue referenceNutrientValue)
		{
			// Null when the reference entry, its base or the input is missing; ratio and inverse
			// nutrients keep their on-product value.
			if (referenceNutrientValue == null || referenceNutrientBase == null || valueOnProduct == null)
			{
				return null;
			}
			if (nutrient.IsRatio || nutrient.IsInverse) //no calc for ratio values
			{
				return valueOnProduct;
			}
			return ConvertPrdToRef(valueOnProduct, referenceNutrientBase, referenceNutrientValue);
		}

		public static double? GetValueOnVolume(double? valueOnProduct, INutrient nutrient, double? density, double? baseUnitVolume)
		{
			// Null without density, base unit volume or input; otherwise on product × density /
			// base unit volume, e.g. 0.05 × 1.2 / 1 = 0.06; ratio and inverse nutrients pass
			// through.
			if (density == null || baseUnitVolume == null || valueOnProduct == null)
			{
				return null;
			}
			if (nutrient.IsRatio || nutrient.IsInverse) //no calc for ratio values
			{
				return valueOnProduct;
			}
			return ConvertPrdToVolume(valueOnProduct, density, baseUnitVolume);
		}

		private void ConvertBaseValueToValueAbsoluteOnProductOnReferenceNutrientVolume(AnalysisValue analysisValue, INutrient nutrient)
		{
			// Order matters: ValueOnProduct is derived from the ValueAbsolute just set, and the
			// on-reference and on-volume values are derived from that ValueOnProduct.
			analysisValue.ValueAbsolute = GetValueAbsolute(analysisValue.CalculatedValue, nutrient);
			analysisValue.ValueOnProduct = GetValueOnProduct(analysisValue.ValueAbsolute, _analysisBaseValue, nutrient.IsRatio, nutrient.IsInverse);
			analysisValue.ValueOnReferenceNutrient = GetValueOnReferenceNutrient(analysisValue.ValueOnProduct, nutrient);
			analysisValue.ValueOnVolume = GetValueOnVolume(analysisValue.ValueOnProduct, nutrient);
		}

		private void ConvertBaseValueToValueOnDryMatter(AnalysisValue analysisvalue, INutrient nutrient)
		{
			bool replaceOnDm = RecalculateDryMatter(nutrient);
			// Three cases: with an analysis base value and a nutrient not recalculated with dry
			// matter, ValueOnProduct is copied and must already be current; with a base on dry
			// matter or a non-recalculated nutrient, CalculatedValue is copied; otherwise
			// CalculatedValue is divided by the inherited dry matter, e.g. 0.176 with dry matter
			// 0.88 gives 0.2.
			analysisvalue.ValueOnDryMatter = _analysisBaseValue != null && !replaceOnDm ? analysisvalue.ValueOnProduct : BaseOnDryMatter || !replaceOnDm ? analysisvalue.CalculatedValue : ConvertPrdToDm(analysisvalue.CalculatedValue, _dryMatterInherited);
		}

		/// <summary>
		/// Full pipeline for one entry: derived values, then the dry matter value, then display
		/// values; the nutrient must be in NutrientsById.
		/// </summary>
		private void ConvertBaseValueToDisplayValues(AnalysisValue analysisValue)
		{
			INutrient nutrient = GetNutrient(analysisValue.NutrientId);

			ConvertBaseValueToValueAbsoluteOnProductOnReferenceNutrientVolume(analysisValue, nutrient);
			ConvertBaseValueToValueOnDryMatter(analysisValue, nutrient);
			CalculateDisplayValue(analysisValue, nutrient);
		}
		/// <summary>
		/// Writes unit-system display values for one entry from its already derived values,
		/// including supply, reference supply and previous-solution supply values, then applies
		/// end-product scaling, persistence flags and the unconverted persisted values.
		/// </summary>
		private void CalculateDisplayValue(AnalysisValue analysisValue, INutrient nutrient)
		{
			// Display containers are created on demand so the Value assignments have a target.
			if (analysisValue.DisplayValueOnProduct == null) analysisValue.DisplayValueOnProduct = new AnalysisDisplayValue();
			analysisValue.DisplayValueOnProduct.Value = ConvertValueToDisplayValueWeightBase(analysisValue.ValueOnProduct, analysisValue.NutrientId);
			// Supply values are converted as they are; they are not derived from CalculatedValue
			// here.
			analysisValue.DisplaySupplyValueOnProductValue = ConvertValueToDisplayValueWeightBase(analysisValue.SupplyValueOnProduct, analysisValue.NutrientId);
			analysisValue.DisplaySupplyValueAbsoluteValue = ConvertValueToDisplayValueAbsolute(analysisValue.SupplyValueAbsolute, analysisValue.NutrientId);
			analysisValue.DisplaySupplyValueOnDryMatterValue = ConvertValueToDisplayValueWeightBase(analysisValue.SupplyValueOnDryMatter, analysisValue.NutrientId);
			analysisValue.DisplaySupplyValueOnReferenceNutrientValue = ConvertValueToDisplayValueWeightBase(analysisValue.SupplyValueOnReferenceNutrient, analysisValue.NutrientId);
			analysisValue.DisplaySupplyValueOnVolumeValue = ConvertValueToDisplayValueVolumeBase(analysisValue.SupplyValueOnVolume, analysisValue.NutrientId);
			analysisValue.DisplaySupplyValueInConcentrateValue = ConvertValueToDisplayValueWeightBase(analysisValue.SupplyValueInConcentrate, analysisValue.NutrientId);

			analysisValue.ReferenceDisplaySupplyValueOnProductValue = ConvertValueToDisplayValueWeightBase(analysisValue.ReferenceSupplyValueOnProduct, analysisValue.NutrientId);
			analysisValue.ReferenceDisplaySupplyValueAbsoluteValue = ConvertValueToDisplayValueAbsolute(analysisValue.ReferenceSupplyValueAbsolute, analysisValue.NutrientId);
			analysisValue.ReferenceDisplaySupplyValueOnDryMatterValue = ConvertValueToDisplayValueWeightBase(analysisValue.ReferenceSupplyValueOnDryMatter, analysisValue.NutrientId);
			analysisValue.ReferenceDisplaySupplyValueOnReferenceNutrientValue = ConvertValueToDisplayValueWeightBase(analysisValue.ReferenceSupplyValueOnReferenceNutrient, analysisValue.NutrientId);
			analysisValue.ReferenceDisplaySupplyValueOnVolumeValue = ConvertValueToDisplayValueVolumeBase(analysisValue.ReferenceSupplyValueOnVolume, analysisValue.NutrientId);
			analysisValue.ReferenceDisplaySupplyValueInConcentrateValue = ConvertValueToDisplayValueWeightBase(analysisValue.ReferenceSupplyValueInConcentrate, analysisValue.NutrientId);

			analysisValue.PreviousSolutionDisplaySupplyValueOnProductValue = ConvertValueToDisplayValueWeightBase(analysisValue.PreviousSolutionSupplyValueOnProduct, analysisValue.NutrientId);
			analysisValue.PreviousSolutionDisplaySupplyValueAbsoluteValue = ConvertValueToDisplayValueAbsolute(analysisValue.PreviousSolutionSupplyValueAbsolute, analysisValue.NutrientId);
			analysisValue.PreviousSolutionDisplaySupplyValueOnDryMatterValue = ConvertValueToDisplayValueWeightBase(analysisValue.PreviousSolutionSupplyValueOnDryMatter, analysisValue.NutrientId);
			analysisValue.PreviousSolutionDisplaySupplyValueOnReferenceNutrientValue = ConvertValueToDisplayValueWeightBase(analysisValue.PreviousSolutionSupplyValueOnReferenceNutrient, analysisValue.NutrientId);
			analysisValue.PreviousSolutionDisplaySupplyValueOnVolumeValue = ConvertValueToDisplayValueVolumeBase(analysisValue.PreviousSolutionSupplyValueOnVolume, analysisValue.NutrientId);
			analysisValue.PreviousSolutionDisplaySupplyValueInConcentrateValue = ConvertValueToDisplayValueWeightBase(analysisValue.PreviousSolutionSupplyValueInConcentrate, analysisValue.NutrientId);

			if (analysisValue.DisplayValueAbsolute == null) analysisValue.DisplayValueAbsolute = new AnalysisDisplayValue();
			// With an analysis base value the absolute display comes from ValueAbsolute; without
			// one, absolute and on-product quantities coincide, so ValueOnProduct is shown.
			if (_analysisBaseValue != null)
				analysisValue.DisplayValueAbsolute.Value = ConvertValueToDisplayValueAbsolute(analysisValue.ValueAbsolute, analysisValue.NutrientId);
			else
				analysisValue.DisplayValueAbsolute.Value = ConvertValueToDisplayValueAbsolute(analysisValue.ValueOnProduct, analysisValue.NutrientId);

			if (analysisValue.DisplayValueOnDryMatter == null) analysisValue.DisplayValueOnDryMatter = new AnalysisDisplayValue();
			analysisValue.DisplayValueOnDryMatter.Value = ConvertValueToDisplayValueWeightBase(analysisValue.ValueOnDryMatter, analysisValue.NutrientId);
			if (analysisValue.DisplayValueOnReferenceNutrient == null) analysisValue.DisplayValueOnReferenceNutrient = new AnalysisDisplayValue();
			// On-reference and on-volume display conversions pass false for the per-base flag.
			analysisValue.DisplayValueOnReferenceNutrient.Value = ConvertValueToDisplayValueWeightBase(analysisValue.ValueOnReferenceNutrient, analysisValue.NutrientId, false);
			if (analysisValue.DisplayValueOnVolume == null) analysisValue.DisplayValueOnVolume = new AnalysisDisplayValue();
			analysisValue.DisplayValueOnVolume.Value = ConvertValueToDisplayValueVolumeBase(analysisValue.ValueOnVolume, analysisValue.NutrientId, false);

			// For a premix calculated on the end product, nutrients that recalculate in the end
			// product have their product and absolute figures multiplied by the inclusion rate (1
			// when missing), e.g. 20 with rate 0.05 shows 1; on-volume figures are not scaled.
			if (_hasAnalysis is IHasPremixOption hasPremixOption && hasPremixOption.CalculateAnalysisOnEndProduct && nutrient.RecalculateInEndProduct)
			{
				var inclusionRate = hasPremixOption.InclusionRate ?? 1;

				analysisValue.DisplayValueOnProduct.Value = analysisValue.DisplayValueOnProduct.Value * inclusionRate;
				analysisValue.DisplayValueAbsolute.Value = analysisValue.DisplayValueAbsolute.Value * inclusionRate;
				analysisValue.DisplaySupplyValueOnProductValue = analysisValue.DisplaySupplyValueOnProductValue * inclusionRate;
				analysisValue.ReferenceDisplaySupplyValueOnProductValue = analysisValue.ReferenceDisplaySupplyValueOnProductValue * inclusionRate;
				analysisValue.PreviousSolutionDisplaySupplyValueOnProductValue = analysisValue.PreviousSolutionDisplaySupplyValueOnProductValue * inclusionRate;

				// Dry matter figures are scaled for dry matter and moisture themselves, or when
				// the dry matter nutrient does not recalculate in the end product or is unknown.
				if (analysisValue.NutrientId == _dryMatterNutrientId || analysisValue.NutrientId == _moistureNutrientId || NutrientsById.GetValueOrDefault(_dryMatterNutrientId)?.RecalculateInEndProduct != true)
				{
					analysisValue.DisplayValueOnDryMatter.Value = analysisValue.DisplayValueOnDryMatter.Value * inclusionRate;
					analysisValue.DisplaySupplyValueOnDryMatterValue = analysisValue.DisplaySupplyValueOnDryMatterValue * inclusionRate;
					analysisValue.ReferenceDisplaySupplyValueOnDryMatterValue = analysisValue.ReferenceDisplaySupplyValueOnDryMatterValue * inclusionRate;
					analysisValue.PreviousSolutionDisplaySupplyValueOnDryMatterValue = analysisValue.PreviousSolutionDisplaySupplyValueOnDryMatterValue * inclusionRate;
				}

				// On-reference figures are scaled only when the reference nutrient itself does not
				// recalculate in the end product.
				if (_referenceNutrientValue != null && !NutrientsById[_referenceNutrientValue.NutrientId].RecalculateInEndProduct)
				{
					analysisValue.DisplayValueOnReferenceNutrient.Value = analysisValue.DisplayValueOnReferenceNutrient.Value * inclusionRate;
					analysisValue.DisplaySupplyValueOnReferenceNutrientValue = analysisValue.DisplaySupplyValueOnReferenceNutrientValue * inclusionRate;
					analysisValue.ReferenceDisplaySupplyValueOnReferenceNutrientValue = analysisValue.ReferenceDisplaySupplyValueOnReferenceNutrientValue * inclusionRate;
					analysisValue.PreviousSolutionDisplaySupplyValueOnReferenceNutrientValue = analysisValue.PreviousSolutionDisplaySupplyValueOnReferenceNutrientValue * inclusionRate;
				}
			}

			// Stamps the unit system the display values were produced in.
			analysisValue.UnitSystemId = _unitSystem.Id;
			// Ratio and sum nutrients, and display values in a calculated-range overlay mode, keep
			// their persistence flags; for the rest the flag marks the side the base value is
			// stored on: product and absolute with a base on product, dry matter with a base on
			// dry matter, and neither when CalculatedValue is null.
			if (!nutrient.IsRatio && !nutrient.IsSum)  //no calc for ratio and sum values
			{
				// set IsActuallyPersistedInDatabase for unchanged values, don't set it for calculated ranges
				if (analysisValue.DisplayValueOnProduct.OverlayMode != AnalysisOverlayMode.CalculatedRange &&
					analysisValue.DisplayValueOnProduct.OverlayMode != AnalysisOverlayMode.OverlayCalculatedRange)
				{
					analysisValue.DisplayValueOnProduct.IsActuallyPersistedInDatabase =
					analysisValue.DisplayValueAbsolute.IsActuallyPersistedInDatabase =
						analysisValue.CalculatedValue != null && !BaseOnDryMatter;
				}
				if (analysisValue.DisplayValueOnDryMatter.OverlayMode != AnalysisOverlayMode.CalculatedRange &&
					analysisValue.DisplayValueOnDryMatter.OverlayMode != AnalysisOverlayMode.OverlayCalculatedRange)
				{
					analysisValue.DisplayValueOnDryMatter.IsActuallyPersistedInDatabase =
						analysisValue.CalculatedValue != null && BaseOnDryMatter;
				}
			}
			// ActualPersistedValue holds the unconverted derived values, free of unit conversion
			// and end-product scaling.
			analysisValue.DisplayValueOnProduct.ActualPersistedValue = analysisValue.ValueOnProduct;
			analysisValue.DisplayValueAbsolute.ActualPersistedValue = analysisValue.ValueAbsolute;
			analysisValue.DisplayValueOnDryMatter.ActualPersistedValue = analysisValue.ValueOnDryMatter;
			analysisValue.DisplayValueOnReferenceNutrient.ActualPersistedValue = analysisValue.ValueOnReferenceNutrient;
			analysisValue.DisplayValueOnVolume.ActualPersistedValue = analysisValue.ValueOnVolume;
		}

		/// <summary>
		/// Looks a nutrient up; an unknown id is reported through Ensure.That with a message
		/// pointing at a possibly deleted nutrient.
		/// </summary>
		private INutrient GetNutrient(int nutrientId)
		{
			if (!NutrientsById.TryGetValue(nutrientId, out INutrient nutrient))
				Ensure.That(false, $"Nutrient with id {nutrientId} encountered which is not in dictionary. Could it be deleted?");
			return nutrient;
		}

		/// <summary>
		/// Reads from the working analysis, which is the last overlay layer when the entity has
		/// one.
		/// </summary>
		public AnalysisValue AnalysisValue(int nutrientId)
		{
			return _analysis.GetByNutrientId(nutrientId);
		}

		public NutrientDisplayFormatter Formatter(int nutrientId)
		{
			return _unitSystem.GetFormatter(nutrientId);
		}

		public IUnit Unit(int nutrientId)
		{
			// Unit of the weight base in which the unit system formats this nutrient; an id
			// missing from _unitsById is reported through Ensure.That.
			int unitId = _unitSystem.GetFormatter(nutrientId).WeightBaseUnitId;
			if (!_unitsById.TryGetValue(unitId, out IUnit unit))
				Ensure.That(false, $"Unit with id {unitId} encountered which is not in dictionary. Could it be deleted?");
			return unit;
		}

		/// <summary>
		/// Convert display values into calclated values with the correct unit system
		/// </summary>
		/// <param name="analysisBase"></param>
		/// <param name="nutrientId"></param>
		/// <param name="editValue"></param>
		/// <param name="executeExpressions"></param>
		public AnalysisValue SetAnalysisValue(BestmixAnalysisBase analysisBase, int nutrientId, double? editValue, bool executeExpressions, List<int> calculatedNutrientsByExpressions = null)
		{
			// Three paths: a cleared value on an entity without overlay support writes nothing; an
			// entity with overlay layers gets the edit applied to the last layer by a temporary
			// calculator and copied back; otherwise the entity is edited directly. The returned
			// entry is null when nothing was written. When calculatedNutrientsByExpressions is
			// given, it is cleared and refilled with the ids the expressions recalculated.
			AnalysisValue result = null;
			IHasAnalysisOverlay overlayHasAnalysis = _hasAnalysis as IHasAnalysisOverlay;
			if (editValue == null && overlayHasAnalysis == null)
			{
				// A cleared dry matter or moisture still refreshes every display value, since
				// other values depend on them.
				if (nutrientId == _dryMatterNutrientId || nutrientId == _moistureNutrientId)
				{
					CalculateAnalysisDisplayValues();
				}

				return null;
			}

			// Overlay path: the edit goes to the last layer first and is then copied onto the
			// entity.
			if (overlayHasAnalysis?.OverlayAnalysisValues?.Any() == true)
			{
				// Clearing a value for which the entity has no CalculatedValue is a no-op.
				if (editValue == null && _hasAnalysis.Analysis.GetByNutrientId(nutrientId)?.CalculatedValue == null)
					return null;

				// True when dry matter or moisture is edited in the other analysis base than the
				// calculator's.
				bool changeAnalysisBaseWithDmMoisture = analysisBase != AnalysisBase &&
					(nutrientId == _dryMatterNutrientId || nutrientId == _moistureNutrientId);
				bool replaceEditValue = false;

				if (editValue == null && changeAnalysisBaseWithDmMoisture)
				{
					if (nutrientId == _dryMatterNutrientId || nutrientId == _moistureNutrientId)
					{
						// With at least two layers, a cleared dry matter or moisture takes the
						// on-product display value of the second-to-last layer instead; e.g. with
						// three layers Skip(1).First() picks the middle one. The entity's dry
						// matter and moisture are nulled after the copy-back.
						if (overlayHasAnalysis.OverlayAnalysisValues.Count() > 1)
						{
							editValue = overlayHasAnalysis.OverlayAnalysisValues.Skip(overlayHasAnalysis.OverlayAnalysisValues.Count() - (2))
								.First().Analysis.GetByNutrientId(nutrientId)?.DisplayValueOnProduct?.Value;

							// both, Dm and Moisture need to be set to null, because to the Dm change a matching moisture is attached instantly
							replaceEditValue = true;
						}
					}
				}

				// Calculator over the last layer with the same lookups; expressions are not run by
				// its SetAnalysisValue (false) but below, where sums and ratios can be included.
				AnalysisCalculator tempAnalysisCalculator = new AnalysisCalculator(overlayHasAnalysis.OverlayAnalysisValues.Last(),
					_unitConverterNutrient,
					NutrientsById,
					_unitsById,
					_dryMatterNutrientId,
					_moistureNutrientId,
					_baseUnitVolumeId,
					_lazyNutrientExpressionsCalculator,
					_perBaseForAnalysisUnit);

				result = tempAnalysisCalculator.SetAnalysisValue(analysisBase, nutrientId, editValue, false);

				HashSet<int> calculatedQuantitativeNutrients = null;
				if (executeExpressions)
				{
					// Expressions are evaluated against the overlay calculator, and their results
					// decide which nutrients are copied back.
					calculatedQuantitativeNutrients = CalculateExpressions(tempAnalysisCalculator, nutrientId, overlay: true, includeSumAndRatio: true); // sums and ratios need to be included here
					if (calculatedNutrientsByExpressions != null)
					{
						calculatedNutrientsByExpressions.Clear();
						calculatedNutrientsByExpressions.AddRange(calculatedQuantitativeNutrients);
					}
				}
				// Copies the edited nutrient, its dry matter/moisture partner and the expression
				// results from the last layer onto the entity.
				ApplyOverlayAnalysisOnEntityAnalysis(nutrientId, calculatedQuantitativeNutrients, analysisBase);

				if (replaceEditValue)
				{
					SetNull(_hasAnalysis, _dryMatterNutrientId);
					SetNull(_hasAnalysis, _moistureNutrientId);
				}
				// Runs after the nulling above, so the context's dry matter update sees the final
				// entity values.
				UpdateDryMatterWhenNeeded(nutrientId);
			}
			else
			{
				// Direct path: the side of the edit decides whether the typed value is stored on
				// dry matter or on product.
				if (analysisBase == BestmixAnalysisBase.OnDryMatter)
				{
					result = SetDisplayValueOnDryMatter(nutrientId, editValue);
				}
				else
				{
					result = SetDisplayValueOnProduct(nutrientId, editValue);
				}

				// Re-derives display values, switching base temporarily when dry matter or
				// moisture was edited in the other base.
				CalculateAnalysisDisplayValues(nutrientId, analysisBase);

				if (executeExpressions)
				{
					// Direct edits run expressions on this calculator without sums and ratios.
					HashSet<int> calculatedQuantitativeNutrients = CalculateExpressions(this, nutrientId, overlay: false, includeSumAndRatio: false);
					if (calculatedNutrientsByExpressions != null)
					{
						calculatedNutrientsByExpressions.Clear();
						calculatedNutrientsByExpressions.AddRange(calculatedQuantitativeNutrients);
					}
				}
			}

			// Entities that track an origin get the written entry stamped with a fixed origin name
			// from the origin enumeration.
			if (result != null && _hasAnalysis is IHasAnalysisOrigin)
				result.AnalysisOriginName = BestmixAnalysisOrigin.Bestmix.Name;

			return result;
		}

		/// <summary>
		/// Runs supply expressions on this calculator for the nutrient and, for dry matter or
		/// moisture, for its partner as well.
		/// </summary>
		public HashSet<int> CalculateSupplyExpressions(int nutrientId, bool overlay = false, bool includeSumAndRatio = false)
		{
			return CalculateSupplyExpressions(this, nutrientId, overlay, includeSumAndRatio);
		}

		#region calculate Expressions
		private HashSet<int> CalculateExpressions(IAnalysisCalculator analysisCalculator, int nutrientId, bool overlay, bool includeSumAndRatio)
		{
			HashSet<int> result = new HashSet<int>();

			// Dry matter and moisture are recalculated as a pair, since changing one changes the
			// other; the results of each run are merged into one set of recalculated nutrient ids.
			List<int> nutrientsToReCalculateAsSet = new List<int> { nutrientId };
			if (nutrientId == _dryMatterNutrientId)
			{
				nutrientsToReCalculateAsSet.Add(_moistureNutrientId);
			}
			else if (nutrientId == _moistureNutrientId)
			{
				nutrientsToReCalculateAsSet.Add(_dryMatterNutrientId);
			}
			foreach (int setId in nutrientsToReCalculateAsSet)
			{
				// NutrientsById is indexed directly, so both ids of the pair must be known.
				result.AddRange(_lazyNutrientExpressionsCalculator.Value.CalculateExpressions(analysisCalculator, NutrientsById[setId], overlay, includeSumAndRatio));
			}

			return result;
		}

		private HashSet<int> CalculateSupplyExpressions(IAnalysisCalculator analysisCalculator, int nutrientId, bool overlay, bool includeSumAndRatio)
		{
			HashSet<int> result = new HashSet<int>();

			// Same pairing as CalculateExpressions, for supply expressions.
			List<int> nutrientsToReCalculateAsSet = new List<int> { nutrientId };
			if (nutrientId == _dryMatterNutrientId)
			{
				nutrientsToReCalculateAsSet.Add(_moistureNutrientId);
			}
			else if (nutrientId == _moistureNutrientId)
			{
				nutrientsToReCalculateAsSet.Add(_dryMatterNutrientId);
			}
			foreach (int setId in nutrientsToReCalculateAsSet)
			{
				result.AddRange(_lazyNutrientExpressionsCalculator.Value.CalculateSupplyExpressions(analysisCalculator, NutrientsById[setId], overlay, includeSumAndRatio));
			}

			return result;
		}

		#endregion calculate Expressions

		private void SetNull(IHasAnalysis hasAnalysis, int nutrientId)
		{
			// Nulls base, derived and display values of one entry, leaving flags and overlay
			// modes; the display containers must exist, and a missing entry is skipped.
			AnalysisValue analysisValue = hasAnalysis.Analysis.GetByNutrientId(nutrientId);
			if (analysisValue != null)
			{
				analysisValue.ValueOnProduct =
				analysisValue.ValueOnDryMatter =
				analysisValue.ValueOnReferenceNutrient =
				analysisValue.ValueOnVolume =
				analysisValue.CalculatedValue =
				analysisValue.DisplayValueOnProduct.Value =
				analysisValue.DisplayValueAbsolute.Value =
				analysisValue.DisplayValueOnDryMatter.Value =
				analysisValue.DisplayValueOnReferenceNutrient.Value =
				analysisValue.DisplayValueOnVolume.Value = null;
			}
		}

		/// <summary>
		/// Add all missing system Nutrient values from the dictionary
		/// </summary>
		public void AddMissingSystemNutrientValues(string bestmixAnalysisOriginName = null)
		{
			// Creates missing dry matter and moisture entries with the given origin, then fills a
			// missing base value from the other so both add up to 1: dry matter 0.88 gives
			// moisture 1 − 0.88, about 0.12 in double arithmetic. Values already present on both
			// entries are kept as they are.
			AnalysisValue analysisValueDryMatter = _hasAnalysis.Analysis.GetByNutrientId(_dryMatterNutrientId);
			AnalysisValue analysisValueMoisture = _hasAnalysis.Analysis.GetByNutrientId(_moistureNutrientId);
			if (analysisValueDryMatter == null)
			{
				analysisValueDryMatter = new AnalysisValue { NutrientId = _dryMatterNutrientId, AnalysisOriginName = bestmixAnalysisOriginName };
				_hasAnalysis.Analysis.Add(analysisValueDryMatter);
			}
			if (analysisValueMoisture == null)
			{
				analysisValueMoisture = new AnalysisValue { NutrientId = _moistureNutrientId, AnalysisOriginName = bestmixAnalysisOriginName };
				_hasAnalysis.Analysis.Add(analysisValueMoisture);
			}
			if (analysisValueDryMatter.CalculatedValue != null && analysisValueMoisture.CalculatedValue != null)
				return; //nothing to do, both values are set.
			else if (analysisValueDryMatter.CalculatedValue != null)
				analysisValueMoisture.CalculatedValue = 1 - analysisValueDryMatter.CalculatedValue;
			else if (analysisValueMoisture.CalculatedValue != null)
				analysisValueDryMatter.CalculatedValue = 1 - analysisValueMoisture.CalculatedValue;
			else
			{	// none of the values is set, set both
				// With neither value set, dry matter becomes 1 and moisture 0.
				analysisValueDryMatter.CalculatedValue = 1;
				analysisValueMoisture.CalculatedValue = 0;
			}
		}
		#endregion

		public void ResetOverlayAnalysisValues()
		{
			// Entities without overlay support are left unchanged.
			if (_hasAnalysis is not IHasAnalysisOverlay hasAnalysisOverlay)
				return;

			// With overlay layers, the reset is passed to a calculator over the last layer, and
			// the layer's values are then copied onto the entity entries that still have a
			// CalculatedValue; nutrientId 0 means no single nutrient is forced into the copy.
			if (hasAnalysisOverlay.OverlayAnalysisValues?.Any() == true)
			{
				AnalysisCalculator tempAnalysisCalculator = new AnalysisCalculator(hasAnalysisOverlay.OverlayAnalysisValues.Last(),
					_unitConverterNutrient,
					NutrientsById,
					_unitsById,
					_dryMatterNutrientId,
					_moistureNutrientId,
					_baseUnitVolumeId,
					_lazyNutrientExpressionsCalculator,
					_perBaseForAnalysisUnit);

				tempAnalysisCalculator.ResetOverlayAnalysisValues();
				ApplyOverlayAnalysisOnEntityAnalysis(0, null, AnalysisBase);
				// The context then updates its dry matter from the copied values.
				UpdateDryMatter();
			}
			else
			{
				// Without layers, every base value is cleared, flags and overlay modes are reset,
				// the origin is set where the entity tracks one, and display values are
				// recomputed.
				string analysisOriginName = hasAnalysisOverlay is IHasAnalysisOrigin ? BestmixAnalysisOrigin.Bestmix.Name : null;
				hasAnalysisOverlay.Analysis.ForEach(x =>
				{
					x.CalculatedValue = null;
					ClearValue(x);
					x.AnalysisOriginName = analysisOriginName;
				});
				CalculateAnalysisDisplayValues();
			}
		}

		#region private methods
		/// <summary>
		/// Makes a display container match newAnalysisDisplayValue and returns the container to
		/// assign back. A missing target is created as a copy of the source's fields; a present
		/// target with a null source is blanked in place (values and origin cleared, flags off, no
		/// overlay mode); two present containers are merged by the target's own OverwriteFrom; two
		/// nulls stay null. Existing containers are updated in place, so other holders of the same
		/// instance see the change.
		/// </summary>
		AnalysisDisplayValue OverwriteFrom(AnalysisDisplayValue analysisDisplayValue, AnalysisDisplayValue newAnalysisDisplayValue)
		{
			if (analysisDisplayValue == null && newAnalysisDisplayValue != null)
				analysisDisplayValue = new AnalysisDisplayValue
				{
					ActualPersistedValue = newAnalysisDisplayValue?.ActualPersistedValue,
					Value = newAnalysisDisplayValue?.Value,
					AnalysisOriginName = newAnalysisDisplayValue?.AnalysisOriginName,
					IsActuallyPersistedInDatabase = newAnalysisDisplayValue?.IsActuallyPersistedInDatabase ?? false,
					IsReadonly = newAnalysisDisplayValue?.IsReadonly ?? false,
					IsOnDryMatterValue = newAnalysisDisplayValue?.IsOnDryMatterValue ?? false,
					OverlayMode = newAnalysisDisplayValue?.OverlayMode ?? AnalysisOverlayMode.NoMode
				};
			else if (analysisDisplayValue != null && newAnalysisDisplayValue == null)
			{
				analysisDisplayValue.ActualPersistedValue = analysisDisplayValue.Value = default;
				analysisDisplayValue.AnalysisOriginName = default;
				analysisDisplayValue.IsActuallyPersistedInDatabase = false;
				analysisDisplayValue.IsReadonly = false;
				analysisDisplayValue.IsOnDryMatterValue = false;
				analysisDisplayValue.OverlayMode = AnalysisOverlayMode.NoMode;
			}
			else if (analysisDisplayValue != null && newAnalysisDisplayValue != null)
				analysisDisplayValue.OverwriteFrom(newAnalysisDisplayValue);
			return analysisDisplayValue;
		}

		/// <summary>
		/// Convert AnalysisValue to DisplayValue depending on the unit setup
		/// </summary>
		/// <param name="nutrientId"></param>
		/// <param name="value"></param>
		/// <returns></returns>
		private AnalysisValue SetValueOnProduct(int nutrientId, double? value)
		{
			// Stores an edit given on product; GetAnalysisValue adds the entry when it is missing.
			AnalysisValue result = GetAnalysisValue(nutrientId);
			INutrient nutrient = GetNutrient(nutrientId);

			// The typed value goes back to base units first.
			result.ValueOnProduct = ConvertDisplayValueWeightBaseToValue(value, nutrientId);

			// CalculatedValue takes the on-product value unless the base is on dry matter and the
			// nutrient recalculates with dry matter; then it is divided by the inherited dry
			// matter, e.g. 0.176 with dry matter 0.88 gives 0.2.
			result.CalculatedValue = !BaseOnDryMatter || !RecalculateDryMatter(nutrient)
				? result.ValueOnProduct
				: ConvertPrdToDm(result.ValueOnProduct, _dryMatterInherited);

			// Only the dry matter value is derived here; the absolute, on-reference and on-volume
			// values follow in the later display recalculation.
			ConvertBaseValueToValueOnDryMatter(result, nutrient);

			// A changed dry matter or moisture entry updates its partner to the complement.
			CheckDryMatterOrMoistureValueChanged(result);

			return result;
		}

		/// <summary>
		/// Convert AnalysisValue to DisplayValue depending on the unit setup
		/// </summary>
		/// <param name="nutrientId"></param>
		/// <param name="value"></param>
		/// <returns></returns>
		private AnalysisValue SetDisplayValueOnProduct(int nutrientId, double? value)
		{
			// The typed value is kept as display value instead of re-converting the base value;
			// clearing also resets the persistence flags and overlay modes.
			AnalysisValue result = SetValueOnProduct(nutrientId, value);

			result.DisplayValueOnProduct.Value = value;
			if (value == null)
				ClearValue(result);
			return result;
		}

		/// <summary>
		/// Convert AnalysisValue to DisplayValue depending on the unit setup
		/// </summary>
		/// <param name="nutrientId"></param>
		/// <param name="value"></param>
		private AnalysisValue SetValueOnDryMatter(int nutrientId, double? value)
		{
			// Mirror of SetValueOnProduct for edits on dry matter: with a base on product, a
			// recalculating nutrient is multiplied by the inherited dry matter, e.g. 0.2 with dry
			// matter 0.88 gives 0.176.
			AnalysisValue result = GetAnalysisValue(nutrientId);
			INutrient nutrient = GetNutrient(nutrientId);

			result.ValueOnDryMatter = ConvertDisplayValueWeightBaseToValue(value, nutrientId);

			result.CalculatedValue = BaseOnDryMatter || !RecalculateDryMatter(nutrient) ? result.ValueOnDryMatter : ConvertDmToPrd(result.ValueOnDryMatter, _dryMatterInherited);
			// The absolute, on-product, on-reference and on-volume values are derived right away
			// from the new CalculatedValue.
			ConvertBaseValueToValueAbsoluteOnProductOnReferenceNutrientVolume(result, nutrient);

			CheckDryMatterOrMoistureValueChanged(result);
			return result;
		}

		public AnalysisValue GetAnalysisValue(int nutrientId)
		{
			return GetAnalysisValue(nutrientId, checkDryMatterMoisure: true);
		}

		/// <summary>
		/// Returns the entity entry for a nutrient, adding a new one stamped with the unit system
		/// when missing. For dry matter or moisture it also makes sure the partner entry exists;
		/// the partner call passes false, so it does not recurse further.
		/// </summary>
		private AnalysisValue GetAnalysisValue(int nutrientId, bool checkDryMatterMoisure)
		{
			AnalysisValue result = _hasAnalysis.Analysis.GetByNutrientId(nutrientId);
			if (result == null)
			{
				result = new AnalysisValue { NutrientId = nutrientId, UnitSystemId = _unitSystem.Id };
				_hasAnalysis.Analysis.Add(result);
			}
			if (checkDryMatterMoisure)
			{
				if (nutrientId == _dryMatterNutrientId || nutrientId == _moistureNutrientId)
				{
					//setze den, den ich holen möchte
					int setId = nutrientId == _dryMatterNutrientId ? _moistureNutrientId : _dryMatterNutrientId;
					GetAnalysisValue(setId, checkDryMatterMoisure: false);
					//neues Dm und Moisture

					if (_dryMatter == null)
						_dryMatter = _hasAnalysis.Analysis.GetByNutrientId(_dryMatterNutrientId);
					if (_moisture == null)
						_moisture = _hasAnalysis.Analysis.GetByNutrientId(_moistureNutrientId);

					// Reference comparison: only when the entity's own analysis is the working one
					// do the inherited entries follow; with an overlay they stay those of the last
					// layer.
					if (_analysis == _hasAnalysis.Analysis)
					{
						_dryMatterInherited = _dryMatter;
						_moistureInherited = _moisture;
					}
				}
			}
			return result;
		}

		/// <summary>
		/// Convert AnalysisValue to DisplayValue depending on the unit setup
		/// </summary>
		/// <param name="nutrientId"></param>
		/// <param name="value"></param>
		/// <returns></returns>
		private AnalysisValue SetDisplayValueOnDryMatter(int nutrientId, double? value)
		{
			// Same as SetDisplayValueOnProduct for the dry matter side.
			AnalysisValue result = SetValueOnDryMatter(nutrientId, value);

			result.DisplayValueOnDryMatter.Value = value;
			if (value == null)
				ClearValue(result);
			return result;
		}

		/// <summary>
		/// Resets the persistence flag and overlay mode of the five main display containers,
		/// leaving their values; all five must exist.
		/// </summary>
		private void ClearValue(AnalysisValue analysisvalue)
		{
			analysisvalue.DisplayValueOnProduct.IsActuallyPersistedInDatabase = false;
			analysisvalue.DisplayValueOnProduct.OverlayMode = AnalysisOverlayMode.NoMode;

			analysisvalue.DisplayValueAbsolute.IsActuallyPersistedInDatabase = false;
			analysisvalue.DisplayValueAbsolute.OverlayMode = AnalysisOverlayMode.NoMode;

			analysisvalue.DisplayValueOnDryMatter.IsActuallyPersistedInDatabase = false;
			analysisvalue.DisplayValueOnDryMatter.OverlayMode = AnalysisOverlayMode.NoMode;

			analysisvalue.DisplayValueOnReferenceNutrient.IsActuallyPersistedInDatabase = false;
			analysisvalue.DisplayValueOnReferenceNutrient.OverlayMode = AnalysisOverlayMode.NoMode;

			analysisvalue.DisplayValueOnVolume.IsActuallyPersistedInDatabase = false;
			analysisvalue.DisplayValueOnVolume.OverlayMode = AnalysisOverlayMode.NoMode;
		}

		/// <summary>
		/// Compares by reference with the entity's own dry matter and moisture entries; other
		/// entries are ignored.
		/// </summary>
		private void CheckDryMatterOrMoistureValueChanged(AnalysisValue changedAnalysisValue)
		{
			if (changedAnalysisValue == _dryMatter)
			{
				// The partner's CalculatedValue becomes 1 minus the inherited value, e.g. dry
				// matter 0.9 sets moisture to about 0.1, or null when that value is null; the
				// partner's display values are then recomputed.
				_moisture.CalculatedValue = 1 - _dryMatterInherited?.CalculatedValue;
				ConvertBaseValueToDisplayValues(_moisture);
			}
			else if (changedAnalysisValue == _moisture)
			{
				_dryMatter.CalculatedValue = 1 - _moistureInherited?.CalculatedValue;
				ConvertBaseValueToDisplayValues(_dryMatter);
			}
		}

		/// <summary>
		/// Sets the analysis base and, unless it is null, rewrites every entity entry's
		/// CalculatedValue from its stored ValueOnDryMatter or ValueOnProduct. Those derived values
		/// must be current, because the base switch in the private CalculateAnalysisDisplayValues
		/// re-derives values this way.
		/// </summary>
		public void SetBaseAnalysisForAnalysisBase(BestmixAnalysisBase analysisBase)
		{
			AnalysisBase = analysisBase;
			if (analysisBase == null) //Do not change for a becomng or being deleted object
				return;
			if (AnalysisBase == BestmixAnalysisBase.OnDryMatter)
			{
				_hasAnalysis.Analysis.ForEach(x =>
				{
					x.CalculatedValue = x.ValueOnDryMatter;
				});
			}
			else
			{
				_hasAnalysis.Analysis.ForEach(x =>
				{
					x.CalculatedValue = x.ValueOnProduct;
				});
			}
		}

		/// <summary>
		/// nutrient factor should be of the same unit as CalculatedValue
		/// calculatedValue = (nutrient / nutrient + dry_matter) * dry matter
		/// </summary>
		private static double? ConvertPrdToDm(double? onPrd, AnalysisValue dryMatterValue)
		{
			// Divides by the dry matter's CalculatedValue; a null entry or value gives null, and a
			// dry matter of 0 gives an infinite or NaN result under double division rather than an
			// exception.
			return onPrd / dryMatterValue?.CalculatedValue;
		}

		private static double? ConvertPrdToRef(double? onPrd, double? referenceNutrientBase, AnalysisValue referenceNutrientValue)
		{
			// Scales the on-product value to the reference base as onPrd / reference on product ×
			// base, e.g. 0.02 / 0.5 × 1 = 0.04; any null operand gives null.
			return onPrd / referenceNutrientValue?.ValueOnProduct * referenceNutrientBase;
		}

		private static double? ConvertPrdToVolume(double? onPrd, double? density, double? baseUnitVolume)
		{
			// Any null operand gives null.
			return onPrd * density / baseUnitVolume;
		}

		/// <summary>
		/// nutrient factor should be of the same unit as CalculatedValue
		/// calculatedValue = (nutrient / nutrient + dry_matter) * dry matter
		/// </summary>
		private static double? ConvertDmToPrd(double? onDm, AnalysisValue dryMatterValue)
		{
			// Multiplies by the dry matter's CalculatedValue, e.g. 0.2 × 0.88 = 0.176; a null
			// entry gives null.
			return onDm * dryMatterValue?.CalculatedValue;
		}
		#endregion

		#region public methods

		public void UpdateDryMatter()
		{
			// Hands the dry matter update to the context together with its dry matter nutrient id.
			_context.UpdateDryMatter(_context.DryMatterNutrientId);
		}

		/// <summary>
		/// in case a new DM value is entered, update all analyis values with the DM
		/// </summary>
		/// <param name="nutrientId"></param>
		private void UpdateDryMatterWhenNeeded(int nutrientId)
		{
			if (nutrientId == _dryMatterNutrientId || nutrientId == _moistureNutrientId)
				UpdateDryMatter();
		}

		/// <summary>
		/// Copies values from the last overlay layer onto the entity's analysis. Copied are entity
		/// entries that already have a CalculatedValue plus a forced set: the edited nutrient, its
		/// dry matter/moisture partner, the expression results and, when dry matter or moisture was
		/// edited in the other base, every overlay nutrient with a value that recalculates with dry
		/// matter. Forced nutrients missing on the entity are added.
		/// </summary>
		private void ApplyOverlayAnalysisOnEntityAnalysis(int nutrientId, HashSet<int> calculatedQuantitativeNutrients, BestmixAnalysisBase analysisBase)
		{
			BestmixAnalysisBase analysisBaseEntity = AnalysisBase;
			AnalysisValueCollection entityAnalysis = _hasAnalysis.Analysis;
			// The entity must support overlays and have at least one layer; Last() throws on an
			// empty sequence.
			AnalysisValueCollection overlayAnalysis = ((_hasAnalysis as IHasAnalysisOverlay).OverlayAnalysisValues.Last() as IHasAnalysis).Analysis;

			HashSet<int> nutrientsHash = new HashSet<int>();
			// nutrientId 0 forces no nutrient, which ResetOverlayAnalysisValues relies on.
			if (nutrientId != 0)
			{
				if (nutrientId == _dryMatterNutrientId)
				{
					nutrientsHash.Add(_moistureNutrientId);
				}
				else if (nutrientId == _moistureNutrientId)
				{
					nutrientsHash.Add(_dryMatterNutrientId);
				}
				if (analysisBase != analysisBaseEntity && nutrientsHash.Any())
				{
					// After a base change of dry matter or moisture, every value that depends on
					// dry matter has moved, so all of them are forced into the copy.
					nutrientsHash.AddRange(overlayAnalysis.Where(x => x.CalculatedValue != null && RecalculateDryMatter(GetNutrient(x.NutrientId))).Select(x => x.NutrientId));
				}
				nutrientsHash.Add(nutrientId);
			}
			if (calculatedQuantitativeNutrients != null) nutrientsHash.AddRange(calculatedQuantitativeNutrients);
			// ToDictionary needs the selected entity entries to have distinct nutrient ids.
			Dictionary<int, AnalysisValue> analyisEntityDict = entityAnalysis.Where(x => x.CalculatedValue != null || nutrientsHash.Contains(x.NutrientId)).ToDictionary(x => x.NutrientId);

			foreach (AnalysisValue overlayAnalysisValue in overlayAnalysis)
			{
				analyisEntityDict.TryGetValue(overlayAnalysisValue.NutrientId, out AnalysisValue entityAnalysisValue);
				//if entityvalue is null, it will be created here
				if (entityAnalysisValue != null || nutrientsHash.Contains(overlayAnalysisValue.NutrientId))
				{
					if (entityAnalysisValue == null)
					{
						// New entries are also added to the lookup so later layer entries with the
						// same nutrient reuse them.
						entityAnalysisValue = new AnalysisValue { NutrientId = overlayAnalysisValue.NutrientId };
						entityAnalysis.Add(entityAnalysisValue);
						analyisEntityDict.Add(overlayAnalysisValue.NutrientId, entityAnalysisValue);
					}

					// Display containers are assigned by reference, so entity and layer share the
					// same instances afterwards; the absolute, on-reference and on-volume derived
					// values are not copied here.
					entityAnalysisValue.ValueOnProduct = overlayAnalysisValue.ValueOnProduct;
					entityAnalysisValue.ValueOnDryMatter = overlayAnalysisValue.ValueOnDryMatter;
					entityAnalysisValue.CalculatedValue = overlayAnalysisValue.CalculatedValue;
					entityAnalysisValue.DisplayValueOnProduct = overlayAnalysisValue.DisplayValueOnProduct;
					entityAnalysisValue.DisplayValueAbsolute = overlayAnalysisValue.DisplayValueAbsolute;
					entityAnalysisValue.DisplayValueOnDryMatter = overlayAnalysisValue.DisplayValueOnDryMatter;
					entityAnalysisValue.DisplayValueOnReferenceNutrient = overlayAnalysisValue.DisplayValueOnReferenceNutrient;
					entityAnalysisValue.DisplayValueOnVolume = overlayAnalysisValue.DisplayValueOnVolume;
					entityAnalysisValue.AnalysisOriginName = overlayAnalysisValue.AnalysisOriginName;
				}
			}
		}

		#endregion

		#region set and reset reference analysis
		/// <summary>
		/// Snapshots the current state as reference: display containers are copied into the
		/// reference containers via OverwriteFrom, reference values come from the snapshot's
		/// ActualPersistedValue, and supply values are copied as they are.
		/// </summary>
		protected void SetAnalysisReferenceValues(AnalysisValueCollection analysis)
		{
			foreach (AnalysisValue analysisValue in analysis)
			{
				analysisValue.ReferenceDisplayValueOnProduct = OverwriteFrom(analysisValue.ReferenceDisplayValueOnProduct, analysisValue.DisplayValueOnProduct);
				analysisValue.ReferenceDisplayValueAbsolute = OverwriteFrom(analysisValue.ReferenceDisplayValueAbsolute, analysisValue.DisplayValueAbsolute);
				analysisValue.ReferenceDisplayValueOnDryMatter = OverwriteFrom(analysisValue.ReferenceDisplayValueOnDryMatter, analysisValue.DisplayValueOnDryMatter);
				analysisValue.ReferenceDisplayValueOnReferenceNutrient = OverwriteFrom(analysisValue.ReferenceDisplayValueOnReferenceNutrient, analysisValue.DisplayValueOnReferenceNutrient);
				analysisValue.ReferenceDisplayValueOnVolume = OverwriteFrom(analysisValue.ReferenceDisplayValueOnVolume, analysisValue.DisplayValueOnVolume);
				analysisValue.ReferenceDisplayValueInConcentrate = OverwriteFrom(analysisValue.ReferenceDisplayValueInConcentrate, analysisValue.DisplayValueInConcentrate);

				analysisValue.ReferenceDisplaySupplyValueOnProduct = OverwriteFrom(analysisValue.ReferenceDisplaySupplyValueOnProduct, analysisValue.DisplaySupplyValueOnProduct);
				analysisValue.ReferenceDisplaySupplyValueAbsolute = OverwriteFrom(analysisValue.ReferenceDisplaySupplyValueAbsolute, analysisValue.DisplaySupplyValueAbsolute);
				analysisValue.ReferenceDisplaySupplyValueOnDryMatter = OverwriteFrom(analysisValue.ReferenceDisplaySupplyValueOnDryMatter, analysisValue.DisplaySupplyValueOnDryMatter);
				analysisValue.ReferenceDisplaySupplyValueOnReferenceNutrient = OverwriteFrom(analysisValue.ReferenceDisplaySupplyValueOnReferenceNutrient, analysisValue.DisplaySupplyValueOnReferenceNutrient);
				analysisValue.ReferenceDisplaySupplyValueOnVolume = OverwriteFrom(analysisValue.ReferenceDisplaySupplyValueOnVolume, analysisValue.DisplaySupplyValueOnVolume);
				analysisValue.ReferenceDisplaySupplyValueInConcentrate = OverwriteFrom(analysisValue.ReferenceDisplaySupplyValueInConcentrate, analysisValue.DisplaySupplyValueInConcentrate);

				// ActualPersistedValue holds the unconverted values set by CalculateDisplayValue,
				// so the reference values carry no unit conversion or end-product scaling.
				analysisValue.ReferenceValueOnProduct = analysisValue.ReferenceDisplayValueOnProduct.ActualPersistedValue;
				analysisValue.ReferenceValueAbsolute = analysisValue.ReferenceDisplayValueAbsolute.ActualPersistedValue;
				analysisValue.ReferenceValueOnDryMatter = analysisValue.ReferenceDisplayValueOnDryMatter.ActualPersistedValue;
				analysisValue.ReferenceValueOnReferenceNutrient = analysisValue.ReferenceDisplayValueOnReferenceNutrient.ActualPersistedValue;
				analysisValue.ReferenceValueOnVolume = analysisValue.ReferenceDisplayValueOnVolume.ActualPersistedValue;
				analysisValue.ReferenceValueInConcentrate = analysisValue.ReferenceDisplayValueInConcentrate.ActualPersistedValue;

				analysisValue.ReferenceSupplyValueOnProduct = analysisValue.SupplyValueOnProduct;
				analysisValue.ReferenceSupplyValueAbsolute = analysisValue.SupplyValueAbsolute;
				analysisValue.ReferenceSupplyValueOnDryMatter = analysisValue.SupplyValueOnDryMatter;
				analysisValue.ReferenceSupplyValueOnReferenceNutrient = analysisValue.SupplyValueOnReferenceNutrient;
				analysisValue.ReferenceSupplyValueOnVolume = analysisValue.SupplyValueOnVolume;
				analysisValue.ReferenceSupplyValueInConcentrate = analysisValue.SupplyValueInConcentrate;
			}
		}

		public void SetAnalysisReferenceValues()
		{
			SetAnalysisReferenceValues(_hasAnalysis.Analysis);
		}

		/// <summary>
		/// The two-collection overloads apply the same step to a basis and a concentrate analysis
		/// in turn.
		/// </summary>
		public void SetAnalysisReferenceValues(AnalysisValueCollection entityBasisAnalysis, AnalysisValueCollection entityConcentrateAnalysis)
		{
			SetAnalysisReferenceValues(entityBasisAnalysis);
			SetAnalysisReferenceValues(entityConcentrateAnalysis);
		}

		/// <summary>
		/// Restores only the supply values and their display containers from the reference
		/// snapshot; the main values and display values are not restored.
		/// </summary>
		protected void RestoreAnalysisReferenceValues(AnalysisValueCollection analysis)
		{
			foreach (AnalysisValue analysisValue in analysis)
			{
				analysisValue.DisplaySupplyValueOnProduct = OverwriteFrom(analysisValue.DisplaySupplyValueOnProduct, analysisValue.ReferenceDisplaySupplyValueOnProduct);
				analysisValue.DisplaySupplyValueAbsolute = OverwriteFrom(analysisValue.DisplaySupplyValueAbsolute, analysisValue.ReferenceDisplaySupplyValueAbsolute);
				analysisValue.DisplaySupplyValueOnDryMatter = OverwriteFrom(analysisValue.DisplaySupplyValueOnDryMatter, analysisValue.ReferenceDisplaySupplyValueOnDryMatter);
				analysisValue.DisplaySupplyValueOnReferenceNutrient = OverwriteFrom(analysisValue.DisplaySupplyValueOnReferenceNutrient, analysisValue.ReferenceDisplaySupplyValueOnReferenceNutrient);
				analysisValue.DisplaySupplyValueOnVolume = OverwriteFrom(analysisValue.DisplaySupplyValueOnVolume, analysisValue.ReferenceDisplaySupplyValueOnVolume);
				analysisValue.DisplaySupplyValueInConcentrate = OverwriteFrom(analysisValue.DisplaySupplyValueInConcentrate, analysisValue.ReferenceDisplaySupplyValueInConcentrate);

				analysisValue.SupplyValueOnProduct = analysisValue.ReferenceSupplyValueOnProduct;
				analysisValue.SupplyValueAbsolute = analysisValue.ReferenceSupplyValueAbsolute;
				analysisValue.SupplyValueOnDryMatter = analysisValue.ReferenceSupplyValueOnDryMatter;
				analysisValue.SupplyValueOnReferenceNutrient = analysisValue.ReferenceSupplyValueOnReferenceNutrient;
				analysisValue.SupplyValueOnVolume = analysisValue.ReferenceSupplyValueOnVolume;
				analysisValue.SupplyValueInConcentrate = analysisValue.ReferenceSupplyValueInConcentrate;
			}
		}

		public void RestoreAnalysisReferenceValues()
		{
			RestoreAnalysisReferenceValues(_hasAnalysis.Analysis);
		}

		public void RestoreAnalysisReferenceValues(AnalysisValueCollection entityBasisAnalysis, AnalysisValueCollection entityConcentrateAnalysis)
		{
			RestoreAnalysisReferenceValues(entityBasisAnalysis);
			RestoreAnalysisReferenceValues(entityConcentrateAnalysis);
		}

		/// <summary>
		/// Blanks the reference display containers, creating them where missing, and nulls every
		/// reference and reference supply value; only the main on-dry-matter container is flagged
		/// as a dry matter value.
		/// </summary>
		protected void ResetAnalysisReferenceValues(AnalysisValueCollection analysis)
		{
			foreach (AnalysisValue analysisValue in analysis)
			{
				analysisValue.ReferenceDisplayValueOnReferenceNutrient = OverwriteFrom(analysisValue.ReferenceDisplayValueOnReferenceNutrient, new AnalysisDisplayValue { IsOnDryMatterValue = false });
				analysisValue.ReferenceDisplayValueOnVolume = OverwriteFrom(analysisValue.ReferenceDisplayValueOnVolume, new AnalysisDisplayValue { IsOnDryMatterValue = false });
				analysisValue.ReferenceDisplayValueOnDryMatter = OverwriteFrom(analysisValue.ReferenceDisplayValueOnDryMatter, new AnalysisDisplayValue { IsOnDryMatterValue = true });
				analysisValue.ReferenceDisplayValueOnProduct = OverwriteFrom(analysisValue.ReferenceDisplayValueOnProduct, new AnalysisDisplayValue { IsOnDryMatterValue = false });
				analysisValue.ReferenceDisplayValueAbsolute = OverwriteFrom(analysisValue.ReferenceDisplayValueAbsolute, new AnalysisDisplayValue { IsOnDryMatterValue = false });
				analysisValue.ReferenceDisplayValueInConcentrate = OverwriteFrom(analysisValue.ReferenceDisplayValueInConcentrate, new AnalysisDisplayValue { IsOnDryMatterValue = false });

				analysisValue.ReferenceValueOnProduct = null;
				analysisValue.ReferenceValueAbsolute = null;
				analysisValue.ReferenceValueOnDryMatter = null;
				analysisValue.ReferenceValueOnReferenceNutrient = null;
				analysisValue.ReferenceValueOnVolume = null;
				analysisValue.ReferenceValueInConcentrate = null;

				analysisValue.ReferenceDisplaySupplyValueOnProduct = OverwriteFrom(analysisValue.ReferenceDisplaySupplyValueOnProduct, new AnalysisDisplayValue { IsOnDryMatterValue = false });
				analysisValue.ReferenceDisplaySupplyValueAbsolute = OverwriteFrom(analysisValue.ReferenceDisplaySupplyValueAbsolute, new AnalysisDisplayValue { IsOnDryMatterValue = false });
				analysisValue.ReferenceDisplaySupplyValueOnDryMatter = OverwriteFrom(analysisValue.ReferenceDisplaySupplyValueOnDryMatter, new AnalysisDisplayValue { IsOnDryMatterValue = false });
				analysisValue.ReferenceDisplaySupplyValueOnReferenceNutrient = OverwriteFrom(analysisValue.ReferenceDisplaySupplyValueOnReferenceNutrient, new AnalysisDisplayValue { IsOnDryMatterValue = false });
				analysisValue.ReferenceDisplaySupplyValueOnVolume = OverwriteFrom(analysisValue.ReferenceDisplaySupplyValueOnVolume, new AnalysisDisplayValue { IsOnDryMatterValue = false });
				analysisValue.ReferenceDisplaySupplyValueInConcentrate = OverwriteFrom(analysisValue.ReferenceDisplaySupplyValueInConcentrate, new AnalysisDisplayValue { IsOnDryMatterValue = false });

				analysisValue.ReferenceSupplyValueOnProduct = null;
				analysisValue.ReferenceSupplyValueAbsolute = null;
				analysisValue.ReferenceSupplyValueOnDryMatter = null;
				analysisValue.ReferenceSupplyValueOnReferenceNutrient = null;
				analysisValue.ReferenceSupplyValueOnVolume = null;
				analysisValue.ReferenceSupplyValueInConcentrate = null;
			}
		}

		public void ResetAnalysisReferenceValues()
		{
			ResetAnalysisReferenceValues(_hasAnalysis.Analysis);
		}

		public void ResetAnalysisReferenceValues(AnalysisValueCollection entityBasisAnalysis, AnalysisValueCollection entityConcentrateAnalysis)
		{
			ResetAnalysisReferenceValues(entityBasisAnalysis);
			ResetAnalysisReferenceValues(entityConcentrateAnalysis);
		}

		/// <summary>
		/// Recomputes reference display values from the stored reference values of the entity's
		/// analysis.
		/// </summary>
		public void CalculateReferenceDisplayValues()
		{
			CalculateReferenceDisplayValues(_hasAnalysis.Analysis);
		}

		public void CalculateReferenceDisplayValues(AnalysisValueCollection entityBasisAnalysis, AnalysisValueCollection entityConcentrateAnalysis)
		{
			CalculateReferenceDisplayValues(entityBasisAnalysis);
			CalculateReferenceDisplayValues(entityConcentrateAnalysis);
		}

		protected void CalculateReferenceDisplayValues(AnalysisValueCollection analysis)
		{
			foreach (AnalysisValue analysisValue in analysis)
			{
				INutrient nutrient = GetNutrient(analysisValue.NutrientId);

				CalculateReferenceDisplayValue(analysisValue, nutrient);
			}
		}

		/// <summary>
		/// Blanks the reference display containers (existing instances are overwritten in place)
		/// and fills them from the reference values, following CalculateDisplayValue: absolute from
		/// ReferenceValueAbsolute only with an analysis base value, otherwise from
		/// ReferenceValueOnProduct. The in-concentrate value is converted here as well.
		/// </summary>
		private void CalculateReferenceDisplayValue(AnalysisValue analysisValue, INutrient nutrient)
		{
			analysisValue.ReferenceDisplayValueOnReferenceNutrient = OverwriteFrom(analysisValue.ReferenceDisplayValueOnReferenceNutrient, new AnalysisDisplayValue { IsOnDryMatterValue = false });
			analysisValue.ReferenceDisplayValueOnVolume = OverwriteFrom(analysisValue.ReferenceDisplayValueOnVolume, new AnalysisDisplayValue { IsOnDryMatterValue = false });
			analysisValue.ReferenceDisplayValueOnDryMatter = OverwriteFrom(analysisValue.ReferenceDisplayValueOnDryMatter, new AnalysisDisplayValue { IsOnDryMatterValue = true });
			analysisValue.ReferenceDisplayValueOnProduct = OverwriteFrom(analysisValue.ReferenceDisplayValueOnProduct, new AnalysisDisplayValue { IsOnDryMatterValue = false });
			analysisValue.ReferenceDisplayValueAbsolute = OverwriteFrom(analysisValue.ReferenceDisplayValueAbsolute, new AnalysisDisplayValue { IsOnDryMatterValue = false });
			analysisValue.ReferenceDisplayValueInConcentrate = OverwriteFrom(analysisValue.ReferenceDisplayValueInConcentrate, new AnalysisDisplayValue { IsOnDryMatterValue = false });

			analysisValue.ReferenceDisplayValueOnProduct.Value = ConvertValueToDisplayValueWeightBase(analysisValue.ReferenceValueOnProduct, analysisValue.NutrientId);
			if (_analysisBaseValue != null)
				analysisValue.ReferenceDisplayValueAbsolute.Value = ConvertValueToDisplayValueAbsolute(analysisValue.ReferenceValueAbsolute, analysisValue.NutrientId);
			else
				analysisValue.ReferenceDisplayValueAbsolute.Value = ConvertValueToDisplayValueAbsolute(analysisValue.ReferenceValueOnProduct, analysisValue.NutrientId);
			analysisValue.ReferenceDisplayValueOnDryMatter.Value = ConvertValueToDisplayValueWeightBase(analysisValue.ReferenceValueOnDryMatter, analysisValue.NutrientId);
			analysisValue.ReferenceDisplayValueOnReferenceNutrient.Value = ConvertValueToDisplayValueWeightBase(analysisValue.ReferenceValueOnReferenceNutrient, analysisValue.NutrientId, false);
			analysisValue.ReferenceDisplayValueOnVolume.Value = ConvertValueToDisplayValueVolumeBase(analysisValue.ReferenceValueOnVolume, analysisValue.NutrientId, false);
			analysisValue.ReferenceDisplayValueInConcentrate.Value = ConvertValueToDisplayValueWeightBase(analysisValue.ReferenceValueInConcentrate, analysisValue.NutrientId);

			// Same end-product scaling rules as CalculateDisplayValue, without supply values and
			// without the on-volume figure.
			if (_hasAnalysis is IHasPremixOption hasPremixOption && hasPremixOption.CalculateAnalysisOnEndProduct && nutrient.RecalculateInEndProduct)
			{
				analysisValue.ReferenceDisplayValueOnProduct.Value = analysisValue.ReferenceDisplayValueOnProduct.Value * (hasPremixOption.InclusionRate ?? 1);
				analysisValue.ReferenceDisplayValueAbsolute.Value = analysisValue.ReferenceDisplayValueAbsolute.Value * (hasPremixOption.InclusionRate ?? 1);
				if (analysisValue.NutrientId == _dryMatterNutrientId || analysisValue.NutrientId == _moistureNutrientId || NutrientsById.GetValueOrDefault(_dryMatterNutrientId)?.RecalculateInEndProduct != true)
					analysisValue.ReferenceDisplayValueOnDryMatter.Value = analysisValue.ReferenceDisplayValueOnDryMatter.Value * (hasPremixOption.InclusionRate ?? 1);
				if (_referenceNutrientValue != null && !NutrientsById[_referenceNutrientValue.NutrientId].RecalculateInEndProduct)
					analysisValue.ReferenceDisplayValueOnReferenceNutrient.Value = analysisValue.ReferenceDisplayValueOnReferenceNutrient.Value * (hasPremixOption.InclusionRate ?? 1);
			}

			// Persistence flags follow the current CalculatedValue and analysis base, not the
			// reference values.
			if (!nutrient.IsRatio && !nutrient.IsSum)  //no calc for ratio and sum values
			{
				// set IsActuallyPersistedInDatabase for unchanged values, don't set it for calculated ranges
				if (analysisValue.ReferenceDisplayValueOnProduct.OverlayMode != AnalysisOverlayMode.CalculatedRange &&
					analysisValue.ReferenceDisplayValueOnProduct.OverlayMode != AnalysisOverlayMode.OverlayCalculatedRange)
				{
					analysisValue.ReferenceDisplayValueOnProduct.IsActuallyPersistedInDatabase =
					analysisValue.ReferenceDisplayValueAbsolute.IsActuallyPersistedInDatabase =
						analysisValue.CalculatedValue != null && !BaseOnDryMatter;
				}

				if (analysisValue.ReferenceDisplayValueOnDryMatter.OverlayMode != AnalysisOverlayMode.CalculatedRange &&
					analysisValue.ReferenceDisplayValueOnDryMatter.OverlayMode != AnalysisOverlayMode.OverlayCalculatedRange)
				{
					analysisValue.ReferenceDisplayValueOnDryMatter.IsActuallyPersistedInDatabase =
						analysisValue.CalculatedValue != null && BaseOnDryMatter;
				}
			}
			// The raw reference values are kept as persisted values, free of unit conversion and
			// scaling.
			analysisValue.ReferenceDisplayValueOnProduct.ActualPersistedValue = analysisValue.ReferenceValueOnProduct;
			analysisValue.ReferenceDisplayValueAbsolute.ActualPersistedValue = analysisValue.ReferenceValueAbsolute;
			analysisValue.ReferenceDisplayValueOnDryMatter.ActualPersistedValue = analysisValue.ReferenceValueOnDryMatter;
			analysisValue.ReferenceDisplayValueOnReferenceNutrient.ActualPersistedValue = analysisValue.ReferenceValueOnReferenceNutrient;
			analysisValue.ReferenceDisplayValueOnVolume.ActualPersistedValue = analysisValue.ReferenceValueOnVolume;
			analysisValue.ReferenceDisplayValueInConcentrate.ActualPersistedValue = analysisValue.ReferenceValueInConcentrate;
		}

		/// <summary>
		/// Snapshots the current state as previous solution in the same way
		/// SetAnalysisReferenceValues snapshots the reference.
		/// </summary>
		protected void SetAnalysisPreviousSolutionValues(AnalysisValueCollection analysis)
		{
			foreach (AnalysisValue analysisValue in analysis)
			{
				analysisValue.PreviousSolutionDisplayValueOnProduct = OverwriteFrom(analysisValue.PreviousSolutionDisplayValueOnProduct, analysisValue.DisplayValueOnProduct);
				analysisValue.PreviousSolutionDisplayValueAbsolute = OverwriteFrom(analysisValue.PreviousSolutionDisplayValueAbsolute, analysisValue.DisplayValueAbsolute);
				analysisValue.PreviousSolutionDisplayValueOnDryMatter = OverwriteFrom(analysisValue.PreviousSolutionDisplayValueOnDryMatter, analysisValue.DisplayValueOnDryMatter);
				analysisValue.PreviousSolutionDisplayValueOnReferenceNutrient = OverwriteFrom(analysisValue.PreviousSolutionDisplayValueOnReferenceNutrient, analysisValue.DisplayValueOnReferenceNutrient);
				analysisValue.PreviousSolutionDisplayValueOnVolume = OverwriteFrom(analysisValue.PreviousSolutionDisplayValueOnVolume, analysisValue.DisplayValueOnVolume);
				analysisValue.PreviousSolutionDisplayValueInConcentrate = OverwriteFrom(analysisValue.PreviousSolutionDisplayValueInConcentrate, analysisValue.DisplayValueInConcentrate);

				analysisValue.PreviousSolutionValueOnProduct = analysisValue.PreviousSolutionDisplayValueOnProduct.ActualPersistedValue;
				analysisValue.PreviousSolutionValueAbsolute = analysisValue.PreviousSolutionDisplayValueAbsolute.ActualPersistedValue;
				analysisValue.PreviousSolutionValueOnDryMatter = analysisValue.PreviousSolutionDisplayValueOnDryMatter.ActualPersistedValue;
				analysisValue.PreviousSolutionValueOnReferenceNutrient = analysisValue.PreviousSolutionDisplayValueOnReferenceNutrient.ActualPersistedValue;
				analysisValue.PreviousSolutionValueOnVolume = analysisValue.PreviousSolutionDisplayValueOnVolume.ActualPersistedValue;
				analysisValue.PreviousSolutionValueInConcentrate = analysisValue.PreviousSolutionDisplayValueInConcentrate.ActualPersistedValue;

				analysisValue.PreviousSolutionDisplaySupplyValueOnProduct = OverwriteFrom(analysisValue.PreviousSolutionDisplaySupplyValueOnProduct, analysisValue.DisplaySupplyValueOnProduct);
				analysisValue.PreviousSolutionDisplaySupplyValueAbsolute = OverwriteFrom(analysisValue.PreviousSolutionDisplaySupplyValueAbsolute, analysisValue.DisplaySupplyValueAbsolute);
				analysisValue.PreviousSolutionDisplaySupplyValueOnDryMatter = OverwriteFrom(analysisValue.PreviousSolutionDisplaySupplyValueOnDryMatter, analysisValue.DisplaySupplyValueOnDryMatter);
				analysisValue.PreviousSolutionDisplaySupplyValueOnReferenceNutrient = OverwriteFrom(analysisValue.PreviousSolutionDisplaySupplyValueOnReferenceNutrient, analysisValue.DisplaySupplyValueOnReferenceNutrient);
				analysisValue.PreviousSolutionDisplaySupplyValueOnVolume = OverwriteFrom(analysisValue.PreviousSolutionDisplaySupplyValueOnVolume, analysisValue.DisplaySupplyValueOnVolume);
				analysisValue.PreviousSolutionDisplaySupplyValueInConcentrate = OverwriteFrom(analysisValue.PreviousSolutionDisplaySupplyValueInConcentrate, analysisValue.DisplaySupplyValueInConcentrate);

				analysisValue.PreviousSolutionSupplyValueOnProduct = analysisValue.SupplyValueOnProduct;
				analysisValue.PreviousSolutionSupplyValueAbsolute = analysisValue.SupplyValueAbsolute;
				analysisValue.PreviousSolutionSupplyValueOnDryMatter = analysisValue.SupplyValueOnDryMatter;
				analysisValue.PreviousSolutionSupplyValueOnReferenceNutrient = analysisValue.SupplyValueOnReferenceNutrient;
				analysisValue.PreviousSolutionSupplyValueOnVolume = analysisValue.SupplyValueOnVolume;
				analysisValue.PreviousSolutionSupplyValueInConcentrate = analysisValue.SupplyValueInConcentrate;
			}
		}

		public void SetAnalysisPreviousSolutionValues()
		{
			SetAnalysisPreviousSolutionValues(_hasAnalysis.Analysis);
		}

		public void SetAnalysisPreviousSolutionValues(AnalysisValueCollection entityBasisAnalysis, AnalysisValueCollection entityConcentrateAnalysis)
		{
			SetAnalysisPreviousSolutionValues(entityBasisAnalysis);
			SetAnalysisPreviousSolutionValues(entityConcentrateAnalysis);
		}

		/// <summary>
		/// Recomputes previous-solution display values for the entity's analysis.
		/// </summary>
		public void CalculatePreviousSolutionDisplayValues()
		{
			CalculatePreviousSolutionDisplayValues(_hasAnalysis.Analysis);
		}

		public void CalculatePreviousSolutionDisplayValues(AnalysisValueCollection entityBasisAnalysis, AnalysisValueCollection entityConcentrateAnalysis)
		{
			CalculatePreviousSolutionDisplayValues(entityBasisAnalysis);
			CalculatePreviousSolutionDisplayValues(entityConcentrateAnalysis);
		}

		protected void CalculatePreviousSolutionDisplayValues(AnalysisValueCollection analysis)
		{
			foreach (AnalysisValue analysisValue in analysis)
			{
				INutrient nutrient = GetNutrient(analysisValue.NutrientId);

				CalculatePreviousSolutionDisplayValue(analysisValue, nutrient);
			}
		}

		/// <summary>
		/// Mirror of CalculateReferenceDisplayValue for previous-solution values: containers are
		/// blanked, filled from the stored previous-solution values, scaled on the end product and
		/// flagged from the current CalculatedValue and analysis base.
		/// </summary>
		private void CalculatePreviousSolutionDisplayValue(AnalysisValue analysisValue, INutrient nutrient)
		{
			analysisValue.PreviousSolutionDisplayValueOnReferenceNutrient = OverwriteFrom(analysisValue.PreviousSolutionDisplayValueOnReferenceNutrient, new AnalysisDisplayValue { IsOnDryMatterValue = false });
			analysisValue.PreviousSolutionDisplayValueOnVolume = OverwriteFrom(analysisValue.PreviousSolutionDisplayValueOnVolume, new AnalysisDisplayValue { IsOnDryMatterValue = false });
			analysisValue.PreviousSolutionDisplayValueOnDryMatter = OverwriteFrom(analysisValue.PreviousSolutionDisplayValueOnDryMatter, new AnalysisDisplayValue { IsOnDryMatterValue = true });
			analysisValue.PreviousSolutionDisplayValueOnProduct = OverwriteFrom(analysisValue.PreviousSolutionDisplayValueOnProduct, new AnalysisDisplayValue { IsOnDryMatterValue = false });
			analysisValue.PreviousSolutionDisplayValueAbsolute = OverwriteFrom(analysisValue.PreviousSolutionDisplayValueAbsolute, new AnalysisDisplayValue { IsOnDryMatterValue = false });
			analysisValue.PreviousSolutionDisplayValueInConcentrate = OverwriteFrom(analysisValue.PreviousSolutionDisplayValueInConcentrate, new AnalysisDisplayValue { IsOnDryMatterValue = false });

			analysisValue.PreviousSolutionDisplayValueOnProduct.Value = ConvertValueToDisplayValueWeightBase(analysisValue.PreviousSolutionValueOnProduct, analysisValue.NutrientId);
			if (_analysisBaseValue != null)
				analysisValue.PreviousSolutionDisplayValueAbsolute.Value = ConvertValueToDisplayValueAbsolute(analysisValue.PreviousSolutionValueAbsolute, analysisValue.NutrientId);
			else
				analysisValue.PreviousSolutionDisplayValueAbsolute.Value = ConvertValueToDisplayValueAbsolute(analysisValue.PreviousSolutionValueOnProduct, analysisValue.NutrientId);
			analysisValue.PreviousSolutionDisplayValueOnDryMatter.Value = ConvertValueToDisplayValueWeightBase(analysisValue.PreviousSolutionValueOnDryMatter, analysisValue.NutrientId);
			analysisValue.PreviousSolutionDisplayValueOnReferenceNutrient.Value = ConvertValueToDisplayValueWeightBase(analysisValue.PreviousSolutionValueOnReferenceNutrient, analysisValue.NutrientId, false);
			analysisValue.PreviousSolutionDisplayValueOnVolume.Value = ConvertValueToDisplayValueVolumeBase(analysisValue.PreviousSolutionValueOnVolume, analysisValue.NutrientId, false);
			analysisValue.PreviousSolutionDisplayValueInConcentrate.Value = ConvertValueToDisplayValueWeightBase(analysisValue.PreviousSolutionValueInConcentrate, analysisValue.NutrientId);

			// Same end-product scaling rules as for the reference display values.
			if (_hasAnalysis is IHasPremixOption hasPremixOption && hasPremixOption.CalculateAnalysisOnEndProduct && nutrient.RecalculateInEndProduct)
			{
				analysisValue.PreviousSolutionDisplayValueOnProduct.Value = analysisValue.PreviousSolutionDisplayValueOnProduct.Value * (hasPremixOption.InclusionRate ?? 1);
				analysisValue.PreviousSolutionDisplayValueAbsolute.Value = analysisValue.PreviousSolutionDisplayValueAbsolute.Value * (hasPremixOption.InclusionRate ?? 1);
				if (analysisValue.NutrientId == _dryMatterNutrientId || analysisValue.NutrientId == _moistureNutrientId || NutrientsById.GetValueOrDefault(_dryMatterNutrientId)?.RecalculateInEndProduct != true)
					analysisValue.PreviousSolutionDisplayValueOnDryMatter.Value = analysisValue.PreviousSolutionDisplayValueOnDryMatter.Value * (hasPremixOption.InclusionRate ?? 1);
				if (_referenceNutrientValue != null && !NutrientsById[_referenceNutrientValue.NutrientId].RecalculateInEndProduct)
					analysisValue.PreviousSolutionDisplayValueOnReferenceNutrient.Value = analysisValue.PreviousSolutionDisplayValueOnReferenceNutrient.Value * (hasPremixOption.InclusionRate ?? 1);
			}

			if (!nutrient.IsRatio && !nutrient.IsSum)  //no calc for ratio and sum values
			{
				// set IsActuallyPersistedInDatabase for unchanged values, don't set it for calculated ranges
				if (analysisValue.PreviousSolutionDisplayValueOnProduct.OverlayMode != AnalysisOverlayMode.CalculatedRange &&
					analysisValue.PreviousSolutionDisplayValueOnProduct.OverlayMode != AnalysisOverlayMode.OverlayCalculatedRange)
				{
					analysisValue.PreviousSolutionDisplayValueOnProduct.IsActuallyPersistedInDatabase =
					analysisValue.PreviousSolutionDisplayValueAbsolute.IsActuallyPersistedInDatabase =
						analysisValue.CalculatedValue != null && !BaseOnDryMatter;
				}

				if (analysisValue.PreviousSolutionDisplayValueOnDryMatter.OverlayMode != AnalysisOverlayMode.CalculatedRange &&
					analysisValue.PreviousSolutionDisplayValueOnDryMatter.OverlayMode != AnalysisOverlayMode.OverlayCalculatedRange)
				{
					analysisValue.PreviousSolutionDisplayValueOnDryMatter.IsActuallyPersistedInDatabase =
						analysisValue.CalculatedValue != null && BaseOnDryMatter;
				}
			}
			// The raw previous-solution values are kept as persisted values, free of unit
			// conversion and scaling.
			analysisValue.PreviousSolutionDisplayValueOnProduct.ActualPersistedValue = analysisValue.PreviousSolutionValueOnProduct;
			analysisValue.PreviousSolutionDisplayValueAbsolute.ActualPersistedValue = analysisValue.PreviousSolutionValueAbsolute;
			analysisValue.PreviousSolutionDisplayValueOnDryMatter.ActualPersistedValue = analysisValue.PreviousSolutionValueOnDryMatter;
			analysisValue.PreviousSolutionDisplayValueOnReferenceNutrient.ActualPersistedValue = analysisValue.PreviousSolutionValueOnReferenceNutrient;
			analysisValue.PreviousSolutionDisplayValueOnVolume.ActualPersistedValue = analysisValue.PreviousSolutionValueOnVolume;
			analysisValue.PreviousSolutionDisplayValueInConcentrate.ActualPersistedValue = analysisValue.PreviousSolutionValueInConcentrate;
		}
		#endregion
	}
}
