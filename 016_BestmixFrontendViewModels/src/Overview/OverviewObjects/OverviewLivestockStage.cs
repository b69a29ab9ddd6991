/*
 * Keeps seven text fields and two timestamps for one overview entry, deriving from OverviewObject
 * to reuse its NotifyOfPropertyChange. Each setter is guarded: an unchanged value returns at once,
 * and a changed one is written to its field and then announced by property name. No constructor
 * runs any setup, so values stay null or DateTime.MinValue until assigned. The properties can be
 * set in any order because none reads another.
 */
using System;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Bestmix.Domain;

namespace Bestmix.Frontend.ViewModels.Overview.OverviewObjects
{
    public class OverviewLivestockStage : OverviewObject
    {
        private string code;
        private string description;
        private string extendedDescription;
        private string folderDisplayValue;
        private string modifiedByUserName;
        private DateTime modifiedOnLocalTime;
        private string createdByUserName;
        private DateTime createdOnLocalTime;
        private string debugValue;

        public string Code
        {
            get => code;

            set
            {
                // Ordinal comparison applies no culture rules and matches case exactly: "Stage"
                // over "stage" is a change, and so is null over "", while an identical string is
                // ignored.
                if (string.Equals(code, value, StringComparison.Ordinal)) return;
                code = value;
                // Placed after the assignment so that a handler querying Code mid-notification
                // gets the value just set.
                NotifyOfPropertyChange(nameof(Code));
            }
        }

        public string Description
        {
            get => description;

            set
            {
                if (string.Equals(description, value, StringComparison.Ordinal)) return;
                description = value;
                NotifyOfPropertyChange(nameof(Description));
            }
        }

        public string ExtendedDescription
        {
            get => extendedDescription;

            set
            {
                if (string.Equals(extendedDescription, value, StringComparison.Ordinal)) return;
                extendedDescription = value;
                NotifyOfPropertyChange(nameof(ExtendedDescription));
            }
        }

        public string FolderDisplayValue
        {
            get => folderDisplayValue;

            set
            {
                if (string.Equals(folderDisplayValue, value, StringComparison.Ordinal)) return;
                folderDisplayValue = value;
                NotifyOfPropertyChange(nameof(FolderDisplayValue));
            }
        }

        public string ModifiedByUserName
        {
            get => modifiedByUserName;

            set
            {
                if (string.Equals(modifiedByUserName, value, StringComparison.Ordinal)) return;
                modifiedByUserName = value;
                NotifyOfPropertyChange(nameof(ModifiedByUserName));
            }
        }

        public DateTime ModifiedOnLocalTime
        {
            get => modifiedOnLocalTime;

            set
            {
                // Comparison uses ticks only; a value with the same ticks but another Kind is
                // treated as unchanged, and its Kind is lost.
                if (DateTime.Equals(modifiedOnLocalTime, value)) return;
                modifiedOnLocalTime = value;
                NotifyOfPropertyChange(nameof(ModifiedOnLocalTime));
            }
        }

        public string CreatedByUserName
        {
            get => createdByUserName;

            set
            {
                if (string.Equals(createdByUserName, value, StringComparison.Ordinal)) return;
                createdByUserName = value;
                NotifyOfPropertyChange(nameof(CreatedByUserName));
            }
        }

        public DateTime CreatedOnLocalTime
        {
            get => createdOnLocalTime;

            set
            {
                // Starts at DateTime.MinValue, so assigning that value first does nothing.
                if (DateTime.Equals(createdOnLocalTime, value)) return;
                createdOnLocalTime = value;
                NotifyOfPropertyChange(nameof(CreatedOnLocalTime));
            }
        }

        public string DebugValue
        {
            get => debugValue;

            set
            {
                if (string.Equals(debugValue, value, StringComparison.Ordinal)) return;
                debugValue = value;
                // Only a different DebugValue reaches this call, so listeners get one notification
                // per real change.
                NotifyOfPropertyChange(nameof(DebugValue));
            }
        }
    }
}
