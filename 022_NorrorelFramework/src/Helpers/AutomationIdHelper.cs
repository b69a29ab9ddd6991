using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Extensions;


namespace Norrorel.Framework.Helpers;

/// <summary>
/// Builds automation ids from token values or type names joined to fixed keywords by an underscore.
/// UI tests find controls by these exact strings, so changing a keyword, the separator or the order
/// of parts changes the ids they expect.
/// </summary>
public static class AutomationIdHelper
{
    #region TokenNames that are used by UI tests or by $NorrorelLocalizationTokenGenerator
    /// <summary>
    /// Changing this token name will affect the Norrorel ui tests - also because TryGetValue from NorrorelTranslateTokens is being called in the api's Startup.cs
    /// </summary>
    public static string UiTestMode => "UITestMode";
    /// <summary>
    /// Changing this token name will affect the Norrorel ui tests if we change the automation id
    /// </summary>
    public static string StartApplicationTokenName => "Start application";
    /// <summary>
    /// Changing this token name will affect the Norrorel ui tests if we change the automation id
    /// </summary>
    public static string CancelTokenName => "Cancel";
    /// <summary>
    /// Changing this token name will affect the Norrorel ui tests if we change the automation id
    /// </summary>
    public static string TenantTokenName => "Tenant";
    /// <summary>
    /// Changing this token name will affect the Norrorel ui tests if we change the automation id
    /// </summary>
    public static string SubscriptionPlanTokenName => "Subscription plan";
    /// <summary>
    /// Changing this token name will affect the Norrorel ui tests if we change the automation id
    /// </summary>
    public static string ServerTokenName => "Server";
    /// <summary>
    /// Changing this token name will affect the ToonOrchestrator
    /// </summary>
    public static string RowDataRowBindingPrefix => "RowData.Row.";
    #endregion TokenNames that are used by UI tests or by $NorrorelLocalizationTokenGenerator

    /// <summary>
    /// Returned by PrepareTokenValue for a null value, so overview, edit view and tab ids still get
    /// a non-empty first part.
    /// </summary>
    private static string ParsingError => "#AutomationIDParsingError#";
    private static string GenericKeyword => "Generic";

    /// <summary>
    /// Also replaces the domain key separator, so key fields and keyword parts end up split by the
    /// same character.
    /// </summary>
    private static string Separator => "_";
    /// <summary>
    /// Two adjacent domain key separators mean an empty key field.
    /// </summary>
    private static string DoubleDks => Constants.DOMAINKEYSEPARATOR + Constants.DOMAINKEYSEPARATOR;
    /// <summary>
    /// Keeps a separator on both sides, so the fields around the empty one stay apart.
    /// </summary>
    private static string NullReplacer => Constants.DOMAINKEYSEPARATOR + "Null" + Constants.DOMAINKEYSEPARATOR;

    private static string NavigationKeyword => "Navigation";
    private static string WizardKeyword => "Wizard";
    private static string DialogKeyword => "Dialog";
    private static string WindowKeyword => "Window";
    private static string ViewModelKeyword => "ViewModel";
    private static string RowKeyword => "Row";
    private static string ActionKeyword => "Action";
    private static string FolderKeyword => "Folder";
    private static string NavigationTabKeyword => "NavigationTab";
    private static string TabKeyword => "Tab";
    private static string SubTabKeyword => "SubTab";
    private static string OverviewTabKeyword => "OverviewTab";
    private static string OverviewKeyword => "Overview";
    private static string EditViewKeyword => "Editview";
    private static string FolderNavigationViewKeyword => "FolderNavigationView";
    private static string FolderNavigationRootFolderKeyword => "FolderNavigationRootFolder";
    private static string FolderNavigationUserFoldersKeyword => "FolderNavigationUserFolders";
    private static string NorrorelRoundedButtonKeyword => "NorrorelRoundedButton";
    private static string BarButtonKeyword => "BarButton";
    private static string ToolBarKeyword => "ToolBar";
    private static string NorrorelGridControlKeyword => "NorrorelGridControl";
    private static string ToggleSwitchKeyword => "ToggleSwitch";
    private static string FilterControlKeyword => "FilterControl";
    private static string TileKeyword => "Tile";
    private static string InformationOnTopKeyword => "InformationOnTop";
    private static string ValueKeyword => "Value";
    private static string LabelKeyword => "Label";
    private static string UnitKeyword => "Unit";
    private static string WdsKeyword => "Wds";
    /// <summary>
    /// Yields "TreeList_CheckEdit", which is appended to a row id after another separator.
    /// </summary>
    private static string TreeListCheckEditKeyWord => "TreeList" + Separator + "CheckEdit";

