/*
 * Represents one row of a hierarchical tree list that compares declaration data between a source
 * and a set of targets. The constructor takes identity fields from a labeling detail row and label
 * settings from a settings row, then builds a path-like HierarchicalKey from the parent key, type
 * name, material id and optional visual material id. FindAllParents walks upward by matching each
 * row's ParentHierarchicalKey against other rows' HierarchicalKey. Reading Description resolves
 * the declaration ingredient or category from list objects and updates FullAllergenHighlight as a
 * side effect. The HasAny flags scan the int-keyed target dictionary so a view can tell which
 * columns hold data.
 */
using System;
using System.Collections.Generic;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Newtonsoft.Json;
using System.Linq;
using Norrorel.Framework;
using Norrorel.Framework.NorrorelEnums;
using Bestmix.Domain.Blobs.Labels;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.ListObjects;
using Norrorel.Framework.Enums;

namespace Bestmix.Domain.Dtos.Formulas.Dialogs.CompareRecipe;

/// <summary>
/// Each instance is both a tree node, through its hierarchical keys, and a comparison record,
/// through one source value and any number of target values.
/// </summary>
public class CompareRecipeDimensionDeclarationRow : OverwritableObjectWithListObjects, IHierarchicalTreeListViewItem
{
    /// <summary>
    /// Identity fields must be assigned before SetHierarchicalKey runs, because it reads
    /// MaterialTypeName, MaterialId, ParentHierarchicalKey and VisualMaterialId.
    /// </summary>
    public CompareRecipeDimensionDeclarationRow(
        LabelingListOfIngredientDetailRow labelingListOfIngredientDetailRow,
        ListIngredientsSettingsLabelDefinitionTreeViewRow listIngredientSetting,
        HashSet<int> sourcePriorityIds,
        bool isTargetOnlyRow = false)
    {
        OriginalDomainKey = labelingListOfIngredientDetailRow.DomainKey;
        MaterialId = labelingListOfIngredientDetailRow.MaterialId;
        MaterialTypeName = labelingListOfIngredientDetailRow.MaterialTypeName;
        // A detail row without a parent leaves this null, so the row counts as a root both in
        // SetHierarchicalKey and in FindAllParents.
        ParentHierarchicalKey = labelingListOfIngredientDetailRow.Parent?.LogicalHierarchicalId;
        Parent = labelingListOfIngredientDetailRow.Parent;
        VisualMaterialId = labelingListOfIngredientDetailRow.VisualMaterialId;
        DeclarationCategoryId = labelingListOfIngredientDetailRow.DeclarationCategoryId;
        AlternativeSetDescription = labelingListOfIngredientDetailRow.AlternativeSetDescription;
        FullAllergenHighlight = labelingListOfIngredientDetailRow.FullAllergenHighlight;

        LabelDefinitionId = listIngredientSetting.LabelDefinitionId;
        DeclarationSetId = listIngredientSetting.DeclarationSetId;
        AlternativeSetId = listIngredientSetting.AlternativeSetId;
        LayoutComponentId = listIngredientSetting.LayoutComponentId;
        QuidRuleName = listIngredientSetting.QuidRuleName;
        // The key is computed here only; none of the setters it depends on recompute it, so code
        // that changes those inputs later must call SetHierarchicalKey again.
        SetHierarchicalKey();

        // For a target-only row the source value is built with null instead of the detail row,
        // while the row's identity still comes from that detail row.
        SourceDeclarationValue = new CompareRecipeDimensionDeclarationValue(isTargetOnlyRow ? null : labelingListOfIngredientDetailRow, sourcePriorityIds);
        // Starts empty, so every HasAny flag is false until target values are supplied.
        TargetDeclarationValues = new Dictionary<int, CompareRecipeDimensionDeclarationValue>();
    }
    
    /// <summary>
    /// Computed on every read and never stored; unlike HierarchicalKey it leaves out
    /// VisualMaterialId, so two rows that differ only in visual material share a DomainKey.
    /// </summary>
    public string DomainKey =>
        ParentHierarchicalKey != null
            ? CreateDomainKey(ParentHierarchicalKey, MaterialTypeName, MaterialId)
            : CreateDomainKey(MaterialTypeName, MaterialId);

