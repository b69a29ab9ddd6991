/*
 * Describes each kind of domain entity as an enum-style value and links it to the CLR types that
 * represent it. SetDbEntityType, SetRowModelType, SetListObjectType and SetDomainObjectType each
 * fill one of four static lookups keyed by Type. GetByType reads these lookups, and the two
 * Validate methods cross-check them, so validation only sees types registered before it runs.
 * Category and NavigationCategory resolve from stored names on first read, and GetByRefMapId
 * builds its own id cache from GetAll on first use.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Attributes.EnumFieldAttributes;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using JsonIgnore = Newtonsoft.Json.JsonIgnoreAttribute;
using EnumFieldAttribute = Norrorel.Framework.Attributes.EnumFieldAttributes;

namespace Norrorel.Framework.NorrorelEnums
{
	public class NorrorelDomainType : NorrorelEnum, IHasTranslateToken, IHasDisplaySequence, IHasUserSettingCategory, DomainObjectInterfaces.IHasRefMapId
	{
		/// <summary>
		/// RefMap, Session and WorkingCopy are all System-category types that are hidden from
		/// navigation and marked RefMapIgnore; only WorkingCopy gives default singular and plural
		/// translations.
		/// </summary>
		[ImageName("None"), Attributes.EnumFieldAttributes.MapsToDomainObject(typeof(DomainObjects.System.RefMap)), Attributes.EnumFieldAttributes.MapsToListObject(typeof(ListObjects.ListRefMap)), Attributes.EnumFieldAttributes.DomainCategory("System"), ShowInNavigation(false)]
		[DefaultTranslation(null), DefaultTranslationPlural(null)]
		[UserSettingCategory("General")][RefMapIgnore]
		public static NorrorelDomainType RefMap;

		[ImageName("None")]
		[Attributes.EnumFieldAttributes.MapsToDomainObject(typeof(DomainObjects.System.Session))]
		[Attributes.EnumFieldAttributes.MapsToListObject(typeof(ListObjects.ListSession))]
		[Attributes.EnumFieldAttributes.DomainCategory("System")]
		[ShowInNavigation(false)]
		[DefaultTranslation(null), DefaultTranslationPlural(null)]
		[UserSettingCategory("General")]
		[RefMapIgnore]
		public static NorrorelDomainType Session;

		[ImageName("None")]
		[Attributes.EnumFieldAttributes.MapsToDomainObject(typeof(DomainObjects.System.WorkingCopy))]
		[Attributes.EnumFieldAttributes.MapsToListObject(typeof(ListObjects.ListWorkingCopy))]
		[Attributes.EnumFieldAttributes.DomainCategory("System")]
		[ShowInNavigation(false)]
		[DefaultTranslation("Working copy"), DefaultTranslationPlural("Working copies")]
		[UserSettingCategory("General")][RefMapIgnore]
		public static NorrorelDomainType WorkingCopy;
		
		/// <summary>
		/// Starts as an empty list, so HasDomainSubTypes is false until subtypes are added; only
		/// this class or its subclasses can replace the list.
		/// </summary>
		public List<NorrorelDomainSubType> PossibleDomainSubTypes { get; protected set; } = new();

		public NorrorelTranslateToken TranslateToken { get; set; }
		public NorrorelTranslateToken AllEntitiesToken { get; set; }
		public double? DisplaySequence { get; set; }
		public bool ShowInNavigation { get; set; }
		public string AutomationIDName { get; set; }
		/// <summary>
		/// Key for GetByRefMapId; a value of -1 keeps the type out of that lookup.
		/// </summary>
		public short RefMapId { get; set; }
		public bool RefMapIgnore { get; set; }
		private static Dictionary<short, NorrorelDomainType> _domainTypesByRefmapId;
		/// <summary>
		/// If IsNullOrEmpty reports the cache unset, it is filled from GetAll, skipping RefMapId
		/// -1. Two types with the same RefMapId make ToDictionary throw ArgumentException, and an
		/// id missing from the cache makes the indexer throw KeyNotFoundException rather than
		/// return null. Types registered after the cache is filled are not added to it.
		/// </summary>
		public static NorrorelDomainType GetByRefMapId(short refmapId)
		{
			if (_domainTypesByRefmapId.IsNullOrEmpty())
				_domainTypesByRefmapId = GetAll().Where(x => x.RefMapId != -1).ToDictionary(x => x.RefMapId,x => x);
			return _domainTypesByRefmapId[refmapId];
		}

		//Permission options
		public bool ShowInSecurity { get; set; }
		public Dictionary<string, Enums.EntityPermission> Features { get; set; }
		
		
		public bool IgnoreDataPermission { get; set; }
		public bool HasSystemGrantedCreateDeletePermissions { get; set; }
		public bool DataPermissionCanBeInherited { get; set; }

		public string LinkedToPrimaryDomainTypeName { get; set; }

		public string PermissionsTokenName { get; set; }
		public string PermissionsImageName { get; set; }
		public bool PermissionsManagedByPrimaryDomainType { get; set; }
		public Dictionary<string, int> ManagesLinkedDomainTypePermissionsDict { get; set; }
		/// <summary>
		/// Derived rather than stored: true when ManagesLinkedDomainTypePermissionsDict has
		/// entries.
		/// </summary>
		public bool ManagesLinkedDomainTypePermissions { get => !ManagesLinkedDomainTypePermissionsDict.IsNullOrEmpty(); }
		public Enums.SecurityDataPermissionMode PossibleDataPermissionModes { get; set; }
		public Enums.SecurityDataPermissionMode DefaultDataPermissionMode { get; set; }
		public bool ExcludeSystemEntitiesForPermissionPerId { get; set; }
		public bool AllowDeleteEntityReferenceInPrivateEntities { get; set; }


		//RepositoryModel
		public Type DatabaseEntityType { get; set; }
		public Type RowModelType { get; set; }
		public Type DomainObjectType { get; private set; }
		public Type DomainObjectTypeMappedToDatabase { get; private set; }

		public Type ListObjectType { get; private set; }
		public Type RepresentedDomainType { get; private set; }
		public NorrorelUserSettingCategory UserSettingCategory { get; set; }

		public string CategoryName { get; set; }
		private NorrorelDomainCategory _category;
		/// <summary>
		/// Resolved by name on first read and then cached, so a later change to CategoryName is
		/// ignored; a name that resolves to null is looked up again on each read.
		/// </summary>
		public NorrorelDomainCategory Category { get { return _category ?? (_category = NorrorelDomainCategory.GetByName(CategoryName)); } }

		internal string NavigationCategoryName { get; set; }
		private NorrorelDomainNavigationCategory _navigationCategory;
		public NorrorelDomainNavigationCategory NavigationCategory { get { return _navigationCategory ?? (_navigationCategory = NorrorelDomainNavigationCategory.GetByName(NavigationCategoryName)); } }
		public NorrorelTranslateToken TranslateTokenPlural { get; set; }
		[JsonIgnore]
		public string PluralName
		{
			// Reads the translated value of TranslateTokenPlural and is excluded from JSON
			// serialisation.
			get { return TranslateTokenPlural.TokenTranslatedValue; }
		}
		public bool HasDomainSubTypes
		{
			get { return !PossibleDomainSubTypes.IsNullOrEmpty(); }
		}
		public string RequiresFunctionPermissionName { get; internal set; }





		/// <summary>
		/// Each registration overwrites any earlier mapping for the same Type, so the last domain
		/// type to claim a database entity type wins; an entity type given earlier to this domain
		/// type stays in the mapper.
		/// </summary>
		public void SetDbEntityType(Type dbEntityType)
		{
			DatabaseEntityTypeMapper[dbEntityType] = this;
			DatabaseEntityType = dbEntityType;  
		}
		public void SetRowModelType(Type rowModelType)
		{
			RowModelTypeMapper[rowModelType] = this;
			RowModelType =  rowModelType;  
		}
		public void SetListObjectType(Type listObjectType)
		{
			ListObjectTypeMapper[listObjectType] = this;
			ListObjectType = listObjectType;  
		}
		/// <summary>
		/// Registers the domain object type for GetByType and for the database validation; the
		/// database-mapped type is stored but not added to any lookup.
		/// </summary>
		public void SetDomainObjectType(Type domainObjectType, Type domainObjectTypeMappedToDatabase = null)
		{
			DomainTypeMapper[domainObjectType] = this;
			DomainObjectType = domainObjectType;
			DomainObjectTypeMappedToDatabase = domainObjectTypeMappedToDatabase;
		}
		public void SetRepresentedType(Type domainType, Type representedDomainType) { RepresentedDomainType = representedDomainType; }

		/// <summary>
		/// Static reverse lookups from a CLR type to its domain type, filled by the Set methods
		/// above and shared across the process.
		/// </summary>
		public readonly static Dictionary<Type, NorrorelDomainType> DomainTypeMapper = new Dictionary<Type, NorrorelDomainType>();
		public readonly static Dictionary<Type, NorrorelDomainType> DatabaseEntityTypeMapper = new Dictionary<Type, NorrorelDomainType>();
		public readonly static Dictionary<Type, NorrorelDomainType> RowModelTypeMapper =  new Dictionary<Type, NorrorelDomainType>();
		public readonly static Dictionary<Type, NorrorelDomainType> ListObjectTypeMapper =  new Dictionary<Type, NorrorelDomainType>();

		/// <summary>
		/// Checks both directions: every non-DomainOnly domain type needs a registered database
		/// entity, and every registered entity needs a registered domain object type. The first gap
		/// throws NorrorelException.
		/// </summary>
		public static void ValidateDbEntityMapping()
		{
			foreach (var pair in DomainTypeMapper.Values)
			{
				// Category is resolved from CategoryName here, so DomainOnly types may have no
				// database entity.
				if (pair.Category != NorrorelDomainCategory.DomainOnly)
				{
					if (pair.DatabaseEntityType == null)
						throw new NorrorelException(NorrorelExceptionCode.Enums, "No DbEntityType linked to DomainType " + pair.DomainObjectType.Name + " ");

					// DatabaseEntityType has a public setter, so it can be set without calling
					// SetDbEntityType; this check catches a type assigned that way.
					if (!DatabaseEntityTypeMapper.ContainsKey(pair.DatabaseEntityType))
						throw new NorrorelException(NorrorelExceptionCode.Enums, "No DbEntityType mapping found for " + pair.DatabaseEntityType.Name + " ");
				}
			}

			foreach (var pair in DatabaseEntityTypeMapper.Values)
			{
				if (pair.DomainObjectType == null)
					throw new NorrorelException(NorrorelExceptionCode.Enums, "No DomainType linked to DomainType " + pair.DatabaseEntityType.Name + " ");

				if (!DomainTypeMapper.ContainsKey(pair.DomainObjectType))
					throw new NorrorelException(NorrorelExceptionCode.Enums, "No DomainType mapping found for " + pair.DomainObjectType.Name + " ");
			}
		}
		public static void ValidateRowModelMapping()
		{
			// Walks every domain type that called SetRowModelType and requires it to have a domain
			// object type that is itself registered in DomainTypeMapper.
			foreach (var pair in RowModelTypeMapper.Values)
			{
				if (pair.RowModelType == null)
					throw new NorrorelException(NorrorelExceptionCode.Enums, "No RowModelType linked to DomainType " + pair.RowModelType.Name + " ");

				if (pair.DomainObjectType == null)
					throw new NorrorelException(NorrorelExceptionCode.Enums, "No DomainType linked to DomainType " + pair.RowModelType.Name + " ");

				if (!DomainTypeMapper.ContainsKey(pair.DomainObjectType))
					throw new NorrorelException(NorrorelExceptionCode.Enums, "No DomainType mapping found for " + pair.DomainObjectType.Name + " ");
			}
		}
		/// <summary>
		/// Tries the exact name first; if that finds nothing, a name starting with List is retried
		/// without the prefix, so ListSession resolves to Session. A null name then returns null.
		/// </summary>
		public static NorrorelDomainType GetByName(string name)
		{
			var domainType = GetByName<NorrorelDomainType>(name);
			if (domainType == null)
			{
				if (name == null || !name.StartsWith("List")) return null;
				domainType = GetByName<NorrorelDomainType>(name.Substring(("List".Length)));
			}
			return domainType;
		}
		public static List<NorrorelDomainType> GetAll()
		{
			// Sorted by DisplaySequence; types without one come first, because null sorts lowest
			// for nullable doubles.
			return GetAll<NorrorelDomainType>().OrderBy(x => x.DisplaySequence).ToList();
		}
		/// <summary>
		/// Uses the same ordering as GetAll but returns a deferred sequence, so the sort runs each
		/// time the result is enumerated.
		/// </summary>
		public static IEnumerable<NorrorelDomainType> GetAll2()
		{
			return GetAll2<NorrorelDomainType>().OrderBy(x => x.DisplaySequence);
		}

		public static NorrorelDomainType GetByType<T>()
		{
			return GetByType(typeof(T));
		}
		/// <summary>
		/// Checks the domain object, list object and database entity lookups in that order and
		/// returns the first match. Row model types are not consulted, and a null or unknown type
		/// gives null.
		/// </summary>
		public static NorrorelDomainType GetByType(Type objectType)
		{
			if (objectType == null)
				return null;

			if (DomainTypeMapper.ContainsKey(objectType))
			{
				return DomainTypeMapper[objectType];
			}
			else if (ListObjectTypeMapper.ContainsKey(objectType))
			{
				return ListObjectTypeMapper[objectType];
			}
			else if (DatabaseEntityTypeMapper.ContainsKey(objectType))
			{
				return DatabaseEntityTypeMapper[objectType];
			}
			return null;
		}
		public static IList<NorrorelDomainType> GetDomainTypesForDomainCategory(NorrorelDomainCategory category)
		{
			// Compares Category against the given value by reference and keeps the DisplaySequence
			// order.
			return GetAll().Where(x => x.Category == category).OrderBy(x => x.DisplaySequence).ToList();
		}
	}
}
