using Bestmix.Domain.Blobs;
using Norrorel.Framework.Scripting.Interfaces;

namespace Bestmix.Domain.Equations.Converters;

/// <summary>
/// Converts coefficient values between the stored value and the value a script reads or writes.
/// </summary>
public interface ICoefficientValueScriptConverter : INorrorelScriptValueConverter<CoefficientValue, double?>
{
}
