/*
 * Provides a dialog for calling a PublicApi function by hand. The user picks a function whose name
 * starts with "PublicApi" and a navigable domain type from two lookups, supplies a JSON argument,
 * and runs the call. The form is built in OnInitialized with the view model itself as the form
 * entity. Only the selected names are stored; the function and domain type objects are resolved
 * from them on each read. BulkBlendingCommand sends the call and puts the formatted response JSON,
 * or the failure reason, into JsonResponse.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.DomainObjects;
using Bestmix.Frontend.ViewModels.Builders;

namespace Bestmix.Frontend.ViewModels.Startup.Tools;

public class PublicApiDialogViewModel : DialogViewModelBase
{
    #region Fields
    private string _domainTypeName;
    private string _publicApiFunctionName;
    private NorrorelFormContext<PublicApiDialogViewModel> _publicApiFormContext;
    private string _jsonArgument;
    private string _jsonResponse;
    private ICommand _bulkBlendingCommand;
    #endregion

    #region Properties
    public override NorrorelTranslateToken DisplayToken => "PublicApi".AsToken();
    
    public override NorrorelImage Image => NorrorelImage.None;
    
    public string DomainTypeName
    {
        get => _domainTypeName;
        set
        {
            if (string.Equals(_domainTypeName, value)) return;
            _domainTypeName = value;
            // Also notifies DomainType, which is looked up from this name on every read.
            NotifyOfPropertyChange(nameof(DomainType));
            NotifyOfPropertyChange(nameof(DomainTypeName));
        }
    }

    public NorrorelDomainType DomainType => NorrorelDomainType.GetByName(DomainTypeName);

    public string PublicApiFunctionName
    {
        get => _publicApiFunctionName;
        set
        {
            if (string.Equals(_publicApiFunctionName, value)) return;
            _publicApiFunctionName = value;
            // Also notifies PublicApiFunction, which is looked up from this name on every read.
            NotifyOfPropertyChange(nameof(PublicApiFunction));
            NotifyOfPropertyChange(nameof(PublicApiFunctionName));
        }
    }

    public NorrorelApiFunction PublicApiFunction => NorrorelApiFunction.GetByName(PublicApiFunctionName);

    public NorrorelFormContext<PublicApiDialogViewModel> PublicApiFormContext
    {
        get => _publicApiFormContext;
        set
        {
            if (Equals(_publicApiFormContext, value)) return;
            _publicApiFormContext = value;
            NotifyOfPropertyChange(nameof(PublicApiFormContext));
        }
    }

    public string JsonArgument
    {
        get => _jsonArgument;
        set
        {
            if (string.Equals(_jsonArgument, value)) return;
            _jsonArgument = value;
            NotifyOfPropertyChange(nameof(JsonArgument));
        }
    }

    public string JsonResponse
    {
        get => _jsonResponse;
        set
        {
            if (string.Equals(_jsonResponse, value)) return;
            _jsonResponse = value;
            NotifyOfPropertyChange(nameof(JsonResponse));
        }
    }

    public ICommand BulkBlendingCommand
    {
        get => _bulkBlendingCommand;
        set
        {
            if (Equals(_bulkBlendingCommand, value)) return;
            _bulkBlendingCommand = value;
            NotifyOfPropertyChange(nameof(BulkBlendingCommand));
        }
    }
    #endregion
    
    #region ctor
    public PublicApiDialogViewModel()
    {
        UseModernStyle = false;
        
        BulkBlendingCommand = CommandBuilder.CreateAsync(ExecutePublicApiCall);
        WindowUserSetting = UserSettingsService.Controls.GetOrCreateUserSettingForWindow(NorrorelUserSettingKey.GetOrCreateKeyForDialog(GetType()));
    }

    public override async Task OnInitialized()
    {
        await base.OnInitialized();
        // The form is built only after base initialization has finished, not in the constructor.
        CreateFormContext();
    }
    
    private void CreateFormContext()
    {
        var publicApiFormContext = new NorrorelFormContext<PublicApiDialogViewModel>();

        var apiFunctions =
            NorrorelApiFunction.GetAll().Where(x => x.Name.StartsWith("PublicApi"));
        var domainTypes =
            NorrorelDomainType.GetAll().Where(x => x.ShowInNavigation);
           
        // Each lookup shows the current name through its property expression and writes a chosen
        // name back through the matching setter method, which also notifies the derived property.
        publicApiFormContext.AddFieldEnumLookup("PublicApiFunctionName".AsToken(),
                x => x.PublicApiFunctionName, apiFunctions, x => SetPublicApiFunctionName(x),
                DisplayWidth.Width300);
        
        publicApiFormContext.AddFieldEnumLookup("BestmixDomainType".AsToken(),
                x => x.DomainTypeName, domainTypes, x => SetPublicApiDomainTypeName(x),
                DisplayWidth.Width300);
        
        // The form binds to this view model, so its fields read and write the dialog's own
        // properties.
        publicApiFormContext.Entity = this;

        PublicApiFormContext = publicApiFormContext;
    }

    /// <summary>
    /// Returns an already completed task; the method exists only to fit the asynchronous lookup
    /// callback.
    /// </summary>
    private async Task SetPublicApiFunctionName(string arg)
    {
        PublicApiFunctionName = arg;
        await Task.CompletedTask;
    }
    
    private async Task SetPublicApiDomainTypeName(string arg)
    {
        DomainTypeName = arg;
        await Task.CompletedTask;
    }
    
    /// <summary>
    /// Uses the current selections. The domain object is a new instance of the selected type's
    /// DomainObjectType, created through its parameterless constructor, so it carries no data of
    /// its own. JsonArgument is passed unchanged as the argument's Json.
    /// </summary>
    private async Task ExecutePublicApiCall()
    {
        var arg = new FunctionArgument
        {
            Json = JsonArgument
        };

        var response = await ExecuteFunction(PublicApiFunction, 
            Activator.CreateInstance(DomainType.DomainObjectType) as IDomainObject, arg);
        // On success the response JSON is reformatted for display; on failure the reason's string
        // form replaces any previous response.
        if (response.Success)
            JsonResponse = response.Result.Json.FormatJson();
        else
            JsonResponse = response.ReasonFailure.ToString();
    }
    
    public void Clipboard()
    {
        // Overwrites whatever argument was typed with the current clipboard text.
        JsonArgument = System.Windows.Clipboard.GetText();
    }
    #endregion
}
