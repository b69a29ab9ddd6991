namespace Bestmix.Frontend.ViewModels.Main.Multiblend.ConsolidatedMaterials
{
    /// <summary>
    /// Used to monitor which screen part of the consolidated materials is in focus; either the overview or the detail(-per-recipe)
    /// </summary>
    public enum ConsolidatedMaterialsTabFocusedScreenSection : byte
    {
        /// <summary>
        /// None means neither the overview nor the detail per recipe has focus.
        /// </summary>
        None,
        Overview,
        DetailPerRecipe
    }
}
