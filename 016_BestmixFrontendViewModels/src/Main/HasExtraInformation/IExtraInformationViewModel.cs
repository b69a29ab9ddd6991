using Norrorel.Framework.Core;
using Bestmix.Domain.Dtos.ExtraInformationValues;

namespace Bestmix.Frontend.ViewModels.Main.HasExtraInformation;

/// <summary>
/// Data for the extra information block shown on top of an edit screen.
/// </summary>
public interface IExtraInformationViewModel
{
    bool HasAdditionalItems { get; }
    bool ShowReferenceValues { get; }

    /// <summary>
    /// Here only those items that have a value set, or those that need
    /// to be shown, even if they are -always- empty
    /// </summary>
    NorrorelObservableCollection<ExtraInformationTypedValue> InfoOnTopCollection { get; }

    /// <summary>
    /// Holds every item, including the ones left out of InfoOnTopCollection.
    /// </summary>
    NorrorelObservableCollection<ExtraInformationTypedValue> AllInfoOnTopCollection { get; }
}
