/*
 * Stores, for one parameter, how many decimals to show, an optional count for reports, an optional
 * unit, and a default flag. The key is ParameterId alone. Every security member is read from the
 * parameter list object found by that id, so changing ParameterId announces all of them. IsDefault
 * drives which entries the collection's WithoutEmpty keeps.
 */
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Enums;
using Bestmix.Domain.ListObjects;
using Newtonsoft.Json;
using System;
namespace Bestmix.Domain.Blobs;

public class ParameterDecimalsValue : BlobValue, IHasDecimals, ISecurityItem, ICanBeBlockedBySecurity
{
    private int parameterId;
    private int? parameterUnitId;

    [JsonIgnore]
    public override string DomainKey => OverwritableObject.CreateDomainKey(ParameterId);

    public ParameterDecimalsValue()
    {
    }

    public ParameterDecimalsValue(int parameterId)
    {
        // The value goes through the setter, so change notifications fire even during
        // construction.
        ParameterId = parameterId;
    }

    [ProtectedField]
    [DomainKeyField(1)]
    [JsonProperty("Id")]
    [DatabaseField]
    [FieldToken("Field_Parameter")]
    public int ParameterId
    {
        get => parameterId;
        set
        {
            if (parameterId == value)
            {
                return;
            }
            parameterId = value;
            NotifyOfPropertyChange("DomainKey");
            NotifyOfPropertyChange("Parameter");
            NotifyOfPropertyChange("BlockedBySecurity");
            NotifyOfPropertyChange("Permission");
            NotifyOfPropertyChange("HasReadPermission");
            NotifyOfPropertyChange("HasUpdatePermission");
            NotifyOfPropertyChange("HasDeletePermission");
            NotifyOfPropertyChange("ParameterId");
        }
    }

    [ProtectedField]
    [JsonProperty("UnitId")]
    [DatabaseField]
    [FieldToken("Field_Unit")]
    public int? ParameterUnitId
    {
        get => parameterUnitId;
        set
        {
            // With int?, two nulls compare equal, and a null against a number compares different.
            if (parameterUnitId == value)
            {
                return;
            }
            parameterUnitId = value;
            NotifyOfPropertyChange("ParameterUnit");
            NotifyOfPropertyChange("ParameterUnitId");
        }
    }

    [JsonIgnore]
    public ListParameter? Parameter => GetListObject<ListParameter>(ParameterId);

    [JsonProperty("Val")]
    [DatabaseField]
    [FieldToken("Field_Decimals")]
    public int NumberOfDecimals
    {
        get => numberOfDecimals;
        set
        {
            if (numberOfDecimals == value)
            {
                return;
            }
            numberOfDecimals = value;
            NotifyOfPropertyChange("NumberOfDecimals");
        }
    }
    private int numberOfDecimals;

    [JsonProperty("DecRep")]
    [DatabaseField]
    [FieldToken("Field_DecimalsOnReport")]
    public int? NumberOfDecimalsOnReport 
    { 
        get => numberOfDecimalsOnReport;
        set
        {
            if (numberOfDecimalsOnReport == value)
            {
                return;
            }
            numberOfDecimalsOnReport = value;
            NotifyOfPropertyChange("NumberOfDecimalsOnReport");
        }
    }
    private int? numberOfDecimalsOnReport;

    [JsonProperty("IDF")]
    public bool IsDefault 
    { 
        get => isDefault;
        set
        {
            if (isDefault == value)
            {
                return;
            }
            isDefault = value;
            NotifyOfPropertyChange("IsNotEmptyOrDefault");
            NotifyOfPropertyChange("IsDefault");
        }
    }
    private bool isDefault;

    /// <summary>
    /// The inverse of IsDefault only; the decimal values play no part.
    /// </summary>
    [JsonIgnore]
    public bool IsNotEmptyOrDefault => !IsDefault;

    [JsonIgnore]
    public ListUnit? ParameterUnit => GetListObject<ListUnit>(ParameterUnitId);

    [JsonIgnore]
    public bool BlockedBySecurity 
    { 
        // ParameterId must resolve to a parameter, because the value always comes from that
        // parameter.
        get => Parameter!.BlockedBySecurity;
        set
        {
            // Setting the value the parameter already reports does nothing. Any other value throws
            // NotSupportedException, so security can only be changed on the parameter itself.
            if (BlockedBySecurity == value)
            {
                return;
            }
            throw new NotSupportedException();
        }
    }

    [JsonIgnore]
    public EntityPermission Permission 
    { 
        get => Parameter!.Permission;
        set
        {
            // As with BlockedBySecurity, only the current value is accepted.
            if (Permission == value)
            {
                return;
            }
            throw new NotSupportedException();
        }
    }

    [JsonIgnore]
    public bool HasReadPermission => Parameter!.HasReadPermission;

    [JsonIgnore]
    public bool HasUpdatePermission => Parameter!.HasUpdatePermission;

    [JsonIgnore]
    public bool HasDeletePermission => Parameter!.HasDeletePermission;
}
