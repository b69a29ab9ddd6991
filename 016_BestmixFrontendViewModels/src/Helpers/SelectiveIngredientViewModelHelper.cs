/*
 * Builds and persists the checkbox tree that decides which parts of an ingredient a selective copy
 * transfers. CreateHierarchy assembles the nodes, some only when a feature is licensed.
 * ApplyUserSettings and SetUserSettings load and save each node's checked state as JSON under one
 * user-settings key, using the same (id, selected) pair shape. CreateTreeViewContext binds the
 * tree to a grid whose check handler may restore the copy target from its backup. The IsRestoring
 * flag, shared by the whole instance, stops re-entry while that restore runs.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Bestmix.Domain;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.Dtos.Copy;
using Bestmix.Frontend.ViewModels.Formulas;
using Bestmix.Frontend.ViewModels.Helpers;
using Bestmix.Frontend.ViewModels.Reporting;
using Bestmix.Frontend.ViewModels.Wizard.Copy;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Bestmix.Frontend.ViewModels.Helpers
{
    public class SelectiveIngredientViewModelHelper
    {
        #region Fields

        /// <summary>
        /// Owner view model that supplies permissions, user settings, the grid builder and server
        /// function calls.
        /// </summary>
        private readonly ViewModelBase _viewModelBase;

        #endregion

        #region Ctor

        public SelectiveIngredientViewModelHelper(ViewModelBase viewModelBase)
        {
            _viewModelBase = viewModelBase;
            _restoreEntityItems = new HashSet<int>
            {
                // Hierarchical item ids
                2,  // General
                3,  // GeneralData
                4,  // Descriptions
                5,  // Memo
                6,  // Parameters
                7,  // Analysis
                8,  // BaseAnalysis
                16, // EnzymeInfo
                23, // Ghs
                24, // Allergens
                30, // Claims
                25  // Declaration
            };
        }

        #endregion

        #region Private readonly fields

        /// <summary>
        /// Node ids whose toggling can trigger a target restore; price, site and customer analysis,
        /// external constraint, selection, origin, stock, measure and link nodes are absent, so
        /// toggling them never restores.
        /// </summary>
        private readonly HashSet<int> _restoreEntityItems;

        #endregion

        #region Methods

        /// <summary>
        /// Returns a new list on each call; every parentId refers to a hierarchicalId in the same
        /// list, with 1 as the root. Ids 16, 17, 23, 25 and 31 appear only when their feature is
        /// enabled, while 24, 30 and 32 are always added.
        /// </summary>
        public List<IngredientSelectionItem> CreateHierarchy(bool isCustomerSpecific)
        {
            var ingredientSelectionItems = new List<IngredientSelectionItem>
            {
                // Root
                new(hierarchicalId: 1, parentId: null, BestmixIngredientSelectionItem.AllItems),

                // General
                new(hierarchicalId: 2, parentId: 1, BestmixIngredientSelectionItem.General),
                new(hierarchicalId: 3, parentId: 2, BestmixIngredientSelectionItem.GeneralData),
                new(hierarchicalId: 4, parentId: 2, BestmixIngredientSelectionItem.Descriptions),
                new(hierarchicalId: 5, parentId: 2, BestmixIngredientSelectionItem.Memo),

                // Parameters
                new(hierarchicalId: 6, parentId: 1, BestmixIngredientSelectionItem.Parameters),
                new(hierarchicalId: 7, parentId: 1, BestmixIngredientSelectionItem.Analysis),
                new(hierarchicalId: 8, parentId: 7, BestmixIngredientSelectionItem.BaseAnalysis),
                new(hierarchicalId: 9, parentId: 7, BestmixIngredientSelectionItem.SiteAnalysis),
                new(hierarchicalId: 10, parentId: 7, BestmixIngredientSelectionItem.CustomerAnalysis),

                // Prices
                new(hierarchicalId: 11, parentId: 1, BestmixIngredientSelectionItem.Prices),
                new(hierarchicalId: 12, parentId: 11, BestmixIngredientSelectionItem.BasePrices),
                new(hierarchicalId: 13, parentId: 11, BestmixIngredientSelectionItem.SitePrices),
                new(hierarchicalId: 14, parentId: 11, BestmixIngredientSelectionItem.CustomerPrices),

                // Production parameters
                new(hierarchicalId: 15, parentId: 1, BestmixIngredientSelectionItem.ProductionParameters),

                // External constraints
                new(hierarchicalId: 18, parentId: 1, BestmixIngredientSelectionItem.ExternalConstraints),
                new(hierarchicalId: 19, parentId: 18, BestmixIngredientSelectionItem.Combination),
                new(hierarchicalId: 20, parentId: 18, BestmixIngredientSelectionItem.Ratio),
                new(hierarchicalId: 21, parentId: 18, BestmixIngredientSelectionItem.Sum),

                // Selections
                new(hierarchicalId: 22, parentId: 1, BestmixIngredientSelectionItem.Selections),

                // Origin
                new(hierarchicalId: 27, parentId: 1, BestmixIngredientSelectionItem.Origins),
                new(hierarchicalId: 28, parentId: 27, BestmixIngredientSelectionItem.SiteOrigins),
                new(hierarchicalId: 29, parentId: 27, BestmixIngredientSelectionItem.CustomerOrigins)
            };


            // Optional nodes are appended after the fixed ones; their insertion position does not
            // matter because the result is sorted at the end.
            if (_viewModelBase.Permissions.HasFeature(BestmixFeature.Enzymes))
            {
                ingredientSelectionItems.Add(new(hierarchicalId: 16, parentId: 1, BestmixIngredientSelectionItem.EnzymeInfo));
            }

            if (_viewModelBase.Permissions.HasFeature(BestmixFeature.MultiblendGold))
            {
                ingredientSelectionItems.Add(new(hierarchicalId: 17, parentId: 1, BestmixIngredientSelectionItem.Stock));
            }

            if (_viewModelBase.Permissions.HasFeature(BestmixFeature.GHS))
            {
                ingredientSelectionItems.Add(new(hierarchicalId: 23, parentId: 1, BestmixIngredientSelectionItem.Ghs));
            }

            ingredientSelectionItems.Add(new(hierarchicalId: 24, parentId: 1, BestmixIngredientSelectionItem.Allergens));

            ingredientSelectionItems.Add(new(hierarchicalId: 30, parentId: 1, BestmixIngredientSelectionItem.Claims));

            if (_viewModelBase.Permissions.HasFeature(BestmixFeature.UseDeclaration))
            {
                ingredientSelectionItems.Add(new(hierarchicalId: 25, parentId: 1, BestmixIngredientSelectionItem.Declaration));
            }

            if (_viewModelBase.Permissions.HasFeature(BestmixFeature.Food))
            {
                ingredientSelectionItems.Add(new(hierarchicalId: 31, parentId: 1, BestmixIngredientSelectionItem.Measures));
            }

            ingredientSelectionItems.Add(new(hierarchicalId: 32, parentId: 1, BestmixIngredientSelectionItem.Links));

            // Display order comes from DisplaySequence, not from the order in which nodes were
            // added.
            return ingredientSelectionItems.OrderBy(x => x.DisplaySequence).ToList();
        }


        /// <summary>
        /// Each stored pair sets the matching node's IsSelected, which may be null. Nodes with no
        /// stored pair keep their current value. Stored ids without a node, such as a feature node
        /// that is now disabled, are skipped.
        /// </summary>
        public void ApplyUserSettings(List<IngredientSelectionItem> ingredientSelectionItems)
        {
            var userSettingsString = _viewModelBase.UserSettingsService.Data.GetValueForKey(UserSettingKey.UserSettingsIngredient_SelectiveCopy.Name);
            // A null deserialization result becomes an empty list, which leads to the default
            // branch below.
            var selectableTreeItemIds = userSettingsString.FromJson<List<Tuple<int, bool?>>>() ?? new List<Tuple<int, bool?>>();

            if (selectableTreeItemIds.Any())
            {
                foreach (var (selectionItemId, isSelected) in selectableTreeItemIds)
                {
                    var item = ingredientSelectionItems.FirstOrDefault(x => x.HierarchicalId == selectionItemId);
                    if (item != null)
                    {
                        item.IsSelected = isSelected;
                    }
                }
            }
            else
            {
                // Default setting
                foreach (var item in ingredientSelectionItems)
                {
                    // With nothing stored, every node starts checked.
                    item.IsSelected = true;
                }
            }
        }

        /// <summary>
        /// Writes the current state of all given nodes, replacing the previously stored value.
        /// Example: nodes 3 (checked) and 9 (unchecked) are saved as the pairs (3, true) and (9,
        /// false), which ApplyUserSettings reads back.
        /// </summary>
        public void SetUserSettings(IEnumerable<IngredientSelectionItem> ingredientSelectionItems)
        {
            var selectableTreeItemIds = ingredientSelectionItems.Select(ingredientSelectionItem => new Tuple<int, bool?>(ingredientSelectionItem.HierarchicalId, ingredientSelectionItem.IsSelected)).ToList();
            _viewModelBase.UserSettingsService.Data.SetValueForKey(UserSettingKey.UserSettingsIngredient_SelectiveCopy.Name, selectableTreeItemIds.ToJson());
        }


        public INorrorelGridContext CreateTreeViewContext(IngredientCopyContext<Ingredient> ingredientCopyContext)
        {
            // The source is a lambda, so the grid reads whatever list the copy context holds each
            // time it evaluates it.
            var treeNodeCollection = _viewModelBase.GridContextBuilder.CreateTreeContext(() => ingredientCopyContext.IngredientSelectionItems);

            treeNodeCollection.ShowCheckBoxes = true;
            treeNodeCollection.CheckBoxRecurseSelection = true;
            treeNodeCollection.CheckboxFieldName = nameof(IngredientSelectionItem.IsSelected);
            // Each checked node is cast to IngredientSelectionItem before being handled, so the
            // tree must contain only that type.
            treeNodeCollection.NodeCheckHandler = async (selectedItem) => await SelectionChanged((IngredientSelectionItem)selectedItem, ingredientCopyContext);

            return treeNodeCollection;
        }

        // We need a flag to prevent multiple calls during restore
        public bool IsRestoring { get; set; } = false;

        /// <summary>
        /// A restore runs only when the context requests a target refresh and the node id is in the
        /// restore set. Example: toggling Memo (5) with RefreshTargetEntity true calls
        /// IngredientRestoreTarget. Toggling BasePrices (12) does nothing.
        /// </summary>
        private async Task SelectionChanged(IHierarchical selectedItem, IngredientCopyContext<Ingredient> ingredientCopyContext)
        {
            // If the call comes from RestoreTarget refresh => do nothing
            if (IsRestoring)
            {
                return;
            }

            if (ingredientCopyContext.RefreshTargetEntity && _restoreEntityItems.Contains(selectedItem.HierarchicalId))
            {
                IsRestoring = true;

                // The backup entity is sent as a JSON argument against the target entity; the call
                // is awaited before the flags are cleared.
                await _viewModelBase.ExecuteFunction(ApiFunction.IngredientRestoreTarget, ingredientCopyContext.TargetEntity, new FunctionArgument().WithJsonObject(ingredientCopyContext.BackupEntity));

                // Clearing the request makes the restore happen at most once until
                // RefreshTargetEntity is set true again.
                ingredientCopyContext.RefreshTargetEntity = false;

                IsRestoring = false;
            }
        }

        #endregion
    }

}
