/*
 * Builds the composition grid rows for a formula, keeps them in step with the formula's
 * constraints and chooses which saved grid layout key the grid uses. BuildCompositionRows produces
 * a flat, hierarchy-keyed list. BuildComposition merges that list into Composition by
 * HierarchicalKey using UpdateRow, then refreshes images, swing limits, selection,
 * main-combination flags, sub-recipe change state and row colors. OnCompositionChanged reruns
 * FilterComposition on every collection change, which merges the visible subset into
 * FilteredComposition the same way. RefreshOnTabChange recomputes the constraint flags on existing
 * rows and does nothing until Composition exists and Initialized is set.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.ListObjects.Formulas;
using Bestmix.Frontend.ViewModels.Dtos.Formulas;
using Bestmix.Frontend.ViewModels.Helpers;
using Bestmix.Frontend.ViewModels.Interfaces.Formulas;
using Bestmix.Frontend.ViewModels.Main.Formulas.Controller;
using Caliburn.Micro;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Grid;
using System.Collections.Specialized;

namespace Bestmix.Frontend.ViewModels.Main.Formulas
{
  public partial class FormulaCompositionControlViewModel<TFormula> : ViewModelBase, IFormulaCompositionControlViewModel, IHasEntity, IHandle<RecipeSwingHelper.SwingConstraintsChanged>, IHandle<RecipeSwingHelper.SwingUseConstraintsChanged>, INorrorelGridPasteContentHandler where TFormula : Domain.DomainObjects.Formulas.Formula
  {
    /// <summary>
    /// Project usage gets the FP composition grid key. Otherwise three candidate keys are picked,
    /// one each for the concentrate, basis and full views, and one of them is chosen and resolved
    /// to a user template key.
    /// </summary>
    protected NorrorelUserSettingKey GetUserSettingsKeyCompositionGrid()
    {
      if (_isUsedInProject)
        return Controller.GetOrCreateUserTemplateKey(UserSettingKey.FP_Edit_Formulas_CompositionGrid);
      NorrorelUserSettingKey userSettingKey1;
      NorrorelUserSettingKey userSettingKey2;
      NorrorelUserSettingKey userSettingKey3;
      // A percentual formula with an absolute composition could use either key, so the absolute
      // key is used only where a setting was already saved under it. Example: with no saved
      // absolute basis setting, userSettingKey2 becomes the percentage basis key.
      if (Formula.IsPercentual && Formula.HasAbsoluteComposition)
      {
        if (ContainsUserSetting(UserSettingKey.Formula_Edit_AbsoluteConcentrateCompositionGrid))
        {
          userSettingKey1 = UserSettingKey.Formula_Edit_AbsoluteConcentrateCompositionGrid;
        }
        else
        {
          userSettingKey1 = UserSettingKey.Formula_Edit_PercentageConcentrateCompositionGrid;
        }
        if (ContainsUserSetting(UserSettingKey.Formula_Edit_AbsoluteBasisCompositionGrid))
        {
          userSettingKey2 = UserSettingKey.Formula_Edit_AbsoluteBasisCompositionGrid;
        }
        else
        {
          userSettingKey2 = UserSettingKey.Formula_Edit_PercentageBasisCompositionGrid;
        }
        if (ContainsUserSetting(UserSettingKey.Formula_Edit_AbsoluteCompositionGrid))
        {
          userSettingKey3 = UserSettingKey.Formula_Edit_AbsoluteCompositionGrid;
        }
        else
        {
          userSettingKey3 = UserSettingKey.Formula_Edit_PercentageCompositionGrid;
        }
      }
      else
      {
        // Outside that case HasAbsoluteComposition alone picks absolute or percentage keys, and no
        // saved settings are looked up.
        userSettingKey1 = Formula.HasAbsoluteComposition ? UserSettingKey.Formula_Edit_AbsoluteConcentrateCompositionGrid : UserSettingKey.Formula_Edit_PercentageConcentrateCompositionGrid;
        userSettingKey2 = Formula.HasAbsoluteComposition ? UserSettingKey.Formula_Edit_AbsoluteBasisCompositionGrid : UserSettingKey.Formula_Edit_PercentageBasisCompositionGrid;
        userSettingKey3 = Formula.HasAbsoluteComposition ? UserSettingKey.Formula_Edit_AbsoluteCompositionGrid : UserSettingKey.Formula_Edit_PercentageCompositionGrid;
      }
      // Example: the Concentrate view with _isConcentrate false yields the basis key, and any
      // other view name yields the full composition key.
      NorrorelUserSettingKey userSettingKey4 = CompositionViewName == BestmixFormulaCompositionView.Concentrate.Name ? (_isConcentrate ? userSettingKey1 : userSettingKey2) : userSettingKey3;
      return Controller.GetOrCreateUserTemplateKey(userSettingKey4);
    }

    private bool ContainsUserSetting(NorrorelUserSettingKey key)
    {
      // The key is resolved through the same template mapping used for the returned key, so the
      // check looks at the key that would actually be loaded.
      var settingKey = Controller.GetOrCreateUserTemplateKey(key);
      return UserSettingsService.Controls.ContainsUserSetting(settingKey);
    }

    private void CheckIngredientAvailabilityApplication()
    {
      ApplyMaterialAvailability = Formula is Ration
        ? ApplicationSettings.RationApplyMaterialAvailability
        : ApplicationSettings.RecipeApplyMaterialAvailability;
    }

    private bool CanChangeMaterialAvailability(CompositionRow row)
    {
      // Product-only materials stay locked even when their constraint allows availability changes.
      return row.MaterialConstraint.AvailabilityEnabled && !row.IsProductOnlyMaterial;
    }

    public void Clear(bool initialized = false)
    {
      // Composition may be null before the first build. Initialized is set either way, so passing
      // true marks an empty grid as initialized.
      Composition?.Clear();
      Initialized = initialized;
    }

    public async Task BuildComposition(List<NorrorelTypedId> addedMaterialTypedIds = null)
    {
      // No row is passed for selection, so the current selection is left alone, and
      // CompositionView is notified only from this overload.
      await BuildComposition(null, addedMaterialTypedIds);
      NotifyOfPropertyChange(nameof(CompositionView));
    }

    public async Task BuildComposition(CompositionRow selectRow, List<NorrorelTypedId> addedMaterialTypedIds = null)
    {
      var builtComposition = await BuildCompositionRows();
      // New-material state is applied to the freshly built rows before they are merged into
      // Composition.
      ApplyNewStateForNewlyAddedMaterials(builtComposition, addedMaterialTypedIds);
      // Rows are matched on HierarchicalKey on both sides. Matched rows get their values through
      // UpdateRow, and the third lambda hands a built row over unchanged.
      Composition.UpdateEntireCollection(builtComposition, x => x.HierarchicalKey, x => x.HierarchicalKey, sourceRow => sourceRow, UpdateRow);
      RefreshImages();
      SetSwingMinMaxMaterialConstraints();

      // The selection is reset only when a row is requested. That row is reselected only if
      // Composition still contains it after the merge, so a dropped row leaves nothing selected.
      if (selectRow != null)
      {
        CompositionContext.SelectedItems.Clear();
        
        if (Composition.Contains(selectRow))
          CompositionContext.SelectedItems.Add(selectRow);
      }

      // These steps run after the merge so that they work on the final Composition rows.
      UpdateMainCombinationDefined();
      SetSubRecipeIsChanged();
      SetCompositionRowColors();
    }

    private void OnCompositionChanged(object obj, NotifyCollectionChangedEventArgs e)
    {
      // Every change to Composition reruns the whole filter, whatever kind of change it was.
      FilterComposition();
    }

    private void FilterComposition()
    {
      var filteredComposition = new List<CompositionRow>();
      var topLevelHierarchicalKeysOfRecipesWithVisibleChildren = new HashSet<string>();
      // A child is kept only when its parent's key is already in the set, so a parent row must
      // come before its children in Composition.
      foreach (var compositionRow in Composition)
      {
        //Perform filter
        if (compositionRow.IsRecipeBase)
        {
          var visible = true;
          // Only products that use historical analysis hide their children. The product row itself
          // is still kept if it is top-level or its parent passes.
          if (compositionRow.IsProduct)
          {
            visible = ((compositionRow.CompositionValue.Material as ListProduct).UseAnalysisOption != BestmixProductMasterUseOption.Historical);
          }

          // A recipe row opens its children only when it is visible and is either top-level or
          // under an opened parent, so hiding cascades through every nested level.
          if (visible && (compositionRow.IsTopLevel || topLevelHierarchicalKeysOfRecipesWithVisibleChildren.Contains(compositionRow.ParentHierarchicalKey)))
          {
            topLevelHierarchicalKeysOfRecipesWithVisibleChildren.Add(compositionRow.HierarchicalKey);
          }
        }

        // Example: a top-level historical product P with child A and grandchild B keeps P. A is
        // dropped because P's key never entered the set, and B is dropped because A's key never
        // entered it either.
        if (compositionRow.IsTopLevel || topLevelHierarchicalKeysOfRecipesWithVisibleChildren.Contains(compositionRow.ParentHierarchicalKey))
          filteredComposition.Add(compositionRow);
      }

      FilteredComposition.UpdateEntireCollection(filteredComposition, x => x.HierarchicalKey, x => x.HierarchicalKey, sourceRow => sourceRow, UpdateRow);
    }

    /// <summary>
    /// Copies the built values onto the row matched by HierarchicalKey. HierarchicalKey itself
    /// needs no copy because it is the match key.
    /// </summary>
    private void UpdateRow(CompositionRow sourceRow, CompositionRow destinationRow)
    {
      destinationRow.ParentFormulaTypedId = sourceRow.ParentFormulaTypedId;
      destinationRow.Id = sourceRow.Id;
      destinationRow.ParentSiteId = sourceRow.ParentSiteId;
      destinationRow.ConcentrateSiteId = sourceRow.ConcentrateSiteId;
      destinationRow.ParentSiteId = sourceRow.ParentSiteId;
      destinationRow.ConcentrateSiteId = sourceRow.ConcentrateSiteId;
      destinationRow.MaterialTypeName = sourceRow.MaterialTypeName;
      destinationRow.CompositionValue = sourceRow.CompositionValue;
      destinationRow.ProductCompositionValue = sourceRow.ProductCompositionValue;
      destinationRow.MaterialConstraint = sourceRow.MaterialConstraint;
      destinationRow.ConstraintType = sourceRow.ConstraintType;
      destinationRow.IsPriceEditable = sourceRow.IsPriceEditable;
      destinationRow.IsConcentrate = sourceRow.IsConcentrate;
      destinationRow.IsProductMaterial = sourceRow.IsProductMaterial;
      destinationRow.IsProductOnlyMaterial = sourceRow.IsProductOnlyMaterial;
      destinationRow.IngredientPricelistId = sourceRow.IngredientPricelistId;
      destinationRow.Evaporate = sourceRow.Evaporate;
      destinationRow.IsOwnMaterial = sourceRow.IsOwnMaterial;
      destinationRow.IsOwnMaterialReadonly = sourceRow.IsOwnMaterialReadonly;
      destinationRow.Balance = sourceRow.Balance;
      destinationRow.IsFixedMaterial = sourceRow.IsFixedMaterial;
      destinationRow.PrintOptionType = sourceRow.PrintOptionType;
      destinationRow.Remark = sourceRow.Remark;
      destinationRow.MaterialScrapValue = sourceRow.MaterialScrapValue;
    }

    public async Task RefreshOnTabChange()
    {
      // There is nothing to refresh before the first build or while the grid is not initialized.
      if (Composition == null || !Initialized)
        return;

      UpdateMainCombinationDefined();
      await UpdateConsolidatedExtraConstraintIsDefined();
    }

    private void UpdateMainCombinationDefined()
    {
      // Collects the numerator domain keys of every defined main-combination internal constraint.
      // Denominator keys are not counted.
      var mainCombined = new HashSet<string>(
        Formula.InternalMaterialConstraints.Where(x => x.DomainSubTypeName == BestmixInternalMaterialConstraintType.MainComb.Name && x.HasConstraintDefined)
          .SelectMany(x => x.Constraints.NumeratorConstraints, (x, y) => y.DomainKey));
      // Only recipe-base rows are updated, and other rows keep whatever flag they had.
      foreach (var compositionRow in Composition.Where(c => c.IsRecipeBase))
      {
        compositionRow.IsMainCombDefined = mainCombined.Contains(compositionRow.MaterialConstraint.DomainKey);
      }
    }
    private async Task UpdateConsolidatedExtraConstraintIsDefined()
    {
      var materialsHavingConsolidatedMaterialConstraintsDefined = Formula.ConsolidatedMaterialConstraints.Where(x => x.HasConstraintDefined)
          .Select(c => c.DomainKey)
          .ToHashSet();
      // Internal constraints are split by IsConsolidated on their extra-constraint type. For each
      // group, both numerator and denominator keys count.
      var materialsHavingConsolidatedConstraintDefined = Formula.InternalMaterialConstraints.Where(x => x.HasConstraintDefined && BestmixInternalMaterialConstraintType.IsConsolidated(x.ExtraConstraintType))
          .SelectMany(c => c.Constraints.NumeratorConstraints.Union(c.Constraints.DenominatorConstraints), (_, extraConstraintValue) => extraConstraintValue.DomainKey)
          .ToHashSet();
      var internalExtraConstraintValuesHavingConstraintDefined = Formula.InternalMaterialConstraints.Where(x => x.HasConstraintDefined && !BestmixInternalMaterialConstraintType.IsConsolidated(x.ExtraConstraintType))
          .SelectMany(c => c.Constraints.NumeratorConstraints.Union(c.Constraints.DenominatorConstraints), (_, extraConstraintValue) => extraConstraintValue.DomainKey)
          .ToHashSet();
      // The external constraint cache is loaded only when at least one external constraint is
      // defined. Each defined entry is looked up by domain key, and entries missing from the cache
      // are skipped. ToDictionary throws if the cache holds two items with the same DomainKey.
      var materialsHavingExternalExtraConstraintsDefined = Formula.ExternalMaterialConstraints.Any(x => x.HasConstraintDefined)
          ? (await SharedBusinessServices.DomainObjectCache.Cache<ExternalConstraint>(true)).ToDictionary(x => x.DomainKey)
                .Pipe(allExternalConstraintsByDomainKey => Formula.ExternalMaterialConstraints
                    .Where(x => x.HasConstraintDefined)
                    .Select(x => allExternalConstraintsByDomainKey.GetValueForKey(x.ExternalConstraint.DomainKey))
                    .Where(x => x != null)
                    .SelectMany(c => c.Constraints.NumeratorConstraints.Union(c.Constraints.DenominatorConstraints), (_, extraConstraintValue) => extraConstraintValue.DomainKey))
                .ToHashSet()
          : new HashSet<string>();
      foreach (var compositionRow in Composition)
      {
        // The consolidated key depends on _isConcentrate, while the other key always passes false.
        // When _isConcentrate is false, the two keys are identical.
        var consolidatedExtraConstraintValueKey = DomainKeyFactory.CreateExtraConstraintValueDomainKey(compositionRow.Id, compositionRow.MaterialTypeName, _isConcentrate);
        var notConsolidatedExtraConstraintValueKey = DomainKeyFactory.CreateExtraConstraintValueDomainKey(compositionRow.Id, compositionRow.MaterialTypeName, false);

        var materialHasConsolidatedMaterialConstraintsDefined = materialsHavingConsolidatedMaterialConstraintsDefined.Contains(consolidatedExtraConstraintValueKey);
        var materialHasConsolidatedConstraintDefined = materialsHavingConsolidatedConstraintDefined.Contains(consolidatedExtraConstraintValueKey);
        // A non-consolidated internal constraint counts only when no consolidated one matches the
        // same key.
        var materialHasNotConsolidatedConstraintDefined = !materialHasConsolidatedConstraintDefined && internalExtraConstraintValuesHavingConstraintDefined.Contains(consolidatedExtraConstraintValueKey);
        // External constraints are matched only against the non-consolidated key.
        var materialHasExternalConsolidatedConstraintDefined = materialsHavingExternalExtraConstraintsDefined.Contains(notConsolidatedExtraConstraintValueKey);
        compositionRow.IsConsolidatedExtraConstraintDefined = materialHasConsolidatedConstraintDefined || materialHasConsolidatedMaterialConstraintsDefined;
        // For nested rows the flag ends up equal to the external match: false here, or true after
        // falling through. Example: a nested row with only an internal non-consolidated constraint
        // gets false, while the same row at top level gets true.
        if (compositionRow.IsNotTopLevel && !materialHasExternalConsolidatedConstraintDefined)
        {
          compositionRow.IsExtraConstraintDefined = false;
          continue;
        }

        compositionRow.IsExtraConstraintDefined = materialHasNotConsolidatedConstraintDefined || materialHasExternalConsolidatedConstraintDefined;
      }
    }

    private async ValueTask<List<CompositionRow>> BuildCompositionRows()
    {
      var newComposition = new List<CompositionRowAndParent>();
      // Starts at -1 and is passed by ref, so the recursive overload can advance it. Afterwards it
      // is the index of the last entry to keep.
      var hierarchicalIdCounter = -1;
      BuildCompositionRows(Formula, Formula, newComposition, null, ref hierarchicalIdCounter, false, Formula is Product);
      // Entries past index hierarchicalIdCounter are removed from the end. Example: a counter of 4
      // with 7 entries removes 2 and leaves 5.
      while (hierarchicalIdCounter + 1 < newComposition.Count)
      {
        newComposition.RemoveAt(newComposition.Count - 1);
      }

      foreach (var compositionRowAndParent in newComposition)
      {
        var composition = compositionRowAndParent.Row;
        // The wrapper's hierarchy data is copied onto the row because the merges and
        // FilterComposition match and filter on these keys.
        composition.HierarchicalKey = compositionRowAndParent.HierarchicalKey;
        composition.ParentHierarchicalKey = compositionRowAndParent.ParentHierarchicalKey;
        composition.DepthLevel = compositionRowAndParent.DepthLevel;
        // Standard cost per unit is computed only when the grid was opened from a multiblend and
        // is already initialized. Rows without a VisualCostUnit get null, and each row's
        // calculation is awaited in turn.
        if (_isOpenedFromMultiblend && IsInitialized)
        {
          var materialConstraint = composition.MaterialConstraint;
          materialConstraint.VisualStdCostPerUnit = composition.MaterialConstraint.VisualCostUnit != null ? await CalculateVisualStdCostPerUnit(composition.MaterialConstraint.VisualCostUnit.Value, Formula.Id) : (double?)null;
        }
      }

      // This runs while the wrappers still carry the hierarchy keys, so the flags are already set
      // on the returned rows.
      SetAllMaterialsAsReadonlyForFixedSubRecipes(newComposition);
      var rows = newComposition.Select(x => x.Row).ToList();
      rows.ForEach(r => r.TranslatedEnumKey = Controller.TranslatedEnumHelper.Token);
      return rows;
    }

    private static void SetAllMaterialsAsReadonlyForFixedSubRecipes(List<CompositionRowAndParent> compositionRowsAndParents)
    {
      // The fixed rows are captured before any marking, so only direct children of rows fixed at
      // the start are marked, with parent keys compared case-insensitively. Example: fixed A with
      // child B and grandchild C marks B, but C is unchanged unless B was already fixed.
      foreach (var recipeWithFixedComposition in compositionRowsAndParents.Where(x => x.Row.IsFixedMaterial).ToList())
      {
        foreach (var tupleToMark in compositionRowsAndParents.Where(x => recipeWithFixedComposition.HierarchicalKey.Equals(x.ParentHierarchicalKey, StringComparison.OrdinalIgnoreCase)).ToList())
        {
          tupleToMark.Row.IsFixedMaterial = true;
        }
      }
    }
  }
}
