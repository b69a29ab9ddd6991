/*
 * Backs a dialog that changes the code of one domain object. Entity must be set and implement
 * IHasCode before OnInitialized, which copies its code into OldCode and NewCode and builds a
 * read-only old-code field and an editable new-code field. Confirm does nothing when the code is
 * unchanged. Otherwise it checks for invalid characters, asks the server whether a clone carrying
 * the new code has a unique domain key, and runs the overridable permission check. It then writes
 * the code either in memory or through the server's SetCode function. Errors go into FieldErrors,
 * and a duplicate code also opens a message box over the parent view model.
 */
#region Using Directives

using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Cloning;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainMetaModel;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.DomainObjects.Domainkeys;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Enums;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Notifications.Interfaces;
using Norrorel.Framework.UserSettings.Controls;
using Newtonsoft.Json;

#endregion

// ReSharper disable once CheckNamespace
namespace Norrorel.Framework.Frontend.ViewModels.CommonDialogs;

public class ChangeCodeDialogViewModel<TEntity> : DialogViewModelBase, ICanConfirm, ICanCancel, IHasValidity, IHasFieldErrors where TEntity : class, IDomainObject
{
    #region Ctors

    public ChangeCodeDialogViewModel(INorrorelViewModel parent, NorrorelImage overrideImage = null)
    {
        DisplayToken = NorrorelTranslateToken.UILabel_ChangeCode;
        // A subclass can supply its own window setting through CodeDialogUserSetting; otherwise
        // the stored setting for this key is used, created with 450 by 100 if missing.
        WindowUserSetting = CodeDialogUserSetting ?? UserSettingsService.Controls.GetOrCreateUserSettingForWindow(NorrorelUserSettingKey.ChangeCode_Dialog, 450, 100);
        _parent = parent;
        // Falls back to the parent's image; if both are null, Image reports NorrorelImage.NotSet.
        _image = overrideImage ?? _parent.Image;
        UseModernStyle = false;
    }

    #endregion

    #region Overrides

    public override NorrorelTranslateToken DisplayToken { get; }

    #endregion

    #region Properties

    private NorrorelFieldErrors _fieldErrors = new NorrorelFieldErrors();

    public NorrorelFieldErrors FieldErrors
    {
        get { return _fieldErrors; }
        set
        {
            _fieldErrors = value;
            this.OnPropertyChanged(_ => FieldErrors);
        }
    }

    private INorrorelFormContext _formContext;

    public INorrorelFormContext FormContext
    {
        get { return _formContext; }
        set
        {
            _formContext = value;
            this.OnPropertyChanged(_ => FormContext);
        }
    }

    private string _oldCode;

    public string OldCode
    {
        get { return _oldCode; }
        set
        {
            _oldCode = value;
            this.OnPropertyChanged(_ => OldCode);
        }
    }

    private string _newCode;

    public string NewCode
    {
        get { return _newCode; }
        set
        {
            _newCode = value;
            // CanConfirm depends on NewCode, so it is raised as well to update the confirm button.
            this.OnPropertyChanged(_ => CanConfirm);
            this.OnPropertyChanged(_ => NewCode);
        }
    }

    private readonly NorrorelImage _image;

    public override NorrorelImage Image
    {
        get { return _image ?? NorrorelImage.NotSet; }
    }

    private IDomainObject _entity;

    public IDomainObject Entity
    {
        get
        {
            return _entity;
        }
        set
        {
            _entity = value;
            this.OnPropertyChanged(_ => Entity);
        }
    }

    protected readonly INorrorelViewModel _parent;

    protected virtual WindowUserSetting CodeDialogUserSetting { get; }

    #endregion

    #region Initialization

    public override async Task OnInitialized()
    {
        await base.OnInitialized();

        // Both properties start with the same value, so Confirm returns early until the user edits
        // NewCode.
        OldCode = (Entity as IHasCode).Code;
        NewCode = (Entity as IHasCode).Code;

        var formContext = new NorrorelFormContext<ChangeCodeDialogViewModel<TEntity>>()
        {
            Entity = this
        };

        var codeFieldInfo = (NorrorelMetaModel.GetClassInfo(Entity)?.GetFieldInfo(nameof(IHasCode.Code)));

        // The limit comes from the metadata of the Code field and defaults to 20; for example 20
        // or 49 gives Width150, and 50 or more gives Width600.
        int maxLength = codeFieldInfo?.MaxLength ?? 20;

        var displayWidth = maxLength < 50 ? DisplayWidth.Width150 : DisplayWidth.Width600;

        formContext.AddFieldText(NorrorelTranslateToken.Field_OldCode, x => x.OldCode, displayWidth).WithIsReadOnly(true);
        formContext.AddFieldText(NorrorelTranslateToken.Field_NewCode, x => x.NewCode, displayWidth).WithMaxLength(maxLength);

        FormContext = formContext;
    }

    #endregion

    #region Ability

    /// <summary>
    /// Confirm stays disabled while NewCode is null or empty.
    /// </summary>
    public override bool CanConfirm => !string.IsNullOrEmpty(NewCode);

    #endregion

    #region Business Logic

    protected virtual async Task<bool> ValidateUnicity()
    {
        // Invalid characters are rejected locally, before any server round trip.
        if (NewCode.ContainsAny(Constants.InvalidCodeCharacters))
        {
            FieldErrors.AddError(this, nameof(NewCode), NorrorelTranslateToken.InvalidCharacters);
            return false;
        }

        // The clone carries the new code so the domain key can be built from it without changing
        // Entity itself.
        var entity = Entity.Clone();
        (entity as IHasCode).Code = NewCode;

        var result = await ExecuteFunction(NorrorelApiFunction.ValidateDomainKey, Entity, new FunctionArgument()
        {
            TypedId = Entity.GetTypedId(),
            Json = JsonConvert.SerializeObject(new NorrorelDomainKey(entity))
        });

        // Any non-null Json in the reply counts as a duplicate key.
        if (result.Result.Json != null)
        {
            FieldErrors.AddError(this, nameof(NewCode), NorrorelTranslateToken.NotUnique);
            DialogProvider.ShowMessageBox(_parent, NorrorelTranslateToken.MsgBox_CodeNotUnique, NorrorelTranslateToken.UILabel_ChangeCode, MsgBoxButton.Ok, MsgBoxImage.Error);
            return false;
        }

        // On success every field error is cleared, including an invalid-character or duplicate
        // error left by an earlier attempt.
        FieldErrors.Clear();
        return true;
    }

    /// <summary>
    /// Hook for subclasses; the base version allows every change.
    /// </summary>
    protected virtual Task<bool> ValidateDataPermissions()
    {
        return Task.FromResult(true);
    }

    public override async Task<bool> Confirm()
    {
        // Plain string equality: a change in letter case or trailing spaces still counts as a new
        // code.
        if (OldCode == NewCode)
        {
            return true;
        }

        if (!await ValidateUnicity())
        {
            return false;
        }

        if (!await ValidateDataPermissions())
        {
            return false;
        }

        // Client-side objects get the code in memory with trailing whitespace trimmed; the server
        // path below sends NewCode as typed.
        if (Entity is IUsesClientSideBusinessLogic)
        {
            (Entity as IHasCode).Code = NewCode?.TrimEnd();
            return true;
        }
        await NorrorelApplication.CurrentApplication.ApiClient.ExecuteFunction(NorrorelApiFunction.SetCode, Entity, new FunctionArgument().WithString(NewCode));
        return true;
    }

    #endregion
}
