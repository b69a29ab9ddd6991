/*
 * Turns optional lookup fields into a URL query string. ToString starts from an empty collection
 * and adds each field under a snake_case key only when it has text. The collection's own ToString
 * then encodes the pairs and joins them with '&', in the order they were added.
 */
using System.Globalization;
using System.Web;

namespace Bestmix.Domain.Dtos.MyFeedPrint {
    public class MyFeedPrintQueryParameters {
        public string BestmixCode { get; set; }
        public double? DryMatter { get; set; }
        public string OriginGeographyIso2Alpha { get; set; }
        public string DestinationGeographyIso2Alpha { get; set; }
        public double? BargeDistance { get; set; }
        public double? SeaShipDistance { get; set; }
        public double? TrainDistance { get; set; }
        public double? TruckDistance { get; set; }
        
        public override string ToString() {
            // ParseQueryString on an empty string gives an empty collection whose ToString
            // URL-encodes keys and values, unlike a plain NameValueCollection.
            var queryParameterCollection = HttpUtility.ParseQueryString(string.Empty);

            void AddToCollectionIfNeeded(string name, string input) {
                // Skips null, empty and whitespace-only values, so an unset property never appears
                // as an empty key.
                if(string.IsNullOrWhiteSpace(input))
                    return;
                queryParameterCollection.Add(name, input);
            }

            AddToCollectionIfNeeded("bestmix_code", BestmixCode);
            
            // A null double? gives a null string, so the parameter is skipped. Values use the
            // invariant culture, so a decimal point is always used.
            AddToCollectionIfNeeded("dry_matter", DryMatter?.ToString(CultureInfo.InvariantCulture));
            
            AddToCollectionIfNeeded("origin_geography_iso_2_alpha", OriginGeographyIso2Alpha);
            
            AddToCollectionIfNeeded("destination_geography_iso_2_alpha", DestinationGeographyIso2Alpha);
            
            AddToCollectionIfNeeded("barge_distance", BargeDistance?.ToString(CultureInfo.InvariantCulture));
            
            AddToCollectionIfNeeded("sea_ship_distance", SeaShipDistance?.ToString(CultureInfo.InvariantCulture));
            
            AddToCollectionIfNeeded("train_distance", TrainDistance?.ToString(CultureInfo.InvariantCulture));
            
            AddToCollectionIfNeeded("truck_distance", TruckDistance?.ToString(CultureInfo.InvariantCulture));
            
            // For example, BestmixCode "A1" and DryMatter 88.5 with everything else null give
            // "bestmix_code=A1&dry_matter=88.5".
            return queryParameterCollection.ToString();
        }
    }
}