    private string _originalDomainKey;

    /// <summary>
    /// Holds the detail row's key as captured at construction, so it does not follow later changes
    /// to the fields that DomainKey is built from.
    /// </summary>
    public string OriginalDomainKey
    {
        get => _originalDomainKey;
        set
        {
            // string.Equals treats two nulls as equal, so setting null over null raises no change
            // notification.
            if (string.Equals(_originalDomainKey, value)) return;
            _originalDomainKey = value;
            NotifyOfPropertyChange();
        }
    }
    private int _materialId;

    public int MaterialId
    {
        get => _materialId;
        set
        {
            if (_materialId == value) return;
            _materialId = value;
            // DomainKey and Description are both derived from MaterialId, so listeners are told to
            // refresh them as well.
            NotifyOfPropertyChange(nameof(DomainKey));
            NotifyOfPropertyChange(nameof(Description));
            NotifyOfPropertyChange();
        }
    }


    private string _materialTypeName;

    public string MaterialTypeName
    {
        get => _materialTypeName;
        set
        {
            if (string.Equals(_materialTypeName, value)) return;
            _materialTypeName = value;
            NotifyOfPropertyChange(nameof(DomainKey));
            NotifyOfPropertyChange(nameof(Description));
            NotifyOfPropertyChange();
        }
    }

    private string _parentHierarchicalKey;

    public string ParentHierarchicalKey
    {
        get => _parentHierarchicalKey;
        set
        {
            // Only DomainKey reads this key on every access; HierarchicalKey keeps its old value
            // until SetHierarchicalKey is called.
            if (string.Equals(_parentHierarchicalKey, value)) return;
            _parentHierarchicalKey = value;
            NotifyOfPropertyChange(nameof(DomainKey));
            NotifyOfPropertyChange();
        }
    }


    private string _hierarchicalKey;

    public string HierarchicalKey
    {
        get => _hierarchicalKey;
        set
        {
            if (string.Equals(_hierarchicalKey, value)) return;
            _hierarchicalKey = value;
            NotifyOfPropertyChange();
        }
    }

    /// <summary>
    /// Joins the parts with Constants.DOMAINKEYSEPARATOR and leaves out the null ones. With a null
    /// parent key, type "Recipe", id 5 and a null visual id, the parts are "Recipe" and 5. Adding a
    /// parent key P and visual id 7 gives P, "Recipe", 5, 7 in that order. A parent's own key is
    /// the prefix, so keys build a path from the root down.
    /// </summary>
    public void SetHierarchicalKey()
    {
        HierarchicalKey = ParentHierarchicalKey == null
            ? VisualMaterialId == null
                ? string.Join(Constants.DOMAINKEYSEPARATOR, [MaterialTypeName, MaterialId])
                : string.Join(Constants.DOMAINKEYSEPARATOR, [MaterialTypeName, MaterialId, VisualMaterialId])
            : VisualMaterialId == null
                ? string.Join(Constants.DOMAINKEYSEPARATOR, [ParentHierarchicalKey, MaterialTypeName, MaterialId])
                : string.Join(Constants.DOMAINKEYSEPARATOR,
                    [ParentHierarchicalKey, MaterialTypeName, MaterialId, VisualMaterialId]);
    }

    private HierarchicalCompositionItem _parent;

    public HierarchicalCompositionItem Parent
    {
        get => _parent;
        set
        {
            if (Equals(_parent, value)) return;
            _parent = value;
            NotifyOfPropertyChange();
        }
    }


    private int? _visualMaterialId;

    public int? VisualMaterialId
    {
        get => _visualMaterialId;
        set
        {
            if (Nullable.Equals(_visualMaterialId, value)) return;
            _visualMaterialId = value;
            NotifyOfPropertyChange(nameof(Description));
            NotifyOfPropertyChange();
        }
    }


