/*
 * Event data for one edited field of a global material constraint. The material is identified by
 * its typed id, a concentrate flag and a site id. The field is named by FieldName, and the value
 * it now holds may be null.
 */
using Norrorel.Framework.Core;


namespace Bestmix.Frontend.ViewModels.CommonEventArgs.Projects;
public class GlobalMaterialConstraintValueChangedEventArgs : EventArgs
{
    public GlobalMaterialConstraintValueChangedEventArgs(
        NorrorelTypedId materialTypedId,
        bool isConcentrate,
        int siteId,
        string fieldName,
        object? newValue)
    {
        MaterialTypedId = materialTypedId;
        IsConcentrate = isConcentrate;
        SiteId = siteId;
        FieldName = fieldName;
        NewValue = newValue;
    }

    public NorrorelTypedId MaterialTypedId { get; }
    public bool IsConcentrate { get; }
    public int SiteId { get; }
    public string FieldName { get; }
    /// <summary>
    /// Typed as object, so one event type can carry values for any field named by FieldName.
    /// </summary>
    public object? NewValue { get; }
}
