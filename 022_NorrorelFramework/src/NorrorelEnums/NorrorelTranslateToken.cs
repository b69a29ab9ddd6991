using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.EnumFieldAttributes;
using Norrorel.Framework.DomainObjects.Common;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Tracking;
using Norrorel.Framework.Translations;
using PropertyChanged;

namespace Norrorel.Framework.NorrorelEnums;


/// <summary>
/// Translation tokens are enums used to manage all the translations the application.
/// </summary>
[AddINotifyPropertyChangedInterface]
public class NorrorelTranslateToken : NorrorelEnum
{
    #region Instance assigned during initializing of the provider

    /// <summary>
    /// Gets the current UI language.
    /// </summary>
    public static UiLanguage CurrentUiLanguage { get; private set; }

    /// <summary>
    /// Initialization of the translation provider instance
    /// </summary>
    public static void InitializeForTranslationProvider(ITranslationProvider provider, UiLanguage language)
    {
        // The language is stored even when the provider is null, so the language can change while
        // the provider in use stays the same.
        CurrentUiLanguage = language;

        //Update the provider
        NorrorelTracker.Debug.Log(NorrorelTrackCategory.Translation, $"Setting provider : '{provider?.GetType()}:{language?.Code}')");
        // A null provider keeps the one already set. If none was ever set, every token falls back
        // to its default wording or to the "$name$" marker.
        if (provider != null)
        {
            _currentProvider = provider;
        }

        //FORCE GARBAGE COLLECTION TO ENSURE CLEAR WEAKREFERENCE LIST
        GC.Collect();

        //Update originating tokens
        foreach (var token in GetAll())
        {
            // Empty is always blanked and never looked up, so its value and tooltip stay empty
            // strings whatever the provider holds.
            if (token == Empty)
            {
                token.TokenTranslatedValue = string.Empty;
                token.TokenTranslatedTooltip = string.Empty;
                continue;
            }

            //Tooltip
            var translatedTooltip = _currentProvider?.Translate($"{token.TokenTooltipName}");
            // Whitespace-only translations count as missing, so a provider entry of "  " falls
            // back just as a missing key does.
            if (string.IsNullOrWhiteSpace(translatedTooltip))
            {
                // A default tooltip gets a leading apostrophe, so on screen it can be told apart
                // from a real translation. With no default either, the tooltip becomes null.
                translatedTooltip = !string.IsNullOrWhiteSpace(token.TokenDefaultTooltip) ? "'" + token.TokenDefaultTooltip : null;
            }

            token.TokenTranslatedTooltip = translatedTooltip;

            //Value
            var translatedValue = _currentProvider?.Translate($"{token.TokenName}");
            // The fallback order is the provider translation, then the default value with a
            // leading apostrophe, then an empty string if a tooltip exists, then the "$name$"
            // marker.
            if (string.IsNullOrWhiteSpace(translatedValue))
            {
                //Use the default value if no translations is found
                if (!string.IsNullOrWhiteSpace(token.TokenDefaultValue))
                {
                    // For example, with no translation and the default "Refresh", the shown value
                    // becomes "'Refresh".
                    translatedValue = "'" + token.TokenDefaultValue;
                }
                else if (!string.IsNullOrWhiteSpace(translatedTooltip))
                {
                    // A token that has only a tooltip shows an empty value rather than the name
                    // marker.
                    translatedValue = string.Empty;
                }
                else
                {
                    // With no translation, no default and no tooltip, the token name is wrapped in
                    // dollar signs. For example, Button_Refresh shows "$Button_Refresh$".
                    translatedValue = $"${token.TokenName}$";
                }
            }

            // Originals are updated before the clones below, because clones read their text from
            // these originals.
            token.TokenTranslatedValue = translatedValue;
        }

        //From this moment on we also need to refresh all clones since the the UI has access to the clones
        UpdateAttachedClones();
    }

    #endregion

    #region 'Original' tokens

    /// <summary>
    /// Gets the <see cref="ITranslationProvider"/> instance.
    /// </summary>
    private static ITranslationProvider? _currentProvider = null;


    #endregion

    #region 'Clone' tokens

    /// <summary>
    /// A counter used to generate a unique TokenName for the 'Passthrough' tokens.
    /// </summary>
    /// <remarks>
    /// This counter is incremented each time a new 'Passthrough' token is created.
    /// </remarks>
    private static int _passtroughCounter = 0;

    /// <summary>
    /// The suffix appended to the token name to get the name of the tooltip token.
    /// </summary>
    public static string TooltipSuffix => "_Tooltip";

    /// <summary>
    /// The prefix used for the name of the 'Passthrough' tokens.
    /// </summary>
    /// <seealso cref="PassTroughPrefix"/>
    public static string PassTroughPrefix => "Passtrough";

    /// <summary>
    /// DataBindingTarget to be used when no token can be supplied but you want the textblock to have twobindings in the
    /// view.
    /// </summary>
    public static readonly NorrorelTranslateToken NullToken = new NorrorelTranslateToken { Name = string.Empty };

    /// <summary>
    /// DataBindingTarget to reflect on issue with application, when translations could not be found.
    /// </summary>
    public static readonly NorrorelTranslateToken MissingToken = FromText("***MISSING_TOKEN***");

    /// <summary>
    /// Caches the NorrorelTranslateToken instances created or accessed via the 'WithParamsX()' methods.
    /// </summary>
    private static IList<WeakReference<NorrorelTranslateToken>> _attachedClones = new List<WeakReference<NorrorelTranslateToken>>();

    /// <summary>
    /// Creates a passthrough token from a string. This result in a clone of the token.
    /// </summary>
    /// <param name="passthroughtext">The passthrough text.</param>
    /// <returns>
    /// An instance of <see cref="NorrorelTranslateToken" />.
    /// </returns>
    public static NorrorelTranslateToken FromText(params string[] passthroughtext)
    {
        // The parts are joined with no separator. For example, ("a", "b") gives "ab". An empty
        // array gives "".
        var text = string.Concat(passthroughtext);

        // Passthrough tokens are not passed to AddEnum, so GetAll never returns them and a
        // language switch never overwrites their text.
        var token = new NorrorelTranslateToken
        {
            Name = $"{PassTroughPrefix}" + _passtroughCounter++,
            TokenTranslatedValue = text,
            TokenTranslatedTooltip = text
        };

        return token;
    }

    /// <summary>
    /// Creates a passthrough token from a string and a tooltip. This result in a clone of the token.
    /// </summary>
    /// <param name="text">The text value.</param>
    /// <param name="toolTip">The tooltip.</param>
    /// <returns>
    /// An instance of <see cref="NorrorelTranslateToken" />.
    /// </returns>
    public static NorrorelTranslateToken FromTextAndToolTip(string text, string toolTip)
    {
        // The tooltip is stored as given, so a null tooltip stays null.
        var token = new NorrorelTranslateToken
        {
            Name = $"{PassTroughPrefix}" + _passtroughCounter++,
            TokenTranslatedValue = text,
            TokenTranslatedTooltip = toolTip
        };

        // Like FromText, the result is not registered, so its text is fixed at creation.
        return token;
    }

    /// <summary>
    /// Null on originals and passthrough tokens, so they act as their own source.
    /// </summary>
    private NorrorelTranslateToken? _sourceForCloning;

    private NorrorelTranslateToken SourceForCloning
    {
        // Clones of clones resolve to the first source. Each clone therefore formats from the
        // unformatted original text and never from text that already has arguments filled in.
        get => _sourceForCloning ?? this;
        set => _sourceForCloning = value;
    }

    /// <summary>
    /// Dead weak references are skipped but not removed, so the list grows with every WithParams or
    /// WithTooltipParams call.
    /// </summary>
    private static void UpdateAttachedClones()
    {
        foreach (var reference in _attachedClones)
        {
            // Only clones that are still alive are refreshed.
            if (reference.TryGetTarget(out var cachedToken))
            {
                // No casing flag is passed here, so after a language switch a clone made by
                // WithParamsToUpper or WithParamsToLower is re-formatted with its arguments in
                // their original casing.
                cachedToken.ApplyArgsOnClone();
            }
        }
    }

    /// <summary>
    /// Sets the args for the value. This result in a clone of the token. If this function is to be called from a certain token, please
    /// call this function as first in the chain.
    /// </summary>
    /// <param name="args">The arguments.</param>
    /// <returns>
    /// An instance of <see cref="NorrorelTranslateToken" />.
    /// </returns>
    public NorrorelTranslateToken WithParams(params object[] args)
    {
        // A null casing flag leaves the arguments unchanged.
        return WithParamsAndCasing(null, args);
    }

    /// <summary>
    /// Sets the args for the value. This result in a clone of the token. If this function is to be called from a certain token, please
    /// call this function as first in the chain. ALL arguments are changed to UPPERCASE!
    /// </summary>
    /// <param name="args">The arguments.</param>
    /// <returns>
    /// An instance of <see cref="NorrorelTranslateToken" />.
    /// </returns>
    public NorrorelTranslateToken WithParamsToUpper(params object[] args)
    {
        // Only the arguments are upper-cased, not the translated template. For example, "Edit {0}"
        // with "recipe" gives "Edit RECIPE".
        return WithParamsAndCasing(true, args);
    }

    /// <summary>
    /// Sets the args for the value. This result in a clone of the token. If this function is to be called from a certain token, please
    /// call this function as first in the chain. ALL arguments are changed to LOWERCASE!
    /// </summary>
    /// <param name="args">The arguments.</param>
    /// <returns>
    /// An instance of <see cref="NorrorelTranslateToken" />.
    /// </returns>
    public NorrorelTranslateToken WithParamsToLower(params object[] args)
    {
        // Only the arguments are lower-cased, not the translated template.
        return WithParamsAndCasing(false, args);
    }

    /// <summary>
    /// forceToUpper set to true means upper case, false means lower case, and null means no change.
    /// </summary>
    private NorrorelTranslateToken WithParamsAndCasing(bool? forceToUpper, params object[] args)
    {
        // The clone keeps the source's name, so it is looked up by the same key. It is not added
        // to the enum list and is refreshed only through _attachedClones.
        var token = new NorrorelTranslateToken
        {
            SourceForCloning = this.SourceForCloning,
            Name = this.TokenName,
            TokenDefaultValue = this.TokenDefaultValue
        };

        // The clone is held by a weak reference, so the list does not keep a clone alive once the
        // UI drops it.
        _attachedClones.Add(new WeakReference<NorrorelTranslateToken>(token));

        // The casing flag is used only for this first formatting and is not stored on the clone.
        token._args = args;
        // The tooltip arguments already set on the source are carried over, so chaining
        // WithTooltipParams and then WithParams keeps both.
        token._tt_args = _tt_args;
        // The clone is formatted right away, so its text is correct before any language switch
        // happens.
        token.ApplyArgsOnClone(forceToUpper);

        return token;
    }

    /// <summary>
    /// Sets the tooltip args for the value. This result in a clone of the token. If this function is to be called from a certain token, please
    /// call this function as first in the chain.
    /// </summary>
    /// <param name="ttArgs">The tooltip arguments.</param>
    /// <returns>
    /// An instance of <see cref="NorrorelTranslateToken" />.
    /// </returns>
    public NorrorelTranslateToken WithTooltipParams(params object[] ttArgs)
    {
        // Builds the same kind of clone as WithParamsAndCasing, but replaces only the tooltip
        // arguments.
        var token = new NorrorelTranslateToken
        {
            SourceForCloning = this.SourceForCloning ?? this,
            Name = this.TokenName,
            TokenDefaultValue = this.TokenDefaultValue
        };

        _attachedClones.Add(new WeakReference<NorrorelTranslateToken>(token));

        // The value arguments of this token are kept, so chaining WithParams and then
        // WithTooltipParams keeps both.
        token._args = _args;
        token._tt_args = ttArgs;
        // The value arguments are re-applied without casing, so an upper or lower casing set
        // earlier in the chain is lost on this clone.
        token.ApplyArgsOnClone();
        return token;
    }

    private object[]? _args;
    private object[]? _tt_args;

    /// <summary>
    /// Rebuilds the value and tooltip from the source's current translation each time, so the
    /// result follows the active language.
    /// </summary>
    private void ApplyArgsOnClone(bool? forceToUpper = null)
    {
        // If the source value is null, no formatting happens and the clone's value becomes null.
        var value = SourceForCloning.TokenTranslatedValue;

        // With no arguments, the source text is copied unchanged, braces included.
        if (_args != null && value != null)
        {
            // Token arguments use their current translated text. For example, EntityEditToken with
            // Field_Folder gives "Edit Folder". Any other argument uses ToString, and a null
            // argument becomes an empty string.
            var arguments = _args.Select(x => x is NorrorelTranslateToken ? ((NorrorelTranslateToken)x).TokenTranslatedValue : x?.ToString() ?? string.Empty).ToArray();

            if (forceToUpper == true)
            {
                arguments = arguments.Select(x => x.ToUpper()).ToArray();
            }

            if (forceToUpper == false)
            {
                arguments = arguments.Select(x => x.ToLower()).ToArray();
            }

            // A bad template, such as "{2}" with only two arguments, throws a FormatException.
            // Instead of failing, the marker is appended to the unformatted template.
            try
            {
                // For example, "{0} visible / {1} total" with the arguments 5 and 12 gives "5
                // visible / 12 total".
                value = string.Format(value, arguments);
            }
            catch
            {
                value = value + " ***WithParams() incorrect!***";
            }
        }

        // The tooltip is formatted from the source's tooltip independently of the value. A null
        // tooltip is left as null.
        var tooltip = SourceForCloning.TokenTranslatedTooltip;
        if (_tt_args != null && tooltip != null)
        {
            // Unlike the value arguments, non-token tooltip arguments are passed through as
            // objects, so string.Format applies their own formatting and null arguments are
            // allowed.
            var arguments = _tt_args.Select(x => x is NorrorelTranslateToken ? ((NorrorelTranslateToken)x).TokenTranslatedValue : x).ToArray();
            try
            {
                tooltip = string.Format(tooltip, arguments);
            }
            catch
            {
                // A failing tooltip format is marked in the same way as the value, with the
                // template left unformatted.
                tooltip = tooltip + " ***WitTooltiphParams() incorrect!***";
            }
        }

        // Both are assigned at the end, so each property notification carries its final text.
        TokenTranslatedValue = value;
        TokenTranslatedTooltip = tooltip;
    }

    #endregion

    #region Global properties

    /// <summary>
    /// Gets or sets the domain.
    /// </summary>
    [Browsable(false)]
    public NorrorelDomain Domain { get; internal set; }

    /// <summary>
    /// Gets the name of the token.
    /// </summary>
    [Browsable(false)]
    public string TokenName
    {
        get
        {
            // The token name is the key passed to the provider.
            return Name;
        }
    }

    /// <summary>
    /// Gets the name of the tooltip token.
    /// </summary>
    [Browsable(false)]
    public string TokenTooltipName
    {
        get
        {
            // For example, Button_Refresh looks up its tooltip under "Button_Refresh_Tooltip".
            return TokenName + TooltipSuffix;
        }
    }

    /// <summary>
    /// Represents the default text, when translation provider does not contain key...
    /// </summary>
    [Browsable(false)]
    public string TokenDefaultValue { get; internal set; }

    /// <summary>
    /// Represents the default tooltip, when translation provider does not contain key...
    /// </summary>
    [Browsable(false)]
    public string TokenDefaultTooltip { get; internal set; }

    /// <summary>
    /// Represents an optional remark, explaining the usage of this specific translation.
    /// </summary>
    [Browsable(false)]
    public string TokenRemark { get; internal set; }

    /// <summary>
    /// Gets or sets a value indicating whether this token is created at runtime.
    /// </summary>
    [Browsable(false)]
    public bool TokenIsRuntime { get; set; }

    /// <summary>
    /// Gets the translated text
    /// </summary>
    public string TokenTranslatedValue { get; set; }

