/*
 * Holds one row of a production order project's nutrient overview. The row is identified by a
 * nutrient id plus a value type name, which together form DomainKey. The full constructor copies
 * the nutrient's text fields, stores the value type name and builds the combined display string.
 * The nutrient is looked up again from the list objects by NutrientId, and the security and
 * permission members read it from there. JSON stores the key under the short names "Id" and "NVT"
 * and leaves out the computed members.
 */
using System;
using System.ComponentModel;
using System.Text.Json;
using Norrorel.Framework;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Enums;
using Norrorel.Framework.ListObjects;
using Newtonsoft.Json;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;

namespace Bestmix.Domain.Dtos.Procision.Rows;

public class ProductionOrderProjectNutrientOverviewRow : OverwritableObjectWithListObjects, INorrorelErrorInfo, IDataErrorInfo, ISecurityItem, ICanBeBlockedBySecurity
{
  private int _nutrientId;
  private string _nutrientValueTypeName;
  private string _code;
  private string _description;
  private string _extendedDescription;
  private string _unit;
  private string _analysisMethod;
  private string _displayValue;
  private string _error;

  /// <summary>
  /// Used for deserialization. All fields stay null or zero until the serialized properties are
  /// assigned.
  /// </summary>
  [JsonConstructor]
  public ProductionOrderProjectNutrientOverviewRow() { }

  public ProductionOrderProjectNutrientOverviewRow(ListNutrient nutrient, BestmixFormulaNutrientValueType nutrientValueType, ListUnitSystem listUnitSystem)
  {
    // The nutrient's fields are copied before the display value is built. NutrientId is set first,
    // so the nutrient lookup is valid from then on.
    SetNutrient(nutrient);

    NutrientValueTypeName = nutrientValueType.Name;

    SetDisplayValue(nutrient, nutrientValueType, listUnitSystem);
  }

  [JsonIgnore]
  public string DomainKey => CreateDomainKey(NutrientId, NutrientValueTypeName);

  /// <summary>
  /// Depends on both key parts, so the setters of NutrientId and NutrientValueTypeName both raise a
  /// change for it.
  /// </summary>
  public int SequenceId => NutrientSequenceHelper.CalculateSequenceId(NutrientId, NutrientValueType);

  [ProtectedField, DomainKeyField(1)]
  [RequiredField]
  [JsonProperty("Id")]
  public int NutrientId
  {
    get => _nutrientId;
    set
    {
      // Returning early on an equal value keeps repeated assignments from raising a burst of
      // change notifications.
      if (_nutrientId == value)
        return;

      _nutrientId = value;
      // Every member that resolves the nutrient by id is notified, because the lookup, sequence
      // and permissions all change with the id.
      NotifyOfPropertyChange(nameof(DomainKey));
      NotifyOfPropertyChange(nameof(SequenceId));
      NotifyOfPropertyChange(nameof(Nutrient));
      NotifyOfPropertyChange(nameof(BlockedBySecurity));
      NotifyOfPropertyChange(nameof(Permission));
      NotifyOfPropertyChange(nameof(HasReadPermission));
      NotifyOfPropertyChange(nameof(HasUpdatePermission));
      NotifyOfPropertyChange(nameof(HasDeletePermission));
      NotifyOfPropertyChange(nameof(NutrientId));
    }
  }

  [JsonIgnore]
  public ListNutrient Nutrient => GetListObject<ListNutrient>(NutrientId);

  [JsonIgnore]
  public BestmixFormulaNutrientValueType NutrientValueType => BestmixFormulaNutrientValueType.GetByName(NutrientValueTypeName);

  [ProtectedField, DomainKeyField(2)]
  [JsonProperty("NVT")]
  public string NutrientValueTypeName
  {
    get => _nutrientValueTypeName;
    set
    {
      // The comparison ignores case, as it does in the other string setters. Changing only the
      // letter case keeps the old value and raises nothing.
      if (String.Equals(_nutrientValueTypeName, value, StringComparison.OrdinalIgnoreCase))
        return;

      _nutrientValueTypeName = value;

      NotifyOfPropertyChange(nameof(DomainKey));
      NotifyOfPropertyChange(nameof(NutrientValueType));
      NotifyOfPropertyChange(nameof(SequenceId));
      NotifyOfPropertyChange(nameof(NutrientValueTypeName));
    }
  }

