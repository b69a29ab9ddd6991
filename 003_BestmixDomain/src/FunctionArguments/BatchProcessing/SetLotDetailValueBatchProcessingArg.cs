/*
 * Holds the lot id and the optional status and dates to apply to that lot in batch processing. The
 * constructor copies each nullable argument as given, and any date that is omitted becomes null.
 */
using System;
using Norrorel.Framework.Core;

namespace Bestmix.Domain.FunctionArguments.BatchProcessing
{
    public class SetLotDetailValueBatchProcessingArg:CustomFunctionArgument
    {
        public SetLotDetailValueBatchProcessingArg(int lotId, int? statusId, DateTime? intakeDate = null, DateTime? availableDate = null, DateTime? shelfLifeDate = null)
        {
            LotId = lotId;
            StatusId = statusId;
            IntakeDate = intakeDate;
            AvailableDate = availableDate;
            ShelfLifeDate = shelfLifeDate;
        }
        public int LotId { get; set; }
        public int? StatusId { get; set; }
        /// <summary>
        /// The constructor does not take this value, so it stays null unless it is assigned after
        /// construction.
        /// </summary>
        public DateTime? ProductionDate { get; set; }
        public DateTime? IntakeDate { get; set; }
        public DateTime? AvailableDate { get; set; }

        public DateTime? ShelfLifeDate { get; set; }
    }
}
