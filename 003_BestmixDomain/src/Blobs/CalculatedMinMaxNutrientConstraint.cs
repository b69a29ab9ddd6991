/*
 * Holds calculated minimum and maximum values for one nutrient under a given constraint type,
 * keyed by constraint type name and nutrient id. Each setter returns early on an unchanged value;
 * otherwise it stores the field and notifies every derived property that reads it. SequenceId
 * depends on both NutrientId and ConstraintType, while Id, Nutrient and Code follow NutrientId
 * alone. ConstraintType is a view over the stored name, and a null name reads as OnProduct.
 */
using System;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Blobs;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Newtonsoft.Json;

namespace Bestmix.Domain.Blobs
{
	public class CalculatedMinMaxNutrientConstraint : BlobValue
	{
		private int _nutrientId;
		private Action _notifyChange;
		private double? _calculatedMinimum;
		private double? _calculatedMaximum;
		private string _constraintTypeName;

		[JsonIgnore]
		public override string DomainKey
		{
			// The argument order matches DomainKeyField 1 (ConstraintTypeName) and 2 (NutrientId).
			get { return CreateDomainKey(ConstraintTypeName, NutrientId); }
		}

		[ProtectedField]
		[DomainKeyField(2)]
		[JsonProperty("Id")]
		[RequiredField]
		[DatabaseField]
		[FieldToken("Field_Nutrient")]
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
				NotifyOfPropertyChange(() => DomainKey);
				NotifyOfPropertyChange(() => SequenceId);
				NotifyOfPropertyChange(() => Id);
				NotifyOfPropertyChange(() => Nutrient);
				NotifyOfPropertyChange(() => Code);
				NotifyOfPropertyChange(() => NutrientId);
			}
		}

		[JsonIgnore]
		public int SequenceId
		{
			// NutrientSequenceHelper recomputes this on every read from the nutrient and its
			// constraint type, which is why both setters notify it.
			get { return NutrientSequenceHelper.CalculateSequenceId(NutrientId, ConstraintType); }
		}

		[JsonIgnore]
		public int Id
		{
			// Mirrors NutrientId, so the entity referenced is the nutrient itself, with domain
			// type Nutrient.
			get { return NutrientId; }
		}

		[JsonIgnore]
		public NorrorelDomainType DomainType
		{
			get { return BestmixDomainType.Nutrient; }
		}

		[JsonIgnore]
		public ListNutrient Nutrient
		{
			get { return GetListObject<ListNutrient>(NutrientId); }
		}

		[JsonIgnore]
		public string Code
		{
			get { return Nutrient.Code; }
		}

		[JsonIgnore]
		public Action NotifyChange
		{
			get
			{
				return _notifyChange;
			}
			set
			{
				// Delegates compare equal when they wrap the same method, target and invocation
				// list, so reassigning an equivalent callback raises no notification.
				if (Equals(_notifyChange, value)) return;
				_notifyChange = value;
				NotifyOfPropertyChange(() => NotifyChange);
			}
		}

		[JsonProperty("CMin")]
		[DatabaseField]
		public double? CalculatedMinimum
		{
			get
			{
				return _calculatedMinimum;
			}
			set
			{
				if (Nullable<double>.Equals(_calculatedMinimum, value)) return;
				_calculatedMinimum = value;
				NotifyOfPropertyChange(() => CalculatedMinimum);
			}
		}

		[JsonProperty("CMax")]
		[DatabaseField]
		public double? CalculatedMaximum
		{
			get
			{
				return _calculatedMaximum;
			}
			set
			{
				if (Nullable<double>.Equals(_calculatedMaximum, value)) return;
				_calculatedMaximum = value;
				NotifyOfPropertyChange(() => CalculatedMaximum);
			}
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
				if (string.Equals(_constraintTypeName, value, StringComparison.InvariantCulture)) return;
				_constraintTypeName = value;
				NotifyOfPropertyChange(() => DomainKey);
				NotifyOfPropertyChange(() => ConstraintType);
				NotifyOfPropertyChange(() => SequenceId);
				NotifyOfPropertyChange(() => ConstraintTypeName);
			}
		}

		[JsonIgnore]
		public BestmixFormulaNutrientValueType ConstraintType
		{
			get { return ConstraintTypeName == null ? BestmixFormulaNutrientValueType.OnProduct : BestmixFormulaNutrientValueType.GetByName(ConstraintTypeName); }
			set
			{
				// Compares against the resolved type, so setting OnProduct while the name is null
				// leaves the name null. Setting null stores a null name, which reads back as
				// OnProduct.
				if (Equals(ConstraintType, value)) return;
				ConstraintTypeName = value?.Name;
				NotifyOfPropertyChange(() => SequenceId);
				NotifyOfPropertyChange(() => ConstraintType);
			}
		}
	}
}
