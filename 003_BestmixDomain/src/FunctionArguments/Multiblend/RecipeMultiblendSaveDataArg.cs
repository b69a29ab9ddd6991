/*
 * Settings for saving a multiblend job's data: the job id, flags for saving results, local
 * constraints and swing per animal type, an optional analysis site and the lock mode. Most
 * properties are fixed after construction, but ReasonForChange and EntityLockMode keep setters.
 */
using System;

using Norrorel.Framework.Core;

using Bestmix.Domain.Enums;
using Bestmix.Domain.FunctionArguments.ForecastLists;

namespace Bestmix.Domain.FunctionArguments.Multiblend;

public class RecipeMultiblendSaveDataArg : CustomFunctionArgument
{
    public RecipeMultiblendSaveDataArg(Guid jobId,
        bool saveResults,
        bool saveLocalConstraints,
        string reasonForChange,
        bool swingPerAnimalType,
        int? analysisSiteId,
        MultiblendLockMode entityLockMode)
    {
        JobId = jobId;
        SaveResults = saveResults;
        SaveLocalConstraints = saveLocalConstraints;
        ReasonForChange = reasonForChange;
        SwingPerAnimalType = swingPerAnimalType;
        AnalysisSiteId = analysisSiteId;
        EntityLockMode = entityLockMode;
    }

    public Guid JobId { get; }
    public bool SaveResults { get; }
    public bool SaveLocalConstraints { get; }
    public string ReasonForChange { get; set; }
    public bool SwingPerAnimalType { get; }
    /// <summary>
    /// Null means no analysis site was supplied; readers must handle that case before using the id.
    /// </summary>
    public int? AnalysisSiteId { get; }
    public MultiblendLockMode EntityLockMode { get; set; }
}
