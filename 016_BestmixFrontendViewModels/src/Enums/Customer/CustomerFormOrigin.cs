/*
 * Bit flags for customer form origin; for example, Create | CopyToNew equals 6.
 */
namespace Bestmix.Frontend.ViewModels.Enums.Customer;

[Flags]
public enum CustomerFormOrigin
{
    None = 0,
    Edit = 1,
    Create = 2,
    CopyToNew = 4,
    CopyToExisting = 8,
}
