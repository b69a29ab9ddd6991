/*
 * Market-tab grid focus sections, int-backed: None 0 through DetailTransfer 4.
 */
namespace Bestmix.Frontend.ViewModels.Main.Multiblend.Materials.Market
{
    public enum MaterialsMarketTabFocusedScreenSection
    {
        None,
        Overview,
        DetailPerRecipe,
        DetailPerSite,
        DetailTransfer
    }
}
