/*
 * Exposes a ParameterValueCollection to scripts through four writable value kinds: Value, Target,
 * Maximum and Minimum. Each is bound in the constructor to this collection and a property-name
 * string. Three of these strings differ from the field names: Target uses "TargetValue", Maximum
 * uses "MaximumValue" and Minimum uses "MinimumValue". RegisterScriptObjectClass gives the runtime
 * PopulateIntellisense for the editor's indexer list. The IParameterValueScriptConverter comes
 * from Runtime through Converter, and ReadOnlyParameterValues uses the same interface.
 */
using System;
using System.ComponentModel;
using Norrorel.Framework.Core;
using Norrorel.Framework.Scripting.Helpers;
using Norrorel.Framework.Scripting.Interfaces;
using Norrorel.Framework.Scripting.Wrappers;
using Bestmix.Domain.Blobs;
using JetBrains.Annotations;
using Bestmix.Domain.Equations.Converters;

namespace Bestmix.Domain.Scripting.Common.Blobs
{
    /// <summary>
    /// Collection of parameter values whose value kinds derive from NorrorelScriptBlobValue;
    /// ReadOnlyParameterValues exposes the same data through read-only value kinds.
    /// </summary>
    public class ParameterValues : NorrorelScriptBlobCollection<ParameterValueCollection>
    {
        #region Private Fields

        /// <summary>
        /// Backing field handed by reference to NorrorelLazy.Use in Converter.
        /// </summary>
        private IParameterValueScriptConverter _scriptConverter;

        #endregion

        #region Public Fields

        public ParameterValue   Value;
        public ParameterTarget  Target;
        public ParameterMaximum Maximum;
        public ParameterMinimum Minimum;

        #endregion

        #region Public Properties

        /// <summary>
        /// Resolves IParameterValueScriptConverter from Runtime via a factory; a differently typed
        /// registration makes the cast throw InvalidCastException.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never), UsedImplicitly]
        public override IParameterValueScriptConverter Converter => NorrorelLazy.Use(ref _scriptConverter,
                                                                         () => (IParameterValueScriptConverter)Runtime.GetConverter(
                                                                             typeof(IParameterValueScriptConverter)));

        #endregion

        #region Construction

        /// <summary>
        /// Passes false to the base, then binds the four kinds in the same order as the field
        /// declarations.
        /// </summary>
        public ParameterValues() : base(false)
        {
            Value        =  new ParameterValue(this);
            Target       =  new ParameterTarget(this);
            Maximum      =  new ParameterMaximum(this);
            Minimum      =  new ParameterMinimum(this);
        }

        #endregion

        #region Public Methods

        [EditorBrowsable(EditorBrowsableState.Never), UsedImplicitly]
        public static void RegisterScriptObjectClass(NorrorelScriptRuntime runtime)
        {
            runtime.AddScriptObjectType(typeof(ParameterValues), PopulateIntellisense);
        }

        [EditorBrowsable(EditorBrowsableState.Never), UsedImplicitly]
        public static void PopulateIntellisense(NorrorelScriptRuntime runtime, INorrorelScriptEditor editor)
        {
            var names = runtime.GetIntellisenseValuesForBlobCollectionType(typeof(ParameterValueCollection));
            // The same four kinds as the fields, in field order.
            var types = new[]
                        {
                            typeof(ParameterValue),typeof(ParameterTarget),typeof(ParameterMaximum),typeof(ParameterMinimum)
                        };

            editor.AddIndexerIntellisense(types, names);
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Direct lookup and cast without caching in _scriptConverter.
        /// </summary>
        private IParameterValueScriptConverter GetConverter()
        {
            return (IParameterValueScriptConverter)Runtime.GetConverter(typeof(IParameterValueScriptConverter));
        }
        #endregion
    }

    // CHILD DEFINITIONS

    #region Values

    public sealed class ParameterValue : NorrorelScriptBlobValue<ParameterValues, ParameterValueCollection, Bestmix.Domain.Blobs.ParameterValue>
    {
        #region Construction

        /// <summary>
        /// Named like Bestmix.Domain.Blobs.ParameterValue. Within this namespace the bare name
        /// means this class, so the element type in the base list is fully qualified.
        /// </summary>
        public ParameterValue(ParameterValues parent) : base(parent, "Value") {}

        #endregion
    }
    
    public sealed class ParameterTarget : NorrorelScriptBlobValue<ParameterValues, ParameterValueCollection, Bestmix.Domain.Blobs.ParameterValue>
    {
        #region Construction

        /// <summary>
        /// The script field is called Target, but the name given to the base is "TargetValue".
        /// Renaming one of them does not rename the other.
        /// </summary>
        public ParameterTarget(ParameterValues parent) : base(parent, "TargetValue") { }

        #endregion
    }
    
    public sealed class ParameterMaximum : NorrorelScriptBlobValue<ParameterValues, ParameterValueCollection, Bestmix.Domain.Blobs.ParameterValue>
    {
        #region Construction

        /// <summary>
        /// Field Maximum maps to the name "MaximumValue".
        /// </summary>
        public ParameterMaximum(ParameterValues parent) : base(parent, "MaximumValue") { }

        #endregion
    }
    
    public sealed class ParameterMinimum : NorrorelScriptBlobValue<ParameterValues, ParameterValueCollection, Bestmix.Domain.Blobs.ParameterValue>
    {
        #region Construction

        /// <summary>
        /// Field Minimum maps to the name "MinimumValue".
        /// </summary>
        public ParameterMinimum(ParameterValues parent) : base(parent, "MinimumValue") { }

        #endregion
    }
    
    #endregion
}
