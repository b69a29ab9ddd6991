/*
 * Models a forecast list domain object that belongs either to one customer or to no customer, with
 * a sub type of general or consolidated. CustomerId drives the domain key, security key, display
 * texts and permission version. Because those values are computed on read, the CustomerId setter
 * raises change notifications for each of them. The list holds two persisted forecast value
 * collections and a selection collection, which the marking methods walk to flag children as new
 * or saved. It also holds a ForecastValues collection that those methods leave alone.
 */
namespace Bestmix.Domain.DomainObjects
{
  using Norrorel.Framework.NorrorelEnums;
  using Norrorel.Framework.Attributes;
  using Norrorel.Framework.Attributes.DomainPropertyAttributes;
  using Norrorel.Framework.DomainObjectInterfaces;
  using Norrorel.Framework.Extensions;
  using Norrorel.Framework.Helpers;
  using Bestmix.Domain.NorrorelEnums;
  using Bestmix.Domain.NorrorelEnums.PermissionVersions;
  using Bestmix.Domain.Blobs;
  using Bestmix.Domain.ListObjects;
  using Bestmix.Domain.TranslateTokens;
  using Newtonsoft.Json;
  using System;

  public sealed class ForecastList : DomainObjectWithCodeDescFolder, Bestmix.Domain.DomainObjectInterfaces.IHasCustomer, IHasCustomerId, IHasPermissionVersion, IParentDomainObject
  {
    /// <summary>
    /// New lists start as the general sub type until DomainSubTypeName is set.
    /// </summary>
    private string _domainSubTypeName = BestmixForecastListType.General.Name;
    private int _customerId;
    private ForecastValueCollection _persistedRecipeForecastListValues;
    private ForecastValueCollection _persistedRationForecastListValues;
    private ForecastListSelectionCollection _forecastListSelections;
    private ForecastValueCollection _forecastValues;

    /// <summary>
    /// The persisted collections and selections start empty so the child-marking methods can
    /// iterate them without null checks. ForecastValues starts empty too: the meta model requires
    /// every blob collection of a domain type to be an empty collection after construction.
    /// </summary>
    public ForecastList()
    {
      this.PersistedRecipeForecastListValues = new ForecastValueCollection();
      this.PersistedRationForecastListValues = new ForecastValueCollection();
      this.ForecastListSelections = new ForecastListSelectionCollection();
      this.ForecastValues = new ForecastValueCollection();
    }

    [JsonIgnore]
    public override string DomainKey
    {
      get
      {
        // Two lists with the same code but different customers get different keys, since the
        // customer id is part of the key.
        return CreateDomainKey(this.Code, this.CustomerId);
      }
    }

    [JsonIgnore]
    public override string SecurityKey
    {
      get
      {
        // Combines folder and customer, so changing either one changes the security key.
        return CreateSecurityKey(this.FolderId, this.CustomerId);
      }
    }

    [ProtectedField]
    [ReadOnlyForExistingEntity]
    [DomainKeyField(2)]
    [ExcludeForPermissionVersion("General")]
    [AuthorizeValueForVersionExclude(-1, "General")]
    [DatabaseField]
    [AlwaysAvailableField]
    [RequiredField]
    [FieldToken("Field_Customer")]
    public int CustomerId
    {
      get
      {
        return this._customerId;
      }
      set
      {
        // Assigning the current value returns early and raises no notifications.
        if (this._customerId == value)
          return;
        this._customerId = value;
        // Each property announced here is computed from CustomerId on read and stores nothing, so
        // it must be announced here or bound views keep showing the old value.
        this.NotifyOfPropertyChange("DomainKey");
        this.NotifyOfPropertyChange("SecurityKey");
        this.NotifyOfPropertyChange("Customer");
        this.NotifyOfPropertyChange("DisplayValue");
        this.NotifyOfPropertyChange("ListViewDisplayValue");
        this.NotifyOfPropertyChange("CustomerPermissionVersionName");
        this.NotifyOfPropertyChange("CustomerPermissionVersion");
        this.NotifyOfPropertyChange("PermissionVersionName");
        this.NotifyOfPropertyChange(nameof (CustomerId));
      }
    }

    [JsonIgnore]
    [LookupEditField(11.0, new string[] {"DescriptionOrNoDescription"})]
    [FieldToken("Field_Customer")]
    [OverviewField(11.0, new string[] {"DescriptionOrNoDescription"})]
    public ListCustomer Customer
    {
      get
      {
        // Looked up by id on every read, so it follows CustomerId without any cached copy.
        return this.GetListObject<ListCustomer>(new int?(this.CustomerId));
      }
    }

    [JsonIgnore]
    public override string DisplayValue
    {
      get
      {
        // Example: code FL1, description Spring and CustomerId 7 whose customer description is
        // Farm gives FL1 - Spring - followed by the translated customer label and Farm; CustomerId
        // -1 gives just FL1 - Spring.
        return this.Code + " - " + this.DescriptionOrNoDescription + (this.CustomerId == -1 ? "" : " - " + BestmixToken.Field_Customer.TokenTranslatedValue + " " + this.Customer?.DescriptionOrNoDescription);
      }
    }

    [JsonIgnore]
    public string ListViewDisplayValue
    {
      get
      {
        // Same rule as DisplayValue but with the customer in brackets: FL1 - Spring (Farm), or FL1
        // - Spring when CustomerId is -1.
        return this.Code + " - " + this.DescriptionOrNoDescription + (this.CustomerId == -1 ? "" : " (" + this.Customer?.DescriptionOrNoDescription + ")");
      }
    }

