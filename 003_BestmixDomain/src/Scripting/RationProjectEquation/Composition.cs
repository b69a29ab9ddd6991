/*
 * Exposes a formula's composition to scripts as a list of Material wrappers over
 * ScriptFormulaCompositionValue items. Material extends the base material with two read-only
 * values: the concentrate amount and the own-material flag. Registering the list also registers
 * the base material type.
 */
using Norrorel.Framework.Scripting.Helpers;
using Norrorel.Framework.Scripting.Wrappers;
using Bestmix.Domain.Dtos.Formulas;
using System.ComponentModel;
using Norrorel.Framework.Scripting.Compiling;

namespace Bestmix.Domain.Scripting.RationProjectEquation;

[CompileWithDynamicStubs]
public sealed class Composition : NorrorelScriptList<Material, ScriptFormulaCompositionValue>
{
    [EditorBrowsable(EditorBrowsableState.Never)]
    public static new void RegisterScriptObjectClass(NorrorelScriptRuntime runtime)
    {
        // The base material is registered only when AddScriptObjectType returns true for
        // Composition.
        if (runtime.AddScriptObjectType(typeof(Composition), null))
        {
            Base.Dtos.Material.RegisterScriptObjectClass(runtime);
        }
    }
}

#region Class Material

[CompileWithDynamicStubs]
public sealed class Material : Base.Dtos.Material
{
    #region Properties

    public double? AmountConcentrate
    {
        // Neither this property nor OwnMaterial has a setter, so scripts can read these values but
        // cannot assign them.
        get => GetProperty(Source.AmountConcentrate);
    }

    public bool OwnMaterial
    {
        get => GetProperty(Source.IsOwnMaterial);
    }

    #endregion
}

#endregion
