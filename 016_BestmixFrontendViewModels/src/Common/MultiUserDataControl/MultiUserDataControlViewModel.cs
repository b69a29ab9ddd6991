/*
 * Builds the dialog content shown when an action is blocked by other users' locks: the constructor
 * turns the blocked action into a message token and keeps the conflicting lock groups, and
 * OnInitialized builds the grid columns and then flattens the groups into rows. Each group becomes
 * a parent row followed by one child row per readable locked entity, linked by ParentId to the
 * parent's HierarchicalId. A single counter passed by reference through all groups keeps those ids
 * unique across the whole grid. Both info labels are derived from the blocked action alone.
 */
using Norrorel.Framework;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Bestmix.Domain;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Dtos;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.TranslateTokens;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Bestmix.Frontend.ViewModels.Common.MultiUserDataControl
{
    public class MultiUserDataControlViewModel : DialogViewModelBase, ICanCancel
    {
        private readonly NorrorelTranslateToken _actionNotPossibleToken;
        /// <summary>
        /// Lock groups reported as conflicting; they are read only in OnInitialized, and an empty
        /// list leaves the grid with no rows.
        /// </summary>
        private readonly List<EntityLockGroup> _conflictingEntityLockGroups;
        private readonly EntityLockActionType _blockedAction;

        private NorrorelGridContext<EntityLockRow> _entityLocksGridContext;

        public MultiUserDataControlViewModel(MultiUserDataControlInfo multiUserDataControlInfo)
        {
            // Resolved once here, so an action type with no case in CreateActionNotPossibleToken
            // makes the constructor throw ArgumentOutOfRangeException before the dialog is shown.
            _actionNotPossibleToken = CreateActionNotPossibleToken(multiUserDataControlInfo.BlockedAction);
            _conflictingEntityLockGroups = multiUserDataControlInfo.ConflictingEntityLockGroups;
            UseModernStyle = false;
            _blockedAction = multiUserDataControlInfo.BlockedAction;
        }

        public NorrorelGridContext<EntityLockRow> EntityLocksGridContext
        {
            get => _entityLocksGridContext;
            set
            {
                // Assigning the same context again returns early and raises no PropertyChanged.
                if (Equals(_entityLocksGridContext, value))
                    return;

                _entityLocksGridContext = value;
                OnPropertyChanged(nameof(EntityLocksGridContext));
            }
        }

        public override NorrorelTranslateToken DisplayToken => BestmixToken.UILabel_MultiUserDatControl;
        public override NorrorelImage Image => BestmixImage.MultiUserDataControl;

        /// <summary>
        /// Returning the token as a string relies on the token type's implicit conversion to
        /// string.
        /// </summary>
        public string InfoLabel1 => _actionNotPossibleToken;
        /// <summary>
        /// Post-processing gets the plain locked-data text; every other action gets the variant
        /// that also asks the user to pick an option.
        /// </summary>
        public string InfoLabel2 => _blockedAction.Name == nameof(EntityLockActionType.PostProcessing) ? BestmixToken.UILabel_MultiUserDataControl_FollowingDataIsLocked : BestmixToken.UILabel_MultiUserDataControl_FollowingDataIsLockedPleaseSelectAnOption;

        public override Task OnInitialized()
        {
            // Loads the stored window setting for this dialog, passing 1400 and 600 for use when
            // the setting has to be created.
            WindowUserSetting = UserSettingsService.Controls.GetOrCreateUserSettingForWindow(UserSettingKey.MultiUserDataControl_UnlockDialog, 1400, 600);
            // The context must exist before Items is assigned below, since that assignment goes
            // through the property getter.
            EntityLocksGridContext = CreateEntityLocksGridContext();

            // Shared counter for row ids; the SelectMany lambda passes it by reference so each
            // group continues where the previous one stopped. Example: groups with two and one
            // visible locks give ids 1, 2, 3 and then 4, 5. ToList runs the mapping at once, in
            // group order.
            var hierarchicalId = 0;

            EntityLocksGridContext.Items = _conflictingEntityLockGroups
                .SelectMany(g => MapToEntityLockRows(g, ref hierarchicalId))
                .ToList();

            return Task.CompletedTask;
        }

        /// <summary>
        /// Flattens one group into a parent row stating who locked the data, by which action and
        /// when, followed by one child row per locked entity the user may read. The parent is
        /// emitted only just before its first child, so a group whose locks are all filtered out
        /// contributes no rows, though it still consumes one id.
        /// </summary>
        private static List<EntityLockRow> MapToEntityLockRows(EntityLockGroup entityLockGroup, ref int hierarchicalId)
        {
            var results = new List<EntityLockRow>();

            var parent = new EntityLockRow
            {
                GroupId = entityLockGroup.Id,
                ByAction = EntityLockActionType.GetByName(entityLockGroup.ActionType).TranslateToken,
                ByUser = entityLockGroup.User.Name,
                LockingDateLocal = entityLockGroup.LockingDate.ToLocalTime(),
                HierarchicalId = ++hierarchicalId
            };

            var parentAdded = false;

            foreach (var entityLock in entityLockGroup.Locks)
            {
                var entity = entityLock.Entity;

                // A recipe-dimension lock whose entity is missing is skipped without producing a
                // row.
                if (entityLock.DomainTypeName == BestmixDomainType.RecipeDimension.Name && entity == null)
                    continue;

                // Entities the current user cannot read are left out, so their codes and
                // descriptions never reach the grid.
                if (((ISecurityItem)entity).HasReadPermission == false)
                    continue;

                var child = new EntityLockRow
                {
                    Code = entity.Code,
                    Description = entity.DescriptionText,
                    ExtendedDescription = entity.ExtendedDescriptionText,
                    SiteDescription = (entity as IHasSite)?.Site?.DescriptionOrNoDescription,
                    CustomerDescription = (entity as IHasCustomer)?.Customer?.DescriptionOrNoDescription,
                    Version = (entity as IHasVersion)?.Version,
                    DomainTypeName = entity.GetMappedDomainType().Name,
                    ParentId = parent.HierarchicalId,
                    HierarchicalId = ++hierarchicalId
                };

                // For recipe dimensions the lock's own type name replaces the entity's mapped one,
                // and the dimension code fills the Dimension column.
                if (entityLock.DomainTypeName == BestmixDomainType.RecipeDimension.Name)
                {
                    child.DomainTypeName = entityLock.DomainTypeName;
                    child.DimensionCode = entityLock.DimensionCode;
                }

                // The deferred add keeps the parent directly ahead of its first visible child.
                if (parentAdded == false)
                {
                    results.Add(parent);
                    parentAdded = true;
                }

                results.Add(child);
            }

            return results;
        }

        /// <summary>
        /// Defines the grid columns in display order: lock action, user and date first at 150
        /// pixels each, then the entity details. Extended description starts hidden and version is
        /// right aligned.
        /// </summary>
        private NorrorelGridContext<EntityLockRow> CreateEntityLocksGridContext()
        {
            var entityLocksGridContext = new NorrorelGridContext<EntityLockRow>();

            entityLocksGridContext
                .AddFieldLabel(BestmixToken.Field_ByAction, x => x.ByAction.TokenTranslatedValue)
                .WithWidthInPixels(150);

            entityLocksGridContext
                .AddFieldLabel(BestmixToken.Field_ByUser, x => x.ByUser)
                .WithWidthInPixels(150);

            entityLocksGridContext
                .AddFieldDate(BestmixToken.Field_LockingDate, x => x.LockingDateLocal, showFullDateTime: true)
                .WithWidthInPixels(150);

            entityLocksGridContext
                .AddFieldLabel(NorrorelTranslateToken.Field_Code, x => x.Code);

            entityLocksGridContext
                .AddFieldLabel(NorrorelTranslateToken.Field_Description, x => x.Description);

            entityLocksGridContext
                .AddFieldLabel(NorrorelTranslateToken.Field_ExtendedDescription, x => x.ExtendedDescription)
                .WithIsVisible(false);

            entityLocksGridContext
                .AddFieldLabel(BestmixToken.Field_Site, x => x.SiteDescription);

            entityLocksGridContext
                .AddFieldLabel(BestmixToken.Field_Customer, x => x.CustomerDescription);

            entityLocksGridContext
                .AddFieldLabel(NorrorelTranslateToken.Field_Version, x => x.Version)
                .WithAlignment(NorrorelGridFieldAlignment.Right);

            entityLocksGridContext
                .AddFieldLabel(BestmixToken.Field_Dimension, x => x.DimensionCode);

            entityLocksGridContext
                .AddFieldLabel(BestmixToken.Field_Item, x => x.DomainTypeName);

            // Pairs with the HierarchicalId and ParentId values set in MapToEntityLockRows.
            entityLocksGridContext.IsHierarchical = true;

            return entityLocksGridContext;
        }

        /// <summary>
        /// Maps each blocked action to its message token by action name. Some actions share a
        /// token, such as both material-adding actions and all three sub-recipe actions, and any
        /// name not listed throws ArgumentOutOfRangeException.
        /// </summary>
        public static NorrorelTranslateToken CreateActionNotPossibleToken(EntityLockActionType entityLockActionType) =>
           entityLockActionType.Name switch
           {
               nameof(EntityLockActionType.EditingRecipe) => BestmixToken.UILabel_MultiUserDataControl_ActionNotPossible_EditingRecipe,
               nameof(EntityLockActionType.EditingRation) => BestmixToken.UILabel_MultiUserDataControl_ActionNotPossible_EditingRation,
               nameof(EntityLockActionType.EditingProject) => BestmixToken.UILabel_MultiUserDataControl_ActionNotPossible_EditingProject,
               nameof(EntityLockActionType.SettingReference) => BestmixToken.UILabel_MultiUserDataControl_ActionNotPossible_SettingReference,
               nameof(EntityLockActionType.ResettingReference) => BestmixToken.UILabel_MultiUserDataControl_ActionNotPossible_ResettingReference,
               nameof(EntityLockActionType.BatchProcessing) => BestmixToken.UILabel_MultiUserDataControl_ActionNotPossible_BatchProcessing,
               nameof(EntityLockActionType.CreatingRecipe) => BestmixToken.UILabel_MultiUserDataControl_ActionNotPossible_CreatingRecipe,
               nameof(EntityLockActionType.CreatingRation) => BestmixToken.UILabel_MultiUserDataControl_ActionNotPossible_CreatingRation,
               nameof(EntityLockActionType.CopyingItems) => BestmixToken.UILabel_MultiUserDataControl_ActionNotPossible_CopyingItem,
               nameof(EntityLockActionType.DeletingItems) => BestmixToken.UILabel_MultiUserDataControl_ActionNotPossible_DeletingItem,
               nameof(EntityLockActionType.SelectingItems) => BestmixToken.UILabel_MultiUserDataControl_ActionNotPossible_SelectingItems,
               nameof(EntityLockActionType.ReplacingMaterial) => BestmixToken.UILabel_MultiUserDataControl_ActionNotPossible_ReplacingMaterialInFormula,
               nameof(EntityLockActionType.AddingMaterialToRecipe) => BestmixToken.UILabel_MultiUserDataControl_ActionNotPossible_AddingMaterial,
               nameof(EntityLockActionType.AddingMaterialToRation) => BestmixToken.UILabel_MultiUserDataControl_ActionNotPossible_AddingMaterial,
               nameof(EntityLockActionType.ManagingSubRecipeInFormula) => BestmixToken.UILabel_MultiUserDataControl_ActionNotPossible_ManagingSubRecipeInFormula,
               nameof(EntityLockActionType.ManagingSubRecipeInRation) => BestmixToken.UILabel_MultiUserDataControl_ActionNotPossible_ManagingSubRecipeInFormula,
               nameof(EntityLockActionType.ManagingSubRecipeInRecipe) => BestmixToken.UILabel_MultiUserDataControl_ActionNotPossible_ManagingSubRecipeInFormula,
               nameof(EntityLockActionType.UpdatingConcentrateRecipeInRation) => BestmixToken.UILabel_MultiUserDataControl_ActionNotPossible_UpdatingConcentrateRecipeInRation,
               nameof(EntityLockActionType.PostProcessing) => BestmixToken.UILabel_MultiUserDataControl_ActionNotPossible_PostProcessing,
               nameof(EntityLockActionType.AddingRecipeToProject) => BestmixToken.UILabel_MultiUserDataControl_ActionNotPossible_AddingRecipeToProject,
               nameof(EntityLockActionType.AddingRationToProject) => BestmixToken.UILabel_MultiUserDataControl_ActionNotPossible_AddingRationToProject,
               nameof(EntityLockActionType.OptimizingProject) => BestmixToken.UILabel_MultiUserDataControl_ActionNotPossible_OptimizingProject,
               nameof(EntityLockActionType.ChangeFolder) => BestmixToken.UILabel_MultiUserDataControl_ActionChangeFolder,
               nameof(EntityLockActionType.ChangeToOptimizableRecipe) => BestmixToken.UILabel_MultiUserDataControl_ActionChangingToOptimizableRecipe,
               nameof(EntityLockActionType.ChangeToManualRecipe) => BestmixToken.UILabel_MultiUserDataControl_ActionChangingToManualRecipe,
               nameof(EntityLockActionType.UpdatingRecipeViaProductSubstitution) => BestmixToken.UILabel_MultiUserDataControl_ActionUpdateRecipe,
               nameof(EntityLockActionType.SettingOverlayPrice) => BestmixToken.UILabel_MultiUserDataControl_SettingOverlayPrice,
               nameof(EntityLockActionType.PushingFrameworkRecipe) => BestmixToken.UILabel_MultiUserDataControl_PushingFrameworkRecipe,
               nameof(EntityLockActionType.RefreshingRecipe) => BestmixToken.UILabel_MultiUserDataControl_RefreshRecipe,
               _ => throw new ArgumentOutOfRangeException(nameof(entityLockActionType))
           };
    }
}
