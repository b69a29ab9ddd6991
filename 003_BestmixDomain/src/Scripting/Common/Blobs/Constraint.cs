/*
 * Exposes a NutrientConstraintCollection to scripts as one object with six value-kind fields (Use,
 * Minimum, Maximum, LowerLimit, UpperLimit, Target). The constructor builds each kind around this
 * collection and a property-name string. RegisterScriptObjectClass tells the runtime about the
 * type and hands it PopulateIntellisense, which gives the editor the collection's indexer names
 * for the six kinds. Only Use overrides Get and Set; the other five pass just their name to the
 * base class. The script converter is resolved from Runtime through the Converter property.
 */
using System;
using System.ComponentModel;
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Scripting.Helpers;
using Norrorel.Framework.Scripting.Interfaces;
using Norrorel.Framework.Scripting.Wrappers;
using Bestmix.Domain.Blobs;
using JetBrains.Annotations;
using Bestmix.Domain.Equations.Converters;

namespace Bestmix.Domain.Scripting.Common.Blobs
{
    public class NutrientConstraints : NorrorelScriptBlobCollection<NutrientConstraintCollection>
    {
        #region Private Fields

        /// <summary>
        /// Backing field for Converter, passed by reference to NorrorelLazy.Use; no other member of
        /// this class assigns it.
        /// </summary>
        private INutrientConstraintScriptConverter _scriptConverter;

        #endregion

        #region Public Fields

        /// <summary>
        /// The constructor fills each field with a value kind whose parent is this collection; the
        /// string each kind passes to its base matches the field name.
        /// </summary>
        public NutrientConstraintUse               Use;
        public NutrientConstraintMinimum           Minimum;
        public NutrientConstraintMaximum           Maximum;
        public NutrientConstraintLowerLimit        LowerLimit;
        public NutrientConstraintUpperLimit        UpperLimit;
        public NutrientConstraintTarget Target;

        #endregion

        #region Public Properties

        /// <summary>
        /// Passes the backing field by reference with a factory that asks Runtime for the
        /// INutrientConstraintScriptConverter registration; if the runtime returns an object of
        /// another type, the explicit cast throws InvalidCastException.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never), UsedImplicitly]
        public override INutrientConstraintScriptConverter Converter => NorrorelLazy.Use(ref _scriptConverter,
                                                                             () => (INutrientConstraintScriptConverter)Runtime.GetConverter(
                                                                                 typeof(INutrientConstraintScriptConverter)));

        #endregion

        #region Construction

        /// <summary>
        /// Passes false to the base constructor, where NutrientConstraintsForSameType passes true.
        /// The base constructor has already finished when these lines hand `this` to each value
        /// kind.
        /// </summary>
        public NutrientConstraints() : base(false)
        {
            Use = new NutrientConstraintUse(this);
            Minimum = new NutrientConstraintMinimum(this);
            Maximum = new NutrientConstraintMaximum(this);
            LowerLimit = new NutrientConstraintLowerLimit(this);
            UpperLimit = new NutrientConstraintUpperLimit(this);
            Target = new NutrientConstraintTarget(this);
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Passes PopulateIntellisense as a delegate, so the runtime can call it later with an
        /// editor instead of calling it during registration.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never), UsedImplicitly]
        public static void RegisterScriptObjectClass(NorrorelScriptRuntime runtime)
        {
            runtime.AddScriptObjectType(typeof(NutrientConstraints), PopulateIntellisense);
        }

        [EditorBrowsable(EditorBrowsableState.Never), UsedImplicitly]
        public static void PopulateIntellisense(NorrorelScriptRuntime runtime, INorrorelScriptEditor editor)
        {
            // The names are looked up by the wrapped NutrientConstraintCollection type, not by
            // this wrapper type.
            var names = runtime.GetIntellisenseValuesForBlobCollectionType(typeof(NutrientConstraintCollection));
            // The same six value kinds as the public fields, in field order; a kind added to the
            // fields but not to this array is left out of the editor's indexer list.
            var types = new []
                        {
                            typeof(NutrientConstraintUse), typeof(NutrientConstraintMinimum), typeof(NutrientConstraintMaximum), typeof(NutrientConstraintLowerLimit),typeof(NutrientConstraintUpperLimit),typeof(NutrientConstraintTarget)
                        };

            editor.AddIndexerIntellisense(types, names);
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Does the same lookup and cast as the Converter factory, but returns a fresh result on
        /// each call and leaves _scriptConverter untouched.
        /// </summary>
        private INutrientConstraintScriptConverter GetConverter()
        {
            return (INutrientConstraintScriptConverter)Runtime.GetConverter(typeof(INutrientConstraintScriptConverter));
        }
        #endregion
    }

    // CHILD DEFINITIONS

    #region Values

    public sealed class NutrientConstraintUse : NorrorelScriptBlobValue<NutrientConstraints, NutrientConstraintCollection, NutrientConstraint>
    {
        #region Construction

        public NutrientConstraintUse(NutrientConstraints parent) : base(parent, "Use"){}
        #endregion

        #region Protected Methods

        /// <summary>
        /// With the null-conditional read, a null constraint gives null instead of throwing;
        /// otherwise the Use flag comes back boxed.
        /// </summary>
        protected override object Get(NutrientConstraint nutrientConstraint)
        {
            return nutrientConstraint?.Use;

        }

        /// <summary>
        /// Unboxing cast: value must be a boxed bool. A boxed int 1 throws InvalidCastException,
        /// and null throws NullReferenceException. Unlike Get, this does not null-check the
        /// constraint itself.
        /// </summary>
        protected override void Set(NutrientConstraint nutrientConstraint, object value)
        {
            nutrientConstraint.Use = (bool)value;
        }

        #endregion
    }
    
    /// <summary>
    /// Supplies only the name "Minimum"; reading and writing are left to the base class, as they
    /// are for the four kinds below.
    /// </summary>
    public sealed class NutrientConstraintMinimum : NorrorelScriptBlobValue<NutrientConstraints, NutrientConstraintCollection, NutrientConstraint>
    {
        #region Construction

        public NutrientConstraintMinimum(NutrientConstraints parent) : base(parent, "Minimum") { }

        #endregion
    }

    public sealed class NutrientConstraintMaximum : NorrorelScriptBlobValue<NutrientConstraints, NutrientConstraintCollection, NutrientConstraint>
    {
        #region Construction

        public NutrientConstraintMaximum(NutrientConstraints parent) : base(parent, "Maximum") { }

        #endregion
    }

    public sealed class NutrientConstraintLowerLimit : NorrorelScriptBlobValue<NutrientConstraints, NutrientConstraintCollection, NutrientConstraint>
    {
        #region Construction

        public NutrientConstraintLowerLimit(NutrientConstraints parent) : base(parent, "LowerLimit") { }

        #endregion
    }
    
    public sealed class NutrientConstraintUpperLimit : NorrorelScriptBlobValue<NutrientConstraints, NutrientConstraintCollection, NutrientConstraint>
    {
        #region Construction

        public NutrientConstraintUpperLimit(NutrientConstraints parent) : base(parent, "UpperLimit") { }

        #endregion
    }

    public sealed class NutrientConstraintTarget : NorrorelScriptBlobValue<NutrientConstraints, NutrientConstraintCollection, NutrientConstraint>
    {
        #region Construction

        public NutrientConstraintTarget(NutrientConstraints parent) : base(parent, "Target") { }

        #endregion
    }

    #endregion
}
