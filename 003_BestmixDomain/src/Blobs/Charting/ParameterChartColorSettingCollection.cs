/*
 * Collection of chart color settings whose WithoutEmpty returns a new collection holding only
 * settings that print, or give a color for, at least one of the three series.
 */
namespace Bestmix.Domain.Blobs.Charting;

using System.Collections.Generic;
using System.Linq;
using Norrorel.Framework.Blobs;

public class ParameterChartColorSettingCollection : BlobValueCollection<ParameterChartColorSetting>
{
    public ParameterChartColorSettingCollection() { }

    public ParameterChartColorSettingCollection(IEnumerable<ParameterChartColorSetting> settings)
    {
        AddRange(settings);
    }

    public override BlobValueCollection<ParameterChartColorSetting> WithoutEmpty()
    {
        return new ParameterChartColorSettingCollection(this.Where(s =>
        {
            bool noValue = !s.PrintValue && string.IsNullOrWhiteSpace(s.ValueColorName);
            bool noRef = !s.PrintReference && string.IsNullOrWhiteSpace(s.ReferenceColorName);
            bool noDif = !s.PrintDifference && string.IsNullOrWhiteSpace(s.DifferenceColorName);

            // A setting is dropped only when all three parts lack both a print flag and a
            // non-blank color name; one color alone keeps it.
            return !(noValue && noRef && noDif);
        }));
    }
}
