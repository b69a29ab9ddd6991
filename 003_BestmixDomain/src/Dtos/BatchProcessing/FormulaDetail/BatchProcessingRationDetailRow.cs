/*
 * Holds one ration row of a batch-processing formula detail: stored ids and flags, plus read-only
 * properties that look those ids up through GetListObject or derive values from them. Each setter
 * returns early when the value is unchanged. Otherwise it stores the value and calls
 * NotifyOfPropertyChange for the property itself and for each computed property that reads it, so
 * bound views refresh DomainKey, the looked-up objects and the validation label and image
 * together.
 */
using System;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Bestmix.Domain.FunctionArguments.BatchProcessing;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.ListObjects.Formulas;
using Bestmix.Domain.TranslateTokens;
using Newtonsoft.Json;

namespace Bestmix.Domain.Dtos.BatchProcessing.FormulaDetail
{
    /// <summary>
    /// GetListObject, CreateDomainKey and NotifyOfPropertyChange are not declared here, so they
    /// come from OverwritableObjectWithListObjects or its bases.
    /// </summary>
    public class BatchProcessingRationDetailRow : OverwritableObjectWithListObjects
    {
        /// <summary>
        /// Backing fields; only the property setters below write them, and those setters are what
        /// trigger the change notifications.
        /// </summary>
        int rationId;
        int siteId;
        int animalTypeId;
        int templateId;
        int? priceListId;
        int? concentratePriceListId;
        int? originalConcentratePriceListId;
        bool formulateAsConcentrate;
        int? statusId;
        bool notUnique;
        bool noUpdateRights;
        bool wrongTemplate;
        BatchProcessingFormulaDetailChanges rationChanges;
        public int RationId {
            get
            {
                return rationId;
            }
            set
            {
                // Assigning the current value does nothing and raises no notifications.
                if (rationId == value)
                    return;
                rationId = value;
                // Ration and DomainKey both read RationId, so they are announced as changed
                // together with it.
                NotifyOfPropertyChange("Ration");
                NotifyOfPropertyChange("DomainKey");
                NotifyOfPropertyChange("RationId");
            }
        }
        /// <summary>
        /// Computed on every read and excluded from JSON; only the ids and flags behind it are
        /// serialized.
        /// </summary>
        [JsonIgnore]
        public string DomainKey
        {
            get
            {
                // The key combines the ration's code, customer and version with this row's SiteId.
                // The ration parts are read through Ration on each call, so a change to RationId
                // or SiteId yields a different key, and both setters notify DomainKey.
                return CreateDomainKey(new object[]
                {
                    Ration.Code,
                    SiteId,
                    Ration.CustomerId,
                    Ration.Version
                });
            }
        }
        [JsonIgnore]
        public ListRation Ration
        {
            get
            {
                // Looked up by RationId on each get; nothing is cached in this class.
                return GetListObject<ListRation>(RationId, true);
            }
        }
        public int SiteId
        {
            get
            {
                return siteId;
            }
            set
            {
                if (siteId == value)
                    return;
                siteId = value;
                // SiteId feeds both Site and DomainKey, so both are notified.
                NotifyOfPropertyChange("DomainKey");
                NotifyOfPropertyChange("Site");
                NotifyOfPropertyChange("SiteId");
            }
        }
        [JsonIgnore]
        public ListSite Site
        {
            get
            {
                return GetListObject<ListSite>(SiteId, true);
            }
        }
        public int AnimalTypeId
        {
            get
            {
                return animalTypeId;
            }
            set
            {
                if (animalTypeId == value)
                    return;
                animalTypeId = value;
                NotifyOfPropertyChange("AnimalType");
                NotifyOfPropertyChange("AnimalTypeId");
            }
        }
        [JsonIgnore]
        public ListAnimalType AnimalType
        {
            get
            {
                return GetListObject<ListAnimalType>(AnimalTypeId, true);
            }
        }
        public int TemplateId
        {
            get
            {
                return templateId;
            }
            set
            {
                if (templateId == value)
                    return;
                templateId = value;
                NotifyOfPropertyChange("RationTemplate");
                NotifyOfPropertyChange("TemplateId");
            }
        }
        [JsonIgnore]
        public ListRationTemplate RationTemplate
        {
            get
            {
                return GetListObject<ListRationTemplate>(TemplateId, true);
            }
        }
        public int? PriceListId
        {
            get
            {
                return priceListId;
            }
            set
            {
                // Lifted nullable equality: null to null counts as unchanged, while null to 3 or 3
                // to null counts as a change.
                if (priceListId == value)
                    return;
                priceListId = value;
                NotifyOfPropertyChange("PriceList");
                NotifyOfPropertyChange("PriceListId");
            }
        }
        [JsonIgnore]
        public ListIngredientPricelist PriceList
        {
            get
            {
                // A null PriceListId is passed straight to GetListObject.
                return GetListObject<ListIngredientPricelist>(PriceListId, true);
            }
        }
        public int? ConcentratePriceListId
        {
            get
            {
                return concentratePriceListId;
            }
            set
            {
                if (concentratePriceListId == value)
                    return;
                concentratePriceListId = value;
                NotifyOfPropertyChange("ConcentratePriceList");
                NotifyOfPropertyChange("ConcentratePriceListId");
            }
        }
        public int? OriginalConcentratePriceListId
        {
            get
            {
                return originalConcentratePriceListId;
            }
            set
            {
                if (originalConcentratePriceListId == value)
                    return;
                originalConcentratePriceListId = value;
                // Only this property is notified, because no computed property in this class reads
                // OriginalConcentratePriceListId.
                NotifyOfPropertyChange("OriginalConcentratePriceListId");
            }
        }
        [JsonIgnore]
        public ListIngredientPricelist ConcentratePriceList
        {
            get
            {
                return GetListObject<ListIngredientPricelist>(ConcentratePriceListId, true);
            }
        }
        /// <summary>
        /// The inverse of FormulateAsConcentrate, which is why that setter also notifies
        /// NotAConcentrate.
        /// </summary>
        [JsonIgnore]
        public bool NotAConcentrate
        {
            get
            {
                return !FormulateAsConcentrate;
            }
        }
        public bool FormulateAsConcentrate
        {
            get
            {
                return formulateAsConcentrate;
            }
            set
            {
                if (formulateAsConcentrate == value)
                    return;
                formulateAsConcentrate = value;
                NotifyOfPropertyChange("NotAConcentrate");
                NotifyOfPropertyChange("FormulateAsConcentrate");
            }
        }
        public int? StatusId
        {
            get
            {
                return statusId;
            }
            set
            {
                if (statusId == value)
                    return;
                statusId = value;
                NotifyOfPropertyChange("Status");
                NotifyOfPropertyChange("StatusId");
            }
        }
        [JsonIgnore]
        public ListStatus Status
        {
            get
            {
                return GetListObject<ListStatus>(StatusId, true);
            }
        }
        [JsonIgnore]
        public NorrorelImage ValidationStateImage
        {
            get
            {
                // Compares token names, not instances. Ok is shown only for the CanBeUpdated
                // label; NotUnique, NoUpdateRights or WrongTemplate give Cancel.
                if (!(ValidationState?.Name == BestmixToken.UILabel_CanBeUpdated.Name))
                    return NorrorelImage.Cancel;
                return NorrorelImage.Ok;
            }
        }
        [JsonIgnore]
        public NorrorelTranslateToken ValidationState
        {
            get
            {
                // Checked in priority order, and the first set flag wins. For example, with
                // NotUnique false and both NoUpdateRights and WrongTemplate true, the result is
                // the NoUpdateRights label.
                if (NotUnique)
                    return NorrorelTranslateToken.NotUnique;
                if (NoUpdateRights)
                    return BestmixToken.UILabel_NoUpdateRights;
                if (WrongTemplate)
                    return BestmixToken.UiLabel_ChangeTemplateToDifferentType;
                return BestmixToken.UILabel_CanBeUpdated;
            }
        }
        public bool NotUnique
        {
            get
            {
                return notUnique;
            }
            set
            {
                if (notUnique == value)
                    return;
                notUnique = value;
                // Each of the three flags feeds ValidationState and, through it,
                // ValidationStateImage, so all three setters notify both.
                NotifyOfPropertyChange("ValidationState");
                NotifyOfPropertyChange("ValidationStateImage");
                NotifyOfPropertyChange("NotUnique");
            }
        }
        public bool NoUpdateRights
        {
            get
            {
                return noUpdateRights;
            }
            set
            {
                if (noUpdateRights == value)
                    return;
                noUpdateRights = value;
                NotifyOfPropertyChange("ValidationState");
                NotifyOfPropertyChange("ValidationStateImage");
                NotifyOfPropertyChange("NoUpdateRights");
            }
        }
        public bool WrongTemplate
        {
            get
            {
                return wrongTemplate;
            }
            set
            {
                if (wrongTemplate == value)
                    return;
                wrongTemplate = value;
                NotifyOfPropertyChange("ValidationState");
                NotifyOfPropertyChange("ValidationStateImage");
                NotifyOfPropertyChange("WrongTemplate");
            }
        }
        public BatchProcessingFormulaDetailChanges RationChanges
        {
            get
            {
                return rationChanges;
            }
            set
            {
                // Setting the value already held raises no notification.
                if (rationChanges == value)
                    return;
                rationChanges = value;
                NotifyOfPropertyChange("RationChanges");
            }
        }
        /// <summary>
        /// On a new row the ids are 0, the nullable ids are null and all flags are false, so
        /// ValidationState starts as CanBeUpdated.
        /// </summary>
        public BatchProcessingRationDetailRow()
        {
        }
    }
}
