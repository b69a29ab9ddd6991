using Norrorel.Framework.Blobs;
using Norrorel.Framework.BlobInterfaces;

namespace Norrorel.Framework.Scripting.Wrappers;

/// <summary>
///     Base class for read only or indexable read-only blob value wrappers.
/// </summary>
public abstract class NorrorelScriptBlobReadOnlyValue<TSCol, TCol, T>
    where TSCol : NorrorelScriptBlobCollection<TCol>
    where TCol : IBlobValueCollection<T>
    where T : BlobValue, new()
{
    protected readonly TSCol Parent;
    protected string ScriptPropertyName;

    /// <summary>
    /// With no parent this gives ".Name", because a null string concatenates as empty.
    /// </summary>
    protected string ScriptPropertyFullName => Parent?.ScriptPropertyName + "." + ScriptPropertyName;

    /// <summary>
    ///     Shouldn't use the constructor of the base class.
    /// </summary>
    /// <param name="scriptPropertyName">Name of property, used for logging</param>
    protected NorrorelScriptBlobReadOnlyValue(TSCol parent, string scriptPropertyName)
    {
        Parent = parent;
        ScriptPropertyName = scriptPropertyName;
    }

    /// <summary>
    ///     Reads the property of T named ScriptPropertyName, through the collection's converter when it has one.
    /// </summary>
    protected virtual object Get(T analysisValue)
    {
        if (analysisValue == null) return null;
        var value = typeof(T).GetProperty(ScriptPropertyName)?.GetValue(analysisValue);
        return Parent.Converter == null ? value : Parent.Converter.ConvertGetObj(analysisValue, ScriptPropertyName, value, Parent.AppendToOutputLog);
    }

    public object this[string index] => GetWrapper(index);

    /// <summary>
    ///     Retrieve value via a named index on parent script object.
    ///     If getting via a numeric index or a custom names index then derive from this class,
    ///     thats what we derive <see cref="NorrorelScriptBlobValue{Tsws,Tw,T}" /> from,
    /// </summary>
    protected object GetWrapper(string index)
    {
        // The value is looked up with the mapped index, but log messages show the index the script
        // used.
        var mappedIndex = Parent.MappedIndex(index);
        var analysisValue = Parent.Source.GetByDomainKey(mappedIndex);
        if (analysisValue == null)
        {
            // Only collections built with createMissingRowOnGet add rows on read; otherwise Get
            // receives null for a missing index.
            if (Parent.CreateMissingRowOnGet)
            {
                var getter = Parent.Runtime.GetMissingRowAdderForCollectionType(typeof(TCol));
                if (getter != null)
                {
                    // If no adder is registered for the collection type, analysisValue stays null
                    // and Get must handle null.
                    analysisValue = (T)getter(Parent.Source, mappedIndex);
                    Parent.AppendToOutputLog(
                        $"Dynamically added '{index}' to {ScriptPropertyFullName}"
                    );
                }
            }
        }

        var retVal = Get(analysisValue);
        // Logged after Get, so the log shows the value actually returned, including a null from a
        // missing row.
        if (Parent.Runtime.IsLoggingEnabled)
        {
            ((NorrorelScriptObject)Parent).AppendToOutputLog(
                $"Get '{ScriptPropertyFullName}(\"{index}\")' : '{Parent.FormatValue(retVal)}' (dataType : '{retVal?.GetType().Name}')"
            );
        }

        return retVal;
    }
}
