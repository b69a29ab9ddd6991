/*
 * Defines a coded analysis method in a folder that holds no data beyond what the base class
 * provides. Its domain key comes from the code and its security key from the folder. The FolderId
 * override adds persistence and editing attributes. When the folder actually changes, it also
 * notifies listeners that SecurityKey changed.
 */
using System.ComponentModel;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Core;
using Newtonsoft.Json;

namespace Bestmix.Domain.DomainObjects
{
    public sealed class AnalysisMethod : DomainObjectWithCodeDescFolder
    {
        public AnalysisMethod()
        {
        }

        [JsonIgnore]
        public override string DomainKey
        {
            get { return CreateDomainKey(Code); }
        }

        [JsonIgnore]
        public override string SecurityKey
        {
            get { return CreateSecurityKey(FolderId); }
        }

        [Browsable(false)]
        [ProtectedField]
        [ReadOnlyForExistingEntity]
        [RequiredField]
        [DatabaseField, AlwaysAvailableField]
        [FieldToken("Field_Folder")]
        public override int FolderId
        {
            get
            {
                return base.FolderId;
            }
            set
            {
                if (FolderId == value) return;

                base.FolderId = value;
                this.NotifyOfPropertyChange("SecurityKey");
            }
        }       

    }

}
