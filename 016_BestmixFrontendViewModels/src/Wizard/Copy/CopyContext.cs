/*
 * Holds the shared state of one copy operation: the source list object, the target domain object,
 * the copy argument, and option flags that wizard pages read and change. Each settable property
 * stores a value only when it differs from the current one, and then raises PropertyChanged under
 * its own name. The target is also exposed through both IHasEntity interfaces, so form builders
 * can bind to it as "Entity". SourceEntity and CopyMethod are fixed in the constructor, which also
 * derives IsNewlyCreatedEntity and CopyArgumentTypeJson from its arguments.
 */
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.ListObjects;
using Bestmix.Domain.Enums;
using System;
using System.ComponentModel;

namespace Bestmix.Frontend.ViewModels.Wizard.Copy
{
    public class CopyContext<TDomainObject> : IHasEntity<TDomainObject>, IHasEntity, System.ComponentModel.INotifyPropertyChanged where TDomainObject : class, IDomainObject
    {
        private TDomainObject _targetEntity;
        private Norrorel.Framework.DomainObjectInterfaces.ICopyArgument _copyArgument;
        private bool _customerIsReadOnly;
        private string _entityPassword;
        private bool _isSelectiveCopy;
        private Bestmix.Domain.Enums.CustomCopyType _customCopyType;
        private TDomainObject _backupEntity;
        private bool _isCustomerSpecific;
        private System.Nullable<int> _overrideCustomerId;
        private string _copyArgumentTypeJson;
        private bool _openWithoutSaving;
        private bool _isNewlyCreatedEntity;
        /// <summary>
        /// Get-only and assigned once in the constructor, so it never raises a change event.
        /// </summary>
        public Norrorel.Framework.ListObjects.IListObject SourceEntity { get; }

        public TDomainObject TargetEntity
        {
            get
            {
                return this._targetEntity;
            }
            set
            {
                // object.Equals calls the stored object's Equals override. An equal but distinct
                // instance is therefore neither stored nor announced.
                if (object.Equals((object?)this._targetEntity, (object?)value))
                {
                    return;
                }
                this._targetEntity = value;
                // Both nameof expressions yield "Entity", so two identical Entity events fire
                // before the TargetEntity one. Listeners bound through either interface refresh.
                this.OnPropertyChanged(nameof(IHasEntity.Entity));
                this.OnPropertyChanged(nameof(IHasEntity<TDomainObject>.Entity));
                this.OnPropertyChanged(nameof(this.TargetEntity));
            }
        }

        public Norrorel.Framework.DomainObjectInterfaces.ICopyArgument CopyArgument
        {
            get
            {
                return this._copyArgument;
            }
            set
            {
                if (object.Equals((object?)this._copyArgument, (object?)value))
                {
                    return;
                }
                this._copyArgument = value;
                this.OnPropertyChanged(nameof(this.CopyArgument));
            }
        }

        /// <summary>
        /// Read-only after construction, where it decides IsNewlyCreatedEntity.
        /// </summary>
        public Bestmix.Frontend.ViewModels.Wizard.Copy.CopyMethod CopyMethod { get; }

        public bool CustomerIsReadOnly
        {
            get
            {
                return this._customerIsReadOnly;
            }
            set
            {
                if (this._customerIsReadOnly == value)
                {
                    return;
                }
                this._customerIsReadOnly = value;
                this.OnPropertyChanged(nameof(this.CustomerIsReadOnly));
            }
        }

        public string EntityPassword
        {
            get
            {
                return this._entityPassword;
            }
            set
            {
                // Ordinal comparison, so a value that differs only in letter case counts as a
                // change and notifies. Two nulls compare equal and raise nothing.
                if (string.Equals(this._entityPassword, value, System.StringComparison.Ordinal))
                {
                    return;
                }
                this._entityPassword = value;
                this.OnPropertyChanged(nameof(this.EntityPassword));
            }
        }

        public bool IsSelectiveCopy
        {
            get
            {
                return this._isSelectiveCopy;
            }
            set
            {
                if (this._isSelectiveCopy == value)
                {
                    return;
                }
                this._isSelectiveCopy = value;
                this.OnPropertyChanged(nameof(this.IsSelectiveCopy));
            }
        }

        public Bestmix.Domain.Enums.CustomCopyType CustomCopyType
        {
            get
            {
                return this._customCopyType;
            }
            set
            {
                if (this._customCopyType == value)
                {
                    return;
                }
                this._customCopyType = value;
                this.OnPropertyChanged(nameof(this.CustomCopyType));
            }
        }

        public TDomainObject BackupEntity
        {
            get
            {
                return this._backupEntity;
            }
            set
            {
                // Same equality rule as TargetEntity. This change is announced only under
                // BackupEntity, not under Entity.
                if (object.Equals((object?)this._backupEntity, (object?)value))
                {
                    return;
                }
                this._backupEntity = value;
                this.OnPropertyChanged(nameof(this.BackupEntity));
            }
        }

