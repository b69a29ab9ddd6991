/*
 * Builds the livestock summary shown for a customer. Each readable livestock stage gets a row with
 * its current animal count and, in parentheses, the count of animals whose previous stage it was.
 * Two more rows follow: animals with no current stage, and all animals. RefreshData rebuilds the
 * displayed collections from this list, but only once the view model is initialized.
 */
using System.Collections.Generic;
using System.Linq;
using Norrorel.Framework.Blobs;
using Bestmix.Domain.Blobs.Customer;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.Dtos.ExtraInformationValues;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Main.HasExtraInformation;
using Norrorel.Framework.NorrorelEnums;


namespace Bestmix.Frontend.ViewModels.Main.Customers;

public class CustomerLivestockExtraInformationViewModel : ExtraInformationViewModel<Customer>
{
  public CustomerLivestockExtraInformationViewModel() : base(false)
  {
  }

  /// <summary>
  /// The includeAdditional flag is not read, so both collections filled in RefreshData receive the
  /// same rows.
  /// </summary>
  protected override IEnumerable<ITypedValue> GetExtraInformation(bool includeAdditional)
  {
    List<ITypedValue> list = [];
    IEnumerable<ExtraInformationTypedValue> stages = Entity.LivestockData.LivestockStageSelection
      .Where(x => x.HasReadPermission)
      .Select(ls => new ExtraInformationTypedValue
      {
        DataTypeName = NorrorelDataType.Text.Name,
        ValueFixedDescription = $"{ls.LivestockStage.Code} - {ls.LivestockStage.DescriptionOrNoDescription}",
        VisualValue = $"{Entity.LivestockData.AnimalParameterValues.Count(animal => animal.CurrentLivestockStageId == ls.LivestockStageId)} " +
          $"({Entity.LivestockData.AnimalParameterValues.Count(animal => animal.PreviousLivestockStageId == ls.LivestockStageId)})"
      });

    var undefinedStage = new ExtraInformationTypedValue
    {
      DataTypeName = NorrorelDataType.Text.Name,
      ValueDescriptionTokenName = BestmixToken.UiLabel_LivestockUndefined.Name,
      VisualValue = Entity.LivestockData.AnimalParameterValues.Count(animal => animal.CurrentLivestockStageId == 0)
    };

    var countAllAnimals = new ExtraInformationTypedValue
    {
      DataTypeName = NorrorelDataType.Text.Name,
      ValueDescriptionTokenName = BestmixToken.UiLabel_LivestockTotal.Name,
      VisualValue = Entity.LivestockData.AnimalParameterValues.Count()
    };

    // Stage rows are sorted by their "code - description" text, and the undefined and total rows
    // always come after them.
    list.AddRange(stages.OrderBy(ls => ls.ValueFixedDescription));
    list.Add(undefinedStage);
    list.Add(countAllAnimals);
    return list;
  }

  public override void RefreshData()
  {
    if (Initialized)
    {
      InfoOnTopCollection.Clear();
      InfoOnTopCollection.AddRange(GetExtraInformation(false));

      if (HasAdditionalItems)
      {
        AllInfoOnTopCollection.Clear();
        AllInfoOnTopCollection.AddRange(GetExtraInformation(true));
      }
    }
  }
}
