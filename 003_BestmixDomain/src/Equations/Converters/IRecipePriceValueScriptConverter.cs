using Bestmix.Domain.Dtos;
using Norrorel.Framework.Scripting.Interfaces;

namespace Bestmix.Domain.Equations.Converters;

/// <summary>
/// Converts recipe price values between the stored value and the value a script reads or writes.
/// </summary>
public interface IRecipePriceValueScriptConverter : INorrorelScriptValueConverter<RecipePriceCalculationValue, double?>
{
}