    public static string PartEditorId = "PART_Editor";

    /// <summary>
    /// Removes the tilde and the suffix (which usually would be the number of generic type parameters of the type in question)  from the full name of a type
    /// </summary>
    /// <remarks>Also works on already extracted type name strings</remarks>
    /// <example>"Project`16" becomes "Project"</example>
    private static string? RemoveGenericsIndexing(this string str)
    {
        // Null or whitespace input comes back unchanged, which is why the result is nullable.
        if (string.IsNullOrWhiteSpace(str))
            return str;

        // Cuts at the first backtick, so for a generic full name the bracketed type arguments are
        // dropped as well.
        int tildeIndex = str.IndexOf('`');
        if (tildeIndex >= 0)
            return str[..tildeIndex];

        return str;
    }

    /// <summary>
    /// Removes all unnecesary substrings from a type full name
    /// </summary>
    private static string? RemoveSubstrings(this string str, params string[] substrings)
    {
        if (string.IsNullOrWhiteSpace(str))
            return str;

        string ret = str;
        // Each substring is removed everywhere, in argument order, in one sweep. A removal can
        // join text into an earlier substring, and that substring is not removed again. With
        // ViewModel, Dialog, Window, "ViewDialogModel" becomes "ViewModel".
        foreach (string i in substrings)
            ret = ret.Replace(i, string.Empty);

        return ret;
    }

    /// <summary>
    /// NOTE: This will not keep any camel case written in the original string, e.g. ('PPXPortalDataDatamodel' becomes ('PpxPortalDataDatamodel'))
    /// </summary>
    private static string? PascalCase(this string str)
    {
        if (string.IsNullOrWhiteSpace(str))
            return str;

        // Splits on spaces only and drops empty pieces, so double spaces leave no trace. Only the
        // first character of each word is upper-cased and the rest is kept as is, so "test detail"
        // becomes "TestDetail".
        IEnumerable<string> words = str.Split(' ').Where(x => x.Length > 0)
            .Select(x => char.ToUpper(x[0]) + (x.Length > 1 ? x[1..] : string.Empty));


        return string.Join(string.Empty, words);
    }

    /// <summary>
    /// Ten empty arguments cover placeholders {0} to {9}. A higher index or an unmatched brace
    /// makes string.Format throw FormatException, and escaped braces come out single.
    /// </summary>
    static object[] EmptyStrArray => [.. Enumerable.Range(0, 10).Select(x => string.Empty)];

    /// <summary>
    /// Removes indexed placeholders from translated label values, e.g. "Searching {0} files {1} with word {2}" becomes "Searching  files  with word"
    /// </summary>
    private static string RemoveLabelParameterPlaceholders(this string stringWithPlaceholders) => string.Format(stringWithPlaceholders, EmptyStrArray);

    /// <summary>
    /// Removes dashes, underscores, vertical bars, slashes, semicolons and colons from the beginning and end of a sentence
    /// </summary>
    private static string? TrimPunctuationMarks(this string? stringToTrim) => stringToTrim?.Trim('-', '_', '|', '/', '\\', ';', ':', ' ');

    /// <summary>
    /// Prepares a token's translated value to be used as part of an automation id by removing formatting placeholders and trailing punctuation marks
    /// </summary>
    private static string? PrepareTokenValue(this string? translateTokenValue) => translateTokenValue?.RemoveLabelParameterPlaceholders()?.TrimPunctuationMarks()?.PascalCase() ?? ParsingError;

    /// <summary>
    /// Prepares a <see cref="ProjectEntity"/>'s domain key by replacing null fields, removing the '$DK:' prefix and replacing the domain key separator character
    /// </summary>
    private static string? PrepareDomainKey(this string? domainKey)
    {
        // A null key gives null, which the interpolating callers render as nothing, e.g.
        // "Project__Row".
        if (domainKey is null)
            return null;

        // Make null domain key fields readable
        string? noNullStr = domainKey.ReplaceNullDomainKeyFieldsWithNullStr();
        if (noNullStr is null)
            return null;

        // Remove prefix
        string? noDkPrefix = noNullStr.RemoveSubstrings(Constants.DOMAINKEYPREFIX);

        // Separators are swapped last, because the null-field step searches for the doubled
        // original separator.
        return noDkPrefix?.Replace(Constants.DOMAINKEYSEPARATOR, Separator);
    }

