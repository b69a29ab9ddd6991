// Backing fields the pieces of ApplicationSettings read and write and that no piece declared.
using Bestmix.Domain.Blobs.SyncSettings;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.Dtos.CalveTix;
using Bestmix.Domain.Dtos.DairySim;
using Bestmix.Domain.Dtos.UpHPredictionData;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.TranslateTokens;
using Newtonsoft.Json;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DomainObjects.Common;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Utilities;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System;

namespace Bestmix.Domain.Helpers;

public partial class ApplicationSettings
{
    /// <summary>
    /// The three strings below are private and start as null, as C# fields do when no initializer
    /// is given, so a read before any assignment yields null.
    /// </summary>
    private string _displayDairySimAPIKey;
    private string _displayDairySimCompanyKey;
    private string _displayDairySimClientSecret;
    /// <summary>
    /// These two settings objects are also null until some part of the class assigns them, since no
    /// initializer creates them; a reader should check for null first.
    /// </summary>
    private EvaluationOptimizationSettings evaluationOptimizationSettings;
    private GeneralSyncSettings generalSyncSettings;
}
