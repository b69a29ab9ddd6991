/*
 * Exposes an analysis value collection to scripts as a blob collection, with one accessor class
 * for each kind of value, each bound to a named member of AnalysisValue. The script converter is
 * fetched from the runtime on first use and cached. PopulateIntellisense offers every accessor
 * type as an indexer key in the script editor. Supply accessors prefer the supply-equation display
 * value, and the absolute one also writes it back and raises the nutrient's change callback.
 */
using Norrorel.Framework.Core;
using Norrorel.Framework.Scripting.Wrappers;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.Equations.Converters;
// ReSharper disable ConvertClosureToMethodGroup

namespace Bestmix.Domain.Scripting.Base.Blobs
{
    public abstract class AnalysisValues : NorrorelScriptBlobCollection<AnalysisValueCollection>
    {
        private IAnalysisValueScriptConverter? _scriptConverter;

        protected AnalysisValues() : base(false)
        {
        }

        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        public override IAnalysisValueScriptConverter Converter => NorrorelLazy.Use(ref _scriptConverter, () => (IAnalysisValueScriptConverter) Runtime.GetConverter(typeof(IAnalysisValueScriptConverter)));

        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        public static void PopulateIntellisense(Norrorel.Framework.Scripting.Helpers.NorrorelScriptRuntime runtime, Norrorel.Framework.Scripting.Interfaces.INorrorelScriptEditor editor)
        {
            // Property names scripts may use on an AnalysisValueCollection entry, paired below
            // with each accessor type.
            var properties = runtime.GetIntellisenseValuesForBlobCollectionType(typeof(AnalysisValueCollection));
            // Each entry is an accessor class defined below; a new accessor must be added here to
            // show up in editor completion.
            var keyTypes = new[]
            {
                typeof(AnalysisValueOnBase),
                typeof(AnalysisValueOnDryMatter),
                typeof(AnalysisValueOnRefNutrient),
                typeof(AnalysisValueOnProduct),
                typeof(AnalysisValueAbsolute),
                typeof(AnalysisValueInConcentrate),
                typeof(AnalysisValueSupplyOnDryMatter),
                typeof(AnalysisValueSupplyOnRefNutrient),
                typeof(AnalysisValueSupplyOnProduct),
                typeof(AnalysisValueSupplyAbsolute)
            };

            editor.AddIndexerIntellisense(keyTypes, properties);
        }
    }

    public sealed class AnalysisValueOnBase : NorrorelScriptBlobValue<AnalysisValues, AnalysisValueCollection, AnalysisValue>
    {
        /// <summary>
        /// The string names the AnalysisValue member the base accessor works on; here it is the
        /// persisted base value.
        /// </summary>
        public AnalysisValueOnBase(AnalysisValues parent) : base(parent, "PersistedValue")
        {
        }
    }

    public sealed class AnalysisValueOnDryMatter : NorrorelScriptBlobValue<AnalysisValues, AnalysisValueCollection, AnalysisValue>
    {
        public AnalysisValueOnDryMatter(AnalysisValues parent) : base(parent, "ValueOnDryMatter")
        {
        }
    }

    public sealed class AnalysisValueOnRefNutrient : NorrorelScriptBlobValue<AnalysisValues, AnalysisValueCollection, AnalysisValue>
    {
        public AnalysisValueOnRefNutrient(AnalysisValues parent) : base(parent, "ValueOnReferenceNutrient")
        {
        }
    }

    public sealed class AnalysisValueOnProduct : NorrorelScriptBlobValue<AnalysisValues, AnalysisValueCollection, AnalysisValue>
    {
        public AnalysisValueOnProduct(AnalysisValues parent) : base(parent, "ValueOnProduct")
        {
        }
    }

    public sealed class AnalysisValueAbsolute : NorrorelScriptBlobValue<AnalysisValues, AnalysisValueCollection, AnalysisValue>
    {
        public AnalysisValueAbsolute(AnalysisValues parent) : base(parent, "ValueAbsolute")
        {
        }
    }

