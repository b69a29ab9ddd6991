/*
 * Builds the general tab of a contract: a header form over code, descriptions and folder, plus
 * contract fields driven by the template's settings. The form is built once per opened entity. The
 * _isInitialized flag stops OnInitialized and OnAfterEntityOpen from both building it, and it is
 * reset on entity close, where the form is disposed. Price edits in the form are passed to the
 * parent's OnPriceChanged.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.Helpers;
using Bestmix.Frontend.ViewModels.Helpers;
using System.Collections.Generic;
using System.Threading.Tasks;
using FormFieldKeys = Bestmix.Domain.NorrorelEnums.FormFieldKeys;

namespace Bestmix.Frontend.ViewModels.Main.Contracts;

public sealed class ContractGeneralViewModel : EditViewModelPartBase<Contract>, IHasFieldErrors
{
    private readonly ApplicationSettings _applicationSettings;
    private readonly WorkingDataSet _workingDataSet;

    private bool _isInitialized;

    public override NorrorelTranslateToken DisplayToken => NorrorelTranslateToken.Navigation_General;

    /// <summary>
    /// The template and the price callback are both reached through this parent, so the part relies
    /// on being hosted by ContractEditViewModel.
    /// </summary>
    public ContractEditViewModel ContractEditViewModel => ParentViewModel as ContractEditViewModel;

    public ContractTemplate ContractTemplate => ContractEditViewModel.ContractTemplate;


    public NorrorelFormContext2<ContractGeneralViewModel> HeaderFormContext
    {
        get;
        private set
        {
            if (Equals(field, value))
            {
                return;
            }

            field = value;
            OnPropertyChanged(nameof(HeaderFormContext));
        }
    }

    public NorrorelFieldErrors FieldErrors => Entity.FieldErrors;


    public ContractGeneralViewModel()
    {
        _applicationSettings = new ApplicationSettings(ClientContext);
        _workingDataSet = new WorkingDataSet(ClientContext);
    }


    public override Task OnInitialized()
    {
        // Either entry point builds the form only once; resetting the flag on close allows a
        // rebuild for the next entity.
        return !_isInitialized ? InitializeFormContext() : Task.CompletedTask;
    }

    protected override async Task OnBeforeEntityClose()
    {
        await base.OnBeforeEntityClose();

        HeaderFormContext?.Dispose();

        _isInitialized = false;
    }

    protected override async Task OnAfterEntityOpen()
    {
        if (_isInitialized)
        {
            return;
        }

        await base.OnAfterEntityOpen();
        await InitializeFormContext();
    }


    private Task InitializeFormContext()
    {
        // The flag is set before the asynchronous build starts, so a second call made during the
        // await does not start another build.
        _isInitialized = true;

        return CreateFormContext();
    }

    private async Task CreateFormContext()
    {
        HeaderFormContext = await HeaderFormContextBuilder.CreateHeaderForm<ContractGeneralViewModel, Contract>(this);

        var codeField = HeaderFormContext.GetField(x => x.Entity.Code);
        codeField.Key = FormFieldKeys.ContractFormFieldKey.Code;
        codeField.IsReadOnly = true;

        var descriptionField = (NorrorelFormField<MultiLanguageText>)HeaderFormContext.GetField(x => x.Entity.Description);
        descriptionField.Key = FormFieldKeys.ContractFormFieldKey.Descr;

        var extendedDescriptionField = (NorrorelFormField<MultiLanguageText>)HeaderFormContext.GetField(x => x.Entity.ExtendedDescription);
        extendedDescriptionField.Key = FormFieldKeys.ContractFormFieldKey.ExtDescr;

        var folderField = HeaderFormContext.GetField(x => x.Entity.Folder.DisplayValue);
        folderField.Key = FormFieldKeys.ContractFormFieldKey.Folder;

        // Field settings come from the template's intermediate screen settings for the template's
        // domain type.
        var formFieldSettings = TemplateSettingsHelper.GetFormTemplateSettingsForEdit<FormFieldKeys.ContractFormFieldKey>(
            ContractTemplate.TemplateSettings.IntermediateScreenSettings,
            ContractTemplate.ForDomainType,
            null);

        // ContractEditViewModel.OnPriceChanged is passed in so the contract fields added here can
        // report price changes to the parent.
        await ContractFormContextBuilder.AddContractFields(HeaderFormContext, _applicationSettings, _workingDataSet, formFieldSettings, ContractEditViewModel.OnPriceChanged);
    }

    public override List<string> GetFieldsForValidation()
    {
        // Only fields bound in the header form are offered for validation.
        return GetBoundFields(new INorrorelFormContext[] { HeaderFormContext });
    }
}