    /// <summary>
    /// Replaces null fields (empty content between '#') with 'Null' keyword
    /// </summary>
    private static string? ReplaceNullDomainKeyFieldsWithNullStr(this string domainKey)
    {
        string ret = domainKey;

        // Repeated because Replace matches don't overlap. With three adjacent separators, the
        // first pass fills only the first gap and leaves a new doubled pair for the next pass.
        while (ret.Contains(DoubleDks))
            ret = ret.Replace(DoubleDks, NullReplacer);

        // A trailing separator means an empty last field, which has no closing separator to pair
        // with.
        if (ret.EndsWith(Constants.DOMAINKEYSEPARATOR))
            ret += "Null";

        return ret;
    }

    /// <summary>
    /// Returns the controls automationID joined from the displayed values of the token and the RoundedButton keywords
    /// E.g. for a TOKEN with displayed value 'Rate' the original automation id was ('RATExternal') <br/>
    /// Token looks like: Wms#pt#Rate('TOKEN')
    /// </summary>
    public static string GetAutomationIdForRoundedButton(NorrorelTranslateToken buttonContentToken)
        => (buttonContentToken?.Name.Contains(NorrorelTranslateToken.PassTroughPrefix) == true ? buttonContentToken.TokenTranslatedValue?.PascalCase() : buttonContentToken?.TokenDefaultValue?.PascalCase()) + Separator + NorrorelRoundedButtonKeyword;

    /// <summary>
    /// Returns the controls automationID that is Named 'PART_' + the properties name + 'Button'
    /// </summary>
    public static string GetAutomationIdForDevExpressButton(string buttonName) => $"PART_{buttonName}Button";

    /// <summary>
    /// Returns the controls automationID joined from the displayed values of the token and the FormControl keywords
    /// E.g. for a TOKEN with displayed value 'Rate' the original automation id was ('RATExternal') <br/>
    /// Token looks like: Wms#pt#Rate('TOKEN')
    /// </summary>
    public static string GetAutomationIdForFormControl(NorrorelTranslateToken? controlLabel, string formFieldType) => controlLabel == null ? Separator + formFieldType : (controlLabel.Name.Contains(NorrorelTranslateToken.PassTroughPrefix) ? controlLabel.TokenTranslatedValue : controlLabel.TokenDefaultValue)?.PascalCase() + Separator + formFieldType;

    /// <summary>
    /// In the WinDataSourceFramework the filter controls are not always formControls so a separate method is required.
    /// </summary>
    /// <returns>
    /// Returns the controls automationID joined from the displayed values of the token and the FormControl keywords
    /// E.g. for a TOKEN with displayed value 'Rate' the original automation id was ('RATExternal') <br/>
    /// Token looks like: Wms#pt#Rate('TOKEN')
    /// </returns>
    public static string GetAutomationIdForWdsFormControl(NorrorelTranslateToken controlLabel, string formFieldType)
    {
        // A null label gives an id starting with the separator, e.g. "_Type_Wds". Pass-through
        // tokens use their translated value and others their default value. A null value adds
        // nothing before the separator.
        return controlLabel == null ? Separator + formFieldType + Separator + WdsKeyword
            : (controlLabel.Name.Contains(NorrorelTranslateToken.PassTroughPrefix)
                ? controlLabel.TokenTranslatedValue
                : controlLabel.TokenDefaultValue
            )?.PascalCase()
            + Separator + formFieldType + Separator + WdsKeyword;
    }

    /// <summary>
    /// Return the controls automationID joined from the Navigation keywords
    /// E.g. for a TOKEN with displayed value 'Rate' the original automation id was ('RATExternal')
    /// Token: Navigation#pt#Back('TOKEN')
    /// </summary>
    public static string GetAutomationIdForNavigationItem(NorrorelTranslateToken token) => token == null ? Separator + NavigationKeyword : (token.Name.Contains(NorrorelTranslateToken.PassTroughPrefix) ? token.TokenTranslatedValue : token.TokenDefaultValue)?.PascalCase() + Separator + NavigationKeyword;

    /// <summary>
    /// Return the controls automationID joined from the Overview keywords
    /// E.g. for a TOKEN with displayed value 'Test Id' the original automation id was ('TestId')
    /// Token: ProjectViewModel#pt#Heading_TestId('TOKEN')
    /// </summary>
    public static string GetAutomationIdForOverview(string? displayToken) => PrepareTokenValue(displayToken) + Separator + OverviewKeyword;

