/*
 * Byte-backed save mode for a configuration; None is 0, the default value.
 */
namespace Bestmix.Frontend.ViewModels.Wizard.Generic.ConfigurationBased
{
    public enum ESaveConfiguration : byte
    {
        None,
        Create,
        Update
    }
}
