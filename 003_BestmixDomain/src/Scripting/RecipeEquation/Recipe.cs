/*
 * Wraps a recipe domain object for scripts on top of RecipeBase. It adds lazily built analysis and
 * composition wrappers, the template id, and validity dates that only apply when the source is a
 * Product. ResetSourceObject rebinds the wrapper to another formula and clears the cached wrappers
 * first, so the next read rebuilds them from the new source. Registration adds this instance's
 * runtime type and, only when that add returns true, the base registration followed by the
 * analysis values and composition.
 */
using Norrorel.Framework.Scripting.Helpers;
using Bestmix.Domain.DomainObjects.Formulas;
using System;
using System.ComponentModel;
using Norrorel.Framework.Scripting.Compiling;

namespace Bestmix.Domain.Scripting.RecipeEquation;

[NorrorelScriptClass(Extends = typeof(Base.Objects.RecipeBase), ExtendsInitialization = true)]
[CompileWithDynamicStubs]
public sealed class Recipe : Base.Objects.RecipeBase
{
    /// <summary>
    /// Both fields are set to null by ResetState, so the next Analysis or Composition read builds a
    /// new wrapper through LazyGetProperty.
    /// </summary>
    private AnalysisValues? _scriptAnalysisValue;
    private Composition? _scriptComposition;

    /// <summary>
    /// This casts the untyped SourceObject. The null-forgiving operator assumes a source is set,
    /// and a source of another type makes the cast throw InvalidCastException.
    /// </summary>
    private RecipeBase Source => (RecipeBase)SourceObject!;

    [EditorBrowsable(EditorBrowsableState.Never)]
    public override void RegisterScriptObject(NorrorelScriptRuntime runtime)
    {
        // GetType() registers the actual runtime type of this instance.
        if (runtime.AddScriptObjectType(GetType(), null))
        {
            base.RegisterScriptObject(runtime);

            AnalysisValues.RegisterScriptObjectClass(runtime);
            Composition.RegisterScriptObjectClass(runtime);
        }
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    public void ResetSourceObject(RecipeBase formula)
    {
        // State is cleared before the new source is assigned, so no wrapper built from the
        // previous formula is returned afterwards.
        ResetState();

        SourceObject = formula;
    }

    protected override void ResetState()
    {
        _scriptAnalysisValue = null;
        _scriptComposition = null;

        // This class clears its own caches before the base state is cleared.
        base.ResetState();
    }

    #region Properties

    public AnalysisValues Analysis
    {
        get => LazyGetProperty(ref _scriptAnalysisValue, Source.Analysis);
    }

    public Composition Composition
    {
        get => LazyGetProperty(ref _scriptComposition, Source.ScriptComposition);
    }

    public int Template
    {
        get => GetProperty(Source.TemplateId);
    }

    public DateTime? ValidFrom
    {
        // Any source that is not a Product yields null for the validity date.
        get => GetProperty(Source is Product product ? product.ValidFrom : null);

        set
        {
            // If the source is not a Product, the assignment is ignored and no property is set.
            if (Source is Product productSource)
            {
                SetProperty(x => productSource.ValidFrom = x, value, productSource.ValidFrom);
            }
        }
    }

    public DateTime? ValidTill
    {
        get => GetProperty(Source is Product product ? product.ValidTill : null);

        set
        {
            if (Source is Product productSource)
            {
                SetProperty(x => productSource.ValidTill = x, value, productSource.ValidTill);
            }
        }
    }

    #endregion
}
