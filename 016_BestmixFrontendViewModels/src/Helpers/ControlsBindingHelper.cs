using Norrorel.Framework.DomainObjects.Domainkeys;

namespace Bestmix.Frontend.ViewModels.Helpers
{
    /// <summary>
    /// Extension helpers for binding paths.
    /// </summary>
    public static class ControlsBindingHelper
    {
        // Replace the '.' in the DomainKey with the domain key separator because '.' cant be used in bindings
        public static string GetDomainKeyForBinding(this IHasDomainKey hasDomainKey)
        {
            // Every dot is replaced, not only the first, so "a.b.c" yields three parts joined by
            // the separator.
            return hasDomainKey.DomainKey.Replace(".", Norrorel.Framework.Constants.DOMAINKEYSEPARATOR);
        }
    }
}
