/*
 * Carries one mixture component's identification, physical state and concentration as plain
 * settable properties with no validation.
 */
namespace Bestmix.Business.ExessApiClient.Adapter.Dto
{
    public class ExessMixtureItem
    {
        public string MaterialCode { get; set; }
        public ExessPhysicalState PhysicalState { get; set; }
        public string CasNumber { get; set; }
        public double Concentration { get; set; }
    }
}
