using System.Windows.Data;

namespace Norrorel.Framework.Frontend.WpfControls.Helpers
{
    /// <summary>
    /// The multi-binding counterpart of <see cref="NorrorelBinding"/>: a plain MultiBinding whose
    /// child bindings are typically NorrorelBindings.
    /// </summary>
    public class NorrorelMultiBinding : MultiBinding
    {
    }
}
