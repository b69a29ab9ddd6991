/*
 * Whether a product communication sends products or reactivates them.
 */
namespace Bestmix.Frontend.ViewModels.Enums;

public enum ProductCommunicationType
{
    SendProducts,
    Reactivate
}