    /// <summary>
    /// Reading this property has side effects: it resolves list objects and may overwrite
    /// FullAllergenHighlight on every read.
    /// </summary>
    public string Description => GetDescription();
    private string GetDescription()
    {
        // The lookup must run before the checks below, which read DeclarationCategory and
        // DeclarationIngredient.
        SetMaterial();

        // An alternative-set description overrides everything else, and FullAllergenHighlight then
        // keeps the value copied in the constructor.
        if (AlternativeSetDescription != null) return AlternativeSetDescription;

        // The type name is compared with the Name of the DeclarationCategory enum value. That name
        // must match the "DeclarationCategory" literal in SetMaterial, or the category is never
        // resolved.
        if (MaterialTypeName == ((NorrorelEnum)BestmixDomainType.DeclarationCategory).Name)
        {
            // A category that cannot be found yields no highlight rather than keeping the previous
            // flag.
            FullAllergenHighlight = DeclarationCategory?.FullAllergenHighlight ?? false;
            return DeclarationCategory?.DescriptionOrNoDescription;
        }

        // Any type other than a declaration category falls through to here, including Product,
        // Recipe and similar types, whose ingredient SetMaterial looked up by VisualMaterialId.
        // For a type name that SetMaterial does not handle, whatever DeclarationIngredient was
        // already set is used.
        FullAllergenHighlight = DeclarationIngredient?.FullAllergenHighlight ?? false;
        return DeclarationIngredient?.DescriptionOrNoDescription;
    }

    /// <summary>
    /// Resolves the related list object according to the type name; an unmatched name leaves both
    /// DeclarationIngredient and DeclarationCategory unchanged.
    /// </summary>
    public void SetMaterial()
    {
        switch (MaterialTypeName)
        {
            case "DeclarationIngredient":
            {
                // A declaration-ingredient row is its own ingredient, so it is looked up by
                // MaterialId.
                DeclarationIngredient = GetListObject<ListDeclarationIngredient>(MaterialId);
                break;
            }
            case "DeclarationCategory":
            {
                DeclarationCategory = GetListObject<ListDeclarationCategory>(MaterialId);
                break;
            }
            case "Product":
            case "ProductMaster":
            case "Recipe":
            case "Ingredient":
            {
                // For composite material types the declared ingredient is the visual material, so
                // the lookup uses VisualMaterialId and not MaterialId.
                DeclarationIngredient = GetListObject<ListDeclarationIngredient>(VisualMaterialId);
                break;
            }
        }
    }

    private ListDeclarationIngredient _declarationIngredient;

    /// <summary>
    /// Its setter raises a Description change only when the resolved object differs, so repeated
    /// reads of Description that resolve the same object raise nothing further.
    /// </summary>
    public ListDeclarationIngredient DeclarationIngredient
    {
        get
        {
            return _declarationIngredient;
        }
        set
        {
            if (Equals(_declarationIngredient, value)) return;
            _declarationIngredient = value;
            NotifyOfPropertyChange(nameof(Description));
            NotifyOfPropertyChange();
        }
    }
    
    private int? _declarationCategoryId;

    /// <summary>
    /// Copied from the detail row; SetMaterial resolves DeclarationCategory from MaterialId and
    /// does not use this id.
    /// </summary>
    public int? DeclarationCategoryId
    {
        get
        {
            return _declarationCategoryId;
        }
        set
        {
            if (Nullable.Equals(_declarationCategoryId, value)) return;
            _declarationCategoryId = value;
            NotifyOfPropertyChange();
        }
    }

    private ListDeclarationCategory _declarationCategory;

    public ListDeclarationCategory DeclarationCategory
    {
        get
        {
            return _declarationCategory;
        }
        set
        {
            if (Equals(_declarationCategory, value)) return;
            _declarationCategory = value;
            NotifyOfPropertyChange(nameof(Description));
            NotifyOfPropertyChange();
        }
    }
    
    private int? _labelDefinitionId;

