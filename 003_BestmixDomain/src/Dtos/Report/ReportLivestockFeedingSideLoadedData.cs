/*
 * Side-loaded inputs for a livestock feeding report, tied to an optional customer. None of the
 * list properties has an initial value, so each stays null until it is assigned.
 */
using System.Collections.Generic;
using Bestmix.Domain.Blobs.Customer;
using Bestmix.Domain.Dtos.Formulas;
using Bestmix.Domain.ListObjects;
using Newtonsoft.Json;

namespace Bestmix.Domain.Dtos.Report
{
   public class ReportLivestockFeedingSideLoadedData : IReportSideLoadedData
   {
      /// <summary>
      /// Maps a missing customer to 0: CustomerId 42 gives 42, and null gives 0.
      /// </summary>
      [JsonIgnore]
      public int EntityId
      {
         get => CustomerId ?? 0;
      }
      public int? CustomerId { get; set; }

      public List<int> LivestockStageIds { get; set; }
      public List<LivestockAnimalParameterValue> LivestockAnimalParameterValues { get; set; }

      public List<int> RationIds { get; set; }
      public List<IndividualAnimalFeedingResultRow> CalculationResult { get; set; }
      public List<int?> ParametersShowInReportIndexes { get; set; }
   }
}
