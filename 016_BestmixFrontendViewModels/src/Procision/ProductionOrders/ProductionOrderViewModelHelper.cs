/*
 * Builds and drives the production order forms. The header holds code, descriptions, folder, type,
 * template, product master and version, sequence and memo. The parameter form holds price list,
 * line, date, quantities, batches and optimization, and every field is wired to a change handler.
 * The handlers send each edit to the entity through shared or API functions and then recompute
 * dependent state. Changing the master, the version or the production date selects a product
 * version, verifies it, applies its constraints and parameter values to the main order and its
 * includes, and narrows production lines to the product's site. CreateHeaderForm must run before
 * ExtendEntityHeaderFormContext, which gives keys to the fields it added, and one static flag
 * shared by all callers lets ProductVersionChanged accept an unchanged product id while a version
 * selection runs with isContextSelected set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using System.Windows.Input;
using Norrorel.Framework;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.ApiInterfaces;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainMetaModel;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Enums;
using Norrorel.Framework.Frontend.Interfaces.Other;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Frontend.ViewModels.CommonDialogs;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Procision;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Dtos.Procision;
using Bestmix.Domain.FunctionArguments.ProductionOrders;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.ListObjects.Formulas;
using Bestmix.Domain.ListObjects.Procision;
using Bestmix.Domain.SharedFunctions;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;
using Bestmix.Frontend.ViewModels.Interfaces;
using Bestmix.Frontend.ViewModels.Helpers;
using Bestmix.Frontend.ViewModels.Procision.ProductionOrders.SharedState;
using Newtonsoft.Json;
using static Bestmix.Domain.TranslateTokens.BestmixToken;
using FormFieldKeys = Bestmix.Domain.NorrorelEnums.FormFieldKeys;

namespace Bestmix.Frontend.ViewModels.Procision.ProductionOrders;

public static class ProductionOrderViewModelHelper
{
    /// <summary>
    /// Threshold below which an entered quantity counts as cleared. Values under 0.000001, such as
    /// 0 or any negative number, reset the field to null. A null input compares false against it,
    /// so null takes the normal path instead.
    /// </summary>
    private const double _tol = 0.000001;
    
    /// <summary>
    /// Static, so it is shared by every view model that uses this helper. SelectValidProductVersion
    /// sets it to its isContextSelected argument while the version selection runs and resets it to
    /// false afterwards. While it is true, ProductVersionChanged handles a product even when its id
    /// equals the entity's current ProductId.
    /// </summary>
    private static bool _updateProductVersion;

    /// <summary>
    /// Derives a per-template user setting key in the production order category by appending the
    /// template id to the given key's name. For a key named Layout and template 12, the name
    /// becomes Layout_12, so each template keeps its own settings under the same base key.
    /// </summary>
    public static NorrorelUserSettingKey GetOrCreateUserTemplateKey(NorrorelUserSettingKey userSettingKey, int templateId)
    {
        return NorrorelUserSettingKey.GetOrCreateKey(BestmixUserSettingCategory.ProductionOrder,
            $"{userSettingKey.Name}_{templateId}");
    }
    
    public static ProductionOrdersInitializationData MapToProductionOrdersInitializationData(OpenProductionOrdersResult openProductionOrderResult, List<ListSite> sites)
    {
        // Delegates to the business-layer helper; no mapping happens here.
        return Bestmix.Business.Helpers.Procision.ProductionOrders.ProductionOrderInitializationHelper.MapToProductionOrdersInitializationData(openProductionOrderResult, sites);
    }
    
    /// <summary>
    /// Builds the header form for a production order view model. An included order shows its
    /// product's code and descriptions read-only instead of its own, and only a main order gets the
    /// folder lookup and a default focus. TEntity decides only which field groups appear, through
    /// the interfaces it implements.
    /// </summary>
    public static async Task<NorrorelFormContext2<TViewModel>> CreateHeaderForm<TViewModel, TEntity>(TViewModel viewModel)
        where TViewModel : ViewModelBase, IHasEntity<ProductionOrder>
    {
        var ctx = new NorrorelFormContext2<TViewModel>(viewModel);
        var domainType = NorrorelDomainType.GetByType<TEntity>();
        var domainObjectType = typeof(TEntity);
        // Read once; the field set built below is chosen from this value and does not change if
        // IsInclude changes later.
        var isInclude = viewModel.Entity.IsInclude;
        
        if (domainObjectType.Is<IHasCode>())
        {
            // An include binds to ProductCode and is never editable. A main order binds to its own
            // Code, which is editable only while the entity is newly created.
            var code = isInclude
                ? ctx.AddFieldText(NorrorelTranslateToken.Field_Code, x => x.Entity.ProductCode, DisplayWidth.Small)
                    .WithIsReadOnly(true)
                : ctx.AddFieldText(NorrorelTranslateToken.Field_Code, x => x.Entity.Code, DisplayWidth.Small)
                    .WithIsReadOnly(!viewModel.IsNewlyCreatedEntity);
                        
            // One-way binding means the typed code reaches the entity through OnFieldUserEditing
            // and SetCode below. The one-time flag is set for new entities, and edits are
            // delivered with a 500 ms binding delay.
            code.IsOneWayBinding = true;
            code.IsOneTimeBinding = viewModel.IsNewlyCreatedEntity;
            code.BindingDelayInMilliseconds = 500;
            code.OnFieldUserEditing = async code =>
            {
                // Only a new entity's code is sent. With a null entity, the ?? true makes this
                // return as well.
                if (viewModel.Entity?.IsNotNew ?? true)
                {
                    return;
                }

                // An unchanged code is not sent again, which saves a server call when the delayed
                // edit carries the same text.
                if (viewModel.Entity?.Code == code)
                {
                    return;
                }

                // The busy indicator is disposed when the using block ends, whether SetCode
                // finishes or throws.
                using (new BusyIndicator(viewModel))
                {
                    await NorrorelApplication.CurrentApplication.ApiClient.ExecuteFunction(NorrorelApiFunction.SetCode, viewModel.Entity, new FunctionArgument().WithString(code));
                }
            };
            if (isInclude is false)
            {
                // Only main orders whose view model supports code changes get the edit button. Its
                // command opens the change-code dialog on the current entity, its can-execute
                // check requires Update permission on that entity, and its visibility is
                // re-evaluated from AllowChangeCode.
                if (viewModel is IHasChangeCode hasChangeCode)
                {
                    // If no builders are registered, the null-conditional leaves the command null.
                    code.EditButtonDialogCommand = ViewModelBase.Builders?.CommandBuilder.Create(() =>
                    {
                        var dialogViewModel = new ChangeCodeDialogViewModel<ProductionOrder>(viewModel)
                        {
                            Entity = viewModel.Entity,
                        };

                        ViewModelBase.ApplicationServices.DialogProvider.ShowDialog(dialogViewModel);
                    }, () => {
                        return viewModel.ClientContext.Permissions.HasDataPermission(viewModel.Entity, EntityPermission.Update);
                    });
                    code.EditButtonIsEnabled = true;
                    code.EditButtonDynamicIsVisible = () => hasChangeCode.AllowChangeCode;
                }
            }
        }
        
        if (domainObjectType.Is<IHasMultiLanguageDescriptions>())
        {
            // In this branch WithIsReadOnly and WithIsOneWayBinding receive false, and in the
            // include branch they receive true. Include descriptions are therefore display-only
            // bindings to the product's texts.
            if (isInclude is false)
            {
                ctx.AddFieldMultiLanguage(NorrorelTranslateToken.Field_Description, x => x.Entity.Description, DisplayWidth.Large)
                    .WithIsReadOnly(isInclude)
                    .WithIsOneWayBinding(isInclude);
                ctx.AddFieldMultiLanguage(NorrorelTranslateToken.Field_ExtendedDescription, x => x.Entity.ExtendedDescription, DisplayWidth.Large)
                    .WithIsReadOnly(isInclude)
                    .WithIsOneWayBinding(isInclude);
            }
            else
            {
                ctx.AddFieldMultiLanguage(NorrorelTranslateToken.Field_Description, x => x.Entity.ProductDescription, DisplayWidth.Large)
                    .WithIsReadOnly(isInclude)
                    .WithIsOneWayBinding(isInclude);
                ctx.AddFieldMultiLanguage(NorrorelTranslateToken.Field_ExtendedDescription, x => x.Entity.ProductExtendedDescription, DisplayWidth.Large)
                    .WithIsReadOnly(isInclude)
                    .WithIsOneWayBinding(isInclude);
            }
        }
        
        // The folder lookup and the default focus are set only for main orders; an include has
        // neither.
        if (isInclude is false)
        {
            if (domainObjectType.Is<IHasFolder>())
            {
                await AddFolderFieldToHeaderContext<TViewModel, TEntity>(viewModel, domainType, ctx, domainObjectType);
            }

            SetHeaderContextDefaultFocus(viewModel, domainObjectType, ctx);
        }

        return ctx;
    }
    
    /// <summary>
    /// Adds the folder lookup, limited to folders of the entity's domain type. The folders offered
    /// come either from the view model's permission-version list or from a one-time load filtered
    /// by read permission.
    /// </summary>
    private static async Task AddFolderFieldToHeaderContext<TViewModel, TEntity>(TViewModel viewModel, NorrorelDomainType domainType, NorrorelFormContext2<TViewModel> ctx, Type domainObjectType)
         where TViewModel : ViewModelBase, IHasEntity<ProductionOrder>
    {
        // Runs after the user picks a folder. For a new entity the view model is told to refresh
        // its access properties; existing entities and view models without access properties are
        // left alone.
        Task NotifyAccessPropertiesOnFolderChanged(ListFolder folder)
        {
            if (viewModel is IHasAccessProperties hasAccessProperties)
            {
                if (viewModel.Entity?.IsNew ?? false)
                {
                    hasAccessProperties.NotifyHasAccessProperties();
                }
            }
            return Task.CompletedTask;
        }

        // Passed to both lookup variants; it keeps folders whose DomainTypeName equals the domain
        // type's name.
        var filter = new NorrorelFilter<ListFolder>();
        filter.AddFilterField(NorrorelBooleanOperator.And, x => x.DomainTypeName, NorrorelFilterOperator.EqualTo, domainType.Name);
            
        // With a permission version, the allowed folders are read through a delegate whenever the
        // lookup needs them, so later changes to AllowedFolders show up without rebuilding the
        // form.
        if (typeof(TEntity).Is<IHasPermissionVersion>() && viewModel is IHasEntityWithPermissionVersion hasEntityWithPermissionVersion)
        {
            ctx.AddFieldForeignKeyLookup<TViewModel, ProductionOrder, ListFolder>(viewModel, NorrorelTranslateToken.Field_Folder, x => x.Entity.Folder, () => hasEntityWithPermissionVersion.AllowedFolders, () => filter, null, NotifyAccessPropertiesOnFolderChanged);
        }
        else
        {
            // Otherwise the list is fixed when the form is built: all folders of this domain type,
            // sorted by display value.
            var folders = await viewModel.ApiClient.GetListObjects<ListFolder>();

            var allowedFolders = folders.Where(x => x.DomainTypeName == domainType.Name);
            folders = [.. allowedFolders.OrderBy(x => x.DisplayValue)];

            var metaInfo = NorrorelMetaModel.GetClassInfo(domainObjectType);

            // Read-permission filtering applies only when FolderId is marked as a security
            // property in the meta model.
            if (metaInfo.GetFieldInfo(nameof(DomainObjectWithCodeDescFolder.FolderId)).IsSecurityProperty)
            {
                folders = viewModel.ClientContext.Permissions.FilterForGivenDomainTypeSecurityProperty<ListFolder>(folders, 
                    domainType, 
                    nameof(DomainObjectWithCodeDescFolder.FolderId), 
                    EntityPermission.Read, null, true);
                    
                // A new entity whose preselected folder is not among the readable folders has its
                // FolderId cleared through SetForeignKey, so the form does not start on a folder
                // the user cannot select. With no readable folders, All returns true and the
                // folder is always cleared. A null FolderId also matches no id, so it is cleared
                // again.
                if (viewModel.Entity?.IsNew ?? false)
                {
                    if (folders.All(x => x.Id != viewModel.Entity.FolderId))
                    {
                        using (new BusyIndicator(viewModel))
                        {
                            await NorrorelApplication.CurrentApplication.ApiClient.ExecuteFunction(NorrorelApiFunction.SetForeignKey, viewModel.Entity, new FunctionArgument().WithString(nameof(DomainObjectWithCodeDescFolder.FolderId)).WithInt(null));
                            // The access properties are refreshed here as well, because clearing
                            // the folder does not pass through the lookup's change callback.
                            if (viewModel is IHasAccessProperties hasAccessProperties)
                            {
                                if (viewModel.Entity?.IsNew ?? false)
                                {
                                    hasAccessProperties.NotifyHasAccessProperties();
                                }
                            }
                        }
                    }
                }
            }
            // The folder list passed here is a fixed snapshot, unlike the delegate used in the
            // permission-version branch.
            ctx.AddFieldForeignKeyLookup<TViewModel, ProductionOrder, ListFolder>(viewModel, NorrorelTranslateToken.Field_Folder, x => x.Entity.Folder, folders, filter, null, NotifyAccessPropertiesOnFolderChanged);
        }
    }
        
    /// <summary>
    /// A new entity focuses its code field. An existing one, whose code is read-only, focuses its
    /// description. Types without the matching interface get no default focus.
    /// </summary>
    private static void SetHeaderContextDefaultFocus<T>(T viewModel, Type domainObjectType, NorrorelFormContext2<T> ctx)
        where T : ViewModelBase, IHasEntity
    {
        if (viewModel.IsNewlyCreatedEntity)
        {
            if (domainObjectType.Is<IHasCode>())
            {
                ctx.SetDefaultFocus(x => ((IHasCode)x.Entity).Code);
            }
        }
        else
        {
            if (domainObjectType.Is<IHasMultiLanguageDescriptions>())
            {
                ctx.SetDefaultFocus(x => ((IHasMultiLanguageDescriptions)x.Entity).Description);
            }
        }
    }
        
    /// <summary>
    /// Extension that runs on a form built by CreateHeaderForm. It first gives keys to fields added
    /// there, then adds type, template, PO number, product master and version, sequence and memo,
    /// so CreateHeaderForm must be called first on the same context. formOrigin is tested as a flag
    /// set.
    /// </summary>
    public static async Task ExtendEntityHeaderFormContext<TViewModel>(this NorrorelFormContext2<TViewModel> ctx, TViewModel ownerViewModel, 
        ProductionOrderHeaderFormOrigin formOrigin, IHasProductionLines hasProductionLines, bool useProductCompositionAsConstraints) 
        where TViewModel : ViewModelBase, IHasEntity<ProductionOrder>, IHasProductMasters, IHasVersionLinkedToProduct
    {
        var isInclude = ownerViewModel.Entity.IsInclude;
                
        if (formOrigin.HasFlag(ProductionOrderHeaderFormOrigin.CreateNewView) || formOrigin.HasFlag(ProductionOrderHeaderFormOrigin.EditGeneralView))
        {
            // Includes bind to product-based fields, so their keys go onto the ProductCode and
            // product description fields instead of Code and the order's own descriptions.
            if (ownerViewModel.Entity.IsInclude)
            {
                ctx.GetField(x => x.Entity.ProductCode).Key = FormFieldKeys.ProductionOrderFormFieldKey.Product;
                ctx.GetField(x => x.Entity.ProductDescription).Key = FormFieldKeys.ProductionOrderFormFieldKey.Descr;
                ctx.GetField(x => x.Entity.ProductExtendedDescription).Key = FormFieldKeys.ProductionOrderFormFieldKey.ExtDescr;
            }
            else
            {
                ctx.GetField(x => x.Entity.Code).Key = FormFieldKeys.ProductionOrderFormFieldKey.Code;
                ctx.GetField(x => x.Entity.Description).Key = FormFieldKeys.ProductionOrderFormFieldKey.Descr;
                ctx.GetField(x => x.Entity.ExtendedDescription).Key = FormFieldKeys.ProductionOrderFormFieldKey.ExtDescr;
            }
        }
        
        if (formOrigin.HasFlag(ProductionOrderHeaderFormOrigin.CreateNewView))
        {
            // The create view gets its folder key here. The edit view gets its key below, through
            // the DisplayValue path, and only for main orders.
            ctx.GetField(x => x.Entity.Folder).Key = FormFieldKeys.ProductionOrderFormFieldKey.Folder;
        }

        if (formOrigin.HasFlag(ProductionOrderHeaderFormOrigin.CreateNewView) || formOrigin.HasFlag(ProductionOrderHeaderFormOrigin.EditGeneralView))
        {
            // Type shows the translated name of the entity's domain sub type. It is display-only,
            // as are template and PO number.
            ctx.AddFieldText(FormFieldKeys.ProductionOrderFormFieldKey.Type.TranslateToken, x => x.Entity.DomainSubType.TranslateToken.TokenTranslatedValue, DisplayWidth.Medium)
                .WithIsOneWayBinding(true)
                .WithIsReadOnly(true)
                .WithKey(FormFieldKeys.ProductionOrderFormFieldKey.Type);
        }
        
        if (!isInclude && formOrigin.HasFlag(ProductionOrderHeaderFormOrigin.EditGeneralView))
        {
            ctx.GetField(x => x.Entity.Folder.DisplayValue)
                .Key = FormFieldKeys.ProductionOrderFormFieldKey.Folder;
        }

        if (formOrigin.HasFlag(ProductionOrderHeaderFormOrigin.CreateNewView) || formOrigin.HasFlag(ProductionOrderHeaderFormOrigin.EditGeneralView))
        {
            ctx.AddFieldText(FormFieldKeys.ProductionOrderFormFieldKey.Template.TranslateToken, x => x.Entity.ProductionOrderTemplate, DisplayWidth.Medium)
                .WithIsOneWayBinding(true)
                .WithIsReadOnly(true)
                .WithKey(FormFieldKeys.ProductionOrderFormFieldKey.Template);
            
            if (!isInclude)
            {
                // Includes have no PO number field.
                ctx.AddFieldNumericInt(FormFieldKeys.ProductionOrderFormFieldKey.PONumber.TranslateToken, x => x.Entity.PONumber, DisplayWidth.Medium)
                    .WithIsOneWayBinding(true)
                    .WithIsReadOnly(true)
                    .WithKey(FormFieldKeys.ProductionOrderFormFieldKey.PONumber);
            }
        
            (var productMaster, var product) =  await ctx.AddGenericProductSelectionFields<TViewModel, ProductionOrder>(ownerViewModel, x => x.Entity.ProductMaster,
                async productMaster =>
                {
                    // The master and version pickers come from the shared product selection
                    // builder. Their edits go to ProductMasterChanged and ProductVersionChanged,
                    // together with the production lines owner and the constraints option.
                    await ProductMasterChanged(ownerViewModel, ctx, formOrigin, productMaster, hasProductionLines, useProductCompositionAsConstraints);
                },
                async product =>
                {
                    await ProductVersionChanged(ownerViewModel, ctx, formOrigin, product, hasProductionLines, useProductCompositionAsConstraints);
                });
            
            // The master picker is read-only for includes; the version picker keeps the
            // editability the builder gave it.
            productMaster.Key = FormFieldKeys.ProductionOrderFormFieldKey.Product;
            productMaster.IsReadOnly = isInclude;
            product.Key = FormFieldKeys.ProductionOrderFormFieldKey.Version;
            
            // Sequence and memo are editable on main orders and read-only on includes.
            ctx.AddFieldNumericInt(FormFieldKeys.ProductionOrderFormFieldKey.Sequence.TranslateToken, x => x.Entity.Sequence, DisplayWidth.Small)
                .WithKey(FormFieldKeys.ProductionOrderFormFieldKey.Sequence)
                .WithIsReadOnly(isInclude);
                
            ctx.AddFieldText(FormFieldKeys.ProductionOrderFormFieldKey.Memo.TranslateToken, x => x.Entity.Memo, DisplayWidth.Large)
                .WithDisplayHeightInPixels(100)
                .WithKey(FormFieldKeys.ProductionOrderFormFieldKey.Memo)
                .WithIsReadOnly(isInclude);
        }
    }

    /// <summary>
    /// Adds the parameter fields of a main order: price list, production line, production date,
    /// ingoing and net quantity, number of batches, batch weight, internal reference, duration,
    /// optimization type and the allowed deviation shown for target optimization. Each edit runs
    /// the change handler of its field below. Template settings decide afterwards which fields
    /// are shown.
    /// </summary>
    public static void ExtendEntityParameterFormContext<TViewModel>(NorrorelFormContext2<TViewModel> ctx, TViewModel ownerViewModel,
        ProductionOrderHeaderFormOrigin formOrigin, bool useProductCompositionAsConstraints, string leadingWeightName)
        where TViewModel : ViewModelBase, IHasEntity<ProductionOrder>, IHasProcisionParameterFormContext, IHasPricelists,
        IHasProductionLines, IHasVersionLinkedToProductionDate, IHasAllowedDeviation
    {
        // Choosing a price list calls PricelistChanged, which sends the id (null when the lookup
        // is cleared) before the view model reacts. The list is read through a delegate, so later
        // changes to Pricelists are picked up.
        ctx.AddFieldForeignKeyLookup<TViewModel, ProductionOrder, ListIngredientPricelist>(ownerViewModel,
                FormFieldKeys.ProductionOrderFormFieldKey.Pricelist.TranslateToken, x => x.Entity.IngredientPricelist,
                () => ownerViewModel.Pricelists, null, NorrorelApiFunction.Nothing,
                pricelist => PricelistChanged(ownerViewModel, pricelist))
            .WithKey(FormFieldKeys.ProductionOrderFormFieldKey.Pricelist);

        // The lines offered come from ProductionLines. The product handlers replace that list with
        // the lines of the product's site, so this lookup narrows after a product change.
        ctx.AddFieldForeignKeyLookup<TViewModel, ProductionOrder, ListProductionLine>(ownerViewModel,
                FormFieldKeys.ProductionOrderFormFieldKey.ProductionLine.TranslateToken, x => x.Entity.ProductionLine,
                () => ownerViewModel.ProductionLines, null, NorrorelApiFunction.Nothing,
                productionLine => ProductionLineChanged(ownerViewModel, productionLine))
            .WithKey(FormFieldKeys.ProductionOrderFormFieldKey.ProductionLine);

        // A date edit may select a different product version; see ProductionDateChanged. No
        // isContextSelected is passed, so its default of false is used.
        ctx.AddFieldDateTime(FormFieldKeys.ProductionOrderFormFieldKey.ProductionDate.TranslateToken, x => x.Entity.ProductionDateLocal,
                DisplayWidth.Medium,
                onFieldUserEdited: productionDate => ProductionDateChanged(ownerViewModel, ctx, formOrigin, productionDate, useProductCompositionAsConstraints))
            .WithKey(FormFieldKeys.ProductionOrderFormFieldKey.ProductionDate);

        // With ingoing weight leading, the ingoing quantity is the one the user must give.
        var ingoingWeightLeads = leadingWeightName == BestmixProductionOrderLeadingWeight.IngoingWeight.Name;
        // Both quantity fields are editable. Entering one sends it to the shared functions, while
        // a value below the tolerance clears it and sends the other quantity again.
        ctx.AddFieldNumeric(FormFieldKeys.ProductionOrderFormFieldKey.IngoingQuantity.TranslateToken, x => x.Entity.VisualIngoingQuantity,
                DisplayWidth.Small, ingoingWeightLeads,
                onFieldUserEdited: ingoingQuantity => IngoingQuantityChanged(ownerViewModel, ingoingQuantity))
            .WithNumberOfDecimals(2)
            .WithKey(FormFieldKeys.ProductionOrderFormFieldKey.IngoingQuantity);

        ctx.AddFieldNumeric(FormFieldKeys.ProductionOrderFormFieldKey.NetQuantity.TranslateToken, x => x.Entity.VisualQuantity,
                DisplayWidth.Small, !ingoingWeightLeads,
                onFieldUserEdited: quantity => NetQuantityChanged(ownerViewModel, quantity))
            .WithNumberOfDecimals(2)
            .WithKey(FormFieldKeys.ProductionOrderFormFieldKey.NetQuantity);

        // The handler receives no value; reading the new batch count is left to the view model.
        ctx.AddFieldNumericInt(FormFieldKeys.ProductionOrderFormFieldKey.NumberOfBatches.TranslateToken, x => x.Entity.NrOfBatches,
                DisplayWidth.Small,
                onFieldUserEdited: _ => NumberOfBatchesChanged(ownerViewModel))
            .WithKey(FormFieldKeys.ProductionOrderFormFieldKey.NumberOfBatches);

        // Batch weight is only displayed.
        ctx.AddFieldNumeric(FormFieldKeys.ProductionOrderFormFieldKey.BatchWeight.TranslateToken, x => x.Entity.VisualBatchWeight,
                DisplayWidth.Small)
            .WithNumberOfDecimals(2)
            .WithIsReadOnly(true)
            .WithIsOneWayBinding(true)
            .WithKey(FormFieldKeys.ProductionOrderFormFieldKey.BatchWeight);

        ctx.AddFieldText(FormFieldKeys.ProductionOrderFormFieldKey.InternalReference.TranslateToken, x => x.Entity.InternalReference,
                DisplayWidth.Medium)
            .WithKey(FormFieldKeys.ProductionOrderFormFieldKey.InternalReference);

        ctx.AddFieldNumericInt(FormFieldKeys.ProductionOrderFormFieldKey.Duration.TranslateToken, x => x.Entity.Duration,
                DisplayWidth.Small)
            .WithKey(FormFieldKeys.ProductionOrderFormFieldKey.Duration);

        // After a change ShowAllowedDeviation is raised again, so the deviation field shows or
        // hides right away.
        ctx.AddFieldEnumLookup(FormFieldKeys.ProductionOrderFormFieldKey.OptimizationType.TranslateToken, x => x.Entity.OptimizationTypeName,
                BestmixFormulaOptimizationType.GetForProductionOrder(),
                async name =>
                {
                    // The enum lookup returns a name, which is turned back into the enum value
                    // before it is stored.
                    await OptimizationTypeChanged(ownerViewModel, BestmixFormulaOptimizationType.GetByName(name));
                    ownerViewModel.NotifyOfPropertyChange(nameof(IHasAllowedDeviation.ShowAllowedDeviation));
                },
                DisplayWidth.Medium)
            .WithKey(FormFieldKeys.ProductionOrderFormFieldKey.OptimizationType);

        // Stored as entered. The field is indented under the optimization type, shown with a
        // percent sign, and visible only while ShowAllowedDeviation is true.
        ctx.AddFieldNumeric(BestmixToken.Field_AllowedDeviation, x => x.Entity.VisualAllowedDeviation,
                DisplayWidth.Small,
                onFieldUserEdited: allowedDeviation => AllowedDeviationChanged(ownerViewModel, allowedDeviation))
            .WithIndentation(25)
            .WithNumberOfDecimals(2)
            .WithDynamicIsVisible(() => ownerViewModel.ShowAllowedDeviation)
            .WithPostfixToken(NorrorelTranslateToken.FromText("%"));
    }

    /// <summary>
    /// Adds the parameter fields of an included order. Its quantities follow the main order, so
    /// they are shown read-only; only the basal quantity, used when a basal parameter is set in the
    /// application settings, is edited here and passed on through the state helper.
    /// </summary>
    public static void ExtendEntityParameterFormContextForInclude<TViewModel>(NorrorelFormContext2<TViewModel> ctx, TViewModel ownerViewModel,
        ApplicationSettings applicationSettings, IProductionOrderStateHelper stateHelper)
        where TViewModel : ViewModelBase, IHasEntity<ProductionOrder>, IHasProcisionParameterFormContext
    {
        // The basal quantity field exists only when a basal parameter id is configured.
        if (applicationSettings.ParameterForBasalId != null)
        {
            ctx.AddFieldNumeric(FormFieldKeys.ProductionOrderFormFieldKey.BasalQuantity.TranslateToken, x => x.Entity.VisualBasalQuantity,
                    DisplayWidth.Small,
                    onFieldUserEdited: basalQuantity => BasalQuantityChanged(ownerViewModel, basalQuantity, stateHelper))
                .WithNumberOfDecimals(2)
                .WithKey(FormFieldKeys.ProductionOrderFormFieldKey.BasalQuantity);
        }

        ctx.AddFieldNumeric(FormFieldKeys.ProductionOrderFormFieldKey.IngoingQuantity.TranslateToken, x => x.Entity.VisualIngoingQuantity,
                DisplayWidth.Small)
            .WithNumberOfDecimals(2)
            .WithIsReadOnly(true)
            .WithIsOneWayBinding(true)
            .WithKey(FormFieldKeys.ProductionOrderFormFieldKey.IngoingQuantity);

        ctx.AddFieldNumeric(FormFieldKeys.ProductionOrderFormFieldKey.NetQuantity.TranslateToken, x => x.Entity.VisualQuantity,
                DisplayWidth.Small)
            .WithNumberOfDecimals(2)
            .WithIsReadOnly(true)
            .WithIsOneWayBinding(true)
            .WithKey(FormFieldKeys.ProductionOrderFormFieldKey.NetQuantity);

        ctx.AddFieldNumericInt(FormFieldKeys.ProductionOrderFormFieldKey.NumberOfBatches.TranslateToken, x => x.Entity.NrOfBatches,
                DisplayWidth.Small)
            .WithIsReadOnly(true)
            .WithIsOneWayBinding(true)
            .WithKey(FormFieldKeys.ProductionOrderFormFieldKey.NumberOfBatches);
    }

    /// <summary>
    /// Asks a shared function to pick a version from productsFromMaster: the active version when
    /// the application setting says so, otherwise the version valid on productionDate. The choice
    /// lands on the entity, where callers read ProductId afterwards.
    /// </summary>
    private static async Task SelectValidProductVersion<TViewModel>(TViewModel ownerViewModel, 
        List<ListProduct> productsFromMaster,
        DateTime? productionDate,
        bool isContextSelected = false) 
        where TViewModel : ViewModelBase, IHasEntity<ProductionOrder>
    {
        // The static flag is true only while the shared function runs, and only when
        // isContextSelected was passed as true.
        _updateProductVersion = isContextSelected;
        if (new ApplicationSettings(ownerViewModel.ClientContext).DefaultProductVersionForProductionOrder.Name
            == BestmixDefaultProductVersion.UseActiveVersion.Name)
        {
            // The list is sent as JSON. The validity-date variant sends a typed argument that also
            // carries the date.
            await ownerViewModel.ExecuteSharedFunction(SharedFunction.ProductionOrderSetActiveProduct,
                ownerViewModel.Entity, new FunctionArgument().WithJsonObject(productsFromMaster));
        }
        else
        {
            var arg = new ProductionOrderSetProductUsingValidityDatesArg(productionDate, productsFromMaster);
            await ownerViewModel.ExecuteSharedFunction(SharedFunction.ProductionOrderSetProductUsingValidityDates, ownerViewModel.Entity, arg);
        }
        _updateProductVersion = false;
    }

    /// <summary>
    /// Returns the production lines linked to a site. The server returns only ids, so all list
    /// objects are loaded and filtered to those ids. A null site gives an empty list. A failed call
    /// gives an empty id set and therefore also an empty list, which makes ValidateProductionLine
    /// clear any line set on the entity.
    /// </summary>
    public static async Task<List<ListProductionLine>> GetListProductionLinesForSite<TViewModel>(TViewModel ownerViewModel, int? siteId)
        where TViewModel : ViewModelBase
    {
        if (siteId == null)
        {
            return new List<ListProductionLine>();
        }
        var response = await ownerViewModel.ExecuteFunction(ApiFunction.GetListProductionLinesForSite,
            new ProductionLine(), new FunctionArgument().WithInt(siteId));
            
        // A HashSet keeps each Contains test cheap while all production lines are scanned.
        var productionLineIds = new HashSet<int>(response.Success ? response.Result.Json.FromJson<List<int>>() : []);

        var productionLines = await ownerViewModel.ApiClient.GetListObjects<ListProductionLine>();

        var result = productionLines.Where(x => productionLineIds.Contains(x.Id)).ToList();
        return result;
    }

    /// <summary>
    /// Reports whether a line may be used at a site. With no site or no line there is nothing to
    /// check, so the answer is true; otherwise the line id must be among the ids the server links
    /// to the site.
    /// </summary>
    public static async Task<bool> CheckIfProductionLineIsAvailableForSite<TViewModel>(TViewModel ownerViewModel, 
        int? productionLineId,
        int? siteId) 
        where TViewModel : ViewModelBase
    {
        if (siteId == null || productionLineId == null)
        {
            return true;
        }
        var response = await ownerViewModel.ExecuteFunction(ApiFunction.GetListProductionLinesForSite,
            new ProductionLine(), new FunctionArgument().WithInt(siteId));
        
        var lineIds = response.Result.Json.FromJson<List<int>>();
        return lineIds.Contains(productionLineId.Value);
    }
    /// <summary>
    /// Returns the product masters the user may pick for a template. A master is kept only if the
    /// user may read production orders for its site, and the template's product selections then
    /// filter further. For example, readable sites {1, 2} keep masters on sites 1 and 2 and drop a
    /// master on site 3 before the template filter runs.
    /// </summary>
    public static async Task<List<ListProductMaster>> GetAllowedProductMasters<TViewModel>(
        TViewModel ownerViewModel,
        ProductionOrderTemplate template)
        where TViewModel : ViewModelBase
    {
        var sites = await ownerViewModel.ApiClient.GetListObjects<ListSite>();
        var allowedSites = ownerViewModel.Permissions.FilterForGivenDomainTypeSecurityProperty(
            sites,
            BestmixDomainType.ProductionOrder,
            nameof(ProductionOrder.SiteId),
            EntityPermission.Read,
            null,
            false);

        // Sized to the number of allowed sites before it is filled.
        var allowedSiteIds = new HashSet<int>(allowedSites.Count);
        allowedSiteIds.UnionWith(allowedSites.Select(s => s.Id));

        var productMasters = await ownerViewModel.ApiClient.GetListObjects<ListProductMaster>();
        var allowedProductMasters = productMasters
            .Where(pm => allowedSiteIds.Contains(pm.SiteId));

        return ProductSelectionsHelper.FilterProductMastersAllowedByProductSelections(template, allowedProductMasters)
            .ToList();
    }
    
    /// <summary>
    /// A cleared lookup sends null. The view model's PricelistChanged runs only after the shared
    /// function has finished.
    /// </summary>
    private static async Task PricelistChanged<TViewModel>(TViewModel ownerViewModel, ListIngredientPricelist pricelist) 
        where TViewModel : ViewModelBase, IHasEntity<ProductionOrder>, IHasProcisionParameterFormContext
    {
        await ownerViewModel.ExecuteSharedFunction<ProductionOrder>(
            SharedFunction.ProductionOrderSetPricelist, ownerViewModel.Entity, 
            new FunctionArgument().WithInt(pricelist?.Id));
        
        ownerViewModel.PricelistChanged();
    }
    
    /// <summary>
    /// A cleared lookup sends null, which removes the line from the order.
    /// </summary>
    private static async Task ProductionLineChanged<TViewModel>(TViewModel ownerViewModel, 
        ListProductionLine productionLine) where TViewModel : ViewModelBase, IHasEntity<ProductionOrder>
    {
        await ownerViewModel.ExecuteSharedFunction<ProductionOrder>(
            SharedFunction.ProductionOrderSetProductionLine, ownerViewModel.Entity, 
            new FunctionArgument().WithInt(productionLine?.Id));
    }
    
    /// <summary>
    /// Handles the basal quantity of an include. A value below the tolerance clears the entity's
    /// field to null, but the state helper receives the value the handler got, so 0 stays 0 there.
    /// The helper receives the product id and that value, and the quantities are refreshed
    /// afterwards.
    /// </summary>
    private static async Task BasalQuantityChanged<TViewModel>(TViewModel ownerViewModel,
        double? visualBasalQuantity,
        IProductionOrderStateHelper stateHelper)
        where TViewModel : ViewModelBase, IHasEntity<ProductionOrder>, IHasProcisionParameterFormContext
    {
        if (visualBasalQuantity < _tol)
        {
            ownerViewModel.Entity.VisualBasalQuantity = null;
        }
        
        await stateHelper.UpdateBasalQuantityForIncludes(ownerViewModel.Entity.ProductId, visualBasalQuantity);
        
        await ownerViewModel.QuantitiesAndBatchesChanged();
    }
    
    /// <summary>
    /// Entering 1200 sends 1200 through SetIngoingQuantity. Entering 0 clears the field and sends
    /// the current net quantity again through SetNetQuantity, so the order is recalculated from the
    /// net side. Null is not below the tolerance, so it is sent as the ingoing quantity. The
    /// quantities and batches are refreshed in every case.
    /// </summary>
    private static async Task IngoingQuantityChanged<TViewModel>(TViewModel ownerViewModel,
        double? ingoingQuantity)
        where TViewModel : ViewModelBase, IHasEntity<ProductionOrder>, IHasProcisionParameterFormContext
    {
        if (ingoingQuantity < _tol)
        {
            ownerViewModel.Entity.VisualIngoingQuantity = null;
            await ownerViewModel.ExecuteSharedFunction<ProductionOrder>(
                SharedFunction.ProductionOrderSetNetQuantity, ownerViewModel.Entity, 
                new FunctionArgument().WithDouble(ownerViewModel.Entity.VisualQuantity));
        }
        else
        {
            await ownerViewModel.ExecuteSharedFunction<ProductionOrder>(
                SharedFunction.ProductionOrderSetIngoingQuantity, ownerViewModel.Entity, 
                new FunctionArgument().WithDouble(ingoingQuantity));
        }
        await ownerViewModel.QuantitiesAndBatchesChanged();
    }
    
    /// <summary>
    /// Mirrors IngoingQuantityChanged. A net quantity below the tolerance clears the field and
    /// sends the current ingoing quantity again; any other value, null included, goes through
    /// SetNetQuantity.
    /// </summary>
    private static async Task NetQuantityChanged<TViewModel>(
        TViewModel ownerViewModel,
        double? quantity)
        where TViewModel : ViewModelBase, IHasEntity<ProductionOrder>, IHasProcisionParameterFormContext
    {
        if (quantity < _tol)
        {
            ownerViewModel.Entity.VisualQuantity = null;
            await ownerViewModel.ExecuteSharedFunction<ProductionOrder>(
                SharedFunction.ProductionOrderSetIngoingQuantity, ownerViewModel.Entity, 
                new FunctionArgument().WithDouble(ownerViewModel.Entity.VisualIngoingQuantity));
        }
        else
        {
            await ownerViewModel.ExecuteSharedFunction<ProductionOrder>(
                SharedFunction.ProductionOrderSetNetQuantity, ownerViewModel.Entity, 
                new FunctionArgument().WithDouble(quantity));
        }
        await ownerViewModel.QuantitiesAndBatchesChanged();
    }

    /// <summary>
    /// The view model reacts to the new count before the quantities are refreshed.
    /// </summary>
    private static async Task NumberOfBatchesChanged<TViewModel>(TViewModel ownerViewModel)
        where TViewModel : ViewModelBase, IHasEntity<ProductionOrder>, IHasProcisionParameterFormContext
    {
        ownerViewModel.NumberOfBatchesChanged();
        await ownerViewModel.QuantitiesAndBatchesChanged();
    }

    /// <summary>
    /// Handles a new product master pick. Several outcomes end in
    /// NotifyEntityProductMasterUpdated(true), the same value passed below when the previous master
    /// is restored: a multilevel new order without code or folder, a code field error, a cancelled
    /// confirmation, linked orders of another type, and a master without usable versions.
    /// </summary>
    private static async Task ProductMasterChanged<TViewModel>(TViewModel ownerViewModel, 
        NorrorelFormContext2<TViewModel> ctx, ProductionOrderHeaderFormOrigin formOrigin, 
        ListProductMaster productMaster, IHasProductionLines hasProductionLines,
        bool useProductCompositionAsConstraints) 
        where TViewModel : ViewModelBase, IHasEntity<ProductionOrder>, IHasVersionLinkedToProduct
    {
        // True when the code is empty or no folder is chosen. For multilevel orders on the create
        // view, both must be filled before a product can be picked.
        bool allowSettingNameOnInclude = string.IsNullOrEmpty(ownerViewModel.Entity.Code) 
                                         || ownerViewModel.Entity.Folder == null;

        // formOrigin is compared with ==, so this check applies only when the flags equal
        // CreateNewView exactly.
        if (ownerViewModel.Entity.AllowMultilevel &&
            formOrigin == ProductionOrderHeaderFormOrigin.CreateNewView && allowSettingNameOnInclude)
        {
            ownerViewModel.DialogProvider.ShowMessageBox(ownerViewModel, ErrMsg_FillInCodeAndFolderFirst,
                MsgBox_ChangeProductTitle, MsgBoxButton.Ok, MsgBoxImage.Info, false, false,
                MsgBoxResult.Ok);
            ownerViewModel.NotifyEntityProductMasterUpdated(true);
            return;
        }
        // The code field must have no errors; the field is looked up by its property name.
        if (ctx.FieldErrors.HasError("Code"))
        {
            ownerViewModel.DialogProvider.ShowMessageBox(ownerViewModel, ErrMsg_FillInUniqueCodeFirst,
                MsgBox_ChangeProductTitle, MsgBoxButton.Ok, MsgBoxImage.Info, false, false,
                MsgBoxResult.Ok);
            ownerViewModel.NotifyEntityProductMasterUpdated(true);
            return;
        }

        // Picking the master already on the entity, or clearing the picker, does nothing.
        if (productMaster != null && ownerViewModel.Entity.ProductMasterId != productMaster.Id)
        {
            // On the edit view the change overwrites and saves the order, so the user confirms
            // first; any answer other than OK cancels.
            if (formOrigin == ProductionOrderHeaderFormOrigin.EditGeneralView)
            {
                if (ownerViewModel.DialogProvider.ShowMessageBox(ownerViewModel,
                        MsgBox_POWillBeOverwrittenAndSaved, MsgBox_ChangeProductTitle, MsgBoxButton.OkCancel,
                        MsgBoxImage.Info, false, false, MsgBoxResult.Ok) != true)
                {
                    ownerViewModel.NotifyEntityProductMasterUpdated(true);
                    return;
                }
            }
                        
            // Master id 0 skips this check. Otherwise, if any order already linked to this master
            // has a domain sub type different from this order's template, the change is refused.
            if (productMaster.Id != 0)
            {
                var productionOrders = (await ownerViewModel.ExecuteFunction(ApiFunction.ProductionOrderGetLinkedToProductMaster, new ProductionOrder(), new FunctionArgument().WithInt(productMaster.Id)))
                    .Result.Json.FromJson<List<ListProductionOrder>>().AsEnumerable();
                var currentDomainSubTypeName = ownerViewModel.Entity.ProductionOrderTemplate.DomainSubTypeName;
                if (productionOrders.Any(productionOrder => productionOrder.DomainSubTypeName != currentDomainSubTypeName))
                {
                    ownerViewModel.DialogProvider.ShowMessageBox(
                        ownerViewModel, 
                        MsgBox_PreviousProductionOrderHasDifferentType,
                        BestmixDomainType.ProductionOrder.TranslateToken,
                        MsgBoxButton.Ok, 
                        MsgBoxImage.Warning, 
                        false, 
                        false, 
                        MsgBoxResult.Ok);
                    ownerViewModel.NotifyEntityProductMasterUpdated(true);
                    return;
                }
            }
                        
            // The button bar stays disabled until the using block ends, including on the early
            // return below.
            using (ownerViewModel.CreateButtonBarDisabler())
            {
                var restorePrevious = false;
                // Master, version and evaporation factor are saved first so they can be applied
                // again if the new master is rejected.
                var previousProductMasterId = ownerViewModel.Entity.ProductMasterId;
                var previousProductId = ownerViewModel.Entity?.ProductId;
                var previousEvaporationFactor = ownerViewModel.Product?.FormulaEvaporationFactor;
                // Master id 0 gives an empty list and leads straight to the no-products message.
                var productsFromMaster = productMaster.Id == 0 ? [] : 
                    await GetProductsLinkedToMaster(ownerViewModel, productMaster.Id);
                if (productsFromMaster.Count > 0)
                {
                    var settings = new ApplicationSettings(ownerViewModel.ClientContext);
                    // When validity dates are the default and only valid versions are allowed,
                    // versions not valid on the order's production date are dropped. If none
                    // remain, the change is refused before anything is sent.
                    if (settings.DefaultProductVersionForProductionOrderName == BestmixDefaultProductVersion.UseValidityDates.Name
                        && settings.ProcisionOnlyAllowValidProductVersions)
                    {
                        productsFromMaster = productsFromMaster.Where(x => x.IsValidOnDate(ownerViewModel.Entity.ProductionDate)).ToList();
                        if (productsFromMaster.Count == 0)
                        {
                            ownerViewModel.DialogProvider.ShowMessageBox(ownerViewModel, 
                                MsgBox_InvalidProductMasterNoValidProductVersions, 
                                MsgBox_SelectProductMaster_Title, 
                                MsgBoxButton.Ok, 
                                MsgBoxImage.Warning, 
                                false, 
                                false, 
                                MsgBoxResult.Ok);
                            ownerViewModel.NotifyEntityProductMasterUpdated(true);
                            return;
                        }
                    }

                    // SetProductMaster sets the master and then picks, verifies and applies a
                    // version. A resulting ProductId of 0 means no version could be chosen, and
                    // that case is turned into the no-version error.
                    var applyResult = await SetProductMaster(ownerViewModel, productMaster.Id, useProductCompositionAsConstraints, productsFromMaster);
                    
                    if (ownerViewModel.Entity.ProductId == 0)
                    {
                        applyResult =
                            new ProductionOrderApplyConstraintsFromProductResult(0, MsgBox_InvalidProductMasterNoProductVersion.Name);
                    }

                    // Only these four errors restore the previous master and, when there was one,
                    // the previous version. Any other error keeps the new master and is only shown
                    // below.
                    if (applyResult.HasError && 
                        (applyResult.Error.Name == MsgBox_InvalidProductCompositionHasCustomerMaterials.Name
                         || applyResult.Error.Name == MsgBox_InvalidProductMasterNoProducts.Name
                         || applyResult.Error.Name == MsgBox_InvalidProductMasterNoProductVersion.Name
                         || applyResult.Error.Name == MsgBox_InvalidProductWithDeclareAsDeclarationConstraints.Name))
                    {
                        restorePrevious = true;
                        ownerViewModel.DialogProvider.ShowMessageBox(ownerViewModel, 
                            applyResult.Error,
                            BestmixDomainType.ProductionOrder.TranslateToken,
                            MsgBoxButton.Ok, 
                            MsgBoxImage.Warning, 
                            false, false, MsgBoxResult.Ok);
                        
                        // Passing null for the products makes SetProductMaster load them for the
                        // previous master. Each restore call replaces applyResult, so any error
                        // shown below comes from the restore.
                        applyResult = await SetProductMaster(ownerViewModel, previousProductMasterId, useProductCompositionAsConstraints, null);
                        if (previousProductId.GetValueOrDefault() != 0)
                        {
                            applyResult = await SetProductVersion(ownerViewModel, previousProductId, previousEvaporationFactor, useProductCompositionAsConstraints);
                        }
                    }

                    // Lines are narrowed to the site of whichever product is now on the order, new
                    // or restored, and the current line is cleared if it is not in that set.
                    var productionLinesForSite = await GetListProductionLinesForSite(ownerViewModel,
                        ownerViewModel.Entity.Product?.SiteId);
                    await ValidateProductionLine(ownerViewModel, productionLinesForSite);
                    hasProductionLines.ProductionLines = productionLinesForSite;
                    // Shown with an error image, unlike the warnings above; after a restore this
                    // can be a second message.
                    if (applyResult.HasError)
                    {
                        ownerViewModel.DialogProvider.ShowMessageBox(ownerViewModel, 
                            applyResult.Error,
                            BestmixDomainType.ProductionOrder.TranslateToken,
                            MsgBoxButton.Ok, 
                            MsgBoxImage.Error, 
                            false, false, MsgBoxResult.Ok);
                    }
                }
                else
                {
                    restorePrevious = true;
                    ownerViewModel.DialogProvider.ShowMessageBox(ownerViewModel, 
                        MsgBox_InvalidProductMasterNoProducts, 
                        BestmixDomainType.ProductionOrder.TranslateToken,
                        MsgBoxButton.Ok, 
                        MsgBoxImage.Warning, 
                        false, false, MsgBoxResult.Ok);
                }
                // False after a successful change; true when there were no products or one of the
                // four errors caused a restore.
                ownerViewModel.NotifyEntityProductMasterUpdated(restorePrevious);
            }
        }
    }

    /// <summary>
    /// Sets the master and runs the full chain: product list, reset of the rejected materials
    /// flags, version selection, verification, constraints and parameter values. Returns the
    /// constraints result, or a customer materials error when verification returns a message.
    /// </summary>
    private static async Task<ProductionOrderApplyConstraintsFromProductResult> SetProductMaster<TViewModel>(TViewModel ownerViewModel,
        int? productMasterId, bool useProductCompositionAsConstraints, List<ListProduct> productsFromMaster)
        where TViewModel : ViewModelBase, IHasEntity<ProductionOrder>, IHasVersionLinkedToProduct
    {
        await ownerViewModel.ExecuteSharedFunction<ProductionOrder>(
            SharedFunction.ProductionOrderSetProductMaster, ownerViewModel.Entity, new FunctionArgument().WithInt(productMasterId));
                        
        // A null or empty list triggers a server lookup, so callers can pass null to reload the
        // versions.
        if (productsFromMaster.IsNullOrEmpty())
        {
            var findLinkedProductsApiResponse = await ownerViewModel.ExecuteFunction(ApiFunction.GetProductsLinkedToMaster,
                new Product(),
                new FunctionArgument().WithInt(productMasterId));

            productsFromMaster =
                findLinkedProductsApiResponse.Result.Json.FromJson<List<ListProduct>>();
        }
        // ProductsFromMaster is filled first, because the version selection below is given this
        // collection.
        ownerViewModel.ProductsFromMaster.ReplaceAll(productsFromMaster);
        // Both rejected materials flags are reset to false on this path.
        var productionOrderSetWithRejectedMaterialsArg = new ProductionOrderSetWithRejectedMaterialsArg(false, false);                           
        await ownerViewModel.ExecuteSharedFunction(SharedFunction.ProductionOrderSetWithRejectedMaterials, 
            ownerViewModel.Entity, productionOrderSetWithRejectedMaterialsArg);
                        
        await SelectValidProductVersion(ownerViewModel, ownerViewModel.ProductsFromMaster, ownerViewModel.Entity.ProductionDate);

        // Verification runs on a fresh ProductionOrder with the chosen product id. Any returned
        // string counts as the customer materials error, whatever its text.
        var productVerifyResult = await ownerViewModel.ExecuteSharedFunction(SharedFunction.ProductionOrderVerifyProduct, new ProductionOrder(),
            new FunctionArgument().WithInt(ownerViewModel.Entity.ProductId));
        ProductionOrderApplyConstraintsFromProductResult applyResult;

        if (productVerifyResult.Result.String != null)
        {
            applyResult = new ProductionOrderApplyConstraintsFromProductResult(0,
                MsgBox_InvalidProductCompositionHasCustomerMaterials.Name);
        }
        else
        {
            // Ids of the current includes are sent with the constraints, or null when there are
            // none.
            var ids = ownerViewModel.IncludedProductionOrders.IsNullOrEmpty()
                ? null
                : ownerViewModel.IncludedProductionOrders.Select(x => x.Id).ToList();
            var applyConstraintsArg = new ProductionOrderApplyConstraintsFromProductArg(ownerViewModel.Entity.ProductId, useProductCompositionAsConstraints, ids);
            productVerifyResult = await ownerViewModel.ExecuteSharedFunction(SharedFunction.ProductionOrderApplyConstraintsFromProduct,
                ownerViewModel.Entity, applyConstraintsArg);
            applyResult = productVerifyResult.Result.Json.FromJson<ProductionOrderApplyConstraintsFromProductResult>();
        }
                        
        // The returned includes replace the view model's. Parameter values are then applied to the
        // main order first and to each include after it, because Prepend puts the entity at the
        // head.
        ProcessIncludedProductionOrders(ownerViewModel, applyResult);

        foreach (var productionOrder in ownerViewModel.IncludedProductionOrders.Prepend(ownerViewModel.Entity))
        {
            await ownerViewModel.ExecuteSharedFunction(SharedFunction.ProductionOrderApplyParameterValuesFromProduct, productionOrder);    
        }
        return applyResult;
    }

    /// <summary>
    /// Handles a version pick with the same guards as ProductMasterChanged, reporting back through
    /// NotifyEntityProductVersionUpdated.
    /// </summary>
    private static async Task ProductVersionChanged<TViewModel>(TViewModel ownerViewModel, NorrorelFormContext2<TViewModel> ctx,
        ProductionOrderHeaderFormOrigin formOrigin, ListProduct product,
        IHasProductionLines hasProductionLines,
        bool useProductCompositionAsConstraints) 
        where TViewModel : ViewModelBase, IHasEntity<ProductionOrder>, IHasVersionLinkedToProduct
    {
        bool allowSettingNameOnInclude = string.IsNullOrEmpty(ownerViewModel.Entity.Code) 
                                         || ownerViewModel.Entity.Folder == null;

        if (ownerViewModel.Entity.AllowMultilevel &&
            formOrigin == ProductionOrderHeaderFormOrigin.CreateNewView && allowSettingNameOnInclude)
        {
            ownerViewModel.DialogProvider.ShowMessageBox(ownerViewModel, ErrMsg_FillInCodeAndFolderFirst,
                MsgBox_ChangeProductTitle, MsgBoxButton.Ok, MsgBoxImage.Info, false, false,
                MsgBoxResult.Ok);
            ownerViewModel.NotifyEntityProductVersionUpdated();
            return;
        }
                        
        if (ctx.FieldErrors.HasError("Code"))
        {
            ownerViewModel.DialogProvider.ShowMessageBox(ownerViewModel, ErrMsg_FillInUniqueCodeFirst,
                MsgBox_ChangeProductTitle, MsgBoxButton.Ok, MsgBoxImage.Info, false, false,
                MsgBoxResult.Ok);
            ownerViewModel.NotifyEntityProductVersionUpdated();
            return;
        }

        // A pick equal to the current version is ignored unless the static flag is set; a cleared
        // picker is ignored.
        if (product != null && (ownerViewModel.Entity.ProductId != product.Id || _updateProductVersion))
        {
            if (formOrigin == ProductionOrderHeaderFormOrigin.EditGeneralView)
            {
                if (ownerViewModel.DialogProvider.ShowMessageBox(ownerViewModel,
                        MsgBox_POWillBeOverwrittenAndSaved, MsgBox_ChangeProductTitle, MsgBoxButton.OkCancel,
                        MsgBoxImage.Info, false, false, MsgBoxResult.Ok) != true)
                {
                    ownerViewModel.NotifyEntityProductVersionUpdated();
                    return;
                }
            }
            using (ownerViewModel.CreateButtonBarDisabler())
            {
                var previousProductId = ownerViewModel.Entity?.ProductId;
                var previousEvaporationFactor = ownerViewModel.Product?.FormulaEvaporationFactor;
                var productionOrderSetWithRejectedMaterialsArg =
                    new ProductionOrderSetWithRejectedMaterialsArg(false, false);
                    
                await ownerViewModel.ExecuteSharedFunction(
                    SharedFunction.ProductionOrderSetWithRejectedMaterials, ownerViewModel.Entity,
                    productionOrderSetWithRejectedMaterialsArg);
                // The picked version is verified before it is set. If a message name comes back,
                // it is shown translated and the previous version is set again, which is 0 when
                // none was set; otherwise the picked version and its evaporation factor are
                // applied.
                var verifyProductResultResponse = await ownerViewModel.ExecuteSharedFunction(
                    SharedFunction.ProductionOrderVerifyProduct, new ProductionOrder(),
                    new FunctionArgument().WithInt(product.Id));
                ProductionOrderApplyConstraintsFromProductResult applyResult;
                
                if (verifyProductResultResponse.Result.String != null)
                {
                    ownerViewModel.DialogProvider.ShowMessageBox(ownerViewModel,
                        NorrorelTranslateToken.GetByName(verifyProductResultResponse.Result.String),
                        BestmixDomainType.ProductionOrder.TranslateToken,
                        MsgBoxButton.Ok, 
                        MsgBoxImage.Warning, 
                        false, false, MsgBoxResult.Ok);  
                    applyResult = await SetProductVersion(ownerViewModel, previousProductId, previousEvaporationFactor, useProductCompositionAsConstraints);
                }
                else
                {
                    applyResult = await SetProductVersion(ownerViewModel, product.Id, product.FormulaEvaporationFactor, useProductCompositionAsConstraints);
                }
                // The view model is notified before the lines are refreshed.
                ownerViewModel.NotifyEntityProductVersionUpdated();

                var productionLinesForSite = await GetListProductionLinesForSite(ownerViewModel,
                    ownerViewModel.Entity.Product?.SiteId);
                await ValidateProductionLine(ownerViewModel, productionLinesForSite);
                hasProductionLines.ProductionLines = productionLinesForSite;
                if (applyResult.HasError)
                {
                    ownerViewModel.DialogProvider.ShowMessageBox(ownerViewModel, 
                        applyResult.Error,
                        BestmixDomainType.ProductionOrder.TranslateToken,
                        MsgBoxButton.Ok, 
                        MsgBoxImage.Error, 
                        false, false, MsgBoxResult.Ok);
                }
            }
        }
    }

    /// <summary>
    /// Sets a version on the order and applies its constraints. A null id becomes 0 and a null
    /// evaporation factor becomes 1, so (null, null) sends version 0 with factor 1. Like
    /// SetProductMaster, it then replaces the includes and applies parameter values to the main
    /// order and each include.
    /// </summary>
    private static async Task<ProductionOrderApplyConstraintsFromProductResult> SetProductVersion<TViewModel>(TViewModel ownerViewModel,
        int? productId, double? evaporationFactor, bool useProductCompositionAsConstraints)
        where TViewModel : ViewModelBase, IHasEntity<ProductionOrder>, IHasVersionLinkedToProduct
    {
        productId ??= 0;
        var productionOrderSetProductVersionArg 
            = new ProductionOrderSetProductVersionArg(productId.Value, evaporationFactor ?? 1);
        await ownerViewModel.ExecuteSharedFunction(
            SharedFunction.ProductionOrderSetProductVersion, ownerViewModel.Entity, productionOrderSetProductVersionArg);
        var ids = ownerViewModel.IncludedProductionOrders.IsNullOrEmpty()
            ? null
            : ownerViewModel.IncludedProductionOrders.Select(x => x.Id).ToList();
        var applyConstraintsArg = new ProductionOrderApplyConstraintsFromProductArg(productId.Value, useProductCompositionAsConstraints, ids);
        var verifyResult = await ownerViewModel.ExecuteSharedFunction(
            SharedFunction.ProductionOrderApplyConstraintsFromProduct, ownerViewModel.Entity, applyConstraintsArg);
        var applyResult = verifyResult.Result.Json.FromJson<ProductionOrderApplyConstraintsFromProductResult>();
        ProcessIncludedProductionOrders(ownerViewModel, applyResult);
        
        foreach (var productionOrder in ownerViewModel.IncludedProductionOrders.Prepend(ownerViewModel.Entity))
        {
            await ownerViewModel.ExecuteSharedFunction(SharedFunction.ProductionOrderApplyParameterValuesFromProduct, productionOrder);    
        }
        return applyResult;
    }
    
    /// <summary>
    /// Handles a production date edit. It acts only when versions are chosen by validity dates;
    /// then it may select another version valid on the new date and verify and apply it again.
    /// </summary>
    private static async Task ProductionDateChanged<TViewModel>(TViewModel ownerViewModel,
        NorrorelFormContext2<TViewModel> ctx,
        ProductionOrderHeaderFormOrigin formOrigin,
        DateTime? productionDate,
        bool useProductCompositionAsConstraints,
        bool isContextSelected = false) 
        where TViewModel : ViewModelBase, IHasEntity<ProductionOrder>, IHasProductionLines, IHasVersionLinkedToProductionDate
        
    {
        bool allowSettingNameOnInclude = string.IsNullOrEmpty(ownerViewModel.Entity.Code) 
                                 || ownerViewModel.Entity.Folder == null;
        
        if (ownerViewModel.Entity.AllowMultilevel &&
            formOrigin == ProductionOrderHeaderFormOrigin.CreateNewView && allowSettingNameOnInclude)
        {
            ownerViewModel.DialogProvider.ShowMessageBox(ownerViewModel, ErrMsg_FillInCodeAndFolderFirst,
                MsgBox_ChangeProductTitle, MsgBoxButton.Ok, MsgBoxImage.Info, false, false,
                MsgBoxResult.Ok);
            ownerViewModel.NotifyEntityProductionDateUpdated(true);
            return;
        }
                        
        if (ctx.FieldErrors.HasError("Code"))
        {
            ownerViewModel.DialogProvider.ShowMessageBox(ownerViewModel,  ErrMsg_FillInUniqueCodeFirst,
                MsgBox_ChangeProductTitle, MsgBoxButton.Ok, MsgBoxImage.Info, false, false,
                MsgBoxResult.Ok);
            ownerViewModel.NotifyEntityProductionDateUpdated(true);
            return;
        }

        var settings = new ApplicationSettings(ownerViewModel.ClientContext);
        if (settings.DefaultProductVersionForProductionOrderName == BestmixDefaultProductVersion.UseValidityDates.Name)
        {
            using (ownerViewModel.CreateButtonBarDisabler())
            {
                var previousProductId = ownerViewModel.Entity.ProductId;
                // Defaults to 1 when the order has no product.
                var previousEvaporationFactor = ownerViewModel.Entity.Product?.FormulaEvaporationFactor ?? 1;
                // Stays true unless the newly selected version passes verification.
                bool restorePrevious = true;
                // When only valid versions are allowed, ProductsFromMaster becomes the master's
                // versions valid on the new date. A master with no versions at all needs the
                // user's confirmation. A master whose versions are all invalid on that date leaves
                // the list empty and is refused just below.
                if (settings.ProcisionOnlyAllowValidProductVersions)
                {
                    var allProductsLinkedToMaster = await GetProductsLinkedToMaster(ownerViewModel,
                        ownerViewModel.Entity.ProductMasterId);
                    ownerViewModel.ProductsFromMaster.ReplaceAll(allProductsLinkedToMaster.Where(x => x.IsValidOnDate(productionDate)));

                    if (allProductsLinkedToMaster.Any() == false)
                    {
                        var continueAfterProductionDateChange =
                            ownerViewModel.DialogProvider.ShowMessageBox(ownerViewModel,
                                MsgBox_POProductionDateChangedToInvalidDateForProductConfirmation,
                                Field_ProductionDate, MsgBoxButton.OkCancel, MsgBoxImage.Error,
                                false, false, MsgBoxResult.Ok);
                        if (continueAfterProductionDateChange != true)
                        {
                            ownerViewModel.NotifyEntityProductionDateUpdated(true);
                            return;
                        }
                    }
                }
                else if(ownerViewModel.ProductsFromMaster.Any() == false)
                {
                    var allProductsLinkedToMaster = await GetProductsLinkedToMaster(ownerViewModel,
                        ownerViewModel.Entity.ProductMasterId);
                    ownerViewModel.ProductsFromMaster.ReplaceAll(allProductsLinkedToMaster);
                }

                // An empty list ends the edit with a warning and notifies with true.
                if (ownerViewModel.ProductsFromMaster.IsNullOrEmpty())
                {
                    ownerViewModel.DialogProvider.ShowMessageBox(ownerViewModel,
                        ErrMsg_NoValidProductsForMaster, 
                        Field_ProductionDate,
                        MsgBoxButton.Ok, 
                        MsgBoxImage.Warning, 
                        false, false, MsgBoxResult.Ok);
                    ownerViewModel.NotifyEntityProductionDateUpdated(true);
                    return;
                }

                // isContextSelected goes into the static flag while this selection runs.
                await SelectValidProductVersion(ownerViewModel, ownerViewModel.ProductsFromMaster, productionDate, isContextSelected);

                // Only a version change needs further work. If the same version is still chosen,
                // nothing else happens, and the view model is not notified.
                if (previousProductId != ownerViewModel.Entity.ProductId)
                {
                    // Captured before any further shared function runs; its ids are sent with the
                    // constraints.
                    var previousIncludes = ownerViewModel.IncludedProductionOrders;
                    ProductionOrderApplyConstraintsFromProductResult applyResult = null;
                    // On the parameter view the user must confirm. A cancel sets the previous
                    // version back and notifies with restorePrevious still true.
                    if (formOrigin == ProductionOrderHeaderFormOrigin.EditParameterView)
                    {
                        if (ownerViewModel.DialogProvider.ShowMessageBox(ownerViewModel,
                                MsgBox_POWillBeOverwrittenAndSaved, MsgBox_ChangeProductTitle, MsgBoxButton.OkCancel,
                                MsgBoxImage.Info, false, false, MsgBoxResult.Ok) != true)
                        {
                            var productionOrderSetProductVersionArg 
                                = new ProductionOrderSetProductVersionArg(previousProductId, previousEvaporationFactor);
                            await ownerViewModel.ExecuteSharedFunction(
                                SharedFunction.ProductionOrderSetProductVersion, ownerViewModel.Entity, productionOrderSetProductVersionArg);
                            
                            ownerViewModel.NotifyEntityProductionDateUpdated(restorePrevious);
                            return;
                        }
                    }
                    var productionOrderSetWithRejectedMaterialsArg =
                        new ProductionOrderSetWithRejectedMaterialsArg(false, false);
                    await ownerViewModel.ExecuteSharedFunction(
                        SharedFunction.ProductionOrderSetWithRejectedMaterials, ownerViewModel.Entity,
                        productionOrderSetWithRejectedMaterialsArg);
                    // Verifies the newly selected version. A message puts the previous version
                    // back and leaves applyResult null, so the includes are not replaced, but
                    // parameter values are still applied below.
                    var verifyProductResultResponse = await ownerViewModel.ExecuteSharedFunction(
                        SharedFunction.ProductionOrderVerifyProduct, new ProductionOrder(),
                        new FunctionArgument().WithInt(ownerViewModel.Entity.ProductId));
                
                    if (verifyProductResultResponse.Result.String != null)
                    {
                        ownerViewModel.DialogProvider.ShowMessageBox(ownerViewModel,
                            NorrorelTranslateToken.GetByName(verifyProductResultResponse.Result.String),
                            BestmixDomainType.ProductionOrder.TranslateToken,
                            MsgBoxButton.Ok, 
                            MsgBoxImage.Warning, 
                            false, false, MsgBoxResult.Ok);
                        
                        var productionOrderSetProductVersionArg 
                            = new ProductionOrderSetProductVersionArg(previousProductId, previousEvaporationFactor);
                        await ownerViewModel.ExecuteSharedFunction(
                            SharedFunction.ProductionOrderSetProductVersion, ownerViewModel.Entity, productionOrderSetProductVersionArg);
                    }
                    else
                    {
                        restorePrevious = false;
                        var ids = previousIncludes.IsNullOrEmpty() ? null : previousIncludes.Select(x => x.Id).ToList();
                        var applyConstraintsArg = new ProductionOrderApplyConstraintsFromProductArg(ownerViewModel.Entity.ProductId, 
                            useProductCompositionAsConstraints, ids);
                        verifyProductResultResponse = await ownerViewModel.ExecuteSharedFunction(
                            SharedFunction.ProductionOrderApplyConstraintsFromProduct, ownerViewModel.Entity, applyConstraintsArg);
                        applyResult = verifyProductResultResponse.Result.Json.FromJson<ProductionOrderApplyConstraintsFromProductResult>();
                        var productionLinesForSite = await GetListProductionLinesForSite(ownerViewModel,
                            ownerViewModel.Entity.Product?.SiteId);
                        await ValidateProductionLine(ownerViewModel, productionLinesForSite);
                        (ownerViewModel as IHasProductionLines).ProductionLines = productionLinesForSite;
                        if (applyResult.HasError)
                        {
                            ownerViewModel.DialogProvider.ShowMessageBox(ownerViewModel, 
                                applyResult.Error,
                                BestmixDomainType.ProductionOrder.TranslateToken,
                                MsgBoxButton.Ok, 
                                MsgBoxImage.Error, 
                                false, false, MsgBoxResult.Ok);
                        }
                    }

                    // Null only when verification returned a message.
                    if (applyResult != null)
                    {
                        ProcessIncludedProductionOrders(ownerViewModel, applyResult);
                    }
                    foreach (var productionOrder in ownerViewModel.IncludedProductionOrders.Prepend(ownerViewModel.Entity))
                    {
                        await ownerViewModel.ExecuteSharedFunction(SharedFunction.ProductionOrderApplyParameterValuesFromProduct, productionOrder);
                    }
                    // Notified with false only after a version passed verification.
                    ownerViewModel.NotifyEntityProductionDateUpdated(restorePrevious);
                }
            }
        }
    }

    /// <summary>
    /// An error or an empty include list clears the view model's includes. Otherwise the includes
    /// are replaced by those in the result, and each gets the main order's product evaporation
    /// factor.
    /// </summary>
    private static void ProcessIncludedProductionOrders<TViewModel>(TViewModel ownerViewModel,
        ProductionOrderApplyConstraintsFromProductResult applyResult) 
        where TViewModel : ViewModelBase, IHasEntity<ProductionOrder>, IHasIncludedProductionOrders
    {
        if (applyResult.HasError || applyResult.IncludedProductionOrders.IsNullOrEmpty())
        {
            ownerViewModel.IncludedProductionOrders?.Clear();
        }
        else
        {
            ownerViewModel.IncludedProductionOrders.ReplaceAll(applyResult.IncludedProductionOrders);
            foreach (var productionOrder in applyResult.IncludedProductionOrders)
            {
                productionOrder.ProductEvaporationFactor = ownerViewModel.Entity.ProductEvaporationFactor;
            }
        }
    }

    /// <summary>
    /// Loads all versions linked to a master, with no validity filtering.
    /// </summary>
    private static async Task<List<ListProduct>> GetProductsLinkedToMaster(ICanExecuteApiFunction canExecuteApiFunction, int productMasterId)
    {
        var getProductsLinkedToMasterResult = await canExecuteApiFunction.ExecuteFunction(
            ApiFunction.GetProductsLinkedToMaster, new Product(),
            new FunctionArgument() { Int = productMasterId });
        return getProductsLinkedToMasterResult.Result.Json.FromJson<List<ListProduct>>();
    }

    private static async Task ValidateProductionLine<TViewModel>(TViewModel ownerViewModel, List<ListProductionLine> productionLines)
        where TViewModel : ViewModelBase, IHasEntity<ProductionOrder>
    {
        var lineId = ownerViewModel.Entity.ProductionLineId;
        if (lineId != null && productionLines.Select(x => x.Id).Contains(ownerViewModel.Entity.ProductionLineId.Value) == false)
        {
            await ownerViewModel.ExecuteSharedFunction<ProductionOrder>(
                SharedFunction.ProductionOrderSetProductionLine, ownerViewModel.Entity, 
                new FunctionArgument().WithInt(null));
        }
    }

    /// <summary>
    /// Only stores the type name; the caller refreshes the deviation field's visibility afterwards.
    /// </summary>
    private static async Task OptimizationTypeChanged<TViewModel>(TViewModel ownerViewModel, BestmixFormulaOptimizationType optimizationType)
         where TViewModel : IHasEntity<ProductionOrder>
    {
        ownerViewModel.Entity.OptimizationTypeName = optimizationType.Name;
        await Task.CompletedTask;
    }
    
    /// <summary>
    /// Stores the value as entered, null included, with no tolerance check.
    /// </summary>
    private static async Task AllowedDeviationChanged<TViewModel>(TViewModel ownerViewModel,
        double? allowedDeviation)
        where TViewModel : ViewModelBase, IHasEntity<ProductionOrder>
    {
        ownerViewModel.Entity.VisualAllowedDeviation = allowedDeviation;
        await Task.CompletedTask;
    }
}