    /// <summary>
    /// Gets the translated tooltip.
    /// </summary>
    [Browsable(false)]
    public string TokenTranslatedTooltip { get; set; }
    #endregion

    #region Implicit conversion

    /// <summary>
    /// Extracts the string value from the token.
    /// </summary>
    /// <param name="token">The token.</param>
    /// <returns>
    /// An instance of <see cref="string" />.
    /// </returns>
    public static implicit operator string(NorrorelTranslateToken token)
    {
        // A null token converts to null rather than throwing.
        return token?.TokenTranslatedValue;
    }

    #endregion

    #region Token Creation functions

    /// <summary>
    /// Froms the code.
    /// </summary>
    /// <param name="code">The code.</param>
    /// <returns>An instance of <see cref="NorrorelTranslateToken" />.</returns>
    public static NorrorelTranslateToken FromCode(string code)
    {
        // Unlike GetOrCreateToken, an unknown code is not registered. It becomes an unregistered
        // passthrough token that shows the code itself as its text.
        var exisitingToken = GetByName(code);
        if (exisitingToken != null)
        {
            return exisitingToken;
        }

        //Generate passthrough value based on input string
        return FromText(code);
    }

    /// <summary>
    /// Gets all tokens.
    /// </summary>
    /// <returns>An instance of <see cref="List{NorrorelTranslateToken}"/>.</returns>
    public new static List<NorrorelTranslateToken> GetAll()
    {
        return NorrorelEnum.GetAll<NorrorelTranslateToken>();
    }

    /// <summary>
    /// Gets a specific token.
    /// </summary>
    /// <param name="name">The tokenname.</param>
    /// <returns>An instance of <see cref="NorrorelTranslateToken"/>.</returns>
    public static NorrorelTranslateToken GetByName(string name)
    {
        return NorrorelEnum.GetByName<NorrorelTranslateToken>(name);
    }

    /// <summary>
    /// Gets or creates a token based on the tokenname.
    /// </summary>
    /// <param name="tokenname">The tokenname.</param>
    /// <param name="forceThrowExceptionIfNotFound">if set to <c>true</c> [throw exception if token does not exist].</param>
    /// <param name="defaultTranslation">The default translation.</param>
    /// <returns>An instance of <see cref="NorrorelTranslateToken" />.</returns>
    /// <exception cref="NorrorelException">Throws an exception if <paramref name="forceThrowExceptionIfNotFound"/> is<see langword="true"/> but token does not exist.</exception>
    public static NorrorelTranslateToken GetOrCreateToken(string tokenname, bool forceThrowExceptionIfNotFound = false, DefaultTranslationAttribute? defaultTranslation = null)
    {
        // An existing token is returned as is, and the default translation passed in is ignored.
        var exisitingToken = GetByName(tokenname);
        if (exisitingToken != null)
        {
            return exisitingToken;
        }

        // Used when a missing token must count as an error instead of being created silently.
        if (forceThrowExceptionIfNotFound)
        {
            throw new NorrorelException(NorrorelExceptionCode.Translation, "TranslateToken '" + tokenname + "' could not be found while throwExceptionIfTokenDoesntExist==true !");
        }

        return CreateRuntimeToken(tokenname,defaultTranslation?.DefaultValue, defaultTranslation?.DefaultTooltip, defaultTranslation?.Remark);
    }

    /// <summary>
    /// Creates and registers a token at runtime, so later GetByName calls return it and later
    /// provider initializations translate it like any declared token.
    /// </summary>
    internal static NorrorelTranslateToken CreateRuntimeToken(string tokenName, string? defaultValue = null, string? defaultTooptip = null, string? remark = null)
    {
        // The name passes through ConvertToSafeName, so the registered name can differ from
        // tokenName. A later lookup with the raw name may then not find it, and another runtime
        // token would be created.
        var newRuntimeToken = new NorrorelTranslateToken
        {
            Name = tokenName.ConvertToSafeName(),
            TokenIsRuntime = true,
            TokenDefaultValue = defaultValue ?? $"Autogenerated '{tokenName}'",
            TokenDefaultTooltip = defaultTooptip ?? (string.IsNullOrWhiteSpace(defaultValue) ? $"Autogenerated tooltip '{tokenName}'" : null),
            TokenRemark = remark ?? $"Autogenerated remark '{tokenName}'"
        };

        // Until the next provider initialization, the default is shown without the apostrophe
        // marker that InitializeForTranslationProvider adds.
        newRuntimeToken.TokenTranslatedValue = newRuntimeToken.TokenDefaultValue;
        newRuntimeToken.TokenTranslatedTooltip = newRuntimeToken.TokenDefaultTooltip;

        // Registration comes last, so the token is never listed with its text still unset.
        AddEnum(newRuntimeToken);
        return newRuntimeToken;
    }
    #endregion

    #region Translatable fields

    #region Generic Buttons

    /// <summary>
    /// Translation for the refresh button.
    /// </summary>
    [DefaultTranslation("Refresh")] public static NorrorelTranslateToken Button_Refresh;

    /// <summary>
    /// Translation for the copy button.
    /// </summary>
    [DefaultTranslation("Copy")] public static NorrorelTranslateToken Button_Copy;

    /// <summary>
    /// Translation for the copy to new button.
    /// </summary>
    [DefaultTranslation("Copy to new")] public static NorrorelTranslateToken Button_CopyToNew;

    /// <summary>
    /// Translation for the copy to existing button.
    /// </summary>
    [DefaultTranslation("Copy to existing")] public static NorrorelTranslateToken Button_CopyToExisting;

    /// <summary>
    /// Translation for the edit button
    /// </summary>
    [DefaultTranslation("Edit")] public static NorrorelTranslateToken Button_Edit;

    /// <summary>
    /// Translation for the delete button.
    /// </summary>
    [DefaultTranslation("Delete")] public static NorrorelTranslateToken Button_Delete;

    /// <summary>
    /// Translation for the delete with sub-recipes button.
    /// </summary>
    [DefaultTranslation("Delete with sub recipes")] public static NorrorelTranslateToken Button_DeleteWithSubRecipes;

    /// <summary>
    /// Translation for the new button.
    /// </summary>
    [DefaultTranslation("Create new")] public static NorrorelTranslateToken Button_CreateNew;

    /// <summary>
    /// Translation for the import button.
    /// </summary>
    [DefaultTranslation("Import")] public static NorrorelTranslateToken Button_Import;

    /// <summary>
    /// Translation for the save and close button.
    /// </summary>
    [DefaultTranslation("Save and close")] public static NorrorelTranslateToken Button_SaveAndClose;

    /// <summary>
    /// Translation for the save and open button.
    /// </summary>
    [DefaultTranslation("Save and open")] public static NorrorelTranslateToken Button_SaveAndOpen;

    /// <summary>
    /// Translation for the close button.
    /// </summary>
    [DefaultTranslation("Close")] public static NorrorelTranslateToken Button_Close;

    /// <summary>
    /// Translation for the save button.
    /// </summary>
    [DefaultTranslation("Save")] public static NorrorelTranslateToken Button_Save;

    /// <summary>
    /// Translation for the save as button.
    /// </summary>
    [DefaultTranslation("Save as")] public static NorrorelTranslateToken Button_SaveAs;

    /// <summary>
    /// Translation for the show where used button.
    /// </summary>
    [DefaultTranslation("Show where used")] public static NorrorelTranslateToken Button_ShowWhereUsed;

    /// <summary>
    /// Translation for the list selection button.
    /// </summary>
    [DefaultTranslation("Open selection form", "Open selection form")] public static NorrorelTranslateToken Button_ListSelection;

    /// <summary>
    /// Translation for the folder navigation button for the folders tab.
    /// </summary>
    [DefaultTranslation("Folders")] public static NorrorelTranslateToken Button_FolderNavigationFolders;

    /// <summary>
    /// Translation for the folder navigation button for the selection list tab.
    /// </summary>
    [DefaultTranslation("Lists")] public static NorrorelTranslateToken Button_FolderNavigationLists;

    /// <summary>
    /// Translation for the Find via selection list button for the query definition tab.
    /// </summary>
    [DefaultTranslation("Find via selection list")] public static NorrorelTranslateToken Button_FolderNavigationSelectionList;

    /// <summary>
    /// Translation for the folder navigation button for the overview tab.
    /// </summary>
    [DefaultTranslation("Hierarchical")] public static NorrorelTranslateToken Button_FolderNavigationHierarchical;

    /// <summary>
    /// Translation for the Find via query definition button for the query definition tab.
    /// </summary>
    [DefaultTranslation("Find via query definition")] public static NorrorelTranslateToken Button_FolderNavigationQueryDefinition;

    /// <summary>
    /// Translation for the wizard cancel button
    /// </summary>
    [DefaultTranslation("Cancel")] public static NorrorelTranslateToken Button_WizardCancel;

    /// <summary>
    /// Translation for the wizard previous button
    /// </summary>
    [DefaultTranslation("Previous")] public static NorrorelTranslateToken Button_WizardPrevious;

    /// <summary>
    /// Translation for the wizard next button
    /// </summary>
    [DefaultTranslation("Next")] public static NorrorelTranslateToken Button_WizardNext;

    /// <summary>
    /// Translation for the wizard go to finish button
    /// </summary>
    [DefaultTranslation("Go to finish")] public static NorrorelTranslateToken Button_WizardGoToFinish;

    /// <summary>
    /// Translation for the wizard finish button
    /// </summary>
    [DefaultTranslation("Finish")] public static NorrorelTranslateToken Button_WizardFinish;

    /// <summary>
    /// Translation for the set all button
    /// </summary>
    [DefaultTranslation("Set all")] public static NorrorelTranslateToken Button_SetAll;

    /// <summary>
    /// Translation for the clear button
    /// </summary>
    [DefaultTranslation("Clear")] public static NorrorelTranslateToken Button_Clear;

    /// <summary>
    /// Translation for the clear selection button
    /// </summary>
    [DefaultTranslation("Clear selection")] public static NorrorelTranslateToken Button_ClearSelection;

    /// <summary>
    /// Translation for the load previous selection button
    /// </summary>
    [DefaultTranslation("Load previous selection")] public static NorrorelTranslateToken Button_LoadPreviousSelection;

    /// <summary>
    /// Translation for the send error button
    /// </summary>
    [DefaultTranslation("Send error to BESTMIX® Software")] public static NorrorelTranslateToken Button_SendErrorToNorrorel;

    /// <summary>
    /// Translation for the hide non blocked relations
    /// </summary>
    [DefaultTranslation("Hide non-blocking references")] public static NorrorelTranslateToken Button_HideNonBlockedRefs;

    /// <summary>
    /// Translation for the show all relations
    /// </summary>
    [DefaultTranslation("Show all references")] public static NorrorelTranslateToken Button_ShowNonBlockedRefs;

    /// <summary>
    /// Translation for the send button
    /// </summary>
    [DefaultTranslation("Send")] public static NorrorelTranslateToken Button_Send;

    /// <summary>
    /// Translation for the select from list button
    /// </summary>
    [DefaultTranslation("Select from list")] public static NorrorelTranslateToken Button_SelectFromList;

    /// <summary>
    /// Translation for the show general button
    /// </summary>
    [DefaultTranslation("Show general items", "Show general items")] public static NorrorelTranslateToken Button_ShowGeneral;

    /// <summary>
    /// Translation for the hide general button
    /// </summary>
    [DefaultTranslation("Hide general items", "Hide general items")] public static NorrorelTranslateToken Button_HideGeneral;

    /// <summary>
    /// Translation for the show/hide general button
    /// </summary>
    [DefaultTranslation("Show / Hide general items", "Show / Hide general items")] public static NorrorelTranslateToken Button_ShowHideGeneral;

    /// <summary>
    /// Translation for the view button
    /// </summary>
    [DefaultTranslation("View")] public static NorrorelTranslateToken Button_View;

    /// <summary>
    /// Translation for the manage versions button
    /// </summary>
    [DefaultTranslation("Manage versions")] public static NorrorelTranslateToken Button_ManageVersions;

    /// <summary>
    /// Translation for the Add filter button.
    /// </summary>
    [DefaultTranslation("Add filter")] public static NorrorelTranslateToken Button_AddFilter;

    /// <summary>
    /// Translation for the add action button.
    /// </summary>
    [DefaultTranslation("Add action")] public static NorrorelTranslateToken Button_AddAction;

    /// <summary>
    /// Translation for the refresh servers filter button.
    /// </summary>
    [DefaultTranslation("Refresh servers")] public static NorrorelTranslateToken Button_RefreshServers;

    /// <summary>
    /// Translation for the Add step button.
    /// </summary>
    [DefaultTranslation("Add step")] public static NorrorelTranslateToken Button_AddStep;

    /// <summary>
    /// Translation for the Actions button.
    /// </summary>
    [DefaultTranslation("Actions", "Actions")] public static NorrorelTranslateToken Button_Actions;

    #endregion

#region Generic errors

    /// <summary>
    /// Error of no valid item is selected.
    /// </summary>
    [DefaultTranslation("A valid item is required to execute this function.")] public static NorrorelTranslateToken Errors_ValidItemRequired;

    /// <summary>
    /// Cancel is success
    /// </summary>
    [DefaultTranslation("Process aborted - cancel requested")] public static NorrorelTranslateToken Errors_CancelRequested;

    /// <summary>
    /// Error when trying to change the folder structure using 'SetInitialFolder'
    /// </summary>
    [DefaultTranslation("'SetInitialFolder' function cannot be used to change the parent of a Folder. You need to use ApiFunctionp.ChangeHierarchicalStructure.")] 
    public static NorrorelTranslateToken Errors_CannotChangeParentFolderWithSetInitialFolder;

    /// <summary>
    /// Can't be deleted.
    /// </summary>
    [DefaultTranslation("Cannot be deleted")] public static NorrorelTranslateToken Errors_CannotBeDeleted;

    /// <summary>
    /// Can be deleted.
    /// </summary>
    [DefaultTranslation("Can be deleted")] public static NorrorelTranslateToken Errors_CanBeDeleted;

    /// <summary>
    /// Is blocking relation.
    /// </summary>
    [DefaultTranslation("Blocking relation")] public static NorrorelTranslateToken Errors_IsABlockingRelation;

    /// <summary>
    /// Blocked by security relation
    /// </summary>
    [DefaultTranslation("No permission to update this {0}")] public static NorrorelTranslateToken Errors_BlockedBySecurityRelation;

    /// <summary>
    /// Is not blocking relation.
    /// </summary>
    [DefaultTranslation("Non blocking relation")] public static NorrorelTranslateToken Errors_NonBlockingRelation;

    /// <summary>
    /// Error message when trying to delete with blocking realtion
    /// </summary>
    [DefaultTranslation("Cannot delete due to blocking relation")] public static NorrorelTranslateToken ErrMsg_CannotDelete_BlockingRelation;

    /// <summary>
    /// When the wizard experiences an invalid state;
    /// </summary>
    [DefaultTranslation("Unable to backtrack the wizard")] public static NorrorelTranslateToken ErrMsg_Wizard_InvalidState;

    /// <summary>
    /// Can't be imported.
    /// </summary>
    [DefaultTranslation("Cannot be imported")] public static NorrorelTranslateToken Errors_CannotBeImported;

    /// <summary>
    /// Can be imported.
    /// </summary>
    [DefaultTranslation("Can be imported")] public static NorrorelTranslateToken Errors_CanBeImported;

    /// <summary>
    /// An Error occurred.
    /// </summary>
    [DefaultTranslation("An error occurred")] public static NorrorelTranslateToken Errors_AnErrorOccurred;

    /// <summary>
    /// Error.
    /// </summary>
    [DefaultTranslation("Error")] public static NorrorelTranslateToken Errors_Error;

#endregion

    #region Field Headers

    /// <summary>
    /// The generic 'Code' text.
    /// </summary>
    [DefaultTranslation("Code")] public static NorrorelTranslateToken Field_Code;

    /// <summary>
    /// The generic 'Description' text
    /// </summary>
    [DefaultTranslation("Description")] public static NorrorelTranslateToken Field_Description;

