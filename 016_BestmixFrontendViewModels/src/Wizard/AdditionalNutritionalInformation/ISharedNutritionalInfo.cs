/*
 * Shared wizard state for additional nutritional information: a multi-language description and a
 * chart type, on top of pending-change tracking.
 */
using Norrorel.Framework.Blobs;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Frontend.ViewModels.Wizard.Generic;

namespace Bestmix.Frontend.ViewModels.Wizard.AdditionalNutritionalInformation;

public interface ISharedNutritionalInfo : ISharedPendingChanges
{
    MultiLanguageText InfoDescription { get; set; }
    BestmixChartType ChartType { get; set; }
}
