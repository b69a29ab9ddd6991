// Backing fields the pieces of ReportFormulaAnalysisValue read and write and that no piece declared.
using Bestmix.Domain.Blobs;
using Bestmix.Domain.Dtos.Equations;
using Bestmix.Domain.Dtos.Formulas;
using Bestmix.Domain.Enums;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Newtonsoft.Json;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Reporting;
using Norrorel.Framework.Security;
using Norrorel.Framework;
using System.Linq.Expressions;
using System;

namespace Bestmix.Domain.Dtos.Report;

public partial class ReportFormulaAnalysisValue
{
    /// <summary>
    /// Has no initializer and no nullable mark, yet as a field it still starts as null, so any code
    /// reading it before assignment gets null rather than an empty string.
    /// </summary>
    private string _analysisBaseName;
    /// <summary>
    /// Supply-value display fields, one each for the absolute, dry-matter, product,
    /// reference-nutrient and volume bases.
    /// </summary>
    private AnalysisDisplayValue _displaySupplyValueAbsolute;
    private AnalysisDisplayValue _displaySupplyValueOnDryMatter;
    private AnalysisDisplayValue _displaySupplyValueOnProduct;
    private AnalysisDisplayValue _displaySupplyValueOnReferenceNutrient;
    private AnalysisDisplayValue _displaySupplyValueOnVolume;
    /// <summary>
    /// Value display fields for the reference-nutrient and volume bases; the absolute, dry-matter
    /// and product ones appear below under names without a leading underscore.
    /// </summary>
    private AnalysisDisplayValue _displayValueOnReferenceNutrient;
    private AnalysisDisplayValue _displayValueOnVolume;
    /// <summary>
    /// Reference display fields; the supply-value ones for dry matter, reference nutrient and
    /// volume sit further down without the underscore.
    /// </summary>
    private AnalysisDisplayValue _referenceDisplayOnDryMatter;
    private AnalysisDisplayValue _referenceDisplayOnProduct;
    private AnalysisDisplayValue _referenceDisplayOnReferenceNutrient;
    private AnalysisDisplayValue _referenceDisplayOnVolume;
    private AnalysisDisplayValue _referenceDisplaySupplyValueAbsolute;
    private AnalysisDisplayValue _referenceDisplaySupplyValueOnProduct;
    private AnalysisDisplayValue _referenceDisplayValueAbsolute;
    private AnalysisDisplayValue displayValueAbsolute;
    private AnalysisDisplayValue displayValueIngoingOnProduct;
    private AnalysisDisplayValue displayValueOnDryMatter;
    private AnalysisDisplayValue displayValueOnProduct;
    /// <summary>
    /// Nullable remark text, one field per basis; null is an expected state here.
    /// </summary>
    private string? _remarkAbsolute;
    private string? _remarkOnDM;
    private string? _remarkOnProduct;
    private string? _remarkOnRefNutrient;
    private string? _remarkOnVolume;
    /// <summary>
    /// A nullable rate, so an unset rate reads as null instead of 0.
    /// </summary>
    private double? inclusionRate;
    private NutrientConstraint nutrientConstraintAbsolute;
    /// <summary>
    /// Previous-solution display fields in two sets of five bases each, one for values and one for
    /// supply values.
    /// </summary>
    private AnalysisDisplayValue previousSolutionDisplayAbsoluteValue;
    private AnalysisDisplayValue previousSolutionDisplaySupplyValueAbsolute;
    private AnalysisDisplayValue previousSolutionDisplaySupplyValueOnDryMatter;
    private AnalysisDisplayValue previousSolutionDisplaySupplyValueOnProduct;
    private AnalysisDisplayValue previousSolutionDisplaySupplyValueOnReferenceNutrient;
    private AnalysisDisplayValue previousSolutionDisplaySupplyValueOnVolume;
    private AnalysisDisplayValue previousSolutionDisplayValueOnDryMatter;
    private AnalysisDisplayValue previousSolutionDisplayValueOnProduct;
    private AnalysisDisplayValue previousSolutionDisplayValueOnReferenceNutrient;
    private AnalysisDisplayValue previousSolutionDisplayValueOnVolume;
    private AnalysisDisplayValue referenceDisplaySupplyValueOnDryMatter;
    private AnalysisDisplayValue referenceDisplaySupplyValueOnReferenceNutrient;
    private AnalysisDisplayValue referenceDisplaySupplyValueOnVolume;
    /// <summary>
    /// Null until assigned, keeping an unset unit system apart from an id of 0.
    /// </summary>
    private int? unitSystemId;
}
