/*
 * Adds writing to the read-only blob value wrapper. The string indexer's setter maps the script
 * index and finds the row by domain key. If the row is absent, it adds one through the runtime's
 * missing-row adder, and it throws if no row results. The new value is converted to the target
 * property's type, passed through the collection's converter and written by reflection. With
 * logging on, old and new values are logged before the write, and afterwards the stored value is
 * re-read to report any change the conversions made.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.BlobInterfaces;
using Norrorel.Framework.Exceptions;

namespace Norrorel.Framework.Scripting.Wrappers;

/// <summary>
///     Base class for indexable blob value wrappers.
/// </summary>
public abstract class NorrorelScriptBlobValue<TSCol, TCol, T> : NorrorelScriptBlobReadOnlyValue<TSCol, TCol, T>
    where TSCol : NorrorelScriptBlobCollection<TCol>
    where TCol : IBlobValueCollection<T>
    where T : BlobValue, new()
{
    protected NorrorelScriptBlobValue(TSCol parent, string scriptPropertyName)
        : base(parent, scriptPropertyName)
    {
    }

    /// <summary>
    ///     Writes the property of T named ScriptPropertyName, converted to its type and passed through the
    ///     collection's converter when it has one.
    /// </summary>
    protected virtual void Set(T analysisValue, object value)
    {
        var property = typeof(T).GetProperty(ScriptPropertyName);
        // Nullable property types are unwrapped so that, for example, an int? property converts
        // "5" to the int 5 rather than failing on the Nullable type.
        var type = property == null ? null : Nullable.GetUnderlyingType(property.PropertyType) ?? property.PropertyType;
        // Null values, object-typed properties and names with no matching property pass through
        // unconverted; a missing property also makes the SetValue below do nothing.
        value = value == null || type == null || type == typeof(object) ? value : Convert.ChangeType(value, type);
        // The converter runs after type conversion, so it receives the already typed value.
        if (Parent.Converter != null) value = Parent.Converter.ConvertSetObj(analysisValue, ScriptPropertyName, value, Parent.AppendToOutputLog);
        property?.SetValue(analysisValue, value);
    }

    /// <summary>
    /// Hides the base read-only indexer so that scripts get both get and set through the same index
    /// syntax.
    /// </summary>
    public new object this[string index]
    {
        get => GetWrapper(index);
        set => SetWrapper(index, value);
    }

    private void SetWrapper(string index, object value)
    {
        var mappedIndex = Parent.MappedIndex(index);
        var analysisValue = Parent.Source.GetByDomainKey(mappedIndex);
        if (analysisValue == null)
        {
            // Unlike the get path, a set adds a missing row whether or not CreateMissingRowOnGet
            // is true.
            var getter = Parent.Runtime.GetMissingRowAdderForCollectionType(typeof(TCol));
            if (getter != null)
            {
                analysisValue = (T)getter(Parent.Source, mappedIndex);
                Parent.AppendToOutputLog($"Dynamically added '{index}' to {ScriptPropertyFullName}");
            }
        }

        // Reached when the runtime has no adder for this collection type or the adder returned
        // null.
        if (analysisValue == null)
        {
            throw new NorrorelException(
                NorrorelExceptionCode.Scripting,
                $"Couldn't set item with index {index} in {ScriptPropertyFullName} "
            );
        }

        if (Parent.Runtime.IsLoggingEnabled)
        {
            var oldVal = Get(analysisValue);
            // Time zone conversion is applied only to the logged values; Set below still receives
            // the unconverted value.
            var converted = Parent.ConvertTimeZone(oldVal, analysisValue);
            var convertedNewValue = Parent.ConvertTimeZone(value, analysisValue);
            Parent.AppendToOutputLog(
                $"Set '{ScriptPropertyFullName}(\"{index}\")' : '{Parent.FormatValue(convertedNewValue)}' (oldValue: '{Parent.FormatValue(converted)}')"
            );
        }

        Set(analysisValue, value);

        if (Parent.Runtime.IsLoggingEnabled)
        {
            // Log the actual value of the property that has been set
            var oldVal = Get(analysisValue);
            // Compares formatted text; for example, setting 2.5 on an int property makes
            // Convert.ChangeType store 2, so "2" differs from "2.5" and the actual value is
            // logged.
            if (Parent.FormatValue(oldVal) != Parent.FormatValue(value))
            {
                Parent.AppendToOutputLog(
                    $"Actually set '{ScriptPropertyFullName}(\"{index}\")' to '{Parent.FormatValue(oldVal)}'"
                );
            }
        }
    }
}
