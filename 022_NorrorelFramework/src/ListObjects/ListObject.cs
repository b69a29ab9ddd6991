/*
 * Base class for list rows. It holds the id, audit fields, an image override, the security state
 * and the Unblocked key and code. Each setter skips equal values and raises change notifications
 * for itself and for the computed properties that read it. Subclasses supply DisplayValue,
 * SecurityKey, DomainKey and the mapped domain type, and Image, DebugValue, AutomationId and the
 * typed id are derived from these. ConvertToObjectWithoutPermissions uses reflection to blank a
 * row's subclass data when the user lacks access. Computed members are marked JsonIgnore, so only
 * the stored values serialize.
 */
using System;
using System.Runtime.CompilerServices;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DomainObjects.Common;
using Norrorel.Framework.DomainObjects.Domainkeys;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Helpers;
using Newtonsoft.Json;

namespace Norrorel.Framework.ListObjects;

public abstract class ListObject : OverwritableObjectWithListObjects, IListObject, IHasImage, ICanBeBlockedBySecurity, IHasDomainKey, IHasUnblockedDomainKeyAndCode, ICanHaveOverviewObject
{
    private int _id;
    private string _createdBy;
    private DateTime _createdOn;
    private string _modifiedBy;
    private DateTime _modifiedOn;
    private NorrorelImage _overrideImage;
    private bool _blockedBySecurity;
    private EntityPermission _permission;
    private string _unblockedDomainKey;
    private string _unblockedCode;

    #region Overrides of ListObject

    public abstract string DisplayValue { get; }

    [JsonIgnore]
    public abstract string SecurityKey { get; }

    public abstract NorrorelDomainType GetMappedDomainType();

    [JsonIgnore]
    public abstract string DomainKey { get; }

    #endregion

    public int Id
    {
        get => _id;
        set
        {
            // Equal values return early, so setting the same id twice raises no notifications.
            if (_id == value)
            {
                return;
            }

            _id = value;
            // DebugValue includes Id, so its listeners are told as well.
            NotifyOfPropertyChange(nameof(DebugValue));
            NotifyOfPropertyChange(nameof(Id));
        }
    }

    public string CreatedBy
    {
        get => _createdBy;
        set
        {
            // Ordinal comparison is case-sensitive: changing "Admin" to "admin" counts as a change
            // and notifies.
            if (string.Equals(_createdBy, value, StringComparison.Ordinal))
            {
                return;
            }

            _createdBy = value;
            NotifyOfPropertyChange(nameof(CreatedBy));
        }
    }

    public DateTime CreatedOn
    {
        get => _createdOn;
        set
        {
            // DateTime.Equals compares ticks only and ignores Kind, so the same ticks with a
            // different Kind count as equal and raise no notification.
            if (DateTime.Equals(_createdOn, value))
            {
                return;
            }

            _createdOn = value;
            // CreatedOnLocalTime is computed from CreatedOn on each read, so it must be notified
            // with it.
            NotifyOfPropertyChange(nameof(CreatedOnLocalTime));
            NotifyOfPropertyChange(nameof(CreatedOn));
        }
    }

    [JsonIgnore]
    public DateTime CreatedOnLocalTime => this.ToLocalDateTimeSecure(CreatedOn);

    public string ModifiedBy
    {
        get => _modifiedBy;
        set
        {
            if (string.Equals(_modifiedBy, value, StringComparison.Ordinal))
            {
                return;
            }

            _modifiedBy = value;
            NotifyOfPropertyChange(nameof(ModifiedBy));
        }
    }

    public DateTime ModifiedOn
    {
        get => _modifiedOn;
        set
        {
            if (DateTime.Equals(_modifiedOn, value))
            {
                return;
            }

            _modifiedOn = value;
            NotifyOfPropertyChange(nameof(ModifiedOnLocalTime));
            NotifyOfPropertyChange(nameof(ModifiedOn));
        }
    }

    [JsonIgnore]
    public DateTime ModifiedOnLocalTime => this.ToLocalDateTimeSecure(ModifiedOn);

    [JsonIgnore]
    public virtual NorrorelTranslateToken DisplayToken => DisplayValue.AsToken();

    [JsonIgnore]
    public virtual NorrorelImage Image => OverrideImage ?? GetMappedDomainType()?.Image ?? NorrorelImage.NotSet;

    [JsonIgnore]
    public NorrorelImage OverrideImage
    {
        get => _overrideImage;
        set
        {
            // The static object.Equals handles a null on either side, so clearing an already null
            // override is a no-op.
            if (Equals(_overrideImage, value))
            {
                return;
            }

            _overrideImage = value;
            // Image reads OverrideImage, so it is notified first.
            NotifyOfPropertyChange(nameof(Image));
            NotifyOfPropertyChange(nameof(OverrideImage));
        }
    }

    #region Security

    [JsonIgnore]
    public bool BlockedBySecurity
    {
        get { return _blockedBySecurity; }
        set
        {
            if (_blockedBySecurity == value)
            {
                return;
            }

            _blockedBySecurity = value;
            NotifyOfPropertyChange(nameof(BlockedBySecurity));
        }
    }