    public sealed class AnalysisValueInConcentrate : NorrorelScriptBlobValue<AnalysisValues, AnalysisValueCollection, AnalysisValue>
    {
        public AnalysisValueInConcentrate(AnalysisValues parent) : base(parent, "ValueInConcentrate")
        {
        }
    }

    public sealed class AnalysisValueSupplyOnDryMatter : NorrorelScriptBlobValue<AnalysisValues, AnalysisValueCollection, AnalysisValue>
    {
        /// <summary>
        /// Shares ValueOnDryMatter with AnalysisValueOnDryMatter but overrides reading, so the name
        /// matters only for what is not overridden, such as writing.
        /// </summary>
        public AnalysisValueSupplyOnDryMatter(AnalysisValues parent) : base(parent, "ValueOnDryMatter")
        {
        }

        protected override object? Get(AnalysisValue analysisValue)
        {
            // Prefers the supply-equation display value and uses DisplayValueOnDryMatter when that
            // is null; for example, supply null and dry matter 12.5 returns 12.5. .Value throws if
            // both are null.
            return analysisValue.DisplayValueOnDryMatterSupplyEquation ?? analysisValue.DisplayValueOnDryMatter!.Value;
        }
    }

    public sealed class AnalysisValueSupplyOnRefNutrient : NorrorelScriptBlobValue<AnalysisValues, AnalysisValueCollection, AnalysisValue>
    {
        public AnalysisValueSupplyOnRefNutrient(AnalysisValues parent) : base(parent, "ValueOnReferenceNutrient")
        {
        }

        protected override object? Get(AnalysisValue analysisValue)
        {
            return analysisValue.DisplayValueOnReferenceNutrientSupplyEquation ?? analysisValue.DisplayValueOnReferenceNutrient!.Value;
        }
    }

    public sealed class AnalysisValueSupplyOnProduct : NorrorelScriptBlobValue<AnalysisValues, AnalysisValueCollection, AnalysisValue>
    {
        public AnalysisValueSupplyOnProduct(AnalysisValues parent) : base(parent, "ValueOnProduct")
        {
        }

        protected override object? Get(AnalysisValue analysisValue)
        {
            return analysisValue.DisplayValueOnProductSupplyEquation ?? analysisValue.DisplayValueOnProduct!.Value;
        }
    }

    public sealed class AnalysisValueSupplyAbsolute : NorrorelScriptBlobValue<AnalysisValues, AnalysisValueCollection, AnalysisValue>
    {
        public AnalysisValueSupplyAbsolute(AnalysisValues parent) : base(parent, "ValueAbsolute")
        {
        }

        protected override object? Get(AnalysisValue analysisValue)
        {
            return analysisValue.DisplayValueAbsoluteSupplyEquation ?? analysisValue.DisplayValueAbsolute!.Value;
        }

        protected override void Set(AnalysisValue analysisValue, object? value)
        {
            // Reads the effective value the same way Get does, so an unchanged value skips both
            // the write and the callback.
            var r = analysisValue.DisplayValueAbsoluteSupplyEquation ?? analysisValue.DisplayValueAbsolute!.Value;
            // Unboxing throws when value holds a type other than double, such as an int; null
            // becomes a null double?.
            var v = (double?)value;

            // r is a plain double, so a null v never equals it and always goes on to write.
            if(r.Equals(v)) return;

            // Writing null clears the supply value, after which Get falls back to
            // DisplayValueAbsolute again.
            analysisValue.DisplayValueAbsoluteSupplyEquation = v;
            // The callback is optional; when set it is told which nutrient changed and that the
            // absolute value type was affected.
            analysisValue.NotifyChange?.Invoke(analysisValue.NutrientId, NorrorelEnums.BestmixFormulaNutrientValueType.Absolute);
        }
    }
}
