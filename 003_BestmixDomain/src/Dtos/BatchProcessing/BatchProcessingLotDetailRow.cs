/*
 * Holds one row of lot details in batch processing: the lot id, an optional status and three
 * dates. It also has a NoUpdateRights flag that drives a status label and icon. Each date is
 * stored as UTC and paired with a Local property that converts on every read and converts back on
 * write. This keeps binding to the local form and serializing the stored form in step. Lot and
 * Status are looked up from their ids on read and excluded from JSON, and each setter notifies the
 * properties computed from the value it changes.
 */
using Norrorel.Framework.NorrorelEnums;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.ListObjects.Procision;
using Bestmix.Domain.TranslateTokens;
using Newtonsoft.Json;
using System;


namespace Bestmix.Domain.Dtos.BatchProcessing
{
    public class BatchProcessingLotDetailRow : BatchProcessingRowBase
    {
        [JsonIgnore]
        public override string Id => LotId.ToString();

        private int lotId;
        public int LotId
        {
            get => lotId;
            set
            {
                if (lotId == value)
                    return;
                lotId = value;
                NotifyOfPropertyChange(nameof(Id));
                NotifyOfPropertyChange(nameof(Lot));
                NotifyOfPropertyChange(nameof(LotId));
            }
        }

        [JsonIgnore]
        public ListLot Lot => GetListObject<ListLot>(LotId, true);

        /// <summary>
        /// Gives a label only when update rights are missing, and null otherwise. StatusImage reads
        /// this to choose its icon.
        /// </summary>
        [JsonIgnore]
        public NorrorelTranslateToken StatusToken => NoUpdateRights ? BestmixToken.UILabel_NoUpdateRights : null;

        private bool noUpdateRights;
        public bool NoUpdateRights
        {
            get => noUpdateRights;
            set
            {
                if (noUpdateRights == value)
                    return;
                noUpdateRights = value;
                // StatusToken and StatusImage both depend on this flag, so both are notified along
                // with it.
                NotifyOfPropertyChange(nameof(StatusToken));
                NotifyOfPropertyChange(nameof(StatusImage));
                NotifyOfPropertyChange(nameof(NoUpdateRights));
            }
        }

        /// <summary>
        /// Shows Ok when no label applies, and Cancel when NoUpdateRights has set one.
        /// </summary>
        [JsonIgnore]
        public NorrorelImage StatusImage => StatusToken == null ? NorrorelImage.Ok : NorrorelImage.Cancel;

        /// <summary>
        /// StatusId is nullable, and it is passed to the lookup as it is, null included.
        /// </summary>
        [JsonIgnore]
        public ListStatus Status => GetListObject<ListStatus>(StatusId, true);

        private int? statusId;
        public int? StatusId
        {
            get => statusId;
            set
            {
                if (statusId == value)
                    return;
                statusId = value;
                NotifyOfPropertyChange(nameof(Status));
                NotifyOfPropertyChange(nameof(StatusId));
            }
        }

        private DateTime? _intakeDate;
        public DateTime? IntakeDate
        {
            get => _intakeDate;
            set
            {
                if (_intakeDate == value)
                    return;
                _intakeDate = value;
                // The local view is notified here, so changes made directly in UTC also refresh
                // bindings to the local time.
                NotifyOfPropertyChange(nameof(IntakeDateLocal));
                NotifyOfPropertyChange(nameof(IntakeDate));
            }
        }

        public DateTime? IntakeDateLocal
        {
            // DateTime.ToLocalTime treats a value of Unspecified kind as UTC, so the stored value
            // is read as UTC. At UTC+2, a stored 08:00 reads back as 10:00.
            get => IntakeDate?.ToLocalTime();
            set
            {
                // The comparison is done in local time before converting. The write goes through
                // IntakeDate so that its own equality check and notifications run. Setting 10:00
                // local at UTC+2 stores 08:00.
                if (IntakeDateLocal == value)
                    return;
                IntakeDate = value?.ToUniversalTime();
                NotifyOfPropertyChange(nameof(IntakeDateLocal));
            }
        }

        private DateTime? _availableDate;
        public DateTime? AvailableDate
        {
            get => _availableDate;
            set
            {
                if (_availableDate == value)
                    return;
                _availableDate = value;
                NotifyOfPropertyChange(nameof(AvailableDateLocal));
                NotifyOfPropertyChange(nameof(AvailableDate));
            }
        }

        public DateTime? AvailableDateLocal
        {
            // Uses the same UTC-to-local conversion as IntakeDateLocal.
            get => AvailableDate?.ToLocalTime();
            set
            {
                if (AvailableDateLocal == value)
                    return;
                // Storing through AvailableDate keeps the stored value in UTC and fires its
                // notifications.
                AvailableDate = value?.ToUniversalTime();
                NotifyOfPropertyChange(nameof(AvailableDateLocal));
            }
        }

        private DateTime? _shelfLifeDate;
        public DateTime? ShelfLifeDate
        {
            get => _shelfLifeDate;
            set
            {
                if (_shelfLifeDate == value)
                    return;
                _shelfLifeDate = value;
                NotifyOfPropertyChange(nameof(ShelfLifeDateLocal));
                NotifyOfPropertyChange(nameof(ShelfLifeDate));
            }
        }

        public DateTime? ShelfLifeDateLocal
        {
            // Uses the same UTC-to-local conversion as IntakeDateLocal, and the setter stores back
            // in UTC.
            get => ShelfLifeDate?.ToLocalTime();
            set
            {
                if (ShelfLifeDateLocal == value)
                    return;
                ShelfLifeDate = value?.ToUniversalTime();
                NotifyOfPropertyChange(nameof(ShelfLifeDateLocal));
            }
        }
    }
}
