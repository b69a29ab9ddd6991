/*
 * Defines the four transport distance names as constants and gathers them in one array, in the
 * order barge, sea ship, train, truck.
 */
namespace Bestmix.Domain.Dtos.MyFeedPrint {
    public static class MyFeedPrintInputNutrient {
        public const string BargeDistance = "barge_distance";
        public const string SeaShipDistance = "sea_ship_distance";
        public const string TrainDistance = "train_distance";
        public const string TruckDistance = "truck_distance";

        /// <summary>
        /// These strings match the distance keys that MyFeedPrintQueryParameters.ToString writes.
        /// </summary>
        public static string[] InputNutrientNames { get; } = {
            BargeDistance, SeaShipDistance, TrainDistance, TruckDistance
        };
    }
}
