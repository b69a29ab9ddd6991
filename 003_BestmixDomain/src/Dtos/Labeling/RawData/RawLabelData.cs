/*
 * Holds every input for one printed label in a single flat object that is stored as a JSON blob.
 * MapFromLabelData takes a LabelProductAndDeviatingData apart into product, site, animal type,
 * customer, article, value lists, pictograms, library texts and the deviating side. MapToLabelData
 * puts the same pieces back in matching order. Each nested Raw* type handles its own piece. A
 * field added on one side must therefore be added to both mappers and to the matching Raw* type,
 * or it is lost on the round trip.
 */
using Norrorel.Framework.Blobs;
using Norrorel.Framework.BlobInterfaces;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Serialization;

namespace Bestmix.Domain.Dtos.Labeling.RawData;

/// <summary>
/// No custom blob references are tracked, so the two IHasCustomBlobReferences members have nothing
/// to report or remove.
/// </summary>
public class RawLabelData : IBlob, IHasCustomBlobReferences
{
    /// <summary>
    /// Serialized with NorrorelJsonSettings.Default, so property names here are the stored JSON
    /// keys; renaming one leaves existing stored blobs unreadable for that field.
    /// </summary>
    public virtual string ToDbJson()
    {
        return this.ToJson(NorrorelJsonSettings.Default);
    }

    public RawProductData ProductData { get; set; }
    public RawDeviatingData DeviatingData { get; set; }
    public RawSiteData SiteData { get; set; }
    public RawAnimalTypeData AnimalTypeData { get; set; }
    public RawCustomerData CustomerData { get; set; }
    public RawArticleData ArticleData { get; set; }
    public RawCustomerData DeviatingCustomerData { get; set; }
    public RawSiteData DeviatingSiteData { get; set; }
    public RawLabelDefinitionData LabelDefinitionData { get; set; }
    public LayoutComponentDataCache LayoutComponentData { get; set; }
    /// <summary>
    /// The lists start empty, so a freshly built or partly deserialized instance has non-null
    /// lists. MapFromLabelData replaces them all.
    /// </summary>
    public List<LabelParameterValue> ParameterData { get; set; } = new List<LabelParameterValue>();
    public List<LabelAnalysisValue> AnalysisData { get; set; } = new List<LabelAnalysisValue>();
    public List<LabelServingValue> ServingData { get; set; } = new List<LabelServingValue>();
    public List<RawLabelPictogramInfo> LabelPictogramInfo { get; set; } = new List<RawLabelPictogramInfo>();
    public List<RawLabelLibraryInfo> LabelLibraryData { get; set; } = new List<RawLabelLibraryInfo>();
    public LabelTableParameterCollection TableParameterData { get; set; } = new LabelTableParameterCollection();

