/*
 * Holds one master row of the nutritional info settings: a multi-language description, an info
 * type name and a list of detail rows, plus an optional id and group id. The primary constructor
 * arguments go straight into backing fields and read-only properties without raising events. Each
 * setter returns early when the value is unchanged. Otherwise it stores the value and raises
 * events for the derived property and then for itself. The token and the typed info type are
 * recomputed from the stored values on every read.
 */
using System;
using System.Collections.Generic;
using Norrorel.Framework;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Blobs;
using Caliburn.Micro;
using Bestmix.Domain.NorrorelEnums;

namespace Bestmix.Frontend.ViewModels.Dtos.AdditionalNutritionalInformation
{
    /// <summary>
    /// The detail rows, entity id and group id are optional. With the defaults, DetailRows starts
    /// as null, and EntityId and GroupId are null for good, since they have no setters.
    /// </summary>
    public class NutritionalInfoSettingsMasterRow(MultiLanguageText infoDescription, string infoTypeName, List<NutritionalInfoSettingsDetailRow> detailRows = null,
            int? entityId = default, string groupId = null) : PropertyChangedBase
    {
        private MultiLanguageText _infoDescription = infoDescription;

        private string _infoTypeName = infoTypeName;

        private List<NutritionalInfoSettingsDetailRow> _detailRows = detailRows;
        public int? EntityId { get;} = entityId;

        public string GroupId { get; } = groupId;

        public MultiLanguageText InfoDescription
        {
            get => _infoDescription;
            set
            {
                // The == operator of MultiLanguageText decides whether an assignment counts as a
                // change; when it reports equal, no events fire.
                if (_infoDescription == value)
                {
                    return;
                }

                _infoDescription = value;
                OnPropertyChanged(new System.ComponentModel.PropertyChangedEventArgs(nameof(InfoDescriptionToken)));
                OnPropertyChanged(new System.ComponentModel.PropertyChangedEventArgs(nameof(InfoDescription)));
            }
        }

        /// <summary>
        /// When the description is null, the null-conditional passes null text to FromText instead
        /// of throwing.
        /// </summary>
        public NorrorelTranslateToken InfoDescriptionToken =>
            NorrorelTranslateToken.FromText(InfoDescription?.Text);

        public string InfoTypeName
        {
            get => _infoTypeName;
            set
            {
                if (string.Equals(_infoTypeName, value, StringComparison.Ordinal))
                {
                    return;
                }

                _infoTypeName = value;
                // InfoType has no setter, so this event is what tells bound views to read the
                // newly looked-up type.
                OnPropertyChanged(new System.ComponentModel.PropertyChangedEventArgs(nameof(InfoType)));
                OnPropertyChanged(new System.ComponentModel.PropertyChangedEventArgs(nameof(InfoTypeName)));
            }
        }

        public BestmixAdvancedNutritionalInformationType InfoType =>
            BestmixAdvancedNutritionalInformationType.GetByName(InfoTypeName);

        public List<NutritionalInfoSettingsDetailRow> DetailRows
        {
            get => _detailRows;
            set
            {
                // The static Equals treats the same list instance, or two nulls, as unchanged. A
                // new list with identical contents still raises the event. Adding items to the
                // current list raises nothing.
                if (Equals(_detailRows, value))
                {
                    return;
                }

                _detailRows = value;
                OnPropertyChanged(new System.ComponentModel.PropertyChangedEventArgs(nameof(DetailRows)));
            }
        }
    }
}
