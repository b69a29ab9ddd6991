using Bestmix.Domain.Blobs;
using Norrorel.Framework.Scripting.Interfaces;

namespace Bestmix.Domain.Equations.Converters;

/// <summary>
/// Converts nutrient constraints for the same type between the stored value and the value a script reads or writes.
/// </summary>
public interface INutrientConstraintForSameTypeScriptConverter : INorrorelScriptValueConverter<NutrientConstraintForSameType, double?>
{
}
