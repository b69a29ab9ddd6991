namespace Bestmix.Business.ExessApiClient.Adapter.Dto
{
    /// <summary>
    /// The EXESS physical state option set translated.
    /// </summary>
    public enum ExessPhysicalState
    {
        /// <summary>
        /// The gas state.
        /// </summary>
        Gas = 1,

        /// <summary>
        /// The liquid state.
        /// </summary>
        Liquid = 2,

        /// <summary>
        /// The solid state.
        /// </summary>
        Solid = 3,
    }
}
