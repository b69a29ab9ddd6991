/*
 * Holds one stock constraint row for a material at a site, identified by material id, material
 * type name, site, stock subtype name and an optional dimension. Those five fields feed DomainKey,
 * Equals and GetHashCode, so two rows count as the same constraint when they match, whatever their
 * limits or costs. Each setter stores a value only when it differs from the current one. It then
 * passes to NotifyOfPropertyChange the changed property and every property derived from it. Use,
 * Minimum and Maximum together decide HasValue. The collection type relies on HasValue to drop
 * empty rows.
 */
using System;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.NorrorelEnums;
using Newtonsoft.Json;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DomainObjects.Domainkeys;
using Bestmix.Domain.DomainObjectInterfaces;

namespace Bestmix.Domain.Blobs
{
	public class FormulaProjectMaterialStockConstraint : BlobValue, IHasDomainSubType<BestmixStockSubType>, IHasDomainSubType, IHasMaterialTypedId, IHasMaterialTypeName, IHasId, IHasDimension, IHasNullableDimensionId, IHasSite, IHasSiteId, IHasConsumption, IVisualProductConsumption, IHasUseMinMaxLowerUpperLimit, IHasMinMaxLowerUpperLimit, IHasMinMax, IHasVisualMinMax, IHasRestrictionSensitivity, IHasCostSensitivity, IHasDomainKey, IHasLowerUpperPrice, IHasValue
	{
		/// <summary>
		/// Field names the value-setting functions receive for the use flag and the limits.
		/// </summary>
		public const string PropertyUse = nameof(Use);
		public const string PropertyVisualMinimum = nameof(VisualMinimum);
		public const string PropertyVisualMaximum = nameof(VisualMaximum);

		[JsonIgnore]
		public override string DomainKey
		{
			get 
			{
				// The key has four parts when there is no dimension and five when there is one.
				// The dimension goes last, in the same order as the DomainKeyField numbers 1 to 5.
				if (DimensionId == null)
					return CreateDomainKey(Id, MaterialTypeName, SiteId, DomainSubTypeName);
				else
					return CreateDomainKey(Id, MaterialTypeName, SiteId, DomainSubTypeName, DimensionId);
			}
		}

		/// <summary>
		/// Used for deserialization. It leaves MaterialTypeName and DomainSubTypeName null and
		/// SiteId and Id at 0 until the JSON values are set.
		/// </summary>
		[JsonConstructor]
		public FormulaProjectMaterialStockConstraint()
		{
		}

		/// <summary>
		/// The collection's Find also builds a throwaway instance this way, only to compute a
		/// DomainKey for lookup.
		/// </summary>
		public FormulaProjectMaterialStockConstraint(string materialTypeName, int id, int siteId, BestmixStockSubType stockType, int? dimensionId)
		{
			SetMaterial(id, materialTypeName);
			this.SiteId = siteId;
			// Only the subtype's Name is kept, so a null stockType throws here.
			this.DomainSubTypeName = stockType.Name;
			this.DimensionId = dimensionId;
		}

		public void SetMaterial(int id, string materialTypeName)
		{
			this.Id = id;
			this.MaterialTypeName = materialTypeName;
		}

		private int _Id;
		[DomainKeyField(1)]
		[ProtectedField]
		[DatabaseField]
		[JsonProperty("Id")]
		public int Id
		{
			get => _Id;
			set
			{
				if (_Id != value)
				{
					_Id = value;
					// A new Id changes the key, the typed id and the looked-up material, so each
					// of those is announced along with Id itself.
					NotifyOfPropertyChange(nameof(DomainKey));
					NotifyOfPropertyChange(nameof(MaterialTypedId));
					NotifyOfPropertyChange(nameof(Material));
					NotifyOfPropertyChange(nameof(Id));
				}
			}
		}

		private string _MaterialTypeName;
		[RequiredField]
		[DomainKeyField(2)]
		[ProtectedField]
		[DatabaseField()]
		[FieldToken("Field_MaterialType")]
		[JsonProperty("MTN")]
		public string MaterialTypeName
		{
			get => _MaterialTypeName;
			set 
			{
				// The comparison is ordinal, so a change only in letter case still counts as a new
				// value and changes the key.
				if (!String.Equals(_MaterialTypeName, value, StringComparison.Ordinal))
				{
					_MaterialTypeName = value;
					NotifyOfPropertyChange(nameof(DomainKey));
					NotifyOfPropertyChange(nameof(MaterialTypedId));
					NotifyOfPropertyChange(nameof(MaterialType));
					NotifyOfPropertyChange(nameof(Material));
					NotifyOfPropertyChange(nameof(MaterialTypeName));
				}
			}
		}

