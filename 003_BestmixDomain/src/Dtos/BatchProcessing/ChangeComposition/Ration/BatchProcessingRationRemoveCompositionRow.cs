/*
 * Represents one row of a batch operation that removes a material from a ration's composition. The
 * row is identified by ration id, material id and material type name. Each of these key setters
 * raises notifications for the derived properties that read it, so bound views refresh. Lookups
 * such as Ration, Material, Customer, Site, Status and Image are recomputed on every read. The
 * operation result is stored as an enum name and exposed as BestmixChangeCompositionResult. Errors
 * passed to SetEntityError are stored as translated text in Error.
 */
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjects;
using System;
using Bestmix.Domain.ListObjects;
using System.ComponentModel;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.TranslateTokens;
using Newtonsoft.Json;
using Bestmix.Domain.ListObjects.Formulas;

namespace Bestmix.Domain.Dtos.BatchProcessing.ChangeComposition.Ration
{
    public class BatchProcessingRationRemoveCompositionRow :
        OverwritableObjectWithListObjects, INorrorelErrorInfo, IDataErrorInfo
    {
        private int _materialId;

        private string _materialTypeName;

        private int _rationId;

        public BatchProcessingRationRemoveCompositionRow()
        {
        }

        /// <summary>
        /// Splits the typed id into MaterialId and MaterialTypeName through the property setters,
        /// so the same notifications fire as for later edits.
        /// </summary>
        public BatchProcessingRationRemoveCompositionRow(int rationId, NorrorelTypedId materialTypedId,
            string changeCompositionResultName)
        {
            RationId = rationId;
            MaterialId = materialTypedId.Id;
            MaterialTypeName = materialTypedId.DomainTypeName;
            ChangeCompositionResultName = changeCompositionResultName;
        }

        /// <summary>
        /// Joins the ration code, description, translated site label and site description. It
        /// appends the customer label and description only when CustomerId is not -1. Example: with
        /// CustomerId -1 the text ends after the site description.
        /// </summary>
        [JsonIgnore] public string RationInformation =>
            Ration.Code + " - " + Ration.DescriptionOrNoDescription + " -  " + 
            BestmixToken.Field_Site.TokenTranslatedValue + " " + 
            Ration.Site.DescriptionOrNoDescription + (Ration.CustomerId == -1 
                ? "" 
                : " - " + BestmixToken.Field_Customer.TokenTranslatedValue + " " + Ration.Customer.DescriptionOrNoDescription);

        /// <summary>
        /// First domain key field; DomainKey combines it with MaterialTypeName and RationId.
        /// </summary>
        [DomainKeyField(1)]
        public int MaterialId
        {
            get => _materialId;
            set
            {
                // The early return skips the whole group of notifications when the id has not
                // changed.
                if (_materialId == value) return;

                _materialId = value;
                NotifyOfPropertyChange("DomainKey");
                NotifyOfPropertyChange("MaterialTypedId");
                NotifyOfPropertyChange("Material");
                NotifyOfPropertyChange("Customer");
                NotifyOfPropertyChange("Status");
                NotifyOfPropertyChange("Site");
                NotifyOfPropertyChange("Image");
                NotifyOfPropertyChange("MaterialId");
            }
        }

        public string MaterialTypeName
        {
            get => _materialTypeName;
            set
            {
                // Type names that differ only in case count as equal, so the stored spelling is
                // kept and nothing is notified.
                if (string.Equals(_materialTypeName, value, StringComparison.OrdinalIgnoreCase)) return;

                _materialTypeName = value;
                NotifyOfPropertyChange("DomainKey");
                NotifyOfPropertyChange("MaterialType");
                NotifyOfPropertyChange("Material");
                NotifyOfPropertyChange("Customer");
                NotifyOfPropertyChange("Status");
                NotifyOfPropertyChange("Site");
                NotifyOfPropertyChange("Image");
                NotifyOfPropertyChange("MaterialTypedId");
                // IsIngredient and MaterialType depend on the type name only, so the MaterialId
                // setter does not notify them.
                NotifyOfPropertyChange("IsIngredient");
                NotifyOfPropertyChange("MaterialTypeName");
            }
        }

        public int RationId
        {
            get => _rationId;
            set
            {
                if (_rationId == value) return;

                _rationId = value;
                NotifyOfPropertyChange("DomainKey");
                NotifyOfPropertyChange("Ration");
                // RationInformation is notified because it reads from Ration, which depends on
                // this id.
                NotifyOfPropertyChange("RationInformation");
                NotifyOfPropertyChange("RationId");
            }
        }

        // properties used to fill list

        public string DomainKey =>
            CreateDomainKey(MaterialId, MaterialTypeName, RationId);

        /// <summary>
        /// Looked up again on every read, so it always reflects the current RationId.
        /// </summary>
        [JsonIgnore] public ListRation Ration => GetListObject<ListRation>(RationId, true);

        [JsonIgnore] public NorrorelDomainType MaterialType => NorrorelDomainType.GetByName(MaterialTypeName);

        [JsonIgnore] public NorrorelTypedId MaterialTypedId =>
            NorrorelTypedId.Create(MaterialTypeName, MaterialId);

        /// <summary>
        /// The "as" cast yields null when the looked-up object is not an IMaterial. Customer,
        /// Status and Site then also read as null through their null-conditional access.
        /// </summary>
        [JsonIgnore] public IMaterial Material => GetListObject(MaterialType, MaterialId) as IMaterial;

        // properties used for UI
        private string _changeCompositionResultName;



        [JsonIgnore] public string ChangeCompositionResultName
        {
            get => _changeCompositionResultName;
            set
            {
                if (string.Equals(_changeCompositionResultName, value, StringComparison.OrdinalIgnoreCase)) return;
                _changeCompositionResultName = value;

                // ChangeCompositionResult is derived from this name, so it is notified together
                // with it.
                NotifyOfPropertyChange("ChangeCompositionResult");
                NotifyOfPropertyChange("ChangeCompositionResultName");
            }
        }

        /// <summary>
        /// Parsed from the stored name each time it is read.
        /// </summary>
        [JsonIgnore] public BestmixChangeCompositionResult ChangeCompositionResult =>
            NorrorelEnum.GetByName<BestmixChangeCompositionResult>(ChangeCompositionResultName);

        [JsonIgnore] public ListCustomer Customer => (Material as IHasCustomer)?.Customer;

        /// <summary>
        /// Null when the material lacks the status interface or has no status; otherwise the status
        /// description text.
        /// </summary>
        [JsonIgnore] public string Status => (Material as IHasStatus)?.Status?.DescriptionOrNoDescription;

        [JsonIgnore] public ListSite Site => (Material as IHasSite)?.Site;

        [JsonIgnore] public bool IsIngredient => DomainTypeHelper.IsIngredient(MaterialTypeName);

        [JsonIgnore] public NorrorelImage Image =>
            FormulaMaterialImageHelper.GetFormulaChangeCompositionProcessingRowImage(Material);
        

        private string _error;
        
        public string Error
        {
            get => _error;
            set
            {
                if (string.Equals(_error, value, StringComparison.OrdinalIgnoreCase)) return;
                _error = value;
                NotifyOfPropertyChange("Error");
            }
        }

        #region IDataErrorInfo

        /// <summary>
        /// Per-column validation always returns null, so only the row-level Error carries messages.
        /// </summary>
        public string this[string columnName] => null;

        #endregion

        #region INorrorelErrorInfo

        /// <summary>
        /// Stores the translated text. A translation that equals the current Error, ignoring case,
        /// raises no notification.
        /// </summary>
        public void SetEntityError(NorrorelTranslateToken message)
        {
            Error = message.TokenTranslatedValue;
        }

        #endregion
    }
}
