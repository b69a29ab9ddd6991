/*
 * Shows recipe query results in the wizard's shared entity-result view. GetResultItems runs the
 * recipe query through the API and turns the returned ids into cached recipe rows that the user
 * may read. GetResultContext builds the grid's column set, which depends on the application
 * settings. The grid reads ResultItems through a lambda, so it sees whatever the base class holds
 * when it asks rather than a copy taken at build time.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Attributes;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Helpers;
using Norrorel.Framework.ListObjects;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Dtos.QueryDefinitions.Recipe;
using Bestmix.Domain.FunctionArguments.QueryDefinitions;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects.Formulas;
using Bestmix.Domain.TranslateTokens;

namespace Bestmix.Frontend.ViewModels.Wizard.Query
{
    [UseViewFrom(typeof(FindEntityResultViewModel))]
    public class FindRecipeResultViewModel : FindEntityResultViewModel
    {
        public FindRecipeResultViewModel(ISharedQueryDefinition sharedState)
            : base(sharedState)
        {
        }


        /// <summary>
        /// Builds a new grid context on each call. Columns added with WithIsVisible(false) still
        /// exist in the grid but start hidden.
        /// </summary>
        private INorrorelGridContext BuildRecipeQueryResultContext()
        {
            // Settings are read again on every build, so a changed version or status setting shows
            // up the next time the context is built.
            var appSettings = new ApplicationSettings(ApplicationServices.ClientContext);
            var gridContext = new NorrorelGridContext<ListRecipe>();
            gridContext.AddFieldLabel(NorrorelTranslateToken.Field_Code, x => x.Code);
            gridContext.AddFieldLabel(NorrorelTranslateToken.Field_Description, x => x.DescriptionText);
            gridContext.AddFieldLabel(NorrorelTranslateToken.Field_ExtendedDescription, x => x.ExtendedDescriptionText).WithIsVisible(false);
            gridContext.AddFieldLabel(NorrorelTranslateToken.Field_Folder, x => x.Folder.DisplayValue);
            gridContext.AddFieldLabel(BestmixToken.Field_Site, x => x.SiteDescription);
            gridContext.AddFieldLabel(BestmixToken.Field_Customer, x => x.CustomerDescription);

            // The version column exists only when recipe versions are enabled. Otherwise the grid
            // has no version column at all, not merely a hidden one.
            if (appSettings.UseRecipeVersions)
            {
                gridContext.AddFieldLabel(NorrorelTranslateToken.Field_Version, x => (IComparable)x.Version);
            }

            // When recipe statuses are enabled, the status column is added but starts hidden.
            if (appSettings.UseRecipeStatuses)
            {
                gridContext.AddFieldLabel(BestmixToken.Field_Status, x => x.Status.DescriptionOrNoDescription)
                           .WithIsVisible(false);
            }

            gridContext.AddFieldLabel(BestmixToken.Field_Template, x => x.RecipeTemplate.DescriptionOrNoDescription);
            gridContext.AddFieldLabel(NorrorelTranslateToken.Field_ModifiedBy, x => x.ModifiedByUserName);
            gridContext.AddFieldLabel(NorrorelTranslateToken.Field_ModifiedOn, x => x.ModifiedOn);
            gridContext.AddFieldLabel(NorrorelTranslateToken.Field_CreatedBy, x => x.CreatedByUserName)
                       .WithIsVisible(false);
            gridContext.AddFieldLabel(NorrorelTranslateToken.Field_CreatedOn, x => x.CreatedOn)
                       .WithIsVisible(false);
            
            // The cast only works if the stored sequence really contains ListRecipe items. Both
            // return paths of GetResultItems produce a List<ListRecipe>.
            gridContext.DynamicItems = () => (IEnumerable<ListRecipe>)ResultItems;

            return gridContext;
        }

        protected override bool HasReadPermissionForDomainType =>
            Permissions.HasPermissionForGivenDomainType(BestmixDomainType.Recipe, EntityPermission.Read);

        protected override INorrorelGridContext GetResultContext()
        {
            return BuildRecipeQueryResultContext();
        }

        /// <summary>
        /// A failed API call gives an empty list instead of throwing, so the grid simply shows no
        /// rows.
        /// </summary>
        protected override async Task<IEnumerable<ListObject>> GetResultItems(QueryDefinition queryDefinition)
        {
            // This assumes the definition carries a RecipeFilter; any other filter type throws
            // InvalidCastException here.
            var filter = (RecipeFilter)queryDefinition.Filter;
            var response = await ExecuteFunction(
                ApiFunction.ExecuteRecipeQuery,
                queryDefinition,
                new ExecuteRecipeQueryArgs(filter) );

            if(!response.Success)
            {
                return new List<ListRecipe>();
            }

            var result = response.Result.Json.FromJson<ExecuteQueryResponse>();
            // Ids are resolved through the client's list-object cache, and rows without read
            // permission are dropped. For example, 5 returned ids with 2 unreadable recipes give 3
            // rows.
            return ApiClient.ListObjectCache.Get<ListRecipe>(result.Ids)
                .Where(x => x.HasReadPermission)
                .ToList();
        }
    }
}
