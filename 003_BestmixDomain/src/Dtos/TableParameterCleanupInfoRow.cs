/*
 * Records one table parameter's JSON size before and after cleanup and derives the percentage
 * saved. A row counts as processed once a cleaned size is set, and its row colors turn green at
 * that point.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.DomainObjectInterfaces;
using Bestmix.Domain.NorrorelEnums;
using Newtonsoft.Json;
using PropertyChanged;

namespace Bestmix.Domain.Dtos
{
    [AddINotifyPropertyChangedInterface]
    public class TableParameterCleanupInfoRow : IHasCustomRowColor
    {
        public TableParameterCleanupInfoRow()
        {
        }

        public TableParameterCleanupInfoRow(int id, string code, int originalJsonSize)
        {
            Id = id;
            Code = code;
            OriginalJsonSize = originalJsonSize;
        }

        public override string ToString()
        {
            return $"{Id}";
        }

        public int Id { get; set; }
        
        public string Code { get; set; }

        public int OriginalJsonSize { get; set; }

        public int? CleanedUpJsonSize { get; set; }

        /// <summary>
        /// Percentage saved: an original size of 200 and a cleaned size of 150 give 25. The value
        /// is null until a cleaned size exists. It is computed in double, so an original size of
        /// zero gives NaN or infinity instead of throwing.
        /// </summary>
        public double? Gained => ((double?)(OriginalJsonSize - CleanedUpJsonSize) / OriginalJsonSize) * 100;
        
        [JsonIgnore]
        public bool IsProcessed => this.CleanedUpJsonSize != null;

        [JsonIgnore]
        public NorrorelColor RowColor { get; set; }

        [JsonIgnore]
        public NorrorelColor AlternateRowColor { get; set; }


        public void SetCleanedUpSize(int? cleanupinfoCleanedUpJsonSize)
        {
            // Passing null here leaves IsProcessed false, but the row is still colored green.
            this.CleanedUpJsonSize = cleanupinfoCleanedUpJsonSize;

            RowColor = BestmixColor.Green.WithOpacity(0.3);
            AlternateRowColor = BestmixColor.Green.WithOpacity(0.4);
        }
    }
}