		[JsonIgnore]
		public NorrorelTypedId MaterialTypedId
		{
			// Built from the current MaterialTypeName and Id on every read and never cached, so it
			// always reflects the latest pair.
			get => NorrorelTypedId.Create(MaterialTypeName, Id);
		}

		[JsonIgnore]
		public NorrorelDomainType MaterialType
		{
			get => NorrorelDomainType.GetByName(MaterialTypeName);
		}

		[JsonIgnore]
		public IMaterial Material
		{
			// The `as` cast yields null when the lookup returns something that is not an
			// IMaterial.
			get => GetListObject(MaterialType, Id) as IMaterial;
		}

		private int _SiteId;
		[RequiredField]
		[DomainKeyField(3)]
		[ProtectedField]
		[DatabaseField]
		[FieldToken("Field_Site")]
		[JsonProperty("SI")]
		public int SiteId
		{
			get => _SiteId;
			set
			{
				if (_SiteId != value)
				{
					_SiteId = value;
					NotifyOfPropertyChange(nameof(DomainKey));
					NotifyOfPropertyChange(nameof(Site));
					NotifyOfPropertyChange(nameof(SiteId));
				}
			}
		}

		[JsonIgnore]
		[FieldToken("Field_Site")]
		public ListSite Site
		{
			get => GetListObject<ListSite>(SiteId, true);
		}

		[JsonIgnore]
		public NorrorelDomainType DomainType
		{
			// Always null for this blob. Only the subtype is kept, through DomainSubTypeName.
			get => null;
		}

		private string _DomainSubTypeName;
		[ProtectedField]
		[RequiredField]
		[DomainKeyField(4)]
		[DatabaseField]
		[FieldToken("Field_Type")]
		[EnumNameField(nameof(DomainSubType))]
		[JsonProperty("ST")]
		public string DomainSubTypeName
		{
			get => _DomainSubTypeName;
			set
			{
				if (!String.Equals(_DomainSubTypeName, value, StringComparison.Ordinal))
				{
					_DomainSubTypeName = value;
					NotifyOfPropertyChange(nameof(DomainKey));
					NotifyOfPropertyChange(nameof(DomainSubType));
					NotifyOfPropertyChange(nameof(DomainSubTypeName));
				}
			}
		}

		[JsonIgnore]
		[FieldToken("Field_Type")]
		public NorrorelDomainSubType DomainSubType
		{
			// Resolved by name on every read. It follows DomainSubTypeName, which is the value
			// actually stored and serialized.
			get => NorrorelDomainSubType.GetByName(DomainSubTypeName);
		}

		private int? _DimensionId;
		[DomainKeyField(5)]
		[ProtectedField]
		[DatabaseField]
		[FieldToken("Field_Dimension")]
		[JsonProperty("Dim")]
		public int? DimensionId
		{
			get => _DimensionId;
			set
			{
				// Nullable.Equals treats two nulls as equal, so setting null over null raises
				// nothing. Going from null to 3 or from 3 to null does count as a change.
				if (!Nullable.Equals(_DimensionId, value))
				{
					_DimensionId = value;
					NotifyOfPropertyChange(nameof(DomainKey));
					NotifyOfPropertyChange(nameof(Dimension));
					NotifyOfPropertyChange(nameof(DimensionId));
				}
			}
		}

		[JsonIgnore]
		[FieldToken("Field_Dimension")]
		public ListDimension Dimension
		{
			get => GetListObject<ListDimension>(DimensionId, true);
		}

		private bool _Use;
		[JsonProperty("Use")]
		[DatabaseField]
		[FieldToken("Field_Use")]
		public bool Use
		{
			get => _Use;
			set
			{
				if (_Use != value)
				{
					_Use = value;
					// Use takes part in HasValue, so that property is announced too.
					NotifyOfPropertyChange(nameof(HasValue));
					NotifyOfPropertyChange(nameof(Use));
				}
			}
		}

		private double? _Minimum;
		[JsonProperty("Min")]
		[DatabaseField]
		[FieldToken("Field_Min")]
		public double? Minimum
		{
			get => _Minimum;
			set
			{
				if (!Nullable.Equals(_Minimum, value))
				{
					_Minimum = value;
					// RootMinimum reads straight through to Minimum, so it changes whenever
					// Minimum does.
					NotifyOfPropertyChange(nameof(RootMinimum));
					NotifyOfPropertyChange(nameof(HasValue));
					NotifyOfPropertyChange(nameof(Minimum));
				}
			}
		}

