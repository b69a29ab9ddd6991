/*
 * Confirms and carries out deletion of a set of recipes, adjusting which references block or
 * cascade before the user confirms. OnInitialized loads every recipe, then
 * SearchWhereReferencedSingle runs the base reference search for each row and adjusts that row's
 * references. In subrecipe mode it clears blocks whose source is another recipe being deleted.
 * With recipe versions on, it drops product master cascades while other versions of the formula
 * stay. DeleteSingle gathers product master ids from a server function run before each delete, and
 * DeleteAll hands them to a follow-up function once deletion was confirmed.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjects.Dtos;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Attributes;
using Norrorel.Framework.Frontend.Interfaces.Other;
using Norrorel.Framework.Frontend.ViewModels.CommonDialogs;
using Norrorel.Framework.ListObjects;
using Norrorel.Framework.Notifications.Interfaces;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.ListObjects.Formulas;

namespace Bestmix.Frontend.ViewModels.Main.Formulas
{
    [UseViewFrom(typeof(DeleteConfirmationViewModel))]
    public class DeleteRecipesConfirmationViewModel : DeleteConfirmationViewModel
    {
        /// <summary>
        /// Read once in the constructor, so changing the setting later has no effect on an open
        /// dialog.
        /// </summary>
        private readonly bool _useRecipeVersions;
        /// <summary>
        /// Filled by DeleteSingle and consumed by DeleteAll; being a set, an id returned for
        /// several recipes is sent once.
        /// </summary>
        private readonly HashSet<int> _productMasterIdsOfDeletedRecipes = [];
        private readonly List<ListRecipe> _recipesToDelete;
        /// <summary>
        /// Stays null until OnInitialized completes, and the version check in
        /// SearchWhereReferencedSingle dereferences it, so initialisation must run first.
        /// </summary>
        private IList<ListRecipe>? _allRecipes;

        // used when deleting recipes together with their subrecipes
        private readonly bool _deleteWithSubRecipes;
        /// <summary>
        /// Set only by the subrecipe constructor; every use is guarded by _deleteWithSubRecipes, so
        /// it stays null in the plain constructor without being touched.
        /// </summary>
        private readonly HashSet<int> _recipeIdsToDeleteWithReadPermission;
        /// <summary>
        /// Grows as rows are found undeletable, so rows evaluated later can be refused because they
        /// are referenced by one of these recipes.
        /// </summary>
        private readonly HashSet<int> _recipeIdsRemovedFromDeletion;

        /// <summary>
        /// Plain mode: subrecipe handling stays off and the two id sets are left null.
        /// </summary>
        public DeleteRecipesConfirmationViewModel(ITabManager tabManager, IEnumerable<ListRecipe> entities) : base(BestmixDomainType.Recipe, tabManager, entities)
        {
            _useRecipeVersions = new ApplicationSettings(ClientContext).UseRecipeVersions;
            _recipesToDelete = entities.ToList();
        }

        public DeleteRecipesConfirmationViewModel(
            ITabManager tabManager, 
            IEnumerable<ListRecipe> entities, 
            HashSet<int> recipeIdsWithoutReadPermission
        ) : base(BestmixDomainType.Recipe, tabManager, entities)
        {
            _useRecipeVersions = new ApplicationSettings(ClientContext).UseRecipeVersions;
            _recipesToDelete = entities.ToList();

            _deleteWithSubRecipes = true;
            // Only recipes the user may read count as covering a reference; an unreadable recipe
            // in the selection still leaves its references blocking.
            _recipeIdsToDeleteWithReadPermission =
                _recipesToDelete
                    .Where(x => !recipeIdsWithoutReadPermission.Contains(x.Id))
                    .Select(x => x.Id)
                    .ToHashSet();
            _recipeIdsRemovedFromDeletion = [];
        }

        public override async Task OnInitialized()
        {
            await base.OnInitialized();

            _allRecipes = await ApiClient.GetListObjects<ListRecipe>();
        }

        protected override async Task SearchWhereReferencedSingle(
            EntityToDeleteRow row,
            List<RefMapRelationDto>? customRelations = null
        )
        {
            await base.SearchWhereReferencedSingle(row, customRelations);

            if (_deleteWithSubRecipes)
            {
                // Runs after the base search because it edits the reference list that search
                // produced for this row.
                RemoveBlockingReferenceForSubrecipes(row);
            }

            if (_useRecipeVersions)
            {
                var recipeToDelete = (ListRecipe)row.Entity;
                foreach (var productMasterCascadeDelete in ReferencesPerEntity[recipeToDelete.Id]
                    .Where(x => x.IsCascadeDelete && x.SourceDomainTypeName == BestmixDomainType.ProductMaster.Name && x.TargetDomainTypeName == BestmixDomainType.Recipe.Name && x.TargetEntityId == recipeToDelete.Id)
                    .ToList()
                )
                {
                    // Example: deleting 1 of 3 recipes sharing a FormulaMasterGuid gives 1 < 3, so
                    // the product master cascade is undone and the product master survives;
                    // deleting all 3 gives 3 < 3, false, and the cascade stays.
                    var numWorkingCopies = _recipesToDelete.Count(x => x.FormulaMasterGuid == recipeToDelete.FormulaMasterGuid);
                    var numPublishedVersions = _allRecipes!.Count(x => x.FormulaMasterGuid == recipeToDelete.FormulaMasterGuid);
                    if (numWorkingCopies < numPublishedVersions)
                    {
                        CascadeUndoDeleteReference(ReferencesPerEntity[recipeToDelete.Id], productMasterCascadeDelete);
                    }
                }

                // Recounted because CascadeUndoDeleteReference may have removed cascade entries
                // from the list.
                row.NumCascadedDeleteEntities = ReferencesPerEntity[recipeToDelete.Id].Count(x => x.IsCascadeDelete);
                // With subrecipe mode off, the last condition is true and the row depends only on
                // permission and blocked references.
                row.CanBeDeleted = Permissions.HasDataPermission(row.Entity, EntityPermission.Delete) && !ReferencesPerEntity[recipeToDelete.Id].Any(x => x.IsBlocked)
                    && (!_deleteWithSubRecipes || !ReferencesPerEntity[recipeToDelete.Id].Any(x => _recipeIdsRemovedFromDeletion.Contains(x.SourceEntityId)));
            }
        }

        /// <summary>
        /// Unblocks references whose source is itself going away in this deletion, then refreshes
        /// CanBeDeleted and records the row if it still cannot be deleted.
        /// </summary>
        private void RemoveBlockingReferenceForSubrecipes(EntityToDeleteRow row)
        {
            bool blockingReferenceChanged = false;
            List<RefMapRelationDto> references = ReferencesPerEntity[row.Entity.Id];
            // The join keeps recipe references whose source recipe id is in the readable deletion
            // set, e.g. a parent recipe that is also selected.
            references
                .Where(x => x.SourceDomainTypeName == BestmixDomainType.Recipe.Name)
                .Join(_recipeIdsToDeleteWithReadPermission, x => x.SourceEntityId, y => y, (x, _) => x)
                .ForEach(x =>
                {
                    x.IsBlockedByDeleteAction = false;
                    blockingReferenceChanged = true;
                });

            // remove recipe dimension links to deleted recipes
            references
                .Where(x => x.SourceDomainTypeName == BestmixDomainType.RecipeDimension.Name)
                .Where(x => x.SourceListObject is ListRecipeDimension recipeDimension && _recipeIdsToDeleteWithReadPermission.Contains(recipeDimension.FormulaId))
                .ForEach(x =>
                {
                    x.IsBlockedByDeleteAction = false;
                    x.IsBlockedByCascadeDelete = false;
                    blockingReferenceChanged = true;
                });

            // Only product master and product references that are cascade-blocked and not held by
            // a working copy are considered, grouped by list object type name.
            var cascadeDeleteForEntityReferences = references
                .Where(x => x.IsBlockedByCascadeDelete && x.SourceListObjectType.Name is "ListProductMaster" or "ListProduct" && x.IsCascadeBlockedByWorkingCopy == false)
                .GroupBy(x => x.SourceListObjectType.Name)
                .ToDictionary(x => x.Key, x => x.ToList());

            if (cascadeDeleteForEntityReferences.TryGetValue("ListProductMaster", out var productMasterReferences))
            {
                foreach (var productMasterReference in productMasterReferences)
                {
                    // A product master's block is lifted only when the recipe it points to is
                    // itself in the readable deletion set.
                    if (_recipeIdsToDeleteWithReadPermission.Contains(((ListProductMaster)(object)productMasterReference.SourceListObject).RecipeId.GetValueOrDefault()))
                    {
                        // remove reference to process deleting product master
                        productMasterReference.IsBlockedByCascadeDelete = false;
                        blockingReferenceChanged = true;
                    }
                }
            }

            if (cascadeDeleteForEntityReferences.TryGetValue("ListProduct", out var productReferences))
            {
                foreach (var productReference in productReferences)
                {
                    if (_recipeIdsToDeleteWithReadPermission.Contains(((ListProduct)(object)productReference.SourceListObject).RecipeId.GetValueOrDefault()))
                    {
                        // remove reference to process deleting product
                        productReference.IsBlockedByCascadeDelete = false;
                        blockingReferenceChanged = true;
                    }
                }
            }

            // If nothing changed, the CanBeDeleted value from the base search is kept as is.
            if (blockingReferenceChanged)
            {
                // re-evaluate CanBeDeleted if this recipe is referenced by a recipe which cannot be deleted
                var removedCascadedDeleteEntities = references.Count(x => _recipeIdsRemovedFromDeletion.Contains(x.SourceEntityId));
                row.CanBeDeleted = Permissions.HasDataPermission(row.Entity, EntityPermission.Delete) && !references.Any(x => x.IsBlocked) && removedCascadedDeleteEntities == 0;
            }
            // Rows evaluated later check this set, so the result can depend on the order in which
            // rows are searched.
            if (row.CanBeDeleted == false)
            {
                _recipeIdsRemovedFromDeletion.Add(row.Entity.Id);
            }
        }

        /// <summary>
        /// Removes the reference, then recursively removes every cascade reference targeting that
        /// reference's source, so the chain of deletes started through it is dropped from the list.
        /// </summary>
        private void CascadeUndoDeleteReference(List<RefMapRelationDto> references, RefMapRelationDto referenceToUndelete)
        {
            // remove reference between recipe and productmaster first
            references.Remove(referenceToUndelete);

            foreach (var cascadedReferenceOnSource in references
                .Where(x => x.IsCascadeDelete && x.TargetDomainTypeName == referenceToUndelete.SourceDomainTypeName && x.TargetEntityId == referenceToUndelete.SourceEntityId)
                .ToList()
            )
            {
                CascadeUndoDeleteReference(references, cascadedReferenceOnSource);
            }
        }

        protected override async Task DeleteSingle(IListObject entity, bool blockNotification = false)
        {
            if (_useRecipeVersions)
            {
                // A failed or null result adds nothing, and the recipe is still deleted by the
                // base call below.
                var result = await ExecuteFunction(ApiFunction.RecipeActionsBeforeDeleteSingle, new Recipe(), new FunctionArgument().WithInt(entity.Id));
                if (result?.Success == true)
                {
                    _productMasterIdsOfDeletedRecipes.AddRange(result.Result.IntListNonNullable);
                }
            }

            await base.DeleteSingle(entity, blockNotification);
        }

        public override async Task DeleteAll()
        {
            await base.DeleteAll();

            // Skipped when the user declined; when confirmed it runs even if no product master ids
            // were collected.
            if (DeleteConfirmed)
            {
                if (_useRecipeVersions)
                {
                    await ExecuteFunction(ApiFunction.RecipeActionsAfterDeleteAll, new Recipe(), new FunctionArgument().WithIntList(_productMasterIdsOfDeletedRecipes));
                }
            }
        }

        /// <summary>
        /// In subrecipe mode a dedicated yes/no warning replaces the base one; a null dialog result
        /// becomes false through GetValueOrDefault, so nothing is confirmed.
        /// </summary>
        public override bool GetConfirmationFromWarningMessage()
        {
            if (_deleteWithSubRecipes)
            {
                return DialogProvider.ShowMessageBox(
                    this,
                    NorrorelTranslateToken.MsgBox_DeleteRecipesWithSubrecipes,
                    NorrorelTranslateToken.MsgBox_DeleteRecipesWithSubrecipesTitle,
                    Norrorel.Framework.Frontend.Enums.MsgBoxButton.YesNo,
                    Norrorel.Framework.Frontend.Enums.MsgBoxImage.Warning,
                    false,
                    false,
                    Norrorel.Framework.Frontend.Enums.MsgBoxResult.Yes
                ).GetValueOrDefault();
            }

            return base.GetConfirmationFromWarningMessage();
        }
    }
}