    public EntityPermission Permission
    {
        get => _permission;
        set
        {
            if (_permission == value)
            {
                return;
            }

            _permission = value;
            // Each Has*Permission flag and DebugValue read Permission, so all of them are notified
            // before Permission itself.
            NotifyOfPropertyChange(nameof(HasReadPermission));
            NotifyOfPropertyChange(nameof(HasUpdatePermission));
            NotifyOfPropertyChange(nameof(HasDeletePermission));
            NotifyOfPropertyChange(nameof(DebugValue));
            NotifyOfPropertyChange(nameof(Permission));
        }
    }

    [JsonIgnore]
    public bool HasReadPermission => Permission.HasFlag(EntityPermission.Read);

    [JsonIgnore]
    public bool HasUpdatePermission => Permission.HasFlag(EntityPermission.Update);

    [JsonIgnore]
    public bool HasDeletePermission => Permission.HasFlag(EntityPermission.Delete);

    [JsonIgnore]
    public bool HasCreatePermission => throw new NotSupportedException("Create access does not apply for listobjects. Tried to filter listobjects on create access for a given domaintype? Then you should use FilterForGivenDomainTypeSecurityProperty!");

    /// <summary>
    /// Blanks the row for a user without access: the data of the concrete list type is cleared,
    /// the row is marked blocked with no permission, and its domain key and code are kept in the
    /// Unblocked properties (not for a row made up only to answer a retrieval by id).
    /// </summary>
    public virtual void ConvertToObjectWithoutPermissions(bool forRetrievalById = false)
    {
        // For a row built only to answer a retrieval by id, the Unblocked values are left as they
        // were.
        if (!forRetrievalById)
        {
            // These are read before the loop, which resets properties declared in subclasses, such
            // as Code in ListObjectWithCodeDesc, to null.
            UnblockedDomainKey = DomainKey;
            // This is null when the concrete row does not implement IHasCode.
            UnblockedCode = (this as IHasCode)?.Code;
        }

        // IsSubclassOf is false for ListObject itself, so only properties declared in derived
        // classes are reset. Id, the audit fields, Permission and the Unblocked values survive.
        // The properties must also be writable through a public setter and have no indexer.
        foreach (var property in GetType().GetProperties(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance)
                     .Where(p => p.DeclaringType != null && p.DeclaringType.IsSubclassOf(typeof(ListObject)) && p.CanWrite && p.SetMethod!.IsPublic && p.GetIndexParameters().Length == 0))
        {
            // Value types get their default through Activator.CreateInstance (0, false, a default
            // struct), and reference types get null.
            property.SetValue(this, property.PropertyType.IsValueType ? Activator.CreateInstance(property.PropertyType) : null);
        }

        // These are set after the loop, so their notifications come last and the row ends with
        // None permission and blocked.
        Permission = EntityPermission.None;
        BlockedBySecurity = true;
    }

    #endregion

    public NorrorelTypedId GetTypedId()
    {
        // Pairs the mapped domain type with Id. A subclass that maps a null type passes null on.
        return NorrorelTypedId.Create(GetMappedDomainType(), Id);
    }

    [JsonIgnore]
    public virtual string DisplayValueAsRelation => DisplayValue;

    public string UnblockedDomainKey
    {
        get => _unblockedDomainKey;
        set
        {
            if (string.Equals(_unblockedDomainKey, value, StringComparison.Ordinal))
            {
                return;
            }

            _unblockedDomainKey = value;
            NotifyOfPropertyChange(nameof(UnblockedDomainKey));
        }
    }

    public string UnblockedCode
    {
        get => _unblockedCode;
        set
        {
            if (string.Equals(_unblockedCode, value, StringComparison.Ordinal))
            {
                return;
            }

            _unblockedCode = value;
            NotifyOfPropertyChange(nameof(UnblockedCode));
        }
    }

    [JsonIgnore]
    public virtual string DebugValue => $"Id:{Id}, Perm:{(int)Permission}, Type:{GetType().Name}, DebugId:{DebugObjectId}";

    [JsonIgnore]
    public virtual string ListViewDisplayValue => DisplayValue;

    #region Overrides of OverwritableObjectWithListObjects

    [JsonIgnore]
    public virtual string CreatedByUserName { get; }

    [JsonIgnore]
    public virtual string ModifiedByUserName { get; }

    #endregion

    #region Overrides of Object

    public override string ToString()
    {
        // Any exception thrown by DisplayValue falls back to DebugValue, so ToString does not
        // throw when DisplayValue fails.
        try
        {
            return DisplayValue;
        }
        catch (Exception)
        {
            return DebugValue;
        }
    }

    #endregion

    /// <summary>
    /// Compares by Id, so Id 5 against Id 9 gives a negative result. If obj is null or not an
    /// IListObject, the argument is null and Int32.CompareTo returns 1, which places this row after
    /// it.
    /// </summary>
    public int CompareTo(object? obj)
    {
        int ownId = Id;
        return ownId.CompareTo((obj as IListObject)?.Id);
    }

    [JsonIgnore]
    public virtual string AutomationId => AutomationIdHelper.GetAutomationIdForDataRow(GetMappedDomainType()?.Name, DomainKey);
}
