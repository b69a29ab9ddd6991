/*
 * Edits one declaration method that belongs to a declaration set, working with the set's edit view
 * model as its parent. Once the entity has opened, OnAfterEntityOpened builds the form: a code
 * field and a multi-language description. The code can be typed only while the entity is new, and
 * each edit is sent to the server through SetCode. For an existing entity the code can be changed
 * only through a dialog. A new method is saved with SaveAndClose, which saves it, adds it to the
 * parent set through the API, refreshes the parent's list and then closes the editor.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Core;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Frontend.ViewModels.CommonDialogs;
using Norrorel.Framework.Frontend.Attributes;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.TranslateTokens;

namespace Bestmix.Frontend.ViewModels.Management.Labels;

[UseViewFrom(typeof(DeclarationSetSubEntityEditViewModel<>))]
public class DeclarationMethodEditViewModel : DeclarationSetSubEntityEditViewModel<DeclarationMethod>
{
    public override NorrorelTranslateToken? DisplayToken
    {
        get
        {
            // An existing entity shows its display value, or a busy-loading token while Entity is
            // still null. A new entity shows the create label, and falls back to busy-loading if
            // that token is null.
            if (!this.IsNewlyCreatedEntity)
            {
                if (this.Entity == null)
                {
                    return NorrorelTranslateToken.BusyLoading;
                }
                
                return this.Entity.DisplayValue.AsToken();
            }

            return BestmixToken.UILabel_CreateNewDeclarationMethod ?? NorrorelTranslateToken.BusyLoading;
        }
    }

    protected override NorrorelApiFunction ActionForConfirm => ApiFunction.UpdateDeclarationMethodInDeclarationSet;

    public DeclarationMethodEditViewModel(DeclarationSetEditViewModel parentViewModel) : base(parentViewModel)
    {
    }

    private Norrorel.Framework.Frontend.Classes.Form.NorrorelFormContext<DeclarationMethod> CreateFormContext()
    {
        // The lambda reads Entity each time it is called, so the form follows whatever entity the
        // view model holds at that moment.
        Norrorel.Framework.Frontend.Classes.Form.NorrorelFormContext<DeclarationMethod> formContext = new(this)
        {
            DynamicEntity = () => Entity
        };
        
        Norrorel.Framework.Frontend.Classes.Form.NorrorelFormField<string> norrorelFormFieldText = formContext.AddFieldText(NorrorelTranslateToken.Field_Code, x => x.Code, DisplayWidth.Narrow);
        // The binding is one-way, so typed text does not write back to the entity on its own.
        // Changes go through OnFieldUserEditing or the change-code dialog.
        norrorelFormFieldText.IsOneWayBinding = true;
        // For a new entity the field is editable and bound only once. For an existing entity it is
        // read-only.
        norrorelFormFieldText.IsOneTimeBinding = this.IsNewlyCreatedEntity;
        norrorelFormFieldText.IsReadOnly = !this.IsNewlyCreatedEntity;
        
        norrorelFormFieldText.BindingDelayInMilliseconds = 500;
        norrorelFormFieldText.OnFieldUserEditing = async (code) =>
        {
            // The `?? true` makes a null entity count as not new. Both a null entity and an
            // already saved entity therefore leave the code untouched.
            if (Entity?.IsNotNew ?? true)
            {
                return;
            }
            
            // The using block disposes the busy indicator even if the server call throws.
            using(new Norrorel.Framework.Frontend.Classes.BusyIndicator(this))
            {
                if (this.IsNewlyCreatedEntity)
                {
                    // Sends the typed code to the server through SetCode, with the entity as
                    // target. NotifyValidation then lets validation react to the new code.
                    await this.ApiClient.ExecuteFunction(NorrorelApiFunction.SetCode, this.Entity, new Norrorel.Framework.Core.FunctionArgument().WithString(code), null);
                }
                
                this.NotifyValidation();
            }
        };
        
        // If Builders is null, the field has no edit command. The command runs only while the user
        // holds Update permission on the entity.
        norrorelFormFieldText.EditButtonDialogCommand = ViewModelBase.Builders?.CommandBuilder.Create(() =>
            {
                // A new entity gets the plain change-code dialog. An existing one gets the
                // sub-entity variant, which also receives the parent view model.
                ChangeCodeDialogViewModel<DeclarationMethod> dialog = this.IsNewlyCreatedEntity ? new ChangeCodeDialogViewModel<DeclarationMethod>(this) : new ChangeCodeDeclarationSubEntityDialogViewModel<DeclarationMethod>(this.Entity, this.ParentViewModel);
                dialog.Entity = this.Entity;
                ViewModelBase.ApplicationServices.DialogProvider.ShowDialog(dialog);
            },
            () => this.ClientContext.Permissions.HasDataPermission(this.Entity, EntityPermission.Update));

        norrorelFormFieldText.EditButtonIsEnabled = true;
        norrorelFormFieldText.EditButtonIsVisible = this.AllowChangeCode;
        
        formContext.AddFieldMultiLanguage(NorrorelTranslateToken.Field_Description, x => x.Description);
        // Focus starts on Code for a new entity and on Description otherwise, because the code is
        // read-only then.
        formContext.SetDefaultFocus(this.IsNewlyCreatedEntity ? x => x.Code : x => x.Description);
        
        return formContext;
    }


    public override Task CustomizeGroupedButtonBar(Norrorel.Framework.Frontend.Classes.Menu.NorrorelMenuItemGroupCollection buttonGroupsCollection)
    {
        // A new entity keeps the base button bar. An existing one has every group cleared and
        // replaced by Save and Close plus Close in group 10, each gated by CanConfirm or
        // CanCancel.
        if (this.Entity.IsNew)
        {
            base.CustomizeGroupedButtonBar(buttonGroupsCollection);
            return Task.CompletedTask;
        }
        
        buttonGroupsCollection.Clear();
        
        buttonGroupsCollection.AddToSpecificGroup(10, [
            new Norrorel.Framework.Frontend.Classes.Menu.NorrorelMenuButton(NorrorelTranslateToken.Button_SaveAndClose, NorrorelImage.SaveAndClose, this.CommandBuilder.CreateAsync(async (o) => await this.Confirm()), () => this.CanConfirm)]);
        
        buttonGroupsCollection.AddToSpecificGroup(10, [
            new Norrorel.Framework.Frontend.Classes.Menu.NorrorelMenuButton(NorrorelTranslateToken.Button_Close, NorrorelImage.Close, this.CommandBuilder.CreateAsync(async (o) => await this.Cancel()), () => this.CanCancel)]);

        return Task.CompletedTask;
    }

    public override async System.Threading.Tasks.Task SaveAndClose()
    {
        // The closing scope stays open until the method returns, so it covers the save, the API
        // call, the refresh and the close.
        using var closingScope = this.ClosingTracker.BeginClosing();
        
        // If Save returns false, nothing else runs and the editor stays open.
        if (await this.Save())
        {
            this.KeepEntityOpenAfterClose = true;

            // Adds the saved method to the parent set, passing the entity as a JSON object
            // argument.
            await this.ApiClient.ExecuteFunction(ApiFunction.AddDeclarationMethodInDeclarationSet, this.ParentEntity, new Norrorel.Framework.Core.FunctionArgument().WithJsonObject(this.Entity), null);
            
            // Refreshes the parent's list so the new method appears there before the editor
            // closes.
            this.ParentViewModel.RefreshDeclarationMethods();
            
            // When the editor sits in a wrapper, the wrapper is closed; otherwise the editor
            // closes itself.
            if (this.WrapperParent != null)
            {
                await this.WrapperParent.TryCloseAsync(true);
            }
            else
            {
                await base.TryCloseAsync(true, false);
            }
        }
    }

    public override async Task OnAfterEntityOpened()
    {
        await base.OnAfterEntityOpened();
        // The form is built only after the entity has opened, because its fields depend on Entity
        // and IsNewlyCreatedEntity.
        this.FormContext = this.CreateFormContext();
    }
    
    protected override void CreateWindowAndDockUserSettings()
    {
        base.CreateWindowAndDockUserSettings();
        // Uses the create-dialog window setting with a default size of 700 by 450.
        this.WindowUserSetting = this.UserSettingsService.Controls.GetOrCreateUserSettingForWindow(UserSettingKey.CreateDeclarationMethod_Dialog, 700, 450);
    }
    
    protected override void RefreshSubEntities()
    {
        // Sub-entities live in the parent set, so refreshing them means refreshing the parent's
        // declaration method list.
        this.ParentViewModel.RefreshDeclarationMethods();
    }
}
