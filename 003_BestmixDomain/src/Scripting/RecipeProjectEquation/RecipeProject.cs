/*
 * Extends the generic formula project for recipe projects. It adds a read-write template id and a
 * lazily wrapped recipes list taken from the domain RecipeProject's ScriptRecipes. Registration
 * adds this runtime type and, only when that add returns true, the base registration followed by
 * the recipes list and its dependent types.
 */
using Norrorel.Framework.Scripting.Helpers;
using Bestmix.Domain.Scripting.Base.Objects;
using System.ComponentModel;
using Norrorel.Framework.Scripting.Compiling;

namespace Bestmix.Domain.Scripting.RecipeProjectEquation;

[NorrorelScriptClass(Extends = typeof(FormulaProject), ExtendsInitialization = true)]
[CompileWithDynamicStubs]
public sealed class RecipeProject : FormulaProject
{
    private Recipes? _scriptRecipes;

    /// <summary>
    /// This casts SourceObject to the domain RecipeProject, and a source of another type throws
    /// InvalidCastException.
    /// </summary>
    private DomainObjects.Formulas.RecipeProject Source => (DomainObjects.Formulas.RecipeProject)SourceObject!;

    [EditorBrowsableAttribute(EditorBrowsableState.Never)]
    public override void RegisterScriptObject(NorrorelScriptRuntime runtime)
    {
        if (runtime.AddScriptObjectType(GetType(), null))
        {
            base.RegisterScriptObject(runtime);
            // The recipes list is registered after the base registration, inside the same gate.
            Recipes.RegisterScriptObjectClass(runtime);
        }
    }

    #region Properties

    [NorrorelScriptProperty(Norrorel.Framework.Dtos.NorrorelValueType.Int32)]
    public int Template
    {
        [NorrorelScriptPropertyGetter]
        get => GetProperty(Source.ProjectTemplateId);

        [NorrorelScriptPropertySetter]
        set => SetProperty(x => Source.ProjectTemplateId = x, value, Source.ProjectTemplateId);
    }

    [NorrorelScriptProperty(Norrorel.Framework.Dtos.NorrorelValueType.ObjectCollection)]
    public Recipes Recipes
    {
        [NorrorelScriptPropertyGetter]
        get => LazyGetProperty(ref _scriptRecipes, Source.ScriptRecipes);
    }

    #endregion
}
