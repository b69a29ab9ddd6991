/*
 * Converts recipe price values between the base unit and the unit system of the recipe's price
 * list. The price list is fetched from the domain object cache by its id on every read and write.
 */
using Norrorel.Framework.Helpers;
using Norrorel.Framework.Scripting.Converters;
using Norrorel.Framework.SharedFunctions;
using Bestmix.Business.Helpers.UnitConverter;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.Dtos;
using Bestmix.Domain.Equations.Converters;

namespace Bestmix.Business.Equations.ScriptValueConverters;

public class RecipePriceValueScriptConverter(
    ISharedBusinessServices backendServices,
    UnitConverterPrice unitConverterPrice)
    : NorrorelScriptValueConverter<RecipePriceCalculationValue, double?>
        , IRecipePriceValueScriptConverter
{
    public override double? ConvertGet(RecipePriceCalculationValue row, string propname, double? propvalue,
        Action<string> appendToOutputLog)
    {
        // A null row or a missing value returns null without a cache lookup. ConvertSet has no
        // such check and reads the row's price list id directly.
        if (row == null || !propvalue.HasValue)
        {
            return null;
        }
        RecipePricelist? recipePricelist = null;
        // The overrides are synchronous, so the async cache lookup is run to completion here,
        // blocking until the price list is returned.
        AsyncHelpers.RunSync(async () =>
        {
            recipePricelist = await backendServices.DomainObjectCache.Cache<RecipePricelist>(row.RecipePricelistId);
        });
        // The price list is passed to the converter as the cache returned it, null included.
        return unitConverterPrice.ConvertValueFromBaseToUnitSystem(propvalue, recipePricelist);
    }

    public override double? ConvertSet(RecipePriceCalculationValue row, string propname, double? propvalue,
        Action<string> appendToOutputLog)
    {
        RecipePricelist? recipePricelist = null;
        AsyncHelpers.RunSync(async () =>
        {
            recipePricelist = await backendServices.DomainObjectCache.Cache<RecipePricelist>(row.RecipePricelistId);
        });
        return unitConverterPrice.ConvertValueFromUnitSystemToBase(propvalue, recipePricelist);
    }
}
