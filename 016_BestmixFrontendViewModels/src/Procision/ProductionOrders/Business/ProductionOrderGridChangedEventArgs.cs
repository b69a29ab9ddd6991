/*
 * Event data telling handlers which screen section last had focus; the constructor value is
 * exposed read-only as LastFocusedGridSection.
 */
namespace Bestmix.Frontend.ViewModels.Procision.ProductionOrders.Business
{
    using System;

    using Bestmix.Frontend.ViewModels.Main.Formulas.Enums;

    /// <summary>The production Order Grid Changed Event Args.</summary>
    public class ProductionOrderGridChangedEventArgs : EventArgs
    {
        public ProductionOrderGridChangedEventArgs(EFocusedScreenSection lastFocusedScreenSection)
        {
            LastFocusedGridSection = lastFocusedScreenSection;
        }

        public EFocusedScreenSection LastFocusedGridSection { get; }
    }
}
