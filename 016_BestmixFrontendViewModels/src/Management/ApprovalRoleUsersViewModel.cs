/*
 * Drives the users part of an approval role edit screen. After the entity opens, Initialize acts
 * only for recipe workflow roles and uses the role's subtype to set up one plus button and one
 * grid. General roles edit a flat user list. Site-specific and animal-type-specific roles edit
 * rows that each pair one site or animal type with its users. The user flyout and the remove
 * commands call the approval role add or remove API functions, while picking sites or animal types
 * only adds local rows. Buttons, GridContext and the two row collections are shared state, read by
 * the view and by the grid item lambdas.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.Enums;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.FunctionArguments.ApprovalRoles;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Domain;
using Bestmix.Frontend.ViewModels.Builders;
using Bestmix.Frontend.ViewModels.Dtos;
using Bestmix.Frontend.ViewModels.Helpers;

namespace Bestmix.Frontend.ViewModels.Management;

public class ApprovalRoleUsersViewModel : EditViewModelPartBase<ApprovalRole>
{
    /// <summary>
    /// Replaced whole by the Create*PlusButton methods; the last one called wins.
    /// </summary>
    private NorrorelMenuItemCollection? _buttons;
    private INorrorelGridContext? _gridContext;
    
    /// <summary>
    /// Each row pairs one site with the users assigned for it; filled from the entity or by the
    /// site flyout.
    /// </summary>
    private NorrorelObservableCollection<ApprovalRoleRow<ListSite>> _siteRows = new();
    private NorrorelObservableCollection<ApprovalRoleRow<ListAnimalType>> _animalTypeRows = new();

    public override NorrorelTranslateToken DisplayToken => BestmixToken.Navigation_User;

    public NorrorelMenuItemCollection? Buttons
    {
        get => _buttons;
        private set
        {
            // Raises no change notification when Equals says the value is unchanged; the other
            // three properties use the same guard.
            if (Equals(_buttons, value)) return;
            _buttons = value;
            OnPropertyChanged();
        }
    }

    public INorrorelGridContext? GridContext
    {
        get => _gridContext;
        private set
        {
            if (Equals(_gridContext, value)) return;
            _gridContext = value;
            OnPropertyChanged();
        }
    }

    public NorrorelObservableCollection<ApprovalRoleRow<ListSite>> SiteRows
    {
        get => _siteRows;
        private set
        {
            if (Equals(_siteRows, value)) return;
            _siteRows = value;
            OnPropertyChanged();
        }
    }

    public NorrorelObservableCollection<ApprovalRoleRow<ListAnimalType>> AnimalTypeRows
    {
        get => _animalTypeRows;
        private set
        {
            if (Equals(_animalTypeRows, value)) return;
            _animalTypeRows = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Runs on every entity open, so the button and grid are rebuilt for each entity shown.
    /// </summary>
    protected override Task OnAfterEntityOpen()
    {
        Initialize();
        return base.OnAfterEntityOpen();
    }

    public void Initialize()
    {
        // For any other role type nothing is built, and Buttons and GridContext keep their
        // previous values (null on first open).
        if (Entity.DomainSubTypeName == BestmixApprovalRoleType.RecipeWorkflowType.Name)
        {
            // A subtype matching none of the three cases also builds nothing.
            switch (Entity?.SubType.Name)
            {
                case var type when type == BestmixApprovalRoleSubType.General.Name:
                    CreateUsersPlusButton();
                    BuildUsersGridContext();
                    break;
                case var type when type == BestmixApprovalRoleSubType.SiteSpecific.Name:
                    // The grid gets its items through a lambda over SiteRows, so filling the rows
                    // after building the context still shows them.
                    CreateSitesPlusButton();
                    BuildSitesGridContext();
                    GenerateSiteRows();
                    break;
                case var type when type == BestmixApprovalRoleSubType.AnimalTypeSpecific.Name:
                    CreateAnimalTypesPlusButton();
                    BuildAnimalTypeGridContext();
                    GenerateAnimalTypeRows();
                    break;
            }
        }
    }

    /// <summary>
    /// Removes every assignment of the role in one API call, then empties the local rows.
    /// </summary>
    public async Task CleanAll()
    {
        // Carries no SiteId or AnimalTypeId and takes every ApprovalRoleUserValues entry, with no
        // IsDeleted filter applied.
        var userArg = new ApprovalRoleUsersArg
        {
            UserIds = Entity.ApprovalRoleUserValues.Select(x => x.UserId).ToList()
        };
        
        var args = new ApprovalRoleRemoveUsersArg
        {
            UserArgs = new List<ApprovalRoleUsersArg>
            {
                userArg
            }
        };

        // One scoped arg per row; for example, site rows A with users 1 and 2 and B with user 3
        // add {1,2 at A} and {3 at B} after the unscoped arg.
        foreach (var row in SiteRows)
        {
            userArg = new ApprovalRoleUsersArg
            {
                UserIds = row.Users.Select(x => x.Id).ToList(),
                SiteId = row.Entity.Id
            };
            args.UserArgs.Add(userArg);
        }

        foreach (var row in AnimalTypeRows)
        {
            userArg = new ApprovalRoleUsersArg
            {
                UserIds = row.Users.Select(x => x.Id).ToList(),
                AnimalTypeId = row.Entity.Id
            };
            args.UserArgs.Add(userArg);
        }

        await ExecuteFunction(ApiFunction.ApprovalRoleRemoveUsers, Entity, args);
        
        // Runs only after the call returns; if ExecuteFunction throws, the rows stay.
        SiteRows.Clear();
        AnimalTypeRows.Clear();
    }
    
    private void GenerateSiteRows()
    {
        // Groups non-deleted values by Site, one row per group; values (S1,U1), (S1,U2) and
        // (S2,U1) give rows S1 with [U1,U2] and S2 with [U1].
        var entities = Entity.ApprovalRoleUserValues.Where(x =>
                x is {IsDeleted: false}).GroupBy(
            x => x.Site, x => x).Select(x => new ApprovalRoleRow<ListSite>(x.Key)
        {
            Users = x.Select(y => y.User).ToList()
        });
        
        // The query is lazy and is only enumerated by AddRange, after the old rows are cleared.
        SiteRows.Clear();
        SiteRows.AddRange(entities);
    }

    private void GenerateAnimalTypeRows()
    {
        // Same grouping as GenerateSiteRows, keyed by AnimalType instead of Site.
        var entities = Entity.ApprovalRoleUserValues.Where(x =>
                x is {IsDeleted: false}).GroupBy(
            x => x.AnimalType, x => x).Select(x => new ApprovalRoleRow<ListAnimalType>(x.Key)
        {
            Users = x.Select(y => y.User).ToList()
        });
        
        AnimalTypeRows.Clear();
        AnimalTypeRows.AddRange(entities);
    }
    
    private void CreateUsersPlusButton()
    {
        var token = BestmixToken.UiLabel_AddUser;
        var selectivm = SelectModelsFromSearchableFlyoutViewModelBuilder
            .Create<ListUser>(async () => await GetUsers());
        
        // Applies the default user filter to the flyout's list.
        selectivm.Filter = UserHelper.GetDefaultUserFilter();

        // Persists the picked users at once, then reloads the grid, whose items come from
        // Entity.ApprovalRoleUserValues.
        selectivm.EntitiesSelected += async (_, args) =>
        {
            var arg = new ApprovalRoleUsersArg()
            {
                UserIds = args.Entities.Select(x => x.Id).ToList()
            };
            await ExecuteFunction(ApiFunction.ApprovalRoleAddUsers, Entity, arg);
            GridContext.RefreshData();
        };

        var buttons = new NorrorelMenuItemCollection
        {
            NorrorelPlusButtonBuilder.Create(token, selectivm)
        };

        Buttons = buttons;
    }

    private void CreateSitesPlusButton()
    {
        var token = BestmixToken.UiLabel_AddSite;
        var selectivm = SelectModelsFromSearchableFlyoutViewModelBuilder
            .Create<ListSite>(async () => await GetSites());

        // Only adds local rows with no users and makes no API call here.
        selectivm.EntitiesSelected += (_, args) =>
        {
            foreach (var site in args.Entities.Cast<ListSite>())
            {
                // Matches by Id. Rows added earlier in this loop are also checked, so a site
                // already present or picked twice gets one row.
                if (SiteRows.All(x => x.Entity.Id != site.Id))
                {
                    SiteRows.Add(new ApprovalRoleRow<ListSite>(site));
                }
            }
        };
         
        var buttons = new NorrorelMenuItemCollection
        {
            NorrorelPlusButtonBuilder.Create(token, selectivm)
        };

        Buttons = buttons;
    }
    
    private void CreateAnimalTypesPlusButton()
    {
        var token = BestmixToken.UiLabel_AddAnimalType;
        var selectivm = SelectModelsFromSearchableFlyoutViewModelBuilder
            .Create<ListAnimalType>(async () => await GetAnimalTypes());

        selectivm.EntitiesSelected += (_, args) =>
        {
            foreach (var animalType in args.Entities.Cast<ListAnimalType>())
            {
                // Same Id check as for sites, so each animal type appears once.
                if (AnimalTypeRows.All(x => x.Entity.Id != animalType.Id))
                {
                    AnimalTypeRows.Add(new ApprovalRoleRow<ListAnimalType>(animalType));
                }
            }
        };
         
        var buttons = new NorrorelMenuItemCollection
        {
            NorrorelPlusButtonBuilder.Create(token, selectivm)
        };

        Buttons = buttons;
    }
    
    /// <summary>
    /// Feeds the user flyout with active users only, sorted by Code.
    /// </summary>
    private async Task<List<ListUser>> GetUsers()
    {
        return (await ApiClient.GetListObjects<ListUser>())
            .Where(x => x.Active).OrderBy(x => x.Code).ToList();
    }

    private async Task<List<ListAnimalType>> GetAnimalTypes()
    {
        return (await ApiClient.GetListObjects<ListAnimalType>())
            .OrderBy(x => x.Code).ToList();
    }

    private async Task<List<ListSite>> GetSites()
    {
        return (await ApiClient.GetListObjects<ListSite>())
            .OrderBy(x => x.Code).ToList();
    }

    /// <summary>
    /// Grid of the role's direct user assignments, with a context menu entry to remove the selected
    /// ones.
    /// </summary>
    private void BuildUsersGridContext()
    {
        var token = BestmixToken.UiLabel_RemoveUsers;
        
        var context = new NorrorelGridContext<ApprovalRoleUserValue>();
        context.AddFieldLabel(NorrorelTranslateToken.Field_Name, x => x.User.Name);
        context.UserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey.ApprovalRole_Edit_UsersGridContext);
        context.ContextMenuItems = new NorrorelMenuItemCollection
        {
            new NorrorelMenuButton(token, NorrorelImage.Delete, 
                CommandBuilder.CreateAsync(RemoveUsers, key: Key.Delete))
        };
        // Reads the entity's collection on each refresh, so RefreshData after an add or remove
        // shows the current server state.
        context.DynamicItems = () => Entity.ApprovalRoleUserValues;
        // Shows a value only when IsDeleted is false and its user is active; a deleted entry or
        // one whose user is inactive stays hidden.
        var filter = new NorrorelFilter<ApprovalRoleUserValue>(x => x.IsDeleted, NorrorelFilterOperator.Equal, false);
        filter.AddFilterField(NorrorelBooleanOperator.And, x => x.User.Active, NorrorelFilterOperator.Equal, true);
        context.FixedFilter = filter;
        context.ShowAutoFilterRow = false;

        GridContext = context;
    }
    
    private void BuildSitesGridContext()
    {
        var context = new NorrorelGridContext<ApprovalRoleRow<ListSite>>();
        context.AddFieldLabel(BestmixToken.Field_Site, x => x.Entity.DescriptionOrNoDescription);
        // Editable user column: the two commands hand this view model and the row to
        // ApprovalRoleCommandProvider, and each row's IsReadOnly decides whether it can be edited.
        context.AddFieldMultiSelect(NorrorelTranslateToken.Field_Name, x => x.UsersDisplayValue,
            CommandBuilder.CreateAsync(x => ApprovalRoleCommandProvider.SelectUsers(this, x)),
            CommandBuilder.CreateAsync(x => ApprovalRoleCommandProvider.ClearUsers(this, x)))
            .WithIsOneWayBinding(true).WithWidthInPixels(200).WithDynamicIsReadonly<ApprovalRoleRow<ListSite>>(x => x.IsReadOnly);
        context.UserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey.ApprovalRole_Edit_SitesGridContext);
        context.ContextMenuItems = new NorrorelMenuItemCollection
        {
            new NorrorelMenuButton(BestmixToken.UiLabel_RemoveSites, NorrorelImage.Delete, 
                CommandBuilder.CreateAsync(RemoveSites, key: Key.Delete))
        };
        // Read through a lambda, so the grid always sees the current SiteRows instance.
        context.DynamicItems = () => SiteRows;
        context.ShowAutoFilterRow = false;

        GridContext = context;
    }
    
    private void BuildAnimalTypeGridContext()
    {
        // Mirrors BuildSitesGridContext, with animal type rows, labels and settings key.
        var context = new NorrorelGridContext<ApprovalRoleRow<ListAnimalType>>();
        context.AddFieldLabel(BestmixToken.Field_AnimalType, x => x.Entity.DescriptionOrNoDescription);
        context.AddFieldMultiSelect(NorrorelTranslateToken.Field_Name, x => x.UsersDisplayValue,
            CommandBuilder.CreateAsync(x => ApprovalRoleCommandProvider.SelectUsers(this, x)),
            CommandBuilder.CreateAsync(x => ApprovalRoleCommandProvider.ClearUsers(this, x)))
            .WithIsOneWayBinding(true).WithWidthInPixels(200).WithDynamicIsReadonly<ApprovalRoleRow<ListAnimalType>>(x => x.IsReadOnly);
        context.UserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey.ApprovalRole_Edit_AnimalTypesGridContext);
        context.ContextMenuItems = new NorrorelMenuItemCollection
        {
            new NorrorelMenuButton(BestmixToken.UiLabel_RemoveAnimalTypes, NorrorelImage.Delete, 
                CommandBuilder.CreateAsync(RemoveAnimalTypes, key: Key.Delete))
        };
        context.DynamicItems = () => AnimalTypeRows;
        context.ShowAutoFilterRow = false;

        GridContext = context;
    }

    /// <summary>
    /// Asks for confirmation, then removes the selected users without any site or animal type
    /// scope.
    /// </summary>
    private async Task RemoveUsers()
    {
        var messageResult =
            DialogProvider.ShowMessageBox(this, BestmixToken.MsgBox_RemoveSelectedUsers, 
                BestmixToken.MsgBox_RemoveSelectedUsersTitle, MsgBoxButton.YesNo,MsgBoxImage.Question);
        
        // A null dialog result, as when the box is dismissed, counts as no.
        if (messageResult.GetValueOrDefault())
        {
            var userArg = new ApprovalRoleUsersArg()
            {
                UserIds = GridContext.SelectedItems.Cast<ApprovalRoleUserValue>().Select(x => x.UserId).ToList()
            };

            var args = new ApprovalRoleRemoveUsersArg()
            {
                UserArgs = new List<ApprovalRoleUsersArg>
                {
                    userArg
                }
            };
                
            await ExecuteFunction(ApiFunction.ApprovalRoleRemoveUsers, Entity, args);
            // Reloads through DynamicItems so the removed entries drop out.
            GridContext.RefreshData();
        }
    }

    /// <summary>
    /// Asks for confirmation, then removes the selected site rows locally and their user
    /// assignments on the server.
    /// </summary>
    private async Task RemoveSites()
    {
        var messageResult =
            DialogProvider.ShowMessageBox(this, 
                BestmixToken.MsgBox_RemoveSelectedSites, 
                BestmixToken.UiLabel_RemoveSites, 
                MsgBoxButton.YesNo, MsgBoxImage.Question);
        
        if (messageResult.GetValueOrDefault())
        {
            var selectedSites = GridContext.SelectedItems.Cast<ApprovalRoleRow<ListSite>>().ToList();
            // Lazy query over the materialized list; evaluated inside RemoveAll for each row
            // checked.
            var selectedSitesIds = selectedSites.Select(x => x.Entity.Id);
            
            var userArgs = new ApprovalRoleRemoveUsersArg();
            // One arg per selected row with that site's users; a row with no users still adds an
            // arg with an empty UserIds list.
            foreach (var row in selectedSites)
            {
                var userArg = new ApprovalRoleUsersArg
                {
                    UserIds = row.Users.Select(x => x.Id).ToList(),
                    SiteId = row.Entity.Id
                };
                
                userArgs.UserArgs.Add(userArg);
            }

            // Rows leave the local collection before the API call is awaited.
            SiteRows.RemoveAll(x => selectedSitesIds.Contains(x.Entity.Id));
            
            await ExecuteFunction(ApiFunction.ApprovalRoleRemoveUsers, Entity, userArgs);
        }
    }
    
    /// <summary>
    /// Same flow as RemoveSites, scoped by AnimalTypeId and working on AnimalTypeRows.
    /// </summary>
    private async Task RemoveAnimalTypes()
    {
        var messageResult =
            DialogProvider.ShowMessageBox(this, BestmixToken.MsgBox_RemoveSelectedAnimalTypes, 
                BestmixToken.MsgBox_RemoveSelectedAnimalTypesTitle, MsgBoxButton.YesNo,MsgBoxImage.Question);
        
        if (messageResult.GetValueOrDefault())
        {
            var selectedAnimalTypes = GridContext.SelectedItems.Cast<ApprovalRoleRow<ListAnimalType>>().ToList();
            var selectedAnimalTypesIds = selectedAnimalTypes.Select(x => x.Entity.Id);
            
            var userArgs = new ApprovalRoleRemoveUsersArg();
            foreach (var row in selectedAnimalTypes)
            {
                var userArg = new ApprovalRoleUsersArg
                {
                    UserIds = row.Users.Select(x => x.Id).ToList(),
                    AnimalTypeId = row.Entity.Id
                };
                
                userArgs.UserArgs.Add(userArg);
            }

            AnimalTypeRows.RemoveAll(x => selectedAnimalTypesIds.Contains(x.Entity.Id));
            
            await ExecuteFunction(ApiFunction.ApprovalRoleRemoveUsers, Entity, userArgs);
        }
    }
}