    /// <summary>
    /// Return the controls automationID joined from the EditView keywords
    /// E.g. for a TOKEN with displayed value 'Test detail' the original automation id was ('TestdetailFoldersTab')
    /// Token: TestDetailFolderTab#pt#Heading_TestDetail#pt#TestId('TOKEN')
    /// </summary>
    public static string GetAutomationIdForEditView(string? displayToken) => PrepareTokenValue(displayToken) + Separator + EditViewKeyword;

    /// <summary>
    /// Return the controls automationID joined from the Bar Button keywords
    /// E.g. for a TOKEN with displayed value 'Impersonate' the original automation id was ('ImpersonateButton')
    /// Token: Datamodels#pt#$T:Norrorel.DomainModel.ToolbarButtons.Impersonate.Title('TOKEN')
    /// </summary>
    public static string? GetAutomationIdForMenuButton(NorrorelTranslateToken? toolBarButtonToken, List<NorrorelTranslateToken>? tokenParams = null)
    {
        // Without a token the id is just "_BarButton".
        if (toolBarButtonToken == null)
            return Separator + BarButtonKeyword;

        string? val = toolBarButtonToken.Name.Contains(NorrorelTranslateToken.PassTroughPrefix) ? toolBarButtonToken.TokenTranslatedValue : toolBarButtonToken.TokenDefaultValue;

        // Formatting runs only with a non-empty value and at least one parameter. Extra parameters
        // are ignored, but more placeholders than parameters throw FormatException.
        if (!val.IsNullOrEmpty() && tokenParams != null && tokenParams.Any())
        {
            // Parameters always contribute their default value, even when the main token is
            // pass-through. A null parameter token formats as empty.
            val = string.Format(val, [.. tokenParams.Select(x => x?.TokenDefaultValue)]);
        }

        // Unlike PrepareTokenValue, this path does no placeholder removal or punctuation trimming.
        return val?.PascalCase() + Separator + BarButtonKeyword;
    }

    /// <summary>
    /// Return the controls automationID joined from the ToolBarLocation and ToolBar keywords
    /// E.g. for a TOKEN with displayed value 'Entity controls' the original automation id was ('Entitycontrols')
    /// Token: Datamodels#pt#$T:Norrorel.DomainModel.ToolbarButtons.InstallationToolBarLocation('TOKEN')
    /// </summary>
    public static string GetAutomationIdForToolBar(NorrorelTranslateToken toolBarLocationToken) => toolBarLocationToken == null ? Separator + ToolBarKeyword : (toolBarLocationToken.Name.Contains(NorrorelTranslateToken.PassTroughPrefix) ? toolBarLocationToken.TokenTranslatedValue : toolBarLocationToken.TokenDefaultValue)?.PascalCase() + Separator + ToolBarKeyword;

    /// <summary>
    /// Return the controls automationID joined from the toggle switch keywords
    /// E.g. for a TOKEN with displayed value 'Filter' the original automation id was ('Filter_ToggleSwitch')
    /// Token: NontoolBarButtonAttribute#pt##pt##pt#Filter('TOKEN')
    /// </summary>
    public static string GetAutomationIdForToggleSwitch(NorrorelTranslateToken token) => token == null ? Separator + ToggleSwitchKeyword : (token.Name.Contains(NorrorelTranslateToken.PassTroughPrefix) ? token.TokenTranslatedValue : token.TokenDefaultValue)?.PascalCase() + Separator + ToggleSwitchKeyword;

    /// <summary>
    /// Return the toggle buttons automation id joined from the token and the FilterControl keywords
    /// E.g. for a TOKEN with displayed value 'Archived' the original automation id was ('ArchivedExternal')
    /// Token: #pt#FilterFor_ProjectionStage_Archived('TOKEN')
    /// </summary>
    public static string GetAutomationIdForFilterControlButton(NorrorelTranslateToken filterToken) => filterToken?.Name.Contains(NorrorelTranslateToken.PassTroughPrefix) == true ? filterToken.TokenTranslatedValue?.PascalCase() + Separator + FilterControlKeyword : filterToken?.TokenDefaultValue?.PascalCase() + Separator + FilterControlKeyword;

