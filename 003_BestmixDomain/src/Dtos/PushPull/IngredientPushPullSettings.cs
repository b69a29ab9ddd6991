/*
 * Holds six flags that choose which ingredient analyses and prices get overwritten, at general,
 * site and customer level. Each flag is stored as a database field. Each is serialized under an
 * explicit JSON name equal to its property name, so renaming a property keeps the old JSON key as
 * long as the attribute is left unchanged.
 */
using Norrorel.Framework.Attributes;
using Norrorel.Framework.DomainObjectInterfaces;
using Newtonsoft.Json;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Extensions;
using Bestmix.Domain.ListObjects.Multiblend;
using Newtonsoft.Json.Converters;

namespace Bestmix.Domain.Dtos.PushPull;



public class IngredientPushPullSettings : IMetaModelObject
{
    [DatabaseField][JsonProperty("OverwriteGeneralAnalysis")] public bool OverwriteGeneralAnalysis { get; set; }

    [DatabaseField][JsonProperty("OverwriteSiteAnalysis")] public bool OverwriteSiteAnalysis { get; set; }

    [DatabaseField][JsonProperty("OverwriteCustomerAnalysis")] public bool OverwriteCustomerAnalysis { get; set; }

    [DatabaseField][JsonProperty("OverwriteGeneralPrices")] public bool OverwriteGeneralPrices { get; set; }

    [DatabaseField][JsonProperty("OverwriteSitePrices")] public bool OverwriteSitePrices { get; set; }

    [DatabaseField][JsonProperty("OverwriteCustomerPrices")] public bool OverwriteCustomerPrices { get; set; }

}
