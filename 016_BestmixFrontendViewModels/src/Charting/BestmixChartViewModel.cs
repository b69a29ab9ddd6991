using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Reporting.Charting;

namespace Bestmix.Frontend.ViewModels.Charting;

/// <summary>
/// One chart shown in the formula chart tab: the chart context to draw and the title token it is
/// shown under.
/// </summary>
public class BestmixChartViewModel : ViewModelBase
{
    public BestmixChartViewModel(NorrorelChartContext chartContext, NorrorelTranslateToken displayToken)
    {
        ChartContext = chartContext;
        DisplayToken = displayToken;
    }

    public NorrorelChartContext ChartContext { get; }

    public override NorrorelTranslateToken DisplayToken { get; }
}
