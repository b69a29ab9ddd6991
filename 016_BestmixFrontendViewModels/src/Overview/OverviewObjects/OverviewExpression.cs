/*
 * Exposes one expression's overview data as observable properties over OverviewObject, with the
 * same nine members and the same guarded setters as OverviewDeclarationSet. A setter that receives
 * the value it already holds returns immediately. Any other value is written to the backing field
 * and then reported through NotifyOfPropertyChange with the property's name. Strings are compared
 * ordinally and timestamps with DateTime.Equals.
 */
using System;
using Norrorel.Framework.Frontend.ViewModels.Base;

namespace Bestmix.Frontend.ViewModels.Overview.OverviewObjects
{

    public class OverviewExpression : OverviewObject
    {
        private string code;
        public string Code
        {
            get => code;
            set
            {
                // Case and culture play no part: "X1" and "x1" differ and notify, while "X1" set
                // twice raises one notification at most.
                if (string.Equals(code, value, StringComparison.Ordinal))
                {
                    return;
                }
                code = value;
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
                // Written only after the equality test fails, so the field holds the value that is
                // about to be reported through NotifyOfPropertyChange.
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
        /// Both user names accept null, empty or any text unchanged; the setter neither trims nor
        /// validates.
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
                // Equality is by ticks alone, so a Local value replacing an Unspecified one with
                // the same ticks is ignored and the old Kind remains.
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

        /// <summary>
        /// Holds its own DateTime copy, which defaults to DateTime.MinValue until first assigned.
        /// </summary>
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
                if (string.Equals(debugValue, value, StringComparison.Ordinal))
                {
                    return;
                }
                debugValue = value;
                // Because notification follows the write, a handler that sets DebugValue back to
                // the same text from inside the notification hits the early return and does not
                // recurse.
                NotifyOfPropertyChange(nameof(DebugValue));
            }
        }

    }
}
