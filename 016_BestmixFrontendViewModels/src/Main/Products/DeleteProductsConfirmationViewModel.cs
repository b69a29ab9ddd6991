using Norrorel.Framework.Attributes;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DomainObjects.Dtos;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes;
using Norrorel.Framework.Frontend.Enums;
using Norrorel.Framework.Frontend.Interfaces.Other;
using Norrorel.Framework.Frontend.ViewModels.Helpers;
using System;
using System.Linq;
using System.Threading.Tasks;
using Norrorel.Framework.Frontend.Attributes;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.CommonDialogs;
using Norrorel.Framework.ListObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.FunctionArguments.Products;
using Bestmix.Domain.TranslateTokens;
using System.Collections.Generic;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.ListObjects.Formulas;

namespace Bestmix.Frontend.ViewModels.Main.Products;

[UseViewFrom(typeof(DeleteConfirmationViewModel))]
public class DeleteProductsConfirmationViewModel : DeleteConfirmationViewModel
{
    public DeleteProductsConfirmationViewModel(ITabManager tabManager, IEnumerable<ListProduct> entities) : base(BestmixDomainType.Product, tabManager, entities) { }

    protected override void AddExtraFieldsToEntitiesGridContext(NorrorelGridContext<EntityToDeleteRow> ctx)
    {
        ctx.AddFieldCheckBox(BestmixToken.Field_Active, $"{nameof(EntityToDeleteRow.Entity)}.{nameof(ListProduct.ActiveVersion)}", false);
    }

    protected override async Task SearchWhereReferencedAll()
    {
        IsProcessing = true;
        ShowProgressBar = false;
        using (new BusyIndicator(this, new ICanBeBusy[] { EntitiesContext, ReferencesContext }))
        {
            var products = EntitiesToDeleteDict.Values.Select(r => r.Entity).Cast<ListProduct>().ToList();

            // Use-case: Check References to products being deleted through this screen.
            // To be able to handle this case, extra implementation is needed since products have masters.
            // This master cannot be deleted since its also a child of ProductMaster in an n:n table (currently n:n tables cannot be marked as cascade)
            // Therefore the cascade on this relation will try to delete the products directly instead of the master
            // Solution: we'll first check WhereReferenced for all products to delete via RefMaps, and we'll then convert all selection's
            // by converting relations from products to their masters

            var arg = new ProductSearchWhereReferencedBeforeDeleteArg
            {
                ProductWithProductMasterIds = products.Select(p => new Tuple<int, int>(p.Id, p.ProductMasterId)).ToList()
            };

            // Perform function call
            var result = await ApiClient.ExecuteFunction(ApiFunction.ProductSearchWhereReferencedBeforeDelete, new Product(), arg);

            // The server returns the reference relations as JSON; these are grouped by
            // TargetEntityId so that each product row below only gets the relations pointing at
            // it.
            var refMaps = result.Result.Json.FromJson<List<RefMapRelationDto>>();

            // Group relations by referenced product ID (we'll check with this id when we check relations per product to delete)
            var customProductReferencesByProduct = refMaps.GroupBy(r => r.TargetEntityId).ToDictionary(i => i.Key, i => i.ToList());

            int counter = 0;
            // The count is taken before the loop; the progress text shows the items done and the
            // items remaining, e.g. 2 and 3 for the third of five products.
            int totalcount = EntitiesToDeleteDict.Values.Count;
            foreach (var entityToDelete in EntitiesToDeleteDict.Values)
            {
                var busyToken = NorrorelTranslateToken.CheckingPermissionsProgress.WithParams(entityToDelete.Entity.DisplayValue, counter, totalcount - counter);
                EntitiesContext.BusyStatus.DisplayToken = busyToken;

                // Lookup relations by product id 
                var customReferencesOnLayer = customProductReferencesByProduct.GetValueForKey(entityToDelete.Entity.Id);

                // Search references
                await SearchWhereReferencedSingle(entityToDelete, customReferencesOnLayer);
                
                counter++;
            }
            
            // Mapping of production orders to main production orders
            if (ReferencesPerEntity.Values
                .SelectMany(x => x)
                .Any(x => x.IsBlocked && x.IsBlockedByDeleteAction && !x.IsBlockedByCascadeDelete && !x.IsBlockedBySecurity && x.SourceDomainTypeName == BestmixDomainType.ProductionOrder.Name))
            {
                await DeleteConfirmationViewModelHelper.MapIncludedProductionOrdersToMainProductionOrders(EntityDomainType, ReferencesPerEntity, ApiClient);
            }
        }

        // Reset after the busy indicator is disposed so the screen leaves the processing state
        // once all references are known.
        IsProcessing = false;
        ShowProgressBar = false;
        ElapsedTime = string.Empty;
    }

