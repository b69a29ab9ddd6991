/*
 * Describes a navigation entry that groups further navigation items under a header. It has header
 * and background colours, a header-visibility flag and a flag for separating the sub-items. Each
 * setter returns early on an equal value and otherwise calls OnPropertyChanged. The constructor
 * always wraps the given items in a new NorrorelNavigationItemCollection, so SubNavigationItems
 * holds a collection object even when the caller passes none.
 */
namespace Norrorel.Framework.Frontend.Classes.Navigation
{
    using System.Collections.Generic;
    using NorrorelEnums;

    public class NorrorelNavigationItemSubNavigation : NorrorelNavigationItemBase
    {
        /// <summary>
        /// The header colour starts as Navigation_Header, while the background colour keeps its
        /// default until it is set.
        /// </summary>
        private NorrorelColor _headerColor = NorrorelColor.Navigation_Header;
        private NorrorelColor _backgroundColor;
        /// <summary>
        /// The header starts visible.
        /// </summary>
        private bool _headerVisible = true;
        private NorrorelNavigationItemCollection _subNavigationItems;
        private bool _separateSubItems;

        public NorrorelColor HeaderColor
        {
            get => _headerColor;
            set
            {
                if (Equals(_headerColor, value))
                {
                    return;
                }
                
                _headerColor = value;
                OnPropertyChanged(nameof(HeaderColor));
            }
        }

        public NorrorelColor BackgroundColor
        {
            get => _backgroundColor;
            set
            {
                if (Equals(_backgroundColor, value))
                {
                    return;
                }
                
                _backgroundColor = value;
                OnPropertyChanged(nameof(BackgroundColor));
            }
        }

        public bool HeaderVisible
        {
            get => _headerVisible;
            set
            {
                if (_headerVisible == value)
                {
                    return;
                }

                _headerVisible = value;
                OnPropertyChanged(nameof(HeaderVisible));
            }
        }

        public NorrorelNavigationItemCollection SubNavigationItems
        {
            get => _subNavigationItems;
            set
            {
                if (Equals(_subNavigationItems, value))
                {
                    return;
                }

                _subNavigationItems = value;
                OnPropertyChanged(nameof(SubNavigationItems));
            }
        }

        public bool SeparateSubItems
        {
            get => _separateSubItems;
            set
            {
                if (_separateSubItems == value)
                {
                    return;
                }

                _separateSubItems = value;
                OnPropertyChanged(nameof(SeparateSubItems));
            }
        }

        public NorrorelNavigationItemSubNavigation(
            NorrorelTranslateToken token,
            NorrorelImage image,
            IList<NorrorelNavigationItemBase> subNavigationItems = null,
            bool separateSubItems = false)
            : base(token, image)
        {
            // The argument may be null, in which case it is handed unchanged to the collection's
            // constructor.
            SubNavigationItems = new NorrorelNavigationItemCollection(subNavigationItems);
            SeparateSubItems = separateSubItems;
        }
    }
}
