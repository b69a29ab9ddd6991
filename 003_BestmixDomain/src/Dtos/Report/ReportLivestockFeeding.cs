/*
 * Gathers the selections and the outcome of a livestock feeding report for one customer. The
 * stage, animal and ration lists start empty, while CalculationResult stays null until it is
 * assigned. Each list setter replaces the whole list and notifies only for a different reference,
 * since List<T> uses reference equality. Adding or removing items in place raises no notification.
 */
using System.Collections.Generic;
using Norrorel.Framework.Core;
using Bestmix.Domain.Dtos.Formulas;
using Bestmix.Domain.ListObjects;
using Newtonsoft.Json;

namespace Bestmix.Domain.Dtos.Report
{
   public class ReportLivestockFeeding : OverwritableObjectWithListObjects
   {
      private int _customerId;
      private List<ReportLivestockFeedingLivestockStage> _livestockStages = new List<ReportLivestockFeedingLivestockStage>();
      private List<ReportLivestockFeedingAnimal> _animals = new List<ReportLivestockFeedingAnimal>();
      private List<ReportLivestockFeedingRation> _rations = new List<ReportLivestockFeedingRation>();
      /// <summary>
      /// Unlike the three selection lists, this field gets no initial list, so readers must allow
      /// for null.
      /// </summary>
      private List<IndividualAnimalFeedingResultRow> _calculationResult;

      /// <summary>
      /// Resolved from CustomerId on every read and kept out of JSON; the CustomerId setter
      /// notifies it.
      /// </summary>
      [JsonIgnore]
      public ListCustomer Customer
      {
         get => GetListObject<ListCustomer>(CustomerId);
      }
      public int CustomerId
      {
         get => _customerId;
         set
         {
            if (_customerId != value)
            {
               _customerId = value;
               NotifyOfPropertyChange(nameof(Customer));
               NotifyOfPropertyChange(nameof(CustomerId));
            }
         }
      }
      public List<ReportLivestockFeedingLivestockStage> LivestockStages
      {
         get => _livestockStages;
         set
         {
            // Assigning the same list instance again does nothing, even if its contents were
            // edited.
            if (!Equals(_livestockStages, value))
            {
               _livestockStages = value;
               NotifyOfPropertyChange(nameof(LivestockStages));
            }
         }
      }
      public List<ReportLivestockFeedingAnimal> Animals
      {
         get => _animals;
         set
         {
            if (!Equals(_animals, value))
            {
               _animals = value;
               NotifyOfPropertyChange(nameof(Animals));
            }
         }
      }
      public List<ReportLivestockFeedingRation> Rations
      {
         get => _rations;
         set
         {
            if (!Equals(_rations, value))
            {
               _rations = value;
               NotifyOfPropertyChange(nameof(Rations));
            }
         }
      }
      public List<IndividualAnimalFeedingResultRow> CalculationResult
      {
         get => _calculationResult;
         set
         {
            if (!Equals(_calculationResult, value))
            {
               _calculationResult = value;
               NotifyOfPropertyChange(nameof(CalculationResult));
            }
         }
      }
   }
}
