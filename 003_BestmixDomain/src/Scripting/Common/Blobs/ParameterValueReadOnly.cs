/*
 * Mirrors ParameterValues over the same ParameterValueCollection, with the same four fields, the
 * same name strings ("Value", "TargetValue", "MaximumValue", "MinimumValue") and the same
 * converter interface. Each kind derives from NorrorelScriptBlobReadOnlyValue, and none overrides
 * Get or Set. RegisterScriptObjectClass registers this separate type, so the runtime holds it
 * apart from ParameterValues, and PopulateIntellisense offers the collection's names for the four
 * read-only kinds. A change to the name strings in one file has to be repeated in the other to
 * keep both views on the same properties.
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
    /// Wraps the same ParameterValueCollection as ParameterValues, but every value kind derives
    /// from NorrorelScriptBlobReadOnlyValue, for contexts where scripts must not write parameters.
    /// </summary>
    public class ReadOnlyParameterValues : NorrorelScriptBlobCollection<ParameterValueCollection>
    {
        #region Private Fields

        /// <summary>
        /// Backing field for Converter, passed by reference to NorrorelLazy.Use.
        /// </summary>
        private IParameterValueScriptConverter _scriptConverter;

        #endregion

        #region Public Fields

        public ReadOnlyParameterValue   Value;
        public ReadOnlyParameterTarget  Target;
        public ReadOnlyParameterMaximum Maximum;
        public ReadOnlyParameterMinimum Minimum;

        #endregion

        #region Public Properties

        /// <summary>
        /// Same IParameterValueScriptConverter lookup as ParameterValues, so both wrappers convert
        /// through one runtime registration.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never), UsedImplicitly]
        public override IParameterValueScriptConverter Converter => NorrorelLazy.Use(ref _scriptConverter,
                                                                         () => (IParameterValueScriptConverter)Runtime.GetConverter(
                                                                             typeof(IParameterValueScriptConverter)));

        #endregion

        #region Construction

        /// <summary>
        /// Passes false to the base, like ParameterValues, and binds the four read-only kinds to
        /// this collection.
        /// </summary>
        public ReadOnlyParameterValues() : base(false)
        {
            Value        = new ReadOnlyParameterValue(this);
            Target       = new ReadOnlyParameterTarget(this);
            Maximum      = new ReadOnlyParameterMaximum(this);
            Minimum      = new ReadOnlyParameterMinimum(this);
        }

        #endregion

        #region Public Methods

        [EditorBrowsable(EditorBrowsableState.Never), UsedImplicitly]
        public static void RegisterScriptObjectClass(NorrorelScriptRuntime runtime)
        {
            runtime.AddScriptObjectType(typeof(ReadOnlyParameterValues), PopulateIntellisense);
        }

        [EditorBrowsable(EditorBrowsableState.Never), UsedImplicitly]
        public static void PopulateIntellisense(NorrorelScriptRuntime runtime, INorrorelScriptEditor editor)
        {
            // The names are looked up by ParameterValueCollection, so the editor gets the same key
            // list here as for ParameterValues.
            var names = runtime.GetIntellisenseValuesForBlobCollectionType(typeof(ParameterValueCollection));
            // Lists only the read-only kinds; the writable ones from ParameterValues are not
            // offered for this type.
            var types = new[]
                        {
                            typeof(ReadOnlyParameterValue),typeof(ReadOnlyParameterTarget),typeof(ReadOnlyParameterMaximum),typeof(ReadOnlyParameterMinimum)
                        };

            editor.AddIndexerIntellisense(types, names);
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Uncached version of the Converter lookup.
        /// </summary>
        private IParameterValueScriptConverter GetConverter()
        {
            return (IParameterValueScriptConverter)Runtime.GetConverter(typeof(IParameterValueScriptConverter));
        }
        #endregion
    }

    // CHILD DEFINITIONS

    #region Values

    public sealed class ReadOnlyParameterValue : NorrorelScriptBlobReadOnlyValue<ReadOnlyParameterValues, ParameterValueCollection, Bestmix.Domain.Blobs.ParameterValue>
    {
        #region Construction

        /// <summary>
        /// The bare name ParameterValue here would resolve to the writable script class in this
        /// namespace, so the element type is fully qualified.
        /// </summary>
        public ReadOnlyParameterValue(ReadOnlyParameterValues parent) : base(parent, "Value") {}

        #endregion
    }
    
    public sealed class ReadOnlyParameterTarget : NorrorelScriptBlobReadOnlyValue<ReadOnlyParameterValues, ParameterValueCollection, Bestmix.Domain.Blobs.ParameterValue>
    {
        #region Construction

        /// <summary>
        /// Uses "TargetValue", the same string as ParameterTarget, so both refer to the same
        /// property on the element.
        /// </summary>
        public ReadOnlyParameterTarget(ReadOnlyParameterValues parent) : base(parent, "TargetValue") { }

        #endregion
    }
    
    public sealed class ReadOnlyParameterMaximum : NorrorelScriptBlobReadOnlyValue<ReadOnlyParameterValues, ParameterValueCollection, Bestmix.Domain.Blobs.ParameterValue>
    {
        #region Construction

        public ReadOnlyParameterMaximum(ReadOnlyParameterValues parent) : base(parent, "MaximumValue") { }

        #endregion
    }
    
    public sealed class ReadOnlyParameterMinimum : NorrorelScriptBlobReadOnlyValue<ReadOnlyParameterValues, ParameterValueCollection, Bestmix.Domain.Blobs.ParameterValue>
    {
        #region Construction

        public ReadOnlyParameterMinimum(ReadOnlyParameterValues parent) : base(parent, "MinimumValue") { }

        #endregion
    }
    #endregion
}
