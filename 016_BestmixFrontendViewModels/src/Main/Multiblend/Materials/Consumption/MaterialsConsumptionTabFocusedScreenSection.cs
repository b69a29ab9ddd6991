/*
 * Byte-backed focus marker for consumption-tab grid sections: None is 0, DetailTransfer is 4.
 */
namespace Bestmix.Frontend.ViewModels.Main.Multiblend.Materials.Consumption
{
    public enum MaterialsConsumptionTabFocusedScreenSection : byte
    {
        None,
        Overview,
        DetailPerRecipe,
        DetailPerSite,
        DetailTransfer
    }
}
