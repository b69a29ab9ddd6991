/*
 * Opens entity selection dialogs through the application's dialog provider and returns the user's
 * pick, and shows a message box for failed API responses. The single-selection overload taking a
 * fixed filter wraps it in a lambda and forwards to the expression-based overload, which builds
 * the dialog. Multi selection first loads saved list selections and query definitions from the API
 * client, keeps those for the requested type, and hands them to the dialog with a query executor.
 * Both static properties resolve their service on every access rather than caching it.
 */
using System;
using System.Threading.Tasks;
using Norrorel.Framework.ApiInterfaces;
using Norrorel.Framework.Core;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Interfaces.Dialog;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Frontend.ViewModels.CommonControls.SelectEntity;
using Norrorel.Framework.Frontend.ViewModels.CommonDialogs;
using Norrorel.Framework.ListObjects;
using Bestmix.Domain.ListObjects;
using System.Collections.Generic;
using System.Linq;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.DomainObjects;
using Bestmix.Frontend.ViewModels.Helpers;
using System.Linq.Expressions;
using Norrorel.Framework.Frontend.Enums;

// ReSharper disable RedundantBoolCompare


namespace Bestmix.Frontend.ViewModels.Builders;

public static class CommonDialogs
{

    public static IDialogProvider DialogProvider => ViewModelBase.ApplicationServices.DialogProvider;

    public static INorrorelApiClient ApiClient => NorrorelApplication.CurrentApplication.ApiClient;

    public static async Task<TForeign> SelectFromListSingle<TForeign>(INorrorelViewModel owner,
        NorrorelFilter<TForeign> filter, IList<TForeign> listItemsOverride = null, bool hideSystemEntities = false)
        where TForeign : class, IListObject
    {
        // Wrapping the filter in a lambda lets this overload reuse the expression-based overload's
        // dialog setup.
        return await SelectFromListSingle<TForeign>(owner, () => filter, listItemsOverride, hideSystemEntities);
    }

    public static async Task<TForeign> SelectFromListSingle<TForeign>(INorrorelViewModel owner,
        Expression<Func<INorrorelFilter>> dynamicFilter, IList<TForeign> listItemsOverride = null, bool hideSystemEntities = false,
        params string[] excludedHeaderTokenNames) where TForeign : class, IListObject
    {
        var dlg = new SelectFromListDialogViewModel<TForeign>(false, dynamicFilter, null, listItemsOverride, null, null, null, null, hideSystemEntities,
            false, null, excludedHeaderTokenNames);

        // TForeign is a class, so this stays null when the dialog is not confirmed.
        TForeign fk = default;

        if (await DialogProvider.ShowDialog(dlg, owner))
        {
            fk = dlg.SelectedItem;
        }

        return fk;
    }

    public static async Task<IEnumerable<TForeign>> SelectFromListMulti<TForeign>(Expression<Func<INorrorelFilter>> listFilter)
        where TForeign : class, IListObject
    {
        // Every ListSelection is fetched and then narrowed on the client to those whose domain
        // type is exactly TForeign.
        var selection = await ApiClient.GetListObjects<ListSelection>();
        List<ListSelection> selections = selection.Where(x => x.DomainType.DomainObjectType == typeof(TForeign)).ToList();
        List<ListQueryDefinition> queryDefinitions =
            (await ApiClient.GetListObjects<ListQueryDefinition>()).Where(
                x => x.DomainType.DomainObjectType == typeof(TForeign)).ToList();

        // Empty matches are passed on as null rather than as an empty list, and the same is done
        // for query definitions below.
        if (selections.IsNullOrEmpty())
        {
            selections = null;
        }

        if (queryDefinitions.IsNullOrEmpty())
        {
            queryDefinitions = null;
        }

        QueryDefinitionSelectionHelper queryHelper = new QueryDefinitionSelectionHelper(ApiClient);

        var dlg = new SelectFromListDialogViewModel<TForeign>(true, listFilter, null, null, selections, queryDefinitions,
            queryHelper.QueryExecutor);

        // Unlike the single variant, a cancelled dialog yields an empty list, not null.
        IEnumerable<TForeign> fk = new List<TForeign>();

        // No owner is passed here, unlike the single-selection overload.
        if (await DialogProvider.ShowDialog(dlg))
        {
            fk = dlg.SelectedItems;
        }

        return fk;
    }

    /// <summary>
    /// For adå med at håndtere response fra Api i en CommonDialogs klasse.
    /// Shows dialog if not successful
    /// </summary>
    public static FunctionResponse HandleApiResponse(this FunctionResponse response, INorrorelViewModel owner)
    {
        // Only failures show a message box.
        if (!response.Success)
        {
            DialogProvider.ShowMessageBox(owner, response.ReasonFailure);
        }

        // The same response is returned so calls can be chained.
        return response;
    }
}
