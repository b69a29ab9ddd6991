/*
 * Exposes a NutrientConstraintForSameTypeCollection to scripts, like NutrientConstraints but with
 * eight value kinds: the same six plus MinimumGuaranteed and MaximumGuaranteed. The constructor
 * binds each kind to this collection and passes true to the base, where NutrientConstraints passes
 * false. RegisterScriptObjectClass hands PopulateIntellisense to the runtime so the editor can
 * list the collection's names for all eight kinds. Only the Use kind overrides Get and Set, and
 * its Set converts through the ToBool extension instead of an unboxing cast. The converter is
 * resolved from Runtime through Converter.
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
     public class NutrientConstraintsForSameType : NorrorelScriptBlobCollection<NutrientConstraintForSameTypeCollection>
    {
        #region Private Fields

        /// <summary>
        /// Backing field for Converter, reached only through the ref in NorrorelLazy.Use.
        /// </summary>
        private INutrientConstraintForSameTypeScriptConverter _scriptConverter;

        #endregion

        #region Public Fields

        /// <summary>
        /// All eight fields are assigned in the constructor, each with this collection as parent;
        /// the string passed to each base matches the field name.
        /// </summary>
        public NutrientConstraintForSameTypeUse             Use;
        public NutrientConstraintForSameTypeMinimum         Minimum;
        public NutrientConstraintForSameTypeMaximum         Maximum;
        public NutrientConstraintForSameTypeLowerLimit      LowerLimit;
        public NutrientConstraintForSameTypeUpperLimit      UpperLimit;
        public NutrientConstraintForSameTypeTarget          Target;
        public NutrientConstraintForSameTypeMinimumGuaranteed MinimumGuaranteed;
        public NutrientConstraintForSameTypeMaximumGuaranteed MaximumGuaranteed;

        #endregion

        #region Public Properties

        /// <summary>
        /// Resolves INutrientConstraintForSameTypeScriptConverter from Runtime through the lazy
        /// helper; a registration of another type makes the cast throw InvalidCastException.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never), UsedImplicitly]
        public override INutrientConstraintForSameTypeScriptConverter Converter => NorrorelLazy.Use(ref _scriptConverter,
                                                                             () => (INutrientConstraintForSameTypeScriptConverter)Runtime.GetConverter(
                                                                                 typeof(INutrientConstraintForSameTypeScriptConverter)));

        #endregion

        #region Construction

        /// <summary>
        /// The true argument is the only difference from the NutrientConstraints constructor's base
        /// call. The guaranteed kinds are created last, after the six shared ones.
        /// </summary>
        public NutrientConstraintsForSameType() : base(true)
        {
            Use = new NutrientConstraintForSameTypeUse(this);
            Minimum = new NutrientConstraintForSameTypeMinimum(this);
            Maximum = new NutrientConstraintForSameTypeMaximum(this);
            LowerLimit = new NutrientConstraintForSameTypeLowerLimit(this);
            UpperLimit = new NutrientConstraintForSameTypeUpperLimit(this);
            Target = new NutrientConstraintForSameTypeTarget(this);
            MinimumGuaranteed = new NutrientConstraintForSameTypeMinimumGuaranteed(this);
            MaximumGuaranteed = new NutrientConstraintForSameTypeMaximumGuaranteed(this);
        }
        #endregion

        #region Public Methods

        [EditorBrowsable(EditorBrowsableState.Never), UsedImplicitly]
        public static void RegisterScriptObjectClass(NorrorelScriptRuntime runtime)
        {
            // Registers this wrapper type and defers PopulateIntellisense until the runtime calls
            // it.
            runtime.AddScriptObjectType(typeof(NutrientConstraintsForSameType), PopulateIntellisense);
        }

        [EditorBrowsable(EditorBrowsableState.Never), UsedImplicitly]
        public static void PopulateIntellisense(NorrorelScriptRuntime runtime, INorrorelScriptEditor editor)
        {
            // The names come from the underlying collection type, so the editor's keys follow that
            // collection and not this wrapper.
            var names = runtime.GetIntellisenseValuesForBlobCollectionType(typeof(NutrientConstraintForSameTypeCollection));
            // Lists all eight kinds but in a different order from the fields: the two guaranteed
            // kinds come right after Maximum, and LowerLimit, UpperLimit and Target come last.
            var types = new []
                        {
                            typeof(NutrientConstraintForSameTypeUse), typeof(NutrientConstraintForSameTypeMinimum),
                            typeof(NutrientConstraintForSameTypeMaximum), typeof(NutrientConstraintForSameTypeMinimumGuaranteed),
                            typeof(NutrientConstraintForSameTypeMaximumGuaranteed),typeof(NutrientConstraintForSameTypeLowerLimit),
                            typeof(NutrientConstraintForSameTypeUpperLimit),typeof(NutrientConstraintForSameTypeTarget)
                        };

            editor.AddIndexerIntellisense(types, names);
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Same lookup and cast as the Converter factory without caching; each call queries Runtime
        /// again.
        /// </summary>
        private INutrientConstraintForSameTypeScriptConverter GetConverter()
        {
            return (INutrientConstraintForSameTypeScriptConverter)Runtime.GetConverter(typeof(INutrientConstraintForSameTypeScriptConverter));
        }
        #endregion
    }

    #region Values
    public sealed class NutrientConstraintForSameTypeUse : NorrorelScriptBlobValue<NutrientConstraintsForSameType, NutrientConstraintForSameTypeCollection, NutrientConstraintForSameType>
    {
        #region Construction

        public NutrientConstraintForSameTypeUse(NutrientConstraintsForSameType parent) : base(parent, "Use"){}
        #endregion

        #region Protected Methods

        /// <summary>
        /// A null element yields null through the null-conditional; otherwise the boxed Use value
        /// is returned.
        /// </summary>
        protected override object Get(NutrientConstraintForSameType nutrientConstraintForSameType)
        {
            return nutrientConstraintForSameType?.Use;

        }

        /// <summary>
        /// Goes through the ToBool extension rather than the (bool) cast used by
        /// NutrientConstraintUse, so the accepted inputs depend on that extension. A null element
        /// still throws NullReferenceException when Use is assigned.
        /// </summary>
        protected override void Set(NutrientConstraintForSameType nutrientConstraintForSameType, object value)
        {
            nutrientConstraintForSameType.Use = value.ToBool();
        }

        #endregion
    }
    /// <summary>
    /// Name-only kind: "Minimum" is handed to the base class, which supplies reading and writing,
    /// as for every kind below.
    /// </summary>
    public sealed class NutrientConstraintForSameTypeMinimum : NorrorelScriptBlobValue<NutrientConstraintsForSameType, NutrientConstraintForSameTypeCollection, NutrientConstraintForSameType>
    {
        #region Construction

        public NutrientConstraintForSameTypeMinimum(NutrientConstraintsForSameType parent) : base(parent, "Minimum") { }

        #endregion
    }
    public sealed class NutrientConstraintForSameTypeMaximum : NorrorelScriptBlobValue<NutrientConstraintsForSameType, NutrientConstraintForSameTypeCollection, NutrientConstraintForSameType>
    {
        #region Construction

        public NutrientConstraintForSameTypeMaximum(NutrientConstraintsForSameType parent) : base(parent, "Maximum") { }

        #endregion
    }
    /// <summary>
    /// Uses the name "MinimumGuaranteed", which exists only in this collection and not in
    /// NutrientConstraints.
    /// </summary>
    public sealed class NutrientConstraintForSameTypeMinimumGuaranteed : NorrorelScriptBlobValue<NutrientConstraintsForSameType, NutrientConstraintForSameTypeCollection, NutrientConstraintForSameType>
    {
        #region Construction

        public NutrientConstraintForSameTypeMinimumGuaranteed(NutrientConstraintsForSameType parent) : base(parent, "MinimumGuaranteed") { }

        #endregion
    }
    /// <summary>
    /// Uses the name "MaximumGuaranteed", the counterpart of MinimumGuaranteed.
    /// </summary>
    public sealed class NutrientConstraintForSameTypeMaximumGuaranteed : NorrorelScriptBlobValue<NutrientConstraintsForSameType, NutrientConstraintForSameTypeCollection, NutrientConstraintForSameType>
    {
        #region Construction

        public NutrientConstraintForSameTypeMaximumGuaranteed(NutrientConstraintsForSameType parent) : base(parent, "MaximumGuaranteed") { }

        #endregion
    }
    public sealed class NutrientConstraintForSameTypeLowerLimit : NorrorelScriptBlobValue<NutrientConstraintsForSameType, NutrientConstraintForSameTypeCollection, NutrientConstraintForSameType>
    {
        #region Construction

        public NutrientConstraintForSameTypeLowerLimit(NutrientConstraintsForSameType parent) : base(parent, "LowerLimit") { }

        #endregion
    }
    public sealed class NutrientConstraintForSameTypeUpperLimit : NorrorelScriptBlobValue<NutrientConstraintsForSameType, NutrientConstraintForSameTypeCollection, NutrientConstraintForSameType>
    {
        #region Construction

        public NutrientConstraintForSameTypeUpperLimit(NutrientConstraintsForSameType parent) : base(parent, "UpperLimit") { }

        #endregion
    }
    public sealed class NutrientConstraintForSameTypeTarget : NorrorelScriptBlobValue<NutrientConstraintsForSameType, NutrientConstraintForSameTypeCollection, NutrientConstraintForSameType>
    {
        #region Construction

        public NutrientConstraintForSameTypeTarget(NutrientConstraintsForSameType parent) : base(parent, "Target") { }

        #endregion
    }
    #endregion
}