    /// <summary>
    /// The generic 'Extended description' text
    /// </summary>
    [DefaultTranslation("Extended description")] public static NorrorelTranslateToken Field_ExtendedDescription;

    /// <summary>
    /// The generic 'Article code' text
    /// </summary>
    [DefaultTranslation("Article code")] public static NorrorelTranslateToken Field_ArticleCode;

    /// <summary>
    /// The gerneic 'Article description' text
    /// </summary>
    [DefaultTranslation("Article description")] public static NorrorelTranslateToken Field_ArticleDescription;

    /// <summary>
    /// The generic 'Folder' text
    /// </summary>
    [DefaultTranslation("Folder")] public static NorrorelTranslateToken Field_Folder;

    /// <summary>
    /// The generic 'Materials used' text
    /// </summary>
    [DefaultTranslation("Materials used")] public static NorrorelTranslateToken Field_MaterialsUsed;

    /// <summary>
    /// The generic 'Min' text.
    /// </summary>
    [DefaultTranslation("Minimum")]
    public static NorrorelTranslateToken Field_Min;

    /// <summary>
    /// The generic 'Max' text.
    /// </summary>
    [DefaultTranslation("Maximum")] public static NorrorelTranslateToken Field_Max;

    /// <summary>
    /// The generic 'Root min' text.
    /// </summary>
    [DefaultTranslation("Root min")] public static NorrorelTranslateToken Field_RootMin;

    /// <summary>
    /// The generic 'Root max' text.
    /// </summary>
    [DefaultTranslation("Root max")] public static NorrorelTranslateToken Field_RootMax;

    /// <summary>
    /// The generic 'property' text.
    /// </summary>
    [DefaultTranslation("Property")] public static NorrorelTranslateToken Field_Property;

    /// <summary>
    /// The generic 'value' text.
    /// </summary>
    [DefaultTranslation("Value")] public static NorrorelTranslateToken Field_Value;

    /// <summary>
    /// The generic 'Result' text
    /// </summary>
    [DefaultTranslation("Result")] public static NorrorelTranslateToken Field_Result;

    /// <summary>
    /// The generic 'Result detail' text
    /// </summary>
    [DefaultTranslation("Result detail")] public static NorrorelTranslateToken Field_ResultDetail;

    /// <summary>
    /// The generic 'Relation' text.
    /// </summary>
    [DefaultTranslation("Relation")] public static NorrorelTranslateToken Field_Relation;

    /// <summary>
    /// The generic 'Reason' text.
    /// </summary>
    [DefaultTranslation("Reason")] public static NorrorelTranslateToken Field_Reason;

    /// <summary>
    /// The generic 'Detail info' text.
    /// </summary>
    [DefaultTranslation("Detail info")] public static NorrorelTranslateToken Field_DetailInfo;

    /// <summary>
    /// The generic 'Amount' text.
    /// </summary>
    [DefaultTranslation("Amount")] public static NorrorelTranslateToken Field_Amount;

    /// <summary>
    /// The generic 'Debug' text.
    /// </summary>
    [DefaultTranslation("Debug")] public static NorrorelTranslateToken Field_Debug;

    /// <summary>
    /// The generic 'Name' text.
    /// </summary>
    [DefaultTranslation("Name")] public static NorrorelTranslateToken Field_Name;

    /// <summary>
    /// The generic 'Language' text
    /// </summary>
    [DefaultTranslation("Language")] public static NorrorelTranslateToken Field_Language;

    /// <summary>
    /// The generic 'Item type' text
    /// </summary>
    [DefaultTranslation("Item type")] public static NorrorelTranslateToken Field_ItemType;

    /// <summary>
    /// The gerneic 'type' text
    /// </summary>
    [DefaultTranslation("Type")] public static NorrorelTranslateToken Field_Type;

    /// <summary>
    /// The sync tables active modified only
    /// </summary>
    [DefaultTranslation("Only sync tables modified since last sync")] public static NorrorelTranslateToken Field_SyncModifiedOnly;

    /// <summary>
    /// Text for the nutrient contribution type.
    /// </summary>
    [DefaultTranslation("Type")] public static NorrorelTranslateToken Field_NutrientContributionType;

    /// <summary>
    /// Text for the recipe composition.
    /// </summary>
    [DefaultTranslation("Recipe composition")] public static NorrorelTranslateToken Field_RecipeComposition;

    /// <summary>
    /// The 'Action' text.
    /// </summary>
    [DefaultTranslation("Action")] public static NorrorelTranslateToken Field_Action;

    /// <summary>
    /// The generic 'Factor' text
    /// </summary>
    [DefaultTranslation("Factor")] public static NorrorelTranslateToken Field_Factor;

    /// <summary>
    /// The generic 'New value' text
    /// </summary>
    [DefaultTranslation("New value")] public static NorrorelTranslateToken Field_NewValue;

    /// <summary>
    /// The generic 'Old value' text
    /// </summary>
    [DefaultTranslation("Old value")] public static NorrorelTranslateToken Field_OldValue;

    /// <summary>
    /// The generic 'New type' text
    /// </summary>
    [DefaultTranslation("New type")] public static NorrorelTranslateToken Field_NewType;

    /// <summary>
    /// The generic 'Old type' text
    /// </summary>
    [DefaultTranslation("Old type")] public static NorrorelTranslateToken Field_OldType;

    /// <summary>
    /// The generic 'Login name' text.
    /// </summary>
    /// <seealso cref="Norrorel.Framework.Model.User.LoginName" />
    [DefaultTranslation("Login name")] public static NorrorelTranslateToken Field_LoginName;

    /// <summary>
    /// The generic 'Organization' text.
    /// </summary>
    /// <seealso cref="Norrorel.Framework.Model.User.OrganizationId" />
    [DefaultTranslation("Organization")] public static NorrorelTranslateToken Field_Organization;

    /// <summary>
    /// The generic 'System user' text.
    /// </summary>
    /// <seealso cref="Norrorel.Framework.Model.User.IsSystemUser" />
    [DefaultTranslation("System user")] public static NorrorelTranslateToken Field_SystemUser;

    /// <summary>
    /// The generic 'Private' text.
    /// </summary>
    /// <seealso cref="Norrorel.Framework.Model.UserSettings.IsPrivate" />
    [DefaultTranslation("Private")] public static NorrorelTranslateToken Field_Private;

    /// <summary>
    /// The generic 'Public' text.
    /// </summary>
    /// <seealso cref="Norrorel.Framework.Model.UserSettings.IsPrivate" />
    [DefaultTranslation("Public")] public static NorrorelTranslateToken Field_Public;

    /// <summary>
    /// The generic 'Created by' text
    /// </summary>
    [DefaultTranslation("Created by")] public static NorrorelTranslateToken Field_CreatedBy;

    /// <summary>
    /// The generic 'Created on' text
    /// </summary>
    [DefaultTranslation("Created on")] public static NorrorelTranslateToken Field_CreatedOn;

    /// <summary>
    /// The generic 'Modified by' text
    /// </summary>
    [DefaultTranslation("Modified by")] public static NorrorelTranslateToken Field_ModifiedBy;

    /// <summary>
    /// The generic 'Modified on' text
    /// </summary>
    [DefaultTranslation("Modified on")] public static NorrorelTranslateToken Field_ModifiedOn;

    /// <summary>
    /// The generic 'Hierarchical object' text
    /// </summary>
    [DefaultTranslation("Hierarchical object")] public static NorrorelTranslateToken Field_HierarchicalObject;

    /// <summary>
    /// The 'Created before' text.
    /// </summary>
    [DefaultTranslation("Created before")] public static NorrorelTranslateToken Field_CreatedBefore;

    /// <summary>
    /// The 'Created after' text.
    /// </summary>
    [DefaultTranslation("Created after")] public static NorrorelTranslateToken Field_CreatedAfter;

    /// <summary>
    /// The 'Role' text.
    /// </summary>
    [DefaultTranslation("Role")] public static NorrorelTranslateToken Field_Role;

    /// <summary>
    /// The 'Max Permission' text.
    /// </summary>
    [DefaultTranslation("Permissons")] public static NorrorelTranslateToken Field_MaxPermission;

    /// <summary>
    /// The 'Parameter' text.
    /// </summary>
    [DefaultTranslation("Parameter")] public static NorrorelTranslateToken Field_Parameter;

    /// <summary>
    /// The 'Password' text.
    /// </summary>
    [DefaultTranslation("Password")] public static NorrorelTranslateToken Field_Password;

    /// <summary>
    /// The genric 'Model' text
    /// </summary>
    [DefaultTranslation("Model")] public static NorrorelTranslateToken Field_Model;

    /// <summary>
    /// The 'Equation display name' text.
    /// </summary>
    [DefaultTranslation("Equation display name")] public static NorrorelTranslateToken Field_EquationDisplayName;

    /// <summary>
    /// The 'Number of references' text.
    /// </summary>
    [DefaultTranslation("#refs")] public static NorrorelTranslateToken Field_NumberOfReferences;

    /// <summary>
    /// The generic 'Old code' text
    /// </summary>
    [DefaultTranslation("Old code")] public static NorrorelTranslateToken Field_OldCode;

    /// <summary>
    /// The generic 'New code' text
    /// </summary>
    [DefaultTranslation("New code")] public static NorrorelTranslateToken Field_NewCode;

    /// <summary>
    /// The 'Color' text.
    /// </summary>
    [DefaultTranslation("Color")] public static NorrorelTranslateToken Field_Color;

    /// <summary>
    /// The 'Show' text.
    /// </summary>
    [DefaultTranslation("Show")] public static NorrorelTranslateToken Field_Show;

    /// <summary>
    /// The 'Show relations' text.
    /// </summary>
    [DefaultTranslation("Show relations")] public static NorrorelTranslateToken Field_ShowRelations;

    /// <summary>
    /// The 'Allow constraints relaxation' text
    /// </summary>
    [DefaultTranslation("Allow constraint relaxation")] public static NorrorelTranslateToken Field_AllowConstraintRelaxation;

    /// <summary>
    /// Information about the amount of shown deleterelations
    /// </summary>
    [DefaultTranslation("A maximum of 30 delete relations is shown. It is possible that more delete relations exist.\nResolve the blocking relations of current list in order to see more delete relations.")]
    public static NorrorelTranslateToken Field_ShowRelationsInfo;

    /// <summary>
    /// A message indicating that the update of user settings table has failed (e.g. during Exit)
    /// </summary>
    [DefaultTranslation("User settings table")] public static NorrorelTranslateToken Field_UserSettingsTable;
    #endregion

    /// <summary>
    /// The 'AnimalIdentifier' text.
    /// </summary>
    [DefaultTranslation("Animal identifier")] public static NorrorelTranslateToken Field_AnimalIdentifier;


    /// <summary>
    /// The 'Classification' text.
    /// </summary>
    [DefaultTranslation("Classification")] public static NorrorelTranslateToken Field_Classification;

    /// <summary>
    /// The 'Generated code' text 
    /// </summary>
    [DefaultTranslation("Generated code")] public static NorrorelTranslateToken Field_GeneratedCode;

    /// <summary>
    /// The 'Version' text
    /// </summary>
    [DefaultTranslation("Version")] public static NorrorelTranslateToken Field_Version;

    /// <summary>
    /// The 'Version information' text
    /// </summary>
    [DefaultTranslation("Version information")] public static NorrorelTranslateToken Field_VersionInformation;

    /// <summary>
    /// The 'Reason for change' text
    /// </summary>
    [DefaultTranslation("Reason for change")] public static NorrorelTranslateToken Field_ReasonForChange;

    /// <summary>
    /// The 'Linked tag' text
    /// </summary>
    [DefaultTranslation("Linked tag")] public static NorrorelTranslateToken Field_LinkedTag;

    /// <summary>
    /// The 'Sequence' text
    /// </summary>
    [DefaultTranslation("Sequence")] public static NorrorelTranslateToken Field_Sequence;

    /// <summary>
    /// The 'Valid on' text
    /// </summary>
    [DefaultTranslation("Valid on")] public static NorrorelTranslateToken Field_ValidOn;

    /// <summary>
    /// The 'Type composition' text
    /// </summary>
    [DefaultTranslation("Type composition")] public static NorrorelTranslateToken Field_TypeComposition;

    /// <summary>
    /// The 'Type analysis' text
    /// </summary>
    [DefaultTranslation("Type analysis")] public static NorrorelTranslateToken Field_TypeAnalysis;

    /// <summary>
    /// The 'Valid now' text
    /// </summary>
    [DefaultTranslation("Valid now")] public static NorrorelTranslateToken Field_ValidNow;

    #region General tranlastion tokens

    /// <summary>
    /// Token for new entities.
    /// </summary>
    [DefaultTranslation("New {0}")] public static NorrorelTranslateToken EntityNewToken;

    /// <summary>
    /// Token for creating new entities.
    /// </summary>
    [DefaultTranslation("Create new {0}")] public static NorrorelTranslateToken EntityCreateNewToken;

    /// <summary>
    /// Token for existing entities.
    /// </summary>
    [DefaultTranslation("Existing {0}")] public static NorrorelTranslateToken EntityExistingToken;

    /// <summary>
    /// Token for editing entities.
    /// </summary>
    [DefaultTranslation("Edit {0}")] public static NorrorelTranslateToken EntityEditToken;

    /// <summary>
    /// Token for viewing entities.
    /// </summary>
    [DefaultTranslation("View {0}")] public static NorrorelTranslateToken EntityViewToken;
    
    /// <summary>
    /// Token for viewing approved entities.
    /// </summary>
    [DefaultTranslation("View approved {0}")] public static NorrorelTranslateToken EntityViewApprovedToken;

    /// <summary>
    /// Token for searching entities.
    /// </summary>
    [DefaultTranslation("Search {0}")] public static NorrorelTranslateToken EntitySearchToken;

    /// <summary>
    /// An empty token to be used when there is usually no translation needed.
    /// </summary>
    [DefaultTranslation(null)] public static NorrorelTranslateToken Empty;

    /// <summary>
    /// 'No description' text.
    /// </summary>
    [DefaultTranslation("<no description>")] public static NorrorelTranslateToken NoDescription;

    /// <summary>
    /// 'No Name text.
    /// </summary>
    [DefaultTranslation("<no name>")] public static NorrorelTranslateToken NoName;

    /// <summary>
    /// Translation for the Ok button.
    /// </summary>
    [DefaultTranslation("Ok")] public static NorrorelTranslateToken Ok;

    /// <summary>
    /// Translation for the Yes button.
    /// </summary>
    [DefaultTranslation("Yes")] public static NorrorelTranslateToken Yes;

    /// <summary>
    /// Translation for the No button.
    /// </summary>
    [DefaultTranslation("No")] public static NorrorelTranslateToken No;

    /// <summary>
    /// Translation for the Cancel button.
    /// </summary>
    [DefaultTranslation("Cancel")] public static NorrorelTranslateToken Cancel;

    /// <summary>
    /// Translation for the Value Type button.
    /// </summary>
    [DefaultTranslation("Value Type")] public static NorrorelTranslateToken ValueType;

    /// <summary>
    /// Translation for the Value text.
    /// </summary>
    [DefaultTranslation("Value")] public static NorrorelTranslateToken Value;

    /// <summary>
    /// Translation for the Add button.
    /// </summary>
    /// <remarks>Do not use periods here due to GridLibrary error</remarks>
    [DefaultTranslation("Add")] public static NorrorelTranslateToken Add;

    /// <summary>
    /// Translation for the Select button.
    /// </summary>
    [DefaultTranslation("Select")] public static NorrorelTranslateToken Select;

    /// <summary>
    /// Translation for the Deselect button.
    /// </summary>
    [DefaultTranslation("Deselect")] public static NorrorelTranslateToken Deselect;

    /// <summary>
    /// Generic translation token for "all" items of entity type.
    /// </summary>
    [DefaultTranslation("All {0}")] public static NorrorelTranslateToken All_EntityType;

