/*
 * Represents one material row in a recipe comparison tree. It holds the material's display data,
 * its place in the node hierarchy, one source composition value and a dictionary of target
 * composition values. The constructor copies tree position and material details from its inputs
 * and starts with an empty target dictionary. Derived HasAny flags scan the target values, and
 * HasAnyValues and HasAnyDifferences combine them with per-column visibility flags to tell whether
 * the row has anything to show. FindAllParents walks ParentId links through a row collection, and
 * the stored properties go through three private setters that skip unchanged values and notify
 * under the calling property's name.
 */
#region Using Directives

using System.Collections.Generic;
using System.Linq;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjectInterfaces;
using Newtonsoft.Json;

#endregion

namespace Bestmix.Domain.Dtos.Formulas.Dialogs.CompareRecipe;

public partial class CompareRecipeDimensionCompositionRow : OverwritableObject, IHierarchical
{
    /// <summary>
    /// Parameterless constructor used for JSON deserialization. It sets nothing, so
    /// SourceCompositionValue and TargetCompositionValues stay null unless the JSON supplies them,
    /// and every HasAny property reads TargetCompositionValues.Values, which needs the dictionary
    /// to be present.
    /// </summary>
    [JsonConstructor]
    public CompareRecipeDimensionCompositionRow()
    {
    }

    #region HelperFields 

    /// <summary>
    /// Each HasAnyTarget flag is true when at least one target value has the matching visual field
    /// set, and an empty dictionary gives false. The flags are recomputed on every read and kept
    /// out of JSON because they derive from TargetCompositionValues.
    /// </summary>
    [JsonIgnore]
    public bool HasAnyTargetAbsoluteMain => TargetCompositionValues.Values.Any(x => x.VisualAmountAbsoluteMain.HasValue);

    [JsonIgnore]
    public bool HasAnyTargetPercentageMain => TargetCompositionValues.Values.Any(x => x.VisualAmountPercentageMain.HasValue);

    [JsonIgnore]
    public bool HasAnyTargetMinimum => TargetCompositionValues.Values.Any(x => x.VisualMinimum.HasValue);

    [JsonIgnore]
    public bool HasAnyTargetMaximum => TargetCompositionValues.Values.Any(x => x.VisualMaximum.HasValue);

    [JsonIgnore]
    public bool HasAnyTargetLowerLimit => TargetCompositionValues.Values.Any(x => x.VisualLowerLimit.HasValue);

    [JsonIgnore]
    public bool HasAnyTargetUpperLimit => TargetCompositionValues.Values.Any(x => x.VisualUpperLimit.HasValue);

    [JsonIgnore]
    public bool HasAnyTargetSwingMinimum => TargetCompositionValues.Values.Any(x => x.VisualSwingMinimum.HasValue);

    [JsonIgnore]
    public bool HasAnyTargetSwingMaximum => TargetCompositionValues.Values.Any(x => x.VisualSwingMaximum.HasValue);

    /// <summary>
    /// The difference flags work the same way but read each target's difference fields, so a column
    /// reports false when no target carries a difference for it.
    /// </summary>
    [JsonIgnore]
    public bool HasAnyDifferenceAbsoluteMain => TargetCompositionValues.Values.Any(x => x.VisualAmountAbsoluteMainDifference.HasValue);

    [JsonIgnore]
    public bool HasAnyDifferencePercentageMain => TargetCompositionValues.Values.Any(x => x.VisualAmountPercentageMainDifference.HasValue);

    [JsonIgnore]
    public bool HasAnyDifferenceMinimum => TargetCompositionValues.Values.Any(x => x.VisualMinimumDifference.HasValue);

    [JsonIgnore]
    public bool HasAnyDifferenceMaximum => TargetCompositionValues.Values.Any(x => x.VisualMaximumDifference.HasValue);

    [JsonIgnore]
    public bool HasAnyDifferenceLowerLimit => TargetCompositionValues.Values.Any(x => x.VisualLowerLimitDifference.HasValue);

    [JsonIgnore]
    public bool HasAnyDifferenceUpperLimit => TargetCompositionValues.Values.Any(x => x.VisualUpperLimitDifference.HasValue);

    [JsonIgnore]
    public bool HasAnyDifferenceSwingMinimum => TargetCompositionValues.Values.Any(x => x.VisualSwingMinimumDifference.HasValue);

    [JsonIgnore]
    public bool HasAnyDifferenceSwingMaximum => TargetCompositionValues.Values.Any(x => x.VisualSwingMaximumDifference.HasValue);