    public int? LabelDefinitionId
    {
        get
        {
            return _labelDefinitionId;
        }
        set
        {
            if (Nullable.Equals(_labelDefinitionId, value)) return;
            _labelDefinitionId = value;
            // LabelDefinition is derived from this id, so its listeners are notified as well.
            NotifyOfPropertyChange(nameof(LabelDefinition));
            NotifyOfPropertyChange();
        }
    }

    /// <summary>
    /// Resolved from its id on every read and left out of JSON, so only the id is serialized.
    /// </summary>
    [JsonIgnore]
    public ListLabelDefinition LabelDefinition => GetListObject<ListLabelDefinition>(LabelDefinitionId);

    private int? _declarationSetId;

    public int? DeclarationSetId
    {
        get
        {
            return _declarationSetId;
        }
        set
        {
            if (Nullable.Equals(_declarationSetId, value)) return;
            _declarationSetId = value;
            NotifyOfPropertyChange(nameof(DeclarationSet));
            NotifyOfPropertyChange();
        }
    }

    /// <summary>
    /// Resolved on every read, and, like the other JsonIgnore lookups, excluded from serialization.
    /// </summary>
    [JsonIgnore]
    public ListDeclarationSet DeclarationSet => GetListObject<ListDeclarationSet>(DeclarationSetId);

    private int? _alternativeSetId;

    public int? AlternativeSetId
    {
        get
        {
            return _alternativeSetId;
        }
        set
        {
            if (Nullable.Equals(_alternativeSetId, value)) return;
            _alternativeSetId = value;
            NotifyOfPropertyChange(nameof(AlternativeSet));
            NotifyOfPropertyChange();
        }
    }

    [JsonIgnore]
    public ListAlternativeSet AlternativeSet => GetListObject<ListAlternativeSet>(AlternativeSetId);

    private int? _layoutComponentId;

    public int? LayoutComponentId
    {
        get
        {
            return _layoutComponentId;
        }
        set
        {
            if (Nullable.Equals(_layoutComponentId, value)) return;
            _layoutComponentId = value;
            NotifyOfPropertyChange(nameof(LayoutComponent));
            NotifyOfPropertyChange();
        }
    }

    [JsonIgnore]
    public ListLayoutComponent LayoutComponent => GetListObject<ListLayoutComponent>(LayoutComponentId);

    private string _quidRuleName;

    public string QuidRuleName
    {
        get
        {
            return _quidRuleName;
        }
        set
        {
            if (string.Equals(_quidRuleName, value)) return;
            _quidRuleName = value;
            NotifyOfPropertyChange();
        }
    }

    private string _alternativeSetDescription;

    /// <summary>
    /// A non-null value replaces the looked-up description in GetDescription.
    /// </summary>
    public string AlternativeSetDescription
    {
        get
        {
            return _alternativeSetDescription;
        }
        set
        {
            if (string.Equals(_alternativeSetDescription, value)) return;
            _alternativeSetDescription = value;
            NotifyOfPropertyChange(nameof(Description));
            NotifyOfPropertyChange();
        }
    }

    private bool _fullAllergenHighlight;

    /// <summary>
    /// Set from the detail row at construction, then overwritten each time Description is read,
    /// unless an alternative-set description is present.
    /// </summary>
    public bool FullAllergenHighlight
    {
        get
        {
            return _fullAllergenHighlight;
        }
        set
        {
            if (_fullAllergenHighlight == value) return;
            _fullAllergenHighlight = value;
            NotifyOfPropertyChange();
        }
    }

    private CompareRecipeDimensionDeclarationValue _sourceDeclarationValue;

    /// <summary>
    /// Holds the source side of the comparison; for target-only rows it is built without detail
    /// data.
    /// </summary>
    public CompareRecipeDimensionDeclarationValue SourceDeclarationValue
    {
        get => _sourceDeclarationValue;
        set
        {
            if (Equals(_sourceDeclarationValue, value)) return;
            _sourceDeclarationValue = value;
            NotifyOfPropertyChange();
        }
    }

    private Dictionary<int, CompareRecipeDimensionDeclarationValue> _targetDeclarationValues;
    
