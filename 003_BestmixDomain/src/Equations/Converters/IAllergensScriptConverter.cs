using Bestmix.Domain.Blobs;
using Norrorel.Framework.Scripting.Interfaces;

namespace Bestmix.Domain.Equations.Converters;

/// <summary>
/// Converts allergen values between the stored value and the value a script reads or writes.
/// </summary>
public interface IAllergensScriptConverter : INorrorelScriptValueConverter<AllergenValue, double?>
{
}