    private bool _isValuesParentShown;

    /// <summary>
    /// Stored through SetSpecial, which takes the property name from the caller, so assigning the
    /// current value raises no notification.
    /// </summary>
    public bool IsValuesParentShown { get => _isValuesParentShown; set => SetSpecial(ref _isValuesParentShown, value); }

    private bool _isDifferenceParentShown;

    public bool IsDifferenceParentShown { get => _isDifferenceParentShown; set => SetSpecial(ref _isDifferenceParentShown, value); }

    /// <summary>
    /// True when at least one visible column has a value in the source or in any target. Each
    /// column pairs a source check, which already includes the visibility flag, with a target check
    /// guarded by the same flag. Example: with only isMinimumVisible true, a null source minimum
    /// and one target whose VisualMinimum is 5, the minimum pair yields true; with that flag false,
    /// the same data yields false.
    /// </summary>
    public bool HasAnyValues(
        bool isIngoingWeightVisible,
        bool isPercentBatchVisible,
        bool isMinimumVisible,
        bool isMaximumVisible,
        bool isLowerLimitVisible,
        bool isUpperLimitVisible,
        bool isSwingMinimumVisible,
        bool isSwingMaximumVisible)
    {
        // The chain of || stops at the first true term, so once a column matches, the later target
        // scans are skipped.
        return HasSourceAbsoluteValue(isIngoingWeightVisible) ||
               (isIngoingWeightVisible && HasAnyTargetAbsoluteMain) ||
               HasSourcePercentageValue(isPercentBatchVisible) ||
               (isPercentBatchVisible && HasAnyTargetPercentageMain) ||
               HasSourceMinimum(isMinimumVisible) ||
               (isMinimumVisible && HasAnyTargetMinimum) ||
               HasSourceMaximum(isMaximumVisible) ||
               (isMaximumVisible && HasAnyTargetMaximum) ||
               HasSourceLowerLimit(isLowerLimitVisible) ||
               (isLowerLimitVisible && HasAnyTargetLowerLimit) ||
               HasSourceUpperLimit(isUpperLimitVisible) ||
               (isUpperLimitVisible && HasAnyTargetUpperLimit) ||
               HasSourceSwingMinimum(isSwingMinimumVisible) ||
               (isSwingMinimumVisible && HasAnyTargetSwingMinimum) ||
               HasSourceSwingMaximum(isSwingMaximumVisible) ||
               (isSwingMaximumVisible && HasAnyTargetSwingMaximum);
    }

    /// <summary>
    /// Works like HasAnyValues but considers only the target difference fields. The source never
    /// takes part, so a row with no targets returns false whatever the flags are.
    /// </summary>
    public bool HasAnyDifferences(
        bool isIngoingWeightVisible,
        bool isPercentBatchVisible,
        bool isMinimumVisible,
        bool isMaximumVisible,
        bool isLowerLimitVisible,
        bool isUpperLimitVisible,
        bool isSwingMinimumVisible,
        bool isSwingMaximumVisible)
    {
        return (isIngoingWeightVisible && HasAnyDifferenceAbsoluteMain) ||
               (isPercentBatchVisible && HasAnyDifferencePercentageMain) ||
               (isMinimumVisible && HasAnyDifferenceMinimum) ||
               (isMaximumVisible && HasAnyDifferenceMaximum) ||
               (isLowerLimitVisible && HasAnyDifferenceLowerLimit) ||
               (isUpperLimitVisible && HasAnyDifferenceUpperLimit) ||
               (isSwingMinimumVisible && HasAnyDifferenceSwingMinimum) ||
               (isSwingMaximumVisible && HasAnyDifferenceSwingMaximum);
    }

    #endregion HelperFields

