/*
 * Byte-backed save mode for a spreadsheet; None is 0, the default value.
 */
namespace Bestmix.Frontend.ViewModels.Wizard.Generic
{
    public enum ESaveSpreadsheet : byte
    {
        None,
        Create,
        Update
    }
}