  private void SetNutrient(ListNutrient nutrient)
  {
    NutrientId = nutrient.Id;
    Code = nutrient.Code;
    Description = nutrient.DescriptionText;
    ExtendedDescription = nutrient.ExtendedDescriptionText;
    // Unit and AnalysisMethod stay null when the nutrient has no weight base unit or analysis
    // method.
    Unit = nutrient.WeightBaseUnit?.DescriptionText;
    AnalysisMethod = nutrient.AnalysisMethod?.DescriptionText;
  }

  public string Code
  {
    get => _code;
    set
    {
      if (string.Equals(_code, value, StringComparison.OrdinalIgnoreCase))
        return;

      _code = value;
      NotifyOfPropertyChange(nameof(Code));
    }
  }

  public string Description
  {
    get => _description;
    set
    {
      if (string.Equals(_description, value, StringComparison.OrdinalIgnoreCase))
        return;

      _description = value;
      NotifyOfPropertyChange(nameof(Description));
    }
  }

  public string ExtendedDescription
  {
    get => _extendedDescription;
    set
    {
      if (string.Equals(_extendedDescription, value, StringComparison.OrdinalIgnoreCase))
        return;

      _extendedDescription = value;
      NotifyOfPropertyChange(nameof(ExtendedDescription));
    }
  }

  public string Unit
  {
    get => _unit;
    set
    {
      if (string.Equals(_unit, value, StringComparison.OrdinalIgnoreCase))
        return;

      _unit = value;
      NotifyOfPropertyChange(nameof(Unit));
    }
  }

  public string AnalysisMethod
  {
    get => _analysisMethod;
    set
    {
      if (string.Equals(_analysisMethod, value, StringComparison.OrdinalIgnoreCase))
        return;

      _analysisMethod = value;
      NotifyOfPropertyChange(nameof(AnalysisMethod));
    }
  }

  public void SetDisplayValue(ListNutrient nutrient, BestmixFormulaNutrientValueType nutrientValueType, ListUnitSystem listUnitSystem)
  {
    // The formatter is chosen per nutrient id, so each nutrient can use its own units.
    var f = listUnitSystem.GetFormatter(nutrient.Id);

    // The result has the form "display - unit - translated type". For the Absolute type, matched
    // by an exact Name comparison, the unit is the formatter's AbsoluteUnit. For any other type it
    // is the WeightBaseUnit.
    DisplayValue = nutrient.DisplayValue + " - " +
                   (nutrientValueType.Name == BestmixFormulaNutrientValueType.Absolute.Name ? f.AbsoluteUnit : f.WeightBaseUnit).DescriptionOrNoDescription + " - " +
                   nutrientValueType.TranslateToken.TokenTranslatedValue;
  }

  public string DisplayValue
  {
    get => _displayValue;
    set
    {
      if (String.Equals(_displayValue, value, StringComparison.OrdinalIgnoreCase))
        return;

      _displayValue = value;
      NotifyOfPropertyChange(nameof(DisplayValue));
    }
  }

  [JsonIgnore]
  public string Error
  {
    get => _error;
    set
    {
      if (string.Equals(_error, value, StringComparison.OrdinalIgnoreCase))
        return;

      _error = value;
      NotifyOfPropertyChange(nameof(Error));
    }
  }

  [JsonIgnore]
  public string this[string columnName] => null;

  public void SetEntityError(NorrorelTranslateToken message)
  {
    // Stores the translated text of the token, not the token itself.
    this.Error = message.TokenTranslatedValue;
  }

  [JsonIgnore]
  public bool BlockedBySecurity
  {
    // Read live from the nutrient resolved by NutrientId, so it follows that nutrient's current
    // security state.
    get => this.Nutrient.BlockedBySecurity;
    set
    {
      // Assigning the current value is accepted. Any other value throws, so security can only be
      // changed on the nutrient itself.
      if (this.BlockedBySecurity == value) return;
      throw new NotSupportedException();
    }
  }

  [JsonIgnore]
  public EntityPermission Permission
  {
    get => this.Nutrient.Permission;
    set
    {
      if (this.Permission == value) return;
      throw new NotSupportedException();
    }
  }

  [JsonIgnore]
  public bool HasReadPermission => this.Nutrient.HasReadPermission;

  [JsonIgnore]
  public bool HasUpdatePermission => this.Nutrient.HasUpdatePermission;

  [JsonIgnore]
  public bool HasDeletePermission => this.Nutrient.HasDeletePermission;
}