    /// <summary>
    /// Translation for the Remove button.
    /// </summary>
    [DefaultTranslation("Remove")] public static NorrorelTranslateToken Remove;

    /// <summary>
    /// Translation for the 'Header' of an entity
    /// </summary>
    [DefaultTranslation("Header")] public static NorrorelTranslateToken Header;

    /// <summary>
    /// Translation for the 'General' of an entity
    /// </summary>
    [DefaultTranslation("General")] public static NorrorelTranslateToken General;

    /// <summary>
    /// Token for filters.
    /// </summary>
    [DefaultTranslation("Filter")] public static NorrorelTranslateToken Filter;

    /// <summary>
    /// Token for filters.
    /// </summary>
    [DefaultTranslation("Filters")] public static NorrorelTranslateToken Filters;

    /// <summary>
    /// Token for the 'Filters' button that show the 'Filters' panel.
    /// </summary>
    [DefaultTranslation("Filters pane", "Open the filters pane")] public static NorrorelTranslateToken FiltersPane;

    /// <summary>
    /// Translation token for 'X selected items / Y visible items / Z total items'
    /// </summary>
    [DefaultTranslation("{0} selected / {1} visible / {2} total")] public static NorrorelTranslateToken GridControl_FooterSelectedVisibleTotal;

    /// <summary>
    /// Translation token for 'X visible items / Z total items'
    /// </summary>
    [DefaultTranslation("{0} visible / {1} total")] public static NorrorelTranslateToken GridControl_FooterVisibleTotal;

    /// <summary>
    /// Translation token for 'X selected items / Y visible items'
    /// </summary>
    [DefaultTranslation("{0} selected / {1} visible")] public static NorrorelTranslateToken GridControl_FooterSelectedVisible;

    /// <summary>
    /// Translation token for 'X visible items'
    /// </summary>
    [DefaultTranslation("{0} visible")] public static NorrorelTranslateToken GridControl_FooterVisible;

    /// <summary>
    /// Translation token for 'Copy column to'
    /// </summary>
    [DefaultTranslation("Copy column to")] public static NorrorelTranslateToken GridControl_CopyColumnTo;

    /// <summary>
    /// Translation token for 'Reset layout'
    /// </summary>
    [DefaultTranslation("Reset layout")] public static NorrorelTranslateToken GridControl_ResetLayout;

    /// <summary>
    /// Translation token for 'Print preview'
    /// </summary>
    [DefaultTranslation("Print preview")] public static NorrorelTranslateToken GridControl_PrintPreview;

    /// <summary>
    /// Translation token for 'Export to excel'
    /// </summary>
    [DefaultTranslation("Export to excel")] public static NorrorelTranslateToken GridControl_ExportToExcel;

    /// <summary>
    /// Translation token for 'Open in excel'
    /// </summary>
    [DefaultTranslation("Open in excel")] public static NorrorelTranslateToken GridControl_OpenInExcel;

    /// <summary>
    /// Translation token for 'Select whole column'
    /// </summary>
    [DefaultTranslation("Select whole column")] public static NorrorelTranslateToken GridControl_SelectWholeColumn;

    /// <summary>
    /// Translation token for 'Replace'
    /// </summary>
    [DefaultTranslation("Replace")] public static NorrorelTranslateToken GridControl_Replace;

    /// <summary>
    /// Translation token for 'Freeze left column'
    /// </summary>
    [DefaultTranslation("Freeze column")] public static NorrorelTranslateToken GridControl_FreezeLeftColumn;

    /// <summary>
    /// Translation token for 'Unfreeze column'
    /// </summary>
    [DefaultTranslation("Unfreeze column")] public static NorrorelTranslateToken GridControl_UnFreezeColumn;

    /// <summary>
    /// Translation token for 'Freeze left band'
    /// </summary>
    [DefaultTranslation("Freeze band")] public static NorrorelTranslateToken GridControl_FreezeLeftBand;

    /// <summary>
    /// Translation token for 'Unfreeze band'
    /// </summary>
    [DefaultTranslation("Unfreeze band")] public static NorrorelTranslateToken GridControl_UnFreezeBand;

    /// <summary>
    /// Translation token for 'Show auto filter row'
    /// </summary>
    [DefaultTranslation("Show auto filter row")] public static NorrorelTranslateToken GridControl_ShowAutoFilterRow;

    /// <summary>
    /// Translation token for 'Hide auto filter row'
    /// </summary>
    [DefaultTranslation("Hide auto filter row")] public static NorrorelTranslateToken GridControl_HideAutoFilterRow;

    /// <summary>
    /// Translation token for indicate drag drop before
    /// </summary>
    [DefaultTranslation("The following items will be moved before : ")] public static NorrorelTranslateToken GridControl_DragDropBefore;

    /// <summary>
    /// Translation token for indicate drag drop insert
    /// </summary>
    [DefaultTranslation("The following items will be moved to : ")] public static NorrorelTranslateToken GridControl_DragDropInsert;

    /// <summary>
    /// Translation token for indicate drag drop after
    /// </summary>
    [DefaultTranslation("The following items will be moved after : ")] public static NorrorelTranslateToken GridControl_DragDropAfter;

    /// <summary>
    /// Translation token for indicate drag drop cannot be done
    /// </summary>
    [DefaultTranslation("Cannot drop here")] public static NorrorelTranslateToken GridControl_DragDropCannotDrop;

    /// <summary>
    /// Translation token for required fields.
    /// </summary>
    [DefaultTranslation("Required value")] public static NorrorelTranslateToken RequiredValue;

    /// <summary>
    /// Translation token for required fields warning message
    /// </summary>
    [DefaultTranslation("A required value is missing {0}")] public static NorrorelTranslateToken RequiredValueIsMissing;

    /// <summary>
    /// Translation token for max length exceeded.
    /// </summary>
    [DefaultTranslation("Max length exceeded")] public static NorrorelTranslateToken MaxLengthExceeded;

    /// <summary>
    /// Translation token for not unique.
    /// </summary>
    [DefaultTranslation("Not unique")] public static NorrorelTranslateToken NotUnique;

    /// <summary>
    /// Translation token for combination not unique.
    /// </summary>
    [DefaultTranslation("Combination is not unique")] public static NorrorelTranslateToken CombinationNotUnique;

    /// <summary>
    /// Translation token for invalid characters.
    /// </summary>
    [DefaultTranslation("Invalid characters (\"|)")] public static NorrorelTranslateToken InvalidCharacters;

    /// <summary>
    /// Translation token for when code contains invalid characters.
    /// </summary>
    [DefaultTranslation("Code contains invalid characters ({0})")] public static NorrorelTranslateToken CodeContainsInvalidCharacters;

    /// <summary>
    /// Translation token for invalid foreign key.
    /// </summary>
    [DefaultTranslation("Foreign key does not exist")] public static NorrorelTranslateToken InvalidForeignKey;

    /// <summary>
    /// Translation token for the factor cannot be 0
    /// </summary>
    [DefaultTranslation("Factor cannot be 0")] public static NorrorelTranslateToken FactorCannotBeZero;

    /// <summary>
    /// Translation token for tabcontrol close tab contect menu.
    /// </summary>
    [DefaultTranslation("Close tab")] public static NorrorelTranslateToken Tabmanager_CloseTab;

    /// <summary>
    /// Translation token for tabcontrol close all tabs contect menu.
    /// </summary>
    [DefaultTranslation("Close all tabs")] public static NorrorelTranslateToken Tabmanager_CloseAllTabs;
    
    /// <summary>
    /// Translation token for tabcontrol close other tabs contect menu.
    /// </summary>
    [DefaultTranslation("Close other tabs")] public static NorrorelTranslateToken Tabmanager_CloseOtherTabs;

    /// <summary>
    /// Translation token for 'Security_GrantedSecurityPropertyPermissions' context menu.
    /// </summary>
    [DefaultTranslation("Granted security property permission")] public static NorrorelTranslateToken Security_GrantedSecurityPropertyPermissions;

    /// <summary>
    /// Translation token for 'Security_GrantedFunctionPermissions' context menu.
    /// </summary>
    [DefaultTranslation("Granted function permission")] public static NorrorelTranslateToken Security_GrantedFunctionPermissions;

    /// <summary>
    /// Busy loading token.
    /// </summary>
    [DefaultTranslation("Loading...")] public static NorrorelTranslateToken BusyLoading;

    /// <summary>
    /// Busy deleting token.
    /// </summary>
    [DefaultTranslation("Deleting '{0}'\n({1} done, {2} remaining)")] public static NorrorelTranslateToken DeleteProgress;

    /// <summary>
    /// Busy checking permissions token.
    /// </summary>
    [DefaultTranslation("Checking permission for '{0}'.\n({1} done, {2} remaining)")] public static NorrorelTranslateToken CheckingPermissionsProgress;

    /// <summary>
    /// Translation token for the content blocked due to insufficient permissions
    /// </summary>
    [DefaultTranslation("Content is blocked")] public static NorrorelTranslateToken ContentBlocked;

    /// <summary>
    /// Translation token when query definition part is blocked due to insufficient permissions
    /// </summary>
    [DefaultTranslation("You have no permission to see this content.")] public static NorrorelTranslateToken NoPermissionForContent;

    /// <summary>
    /// Translation token when query definition is blocked due to insufficient permissions of one or more clauses.
    /// </summary>
    [DefaultTranslation("You cannot execute the query because you have no permission on one or more clauses.")] public static NorrorelTranslateToken NoPermissionForQueryDefinitionClauses;

    /// <summary>
    /// Translation token when no results are found
    /// </summary>
    [DefaultTranslation("No results")] public static NorrorelTranslateToken NoResults;

    /// <summary>
    /// Translation token for 'Try adapting your filter.'
    /// </summary>
    [DefaultTranslation("Try adapting your filter.")] public static NorrorelTranslateToken AdaptYourFilter;

    /// <summary>
    /// Translation token for 'To see results, select a dimension in the button bar.'
    /// </summary>
    [DefaultTranslation("To see results, select a dimension in the button bar.")] public static NorrorelTranslateToken SelectDimensionInButtonBar;

    /// <summary>
    /// Translation token for 'To see results, select first dimension in the button bar.'
    /// </summary>
    [DefaultTranslation("To see results, select first dimension in the button bar.")] public static NorrorelTranslateToken SelectFirstDimensionInButtonBar;

    /// <summary>
    /// Translation token for 'An error occured'
    /// </summary>
    [DefaultTranslation("An error occurred")] public static NorrorelTranslateToken Error;

    /// <summary>
    /// Translation token for 'Clear all filters'
    /// </summary>
    [DefaultTranslation("Clear all filters")] public static NorrorelTranslateToken ClearAllFilters;

    /// <summary>
    /// Translation token for 'No items available'
    /// </summary>
    [DefaultTranslation("No items available")] public static NorrorelTranslateToken NoGridItems;

    /// <summary>
    /// Translation token for 'Not unique, already exists in name system: {0}'
    /// </summary>
    [DefaultTranslation("Not unique, already exists in name system: {0}")] public static NorrorelTranslateToken NotUniqueExistsInNameSystems;

    /// <summary>
    /// Translation token for 'Code: {0} already exists in name system: {1}'
    /// </summary>
    [DefaultTranslation("Code: {0} already exists in name system: {1}")] public static NorrorelTranslateToken CodeAlreadyExistsInNameSystems;

    /// <summary>
    /// Translation token for 'Name system code is equal to original code'
    /// </summary>
    [DefaultTranslation("Name system code is equal to original code")] public static NorrorelTranslateToken NameSystemCodeEqualToBase;

    /// <summary>
    /// Translation token for 'Name system code contains invalid characters'
    /// </summary>
    [DefaultTranslation("Name system code contains invalid characters (\"|)")] public static NorrorelTranslateToken NameSystemCodeInvalidCharacters;

    /// <summary>
    /// Translation token for 'Fill in correct CAS number(s) and concentration(s)'
    /// </summary>
    [DefaultTranslation("Fill in correct CAS number(s) and concentration")]
    public static NorrorelTranslateToken FillInCasNumberAndConcentration;

    /// <summary>
    /// Translation token for 'Fill in CAS number'
    /// </summary>
    [DefaultTranslation("Fill in CAS number")] public static NorrorelTranslateToken FillInCasNumber;

    /// <summary>
    /// Tokens details info
    /// </summary>
    [DefaultTranslation("Tags")] public static NorrorelTranslateToken Tags;
    /// <summary>
    /// Statuses details info
    /// </summary>
    [DefaultTranslation("Statuses")] public static NorrorelTranslateToken Statuses;

    /// <summary>
    /// Values details info
    /// </summary>
    [DefaultTranslation("Values")] public static NorrorelTranslateToken Values;

    /// <summary>
    /// Search token.
    /// </summary>
    [DefaultTranslation("Search")] public static NorrorelTranslateToken SearchLabel;

    /// <summary>
    /// New token.
    /// </summary>
    [DefaultTranslation("Add new value")] public static NorrorelTranslateToken NewTokenLabel;

    /// <summary>
    /// Target token.
    /// </summary>
    [DefaultTranslation("Target")] public static NorrorelTranslateToken Target;

    /// <summary>
    /// Minimum token.
    /// </summary>
    [DefaultTranslation("Minimum")]
    public static NorrorelTranslateToken Minimum;

    /// <summary>
    /// Maximum token.
    /// </summary>
    [DefaultTranslation("Maximum")] public static NorrorelTranslateToken Maximum;

    /// <summary>
    /// Delete relation source linked to target token.
    /// </summary>
    [DefaultTranslation("{0} linked to {1}")] public static NorrorelTranslateToken DeleteRelation_SourceLinkedToTarget;

    /// <summary>
    /// Delete relation target is used in token.
    /// </summary>
    [DefaultTranslation("{0} used in {1}")] public static NorrorelTranslateToken DeleteRelation_TargetUsedInSource;

    /// <summary>
    /// Delete relation target is in edit mode.
    /// </summary>
    [DefaultTranslation("{0} being edited")] public static NorrorelTranslateToken DeleteRelation_TargetBeingEdited;

    /// <summary>
    /// Delete relation has blocking token.
    /// </summary>
    [DefaultTranslation("Blocking relations or insufficient permission")]public static NorrorelTranslateToken DeleteRelation_BlockingRelationsOrInsufficientPermissions;

    /// <summary>
    /// "Delete X items and Y relations"
    /// </summary>
    [DefaultTranslation("Delete {0} items and {1} relations")] public static NorrorelTranslateToken DeleteRelation_DeleteItemsAndRelations;

    /// <summary>
    /// Save changes token.
    /// </summary>
    [DefaultTranslation("Save changes")] public static NorrorelTranslateToken MsgBox_SavePendingChangesTitle;

    /// <summary>
    /// Save pending changes token.
    /// </summary>
    [DefaultTranslation("Do you want to save the pending changes?")]
    public static NorrorelTranslateToken MsgBox_SavePendingChanges_Default;

    /// <summary>
    /// Save pending changes token for a certain entity.
    /// </summary>
    [DefaultTranslation("Do you want to save the changes for {0} {1}?")]
    public static NorrorelTranslateToken MsgBox_SavePendingChanges_WithArgumentEntityTypeAndDisplayValue;

    /// <summary>
    /// Save pending changes token for a certain entity.
    /// </summary>
    [DefaultTranslation("Do you want to save the changes for the {0} folders?")]
    public static NorrorelTranslateToken MsgBox_SavePendingChanges_WithArgumentFolders;

    /// <summary>
    /// Keep changes token.
    /// </summary>
    [DefaultTranslation("Keep changes")]
    public static NorrorelTranslateToken MsgBox_KeepPendingChangesTitle;

    /// <summary>
    /// Keep changes token.
    /// </summary>
    [DefaultTranslation("Do you want to keep the pending changes?")]
    public static NorrorelTranslateToken MsgBox_KeepPendingChanges_Default;

