/*
 * Stores a coded set of allergen values, broken down per selected animal type, within a folder.
 * The value collection is created empty in the constructor, so it is never null on a new set. The
 * whole collection is replaced only through its setter, which skips the notification when the same
 * collection is assigned again.
 */
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Core;
using Bestmix.Domain.Blobs;
using Newtonsoft.Json;

namespace Bestmix.Domain.DomainObjects
{
    public class AllergenSet : DomainObjectWithCodeDescFolder
    {
        public AllergenSet()
        {
            //Entities / blobs are collections
            AllergenPerSelectedAnimalTypeValues = new AllergenPerSelectedAnimalTypeValueCollection();
        }

        [JsonIgnore]
        public override string DomainKey
        {
            // The key depends only on Code, so two sets with equal codes produce the same key.
            get { return CreateDomainKey(Code); }
        }

        [JsonIgnore]
        public override string SecurityKey
        {
            get { return CreateSecurityKey(FolderId); }
        }

        private AllergenPerSelectedAnimalTypeValueCollection _allergenselectionset;

        [RefMapId(180)]
        [DatabaseField]
        public AllergenPerSelectedAnimalTypeValueCollection AllergenPerSelectedAnimalTypeValues
        {
            get { return _allergenselectionset; }
            set
            {
                if (Equals(_allergenselectionset, value)) return;

                _allergenselectionset = value;

                NotifyOfPropertyChange("AllergenPerSelectedAnimalTypeValues");
            }
        }
    }
}
