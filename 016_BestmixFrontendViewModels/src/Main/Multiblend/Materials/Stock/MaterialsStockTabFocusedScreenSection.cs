/*
 * No DetailPerRecipe here, so DetailPerSite is 2 and DetailTransfer is 3.
 */
namespace Bestmix.Frontend.ViewModels.Main.Multiblend.Materials.Stock
{
    public enum MaterialsStockTabFocusedScreenSection
    {
        None,
        Overview,
        DetailPerSite,
        DetailTransfer
    }
}
