/*
 * Represents one folder as a node of a displayed hierarchy through IDisplayHierarchical: its own
 * id, an optional parent id, a position among siblings, display text, an image and a translate
 * token. Each setter skips values equal to the current one and otherwise stores the value and
 * calls OnPropertyChanged with the property's name. ToString returns the extended display text, so
 * anything that formats the folder as a string shows that text.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Frontend.ViewModels.Base;
using System;

namespace Bestmix.Frontend.ViewModels.Overview.OverviewObjects
{
    public class OverviewFolder : OverviewObject, IDisplayHierarchical
    {
        private string _displayextendedvalue;
        public string DisplayExtendedValue
        {
            get { return _displayextendedvalue; }
            set
            {
                if (String.Equals(_displayextendedvalue, value))
                    return;

                _displayextendedvalue = value;
                OnPropertyChanged(nameof(DisplayExtendedValue));
            }
        }

        private NorrorelImage _image;
        public NorrorelImage Image
        {
            get { return _image; }
            set
            {
                // Object.Equals is used, so whether a new image counts as a change depends on
                // NorrorelImage's own equality.
                if (Equals(_image, value))
                    return;

                _image = value;
                OnPropertyChanged(nameof(Image));
            }
        }

        /// <summary>
        /// Starts at 0, so assigning 0 to a fresh folder stores nothing and raises no notification.
        /// </summary>
        private int _hierarchicalid;
        public int HierarchicalId
        {
            get { return _hierarchicalid; }
            set
            {
                if (_hierarchicalid == value)
                    return;

                _hierarchicalid = value;
                OnPropertyChanged(nameof(HierarchicalId));
            }
        }

        /// <summary>
        /// Nullable.Equals treats two nulls as equal and null versus a value as different, so going
        /// from null to 5 notifies, while null to null does not.
        /// </summary>
        private int? _parentid;
        public int? ParentId
        {
            get { return _parentid; }
            set
            {
                if (Nullable.Equals(_parentid, value))
                    return;

                _parentid = value;
                OnPropertyChanged(nameof(ParentId));
            }
        }

        /// <summary>
        /// Compared by plain integer equality, and it starts at 0 like HierarchicalId.
        /// </summary>
        private int _siblingposition;
        public int SiblingPosition
        {
            get { return _siblingposition; }
            set
            {
                if (_siblingposition == value)
                    return;

                _siblingposition = value;
                OnPropertyChanged(nameof(SiblingPosition));
            }
        }

        private NorrorelTranslateToken _displaytoken;
        public NorrorelTranslateToken DisplayToken
        {
            get { return _displaytoken; }
            set
            {
                // The static Equals returns true for the same reference, false when exactly one
                // side is null, and otherwise uses the token type's own Equals.
                if (Equals(_displaytoken, value))
                    return;

                _displaytoken = value;
                OnPropertyChanged(nameof(DisplayToken));
            }
        }

        public override string ToString()
        {
            // Returns null while DisplayExtendedValue has not been set.
            return DisplayExtendedValue;
        }
    }
}
