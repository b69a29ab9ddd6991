/*
 * Describes a navigation entry that carries a view model together with header and background
 * colours and a header-visibility flag. Each setter returns early on an equal value and otherwise
 * calls OnPropertyChanged. The constructor hands the token, image and optional tag to the base
 * item, then stores the view model.
 */
namespace Norrorel.Framework.Frontend.Classes.Navigation
{
    using NorrorelEnums;
    using Interfaces.ViewModels;

    public class NorrorelNavigationItemViewModel : NorrorelNavigationItemBase
    {
        private INorrorelViewModel _viewModel;
        /// <summary>
        /// Defaults match the sub-navigation item: Navigation_Header for the header, the default
        /// value for the background, and the header visible.
        /// </summary>
        private NorrorelColor _headerColor = NorrorelColor.Navigation_Header;
        private NorrorelColor _backgroundColor;
        private bool _headerVisible = true;

        public INorrorelViewModel ViewModel
        {
            get => _viewModel;
            set
            {
                // View models compare by reference unless their type overrides Equals, so
                // reassigning the same instance raises nothing.
                if (Equals(_viewModel, value))
                {
                    return;
                }
                
                _viewModel = value;
                OnPropertyChanged(nameof(ViewModel));
            }
        }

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

        public NorrorelNavigationItemViewModel(
            NorrorelTranslateToken token,
            NorrorelImage image,
            INorrorelViewModel viewmodel,
            object tag = null)
            : base(token, image, tag: tag)
        {
            ViewModel = viewmodel;
        }
    }
}