    [DatabaseField]
    [RefMapIgnore]
    public ForecastValueCollection PersistedRecipeForecastListValues
    {
      get
      {
        return this._persistedRecipeForecastListValues;
      }
      set
      {
        // Compares the collection objects, so assigning the same instance raises no notification,
        // and changes made inside the collection are not reported by this setter.
        if (object.Equals((object) this._persistedRecipeForecastListValues, (object) value))
          return;
        this._persistedRecipeForecastListValues = value;
        this.NotifyOfPropertyChange(nameof (PersistedRecipeForecastListValues));
      }
    }

    [RefMapIgnore]
    [DatabaseField]
    public ForecastValueCollection PersistedRationForecastListValues
    {
      get
      {
        return this._persistedRationForecastListValues;
      }
      set
      {
        if (object.Equals((object) this._persistedRationForecastListValues, (object) value))
          return;
        this._persistedRationForecastListValues = value;
        this.NotifyOfPropertyChange(nameof (PersistedRationForecastListValues));
      }
    }

    [RefMapIgnore]
    [DatabaseField]
    public ForecastListSelectionCollection ForecastListSelections
    {
      get
      {
        return this._forecastListSelections;
      }
      set
      {
        if (object.Equals((object) this._forecastListSelections, (object) value))
          return;
        this._forecastListSelections = value;
        this.NotifyOfPropertyChange(nameof (ForecastListSelections));
      }
    }

    /// <summary>
    /// Unlike the three collections above, this one carries no DatabaseField or RefMapIgnore
    /// attribute and is not touched by the marking methods.
    /// </summary>
    public ForecastValueCollection ForecastValues
    {
      get
      {
        return this._forecastValues;
      }
      set
      {
        if (object.Equals((object) this._forecastValues, (object) value))
          return;
        this._forecastValues = value;
        this.NotifyOfPropertyChange(nameof (ForecastValues));
      }
    }

    [JsonIgnore]
    [AlwaysAvailableField]
    [PermissionVersionProperty(0, typeof (HasCustomerPermissionVersion))]
    public string CustomerPermissionVersionName
    {
      get
      {
        // A CustomerId of -1 maps to the general version, 0 maps to null, and any other id maps to
        // the customer version.
        switch (this.CustomerId)
        {
          case -1:
            return HasCustomerPermissionVersion.General.Name;
          case 0:
            return (string) null;
          default:
            return HasCustomerPermissionVersion.Customer.Name;
        }
      }
    }

    [JsonIgnore]
    public HasCustomerPermissionVersion CustomerPermissionVersion
    {
      get
      {
        return HasCustomerPermissionVersion.GetByName(this.CustomerPermissionVersionName);
      }
    }

    [JsonIgnore]
    public string PermissionVersionName
    {
      get
      {
        // Null whenever CustomerPermissionVersion yields null.
        return this.CustomerPermissionVersion?.Name;
      }
    }

    [ProtectedField]
    [RequiredField]
    [ReadOnlyForExistingEntity]
    [DatabaseField]
    [AlwaysAvailableField]
    [FieldToken("Field_ForecastListType")]
    [EnumNameField("DomainSubType")]
    public string DomainSubTypeName
    {
      get
      {
        return this._domainSubTypeName;
      }
      set
      {
        // Ordinal comparison, so names that differ only in case count as a change.
        if (string.Equals(this._domainSubTypeName, value, StringComparison.Ordinal))
          return;
        this._domainSubTypeName = value;
        // DomainSubType, IsGeneral and IsConsolidated are derived from this name on read, so they
        // are announced together.
        this.NotifyOfPropertyChange("DomainSubType");
        this.NotifyOfPropertyChange("IsGeneral");
        this.NotifyOfPropertyChange("IsConsolidated");
        this.NotifyOfPropertyChange(nameof (DomainSubTypeName));
      }
    }

    [JsonIgnore]
    [FieldToken("Field_ForecastListType")]
    [OverviewField(12.0)]
    [LookupEditField(12.0)]
    public NorrorelDomainSubType DomainSubType
    {
      get
      {
        return NorrorelDomainSubType.GetByName(this.DomainSubTypeName);
      }
    }

    [JsonIgnore]
    public bool IsGeneral
    {
      get
      {
        // A name that is neither general nor consolidated makes both IsGeneral and IsConsolidated
        // false.
        return this.DomainSubTypeName == BestmixForecastListType.General.Name;
      }
    }

    [JsonIgnore]
    public bool IsConsolidated
    {
      get
      {
        return this.DomainSubTypeName == BestmixForecastListType.Consolidated.Name;
      }
    }

    public void MarkChildDomainObjectsAsNew()
    {
      // Covers the two persisted value collections and the selections; ForecastValues is not
      // marked.
      this.PersistedRecipeForecastListValues.ForEach<ForecastValue>((Action<ForecastValue>) (x => x.MarkAsNew()));
      this.PersistedRationForecastListValues.ForEach<ForecastValue>((Action<ForecastValue>) (x => x.MarkAsNew()));
      this.ForecastListSelections.ForEach<ForecastListSelection>((Action<ForecastListSelection>) (x => x.MarkAsNew()));
    }

    public void MarkChildDomainObjectsAsSaved()
    {
      // Each child receives this list's Id as it stands at call time, so the list's own Id should
      // already be assigned.
      this.PersistedRecipeForecastListValues.ForEach<ForecastValue>((Action<ForecastValue>) (x => x.MarkAsSaved(this.Id)));
      this.PersistedRationForecastListValues.ForEach<ForecastValue>((Action<ForecastValue>) (x => x.MarkAsSaved(this.Id)));
      this.ForecastListSelections.ForEach<ForecastListSelection>((Action<ForecastListSelection>) (x => x.MarkAsSaved(this.Id)));
    }
  }
}
