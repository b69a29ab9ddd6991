/*
 * Opens a stocklist edit tab from the overview and prepares the API functions used to create the
 * new stocklist there. CreateNewCustomerSpecificCommand sets the IsCustomerSpecific flag before
 * delegating to the base command. CreateNew reads that flag twice: it passes the flag to the edit
 * view model, and it decides whether to add the foreign key reset. CreateNew then clears the flag,
 * so the flag affects only the creation that follows it.
 */
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Attributes;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Bestmix.Domain.ListObjects;
using Bestmix.Frontend.ViewModels.Common;
using Bestmix.Frontend.ViewModels.Main.Stocklists;

namespace Bestmix.Frontend.ViewModels.Main;

/// <summary>
///     This viewmodel is used for overviews of stocklists. It additionally supports
///     the creation of customer specific stocklists.
/// </summary>
[UseViewFrom(typeof(OverviewViewModel<ListStocklist>))]
public class StockListOverviewViewModel : BestmixOverviewViewModel<ListStocklist>
{
    private bool _isCustomerSpecific;

    /// <summary>
    ///     Indicates whether or not the stocklist being created is customer specific.
    /// </summary>
    public bool IsCustomerSpecific
    {
        get => _isCustomerSpecific;
        private set
        {
            if (_isCustomerSpecific == value) return;
            _isCustomerSpecific = value;
            OnPropertyChanged(nameof(IsCustomerSpecific));
        }
    }

    public override async Task<IDomainObject> CreateNew(NorrorelDomainSubType subtype)
    {
        // The flag is read here, before CreateNew resets it, so the edit view model keeps the
        // customer-specific state.
        var editViewModel = new StocklistEditViewModel(IsCustomerSpecific, IsCustomerEnabled);
        editViewModel.IsNewlyCreatedEntity = true;
        editViewModel.TabManager = TabManager;
        await TabManager.OpenTab(editViewModel, editViewModel.DomainType);

        var folderId = CurrentFolder?.Id;
        // A folder id of -1 counts as no folder. For example, Id -1 becomes null and no
        // SetInitialFolder function is added. A null CurrentFolder gives null, and
        // GetValueOrDefault returns 0, so it stays null.
        if (folderId.GetValueOrDefault() == -1)
            folderId = null;
        var functions = new List<ApiFunctionWithArgument>();
        if (folderId.HasValue)
            functions.Add(new ApiFunctionWithArgument(NorrorelApiFunction.SetInitialFolder,
                new FunctionArgument().WithInt(folderId)));

        // The subtype is sent only for domain types implementing IHasDomainSubType; a null subtype
        // sends a null name.
        if (DomainType.DomainObjectType.Is<IHasDomainSubType>(false))
            functions.Add(new ApiFunctionWithArgument(NorrorelApiFunction.SetDomainSubType,
                new FunctionArgument().WithString(subtype?.Name)));

        // Reset the foreign key if the stocklist to be created
        // is not customer specific
        if (!IsCustomerSpecific)
            functions.Add(new ApiFunctionWithArgument(NorrorelApiFunction.SetForeignKey,
                new FunctionArgument {String = "CustomerId", Int = -1}));

        // The tab is already open at this point, so creation fills an edit view that is already
        // shown.
        await editViewModel.CreateNew(functions.ToArray());
        // The reset means a later plain creation is not treated as customer specific.
        IsCustomerSpecific = false;
        return editViewModel.Entity;
    }

    protected override async Task CreateNewCustomerSpecificCommand()
    {
        IsCustomerSpecific = true;
        await base.CreateNewCustomerSpecificCommand();
    }
}
