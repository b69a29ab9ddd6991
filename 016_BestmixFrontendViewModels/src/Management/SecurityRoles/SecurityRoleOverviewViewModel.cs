/*
 * Lists security roles, replacing the framework's single create-new button with a dropdown of
 * permission options and adding a batch-processing button. Each option opens a new role edit tab
 * and creates the role with its initial folder and with permissions added for that option, while
 * the base CreateNew path is refused.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Frontend.Attributes;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjectFunctionPermissions;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Common;
using Bestmix.Frontend.ViewModels.Wizard.BatchProcessing;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;

namespace Bestmix.Frontend.ViewModels.Management.SecurityRoles
{
    [UseViewFrom(typeof(OverviewViewModel<>))]
    public class SecurityRoleOverviewViewModel : BestmixOverviewViewModel<ListSecurityRole>
    {
        public override bool HasAccessUpdate
        {
            get
            {
                if (!base.HasAccessUpdate) return false;
                // Only entries whose Id is above Constants.NONE can be updated; no selection gives
                // false.
                return this.SelectedItem?.Id > Norrorel.Framework.Constants.NONE;
            }
        }

        public override bool HasAccessDelete
        {
            get
            {
                if (!base.HasAccessDelete) return false;
                // Every selected row must have an Id above NONE; a null selection gives false,
                // while an empty one passes because All is true on no items.
                return this.SelectedItems?.All(r => r.Id > Norrorel.Framework.Constants.NONE) ?? false;
            }
        }

        public bool HasAccessBatchProcessing
        {
            get
            {
                // Needs both the batch-processing feature and the matching function permission.
                if (!this.Permissions.HasFeature(BestmixFeature.BatchProcessing, false)) return false;
                if (!this.Permissions.HasFunctionPermission(BestmixFunctionPermission.SecurityRoleFunction_BatchProcessing, false)) return false;
                return true;
            }
        }

        protected override async Task<NorrorelMenuItemGroupCollection> CreateGroupedButtons()
        {
            var result = await base.CreateGroupedButtons();

            // Takes the priority-10 item out of the priority-10 group; the cast assumes the group
            // is a List<NorrorelMenuItem> and throws otherwise.
            var existingNewItem = ((List<NorrorelMenuItem>)result.GetOrCreateGroupWithPriority(10)).Remove(result.GetOrCreateGroupWithPriority(10).GetItemWithPriority(10));

            var newFileRibbonButtonsGroup = result.GetOrCreateGroupWithPriority(10);
            // The dropdown parent has no action; its enabled state just follows CanCreateNew.
            var command = this.CommandBuilder.Create((Action<object>?)null, (o) => this.CanCreateNew);
            var newFilebutton = new NorrorelMenuButton(NorrorelTranslateToken.Button_CreateNew, NorrorelImage.CreateNew, command, () => this.HasAccessCreate) { Type = NorrorelMenuButton.ButtonType.Dropdown };
            foreach (var option in NorrorelSecurityRolePermissionOption.GetAll())
            {
                // Each foreach iteration has its own option variable, so every entry creates a
                // role with its own option.
                var cmd = this.CommandBuilder.CreateAsync(async o => await CreateNewSecurityRole(option), o => this.CanCreateNew);
                newFilebutton.Add(new NorrorelMenuButton(option.TranslateToken, option.Image, cmd, () => this.HasAccessCreate));
            }
            newFileRibbonButtonsGroup.Add(newFilebutton);

            // Visibility is read from HasAccessBatchProcessing once, when the buttons are built.
            result.AddToSpecificGroup(30, new NorrorelMenuButton(BestmixToken.Ribbon_Page_BatchProcessing, BestmixImage.BatchProcessing, this.CommandBuilder.Create(this.BatchProcessing), () => true, priority: 100).WithIsVisible(this.HasAccessBatchProcessing));

            return result;
        }

        private void BatchProcessing()
        {
            // Only selected items the user may update are handed to the batch dialog.
            var vm = new SelectBatchProcessingViewModel<ListSecurityRole>(this.GetSelectedItemsWithUpdatePermission(), this);
            this.DialogProvider.ShowDialog(vm, this);
        }

        public async Task CreateNewSecurityRole(NorrorelSecurityRolePermissionOption option)
        {
            var vm = await this.CreateEditViewModel((NorrorelDomainSubType?)null);
            vm.IsNewlyCreatedEntity = true;
            // The tab is opened before the role is created through vm.CreateNew.
            await this.TabManager.OpenTab(vm, BestmixDomainType.SecurityRole);
            // A current folder of NONE or no folder sends null as initial folder; the bool sent
            // with AddMissingPermissions is false only for NoRights and MinimalRights.
            await vm.CreateNew(new ApiFunctionWithArgument(NorrorelApiFunction.SetInitialFolder, new FunctionArgument().WithInt(this.CurrentFolder?.Id == Norrorel.Framework.Constants.NONE ? null : this.CurrentFolder?.Id)),
                new ApiFunctionWithArgument(NorrorelApiFunction.AddMissingPermissions, new FunctionArgument().WithEnum(option).WithBool(option.Name != NorrorelSecurityRolePermissionOption.NoRights.Name && option.Name != NorrorelSecurityRolePermissionOption.MinimalRights.Name)));
        }

        /// <summary>
        /// Refused so that new roles come only from the option dropdown via CreateNewSecurityRole.
        /// </summary>
        public override Task<IDomainObject> CreateNew(NorrorelDomainSubType subtype)
        {
            throw new NotSupportedException("Framework default create new is not supported by security role!");
        }
    }
}
