/*
 * Contract for one parameter's framework value: a command id, an overwritten flag, and Visual
 * value, target, minimum and maximum. Those four are typed as nullable objects, so each can hold a
 * value of any parameter data type.
 */
#nullable enable

namespace Bestmix.Domain.DomainObjectInterfaces
{
    public interface IHasPushPullFrameworkParameterValue
    {
        int ParameterId { get; }
    
        int? PushPullCommandId { get; set; }

        bool IsFrameworkValueOverwritten { get; set; }
   
        object? VisualValue { get; set; }
        
        object? TargetVisualValue { get; set; }
        
        object? MinimumVisualValue { get; set; }
        
        object? MaximumVisualValue { get; set; }
    }
}
