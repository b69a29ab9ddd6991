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
        
        /// <summary>
        /// Builds an URL-encoded query string in which unset values are left out entirely, not sent
        /// empty.
        /// </summary>
        public override string ToString() {
            var queryParameterCollection = HttpUtility.ParseQueryString(string.Empty);

            void AddToCollectionIfNeeded(string name, string input) {
                if(string.IsNullOrWhiteSpace(input))
                    return;
                queryParameterCollection.Add(name, input);
            }

            AddToCollectionIfNeeded("bestmix_code", BestmixCode);
            
            // A null double? gives an empty string, so the parameter is skipped. Values use the
            // current culture, so a decimal comma can appear.
            AddToCollectionIfNeeded("dry_matter", DryMatter.ToString());
            
            AddToCollectionIfNeeded("origin_geography_iso_2_alpha", OriginGeographyIso2Alpha);
            
            AddToCollectionIfNeeded("destination_geography_iso_2_alpha", DestinationGeographyIso2Alpha);
            
            AddToCollectionIfNeeded("barge_distance", BargeDistance.ToString());
            
            AddToCollectionIfNeeded("sea_ship_distance", SeaShipDistance.ToString());
            
            AddToCollectionIfNeeded("train_distance", TrainDistance.ToString());
            
            AddToCollectionIfNeeded("truck_distance", TruckDistance.ToString());
            
            // The collection from ParseQueryString encodes names and values when turned into a
            // string.
            return queryParameterCollection.ToString();
        }
    }
}
