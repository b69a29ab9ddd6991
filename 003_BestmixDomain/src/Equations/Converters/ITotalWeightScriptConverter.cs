using Bestmix.Domain.DomainObjects.Formulas;
using Norrorel.Framework.Scripting.Interfaces;

namespace Bestmix.Domain.Equations.Converters;

/// <summary>
/// Converts the total weight of a formula between the stored value and the value a script reads or writes.
/// </summary>
public interface ITotalWeightScriptConverter : INorrorelScriptValueConverter<Formula, double?>
{
}