    /// <summary>
    /// Keep changes token for a certain entity.
    /// </summary>
    [DefaultTranslation("Do you want to keep the changes for '{0}'?")]
    public static NorrorelTranslateToken MsgBox_KeepPendingChanges_WithArgumentProperty;

    /// <summary>
    /// Concurrent edit detected token.
    /// </summary>
    [DefaultTranslation("Concurrent edit detected.")] public static NorrorelTranslateToken MsgBox_ConcurrentEditTitle;

    /// <summary>
    /// Concurrent edit token.
    /// </summary>
    [DefaultTranslation("This item was edited (by user '{0}') and will result in a concurrency error if you try to save.")]
    public static NorrorelTranslateToken MsgBox_ConcurrentEdit;

    /// <summary>
    /// Concurrent delete detected token.
    /// </summary>
    [DefaultTranslation("Concurrent delete detected.")] public static NorrorelTranslateToken MsgBox_ConcurrentDeleteTitle;

    /// <summary>
    /// Concurrent delete token.
    /// </summary>
    [DefaultTranslation("This item was deleted (by user '{0}') and will result in a concurrency error if you try to save.")]
    public static NorrorelTranslateToken MsgBox_ConcurrentDelete;

    /// <summary>
    /// Entity delete confirmation title token.
    /// </summary>
    [DefaultTranslation("Delete {0}(s)")]
    public static NorrorelTranslateToken MsgBox_DeleteEntityConfirmationTitle;

    /// <summary>
    /// Delete recipe with subrecipes title token.
    /// </summary>
    [DefaultTranslation("Delete with sub recipes")]
    public static NorrorelTranslateToken MsgBox_DeleteRecipesWithSubrecipesTitle;

    /// <summary>
    /// Not possible to open the production order because there is no active product
    /// </summary>
    [DefaultTranslation("Not possible to open the production order because there is no active product.")]
    public static NorrorelTranslateToken MsgBox_NoActiveProduct;

    /// <summary>
    /// Not possible to open the production order because there is no active product, title
    /// </summary>
    [DefaultTranslation("No active product")]
    public static NorrorelTranslateToken MsgBox_NoActiveProductTitle;

    /// <summary>
    /// No products available
    /// </summary>
    [DefaultTranslation("No products available for this product master.")]
    public static NorrorelTranslateToken MsgBox_NoProductsForMaster;

    /// <summary>
    /// No products available title
    /// </summary>
    [DefaultTranslation("No products")]
    public static NorrorelTranslateToken MsgBox_NoProductsForMasterTitle;

    /// <summary>
    /// CalveTix configuration issue.
    /// </summary>
    [DefaultTranslation("CalveTix configuration issue")]
    public static NorrorelTranslateToken MsgBox_CalveTixConfigurationIssueTitle;

    /// <summary>
    /// CalveTix log in mail successfully sent to X.
    /// </summary>
    [DefaultTranslation("A link to log in to CalveTix has been sent to {0}. In case an issue occurs, please contact CalveTix.")]
    public static NorrorelTranslateToken MsgBox_CalveTixLogInLinkSent;

    /// <summary>
    /// Not possible to open the project because there are production orders without a linked product.
    /// </summary>
    [DefaultTranslation("Not possible to open the project because there are production orders without a linked product.")]
    public static NorrorelTranslateToken MsgBox_NotPossibleToOpenProjectBecauseProductionOrdersWithoutLinkedProduct;

    /// <summary>
    /// Production order(s) without a linked product.
    /// </summary>
    [DefaultTranslation("No products linked")]
    public static NorrorelTranslateToken MsgBox_NoProductsLinkedTitle;

    /// <summary>
    /// Delete entities confirmation message token.
    /// </summary>
    [DefaultTranslation("Are you sure you want to delete the selected {0}(s)?")]
    public static NorrorelTranslateToken MsgBox_DeleteMultiConfirmation;

    /// <summary>
    /// Delete recipes with subrecipes confirmation message token.
    /// </summary>
    [DefaultTranslation("Are you sure you want to delete the selected recipe(s) and sub recipes?")]
    public static NorrorelTranslateToken MsgBox_DeleteRecipesWithSubrecipes;

    /// <summary>
    /// Approval roles delete message token.
    /// </summary>
    [DefaultTranslation("Are you sure you want to delete the selected approval role(s)?\nThis will influence the approval status of one or more products.")]
    public static NorrorelTranslateToken MsgBox_DeleteMultiConfirmationApprovalRoles;

    /// <summary>
    /// Cannot quit if tasks are busy, message token.
    /// </summary>
    [DefaultTranslation("You cannot close the application because there is a background task running. As soon as the background task is finished, you can close BESTMIX® Recipe Management.")]
    public static NorrorelTranslateToken MsgBox_CannotQuitIfTasksRunning;

    /// <summary>
    /// Cannot quit if tasks are busy, title token.
    /// </summary>
    [DefaultTranslation("Exit not possible.")]
    public static NorrorelTranslateToken MsgBox_CannotQuitTitle;

    /// <summary>
    /// Quit confirmation token.
    /// </summary>
    [DefaultTranslation("Are you sure you want to exit?")]
    public static NorrorelTranslateToken MsgBox_QuitConfirmation;

    /// <summary>
    /// Quit confirmation title token.
    /// </summary>
    [DefaultTranslation("Exit application")]
    public static NorrorelTranslateToken MsgBox_QuitConfirmationTitle;

    /// <summary>
    /// Please select items token.
    /// </summary>
    [DefaultTranslation("You need to select at least one item.")]
    public static NorrorelTranslateToken MsgBox_PleaseSelectItems;

    /// <summary>
    /// Please select single item token.
    /// </summary>
    [DefaultTranslation("You need to select a single item.")]
    public static NorrorelTranslateToken MsgBox_PleaseSelectSingleItem;

    /// <summary>
    /// No items selected token.
    /// </summary>
    [DefaultTranslation("No items selected")] public static NorrorelTranslateToken MsgBox_NoItemsSelected;

    /// <summary>
    /// Too many items selected token.
    /// </summary>
    [DefaultTranslation("Too many items selected")] public static NorrorelTranslateToken MsgBox_TooManyItemsSelected;

    /// <summary>
    /// Select unit type token.
    /// </summary>
    [DefaultTranslation("Select unit type")] public static NorrorelTranslateToken MsgBox_SelectUnitType;

    /// <summary>
    /// Volume base unit not selected token.
    /// </summary>
    [DefaultTranslation("You need to select a volume base unit in the application settings to select volume as unit type.")]
    public static NorrorelTranslateToken MsgBox_VolumBaseUnitMustBeSet;

    /// <summary>
    /// Save failed token.
    /// </summary>
    [DefaultTranslation("Save not possible")] public static NorrorelTranslateToken MsgBox_SaveFailedTitle;

    /// <summary>
    /// Save failed token containing missing required fields.
    /// </summary>
    [DefaultTranslation("Save not possible because there are still required fields: {0}")]
    public static NorrorelTranslateToken MsgBox_SaveFailedNoValidStateWithMissingFields;

    /// <summary>
    /// Save failed token containing missing required fields.
    /// </summary>
    [DefaultTranslation("Save not possible because there are still required fields.")] 
    public static NorrorelTranslateToken MsgBox_StillRequiredFields;

    /// <summary>
    /// Save failed token containing unique fields message.
    /// </summary>
    [DefaultTranslation("Save not possible because the combination of certain fields is not unique.")]
    public static NorrorelTranslateToken MsgBox_CombinationNotUnique;

    /// <summary>
    /// Save failed token containing unique fields message with one or more fields.
    /// </summary>
    [DefaultTranslation("Save not possible because the combination of the following fields is not unique: {0}")]
    public static NorrorelTranslateToken MsgBox_CombinationNotUniqueWithFields;

    /// <summary>
    /// Save failed token, when the validation finds issues.
    /// </summary>
    [DefaultTranslation("You need to verify that all required fields are filled in.")]
    public static NorrorelTranslateToken MsgBox_SaveFailedNoValidState;

    /// <summary>
    /// Translation token for the set translations title
    /// </summary>
    [DefaultTranslation("Set translations")]    
    public static NorrorelTranslateToken MsgBox_SetTranslationsTitle;

    /// <summary>
    /// Translation token for trying to refresh a new item.
    /// </summary>
    [DefaultTranslation("Refresh not possible on a new item.")]    
    public static NorrorelTranslateToken MsgBox_CannotRefreshIfNewItem;

    /// <summary>
    /// Translation token for refresh failure.
    /// </summary>
    [DefaultTranslation("Refresh not possible")]    
    public static NorrorelTranslateToken MsgBox_CannotRefreshIfNewEntityTitle;

    /// <summary>
    /// Translation token for trying to delete a new item.
    /// </summary>
    [DefaultTranslation("Delete not possible on a new item.")]    
    public static NorrorelTranslateToken MsgBox_CannotDeleteIfNewItem;

    /// <summary>
    /// Translation token for delete confirmation
    /// </summary>
    [DefaultTranslation("Delete not possible")] public static NorrorelTranslateToken MsgBox_CannotDeleteIfNewEntityTitle;

    /// <summary>
    /// Translation token for trying to confirm a incorrect password
    /// </summary>
    [DefaultTranslation("The password you entered is incorrect")]    
    public static NorrorelTranslateToken MsgBox_PasswordIncorrect;

    /// <summary>
    /// Translation for the error message that occurs when code is not unique
    /// </summary>
    [DefaultTranslation("Code is not unique")] public static NorrorelTranslateToken MsgBox_CodeNotUnique;

    /// <summary>
    /// Translation for the error message that occurs when product self reference is detected within a substitution
    /// </summary>
    [DefaultTranslation( "Could not generate labels because a loop was detected due to the product source of ingredient: {0}")]
    public static NorrorelTranslateToken MsgBox_SelfReferencingLoopForLabelsDetected;

    /// <summary>
    /// Translation for the error message that occurs when product self reference is detected within a substitution
    /// </summary>
    [DefaultTranslation( "Could not export products because a loop was detected due to the product source of ingredient: {0}")]
    public static NorrorelTranslateToken MsgBox_SelfReferencingLoopForExportProductsDetected;

    /// <summary>
    /// Translation for the error message that occurs when product self reference is detected within a substitution
    /// </summary>
    [DefaultTranslation("Product {0} could not be created because a loop was detected due to the product source of ingredient {1}.")]
    public static NorrorelTranslateToken MsgBox_SelfReferencingLoopForProductsDetected;

    /// <summary>
    /// Translation for the error message that occurs when product self reference loop is detected in the replacementrules
    /// </summary>
    [DefaultTranslation("Product {0} cannot be created because a loop was detected due to the product source of ingredient {1}.")]
    public static NorrorelTranslateToken MsgBox_SelfReferencingLoopForProductsDetectedUpfront;

    /// <summary>
    /// Translation for the error message that occurs when product self reference is detected using substitutionrules.
    /// </summary>
    [DefaultTranslation("Product {0} could not be created because a loop was detected due to substitution.")]
    public static NorrorelTranslateToken MsgBox_SelfReferencingLoopForProductsDetectedSubstitution;

    /// <summary>
    /// Translation for the error message that occurs when product self reference situation is detected in a post process order.
    /// </summary>
    [DefaultTranslation("You cannot post process because the recipes are post processed in the wrong order.\r\nOne of the recipes contains an active product that is created within this post processing. Adjust the order, so the recipe of the active product is post processed first.")]
    public static NorrorelTranslateToken MsgBox_PostProcessingIncorrectOrder;

    /// <summary>
    /// Translation for the self-referencing loop detected title.
    /// </summary>
    [DefaultTranslation("Self-referencing loop detected")]
    public static NorrorelTranslateToken MsgBox_SelfReferencingLoopDetectedTitle;

    /// <summary>
    /// Translation token for Batch processing of equations succeeded with comments message.
    /// </summary>
    [DefaultTranslation("Batch processing of equations succeeded with comments")]
    public static NorrorelTranslateToken MsgBox_BatchProcessingEquationsWithComments;

    /// <summary>
    /// Translation token for Insufficient permissions message.
    /// </summary>
    [DefaultTranslation("You have insufficient permission to perform this action.")]
    public static NorrorelTranslateToken MsgBox_InsufficientPermissions;

    /// <summary>
    /// Translation token for "The copied data cannot be pasted because the column header '{0}' is not found.".
    /// </summary>
    [DefaultTranslation("The copied data cannot be pasted because the column header '{0}' is not found.")]
    public static NorrorelTranslateToken MsgBox_CannotPasteColumnHeaderNotFound;

    /// <summary>
    /// Translation token for "One or more materials cannot be found.".
    /// </summary>
    [DefaultTranslation("One or more materials cannot be found.")]
    public static NorrorelTranslateToken MsgBox_OneOrMoreMaterialsCannotBeFound;

    /// <summary>
    /// Translation token for "The copied data cannot be pasted because of incorrect column headers...".
    /// </summary>
    [DefaultTranslation("The copied data cannot be pasted because of incorrect column headers:\nThe column header '{0}' is required.\nThe supported optional headers are: {1}.")]
    public static NorrorelTranslateToken MsgBox_CannotPasteColumnHeadersIncorrect;

    /// <summary>
    /// Translation token for "The copied data cannot be pasted because of incorrect column headers: Duplicate column header(s) detected {0}."
    /// </summary>
    [DefaultTranslation("The copied data cannot be pasted because of incorrect column headers:\nDuplicate column header(s) detected: {0}.\n")]
    public static NorrorelTranslateToken MsgBox_CannotPasteDuplicateColumnHeader;

    /// <summary>
    /// Translation token for "Please report this error to your application manager or to the BESTMIX® Customer Service.".
    /// </summary>
    [DefaultTranslation("Report this error to your application manager or to the BESTMIX® Customer Service.")]
    public static NorrorelTranslateToken MsgBox_ReportErrorToCustomerService;

    /// <summary>
    /// Translation token for "More information"
    /// </summary>
    [DefaultTranslation("More information")]
    public static NorrorelTranslateToken MsgBox_MoreInformation;

    /// <summary>
    /// Translation token for "Less information"
    /// </summary>
    [DefaultTranslation("Less information")]
    public static NorrorelTranslateToken MsgBox_LessInformation;

    /// <summary>
    /// Translation token for "The copied data cannot be pasted"
    /// </summary>
    [DefaultTranslation("Data cannot be pasted")]
    public static NorrorelTranslateToken MsgBox_CannotPasteContent;


    /// <summary>
    /// Translation token for 'Overview'
    /// </summary>
    [DefaultTranslation("{0} overview")]
    public static NorrorelTranslateToken Navigation_OverviewToken;

    /// <summary>
    /// Translation token for 'Folders'
    /// </summary>
    [DefaultTranslation("{0} folders")]
    public static NorrorelTranslateToken Navigation_FoldersToken;

    /// <summary>
    /// Translation token for 'Types'
    /// </summary>
    [DefaultTranslation("Folder types")]
    public static NorrorelTranslateToken Navigation_FolderTypes;

    /// <summary>
    /// Translation token for 'General'
    /// </summary>
    [DefaultTranslation("General")]
    public static NorrorelTranslateToken Navigation_General;

    /// <summary>
    /// Translation token for 'SecurityRole'
    /// </summary>
    [DefaultTranslation("Security role")]
    public static NorrorelTranslateToken Navigation_SecurityRole;

    /// <summary>
    /// Translation token for 'Security_Role_PermissionSetOverview'
    /// </summary>
    [DefaultTranslation("Overview of the security role permission set")]
    public static NorrorelTranslateToken Navigation_SecurityRole_PermissionSetOverview;

    /// <summary>
    /// Translation token for 'Functions'
    /// </summary>
    [DefaultTranslation("Function categories")]
    public static NorrorelTranslateToken Navigation_FunctionCategories;

    /// <summary>
    /// Translation token for 'You need to select a {0}'
    /// </summary>
    [DefaultTranslation("You need to select a {0}")]
    public static NorrorelTranslateToken NeedToSelectEntityToken;

