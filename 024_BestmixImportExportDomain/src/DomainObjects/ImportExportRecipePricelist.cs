/*
 * Recipe pricelist record: code, folder, descriptions, currency, audit fields and the list of
 * recipe prices. No property carries a Required marker, so even the code may be absent on input.
 */
using System;
using System.Collections.Generic;
using Bestmix.ImportExport.Domain.DomainInterfaces;
using Bestmix.ImportExport.Domain.Dtos;

namespace Bestmix.ImportExport.Domain.DomainObjects;

public class ImportExportRecipePricelist : IImportExport, IHasImportExportAuditFields
{
    public string RecipePriceListCode { get; set; }
    public string FolderCode { get; set; }
    public List<ImportExportTranslation> Description { get; set; }
    public List<ImportExportTranslation> DescriptionExtended { get; set; }
    public string CurrencyCode { get; set; }
    public DateTime? CreatedOn { get; set; }
    public string CreatedBy { get; set; }
    public DateTime? ModifiedOn { get; set; }
    public string ModifiedBy { get; set; }
    public List<ImportExportProductPrice> RecipePrices { get; set; }
}
