namespace Bestmix.Business.ExessApiClient.Adapter.Helpers
{
    /// <summary>
    /// The possible Product Form Ids
    /// </summary>
    internal static class ProductFormIds
    {
        /// <summary>
        /// Unknown is zero and outside the consecutive 4136 to 4138 range of real forms.
        /// </summary>
        public const int Unknown = 0;
        public const int Article = 4136;
        public const int Mixture = 4137;
        public const int Substance = 4138;
    }
}
