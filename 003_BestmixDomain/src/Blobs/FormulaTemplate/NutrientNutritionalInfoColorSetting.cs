/*
 * Holds one color choice for a nutrient property as a blob value. The property is stored as its
 * enum name and the color as a string. The typed views InformationProperty and Color are computed
 * from those strings on every read and are kept out of JSON. Each setter returns early on an
 * unchanged value. Otherwise it stores the value and raises notices for every property derived
 * from it, so bound views refresh values that have no backing field of their own.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Blobs;
using Bestmix.Domain.NorrorelEnums;
using Newtonsoft.Json;
using System;

namespace Bestmix.Domain.Blobs.FormulaTemplate;

public class NutrientNutritionalInfoColorSetting : BlobValue
{
    private string _informationPropertyName;
    private string _configuredColor;

    /// <summary>
    /// Built from InformationPropertyName alone, so it changes only when that name does.
    /// </summary>
    [JsonIgnore]
    public override string DomainKey => CreateDomainKey(InformationPropertyName);

    [DomainKeyField(1)]
    [DatabaseField]
    [RequiredField]
    [ProtectedField]
    [FieldToken("Value")]
    [EnumNameField(nameof(InformationProperty))]
    [JsonProperty("IPN")]
    public string InformationPropertyName
    {
        get => _informationPropertyName;
        set
        {
            // The ordinal comparison is case-sensitive, so changing only letter case counts as a
            // new name and fires all three notices.
            if (string.Equals(_informationPropertyName, value, StringComparison.Ordinal))
            {
                return;
            }

            _informationPropertyName = value;
            // DomainKey and InformationProperty are both derived from this name, so they must be
            // notified along with it.
            NotifyOfPropertyChange(nameof(DomainKey));
            NotifyOfPropertyChange(nameof(InformationProperty));
            NotifyOfPropertyChange(nameof(InformationPropertyName));
        }
    }

    [JsonIgnore]
    public BestmixNutrientConstraintProperty InformationProperty => BestmixNutrientConstraintProperty.GetByName(InformationPropertyName);

    [DatabaseField]
    [ProtectedField]
    [JsonProperty("ARGB")]
    public string ColorName
    {
        get => _configuredColor;
        set
        {
            if (string.Equals(_configuredColor, value, StringComparison.Ordinal))
            {
                return;
            }

            _configuredColor = value;
            NotifyOfPropertyChange(nameof(Color));
            NotifyOfPropertyChange(nameof(ColorName));
        }
    }

    [JsonIgnore]
    public NorrorelColor Color
    {
        // Parsed from ColorName on each read, so that string is the only color state that is
        // stored and serialized.
        get => NorrorelColor.FromHexValueOrName(ColorName);
        set
        {
            if (Equals(Color, value))
            {
                return;
            }

            // Stored as ToHexValue text, and the ColorName setter then raises the Color and
            // ColorName notices.
            ColorName = value.ToHexValue();
            NotifyOfPropertyChange(nameof(Color));
        }
    }
}
