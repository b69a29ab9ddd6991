/*
 * Copies template settings onto a form context's fields, matching each field by its enum key's
 * name, then assigns a new field collection built from the updated fields.
 */
using System.Collections.Generic;
using System.Linq;
using Norrorel.Framework.NorrorelEnums;

namespace Norrorel.Framework.Frontend.Classes.Form;

/// <summary>
/// Extension methods for INorrorelFormContext
/// </summary>
public static class NorrorelFormContextExtensions
{
    /// <summary>
    /// Applies template settings to form fields
    /// </summary>
    public static void ApplyTemplateSettings( this INorrorelFormContext ctx, IEnumerable<NorrorelFormTemplateSetting> settings )
    {
        // ToDictionary throws if two settings share a FieldKeyName or one is null.
        Dictionary<string, NorrorelFormTemplateSetting> dictionary = settings.ToDictionary( x => x.FieldKeyName );

        foreach( var field in ctx.FormFields )
        {
            // Fields with a null key or no matching setting keep their current visibility and
            // required flags.
            if ( (object)field.Key != null && dictionary.TryGetValue( ((NorrorelEnum)field.Key).Name, out NorrorelFormTemplateSetting? setting ) && setting is not null )
            {
                field.TemplatedIsVisible = setting.IsAvailable;
                field.IsRequired = setting.IsMandatory;
            }
        }

        ctx.FormFields = new NorrorelFormFieldCollection( ctx.FormFields );
    }
}
