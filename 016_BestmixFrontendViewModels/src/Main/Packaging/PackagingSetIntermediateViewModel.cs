/*
 * Wraps one PackagingSet for editing or read-only display in a form. The constructor only stores
 * the entity and flags, and Initialize must be awaited before Validate or any field callback runs:
 * it builds the unit converter, clears field errors, builds the form context and subscribes a
 * validator to the entity. When editable, the weight and unit callbacks turn the shown weight into
 * the entity's base weight, mark the entity dirty and raise change notices that drive the dynamic
 * required and read-only rules. When not editable, every field is a read-only one-way binding.
 */
using System.ComponentModel;
using System.Linq.Expressions;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Blobs;
using Bestmix.Business.Calculation;
using Bestmix.Business.Helpers.UnitConverter;
using Bestmix.Business.SharedFunctionExecutors;
using Bestmix.Business.Validators;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Validation;
using Bestmix.Frontend.ViewModels.Builders;
using System.Threading.Tasks;
using Norrorel.Framework.Extensions;

namespace Bestmix.Frontend.ViewModels.Main.Packaging;

public class PackagingSetIntermediateViewModel : ViewModelBase, IHasEntity<PackagingSet>
{
    /// <summary>
    /// These three fields stay null until Initialize assigns them, so calling Validate or changing
    /// the weight before Initialize dereferences null.
    /// </summary>
    private PackagingSetValidator _validator = null!;
    private UnitConverter _unitConverter = null!;
    private NorrorelFormContext<PackagingSet> _formContext = null!;
    private readonly Action<PackagingSet>? _onDefaultPackagingSetChanged;
    private readonly bool _isLiquidRecipe;
    private readonly bool _isEditable;

    public PackagingSet Entity { get; }

    IDomainObject IHasEntity.Entity => Entity;

    private bool _isNewlyCreatedEntity;
    public bool IsNewlyCreatedEntity
    {
        get => _isNewlyCreatedEntity;
        set
        {
            if (_isNewlyCreatedEntity == value) return;
            _isNewlyCreatedEntity = value;
            NotifyOfPropertyChange(() => IsNewlyCreatedEntity);
        }
    }

    public NorrorelFormContext<PackagingSet> FormContext
    {
        get => _formContext;
        set
        {
            if (Equals(_formContext, value)) return;
            _formContext = value;
            NotifyOfPropertyChange(() => FormContext);
        }
    }

    /// <summary>
    /// Once the set is the default, its checkbox becomes read-only, so it cannot be unticked from
    /// this form.
    /// </summary>
    public bool IsDefaultReadOnly => Entity.Default;
    /// <summary>
    /// The weight unit is required only while a base weight is stored, which SetWeight decides.
    /// </summary>
    public bool IsWeightUnitRequired => Entity.Weight.HasValue;
    public bool IsFormReadOnly => !_isEditable;
    
    public PackagingSetIntermediateViewModel(PackagingSet entity, bool isLiquidRecipe, Action<PackagingSet>? onDefaultPackagingSetChanged = null, bool isEditable = true)
    {
        Entity = entity;
        // Read once at construction; later changes to Entity.IsNew do not update it.
        IsNewlyCreatedEntity = Entity.IsNew;
        _onDefaultPackagingSetChanged = onDefaultPackagingSetChanged;
        _isLiquidRecipe = isLiquidRecipe;
        _isEditable = isEditable;
    }

    public async Task Initialize()
    {
        _unitConverter = await UnitConverterFactory.BuildUnitConverter(new BestmixSharedBusinessServices(SharedBusinessServices), null);
        // Errors are cleared before the validator subscribes to the entity.
        Entity.FieldErrors.Clear();
        FormContext = await CreateFormContext();
        _validator = new PackagingSetValidator(this);
        _validator.Subscribe(Entity);
    }

    public Task Validate()
    {
        return _validator.Validate(Entity);
    }

