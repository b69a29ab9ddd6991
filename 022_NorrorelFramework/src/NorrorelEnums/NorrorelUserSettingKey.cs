/*
 * Names the user settings that are stored for windows, dialogs, grids and other UI parts, each
 * tied to a category. Fixed keys are declared as static fields whose category is given by name in
 * an attribute. All other keys are built at run time by the GetOrCreateKey helpers from a type
 * name, a suffix and a category. GetOrCreateKey composes the full name, returns an existing key
 * with that name if there is one, and otherwise creates and adds a new one, so repeated calls with
 * the same inputs share one key. When no category is passed, the helpers take it from the type's
 * domain type, falling back to Uncategorized.
 */
using Norrorel.Framework.Attributes.EnumFieldAttributes;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DomainObjects;

namespace Norrorel.Framework.NorrorelEnums
{
    /// <summary>
    /// Carries a category through UserSettingCategory rather than a translate token.
    /// </summary>
    public class NorrorelUserSettingKey : NorrorelEnum, IHasUserSettingCategory
    {
        /// <summary>
        /// First part of every name built by GetOrCreateKey; the fixed keys declared below do not
        /// go through that method.
        /// </summary>
        public const string GenericPrefix = "Generic";

        /// <summary>
        /// Each attribute string is the field name of a NorrorelUserSettingCategory value, taken
        /// with nameof so that renaming a category field breaks the build instead of leaving a
        /// stale string.
        /// </summary>
        [UserSettingCategory(nameof(NorrorelUserSettingCategory.General))]
        public static NorrorelUserSettingKey NoSetting;

        [UserSettingCategory(nameof(NorrorelUserSettingCategory.General))]
        public static NorrorelUserSettingKey CommonOverview_GridLayout;

        [UserSettingCategory(nameof(NorrorelUserSettingCategory.General))]
        public static NorrorelUserSettingKey MostRecentSelectedFolder;

        [UserSettingCategory(nameof(NorrorelUserSettingCategory.General))]
        public static NorrorelUserSettingKey ApplicationSettings_LoginSettings;

        [UserSettingCategory(nameof(NorrorelUserSettingCategory.General))]
        public static NorrorelUserSettingKey ApplicationSettings_TenantsCache;

        [UserSettingCategory(nameof(NorrorelUserSettingCategory.General))]
        public static NorrorelUserSettingKey PermissionSet_FunctionPermissionsGrid;

        [UserSettingCategory(nameof(NorrorelUserSettingCategory.General))]
        public static NorrorelUserSettingKey PermissionSet_SecurityPropertyPermissionsGrid;

        [UserSettingCategory(nameof(NorrorelUserSettingCategory.General))]
        public static NorrorelUserSettingKey SecurityRole_SecurityPropertyPermissionsGrid;

        [UserSettingCategory(nameof(NorrorelUserSettingCategory.General))]
        public static NorrorelUserSettingKey PermissionSet_Dock;

        [UserSettingCategory(nameof(NorrorelUserSettingCategory.General))]
        public static NorrorelUserSettingKey DeleteConfirmation_Window;

        [UserSettingCategory(nameof(NorrorelUserSettingCategory.General))]
        public static NorrorelUserSettingKey DeleteConfirmationLayoutControl;

        [UserSettingCategory(nameof(NorrorelUserSettingCategory.General))]
        public static NorrorelUserSettingKey DeleteConfirmationEntitiesGrid;

        [UserSettingCategory(nameof(NorrorelUserSettingCategory.General))]
        public static NorrorelUserSettingKey DeleteConfirmationRelationsGrid;

        [UserSettingCategory(nameof(NorrorelUserSettingCategory.General))]
        public static NorrorelUserSettingKey LocaleEdit_GridLayout;

        [UserSettingCategory(nameof(NorrorelUserSettingCategory.General))]
        public static NorrorelUserSettingKey LocaleEdit_Dialog;

        [UserSettingCategory(nameof(NorrorelUserSettingCategory.General))]
        public static NorrorelUserSettingKey FilterEditor_Dialog;

        [UserSettingCategory(nameof(NorrorelUserSettingCategory.General))]
        public static NorrorelUserSettingKey Login_Dialog;

        [UserSettingCategory(nameof(NorrorelUserSettingCategory.General))]
        public static NorrorelUserSettingKey ShowWhereReferenced_Dialog;

        [UserSettingCategory(nameof(NorrorelUserSettingCategory.General))]
        public static NorrorelUserSettingKey SelectFromList_Dialog;

        [UserSettingCategory(nameof(NorrorelUserSettingCategory.General))]
        public static NorrorelUserSettingKey CopyToExisting_Dialog;

        [UserSettingCategory(nameof(NorrorelUserSettingCategory.General))]
        public static NorrorelUserSettingKey Replace_Dialog;

        [UserSettingCategory(nameof(NorrorelUserSettingCategory.General))]
        public static NorrorelUserSettingKey DebugTrace_Window;

        [UserSettingCategory(nameof(NorrorelUserSettingCategory.General))]
        public static NorrorelUserSettingKey ChangeCode_Dialog;

