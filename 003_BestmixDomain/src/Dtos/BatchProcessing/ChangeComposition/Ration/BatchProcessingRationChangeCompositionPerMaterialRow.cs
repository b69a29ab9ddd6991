/*
 * Holds one editable material row in a ration change-composition batch: the identity of the
 * material and formula, the constraint being edited with its visual limits, the result names and
 * some status flags. Each setter returns early when the value is unchanged. Otherwise it notifies
 * its own property and every property derived from it, because lookups such as Ration, Material,
 * Image, the translated constraint types and the result are recomputed from stored ids and names
 * on every read. HasChanges serializes seven editable values to JSON and compares the text with
 * OriginalConstraintSnapshot, which has to be stored in that same serialized form.
 */
using System;
using System.Collections.Generic;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Extensions;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects.Formulas;
using Newtonsoft.Json;

namespace Bestmix.Domain.Dtos.BatchProcessing.ChangeComposition.Ration;

public class BatchProcessingRationChangeCompositionPerMaterialRow : OverwritableObjectWithListObjects, IRationChangeCompositionRow, IFormulaChangeCompositionRow, IHasConstraintTypes, IHasTranslatedConstraintType<BestmixFormulaMaterialConstraintType>, IHasTranslatedConsolidatedConstraintType<BestmixFormulaConsolidatedMaterialConstraintType>, IHasImage, IHasPushPullFrameworkVisualMinMaxLowerUpperLimit
{
    #region DomainKeyFieldAttribute

    private int _materialId;

    [DomainKeyField(1)]
    public int MaterialId
    {
        get
        {
            return _materialId;
        }

        set
        {
            if (_materialId == value)
            {
                return;
            }

            // DomainKey, MaterialTypedId, Material and Image are all computed from this id, so
            // each is notified along with MaterialId itself.
            _materialId = value;
            NotifyOfPropertyChange("DomainKey");
            NotifyOfPropertyChange("MaterialTypedId");
            NotifyOfPropertyChange("Material");
            NotifyOfPropertyChange("Image");
            NotifyOfPropertyChange("MaterialId");
        }
    }
    private string _materialTypeName;

    public string MaterialTypeName
    {
        get
        {
            return _materialTypeName;
        }

        set
        {
            // The ordinal comparison is case-sensitive, so changing "Feed" to "feed" counts as a
            // change and raises notifications.
            if (string.Equals(_materialTypeName, value, StringComparison.Ordinal))
            {
                return;
            }

            // The type name takes part in the domain key, the type lookup, the typed id, the
            // material lookup and the image, so all of them are notified.
            _materialTypeName = value;
            NotifyOfPropertyChange("DomainKey");
            NotifyOfPropertyChange("MaterialType");
            NotifyOfPropertyChange("Material");
            NotifyOfPropertyChange("Image");
            NotifyOfPropertyChange("MaterialTypedId");
            NotifyOfPropertyChange("MaterialTypeName");
        }
    }
    private int _formulaId;

    public int FormulaId
    {
        get
        {
            return _formulaId;
        }

        set
        {
            if (_formulaId == value)
            {
                return;
            }

            // FormulaId is the key that Ration looks up, and it is also part of DomainKey.
            _formulaId = value;
            NotifyOfPropertyChange("DomainKey");
            NotifyOfPropertyChange("Ration");
            NotifyOfPropertyChange("FormulaId");
        }
    }
    /// <summary>
    /// Not stored: it is rebuilt from the three identity values on every read, which is why each of
    /// their setters notifies DomainKey. In this class only MaterialId carries the DomainKeyField
    /// attribute.
    /// </summary>
    public string DomainKey
    {
        get
        {
            return CreateDomainKey(MaterialId, MaterialTypeName, FormulaId);
        }
    }
    #endregion

    [JsonIgnore]
    public ListRation Ration
    {
        get
        {
            // The list object is fetched again by FormulaId on each read, so nothing here caches
            // it.
            return GetListObject<ListRation>(FormulaId);
        }
    }
    [JsonIgnore]
    public NorrorelDomainType MaterialType
    {
        get
        {
            return NorrorelDomainType.GetByName(MaterialTypeName);
        }
    }
    [JsonIgnore]
    public NorrorelTypedId MaterialTypedId
    {
        get
        {
            return NorrorelTypedId.Create(MaterialTypeName, MaterialId);
        }
    }
    [JsonIgnore]
    public IMaterial Material
    {
        get
        {
            // The "as" cast gives null when the object found is not an IMaterial, so callers of
            // Material and Image must allow for null.
            return GetListObject(MaterialType, MaterialId) as IMaterial;
        }
    }

    private string _alternateChangeCompositionResultName;

    [JsonIgnore]
    public string AlternateChangeCompositionResultName
    {
        get
        {
            return _alternateChangeCompositionResultName;
        }

        set
        {
            if (string.Equals(_alternateChangeCompositionResultName, value, StringComparison.Ordinal))
            {
                return;
            }

            _alternateChangeCompositionResultName = value;
            NotifyOfPropertyChange("AlternateChangeCompositionResultName");
        }
    }