    /// <summary>
    /// Translation token for 'Navigation'
    /// </summary>
    [DefaultTranslation("Navigation")]
    public static NorrorelTranslateToken Navigation;

    /// <summary>
    /// Translation token for 'Ghs'
    /// </summary>
    [DefaultTranslation("GHS")]
    public static NorrorelTranslateToken Navigation_Ghs;

    /// <summary>
    /// Translation token for 'Swing'
    /// </summary>
    [DefaultTranslation("Swing")]
    public static NorrorelTranslateToken Navigation_Swing;

    /// <summary>
    /// Translation token for 'Overview'
    /// </summary>
    [DefaultTranslation("Overview")]
    public static NorrorelTranslateToken Navigation_Overview;

    /// <summary>
    /// Translation token for 'Details'
    /// </summary>
    [DefaultTranslation("Details")]
    public static NorrorelTranslateToken Navigation_Details;

    #endregion

    #region Report tokens

    /// <summary>
    /// Translation token for 'Captions'
    /// </summary>
    [DefaultTranslation("Captions")]
    public static NorrorelTranslateToken Report_Captions;

    /// <summary>
    /// Translation token for 'Caption'
    /// </summary>
    [DefaultTranslation("Caption")]
    public static NorrorelTranslateToken Report_Caption;

    /// <summary>
    /// Translation token for 'Caption row field 1'
    /// </summary>
    [DefaultTranslation("Caption row field 1")]
    public static NorrorelTranslateToken Report_CaptionRowField1;

    /// <summary>
    /// Translation token for 'Caption row field 2'
    /// </summary>
    [DefaultTranslation("Caption row field 2")]
    public static NorrorelTranslateToken Report_CaptionRowField2;

    /// <summary>
    /// Translation token for 'Caption row field 3'
    /// </summary>
    [DefaultTranslation("Caption row field 3")]
    public static NorrorelTranslateToken Report_CaptionRowField3;

    /// <summary>
    /// Translation token for 'Caption row field 4'
    /// </summary>
    [DefaultTranslation("Caption row field 4")]
    public static NorrorelTranslateToken Report_CaptionRowField4;

    /// <summary>
    /// Translation token for 'Caption row field 5'
    /// </summary>
    [DefaultTranslation("Caption row field 5")]
    public static NorrorelTranslateToken Report_CaptionRowField5;

    /// <summary>
    /// Translation token for 'Caption row field 6'
    /// </summary>
    [DefaultTranslation("Caption row field 6")]
    public static NorrorelTranslateToken Report_CaptionRowField6;

    /// <summary>
    /// Translation token for 'Caption value A'
    /// </summary>
    [DefaultTranslation("Caption value A")]
    public static NorrorelTranslateToken Report_CaptionValueA;

    /// <summary>
    /// Translation token for 'Caption value B'
    /// </summary>
    [DefaultTranslation("Caption value B")]
    public static NorrorelTranslateToken Report_CaptionValueB;

    /// <summary>
    /// Translation token for 'Caption total field 1'
    /// </summary>
    [DefaultTranslation("Caption total field 1")]
    public static NorrorelTranslateToken Report_CaptionTotalField1;

    /// <summary>
    /// Translation token for 'Caption total field 2'
    /// </summary>
    [DefaultTranslation("Caption total field 2")]
    public static NorrorelTranslateToken Report_CaptionTotalField2;

    /// <summary>
    /// Translation token for 'Caption total field 3'
    /// </summary>
    [DefaultTranslation("Caption total field 3")]
    public static NorrorelTranslateToken Report_CaptionTotalField3;

    /// <summary>
    /// Translation token for 'Caption row total'
    /// </summary>
    [DefaultTranslation("Caption row total")]
    public static NorrorelTranslateToken Report_CaptionRowTotalField;

    /// <summary>
    /// Translation token for 'Value A'
    /// </summary>
    [DefaultTranslation("Value A")]
    public static NorrorelTranslateToken Report_ValueA;

    /// <summary>
    /// Translation token for 'Value B'
    /// </summary>
    [DefaultTranslation("Value B")]
    public static NorrorelTranslateToken Report_ValueB;

    /// <summary>
    /// Translation token for 'Row index'
    /// </summary>
    [DefaultTranslation("Row index")]
    public static NorrorelTranslateToken Report_RowIndex;

    /// <summary>
    /// Translation token for 'Column index'
    /// </summary>
    [DefaultTranslation("Column index")]
    public static NorrorelTranslateToken Report_ColumnIndex;

    /// <summary>
    /// Translation token for 'Row field 1'
    /// </summary>
    [DefaultTranslation("Row field 1")]
    public static NorrorelTranslateToken Report_RowField1;

    /// <summary>
    /// Translation token for 'Row field 2'
    /// </summary>
    [DefaultTranslation("Row field 2")]
    public static NorrorelTranslateToken Report_RowField2;

    /// <summary>
    /// Translation token for 'Row field 3'
    /// </summary>
    [DefaultTranslation("Row field 3")]
    public static NorrorelTranslateToken Report_RowField3;

    /// <summary>
    /// Translation token for 'Row field 4'
    /// </summary>
    [DefaultTranslation("Row field 4")]
    public static NorrorelTranslateToken Report_RowField4;

    /// <summary>
    /// Translation token for 'Row field 5'
    /// </summary>
    [DefaultTranslation("Row field 5")]
    public static NorrorelTranslateToken Report_RowField5;

    /// <summary>
    /// Translation token for 'Row field 6'
    /// </summary>
    [DefaultTranslation("Row field 6")]
    public static NorrorelTranslateToken Report_RowField6;

    /// <summary>
    /// Translation token for 'Sort'
    /// </summary>
    [DefaultTranslation("Row sort")]
    public static NorrorelTranslateToken Report_RowSort;

    /// <summary>
    /// Translation token for 'Sorting'
    /// </summary>
    [DefaultTranslation("Row sorting")]
    public static NorrorelTranslateToken Report_RowSorting;

    /// <summary>
    /// Translation token for 'Row filter'
    /// </summary>
    [DefaultTranslation("Row filter")]
    public static NorrorelTranslateToken Report_RowFilter;

    /// <summary>
    /// Translation token for 'Row filter data'
    /// </summary>
    [DefaultTranslation("Row filter data")]
    public static NorrorelTranslateToken Report_RowFilterData;

    /// <summary>
    /// Translation token for 'Advanced row filter'
    /// </summary>
    [DefaultTranslation("Advanced row filter")]
    public static NorrorelTranslateToken Report_AdvancedRowFilter;

    /// <summary>
    /// Translation token for 'Column field 1'
    /// </summary>
    [DefaultTranslation("Column field 1")]
    public static NorrorelTranslateToken Report_ColumnField1;

    /// <summary>
    /// Translation token for 'Column field 2'
    /// </summary>
    [DefaultTranslation("Column field 2")]
    public static NorrorelTranslateToken Report_ColumnField2;

    /// <summary>
    /// Translation token for 'Column field 3'
    /// </summary>
    [DefaultTranslation("Column field 3")]
    public static NorrorelTranslateToken Report_ColumnField3;

    /// <summary>
    /// Translation token for 'Column field 4'
    /// </summary>
    [DefaultTranslation("Column field 4")]
    public static NorrorelTranslateToken Report_ColumnField4;

    /// <summary>
    /// Translation token for 'Column field 5'
    /// </summary>
    [DefaultTranslation("Column field 5")]
    public static NorrorelTranslateToken Report_ColumnField5;

    /// <summary>
    /// Translation token for 'Column field 6'
    /// </summary>
    [DefaultTranslation("Column field 6")]
    public static NorrorelTranslateToken Report_ColumnField6;

    /// <summary>
    /// Translation token for 'Column Sort'
    /// </summary>
    [DefaultTranslation("Column sort")]
    public static NorrorelTranslateToken Report_ColumnSort;

    /// <summary>
    /// Translation token for 'Column Sorting'
    /// </summary>
    [DefaultTranslation("Column sorting")]
    public static NorrorelTranslateToken Report_ColumnSorting;

    /// <summary>
    /// Translation token for 'Column filter'
    /// </summary>
    [DefaultTranslation("Column filter")]
    public static NorrorelTranslateToken Report_ColumnFilter;

    /// <summary>
    /// Translation token for 'Column filter data'
    /// </summary>
    [DefaultTranslation("Column filter data")]
    public static NorrorelTranslateToken Report_ColumnFilterData;

    /// <summary>
    /// Translation token for 'Advanced column filter'
    /// </summary>
    [DefaultTranslation("Advanced column filter")]
    public static NorrorelTranslateToken Report_AdvancedColumnFilter;

    /// <summary>
    /// Translation token for 'Total field 1 A'
    /// </summary>
    [DefaultTranslation("Total field 1 A")]
    public static NorrorelTranslateToken Report_TotalField1A;
    /// <summary>
    /// Translation token for 'Total field 2 A'
    /// </summary>
    [DefaultTranslation("Total field 2 A")]
    public static NorrorelTranslateToken Report_TotalField2A;
    /// <summary>
    /// Translation token for 'Total field 3 A'
    /// </summary>
    [DefaultTranslation("Total field 3 A")]
    public static NorrorelTranslateToken Report_TotalField3A;

    /// <summary>
    /// Translation token for 'Total field 1 B'
    /// </summary>
    [DefaultTranslation("Total field 1 B")] public static NorrorelTranslateToken Report_TotalField1B;
    /// <summary>
    /// Translation token for 'Total field 2 B'
    /// </summary>
    [DefaultTranslation("Total field 2 B")] public static NorrorelTranslateToken Report_TotalField2B;
    /// <summary>
    /// Translation token for 'Total field 3 B'
    /// </summary>
    [DefaultTranslation("Total field 3 B")] public static NorrorelTranslateToken Report_TotalField3B;

    /// <summary>
    /// Translation token for 'Row total'
    /// </summary>
    [DefaultTranslation("Row total")] public static NorrorelTranslateToken Report_RowTotalField;

    /// <summary>
    /// Translation token for 'Data binding missing'
    /// </summary>
    [DefaultTranslation("Data binding missing")]
    public static NorrorelTranslateToken Report_DataBindingMissing;

    /// <summary>
    /// Translation token for 'Field {0} is required and does not exists'
    /// </summary>
    [DefaultTranslation("{0} is a required field, fieldname '{1}' does not exists or is incorrect.")]
    public static NorrorelTranslateToken Report_InvalidMandatoryFields;

    /// <summary>
    /// Translation token for 'Field {0} is not required'
    /// </summary>
    [DefaultTranslation("{0} is an optional field, fieldname '{1}' is incorrect")]
    public static NorrorelTranslateToken Report_InvalidOptionalFields;

    /// <summary>
    /// Translation token for 'Table data'
    /// </summary>
    [DefaultTranslation("Table data")]
    public static NorrorelTranslateToken Report_TableData;

    /// <summary>
    /// Translation token for 'Table design'
    /// </summary>
    [DefaultTranslation("Table design")]
    public static NorrorelTranslateToken Report_TableDesign;

    /// <summary>
    /// Translation token for 'Rows'
    /// </summary>
    [DefaultTranslation("Rows")]
    public static NorrorelTranslateToken Report_Rows;

    /// <summary>
    /// Translation token for 'Columns'
    /// </summary>
    [DefaultTranslation("Columns")]
    public static NorrorelTranslateToken Report_Columns;

    /// <summary>
    /// Translation token for 'Values'
    /// </summary>
    [DefaultTranslation("Values")]
    public static NorrorelTranslateToken Report_Values;

    /// <summary>
    /// Translation token for 'Row data binding'
    /// </summary>
    [DefaultTranslation("Row data binding")]
    public static NorrorelTranslateToken Report_RowDataBinding;

    /// <summary>
    /// Translation token for 'Column data binding'
    /// </summary>
    [DefaultTranslation("Column data binding")]
    public static NorrorelTranslateToken Report_ColumnDataBinding;
    
    /// <summary>
    /// Translation token for 'Value row data binding'
    /// </summary>
    [DefaultTranslation("Value data binding")]
    public static NorrorelTranslateToken Report_ValueDataBinding;

    /// <summary>
    /// Translation token for 'Decimals'
    /// </summary>
    [DefaultTranslation("Decimals")]
    public static NorrorelTranslateToken Report_Decimals;

    /// <summary>
    /// Translation token for 'Insert whitespace below table'
    /// </summary>
    [DefaultTranslation("Insert whitespace below table")]
    public static NorrorelTranslateToken Report_InsertWhitespaceBelowTable;

    /// <summary>
    /// Translation token for 'Keep together'
    /// </summary>
    [DefaultTranslation("Keep together")]
    public static NorrorelTranslateToken Report_KeepTogether;

    /// <summary>
    /// Translation token for 'Repeat header on each page'
    /// </summary>
    [DefaultTranslation("Repeat headers on each page")]
    public static NorrorelTranslateToken Report_RepeatHeadersOnEachPage;

    /// <summary>
    /// Translation token for 'Show borders'
    /// </summary>
    [DefaultTranslation("Show borders")]
    public static NorrorelTranslateToken Report_ShowBorders;

    /// <summary>
    /// Translation token for 'Underline header'
    /// </summary>
    [DefaultTranslation("Underline header")]
    public static NorrorelTranslateToken Report_UnderlineHeader;

    /// <summary>
    /// Translation token for 'Row extra whitespace'
    /// </summary>
    [DefaultTranslation("Row extra whitespace")]
    public static NorrorelTranslateToken Report_RowExtraWhiteSpace;

    /// <summary>
    /// Translation token for 'Row height'
    /// </summary>
    [DefaultTranslation("Row height")]
    public static NorrorelTranslateToken Report_RowHeight;

    /// <summary>
    /// Translation token for 'Column height'
    /// </summary>
    [DefaultTranslation("Column height")]
    public static NorrorelTranslateToken Report_ColumnHeight;

    /// <summary>
    /// Translation token for 'Width spacer'
    /// </summary>
    [DefaultTranslation("Width spacer")]    
    public static NorrorelTranslateToken Report_ColumnSpacerWidth;

    /// <summary>
    /// Translation token for 'Width column'
    /// </summary>
    [DefaultTranslation("Width value")]
    public static NorrorelTranslateToken Report_ColumnValueWidth;

    /// <summary>
    /// Translation token for 'Width column'
    /// </summary>
    [DefaultTranslation("Width field 1")]
    public static NorrorelTranslateToken Report_ColumnField1Width;

    /// <summary>
    /// Translation token for 'Width column'
    /// </summary>
    [DefaultTranslation("Width field 2")]
    public static NorrorelTranslateToken Report_ColumnField2Width;

    /// <summary>
    /// Translation token for 'Width column'
    /// </summary>
    [DefaultTranslation("Width field 3")]
    public static NorrorelTranslateToken Report_ColumnField3Width;

    /// <summary>
    /// Translation token for 'Width column'
    /// </summary>
    [DefaultTranslation("Width field 4")]
    public static NorrorelTranslateToken Report_ColumnField4Width;

    /// <summary>
    /// Translation token for 'Width column'
    /// </summary>
    [DefaultTranslation("Width field 5")]
    public static NorrorelTranslateToken Report_ColumnField5Width;

    /// <summary>
    /// Translation token for 'Width column'
    /// </summary>
    [DefaultTranslation("Width field 6")]
    public static NorrorelTranslateToken Report_ColumnField6Width;

    /// <summary>
    /// Translation token for 'Font'
    /// </summary>
    [DefaultTranslation("Font")]
    public static NorrorelTranslateToken Report_Font;

    /// <summary>
    /// Translation token for 'Bold'
    /// </summary>
    [DefaultTranslation("Bold")]
    public static NorrorelTranslateToken Report_Bold;

    /// <summary>
    /// Translation token for 'Underline'
    /// </summary>
    [DefaultTranslation("Underline")]
    public static NorrorelTranslateToken Report_Underline;

    /// <summary>
    /// Translation token for 'Italic'
    /// </summary>
    [DefaultTranslation("Italic")]
    public static NorrorelTranslateToken Report_Italic;

