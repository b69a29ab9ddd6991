/*
 * Runs the intermediate form for one packaging material entity. The constructor records whether
 * the entity is new and creates a working data set, and Initialize must then be awaited before the
 * form is used. Initialize builds a unit converter, loads the entity's template, limits the folder
 * choices by permission, clears field errors, builds the form context and the parameter grid, and
 * lastly subscribes a validator to the entity. The weight field shows a visual weight, and each
 * edit or unit change writes a converted weight back to the entity.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Bestmix.Business.Calculation;
using Bestmix.Business.Helpers.UnitConverter;
using Bestmix.Business.Validators;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjects.Packaging;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.ListObjects.Packaging;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;
using Bestmix.Frontend.ViewModels.Common;
using Bestmix.Frontend.ViewModels.Helpers;
using FormFieldKeys = Bestmix.Domain.NorrorelEnums.FormFieldKeys;

namespace Bestmix.Frontend.ViewModels.Main.Packaging;

public class PackagingMaterialIntermediateViewModel : ViewModelBase, IHasEntity<PackagingMaterial>
{
    private bool isNewlyCreatedEntity;

    private List<ListFolder> allowedFolders;
    private PackagingMaterialTemplate packagingMaterialTemplate;
    private NorrorelFormContext<PackagingMaterial> formContext;
    private PackagingMaterialValidator validator;
    /// <summary>
    /// Created in the constructor; its DataLanguageId is passed to the validator in Initialize.
    /// </summary>
    private readonly WorkingDataSet wds;
    /// <summary>
    /// Assigned only in Initialize; SetWeight relies on it, so Initialize must finish before the
    /// weight field can be edited.
    /// </summary>
    private UnitConverter unitConverter;
    private IntermediateParameterGridViewModel<PackagingMaterial> intermediateParameterGridViewModel;

    public PackagingMaterial Entity { get; }

    IDomainObject IHasEntity.Entity => Entity;

    public bool IsNewlyCreatedEntity
    {
        get => isNewlyCreatedEntity;
        set
        {
            // Setting the same value again returns early, so PropertyChanged is raised only on a
            // real change.
            if (isNewlyCreatedEntity == value)
            {
                return;
            }

            isNewlyCreatedEntity = value;
            OnPropertyChanged(nameof(IsNewlyCreatedEntity));
        }
    }

    public List<ListFolder> AllowedFolders
    {
        get => allowedFolders;
        set
        {
            // List<T> does not override Equals, so this is a reference check: a new list holding
            // the same folders still raises PropertyChanged.
            if (Equals(allowedFolders, value))
            {
                return;
            }

            allowedFolders = value;
            OnPropertyChanged(nameof(AllowedFolders));
        }
    }

    public PackagingMaterialTemplate PackagingMaterialTemplate
    {
        get => packagingMaterialTemplate;
        private set
        {
            if (Equals(packagingMaterialTemplate, value))
            {
                return;
            }

            packagingMaterialTemplate = value;
            OnPropertyChanged(nameof(PackagingMaterialTemplate));
        }
    }

    public NorrorelFormContext<PackagingMaterial> FormContext
    {
        get => formContext;
        set
        {
            if (Equals(formContext, value))
            {
                return;
            }

            formContext = value;
            OnPropertyChanged(nameof(FormContext));
        }
    }

    public IntermediateParameterGridViewModel<PackagingMaterial> IntermediateParameterGridViewModel
    {
        get => intermediateParameterGridViewModel;
        set
        {
            if (Equals(intermediateParameterGridViewModel, value))
            {
                return;
            }

            intermediateParameterGridViewModel = value;
            OnPropertyChanged(nameof(IntermediateParameterGridViewModel));
        }
    }

    public PackagingMaterialIntermediateViewModel(PackagingMaterial entity)
    {
        Entity = entity;
        // Read once here; CreateFormContext uses this flag to decide how the folder field is
        // bound.
        IsNewlyCreatedEntity = Entity.IsNew;
        wds = new WorkingDataSet(ClientContext);
    }

    public async Task Initialize(bool isCopyToExisting = false)
    {
        unitConverter = await UnitConverterFactory.BuildUnitConverter(new Bestmix.Business.SharedFunctionExecutors.BestmixSharedBusinessServices(SharedBusinessServices));

        // The template has to be loaded here because CreateFormContext, the parameter grid and the
        // validator all read it.
        PackagingMaterialTemplate = await ApiClient.Get<PackagingMaterialTemplate>(Entity.TemplateId);

        await SetAllowedFolders(isCopyToExisting);

        // Errors are cleared before the form and validator are set up, so the form does not start
        // with errors from earlier.
        Entity.FieldErrors.Clear();

        FormContext = await CreateFormContext();

        IntermediateParameterGridViewModel = new(Entity, PackagingMaterialTemplate, UserSettingKey.PackagingMaterial_Intermediate_InputParametersGrid, false);

        // The validator is created last, so Validate can only work after Initialize has completed.
        validator = new(this, PackagingMaterialTemplate, wds.DataLanguageId);
        validator.Subscribe(Entity);
    }

    /// <summary>
    /// Keeps the folders of the packaging material domain type that the user may create in, or
    /// update in when copying to an existing entity, and sorts them by display value. If the
    /// entity's current folder is not among them, its FolderId foreign key is set to null through
    /// the API. For example, with allowed ids 3 and 7 and FolderId 5, the folder is cleared.
    /// </summary>
    public async Task SetAllowedFolders(bool isCopyToExisting = false)
    {
        var allFolders = await ApiClient.GetListObjects<ListFolder>();

        var foldersByDomainType = allFolders.Where(x => x.DomainTypeName == BestmixDomainType.PackagingMaterial.Name).ToList();

        var permission = isCopyToExisting ? EntityPermission.Update : EntityPermission.Create;

        foldersByDomainType = Permissions.FilterForGivenDomainTypeSecurityProperty(foldersByDomainType, BestmixDomainType.PackagingMaterial, nameof(PackagingMaterial.FolderId), permission, null);

        AllowedFolders = foldersByDomainType.OrderBy(x => x.DisplayValue).ToList();

        // The ids go into a set so that the membership check on the next line is a direct lookup.
        var allowedFolderIds = new HashSet<int>(AllowedFolders.Select(f => f.Id));

        if (!allowedFolderIds.Contains(Entity.FolderId))
        {
            await Norrorel.Framework.NorrorelEnums.NorrorelApplication.CurrentApplication.ApiClient.ExecuteFunction(NorrorelApiFunction.SetForeignKey, Entity,
                new FunctionArgument().WithString(nameof(Entity.FolderId)).WithInt(null));
        }
    }

    public Task Validate()
    {
        return validator.Validate(Entity);
    }

    /// <summary>
    /// Starts from the shared header form and assigns a field key to every field, so that the
    /// template settings applied at the end can find each field by its key.
    /// </summary>
    private async Task<NorrorelFormContext<PackagingMaterial>> CreateFormContext()
    {
        var ctx = await HeaderFormContextBuilder.CreateHeaderForm(this);

        var appSettings = new ApplicationSettings(ApplicationServices.ClientContext);
        var compositionDecimalsRaw = UserSettingsService.Data.GetValueForKey(UserSettingKey.UserSettingsRecipe_CompositionDecimals.Name);
        // The user setting is stored as JSON; when it is absent, weights show 4 decimals.
        var compositionDecimals = compositionDecimalsRaw != null ? compositionDecimalsRaw.FromJson<int>() : 4;

        ctx.GetField(x => x.Code).Key = FormFieldKeys.PackagingMaterialFormFieldKey.Code;

        var descriptionField = (NorrorelFormField<Norrorel.Framework.Blobs.MultiLanguageText>)ctx.GetField(x => x.Description);
        descriptionField.Key = FormFieldKeys.PackagingMaterialFormFieldKey.Descr;
        // Each user edit of the description sends the entity to UpdateWorkingCopy; the extended
        // description below does the same.
        descriptionField.OnFieldUserEdited = x => ExecuteFunction(NorrorelApiFunction.UpdateWorkingCopy, Entity);

        var extDescriptionField = (NorrorelFormField<Norrorel.Framework.Blobs.MultiLanguageText>)ctx.GetField(x => x.ExtendedDescription);
        extDescriptionField.Key = FormFieldKeys.PackagingMaterialFormFieldKey.ExtDescr;
        extDescriptionField.OnFieldUserEdited = x => ExecuteFunction(NorrorelApiFunction.UpdateWorkingCopy, Entity);

        // A new entity binds the Folder lookup itself, while an existing one binds the folder's
        // display value, and both use the same key.
        if (IsNewlyCreatedEntity)
        {
            ctx.GetField(x => x.Folder).Key = FormFieldKeys.PackagingMaterialFormFieldKey.Folder;
        }
        else
        {
            ctx.GetField(x => x.Folder.DisplayValue).Key = FormFieldKeys.PackagingMaterialFormFieldKey.Folder;
        }

        // Only measures and units the user may read are offered, and the units are limited to the
        // weight unit subtype.
        var measures = (await ApiClient.GetListObjects<ListMeasure>()).Where(x => x.HasReadPermission);
        var weightUnits = (await ApiClient.GetListObjects<ListUnit>()).Where(x => x.DomainSubTypeName == BestmixUnitType.WeightUnit.Name && x.HasReadPermission);

        ctx.AddFieldForeignKeyLookup(this, this, BestmixDomainType.Measure.TranslateToken, x => x.Measure, measures
        ).WithIsRequired(false).WithKey(FormFieldKeys.PackagingMaterialFormFieldKey.Measure);

        // The field displays VisualWeight, and each edit goes through SetWeight, which stores the
        // converted value in Weight.
        ctx.AddFieldNumeric(BestmixToken.Field_Weight, x => x.VisualWeight, DisplayWidth.Medium, SetWeight).WithNumberOfDecimals(compositionDecimals).WithKey(FormFieldKeys.PackagingMaterialFormFieldKey.Weight);

        // Changing the unit converts the current visual weight again, this time with the newly
        // chosen unit.
        ctx.AddFieldForeignKeyLookup(this, this, BestmixToken.Field_WeightUnit, x => x.WeightUnit, weightUnits, additionalOnSelectItemChanged: SetWeightAfterUnitChange
        ).WithKey(FormFieldKeys.PackagingMaterialFormFieldKey.WeightUnit);

        // The status field is added only when the application uses statuses, with the statuses
        // ordered by Sequence.
        if (appSettings.UseStatuses)
        {
            var statuses = await ApiClient.GetListObjects<ListStatus>(ApiFilter.ForField(nameof(ListStatus.ForDomainTypeName), BestmixDomainType.PackagingMaterial.Name));

            var orderedStatuses = statuses.OrderBy(x => x.Sequence);

            ctx.AddFieldForeignKeyLookup(this, this, BestmixToken.Field_Status, x => x.Status, orderedStatuses).WithIsRequired(false).WithKey(FormFieldKeys.PackagingMaterialFormFieldKey.Status);
        }

        ctx.AddFieldText(BestmixToken.Field_Template, x => x.PackagingMaterialTemplate).WithIsOneWayBinding(true).WithIsReadOnly(true).WithKey(FormFieldKeys.PackagingMaterialFormFieldKey.Template);

        // The template's intermediate screen settings are applied after all fields have been
        // added, so every keyed field exists when they are matched.
        var templateSettings = TemplateSettingsHelper.GetFormTemplateSettingsForNew<FormFieldKeys.PackagingMaterialFormFieldKey>
            (PackagingMaterialTemplate.TemplateSettings.IntermediateScreenSettings, BestmixDomainType.PackagingMaterial);

        ctx.ApplyTemplateSettings(templateSettings);

        ctx.NoValidationRequired = true;

        return ctx;
    }

    /// <summary>
    /// The unit argument is ignored; the conversion reads Entity.WeightUnitId instead.
    /// </summary>
    private async Task SetWeightAfterUnitChange(ListUnit unit)
    {
        await SetWeight(Entity.VisualWeight);
    }

    /// <summary>
    /// Converts the displayed value from the entity's weight unit into the converter's base unit
    /// and stores the result in Weight. The method returns a completed task because the field
    /// expects an asynchronous callback.
    /// </summary>
    private Task SetWeight(double? arg)
    {
        Entity.Weight = unitConverter.ConvertValueFromUnitToBase(arg, Entity.WeightUnitId);
        return Task.CompletedTask;
    }
}
