/*
 * Presents a multiblend formula to scripts as a read-only recipe. Every property is a getter over
 * FormulaData, and most read through Model.ListFormula. Parameters and analysis values are wrapped
 * lazily into cached fields. ResetSourceObject clears those caches and then binds another formula.
 * Registration adds the parameter values, the analysis values and two enums directly, with no
 * AddScriptObjectType check for this type.
 */
using Norrorel.Framework.Scripting.Helpers;
using Norrorel.Framework.Scripting.Wrappers;
using Bestmix.Domain.Dtos.Multiblend;
using Bestmix.Domain.Scripting.Common.Blobs;
using Bestmix.Domain.Scripting.Common.Enums;
using System.ComponentModel;
using Norrorel.Framework.Scripting.Compiling;
using Norrorel.Framework.Dtos;

namespace Bestmix.Domain.Scripting.RecipeInMultiblend;

[CompileWithDynamicStubs]
public sealed class Recipe : NorrorelScriptObject
{
    /// <summary>
    /// Both cached wrappers are set to null in ResetState, so after a rebind they are rebuilt from
    /// the new FormulaData.
    /// </summary>
    private ReadOnlyParameterValues? _scriptParameters;
    private AnalysisValues? _scriptAnalysisValue;

    [EditorBrowsable(EditorBrowsableState.Never)]
    public override void RegisterScriptObject(NorrorelScriptRuntime runtime)
    {
        // No result is checked here, so every call repeats these four registrations.
        ReadOnlyParameterValues.RegisterScriptObjectClass(runtime);
        AnalysisValues.RegisterScriptObjectClass(runtime);

        runtime.AddScriptEnum(typeof(ModelAnimalGroup));
        runtime.AddScriptEnum(typeof(OptimizationStatus));
    }

    /// <summary>
    /// This casts the untyped SourceObject and assumes ResetSourceObject has already bound a
    /// FormulaData. Any other type makes the cast throw InvalidCastException.
    /// </summary>
    private FormulaData Source => (FormulaData)SourceObject!;

    [EditorBrowsable(EditorBrowsableState.Never)]
    public void ResetSourceObject(FormulaData formula)
    {
        // Caches are cleared before the new source is assigned, so wrappers from the previous
        // formula are not served for the new one.
        ResetState();

        SourceObject = formula;
    }

    private void ResetState()
    {
        _scriptParameters = null;
        _scriptAnalysisValue = null;
    }

    #region Properties

    public ReadOnlyParameterValues Parameters
    {
        // This reads through Source.Model, so both the source and its Model must be set on first
        // access.
        get => LazyGetProperty(ref _scriptParameters, Source.Model.ParameterValues);
    }

    public AnalysisValues Analysis
    {
        get => LazyGetProperty(ref _scriptAnalysisValue, Source.Analysis);
    }

    [NorrorelScriptProperty(NorrorelValueType.String)]
    public string Code
    {
        // Code, Folder, Type, Template, Version and ActiveVersion all come from Model.ListFormula.
        // Site, Customer and AnimalType come from FormulaData itself.
        get => GetProperty(Source.Model.ListFormula.Code);
    }

    [NorrorelScriptProperty(NorrorelValueType.Int32)]
    public int Site
    {
        get => GetProperty(Source.SiteId);
    }

    [NorrorelScriptProperty(NorrorelValueType.Int32)]
    public int Customer
    {
        get => GetProperty(Source.CustomerId);
    }

    [NorrorelScriptProperty(NorrorelValueType.Int32)]
    public int Folder
    {
        get => GetProperty(Source.Model.ListFormula.FolderId);
    }

    [NorrorelScriptProperty(NorrorelValueType.Int32)]
    public int AnimalType
    {
        get => GetProperty(Source.AnimalTypeId);
    }

    [NorrorelScriptProperty(NorrorelValueType.Subtype)]
    [NorrorelScriptEnumProperty(NorrorelValueType.Subtype, typeof(RecipeType))]
    public RecipeType? Type
    {
        // The type is not stored as an enum. GetEnum converts the list formula's DomainSubTypeName
        // string into RecipeType, and the result is nullable.
        get => GetEnum<RecipeType>(Source.Model.ListFormula.DomainSubTypeName);
    }

    [NorrorelScriptProperty(NorrorelValueType.Int32)]
    public int? Template
    {
        // Unlike Folder and Version, the template id is nullable.
        get => GetProperty(Source.Model.ListFormula.TemplateId);
    }

    [NorrorelScriptProperty(NorrorelValueType.Int32)]
    public int Version
    {
        get => GetProperty(Source.Model.ListFormula.Version);
    }

    [NorrorelScriptProperty(NorrorelValueType.Bool)]
    public bool ActiveVersion
    {
        get => GetProperty(Source.Model.ListFormula.ActiveVersion);
    }

    [NorrorelScriptProperty(NorrorelValueType.Int32)]
    public int? ReferenceNutrient
    {
        get => GetProperty(Source.ReferenceNutrientId);
    }

    [NorrorelScriptProperty(NorrorelValueType.Double)]
    public double? ReferenceNutrientValue
    {
        // This reads VisualReferenceNutrientValue from the source, and BatchWeight below reads
        // VisualBatchWeight.
        get => GetProperty(Source.VisualReferenceNutrientValue);
    }

    [NorrorelScriptProperty(NorrorelValueType.Double)]
    public double? BatchWeight
    {
        get => GetProperty(Source.VisualBatchWeight);
    }

    [NorrorelScriptProperty(NorrorelValueType.Double)]
    public double? InclusionRate
    {
        get => GetProperty(Source.InclusionRate);
    }

    #endregion
}
