/*
 * Holds one external-material constraint of a formula project as a change-notifying blob value,
 * identified by an external constraint id, a site id and an optional dimension id. Each setter
 * ignores a write of an unchanged value. Otherwise it stores the field and raises change
 * notifications for the property itself and for every derived property that reads it. Lookup
 * properties resolve their ids through GetListObject on every read, so they follow later id
 * changes. Limit and previous-solution members exist only to satisfy the shared interfaces: they
 * always read null, and their setters accept only null.
 */
using System;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjects.Domainkeys;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.ListObjects;
using Newtonsoft.Json;

namespace Bestmix.Domain.Blobs
{
	public class FormulaProjectExternalMaterialConstraint : BlobValue,
		IHasSite,
		IHasSiteId,
		IHasDimension,
		IHasNullableDimensionId,
		IHasUseMinMaxLowerUpperLimit,
		IHasMinMaxLowerUpperLimit,
		IHasMinMax,
		IHasVisualMinMax,
		IHasRestrictionSensitivity,
		IHasCostSensitivity,
		IHasDomainKey,
		IHasValue,
		IHasConsumption
	{
		private int _id;

		private int _siteId;

		private int? _dimensionId;

		private bool _use;

		private double? _minimum;

		private double? _visualMinimum;

		private double? _maximum;

		private double? _visualMaximum;

		private double? _consumption;

		private double? _visualConsumption;

		private double? _costUnit;

		private double? _costFrom;

		private double? _costTill;

		private double? _visualCostUnit;

		private double? _visualCostFrom;

		private double? _visualCostTill;

		/// <summary>
		/// Built from Id and SiteId, adding DimensionId only when it has a value, so a constraint
		/// without a dimension gets a two-part key instead of a key carrying a null third part.
		/// </summary>
		[JsonIgnore]
		public override string DomainKey => DimensionId.HasValue
			? CreateDomainKey(Id, SiteId, DimensionId)
			: CreateDomainKey(Id, SiteId);

		/// <summary>
		/// Used by Json.NET, which then fills the properties through their setters under the
		/// JsonProperty names, raising notifications as it goes.
		/// </summary>
		[JsonConstructor]
		public FormulaProjectExternalMaterialConstraint()
		{
		}

		/// <summary>
		/// Goes through the setters, so any key that differs from its default raises notifications.
		/// The collection's Find also builds an instance this way just to compute a DomainKey.
		/// </summary>
		public FormulaProjectExternalMaterialConstraint(int id, int siteId, int? dimensionId)
		{
			Id = id;
			SiteId = siteId;
			DimensionId = dimensionId;
		}

		[JsonProperty("Id")]
		[RequiredField]
		[DatabaseField]
		[ProtectedField]
		[DomainKeyField(1)]
		public int Id
		{
			get => _id;
			set
			{
				if (_id == value)
				{
					return;
				}

				_id = value;

				// DomainKey, ExternalConstraint and Code all derive from Id, and Code reads
				// through ExternalConstraint, so bindings on any of them must refresh as well.
				NotifyOfPropertyChange(nameof(DomainKey));
				NotifyOfPropertyChange(nameof(ExternalConstraint));
				NotifyOfPropertyChange(nameof(Code));
				NotifyOfPropertyChange(nameof(Id));
			}
		}

		/// <summary>
		/// Not serialized; only Id is stored, and the list object is looked up again on each read.
		/// </summary>
		[JsonIgnore]
		public ListExternalConstraint ExternalConstraint => GetListObject<ListExternalConstraint>(Id);

		[JsonIgnore]
		public string Code => ExternalConstraint.Code;

		[JsonProperty("SI")]
		[RequiredField]
		[DatabaseField]
		[FieldToken("Field_Site")]
		[ProtectedField]
		[DomainKeyField(2)]
		public int SiteId
		{
			get => _siteId;
			set
			{
				if (_siteId == value)
				{
					return;
				}

				_siteId = value;

				NotifyOfPropertyChange(nameof(DomainKey));
				NotifyOfPropertyChange(nameof(Site));
				NotifyOfPropertyChange(nameof(SiteId));
			}
		}

		[JsonIgnore]
		[FieldToken("Field_Site")]
		public ListSite Site => GetListObject<ListSite>(SiteId);

		[JsonProperty("Dim")]
		[DatabaseField]
		[FieldToken("Field_Dimension")]
		[ProtectedField]
		[DomainKeyField(3)]
		public int? DimensionId
		{
			get => _dimensionId;
			set
			{
				if (_dimensionId == value)
				{
					return;
				}

				_dimensionId = value;

				NotifyOfPropertyChange(nameof(DomainKey));
				NotifyOfPropertyChange(nameof(Dimension));
				NotifyOfPropertyChange(nameof(DimensionId));
			}
		}

		/// <summary>
		/// Passes the nullable DimensionId straight to the lookup, so a constraint with no
		/// dimension still goes through GetListObject.
		/// </summary>
		[JsonIgnore]
		[FieldToken("Field_Dimension")]
		public ListDimension Dimension => GetListObject<ListDimension>(DimensionId);

		/// <summary>
		/// HasConstraintDefined and HasValue both mirror HasRestrictionDefined, so the three always
		/// agree. That is why every setter feeding them notifies all three.
		/// </summary>
		[JsonIgnore]
		public bool HasConstraintDefined => HasRestrictionDefined;

		/// <summary>
		/// True when Use is off or either bound is set. For example, Use true with both bounds null
		/// gives false; Use false with both null gives true; Use true with Maximum 10 gives true.
		/// The collection's WithoutEmpty keeps only items where this is true.
		/// </summary>
		[JsonIgnore]
		public bool HasRestrictionDefined => !Use || Minimum != null || Maximum != null;

		[JsonIgnore]
		public bool HasValue => HasConstraintDefined;

		[JsonProperty("Use")]
		[FieldToken("Field_Use")]
		[DatabaseField]
		public bool Use
		{
			get => _use;
			set
			{
				if (_use == value)
				{
					return;
				}
				_use = value;

				// Use feeds HasRestrictionDefined, so all three flags may flip with it.
				NotifyOfPropertyChange(nameof(HasRestrictionDefined));
				NotifyOfPropertyChange(nameof(HasConstraintDefined));
				NotifyOfPropertyChange(nameof(HasValue));
				NotifyOfPropertyChange(nameof(Use));
			}
		}

		[JsonProperty("Min")]
		[FieldToken("Field_Min")]
		[DatabaseField]
		public double? Minimum
		{
			get => _minimum;
			set
			{
				if (_minimum == value)
				{
					return;
				}
				_minimum = value;

				NotifyOfPropertyChange(nameof(HasRestrictionDefined));
				NotifyOfPropertyChange(nameof(HasConstraintDefined));
				NotifyOfPropertyChange(nameof(HasValue));
				// RootMinimum reads Minimum directly, so its bindings must refresh too.
				NotifyOfPropertyChange(nameof(RootMinimum));
				NotifyOfPropertyChange(nameof(Minimum));
			}
		}

		/// <summary>
		/// Kept apart from Minimum: it affects neither HasRestrictionDefined nor RootMinimum, and
		/// it notifies only itself.
		/// </summary>
		public double? VisualMinimum
		{
			get => _visualMinimum;
			set
			{
				if (_visualMinimum == value)
				{
					return;
				}
				_visualMinimum = value;

				NotifyOfPropertyChange(nameof(VisualMinimum));
			}
		}

		[JsonProperty("Max")]
		[FieldToken("Field_Max")]
		[DatabaseField]
		public double? Maximum
		{
			get => _maximum;
			set
			{
				if (_maximum == value)
				{
					return;
				}

				_maximum = value;

				NotifyOfPropertyChange(nameof(HasRestrictionDefined));
				NotifyOfPropertyChange(nameof(HasConstraintDefined));
				NotifyOfPropertyChange(nameof(HasValue));
				NotifyOfPropertyChange(nameof(RootMaximum));
				NotifyOfPropertyChange(nameof(Maximum));
			}
		}

		public double? VisualMaximum
		{
			get => _visualMaximum;
			set
			{
				if (_visualMaximum == value)
				{
					return;
				}
				_visualMaximum = value;

				NotifyOfPropertyChange(nameof(VisualMaximum));
			}
		}

		/// <summary>
		/// The getter simply returns Minimum. The setter stores nothing; for a different value it
		/// only raises its own notification, leaving Minimum unchanged.
		/// </summary>
		[JsonIgnore]
		public double? RootMinimum
		{
			get => Minimum;
			set
			{
				if (RootMinimum == value)
				{
					return;
				}
				NotifyOfPropertyChange(nameof(RootMinimum));
			}
		}

		[JsonIgnore]
		public double? RootMaximum
		{
			get => Maximum;
			set
			{
				if (RootMaximum == value)
				{
					return;
				}
				NotifyOfPropertyChange(nameof(RootMaximum));
			}
		}
		/// <summary>
		/// Consumption and the cost values below stand alone: no other property reads them, so each
		/// setter notifies only its own name.
		/// </summary>
		public double? Consumption
		{
			get => _consumption;
			set
			{
				if (_consumption == value)
				{
					return;
				}
				_consumption = value;

				NotifyOfPropertyChange(nameof(Consumption));
			}
		}

		public double? VisualConsumption
		{
			get => _visualConsumption;
			set
			{
				if (_visualConsumption == value)
				{
					return;
				}
				_visualConsumption = value;

				NotifyOfPropertyChange(nameof(VisualConsumption));
			}
		}

		/// <summary>
		/// Always reads null. Assigning null returns early; any other value throws
		/// NotImplementedException.
		/// </summary>
		public double? VisualPreviousSolutionConsumption
		{
			get => null;
			set
			{
				if (VisualPreviousSolutionConsumption == value)
				{
					return;
				}

				throw new NotImplementedException(
					$"set {nameof(FormulaProjectExternalMaterialConstraint)}.{nameof(VisualPreviousSolutionConsumption)}");
			}
		}

		public double? CostUnit
		{
			get => _costUnit;
			set
			{
				if (_costUnit == value)
				{
					return;
				}
				_costUnit = value;
				NotifyOfPropertyChange(nameof(CostUnit));
			}
		}

		public double? CostFrom
		{
			get => _costFrom;
			set
			{
				if (_costFrom == value)
				{
					return;
				}
				_costFrom = value;

				NotifyOfPropertyChange(nameof(CostFrom));
			}
		}

		public double? CostTill
		{
			get => _costTill;
			set
			{
				if (_costTill == value)
				{
					return;
				}
				_costTill = value;

				NotifyOfPropertyChange(nameof(CostTill));
			}
		}

		public double? VisualCostUnit
		{
			get => _visualCostUnit;
			set
			{
				if (_visualCostUnit == value)
				{
					return;
				}
				_visualCostUnit = value;

				NotifyOfPropertyChange(nameof(VisualCostUnit));
			}
		}

		public double? VisualCostFrom
		{
			get => _visualCostFrom;
			set
			{
				if (_visualCostFrom == value)
				{
					return;
				}
				_visualCostFrom = value;

				NotifyOfPropertyChange(nameof(VisualCostFrom));
			}
		}

		public double? VisualCostTill
		{
			get => _visualCostTill;
			set
			{
				if (_visualCostTill == value)
				{
					return;
				}
				_visualCostTill = value;

				NotifyOfPropertyChange(nameof(VisualCostTill));
			}
		}

		/// <summary>
		/// Fixed type tag, independent of any field.
		/// </summary>
		[JsonIgnore]
		public NorrorelDomainType DomainType => BestmixDomainType.ExternalConstraint;
		/// <summary>
		/// Always null, like UpperLimit. Only a null assignment passes the equality guard; any
		/// other value throws.
		/// </summary>
		[JsonIgnore]
		public double? LowerLimit
		{
			get => null;
			set
			{
				if (LowerLimit == value)
				{
					return;
				}
				throw new NotImplementedException(
					$"set {nameof(FormulaProjectExternalMaterialConstraint)}.{nameof(LowerLimit)}");
			}
		}

		[JsonIgnore]
		public double? UpperLimit
		{
			get => null;
			set
			{
				if (UpperLimit == value)
				{
					return;
				}
				throw new NotImplementedException(
					$"set {nameof(FormulaProjectExternalMaterialConstraint)}.{nameof(UpperLimit)}");
			}
		}

		/// <summary>
		/// Always null; no field backs it.
		/// </summary>
		[JsonIgnore]
		public int? LimitTypeId => null;
	}
}