    private string _changeCompositionResultName;

    [JsonIgnore]
    public string ChangeCompositionResultName
    {
        get
        {
            return _changeCompositionResultName;
        }

        set
        {
            if (string.Equals(_changeCompositionResultName, value, StringComparison.Ordinal))
            {
                return;
            }

            // ChangeCompositionResult is looked up by this name, so it is notified together with
            // the name.
            _changeCompositionResultName = value;
            NotifyOfPropertyChange("ChangeCompositionResult");
            NotifyOfPropertyChange("ChangeCompositionResultName");
        }
    }
    [JsonIgnore]
    public BestmixChangeCompositionResult ChangeCompositionResult
    {
        get
        {
            // The enum value is resolved by name on each read, never stored.
            return NorrorelEnum.GetByName<BestmixChangeCompositionResult>(ChangeCompositionResultName);
        }
    }

    private string _possibleConstraintTypesFilterValue;
    public string PossibleConstraintTypesFilterValue
    {
        get
        {
            return _possibleConstraintTypesFilterValue;
        }

        set
        {
            if (string.Equals(_possibleConstraintTypesFilterValue, value, StringComparison.Ordinal))
            {
                return;
            }

            _possibleConstraintTypesFilterValue = value;
            NotifyOfPropertyChange("PossibleConstraintTypesFilterValue");
        }
    }

    private string _translatedEnumKey;
    public string TranslatedEnumKey
    {
        get
        {
            return _translatedEnumKey;
        }

        set
        {
            if (string.Equals(_translatedEnumKey, value, StringComparison.Ordinal))
            {
                return;
            }

            // Both translated constraint types are looked up with this key, so a new key notifies
            // both.
            _translatedEnumKey = value;
            NotifyOfPropertyChange("TranslatedConstraintType");
            NotifyOfPropertyChange("TranslatedConsolidatedConstraintType");
            NotifyOfPropertyChange("TranslatedEnumKey");
        }
    }

    [JsonIgnore]
    public BestmixFormulaMaterialConstraintType TranslatedConstraintType
    {
        get
        {
            // The translation depends on both TranslatedEnumKey and ConstraintTypeName, and each
            // of their setters notifies this property.
            return FormulaTranslatedEnumHelper.TranslatedEnumTracker.GetTranslatedFormulaMaterialConstraintType(TranslatedEnumKey, ConstraintTypeName);
        }
        set
        {
            if (Equals(TranslatedConstraintType, value))
            {
                return;
            }

            // Only the name is stored. A null value clears ConstraintTypeName, and that setter
            // also raises TranslatedConstraintType and HasChanges.
            ConstraintTypeName = value?.Name;
            NotifyOfPropertyChange("TranslatedConstraintType");
        }
    }
    [JsonIgnore]
    public BestmixFormulaConsolidatedMaterialConstraintType TranslatedConsolidatedConstraintType
    {
        get
        {
            return FormulaTranslatedEnumHelper.TranslatedEnumTracker.GetTranslatedConsolidatedMaterialConstraintType(TranslatedEnumKey, ConsolidatedConstraintTypeName);
        }
        set
        {
            if (Equals(TranslatedConsolidatedConstraintType, value))
            {
                return;
            }

            // Same pattern as TranslatedConstraintType, applied to the consolidated name.
            ConsolidatedConstraintTypeName = value?.Name;
            NotifyOfPropertyChange("TranslatedConsolidatedConstraintType");
        }
    }

    private List<BestmixFormulaMaterialConstraintType> _constraintTypes;

    [JsonIgnore]
    public List<BestmixFormulaMaterialConstraintType> ConstraintTypes
    {
        get
        {
            return _constraintTypes;
        }

        set
        {
            // List equality is by reference. Assigning a new list with the same items notifies,
            // while changing the current list in place raises nothing.
            if (Equals(_constraintTypes, value))
            {
                return;
            }

            _constraintTypes = value;
            NotifyOfPropertyChange("ConstraintTypes");
        }
    }

    private List<BestmixFormulaConsolidatedMaterialConstraintType> _consolidatedConstraintTypes;

