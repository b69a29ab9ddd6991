/*
 * Holds one ingredient price list: its required code, an optional customer code, a short
 * description, and lists of ingredient, site and customer prices, all starting empty.
 */
namespace Bestmix.ImportExport.Domain.DomainObjects
{
    using System.Collections.Generic;
    using Bestmix.ImportExport.Domain.DomainInterfaces;
    using Bestmix.ImportExport.Domain.DomainObjects;
    using Dtos;
    using Newtonsoft.Json;

    public class ImportExportIngredientPricelist: IImportExport
    {
        [JsonProperty(Required = Required.Always)]
        public string IngredientPricelistCode { get; set; }
        public string IngredientPricelistCustomerCode { get; set; }
        /// <summary>
        /// Named DescriptionShort, so by default its JSON key differs from the Description key used
        /// by the other classes.
        /// </summary>
        public List<ImportExportTranslation> DescriptionShort { get; set; } = new();
        public List<ImportExportIngredientPrice> IngredientPrices { get; set; } = new();
        public List<ImportExportSitePrice> SitePrices { get; set; } = new();
        public List<ImportExportCustomerPrice> CustomerPrices { get; set; } = new();

    }
}