    /// <summary>
    /// Builds a row from a material and its tree node, and the order of steps matters. Id and
    /// MaterialTypeName are set first because SetMaterial reads MaterialTypeName for its product
    /// and ingredient checks. IsTargetOnlyMaterial must also be set before SetMaterial, which uses
    /// it to decide whether Version is filled.
    /// </summary>
    public CompareRecipeDimensionCompositionRow(
        IMaterial material,
        bool isTargetOnlyMaterial,
        NorrorelTreeNode treeNode,
        bool activeProductFromMaster,
        bool isFixedRecipe,
        bool isManualRecipe,
        string translatedEnumKey)
    {
        Id = material.Id;
        MaterialTypeName = material.MaterialTypeName;
        NodeId = treeNode.NodeId;
        // A node whose ParentNodeId is zero counts as main level; the flag is fixed here and is
        // not recomputed when ParentId is assigned later.
        IsMainLevel = treeNode.ParentNodeId == 0;
        IsTargetOnlyMaterial = isTargetOnlyMaterial;

        // Copies the node's id, parent id and sibling position, so HierarchicalId ends up equal to
        // NodeId.
        SetHierarchical(treeNode);
        SetMaterial(material);

        ActiveProductFromMaster = activeProductFromMaster;
        IsFixedRecipe = isFixedRecipe;
        IsManualRecipe = isManualRecipe;

        TranslatedEnumKey = translatedEnumKey;

        // The source value gets the translated key. The target dictionary starts empty, so every
        // HasAny flag is false until targets are added. Adding entries to the dictionary raises no
        // notification; only assigning a new dictionary does.
        SourceCompositionValue = new CompareRecipeDimensionCompositionValue(TranslatedEnumKey);
        TargetCompositionValues = new Dictionary<int, CompareRecipeDimensionCompositionValue>();
    }

    #region NorrorelTreeNode field

    private int _nodeId;

    public int NodeId { get => _nodeId; set => SetSpecial(ref _nodeId, value); }

    private bool _isMainLevel;

    public bool IsMainLevel { get => _isMainLevel; set => SetSpecial(ref _isMainLevel, value); }

    private bool _isTargetOnlyMaterial;

    public bool IsTargetOnlyMaterial { get => _isTargetOnlyMaterial; set => SetSpecial(ref _isTargetOnlyMaterial, value); }

    private bool _activeProductFromMaster;

    public bool ActiveProductFromMaster
    {
        get => _activeProductFromMaster;
        set
        {
            SetSpecial(ref _activeProductFromMaster, value);
            // Image depends on this flag, so its change is announced too. This call sits outside
            // SetSpecial, so it runs even when the flag value is unchanged.
            NotifyOfPropertyChange(nameof(Image));
        }
    }

    private bool _isFixedRecipe;

    public bool IsFixedRecipe
    {
        get => _isFixedRecipe;
        set
        {
            SetSpecial(ref _isFixedRecipe, value);
            NotifyOfPropertyChange(nameof(Image));
        }
    }

    private bool _isManualRecipe;

    public bool IsManualRecipe
    {
        get => _isManualRecipe;
        set
        {
            SetSpecial(ref _isManualRecipe, value);
            NotifyOfPropertyChange(nameof(Image));
        }
    }

    private string _translatedEnumKey;

    public string TranslatedEnumKey { get => _translatedEnumKey; set => SetSpecial(ref _translatedEnumKey, value); }

    #endregion NorrorelTreeNode field

    #region IMaterial field set

    private int _id;

    [DomainKeyField(1)]
    [ProtectedField]
    public int Id 
    { 
        get => _id; 
        set 
        { 
            SetSpecial(ref _id, value);
            // MaterialTypedId combines the type name and Id, so it is re-announced whenever Id is
            // assigned.
            NotifyOfPropertyChange(nameof(MaterialTypedId));
        }
    }

    private string _materialTypeName;

    [RequiredField]
    [DomainKeyField(2)]
    [ProtectedField]
    public string MaterialTypeName
    {
        get => _materialTypeName;
        set
        {
            // The type name feeds MaterialType, MaterialTypedId and the fallback branch of Image,
            // so all three are notified.
            SetComparableString(ref _materialTypeName, value);
            NotifyOfPropertyChange(nameof(MaterialType));
            NotifyOfPropertyChange(nameof(Image));
            NotifyOfPropertyChange(nameof(MaterialTypedId));
        }
    }

    /// <summary>
    /// Looked up by name on each read and not serialized, because it is derived from
    /// MaterialTypeName.
    /// </summary>
    [JsonIgnore]
    public NorrorelDomainType MaterialType => NorrorelDomainType.GetByName(MaterialTypeName);

    [JsonIgnore]
    public NorrorelTypedId MaterialTypedId => NorrorelTypedId.Create(MaterialTypeName, Id);

    /// <summary>
    /// Copies the material's display fields. Optional data comes from interfaces the material may
    /// implement: the as casts and ?. make Site, Customer and Status null when the interface is
    /// missing or its value is null.
    /// </summary>
    private void SetMaterial(IMaterial material)
    {
        Code = material.Code;
        Description = material.DescriptionText;
        ExtendedDescription = material.ExtendedDescriptionText;

        Site = (material as IHasSite)?.Site?.DescriptionOrNoDescription;
        Customer = (material as IHasCustomer)?.Customer?.DescriptionOrNoDescription;
        Status = (material as IHasStatus)?.Status?.DescriptionOrNoDescription;
        // Version is read only for products that are not target-only; otherwise it keeps its
        // previous value, which is null for a new row.
        if (!IsTargetOnlyMaterial && DomainTypeHelper.IsProduct(MaterialTypeName))
        {
            Version = (material as IHasVersion)?.DisplayVersion;
        }

        IsIngredient = DomainTypeHelper.IsIngredient(MaterialTypeName);
    }