        [UserSettingCategory(nameof(NorrorelUserSettingCategory.General))]
        public static NorrorelUserSettingKey LastEntitiesSelection;

        /// <summary>
        /// These six keys, from here through WorkingDataset_CurrentDataLanguageId, are the only
        /// fixed keys outside General: three in ColorSettings and one each in Layout, DataLanguage
        /// and WorkingDataSet.
        /// </summary>
        [UserSettingCategory(nameof(NorrorelUserSettingCategory.ColorSettings))]
        public static NorrorelUserSettingKey TreeGridColor_LevelHighlightEvenRow;

        [UserSettingCategory(nameof(NorrorelUserSettingCategory.ColorSettings))]
        public static NorrorelUserSettingKey TreeGridColor_LevelHighlightAlternateRow;

        [UserSettingCategory(nameof(NorrorelUserSettingCategory.ColorSettings))]
        public static NorrorelUserSettingKey TreeGridColor_ApplyItemsPerLevelColorRows;

        [UserSettingCategory(nameof(NorrorelUserSettingCategory.Layout))]
        public static NorrorelUserSettingKey ButtonBar_ShowMiniButtons;

        [UserSettingCategory(nameof(NorrorelUserSettingCategory.DataLanguage))]
        public static NorrorelUserSettingKey DataLanguage_Edit_HeaderGroupBox;

        /// <summary>
        /// NorrorelWorkingDatasetKey.CurrentDataLanguageId refers to this field by nameof.
        /// </summary>
        [UserSettingCategory(nameof(NorrorelUserSettingCategory.WorkingDataSet))]
        public static NorrorelUserSettingKey WorkingDataset_CurrentDataLanguageId;

        [UserSettingCategory(nameof(NorrorelUserSettingCategory.General))]
        public static NorrorelUserSettingKey AskPassword_Dialog;

        [UserSettingCategory(nameof(NorrorelUserSettingCategory.General))]
        public static NorrorelUserSettingKey ApplicationZoom;

        [UserSettingCategory(nameof(NorrorelUserSettingCategory.General))]
        public static NorrorelUserSettingKey PdfViewerZoom;

        [UserSettingCategory(nameof(NorrorelUserSettingCategory.General))]
        public static NorrorelUserSettingKey ReportDesigner;

        [UserSettingCategory(nameof(NorrorelUserSettingCategory.General))]
        public static NorrorelUserSettingKey FolderNavigationViewFolderContext;

        [UserSettingCategory(nameof(NorrorelUserSettingCategory.General))]
        public static NorrorelUserSettingKey FolderNavigationViewSelectionsAndQueryDefinitionsKey;

        [UserSettingCategory(nameof(NorrorelUserSettingCategory.General))]
        public static NorrorelUserSettingKey RecipeChangeCompositionProportionally_Dialog;

        [UserSettingCategory(nameof(NorrorelUserSettingCategory.General))]
        public static NorrorelUserSettingKey ReasonForChange_Dialog;

        [UserSettingCategory(nameof(NorrorelUserSettingCategory.General))]
        public static NorrorelUserSettingKey SelectProductFromList_Dialog;

        /// <summary>
        /// Set explicitly for every key created in GetOrCreateKey.
        /// </summary>
        public NorrorelUserSettingCategory UserSettingCategory { get; set; }

        /// <summary>
        /// For a type named Customer whose domain type has a category with Name General, this
        /// builds "Customer_Overview_Grid" and the key "Generic_General_Customer_Overview_Grid".
        /// Passing a category replaces General in that name, which gives a separate key. The
        /// helpers below differ only in their suffix.
        /// </summary>
        public static NorrorelUserSettingKey GetOrCreateKeyForOverviewGrid<T>(NorrorelUserSettingCategory? category = null) => GetOrCreateKey(category ?? GetCategory<T>(), $"{typeof(T).Name}_Overview_Grid");

        public static NorrorelUserSettingKey GetOrCreateKeyForEditDock<T>(NorrorelUserSettingCategory? category = null) => GetOrCreateKey(category ?? GetCategory<T>(), $"{typeof(T).Name}_Edit_Dock");

        public static NorrorelUserSettingKey GetOrCreateKeyForEditWindow<T>(NorrorelUserSettingCategory? category = null) => GetOrCreateKey(category ?? GetCategory<T>(), $"{typeof(T).Name}_Edit_Window");

        public static NorrorelUserSettingKey GetOrCreateKeyForEditGridLayout<T>(NorrorelUserSettingCategory? category = null) => GetOrCreateKey(category ?? GetCategory<T>(), $"{typeof(T).Name}_Edit_GridLayout");

        /// <summary>
        /// Takes a runtime Type and looks up no domain type. Without an explicit category, the key
        /// is therefore always filed under Uncategorized.
        /// </summary>
        public static NorrorelUserSettingKey GetOrCreateKeyForDialog(Type dialogType, NorrorelUserSettingCategory? category = null) => GetOrCreateKey(category ?? NorrorelUserSettingCategory.Uncategorized, $"{dialogType.Name}_Dialog");

