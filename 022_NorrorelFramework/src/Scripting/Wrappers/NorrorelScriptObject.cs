/*
 * Base for every script-facing wrapper. Each wrapper holds a source object, which can be set
 * directly or fetched lazily, and a runtime that must be supplied through SetRuntime before any
 * logging or child creation. The LazyGetProperty forms create a child wrapper on first access,
 * point it at its source and this wrapper's source, name it, and register it with the runtime.
 * After that, the caller's field keeps returning the same child. The Get/Set helpers log each
 * access through the runtime, and FormatValue and ConvertTimeZone shape the values that appear in
 * those log lines.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Scripting.Helpers;
using Norrorel.Framework.Scripting.Interfaces;

namespace Norrorel.Framework.Scripting.Wrappers;

[ComVisible(true)]
[EditorBrowsable(EditorBrowsableState.Never)]
public abstract class NorrorelScriptObject : INorrorelScriptObject
{
    /// <summary>
    /// Counter and ObjectId are static, so every wrapper shares them.
    /// </summary>
    public static int Counter;
    public static int ObjectId;

    /// <summary>
    /// Is used by scripts to 'VirtualDictionaryValue' function: Allow getting and setting to a string value without mapping it out to an actual property on the wrapper.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public IDictionary<string, object> VirtualPropertyValues { get; set; } =
        new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

    protected NorrorelScriptObject()
    {
        // Each construction increments the shared Counter and copies it into ObjectId. After the
        // third construction both are 3.
        ObjectId = Counter += 1;
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    public string ScriptPropertyName { get; set; }

    [EditorBrowsable(EditorBrowsableState.Never)]
    public abstract void RegisterScriptObject(NorrorelScriptRuntime runtime);

    [EditorBrowsable(EditorBrowsableState.Never)]
    public virtual object SourceObject
    {
        get
        {
            // The fetcher runs only while no source is stored, and a fetch result of null leaves
            // it to be tried again on the next read.
            if (protSourceObject == null)
            {
                protSourceObject = SourceObjectFetcher?.Invoke();
                SourceType = protSourceObject?.GetType();
            }

            return protSourceObject;
        }
        set
        {
            protSourceObject = value;
            SourceType = protSourceObject?.GetType();
        }
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    public Func<object> SourceObjectFetcher { get; set; }

    [EditorBrowsable(EditorBrowsableState.Never)]
    public Type SourceType { get; set; }

    [EditorBrowsable(EditorBrowsableState.Never)]
    public NorrorelScriptRuntime Runtime { get; protected set; }

    [EditorBrowsable(EditorBrowsableState.Never)]
    public object ParentSourceObject { get; set; }

    [EditorBrowsable(EditorBrowsableState.Never)]
    public virtual void SetRuntime(NorrorelScriptRuntime runtime)
    {
        Runtime = runtime;
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    public T LazyGetProperty<T>(
        ref T scriptPropertyObject,
        string scriptPropertyName,
        object sourcePropertyObject
    )
        where T : INorrorelScriptObject, new()
    {
        // Creation happens once per field; while the field stays non-null, later calls ignore the
        // sourcePropertyObject passed to them.
        if (scriptPropertyObject == null)
        {
            scriptPropertyObject = new T
            {
                SourceObject = sourcePropertyObject,
                ParentSourceObject = SourceObject,
                ScriptPropertyName = scriptPropertyName
            };
            // The runtime must already be set, because each new child is handed to it.
            Runtime.AddSubObject(scriptPropertyObject);
        }

        return scriptPropertyObject;
    }

    /// <summary>
    ///     The form that creates the wrapper with the caller's getter (the production order wrappers); the script
    ///     property name is the calling property's. Created once and kept through the caller's field, like the other form.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public T LazyGetProperty<T>(Func<T> lazyGetter, ref T fieldForCaching, object propertyValue, [CallerMemberName] string scriptPropertyName = "")
        where T : INorrorelScriptObject
    {
        // The getter is called only on first access, and its result then has its source, parent
        // and name overwritten before registration.
        if (fieldForCaching == null)
        {
            fieldForCaching = lazyGetter();
            fieldForCaching.SourceObject = propertyValue;
            fieldForCaching.ParentSourceObject = SourceObject;
            fieldForCaching.ScriptPropertyName = scriptPropertyName;
            Runtime.AddSubObject(fieldForCaching);
        }

        return fieldForCaching;
    }

    /// <summary>
    ///     The form the wrappers compiled with dynamic stubs call: the script property name is the calling property's.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public T LazyGetProperty<T>(ref T scriptPropertyObject, object sourcePropertyObject, [CallerMemberName] string scriptPropertyName = "")
        where T : INorrorelScriptObject, new()
    {
        // Forwards to the explicit-name form with the caller's member name; the argument order
        // differs, so the overloads do not call each other recursively.
        return LazyGetProperty(ref scriptPropertyObject, scriptPropertyName, sourcePropertyObject);
    }

    /// <summary>
    ///     For generating code, refer to templates for NorrorelScriptAutoCompiled
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public T? GetEnum<T>(string value, [CallerMemberName] string name = "")
        where T : struct, Enum
    {
        AppendToOutputLog(
            $"Get '{ScriptPropertyName}.{name}': '{FormatValue(value)}' ('{typeof(T).Name}')"
        );
        // Enum.TryParse is case-sensitive here. An unknown name yields null rather than throwing;
        // a numeric string such as "5" parses even when no member has that value.
        return Enum.TryParse(value, out T enumValue) ? enumValue : null;
    }

    /// <summary>
    ///     For generating code, refer to templates for NorrorelScriptAutoCompiled
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public void SetEnum<T>(Action<string> property, T? value, string oldValue, [CallerMemberName] string name = "")
        where T : struct, Enum
    {
        AppendToOutputLog(
            $"Set '{ScriptPropertyName}.{name}': '{FormatValue(value)}' (oldValue: '{FormatValue(oldValue)}' dataType: '{typeof(T).Name}')"
        );
        // A null enum passes null to the setter rather than an empty string.
        property(value?.ToString());
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    public T GetProperty<T>(T value, [CallerMemberName] string name = "")
    {
        AppendToOutputLog(
            $"Get '{ScriptPropertyName}.{name}': '{FormatValue(value)}' ('{value?.GetType().Name}')"
        );
        return value;
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    public void SetProperty<T>(Action<T> property, T value, T oldValue, [CallerMemberName] string name = "")
    {
        AppendToOutputLog(
            $"Set '{ScriptPropertyName}.{name}': '{FormatValue(value)}' (oldValue: '{FormatValue(oldValue)}' dataType: '{value?.GetType().Name}')"
        );
        property(value);
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    public void AppendToOutputLog(string text)
    {
        // The single-argument form always asks the runtime to show the source location.
        Runtime.AppendToOutputLog(text, true);
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    public void AppendToOutputLog(string text, bool showSourceLocation)
    {
        Runtime.AppendToOutputLog(text, showSourceLocation);
    }

    protected INorrorelScriptExecutor ScriptExecutor => Runtime?.ScriptExecutor;

    [EditorBrowsable(EditorBrowsableState.Never)]
    public string FormatValue(object value)
    {
        if (value == null)
        {
            return "Null";
        }

        if (value is ITypedListValue typedListValue && typedListValue.DataType == NorrorelDataType.MultiLanguageText)
        {
            // Multi-language text is shown in the runtime's current language, so LanguageId must
            // be set for readable logs.
            return ((value as ITypedListValue)?.Value as MultiLanguageText)?.GetText(Runtime.LanguageId);
        }

        // Limit decimal point values
        if (value is double d)
        {
            return d.ToString().Limit(15);
        }

        return value.ToString();
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    public object ConvertTimeZone(object value, object wrappedObject)
    {
        if (value != null)
        {
            if ((wrappedObject as ITypedValue)?.DataType == NorrorelDataType.Date)
            {
                // Only values on Date-typed wrapped objects are converted, and such a value must
                // be a DateTime or the cast throws. TimeZoneInfo.ConvertTime treats a DateTime of
                // unspecified kind as local time.
                return TimeZoneInfo.ConvertTime((DateTime)value, Runtime.CurrentTimeZone);
            }
        }

        return value;
    }

    #region Set from 'Property Get Statements' - Hide from COM but public to runtime

    [EditorBrowsable(EditorBrowsableState.Never)]
    public override bool Equals(object obj)
    {
        // Keeps object's reference equality; the override exists only to carry the EditorBrowsable
        // attribute.
        return base.Equals(obj);
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    public override int GetHashCode()
    {
        return base.GetHashCode();
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    public override string ToString()
    {
        return base.ToString();
    }

    /// <summary>
    /// The backing field for SourceObject. Derived wrappers read and write it directly to bypass
    /// the lazy fetcher.
    /// </summary>
    protected object protSourceObject;

    #endregion
}
