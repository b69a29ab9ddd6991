namespace Bestmix.ImportExport.Domain.Dtos;

/// <summary>
/// A composition line of the food XML layout, with its record id and the article and extended descriptions.
/// </summary>
public class ImportExportCompositionValueXMLFood : ImportExportCompositionValue
{
    public int? Id { get; set; }
    public string ArticleDescription { get; set; }
    public string MaterialExtendedDescription { get; set; }
}