    /// <summary>
    /// Notifications for all HasAny flags fire only when a different dictionary instance is
    /// assigned, since Dictionary equality is by reference. Adding entries to the current
    /// dictionary raises none, so to refresh the flags assign a new dictionary.
    /// </summary>
    public Dictionary<int, CompareRecipeDimensionDeclarationValue> TargetDeclarationValues
    {
        get => _targetDeclarationValues;
        set
        {
            if (Equals(_targetDeclarationValues, value)) return;
            _targetDeclarationValues = value;
            
            NotifyOfPropertyChange(nameof(HasAnyTargetValue));
            NotifyOfPropertyChange(nameof(HasAnyTargetTarget));
            NotifyOfPropertyChange(nameof(HasAnyTargetMinimum));
            NotifyOfPropertyChange(nameof(HasAnyTargetMaximum));
            NotifyOfPropertyChange(nameof(HasAnyTargetNonWater));
            NotifyOfPropertyChange(nameof(HasAnyTargetRehydratedValue));
            NotifyOfPropertyChange(nameof(HasAnyTargetRehydratedMinimum));
            NotifyOfPropertyChange(nameof(HasAnyTargetRehydratedMaximum));
            NotifyOfPropertyChange(nameof(HasAnyTargetNonWaterValue));
            NotifyOfPropertyChange(nameof(HasAnyTargetNonWaterValueMinimum));
            NotifyOfPropertyChange(nameof(HasAnyTargetNonWaterValueMaximum));
            NotifyOfPropertyChange(nameof(HasAnyDifferenceValue));
            NotifyOfPropertyChange(nameof(HasAnyDifferenceTarget));
            NotifyOfPropertyChange(nameof(HasAnyDifferenceMinimum));
            NotifyOfPropertyChange(nameof(HasAnyDifferenceMaximum));
            NotifyOfPropertyChange(nameof(HasAnyDifferenceNonWater));
            NotifyOfPropertyChange(nameof(HasAnyDifferenceRehydratedValue));
            NotifyOfPropertyChange(nameof(HasAnyDifferenceRehydratedMinimum));
            NotifyOfPropertyChange(nameof(HasAnyDifferenceRehydratedMaximum));
            NotifyOfPropertyChange(nameof(HasAnyDifferenceNonWaterValue));
            NotifyOfPropertyChange(nameof(HasAnyDifferenceNonWaterValueMinimum));
            NotifyOfPropertyChange(nameof(HasAnyDifferenceNonWaterValueMaximum));
            
            NotifyOfPropertyChange();
        }
    }

    /// <summary>
    /// True as soon as any target has a non-null Value, and false for an empty dictionary; the
    /// flags below follow the same pattern, each for its own field.
    /// </summary>
    [JsonIgnore]
    public bool HasAnyTargetValue => TargetDeclarationValues.Values.Any(x => x.Value != null);

    [JsonIgnore]
    public bool HasAnyTargetTarget => TargetDeclarationValues.Values.Any(x => x.Target != null);

    [JsonIgnore]
    public bool HasAnyTargetMinimum => TargetDeclarationValues.Values.Any(x => x.Minimum != null);

    [JsonIgnore]
    public bool HasAnyTargetMaximum => TargetDeclarationValues.Values.Any(x => x.Maximum != null);

    [JsonIgnore]
    public bool HasAnyTargetNonWater => TargetDeclarationValues.Values.Any(x => x.NonWater != null);

    [JsonIgnore]
    public bool HasAnyTargetRehydratedValue => TargetDeclarationValues.Values.Any(x => x.RehydratedValue != null);

    [JsonIgnore]
    public bool HasAnyTargetRehydratedMinimum => TargetDeclarationValues.Values.Any(x => x.RehydratedMinimum != null);

    [JsonIgnore]
    public bool HasAnyTargetRehydratedMaximum => TargetDeclarationValues.Values.Any(x => x.RehydratedMaximum != null);

    [JsonIgnore]
    public bool HasAnyTargetNonWaterValue => TargetDeclarationValues.Values.Any(x => x.NonWaterValue != null);

