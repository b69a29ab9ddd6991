/*
 * Records the link between one product and one communication route, together with a status name, a
 * set of label ids, a payload string and the time and sender of the last send. The ProductId and
 * CommunicationRouteId pair forms the domain key, and both are marked read-only once the entity
 * exists, while no folder-based security key is used. Product, CommunicationRoute, Status and
 * DisplayValue are computed on each read from stored ids or names, so setters that change those
 * inputs also announce every dependent property. CanSend and IsPublicApi carry no database-field
 * attribute and only combine into DoExport.
 */
using Norrorel.Framework;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.Enums;
using Norrorel.Framework.ListObjects;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.ListObjects.Formulas;
using Newtonsoft.Json;
using System;
using System.Linq;
using System.Linq.Expressions;


namespace Bestmix.Domain.DomainObjects
{
	/// <summary>Represents the Bestmix ProductCommunication</summary>
	public sealed class ProductCommunication
		: DomainObject
	{
		/// <summary>
		/// Declared as a foreign key to Product with a cascade delete action, and as the first part
		/// of the domain key.
		/// </summary>
		private int productId;
		private int communicationRouteId;
		private string statusName;
		private EntityIdBlobCollection labelIds;
		private string sendProductData;
		private Guid marker;
		private DateTime? sentOn;
		private string sentBy;
		private bool canSend;
		private bool isPublicApi;

		#region Constructors
		/// <summary>Initializes a new instance of the <see cref="ProductCommunication" /> class</summary>
		public ProductCommunication()
		{
			// A new instance starts with an empty collection bound to the Label domain type rather
			// than a null LabelIds.
			LabelIds = new EntityIdBlobCollection(BestmixDomainType.Label, Array.Empty<int>() );
		}
		#endregion

		#region Domain Key and Securitykey
		/// <summary>Returns the domainKey</summary>
		[JsonIgnore]
		public override string DomainKey => OverwritableObject.CreateDomainKey(ProductId, CommunicationRouteId);

		/// <summary>Returns the security key</summary>
		[JsonIgnore]
		public override string SecurityKey => Constants.SECURITYKEYNONE;
		#endregion

		#region Properties
		/// <summary>Returns the display value</summary>
		[JsonIgnore]
		public override string DisplayValue => ((ListObject)Product).DisplayValue;

		/// <summary>Column: ProductId</summary>
		[DatabaseField()]
		[DomainKeyField(1)]
		[ForeignKeyId( nameof(Product), NorrorelForeignKeyDeleteAction.Cascade )]
		[AlwaysAvailableField()]
		[RequiredField()]
		[FieldToken( "Field_Product" )]
		[ProtectedField()]
		[ReadOnlyForExistingEntity()]
		public int ProductId
		{
			get => productId;
			set
			{
				if ( productId == value )
					return;

				productId = value;
				// DomainKey, Product and DisplayValue are all derived from ProductId, so each is
				// announced before ProductId itself.
				NotifyOfPropertyChange( nameof( DomainKey ) );
				NotifyOfPropertyChange( nameof( Product ) );
				NotifyOfPropertyChange( nameof( DisplayValue ) );
				NotifyOfPropertyChange( nameof( ProductId ) );
			}
		}

		/// <summary>Lookup field to 'Product'</summary>
		[JsonIgnore()]
		[FieldToken("Field_Product")]
		[LookupEditField(10, "DescriptionOrNoDescription")]
		[OverviewField(10, "DescriptionOrNoDescription")]
		public ListProduct Product => GetListObject<ListProduct>(ProductId, true);

		/// <summary>Column: CommunicationRouteId</summary>
		[DatabaseField()]
		[DomainKeyField(2)]
		[AlwaysAvailableField()]
		[RequiredField()]
		[FieldToken( "Field_CommunicationRoute" )]
		[ProtectedField()]
		[ReadOnlyForExistingEntity()]
		public int CommunicationRouteId
		{
			get => communicationRouteId;
			set
			{
				if ( communicationRouteId == value )
					return;

				communicationRouteId = value;
				// DomainKey and the CommunicationRoute lookup both depend on this id and are
				// announced with it.
				NotifyOfPropertyChange( nameof( DomainKey ) );
				NotifyOfPropertyChange( nameof( CommunicationRoute ) );
				NotifyOfPropertyChange( nameof( CommunicationRouteId ) );
			}
		}

		/// <summary>Lookup field to 'CommunicationRoute'</summary>
		[JsonIgnore()]
		[FieldToken("Field_CommunicationRoute")]
		[LookupEditField(10, "DescriptionOrNoDescription")]
		[OverviewField(10, "DescriptionOrNoDescription")]
		public ListCommunicationRoute CommunicationRoute => GetListObject<ListCommunicationRoute>(CommunicationRouteId, true);

		/// <summary>Column: StatusName</summary>
		[DatabaseField()]
		[AlwaysAvailableField()]
		[FieldToken("Field_CommunicationRouteStatus")]
		[EnumNameField("Status")]
		public string StatusName
		{
			get => statusName;
			set
			{
				// Ordinal comparison is case-sensitive, so a value differing from the stored one
				// only in letter case still counts as a change and notifies.
				if ( string.Equals( statusName, value, StringComparison.Ordinal ) )
					return;
				statusName = value;
				// Status is looked up from StatusName on each read, so it must be announced
				// whenever the name changes.
				NotifyOfPropertyChange( nameof( Status ) );
				NotifyOfPropertyChange( nameof( StatusName ) );
			}
		}

		/// <summary>Represents the 'Status' field</summary>
		[JsonIgnore()]
		[FieldToken("Field_CommunicationRouteStatus")]
		[OverviewField( 11 )]
		public BestmixProductCommunicationStatus Status => BestmixProductCommunicationStatus.GetByName( StatusName );

		/// <summary>Column: SendProductData</summary>
		[DatabaseField]
		public string SendProductData
		{
			get => sendProductData;
			set
			{
				if ( string.Equals(sendProductData, value, StringComparison.Ordinal) )
					return;
				sendProductData = value;
				NotifyOfPropertyChange( nameof( SendProductData ) );
			}
		}

		/// <summary>Returns the created user display value</summary>
		[JsonIgnore]
		public override string CreatedByUserName => GetListObjectByDomainKey<ListUser>( OverwritableObject.CreateDomainKey( this.CreatedBy ) )?.Name ?? this.CreatedBy;

		/// <summary>Returns the modified user display value</summary>
		[JsonIgnore]
		public override string ModifiedByUserName => GetListObjectByDomainKey<ListUser>( OverwritableObject.CreateDomainKey( this.ModifiedBy ) )?.Name ?? this.ModifiedBy;

		/// <summary>Column: LabelIds</summary>
		[DatabaseField()]
		[RefMapId( 61 )]
		public EntityIdBlobCollection LabelIds
		{
			get => labelIds;
			set
			{
				// object.Equals returns true for two nulls and otherwise defers to the
				// collection's own Equals, which decides whether an equal but distinct instance
				// counts as unchanged.
				if ( object.Equals( labelIds, value ) )
					return;
				labelIds = value;
				NotifyOfPropertyChange( nameof( LabelIds ) );
			}
		}


		/// <summary>Column: Marker</summary>
		[DatabaseField]
		public Guid Marker
		{
			get => marker;
			set
			{
				// Guid comparison is by value, so reassigning the same identifier raises nothing.
				if ( marker == value )
					return;
				marker = value;
				NotifyOfPropertyChange( nameof( Marker ) );
			}
		}

		/// <summary>Column: SentOn</summary>
		[DatabaseField]
		[FieldToken("Field_SentOn")]
		public DateTime? SentOn
		{
			get => sentOn;
			set
			{
				// Nullable.Equals treats two nulls as equal, so clearing an already empty send
				// time raises nothing.
				if ( Nullable.Equals( sentOn, value ) )
					return;
				sentOn = value;
				NotifyOfPropertyChange( nameof( SentOn ) );
			}
		}

		/// <summary>Column: SentBy</summary>
		[DatabaseField]
		[FieldToken("Field_SentBy")]
		public string SentBy
		{
			get => sentBy;
			set
			{
				if ( string.Equals( sentBy, value, StringComparison.Ordinal ) )
					return;
				sentBy = value;
				NotifyOfPropertyChange( nameof( SentBy ) );
			}
		}

		///<summary>Transient</summary>
		[JsonIgnore]
		public bool DoExport => CanSend && !IsPublicApi;

		///<summary>Transient</summary>
		public bool CanSend
		{
			get => canSend;
			set
			{
				// Compares through the getter, which reads the same field as the assignment below.
				if ( CanSend == value)
					return;
				canSend = value;
				// DoExport is derived from this flag, so it is announced as well; without this,
				// bindings to DoExport would go stale.
				NotifyOfPropertyChange(nameof(DoExport));
				NotifyOfPropertyChange(nameof(CanSend));
			}
		}

		///<summary>Transient</summary>
		public bool IsPublicApi
		{
			get => isPublicApi;
			set
			{
				if ( isPublicApi == value )
					return;
				isPublicApi = value;
				// IsPublicApi also feeds DoExport, so both flag setters must announce it.
				NotifyOfPropertyChange(nameof(DoExport));
				NotifyOfPropertyChange(nameof(IsPublicApi));
			}
		}
		#endregion
	}
}