    /// <summary>
    /// Return the tile automation id joined from the token and tile keywords
    /// E.g. for a TOKEN with displayed value 'Eda2k mode' the original automation id was ('Eda2kmode_GeneralTile')
    /// Token: Devices#pt#Eda2kmode('TOKEN')<br/>
    /// NorrorelTileType should be derived from <see cref="TileTypeBase"/>
    /// </summary>
    public static string GetAutomationIdForTile(NorrorelTranslateToken tileToken, string norrorelTileType) => tileToken == null ? Separator + norrorelTileType : ((tileToken.Name.Contains(NorrorelTranslateToken.PassTroughPrefix) ? tileToken.TokenTranslatedValue : tileToken.TokenDefaultValue)?.PascalCase() + Separator + norrorelTileType);

    /// <summary>
    /// Returns the token's translate value PascalCased
    /// E.g. for a TOKEN with displayed value 'Installation list' the original automation id was ('InstallationList')
    /// Token: Datasource#pt#InstallationList('TOKEN')
    /// </summary>
    private static string? GetAutomationIdForWindowInternal(NorrorelTranslateToken token) => token?.TokenDefaultValue is null ? null : token.TokenDefaultValue.PrepareTokenValue();

    /// <summary>
    /// Returns the token's translate value PascalCased + Window
    /// E.g. for a TOKEN with displayed value 'Installation list' the original automation id was ('InstallationListWindow')
    /// Token: Datasource#pt#InstallationList('TOKEN')
    /// </summary>
    public static string? GetAutomationIdForWindow(NorrorelTranslateToken token) => GetAutomationIdForWindowInternal(token) + Separator + WindowKeyword;

    /// <summary>
    /// Returns the token's translate value PascalCased + Wizard
    /// E.g. for a TOKEN with displayed value 'Installation list' the original automation id was ('InstallationListWindow')
    /// Token: Datasource#pt#InstallationList('TOKEN')
    /// </summary>
    public static string? GetAutomationIdForWizardVM(NorrorelTranslateToken token) => GetAutomationIdForWindowInternal(token) + Separator + WizardKeyword;

    /// <summary>
    /// Returns the token's translate value PascalCased + Dialog
    /// E.g. for a TOKEN with displayed value 'Backup details' the original automation id was ('BackupDetailsDialog')
    /// Token: BackupDialog#pt#BackupDetails('TOKEN')
    /// </summary>
    public static string GetAutomationIdForDialog(NorrorelTranslateToken token)
    {
        // Always uses the default value, never the translated one, and gives null for a null token
        // or a null value.
        string? ret = GetAutomationIdForWindowInternal(token);

        // A dialog without a usable value gets an empty id, whereas window and wizard ids fall
        // back to "_Window" and "_Wizard".
        if (string.IsNullOrWhiteSpace(ret))
            return string.Empty;

        return ret + Separator + DialogKeyword;
    }

    /// <summary>
    /// Returns the dialog wrapper's automation id from the viewmodel's type name.
    /// </summary>
    /// <param name="viewModelName">Removes greedily</param>
    public static string? GetAutomationIdForDialogWrapper(string viewModelName) => GetAutomationIdForViewModel(viewModelName) + Separator + DialogKeyword;

    /// <summary>
    /// Returns the viewmodel's type name transformed for automation id
    /// </summary>
    /// <param name="viewModelName">The type's name with potential type parameters and namespace</param>
    public static string? GetAutomationIdForViewModel(string viewModelName) => viewModelName?.RemoveGenericsIndexing()?.RemoveSubstrings(ViewModelKeyword, DialogKeyword, WindowKeyword)?.TrimPunctuationMarks();

    /// <summary>
    /// This method does not append dictionaryId, just ensures consitency
    /// </summary>
    public static string GetAutomationIdForVMBase(string viewModelAutomationId) => viewModelAutomationId + Separator + DialogKeyword;

    /// <summary>
    /// Returns the folder navigation viewmodel's automation Id
    /// </summary>
    /// <param name="domainTypeName">The name of the FolderNavigation's domain Type</param>
    public static string GetAutomationIdForFolderNavigationViewModel(string domainTypeName) => domainTypeName + Separator + FolderNavigationViewKeyword;

    /// <summary>
    /// Returns the folder navigation root's folder grid a custom defined automation Id
    /// </summary>
    public static string GetAutomationIdForFolderNavigationRootFolderGrid() => GetCustomAutomationIdForNorrorelGridControl(FolderNavigationRootFolderKeyword);

    /// <summary>
    /// Returns the folder navigation's user's folders grid a custom defined automation Id
    /// </summary>
    public static string GetAutomationIdForFolderNavigationFolderGrid() => GetCustomAutomationIdForNorrorelGridControl(FolderNavigationUserFoldersKeyword);

