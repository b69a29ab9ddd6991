/*
 * Plain pair of settable strings: a name and its value.
 */
namespace Norrorel.Framework.Core;

public class SubscriptionPlanOption
{
    public string Name { get; set; }
    public string Value { get; set; }
}
