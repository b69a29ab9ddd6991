/*
 * Shows the results of a product query in a grid. GetResultItems runs the product query through
 * the API and gets back a list of ids. It looks those ids up in the list object cache in batches
 * and keeps only the products the user may read. GetResultContext defines the grid columns and
 * points the grid's rows at ResultItems, which the base class fills.
 * HasReadPermissionForDomainType gates the view on product read permission.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Attributes;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.ListObjects;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Dtos.QueryDefinitions.Product;
using Bestmix.Domain.FunctionArguments.QueryDefinitions;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects.Formulas;
using Bestmix.Domain.TranslateTokens;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Bestmix.Frontend.ViewModels.Wizard.Query;

/// <summary>
/// The attribute reuses the base result view, so this class supplies only the columns, the data and
/// the permission check.
/// </summary>
[UseViewFrom(typeof(FindEntityResultViewModel))]
public class FindProductResultViewModel : FindEntityResultViewModel
{
    public FindProductResultViewModel(ISharedQueryDefinition sharedState) : base(sharedState)
    {
    }

    private INorrorelGridContext BuildProductQueryResultContext()
    {
        var gridContext = new NorrorelGridContext<ListProduct>();
        // The settings are built from ClientContext here only to decide whether the status column
        // is added below.
        var applicationSettings = new ApplicationSettings(ClientContext);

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
        gridContext
            .AddFieldLabel(BestmixToken.Field_Customer, x => x.CustomerDescription);
        gridContext
            .AddFieldLabel(NorrorelTranslateToken.Field_Version, x => x.Version);

        // When statuses are turned off, the status column is not added at all, rather than added
        // and hidden.
        if (applicationSettings.UseStatuses)
        {
            gridContext
                .AddFieldLabel(BestmixToken.Field_Status, x => x.Status.DescriptionOrNoDescription)
                .WithIsVisible(false);
        }

        gridContext
            .AddFieldLabel(BestmixToken.Field_Template, x => x.ProductMasterTemplate.DescriptionOrNoDescription);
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

        // The delegate is run each time the grid reads its rows, so the grid picks up later
        // changes to ResultItems. The cast expects ResultItems to hold ListProduct items, which is
        // what GetResultItems returns.
        gridContext.DynamicItems = () => (IEnumerable<ListProduct>)ResultItems;
        
        return gridContext;
    }

    protected override bool HasReadPermissionForDomainType => Permissions.HasPermissionForGivenDomainType(BestmixDomainType.Product, EntityPermission.Read);

    protected override INorrorelGridContext GetResultContext() => BuildProductQueryResultContext();

    protected override async Task<IEnumerable<ListObject>> GetResultItems(QueryDefinition queryDefinition)
    {
        // The cast expects the query definition to carry a ProductFilter. Any other filter type
        // throws InvalidCastException.
        var filter = (ProductFilter)queryDefinition.Filter;

        var response = await ExecuteFunction(
            ApiFunction.ExecuteProductQuery,
            queryDefinition,
            functionArgument: new ExecuteProductQueryArgs(filter)
        );

        // A failed API call gives an empty list instead of an exception, so the grid shows no
        // rows.
        if (!response.Success)
        {
            return new List<ListProduct>();
        }

        var executeQueryResponse = response.Result.Json.FromJson<ExecuteQueryResponse>();

        var items = new List<ListProduct>();

        // This value is the batch size passed to ChunkList. For example, 45000 ids would give
        // cache lookups of 20000, 20000 and 5000 ids.
        var chunkSize = 20000;

        foreach (var chunk in executeQueryResponse.Ids.ChunkList(chunkSize))
        {
            // Items without read permission are dropped, so the result can have fewer rows than
            // the query returned ids.
            var items1 = ApiClient.ListObjectCache.Get<ListProduct>(chunk)            .Where(x => x.HasReadPermission).ToList();
           
            items.AddRange(items1);
        }

        return items;
    }
}