    /// <summary>
    /// labelProductAndDeviatingData, its ProductData and its DeviatingData are dereferenced
    /// directly and must be non-null. The pictogram and library lists must also be non-null because
    /// their mappers enumerate them. A null site, animal type, customer or article is turned into
    /// an empty raw object by its mapper.
    /// </summary>
    public static RawLabelData MapFromLabelData(LabelProductAndDeviatingData labelProductAndDeviatingData)
    {
        var rawLabelData = new RawLabelData();

        var labelData = labelProductAndDeviatingData.ProductData;

        rawLabelData.ProductData = RawProductData.MapFromLabelData(labelData);
        rawLabelData.SiteData = RawSiteData.MapFromLabelData(labelData.SiteData);
        rawLabelData.AnimalTypeData = RawAnimalTypeData.MapFromLabelData(labelData.AnimalTypeData);
        rawLabelData.CustomerData = RawCustomerData.MapFromLabelData(labelData.CustomerData);
        rawLabelData.ArticleData = RawArticleData.MapFromLabelData(labelData.ArticleData);
        // ToList copies the three value collections into new lists. The layout cache and table
        // parameters below are stored by reference.
        rawLabelData.ParameterData = labelData.ParameterValues.ToList();
        rawLabelData.AnalysisData = labelData.Analysis.ToList();
        rawLabelData.ServingData = labelData.Servings.ToList();
        rawLabelData.LabelPictogramInfo = RawLabelPictogramInfo.MapFromLabelData(labelData.LabelPictogramInfo);
        rawLabelData.LabelLibraryData = RawLabelLibraryInfo.MapFromLabelData(labelData.LabelLibraryData);
        rawLabelData.LayoutComponentData = labelData.LayoutComponentDataCache;
        rawLabelData.TableParameterData = labelData.TableParameterValues;

        var deviatingLabelData = labelProductAndDeviatingData.DeviatingData;

        // The deviating side keeps its own site and customer in DeviatingSiteData and
        // DeviatingCustomerData, apart from the product-side SiteData and CustomerData.
        rawLabelData.DeviatingData = RawDeviatingData.MapFromDeviatingData(deviatingLabelData);
        rawLabelData.DeviatingSiteData = RawSiteData.MapFromLabelData(deviatingLabelData.SiteData);
        rawLabelData.DeviatingCustomerData = RawCustomerData.MapFromLabelData(deviatingLabelData.CustomerData);
        rawLabelData.LabelDefinitionData = RawLabelDefinitionData.MapFromLabelData(deviatingLabelData.LabelDefinitionData);

        return rawLabelData;
    }

    /// <summary>
    /// A null rawData gives a new default LabelProductAndDeviatingData. For non-null input, each
    /// part is rebuilt and attached to the product data or the deviating data before both are
    /// combined.
    /// </summary>
    public static LabelProductAndDeviatingData MapToLabelData(RawLabelData rawData)
    {
        if (rawData == null)
        {
            return new LabelProductAndDeviatingData();
        }

        var productData = RawProductData.MapToLabelData(rawData.ProductData);

        productData.SiteData = RawSiteData.MapToLabelData(rawData.SiteData);
        productData.AnimalTypeData = RawAnimalTypeData.MapToLabelData(rawData.AnimalTypeData);
        productData.CustomerData = RawCustomerData.MapToLabelData(rawData.CustomerData);
        productData.ArticleData = RawArticleData.MapToLabelData(rawData.ArticleData);
        // The stored lists are wrapped in the typed collections that LabelProductData expects.
        productData.ParameterValues = new LabelParameterValueCollection(rawData.ParameterData);
        productData.Analysis = new LabelAnalysisValueCollection(rawData.AnalysisData);
        productData.Servings = new LabelServingValueCollection(rawData.ServingData);
        productData.LabelPictogramInfo = RawLabelPictogramInfo.MapToLabelData(rawData.LabelPictogramInfo);
        productData.LabelLibraryData = RawLabelLibraryInfo.MapToLabelData(rawData.LabelLibraryData);
        productData.LayoutComponentDataCache = rawData.LayoutComponentData;
        productData.TableParameterValues = rawData.TableParameterData;

        // The deviating data is rebuilt first, then its site, customer and label definition are
        // set from their separate stored fields.
        var deviatingData = RawDeviatingData.MapToDeviatingData(rawData.DeviatingData);
        deviatingData.SiteData = RawSiteData.MapToLabelData(rawData.DeviatingSiteData);
        deviatingData.CustomerData = RawCustomerData.MapToLabelData(rawData.DeviatingCustomerData);
        deviatingData.LabelDefinitionData = RawLabelDefinitionData.MapToLabelData(rawData.LabelDefinitionData);

        return new LabelProductAndDeviatingData(productData, deviatingData);
    }

    /// <summary>
    /// Always returns an empty collection, whatever blobFieldName is.
    /// </summary>
    public EntityBlobReferenceCollection GetCustomBlobReferences(string blobFieldName)
    {
        return new EntityBlobReferenceCollection();
    }

    /// <summary>
    /// Changes nothing and always returns 0.
    /// </summary>
    public int RemoveCustomBlobReference(NorrorelDomainType domainType, int id)
    {
        return 0;
    }
}
