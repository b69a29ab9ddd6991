/*
 * Drives the edit screen for one packaging material, using the material's template to decide which
 * tab parts exist and which tab opens first. When an entity opens, the template is fetched by the
 * entity's template id, and the header form gets the template's field settings. The tab parts are
 * then created or removed to match the template's tab visibility, the default tab is activated and
 * the validator is built. The general tab part reads the same field settings back through
 * GetPropertySettings, so the template must be loaded before that part builds its form.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjects.Packaging;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Helpers;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Bestmix.Business.Validators;
using Bestmix.Frontend.ViewModels.Helpers;
using Norrorel.Framework.Core;
using Bestmix.Domain.NorrorelEnums.FormFieldKeys;
using Norrorel.Framework.NorrorelEnums;
using Bestmix.Domain.TranslateTokens;
using TabKeys = Bestmix.Domain.NorrorelEnums.TabKeys;

namespace  Bestmix.Frontend.ViewModels.Main.Packaging
{
  public class PackagingMaterialEditViewModel : EditViewModelBase<PackagingMaterial>
  {
    private WorkingDataSet _wds;
    private PackagingMaterialTemplate _packagingMaterialTemplate;
    private bool _hasPendingParameterChanges;
    private bool _hasPendingPackagingPropertyChanges;
    private PackagingMaterialGeneralViewModel _packagingMaterialGeneralViewModel;
    private PackagingMaterialParametersViewModel _parameterValuesViewModel;
    private PackagingMaterialPropertiesViewModel _packagingPropertiesViewModel;

    private WorkingDataSet Wds
    {
      get => _wds;
      set
      {
        if (Equals(_wds, value))
          return;
        _wds = value;
        OnPropertyChanged(nameof(Wds));
      }
    }

    /// <summary>
    /// Null while no entity is loaded; the key built in GetOrCreateUserTemplateKey depends on it.
    /// </summary>
    private NorrorelTypedId TemplateTypedId => Entity?.GetTemplateTypedId();

    /// <summary>
    /// The two visibility flags are computed from this template, so the setter also raises change
    /// notifications for both of them.
    /// </summary>
    public PackagingMaterialTemplate PackagingMaterialTemplate
    {
      get => _packagingMaterialTemplate;
      set
      {
        if (Equals(_packagingMaterialTemplate, value))
          return;
        _packagingMaterialTemplate = value;
        OnPropertyChanged(nameof(IsParametersVisible));
        OnPropertyChanged(nameof(IsPackagingPropertiesVisible));
        OnPropertyChanged(nameof(PackagingMaterialTemplate));
      }
    }

    public bool HasPendingParameterChanges
    {
      get => _hasPendingParameterChanges;
      set
      {
        if (_hasPendingParameterChanges == value)
          return;
        _hasPendingParameterChanges = value;
        OnPropertyChanged(nameof(HasPendingParameterChanges));
      }
    }

    public bool HasPendingPackagingPropertyChanges
    {
      get => _hasPendingPackagingPropertyChanges;
      set
      {
        if (_hasPendingPackagingPropertyChanges == value)
          return;
        _hasPendingPackagingPropertyChanges = value;
        OnPropertyChanged(nameof(HasPendingPackagingPropertyChanges));
      }
    }

    /// <summary>
    /// False when the template or any of its settings objects is missing, so the Parameters tab
    /// counts as hidden until a template with tab settings is loaded.
    /// </summary>
    public bool IsParametersVisible => PackagingMaterialTemplate?.TemplateSettings?.TabSettings?.IsTabVisible(TabKeys.PackagingMaterialTabKey.Parameters.Name) ?? false;

    public bool IsPackagingPropertiesVisible => PackagingMaterialTemplate?.TemplateSettings?.TabSettings?.IsTabVisible(TabKeys.PackagingMaterialTabKey.PackagingProperties.Name) ?? false;

    public PackagingMaterialGeneralViewModel PackagingMaterialGeneralViewModel
    {
      get => _packagingMaterialGeneralViewModel;
      set
      {
        if (Equals(_packagingMaterialGeneralViewModel, value))
          return;
        _packagingMaterialGeneralViewModel = value;
        OnPropertyChanged(nameof(PackagingMaterialGeneralViewModel));
      }
    }

    public PackagingMaterialParametersViewModel ParameterValuesViewModel
    {
      get => _parameterValuesViewModel;
      private set
      {
        if (Equals(_parameterValuesViewModel, value))
          return;
        _parameterValuesViewModel = value;
        OnPropertyChanged(nameof(ParameterValuesViewModel));
      }
    }

    public PackagingMaterialPropertiesViewModel PackagingPropertiesViewModel
    {
      get => _packagingPropertiesViewModel;
      private set
      {
        if (Equals(_packagingPropertiesViewModel, value))
          return;
        _packagingPropertiesViewModel = value;
        OnPropertyChanged(nameof(PackagingPropertiesViewModel));
      }
    }

    public PackagingMaterialEditViewModel()
    {

    }

    public override async Task OnInitialized()
    {
      await base.OnInitialized();
      // The working data set is created here because OnAfterEntityOpened passes its DataLanguageId
      // to the validator, so initialization must finish before an entity is opened.
      Wds = new WorkingDataSet(ClientContext);
    }

    public override async Task OnAfterEntityRefreshed()
    {
      // A refreshed entity starts with no recorded parameter or packaging property edits, so both
      // flags are cleared before the base refresh runs.
      HasPendingParameterChanges = false;
      HasPendingPackagingPropertyChanges = false;
      await base.OnAfterEntityRefreshed();
    }

    public List<NorrorelFormTemplateSetting> GetPropertySettings()
    {
      // Reads PackagingMaterialTemplate.TemplateSettings directly, so the template must already be
      // set; the general tab part calls this too when it builds its form.
      return TemplateSettingsHelper.GetFormTemplateSettingsForEdit<PackagingMaterialFormFieldKey>(PackagingMaterialTemplate.TemplateSettings.IntermediateScreenSettings, BestmixDomainType.PackagingMaterial, null);
    }

    public override async Task OnAfterEntityOpened()
    {
      await base.OnAfterEntityOpened();

      // The template is fetched again on every open, and its setter updates both visibility flags
      // that the later steps read.
      PackagingMaterialTemplate = await ApiClient.Get<PackagingMaterialTemplate>(Entity.TemplateId);

      // An existing header context is kept, but the template settings are applied again because a
      // newly opened entity may use a different template.
      HeaderFormContext ??= await CreateHeaderFormContext();
      var propertySettings = GetPropertySettings();
      HeaderFormContext.ApplyTemplateSettings(propertySettings);
      HeaderFormContext.CalculateValidity();

      // The parts must be built after the template is set, because visibility decides which parts
      // exist, and before ActivateDefaultTab, which activates them.
      AddPackagingMaterialEditViewModelParts();

      await ActivateDefaultTab();

      Validator = new PackagingMaterialValidator(this, PackagingMaterialTemplate, Wds.DataLanguageId);
    }

    protected async Task ActivateDefaultTab()
    {
      // A hidden default tab falls back to General. For example, DefaultTabName "Parameters" with
      // the Parameters tab hidden activates the general part, and an unrecognised name activates
      // nothing.
      switch (PackagingMaterialTemplate.TemplateSettings.TabSettings.DefaultTabName)
      {
        case nameof(TabKeys.PackagingMaterialTabKey.General):
          await ActivateItemAsync(PackagingMaterialGeneralViewModel);
          break;
        case nameof(TabKeys.PackagingMaterialTabKey.Parameters):
          if (IsParametersVisible)
            await ActivateItemAsync(ParameterValuesViewModel);
          else
            await ActivateItemAsync(PackagingMaterialGeneralViewModel);
          break;
        case nameof(TabKeys.PackagingMaterialTabKey.PackagingProperties):
          if (IsPackagingPropertiesVisible)
            await ActivateItemAsync(PackagingPropertiesViewModel);
          else
            await ActivateItemAsync(PackagingMaterialGeneralViewModel);
          break;
        default:
          break;
      }

    }

    protected void AddPackagingMaterialEditViewModelParts()
    {
      // Lazy creation of tab parts
      if (PackagingMaterialGeneralViewModel == null)
      {
        PackagingMaterialGeneralViewModel = new PackagingMaterialGeneralViewModel();
        AddEditViewModelParts([PackagingMaterialGeneralViewModel]);
      }

      // The general part is created once and kept, while the other two follow the template. For
      // example, reopening with a template that hides Parameters removes and nulls the existing
      // part, and a later template that shows it again creates a new instance.
      if (IsParametersVisible && ParameterValuesViewModel == null)
      {
        ParameterValuesViewModel = new PackagingMaterialParametersViewModel();
        AddEditViewModelParts([ParameterValuesViewModel]);
      }
      // If invisible, remove, if visible add
      else if (!IsParametersVisible && ParameterValuesViewModel != null)
      {
        // The part is removed from the edit view model before the reference is dropped, so the
        // parent no longer holds it.
        RemoveEditViewModelParts([ParameterValuesViewModel]);
        ParameterValuesViewModel = null;
      }
      if (IsPackagingPropertiesVisible && PackagingPropertiesViewModel == null)
      {
        PackagingPropertiesViewModel = new PackagingMaterialPropertiesViewModel();
        AddEditViewModelParts([PackagingPropertiesViewModel]);
      }
      // If invisible, remove, if visible add
      else if (!IsPackagingPropertiesVisible && PackagingPropertiesViewModel != null)
      {
        RemoveEditViewModelParts([PackagingPropertiesViewModel]);
        PackagingPropertiesViewModel = null;
      }
    }

    /// <summary>
    /// Key to store user settings for current template
    /// User settings like filters and sorts and columnorder
    /// </summary>
    /// <param name="userSettingKey"></param>
    /// <returns></returns>
    internal NorrorelUserSettingKey GetOrCreateUserTemplateKey(NorrorelUserSettingKey userSettingKey)
    {
      // The key combines the setting name with the template's id and domain type name, so each
      // template stores its own settings. For example, name "Grid", id 12 and type name "T" give
      // "Grid_12_T".
      return NorrorelUserSettingKey.GetOrCreateKey(BestmixUserSettingCategory.Ingredient, $"{userSettingKey.Name}_{TemplateTypedId.Id}_{TemplateTypedId.DomainTypeName}");
    }

    public override async Task CustomizeHeaderFormContext(NorrorelFormContext<PackagingMaterial> formContext)
    {
      await base.CustomizeHeaderFormContext(formContext);
      // Keys are assigned here so that ApplyTemplateSettings in OnAfterEntityOpened can match each
      // header field to its template setting.
      await AssignFormFieldKeysToHeaderFormContext(formContext, IsNewlyCreatedEntity);
    }
    /// <summary>
    /// Static, so the header field keys can be assigned to any packaging material form context
    /// without an edit view model instance.
    /// </summary>
    public static Task AssignFormFieldKeysToHeaderFormContext(NorrorelFormContext<PackagingMaterial> formContext, bool isNewlyCreatedEntity)
    {
      formContext.GetField(x => x.Code).Key = PackagingMaterialFormFieldKey.Code;
      formContext.GetField(x => x.Description).Key = PackagingMaterialFormFieldKey.Descr;
      formContext.GetField(x => x.ExtendedDescription).Key = PackagingMaterialFormFieldKey.ExtDescr;
      
      // The folder field is bound through Folder.DisplayValue, so its key is attached to that
      // path.
      formContext.GetField(x => x.Folder.DisplayValue).Key = PackagingMaterialFormFieldKey.Folder;
    
      return Task.CompletedTask;
    }
  }
}
