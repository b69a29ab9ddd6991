/*
 * Records which filter buttons are selected, as one settable flag per filter. It holds no logic
 * and raises no change notifications.
 */
namespace Bestmix.Frontend.ViewModels.Dtos
{
    public class FilterButtonSelection
    {
        public bool ValidNow { get; set; }
        
        public bool ValidOn { get; set; }
        
        public bool CreatedBy { get; set; }
        
        public bool Tag { get; set; }
        
        public bool CreatedBeforeAndAfter { get; set; }
        
        public bool Status { get; set; }
        
        public bool Customer { get; set; }
    }
} 
