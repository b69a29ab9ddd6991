/*
 * Holds the list-level view of a contract: ids of its template, ingredient and status, two
 * optional quantities and a validity window. The template, ingredient and status objects are
 * looked up from those ids on each read. Each setter goes through a private SetProperty overload
 * that does nothing when the value is equal. Otherwise it stores the value and raises change
 * notifications for the property and for every member computed from it, such as SecurityKey after
 * TemplateId. Validity dates are stored as given, and the Local wrappers convert them with
 * ToLocalTime on read and ToUniversalTime on write.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DomainObjects.Common;
using Norrorel.Framework.Enums;
using Norrorel.Framework.ListObjects;
using Norrorel.Framework.Security;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Helpers;
using Newtonsoft.Json;
using System;

namespace Bestmix.Domain.ListObjects
{
    /// <summary>
    /// Contract object.
    /// </summary>
    public sealed class ListContract : ListObjectWithCodeDescFolder<Contract>, IHasTemplate, IHasDomainSubType<BestmixContractSubType>, IHasDomainSubType, IMaterial, IHasId, IHasMaterialTypeName, IHasDisplayValue, IHasImage, IHasCode, IHasDescription, IHasExtendedDescription, IHasHistoricalPrice, IHasContractQuantities
    {
        #region Properties

        /// <summary>
        /// Domain key of contract
        /// </summary>
        [JsonIgnore]
        public override string DomainKey => CreateDomainKey(Code);

        /// <summary>
        /// Built from FolderId and TemplateId, so the TemplateId setter must notify this key or
        /// anything bound to it goes stale.
        /// </summary>
        [JsonIgnore]
        public override string SecurityKey => CreateSecurityKey(FolderId, TemplateId);

        private int _templateId;
        public int TemplateId
        {
            get => _templateId;
            // Notifies in order SecurityKey, ContractTemplate, then TemplateId, so listeners of
            // the id see dependents already flagged; assigning the current id raises nothing.
            set =>
                SetProperty(ref _templateId, value,
                    name => NotifyOfPropertyChange(nameof(SecurityKey)),
                    name => NotifyOfPropertyChange(nameof(ContractTemplate)),
                    name => NotifyOfPropertyChange(nameof(TemplateId)));
        }

        /// <summary>
        /// Looked up on every read from TemplateId; nothing is cached here, which is why the
        /// TemplateId setter notifies this property.
        /// </summary>
        [JsonIgnore]
        public ListContractTemplate ContractTemplate => GetListObject<ListContractTemplate>(TemplateId);

        private int _ingredientId;
        public int IngredientId
        {
            get => _ingredientId;
            // Both Ingredient and IngredientDescription derive from this id, so both are notified
            // before the id itself.
            set =>
                SetProperty(ref _ingredientId, value,
                    name => NotifyOfPropertyChange(nameof(Ingredient)),
                    name => NotifyOfPropertyChange(nameof(IngredientDescription)),
                    name => NotifyOfPropertyChange(nameof(IngredientId)));
        }

        /// <summary>
        /// Null when Ingredient resolves to null, via the null-conditional access.
        /// </summary>
        [JsonIgnore]
        public string IngredientDescription => Ingredient?.DescriptionText;

        [JsonIgnore]
        public ListIngredient Ingredient => GetListObject<ListIngredient>(IngredientId);

        private int _statusId;
        public int StatusId
        {
            get => _statusId;
            // Status is computed from this id, so it is notified along with StatusId.
            set =>
                SetProperty(ref _statusId, value,
                    name => NotifyOfPropertyChange(nameof(Status)),
                    name => NotifyOfPropertyChange(nameof(StatusId)));
        }

        [JsonIgnore]
        public ListStatus Status => GetListObject<ListStatus>(StatusId);

        private double? _quantity;
        public double? Quantity
        {
            get => _quantity;
            // Uses the CallerMemberName overload, so the notified name is Quantity; setting null
            // over null counts as unchanged.
            set => SetProperty(ref _quantity, value);
        }

        private double? _visualQuantity;
        public double? VisualQuantity
        {
            get => _visualQuantity;
            set => SetProperty(ref _visualQuantity, value);
        }

        private DateTime? _validFrom;
        public DateTime? ValidFrom
        {
            get => _validFrom;
            // ValidFromLocal is computed from this value, so it is notified too.
            set =>
                SetProperty(ref _validFrom, value,
                    name => NotifyOfPropertyChange(nameof(ValidFromLocal)),
                    name => NotifyOfPropertyChange(nameof(ValidFrom)));
        }

        [JsonIgnore]
        public DateTime? ValidFromLocal
        {
            // Converted on every read; a null ValidFrom stays null.
            get => ValidFrom?.ToLocalTime();
            // Compares against the current local view, where DateTime equality ignores Kind. On
            // change, the value goes to universal time through the ValidFrom setter, which
            // notifies ValidFromLocal and ValidFrom, and then ValidFromLocal is notified again.
            // For example, 10:00 entered at UTC+2 stores 08:00. A value of Kind Unspecified is
            // treated as local by ToUniversalTime.
            set => SetProperty(ValidFromLocal, value, () => ValidFrom = value?.ToUniversalTime(),
                () => NotifyOfPropertyChange(nameof(ValidFromLocal)));
        }

        private DateTime? _validTill;
        public DateTime? ValidTill
        {
            get => _validTill;
            // ValidTillLocal derives from this value, so it is notified with it.
            set =>
                SetProperty(ref _validTill, value,
                    name => NotifyOfPropertyChange(nameof(ValidTillLocal)),
                    name => NotifyOfPropertyChange(nameof(ValidTill)));
        }

        [JsonIgnore]
        public DateTime? ValidTillLocal
        {
            get => ValidTill?.ToLocalTime();
            // Same conversion as ValidFromLocal: stored through the ValidTill setter in universal
            // time, then ValidTillLocal is notified.
            set => SetProperty(ValidTillLocal, value, () => ValidTill = value?.ToUniversalTime(),
                () => NotifyOfPropertyChange(nameof(ValidTillLocal)));
        }

        #endregion

        #region IHasSequence

        /// <summary>
        /// Contracts carry no sequence, so this is always null.
        /// </summary>
        [JsonIgnore]
        public int? Sequence => null;

        #endregion

        #region IHasMaterialTypeName

        /// <summary>
        /// Fixed to the Contract domain type's name for every instance, whatever its subtype.
        /// </summary>
        [JsonIgnore]
        public string MaterialTypeName => BestmixDomainType.Contract.Name;

        #endregion

        #region IHasHistoricalPrice

        /// <summary>
        /// Always false: contracts never report a historical price.
        /// </summary>
        [JsonIgnore]
        public bool HasHistoricalPrice => false;

        #endregion

        #region IHasDomainSubType

        private string _domainSubTypeName;
        public string DomainSubTypeName
        {
            get => _domainSubTypeName;
            // DomainKey here uses Code alone, so only DomainSubType and the name itself need
            // notifying.
            set =>
                SetProperty(ref _domainSubTypeName, value,
                    name => NotifyOfPropertyChange(nameof(DomainSubType)),
                    name => NotifyOfPropertyChange(nameof(DomainSubTypeName)));
        }

        /// <summary>
        /// Domain sub type of contract
        /// </summary>
        [JsonIgnore]
        public NorrorelDomainSubType DomainSubType => NorrorelDomainSubType.GetByName(DomainSubTypeName);

        #endregion

        #region Property setters

        /// <summary>
        /// Stores the value and notifies the calling property, unless the value is unchanged.
        /// </summary>
        private void SetProperty<T>(ref T field, T value, [System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
        {
            // object.Equals treats two nulls as equal and compares value types by value, so
            // re-setting the same value is silent.
            if (Equals(field, value)) return;
            field = value;
            NotifyOfPropertyChange(propertyName);
        }

        /// <summary>
        /// Stores the value and runs the given notifications in order, unless the value is
        /// unchanged.
        /// </summary>
        private void SetProperty<T>(ref T field, T value, params Action<string>[] notifications)
        {
            // Passes a null afterChange, so only the notification list runs.
            SetProperty(ref field, value, null, notifications);
        }

        /// <summary>
        /// Stores the value, runs afterChange, then the given notifications in order, unless the
        /// value is unchanged.
        /// </summary>
        private void SetProperty<T>(ref T field, T value, Action afterChange, params Action<string>[] notifications)
        {
            if (Equals(field, value)) return;
            field = value;
            // Runs after the field is stored and before any notification, so it already sees the
            // new value.
            afterChange?.Invoke();
            foreach (var notification in notifications)
            {
                // Each notification gets null as its argument; the lambdas ignore it and name
                // their property themselves.
                notification(null);
            }
        }

        /// <summary>
        /// For a property stored elsewhere: runs the setter, then the given notifications, unless
        /// the value equals the current one.
        /// </summary>
        private void SetProperty<T>(T currentValue, T value, Action setter, params Action[] notifications)
        {
            // currentValue is the getter's result, not a field, so the check uses whatever that
            // getter computes.
            if (Equals(currentValue, value)) return;
            setter();
            foreach (var notification in notifications)
            {
                notification();
            }
        }

        #endregion
    }
}
