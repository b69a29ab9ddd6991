/*
 * Pairs a translated group box header with the grid context for parametric results. The
 * parameterless constructor leaves both unset for later assignment.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Frontend.Classes.Grid;
using PropertyChanged;

namespace Bestmix.Frontend.ViewModels.Dtos;

[AddINotifyPropertyChangedInterface]
public class ParametricsGridData
{
    public ParametricsGridData() { }

    public ParametricsGridData(NorrorelTranslateToken groupboxHeaderToken, INorrorelGridContext parametricsResultGridContext)
    {
        GroupboxHeaderToken = groupboxHeaderToken;
        ParametricsResultGridContext = parametricsResultGridContext;
    }

    public NorrorelTranslateToken GroupboxHeaderToken { get; set; }

    /// <summary>
    /// An alias for GroupboxHeaderToken that has no storage of its own, so it changes whenever the
    /// header token does.
    /// </summary>
    public NorrorelTranslateToken DisplayToken
    {
        get => GroupboxHeaderToken;
    }

    public INorrorelGridContext ParametricsResultGridContext { get; set; }
}