		private double? _VisualMinimum;
		/// <summary>
		/// Unlike Minimum, this carries no JsonProperty, DatabaseField or FieldToken attribute. It
		/// affects no derived property, so it only announces itself.
		/// </summary>
		public double? VisualMinimum
		{
			get => _VisualMinimum;
			set
			{
				if (!Nullable.Equals(_VisualMinimum, value))
				{
					_VisualMinimum = value;
					NotifyOfPropertyChange(nameof(VisualMinimum));
				}
			}
		}

		private double? _Maximum;
		[JsonProperty("Max")]
		[DatabaseField]
		[FieldToken("Field_Max")]
		public double? Maximum
		{
			get => _Maximum;
			set
			{
				if (!Nullable.Equals(_Maximum, value))
				{
					_Maximum = value;
					NotifyOfPropertyChange(nameof(RootMaximum));
					NotifyOfPropertyChange(nameof(HasValue));
					NotifyOfPropertyChange(nameof(Maximum));
				}
			}
		}

		private double? _VisualMaximum;
		public double? VisualMaximum
		{
			get => _VisualMaximum;
			set
			{
				if (!Nullable.Equals(_VisualMaximum, value))
				{
					_VisualMaximum = value;
					NotifyOfPropertyChange(nameof(VisualMaximum));
				}
			}
		}

		[JsonIgnore]
		public double? RootMinimum
		{
			// This is an alias of Minimum. The setter stores nothing. It only calls
			// NotifyOfPropertyChange when the given value differs from the current Minimum.
			get => Minimum;
			set
			{
				if (!Nullable.Equals(RootMinimum, value))
					NotifyOfPropertyChange(nameof(RootMinimum));
			}
		}

		[JsonIgnore]
		public double? RootMaximum
		{
			// This is an alias of Maximum. The setter behaves like RootMinimum's and stores
			// nothing.
			get => Maximum;
			set
			{
				if (!Nullable.Equals(RootMaximum, value))
					NotifyOfPropertyChange(nameof(RootMaximum));
			}
		}

		[JsonIgnore]
		public bool HasValue
		{
			// A row is non-empty when it is unused or has at least one bound. For example, Use
			// false gives true, Use true with both bounds null gives false, and Use true with
			// Minimum 5 gives true.
			get => !Use || Minimum.HasValue || Maximum.HasValue;
		}

		private double? _Consumption;
		public double? Consumption
		{
			get => _Consumption;
			set
			{
				if (!Nullable.Equals(_Consumption, value))
				{
					_Consumption = value;
					NotifyOfPropertyChange(nameof(Consumption));
				}
			}
		}

		private double? _VisualConsumption;
		public double? VisualConsumption
		{
			get => _VisualConsumption;
			set
			{
				if (!Nullable.Equals(_VisualConsumption, value))
				{
					_VisualConsumption = value;
					NotifyOfPropertyChange(nameof(VisualConsumption));
				}
			}
		}

		private double? _VisualProductConsumption;
		public double? VisualProductConsumption
		{
			get => _VisualProductConsumption;
			set
			{
				if (!Nullable.Equals(_VisualProductConsumption, value))
				{
					_VisualProductConsumption = value;
					NotifyOfPropertyChange(nameof(VisualProductConsumption));
				}
			}
		}

		private double? _VisualPreviousSolutionConsumption;
		public double? VisualPreviousSolutionConsumption
		{
			get => _VisualPreviousSolutionConsumption;
			set
			{
				if (!Nullable.Equals(_VisualPreviousSolutionConsumption, value))
				{
					_VisualPreviousSolutionConsumption = value;
					NotifyOfPropertyChange(nameof(VisualPreviousSolutionConsumption));
				}
			}
		}

		private double? _CostUnit;
		public double? CostUnit
		{
			get => _CostUnit;
			set
			{
				if (!Nullable.Equals(_CostUnit, value))
				{
					_CostUnit = value;
					NotifyOfPropertyChange(nameof(CostUnit));
				}
			}
		}

		private double? _CostFrom;
		public double? CostFrom
		{
			get => _CostFrom;
			set
			{
				if (!Nullable.Equals(_CostFrom, value))
				{
					_CostFrom = value;
					NotifyOfPropertyChange(nameof(CostFrom));
				}
			}
		}

		private double? _CostTill;
		public double? CostTill
		{
			get => _CostTill;
			set
			{
				if (!Nullable.Equals(_CostTill, value))
				{
					_CostTill = value;
					NotifyOfPropertyChange(nameof(CostTill));
				}
			}
		}

