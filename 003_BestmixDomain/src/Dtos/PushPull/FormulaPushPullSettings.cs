/*
 * Holds options for pushing formula data, with each stored flag or name marked as a database
 * field. Two derived flags group the constraint options and are excluded from diff patching, since
 * they follow from the stored flags.
 */
using Norrorel.Framework.Attributes;
using Norrorel.Framework.DomainObjectInterfaces;
using Newtonsoft.Json;
using Norrorel.Framework.Extensions;
using Bestmix.Domain.ListObjects.Multiblend;
using Newtonsoft.Json.Converters;

namespace Bestmix.Domain.Dtos.PushPull;


public class FormulaPushPullSettings : IMetaModelObject
{
    [DatabaseField]
    public bool PushOnSave { get; set; }

    [DatabaseField]
    public bool CascadePush { get; set; }

    [DatabaseField]
    public string OverwriteTypeName { get; set; }

    [DatabaseField]
    public bool OverwriteLocalValues { get; set; }

    [DatabaseField]
    public bool AddMissingMaterials { get; set; }

    [DatabaseField]
    public bool SetCompositionMinMax { get; set; }

    [DatabaseField]
    public bool SetCompositionLimits { get; set; }

    [DatabaseField]
    public bool SetAnalysisMinMax { get; set; }

    [DatabaseField]
    public bool SetAnalysisLimits { get; set; }

    [DatabaseField]
    public bool SetAnalysisMinMaxGuaranteed { get; set; }

    [DatabaseField]
    public bool SetParameters { get; set; }

    /// <summary>
    /// True when either the composition min/max or the composition limits flag is set.
    /// </summary>
    [IgnoreWhenDiffPatching] public bool SetCompositionConstraints => SetCompositionMinMax || SetCompositionLimits;

    /// <summary>
    /// With only SetAnalysisMinMaxGuaranteed set, this is true while SetCompositionConstraints
    /// stays false.
    /// </summary>
    [IgnoreWhenDiffPatching] public bool SetAnalysisConstraints => SetAnalysisMinMax || SetAnalysisLimits || SetAnalysisMinMaxGuaranteed;

}