    /// <summary>
    /// Translation token for 'Row header font'
    /// </summary>
    [DefaultTranslation("Row header font")]
    public static NorrorelTranslateToken Report_RowFont;

    /// <summary>
    /// Translation token for 'index font'
    /// </summary>
    [DefaultTranslation("Index font")]
    public static NorrorelTranslateToken Report_IndexFont;

    /// <summary>
    /// Translation token for 'Column header font'
    /// </summary>
    [DefaultTranslation("Column header font")]
    public static NorrorelTranslateToken Report_ColumnFont;

    /// <summary>
    /// Translation token for 'Total font'
    /// </summary>
    [DefaultTranslation("Total font")]
    public static NorrorelTranslateToken Report_TotalFont;

    /// <summary>
    /// Translation token for 'Header background color'
    /// </summary>
    [DefaultTranslation("Header background color")]
    public static NorrorelTranslateToken Report_HeaderBackgroundColor;

    /// <summary>
    /// Translation token for 'Row color'
    /// </summary>
    [DefaultTranslation("Row color")]
    public static NorrorelTranslateToken Report_RowColor;

    /// <summary>
    /// Translation token for 'Alternate row color'
    /// </summary>
    [DefaultTranslation("Alternate row color")]
    public static NorrorelTranslateToken Report_AlternateRowColor;

    /// <summary>
    /// Translation token for 'Indentation'
    /// </summary>
    [DefaultTranslation("Indentation")]
    public static NorrorelTranslateToken Report_Indentation;

    /// <summary>
    /// Translation token for 'Number of pixels to indent'
    /// </summary>
    [DefaultTranslation("Number of pixels to indent")]
    public static NorrorelTranslateToken Report_NumberOfPixelsToIndent;

    /// <summary>
    /// Translation token for 'Data source'
    /// </summary>
    [DefaultTranslation("Data source")]
    public static NorrorelTranslateToken Report_DataSource;

    /// <summary>
    /// Translation token for 'Databinding'
    /// </summary>
    [DefaultTranslation("Databinding")]
    public static NorrorelTranslateToken Report_Databinding;

    /// <summary>
    /// Translation token for 'Index'
    /// </summary>
    [DefaultTranslation("Index")]
    public static NorrorelTranslateToken Report_Index;

    /// <summary>
    /// Translation token for 'Use the index (starting from 0) when the binding contains a list of items. Otherwise leave this blank.'
    /// </summary>
    [DefaultTranslation("Use the index (starting from 0) when the binding contains a list of items. Otherwise leave this blank.")]
    public static NorrorelTranslateToken Report_Index_Information;

    /// <summary>
    /// Translation token for 'Select property'
    /// </summary>
    [DefaultTranslation("Select property")]
    public static NorrorelTranslateToken Report_ChooseProperty;

    /// <summary>
    /// Translation token for 'Select properties'
    /// </summary>
    [DefaultTranslation("Select properties")]
    public static NorrorelTranslateToken Report_ChooseProperties;

    /// <summary>
    /// Translation token for 'Image control'
    /// </summary>
    [DefaultTranslation("Image control")]
    public static NorrorelTranslateToken Report_ImageControl;

    /// <summary>
    /// Translation token for 'Graph design'
    /// </summary>
    [DefaultTranslation("Graph design")]
    public static NorrorelTranslateToken Report_GraphDesign;

    /// <summary>
    /// Translation token for 'Text color'
    /// </summary>
    [DefaultTranslation("Text color")]
    public static NorrorelTranslateToken Report_TextColor;

    /// <summary>
    /// Translation token for 'Show parameter'
    /// </summary>
    [DefaultTranslation("Show parameter")]
    public static NorrorelTranslateToken Report_ShowParameter;

    /// <summary>
    /// Translation token for 'Order'
    /// </summary>
    [DefaultTranslation("Order")]
    public static NorrorelTranslateToken Report_Order;

    /// <summary>
    /// Translation token for 'Show column header'
    /// </summary>
    [DefaultTranslation("Show column header")]
    public static NorrorelTranslateToken Report_ShowColumnHeader;

    /// <summary>
    /// Translation token for 'Column width'
    /// </summary>
    [DefaultTranslation("Column width")]
    public static NorrorelTranslateToken Report_ColumnWidth;

    /// <summary>
    /// Translation token for 'Wrap text'
    /// </summary>
    [DefaultTranslation("Wrap text")]
    public static NorrorelTranslateToken Report_WrapText;

    /// <summary>
    /// Translation token for 'Header row height'
    /// </summary>
    [DefaultTranslation("Header row height")]
    public static NorrorelTranslateToken Report_HeaderRowHeight;

    /// <summary>
    /// Translation token for 'Data row height'
    /// </summary>
    [DefaultTranslation("Data row height")]
    public static NorrorelTranslateToken Report_DataRowHeight;

    /// <summary>
    /// Translation token for 'Show table title'
    /// </summary>
    [DefaultTranslation("Show table title")]
    public static NorrorelTranslateToken Report_ShowTableTitle;

    /// <summary>
    /// Translation token for 'Table title font'
    /// </summary>
    [DefaultTranslation("Table title font")]
    public static NorrorelTranslateToken Report_TableTitleFont;

    /// <summary>
    /// Translation token for 'Data font'
    /// </summary>
    [DefaultTranslation("Data font")]
    public static NorrorelTranslateToken Report_DataFont;

    #endregion

    #region Ribbon token

    /// <summary>
    /// Translation token for 'Home'
    /// </summary>
    [DefaultTranslation("Home")] public static NorrorelTranslateToken Ribbon_Page_Home;

    /// <summary>
    /// Translation token for 'Actions'
    /// </summary>
    [DefaultTranslation("Actions")]
    public static NorrorelTranslateToken Ribbon_Group_Actions;

    /// <summary>
    /// Translation token for 'Window'
    /// </summary>
    [DefaultTranslation("Window")]
    public static NorrorelTranslateToken Ribbon_Group_Window;

    /// <summary>
    /// Translation token for 'Other'
    /// </summary>
    [DefaultTranslation("Other")]
    public static NorrorelTranslateToken Ribbon_Group_Other;

    #endregion

    #region Security tokens

    /// <summary>
    /// Translation token for 'PropertyMode'
    /// </summary>
    [DefaultTranslation("Security property mode")]
    public static NorrorelTranslateToken Security_PropertyMode;

    /// <summary>
    /// Translation token for 'ForEntityType'
    /// </summary>
    [DefaultTranslation("For all foreign key objects or possible values")]
    public static NorrorelTranslateToken Security_ModeForEntityType;

    /// <summary>
    /// Translation token for 'ForEnumValue'
    /// </summary>
    [DefaultTranslation("Per possible value")]
    public static NorrorelTranslateToken Security_ModeEnumValue;

    /// <summary>
    /// Translation token for 'ForForeignKeyInstance'
    /// </summary>
    [DefaultTranslation("Per foreign key object")]
    public static NorrorelTranslateToken Security_ModeForeignKeyInstanceId;

    /// <summary>
    /// Translation token for 'ForUser'
    /// </summary>
    [DefaultTranslation("User dependent")]
    public static NorrorelTranslateToken Security_ModeForUser;

    /// <summary>
    /// Translation token for 'ModeInherited'
    /// </summary>
    [DefaultTranslation("Inherited from foreign key object")]
    public static NorrorelTranslateToken Security_ModeInherited;

    /// <summary>
    /// Translation token for 'ForAllInstances'
    /// </summary>
    [DefaultTranslation("For all instances")]
    public static NorrorelTranslateToken Security_ForAllInstances;

    /// <summary>
    /// Translation token for 'CreatorSystem'
    /// </summary>
    [DefaultTranslation("System")]
    public static NorrorelTranslateToken Security_CreatorSystem;

    /// <summary>
    /// Translation token for 'CreatorMyself'
    /// </summary>
    [DefaultTranslation("Myself")]
    public static NorrorelTranslateToken Security_CreatorMyself;

    /// <summary>
    /// Translation token for 'CreatorAllOthers'
    /// </summary>
    [DefaultTranslation("All others")]
    public static NorrorelTranslateToken Security_CreatorAllOthers;

    /// <summary>
    /// Translation token for 'None'
    /// </summary>
    [DefaultTranslation("None")] 
    public static NorrorelTranslateToken Security_None;

    /// <summary>
    /// Translation token for 'List'
    /// </summary>
    [DefaultTranslation("List/Use")] public static NorrorelTranslateToken Security_List;

    /// <summary>
    /// Translation token for 'Read'
    /// </summary>
    [DefaultTranslation("Read")] 
    public static NorrorelTranslateToken Security_Read;

    /// <summary>
    /// Translation token for 'Update'
    /// </summary>
    [DefaultTranslation("Update")] 
    public static NorrorelTranslateToken Security_Update;

    /// <summary>
    /// Translation token for 'Create'
    /// </summary>
    [DefaultTranslation("Create")] 
    public static NorrorelTranslateToken Security_Create;

    /// <summary>
    /// Translation token for 'Full'
    /// </summary>
    [DefaultTranslation("Full")] 
    public static NorrorelTranslateToken Security_Full;

    /// <summary>
    /// Translation token for 'Full permission'
    /// </summary>
    [DefaultTranslation("Full permission")] 
    public static NorrorelTranslateToken Security_FullPermission;

    /// <summary>
    /// Translation token for 'Full Info'
    /// </summary>
    [DefaultTranslation("Permission to create and delete items")] 
    public static NorrorelTranslateToken Security_FullPermissionInfo;

    /// <summary>
    /// Translation token for 'SystemFunctions'
    /// </summary>
    [DefaultTranslation("System functions")]
    public static NorrorelTranslateToken Security_SystemFunctions;

    /// <summary>
    /// Translation token for 'InheritWhenHavingList'
    /// </summary>
    [DefaultTranslation("When having 'list' permission")]
    public static NorrorelTranslateToken Security_InheritWhenHavingList;

    /// <summary>
    /// Translation token for 'InheritWhenHavingCreate'
    /// </summary>
    [DefaultTranslation("When having 'create' permission")]
    public static NorrorelTranslateToken Security_InheritWhenHavingCreate;

    /// <summary>
    /// Translation token for 'InheritWhenHavingRead'
    /// </summary>
    [DefaultTranslation("When having 'read' permission")]
    public static NorrorelTranslateToken Security_InheritWhenHavingRead;

    /// <summary>
    /// Translation token for 'InheritWhenHavingUpdate'
    /// </summary>
    [DefaultTranslation("When having 'update' permission")]
    public static NorrorelTranslateToken Security_InheritWhenHavingUpdate;

    /// <summary>
    /// Translation token for 'InheritWhenHavingFull'
    /// </summary>
    [DefaultTranslation("When having 'full' permission")]
    public static NorrorelTranslateToken Security_InheritWhenHavingFull;

    /// <summary>
    /// Translation token for 'Blocked'
    /// </summary>
    [DefaultTranslation("<blocked>")] 
    public static NorrorelTranslateToken Security_Blocked;

    /// <summary>
    /// Translation token for 'SaveAndClose/SaveAndOpen' when user has no create permission
    /// </summary>
    [DefaultTranslation("Save not possible - No create permission")]    
    public static NorrorelTranslateToken SaveNoCreateRights;

    /// <summary>
    /// Translation token for 'Save' when user has no update permission
    /// </summary>
    [DefaultTranslation("Save not possible - No update permission")]    
    public static NorrorelTranslateToken SaveNoUpdateRights;

    /// <summary>
    /// Translation token for 'SaveAndClose/SaveAndOpen' when user has no create permission on the selected template
    /// </summary>
    [DefaultTranslation("Save not possible - No create permission on the template")]    
    public static NorrorelTranslateToken SaveNoCreateRightsOnTemplate;
    #endregion

    #region Uilabel tokens

    /// <summary>
    /// Translation token for 'Type here to filter'
    /// </summary>
    [DefaultTranslation("Type here to filter")]    public static NorrorelTranslateToken UILabel_TypeHereToFilter;

    /// <summary>
    /// Translation token for 'Report a problem'
    /// </summary>
    [DefaultTranslation("Report a problem:")]    public static NorrorelTranslateToken UILabel_ErrorReportWindowTitle;

    /// <summary>
    /// Translation token for 'Tell us about your problem'
    /// </summary>
    [DefaultTranslation("Tell us about your problem")]    public static NorrorelTranslateToken UILabel_ErrorReportWindowCaption;

    /// <summary>
    /// Translation token for 'Short description'
    /// </summary>
    [DefaultTranslation("Short description")]    public static NorrorelTranslateToken UILabel_ErrorReportTicketTitle;

    /// <summary>
    /// Translation token for 'Team Foundation Server'
    /// </summary>
    [DefaultTranslation("Team foundation server bug")]    public static NorrorelTranslateToken UILabel_CreateTfsItem;
    
    /// <summary>
    /// Translation token for the support ticket option
    /// </summary>
    [DefaultTranslation("BESTMIX® Software support ticket")]    public static NorrorelTranslateToken UILabel_CreateFreshdeskItem;

    /// <summary>
    /// Translation token for 'support user email'
    /// </summary>
    [DefaultTranslation("Support user email address")]    public static NorrorelTranslateToken UILabel_CreateFreshdeskItemUser;

    /// <summary>
    /// Translation token for 'Extended description'
    /// </summary>
    [DefaultTranslation("Extended description")]    public static NorrorelTranslateToken UILabel_ErrorReportTicketMessage;
    
    /// <summary>
    /// Translation token for 'Priority'
    /// </summary>
    [DefaultTranslation("Priority")]    public static NorrorelTranslateToken UILabel_ErrorReportPriority;

    /// <summary>
    /// Translation token for 'Include screenshot'
    /// </summary>
    [DefaultTranslation("Include screenshot")]    public static NorrorelTranslateToken UILabel_ErrorReportIncludeScreenshot;

    /// <summary>
    /// Translation token for 'Send ticket'
    /// </summary>
    [DefaultTranslation("Send ticket")]    public static NorrorelTranslateToken UILabel_SupportTicketConfirm;

    /// <summary>
    /// Translation token for 'Do not send'
    /// </summary>
    [DefaultTranslation("Do not send")]    public static NorrorelTranslateToken UILabel_ErrorReportCancel;
    
    /// <summary>
    /// Translation token for 'Low'
    /// </summary>
    [DefaultTranslation("Low")]    public static NorrorelTranslateToken UILabel_ErrorReportLowPriority;
    
    /// <summary>
    /// Translation token for 'Medium'
    /// </summary>
    [DefaultTranslation("Medium")]    public static NorrorelTranslateToken UILabel_ErrorReportMediumPriority;
    
    /// <summary>
    /// Translation token for 'High'
    /// </summary>
    [DefaultTranslation("High")]    public static NorrorelTranslateToken UILabel_ErrorReportHighPriority;
    
    /// <summary>
    /// Translation token for 'Urgent'
    /// </summary>
    [DefaultTranslation("Urgent")]    public static NorrorelTranslateToken UILabel_ErrorReportUrgentPriority;

    /// <summary>
    /// Translation token for 'Select {0}'
    /// </summary>
    [DefaultTranslation("Select {0}")]    public static NorrorelTranslateToken UILabel_EntitySelection;

    /// <summary>
    /// Translation token for 'selection'
    /// </summary>
    [DefaultTranslation("Selection")]    public static NorrorelTranslateToken UILabel_Selection;


    /// <summary>
    /// Translation token for 'You need to select one or more items.'
    /// </summary>
    [DefaultTranslation("You need to select one or more items.")]    
    public static NorrorelTranslateToken UILabel_SelectItems;

    /// <summary>
    /// Translation token for 'You need to select an item.'
    /// </summary>
    [DefaultTranslation("You need to select an item.")]    
    public static NorrorelTranslateToken UILabel_SelectItem;

    /// <summary>
    /// Translation token for 'Selection ({0})'
    /// </summary>
    [DefaultTranslation("Selection ({0})")]    
    public static NorrorelTranslateToken UILabel_SelectedEntities;

