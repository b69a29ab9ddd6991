/*
 * A selected ration in a livestock feeding report. Only RationId is stored; Code, both
 * descriptions and Site are read through the resolved Ration on each access and excluded from
 * JSON. For that reason the RationId setter notifies all of them along with Ration itself.
 */
using Norrorel.Framework.Core;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.ListObjects.Formulas;
using Newtonsoft.Json;

namespace Bestmix.Domain.Dtos.Report
{
   public class ReportLivestockFeedingRation : OverwritableObjectWithListObjects
   {
      private int _rationId;

      /// <summary>
      /// Looked up anew on each read, so every derived getter below performs its own lookup through
      /// this property.
      /// </summary>
      [JsonIgnore]
      public ListRation Ration
      {
         get => GetListObject<ListRation>(RationId);
      }
      public int RationId
      {
         get => _rationId;
         set
         {
            if (_rationId != value)
            {
               _rationId = value;
               NotifyOfPropertyChange(nameof(Ration));
               NotifyOfPropertyChange(nameof(Code));
               NotifyOfPropertyChange(nameof(Description));
               NotifyOfPropertyChange(nameof(ExtendedDescription));
               NotifyOfPropertyChange(nameof(Site));
               NotifyOfPropertyChange(nameof(RationId));
            }
         }
      }

      [JsonIgnore]
      public string Code
      {
         get => Ration.Code;
      }

      [JsonIgnore]
      public string Description
      {
         get => Ration.DescriptionText;
      }

      [JsonIgnore]
      public string ExtendedDescription
      {
         get => Ration.ExtendedDescriptionText;
      }

      [JsonIgnore]
      public ListSite Site
      {
         get => Ration.Site;
      }

   }
}