    public override async Task DeleteAll()
    {
        IsProcessing = false;

        // Only rows marked CanBeDeleted are deleted; rows with blocking references are left in
        // EntitiesToDeleteDict and stay in the grid.
        var products = EntitiesToDeleteDict.Values.Where(x => x.CanBeDeleted == true).Select(x => x.Entity).Cast<ListProduct>().ToList();
        // If any product to delete is an active version, a product-specific warning replaces the
        // generic multi-delete question. Both boxes default to No, so closing the dialog does not
        // confirm.
        if (products.Any(p => p.ActiveVersion))
        {
            DeleteConfirmed = DialogProvider.ShowMessageBox(this, BestmixToken.MsgBox_DeleteProductsConfirmation, NorrorelTranslateToken.MsgBox_DeleteEntityConfirmationTitle.WithParams(EntityDomainType.TranslateToken.TokenTranslatedValue?.ToLowerWithUiLanguageCapitalization()), MsgBoxButton.YesNo, MsgBoxImage.Question, false, false, MsgBoxResult.No).GetValueOrDefault();
        }
        else
        {
            DeleteConfirmed = DialogProvider.ShowMessageBox(this, NorrorelTranslateToken.MsgBox_DeleteMultiConfirmation.WithParams(EntityDomainType.TranslateToken.TokenTranslatedValue?.ToLowerWithUiLanguageCapitalization()), NorrorelTranslateToken.MsgBox_DeleteEntityConfirmationTitle.WithParams(EntityDomainType.TranslateToken.TokenTranslatedValue?.ToLowerWithUiLanguageCapitalization()), MsgBoxButton.YesNo, MsgBoxImage.Question, false, false, MsgBoxResult.No).GetValueOrDefault();
        }
        
        if (DeleteConfirmed)
        {
            using (new BusyIndicator(this, new ICanBeBusy[] { EntitiesContext, ReferencesContext }))
            {
                // List of entity id's to perform post-deletion actions for ProductMasterId, ProductAnalysis, formula properties and securities.
                var productMasterIdsWithDeletedActiveVersion = new List<Tuple<int, int>>();
                var deletedProducts = new List<ListProduct>();
                IsProcessing = true;
                var counter = 0;
                var totalCount = products.Count();
                // ToList takes a snapshot because the loop removes each product from
                // EntitiesToDeleteDict while iterating.
                foreach (var product in products.ToList())
                {
                    var busyToken = NorrorelTranslateToken.DeleteProgress.WithParams(product.DisplayValue, counter, totalCount - counter);
                    EntitiesContext.BusyStatus.DisplayToken = busyToken;
                    ReferencesContext.BusyStatus.DisplayToken = busyToken;

                    try
                    {
                        await DeleteSingle(product, true);
                    }
                    catch (NorrorelException exception)
                    {
                        ExceptionHandler.Handle(exception);
                        counter++;
                        continue;
                    }

                    // A product is added to the deleted list and dropped from EntitiesToDeleteDict
                    // only when DeleteSingle succeeded, so ProductActionsAfterDelete does not
                    // receive products whose delete raised a NorrorelException.
                    deletedProducts.Add(product);
                    if (product.ActiveVersion)
                    {
                        // The master id is paired with the version of the deleted active product,
                        // so the server knows which master lost its active version and which
                        // version that was.
                        productMasterIdsWithDeletedActiveVersion.Add(new Tuple<int, int>(product.ProductMasterId, product.Version));
                    }
                    
                    EntitiesToDeleteDict.Remove(product.Id);
                    counter++;
                }
                
                var functionArg = new ProductActionsAfterDeleteArg
                {
                    ProductMasterIdsWithDeletedActiveVersion = productMasterIdsWithDeletedActiveVersion,
                    DeletedProducts = deletedProducts
                };
                // Runs once after all deletes rather than per product, so the follow-up work for
                // masters, analyses, formula properties and securities is batched in one server
                // call.
                await ExecuteFunction(ApiFunction.ProductActionsAfterDelete, new Product(), new FunctionArgument().WithJsonObject(functionArg));
            }

            IsProcessing = false;
        }
    }
}