    private string _code;

    public string Code { get => _code; set => SetComparableString(ref _code, value); }

    private string _description;

    public string Description { get => _description; set => SetComparableString(ref _description, value); }

    private string _extendedDescription;

    public string ExtendedDescription { get => _extendedDescription; set => SetComparableString(ref _extendedDescription, value); }

    private string _site;

    public string Site { get => _site; set => SetComparableString(ref _site, value); }

    private string _customer;

    public string Customer { get => _customer; set => SetComparableString(ref _customer, value); }

    private string _status;

    public string Status { get => _status; set => SetComparableString(ref _status, value); }

    private int? _version;

    public int? Version { get => _version; set => SetNullableStruct(ref _version, value); }

    private int? _targetProductVersion;

    public int? TargetProductVersion { get => _targetProductVersion; set => SetNullableStruct(ref _targetProductVersion, value); }

    private bool _isIngredient;

    public bool IsIngredient { get => _isIngredient; set => SetSpecial(ref _isIngredient, value); }

    /// <summary>
    /// Picks the row icon by a fixed priority: active product, then fixed recipe, then manual
    /// recipe, then the material type's own image. Example: a row with both IsFixedRecipe and
    /// IsManualRecipe true shows the fixed recipe image.
    /// </summary>
    [JsonIgnore]
    public NorrorelImage Image
    {
        get
        {
            if (ActiveProductFromMaster)
            {
                return BestmixImage.ActiveProduct;
            }

            if (IsFixedRecipe)
            {
                return BestmixImage.FixedRecipe;
            }

            if (IsManualRecipe)
            {
                return BestmixImage.RecipeManual;
            }

            return MaterialType.Image;
        }
    }

    #endregion IMaterial field set

    private void SetHierarchical(NorrorelTreeNode treeNode)
    {
        HierarchicalId = treeNode.NodeId;
        ParentId = treeNode.ParentNodeId;
        SiblingPosition = treeNode.SiblingPosition;
    }

    private int _hierarchicalId;

    public int HierarchicalId { get => _hierarchicalId; set => SetSpecial(ref _hierarchicalId, value); }

    private int? _parentId;

    public int? ParentId { get => _parentId; set => SetNullableStruct(ref _parentId, value); }

    private int _siblingPosition;

    public int SiblingPosition { get => _siblingPosition; set => SetSpecial(ref _siblingPosition, value); }

    public override string ToString()
    {
        // The text form is the typed id followed by the code.
        return $"{MaterialTypedId} - {Code}";
    }

    private CompareRecipeDimensionCompositionValue _sourceCompositionValue;

    public CompareRecipeDimensionCompositionValue SourceCompositionValue { get => _sourceCompositionValue; set => SetSpecial(ref _sourceCompositionValue, value); }

    private Dictionary<int, CompareRecipeDimensionCompositionValue> _targetCompositionValues;

    /// <summary>
    /// Assigning the dictionary re-announces every HasAny flag and the property itself. These
    /// notifications run after SetSpecial whether or not it stored anything, so reassigning the
    /// same instance still raises them.
    /// </summary>
    public Dictionary<int, CompareRecipeDimensionCompositionValue> TargetCompositionValues
    {
        get => _targetCompositionValues;
        set
        {
            SetSpecial(ref _targetCompositionValues, value);
            NotifyOfPropertyChange(nameof(HasAnyTargetAbsoluteMain));
            NotifyOfPropertyChange(nameof(HasAnyTargetPercentageMain));
            NotifyOfPropertyChange(nameof(HasAnyTargetMinimum));
            NotifyOfPropertyChange(nameof(HasAnyTargetMaximum));
            NotifyOfPropertyChange(nameof(HasAnyTargetLowerLimit));
            NotifyOfPropertyChange(nameof(HasAnyTargetUpperLimit));
            NotifyOfPropertyChange(nameof(HasAnyTargetSwingMinimum));
            NotifyOfPropertyChange(nameof(HasAnyTargetSwingMaximum));

            NotifyOfPropertyChange(nameof(HasAnyDifferenceAbsoluteMain));
            NotifyOfPropertyChange(nameof(HasAnyDifferencePercentageMain));
            NotifyOfPropertyChange(nameof(HasAnyDifferenceMinimum));
            NotifyOfPropertyChange(nameof(HasAnyDifferenceMaximum));
            NotifyOfPropertyChange(nameof(HasAnyDifferenceLowerLimit));
            NotifyOfPropertyChange(nameof(HasAnyDifferenceUpperLimit));
            NotifyOfPropertyChange(nameof(HasAnyDifferenceSwingMinimum));
            NotifyOfPropertyChange(nameof(HasAnyDifferenceSwingMaximum));
            NotifyOfPropertyChange(nameof(TargetCompositionValues));
        }
    }

