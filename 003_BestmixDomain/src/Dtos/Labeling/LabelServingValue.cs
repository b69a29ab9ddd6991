/*
 * Carries one nutrient's serving values for a label: codes, formatted weight and value strings,
 * and localized texts held as LabelLocaleValues. Every property setter follows the same pattern:
 * it returns early when the new value equals the stored one, and otherwise stores it and raises a
 * change notification for that property. NutrientId is the only input to DomainKey, so its setter
 * also announces a DomainKey change. Newtonsoft.Json writes each property under the short name in
 * its JsonProperty attribute. DomainKey is skipped because it is recomputed from NutrientId.
 */
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DomainObjects.Domainkeys;
using Newtonsoft.Json;

namespace Bestmix.Domain.Dtos.Labeling;

/// <summary>
/// Derives from the framework's OverwritableObjectWithListObjects, whereas the table parameter
/// types in this folder derive from OverwritableObject.
/// </summary>
public class LabelServingValue : OverwritableObjectWithListObjects, IHasDomainKey, IMetaModelObject
{
    public LabelServingValue()
    {
        
    }

    /// <summary>
    /// DomainKeyField(1) marks NutrientId as the first and only key part, matching the single
    /// argument passed to CreateDomainKey below.
    /// </summary>
    [DomainKeyField(1)]
    [JsonProperty("NId")]
    public int NutrientId
    {
        get => _nutrientId;
        set
        {
            // Assigning the current id again raises no notification; setting 12 twice, for
            // example, notifies only on the first assignment.
            if (_nutrientId == value)
                return;

            _nutrientId = value;
            // DomainKey is computed from this id rather than stored, so listeners bound to it
            // learn of the change only here; it is raised before the NutrientId notification
            // itself.
            NotifyOfPropertyChange(nameof(DomainKey));
            NotifyOfPropertyChange();
        }
    }

    [JsonProperty("SC")]
    public string ServingCode
    {
        get => _servingCode;
        set
        {
            // Static object.Equals accepts null on either side, so replacing null with null is a
            // no-op, and strings are compared by content rather than by reference.
            if (Equals(_servingCode, value))
                return;

            _servingCode = value;
            NotifyOfPropertyChange();
        }
    }

    [JsonProperty("PC")]
    public string PortionCode
    {
        get => _portionCode;
        set
        {
            if (Equals(_portionCode, value))
                return;

            _portionCode = value;
            NotifyOfPropertyChange();
        }
    }

    [JsonProperty("PD")]
    public LabelLocaleValues? PortionDescription
    {
        get => _portionDescription;
        set
        {
            // Once both sides are non-null, the comparison defers to LabelLocaleValues' own
            // Equals, which decides whether a new but equal instance still triggers a
            // notification.
            if (Equals(_portionDescription, value))
                return;

            _portionDescription = value;
            NotifyOfPropertyChange();
        }
    }

    [JsonProperty("PWF")]
    public string PortionWeightFormatted
    {
        get => _portionWeightFormatted;
        set
        {
            if (Equals(_portionWeightFormatted, value))
                return;

            _portionWeightFormatted = value;
            NotifyOfPropertyChange();
        }
    }

    [JsonProperty("PU")]
    public LabelLocaleValues? PortionUnit
    {
        get => _portionUnit;
        set
        {
            if (Equals(_portionUnit, value))
                return;

            _portionUnit = value;
            NotifyOfPropertyChange();
        }
    }

    [JsonProperty("WDF")]
    public string WeightDilutorFormatted
    {
        get => _weightDilutorFormatted;
        set
        {
            if (Equals(_weightDilutorFormatted, value))
                return;

            _weightDilutorFormatted = value;
            NotifyOfPropertyChange();
        }
    }

    [JsonProperty("UD")]
    public LabelLocaleValues? UnitDilutor
    {
        get => _unitDilutor;
        set
        {
            if (Equals(_unitDilutor, value))
                return;

            _unitDilutor = value;
            NotifyOfPropertyChange();
        }
    }

    [JsonProperty("SWF")]
    public string ServingWeightFormatted
    {
        get => _servingWeightFormatted;
        set
        {
            if (Equals(_servingWeightFormatted, value))
                return;

            _servingWeightFormatted = value;
            NotifyOfPropertyChange();
        }
    }

    [JsonProperty("VF")]
    public LabelLocaleValues? ValueFormatted
    {
        get => _valueFormatted;
        set
        {
            if (Equals(_valueFormatted, value))
                return;

            _valueFormatted = value;
            NotifyOfPropertyChange();
        }
    }

    [JsonProperty("RIPF")]
    public string RiPercentageFormatted
    {
        get => _riPercentageFormatted;
        set
        {
            if (Equals(_riPercentageFormatted, value))
                return;

            _riPercentageFormatted = value;
            NotifyOfPropertyChange();
        }
    }

    /// <summary>
    /// Recomputed on every read from NutrientId; JsonIgnore keeps it out of the serialized form, so
    /// it is never written or read back as data.
    /// </summary>
    [JsonIgnore] public string DomainKey => CreateDomainKey(NutrientId);

    [JsonProperty("NC")]
    public string NutrientCode
    {
        get => _nutrientCode;
        set
        {
            if (Equals(_nutrientCode, value))
                return;

            _nutrientCode = value;
            NotifyOfPropertyChange();
        }
    }

    [JsonProperty("ND")]
    public LabelLocaleValues? NutrientDescription
    {
        get => _nutrientDescription;
        set
        {
            if (Equals(_nutrientDescription, value))
                return;

            _nutrientDescription = value;
            NotifyOfPropertyChange();
        }
    }

    [JsonProperty("NED")]
    public LabelLocaleValues? NutrientExtendedDescription
    {
        get => _nutrientExtendedDescription;
        set
        {
            if (Equals(_nutrientExtendedDescription, value))
                return;

            _nutrientExtendedDescription = value;
            NotifyOfPropertyChange();
        }
    }

    [JsonProperty("NU")]
    public LabelLocaleValues? UnitDescription
    {
        get => _unitDescription;
        set
        {
            if (Equals(_unitDescription, value))
                return;

            _unitDescription = value;
            NotifyOfPropertyChange();
        }
    }

    /// <summary>
    /// Backing fields start as 0 and null, and the setters compare against these defaults, so
    /// assigning 0 or null to a fresh instance raises nothing.
    /// </summary>
    private int _nutrientId;
    private string _nutrientCode;
    private LabelLocaleValues? _nutrientDescription;
    private string _servingCode;
    private string _portionCode;
    private LabelLocaleValues? _portionDescription;
    private string _portionWeightFormatted;
    private LabelLocaleValues? _portionUnit;
    private string _weightDilutorFormatted;
    private LabelLocaleValues? _unitDilutor;
    private string _servingWeightFormatted;
    private LabelLocaleValues? _valueFormatted;
    private string _riPercentageFormatted;
    private LabelLocaleValues? _nutrientExtendedDescription;
    private LabelLocaleValues? _unitDescription;
}
