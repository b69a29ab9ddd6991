/*
 * Byte-backed save mode for a selection; None is 0, the default value.
 */
namespace Bestmix.Frontend.ViewModels.Wizard.Query;

public enum ESaveSelection: byte
{
    None,
    Create,
    Update
}
