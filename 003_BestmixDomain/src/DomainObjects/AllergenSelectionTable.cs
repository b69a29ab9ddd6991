/*
 * Holds a coded table in a folder whose content is a collection of allergen selection values,
 * stored as a database field. The constructor creates an empty collection, so a new table starts
 * with no values rather than null. Only assigning a whole collection through the setter raises a
 * change notification. Changes made inside the existing collection do not pass through this
 * setter.
 */
using System.ComponentModel;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Core;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjectInterfaces;
using Newtonsoft.Json;

namespace Bestmix.Domain.DomainObjects
{
    public class AllergenSelectionTable : DomainObjectWithCodeDescFolder, IHasAllergenSelections
    {
        /// <summary>
        /// Initialised here so callers can add values to a fresh table without a null check.
        /// </summary>
        public AllergenSelectionTable()
        {
            //Entities / blobs are collections
            AllergenSelectionValues = new AllergenSelectionValueCollection();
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

        /// <summary>
        /// Re-declared only to attach attributes: hidden, required and read-only once the entity
        /// exists. The value is passed through to the base unchanged.
        /// </summary>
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
            set { base.FolderId = value; }
        }

        private AllergenSelectionValueCollection _allergenselectionvalues;

        [RefMapId(81)]
        [DatabaseField]
        public AllergenSelectionValueCollection AllergenSelectionValues
        {
            get { return _allergenselectionvalues; }
            set
            {
                // Assigning the same collection again does nothing and raises no notification.
                if (Equals(_allergenselectionvalues, value)) return;

                _allergenselectionvalues = value;

                NotifyOfPropertyChange("AllergenSelectionValues");
            }
        }
    }
}