    /// <summary>
    /// Translation token 'Relations for {0} - {1}
    /// </summary>
    [DefaultTranslation("Relations for {0} - {1}")]    
    public static NorrorelTranslateToken UILabel_EntityIsReferencedBy;

    /// <summary>
    /// Translation token 'Following {0} will be deleted
    /// </summary>
    [DefaultTranslation("Following {0} will be deleted")]    
    public static NorrorelTranslateToken UILabel_EntitiesToBeDeleted;

    /// <summary>
    /// Translation token for 'Show Relations'
    /// </summary>
    [DefaultTranslation("Show relations")]    
    public static NorrorelTranslateToken UILabel_ShowRelations;

    /// <summary>
    /// Translation token for 'Show'
    /// </summary>
    [DefaultTranslation("Show")]    
    public static NorrorelTranslateToken UILabel_Show;

    /// <summary>
    /// Translation token for 'Caps lock is on'
    /// </summary>
    [DefaultTranslation("Caps lock is on")]    
    public static NorrorelTranslateToken UILabel_CapsLockWarningTitle;

    /// <summary>
    /// Translation token for 'Give password for {0} {1}'
    /// </summary>
    [DefaultTranslation("Give password for {0} {1}")]    
    public static NorrorelTranslateToken UiLabel_AskPassword;

    /// <summary>
    /// Translation token for 'Invalid email address'
    /// </summary>
    [DefaultTranslation("Invalid email address")]    public static NorrorelTranslateToken UILabel_InvalidEmail;

    /// <summary>
    /// Translation token for 'Edit table values'
    /// </summary>
    [DefaultTranslation("Edit table values")]    
    public static NorrorelTranslateToken UILabel_Tooltip_EditTableValues;

    /// <summary>
    /// Translation token for 'Search'
    /// </summary>
    [DefaultTranslation("Search")]    
    public static NorrorelTranslateToken UILabel_Search;

    /// <summary>
    /// Translation token for 'Items'
    /// </summary>
    [DefaultTranslation("Items")]    public static NorrorelTranslateToken UILabel_Items;

    /// <summary>
    /// Translation token for 'Files'
    /// </summary>
    [DefaultTranslation("Files")]    public static NorrorelTranslateToken UILabel_Files;

    /// <summary>
    /// Translation token for 'Import files'
    /// </summary>
    [DefaultTranslation("Import files")]    public static NorrorelTranslateToken UILabel_ImportFiles;

    /// <summary>
    /// Translation token for 'Select Import files'
    /// </summary>
    [DefaultTranslation("Select import files")]    public static NorrorelTranslateToken UILabel_SelectImportFiles;

    /// <summary>
    /// Translation token for '1 x 1 card'
    /// </summary>
    [DefaultTranslation("1x1 tile")]    public static NorrorelTranslateToken UILabel_TileSize_1x1;

    /// <summary>
    /// Translation token for '1 x 2 card'
    /// </summary>
    [DefaultTranslation("1x2 tile")]    public static NorrorelTranslateToken UILabel_TileSize_1x2;

    /// <summary>
    /// Translation token for '2 x 1 card'
    /// </summary>
    [DefaultTranslation("2x1 tile")]    public static NorrorelTranslateToken UILabel_TileSize_2x1;

    /// <summary>
    /// Translation token for '2 x 2 card'
    /// </summary>
    [DefaultTranslation("2x2 tile")]    public static NorrorelTranslateToken UILabel_TileSize_2x2;

    /// <summary>
    /// Translation token for 'Checked'
    /// </summary>
    [DefaultTranslation("Checked")]    public static NorrorelTranslateToken UILabel_Checked;

    /// <summary>
    /// Translation token for 'Unchecked'
    /// </summary>
    [DefaultTranslation("Unchecked")]    public static NorrorelTranslateToken UILabel_UnChecked;

    /// <summary>
    /// Translation token for 'All items'
    /// </summary>
    [DefaultTranslation("All items")]    public static NorrorelTranslateToken UILabel_AllItems;

    /// <summary>
    /// Translation token for 'Change code'
    /// </summary>
    [DefaultTranslation("Change code")]    public static NorrorelTranslateToken UILabel_ChangeCode;

    /// <summary>
    /// Translation token for 'Change'
    /// </summary>
    [DefaultTranslation("Change")]    public static NorrorelTranslateToken UILabel_Change;

    /// <summary>
    /// Translation token for 'Product conditions'
    /// </summary>
    [DefaultTranslation("Product conditions")]    public static NorrorelTranslateToken UILabel_ProductConditions;

    /// <summary>
    /// Translation token for 'Conditions'
    /// </summary>
    [DefaultTranslation("Conditions")]    public static NorrorelTranslateToken UILabel_Conditions;

    /// <summary>
    /// Translation token for 'Replace values'
    /// </summary>
    [DefaultTranslation("Replace values")]    public static NorrorelTranslateToken UILabel_ReplaceValues;

    /// <summary>
    /// Translation token for 'Replace or modify values of the column'
    /// </summary>
    [DefaultTranslation("Replace or modify values of the “{0}” column.")]    public static NorrorelTranslateToken UILabel_ReplaceOrModify;
    
    /// <summary>
    /// Translation token for 'Customer'
    /// </summary>
    [DefaultTranslation("Customer")]    public static NorrorelTranslateToken UILabel_Customer;

    /// <summary>
    /// Translation token for 'Save'
    /// </summary>
    [DefaultTranslation("Save")]    public static NorrorelTranslateToken UILabel_Save;

    /// <summary>
    /// Translation token for 'As new'
    /// </summary>
    [DefaultTranslation("As new", "As new")]    public static NorrorelTranslateToken UILabel_AsNew;

    /// <summary>
    /// Translation token for 'As customer specific'
    /// </summary>
    [DefaultTranslation("As customer specific", "As customer specific")]    public static NorrorelTranslateToken UILabel_AsCustomerSpecific;

    /// <summary>
    /// Translation token for 'As existing'
    /// </summary>
    [DefaultTranslation("As existing", "As existing")]    public static NorrorelTranslateToken UILabel_AsExisting;

    /// <summary>
    /// Translation token for 'As created by substitution'
    /// </summary>
    [DefaultTranslation("Created by substitution")]    public static NorrorelTranslateToken UILabel_CreatedBySubstitution;
    
    /// <summary>
    /// Translation token for 'Connection lost'
    /// </summary>
    [DefaultTranslation("Connection lost")]    public static NorrorelTranslateToken UILabel_ConnectionLost;

    /// <summary>
    /// Translation token for 'The connection with the server is lost.'
    /// </summary>
    [DefaultTranslation("The connection with the server is lost.")]    public static NorrorelTranslateToken UILabel_ConnectionWithServerLost;

    /// <summary>
    /// Translation token for 'Your version of the application is no longer up to date.'
    /// </summary>
    [DefaultTranslation("Your version of BESTMIX® Recipe Management is no longer up to date.\n" +
                        "\t- Please restart BESTMIX® Recipe Management.\n" +
                        "\t- If that does not work, you need to reinstall BESTMIX® Recipe Management.\n" +
                        "\t- If the problem persists, you can contact BESTMIX® Customer Service for assistance.")]    public static NorrorelTranslateToken UILabel_VersionIsNoLongerUpToDate;

    /// <summary>
    /// Translation token for 'Select a file'
    /// </summary>
    [DefaultTranslation("Select a file")]    public static NorrorelTranslateToken UILabel_SelectAFile;

    /// <summary>
    /// Translation token for 'Mixture'
    /// </summary>
    [DefaultTranslation("Mixture")]    public static NorrorelTranslateToken UILabel_Mixture;

    /// <summary>
    /// Translation token for 'Classification'
    /// </summary>
    [DefaultTranslation("Classification")]    public static NorrorelTranslateToken UILabel_Classification;

    /// <summary>
    /// Translation token 'Click Classify to see the classifications.'
    /// </summary>
    [DefaultTranslation("Click Classify to see the classifications.")]    public static NorrorelTranslateToken UILabel_ClickClassifyToSee;

    /// <summary>
    /// Translation token 'Select the tile size'
    /// </summary>
    [DefaultTranslation("Adjust the size of the")]    public static NorrorelTranslateToken UILabel_SelectTileSizePart1;

    /// <summary>
    /// Translation token 'Select the tile size'
    /// </summary>
    [DefaultTranslation("selected tile")]    public static NorrorelTranslateToken UILabel_SelectTileSizePart2;

    /// <summary>
    /// Translation token 'Auto Generate'
    /// </summary>
    [DefaultTranslation("Auto-generate")]    public static NorrorelTranslateToken UILabel_CodeAutoGenerate;

    /// <summary>
    /// Translation token 'Manual'
    /// </summary>
    [DefaultTranslation("Manual")]    public static NorrorelTranslateToken UILabel_CodeManual;

    /// <summary>
    /// Translation token 'Improve my daily flow'
    /// </summary>
    [DefaultTranslation("Improve my daily flow")]
    public static NorrorelTranslateToken UILabel_ImproveMyDailyFlow;
    
    /// <summary>
    /// Translation token 'Running query definition...'
    /// </summary>
    [DefaultTranslation("Running query definition...")]
    public static NorrorelTranslateToken UILabel_RunningQueryDefinition;

    /// <summary>
    /// Translation token for 'Data filter applied'
    /// </summary>
    [DefaultTranslation("Data filter applied")] public static NorrorelTranslateToken UILabel_TooltipDataFilterApplied;

    /// <summary>
    /// Translation token for 'Create new task'
    /// </summary>
    [DefaultTranslation("+ Create new task")] public static NorrorelTranslateToken UILabel_CreateNewTask;

    /// <summary>
    /// Translation token for 'Support User'
    /// </summary>
    [DefaultTranslation("Support User")] public static NorrorelTranslateToken UILabel_SupportUser;

    /// <summary>
    /// Translation token for 'Version'
    /// </summary>
    [DefaultTranslation("Version")] public static NorrorelTranslateToken UILabel_Version;

    /// <summary>
    /// Translation token for 'Created by'
    /// </summary>
    [DefaultTranslation("Created by")] public static NorrorelTranslateToken UILabel_CreatedBy;

    /// <summary>
    /// Translation token for 'Created before'
    /// </summary>
    [DefaultTranslation("Created before")] public static NorrorelTranslateToken UILabel_CreatedBefore;

    /// <summary>
    /// Translation token for 'Created after'
    /// </summary>
    [DefaultTranslation("Created after")] public static NorrorelTranslateToken UILabel_CreatedAfter;

    /// <summary>
    /// Translation token for 'Set as default'
    /// </summary>
    [DefaultTranslation("Set as default")]
    public static NorrorelTranslateToken UILabel_SetAsDefault;

    /// <summary>
    /// Translation token for 'To new'
    /// </summary>
    [DefaultTranslation("To new", "To new")]    public static NorrorelTranslateToken UiLabel_ToNew;

    /// <summary>
    /// Translation token for 'To customer specific'
    /// </summary>
    [DefaultTranslation("To customer specific", "To customer specific")]    public static NorrorelTranslateToken UiLabel_ToCustomerSpecific;

    /// <summary>
    /// Translation token for 'To existing'
    /// </summary>
    [DefaultTranslation("To existing", "To existing")]    public static NorrorelTranslateToken UiLabel_ToExisting;

    /// <summary>
    /// Translation token for 'X selected'.
    /// </summary>
    [DefaultTranslation("{0} selected")]    public static NorrorelTranslateToken UILabel_NumberOfItemsSelected;

    /// <summary>
    /// Translation token for 'Audit trail'.
    /// </summary>
    [DefaultTranslation("Audit trail", "Audit trail")]    public static NorrorelTranslateToken UILabel_AuditTrail;

    /// <summary>
    /// Translation token for 'Dimensions'.
    /// </summary>
    [DefaultTranslation("Dimensions")]    public static NorrorelTranslateToken UILabel_Dimensions;

    /// <summary>
    /// Translation token for 'What do you want to replace?'.
    /// </summary>
    [DefaultTranslation("What do you want to replace?")]    public static NorrorelTranslateToken UILabel_WhatDoYouWantToReplace;

    /// <summary>
    /// Translation token for '(X selected)'.
    /// </summary>
    [DefaultTranslation("({0} selected)")]    public static NorrorelTranslateToken UILabel_NumberOfRowsSelected;

    /// <summary>
    /// Translation token 'The reports can only be saved as PDF file'
    /// </summary>
    [DefaultTranslation("You can only save reports as PDF file.")]    public static NorrorelTranslateToken UILabel_SaveAsPdfMessage;

    /// <summary>
    /// Translation token for 'Valid on'.
    /// </summary>
    [DefaultTranslation("Valid on")]    public static NorrorelTranslateToken UILabel_ValidOn;

    /// <summary>
    /// Translation token for 'Valid now'.
    /// </summary>
    [DefaultTranslation("Valid now")]    public static NorrorelTranslateToken UILabel_ValidNow;

    /// <summary>
    /// Translation token for 'Enable customer overview filter'.
    /// </summary>
    [DefaultTranslation("Enable customer overview filter")]    public static NorrorelTranslateToken UILabel_EnableCustomerFilterInfoTitle;

    /// <summary>
    /// Translation token for 'When checked, the customer overview filter becomes available for all overviews where customer-specific items can be present.'.
    /// </summary>
    [DefaultTranslation("When checked, the customer overview filter becomes available for all overviews where customer-specific items can be present.")]    public static NorrorelTranslateToken UILabel_EnableCustomerFilterInfoMessage;

    /// <summary>
    /// Information about which users are about to be deactivated.
    /// </summary>
    [DefaultTranslation("Following user will be deactivated")] 
    public static NorrorelTranslateToken UILabel_UsersToBeDeactivated;

    [DefaultTranslation("A self-referencing loop was detected in the labels.")]
    public static NorrorelTranslateToken CriticalExc_StackOverflow_SelfReferencingLoopDetectedForLabels;

    // More tokens the callers use.
    [DefaultTranslation("Comment")] public static NorrorelTranslateToken Comment;
    [DefaultTranslation("Available")] public static NorrorelTranslateToken Field_Available;
    [DefaultTranslation("Available in create new form")] public static NorrorelTranslateToken Field_AvailableCreateNewForm;
    [DefaultTranslation("Available in edit form")] public static NorrorelTranslateToken Field_AvailableEditForm;
    [DefaultTranslation("Mandatory")] public static NorrorelTranslateToken Field_Mandatory;
    [DefaultTranslation("Save in dimension")] public static NorrorelTranslateToken Button_SaveInDimension;
    [DefaultTranslation("Add ingredient")] public static NorrorelTranslateToken Add_ingredient;
    [DefaultTranslation("Ingredient will be added to the following recipe/formula:")] public static NorrorelTranslateToken Ingredient_will_be_added_to_the_following_recipe_alt_formula_;
    [DefaultTranslation("Ingredient will be added to the following recipe/formula (ingredient {0}):")] public static NorrorelTranslateToken Ingredient_will_be_added_to_the_following_recipe_alt_formula__Ingredient_count_;
    [DefaultTranslation("/ingredients already added to the following recipe/formula (ingredient {0}):")] public static NorrorelTranslateToken _alt_ingredients_already_added_to_the_following_recipe_alt_formula__Ingredient_count_;
    [DefaultTranslation("Override analytical parameterisation (and limits)")] public static NorrorelTranslateToken Override_analytical_parameterisation__and_limits_;
    [DefaultTranslation("Always use current analytical data for this ingredient")] public static NorrorelTranslateToken Always_use_current_analytical_data_for_this_ingredient;
    [DefaultTranslation("The ingredient already exists, do you want to use that ingredient instead?")] public static NorrorelTranslateToken The_ingredient_already_exists__do_you_want_to_use_that_ingredient_instead_;
    [DefaultTranslation("Ingredient already exists")] public static NorrorelTranslateToken Ingredient_already_exists;

    #endregion

    #endregion
}
