/*
 * Holds one saved configuration: its type names, its owner, its selections and settings, and a
 * JSON payload with its runtime type. Seven type names together resolve to a composed type, and
 * each typed property is looked up by name on every read rather than cached. Each setter returns
 * early when the value is unchanged; otherwise it stores the value and raises change notifications
 * for itself and for the computed properties that read it. Privacy follows from whether UserId is
 * set. The report ids to process come from either the selections or the settings, depending on
 * Settings.AutoPrintReport.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Norrorel.Framework;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using Newtonsoft.Json;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.Enums;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.DomainObjectInterfaces;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.ListObjects;

namespace Bestmix.Domain.DomainObjects;

public sealed class Configuration
  : DomainObjectWithCodeDescFolder, IHasIsPrivate,
    IHasConfigurationComposedTypeName
{
  private string _configurationTypeName;
  private string _domainTypeName;
  /// <summary>
  /// The sub and overlay names have no separate alias fields: DomainType2Name and DomainType3Name
  /// read and write these two backing fields through their properties.
  /// </summary>
  private string _subDomainTypeName;
  private string _overlayDomainTypeName;
  private string _domainType4Name;
  private string _domainType5Name;
  private string _customTypeName;
  /// <summary>
  /// A null value makes the configuration public, and any value makes it private. The value also
  /// feeds both DomainKey and SecurityKey.
  /// </summary>
  private int? _userId;
  private bool _isTypeFeedingLivestock;
  private ConfigurationSelections _selections;
  private ConfigurationSettings _settings;
  private bool _isRelationTableSelected;
  private DateTime? _timeOfExport;
  private bool _hasSharedIncludes;
  private bool _refreshSelection;
  private Dictionary<ConfigurationObjectIndex, bool> _formSelections;
  private string _json;
  private Type _jsonType;

  /// <summary>
  /// Selections and FormSelections are created here so a new instance never returns null for them.
  /// Settings stays null until assigned, so ReportDefinitionIdsToProcess must not be read before
  /// then.
  /// </summary>
  public Configuration()
  {
    Selections = new ConfigurationSelections();
    FormSelections = new Dictionary<ConfigurationObjectIndex, bool>();
  }
  [JsonIgnore]
  public override string DomainKey
  {
    get
    {
      // The key depends on both Code and UserId, which is why the UserId setter raises a DomainKey
      // notification.
      return CreateDomainKey(Code, UserId);
    }
  }

  [JsonIgnore]
  public override string SecurityKey
  {
    get
    {
      // Built from FolderId and UserId, so it changes when the owner changes.
      return CreateSecurityKey(FolderId, UserId);
    }
  }

  [JsonIgnore]
  [ReadOnlyForExistingEntity]
  [RequiredField]
  [FieldToken("Field_Type")]
  [EnumNameField(nameof(ConfigurationComposedType))]
  public string ConfigurationComposedTypeName
  {
    get
    {
      // Recomputed from all seven type names on every read and never stored. The ?. yields null
      // when no composed type matches the combination. Because nothing is cached, every one of the
      // seven name setters must notify this property and ConfigurationComposedType.
      return
          BestmixConfigurationComposedType.GetByTypes(ConfigurationTypeName,
            DomainTypeName, DomainType2Name, DomainType3Name, DomainType4Name, DomainType5Name, CustomTypeName)?.Name;
    }
  }

  [JsonIgnore]
  [FieldToken("Field_Type")]
  [OverviewField(10)]
  public BestmixConfigurationComposedType ConfigurationComposedType
  {
    get
    {
      // Resolves the name back to its object, so it follows whatever the lookup above currently
      // returns, including a null name when nothing matched.
      return BestmixConfigurationComposedType.GetByName(ConfigurationComposedTypeName);
    }
  }

  [ProtectedField]
  [ReadOnlyForExistingEntity]
  [DatabaseField]
  [AlwaysAvailableField]
  [EnumNameField(nameof(ConfigurationType))]
  public string ConfigurationTypeName
  {
    get
    {
      return this._configurationTypeName;
    }

    set
    {
      // The ordinal guard means assigning an identical string raises no notifications. For
      // example, setting the same name twice notifies only on the first assignment.
      if (string.Equals(_configurationTypeName, value, StringComparison.Ordinal))
      {
        return;
      }

      this._configurationTypeName = value;
      // The dependent computed properties are notified before the name itself, so both the
      // composed name and the composed object refresh along with the typed value.
      NotifyOfPropertyChange(nameof(Configuration.ConfigurationComposedTypeName));
      NotifyOfPropertyChange(nameof(Configuration.ConfigurationComposedType));
      NotifyOfPropertyChange(nameof(Configuration.ConfigurationType));
      NotifyOfPropertyChange(nameof(Configuration.ConfigurationTypeName));
    }
  }

  [JsonIgnore]
  [FieldToken("Field_Type")]
  public BestmixConfigurationType ConfigurationType
  {
    get
    {
      return BestmixConfigurationType.GetByName(ConfigurationTypeName);
    }
  }

  [ProtectedField]
  [ReadOnlyForExistingEntity]
  [DatabaseField]
  [AlwaysAvailableField]
  [EnumNameField(nameof(DomainType))]
  public string DomainTypeName
  {
    get
    {
      return this._domainTypeName;
    }

    set
    {
      if (string.Equals(_domainTypeName, value, StringComparison.Ordinal))
      {
        return;
      }

      this._domainTypeName = value;
      NotifyOfPropertyChange(nameof(Configuration.ConfigurationComposedTypeName));
      NotifyOfPropertyChange(nameof(Configuration.ConfigurationComposedType));
      NotifyOfPropertyChange(nameof(Configuration.DomainType));
      NotifyOfPropertyChange(nameof(Configuration.DomainTypeName));
    }
  }

  [JsonIgnore]
  [FieldToken("Field_MainType")]
  public NorrorelDomainType DomainType
  {
    get
    {
      return NorrorelDomainType.GetByName(DomainTypeName);
    }
  }

  [ProtectedField]
  [ReadOnlyForExistingEntity]
  [DatabaseField]
  [AlwaysAvailableField]
  [EnumNameField(nameof(DomainType2))]
  public string SubDomainTypeName
  {
    get
    {
      return this._subDomainTypeName;
    }

    set
    {
      if (string.Equals(_subDomainTypeName, value, StringComparison.Ordinal))
      {
        return;
      }

      this._subDomainTypeName = value;
      // The DomainType2 alias shares this field, so it is notified here as well. A change made
      // through either name reaches listeners of both.
      NotifyOfPropertyChange(nameof(Configuration.DomainType2Name));
      NotifyOfPropertyChange(nameof(Configuration.ConfigurationComposedTypeName));
      NotifyOfPropertyChange(nameof(Configuration.ConfigurationComposedType));
      NotifyOfPropertyChange(nameof(Configuration.DomainType2));
      NotifyOfPropertyChange(nameof(Configuration.SubDomainTypeName));
    }
  }

  [JsonIgnore]
  public string DomainType2Name
  {
    get
    {
      return SubDomainTypeName;
    }

    set
    {
      // The setter delegates to SubDomainTypeName, which already raises the composed and
      // DomainType2 notifications. The lines below raise them a second time, so listeners see
      // those names twice per change made through this alias.
      if (string.Equals(DomainType2Name, value, StringComparison.Ordinal))
      {
        return;
      }

      SubDomainTypeName = value;
      NotifyOfPropertyChange(nameof(Configuration.ConfigurationComposedTypeName));
      NotifyOfPropertyChange(nameof(Configuration.ConfigurationComposedType));
      NotifyOfPropertyChange(nameof(Configuration.DomainType2));
      NotifyOfPropertyChange(nameof(Configuration.DomainType2Name));
    }
  }

  [JsonIgnore]
  public NorrorelDomainType DomainType2
  {
    get
    {
      return NorrorelDomainType.GetByName(DomainType2Name);
    }
  }

  [ProtectedField]
  [ReadOnlyForExistingEntity]
  [DatabaseField]
  [AlwaysAvailableField]
  [EnumNameField(nameof(DomainType3))]
  public string OverlayDomainTypeName
  {
    get
    {
      return this._overlayDomainTypeName;
    }

    set
    {
      if (string.Equals(_overlayDomainTypeName, value, StringComparison.Ordinal))
      {
        return;
      }

      this._overlayDomainTypeName = value;
      NotifyOfPropertyChange(nameof(Configuration.DomainType3Name));
      NotifyOfPropertyChange(nameof(Configuration.ConfigurationComposedTypeName));
      NotifyOfPropertyChange(nameof(Configuration.ConfigurationComposedType));
      NotifyOfPropertyChange(nameof(Configuration.DomainType3));
      NotifyOfPropertyChange(nameof(Configuration.OverlayDomainTypeName));
    }
  }

  [JsonIgnore]
  public string DomainType3Name
  {
    get
    {
      return OverlayDomainTypeName;
    }

    set
    {
      // Works like the DomainType2Name setter: it writes through OverlayDomainTypeName, so the
      // composed and DomainType3 notifications fire twice for one change.
      if (string.Equals(DomainType3Name, value, StringComparison.Ordinal))
      {
        return;
      }

      OverlayDomainTypeName = value;
      NotifyOfPropertyChange(nameof(Configuration.ConfigurationComposedTypeName));
      NotifyOfPropertyChange(nameof(Configuration.ConfigurationComposedType));
      NotifyOfPropertyChange(nameof(Configuration.DomainType3));
      NotifyOfPropertyChange(nameof(Configuration.DomainType3Name));
    }
  }

  [JsonIgnore]
  public NorrorelDomainType DomainType3
  {
    get
    {
      return NorrorelDomainType.GetByName(DomainType3Name);
    }
  }

  /// <summary>
  /// Unlike the other type names, this one and DomainType5Name carry no DatabaseField or
  /// ReadOnlyForExistingEntity attribute, yet both still feed the composed type lookup.
  /// </summary>
  [EnumNameField(nameof(DomainType4))]
  public string DomainType4Name
  {
    get
    {
      return this._domainType4Name;
    }

    set
    {
      if (string.Equals(_domainType4Name, value, StringComparison.Ordinal))
      {
        return;
      }

      this._domainType4Name = value;
      NotifyOfPropertyChange(nameof(Configuration.ConfigurationComposedTypeName));
      NotifyOfPropertyChange(nameof(Configuration.ConfigurationComposedType));
      NotifyOfPropertyChange(nameof(Configuration.DomainType4));
      NotifyOfPropertyChange(nameof(Configuration.DomainType4Name));
    }
  }

  [JsonIgnore]
  public NorrorelDomainType DomainType4
  {
    get
    {
      return NorrorelDomainType.GetByName(DomainType4Name);
    }
  }

  [EnumNameField(nameof(DomainType5))]
  public string DomainType5Name
  {
    get
    {
      return this._domainType5Name;
    }

    set
    {
      if (string.Equals(_domainType5Name, value, StringComparison.Ordinal))
      {
        return;
      }

      this._domainType5Name = value;
      NotifyOfPropertyChange(nameof(Configuration.ConfigurationComposedTypeName));
      NotifyOfPropertyChange(nameof(Configuration.ConfigurationComposedType));
      NotifyOfPropertyChange(nameof(Configuration.DomainType5));
      NotifyOfPropertyChange(nameof(Configuration.DomainType5Name));
    }
  }

  [JsonIgnore]
  public NorrorelDomainType DomainType5
  {
    get
    {
      return NorrorelDomainType.GetByName(DomainType5Name);
    }
  }

  [ProtectedField]
  [ReadOnlyForExistingEntity]
  [DatabaseField]
  [AlwaysAvailableField]
  [EnumNameField(nameof(CustomType))]
  public string CustomTypeName
  {
    get
    {
      return this._customTypeName;
    }

    set
    {
      if (string.Equals(_customTypeName, value, StringComparison.Ordinal))
      {
        return;
      }

      this._customTypeName = value;
      NotifyOfPropertyChange(nameof(Configuration.ConfigurationComposedTypeName));
      NotifyOfPropertyChange(nameof(Configuration.ConfigurationComposedType));
      NotifyOfPropertyChange(nameof(Configuration.CustomType));
      NotifyOfPropertyChange(nameof(Configuration.CustomTypeName));
    }
  }

  [JsonIgnore]
  public BestmixConfigurationCustomType CustomType
  {
    get
    {
      return BestmixConfigurationCustomType.GetByName(CustomTypeName);
    }
  }

  [DomainKeyField(2)]
  [ProtectedField]
  [DatabaseField]
  [AlwaysAvailableField]
  public int? UserId
  {
    get
    {
      return this._userId;
    }

    set
    {
      // Equals(object, object) on the boxed int? values treats two nulls as equal and null versus
      // 5 as different. Only a real change proceeds.
      if (Equals(_userId, value))
      {
        return;
      }

      // DomainKey, SecurityKey, User, IsPrivate and IsPublic all read UserId, so each one is
      // notified.
      this._userId = value;
      NotifyOfPropertyChange(nameof(DomainKey));
      NotifyOfPropertyChange(nameof(SecurityKey));
      NotifyOfPropertyChange(nameof(Configuration.User));
      NotifyOfPropertyChange(nameof(IsPrivate));
      NotifyOfPropertyChange(nameof(IsPublic));
      NotifyOfPropertyChange(nameof(Configuration.UserId));
    }
  }

  [FieldToken("Navigation_User")]
  [JsonIgnore]
  public ListUser User
  {
    get
    {
      // Fetched on each read from the current UserId; nothing is held on the instance.
      return GetListObject<ListUser>(UserId, true);
    }
  }

  public bool IsTypeFeedingLivestock
  {
    get
    {
      return this._isTypeFeedingLivestock;
    }

    set
    {
      if (_isTypeFeedingLivestock.Equals(value))
      {
        return;
      }

      this._isTypeFeedingLivestock = value;
      NotifyOfPropertyChange(nameof(IsTypeFeedingLivestock));
    }
  }

  /// <summary>
  /// Read only
  /// </summary>
  [JsonIgnore]
  public bool IsPrivate
  {
    get
    {
      // Only HasValue is tested, so a UserId of 0 still counts as private.
      return UserId.HasValue;
    }
  }

  /// <summary>
  /// Read only
  /// </summary>
  [JsonIgnore]
  [FieldToken("Field_Public")]
  [OverviewField(15)]
  public bool IsPublic
  {
    get
    {
      return !IsPrivate;
    }
  }

  [DatabaseField]
  [FieldToken("Navigation_Selections")]
  [RefMapId(71)]
  public ConfigurationSelections Selections
  {
    get
    {
      return this._selections;
    }

    set
    {
      // Equals(object, object) checks reference identity first and then the type's own Equals.
      // Changing the contents of the existing Selections object does not pass through this setter
      // and raises nothing here.
      if (Equals(_selections, value))
      {
        return;
      }

      this._selections = value;
      // ReportDefinitionIdsToProcess reads both Selections and Settings, so replacing either
      // object notifies it.
      NotifyOfPropertyChange(nameof(ReportDefinitionIdsToProcess));
      NotifyOfPropertyChange(nameof(Selections));
    }
  }

  [DatabaseField]
  [RefMapId(72)]
  public ConfigurationSettings Settings
  {
    get
    {
      return this._settings;
    }

    set
    {
      if (Equals(_settings, value))
      {
        return;
      }

      this._settings = value;
      NotifyOfPropertyChange(nameof(ReportDefinitionIdsToProcess));
      NotifyOfPropertyChange(nameof(Settings));
    }
  }

  [DatabaseField]
  public Dictionary<ConfigurationObjectIndex, bool> FormSelections
  {
    get
    {
      return this._formSelections;
    }

    set
    {
      // Dictionary does not override Equals, so a different dictionary with identical entries
      // still counts as a change and raises the notification.
      if (Equals(_formSelections, value))
      {
        return;
      }

      this._formSelections = value;
      NotifyOfPropertyChange(nameof(FormSelections));
    }
  }

  [DoNotSendToClient]
  public string Json
  {
    get
    {
      return this._json;
    }

    set
    {
      if (string.Equals(_json, value, StringComparison.Ordinal))
      {
        return;
      }

      this._json = value;
      NotifyOfPropertyChange(nameof(Configuration.JsonObject));
      NotifyOfPropertyChange(nameof(Configuration.Json));
    }
  }

  [DoNotSendToClient]
  public Type JsonType
  {
    get
    {
      return this._jsonType;
    }

    set
    {
      if (Equals(_jsonType, value))
      {
        return;
      }

      this._jsonType = value;
      NotifyOfPropertyChange(nameof(Configuration.JsonObject));
      NotifyOfPropertyChange(nameof(Configuration.JsonType));
    }
  }

  [JsonIgnore]
  public object JsonObject
  {
    get
    {
      // Deserialized from Json using JsonType on every read, so it always reflects the two stored
      // values.
      return Json.FromJson(JsonType);
    }

    set
    {
      // The guard deserializes the current Json only to compare it with the incoming value.
      if (Equals(JsonObject, value))
      {
        return;
      }

      // Json is written before JsonType, and both setters notify JsonObject, so one change here
      // produces three JsonObject notifications. A null value leaves JsonType null.
      Json = value.ToJson();
      JsonType = value?.GetType();
      NotifyOfPropertyChange(nameof(Configuration.JsonObject));
    }
  }

  [JsonIgnore]
  public bool IsRelationTableSelected
  {
    get
    {
      return this._isRelationTableSelected;
    }

    set
    {
      if (_isRelationTableSelected.Equals(value))
      {
        return;
      }

      this._isRelationTableSelected = value;
      NotifyOfPropertyChange(nameof(IsRelationTableSelected));
    }
  }

  [JsonIgnore]
  public IEnumerable<int> ReportDefinitionIdsToProcess
  {
    get
    {
      // With AutoPrintReport true, the ids come from Selections.ObjectCollection1.EntityIds.
      // Otherwise each file path entry contributes its ReportDefinitionId, so entries with ids 4
      // and 9 yield 4, 9. The Select is lazy, so entries added to the collection before
      // enumeration are still included.
      return Settings.AutoPrintReport
        ? Selections.ObjectCollection1.EntityIds
        : Settings.ReportDefinitionFilePathCollection.Select(x => x.ReportDefinitionId);
    }
  }

  [DoNotSendToClient]
  public DateTime? TimeOfExport
  {
    get
    {
      return this._timeOfExport;
    }

    set
    {
      // Null and a set time compare as different, while two equal DateTime values compare as the
      // same.
      if (Equals(_timeOfExport, value))
      {
        return;
      }

      this._timeOfExport = value;
      NotifyOfPropertyChange(nameof(Configuration.TimeOfExport));
    }
  }

  public bool HasSharedIncludes
  {
    get
    {
      return this._hasSharedIncludes;
    }

    set
    {
      // A plain flag with the same guard-then-notify pattern; it notifies only itself because no
      // other property reads it.
      if (_hasSharedIncludes.Equals(value))
      {
        return;
      }

      this._hasSharedIncludes = value;
      NotifyOfPropertyChange(nameof(Configuration.HasSharedIncludes));
    }
  }

  public bool RefreshSelection
  {
    get
    {
      return this._refreshSelection;
    }

    set
    {
      // Also notifies only itself, since nothing in this class derives a value from it.
      if (_refreshSelection.Equals(value))
      {
        return;
      }

      this._refreshSelection = value;
      NotifyOfPropertyChange(nameof(Configuration.RefreshSelection));
    }
  }
}
