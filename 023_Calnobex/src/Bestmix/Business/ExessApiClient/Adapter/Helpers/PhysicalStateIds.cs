namespace Bestmix.Business.ExessApiClient.Adapter.Helpers
{
    /// <summary>
    /// The possible Physical State Ids
    /// </summary>
    internal static class PhysicalStateIds
    {
        /// <summary>
        /// These ids differ from ExessPhysicalState values 1 to 3, so map between them explicitly.
        /// </summary>
        public const int Unknown = 0;
        public const int Gas = 4565;
        public const int Liquid = 4566;
        public const int Solid = 4567;
    }
}
