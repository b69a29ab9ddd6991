/*
 * Builds the lot edit form on a NorrorelFormContext2 by adding keyed fields in display order: the
 * linked ingredient or product, template and type, site, storage, quantities, price, optional
 * status, tolerance table, packaging, references, optional parameter fields and memo. Template
 * settings are applied last. Most editable fields do not write to the lot directly. Their edit or
 * selection handlers call a backend or shared function with the entered value and then notify the
 * view model, so the view model refreshes from the updated lot. A separate method assigns keys to
 * header fields that were added elsewhere.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Norrorel.Framework;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Core;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Enums;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Notifications.Interfaces;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.DomainObjects.Procision;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.ListObjects.Formulas;
using Bestmix.Domain.SharedFunctions;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;
using Bestmix.Frontend.ViewModels.Procision.Lots;
using Bestmix.Frontend.ViewModels.Procision.ProductionOrders;
using FormFieldKeys = Bestmix.Domain.NorrorelEnums.FormFieldKeys;

namespace Bestmix.Frontend.ViewModels.Helpers
{
    /// <summary>
    /// Extension helpers for forms whose view model exposes a Lot through IHasEntity&lt;Lot&gt;;
    /// every field gets a LotFormFieldKey so later settings can address it.
    /// </summary>
    public static class LotFormContextBuilder
    {
        /// <summary>
        /// Adds the intake, available and shelf-life dates and the address and article type texts,
        /// all bound straight to the lot; inside this class it is only called while creating a lot.
        /// </summary>
        public static void CreateParameterFields<TViewModel>(this NorrorelFormContext2<TViewModel> context) where TViewModel : ViewModelBase, IHasEntity<Lot>
        {
            context.AddFieldDateTime(BestmixToken.Field_IntakeDate,
                    x => x.Entity.IntakeDateLocal, DisplayWidth._300)
                .WithKey(FormFieldKeys.LotFormFieldKey.IntakeDate);

            context.AddFieldDateTime(BestmixToken.Field_AvailableDate,
                    x => x.Entity.AvailableDateLocal, DisplayWidth._300)
                .WithKey(FormFieldKeys.LotFormFieldKey.AvailableDate);

            context.AddFieldDateTime(BestmixToken.Field_ShelflifeDate,
                    x => x.Entity.ShelflifeDateLocal, DisplayWidth._300)
                .WithKey(FormFieldKeys.LotFormFieldKey.ShelflifeDate);

            context.AddFieldText(BestmixToken.Field_AddressType,
                x => x.Entity.AddressType, DisplayWidth._300)
            .WithKey(FormFieldKeys.LotFormFieldKey.AddressType);

            context.AddFieldText(BestmixToken.Field_AddressNumber, 
                x => x.Entity.AddressNumber, DisplayWidth._300)
            .WithKey(FormFieldKeys.LotFormFieldKey.AddressNumber);

            context.AddFieldText(BestmixToken.Field_ArticleType, 
                x => x.Entity.ArticleType, DisplayWidth._300)
            .WithKey(FormFieldKeys.LotFormFieldKey.ArticleType);
        }

        /// <summary>
        /// Keys header fields that must already exist on the context; Description and
        /// ExtendedDescription are cast with as, so if either was added with another value type the
        /// cast yields null and setting Key throws.
        /// </summary>
        public static void AssignFormFieldKeysToHeaderFormContext<TViewModel>(this NorrorelFormContext2<TViewModel> formContext, 
            bool isNewlyCreatedEntity) 
            where TViewModel : ViewModelBase, IHasEntity<Lot>
        {
            // Code
            var formField = formContext.GetField(x => x.Entity.Code);
            formField.Key = FormFieldKeys.LotFormFieldKey.Code;
            if (isNewlyCreatedEntity)
            {
                // A newly created lot gets its code field locked.
                formField.IsReadOnly = true;
            }

            // Desc           
            var descrFormField = formContext.GetField(x => x.Entity.Description) as NorrorelFormField<MultiLanguageText>;
            descrFormField.Key = FormFieldKeys.LotFormFieldKey.Descr;

            // ExtDesc
            var extDescrFormField =
                formContext.GetField(x => x.Entity.ExtendedDescription) as NorrorelFormField<MultiLanguageText>;
            extDescrFormField.Key = FormFieldKeys.LotFormFieldKey.ExtDescr;

            // Folder
            if (isNewlyCreatedEntity)
            {
                // For a new lot the folder field is looked up by the Folder expression itself, for
                // an existing lot by Folder.DisplayValue, so each branch must match the expression
                // the field was added with.
                formContext.GetField(x => x.Entity.Folder).Key = FormFieldKeys.LotFormFieldKey.Folder;
            }
            else
            {
                formContext.GetField(x => x.Entity.Folder.DisplayValue).Key = FormFieldKeys.LotFormFieldKey.Folder;
            }
        }

        /// <summary>
        /// Fields appear in the order they are added here. An unknown linked material type throws
        /// before any field is added. The callbacks nttWasChanged and siteWasChanged are optional
        /// and only invoked when supplied.
        /// </summary>
        public static async Task CreateOrExtendFormContext<TViewModel>(
            this NorrorelFormContext2<TViewModel> context,
            TViewModel viewmodel,
            IEnumerable<NorrorelFormTemplateSetting> templateSettings,
            WorkingDataSet wds,
            bool isForCreate,
            bool disableDomainKeyFields,
            string linkedMaterialTypeName,
            bool doNotChangeSite,
            int priceValuesDecimals,
            LotAnalysisViewModel analysisViewModel = null,
            Func<ListNutrientToleranceTable, Task> nttWasChanged = null,
            Func<Task> siteWasChanged = null,
            bool productDetailsReadOnly = false) 
            
            where TViewModel : ViewModelBase, IHasEntity<Lot>, IHasVersionLinkedToProduct, ICanHaveUnlimitedAmounts, IHaveAvailableQuantity
        {
            // Read only for the UseStatuses switch further down.
            var application = new ApplicationSettings(viewmodel.ClientContext);

            if (linkedMaterialTypeName == BestmixDomainType.Ingredient.Name)
            {
				// Only ingredients whose CustomerId equals -1 are offered in the lookup.
				var items = (await viewmodel.ApiClient.GetListObjects<ListIngredient>())
                    .Where(x => x.CustomerId == -1).ToList();

                // The SiteChangedHelper is given one callback that resets LinkedMaterialId to 0
                // and one that reads the currently linked ingredient.
                context.AddFieldForeignKeyLookup<TViewModel, Lot, ListIngredient>(
                        viewmodel,
                        BestmixToken.Field_Ingredient,
                        x => (ListIngredient)x.Entity.LinkedMaterial, items,
                        FilterHelper.GetIngredientSiteFilters<ListIngredient>())
                    .WithDisplayWidth(DisplayWidth._600)
                    .WithKey(FormFieldKeys.LotFormFieldKey.Ingredient)
                    .WithIsRequired()
                    .WithCustomHandler(new SiteChangedHelper(viewmodel.EventAggregator,
                        () => viewmodel.Entity.LinkedMaterialId = 0, 
                        () => (ListIngredient)viewmodel.Entity.LinkedMaterial));
            }
            else if (linkedMaterialTypeName == BestmixDomainType.Product.Name)
            {
                // Product masters get the same CustomerId -1 restriction, passed as a filter
                // instead of a pre-filtered list.
                var productMasterFilter = new NorrorelFilter<ListProductMaster>(x => x.CustomerId, NorrorelFilterOperator.Equals, -1);

                // Choosing a master runs OnProductMasterSelected, which loads that master's
                // product versions into the view model.
                var productMasterFormField = await context.AddProductMasterSelectionField<TViewModel, Lot>(viewmodel, x=> x.Entity.ProductMaster, productMaster => OnProductMasterSelected(viewmodel, productMaster), productMasterFilter);
                productMasterFormField.Key = FormFieldKeys.LotFormFieldKey.ProductMaster;

                if (productDetailsReadOnly)
                { 
                    productMasterFormField.IsReadOnly = true;
                }
                
                // The version field takes one of three forms: a read-only number when product
                // details are locked, a selectable version while creating, and otherwise read-only
                // text bound through the view model's Product rather than Entity.Product.
                if (productDetailsReadOnly)
                {
                    context.AddFieldNumeric(BestmixToken.Field_ProductVersion,
                            x => x.Entity.Product.Version,
                            DisplayWidth._150)
                        .WithIsReadOnly(true)
                        .WithHideClear(true)
                        .WithKey(FormFieldKeys.LotFormFieldKey.Product);
                } 
                else if (isForCreate)
                {
                    context.AddProductVersionSelectionField<TViewModel, Lot>(viewmodel, product => OnProductSelected(viewmodel, product))
                        .Key = FormFieldKeys.LotFormFieldKey.Product;
                }
                else
                {
                    context.AddFieldText(BestmixToken.Field_ProductVersion,
                            x => x.Product.Version,
                            DisplayWidth._150)
                        .WithIsReadOnly(true)
                        .WithHideClear(true)
                        .WithKey(FormFieldKeys.LotFormFieldKey.Product);
                }
            }
            else
            {
                // Only Ingredient and Product type names are handled.
                throw new NotImplementedException($"LinkedMaterialType {linkedMaterialTypeName}.");
            }

            // Template and type are shown for information only: one-way bound and read-only.
            context.AddFieldText(BestmixToken.Field_Template, 
                x => x.Entity.LotTemplate, DisplayWidth._300)
                .WithKey(FormFieldKeys.LotFormFieldKey.Template)
                .WithIsOneWayBinding(true)
                .WithIsReadOnly(true);
            
            context.AddFieldText(NorrorelTranslateToken.Field_Type, 
                    x => x.Entity.LinkedMaterialTypeName, DisplayWidth._300)
                .WithKey(FormFieldKeys.LotFormFieldKey.Type)
                .WithIsOneWayBinding(true)
                .WithIsReadOnly(true);

            // Creating needs Create permission on a site and editing needs Update, e.g. an
            // existing lot only offers sites where the user may update lots.
            var permission = isForCreate ? EntityPermission.Create : EntityPermission.Update;
            // System sites and sites without read permission are dropped before the permission
            // filter on the lot's SiteId property narrows the list further.
            var sites = (await viewmodel.ApiClient.GetListObjects<ListSite>())
                .Where(x => !x.SystemSite && x.HasReadPermission).ToList();
            
            var allowedSites = viewmodel.Permissions.FilterForGivenDomainTypeSecurityProperty(sites, BestmixDomainType.Lot, "SiteId", permission);

            
            // When the site must stay fixed it is shown as read-only text, so OnSiteChanged can
            // never fire.
            if (doNotChangeSite)
            {
                context.AddFieldText(BestmixToken.Field_Site,
                        x => x.Entity.Site, DisplayWidth._300)
                    .WithIsReadOnly()
                    .WithIsOneWayBinding()
                    .WithKey(FormFieldKeys.LotFormFieldKey.Site);
            }
            else
            {
                // Picking another site reinitialises the lot analysis through OnSiteChanged.
                context.AddFieldForeignKeyLookup<TViewModel, Lot, ListSite>(viewmodel,
                        BestmixToken.Field_Site,
                        x => x.Entity.Site,
                        allowedSites,
                        additionalOnSelectItemChanged: o => OnSiteChanged(viewmodel, analysisViewModel, siteWasChanged))
                    .WithKey(FormFieldKeys.LotFormFieldKey.Site);
            }
            
            // Ticking the box runs OnUnlimitedQuantityUpdated; read-only state is asked from the
            // view model each time rather than fixed here.
            context.AddFieldCheckBox(BestmixToken.Field_UnlimitedQuantity, 
                x => x.UnlimitedQuantity,
                unlimitedQuantity => OnUnlimitedQuantityUpdated(viewmodel, unlimitedQuantity))
                .WithKey(FormFieldKeys.LotFormFieldKey.UnlimitedQuantity)
                .WithDynamicIsReadOnly(() => viewmodel.IsUnlimitedQuantityReadOnly);

            // The storage bin can only be chosen for a new lot; each choice pushes the whole
            // working copy to the backend through UpdateWorkingCopy.
            if (viewmodel.Entity.IsNew)
            {
                var storageBinLookupItems = (await viewmodel.ApiClient.GetListObjects<ListStorageBin>());

                context.AddFieldForeignKeyLookup<TViewModel, Lot, ListStorageBin>(
                        viewmodel,
                        BestmixToken.Field_StorageBin,
                        x => x.Entity.StorageBinEntity, storageBinLookupItems,
                        additionalOnSelectItemChanged: async x =>
                        {
                            await viewmodel.ExecuteFunction(NorrorelApiFunction.UpdateWorkingCopy, viewmodel.Entity);
                        })
                    .WithKey(FormFieldKeys.LotFormFieldKey.StorageBin)
                    .WithIsReadOnly(disableDomainKeyFields);
            }
            else
            {
                // Existing lots only display the bin's text, one-way bound.
                context.AddFieldText(BestmixToken.Field_StorageBin,
                        x => x.Entity.StorageBinDisplayValue, DisplayWidth._300)
                    .WithKey(FormFieldKeys.LotFormFieldKey.StorageBin)
                    .WithIsReadOnly()
                    .WithIsOneWayBinding();
            }

            // Storage location edits also push the working copy; like the bin lookup it is locked
            // when disableDomainKeyFields is true.
            context.AddFieldText(BestmixToken.Field_StorageLocation, x => x.Entity.StorageLocation, DisplayWidth._300, onFieldUserEdited: async x =>
            {
                await viewmodel.ExecuteFunction(NorrorelApiFunction.UpdateWorkingCopy, viewmodel.Entity);
            })
                .WithKey(FormFieldKeys.LotFormFieldKey.StorageLocation)
            .WithIsReadOnly(disableDomainKeyFields);

            // Quantity is display only; the ?. means a missing composition unit gives a null
            // description for the postfix.
            context.AddFieldNumeric(BestmixToken.Field_Quantity,
                    x => x.Entity.VisualQuantity,
                    DisplayWidth._150)
                .WithPostfixToken(wds.UnitSystem.CompositionUnit?.DescriptionOrNoDescription.AsToken())
                .WithKey(FormFieldKeys.LotFormFieldKey.Quantity)
                .WithIsReadOnly()
                .WithNumberOfDecimals(2);

            // The entered available quantity is not bound back; it is sent as a double to
            // SetLotAvailableQuantity, and read-only state is evaluated dynamically.
            context.AddFieldNumeric(BestmixToken.Field_AvailableQuantity,
                    x => x.VisualAvailableQuantity,
                    DisplayWidth._150,
                    onFieldUserEdited: async d => await viewmodel.ExecuteFunction(ApiFunction.SetLotAvailableQuantity,
                        viewmodel.Entity, new FunctionArgument().WithDouble(d)))
                .WithPostfixToken(wds.UnitSystem.CompositionUnit?.DescriptionOrNoDescription.AsToken())
                .WithKey(FormFieldKeys.LotFormFieldKey.AvailableQuantity)
                .WithDynamicIsReadOnly(() => viewmodel.IsAvailableQuantityReadonly)
                .WithNumberOfDecimals(2);

            context.AddFieldNumeric(BestmixToken.Field_AllocatedQuantity,
                    x => x.Entity.VisualAllocatedQuantity,
                    DisplayWidth._150)
                .WithPostfixToken(wds.UnitSystem.CompositionUnit?.DescriptionOrNoDescription.AsToken())
                .WithKey(FormFieldKeys.LotFormFieldKey.AllocatedQuantity)
                .WithIsReadOnly()
                .WithNumberOfDecimals(2);

            // A null currency or weight unit interpolates as empty, e.g. currency "EUR" with no
            // weight unit gives "EUR / ".
            var unit =
                $"{wds.Currency?.DescriptionOrNoDescription} / {wds.PriceWeightUnit?.DescriptionOrNoDescription}";

            // Price edits go through LotSetPrice, shown with the caller's number of decimals.
            context.AddFieldNumeric(BestmixToken.Field_Price,
                    x => x.Entity.VisualPrice, 
                    DisplayWidth._150,
                    onFieldUserEdited: async d => await viewmodel.ExecuteFunction(ApiFunction.LotSetPrice, 
                        viewmodel.Entity, new FunctionArgument().WithDouble(d)))
                .WithPostfixToken(unit.AsToken())
                .WithKey(FormFieldKeys.LotFormFieldKey.Price)
                .WithNumberOfDecimals(priceValuesDecimals);

            // Statuses are only offered when the application uses them, restricted to the Lot
            // domain type and sorted by Sequence.
            if (application.UseStatuses)
            {
                var lookupItems =
                    (await viewmodel.ApiClient.GetListObjects<ListStatus>(ApiFilter.ForField(nameof(ListStatus.ForDomainTypeName), BestmixDomainType.Lot.Name)))
                    .OrderBy(x => x.Sequence);

                // The chain ends in an assignment on the field's GridContext, so the field itself
                // is not kept.
                context.AddFieldForeignKeyLookup<TViewModel, Lot, ListStatus>(viewmodel,
                        BestmixToken.Field_Status, x => x.Entity.Status,
                        lookupItems)
                    .WithKey(FormFieldKeys.LotFormFieldKey.Status).GridContext.HideLookupEditValueWhenNoPermission = true;
            }

            // The caller's nttWasChanged is handed over as-is and may be null.
            var nttItems = await viewmodel.ApiClient.GetListObjects<ListNutrientToleranceTable>();

            context.AddFieldForeignKeyLookup<TViewModel, Lot, ListNutrientToleranceTable>(viewmodel,
                    BestmixDomainType.NutrientToleranceTable.TranslateToken,
                    x => x.Entity.NutrientToleranceTable, nttItems,
                    additionalOnSelectItemChanged: nttWasChanged)
                .WithKey(FormFieldKeys.LotFormFieldKey.NutrientToleranceTable);

            // Only packagings whose unit is a weight unit are offered.
            var packagingItems = (await viewmodel.ApiClient.GetListObjects<ListLotPackaging>())
                .Where(x => x.Unit.UnitType == BestmixUnitType.WeightUnit).ToList();

            // A packaging change updates the size field's unit postfix and resends the current
            // size through PackagingChanged.
            context.AddFieldForeignKeyLookup<TViewModel, Lot, ListLotPackaging>(viewmodel,
                    BestmixToken.Field_Packaging,
                    x => x.Entity.LotPackaging, packagingItems, additionalOnSelectItemChanged: async p => await PackagingChanged(p, context))
                .WithKey(FormFieldKeys.LotFormFieldKey.Packaging).GridContext.HideLookupEditValueWhenNoPermission = true;

            // Size edits are sent to the backend by OnVisualSizeEdited instead of being written to
            // the lot.
            context.AddFieldNumeric(BestmixToken.Field_AveragePackagingSize,
                    x => x.Entity.VisualPackagingSize,
                    DisplayWidth._150,
                    onFieldUserEdited: o => OnVisualSizeEdited(viewmodel, o))
                .WithNumberOfDecimals(2)
                .WithKey(FormFieldKeys.LotFormFieldKey.AveragePackagingSize);

            context.AddFieldText(BestmixToken.Field_InternalReference,
                    x => x.Entity.InternalReference,
                    DisplayWidth._300)
                .WithKey(FormFieldKeys.LotFormFieldKey.InternalReference);

            context.AddFieldText(BestmixToken.Field_ExternalReference, x => x.Entity.ExternalReference, DisplayWidth._300)
                .WithKey(FormFieldKeys.LotFormFieldKey.ExternalReference);

            context.AddFieldNumericInt(NorrorelTranslateToken.Field_Version, x => x.Entity.Version, DisplayWidth._150)
                .WithKey(FormFieldKeys.LotFormFieldKey.Version);

            // Parameter fields are only added while creating.
            if (isForCreate)
            {
                CreateParameterFields(context);
            }
            
            context.AddFieldText(BestmixToken.Field_Memo, x => x.Entity.Memo, DisplayWidth._600)
                .WithDisplayHeightInPixels(100)
                .WithKey(FormFieldKeys.LotFormFieldKey.Memo);

            // Runs last so the settings reach every field added above.
            context.ApplyTemplateSettings(templateSettings);
        }

        /// <summary>
        /// Sends the entered size, null included, as a double argument to SetLotPackagingSize.
        /// </summary>
        static Task OnVisualSizeEdited<TViewModel>(TViewModel viewmodel, double? arg) where TViewModel : ViewModelBase, IHasEntity<Lot>
        {
            return viewmodel.ExecuteFunction(ApiFunction.SetLotPackagingSize, viewmodel.Entity,
                new FunctionArgument().WithDouble(arg));
        }

        /// <summary>
        /// The notification follows the awaited shared function so the view model reacts to the lot
        /// after the change.
        /// </summary>
        static async Task OnUnlimitedQuantityUpdated<TViewModel>(TViewModel viewModel, bool unlimitedQuantity) where TViewModel : ViewModelBase, IHasEntity<Lot>, ICanHaveUnlimitedAmounts
        {
            await viewModel.ExecuteSharedFunction(SharedFunction.LotSetUnlimitedQuantity, viewModel.Entity, new FunctionArgument().WithBool(unlimitedQuantity));
            viewModel.NotifyEntityUnlimitedQuantityUpdated();
        }

        /// <summary>
        /// Here ctx.Entity is the view model and ctx.Entity.Entity the lot; the existing packaging
        /// size is sent again after the unit postfix is switched to the new packaging.
        /// </summary>
        static async Task PackagingChanged<TViewModel>(ListLotPackaging arg, NorrorelFormContext2<TViewModel> ctx) where TViewModel : ViewModelBase, IHasEntity<Lot>
        {
            SetPostFixToken(arg, ctx);
            await OnVisualSizeEdited(ctx.Entity, ctx.Entity.Entity.VisualPackagingSize);
        }
        
        /// <summary>
        /// Reinitialises the lot analysis on the backend before rebuilding the analysis value
        /// collection, if an analysis view model was given, and then runs the caller's callback.
        /// </summary>
        static async Task OnSiteChanged<TViewModel>(TViewModel viewModel, LotAnalysisViewModel analysisViewModel, Func<Task> siteWasChanged) where TViewModel : ViewModelBase, IHasEntity<Lot>
        {
            await viewModel.ExecuteFunction(ApiFunction.InitializeLotAnalysis, viewModel.Entity);
            analysisViewModel?.CreateAndSetAnalysisValueCollection();

            if (siteWasChanged != null)
            {
                await siteWasChanged();
            }
        }

        /// <summary>
        /// A null selection is ignored, and so is choosing the product already linked, e.g.
        /// LinkedMaterialId 42 and product 42 does nothing.
        /// </summary>
        static async Task OnProductSelected<TViewModel>(TViewModel viewModel, ListProduct product) where TViewModel : ViewModelBase, IHasEntity<Lot>, IHasVersionLinkedToProduct
        {
            if (product is not null)
            { 
                if (viewModel.Entity.LinkedMaterialId != product?.Id)
                {
                    await viewModel.ExecuteSharedFunction(
                        SharedFunction.LotSetProductVersion,
                        viewModel.Entity,
                        new FunctionArgument().WithInt(product.Id));
                    
                    viewModel.NotifyEntityProductVersionUpdated();
                }
            }
        }

        /// <summary>
        /// Clearing the master also counts as a change when the lot had one, since null?.Id is
        /// null; the null id is then sent as well. The shared function returns the master's
        /// products as JSON, and a warning is shown when a chosen master has no active version. The
        /// list is stored on the view model either way before it is notified.
        /// </summary>
        static async Task OnProductMasterSelected<TViewModel>(TViewModel viewmodel, ListProductMaster productMaster) where TViewModel : ViewModelBase, IHasEntity<Lot>, IHasVersionLinkedToProduct
        {
            if (productMaster?.Id != viewmodel.Entity.ProductMasterId)
            {
                var ff = await viewmodel.ExecuteSharedFunction(SharedFunction.LotSetProductMaster, viewmodel.Entity, new FunctionArgument().WithInt(productMaster?.Id));

                var lst = ff.Result.Json.FromJson<List<ListProduct>>();

                if (productMaster is not null)
                {
                    if (lst.Any(p => p.ActiveVersion) == false)
                    {
                        viewmodel.DialogProvider.ShowMessageBox(viewmodel, 
                            BestmixToken.MsgBox_ProductMasterNoActiveProduct, 
                            BestmixToken.UILabel_NoActiveProduct,
                            MsgBoxButton.MsgButtonOk, MsgBoxImage.MsgImageWarning);
                    }
                }
                
                viewmodel.ProductsFromMaster = lst;
                viewmodel.NotifyEntityProductMasterUpdated(false);
            }
        }

        /// <summary>
        /// A null packaging or unit leaves the size field with a null description as its postfix.
        /// </summary>
        public static void SetPostFixToken<TViewModel>(ListLotPackaging arg, NorrorelFormContext2<TViewModel> context) where TViewModel : ViewModelBase, IHasEntity<Lot>
        {
            var unitDesc = arg?.Unit?.DescriptionText;
            context.GetField(x => x.Entity.VisualPackagingSize).PostfixToken = unitDesc.AsToken(); ;
        }
    }
}
