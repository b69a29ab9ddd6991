namespace Bestmix.Business.ExessApiClient.Adapter.Dto
{
    /// <summary>
    /// The EXESS regions options set translated.
    /// </summary>
    public enum ExessClpRegions
    {
        /// <summary>
        /// The EU region.
        /// </summary>
        Eu = 1,

        /// <summary>
        /// The US region.
        /// </summary>
        Us = 5,

        /// <summary>
        /// The Brasil region.
        /// </summary>
        Brasil = 2,

        /// <summary>
        /// The China region.
        /// </summary>
        China = 3,

        /// <summary>
        /// The Japan region.
        /// </summary>
        Japan = 4,

        /// <summary>
        /// The CLP region.
        /// </summary>
        Clp = 0,
    }
}
