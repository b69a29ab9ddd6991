using System.Collections.Generic;

namespace Bestmix.Business.ExessApiClient.ServiceClient
{
    using Calnobex.Exess.Services;

    /// <summary>
    /// The main Exess API service client interface
    /// </summary>
    public interface IExessServiceClient
    {
        /// <summary>
        /// Retrieve all the possible statements from a language
        /// </summary>
        /// <param name="itemsListParams">The list with the language you want to retrieve</param>
        ICollection<ListItem> GetStatementsList(SearchListItemsParams itemsListParams);


        /// <summary>
        /// Retrieve all the possible languages
        /// </summary>
        /// <param name="itemsListParams">The list with the language you want to retrieve</param>
        ICollection<Language> GetLanguages(GetLanguagesParams itemsListParams);

        /// <summary>
        /// To create or update an entity in EXESS
        /// </summary>
        /// <param name="createUpdateParams">The entity structure that needs to be mapped and created / updated</param>
        CreateOrUpdateEntitiesResult CreateOrUpdateEntities(CreateOrUpdateEntitiesParams createUpdateParams);

        /// <summary>
        /// Searches a full entity in EXESS by product code, identifier or user defined fields.
        /// </summary>
        /// <param name="productParams">Product search parameters</param>
        /// <returns>Returns search result by containing Product information</returns>
        SearchEntitiesResult SearchEntities(SearchEntitiesParams productParams);

        /// <summary>
        /// Calculates the GHS (CLP) classification of a product.
        /// </summary>
        /// <param name="calcParams">The product calculation ghs parameters</param>
        /// <returns>Returns Calculation process result containing possible hazards</returns>
        CalculateGhsClassificationResult CalculateGhsClassification(
            CalculateGhsClassificationParams calcParams);

        /// <summary>
        /// Will retrieve a UFI code associated with this product if exists
        /// </summary>
        /// <param name="p">Request which will contain product ids</param>
        /// <returns>Response with the existing UFI codes</returns>
        GetProductUfiResult GetProductUfi(GetProductUfiParams p);
    }
}
