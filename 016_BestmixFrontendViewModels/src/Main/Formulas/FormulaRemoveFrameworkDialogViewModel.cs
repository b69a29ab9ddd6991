/*
 * Lets the user pick formulas from a filtered list and confirm the FormulaRemoveFramework API
 * function on them, with a checkbox for whether framework values are removed too. OnInitialized
 * loads the saved selections and query definitions for the formula domain type and builds the
 * selection list. It also builds a form whose single checkbox is bound to
 * CanRemoveFrameworkValues. Confirm reads ListControlViewModel, so it relies on OnInitialized
 * having run first. It checks the selection, requests locks, then sends the selected ids and the
 * checkbox value to the API. Any failure sets ErrorMessage and ShowErrorMessage and returns false,
 * which keeps the dialog open.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Frontend.ViewModels.CommonControls.SelectEntity;
using Norrorel.Framework.Notifications.Interfaces;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.ListObjects.Formulas;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Common;
using Bestmix.Frontend.ViewModels.Common.MultiUserDataControl.EntityLockHelper;
using Bestmix.Frontend.ViewModels.Helpers;
using System.Threading.Tasks;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;

namespace Bestmix.Frontend.ViewModels.Main.Formulas;

public class FormulaRemoveFrameworkDialogViewModel<TListFormula> : DialogViewModelBase, ICanConfirm, ICanCancel
    where TListFormula : class, IListFormula, new()
{
    private readonly EntityLockHelper _entityLockHelper;
    /// <summary>
    /// Resolved once from TListFormula and used both for the API filter and for the translated type
    /// name in the empty-selection error.
    /// </summary>
    private readonly NorrorelDomainType _domainType = NorrorelDomainType.GetByType<TListFormula>();


    /// <summary>
    /// Only Confirm assigns this; the equality check skips change notifications when the same token
    /// is set again.
    /// </summary>
    public NorrorelTranslateToken ErrorMessage
    {
        get;
        private set
        {
            if (Equals(field, value))
            {
                return;
            }

            field = value;
            OnPropertyChanged();
        }
    }

    public bool ShowErrorMessage
    {
        get;
        set
        {
            if (field == value)
            {
                return;
            }

            field = value;
            OnPropertyChanged();
        }
    }

    public ISelectEntityViewModel<TListFormula> ListControlViewModel
    {
        get;
        set
        {
            if (Equals(field, value))
            {
                return;
            }

            field = value;
            OnPropertyChanged();
        }
    }
    public INorrorelFormContext RemoveFrameworkFormContext
    {
        get;
        set
        {
            if (Equals(field, value))
            {
                return;
            }

            field = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Bound to the checkbox created in CreateRemoveFrameworkFormContext and sent as the bool
    /// argument of the API call in Confirm.
    /// </summary>
    public bool CanRemoveFrameworkValues
    {
        get;
        set
        {
            if (field == value)
            {
                return;
            }

            field = value;
            OnPropertyChanged();
        }
    }

    public override NorrorelImage Image => BestmixImage.BatchProcessing;

    public override NorrorelTranslateToken DisplayToken => BestmixToken.Button_RemoveFramework;

    public NorrorelFilter<TListFormula> Filter { get; }
    public IEnumerable<int> PreSelectedIds { get; }

    public FormulaRemoveFrameworkDialogViewModel(NorrorelUserSettingKey userSettingKey,
        NorrorelFilter<TListFormula> filter, IEnumerable<int> preSelectedIds, EntityLockHelper entityLockHelper)
    {
        ShowErrorMessage = false;
        UseModernStyle = false;
        ConfirmOverrideToken = NorrorelTranslateToken.Remove;

        // 1400 and 800 are passed as the window dimensions for the setting stored under
        // userSettingKey.
        WindowUserSetting = UserSettingsService.Controls.GetOrCreateUserSettingForWindow(userSettingKey, 1400, 800);
        Filter = filter;
        PreSelectedIds = preSelectedIds;
        _entityLockHelper = entityLockHelper;
    }

    public override async Task OnInitialized()
    {
        // Both lists are loaded with the same domain-type filter, so only selections and query
        // definitions for this formula type are offered.
        var apiFilter = ApiFilter.ForDomainType(_domainType.Name);
        var selections = await ApiClient.GetListObjects<ListSelection>(apiFilter);
        var listQueryDefinitions = await ApiClient.GetListObjects<ListQueryDefinition>(apiFilter);
        var queryDefinitionSelectionHelper = new QueryDefinitionSelectionHelper(ApiClient);

        var config = new SelectFromListContext<TListFormula>
        {
            GridOptions = new SelectGridOptions()
                .WithExcludeHeaders([BestmixToken.Field_ReportCustomer, BestmixToken.Field_CompositionState, BestmixToken.Field_AsSubrecipe, BestmixToken.Field_InclusionRate])
        };

        // PreSelectedIds from the constructor are handed on here as preselectedIds.
        ListControlViewModel = SelectEntityViewModelFactory.CreateInstance<TListFormula>(true, Filter, selections, listQueryDefinitions, queryDefinitionSelectionHelper.QueryExecutor, null, config, preselectedIds: PreSelectedIds);
        ListControlViewModel.SetParentConductor(this);

        RemoveFrameworkFormContext = CreateRemoveFrameworkFormContext();
    }

    private INorrorelFormContext CreateRemoveFrameworkFormContext()
    {
        // The form context is typed on this dialog so the checkbox expression below binds directly
        // to CanRemoveFrameworkValues.
        var context = new NorrorelFormContext2<FormulaRemoveFrameworkDialogViewModel<TListFormula>>(this);

        context.AddFieldCheckBox(BestmixToken.Field_RemoveFrameworkValues, x => x.CanRemoveFrameworkValues);

        return context;
    }

    public override async Task<bool> Confirm()
    {
        // Clearing first keeps a message from an earlier failed attempt from lingering after a
        // retry.
        ErrorMessage = null;
        ShowErrorMessage = false;

        // A null or empty selection fails with a message naming the domain type, and nothing is
        // locked or sent.
        if (ListControlViewModel.SelectedItems.IsNullOrEmpty())
        {
            ErrorMessage = BestmixToken.UILabel_YouNeedToSelectAtLeastOneItem.WithParams(_domainType.TranslateToken);
            ShowErrorMessage = true;
            return false;
        }

        // The lock helper takes typed ids, while the API argument below uses the plain int Id of
        // the same items.
        var ids = ListControlViewModel.SelectedItems.Select(x => x.GetTypedId()).ToList();
        var result = await _entityLockHelper.AddLocksToGroupOrShowMdc(EntityLockActionType.SelectingItems, ids, this, true);
        // Only CancelCurrentAction aborts; any other lock result lets the removal go ahead.
        if (result == Bestmix.Frontend.ViewModels.Common.MultiUserDataControl.LockResult.CancelCurrentAction)
        {
            ErrorMessage = BestmixToken.UILabel_ASelectedItemIsLocked;
            ShowErrorMessage = true;
            return false;
        }

        var selectedIds = ListControlViewModel.SelectedItems.Select(x => x.Id);
        // The function receives the id list first and the CanRemoveFrameworkValues flag second, in
        // this order.
        var functionArg = new FunctionArgument().WithIntList(selectedIds).WithBool(CanRemoveFrameworkValues);
        await ExecuteFunction(ApiFunction.FormulaRemoveFramework, new Recipe(), functionArg);
        // The base Confirm runs only after the API function has been awaited.
        return await base.Confirm();
    }
}
