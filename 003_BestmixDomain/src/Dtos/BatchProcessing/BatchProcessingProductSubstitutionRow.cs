/*
 * Represents one row of a product substitution result: a product master, an optional product and
 * the outcome of the substitution. Code and the description texts come from the product when its
 * lookup gives an object, and otherwise from the product master. Site, customer and status always
 * come from the product master. Result drives the label, image and row colors, so its setter
 * raises notices for all of them.
 */
namespace Bestmix.Domain.Dtos.BatchProcessing;

using System;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.DomainObjectInterfaces;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.ListObjects.Formulas;
using Bestmix.Domain.TranslateTokens;

public class BatchProcessingProductSubstitutionRow : BatchProcessingRowBase, IHasCustomRowColor
{
    #region Constructors

    public BatchProcessingProductSubstitutionRow()
    {
        // The lookups run on first access, using the id current at that time. After that the
        // result is kept, so a later change to ProductId or ProductMasterId does not change Code,
        // Site and the other derived values.
        _lazyProduct = new Lazy<ListProduct>(() => { return GetListObject<ListProduct>(ProductId); });
        _lazyProductMaster = new Lazy<ListProductMaster>(() => { return GetListObject<ListProductMaster>(ProductMasterId); });
    }

    #endregion

    #region Public properties

    private Lazy<ListProduct> _lazyProduct;
    private Lazy<ListProductMaster> _lazyProductMaster;

    private int _productMasterId;
    public int ProductMasterId
    {
        get => _productMasterId;
        set
        {
            if (_productMasterId == value) return;
            _productMasterId = value;

            // Id is built from ProductMasterId, so it is notified as well.
            this.NotifyOfPropertyChange("Id");
            this.NotifyOfPropertyChange("ProductMasterId");
        }
    }

    private int? _productId;
    public int? ProductId
    {
        get => _productId;
        set
        {
            if (_productId.Equals(value)) return;
            _productId = value;

            this.NotifyOfPropertyChange("ProductId");
        }
    }

    /// <summary>
    /// Only Substitution counts as success. The other three values choose failure labels, the
    /// cancel image and red rows.
    /// </summary>
    public enum SubstitutionResult
    {
        BlockedProduct,
        NoActiveProduct,
        NoPricelist,
        Substitution
    }

    private SubstitutionResult _result;
    public SubstitutionResult Result
    {
        get => _result;
        set
        {
            if (_result == value) return;
            _result = value;

            // These dependents are computed from Result and have no setters that notify, so this
            // setter raises their notices.
            this.NotifyOfPropertyChange("ResultUiLabel");
            this.NotifyOfPropertyChange("Image");
            this.NotifyOfPropertyChange(nameof(RowColor));
            this.NotifyOfPropertyChange(nameof(AlternateRowColor));
            this.NotifyOfPropertyChange("Result");
        }
    }

    private int? _version;
    public int? Version
    {
        get => _version;
        set
        {
            if (_version.Equals(value)) return;
            _version = value;
            this.NotifyOfPropertyChange("Version");
        }
    }

    private int? _linkedRecipeId;
    public int? LinkedRecipeId
    {
        get => _linkedRecipeId;
        set
        {
            if (_linkedRecipeId.Equals(value)) return;
            _linkedRecipeId = value;
            this.NotifyOfPropertyChange("LinkedRecipeId");
        }
    }

    private bool _hasSufficientRightsOnLinkedRecipe;
    public bool HasSufficientRightsOnLinkedRecipe
    {
        get => _hasSufficientRightsOnLinkedRecipe;
        set
        {
            if (_hasSufficientRightsOnLinkedRecipe == value) return;
            _hasSufficientRightsOnLinkedRecipe = value;
            this.NotifyOfPropertyChange("HasSufficientRightsOnLinkedRecipe");
        }
    }

    /// <summary>
    /// Example: when ProductId finds no product, Code falls back to the product master's Code.
    /// </summary>
    [Newtonsoft.Json.JsonIgnore] public string Code => _lazyProduct.Value?.Code ?? _lazyProductMaster.Value.Code;
    [Newtonsoft.Json.JsonIgnore] public string Description => _lazyProduct.Value?.DescriptionText ?? _lazyProductMaster.Value.DescriptionText;
    [Newtonsoft.Json.JsonIgnore] public string ExtendedDescription => _lazyProduct.Value?.ExtendedDescriptionText ?? _lazyProductMaster.Value.ExtendedDescriptionText;
    [Newtonsoft.Json.JsonIgnore] public ListSite Site => _lazyProductMaster.Value.Site;
    [Newtonsoft.Json.JsonIgnore] public ListCustomer Customer => _lazyProductMaster.Value.Customer;
    /// <summary>
    /// Unlike Site and Customer, Status uses ?., so a missing product master gives null here rather
    /// than an exception.
    /// </summary>
    [Newtonsoft.Json.JsonIgnore] public ListStatus Status => _lazyProductMaster.Value?.Status;
    /// <summary>
    /// Example: ProductMasterId 42 gives Id "42".
    /// </summary>
    [Newtonsoft.Json.JsonIgnore] public override string Id => $"{ProductMasterId}";
    /// <summary>
    /// Maps each result to its display token. Any value outside the four named results throws
    /// ArgumentOutOfRangeException.
    /// </summary>
    [Newtonsoft.Json.JsonIgnore] public NorrorelTranslateToken ResultUiLabel => Result switch
    {
        SubstitutionResult.BlockedProduct => BestmixToken.UILabel_BlockedProduct,
        SubstitutionResult.NoActiveProduct => BestmixToken.UILabel_NoActiveProduct,
        SubstitutionResult.NoPricelist => BestmixToken.UILabel_NoPricelist,
        SubstitutionResult.Substitution => BestmixToken.UILabel_Substitution,
        _ => throw new ArgumentOutOfRangeException()
    };
    [Newtonsoft.Json.JsonIgnore] public NorrorelImage Image => Result == SubstitutionResult.Substitution ? NorrorelImage.Ok : NorrorelImage.Cancel;

    [Newtonsoft.Json.JsonIgnore] 
    public NorrorelColor RowColor
    {
        // Dark red for every result except Substitution, and null (no custom color) for that one.
        get => Result != SubstitutionResult.Substitution ? BestmixColor.GridCellColorDarkRed : null;
        set
        {
            // The setter stores nothing, because the color always follows Result. An assignment
            // that differs from the computed color only raises a notice.
            if (Equals(RowColor, value)) return;
            this.NotifyOfPropertyChange(nameof(RowColor));
        }
    }

    [Newtonsoft.Json.JsonIgnore] 
    public NorrorelColor AlternateRowColor
    {
        // Same rule as RowColor, with the light red shade used for alternate rows.
        get => Result != SubstitutionResult.Substitution ? BestmixColor.GridCellColorLightRed : null;
        set
        {
            if (Equals(AlternateRowColor, value)) return;
            this.NotifyOfPropertyChange(nameof(AlternateRowColor));
        }
    }
    #endregion
}
