/*
 * Holds a declaration set as a list entry. Code, description and folder come from the base class,
 * and this class adds addenda, a category-default flag and a parameter collection. Each setter
 * ignores a value equal to the current one; otherwise it stores the value and notifies that single
 * property.
 */
using Norrorel.Framework.Blobs;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.ListObjects;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects;
using Newtonsoft.Json;

namespace Bestmix.Domain.ListObjects
{
    public sealed class ListDeclarationSet : ListObjectWithCodeDescFolder<DeclarationSet> {

[JsonIgnore]
        public override string DomainKey {
            get { return CreateDomainKey(Code); }
        }
[JsonIgnore]
        public override string SecurityKey {
            // The security key depends on FolderId, while ListDeclarationMethod passes no
            // argument.
            get { return CreateSecurityKey(FolderId); }
        }
        private AddendaCollection _Addenda;
        public AddendaCollection Addenda
        {
            get { return _Addenda; }
            set
            {
                // Only assigning a different collection notifies; changes made inside the same
                // collection instance pass through no setter here.
                if (Equals(_Addenda, value))
                    return;

                _Addenda = value;
                NotifyOfPropertyChange(nameof(this.Addenda));
            }
        }
        private bool _CategoryAsDefault;
        public bool CategoryAsDefault
        {
            get { return _CategoryAsDefault; }
            set
            {
                if (_CategoryAsDefault == value)
                    return;

                _CategoryAsDefault = value;
                NotifyOfPropertyChange(nameof(this.CategoryAsDefault));
            }
        }
        private BlockingEntityIdBlobCollection _Parameters;
        public BlockingEntityIdBlobCollection Parameters
        {
            get { return _Parameters; }
            set
            {
                if (Equals(_Parameters, value))
                    return;

                _Parameters = value;
                NotifyOfPropertyChange(nameof(this.Parameters));
            }
        }
    }
}
