/*
 * Folder default-template entry for ration project templates; both constructors hand their ids
 * unchanged to the base class.
 */
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.ListObjects.Formulas;
using Newtonsoft.Json;

namespace Bestmix.Frontend.ViewModels.Dtos.SyncSettings;

public class RationProjectFolderDefaultTemplateValueWrapper : FolderDefaultTemplateValueWrapper<ListRationProjectTemplate>
{
    public RationProjectFolderDefaultTemplateValueWrapper()
    {
    }

    public RationProjectFolderDefaultTemplateValueWrapper(int? parentId, int siblingPosition, int folderId, int? templateId) : base(parentId, siblingPosition, folderId, templateId)
    {
    }
    
    /// <summary>
    /// Excluded from Json.NET serialization and resolved from TemplateId on each read. A null
    /// TemplateId gives null without any lookup.
    /// </summary>
    [JsonIgnore]
    public override ListRationProjectTemplate? Template
    {
        get
        {
            if (TemplateId == null)
            {
                return null;
            }
            
            return GetListObject<ListRationProjectTemplate>(TemplateId);
        }
    }
}
