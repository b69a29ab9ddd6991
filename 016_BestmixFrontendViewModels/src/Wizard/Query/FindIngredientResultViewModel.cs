/*
 * Shows ingredient query results in the shared result view. The grid has fixed ingredient columns
 * and reads the current ResultItems through a delegate. Items come from running the ingredient
 * query on the server. The returned ids are resolved through the list-object cache, and only
 * readable items are kept. Read permission on the Ingredient domain type decides whether the page
 * shows a blocked state.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Attributes;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.ListObjects;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.Dtos.QueryDefinitions.Ingredient;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.FunctionArguments.QueryDefinitions;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;

namespace Bestmix.Frontend.ViewModels.Wizard.Query;

/// <summary>
/// Uses the same view as the base result page.
/// </summary>
[UseViewFrom(typeof(FindEntityResultViewModel))]
public class FindIngredientResultViewModel : FindEntityResultViewModel
{
    public FindIngredientResultViewModel(ISharedQueryDefinition sharedState) : base(sharedState)
    {
    }
    
    private INorrorelGridContext BuildIngredientQueryResultContext()
    {
        var ctx = new NorrorelGridContext<ListIngredient>();
        
        var appSettings = new ApplicationSettings(ApplicationServices.ClientContext);
        
        ctx.AddFieldLabel(NorrorelTranslateToken.Field_Code, x => x.Code);
        ctx.AddFieldLabel(NorrorelTranslateToken.Field_Description, x => x.DescriptionText);
        ctx.AddFieldLabel(NorrorelTranslateToken.Field_ExtendedDescription, x => x.ExtendedDescriptionText).WithIsVisible(false);
        ctx.AddFieldLabel(NorrorelTranslateToken.Field_Folder, x => x.Folder.DisplayValue);
        ctx.AddFieldLabel(BestmixToken.Field_Customer, x => x.CustomerDescription);
        // The status column exists only when application settings enable statuses, and even then
        // it starts hidden.
        if (appSettings.UseStatuses) ctx.AddFieldLabel(BestmixToken.Field_Status, x => x.Status.DescriptionOrNoDescription).WithIsVisible(false);
        ctx.AddFieldLabel(BestmixToken.Field_Template, x => x.IngredientTemplate.DescriptionOrNoDescription);
        ctx.AddFieldLabel(NorrorelTranslateToken.Field_ModifiedBy, x => x.ModifiedByUserName);
        ctx.AddFieldLabel(NorrorelTranslateToken.Field_ModifiedOn, x => x.ModifiedOn);
        ctx.AddFieldLabel(NorrorelTranslateToken.Field_CreatedBy, x => x.CreatedByUserName).WithIsVisible(false);
        ctx.AddFieldLabel(NorrorelTranslateToken.Field_CreatedOn, x => x.CreatedOn).WithIsVisible(false);
        
        // The grid calls this delegate each time it reads, so items replaced in OnActivated appear
        // without rebuilding the context. The cast works because GetResultItems returns
        // List<ListIngredient>.
        ctx.DynamicItems = () => (System.Collections.Generic.IEnumerable<ListIngredient>)ResultItems;

        return ctx;
    }
    
    protected override bool HasReadPermissionForDomainType => Permissions.HasPermissionForGivenDomainType(BestmixDomainType.Ingredient, EntityPermission.Read);

    protected override INorrorelGridContext GetResultContext()
    {
        return BuildIngredientQueryResultContext();
    }

    protected override async Task<System.Collections.Generic.IEnumerable<ListObject>> GetResultItems(QueryDefinition queryDefinition)
    {
        // The filter is assumed to be an IngredientFilter for ingredient definitions.
        var filter = (IngredientFilter)queryDefinition.Filter;
        var executeResponse = await ExecuteFunction(
            ApiFunction.ExecuteIngredientQuery,
            queryDefinition,
            new ExecuteIngredientQueryArgs(filter));

        // A failed call yields an empty list, so the grid falls back to its NoResults or Empty
        // state.
        if (executeResponse.Success is false) return new System.Collections.Generic.List<ListIngredient>();

        // The response carries only ids, which are deserialized from its JSON.
        var query = executeResponse.Result.Json.FromJson<ExecuteQueryResponse>();
        
        // Items without read permission are dropped. ToList materializes the result so that
        // repeated grid reads do not hit the cache again.
        return ApiClient.ListObjectCache.Get<ListIngredient>(query.Ids)
            .Where(x => x.HasReadPermission).ToList();
    }
}
