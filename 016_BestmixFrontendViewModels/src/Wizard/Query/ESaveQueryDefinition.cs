/*
 * Byte-backed save mode for a query definition; None is 0, the default value.
 */
namespace Bestmix.Frontend.ViewModels.Wizard.Query
{
    public enum ESaveQueryDefinition : byte
    {
        None,
        Create,
        Update
    }
}
