/*
 * Holds one concentrate ratio constraint: a nutrient identified together with a numerator and a
 * denominator nutrient, plus an optional multiplication factor, basis values for both sides, and
 * stored and visual minimum and maximum bounds. Each setter returns early on an unchanged value.
 * Otherwise it stores the field and calls NotifyOfPropertyChange for the property and for each
 * derived property that reads it, so DomainKey, the looked-up nutrients and the formatted report
 * strings are announced together. The report strings combine VisualMinimum or VisualMaximum with a
 * formatter chosen from UnitSystemId and NutrientId, so a change to any of those inputs is
 * propagated to them.
 */
using System;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Extensions;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.ListObjects;
using Newtonsoft.Json;

namespace Bestmix.Domain.Blobs
{
	public class CalculatedMinMaxConcentrateRatioConstraint : BlobValue
	{
		private string _constraintTypeName;
		private int _nutrientId;
		private int _numeratorNutrientId;
		private int _denominatorNutrientId;
		private double? _multiplicationFactor;
		private double? _numeratorBasisValue;
		private double? _denominatorBasisValue;
		private double? _minimum;
		private double? _maximum;
		private int _unitSystemId;
		private double? _visualMinimum;
		private double? _visualMaximum;

		[JsonIgnore]
		public override string DomainKey
		{
			// The key joins the four DomainKeyField properties in the order of their attribute
			// indices 1 to 4. Two constraints on the same nutrient but with different numerator or
			// denominator nutrients therefore get different keys.
			get { return CreateDomainKey(ConstraintTypeName, NutrientId, NumeratorNutrientId, DenominatorNutrientId); }
		}

		[JsonProperty("ConstraintType")]
		[ProtectedField]
		[DomainKeyField(1)]
		[DatabaseField]
		[FieldToken("Field_ConstraintType")]
		public string ConstraintTypeName
		{
			get
			{
				return _constraintTypeName;
			}
			set
			{
				// An InvariantCulture comparison treats two nulls as equal, so clearing a name
				// that is already null raises no notifications.
				if (string.Equals(_constraintTypeName, value, StringComparison.InvariantCulture)) return;
				_constraintTypeName = value;
				NotifyOfPropertyChange(() => DomainKey);
				NotifyOfPropertyChange(() => ConstraintType);
				NotifyOfPropertyChange(() => ConstraintTypeName);
			}
		}

		[JsonIgnore]
		public BestmixFormulaNutrientValueType ConstraintType
		{
			// A null name reads as OnProduct, so a constraint with no stored type behaves as an
			// on-product constraint; any other name is resolved through GetByName.
			get { return ConstraintTypeName == null ? BestmixFormulaNutrientValueType.OnProduct : BestmixFormulaNutrientValueType.GetByName(ConstraintTypeName); }
			set
			{
				// Compares against the resolved type, so assigning OnProduct while the name is
				// null returns early and the name stays null. Assigning null stores a null name,
				// which reads back as OnProduct.
				if (Equals(ConstraintType, value)) return;
				ConstraintTypeName = value?.Name;
				NotifyOfPropertyChange(() => ConstraintType);
			}
		}

		[ProtectedField]
		[DomainKeyField(2)]
		[JsonProperty("Id")]
		[RequiredField]
		[DatabaseField]
		public int NutrientId
		{
			get
			{
				return _nutrientId;
			}
			set
			{
				if (_nutrientId == value) return;
				_nutrientId = value;
				// NutrientId feeds the key, the Nutrient lookup and the formatter used by both
				// report strings, so all of them are notified.
				NotifyOfPropertyChange(() => DomainKey);
				NotifyOfPropertyChange(() => Nutrient);
				NotifyOfPropertyChange(() => NutrientDisplayFormatter);
				NotifyOfPropertyChange(() => ReportMinimumFormatted);
				NotifyOfPropertyChange(() => ReportMaximumFormatted);
				NotifyOfPropertyChange(() => NutrientId);
			}
		}

		[JsonIgnore]
		public ListNutrient Nutrient
		{
			get { return GetListObject<ListNutrient>(NutrientId); }
		}

		[ProtectedField]
		[DomainKeyField(3)]
		[JsonProperty("IdNum")]
		[RequiredField]
		[DatabaseField]
		public int NumeratorNutrientId
		{
			get
			{
				return _numeratorNutrientId;
			}
			set
			{
				if (_numeratorNutrientId == value) return;
				_numeratorNutrientId = value;
				NotifyOfPropertyChange(() => DomainKey);
				NotifyOfPropertyChange(() => NumeratorNutrient);
				NotifyOfPropertyChange(() => NumeratorNutrientId);
			}
		}

		[JsonIgnore]
		public ListNutrient NumeratorNutrient
		{
			get { return GetListObject<ListNutrient>(NumeratorNutrientId); }
		}

		[ProtectedField]
		[DomainKeyField(4)]
		[JsonProperty("IdDen")]
		[RequiredField]
		[DatabaseField]
		public int DenominatorNutrientId
		{
			get
			{
				return _denominatorNutrientId;
			}
			set
			{
				if (_denominatorNutrientId == value) return;
				_denominatorNutrientId = value;
				NotifyOfPropertyChange(() => DomainKey);
				NotifyOfPropertyChange(() => DenominatorNutrient);
				NotifyOfPropertyChange(() => DenominatorNutrientId);
			}
		}

