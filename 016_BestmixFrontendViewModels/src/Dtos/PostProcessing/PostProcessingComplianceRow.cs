/*
 * Builds one row of a post-processing compliance result: a product paired with a compliance level,
 * description and check text. The product columns are read live from the wrapped product, and the
 * icon is chosen from the level.
 */
using System;
using System.Linq.Expressions;
using System.Security.Claims;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.DomainObjectInterfaces;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.ListObjects.Formulas;
using Newtonsoft.Json;

namespace Bestmix.Frontend.ViewModels.Dtos.PostProcessing;

public class PostProcessingComplianceRow : IHasCustomRowColor
{
    private readonly ListProduct _product;

    public string ComplianceLevel { get; }

    public string ComplianceDescription { get; }

    public string ComplianceCheck { get; }

    /// <summary>
    /// The level is compared by name. Only a level equal to the Error level's Name shows Cancel;
    /// any other string, null included, shows the validity-check image.
    /// </summary>
    public NorrorelImage? Image => ComplianceLevel == BestmixComplianceLevel.Error.Name ? NorrorelImage.Cancel : BestmixImage.ValidityChecks;

    public string Code => _product.Code;

    public string? ProductDescription => _product.DescriptionOrNoDescription;

    public string? ProductExtendedDescription => _product.ExtendedDescriptionText;

    /// <summary>
    /// Null when the product has no site.
    /// </summary>
    public string? Site => _product.Site?.Code;

    /// <summary>
    /// A customer id of -1 is shown as an empty cell instead of its code.
    /// </summary>
    public string? Customer => _product.Customer.Id == -1 ? null : _product.Customer.Code;

    public int Version => _product.Version;

    public NorrorelColor RowColor { get; set; }
    public NorrorelColor AlternateRowColor { get; set; }

    public PostProcessingComplianceRow(ListProduct product,
                                       string complianceLevel,
                                       string complianceDescription,
                                       string complianceCheck,
                                       NorrorelColor rowColor)
    {
        _product                = product;
        ComplianceLevel         = complianceLevel;
        ComplianceDescription   = complianceDescription;
        ComplianceCheck         = complianceCheck;
        RowColor                = rowColor;
        // Both colours are set to the same value, so alternating row banding does not change how
        // this row looks.
        AlternateRowColor       = rowColor;
    }
}
