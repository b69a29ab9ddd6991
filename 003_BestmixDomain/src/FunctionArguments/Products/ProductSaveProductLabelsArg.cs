using Norrorel.Framework.Core;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.Dtos;
using Bestmix.Domain.Dtos.ProductCommunications;
using Bestmix.Domain.FunctionArguments.ImportExport;

namespace Bestmix.Domain.FunctionArguments.Products;

/// <summary>
/// Carries a product with its recipe and product master into label saving, and brings back the logs
/// and the sent ids.
/// </summary>
public class ProductSaveProductLabelsArg : CustomFunctionArgument
{
    public ProductSaveProductLabelsArg(Product product, Recipe recipe, ProductMaster productMaster, List<Label> createdLabels,
        string windowsUser, bool canSendProducts)
    {
        Product = product;
        Recipe = recipe;
        ProductMaster = productMaster;
        CreatedLabels = createdLabels;
        WindowsUser = windowsUser;
        CanSendProducts = canSendProducts;
    }

    public Product Product { get; set; }
    
    public Recipe Recipe { get; set; }
    
    public ProductMaster ProductMaster { get; set; }
    
    /// <summary>
    /// The constructor replaces this empty default with createdLabels, so a null argument stays
    /// null.
    /// </summary>
    public List<Label> CreatedLabels { get; set; } = new();
    
    public string WindowsUser { get; set; }
    
    public bool CanSendProducts { get; set; }
    
    /// <summary>
    /// the data of sent label communications
    /// </summary>
    public List<ImportExportLog> Logs { get; set; } = new();

    /// <summary>
    /// These three have no initializer and stay null unless they are assigned.
    /// </summary>
    public string MergedSendProductDispatchDataList { get; set; }
    public List<SendLabelDispatchData> SendLabelDispatchDataList { get; set; }
    public List<EntityCreationLoggingKeyData> PendingApprovalLogData { get; set; }
    
    /// <summary>
    /// product communications that successfully had its calculated labels translated <see cref="ProductCommunication"/> <br/>
    /// requires previous call and success of LabelGraphicBuildingService.ProductCommunicationTranslationWithLabels <br/>
    /// otherwise, all IDs are 0 and will <br/>
    /// Since sending back the entire Graphic file is expensive in performance, we mark the successfully sent ProductCommunications with their Ids
    /// </summary>
    public HashSet<int> SuccessFullySentProductCommunicationIds { get; set; } = new();
    
    /// <summary>
    /// Denormalization: Product where this._communicationProcessions != null, indicating that the sent product possibly triggers a Graphic file translation
    /// Has been introduced for performance reasons to mark products in cache so we don't need to reach for _comm. procs to calculate this value on each cache call (slooow)
    /// </summary>
    public HashSet<int> SuccessFullySentProductIds { get; set; } = new();
}
