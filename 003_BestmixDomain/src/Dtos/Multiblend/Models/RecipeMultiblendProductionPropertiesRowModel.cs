/*
 * Flat row of production settings for one id at one site: availability, rounding factor kept as
 * text, and nullable threshold and capacity.
 */
namespace Bestmix.Domain.Dtos.Multiblend.Models
{
    public class RecipeMultiblendProductionPropertiesRowModel
    {
        public RecipeMultiblendProductionPropertiesRowModel()
        {
        }

        public int Id { get; set; }
        public int SiteId { get; set; }
        public bool Available { get; set; }
        public string RoundingFactor { get; set; }
        public double? Threshold { get; set; }
        public double? Capacity { get; set; }
    }
}
