namespace Bestmix.Business.ExessApiClient.Adapter.Helpers
{
    /// <summary>
    /// The possible May Generate Ids
    /// </summary>
    internal static class MayGenerateIds
    {
        /// <summary>
        /// Unknown here is a nonzero id, unlike the zero Unknown in the other id sets.
        /// </summary>
        public const int Unknown = 15304;
        public const int DustMist = 3932;
        public const int Vapours = 3933;
        public const int Gas = 4730;
    }
}