    [JsonIgnore]
    public bool HasAnyTargetNonWaterValueMinimum => TargetDeclarationValues.Values.Any(x => x.NonWaterValueMinimum != null);

    [JsonIgnore]
    public bool HasAnyTargetNonWaterValueMaximum => TargetDeclarationValues.Values.Any(x => x.NonWaterValueMaximum != null);

    private bool _isValuesParentShown;

    public bool IsValuesParentShown
    {
        get
        {
            return _isValuesParentShown;
        }
        set
        {
            if (_isValuesParentShown == value) return;
            _isValuesParentShown = value;
            NotifyOfPropertyChange();
        }
    }

    /// <summary>
    /// Difference flags work like the target flags, but test each target's computed difference
    /// fields instead of its raw values.
    /// </summary>
    [JsonIgnore]
    public bool HasAnyDifferenceValue => TargetDeclarationValues.Values.Any(x => x.ValueDifference != null);

    [JsonIgnore]
    public bool HasAnyDifferenceTarget => TargetDeclarationValues.Values.Any(x => x.TargetDifference != null);

    [JsonIgnore]
    public bool HasAnyDifferenceMinimum => TargetDeclarationValues.Values.Any(x => x.MinimumDifference != null);

    [JsonIgnore]
    public bool HasAnyDifferenceMaximum => TargetDeclarationValues.Values.Any(x => x.MaximumDifference != null);

    [JsonIgnore]
    public bool HasAnyDifferenceNonWater => TargetDeclarationValues.Values.Any(x => x.NonWaterDifference != null);

    [JsonIgnore]
    public bool HasAnyDifferenceRehydratedValue => TargetDeclarationValues.Values.Any(x => x.RehydratedValueDifference != null);

    [JsonIgnore]
    public bool HasAnyDifferenceRehydratedMinimum => TargetDeclarationValues.Values.Any(x => x.RehydratedMinimumDifference != null);

    [JsonIgnore]
    public bool HasAnyDifferenceRehydratedMaximum => TargetDeclarationValues.Values.Any(x => x.RehydratedMaximumDifference != null);

    [JsonIgnore]
    public bool HasAnyDifferenceNonWaterValue => TargetDeclarationValues.Values.Any(x => x.NonWaterValueDifference != null);

    [JsonIgnore]
    public bool HasAnyDifferenceNonWaterValueMinimum => TargetDeclarationValues.Values.Any(x => x.NonWaterValueMinimumDifference != null);

    [JsonIgnore]
    public bool HasAnyDifferenceNonWaterValueMaximum => TargetDeclarationValues.Values.Any(x => x.NonWaterValueMaximumDifference != null);

    private bool _isDifferenceParentShown;

    public bool IsDifferenceParentShown
    {
        get
        {
            return _isDifferenceParentShown;
        }
        set
        {
            if (_isDifferenceParentShown == value) return;
            _isDifferenceParentShown = value;
            NotifyOfPropertyChange();
        }
    }
    
    
    /// <summary>
    /// Returns ancestors from the nearest parent up to the root: for a row C whose parent key is
    /// B's HierarchicalKey, where B points to root A, the result is [B, A]. A root row yields an
    /// empty list.
    /// </summary>
    public List<CompareRecipeDimensionDeclarationRow> FindAllParents(CompareRecipeDimensionDeclarationRowCollection rows)
    {
        List<CompareRecipeDimensionDeclarationRow> parents = new List<CompareRecipeDimensionDeclarationRow>();
        CompareRecipeDimensionDeclarationRow currentNode = this;

        while (currentNode != null && currentNode.ParentHierarchicalKey != null)
        {
            // Each step is a linear scan over rows; if several rows share a HierarchicalKey, the
            // first one wins.
            CompareRecipeDimensionDeclarationRow parentNode = rows.FirstOrDefault(row => row.HierarchicalKey == currentNode.ParentHierarchicalKey);

            // A parent missing from the collection ends the walk, so the result holds only the
            // ancestors that were found up to that point.
            if (parentNode == null)
            {
                break;
            }
            parents.Add(parentNode);
            currentNode = parentNode;
        }
        return parents;
    }
}
