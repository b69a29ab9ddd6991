/*
 * Row pairing a product with the id of the report configuration chosen for it. The row's domain
 * key is taken from the product, and the configuration object is resolved from the id when it is
 * read, not stored.
 */
using System.Linq.Expressions;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjects.Domainkeys;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.ListObjects.Formulas;
using Newtonsoft.Json;

namespace Bestmix.Frontend.ViewModels.Dtos.PostProcessing;

public class PostProcessingReportConfigurationRow : OverwritableObjectWithListObjects, IHasDomainKey
{
    private Product? _product;
    private int? _reportConfigurationId;

    public Product? Product
    {
        get => _product;

        set
        {
            if(Equals(_product, value))
            {
                return;
            }

            _product = value;
            // DomainKey is derived from Product, so its binding must refresh as well.
            NotifyOfPropertyChange(nameof(DomainKey));
            NotifyOfPropertyChange();
        }
    }

    public int? ReportConfigurationId
    {
        get => _reportConfigurationId;

        set
        {
            if(_reportConfigurationId == value)
            {
                return;
            }

            _reportConfigurationId = value;
            // ReportConfiguration is computed from this id.
            NotifyOfPropertyChange(nameof(ReportConfiguration));
            NotifyOfPropertyChange();
        }
    }

    [JsonIgnore]
    public ListConfiguration? ReportConfiguration => GetListObject<ListConfiguration>(ReportConfigurationId);

    /// <summary>
    /// Product must be set before this is read; while Product is null the access throws
    /// NullReferenceException.
    /// </summary>
    public string DomainKey => Product!.DomainKey;
}
