/*
 * Lists material price lists and opens new or existing ones in edit tabs, handing each edit view
 * model the shared products cache from the constructor. IsCustomerSpecific is a one-shot flag:
 * CreateNewCustomerSpecificCommand sets it before running the base command, and CreateNew reads it
 * to build the edit view model and its initialization calls, then resets it to false. CreateNew
 * opens the tab before initializing the entity and returns the created entity.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Frontend.Attributes;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Bestmix.Domain.ListObjects;
using Bestmix.Frontend.ViewModels.Common;
using Bestmix.Frontend.ViewModels.Main.Products.Helpers;

namespace Bestmix.Frontend.ViewModels.Main.MaterialPriceLists;

[UseViewFromAttribute(typeof(OverviewViewModel<ListMaterialPriceList>))]
public class MaterialPriceListOverviewViewModel : BestmixOverviewViewModel<ListMaterialPriceList>
{
    private bool _isCustomerSpecific;

    public bool IsCustomerSpecific
    {
        get => _isCustomerSpecific;
        private set => Set(ref _isCustomerSpecific, value);
    }

    private readonly AllProductsCache _allProductsCache;

    public MaterialPriceListOverviewViewModel(AllProductsCache allProductsCache)
    {
        _allProductsCache = allProductsCache;
    }

    public override async Task<IDomainObject> CreateNew(NorrorelDomainSubType subtype)
    {
        var materialPriceListEditVm = new MaterialPriceListEditViewModel(IsCustomerSpecific, IsCustomerEnabled)
        {
            IsNewlyCreatedEntity = true,
            AllProductsCache = _allProductsCache,
            TabManager = TabManager
        };
        await TabManager.OpenTab(materialPriceListEditVm, materialPriceListEditVm.DomainType);
        // A folder id of -1 maps to null, so no SetInitialFolder call is added, as for a missing
        // folder.
        var currentFolderId = CurrentFolder?.Id == -1 ? null : CurrentFolder?.Id;

        var initializeMethodParams = new List<ApiFunctionWithArgument>();
        if (currentFolderId.HasValue)
        {
            initializeMethodParams.Add(new ApiFunctionWithArgument(NorrorelApiFunction.SetInitialFolder, new FunctionArgument().WithInt(currentFolderId)));
        }
        
        // Only non-customer-specific lists get their CustomerId foreign key preset to -1.
        if (IsCustomerSpecific is false)
        {
            initializeMethodParams.Add(new ApiFunctionWithArgument(NorrorelApiFunction.SetForeignKey, new FunctionArgument()
            {
                String = "CustomerId",
                Int = -1
            }));
        }
        
        await materialPriceListEditVm.CreateNew(initializeMethodParams.ToArray());

        // Resetting here keeps a later plain creation from inheriting the customer-specific mode.
        IsCustomerSpecific = false;

        return materialPriceListEditVm.Entity;
    }

    protected override async Task CreateNewCustomerSpecificCommand()
    {
        IsCustomerSpecific = true;
        await base.CreateNewCustomerSpecificCommand();
    }
    
    protected override async Task<IEditViewModel> CreateEditViewModel(ListMaterialPriceList forListObject)
    {
        // The as cast yields null for any other edit view model type; that null is returned
        // without a cache.
        var viewModel = await base.CreateEditViewModel(forListObject) as MaterialPriceListEditViewModel;
        if (viewModel != null)
        {
            viewModel.AllProductsCache = _allProductsCache;
        }

        return viewModel;
    }
}
