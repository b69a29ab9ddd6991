/*
 * Turns the lot held in the shared wizard state into a newly created lot on the server, shows its
 * header form, and saves it when the wizard finishes. OnActivated runs InitializeFormContext,
 * which reads the lot template and sends one chained create request. It puts the returned lot back
 * into the shared state, subscribes a validator to it, builds and extends the form, and sets the
 * available quantity. Entity always reads SharedState.Lot, so replacing that lot changes what
 * every other member works on. OnFinish calls CanFinish, which needs the validator created during
 * activation, to validate and check nutrient tolerances before it calls Save.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Classes.Wizard;
using Norrorel.Framework.Frontend.Enums;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Procision;
using Bestmix.Domain.Dtos;
using Bestmix.Domain.FunctionArguments.Lots;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects.Formulas;
using Bestmix.Frontend.ViewModels.Helpers;
using Bestmix.Frontend.ViewModels.Procision.ProductionOrders;
using Bestmix.Domain.NorrorelEnums.FormFieldKeys;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Business.Validators;

namespace Bestmix.Frontend.ViewModels.Wizard.SaveAsLot;

/// <summary>
/// The view model to save the production product as a new lot.
/// </summary>
public class SaveAsLotViewModel : WizardPageViewModelBase, IWizardFinisher, IHasFieldErrors, IHasEntity<Lot>,
    IHasVersionLinkedToProduct, IHasIncludedProductionOrders, ICanHaveUnlimitedAmounts, IHaveAvailableQuantity
{
    /// <summary>
    /// Starts as true, because this page always creates a new lot.
    /// </summary>
    private bool _isNewlyCreatedEntity = true;
    /// <summary>
    /// Starts as true and is cleared by CanFinish when a tolerance value reports an error; after
    /// that OnFinish no longer calls Save.
    /// </summary>
    private bool _canSave = true;
    private LotTemplate? _lotTemplate;
    /// <summary>
    /// Created in the constructor from ClientContext; it supplies the currency for the new lot and
    /// is passed to the lot form builder.
    /// </summary>
    private WorkingDataSet _wds;
    private List<ListProduct>? _productsFromMaster;
    private INorrorelFormContext? _formContext;
    /// <summary>
    /// Assigned in the constructor, which is why the SharedState getter can use the null-forgiving
    /// operator.
    /// </summary>
    private ISharedLot? _sharedState;
    /// <summary>
    /// Assigned only in InitializeFormContext, so CanFinish depends on the page having been
    /// activated first.
    /// </summary>
    private LotValidator _validator = null!;
    private bool _unlimitedQuantity;
    private bool _isUnlimitedQuantityReadOnly;
    private bool _isAvailableQuantityReadonly;
    /// <summary>
    /// Holds the quantity shown in the form, which can differ from the lot's real amount.
    /// </summary>
    private double? _availableQuantityVisual;

    /// <summary>
    /// Constructor with parameters.
    /// </summary>
    /// <param name="sharedState">
    /// The shared state with the quantity and the lot from the production order.
    /// </param>
    public SaveAsLotViewModel(ISharedLot sharedState)
    {
        // Assigned through the property, so the dependent properties are notified.
        SharedState = sharedState;
        _wds = new WorkingDataSet(ClientContext);
    }

    /// <summary>
    /// Gets the button text of the Finish button.
    /// </summary>
    NorrorelTranslateToken IWizardFinisher.GoToFinishButtonText => BestmixToken.UILabel_Lot;

    /// <summary>
    /// Gets the text of the Finish button.
    /// </summary>
    NorrorelTranslateToken IWizardFinisher.FinishButtonText => NorrorelTranslateToken.Button_Save;

    /// <summary>
    /// Gets the display token.
    /// </summary>
    public override NorrorelTranslateToken DisplayToken => BestmixToken.UILabel_Lot;

    /// <summary>
    /// Gets the field errors of the lot.
    /// </summary>
    public NorrorelFieldErrors? FieldErrors => Entity.FieldErrors;

    /// <inheritdoc />
    bool IWizardFinisher.FinishFast => false;

    /// <summary>
    /// Gets the lot template.
    /// </summary>
    public LotTemplate? LotTemplate
    {
        get => _lotTemplate;
        private set
        {
            // Skips the notification when the same template is assigned again, so bindings do not
            // refresh for no change.
            if (Equals(_lotTemplate, value))
            {
                return;
            }

            _lotTemplate = value;
            OnPropertyChanged(nameof(LotTemplate));
        }
    }

    /// <inheritdoc />
    public Lot Entity => SharedState.Lot;

    /// <summary>
    /// Flag indicating whether the lot is new or not.
    /// </summary>
    public bool IsNewlyCreatedEntity
    {
        get => _isNewlyCreatedEntity;
        set
        {
            if (_isNewlyCreatedEntity == value)
            {
                return;
            }

            _isNewlyCreatedEntity = value;
            OnPropertyChanged(nameof(IsNewlyCreatedEntity));
        }
    }

    /// <summary>
    /// The non-generic interface returns the same lot as the typed Entity property.
    /// </summary>
    IDomainObject IHasEntity.Entity => Entity;

    /// <inheritdoc />
    double? IHaveAvailableQuantity.VisualAvailableQuantity
    {
        // Forwards to the public property, so a write through the interface raises the same change
        // notification.
        get => VisualAvailableQuantity;
        set => VisualAvailableQuantity = value;
    }

    private bool CanSave
    {
        get => _canSave;
        set
        {
            if (_canSave == value)
            {
                return;
            }

            _canSave = value;
            OnPropertyChanged(nameof(CanSave));
        }
    }

    /// <summary>
    /// Gets or sets the list with all available products.
    /// </summary>
    public List<ListProduct>? ProductsFromMaster
    {
        get => _productsFromMaster;
        set
        {
            if (Equals(_productsFromMaster, value))
            {
                return;
            }

            _productsFromMaster = value;
            // Product and IsVersionSelectionReadOnly are computed from this list, so they are
            // re-notified whenever the list is replaced.
            OnPropertyChanged(nameof(Product));
            OnPropertyChanged(nameof(IsVersionSelectionReadOnly));
            OnPropertyChanged(nameof(ProductsFromMaster));
        }
    }

    /// <summary>
    /// Gets the current version.
    /// </summary>
    public ListProduct? Product => ProductsFromMaster?.FirstOrDefault(p => p.Id == Entity.LinkedMaterialId);

    /// <summary>
    /// Gets the list with all selected production orders.
    /// </summary>
    public List<ProductionOrder>? IncludedProductionOrders => null;

    /// <inheritdoc />
    public bool IsVersionSelectionReadOnly => Entity?.ProductMasterId is null or 0 || ProductsFromMaster.IsNullOrEmpty();

    /// <summary>
    /// Gets the filter for the products.
    /// </summary>
    public NorrorelFilter<ListProduct> ProductsFilter => new(x => x.ProductMasterId,
        NorrorelFilterOperator.Equals,Entity.ProductMasterId);

    /// <summary>
    /// Returns no button bar disabler.
    /// </summary>
    public IDisposable? CreateButtonBarDisabler() => null;

    /// <summary>
    /// Gets or sets the form context.
    /// </summary>
    public INorrorelFormContext? FormContext
    {
        get => _formContext;
        set
        {
            if (Equals(_formContext, value))
            {
                return;
            }

            _formContext = value;
            OnPropertyChanged(nameof(FormContext));
        }
    }

    /// <summary>
    /// Gets or sets the shared state with the lot and the quantity from the production order.
    /// </summary>
    public ISharedLot SharedState
    {
        get => _sharedState!;
        set
        {
            if (Equals(_sharedState, value))
            {
                return;
            }

            _sharedState = value;
            // Entity, FieldErrors, Product, IsVersionSelectionReadOnly, ProductsFilter and
            // HasValidationErrors all read through the shared lot, so replacing the state
            // re-notifies each of them.
            OnPropertyChanged(nameof(Entity));
            OnPropertyChanged(nameof(FieldErrors));
            OnPropertyChanged(nameof(FieldErrors));
            OnPropertyChanged(nameof(Product));
            OnPropertyChanged(nameof(IsVersionSelectionReadOnly));
            OnPropertyChanged(nameof(ProductsFilter));
            OnPropertyChanged(nameof(HasValidationErrors));
            OnPropertyChanged(nameof(SharedState));
        }
    }

    /// <inheritdoc />
    public override bool HasValidationErrors => Entity?.IsValid != true;

    /// <inheritdoc />
    public void NotifyEntityProductMasterUpdated(bool restorePrevious)
    {
        // The read-only flag, the filter and the selected product all depend on
        // Entity.ProductMasterId, so all three are refreshed after the master changes.
        NotifyOfPropertyChange(nameof(IsVersionSelectionReadOnly));
        NotifyOfPropertyChange(nameof(ProductsFilter));
        NotifyOfPropertyChange(nameof(Product));
        // Also lets the lot's own bindings refresh ProductMaster; the null-conditional call skips
        // this when there is no lot.
        Entity?.NotifyOfPropertyChange(nameof(Lot.ProductMaster));
    }

    /// <summary>
    /// Notifies the UI of the product version
    /// </summary>
    public void NotifyEntityProductVersionUpdated() => NotifyOfPropertyChange(nameof(Product));

    /// <summary>
    /// Current value for the unlimited quantity.
    /// </summary>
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
    /// Informs the UI of the changed unlimited quantity.
    /// </summary>
    public void NotifyEntityUnlimitedQuantityUpdated()
    {
        // Reads the visual quantity from the entity first, then recomputes whether the quantity
        // field may be edited.
        SetVisualAvailableQuantity();
        SetIsAvailableQuantityReadonly();
    }

    private void SetUnlimitedQuantityFlag()
    {
        UnlimitedQuantity = Entity.HasUnlimitedQuantity;
    }

    private void SetIsAvailableQuantityReadonly()
    {
        // Locked when there is no lot, when the lot is archived or when its quantity is unlimited;
        // for example, an active lot with HasUnlimitedQuantity true becomes read-only.
        IsAvailableQuantityReadonly = Entity is null || Entity.IsArchived || Entity.HasUnlimitedQuantity;
    }

    /// <summary>
    /// Read only flag for unlimited quantity.
    /// </summary>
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

    /// <summary>
    /// Read only flag for quantity.
    /// </summary>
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

    /// <summary>
    /// Shows the value of the quantity. This value could be different than the real value if a limit is set.
    /// </summary>
    public double? VisualAvailableQuantity
    {
        get => _availableQuantityVisual;
        set
        {
            // The static object comparison treats two nulls as equal, so assigning null over null,
            // or 5.0 over 5.0, raises no notification.
            if (double.Equals(_availableQuantityVisual, value))
            {
                return;
            }

            _availableQuantityVisual = value;
            OnPropertyChanged(nameof(VisualAvailableQuantity));
        }
    }

    private void SetVisualAvailableQuantity()
    {
        // Copies the entity's display value and not its real amount.
        VisualAvailableQuantity = Entity.VisualAvailableQuantity;
    }

    /// <inheritdoc />
    public override async Task OnActivated()
    {
        await InitializeFormContext();
    }

    private async Task InitializeFormContext()
    {
        // The template is loaded first because its optional foreign keys and screen settings are
        // used further down; this assumes a template is returned for the lot's TemplateId.
        LotTemplate = await ApiClient.Get<LotTemplate>(SharedState.Lot.TemplateId);
        // Carries the material, product master, analysis and descriptions of the production order
        // lot; it assumes that lot has a Product.
        var initializeLotFromProductionOrderArg =
            new InitializeLotFromProductionOrderArg(SharedState.Lot.LinkedMaterialId, SharedState.Lot.Product!.ProductMasterId,
                SharedState.Lot.Analysis, SharedState.Lot.Description,SharedState.Lot.ExtendedDescription);
        // Foreign keys are set by passing the property name as text and the id as an integer.
        var setFolder = new ApiFunctionWithArgument(NorrorelApiFunction.SetForeignKey,
            new FunctionArgument
            {
                String = nameof(SharedState.Lot.FolderId),
                Int = SharedState.Lot.FolderId
            });
        var createFromTemplate = new ApiFunctionWithArgument(NorrorelApiFunction.SetForeignKey,
            new FunctionArgument
            {
                String = nameof(SharedState.Lot.TemplateId),
                Int = SharedState.Lot.TemplateId
            });
        // Entity is still the lot from the production order here, so its code is copied onto the
        // new lot.
        var setCode = new ApiFunctionWithArgument(NorrorelApiFunction.SetCode,
            new FunctionArgument { String = Entity.Code });
        // The currency comes from the working data set, not from the source lot.
        var setCurrency = new ApiFunctionWithArgument(NorrorelApiFunction.SetForeignKey,
            new FunctionArgument { String = nameof(Entity.CurrencyId), Int = _wds.CurrencyId });

        var setPrice = new ApiFunctionWithArgument(ApiFunction.LotSetPrice,
            new FunctionArgument { Double = SharedState.Lot.Price });

        var prepare = new ApiFunctionWithArgument(ApiFunction.InitializeLotFromProductionOrder,
            new FunctionArgument() { Json = initializeLotFromProductionOrderArg.ToJson() });
        // The operations run in list order, so initialising from the production order comes before
        // the folder, template, code, currency and price are set.
        var operations = new List<ApiFunctionWithArgument>
        {
            prepare, setFolder, createFromTemplate, setCode, setCurrency, setPrice
        };
        // Template keys are added only when present; for example, a SiteId of 7 appends
        // SetForeignKey("SiteId", 7), while a null StatusId appends nothing.
        AddFkIfNotNull(operations, nameof(LotTemplate.SiteId), LotTemplate.SiteId);
        AddFkIfNotNull(operations, nameof(LotTemplate.NutrientToleranceTableId), LotTemplate.NutrientToleranceTableId);
        AddFkIfNotNull(operations, nameof(LotTemplate.StatusId), LotTemplate.StatusId);
        AddFkIfNotNull(operations, nameof(LotTemplate.LotPackagingId), LotTemplate.LotPackagingId);

        // The operations are composed into a single chained argument, so the lot is created and
        // configured in one Create call.
        var createOperations = new ApiFunctionWithArgumentCollection(operations.ToArray());
        // From here on, Entity and SharedState.Lot refer to the newly created lot.
        SharedState.Lot = await ApiClient.Create<Lot>(createOperations.ComposeChainedFunctionArgument());
        // The validator is created after the create call, so it subscribes to the new lot and not
        // to the source lot.
        _validator = new LotValidator(this, LotTemplate);
        _validator.Subscribe(Entity);

        NorrorelFormContext2<SaveAsLotViewModel> context = await new Bestmix.Frontend.ViewModels.Builders.HeaderFormContextBuilder().CreateHeaderForm<SaveAsLotViewModel, Lot>(this);
        // Form field keys let the template settings applied below address each header field.
        context.GetField(x => x.Entity.Code).Key = LotFormFieldKey.Code;
        var descriptionField = (NorrorelFormField<Norrorel.Framework.Blobs.MultiLanguageText>)context.GetField(x => x.Entity.Description);
        descriptionField.Key = LotFormFieldKey.Descr;
        // Each user edit of the description is sent at once as an update of the server working
        // copy.
        descriptionField.OnFieldUserEdited = async (_) =>
        {
            await ExecuteFunction(NorrorelApiFunction.UpdateWorkingCopy, Entity);
        };
        var extendedDescriptionField = (NorrorelFormField<Norrorel.Framework.Blobs.MultiLanguageText>)context.GetField(x => x.Entity.ExtendedDescription);
        extendedDescriptionField.Key = LotFormFieldKey.ExtDescr;
        extendedDescriptionField.OnFieldUserEdited = async (_) =>
        {
            await ExecuteFunction(NorrorelApiFunction.UpdateWorkingCopy, Entity);
        };
        context.GetField(x => x.Entity.Folder).Key = LotFormFieldKey.Folder;

        // Uses the template's intermediate screen settings to choose the fields shown for a new
        // lot.
        List<NorrorelFormTemplateSetting>? formTemplateSettings =
            TemplateSettingsHelper.GetFormTemplateSettingsForNew<LotFormFieldKey>(
                LotTemplate.TemplateSettings.IntermediateScreenSettings,
                LotTemplate.ForDomainType);
        // The price decimals come from the user setting and fall back to 2 when that setting is
        // missing.
        await LotFormContextBuilder.CreateOrExtendFormContext(context, this, formTemplateSettings, _wds, true,
            false,
            Entity.LinkedMaterialTypeName, false,
            UserSettingsService.Data.GetValueForKey(UserSettingKey.UserSettingsGeneral_PriceValuesDecimals.Name)?.FromJson<int>()
                                                  ?? 2);

        // The production order quantity is written to the created lot through the API, and the
        // displayed value is then set to the same number.
        await ExecuteFunction(ApiFunction.SetLotAvailableQuantity, SharedState.Lot,
            new FunctionArgument { Double = SharedState.Quantity });
        VisualAvailableQuantity = SharedState.Quantity;

        // Assigned last, so the view receives the form only after every field and value is set up.
        FormContext = context;
    }

    /// <summary>
    /// Appends a SetForeignKey operation only when the id has a value, so unset template keys leave
    /// the lot's defaults as they are.
    /// </summary>
    private void AddFkIfNotNull(List<ApiFunctionWithArgument> ops, string fieldName, int? value)
    {
        if (value == null)
        {
            return;
        }

        ops.Add(new ApiFunctionWithArgument(NorrorelApiFunction.SetForeignKey,
            new FunctionArgument { String = fieldName, Int = value.Value }));
    }

    private async Task<bool> CanFinish()
    {
        // Errors from an earlier attempt are cleared, so only the messages of this attempt remain.
        Errors.Clear();
        await _validator.Validate(Entity);
        // This is true when there is no lot or when IsValid is not true after validation.
        if (HasValidationErrors)
        {
            Errors.Add(BestmixToken.UILabel_FillInRequiredFields);
            ShowSaveFailedMessage(Entity);

            return false;
        }

        // Tolerance checks run only for lots with a tolerance table: analysis is initialised
        // first, then tolerances are calculated and visualised, each step reading the previous
        // result.
        if (Entity.NutrientToleranceTableId.HasValue)
        {
            await ExecuteFunction(ApiFunction.InitializeLotAnalysis, Entity);
            await ExecuteFunction(ApiFunction.CalculateLotTolerance, Entity);
            await ExecuteFunction(ApiFunction.VisualizeLotTolerance, Entity);
            if (Entity.ToleranceValues.IsNotNullOrEmpty())
            {
                bool warningShown = false;
                // The first value with an error ends the loop, while at most one warning prompt is
                // shown.
                foreach (ToleranceValue toleranceValue in Entity.ToleranceValues)
                {
                    if (toleranceValue!.DisplayMaxErrorDM != null || toleranceValue.DisplayMaxErrorProduct != null ||
                        toleranceValue.DisplayMinErrorDM != null || toleranceValue.DisplayMinErrorProduct != null)
                    {
                        DialogProvider.ShowMessageBox(this, BestmixToken.ErrMsg_NutrientToleranceTableHasErrors,
                            NorrorelTranslateToken.MsgBox_SaveFailedTitle, MsgBoxButton.OK, MsgBoxImage.Error);
                        // Returning true with CanSave false makes OnFinish finish without calling
                        // Save.
                        CanSave = false;

                        return true;
                    }

                    if (!warningShown && (toleranceValue!.DisplayMaxWarningDM != null || toleranceValue.DisplayMaxWarningProduct != null ||
                        toleranceValue.DisplayMinWarningDM != null || toleranceValue.DisplayMinWarningProduct != null))
                    {
                        // A Yes/No prompt is shown; only an explicit No stops the finish.
                        bool? result = DialogProvider.ShowMessageBox(this,
                            BestmixToken.WarnMsg_NutrientToleranceTableHasWarnings,
                            NorrorelTranslateToken.MsgBox_SaveFailedTitle, MsgBoxButton.YesNo, MsgBoxImage.Warning);
                        // Yes (true) or a closed dialog (null) continues with the remaining
                        // values; only false returns.
                        if (result != null && result==false)
                        {
                            return false;
                        }

                        // Later values are still checked for errors.
                        warningShown = true;
                    }
                }
            }
        }

        return true;
    }

    async Task<bool> IWizardFinisher.OnFinish()
    {
        if (await CanFinish())
        {
            // Save is called only while CanSave is true, and its Success value decides whether the
            // wizard may close.
            return !CanSave || (await ExecuteFunction(NorrorelApiFunction.Save, Entity)).Success;
        }

        // If CanFinish fails, the wizard stays open and nothing is saved.
        return false;
    }
}