    /// <summary>
    /// Returns this row's ancestors, nearest parent first and the top-most last. The walk starts
    /// from the row in rows whose NodeId matches this one, so if no such row exists the result is
    /// empty. Each step finds the row whose NodeId equals the current ParentId.
    /// </summary>
    public List<CompareRecipeDimensionCompositionRow> FindAllParents(CompareRecipeDimensionCompositionRowCollection rows)
    {
        List<CompareRecipeDimensionCompositionRow> parents = new();

        CompareRecipeDimensionCompositionRow currentNode = rows.FirstOrDefault(row => row.NodeId == NodeId);

        // The property pattern matches only a non-null node whose ParentId has a value, so a null
        // ParentId ends the walk.
        while (currentNode is { ParentId: not null })
        {
            // Each level does a linear search of the collection, so the walk costs about rows
            // times depth comparisons.
            CompareRecipeDimensionCompositionRow parent = rows.FirstOrDefault(row => row.NodeId == currentNode.ParentId.Value);

            // A parent id that names no row in the collection ends the walk with the ancestors
            // found so far.
            if (parent == null)
            {
                break;
            }

            parents.Add(parent);
            currentNode = parent;
        }

        return parents;
    }

    /// <summary>
    /// Each source check returns false when its column is hidden; otherwise it is true when the
    /// source has a value in that column.
    /// </summary>
    private bool HasSourceAbsoluteValue(bool isVisible) => isVisible && SourceCompositionValue?.VisualAmountAbsoluteMain.HasValue == true;
    private bool HasSourcePercentageValue(bool isVisible) => isVisible && SourceCompositionValue?.VisualAmountPercentageMain.HasValue == true;
    private bool HasSourceMinimum(bool isVisible) => isVisible && SourceCompositionValue?.VisualMinimum.HasValue == true;
    private bool HasSourceMaximum(bool isVisible) => isVisible && SourceCompositionValue?.VisualMaximum.HasValue == true;
    private bool HasSourceLowerLimit(bool isVisible) => isVisible && SourceCompositionValue?.VisualLowerLimit.HasValue == true;
    private bool HasSourceUpperLimit(bool isVisible) => isVisible && SourceCompositionValue?.VisualUpperLimit.HasValue == true;
    private bool HasSourceSwingMinimum(bool isVisible) => isVisible && SourceCompositionValue?.VisualSwingMinimum.HasValue == true;
    private bool HasSourceSwingMaximum(bool isVisible) => isVisible && SourceCompositionValue?.VisualSwingMaximum.HasValue == true;

    #region Property setters

    /// <summary>
    /// Stores the value and notifies the calling property, unless the value is unchanged.
    /// </summary>
    private void SetSpecial<T>(ref T field, T value, [System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
    {
        // Uses the type's default comparer. For reference types without their own equality, such
        // as the target dictionary, only a different instance counts as a change.
        if (EqualityComparer<T>.Default.Equals(field, value)) return;
        field = value;
        NotifyOfPropertyChange(propertyName);
    }

    /// <summary>
    /// Strings compare ordinally, so a change in casing alone is stored and notified.
    /// </summary>
    private void SetComparableString(ref string field, string value, [System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
    {
        // Two nulls compare equal, so setting null over null raises nothing.
        if (string.Equals(field, value, StringComparison.Ordinal)) return;
        field = value;
        NotifyOfPropertyChange(propertyName);
    }

    private void SetNullableStruct<T>(ref T? field, T? value, [System.Runtime.CompilerServices.CallerMemberName] string propertyName = null) where T : struct
    {
        // Nullable.Equals treats two nulls as equal and a null against any value as unequal, so
        // both clearing a value and setting a cleared one are notified.
        if (Nullable.Equals(field, value)) return;
        field = value;
        NotifyOfPropertyChange(propertyName);
    }

    #endregion
}
