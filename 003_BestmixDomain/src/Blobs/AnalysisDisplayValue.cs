/*
 * Carries one analysis value for display, together with facts about how it was stored. These are a
 * read-only flag, whether the value is on dry matter, whether it was actually persisted and with
 * what value, an overlay mode and an origin name. Setters skip unchanged values and raise
 * property-change notifications. Only a change of Value also calls the ParentNotifier callback,
 * which lets an owner learn of value edits without watching every property. AnalysisOrigin is
 * decoded from the stored origin name on each read, and every instance takes a sequence number
 * from a shared static counter that ToString shows.
 */
#pragma warning disable IDE1006 // "Naming rules violation is in een compilatie upgraden als een waarschuwing."
using System;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Bestmix.Domain.Enums;
using Newtonsoft.Json;
using Bestmix.Domain.NorrorelEnums;

namespace Bestmix.Domain.Blobs
{
    public class AnalysisDisplayValue : OverwritableObject, Norrorel.Framework.DomainObjectInterfaces.IMetaModelObject
    {
        #region Private Members

        /// <summary>
        /// Shared by all instances and incremented in the default constructor; _ref keeps this
        /// instance's number, so the first instance gets 1, the second 2, and so on.
        /// </summary>
        private static int _refcounter;
        private readonly int _ref;
        private Action _parentNotifier;
        private double? _value;
        private bool _isReadonly;
        private bool _isOnDryMatterValue;
        private bool _isActuallyPersistedInDatabase;
        private double? _actualPersistedValue;
        private AnalysisOverlayMode _overlayMode;
        private string? _analysisOriginName;

        #endregion Private Members

        public AnalysisDisplayValue()
        {
            #region Debugging
            _refcounter++;
            _ref = _refcounter;
            #endregion Debugging
        }

        /// <summary>
        /// Chains to the default constructor first, so the instance number is assigned before the
        /// dry-matter flag is set.
        /// </summary>
        public AnalysisDisplayValue(bool isOnDryMatterValue) : this()
        {
            IsOnDryMatterValue = isOnDryMatterValue;
        }

        [JsonIgnore]
        public Action ParentNotifier
        {
            get => _parentNotifier;

            set
            {
                // Delegate equality compares target and method, so assigning the same method on
                // the same object again is skipped.
                if (Equals(_parentNotifier, value))
                {
                    return;
                }

                _parentNotifier = value;
                NotifyOfPropertyChange(nameof(ParentNotifier));
            }
        }

        /// <summary>
        /// Without a parent callback, a value change only raises the property notification.
        /// </summary>
        private void NotifyParent()
        {
            ParentNotifier?.Invoke();
        }

        [DatabaseField]
        [FieldToken("Value")]
        [JsonProperty("Val")]
        public double? Value
        {
            get => _value;

            set
            {
                // Two nulls are equal but null and 0 are not, so clearing a stored 0 still
                // notifies the parent.
                if (Nullable.Equals(_value, value))
                {
                    return;
                }

                _value = value;
                NotifyOfPropertyChange(nameof(Value));
                // Runs after the property notification, so the parent already sees the new value
                // when it reacts.
                NotifyParent();
            }
        }

        /// <summary>
        /// Serialised to JSON but, unlike the neighbouring properties, not marked as a database
        /// field.
        /// </summary>
        [JsonProperty("IsRO")]
        public bool IsReadonly
        {
            get => _isReadonly;
            set
            {
                if (_isReadonly == value)
                {
                    return;
                }

                _isReadonly = value;
                NotifyOfPropertyChange(nameof(IsReadonly));
            }
        }

        [DatabaseField]
        [JsonProperty("IsOnDMVal")]
        public bool IsOnDryMatterValue
        {
            get => _isOnDryMatterValue;
            set
            {
                if (_isOnDryMatterValue == value)
                {
                    return;
                }

                _isOnDryMatterValue = value;
                NotifyOfPropertyChange(nameof(IsOnDryMatterValue));
            }
        }

        [DatabaseField]
        [Newtonsoft.Json.JsonProperty("IsActPersisted")]
        public bool IsActuallyPersistedInDatabase
        {
            get => _isActuallyPersistedInDatabase;
            set
            {
                if (_isActuallyPersistedInDatabase == value)
                {
                    return;
                }

                _isActuallyPersistedInDatabase = value;
                NotifyOfPropertyChange(nameof(IsActuallyPersistedInDatabase));
            }
        }

        /// <summary>
        /// Held apart from Value so the stored value can be shown even when Value differs; changes
        /// here do not call ParentNotifier.
        /// </summary>
        [DatabaseField]
        [FieldToken("Tooltip_ActuallySavedValue")]
        [JsonProperty("ActPersistedVal")]
        public double? ActualPersistedValue
        {
            get => _actualPersistedValue;
            set
            {
                if (Nullable.Equals(_actualPersistedValue, value))
                {
                    return;
                }

                _actualPersistedValue = value;
                NotifyOfPropertyChange(nameof(ActualPersistedValue));
            }
        }

        [DatabaseField]
        [JsonProperty("OvlMode")]
        public AnalysisOverlayMode OverlayMode
        {
            get => _overlayMode;
            set
            {
                if (_overlayMode == value)
                {
                    return;
                }

                _overlayMode = value;
                NotifyOfPropertyChange(nameof(OverlayMode));
            }
        }

        [JsonProperty("AON")]
        [DatabaseField]
        public string? AnalysisOriginName
        {
            get => _analysisOriginName;
            set
            {
                if (string.Equals(_analysisOriginName, value, StringComparison.Ordinal))
                {
                    return;
                }

                _analysisOriginName = value;
                // AnalysisOrigin is decoded from this name, so it is notified as well.
                NotifyOfPropertyChange(nameof(AnalysisOrigin));
                NotifyOfPropertyChange(nameof(AnalysisOriginName));
            }
        }

        [JsonIgnore]
        public BestmixAnalysisOrigin AnalysisOrigin => BestmixAnalysisOrigin.GetByName(AnalysisOriginName);

        public override string ToString()
        {
            // Includes the instance number, which tells apart instances that hold the same value.
            return $"_ref = {_ref}, Value={Value}, IsActuallyPersistedInDatabase={IsActuallyPersistedInDatabase}";
        }
    }
}