    private async Task<NorrorelFormContext<PackagingSet>> CreateFormContext()
    {
        var decimalsSetting = UserSettingsService.Data.GetValueForKey(UserSettingKey.UserSettingsRecipe_CompositionDecimals.Name);
        // With no stored user setting, four decimals are shown; otherwise the setting's JSON is
        // read as an int.
        var decimals = decimalsSetting == null ? 4 : decimalsSetting.FromJson<int>();
        var formContext = new NorrorelFormContext<PackagingSet>(this);

        var units = await ApiClient.GetListObjects<ListUnit>();

        // The lookup offers weight units, and for liquid recipes the OR clause also admits volume
        // units.
        NorrorelFilter<ListUnit> unitFilter = new(x => x.DomainSubTypeName, NorrorelFilterOperator.EqualTo, BestmixUnitType.WeightUnit.Name);
        if (_isLiquidRecipe) unitFilter.AddFilterField(NorrorelBooleanOperator.OR, x => x.DomainSubTypeName, NorrorelFilterOperator.EqualTo, BestmixUnitType.VolumeUnit.Name);

        if (_isEditable)
        {
            formContext.AddFieldMultiLanguage(NorrorelTranslateToken.Field_Description, x => x.Description, DisplayWidth.W600, OnDescriptionChanged).WithDynamicIsReadOnly(() => IsFormReadOnly);
            // The field binds the shown weight, while SetWeight writes the base-unit value to
            // Entity.Weight.
            formContext.AddFieldNumeric(BestmixToken.Field_RecipeWeight, x => x.VisualWeight, DisplayWidth.W300, SetWeight).WithNumberOfDecimals(decimals).WithDynamicIsReadOnly(() => IsFormReadOnly);
            formContext.AddFieldForeignKeyLookup(this, this, BestmixToken.Field_WeightUnit, x => x.WeightUnit, units, unitFilter, additionalOnSelectItemChanged: SetWeightAfterUnitChange).WithDisplayWidth(DisplayWidth.W300).WithDynamicIsRequired(() => IsWeightUnitRequired).WithDynamicIsReadOnly(() => IsFormReadOnly);
            // This checkbox follows IsDefaultReadOnly rather than IsFormReadOnly.
            formContext.AddFieldCheckBox(BestmixToken.Field_Default, x => x.Default, OnDefaultChanged).WithDynamicIsReadOnly(() => IsDefaultReadOnly);
        }
        else
        {
            formContext.AddFieldText(NorrorelTranslateToken.Field_Description, x => x.DescriptionText, DisplayWidth.W600).WithIsReadOnly().WithIsOneWayBinding();
            formContext.AddFieldNumeric(BestmixToken.Field_ProductWeight, x => x.VisualWeight, DisplayWidth.W300).WithNumberOfDecimals(decimals).WithIsOneWayBinding().WithIsReadOnly();
            formContext.AddFieldText(BestmixToken.Field_WeightUnit, x => x.WeightUnit.DescriptionOrNoDescription, DisplayWidth.W300).WithIsOneWayBinding().WithIsReadOnly();
        }
        formContext.Entity = Entity;
        return formContext;
    }

    private Task OnDescriptionChanged(MultiLanguageText text)
    {
        MakeDirty();
        return Task.CompletedTask;
    }

    private Task OnDefaultChanged(bool isDefault)
    {
        Entity.Default = isDefault;
        // Entity.Default is set first, so the callback's receiver sees the new value.
        _onDefaultPackagingSetChanged?.Invoke(Entity);
        // Raised so the checkbox re-evaluates its read-only state after the change.
        NotifyOfPropertyChange(() => IsDefaultReadOnly);
        MakeDirty();
        return Task.CompletedTask;
    }

    private async Task SetWeightAfterUnitChange(ListUnit unit)
    {
        // The shown number is kept and reconverted with the new unit, so a shown 5 becomes Weight
        // = 5 converted from the newly selected unit to the base unit.
        await SetWeight(Entity.VisualWeight);
        MakeDirty();
    }

    private Task SetWeight(double? visualWeight)
    {
        // The conversion uses WeightUnitId, so the unit must already be set on the entity before
        // this runs.
        Entity.Weight = _unitConverter.ConvertValueFromUnitToBase(visualWeight, Entity.WeightUnitId);
        // Weight may have switched between having a value and none, which changes whether the unit
        // is required.
        NotifyOfPropertyChange(() => IsWeightUnitRequired);
        MakeDirty();
        return Task.CompletedTask;
    }

    private void MakeDirty()
    {
        Entity.MakeDirty();
    }
}
