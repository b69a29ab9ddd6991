namespace Bestmix.Frontend.ViewModels.Wizard.CreateProducts
{
    public enum EProductsView
    {
        /// <summary>
        /// De op te leveren wizard bestaat uit een enkele pagina.
        /// </summary>
        SingleView,

        /// <summary>
        /// De op te leveren wizard bestaat uit meerdere pagina's.
        /// </summary>
        MultiView,
    }
}
