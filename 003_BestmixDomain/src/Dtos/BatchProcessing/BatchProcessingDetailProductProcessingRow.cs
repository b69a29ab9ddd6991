/*
 * Holds one editable row describing a product for batch processing. Identity fields are copied
 * from a ListProduct; tags, version text, validity dates and status are filled by
 * ApplySettingValues from configuration settings, with the product as fallback. The product
 * constructor runs first and copies the fixed fields. ApplySettingValues can then overlay the
 * settings; of the fields SetProduct sets, it touches only StatusId, which it overwrites. Every
 * setter skips equal values and announces its own name plus any property computed from it, such as
 * AnimalType, Status, LinkedTagCodes and the local-time date views.
 */
using Bestmix.Domain.Blobs;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.ListObjects.Formulas;
using System;
using System.Collections.Generic;
using System.Linq;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Newtonsoft.Json;

namespace Bestmix.Domain.Dtos.BatchProcessing
{
    public class BatchProcessingDetailProductProcessingRow : OverwritableObjectWithListObjects, IMetaModelObject
    {
        /// <summary>
        /// Used for JSON deserialization; starting LinkedTags as an empty list lets LinkedTagCodes
        /// return an empty string before any tags are assigned.
        /// </summary>
        [JsonConstructor]
        public BatchProcessingDetailProductProcessingRow()
        {
            LinkedTags = new List<ListTag>();
        }

        /// <summary>
        /// Chains to the parameterless constructor first so LinkedTags exists, then copies the
        /// product's fields; a null product leaves every copied field null because SetProduct uses
        /// null-conditional access throughout.
        /// </summary>
        public BatchProcessingDetailProductProcessingRow(ListProduct product) : this()
        {
            SetProduct(product);
        }


        /// <summary>
        /// Overlays configuration on the row and returns the same instance for chaining. Each value
        /// comes from settings when present, otherwise from the product, which is read only in
        /// those fallback cases. LinkedTags is always replaced by the settings' tags, so an empty
        /// settings tag list clears them. Dates go through the local-time setters, so they are
        /// stored converted to UTC.
        /// </summary>
        public BatchProcessingDetailProductProcessingRow ApplySettingValues(ListProduct product, ConfigurationSettings settings)
        {
            // Version text falls back to a new MultiLanguageText built from the product's text
            // when the settings' text reports IsEmpty.
            VersionInformation = settings.VersionInformation.IsEmpty() ? new MultiLanguageText(product.VersionInformation) : settings.VersionInformation;
            LinkedTags = settings.LinkedTags.Select(x => x.Tag).ToList();
            ValidFromDateLocal = settings.ValidFromDateLocal ?? product.ValidFromLocal;
            ValidTillDateLocal = settings.ValidTillDateLocal ?? product.ValidTillLocal;
            // ChangeStatusId overrides the status SetProduct copied; when it is null the product's
            // status is written again.
            StatusId = settings.ChangeStatusId ?? product.StatusId;
            return this;
        }


        #region Primary properties
        private int? m_ProductId;
        private int? m_AnimalTypeId;
        private string m_Code;
        private ListFolder m_Folder;
        private string m_Description;
        private string m_ExtendedDescription;
        private int? m_Version;
        private string m_Site;
        private string m_Customer;
        private List<ListTag> m_LinkedTags;
        private MultiLanguageText m_VersionInformation;
        private DateTime? m_ValidFromDate;
        private DateTime? m_ValidTillDate;
        private int? m_StatusId;

