/*
 * Holds nine display values, seven strings including Enumber and two DateTime stamps, each kept in
 * a private field. Each setter compares the new value with the stored one, returns on a match, and
 * otherwise updates the field and passes the property's name to the inherited
 * NotifyIfPropertyHasChanged. The properties do not depend on each other, so the order in which
 * they are set does not matter.
 */
using Bestmix.Frontend.ViewModels.Common;
using System;

namespace Bestmix.Frontend.ViewModels.Overview.OverviewObjects
{
    /// <summary>
    /// Translates domain object DeclarationIngredient to a (read-only) view model. 
    /// </summary>
    public class OverviewDeclarationIngredient : Norrorel.Framework.Frontend.ViewModels.Base.OverviewObject
    {
        /// <summary>
        /// String fields start as null and DateTime fields at DateTime.MinValue; writing those
        /// defaults to a new object changes nothing and reports nothing.
        /// </summary>
        private string _Code;
        private string _Description;
        private string _FolderDisplayValue;
        private string _Enumber;
        private string _ModifiedByUserName;
        private DateTime _ModifiedOnLocalTime;
        private string _CreatedByUserName;
        private DateTime _CreatedOnLocalTime;
        private string _DebugValue;

        public string Code
        {
            get => _Code;
            set
            {
               if (string.Equals(_Code, value, StringComparison.Ordinal)) return;
               _Code = value;
               NotifyIfPropertyHasChanged(nameof(Code));
            }
        }

        public string Description
        {
            get => _Description;
            set
            {
               if (string.Equals(_Description, value, StringComparison.Ordinal)) return;
               _Description = value;
               NotifyIfPropertyHasChanged(nameof(Description));
            }
        }

        public string FolderDisplayValue
        {
            get => _FolderDisplayValue;
            set
            {
               if (string.Equals(_FolderDisplayValue, value, StringComparison.Ordinal)) return;
               _FolderDisplayValue = value;
               NotifyIfPropertyHasChanged(nameof(FolderDisplayValue));
            }
        }

        public string Enumber
        {
            get => _Enumber;
            set
            {
               // Ordinal comparison is exact and case-sensitive, so values differing only in
               // letter case or trailing spaces count as changes.
               if (string.Equals(_Enumber, value, StringComparison.Ordinal)) return;
               _Enumber = value;
               // Reached only after a real change has been written, so each call matches one
               // stored new value.
               NotifyIfPropertyHasChanged(nameof(Enumber));
            }
        }

        public string ModifiedByUserName
        {
            get => _ModifiedByUserName;
            set
            {
               if (string.Equals(_ModifiedByUserName, value, StringComparison.Ordinal)) return;
               _ModifiedByUserName = value;
               NotifyIfPropertyHasChanged(nameof(ModifiedByUserName));
            }
        }

        public DateTime ModifiedOnLocalTime
        {
            get => _ModifiedOnLocalTime;
            set
            {
               // DateTime.Equals ignores Kind and compares ticks, so a same-tick value of another
               // Kind is dropped and the stored Kind remains.
               if (DateTime.Equals(_ModifiedOnLocalTime, value)) return;
               _ModifiedOnLocalTime = value;
               NotifyIfPropertyHasChanged(nameof(ModifiedOnLocalTime));
            }
        }

        public string CreatedByUserName
        {
            get => _CreatedByUserName;
            set
            {
               if (string.Equals(_CreatedByUserName, value, StringComparison.Ordinal)) return;
               _CreatedByUserName = value;
               NotifyIfPropertyHasChanged(nameof(CreatedByUserName));
            }
        }

        public DateTime CreatedOnLocalTime
        {
            get => _CreatedOnLocalTime;
            set
            {
               // Any tick difference, however small, is stored and reported.
               if (DateTime.Equals(_CreatedOnLocalTime, value)) return;
               _CreatedOnLocalTime = value;
               NotifyIfPropertyHasChanged(nameof(CreatedOnLocalTime));
            }
        }

        public string DebugValue
        {
            get => _DebugValue;
            set
            {
               // Repeating the same text returns before any call, so unchanged refreshes stay
               // silent.
               if (string.Equals(_DebugValue, value, StringComparison.Ordinal)) return;
               _DebugValue = value;
               NotifyIfPropertyHasChanged(nameof(DebugValue));
            }
        }
    }
}
