/*
 * Holds a node's id, optional parent id and position among its siblings, plus the names of its
 * display token and domain type. The image and the resolved token are left out of JSON, and
 * DisplayToken looks up DisplayTokenName again on every read.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.DomainObjectInterfaces;
using Newtonsoft.Json;

namespace Norrorel.Framework.DomainObjects.Dtos
{
    public class HierarchicalDto : IHierarchical, IHasImage, IHasDisplayToken
    {
        public HierarchicalDto()
        {
        }

        public HierarchicalDto(int hierarchicalId, int? parentId, int siblingPosition)
        {
            HierarchicalId = hierarchicalId;
            ParentId = parentId;
            SiblingPosition = siblingPosition;
        }
        public int HierarchicalId { get; set; }
        public int? ParentId { get; set; }
        public int SiblingPosition { get; set; }
        public string DisplayTokenName { get; set; }
        [JsonIgnore]
        public NorrorelImage Image { get; set; }
        [JsonIgnore]
        public NorrorelTranslateToken DisplayToken => NorrorelTranslateToken.GetByName(DisplayTokenName);
        public string DomainTypeName { get; set; }
    }
}
