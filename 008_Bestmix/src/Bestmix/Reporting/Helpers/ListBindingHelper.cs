using System.ComponentModel;

namespace Bestmix.Reporting.Helpers;

/// <summary>
/// Describes the bindable properties of one report row, as the calculated-field evaluator needs them.
/// </summary>
public static class ListBindingHelper
{
    public static PropertyDescriptorCollection GetListItemProperties(object? item) =>
        item == null ? PropertyDescriptorCollection.Empty : TypeDescriptor.GetProperties(item);
}
