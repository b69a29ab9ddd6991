/*
 * Navigation-bar view model that first collects items in a flat list and then exposes either that
 * list or a grid tree through NavigationItems. Callers construct it, add entries with AddItem, and
 * call Build to wrap the list into NavigationItems. SetTreeContext instead replaces
 * NavigationItems with a grid tree that reuses the display token and image.
 * CreateForAllFolderTypes follows this sequence to add one entry for each folder-capable domain
 * type.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.Navigation;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Bestmix.Domain.DomainObjectInterfaces;

namespace Bestmix.Frontend.ViewModels.Common
{
    public class NavBarIndexViewModel : ViewModelBase
    {
        private readonly NorrorelImage _image;
        private NorrorelTranslateToken _displayTokenOverride;
        private NorrorelNavigationItemList _navigationItemList;
        private NorrorelNavigationItemCollection _navigationItems;

        /// <summary>
        /// The display token always comes from the override, so the override's setter raises
        /// notifications for both properties.
        /// </summary>
        public override NorrorelTranslateToken DisplayToken => DisplayTokenOverride;

        public NorrorelTranslateToken DisplayTokenOverride
        {
            get => _displayTokenOverride;
            set
            {
                if (Equals(_displayTokenOverride, value)) return;
                _displayTokenOverride = value;
                OnPropertyChanged(nameof(DisplayToken));
                OnPropertyChanged(nameof(DisplayTokenOverride));
            }
        }

        public NavBarIndexViewModel(NorrorelTranslateToken token, NorrorelImage image, ViewModelBase parent, NorrorelColor headerColor = null, NorrorelColor backgroundColor = null)
        {
            DisplayTokenOverride = token;
            _image = image;
            // The list starts empty and its header is hidden, and the token and image are also
            // shared with any tree built later.
            NavigationItemList = new NorrorelNavigationItemList(token, image, null, new List<NorrorelNavigationItem>());

            NavigationItemList.HeaderColor = headerColor;
            NavigationItemList.HeaderVisible = false;
            NavigationItemList.BackgroundColor = backgroundColor;
            SetParentConductor(parent);
        }

        public NorrorelNavigationItemList NavigationItemList
        {
            get => _navigationItemList;
            private set
            {
                if (Equals(_navigationItemList, value)) return;
                _navigationItemList = value;
                OnPropertyChanged(nameof(NavigationItemList));
            }
        }

        /// <summary>
        /// Stays null until Build or SetTreeContext runs, and whichever of the two is called last
        /// determines what is shown.
        /// </summary>
        public NorrorelNavigationItemCollection NavigationItems
        {
            get => _navigationItems;
            private set
            {
                if (Equals(_navigationItems, value)) return;
                _navigationItems = value;
                OnPropertyChanged(nameof(NavigationItems));
            }
        }

        /// <summary>
        /// Adds a navigation item to the list with a simple action selector.
        /// </summary>
        public NorrorelNavigationItem AddItem(
            NorrorelTranslateToken token,
            NorrorelImage image,
            Func<Task> selector)
        {
            // The framework's delegate receives the clicked item, but the wrapper ignores that
            // argument and just awaits the selector.
            var item = new NorrorelNavigationItem(token, image,
                async (NorrorelNavigationItemBase o) => { await selector(); });
            NavigationItemList.NavItems.Add(item);
            return item;
        }

        public void SetTreeContext(INorrorelGridContext context)
        {
            // Uses the current DisplayToken, and the grid context supplies the tree's contents.
            NavigationItems = new NorrorelNavigationItemCollection(
                new NorrorelNavigationItemGridTree(DisplayToken, _image, context));
        }

        public NavBarIndexViewModel Build()
        {
            // Clears the selection so that no entry starts out selected, then returns this to
            // allow chaining after construction.
            NavigationItemList.SelectedIndex = null;
            NavigationItems = new NorrorelNavigationItemCollection(NavigationItemList);
            return this;
        }

        /// <summary>
        /// Creates a NavBarIndexViewModel with entries for all folder-based domain types.
        /// Each item invokes the given callback with its domain object type.
        /// </summary>
        public static NavBarIndexViewModel CreateForAllFolderTypes(ViewModelBase parent, Func<Type, Task> navGroupSelected)
        {
            var navbar = new NavBarIndexViewModel(
                NorrorelTranslateToken.Navigation_FolderTypes,
                NorrorelImage.Folder,
                parent);

            var appCategories = NorrorelDomainCategory.GetAllApplicationCategories();
            // Flattens every application category into a single sequence of domain types.
            var folderTypes = appCategories.SelectMany(NorrorelDomainType.GetDomainTypesForDomainCategory);

            foreach (var domainType in folderTypes)
            {
                var domainObjectType = domainType.DomainObjectType;
                // Only types whose object type implements IHasFolder get an entry.
                if (!domainObjectType.Is<IHasFolder>())
                    continue;

                // domainObjectType is a fresh local in each iteration, so every lambda captures
                // its own type rather than the last one in the loop.
                navbar.AddItem(
                    NorrorelTranslateToken.Navigation_FoldersToken.WithParams(domainType.TranslateToken),
                    domainType.Image,
                    () => navGroupSelected(domainObjectType));
            }

            return navbar.Build();
        }
    }
}
