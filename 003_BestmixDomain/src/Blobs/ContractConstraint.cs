/*
 * Holds one minimum/maximum restriction for a site and an optional dimension as a blob value.
 * Within its collection it is keyed by the pair (SiteId, DimensionId) through DomainKey. Each
 * setter returns early when the value is unchanged. Otherwise it stores the value and raises
 * notifications for the property and for everything computed from it, so bindings on DomainKey,
 * Site, Dimension and HasValue stay current. HasValue is the emptiness test that
 * ContractConstraintCollection.WithoutEmpty filters on: it is true when Use is false, and when Use
 * is true it needs Minimum or Maximum to be set.
 */
using Norrorel.Framework;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Blobs;
using Bestmix.Domain.ListObjects;
using Newtonsoft.Json;

namespace Bestmix.Domain.Blobs
{
	/// <summary>
	/// Blob waarde voor een restrictie.
	/// </summary>
	public sealed class ContractConstraint : BlobValue, DomainObjectInterfaces.IHasSite, DomainObjectInterfaces.IHasSiteId, DomainObjectInterfaces.IHasDimension, DomainObjectInterfaces.IHasNullableDimensionId
	{
		private int _siteId;

		private int? _dimensionId;

		private bool _use;

		private double? _minimum;

		private double? _visualMinimum;

		private double? _maximum;

		private double? _visualMaximum;

		/// <summary>
		/// The key is rebuilt on every read from SiteId and DimensionId, so changing either part
		/// changes the key. Both setters raise a DomainKey notification for that reason.
		/// </summary>
		[JsonIgnore]
        public override string DomainKey
        {
            get { return CreateDomainKey(SiteId, DimensionId); }
        }

		[JsonConstructor]
		public ContractConstraint()
		{
		}

		/// <summary>
		/// Sets only the two key fields. ContractConstraintCollection.Find builds a probe object
		/// this way and looks up the DomainKey it produces.
		/// </summary>
		public ContractConstraint(int siteId, int? dimensionId)
		{
			SiteId = siteId;
			DimensionId = dimensionId;
		}

		/// <summary>
		/// Site Id
		/// </summary>
		[RequiredField]
		[DomainKeyField(1)]
		[ProtectedField]
		[DatabaseField]
		[Norrorel.Framework.Attributes.FieldToken("Field_Site")]
		[JsonProperty("SI")]
		public int SiteId
		{
			get { return _siteId; }
			set
			{
				if (_siteId == value)
				{
					return;
				}
				_siteId = value;

				// DomainKey and Site are computed from SiteId, so they are announced before SiteId
				// itself.
				NotifyOfPropertyChange(nameof(DomainKey));
				NotifyOfPropertyChange(nameof(Site));
				NotifyOfPropertyChange(nameof(SiteId));
			}
		}

		/// <summary>
		/// Gets the site.
		/// </summary>
		[JsonIgnore]
		[Norrorel.Framework.Attributes.FieldToken("Field_Site")]
		public ListSite Site
        {
			get
			{
                // Looked up by id on each read rather than held in a field.
                return GetListObject<ListSite>(SiteId);
			}
        }

		/// <summary>
		/// Dimension Id
		/// </summary>
		[RequiredField]
		[DomainKeyField(2)]
		[ProtectedField]
		[DatabaseField]
		[Norrorel.Framework.Attributes.FieldToken("Field_Dimension")]
		[JsonProperty("DI")]
		public int? DimensionId
		{
			get { return _dimensionId; }
			set
			{
				// Nullable comparison: null equals null, while null against 3 counts as a change.
				if (_dimensionId == value)
				{
					return;
				}
				_dimensionId = value;

				NotifyOfPropertyChange(nameof(DomainKey));

				NotifyOfPropertyChange(nameof(Dimension));
				NotifyOfPropertyChange( () => DimensionId );
			}
		}

		/// <summary>
		/// Gets the dimension.
		/// </summary>
		[JsonIgnore]
		[Norrorel.Framework.Attributes.FieldToken("Field_Dimension")]
		public ListDimension Dimension
        {
			get
			{
				return GetListObject<ListDimension>(DimensionId);
			}
        }

		/// <summary>
		/// Gebruik het minimum of maximum.
		/// </summary>
		[JsonProperty("Use")]
		[DatabaseField]
		[Norrorel.Framework.Attributes.FieldToken("Field_Use")]
		public bool Use
		{
			get { return _use; }
			set
			{
				if (_use == value)
				{
					return;
				}
				_use = value;

				// HasValue depends on Use. For example, Use true with Minimum and Maximum both
				// null gives false, and switching Use to false makes it true, so anything bound to
				// HasValue must re-evaluate.
				NotifyOfPropertyChange(() => HasValue);
				NotifyOfPropertyChange( () => Use );
			}
		}

		/// <summary>
		/// Minimum waarde.
		/// </summary>
		[JsonProperty("Min")]
		[DatabaseField]
		[Norrorel.Framework.Attributes.FieldToken("Field_Min")]
		public double? Minimum
		{
			get { return _minimum; }
			set
			{
				if (_minimum == value)
				{
					return;
				}
				_minimum = value;
				
				// With Use true and Maximum null, setting Minimum from null to 5 flips HasValue
				// from false to true.
				NotifyOfPropertyChange(() => HasValue);
				NotifyOfPropertyChange( () => Minimum );
			}
		}

		/// <summary>
		/// Minimum waarde.
		/// </summary>
		public double? VisualMinimum
		{
			// Carries no JsonProperty or DatabaseField attribute and does not feed HasValue, so a
			// change raises only its own notification.
			get { return _visualMinimum; }
			set
			{
				if (_visualMinimum == value)
				{
					return;
				}
				_visualMinimum = value;
				
				NotifyOfPropertyChange( () => VisualMinimum );
			}
		}

		/// <summary>
		/// Maximum waarde.
		/// </summary>
		[JsonProperty("Max")]
		[DatabaseField]
		[Norrorel.Framework.Attributes.FieldToken("Field_Max")]
		public double? Maximum
		{
			get { return _maximum; }
			set
			{
				if (_maximum == value)
				{
					return;
				}
				_maximum = value;
				
				NotifyOfPropertyChange(() => HasValue);
				NotifyOfPropertyChange( () => Maximum );
			}
		}

		/// <summary>
		/// Maximum waarde.
		/// </summary>
		public double? VisualMaximum
		{
			get { return _visualMaximum; }
			set
			{
				if (_visualMaximum == value)
				{
					return;
				}
				_visualMaximum = value;
				
				NotifyOfPropertyChange( () => VisualMaximum );
			}
		}

		/// <summary>
		/// Indicates if an actual value is present (not empty)
		/// </summary>
		[JsonIgnore]
		public bool HasValue => Use ? (Minimum != null || Maximum != null) : true; //Als Use false is is de constraint altijd relevant ookal staat Minimum en maximum op null
	}
}
