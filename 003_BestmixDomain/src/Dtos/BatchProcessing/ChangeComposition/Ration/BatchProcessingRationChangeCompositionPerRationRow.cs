/*
 * Represents one material's constraint inside one ration as an editable, change-notifying row for
 * a batch change of composition. The two constructors fill the row from either a regular material
 * constraint or a consolidated one. All later edits go through property setters. Each setter
 * ignores a value equal to the current one and otherwise raises notifications for itself and for
 * every computed property that reads it. Material, ration, customer, site, status and image are
 * not stored; they are looked up on each read from the material id, type name and formula id.
 * HasChanges compares the current constraint values, serialized as a ConstraintSnapshot, with the
 * snapshot text passed in at construction.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Extensions;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.ListObjects.Formulas;
using Newtonsoft.Json;
using MaterialConstraint = Bestmix.Domain.Blobs.MaterialConstraint;

namespace Bestmix.Domain.Dtos.BatchProcessing.ChangeComposition.Ration;

public class BatchProcessingRationChangeCompositionPerRationRow
    : OverwritableObjectWithListObjects, IRationChangeCompositionRow, IFormulaChangeCompositionRow, IHasConstraintTypes,
      IHasTranslatedConstraintType<BestmixFormulaMaterialConstraintType>,
      IHasTranslatedConsolidatedConstraintType<BestmixFormulaConsolidatedMaterialConstraintType>,
      IHasImage, IHasPushPullFrameworkVisualMinMaxLowerUpperLimit
{
    /// <summary>
    /// Set once in the constructor and only read by HasChanges, which compares it as text with the
    /// current ConstraintSnapshot ToJson output. It must therefore be serialized the same way, or
    /// the row reports changes from the start.
    /// </summary>
    private readonly string _originalConstraintSnapshot;
    private int _materialId;
    private string _materialTypeName;
    private int _formulaId;
    private string _alternateChangeCompositionResultName;
    private string _changeCompositionResultName;
    private int? _version;
    private string? _possibleConstraintTypesFilterValue;
    private string _translatedEnumKey;
    private List<BestmixFormulaMaterialConstraintType> _constraintTypes;
    private List<BestmixFormulaConsolidatedMaterialConstraintType> _consolidatedConstraintTypes;
    private bool _takeOverAmount;
    private string? _constraintTypeName;
    private string? _consolidatedConstraintTypeName;
    private bool _use;
    private double? _visualMinimum;
    private double? _visualMaximum;
    private double? _visualLowerLimit;
    private double? _visualUpperLimit;
    private double? _visualRootMinimum;
    private double? _visualRootMaximum;
    private bool _isTargetNotValid;
    private bool _isReadOnly;
    
    /// <summary>
    /// Builds a row for a regular constraint. ConsolidatedConstraintTypeName and
    /// ConsolidatedConstraintTypes stay null. Version, TakeOverAmount, IsTargetNotValid and both
    /// visual root values keep their defaults.
    /// </summary>
    public BatchProcessingRationChangeCompositionPerRationRow(
        int rationId,
        NorrorelTypedId materialTypedId,
        MaterialConstraint currentConstraint,
        string translatedEnumKey,
        string changeCompositionResultName,
        string alternateChangeCompositionResultName,
        string possibleConstraintTypesFilterValue,
        List<BestmixFormulaMaterialConstraintType> constraintTypes,
        string originalConstraintSnapshot,
        bool isReadOnly)
    {
        // The values are assigned through the setters, so each equality guard applies. For
        // example, a rationId of 0 equals the default field value and raises no notification.
        FormulaId = rationId;
        MaterialId = materialTypedId.Id;
        MaterialTypeName = materialTypedId.DomainTypeName;
        ConstraintTypeName = currentConstraint.ConstraintTypeName;
        Use = currentConstraint.Use;
        VisualMinimum = currentConstraint.VisualMinimum;
        VisualMaximum = currentConstraint.VisualMaximum;
        VisualLowerLimit = currentConstraint.VisualLowerLimit;
        VisualUpperLimit = currentConstraint.VisualUpperLimit;
        TranslatedEnumKey = translatedEnumKey;
        ChangeCompositionResultName = changeCompositionResultName;
        AlternateChangeCompositionResultName = alternateChangeCompositionResultName;
        PossibleConstraintTypesFilterValue = possibleConstraintTypesFilterValue;
        ConstraintTypes = constraintTypes;
        _originalConstraintSnapshot = originalConstraintSnapshot;
        IsReadOnly = isReadOnly;
    }

    /// <summary>
    /// Builds a row for a consolidated constraint. ConstraintTypeName and ConstraintTypes stay
    /// null, and Use and IsReadOnly stay false, because this overload receives neither value.
    /// </summary>
    public BatchProcessingRationChangeCompositionPerRationRow(
        int rationId,
        NorrorelTypedId materialTypedId,
        ConsolidatedMaterialConstraint currentConstraint,
        string translatedEnumKey,
        string changeCompositionResultName,
        string alternateChangeCompositionResultName,
        string possibleConstraintTypesFilterValue,
        List<BestmixFormulaConsolidatedMaterialConstraintType> consolidatedConstraintTypes,
        string originalConstraintSnapshot)
    {
        FormulaId = rationId;
        MaterialId = materialTypedId.Id;
        MaterialTypeName = materialTypedId.DomainTypeName;
        ConsolidatedConstraintTypeName = currentConstraint.ConstraintTypeName;
        VisualMinimum = currentConstraint.VisualMinimum;
        VisualMaximum = currentConstraint.VisualMaximum;
        VisualLowerLimit = currentConstraint.VisualLowerLimit;
        VisualUpperLimit = currentConstraint.VisualUpperLimit;
        TranslatedEnumKey = translatedEnumKey;
        ChangeCompositionResultName = changeCompositionResultName;
        AlternateChangeCompositionResultName = alternateChangeCompositionResultName;
        PossibleConstraintTypesFilterValue = possibleConstraintTypesFilterValue;
        ConsolidatedConstraintTypes = consolidatedConstraintTypes;
        _originalConstraintSnapshot = originalConstraintSnapshot;
    }

    /// <summary>
    /// Part of the domain key. A change notifies DomainKey, MaterialTypedId, Material, and
    /// Customer, Status, Site and Image, because each of these reads Material.
    /// </summary>
    [DomainKeyField(1)]
    public int MaterialId
    {
        get => _materialId;
        set
        {
            if (_materialId == value)
            {
                return;
            }

            _materialId = value;
            NotifyOfPropertyChange("DomainKey");
            NotifyOfPropertyChange("MaterialTypedId");
            NotifyOfPropertyChange("Material");
            NotifyOfPropertyChange("Customer");
            NotifyOfPropertyChange("Status");
            NotifyOfPropertyChange("Site");
            NotifyOfPropertyChange("Image");
            NotifyOfPropertyChange("MaterialId");
        }
    }

    public string MaterialTypeName
    {
        get => _materialTypeName;
        set
        {
            // The static string.Equals accepts null on either side, so assigning null over null
            // raises nothing.
            if (string.Equals(_materialTypeName, value))
            {
                return;
            }

            _materialTypeName = value;
            NotifyOfPropertyChange("DomainKey");
            // MaterialType is parsed from this name, so it is notified in addition to everything
            // that depends on the material id.
            NotifyOfPropertyChange("MaterialType");
            NotifyOfPropertyChange("Material");
            NotifyOfPropertyChange("Customer");
            NotifyOfPropertyChange("Status");
            NotifyOfPropertyChange("Site");
            NotifyOfPropertyChange("Image");
            NotifyOfPropertyChange("MaterialTypedId");
            NotifyOfPropertyChange("MaterialTypeName");
        }
    }

    /// <summary>
    /// Holds the ration id given to the constructor. Ration and DomainKey are derived from it.
    /// </summary>
    public int FormulaId
    {
        get => _formulaId;
        set
        {
            if (_formulaId == value)
            {
                return;
            }

            _formulaId = value;
            NotifyOfPropertyChange("DomainKey");
            NotifyOfPropertyChange("Ration");
            NotifyOfPropertyChange("FormulaId");
        }
    }

    /// <summary>
    /// Combined by the base class from the three key parts. Each of the MaterialId,
    /// MaterialTypeName and FormulaId setters notifies it.
    /// </summary>
    public string DomainKey => CreateDomainKey(MaterialId, MaterialTypeName, FormulaId);

    /// <summary>
    /// Looked up from the list objects on every read and not serialized, so it reflects the current
    /// FormulaId.
    /// </summary>
    [JsonIgnore]
    public ListRation? Ration => GetListObject<ListRation?>(FormulaId);

    [JsonIgnore]
    public NorrorelDomainType MaterialType => NorrorelDomainType.GetByName(MaterialTypeName);

    [JsonIgnore]
    public NorrorelTypedId MaterialTypedId => NorrorelTypedId.Create(MaterialTypeName, MaterialId);

    /// <summary>
    /// Resolved by type and id on every read. The as cast yields null when the lookup returns
    /// nothing or an object that is not an IMaterial. Customer, Status and Site then use
    /// null-conditional access and also become null.
    /// </summary>
    [JsonIgnore]
    public IMaterial? Material => GetListObject(MaterialType, MaterialId) as IMaterial;

    [JsonIgnore]
    public string AlternateChangeCompositionResultName
    {
        get => _alternateChangeCompositionResultName;
        set
        {
            if (string.Equals(_alternateChangeCompositionResultName, value))
            {
                return;
            }

            _alternateChangeCompositionResultName = value;
            NotifyOfPropertyChange(nameof(AlternateChangeCompositionResultName));
        }
    }

    [JsonIgnore]
    public string ChangeCompositionResultName
    {
        get => _changeCompositionResultName;
        set
        {
            if (string.Equals(_changeCompositionResultName, value))
            {
                return;
            }

            _changeCompositionResultName = value;
            // ChangeCompositionResult is parsed from this name, so both are notified. The
            // alternate name has no derived property and notifies only itself.
            NotifyOfPropertyChange(nameof(ChangeCompositionResult));
            NotifyOfPropertyChange(nameof(ChangeCompositionResultName));
        }
    }

    /// <summary>
    /// Parsed from the stored name on each read, so this enum is never held separately from the
    /// name.
    /// </summary>
    [JsonIgnore]
    public BestmixChangeCompositionResult ChangeCompositionResult
        => NorrorelEnum.GetByName<BestmixChangeCompositionResult>(ChangeCompositionResultName);

    [JsonIgnore]
    public ListCustomer? Customer => (Material as IHasCustomer)?.Customer;

    /// <summary>
    /// Yields the description text of the material's status. It is null when the material is
    /// missing or has no status.
    /// </summary>
    [JsonIgnore]
    public string? Status => (Material as IHasStatus)?.Status?.DescriptionOrNoDescription;

    [JsonIgnore]
    public ListSite? Site => (Material as IHasSite)?.Site;

    public int? Version
    {
        get => _version;
        set
        {
            // Nullable Equals treats two nulls as equal and a null against a number as different.
            if (_version.Equals(value))
            {
                return;
            }

            _version = value;
            NotifyOfPropertyChange("Version");
        }
    }

    public string? PossibleConstraintTypesFilterValue
    {
        get => _possibleConstraintTypesFilterValue;
        set
        {
            if (string.Equals(_possibleConstraintTypesFilterValue, value))
            {
                return;
            }

            _possibleConstraintTypesFilterValue = value;
            NotifyOfPropertyChange("PossibleConstraintTypesFilterValue");
        }
    }

    /// <summary>
    /// Lookup key for the translated enum tracker. Both translated constraint properties read it,
    /// so both are notified.
    /// </summary>
    public string TranslatedEnumKey
    {
        get => _translatedEnumKey;
        set
        {
            if (string.Equals(_translatedEnumKey, value))
            {
                return;
            }

            _translatedEnumKey = value;
            NotifyOfPropertyChange("TranslatedConstraintType");
            NotifyOfPropertyChange("TranslatedConsolidatedConstraintType");
            NotifyOfPropertyChange("TranslatedEnumKey");
        }
    }

    [JsonIgnore]
    public BestmixFormulaMaterialConstraintType? TranslatedConstraintType
    {
        // No backing field: the translated value is looked up from the key and ConstraintTypeName
        // on every read.
        get => FormulaTranslatedEnumHelper.TranslatedEnumTracker.GetTranslatedFormulaMaterialConstraintType(TranslatedEnumKey, ConstraintTypeName);
        set
        {
            // The value is compared with the currently looked-up value. Only its Name is stored,
            // and null clears it. The ConstraintTypeName setter then raises its own notifications,
            // including HasChanges.
            if (Equals(TranslatedConstraintType, value))
            {
                return;
            }

            ConstraintTypeName = value?.Name;
            NotifyOfPropertyChange("TranslatedConstraintType");
        }
    }

    [JsonIgnore]
    public BestmixFormulaConsolidatedMaterialConstraintType? TranslatedConsolidatedConstraintType
    {
        get => FormulaTranslatedEnumHelper.TranslatedEnumTracker.GetTranslatedConsolidatedMaterialConstraintType(TranslatedEnumKey, ConsolidatedConstraintTypeName);
        set
        {
            if (Equals(TranslatedConsolidatedConstraintType, value))
            {
                return;
            }

            // Setting the consolidated type works like the regular one. It stores only the name,
            // which notifies HasChanges through the ConsolidatedConstraintTypeName setter.
            ConsolidatedConstraintTypeName = value?.Name;
            NotifyOfPropertyChange("TranslatedConsolidatedConstraintType");
        }
    }

    [JsonIgnore]
    public List<BestmixFormulaMaterialConstraintType> ConstraintTypes
    {
        get => _constraintTypes;
        set
        {
            // List does not override Equals, so this is a reference check. A different list with
            // the same items still notifies, while changing the current list in place raises
            // nothing.
            if (Equals(_constraintTypes, value))
            {
                return;
            }

            _constraintTypes = value;
            NotifyOfPropertyChange("ConstraintTypes");
        }
    }

    [JsonIgnore]
    public List<BestmixFormulaConsolidatedMaterialConstraintType> ConsolidatedConstraintTypes
    {
        get => _consolidatedConstraintTypes;
        set
        {
            if (Equals(_consolidatedConstraintTypes, value))
            {
                return;
            }

            _consolidatedConstraintTypes = value;
            NotifyOfPropertyChange("ConsolidatedConstraintTypes");
        }
    }

    /// <summary>
    /// Not part of the snapshot, so toggling it never affects HasChanges.
    /// </summary>
    public bool TakeOverAmount
    {
        get => _takeOverAmount;
        set
        {
            if (_takeOverAmount == value)
            {
                return;
            }

            _takeOverAmount = value;
            NotifyOfPropertyChange("TakeOverAmount");
        }
    }

    public string? ConstraintTypeName
    {
        get => _constraintTypeName;
        set
        {
            if (string.Equals(_constraintTypeName, value))
            {
                return;
            }

            // The constraint type name is part of the snapshot, so HasChanges is notified with it.
            _constraintTypeName = value;
            NotifyOfPropertyChange("TranslatedConstraintType");
            NotifyOfPropertyChange("HasChanges");
            NotifyOfPropertyChange("ConstraintTypeName");
        }
    }

    public string? ConsolidatedConstraintTypeName
    {
        get => _consolidatedConstraintTypeName;
        set
        {
            if (string.Equals(_consolidatedConstraintTypeName, value))
            {
                return;
            }

            _consolidatedConstraintTypeName = value;
            NotifyOfPropertyChange("TranslatedConsolidatedConstraintType");
            NotifyOfPropertyChange("HasChanges");
            NotifyOfPropertyChange("ConsolidatedConstraintTypeName");
        }
    }

    /// <summary>
    /// Use is part of the snapshot. Consolidated rows keep it false, which matches the consolidated
    /// ConstraintSnapshot constructor.
    /// </summary>
    public bool Use
    {
        get => _use;
        set
        {
            if (_use == value)
            {
                return;
            }

            _use = value;
            NotifyOfPropertyChange("HasChanges");
            NotifyOfPropertyChange("Use");
        }
    }

    /// <summary>
    /// The four visual limits are part of the snapshot. Changing one, for example from 10 to null,
    /// notifies HasChanges.
    /// </summary>
    public double? VisualMinimum
    {
        get => _visualMinimum;
        set
        {
            if (_visualMinimum.Equals(value))
            {
                return;
            }

            _visualMinimum = value;
            NotifyOfPropertyChange("HasChanges");
            NotifyOfPropertyChange("VisualMinimum");
        }
    }

    public double? VisualMaximum
    {
        get => _visualMaximum;
        set
        {
            if (_visualMaximum.Equals(value))
            {
                return;
            }

            _visualMaximum = value;
            NotifyOfPropertyChange("HasChanges");
            NotifyOfPropertyChange("VisualMaximum");
        }
    }

    public double? VisualLowerLimit
    {
        get => _visualLowerLimit;
        set
        {
            if (_visualLowerLimit.Equals(value))
            {
                return;
            }

            _visualLowerLimit = value;
            NotifyOfPropertyChange("HasChanges");
            NotifyOfPropertyChange("VisualLowerLimit");
        }
    }

    public double? VisualUpperLimit
    {
        get => _visualUpperLimit;
        set
        {
            if (_visualUpperLimit.Equals(value))
            {
                return;
            }

            _visualUpperLimit = value;
            NotifyOfPropertyChange("HasChanges");
            NotifyOfPropertyChange("VisualUpperLimit");
        }
    }

    /// <summary>
    /// The root minimum and maximum are outside the snapshot and are not set by either constructor,
    /// so they raise only their own notification.
    /// </summary>
    public double? VisualRootMinimum
    {
        get => _visualRootMinimum;
        set
        {
            if (_visualRootMinimum.Equals(value))
            {
                return;
            }

            _visualRootMinimum = value;
            NotifyOfPropertyChange("VisualRootMinimum");
        }
    }

    public double? VisualRootMaximum
    {
        get => _visualRootMaximum;
        set
        {
            if (_visualRootMaximum.Equals(value))
            {
                return;
            }

            _visualRootMaximum = value;
            NotifyOfPropertyChange("VisualRootMaximum");
        }
    }

    /// <summary>
    /// Computed from Material on each read. It is refreshed for bindings through the notifications
    /// raised by the material id and type name setters.
    /// </summary>
    [JsonIgnore]
    public NorrorelImage Image => FormulaMaterialImageHelper.GetFormulaChangeCompositionProcessingRowImage(Material);

    /// <summary>
    /// Compares values, not a dirty flag. For example, a row built together with a snapshot made
    /// from the same constraint starts false. Changing VisualMinimum from 10 to 12 makes the JSON
    /// differ and HasChanges true. Setting it back to 10 makes it false again.
    /// </summary>
    [JsonIgnore]
    public bool HasChanges =>
        _originalConstraintSnapshot != new ConstraintSnapshot
        {
            ConstraintTypeName = ConstraintTypeName,
            ConsolidatedConstraintTypeName = ConsolidatedConstraintTypeName,
            Use = Use,
            VisualMinimum = VisualMinimum,
            VisualMaximum = VisualMaximum,
            VisualLowerLimit = VisualLowerLimit,
            VisualUpperLimit = VisualUpperLimit
        }.ToJson();

    public bool IsTargetNotValid
    {
        get => _isTargetNotValid;
        set
        {
            if (_isTargetNotValid == value)
            {
                return;
            }

            _isTargetNotValid = value;
            NotifyOfPropertyChange("IsTargetNotValid");
        }
    }

    /// <summary>
    /// Only the regular-constraint constructor sets this. Consolidated rows start editable.
    /// </summary>
    public bool IsReadOnly
    {
        get => _isReadOnly;
        set
        {
            if (_isReadOnly == value)
            {
                return;
            }

            _isReadOnly = value;
            NotifyOfPropertyChange("IsReadOnly");
        }
    }
}
