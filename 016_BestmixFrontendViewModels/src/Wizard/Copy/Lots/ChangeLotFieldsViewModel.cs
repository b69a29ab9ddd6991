/*
 * Drives the last page of a lot copy wizard, where the user edits the lot's fields before the copy
 * is finished. The copy method (to a new lot or to an existing one) sets the header and the
 * new-entity flag at construction, and also changes how the form is built. OnInitialized loads the
 * product list for product-linked lots. OnActivated rebuilds the form and validator only while
 * HasPendingChanges is set, then recalculates the lot's analysis and tolerances whenever a
 * nutrient tolerance table is assigned. Entity is always CopyContext.TargetEntity, so every edit
 * and check applies to the copy target. OnFinish blocks on error-tolerance breaches and asks for
 * confirmation on warning-tolerance breaches before calling the base finish.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Norrorel.Framework;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Frontend.Attributes;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Enums;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Bestmix.Business.Validators;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainObjects.Procision;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Dtos;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.ListObjects.Formulas;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Helpers;
using Bestmix.Frontend.ViewModels.Procision.Lots;
using Bestmix.Frontend.ViewModels.Procision.ProductionOrders;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.DomainObjectInterfaces;
using FormFieldKeys = Bestmix.Domain.NorrorelEnums.FormFieldKeys;
using Norrorel.Framework.Validation;

namespace Bestmix.Frontend.ViewModels.Wizard.Copy.Lots;

[UseViewFrom(typeof(ChangeEntityFieldsViewModel<>))]
public class ChangeLotFieldsViewModel : CopyWizardFinisherPageViewModelBase<Lot>, IHasEntity<Lot>, IHasVersionLinkedToProduct, IHasIncludedProductionOrders, ICanHaveUnlimitedAmounts, IHaveAvailableQuantity
{
    #region Fields

    /// <summary>
    /// Stays null until InitializeView runs with pending changes; replacing it raises FormContext
    /// change notifications.
    /// </summary>
    private NorrorelFormContext2<ChangeLotFieldsViewModel> formContext;
    private WorkingDataSet wds;
    private List<ListProduct> productsFromMaster;
    private bool unlimitedQuantity;
    private bool isUnlimitedQuantityReadOnly;
    private bool isAvailableQuantityReadonly;
    private double? visualAvailableQuantity;
    private bool isNewlyCreatedEntity;

    public NorrorelFormContext2<ChangeLotFieldsViewModel> FormContext
    {
        get => formContext;
        private set
        {
            if (Equals(formContext, value)) return;
            formContext = value;
            OnPropertyChanged(nameof(FormContext));
        }
    }

    public override NorrorelTranslateToken DisplayToken => BestmixDomainType.Lot.TranslateToken;

    private WorkingDataSet Wds
    {
        get => wds;
        set
        {
            if (Equals(wds, value)) return;
            wds = value;
            OnPropertyChanged(nameof(Wds));
        }
    }
    #endregion
    public List<ListProduct> ProductsFromMaster
    {
        get => productsFromMaster;
        set
        {
            if (Equals(productsFromMaster, value)) return;
            productsFromMaster = value;
            // Product is computed from this list, so its notification is raised as well, letting
            // bindings re-read it once the products arrive.
            OnPropertyChanged(nameof(Product));
            OnPropertyChanged(nameof(ProductsFromMaster));
        }
    }

    /// <summary>
    /// Finds the product whose Id matches the lot's LinkedMaterialId. It is null while the list is
    /// unloaded (non-product lots never load it) or when nothing matches.
    /// </summary>
    public ListProduct Product => ProductsFromMaster?.FirstOrDefault(p => p.Id == Entity.LinkedMaterialId);
    public List<ProductionOrder> IncludedProductionOrders => null;
    /// <summary>
    /// False only when ProductMasterId is exactly 0. A null master (or a null Entity) gives true,
    /// and so does any other value; for example, 7 gives true and 0 gives false.
    /// </summary>
    public bool IsVersionSelectionReadOnly => (Entity?.ProductMasterId != null && Entity.ProductMasterId != 0) || (Entity?.ProductMasterId == null);

    /// <summary>
    /// Each read creates a new filter, limiting the offered products to those under the lot's
    /// current product master.
    /// </summary>
    public NorrorelFilter<ListProduct> ProductsFilter => new(x => x.ProductMasterId, NorrorelFilterOperator.Equal, Entity.ProductMasterId);

    public IDisposable CreateButtonBarDisabler() => null;

    /// <summary>
    /// Re-raises the notifications for every property derived from ProductMasterId, and for the
    /// entity's ProductMaster, so bindings pick up the new master.
    /// </summary>
    public void NotifyEntityProductMasterUpdated(bool restorePrevious)
    {
        NotifyOfPropertyChange("IsVersionSelectionReadOnly");
        NotifyOfPropertyChange("ProductsFilter");
        NotifyOfPropertyChange("Product");
        Entity?.NotifyOfPropertyChange("ProductMaster");
    }

    /// <summary>
    /// Product is the only member here that depends on the linked version, so it is the only one
    /// refreshed.
    /// </summary>
    public void NotifyEntityProductVersionUpdated()
    {
        NotifyOfPropertyChange("Product");
    }
    public bool UnlimitedQuantity
    {
        get => unlimitedQuantity;
        set
        {
            if (unlimitedQuantity == value)
            {
                return;
            }
            unlimitedQuantity = value;
            OnPropertyChanged(nameof(UnlimitedQuantity));
        }
    }
    /// <summary>
    /// Refreshes the shown quantity and its read-only state after the entity's unlimited flag
    /// changes. The UnlimitedQuantity property is left as it is.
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
        // The quantity is locked when there is no entity, when the lot is archived, or when its
        // quantity is unlimited.
        IsAvailableQuantityReadonly = Entity == null || Entity.IsArchived || Entity.HasUnlimitedQuantity;
    }
    public bool IsUnlimitedQuantityReadOnly
    {
        get => isUnlimitedQuantityReadOnly;
        set
        {
            if (isUnlimitedQuantityReadOnly == value)
            {
                return;
            }
            isUnlimitedQuantityReadOnly = value;
            OnPropertyChanged(nameof(IsUnlimitedQuantityReadOnly));
        }
    }
    public bool IsAvailableQuantityReadonly
    {
        get => isAvailableQuantityReadonly;
        set
        {
            if (isAvailableQuantityReadonly == value)
            {
                return;
            }
            isAvailableQuantityReadonly = value;
            OnPropertyChanged(nameof(IsAvailableQuantityReadonly));
        }
    }
    public double? VisualAvailableQuantity
    {
        get => visualAvailableQuantity;
        set
        {
            // Equals on nullable doubles treats two nulls as equal, so assigning null over null
            // raises no change event.
            if (Equals(visualAvailableQuantity, value))
            {
                return;
            }
            visualAvailableQuantity = value;
            OnPropertyChanged(nameof(VisualAvailableQuantity));
        }
    }

    private void SetVisualAvailableQuantity()
    {
        VisualAvailableQuantity = Entity.VisualAvailableQuantity;
    }
    #region Construction

    public ChangeLotFieldsViewModel(CopyContext<Lot> copyContext) : base(copyContext)
    {
        // CopyToNew and CopyToExisting each get their own label with the lot type name in lower
        // case; any other copy method leaves Header null.
        Header = CopyContext.CopyMethod == CopyMethod.CopyToNew
            ? BestmixToken.UILabel_NewEntity.WithParamsToLower(BestmixDomainType.Lot.TranslateToken.TokenTranslatedValue)
            : CopyContext.CopyMethod == CopyMethod.CopyToExisting
                ? BestmixToken.UILabel_ExistingEntity.WithParamsToLower(BestmixDomainType.Lot.TranslateToken.TokenTranslatedValue)
                : null;

        IsNewlyCreatedEntity = CopyContext.CopyMethod == CopyMethod.CopyToNew;
    }
    #endregion

    #region NorrorelWizardViewModelBase overrides

    public override async Task OnInitialized()
    {
        // Only lots linked to a product fetch their master's products.
        if (Entity.LinkedMaterialTypeName == BestmixDomainType.Product.Name)
        {
            // Calls GetProductsLinkedToMaster with the ProductMasterId as an int argument and
            // deserializes the JSON result into list items.
            var listProducts = (await ExecuteFunction(ApiFunction.GetProductsLinkedToMaster, new Product(), new FunctionArgument().WithInt(Entity.ProductMasterId)))!.Result.Json.FromJson<List<ListProduct>>();
            ProductsFromMaster = listProducts;
        }
    }

    public override async Task OnActivated()
    {
        // The form is rebuilt only when changes are pending, but the analysis and tolerance
        // functions run on every activation of a lot that has a tolerance table.
        await InitializeView();

        if (Entity.NutrientToleranceTableId.HasValue)
        {
            await ExecuteFunction(ApiFunction.InitializeLotAnalysis, Entity);
            await ExecuteFunction(ApiFunction.CalculateLotTolerance, Entity);
        }
    }
    #endregion
    #region Jobs

    private async Task InitializeView()
    {
        // Reset at the end of this block, so returning to the page without new changes keeps the
        // existing form, validator and field errors.
        if (HasPendingChanges)
        {
            var template = await LoadTemplate();
            // Old field errors are cleared before the new validator subscribes, so errors from an
            // earlier pass do not linger.
            Entity.FieldErrors.Clear();
            SetUnlimitedQuantityFlag();
            SetIsAvailableQuantityReadonly();

            // Once any quantity is allocated (for example 5), the unlimited toggle can no longer
            // be changed.
            IsUnlimitedQuantityReadOnly = Entity.AllocatedQuantity > 0;
            SetVisualAvailableQuantity();

            // The form context is assigned before the validator is created and before the postfix
            // token is applied, because that token call reads FormContext.
            FormContext = await CreateFormContext(template);
            Validator = new LotValidator(this, template);
            Validator.Subscribe(CopyContext.TargetEntity, SubscriptionMode.CheckWhenNoParent);
            HasPendingChanges = false;
            LotFormContextBuilder.SetPostFixToken(CopyContext.TargetEntity.LotPackaging, FormContext);
        }
    }

    private async Task<LotTemplate> LoadTemplate()
    {
        // The target only carries a template reference, so the full LotTemplate is fetched by its
        // Id.
        var listTemplate = CopyContext.TargetEntity.LotTemplate;
        return await ApiClient.Get<LotTemplate>(listTemplate.Id);
    }

    public async Task<NorrorelFormContext2<ChangeLotFieldsViewModel>> CreateFormContext(LotTemplate template)
    {
        var ctx = await HeaderFormContextBuilder.CreateHeaderForm<ChangeLotFieldsViewModel, Lot>(this);

        Wds = new WorkingDataSet(ClientContext);
        ctx.GetField(x => x.Entity.Code).Key = FormFieldKeys.LotFormFieldKey.Code;
        ctx.GetField(x => x.Entity.Description).Key = FormFieldKeys.LotFormFieldKey.Descr;
        ctx.GetField(x => x.Entity.ExtendedDescription).Key = FormFieldKeys.LotFormFieldKey.ExtDescr;
        // For a new lot the Folder field is keyed directly; for an existing target the key goes on
        // the folder's DisplayValue field.
        if (CopyContext.CopyMethod == CopyMethod.CopyToNew)
        {
            ctx.GetField(x => x.Entity.Folder).Key = FormFieldKeys.LotFormFieldKey.Folder;
        }
        else
        {
            ctx.GetField(x => x.Entity.Folder.DisplayValue).Key = FormFieldKeys.LotFormFieldKey.Folder;
        }
        var intermediateSettings = TemplateSettingsHelper.GetFormTemplateSettingsForNew<FormFieldKeys.LotFormFieldKey>(template.TemplateSettings.IntermediateScreenSettings, template.ForDomainType);

        // Marks the quantity fields as locked. An archived lot always counts. An allocated
        // quantity counts only for a lot that is not new: an existing lot with 10 allocated gives
        // true, while a new lot with 10 allocated gives false.
        bool allocated = CopyContext.TargetEntity.IsArchived || (!CopyContext.TargetEntity.IsNew && CopyContext.TargetEntity.AllocatedQuantity > 0);

        // The last argument is the user's price-decimals setting read from JSON, falling back to 2
        // when the setting is absent.
        await LotFormContextBuilder.CreateOrExtendFormContext(ctx,
                                                                            this,
                                                                            intermediateSettings,
                                                                            Wds,
                                                                            true,
                                                                            CopyContext.CopyMethod == CopyMethod.CopyToExisting,
                                                                            CopyContext.TargetEntity.LinkedMaterialTypeName,
                                                                            allocated, UserSettingsService.Data.GetValueForKey(UserSettingKey.UserSettingsGeneral_PriceValuesDecimals.Name)?.FromJson<int>() ?? 2);

        return ctx;
    }

    public override Task<bool> OnFinish()
    {
        //Check on QC tolerances
        if (Entity.NutrientToleranceTableId != null)
        {
            bool warningTolShown = false;

            // Uses the most recently applied overlay analysis, indexed by nutrient. Last throws if
            // there are no overlays, and ToDictionary throws on a repeated NutrientId.
            var lastAppliedSpec_AnalysisDict = Entity.OverlayAnalysisValues.Last().Analysis.ToDictionary(x => x.NutrientId);
            for (int i = 0; i < Entity.ToleranceValues.Count; i++)
            {
                // Tolerance rows with no matching nutrient in the analysis are skipped.
                AnalysisValue analysisValue = lastAppliedSpec_AnalysisDict.GetValueOrDefault(Entity.ToleranceValues[i].NutrientId);
                if (analysisValue is not null)
                {
                    // A breach of the error tolerance on either the product value or the
                    // dry-matter value stops the finish immediately. The message is added to
                    // Errors only if it is not already there, so repeated attempts do not stack
                    // it.
                    if (Entity.ToleranceValues[i].IsOutsideErrorToleranceProduct(analysisValue.ValueOnProduct) ||
                        Entity.ToleranceValues[i].IsOutsideErrorToleranceDM(analysisValue.ValueOnDryMatter))
                    {
                        if (!Errors.Contains(BestmixToken.MsgBox_CopyNotPossibleOutsideLotValues))
                        {
                               Errors.Add(BestmixToken.MsgBox_CopyNotPossibleOutsideLotValues);
                        }
                        return Task.FromResult(false);
                    }
                    // The warning dialog appears at most once per OnFinish. Answering Yes
                    // continues the loop, so later rows are still checked for error breaches but
                    // cannot warn again.
                    if (!warningTolShown && (Entity.ToleranceValues[i].IsOutsideWarningToleranceProduct(analysisValue.ValueOnProduct) || Entity.ToleranceValues[i].IsOutsideWarningToleranceDM(analysisValue.ValueOnDryMatter)))
                    {
                        // A No answer, or a null dialog result, cancels the finish.
                        if (!(DialogProvider.ShowMessageBox(this, BestmixToken.MsgBox_LotValuesOutsideWarningTolerances_Copy, BestmixToken.MsgBox_ToleranceWarning, MsgBoxButton.YesNo, MsgBoxImage.Question) ?? false))
                        {
                            return Task.FromResult(false);
                        }
                        warningTolShown = true;
                    }
                }
            }
        }

        // Reached only when no error breach occurred and any warning was accepted.
        return base.OnFinish();
    } 
    #endregion
    #region IHasUiFunctions

    /// <summary>
    /// The non-generic interface returns the same target lot.
    /// </summary>
    IDomainObject IHasEntity.Entity => Entity;

    public Lot Entity => CopyContext.TargetEntity;
    public bool IsNewlyCreatedEntity
    {
        get => isNewlyCreatedEntity;
        set
        {
            if (isNewlyCreatedEntity == value) return;
            isNewlyCreatedEntity = value;
            OnPropertyChanged(nameof(IsNewlyCreatedEntity));
        }
    }

    /// <summary>
    /// This is the entity's own error collection, which InitializeView clears before validation
    /// restarts.
    /// </summary>
    public NorrorelFieldErrors FieldErrors => Entity.FieldErrors;
    #endregion
}