		private double? _LowerPrice;
		public double? LowerPrice
		{
			get => _LowerPrice;
			set
			{
				if (!Nullable.Equals(_LowerPrice, value))
				{
					_LowerPrice = value;
					NotifyOfPropertyChange(nameof(LowerPrice));
				}
			}
		}

		private double? _UpperPrice;
		public double? UpperPrice
		{
			get => _UpperPrice;
			set
			{
				if (!Nullable.Equals(_UpperPrice, value))
				{
					_UpperPrice = value;
					NotifyOfPropertyChange(nameof(UpperPrice));
				}
			}
		}

		private double? _VisualCostUnit;
		public double? VisualCostUnit
		{
			get => _VisualCostUnit;
			set
			{
				if (!Nullable.Equals(_VisualCostUnit, value))
				{
					_VisualCostUnit = value;
					NotifyOfPropertyChange(nameof(VisualCostUnit));
				}
			}
		}

		private double? _VisualCostFrom;
		public double? VisualCostFrom
		{
			get => _VisualCostFrom;
			set
			{
				if (!Nullable.Equals(_VisualCostFrom, value))
				{
					_VisualCostFrom = value;
					NotifyOfPropertyChange(nameof(VisualCostFrom));
				}
			}
		}

		private double? _VisualCostTill;
		public double? VisualCostTill
		{
			get => _VisualCostTill;
			set
			{
				if (!Nullable.Equals(_VisualCostTill, value))
				{
					_VisualCostTill = value;
					NotifyOfPropertyChange(nameof(VisualCostTill));
				}
			}
		}

		private double? _VisualLowerPrice;
		public double? VisualLowerPrice
		{
			get => _VisualLowerPrice;
			set
			{
				if (!Nullable.Equals(_VisualLowerPrice, value))
				{
					_VisualLowerPrice = value;
					NotifyOfPropertyChange(nameof(VisualLowerPrice));
				}
			}
		}

		private double? _VisualUpperPrice;
		public double? VisualUpperPrice
		{
			get => _VisualUpperPrice;
			set
			{
				if (!Nullable.Equals(_VisualUpperPrice, value))
				{
					_VisualUpperPrice = value;
					NotifyOfPropertyChange(nameof(VisualUpperPrice));
				}
			}
		}

		[JsonIgnore]
		public double? LowerLimit
		{
			// The getter always returns null. The setter therefore calls NotifyOfPropertyChange
			// for any non-null value and stores nothing.
			get => default(double?);
			set
			{
				if (!Nullable.Equals(LowerLimit, value))
					NotifyOfPropertyChange(nameof(LowerLimit));
			}
		}

		[JsonIgnore]
		public double? UpperLimit
		{
			// This is the same pattern as LowerLimit: it always reads null and only announces when
			// handed a non-null value.
			get => default(double?);
			set
			{
				if (!Nullable.Equals(UpperLimit, value))
					NotifyOfPropertyChange(nameof(UpperLimit));
			}
		}

		[JsonIgnore]
		public int? LimitTypeId
		{
			// Always null.
			get => default(int?);
		}

		public override int GetHashCode()
		{
			// Multiplication binds tighter than XOR, so SiteId is scaled first. With SiteId 2,
			// that gives 794, which is then XORed with the typed-id and subtype-name hashes. A
			// null part adds 0.
			int hash = SiteId * 397 ^ (MaterialTypedId != null ? MaterialTypedId.GetHashCode() : 0) ^ (DomainSubTypeName != null ? DomainSubTypeName.GetHashCode() : 0);

			// The dimension adds its value XOR 11. For example, DimensionId 4 adds 15. In the
			// default unchecked context the sum wraps on overflow instead of throwing.
			if (DimensionId != null)
				hash += DimensionId.Value ^ 11;

			return hash;
		}

		public override bool Equals(object obj)
		{
			// A null or a different type returns false. Instances of derived classes pass the
			// check.
			if (!(obj is FormulaProjectMaterialStockConstraint))
				return false;

			// This compares exactly the five key parts that GetHashCode uses. String == is
			// ordinal, and int? == treats two nulls as equal. Use, limits, consumption, costs and
			// prices do not affect equality.
			if (((FormulaProjectMaterialStockConstraint)obj).MaterialTypedId.Equals(this.MaterialTypedId) &&
				((FormulaProjectMaterialStockConstraint)obj).DimensionId == this.DimensionId &&
				((FormulaProjectMaterialStockConstraint)obj).SiteId == this.SiteId &&
				((FormulaProjectMaterialStockConstraint)obj).DomainSubTypeName == this.DomainSubTypeName)
				return true;

			return false;
		}
	}
}
