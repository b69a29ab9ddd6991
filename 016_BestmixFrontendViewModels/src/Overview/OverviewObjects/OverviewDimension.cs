/*
 * Backs one dimension entry in an overview with bindable properties: a code, two descriptions, a
 * folder display value, the creating and modifying user names and times, and a debug value. Each
 * property keeps a private field. Its setter skips equal values and otherwise writes the field and
 * announces the change through NotifyOfPropertyChange inherited from OverviewObject. The members
 * and their checks match OverviewDeclarationSet one for one.
 */
using System;
using Norrorel.Framework.Frontend.ViewModels.Base;

namespace Bestmix.Frontend.ViewModels.Overview.OverviewObjects
{

    public class OverviewDimension : OverviewObject
    {
        private string code;
        public string Code
        {
            get => code;
            set
            {
                // An unchanged value ends the setter here: with Code at "D1", setting "D1" again
                // raises nothing, while "d1" is stored and notified because the comparison is
                // ordinal.
                if (string.Equals(code, value, StringComparison.Ordinal))
                {
                    return;
                }
                code = value;
                // nameof keeps the announced name in step with the property if it is renamed,
                // which a hard-coded string literal would not do.
                NotifyOfPropertyChange(nameof(Code));
            }
        }

        private string description;
        public string Description
        {
            get => description;
            set
            {
                if (string.Equals(description, value, StringComparison.Ordinal))
                {
                    return;
                }
                description = value;
                NotifyOfPropertyChange(nameof(Description));
            }
        }

        private string extendedDescription;
        public string ExtendedDescription
        {
            get => extendedDescription;
            set
            {
                if (string.Equals(extendedDescription, value, StringComparison.Ordinal))
                {
                    return;
                }
                extendedDescription = value;
                NotifyOfPropertyChange(nameof(ExtendedDescription));
            }
        }

        private string folderDisplayValue;
        public string FolderDisplayValue
        {
            get => folderDisplayValue;
            set
            {
                if (string.Equals(folderDisplayValue, value, StringComparison.Ordinal))
                {
                    return;
                }
                folderDisplayValue = value;
                NotifyOfPropertyChange(nameof(FolderDisplayValue));
            }
        }

        /// <summary>
        /// Both user-name fields are plain strings compared ordinally, so names differing only in
        /// letter case are treated as different values.
        /// </summary>
        private string modifiedByUserName;
        public string ModifiedByUserName
        {
            get => modifiedByUserName;
            set
            {
                if (string.Equals(modifiedByUserName, value, StringComparison.Ordinal))
                {
                    return;
                }
                modifiedByUserName = value;
                NotifyOfPropertyChange(nameof(ModifiedByUserName));
            }
        }

        private DateTime modifiedOnLocalTime;
        public DateTime ModifiedOnLocalTime
        {
            get => modifiedOnLocalTime;
            set
            {
                // Only the tick count is compared, so a change of Kind alone never reaches the
                // field; switching a time from Unspecified to Local with the same ticks keeps the
                // old value and raises nothing.
                if (DateTime.Equals(modifiedOnLocalTime, value))
                {
                    return;
                }
                modifiedOnLocalTime = value;
                NotifyOfPropertyChange(nameof(ModifiedOnLocalTime));
            }
        }

        private string createdByUserName;
        public string CreatedByUserName
        {
            get => createdByUserName;
            set
            {
                if (string.Equals(createdByUserName, value, StringComparison.Ordinal))
                {
                    return;
                }
                createdByUserName = value;
                NotifyOfPropertyChange(nameof(CreatedByUserName));
            }
        }

        private DateTime createdOnLocalTime;
        public DateTime CreatedOnLocalTime
        {
            get => createdOnLocalTime;
            set
            {
                if (DateTime.Equals(createdOnLocalTime, value))
                {
                    return;
                }
                createdOnLocalTime = value;
                NotifyOfPropertyChange(nameof(CreatedOnLocalTime));
            }
        }

        private string debugValue;
        public string DebugValue
        {
            get => debugValue;
            set
            {
                // A null DebugValue set over a null field returns here, since string.Equals treats
                // two nulls as equal; null over an empty string notifies.
                if (string.Equals(debugValue, value, StringComparison.Ordinal))
                {
                    return;
                }
                debugValue = value;
                NotifyOfPropertyChange(nameof(DebugValue));
            }
        }

    }
}
