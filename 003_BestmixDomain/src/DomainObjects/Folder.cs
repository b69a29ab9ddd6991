/*
 * Models a folder node in a hierarchy: it belongs to one domain type named by DomainTypeName,
 * links to its parent through ParentId and is ordered among siblings by SiblingPosition. Each
 * setter skips unchanged values and notifies the properties computed from it, including
 * DebugValue, which concatenates all of these fields. Display text falls back from the description
 * to the code, and the created and modified user names are resolved through user list objects by
 * domain key, falling back to the raw stored value.
 */
using System;
using System.ComponentModel;
using Newtonsoft.Json;

using Norrorel.Framework.Core;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.DomainObjects.Common;
using Norrorel.Framework.DomainObjectInterfaces;
using Bestmix.Domain.ListObjects;


namespace Bestmix.Domain.DomainObjects
{

    public class Folder : DomainObjectWithCodeDesc, IFolder, IHasDomainType, IDisplayHierarchical, IHierarchical, IHasId, IHasDisplayToken, IHasImage
    {


        //##########################################################

        private string _domainTypeName;

        /// <summary>
        /// ForDomainType
        /// </summary>
        [DomainKeyField(2)]
        [ReadOnlyForExistingEntity]
        [DatabaseField]
        [AlwaysAvailableField]
        public string DomainTypeName
		{
			get { return _domainTypeName; }
			set { 
				if (string.Equals(_domainTypeName, value)){
					return;
				}
				_domainTypeName = value;
				// DomainType, DebugValue and DomainKey are all computed from this field, so each
				// must be refreshed on change.
				this.NotifyOfPropertyChange("DomainType");
				this.NotifyOfPropertyChange("DebugValue");
				this.NotifyOfPropertyChange("DomainKey");
				this.NotifyOfPropertyChange("DomainTypeName");
			}
		}
        
        
        
//##########################################################
        
        private int? _parentId;

        /// <summary>
        /// ParentId
        /// </summary>
        [DatabaseField]
        [ProtectedField]
        virtual public int? ParentId
		{
			get { return _parentId; }
			set { 
				// Two nulls compare equal here, so clearing an already cleared parent raises
				// nothing.
				if (int.Equals(_parentId, value)){
					return;
				}
				_parentId = value;
				this.NotifyOfPropertyChange("DebugValue");
				// ParentFolder is looked up from ParentId, so it changes whenever the id does.
				this.NotifyOfPropertyChange("ParentFolder");
				this.NotifyOfPropertyChange("ParentId");
			}
		}
        
        
        
//##########################################################
        
        private int _siblingPosition;

        /// <summary>
        /// SiblingPosition
        /// </summary>
        [DatabaseField]
        [AlwaysAvailableField]
        public int SiblingPosition
		{
			get { return _siblingPosition; }
			set { 
				if (_siblingPosition == value){
					return;
				}
				_siblingPosition = value;
				this.NotifyOfPropertyChange("DebugValue");
				this.NotifyOfPropertyChange("SiblingPosition");
			}
		}
        
//##########################################################

        [FieldToken("Field_Description")]
        [JsonIgnore]
        public override string DisplayValue => (string.IsNullOrWhiteSpace(this.Description?.Text) ? this.Code : this.Description.Text) ?? "";

        [JsonIgnore]
        public NorrorelDomainType DomainType => NorrorelDomainType.GetByName(DomainTypeName);

        [Browsable(false)]
        [JsonIgnore]
        public override string DebugValue => $"Id:{this.Id}, Code:{this.Code}, ParentId:{this.ParentId}, Sibling:{this.SiblingPosition}, ForDomainType:{this.DomainTypeName}, Timestamp:{this.Ts}, DebugObjectId:{this.DebugObjectId}";
        
//##########################################################
        [JsonIgnore]
        public int HierarchicalId => Id;
        [JsonIgnore]
        public override string DomainKey => CreateDomainKey(Code, DomainTypeName);
        [JsonIgnore]
        public override string SecurityKey => Norrorel.Framework.Constants.SECURITYKEYNONE;

        [JsonIgnore]
        public string ListViewDisplayValue => Code+ " - " + DescriptionOrNoDescription;

        [JsonIgnore]
        public ListFolder ParentFolder => GetListObject<ListFolder>(this.ParentId, true);

        [JsonIgnore]
        public override string ModifiedByUserName => GetListObjectByDomainKey<ListUser>(CreateDomainKey(this.ModifiedBy))?.Name ?? this.ModifiedBy;
        [JsonIgnore]
        public override string CreatedByUserName => GetListObjectByDomainKey<ListUser>(CreateDomainKey(this.CreatedBy))?.Name ?? this.CreatedBy;
    }
}