    /// <summary>
    /// Returns the datarow an automation id based on the domain it represents and its key
    /// </summary>
    public static string GetAutomationIdForDataRow(string norrorelDomainTypeName, string? domainKey) => $"{norrorelDomainTypeName}{Separator}{PrepareDomainKey(domainKey)}{Separator}{RowKeyword}";

    /// <summary>
    /// Returns an automation id for the action column
    /// </summary>
    public static string GetAutomationIdForActionRow(string norrorelDomainTypeName, string? domainKey) => $"{norrorelDomainTypeName}{Separator}{PrepareDomainKey(domainKey)}{Separator}{ActionKeyword}{RowKeyword}";

    /// <summary>
    /// Returns the folder an automation id based, on it's domain type and code
    /// </summary>
    /// <param name="code">The code filter provided when querying  </param>
    public static string GetAutomationIdForFolderRow(string code, NorrorelDomainType domainType) => code + Separator + domainType.AutomationIDName + FolderKeyword;

    /// <summary>
    /// Returns the checkbox inside a treelist an automtion id based on the parent
    /// </summary>
    public static string GetAutomationIdForTreeListCheckBox(string rowAutomationId) => rowAutomationId + Separator + TreeListCheckEditKeyWord;

    /// <summary>
    /// Returns the adifogridcontrol's generic automation id
    /// </summary>
    public static string GetDefaultAutomationIdForNorrorelGridControl() => GenericKeyword + Separator + NorrorelGridControlKeyword;

    /// <summary>
    /// Returns the custom automation id for the specific norrorel grid control by the ITypedNorrorelData derived custom grid name
    /// </summary>
    /// <param name="gridCustomTypeName">Custom defined Grid's type name ie: PartNorrorelGridControl</param>
    public static string GetCustomAutomationIdForNorrorelGridControl(string gridCustomTypeName) => gridCustomTypeName + Separator + NorrorelGridControlKeyword;

    /// <summary>
    /// A null token gives "#AutomationIDParsingError#_". For example, "Test detail: {0}" loses its
    /// placeholder, then its trailing colon and space, and becomes "TestDetail_" before the tab
    /// keyword.
    /// </summary>
    private static string GetAutomationIdForTabInternal(string? displayToken) => PrepareTokenValue(displayToken) + Separator;

    /// <summary>
    /// Returns an automation id for the tab
    /// </summary>
    public static string GetAutomationIdForNavigationTab(string? displayToken) => GetAutomationIdForTabInternal(displayToken) + NavigationTabKeyword;


    /// <summary>
    /// Returns an automation id for a viewModel based tab
    /// </summary>
    public static string GetAutomationIdForViewModelBasedTab(string? displayToken) => GetAutomationIdForTabInternal(displayToken) + TabKeyword;

    /// <summary>
    /// Returns an automation id for the tab
    /// </summary>
    public static string GetAutomationIdForOverviewTab(string? displayToken) => GetAutomationIdForTabInternal(displayToken) + OverviewTabKeyword;

    /// <summary>
    /// Returns an automation id for the tab
    /// </summary>
    public static string GetAutomationIdForSubTabItem(string? displayToken) => GetAutomationIdForTabInternal(displayToken) + SubTabKeyword;

    /// <summary>
    /// Returns an automation id for the document tab
    /// </summary>
    public static string GetAutomationIdForTabItem(string? displayToken) => GetAutomationIdForTabInternal(displayToken) + TabKeyword;

    /// <summary>
    /// Returns an automation id for an editable entity edit tab
    /// </summary>
    public static string GetAutomationIdForEntityEditTab(string norrorelDomainTypeName, string? domainKey) => $"{norrorelDomainTypeName}{Separator}{PrepareDomainKey(domainKey)}{Separator}{TabKeyword}";

    /// <summary>
    /// Returns an automation id for the label
    /// </summary>
    public static string GetAutomationIdForInformationOnTopLabel(string labelName) => $"{labelName}{Separator}{LabelKeyword}{Separator}{InformationOnTopKeyword}";

    /// <summary>
    /// Returns an automation id for the value
    /// </summary>
    public static string GetAutomationIdForInformationOnTopValue(string labelName) => $"{labelName}{Separator}{ValueKeyword}{Separator}{InformationOnTopKeyword}";

    /// <summary>
    /// Returns an automation id for the unit
    /// </summary>
    public static string GetAutomationIdForInformationOnTopUnit(string labelName) => $"{labelName}{Separator}{UnitKeyword}{Separator}{InformationOnTopKeyword}";
}