        public bool IsCustomerSpecific
        {
            get
            {
                return this._isCustomerSpecific;
            }
            set
            {
                if (this._isCustomerSpecific == value)
                {
                    return;
                }
                this._isCustomerSpecific = value;
                this.OnPropertyChanged(nameof(this.IsCustomerSpecific));
            }
        }

        public System.Nullable<int> OverrideCustomerId
        {
            get
            {
                return this._overrideCustomerId;
            }
            set
            {
                // Boxed nullable ints compare by value. Null replaced by null, or 5 replaced by 5,
                // raises no event, while null to 0 does.
                if (object.Equals((object?)this._overrideCustomerId, (object?)value))
                {
                    return;
                }
                this._overrideCustomerId = value;
                this.OnPropertyChanged(nameof(this.OverrideCustomerId));
            }
        }

        public string CopyArgumentTypeJson
        {
            get
            {
                return this._copyArgumentTypeJson;
            }
            set
            {
                // Same ordinal rule as EntityPassword.
                if (string.Equals(this._copyArgumentTypeJson, value, System.StringComparison.Ordinal))
                {
                    return;
                }
                this._copyArgumentTypeJson = value;
                this.OnPropertyChanged(nameof(this.CopyArgumentTypeJson));
            }
        }

        public bool OpenWithoutSaving
        {
            get
            {
                return this._openWithoutSaving;
            }
            set
            {
                if (this._openWithoutSaving == value)
                {
                    return;
                }
                this._openWithoutSaving = value;
                this.OnPropertyChanged(nameof(this.OpenWithoutSaving));
            }
        }

        /// <summary>
        /// The constructor assigns through the setters, but nothing can subscribe to
        /// PropertyChanged before construction ends, so those events reach no handler. Omitted
        /// arguments give CopyToExisting, no argument, no password, a non-selective copy and the
        /// default CustomCopyType.
        /// </summary>
        public CopyContext(Norrorel.Framework.ListObjects.IListObject sourceEntity, TDomainObject targetEntity, Norrorel.Framework.DomainObjectInterfaces.ICopyArgument copyArgument = null, Bestmix.Frontend.ViewModels.Wizard.Copy.CopyMethod copyMethod = Bestmix.Frontend.ViewModels.Wizard.Copy.CopyMethod.CopyToExisting, bool canChangeCustomer = false, string entityPassword = null, bool isSelectiveCopy = false, Bestmix.Domain.Enums.CustomCopyType customCopyType = default(Bestmix.Domain.Enums.CustomCopyType))
        {
            this.SourceEntity = sourceEntity;
            // TargetEntity is set before IsNewlyCreatedEntity and the flags. Nothing here reads it
            // back, and a null target is accepted.
            this.TargetEntity = targetEntity;
            this.CopyArgument = copyArgument;
            this.CopyMethod = copyMethod;
            // Every method except CopyToExisting, including CopyToNew, marks the target as newly
            // created.
            this.IsNewlyCreatedEntity = !(copyMethod == Bestmix.Frontend.ViewModels.Wizard.Copy.CopyMethod.CopyToExisting);
            // canChangeCustomer is stored unchanged, so passing true makes CustomerIsReadOnly
            // true.
            this.CustomerIsReadOnly = canChangeCustomer;
            this.EntityPassword = entityPassword;
            this.IsSelectiveCopy = isSelectiveCopy;
            this.CustomCopyType = customCopyType;
            // Serializes the argument's runtime Type object, not its property values. A null
            // argument leaves the JSON null.
            this.CopyArgumentTypeJson = copyArgument != null ? JsonExtensions.ToJson(((Norrorel.Framework.DomainObjectInterfaces.ICopyArgument)copyArgument).GetType()) : null;
        }

        /// <summary>
        /// Explicit implementation, reachable only through IHasEntity. It returns the same object
        /// as TargetEntity, typed as IDomainObject.
        /// </summary>
        Norrorel.Framework.DomainObjectInterfaces.IDomainObject Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions.IHasEntity.Entity
        {
            get
            {
                return (Norrorel.Framework.DomainObjectInterfaces.IDomainObject)this.TargetEntity;
            }
        }

        /// <summary>
        /// Typed counterpart of the property above. Both return TargetEntity, so both match the two
        /// Entity events raised by its setter.
        /// </summary>
        TDomainObject Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions.IHasEntity<TDomainObject>.Entity
        {
            get
            {
                return this.TargetEntity;
            }
        }

        /// <summary>
        /// The public setter lets pages override the value the constructor derived from CopyMethod.
        /// A real change notifies under its own name only.
        /// </summary>
        public bool IsNewlyCreatedEntity
        {
            get
            {
                return this._isNewlyCreatedEntity;
            }
            set
            {
                if (this._isNewlyCreatedEntity == value)
                {
                    return;
                }
                this._isNewlyCreatedEntity = value;
                this.OnPropertyChanged(nameof(this.IsNewlyCreatedEntity));
            }
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName supplies the property name when a caller omits it. Every call in this
        /// class passes a name explicitly.
        /// </summary>
        protected void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
        {
            // The null-conditional skips the call when there are no subscribers. Each call creates
            // new event args that carry the given name.
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
