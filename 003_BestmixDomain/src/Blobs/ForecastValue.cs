/*
 * Holds the forecast figure for one formula inside a forecast list, as a child domain object keyed
 * by formula type name plus formula id. Save state is derived from fields. ForecastListId 0 means
 * new, ShouldBeDeleted backs IsDeleted, and IsDirty compares the nullable Value with ValueInDb, so
 * null against null counts as clean. MarkAsSaved, MarkAsNew and MarkAsDeleted drive these states.
 * VisualValue and ConsumptionWeightUnitId are display fields left out of JSON, and nothing here
 * converts between Value and VisualValue. Each setter returns early on an unchanged value and
 * notifies what is derived from it.
 */
using System;
using Norrorel.Framework;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.ListObjects;
using Norrorel.Framework.NorrorelEnums;
using Bestmix.Domain.ListObjects;
using Newtonsoft.Json;

namespace Bestmix.Domain.Blobs;

/// <summary>
/// Forecast of one formula in a forecast list, keyed by formula type name and formula id. Value is
/// in base units, VisualValue in the consumption weight unit; the saved value is kept beside the
/// edited one.
/// </summary>
public class ForecastValue : ChildDomainObject
{
    private int forecastListId;
    private int formulaId;
    private string formulaTypeName;
    private double? value;
    private double? valueInDb;
    private double? visualValue;
    private int consumptionWeightUnitId;
    private bool shouldBeDeleted;

    /// <summary>
    /// Both parts form the key, so forecasts for the same formula id under different formula types
    /// stay separate entries.
    /// </summary>
    [JsonIgnore]
    public override string DomainKey => OverwritableObject.CreateDomainKey(FormulaTypeName, FormulaId);

    [JsonProperty("FLId")]
    public int ForecastListId
    {
        get => forecastListId;
        set
        {
            if (forecastListId == value)
            {
                return;
            }
            forecastListId = value;
            NotifyOfPropertyChange("IsNew");
            NotifyOfPropertyChange("ForecastListId");
        }
    }

    /// <summary>
    /// A forecast counts as new until MarkAsSaved gives it a parent id; MarkAsNew and saving a
    /// deleted row set it back to 0.
    /// </summary>
    [JsonIgnore]
    public override bool IsNew => ForecastListId == 0;

    [JsonProperty("SBD")]
    public bool ShouldBeDeleted
    {
        get => shouldBeDeleted;
        set
        {
            if (shouldBeDeleted == value)
            {
                return;
            }
            shouldBeDeleted = value;
            NotifyOfPropertyChange("IsDeleted");
            NotifyOfPropertyChange("ShouldBeDeleted");
        }
    }

    [JsonIgnore]
    public override bool IsDeleted => ShouldBeDeleted;

    /// <summary>
    /// The value differs from its saved copy.
    /// </summary>
    [JsonIgnore]
    public override bool IsDirty => !Nullable.Equals(Value, ValueInDb);

    public override void MarkAsDeleted() => ShouldBeDeleted = true;

    /// <summary>
    /// A deleted row is returned to the unsaved state; a changed live row takes the parent id and
    /// its current value as the saved one.
    /// </summary>
    public override void MarkAsSaved(int parentId)
    {
        // A deleted forecast drops its link and saved value, so afterwards it reads as new with
        // ValueInDb null.
        if (IsDeleted)
        {
            ForecastListId = 0;
            ValueInDb = null;
        }
        else if (IsDirty || IsNew)
        {
            // Example: Value 120 with ValueInDb null, saved under list 5, becomes ForecastListId 5
            // and ValueInDb 120, so IsDirty and IsNew both turn false.
            ForecastListId = parentId;
            ValueInDb = Value;
        }
    }

    /// <summary>
    /// Clearing ValueInDb makes the forecast dirty whenever Value is not null; a forecast with a
    /// null Value stays clean.
    /// </summary>
    public override void MarkAsNew()
    {
        ValueInDb = null;
        ForecastListId = 0;
    }

    [DomainKeyField(1)]
    [ProtectedField]
    [JsonProperty("FT")]
    [DatabaseField]
    public string FormulaTypeName
    {
        get => formulaTypeName;
        set
        {
            // The comparison is ordinal, so a change in letter case alone counts as a change and
            // re-keys the entry.
            if (string.Equals(formulaTypeName, value, StringComparison.Ordinal))
            {
                return;
            }
            formulaTypeName = value;
            // DomainKey, FormulaTypedId and Formula all read the type name, so each is notified
            // along with it.
            NotifyOfPropertyChange("DomainKey");
            NotifyOfPropertyChange("FormulaTypedId");
            NotifyOfPropertyChange("Formula");
            NotifyOfPropertyChange("FormulaTypeName");
        }
    }

    [DomainKeyField(2)]
    [ProtectedField]
    [JsonProperty("FId")]
    [DatabaseField]
    public int FormulaId
    {
        get => formulaId;
        set
        {
            if (formulaId == value)
            {
                return;
            }
            formulaId = value;
            NotifyOfPropertyChange("DomainKey");
            NotifyOfPropertyChange("FormulaTypedId");
            NotifyOfPropertyChange("Formula");
            NotifyOfPropertyChange("FormulaId");
        }
    }

    [JsonIgnore]
    public NorrorelTypedId FormulaTypedId => NorrorelTypedId.Create(FormulaTypeName, FormulaId);

    /// <summary>
    /// On every read, the domain type is resolved by name and the formula is looked up by id;
    /// nothing is cached.
    /// </summary>
    [JsonIgnore]
    public IListObject Formula => GetListObject(NorrorelDomainType.GetByName(FormulaTypeName), FormulaId);

    [JsonProperty("V")]
    [DatabaseField]
    public double? Value
    {
        get => value;
        set
        {
            // Nullable.Equals treats two nulls as equal and a null against a number as different,
            // so clearing a value raises notifications and can make the row dirty.
            if (Nullable.Equals(this.value, value))
            {
                return;
            }
            this.value = value;
            NotifyOfPropertyChange("IsDirty");
            NotifyOfPropertyChange("Value");
        }
    }

    [JsonProperty("DBV")]
    public double? ValueInDb
    {
        get => valueInDb;
        set
        {
            if (Nullable.Equals(valueInDb, value))
            {
                return;
            }
            valueInDb = value;
            NotifyOfPropertyChange("IsDirty");
            NotifyOfPropertyChange("ValueInDb");
        }
    }

    /// <summary>
    /// Not serialized; kept beside Value for display in the consumption unit, and this class never
    /// derives one from the other.
    /// </summary>
    [JsonIgnore]
    public double? VisualValue
    {
        get => visualValue;
        set
        {
            if (Nullable.Equals(visualValue, value))
            {
                return;
            }
            visualValue = value;
            NotifyOfPropertyChange("VisualValue");
        }
    }

    [JsonIgnore]
    public int ConsumptionWeightUnitId
    {
        get => consumptionWeightUnitId;
        set
        {
            if (consumptionWeightUnitId == value)
            {
                return;
            }
            consumptionWeightUnitId = value;
            // DisplayUnit is looked up from this id, so its listeners are told too.
            NotifyOfPropertyChange("DisplayUnit");
            NotifyOfPropertyChange("ConsumptionWeightUnitId");
        }
    }

    /// <summary>
    /// Resolved from ConsumptionWeightUnitId on every read.
    /// </summary>
    [JsonIgnore]
    public ListUnit DisplayUnit => GetListObject<ListUnit>(ConsumptionWeightUnitId);
}
