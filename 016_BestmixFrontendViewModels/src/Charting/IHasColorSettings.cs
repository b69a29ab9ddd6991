/*
 * Exposes a replaceable list of chart colour settings on an implementing type.
 */
using Bestmix.Domain.Blobs.Charting;

namespace Bestmix.Frontend.ViewModels.Charting;

public interface IHasColorSettings
{
    List<ParameterChartColorSetting> ColorSettings { get; set; }
}
