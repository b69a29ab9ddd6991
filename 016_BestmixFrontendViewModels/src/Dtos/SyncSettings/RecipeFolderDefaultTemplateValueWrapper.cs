/*
 * Folder default-template entry for recipe templates; both constructors forward their values
 * unchanged to the base class.
 */
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.ListObjects.Formulas;
using Newtonsoft.Json;

namespace Bestmix.Frontend.ViewModels.Dtos.SyncSettings;

public class RecipeFolderDefaultTemplateValueWrapper : FolderDefaultTemplateValueWrapper<ListRecipeTemplate>
{
    public RecipeFolderDefaultTemplateValueWrapper()
    {
    }

    public RecipeFolderDefaultTemplateValueWrapper(int? parentId, int siblingPosition, int folderId, int? templateId) : base(parentId, siblingPosition, folderId, templateId)
    {
    }
    
    /// <summary>
    /// Left out of Json.NET serialization and looked up from TemplateId on every read. With no
    /// TemplateId it returns null and skips the lookup.
    /// </summary>
    [JsonIgnore]
    public override ListRecipeTemplate? Template
    {
        get
        {
            if (TemplateId == null)
            {
                return null;
            }
            
            return GetListObject<ListRecipeTemplate>(TemplateId);
        }
    }
}
