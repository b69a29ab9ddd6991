/*
 * Folder default-template entry for ration templates; both constructors pass their values straight
 * to the base class.
 */
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.ListObjects.Formulas;
using Newtonsoft.Json;

namespace Bestmix.Frontend.ViewModels.Dtos.SyncSettings;

public class RationFolderDefaultTemplateValueWrapper : FolderDefaultTemplateValueWrapper<ListRationTemplate>
{
    public RationFolderDefaultTemplateValueWrapper()
    {
    }

    public RationFolderDefaultTemplateValueWrapper(int? parentId, int siblingPosition, int folderId, int? templateId) : base(parentId, siblingPosition, folderId, templateId)
    {
    }
    
    /// <summary>
    /// Kept out of Json.NET serialization and looked up again on each read. With no TemplateId it
    /// returns null without calling GetListObject.
    /// </summary>
    [JsonIgnore]
    public override ListRationTemplate? Template
    {
        get
        {
            if (TemplateId == null)
            {
                return null;
            }
            
            return GetListObject<ListRationTemplate>(TemplateId);
        }
    }
}
