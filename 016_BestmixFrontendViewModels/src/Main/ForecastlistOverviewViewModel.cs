/*
 * Overview list for forecast lists, shown with the view of the generic ListForecastList overview.
 * CreateNew opens an edit tab and creates a new list in it, passing a folder argument and a
 * customer argument to the edit view model. IsCustomerSpecific is raised by
 * CreateNewCustomerSpecificCommand before the base command runs. CreateNew reads the flag and
 * resets it after each creation. A compare-report button is added to the menu only when the user
 * holds that function permission.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.Frontend.Attributes;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjectFunctionPermissions;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.Enums;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Common;
using Bestmix.Frontend.ViewModels.Dialogs;
using Bestmix.Frontend.ViewModels.Enums;
using Bestmix.Frontend.ViewModels.Helpers;
using System.Linq.Expressions;
using System.Windows.Threading;

namespace Bestmix.Frontend.ViewModels.Main;
[UseViewFrom(typeof(OverviewViewModel<ListForecastList>))]
public class ForecastlistOverviewViewModel : BestmixOverviewViewModel<ListForecastList>
{
    #region Public Properties
    bool isCustomerSpecific;
    public bool IsCustomerSpecific
    {
        get => isCustomerSpecific;
        private set
        {
            if (isCustomerSpecific == value)
            {
                return;
            }

            isCustomerSpecific = value;
            OnPropertyChanged(nameof(IsCustomerSpecific));
        }
    }
    #endregion (Properties)

    #region Create
    /// <summary>
    /// The edit tab is opened before the entity is created, and the edit view model shares this
    /// overview's TabManager.
    /// </summary>
    public override async Task<IDomainObject> CreateNew(NorrorelDomainSubType subtype)
    {
        var forecastListVm = new ForecastListEditViewModel(IsCustomerSpecific, IsCustomerEnabled)
        {
            IsNewlyCreatedEntity = true
        };
        forecastListVm.TabManager = TabManager;
        await TabManager.OpenTab(forecastListVm, forecastListVm.DomainType, Int32.MinValue);

        int? initialFolderId = CurrentFolder?.Id;
        // A folder id of -1 is treated the same as no current folder. For example, Id 7 produces
        // SetInitialFolder(7), while Id -1 or no folder produces no folder argument.
        initialFolderId = initialFolderId == -1 ? null : initialFolderId;

        var args = new List<ApiFunctionWithArgument>();
        if (initialFolderId != null)
        {
            args.Add(new ApiFunctionWithArgument(NorrorelApiFunction.SetInitialFolder,
            new FunctionArgument().WithInt(initialFolderId)));
        }

        // For a list that is not customer-specific, the CustomerId foreign key is set to -1.
        if (IsCustomerSpecific == false)
        {
            args.Add(new ApiFunctionWithArgument(NorrorelApiFunction.SetForeignKey,
            new FunctionArgument { String = "CustomerId", Int = -1 }));
        }

        // The collection expression spreads the argument list, which may be empty, into the call.
        await forecastListVm.CreateNew([.. args]);
        // Reset after each creation so that the next plain create is not customer-specific.
        IsCustomerSpecific = false;
        // Returns the entity now held by the edit view model.
        return forecastListVm.Entity;
    }
    #endregion (Create)

    #region Functions
    public bool HasFunctionForecastListCompareReport => Permissions.HasFunctionPermission(BestmixFunctionPermission.ForecastListFunction_CompareReport);
    #endregion (Functions)

    #region Overrides

    protected override async Task CreateNewCustomerSpecificCommand()
    {
        // The flag must be set before the base command runs, since CreateNew reads it to decide
        // whether to add the CustomerId argument.
        IsCustomerSpecific = true;
        await base.CreateNewCustomerSpecificCommand();
    }

    protected override async Task<NorrorelMenuItemGroupCollection> CreateGroupedButtons()
    {
        var groupCollection = await base.CreateGroupedButtons();

        if (HasFunctionForecastListCompareReport)
        {
            // Added to group 40 with priority 120. hasAccess always returns true because the
            // permission is already checked above.
            groupCollection.AddToSpecificGroup(40,
            new NorrorelMenuButton(token: BestmixToken.UILabel_CompareReport,
            image: BestmixImage.CompareForecastList,
            command: CommandBuilder.CreateAsync(async () => await ShowForecastListsCompareWizard()),
            hasAccess: () => true, priority: 120));
        }

        return groupCollection;
    }
    #endregion (Overrides)

    #region Methods
    private async Task ShowForecastListsCompareWizard()
    {
        var helper = new ListReportsWizardHelper(this, this);
        // The ids currently selected in the overview are passed to the compare wizard.
        var selected = GetSelectedIds();
        await helper.ShowForecastListCompareWizard(selected, ForecastListCompareReportOpenedFrom.ForecastListOverview);
    }
    #endregion (Methods)
}