        public static NorrorelUserSettingKey GetOrCreateKeyForLookupEdit<T>(NorrorelUserSettingCategory? category = null) => GetOrCreateKey(category ?? GetCategory<T>(), $"{typeof(T).Name}_LookupEdit");

        public static NorrorelUserSettingKey GetOrCreateKeyForLookupEditGrid<T>(NorrorelUserSettingCategory? category = null) => GetOrCreateKey(category ?? GetCategory<T>(), $"{typeof(T).Name}_LookupEdit_Grid");

        public static NorrorelUserSettingKey GetOrCreateKeyForDeleteConfirmationGrid<T>(NorrorelUserSettingCategory? category = null) => GetOrCreateKey(category ?? GetCategory<T>(), $"{typeof(T).Name}_DeleteConfirmation_Grid");

        /// <summary>
        /// Overload for callers that hold a NorrorelDomainType instead of a type argument.
        /// domainType must be non-null because its Name forms the key even when a category is
        /// given.
        /// </summary>
        public static NorrorelUserSettingKey GetOrCreateKeyForDeleteConfirmationGrid(NorrorelDomainType domainType, NorrorelUserSettingCategory? category = null) => GetOrCreateKey(category ?? GetCategory(domainType), $"{domainType.Name}_DeleteConfirmation_Grid");

        /// <summary>
        /// Each flag combination gives its own stored layout. Customer with multiSelectMode and
        /// folderNavHidden both true builds "Customer_SelectFromList_Multi_GridLayout_noFolNav",
        /// while all flags off gives "Customer_SelectFromList_Single_GridLayout". The Single or
        /// Multi part is always present; the two hidden flags add a suffix only when true.
        /// </summary>
        public static NorrorelUserSettingKey GetOrCreateKeyForSelectFromListGridLayout<T>(bool multiSelectMode, NorrorelUserSettingCategory? category = null, bool folderNavHidden = false, bool selectedItemsHidden = false)
            => GetOrCreateKey(category ?? GetCategory<T>(), $"{typeof(T).Name}_SelectFromList_{(multiSelectMode ? "Multi" : "Single")}_GridLayout{(folderNavHidden ? "_noFolNav" : "")}{(selectedItemsHidden ? "_noSelItems" : "")}");

        /// <summary>
        /// Same scheme as the select-from-list variant but with "SelectFromOverview" in the name,
        /// so the two dialogs keep separate layouts for the same type.
        /// </summary>
        public static NorrorelUserSettingKey GetOrCreateKeyForSelectFromOverviewGridLayout<T>(bool multiSelectMode, NorrorelUserSettingCategory? category = null, bool folderNavHidden = false, bool selectedItemsHidden = false)
            => GetOrCreateKey(category ?? GetCategory<T>(), $"{typeof(T).Name}_SelectFromOverview_{(multiSelectMode ? "Multi" : "Single")}_GridLayout{(folderNavHidden ? "_noFolNav" : "")}{(selectedItemsHidden ? "_noSelItems" : "")}");

        /// <summary>
        /// Maps T to its domain type; if that lookup gives null, the overload below returns
        /// Uncategorized.
        /// </summary>
        protected static NorrorelUserSettingCategory GetCategory<T>() => GetCategory(NorrorelDomainType.GetByType(typeof(T)));

        protected static NorrorelUserSettingCategory GetCategory(NorrorelDomainType domainType)
        {
            // A missing domain type leaves no category to inherit, so the key falls back to
            // Uncategorized.
            if (domainType == null)
                return NorrorelUserSettingCategory.Uncategorized;
            return domainType.UserSettingCategory;
        }

        /// <summary>
        /// Shorthand that files the key under Uncategorized.
        /// </summary>
        public static NorrorelUserSettingKey GetOrCreateKey(string name) => GetOrCreateKey(NorrorelUserSettingCategory.Uncategorized, name);

        /// <summary>
        /// category must be non-null, since its Name is read to build the key.
        /// </summary>
        public static NorrorelUserSettingKey GetOrCreateKey(NorrorelUserSettingCategory category, string name)
        {
            // The category is part of the name, so the same name under two categories yields two
            // distinct keys.
            var combinedName = $"{GenericPrefix}_{category.Name}_{name}";
            // Looking up first makes repeated calls return the existing instance instead of adding
            // a second key with the same name.
            var key = GetByName(combinedName);
            if (key != null)
                return key;

            key = new NorrorelUserSettingKey()
            {
                Name = combinedName,
                UserSettingCategory = category
            };

            // Adds the new key to this enum's values; the lookup above depends on this to return
            // the same instance on the next call.
            AddEnum(key);

            return key;
        }

        /// <summary>
        /// Returns null when no key has that name; generated keys must be looked up by their full
        /// combined name.
        /// </summary>
        public static NorrorelUserSettingKey? GetByName(string name) => GetByName<NorrorelUserSettingKey>(name);

        public static List<NorrorelUserSettingKey> GetAll() => GetAll<NorrorelUserSettingKey>();
    }
}