    [JsonIgnore]
    public List<BestmixFormulaConsolidatedMaterialConstraintType> ConsolidatedConstraintTypes
    {
        get
        {
            return _consolidatedConstraintTypes;
        }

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
    /// TakeOverAmount is not part of the snapshot, so changing it never affects HasChanges.
    /// </summary>
    private bool _takeOverAmount;
    public bool TakeOverAmount
    {
        get
        {
            return _takeOverAmount;
        }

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

    private string _constraintTypeName;

    public string ConstraintTypeName
    {
        get
        {
            return _constraintTypeName;
        }

        set
        {
            if (string.Equals(_constraintTypeName, value, StringComparison.Ordinal))
            {
                return;
            }

            // The name is one of the snapshot values, so HasChanges is notified as well as the
            // translated type.
            _constraintTypeName = value;
            NotifyOfPropertyChange("TranslatedConstraintType");
            NotifyOfPropertyChange("HasChanges");
            NotifyOfPropertyChange("ConstraintTypeName");
        }
    }

    private string _consolidatedConstraintTypeName;

    public string ConsolidatedConstraintTypeName
    {
        get
        {
            return _consolidatedConstraintTypeName;
        }

        set
        {
            if (string.Equals(_consolidatedConstraintTypeName, value, StringComparison.Ordinal))
            {
                return;
            }

            // It is part of the snapshot, so HasChanges is re-evaluated.
            _consolidatedConstraintTypeName = value;
            NotifyOfPropertyChange("TranslatedConsolidatedConstraintType");
            NotifyOfPropertyChange("HasChanges");
            NotifyOfPropertyChange("ConsolidatedConstraintTypeName");
        }
    }

    private bool _use;

    public bool Use
    {
        get
        {
            return _use;
        }

        set
        {
            if (_use == value)
            {
                return;
            }

            // Use is part of the snapshot that HasChanges compares.
            _use = value;
            NotifyOfPropertyChange("HasChanges");
            NotifyOfPropertyChange("Use");
        }
    }

    private double? _visualMinimum;

    public double? VisualMinimum
    {
        get
        {
            return _visualMinimum;
        }

        set
        {
            // Nullable Equals treats null as equal to null and 2.5 as equal to 2.5, so only a real
            // change such as null to 0 notifies.
            if (_visualMinimum.Equals(value))
            {
                return;
            }

            // The four visual limits are in the snapshot, so each of them notifies HasChanges.
            _visualMinimum = value;
            NotifyOfPropertyChange("HasChanges");
            NotifyOfPropertyChange("VisualMinimum");
        }
    }

    private double? _visualMaximum;

    public double? VisualMaximum
    {
        get
        {
            return _visualMaximum;
        }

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

    private double? _visualLowerLimit;

    public double? VisualLowerLimit
    {
        get
        {
            return _visualLowerLimit;
        }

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

    private double? _visualUpperLimit;

    public double? VisualUpperLimit
    {
        get
        {
            return _visualUpperLimit;
        }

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

    private double? _visualRootMinimum;

    public double? VisualRootMinimum
    {
        get
        {
            return _visualRootMinimum;
        }

        set
        {
            if (_visualRootMinimum.Equals(value))
            {
                return;
            }

            // The root limits are not in the snapshot, so unlike the other visual limits they
            // never notify HasChanges.
            _visualRootMinimum = value;
            NotifyOfPropertyChange("VisualRootMinimum");
        }
    }

    private double? _visualRootMaximum;

    public double? VisualRootMaximum
    {
        get
        {
            return _visualRootMaximum;
        }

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

    [JsonIgnore]
    public NorrorelImage Image
    {
        get
        {
            // The image is derived from Material, which is why MaterialId and MaterialTypeName
            // notify Image.
            return FormulaMaterialImageHelper.GetFormulaChangeCompositionProcessingRowImage(Material);
        }
    }

    private string _originalConstraintSnapshot;

    [JsonIgnore]
    public string OriginalConstraintSnapshot
    {
        get
        {
            return _originalConstraintSnapshot;
        }

        set
        {
            if (string.Equals(_originalConstraintSnapshot, value, StringComparison.Ordinal))
            {
                return;
            }

            // Replacing the baseline changes what HasChanges compares against, so it is notified
            // too.
            _originalConstraintSnapshot = value;
            NotifyOfPropertyChange("HasChanges");
            NotifyOfPropertyChange("OriginalConstraintSnapshot");
        }
    }

    [JsonIgnore]
    public bool HasChanges
    {
        get
        {
            // The snapshot takes the same seven values whose setters notify HasChanges. Adding a
            // value here means its setter must notify HasChanges as well.
            var constraintSnapshot = new ConstraintSnapshot()
            {
                ConstraintTypeName = ConstraintTypeName,
                ConsolidatedConstraintTypeName = ConsolidatedConstraintTypeName,
                Use = Use,
                VisualMinimum = VisualMinimum,
                VisualMaximum = VisualMaximum,
                VisualLowerLimit = VisualLowerLimit,
                VisualUpperLimit = VisualUpperLimit
            };

            // This is a plain text comparison. If OriginalConstraintSnapshot was written with the
            // same values and the same serialization, the result is false. Any difference in a
            // value, or in how the text was produced, gives true.
            return OriginalConstraintSnapshot != constraintSnapshot.ToJson();
        }
    }

    private bool _isTargetNotValid;

    public bool IsTargetNotValid
    {
        get
        {
            return _isTargetNotValid;
        }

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

    private bool _isReadOnly;

    public bool IsReadOnly
    {
        get
        {
            return _isReadOnly;
        }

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
