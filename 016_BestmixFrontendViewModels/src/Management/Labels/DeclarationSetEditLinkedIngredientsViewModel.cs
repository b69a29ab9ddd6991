/*
 * Dialog for editing which ingredients are linked to a declaration set. The constructor stores the
 * set and the selected ingredient, and keeps the given rows after passing them through
 * NorrorelCloner.Clone. OnInitialized creates the inner LinkedIngredientsViewModel once,
 * initializes it, builds the button bar and loads the window setting. Saving, checking for pending
 * changes and discarding changes are all delegated to that inner view model. HandlePendingChanges
 * asks the user Yes/No/Cancel and maps each answer to save, discard or keep open.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Cloning;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Enums;
using Norrorel.Framework.Frontend.Interfaces.ButtonBar;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Helpers;
using Norrorel.Framework.Frontend.Classes.Menu;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Dtos;
using Bestmix.Domain.TranslateTokens;
using System.Linq.Expressions;
using System.Windows.Input;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.UserSettings.Controls;

namespace Bestmix.Frontend.ViewModels.Management.Labels;

public class DeclarationSetEditLinkedIngredientsViewModel  : DialogViewModelBase, ICanSaveAndClose, ICanSave, ICanClose, IHasButtonBar, IHasButtonBarAutomationID
{
    /// <summary>
    /// Backing field for the inner view model, which stays null until OnInitialized sets it.
    /// </summary>
    private LinkedIngredientsViewModel _linkedIngredientsViewModel;
    private NorrorelMenuItemCollection _buttons;
    
    /// <summary>
    /// The title is parameterised with the set's description, or with the text shown when the set
    /// has none.
    /// </summary>
    public override NorrorelTranslateToken? DisplayToken => BestmixToken.UILabel_DeclarationSetEditLinkedIngredients.WithParams(this.DeclarationSet.DescriptionOrNoDescription);
    
    public override NorrorelImage? Image => BestmixDomainType.DeclarationSet.Image;
    public LinkedIngredientsViewModel LinkedIngredientsViewModel
    {
        get => _linkedIngredientsViewModel;
        set
        {
            if (Equals(_linkedIngredientsViewModel, value))
            {
                return;
            }

            _linkedIngredientsViewModel = value;
            // ActiveIngredientDeclarationRows reads from this view model, so replacing the view
            // model must also announce that property.
            OnPropertyChanged(nameof(ActiveIngredientDeclarationRows));
            OnPropertyChanged(nameof(LinkedIngredientsViewModel));
        }
    }
    
    public DeclarationSet DeclarationSet { get; }
    public LinkedIngredientsViewModel.ViewModelOrigin Origin { get; }
    /// <summary>
    /// Saving is always offered. Whether it succeeds is decided by OnBeforeSave and the inner view
    /// model.
    /// </summary>
    public bool CanSave => true;
    
    public NorrorelMenuItemCollection Buttons
    {
        get => _buttons;
        set
        {
            if (Equals(_buttons, value))
            {
                return;
            }

            _buttons = value;
            OnPropertyChanged(nameof(this.Buttons));
        }
    }

    public string ButtonBarAutomationID => AutomationIdHelper.GetAutomationIdForToolBar(NorrorelTranslateToken.Navigation_Details);

    /// <summary>
    /// Each user-setting property calls GetOrCreateUserSetting on every read, using its own key.
    /// </summary>
    public IControlUserSetting LinkedIngredientsGridUserSetting => this.UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey.DeclarationSet_Edit_Dialog_LinkedIngredientsGrid);
    
    public IControlUserSetting EditLinkedIngredientViewGridUserSettings => this.UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey.DeclarationSet_Edit_Dialog_LinkedIngredientsGridView);
    
    public IControlUserSetting DeclarationIngredientsNavigationUserSetting => this.UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey.DeclarationSet_Edit_Dialog_DeclarationIngredientsNavigation);
    
    public DeclarationIngredient SelectedDeclarationIngredient { get; }
    public NorrorelObservableCollection<IngredientDeclarationRow> IngredientDeclarationRows { get; }
    /// <summary>
    /// Valid only after OnInitialized has assigned LinkedIngredientsViewModel, because it reads
    /// straight from it.
    /// </summary>
    public NorrorelObservableCollection<IngredientDeclarationRow> ActiveIngredientDeclarationRows => this.LinkedIngredientsViewModel.IngredientDeclarationRows;

    public DeclarationSetEditLinkedIngredientsViewModel(DeclarationSet declarationSet, DeclarationIngredient selectedDeclarationIngredient, NorrorelObservableCollection<IngredientDeclarationRow> ingredientDeclarationRows)
    {
        this.DeclarationSet = declarationSet;
        this.UseModernStyle = false;
        this.SelectedDeclarationIngredient = selectedDeclarationIngredient;
        // The dialog keeps the result of NorrorelCloner.Clone, not the collection the caller
        // passed in.
        this.IngredientDeclarationRows = NorrorelCloner.Clone(ingredientDeclarationRows);
        this.ReserveSpaceForBottomButtons = false;
    }

    public override async Task OnInitialized()
    {
        await base.OnInitialized();

        // Without a declaration set, initialization stops here: there is no inner view model, no
        // button bar and no window setting.
        if (this.DeclarationSet == null)
        {
            return;
        }
        
        // The guard keeps a repeated OnInitialized call from creating and initializing a second
        // inner view model.
        if (this.LinkedIngredientsViewModel == null)
        {
            // The inner view model is created with origin Dialog and is given the grid setting,
            // the navigation setting, the selected ingredient and the stored rows.
            this.LinkedIngredientsViewModel = new LinkedIngredientsViewModel(this.DeclarationSet, LinkedIngredientsViewModel.ViewModelOrigin.Dialog, this.LinkedIngredientsGridUserSetting, this.DeclarationIngredientsNavigationUserSetting, this.SelectedDeclarationIngredient, this.IngredientDeclarationRows);
            await this.LinkedIngredientsViewModel.OnInitialized();

            this.CreateButtonBar();
            // Default window size is 1280 by 600.
            this.WindowUserSetting = this.UserSettingsService.Controls.GetOrCreateUserSettingForWindow(UserSettingKey.DeclarationSet_Edit_Dialog, 1280, 600);
        }
    }

    private void CreateButtonBar()
    {
        NorrorelMenuItemGroupCollection buttonGroupsCollection = new();
        // Groups with priorities 10 and 50 are created first, so both exist when the groups are
        // later ordered by priority.
        buttonGroupsCollection.GetOrCreateGroupWithPriority(10);
        buttonGroupsCollection.GetOrCreateGroupWithPriority(50);

        var saveAndClose = this.ButtonBuilder.CreateSaveCloseButton(this, () => true, 10);
        var save = this.ButtonBuilder.CreateSaveButton(this, () => true, 20);
        var close = this.ButtonBuilder.CreateCloseButton(this, () => true, 50);
        // Replaces the close button's command so it closes the dialog through CloseDialog(true)
        // and is bound to Ctrl+F4.
        close.Command = this.CommandBuilder.Create(() => this.CloseDialog(true), key: Key.F4, modifier: ModifierKeys.Control);
        
        buttonGroupsCollection.AddToSpecificGroup(10, saveAndClose);
        buttonGroupsCollection.AddToSpecificGroup(10, save);
        buttonGroupsCollection.AddToSpecificGroup(10, close);

        // Orders the groups by priority and joins them into one flat collection for the button
        // bar.
        this.Buttons = buttonGroupsCollection.OrderGroupsByPriority().GetJoinedGroupCollections();
    }
    
    public async System.Threading.Tasks.Task SaveAndClose()
    {
        // The dialog closes only when Save reports success.
        if (await this.Save())
        {
            await this.CloseDialog(true);
        }
    }

    public async System.Threading.Tasks.Task<bool> Save()
    {
        // If the inner view model's BeforeSave returns false, the save is abandoned before
        // anything is written.
        if (!await this.OnBeforeSave())
        {
            return false;
        }
        
        return await this.LinkedIngredientsViewModel.SaveLinkedIngredients();
    }

    /// <summary>
    /// With no pending changes this returns true at once. Otherwise a Yes/No/Cancel box decides the
    /// result: Cancel gives null, which returns false and keeps the dialog open. No discards the
    /// inner changes and returns true. Yes returns the result of Save.
    /// </summary>
    public override async System.Threading.Tasks.Task<bool> HandlePendingChanges(System.Func<System.Threading.Tasks.Task> confirmAction = null, System.Func<System.Threading.Tasks.Task> denyAction = null)
    {
        if (!await this.HasPendingChanges())
        {
            return true;
        }

        NorrorelDomainType domainType = NorrorelDomainType.GetByType<DeclarationSet>();
        // The message combines the domain type's translated name, lower-cased according to the UI
        // language's capitalization rules, with the set's display value.
        var messageText = NorrorelTranslateToken.MsgBox_SavePendingChanges_WithArgumentEntityTypeAndDisplayValue.WithParams([domainType.TranslateToken.TokenTranslatedValue.ToLowerWithUiLanguageCapitalization(), this.DeclarationSet?.DisplayValue]);
        var messageCaption = NorrorelTranslateToken.MsgBox_SavePendingChangesTitle;
        var messageBoxResult = this.DialogProvider.ShowMessageBox(this, messageText, messageCaption, MsgBoxButton.YesNoCancel, MsgBoxImage.Question);

        if (!messageBoxResult.HasValue)
        {
            return false;
        }
        
        // Choosing No clears the inner view model's pending changes, so closing then goes ahead
        // without saving.
        if (messageBoxResult == false)
        {
            await this.LinkedIngredientsViewModel.ClearPendingChanges();
            return true;
        }
        
        return await this.Save();
    }

    public override async System.Threading.Tasks.Task<bool> HasPendingChanges()
    {
        // Pending changes are tracked only by the inner view model.
        return await this.LinkedIngredientsViewModel.HasPendingChanges();
    }

    public async System.Threading.Tasks.Task<bool> OnBeforeSave()
    {
        // The result of the inner view model's BeforeSave is passed on unchanged as the save gate.
        var statusParametersAreSet = await this.LinkedIngredientsViewModel.BeforeSave();
        return statusParametersAreSet;
    }

    public override async System.Threading.Tasks.Task<bool> CanClose()
    {
        // Returns whatever the base class decides; both branches give back the same value.
        var canClose = await base.CanClose();
        if (canClose)
        {
            return true;
        }

        return false;
    }
}
