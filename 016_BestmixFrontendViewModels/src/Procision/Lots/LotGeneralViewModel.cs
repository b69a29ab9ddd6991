/*
 * Drives the General tab of a lot edit screen: it builds the lot's header form, keeps view copies
 * of the entity's quantity flags, and recalculates tolerance values when the tolerance table or
 * site changes. Setup runs once per opened entity. OnInitialized and OnAfterEntityOpen both call
 * InitializeFormContext, guarded by _isInitialized, and OnBeforeEntityClose disposes the form and
 * clears that flag. InitializeFormContext copies the quantity flags, loads the products of the
 * lot's master when the linked material is a product, and only then builds the form. The parent
 * LotEditViewModel supplies the template and the analysis view model whose tolerances are
 * refreshed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.ListObjects;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Procision;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Dtos;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.ListObjects.Formulas;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.NorrorelEnums.FormFieldKeys;
using Bestmix.Frontend.ViewModels.Helpers;
using Bestmix.Frontend.ViewModels.Procision.ProductionOrders;
using Formulas = Bestmix.Domain.DomainObjects.Formulas;

namespace Bestmix.Frontend.ViewModels.Procision.Lots;

public sealed partial class LotGeneralViewModel : EditViewModelPartBase<Lot>, IHasVersionLinkedToProduct, IHasIncludedProductionOrders, ICanHaveUnlimitedAmounts, IHaveAvailableQuantity, IHasFieldErrors
{
    private NorrorelFormContext2<LotGeneralViewModel> _headerFormContext;
    /// <summary>
    /// Created lazily in CreateFormContext and never cleared, so later opens reuse the same working
    /// data set.
    /// </summary>
    private WorkingDataSet _wds;

    public override NorrorelTranslateToken DisplayToken => NorrorelTranslateToken.Navigation_General;
    public LotEditViewModel LotEditViewModel => ParentViewModel as LotEditViewModel;
    public LotTemplate LotTemplate => LotEditViewModel.LotTemplate;

    public NorrorelFormContext2<LotGeneralViewModel> HeaderFormContext
    {
        get => _headerFormContext;
        set
        {
            if (Equals(_headerFormContext, value))
            {
                return;
            }

            _headerFormContext = value;
            OnPropertyChanged(nameof(HeaderFormContext));
        }
    }

    private WorkingDataSet Wds
    {
        get => _wds;
        set
        {
            if (Equals(_wds, value))
            {
                return;
            }

            _wds = value;
            OnPropertyChanged(nameof(Wds));
        }
    }

    /// <summary>
    /// Set at the start of InitializeFormContext and cleared on entity close, so the form is built
    /// once per opened entity.
    /// </summary>
    private bool _isInitialized;

    private List<ListProduct> _productsFromMaster;

    public List<ListProduct> ProductsFromMaster
    {
        get => _productsFromMaster;
        set
        {
            if (Equals(_productsFromMaster, value))
            {
                return;
            }

            _productsFromMaster = value;
            // Product is derived from this list, so its change is raised as well.
            OnPropertyChanged(nameof(Product));
            OnPropertyChanged(nameof(ProductsFromMaster));
        }
    }

    /// <summary>
    /// Null when the list was never loaded, for example for a non-product material, or when no
    /// entry matches LinkedMaterialId.
    /// </summary>
    public ListProduct Product => ProductsFromMaster?.FirstOrDefault(p => p.Id == Entity.LinkedMaterialId);

    public List<ProductionOrder> IncludedProductionOrders => null;
    /// <summary>
    /// Version selection stays locked until a real master is chosen; both a null id and an id of 0
    /// count as none.
    /// </summary>
    public bool IsVersionSelectionReadOnly => Entity?.ProductMasterId == null || Entity.ProductMasterId == 0;

    /// <summary>
    /// Limits the product choices to those of the lot's current master; each read builds a new
    /// filter from the current id.
    /// </summary>
    public NorrorelFilter<ListProduct> ProductsFilter => new(x => x.ProductMasterId, NorrorelFilterOperator.Equals, Entity.ProductMasterId);

    public IDisposable CreateButtonBarDisabler() => null;

    /// <summary>
    /// Raises the change for every property that depends on the master, then for the entity's
    /// ProductMaster.
    /// </summary>
    public void NotifyEntityProductMasterUpdated(bool restorePrevious)
    {
        NotifyOfPropertyChange(nameof(IsVersionSelectionReadOnly));
        NotifyOfPropertyChange(nameof(ProductsFilter));
        NotifyOfPropertyChange(nameof(Product));
        Entity?.NotifyOfPropertyChange(nameof(Bestmix.Domain.DomainObjects.ProductMaster));
    }

    public void NotifyEntityProductVersionUpdated()
    {
        NotifyOfPropertyChange(nameof(Product));
    }

    public NorrorelFieldErrors FieldErrors => Entity.FieldErrors;

    private bool _unlimitedQuantity;
    public bool UnlimitedQuantity
    {
        get => _unlimitedQuantity;
        set
        {
            if (_unlimitedQuantity == value)
            {
                return;
            }

            _unlimitedQuantity = value;
            OnPropertyChanged(nameof(UnlimitedQuantity));
        }
    }

    /// <summary>
    /// Refreshes the displayed quantity and its read-only state from the entity after its unlimited
    /// flag changes.
    /// </summary>
    public void NotifyEntityUnlimitedQuantityUpdated()
    {
        SetVisualAvailableQuantity();
        SetIsAvailableQuantityReadonly();
    }

    private void SetUnlimitedQuantityFlag()
    {
        UnlimitedQuantity = Entity.HasUnlimitedQuantity;
    }

    private void SetIsAvailableQuantityReadonly()
    {
        // Quantity cannot be edited when there is no entity, when the lot is archived, or when its
        // quantity is unlimited.
        IsAvailableQuantityReadonly = Entity == null || Entity.IsArchived || Entity.HasUnlimitedQuantity;
    }

    private bool _isUnlimitedQuantityReadOnly;
    public bool IsUnlimitedQuantityReadOnly
    {
        get => _isUnlimitedQuantityReadOnly;
        set
        {
            if (_isUnlimitedQuantityReadOnly == value)
            {
                return;
            }

            _isUnlimitedQuantityReadOnly = value;
            OnPropertyChanged(nameof(IsUnlimitedQuantityReadOnly));
        }
    }

    private bool _isAvailableQuantityReadonly;
    public bool IsAvailableQuantityReadonly
    {
        get => _isAvailableQuantityReadonly;
        set
        {
            if (_isAvailableQuantityReadonly == value)
            {
                return;
            }

            _isAvailableQuantityReadonly = value;
            OnPropertyChanged(nameof(IsAvailableQuantityReadonly));
        }
    }

    private double? _visualAvailableQuantity;

    public double? VisualAvailableQuantity
    {
        get => _visualAvailableQuantity;
        set
        {
            // Nullable Equals treats two nulls as equal, so assigning null again raises no change.
            if (_visualAvailableQuantity.Equals(value))
            {
                return;
            }

            _visualAvailableQuantity = value;
            OnPropertyChanged(nameof(VisualAvailableQuantity));
        }
    }

    private void SetVisualAvailableQuantity()
    {
        VisualAvailableQuantity = Entity.VisualAvailableQuantity;
    }

    public override async Task OnInitialized()
    {
        if (_isInitialized)
        {
            return;
        }

        await InitializeFormContext();
    }

    protected override async Task OnBeforeEntityClose()
    {
        await base.OnBeforeEntityClose();
        // The form is disposed before the flag is cleared, so the next open builds a fresh one.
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

    private async Task InitializeFormContext()
    {
        // Set before the first await, so a second entry from the other initialization path returns
        // early instead of building a second form.
        _isInitialized = true;
        SetUnlimitedQuantityFlag();
        SetIsAvailableQuantityReadonly();
        // The unlimited flag locks once any quantity is allocated; a null AllocatedQuantity does
        // not match `> 0`, so it stays editable.
        IsUnlimitedQuantityReadOnly = Entity.AllocatedQuantity is > 0;
        SetVisualAvailableQuantity();

        // Products are loaded before the form is built, so Product can resolve when the form
        // binds.
        if (Entity.LinkedMaterialTypeName == BestmixDomainType.Product.Name)
        {
            await SetProductsFromMaster();
        }

        await CreateFormContext();
    }

    /// <summary>
    /// Builds the header form of an existing lot: the common header fields with their keys, then
    /// the lot fields of the template's intermediate screen settings. An archived or allocated lot
    /// keeps its site.
    /// </summary>
    private async Task CreateFormContext()
    {
        Wds ??= new WorkingDataSet(ClientContext);
        var context = await HeaderFormContextBuilder.CreateHeaderForm<LotGeneralViewModel, Lot>(this);
        // The newly-created state decides how the header field keys are assigned.
        context.AssignFormFieldKeysToHeaderFormContext(IsNewlyCreatedEntity);

        var templateSettings = TemplateSettingsHelper.GetFormTemplateSettingsForEdit<LotFormFieldKey>(
            LotTemplate.TemplateSettings.IntermediateScreenSettings,
            BestmixDomainType.Lot);
        // Key fields are disabled for existing lots, and the site stays fixed once the lot is
        // archived or started. Price decimals come from the user setting and fall back to 2 when
        // it is missing. The two callbacks react to changes of the tolerance table and the site.
        await context.CreateOrExtendFormContext(this, templateSettings, Wds, isForCreate: false,
            disableDomainKeyFields: !IsNewlyCreatedEntity, Entity.LinkedMaterialTypeName,
            doNotChangeSite: Entity.IsArchived || Entity.IsStarted,
            UserSettingsService.Data.GetValueForKey(UserSettingKey.UserSettingsGeneral_PriceValuesDecimals.Name)?.FromJson<int>() ?? 2,
            LotEditViewModel.AnalysisViewModel, ToleranceTableChanged, SiteChanged);

        // Assigned only after the form is fully built, so bindings never see a partial form.
        HeaderFormContext = context;
    }

    private async Task ToleranceTableChanged(ListNutrientToleranceTable selectedNTT)
    {
        // A selected table triggers recalculation. Clearing the selection empties the values and
        // refreshes the analysis view directly.
        if (selectedNTT != null)
        {
            await CalculateToleranceValues();
        }
        else
        {
            Entity.ToleranceValues.Clear();
            LotEditViewModel.AnalysisViewModel.UpdateTolerance();
        }
    }

    private Task SiteChanged()
    {
        // A site change runs the same recalculation against the current table.
        return CalculateToleranceValues();
    }

    private async Task CalculateToleranceValues()
    {
        // Both API calls run only when the value collection exists and a table id is set,
        // calculation before visualization. Otherwise any existing values are cleared.
        if (Entity.ToleranceValues != null && Entity.NutrientToleranceTableId.HasValue)
        {
            await ExecuteFunction(ApiFunction.CalculateLotTolerance, Entity);
            await ExecuteFunction(ApiFunction.VisualizeLotTolerance, Entity);
        }
        else
        {
            Entity.ToleranceValues?.Clear();
        }

        // The analysis view is refreshed on both paths.
        LotEditViewModel.AnalysisViewModel.UpdateTolerance();
    }

    private async Task SetProductsFromMaster()
    {
        // An empty Product gives the call its target type, and the master id is passed as an int
        // argument. The JSON result is deserialized into list products.
        var result = await ExecuteFunction(ApiFunction.GetProductsLinkedToMaster, new Bestmix.Domain.DomainObjects.Formulas.Product(), new FunctionArgument().WithInt(Entity.ProductMasterId));
        ProductsFromMaster = result.Result.Json.FromJson<List<ListProduct>>();
    }

    public override List<string> GetFieldsForValidation()
    {
        // The header form's bound fields, plus price, packaging weight and available quantity,
        // which are always added.
        var result = GetBoundFields(HeaderFormContext);
        result.Add(nameof(Entity.Price));
        result.Add(nameof(Entity.AveragePackagingWeight));
        result.Add(nameof(Entity.AvailableQuantity));
        return result;
    }
}
