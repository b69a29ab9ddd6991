namespace Bestmix.ImportExport.Domain.Transformations.Export;

// Element names of the price list XML message; the exports write them with nameof, so each member
// is the element name as written.

public enum TransactionType
{
    Transaction,
    TransactionHeader
}

public enum ExportOverallHeaderSection
{
    PriceLists
}

public enum ExportHeaderSection
{
    MessageType,
    MessageVersion,
    MessageDate,
    ApplicationName,
    DestinationName
}

public enum PricelistOverallSection
{
    PriceList,
    PriceListHeader,
    Descriptions,
    MaterialPriceList
}

public enum PriceListHeaderSection
{
    PriceListType,
    PriceListCode,
    Description,
    PriceUnitCode,
    PriceType
}

public enum MaterialPriceListSection
{
    MaterialPrice
}

public enum MaterialPriceSection
{
    MaterialCode,
    MaterialPlantCode,
    Price,
    UnitCode
}
