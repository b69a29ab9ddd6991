/*
 * Folder default-template entry for recipe project templates; both constructors hand their ids
 * unchanged to the base class.
 */
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.ListObjects.Formulas;
using Newtonsoft.Json;

namespace Bestmix.Frontend.ViewModels.Dtos.SyncSettings;

public class RecipeProjectFolderDefaultTemplateValueWrapper : FolderDefaultTemplateValueWrapper<ListRecipeProjectTemplate>
{
    public RecipeProjectFolderDefaultTemplateValueWrapper()
    {
    }

    public RecipeProjectFolderDefaultTemplateValueWrapper(int? parentId, int siblingPosition, int folderId, int? templateId) : base(parentId, siblingPosition, folderId, templateId)
    {
    }
    
    /// <summary>
    /// Excluded from Json.NET serialization and resolved from TemplateId each time it is read. A
    /// null TemplateId gives null without calling GetListObject.
    /// </summary>
    [JsonIgnore]
    public override ListRecipeProjectTemplate? Template
    {
        get
        {
            if (TemplateId == null)
            {
                return null;
            }
            
            return GetListObject<ListRecipeProjectTemplate>(TemplateId);
        }
    }
}
