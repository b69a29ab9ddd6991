/*
 * Represents one row pairing a source sub-recipe with a target sub-recipe; it holds the ids and
 * resolves the recipes through the list-object lookup of its base class. Whether the row can be
 * used is reported by IsValid, which combines three error flags set from outside. Each flag's
 * setter also announces IsValid, so bound views refresh.
 */
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Bestmix.Domain.ListObjects.Formulas;
using Newtonsoft.Json;

namespace Bestmix.Domain.Dtos.Copy;

public class SubRecipeToExistingRow : OverwritableObjectWithListObjects, IMetaModelObject
{
    public SubRecipeToExistingRow()
    {
    }
    
    public SubRecipeToExistingRow(int sourceSubRecipeId)
    {
        SourceSubRecipeId = sourceSubRecipeId;
    }
    
    /// <summary>
    /// The property setters run here, so each assignment that differs from the default raises its
    /// change notices.
    /// </summary>
    public SubRecipeToExistingRow(bool isSelected, int sourceSubRecipeId, int? targetSubRecipeId)
    {
        IsSelected = isSelected;
        SourceSubRecipeId = sourceSubRecipeId;
        TargetSubRecipeId = targetSubRecipeId;
    }
    
    private bool _isSelected;
    public bool IsSelected
    {
        get => _isSelected;
        set
        {
            if (_isSelected == value) return;
            _isSelected = value;
            NotifyOfPropertyChange(nameof(IsReadOnly));
            NotifyOfPropertyChange(nameof(IsSelected));
        }
    }

    /// <summary>
    /// Editing is locked whenever the row is not selected, which is why the IsSelected setter also
    /// announces IsReadOnly.
    /// </summary>
    public bool IsReadOnly => !IsSelected;

    private int _sourceSubRecipeId;
    public int SourceSubRecipeId
    {
        get => _sourceSubRecipeId;
        set
        {
            if (_sourceSubRecipeId == value) return;
            _sourceSubRecipeId = value;
            NotifyOfPropertyChange(nameof(SourceSubRecipe));
            NotifyOfPropertyChange(nameof(SourceSubRecipeId));
        }
    }

    [JsonIgnore]
    public ListRecipe SourceSubRecipe => GetListObject<ListRecipe>(SourceSubRecipeId, true);
    
    private int? _targetSubRecipeId;
    public int? TargetSubRecipeId
    {
        get => _targetSubRecipeId;
        set
        {
            // The lifted comparison treats two nulls as equal, so clearing an already empty target
            // raises nothing.
            if (_targetSubRecipeId == value) return;
            _targetSubRecipeId = value;
            NotifyOfPropertyChange(nameof(TargetSubRecipe));
            NotifyOfPropertyChange(nameof(TargetSubRecipeId));
        }
    }

    [JsonIgnore]
    public ListRecipe TargetSubRecipe => GetListObject<ListRecipe>(TargetSubRecipeId, true);
    
    /// <summary>
    /// True only when all three flags are false. For example, a row with no update rights but no
    /// duplicate and matching sub-types is invalid.
    /// </summary>
    public bool IsValid => !NoUpdateRightsOnTargetRecipe && !DuplicateTargetRecipeRow && !DifferentSubTypeBetweenSourceAndTarget;
    
    private bool _noUpdateRightsOnTargetRecipe;
    public bool NoUpdateRightsOnTargetRecipe
    {
        get => _noUpdateRightsOnTargetRecipe;
        set
        {
            if (_noUpdateRightsOnTargetRecipe == value) return;
            _noUpdateRightsOnTargetRecipe = value;
            NotifyOfPropertyChange(nameof(IsValid));
            NotifyOfPropertyChange(nameof(NoUpdateRightsOnTargetRecipe));
        }
    }

    private bool _duplicateTargetRecipeRow;
    public bool DuplicateTargetRecipeRow
    {
        get => _duplicateTargetRecipeRow;
        set
        {
            if (_duplicateTargetRecipeRow == value) return;
            _duplicateTargetRecipeRow = value;
            NotifyOfPropertyChange(nameof(IsValid));
            NotifyOfPropertyChange(nameof(DuplicateTargetRecipeRow));
        }
    }

    private bool _differentSubTypeBetweenSourceAndTarget;
    public bool DifferentSubTypeBetweenSourceAndTarget
    {
        get => _differentSubTypeBetweenSourceAndTarget;
        set
        {
            if (_differentSubTypeBetweenSourceAndTarget == value) return;
            _differentSubTypeBetweenSourceAndTarget = value;
            NotifyOfPropertyChange(nameof(IsValid));
            NotifyOfPropertyChange(nameof(DifferentSubTypeBetweenSourceAndTarget));
        }
    }
}
