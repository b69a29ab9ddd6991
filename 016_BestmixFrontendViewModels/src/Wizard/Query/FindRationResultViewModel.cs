/*
 * Shows the results of a ration query in a grid, using the same layout as the base result view.
 * GetResultItems sends the ration filter to the API's ration query. It reads the returned ids and
 * resolves all of them against the list object cache in a single call, keeping only the rations
 * the user may read. GetResultContext defines the grid columns and binds the rows to ResultItems
 * through a delegate. HasReadPermissionForDomainType checks ration read permission.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Attributes;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.ListObjects;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Dtos.QueryDefinitions.Ration;
using Bestmix.Domain.FunctionArguments.QueryDefinitions;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects.Formulas;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Wizard.Query;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Bestmix.Frontend.ViewModels.Wizard.Query;

[UseViewFrom(typeof(FindEntityResultViewModel))]
public class FindRationResultViewModel : FindEntityResultViewModel
{
    public FindRationResultViewModel(ISharedQueryDefinition sharedState) : base(sharedState)
    {
    }

    private INorrorelGridContext BuildRationQueryResultContext()
    {
        var gridContext = new NorrorelGridContext<ListRation>();
        
        // ClientContext is read through the static ViewModelBase.ApplicationServices here, not
        // through an instance member. The resulting settings decide whether the status column
        // exists.
        var applicationSettings = new ApplicationSettings(ViewModelBase.ApplicationServices.ClientContext);

        gridContext
            .AddFieldLabel(NorrorelTranslateToken.Field_Code, x => x.Code);
        gridContext
            .AddFieldLabel(NorrorelTranslateToken.Field_Description, x => x.DescriptionText);
        gridContext
            .AddFieldLabel(NorrorelTranslateToken.Field_ExtendedDescription, x => x.ExtendedDescriptionText)
            .WithIsVisible(false);
        gridContext
            .AddFieldLabel(NorrorelTranslateToken.Field_Folder, x => x.Folder.DisplayValue);
        gridContext
            .AddFieldLabel(BestmixToken.Field_Site, x => x.SiteDescription);
        // The customer column reads the description from the Customer object itself, not from a
        // flat text field.
        gridContext
            .AddFieldLabel(BestmixToken.Field_Customer, x => x.Customer.DescriptionOrNoDescription);

        // The status column is only added when statuses are in use, and even then it starts
        // hidden.
        if (applicationSettings.UseStatuses)
        {
            gridContext
                .AddFieldLabel(BestmixToken.Field_Status, x => x.Status.DescriptionOrNoDescription)
                .WithIsVisible(false);
        }
        
        gridContext
            .AddFieldLabel(BestmixToken.Field_Template, x => x.RationTemplate.DescriptionOrNoDescription  );
        gridContext
            .AddFieldLabel(NorrorelTranslateToken.Field_ModifiedBy, x => x.ModifiedByUserName);
        gridContext
            .AddFieldLabel(NorrorelTranslateToken.Field_ModifiedOn, x => x.ModifiedOn);
        gridContext
            .AddFieldLabel(NorrorelTranslateToken.Field_CreatedBy, x => x.CreatedByUserName)
            .WithIsVisible(false);
        gridContext
            .AddFieldLabel(NorrorelTranslateToken.Field_CreatedOn, x => x.CreatedOn)
            .WithIsVisible(false);

        // The grid runs this delegate whenever it reads its rows, so it always shows the current
        // ResultItems. The cast expects those items to be ListRation.
        gridContext.DynamicItems = () => (IEnumerable<ListRation>)ResultItems;
        
        return gridContext;
    }

    protected override bool HasReadPermissionForDomainType => Permissions.HasPermissionForGivenDomainType(BestmixDomainType.Ration, EntityPermission.Read);


    protected override INorrorelGridContext GetResultContext() => BuildRationQueryResultContext();

    protected override async Task<IEnumerable<ListObject>> GetResultItems(QueryDefinition queryDefinition)
    {
        // The query definition must carry a RationFilter, or this cast throws
        // InvalidCastException.
        var filter = (RationFilter)queryDefinition.Filter;

        var response = await ExecuteFunction(
            ApiFunction.ExecuteRationQuery,
            queryDefinition,
            functionArgument: new ExecuteRationQueryArgs(filter)
        );

        // On a failed call the grid gets an empty list, not an exception.
        if (!response.Success)
        {
            return new List<ListRation>();
        }

        var executeQueryResponse = response.Result.Json.FromJson<ExecuteQueryResponse>();

        // All ids go to the cache in one lookup, unlike the batched lookup in the product result
        // view. Rows the user cannot read are then filtered out.
        var rations = ApiClient.ListObjectCache
            .Get<ListRation>(executeQueryResponse.Ids)
            .Where(x => x.HasReadPermission).ToList();
        return rations;
    }
}