        public int? ProductId
        {
            get { return m_ProductId; }
            set
            {
                // Returning on an equal value keeps repeated assignments from raising change
                // notifications; every setter below follows the same pattern.
                if (m_ProductId == value) return;
                m_ProductId = value;
                NotifyOfPropertyChange(nameof(ProductId));
            }
        }
        public int? AnimalTypeId
        {
            get { return m_AnimalTypeId; }
            set
            {
                if (m_AnimalTypeId == value) return;
                m_AnimalTypeId = value;
                // AnimalType is looked up from AnimalTypeId on every read, so it is announced
                // along with the id.
                NotifyOfPropertyChange(nameof(AnimalType));
                NotifyOfPropertyChange(nameof(AnimalTypeId));
            }
        }
        public string Code
        {
            get { return m_Code; }
            set
            {
                if (m_Code == value) return;
                m_Code = value;
                NotifyOfPropertyChange(nameof(Code));
            }
        }
        public ListFolder Folder
        {
            get { return m_Folder; }
            set
            {
                // The static object.Equals handles null on either side without a separate check.
                if (Equals(m_Folder, value)) return;
                m_Folder = value;
                NotifyOfPropertyChange(nameof(Folder));
            }
        }
        public string Description
        {
            get { return m_Description; }
            set
            {
                if (m_Description == value) return;
                m_Description = value;
                NotifyOfPropertyChange(nameof(Description));
            }
        }
        public string ExtendedDescription
        {
            get { return m_ExtendedDescription; }
            set
            {
                if (m_ExtendedDescription == value) return;
                m_ExtendedDescription = value;
                NotifyOfPropertyChange(nameof(ExtendedDescription));
            }
        }
        public int? Version
        {
            get { return m_Version; }
            set
            {
                if (m_Version == value) return;
                m_Version = value;
                NotifyOfPropertyChange(nameof(Version));
            }
        }
        public string Site
        {
            get { return m_Site; }
            set
            {
                if (m_Site == value) return;
                m_Site = value;
                NotifyOfPropertyChange(nameof(Site));
            }
        }
        public string Customer
        {
            get { return m_Customer; }
            set
            {
                if (m_Customer == value) return;
                m_Customer = value;
                NotifyOfPropertyChange(nameof(Customer));
            }
        }
        public List<ListTag> LinkedTags
        {
            get { return m_LinkedTags; }
            set
            {
                // List<T> does not override Equals, so this compares references: assigning a new
                // list notifies, while adding to or removing from the current list raises nothing.
                if (Equals(m_LinkedTags, value)) return;
                m_LinkedTags = value;
                NotifyOfPropertyChange(nameof(LinkedTagCodes));
                NotifyOfPropertyChange(nameof(LinkedTags));
            }
        }
        public string LinkedTagCodes
        {
            // Codes are sorted, then comma-joined, e.g. tags with codes "B" and "A" give "A, B";
            // an empty list gives an empty string.
            get { return string.Join(", ", LinkedTags.Select(x => x.Code).OrderBy(x => x)); }
        }

        public MultiLanguageText VersionInformation
        {
            get { return m_VersionInformation; }
            set
            {
                if (m_VersionInformation == value) return;
                m_VersionInformation = value;
                NotifyOfPropertyChange(nameof(VersionInformation));
            }
        }

        /// <summary>
        /// The backing value is held in UTC and ValidFromDateLocal is its local-time view, so both
        /// names are announced on change.
        /// </summary>
        public DateTime? ValidFromDate
        {
            get { return m_ValidFromDate; }
            set
            {
                if (m_ValidFromDate == value) return;
                m_ValidFromDate = value;
                NotifyOfPropertyChange(nameof(ValidFromDateLocal));
                NotifyOfPropertyChange(nameof(ValidFromDate));
            }
        }
        public DateTime? ValidFromDateLocal
        {
            // Converts on every read, e.g. in a UTC+2 zone a stored 08:00 UTC reads as 10:00.
            get { return ValidFromDate?.ToLocalTime(); }
            set
            {
                // Compares against the converted current value; the ValidFromDate setter announces
                // both names, and the line after that announces the local name once more.
                if (ValidFromDateLocal == value) return;
                // DateTime.ToUniversalTime treats an Unspecified kind as local time and leaves a
                // Utc kind unchanged.
                ValidFromDate = value?.ToUniversalTime();
                NotifyOfPropertyChange(nameof(ValidFromDateLocal));
            }
        }
        public DateTime? ValidTillDate
        {
            get { return m_ValidTillDate; }
            set
            {
                if (m_ValidTillDate == value) return;
                m_ValidTillDate = value;
                NotifyOfPropertyChange(nameof(ValidTillDateLocal));
                NotifyOfPropertyChange(nameof(ValidTillDate));
            }
        }
        public DateTime? ValidTillDateLocal
        {
            get { return ValidTillDate?.ToLocalTime(); }
            set
            {
                // Mirrors ValidFromDateLocal: the value is converted to UTC before it is stored in
                // ValidTillDate.
                if (ValidTillDateLocal == value) return;
                ValidTillDate = value?.ToUniversalTime();
                NotifyOfPropertyChange(nameof(ValidTillDateLocal));
            }
        }

        [JsonIgnore]
        public ListAnimalType AnimalType => GetListObject<ListAnimalType>(AnimalTypeId, true);

        public int? StatusId
        {
            get { return m_StatusId; }
            set
            {
                if (m_StatusId == value) return;
                m_StatusId = value;
                // Status is resolved from StatusId on every read, so it is announced too.
                NotifyOfPropertyChange(nameof(Status));
                NotifyOfPropertyChange(nameof(StatusId));
            }
        }

        [JsonIgnore]
        public ListStatus Status =>GetListObject<ListStatus>(StatusId, true);
        #endregion

        #region Setters
        /// <summary>
        /// Copies the product's identity fields; Site and Customer are stored as the description
        /// strings of the product's site and customer, not as ids.
        /// </summary>
        private void SetProduct(ListProduct product)
        {
            ProductId = product?.Id;
            Code = product?.Code;
            Folder = product?.Folder;
            Description = product?.DescriptionOrNoDescription;
            ExtendedDescription = product?.ExtendedDescriptionText;
            Version = product?.Version;
            Site = product?.Site?.DescriptionOrNoDescription;
            Customer = product?.Customer?.DescriptionOrNoDescription;
            StatusId = product?.StatusId;
        }
        #endregion
    }


}
