/*
 * Gathers what a formula project uses for one dimension. It holds flags for calculating with stock
 * and with contract stock, and a code plus customer code for each list: ingredient prices,
 * forecast, stock, stock prices, contract stock and contract stock prices. It also holds the
 * dimension's recipes, materials and consolidated materials.
 */
namespace Bestmix.ImportExport.Domain.Dtos;

public class ImportExportFormulaProjectDataForDimension
{
    public string DimensionCode { get; set; }
    public bool CalculateWithStock { get; set; }
    public bool CalculateWithContractStock { get; set; }
    public string IngredientPricelistCode { get; set; }
    public string IngredientPricelistCustomerCode { get; set; }
    public string ForecastListCode { get; set; }
    public string ForecastListCustomerCode { get; set; }
    public string StockListCode { get; set; }
    public string StockListCustomerCode { get; set; }
    public string StockPricelistCode { get; set; }
    public string StockPricelistCustomerCode { get; set; }
    public string ContractStockListCode { get; set; }
    public string ContractStockListCustomerCode { get; set; }
    public string ContractStockPricelistCode { get; set; }
    public string ContractStockPricelistCustomerCode { get; set; }
    public List<ImportExportRecipeMultiblendFormulaData> Recipes { get; set; }
    public List<ImportExportFormulaProjectMaterial> Materials { get; set; }
    public List<ImportExportFormulaProjectConsolidatedMaterial> ConsolidatedMaterials { get; set; }
}