		[JsonIgnore]
		public ListNutrient DenominatorNutrient
		{
			get { return GetListObject<ListNutrient>(DenominatorNutrientId); }
		}

		[JsonIgnore]
		public int Id
		{
			get { return 0; }
		}

		[JsonIgnore]
		public NorrorelDomainType DomainType
		{
			get { return null; }
		}

		[JsonProperty("F")]
		[DatabaseField]
		public double? MultiplicationFactor
		{
			get
			{
				return _multiplicationFactor;
			}
			set
			{
				// Nullable<double>.Equals resolves to the static object.Equals: two nulls match
				// and null against a number doesn't. double.NaN also matches NaN, so reassigning
				// NaN raises nothing.
				if (Nullable<double>.Equals(_multiplicationFactor, value)) return;
				_multiplicationFactor = value;
				NotifyOfPropertyChange(() => MultiplicationFactor);
			}
		}

		[JsonProperty("BVNum")]
		[DatabaseField]
		public double? NumeratorBasisValue
		{
			get
			{
				return _numeratorBasisValue;
			}
			set
			{
				if (Nullable<double>.Equals(_numeratorBasisValue, value)) return;
				_numeratorBasisValue = value;
				NotifyOfPropertyChange(() => NumeratorBasisValue);
			}
		}

		[JsonProperty("BVDen")]
		[DatabaseField]
		public double? DenominatorBasisValue
		{
			get
			{
				return _denominatorBasisValue;
			}
			set
			{
				if (Nullable<double>.Equals(_denominatorBasisValue, value)) return;
				_denominatorBasisValue = value;
				NotifyOfPropertyChange(() => DenominatorBasisValue);
			}
		}

		[JsonProperty("Min")]
		[DatabaseField]
		public double? Minimum
		{
			get
			{
				return _minimum;
			}
			set
			{
				if (Nullable<double>.Equals(_minimum, value)) return;
				_minimum = value;
				NotifyOfPropertyChange(() => Minimum);
			}
		}

		[JsonProperty("Max")]
		[DatabaseField]
		public double? Maximum
		{
			get
			{
				return _maximum;
			}
			set
			{
				if (Nullable<double>.Equals(_maximum, value)) return;
				_maximum = value;
				NotifyOfPropertyChange(() => Maximum);
			}
		}

		/// <summary>
		/// UnitSystemId has no JSON or DatabaseField attribute; it only selects the unit system
		/// whose formatter is used for the report strings.
		/// </summary>
		public int UnitSystemId
		{
			get
			{
				return _unitSystemId;
			}
			set
			{
				if (_unitSystemId == value) return;
				_unitSystemId = value;
				NotifyOfPropertyChange(() => NutrientDisplayFormatter);
				NotifyOfPropertyChange(() => ReportMinimumFormatted);
				NotifyOfPropertyChange(() => ReportMaximumFormatted);
				NotifyOfPropertyChange(() => UnitSystemId);
			}
		}

		[JsonIgnore]
		public NutrientDisplayFormatter NutrientDisplayFormatter
		{
			// Looks up the ListUnitSystem for UnitSystemId and asks it for the formatter of
			// NutrientId; this is computed on every read, not cached.
			get { return GetListObject<ListUnitSystem>(UnitSystemId).GetFormatter(NutrientId); }
		}

		/// <summary>
		/// The visual bounds are serialized as VisMin and VisMax, but unlike Minimum and Maximum
		/// they carry no DatabaseField attribute.
		/// </summary>
		[JsonProperty("VisMin")]
		public double? VisualMinimum
		{
			get
			{
				return _visualMinimum;
			}
			set
			{
				if (Nullable<double>.Equals(_visualMinimum, value)) return;
				_visualMinimum = value;
				NotifyOfPropertyChange(() => ReportMinimumFormatted);
				NotifyOfPropertyChange(() => VisualMinimum);
			}
		}

		[JsonProperty("VisMax")]
		public double? VisualMaximum
		{
			get
			{
				return _visualMaximum;
			}
			set
			{
				if (Nullable<double>.Equals(_visualMaximum, value)) return;
				_visualMaximum = value;
				NotifyOfPropertyChange(() => ReportMaximumFormatted);
				NotifyOfPropertyChange(() => VisualMaximum);
			}
		}

		[JsonIgnore]
		public string ReportMinimumFormatted
		{
			// Formats the nullable VisualMinimum with the report decimal count from the current
			// formatter. Changing VisualMinimum, NutrientId or UnitSystemId notifies this
			// property.
			get { return VisualMinimum.FormatWithNumberOfDecimals(NutrientDisplayFormatter.AbsoluteNumberOfDecimalsOnReport); }
		}

		[JsonIgnore]
		public string ReportMaximumFormatted
		{
			get { return VisualMaximum.FormatWithNumberOfDecimals(NutrientDisplayFormatter.AbsoluteNumberOfDecimalsOnReport); }
		}
	}
}
