/*
 * Builds the root node of a folder tree for one domain type. It has fixed ids, the folder image
 * and no code. Its display token and automation id are derived on each access from the stored
 * domain type name.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.DomainObjects.Common;
using Norrorel.Framework.Helpers;

namespace Norrorel.Framework.Frontend.ViewModels.CommonControls
{
  public class RootFolder : IFolder
  {
    internal RootFolder(NorrorelDomainType domainType)
    {
      // Every root folder gets these same fixed ids. The constructor is internal, so only code in
      // this assembly can create one.
      Id = -1;
      HierarchicalId = -1;
      ParentId = 0;
      Image = NorrorelImage.Folder;
      DomainTypeName = domainType.Name;
    }
    public int Id { get; set; }
    public string Code { get; }
    public int HierarchicalId { get; }
    public int? ParentId { get; set; }
    public int SiblingPosition { get; set; }
    public string DomainTypeName { get; set; }
    /// <summary>
    /// Looked up by name on every access rather than stored, so DisplayToken and AutomationId
    /// follow DomainTypeName if it is reassigned.
    /// </summary>
    public NorrorelDomainType DomainType => NorrorelDomainType.GetByName(DomainTypeName);
    public NorrorelTranslateToken DisplayToken => DomainType.AllEntitiesToken;
    public NorrorelImage Image { get; }
    public string AutomationId => AutomationIdHelper.GetAutomationIdForFolderRow(DisplayToken.TokenDefaultValue, DomainType);
  }
}
