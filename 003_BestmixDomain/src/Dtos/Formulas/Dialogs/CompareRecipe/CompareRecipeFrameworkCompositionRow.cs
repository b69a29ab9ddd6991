/*
 * Builds one row of a comparison between a recipe's material constraints and the framework's. The
 * constructor copies identity, tree position and descriptive text from a material and its tree
 * node. SetSourceMaterialConstraint fills the recipe's own bounds. SetFrameworkMaterialConstraint
 * fills the framework bounds for the chosen restore mode, then calls SetDifferences, which turns
 * each source/framework pair into an absolute and a percentage difference. HasAnyValues,
 * HasAnyDifferences and FindAllParents support filtering: they tell whether a row has something to
 * show in the visible columns and which ancestor rows must stay visible with it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.Enums;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.NorrorelEnums;
using Newtonsoft.Json;

namespace Bestmix.Domain.Dtos.Formulas.Dialogs.CompareRecipe;

/// <summary>
/// One comparison row for a material of the recipe composition, holding the recipe's own
/// constraint values next to the framework's and the differences between them; the rows form the
/// composition tree.
/// </summary>
public class CompareRecipeFrameworkCompositionRow : OverwritableObject, IHierarchical
{
    private int _id;
    private string _materialTypeName;
    private int _nodeId;
    private int _hierarchicalId;
    private int? _parentId;
    private int _siblingPosition;
    private string _code;
    private string _description;
    private string _extendedDescription;
    private string _site;
    private string _customer;
    private string _status;
    private int? _version;
    private bool _activeProductFromMaster;
    private bool _isFixedRecipe;
    private bool _isManualRecipe;
    private bool _isBlockedRecipe;
    private string _translatedEnumKey;
    private string _sourceConstraintTypeName;
    private string _frameworkConstraintTypeName;
    private string _frameworkDisplayValue;
    /// <summary>
    /// The four source bounds, four framework bounds and eight differences all start null; null
    /// means the bound was not taken, not zero.
    /// </summary>
    private double? _sourceVisualMinimum;
    private double? _sourceVisualMaximum;
    private double? _sourceVisualLowerLimit;
    private double? _sourceVisualUpperLimit;
    private double? _frameworkVisualMinimum;
    private double? _frameworkVisualMaximum;
    private double? _frameworkVisualLowerLimit;
    private double? _frameworkVisualUpperLimit;
    private double? _visualMinimumDifference;
    private double? _visualMinimumDifferencePerc;
    private double? _visualMaximumDifference;
    private double? _visualMaximumDifferencePerc;
    private double? _visualLowerLimitDifference;
    private double? _visualLowerLimitDifferencePerc;
    private double? _visualUpperLimitDifference;
    private double? _visualUpperLimitDifferencePerc;
    private bool _isValuesParentShown;
    private bool _isDifferenceParentShown;

    /// <summary>
    /// Used for JSON deserialization; every field keeps its default until properties are assigned.
    /// </summary>
    [JsonConstructor]
    public CompareRecipeFrameworkCompositionRow()
    {
    }

    /// <summary>
    /// Copies identity, tree position and descriptive fields from the material; all values stay
    /// unset until the Set methods run.
    /// </summary>
    public CompareRecipeFrameworkCompositionRow(IMaterial material, NorrorelTreeNode treeNode, bool activeProductFromMaster, bool isFixedRecipe, bool isManualRecipe, bool isBlockedRecipe, string translatedEnumKey)
    {
        // Bounds, differences, description and constraint types are not touched here; the Set
        // methods fill them later.
        Id = material.Id;
        MaterialTypeName = material.MaterialTypeName;
        NodeId = treeNode.NodeId;
        // NodeId and HierarchicalId get the same node id, while ParentId and SiblingPosition place
        // the row under its parent.
        HierarchicalId = treeNode.NodeId;
        ParentId = treeNode.ParentNodeId;
        SiblingPosition = treeNode.SiblingPosition;
        Code = material.Code;
        ExtendedDescription = material.ExtendedDescriptionText;
        // Site, customer, status and version are filled only when the material implements the
        // matching interface and the value is present; otherwise they stay null.
        Site = (material as IHasSite)?.Site?.DescriptionOrNoDescription;
        Customer = (material as IHasCustomer)?.Customer?.DescriptionOrNoDescription;
        Status = (material as IHasStatus)?.Status?.DescriptionOrNoDescription;
        Version = (material as IHasVersion)?.DisplayVersion;
        // These flags decide the row's icon in the order Image checks them.
        ActiveProductFromMaster = activeProductFromMaster;
        IsFixedRecipe = isFixedRecipe;
        IsManualRecipe = isManualRecipe;
        IsBlockedRecipe = isBlockedRecipe;
        TranslatedEnumKey = translatedEnumKey;
    }

    /// <summary>
    /// Resolved from MaterialTypeName on every read, so it follows a changed name without caching.
    /// </summary>
    [JsonIgnore]
    public NorrorelDomainType MaterialType => NorrorelDomainType.GetByName(MaterialTypeName);

    /// <summary>
    /// Icon priority: active product from master, fixed recipe, manual recipe, and finally the
    /// material type's own image.
    /// </summary>
    [JsonIgnore]
    public NorrorelImage Image =>
        ActiveProductFromMaster
            ? BestmixImage.ActiveProduct
            : IsFixedRecipe
                ? BestmixImage.FixedRecipe
                : IsManualRecipe
                    ? BestmixImage.RecipeManual
                    : MaterialType.Image;

    /// <summary>
    /// The tracker is searched with the row's key and source type name; the null-conditional yields
    /// null when nothing is found.
    /// </summary>
    [JsonIgnore]
    public string SourceTranslatedConstraintType => FormulaTranslatedEnumHelper.TranslatedEnumTracker
        .GetTranslatedFormulaMaterialConstraintType(TranslatedEnumKey, SourceConstraintTypeName)?.DisplayValue;

    [JsonIgnore]
    public string FrameworkTranslatedConstraintType => FormulaTranslatedEnumHelper.TranslatedEnumTracker
        .GetTranslatedFormulaMaterialConstraintType(TranslatedEnumKey, FrameworkConstraintTypeName)?.DisplayValue;

    /// <summary>
    /// Minimum and maximum are taken only when they are the recipe's own: either no framework
    /// command controls them or the framework value was overwritten; the same rule applies
    /// separately to the limits.
    /// </summary>
    public CompareRecipeFrameworkCompositionRow SetSourceMaterialConstraint(MaterialConstraint sourceMaterialConstraint)
    {
        // A null constraint leaves the row untouched but still returns it, so chained calls keep
        // working.
        if (sourceMaterialConstraint == null) return this;

        SourceConstraintTypeName = sourceMaterialConstraint.ConstraintTypeName;
        // The row's description comes from the source constraint, not from the material given to
        // the constructor.
        Description = FormulaMaterialDescriptionHelper.GetDescription(sourceMaterialConstraint, null);

        // Example: a constraint with MinMaxCommandId 3 that was not overwritten leaves the source
        // minimum and maximum null, because the framework controls them. With no command id, or
        // once the value is overwritten, both are copied.
        if (!sourceMaterialConstraint.MinMaxCommandId.HasValue || sourceMaterialConstraint.IsMinMaxFrameworkValueOverwritten)
        {
            SourceVisualMinimum = sourceMaterialConstraint.VisualMinimum;
            SourceVisualMaximum = sourceMaterialConstraint.VisualMaximum;
        }

        // Limits are judged by their own command id and overwrite flag, independently of minimum
        // and maximum.
        if (!sourceMaterialConstraint.LimitsCommandId.HasValue || sourceMaterialConstraint.IsLimitsFrameworkValueOverwritten)
        {
            SourceVisualLowerLimit = sourceMaterialConstraint.VisualLowerLimit;
            SourceVisualUpperLimit = sourceMaterialConstraint.VisualUpperLimit;
        }

        return this;
    }

    /// <summary>
    /// Only the bound pair that matches the restore mode is copied; the differences are
    /// recomputed afterwards.
    /// </summary>
    public void SetFrameworkMaterialConstraint(MaterialConstraint frameworkMaterialConstraint, FormulaPushPullRestoreMode formulaPushPullRestoreMode, string frameworkDisplayValue)
    {
        // A null constraint returns before anything is set, so the differences are not recomputed
        // either.
        if (frameworkMaterialConstraint == null) return;

        FrameworkDisplayValue = frameworkDisplayValue;
        FrameworkConstraintTypeName = frameworkMaterialConstraint.ConstraintTypeName;

        // In RestoreMinMax only minimum and maximum are filled, and the limit fields keep whatever
        // they held. Any other mode copies no bounds, yet still sets the display value and type
        // and recomputes the differences.
        if (formulaPushPullRestoreMode == FormulaPushPullRestoreMode.RestoreMinMax)
        {
            FrameworkVisualMinimum = frameworkMaterialConstraint.VisualMinimum;
            FrameworkVisualMaximum = frameworkMaterialConstraint.VisualMaximum;
        }
        else if (formulaPushPullRestoreMode == FormulaPushPullRestoreMode.RestoreLimits)
        {
            FrameworkVisualLowerLimit = frameworkMaterialConstraint.VisualLowerLimit;
            FrameworkVisualUpperLimit = frameworkMaterialConstraint.VisualUpperLimit;
        }

        // The differences use whatever source bounds are set at this moment.
        // SetSourceMaterialConstraint must therefore run first, or SetDifferences must be called
        // again after it.
        SetDifferences();
    }

    /// <summary>
    /// Recomputes all four differences from the current source and framework bounds.
    /// </summary>
    public void SetDifferences()
    {
        (VisualMinimumDifference, VisualMinimumDifferencePerc) = Difference(SourceVisualMinimum, FrameworkVisualMinimum);
        (VisualMaximumDifference, VisualMaximumDifferencePerc) = Difference(SourceVisualMaximum, FrameworkVisualMaximum);
        (VisualLowerLimitDifference, VisualLowerLimitDifferencePerc) = Difference(SourceVisualLowerLimit, FrameworkVisualLowerLimit);
        (VisualUpperLimitDifference, VisualUpperLimitDifferencePerc) = Difference(SourceVisualUpperLimit, FrameworkVisualUpperLimit);
    }

    /// <summary>
    /// Unpacks the helper's result into the (absolute, percentage) pair that SetDifferences
    /// deconstructs; how null inputs turn out is decided by CompareDifferenceHelper.
    /// </summary>
    private static (double?, double?) Difference(double? valueSource, double? valueTarget)
    {
        var diff = CompareDifferenceHelper.CalculateDifferences(valueSource, valueTarget);
        return (diff.DifferenceValue, diff.DifferencePerc);
    }

    public int Id
    {
        get => _id;
        set
        {
            if (_id == value) return;
            _id = value;
            NotifyOfPropertyChange(nameof(Id));
        }
    }

    public string MaterialTypeName
    {
        get => _materialTypeName;
        set
        {
            if (string.Equals(_materialTypeName, value, StringComparison.Ordinal)) return;
            _materialTypeName = value;
            // Image falls back to the material type's image, so its listeners are told as well.
            NotifyOfPropertyChange(nameof(Image));
            NotifyOfPropertyChange(nameof(MaterialTypeName));
        }
    }

    public int NodeId
    {
        get => _nodeId;
        set
        {
            if (_nodeId == value) return;
            _nodeId = value;
            NotifyOfPropertyChange(nameof(NodeId));
        }
    }

    public int HierarchicalId
    {
        get => _hierarchicalId;
        set
        {
            if (_hierarchicalId == value) return;
            _hierarchicalId = value;
            NotifyOfPropertyChange(nameof(HierarchicalId));
        }
    }

    public int? ParentId
    {
        get => _parentId;
        set
        {
            if (Nullable.Equals(_parentId, value)) return;
            _parentId = value;
            NotifyOfPropertyChange(nameof(ParentId));
        }
    }

    public int SiblingPosition
    {
        get => _siblingPosition;
        set
        {
            if (_siblingPosition == value) return;
            _siblingPosition = value;
            NotifyOfPropertyChange(nameof(SiblingPosition));
        }
    }

    public string Code
    {
        get => _code;
        set
        {
            if (string.Equals(_code, value, StringComparison.Ordinal)) return;
            _code = value;
            NotifyOfPropertyChange(nameof(Code));
        }
    }

    public string Description
    {
        get => _description;
        set
        {
            if (string.Equals(_description, value, StringComparison.Ordinal)) return;
            _description = value;
            NotifyOfPropertyChange(nameof(Description));
        }
    }

    public string ExtendedDescription
    {
        get => _extendedDescription;
        set
        {
            if (string.Equals(_extendedDescription, value, StringComparison.Ordinal)) return;
            _extendedDescription = value;
            NotifyOfPropertyChange(nameof(ExtendedDescription));
        }
    }

    public string Site
    {
        get => _site;
        set
        {
            if (string.Equals(_site, value, StringComparison.Ordinal)) return;
            _site = value;
            NotifyOfPropertyChange(nameof(Site));
        }
    }

    public string Customer
    {
        get => _customer;
        set
        {
            if (string.Equals(_customer, value, StringComparison.Ordinal)) return;
            _customer = value;
            NotifyOfPropertyChange(nameof(Customer));
        }
    }

    public string Status
    {
        get => _status;
        set
        {
            if (string.Equals(_status, value, StringComparison.Ordinal)) return;
            _status = value;
            NotifyOfPropertyChange(nameof(Status));
        }
    }

    public int? Version
    {
        get => _version;
        set
        {
            if (Nullable.Equals(_version, value)) return;
            _version = value;
            NotifyOfPropertyChange(nameof(Version));
        }
    }

    public bool ActiveProductFromMaster
    {
        get => _activeProductFromMaster;
        set
        {
            if (_activeProductFromMaster == value) return;
            _activeProductFromMaster = value;
            // Image checks this flag first, so a change can swap the icon.
            NotifyOfPropertyChange(nameof(Image));
            NotifyOfPropertyChange(nameof(ActiveProductFromMaster));
        }
    }

    public bool IsFixedRecipe
    {
        get => _isFixedRecipe;
        set
        {
            if (_isFixedRecipe == value) return;
            _isFixedRecipe = value;
            // Image checks this flag after ActiveProductFromMaster, so a change can swap the icon.
            NotifyOfPropertyChange(nameof(Image));
            NotifyOfPropertyChange(nameof(IsFixedRecipe));
        }
    }

    public bool IsManualRecipe
    {
        get => _isManualRecipe;
        set
        {
            if (_isManualRecipe == value) return;
            _isManualRecipe = value;
            NotifyOfPropertyChange(nameof(Image));
            NotifyOfPropertyChange(nameof(IsManualRecipe));
        }
    }

    public bool IsBlockedRecipe
    {
        get => _isBlockedRecipe;
        set
        {
            if (_isBlockedRecipe == value) return;
            _isBlockedRecipe = value;
            NotifyOfPropertyChange(nameof(Image));
            NotifyOfPropertyChange(nameof(IsBlockedRecipe));
        }
    }

    public string TranslatedEnumKey
    {
        get => _translatedEnumKey;
        set
        {
            if (string.Equals(_translatedEnumKey, value, StringComparison.Ordinal)) return;
            _translatedEnumKey = value;
            NotifyOfPropertyChange(nameof(TranslatedEnumKey));
        }
    }

    public string SourceConstraintTypeName
    {
        get => _sourceConstraintTypeName;
        set
        {
            if (string.Equals(_sourceConstraintTypeName, value, StringComparison.Ordinal)) return;
            _sourceConstraintTypeName = value;
            NotifyOfPropertyChange(nameof(SourceConstraintTypeName));
        }
    }

    public string FrameworkConstraintTypeName
    {
        get => _frameworkConstraintTypeName;
        set
        {
            if (string.Equals(_frameworkConstraintTypeName, value, StringComparison.Ordinal)) return;
            _frameworkConstraintTypeName = value;
            NotifyOfPropertyChange(nameof(FrameworkConstraintTypeName));
        }
    }

    public string FrameworkDisplayValue
    {
        get => _frameworkDisplayValue;
        set
        {
            if (string.Equals(_frameworkDisplayValue, value, StringComparison.Ordinal)) return;
            _frameworkDisplayValue = value;
            NotifyOfPropertyChange(nameof(FrameworkDisplayValue));
        }
    }

    /// <summary>
    /// The source bounds stay null when a framework command controls them and was not overwritten;
    /// see SetSourceMaterialConstraint.
    /// </summary>
    public double? SourceVisualMinimum
    {
        get => _sourceVisualMinimum;
        set
        {
            if (Nullable.Equals(_sourceVisualMinimum, value)) return;
            _sourceVisualMinimum = value;
            NotifyOfPropertyChange(nameof(SourceVisualMinimum));
        }
    }

    public double? SourceVisualMaximum
    {
        get => _sourceVisualMaximum;
        set
        {
            if (Nullable.Equals(_sourceVisualMaximum, value)) return;
            _sourceVisualMaximum = value;
            NotifyOfPropertyChange(nameof(SourceVisualMaximum));
        }
    }

    public double? SourceVisualLowerLimit
    {
        get => _sourceVisualLowerLimit;
        set
        {
            if (Nullable.Equals(_sourceVisualLowerLimit, value)) return;
            _sourceVisualLowerLimit = value;
            NotifyOfPropertyChange(nameof(SourceVisualLowerLimit));
        }
    }

    public double? SourceVisualUpperLimit
    {
        get => _sourceVisualUpperLimit;
        set
        {
            if (Nullable.Equals(_sourceVisualUpperLimit, value)) return;
            _sourceVisualUpperLimit = value;
            NotifyOfPropertyChange(nameof(SourceVisualUpperLimit));
        }
    }

    /// <summary>
    /// Only the pair matching the restore mode is filled; the other pair stays null unless an
    /// earlier call set it.
    /// </summary>
    public double? FrameworkVisualMinimum
    {
        get => _frameworkVisualMinimum;
        set
        {
            if (Nullable.Equals(_frameworkVisualMinimum, value)) return;
            _frameworkVisualMinimum = value;
            NotifyOfPropertyChange(nameof(FrameworkVisualMinimum));
        }
    }

    public double? FrameworkVisualMaximum
    {
        get => _frameworkVisualMaximum;
        set
        {
            if (Nullable.Equals(_frameworkVisualMaximum, value)) return;
            _frameworkVisualMaximum = value;
            NotifyOfPropertyChange(nameof(FrameworkVisualMaximum));
        }
    }

    public double? FrameworkVisualLowerLimit
    {
        get => _frameworkVisualLowerLimit;
        set
        {
            if (Nullable.Equals(_frameworkVisualLowerLimit, value)) return;
            _frameworkVisualLowerLimit = value;
            NotifyOfPropertyChange(nameof(FrameworkVisualLowerLimit));
        }
    }

    public double? FrameworkVisualUpperLimit
    {
        get => _frameworkVisualUpperLimit;
        set
        {
            if (Nullable.Equals(_frameworkVisualUpperLimit, value)) return;
            _frameworkVisualUpperLimit = value;
            NotifyOfPropertyChange(nameof(FrameworkVisualUpperLimit));
        }
    }

    /// <summary>
    /// The differences are written by SetDifferences, so a value assigned here directly is replaced
    /// at the next recompute.
    /// </summary>
    public double? VisualMinimumDifference
    {
        get => _visualMinimumDifference;
        set
        {
            if (Nullable.Equals(_visualMinimumDifference, value)) return;
            _visualMinimumDifference = value;
            NotifyOfPropertyChange(nameof(VisualMinimumDifference));
        }
    }

    public double? VisualMinimumDifferencePerc
    {
        get => _visualMinimumDifferencePerc;
        set
        {
            if (Nullable.Equals(_visualMinimumDifferencePerc, value)) return;
            _visualMinimumDifferencePerc = value;
            NotifyOfPropertyChange(nameof(VisualMinimumDifferencePerc));
        }
    }

    public double? VisualMaximumDifference
    {
        get => _visualMaximumDifference;
        set
        {
            if (Nullable.Equals(_visualMaximumDifference, value)) return;
            _visualMaximumDifference = value;
            NotifyOfPropertyChange(nameof(VisualMaximumDifference));
        }
    }

    public double? VisualMaximumDifferencePerc
    {
        get => _visualMaximumDifferencePerc;
        set
        {
            if (Nullable.Equals(_visualMaximumDifferencePerc, value)) return;
            _visualMaximumDifferencePerc = value;
            NotifyOfPropertyChange(nameof(VisualMaximumDifferencePerc));
        }
    }

    public double? VisualLowerLimitDifference
    {
        get => _visualLowerLimitDifference;
        set
        {
            if (Nullable.Equals(_visualLowerLimitDifference, value)) return;
            _visualLowerLimitDifference = value;
            NotifyOfPropertyChange(nameof(VisualLowerLimitDifference));
        }
    }

    public double? VisualLowerLimitDifferencePerc
    {
        get => _visualLowerLimitDifferencePerc;
        set
        {
            if (Nullable.Equals(_visualLowerLimitDifferencePerc, value)) return;
            _visualLowerLimitDifferencePerc = value;
            NotifyOfPropertyChange(nameof(VisualLowerLimitDifferencePerc));
        }
    }

    public double? VisualUpperLimitDifference
    {
        get => _visualUpperLimitDifference;
        set
        {
            if (Nullable.Equals(_visualUpperLimitDifference, value)) return;
            _visualUpperLimitDifference = value;
            NotifyOfPropertyChange(nameof(VisualUpperLimitDifference));
        }
    }

    public double? VisualUpperLimitDifferencePerc
    {
        get => _visualUpperLimitDifferencePerc;
        set
        {
            if (Nullable.Equals(_visualUpperLimitDifferencePerc, value)) return;
            _visualUpperLimitDifferencePerc = value;
            NotifyOfPropertyChange(nameof(VisualUpperLimitDifferencePerc));
        }
    }
    /// <summary>
    /// Set on the ancestors of a row with values (or differences) in the visible columns, so the
    /// compare filter keeps the group rows of the rows it shows.
    /// </summary>
    public bool IsValuesParentShown
    {
        get => _isValuesParentShown;
        set
        {
            // This class never sets the flag itself; a caller marks the ancestor rows it finds
            // through FindAllParents.
            if (_isValuesParentShown == value) return;
            _isValuesParentShown = value;
            NotifyOfPropertyChange(nameof(IsValuesParentShown));
        }
    }

    public bool IsDifferenceParentShown
    {
        get => _isDifferenceParentShown;
        set
        {
            if (_isDifferenceParentShown == value) return;
            _isDifferenceParentShown = value;
            NotifyOfPropertyChange(nameof(IsDifferenceParentShown));
        }
    }

    /// <summary>
    /// A visible kind counts when the source or the framework side has a value; only null does not.
    /// </summary>
    public bool HasAnyValues(bool isMinimumVisible, bool isMaximumVisible, bool isLowerLimitVisible, bool isUpperLimitVisible)
    {
        // Example: with only the minimum visible, a row with source minimum null and framework
        // minimum 2 counts. A zero counts too, because only HasValue is checked.
        return (isMinimumVisible && (SourceVisualMinimum.HasValue || FrameworkVisualMinimum.HasValue)) ||
               (isMaximumVisible && (SourceVisualMaximum.HasValue || FrameworkVisualMaximum.HasValue)) ||
               (isLowerLimitVisible && (SourceVisualLowerLimit.HasValue || FrameworkVisualLowerLimit.HasValue)) ||
               (isUpperLimitVisible && (SourceVisualUpperLimit.HasValue || FrameworkVisualUpperLimit.HasValue));
    }

    /// <summary>
    /// Only the absolute differences of the visible kinds count, judged at the given decimals.
    /// </summary>
    public bool HasAnyDifferences(bool isMinimumVisible, bool isMaximumVisible, bool isLowerLimitVisible, bool isUpperLimitVisible, int decimals)
    {
        // Percentage differences are not consulted, and a row whose only difference lies in a
        // hidden column returns false.
        return CompareDifferenceHelper.HasDifferenceValue(isMinimumVisible, VisualMinimumDifference, decimals) ||
               CompareDifferenceHelper.HasDifferenceValue(isMaximumVisible, VisualMaximumDifference, decimals) ||
               CompareDifferenceHelper.HasDifferenceValue(isLowerLimitVisible, VisualLowerLimitDifference, decimals) ||
               CompareDifferenceHelper.HasDifferenceValue(isUpperLimitVisible, VisualUpperLimitDifference, decimals);
    }

    /// <summary>
    /// The ancestors of this row within rows (matched on NodeId), nearest parent first; the walk
    /// stops at a ParentId that no row carries.
    /// </summary>
    public List<CompareRecipeFrameworkCompositionRow> FindAllParents(IEnumerable<CompareRecipeFrameworkCompositionRow> rows)
    {
        List<CompareRecipeFrameworkCompositionRow> parents = new();
        // The walk starts from the row in rows that carries this NodeId, not from this instance,
        // so it follows the list's own parent links.
        CompareRecipeFrameworkCompositionRow currentNode = rows.FirstOrDefault(row => row.NodeId == NodeId);
        // A root row with a null ParentId, or a NodeId missing from rows, gives an empty list.
        while (currentNode is { ParentId: not null })
        {
            // Each step searches rows linearly, so the cost grows with depth times row count. With
            // duplicate NodeIds, the first match wins.
            CompareRecipeFrameworkCompositionRow parent = rows.FirstOrDefault(row => row.NodeId == currentNode.ParentId.Value);
            if (parent == null)
            {
                // A parent id that no row carries ends the walk, keeping the ancestors found so
                // far.
                break;
            }

            parents.Add(parent);
            currentNode = parent;
        }

        // Example: if row 3's parent is 2 and row 2's parent is 1, calling this on row 3 returns
        // rows 2 then 1.
        return parents;
    }
}
