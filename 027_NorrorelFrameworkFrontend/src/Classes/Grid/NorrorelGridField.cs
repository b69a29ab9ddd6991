using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Helpers;
using Norrorel.Framework.UserSettings.Controls;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Threading.Tasks;
using System.Windows.Data;
using System.Windows.Input;

namespace Norrorel.Framework.Frontend.Classes.Grid
{
    /// <summary>
    /// Describes a grid field
    /// </summary>
    public class NorrorelGridField : INotifyPropertyChanged
    {
        /// <summary>
        /// Prefix for names of dynamically generated columns, so their user-setting names stay
        /// apart from names given through WithName.
        /// </summary>
        private const string DynamicNamePrefix = "__DyN_";
        private const string DynamicNameSeparator = "_";

        private string _fieldBindingPath;

        /// <summary>
        /// Create a new grid field
        /// </summary>
        /// <param name="type">grid field type</param>
        /// <param name="headerToken">header token</param>
        /// <param name="fieldBindingPath">name of the grid data field that the field will be bound to</param>
        /// <param name="isEditable">whether this field is editable or read-only</param>
        public NorrorelGridField(
            NorrorelGridFieldType type,
            NorrorelTranslateToken headerToken,
            string fieldBindingPath,
            bool isEditable)
        {
            // The header token is required because HeaderTokenName is derived from it just below.
            // A null token stops construction here instead of failing later.
            if (headerToken == null)
            {
                // The binding path goes into the message so the failing column can be found. It
                // may itself be null, in which case the quotes are empty.
                throw new Exceptions.NorrorelException(
                    NorrorelExceptionCode.WpfFramework,
                    $"Cannot have empty headerToken when constructing gridfield for bindingpath '{fieldBindingPath}'",
                    null,
                    null,
                    null
                );
            }

            // HeaderTokenName is worked out only once, here. Replacing Token later through
            // WithToken does not update it; use OverrideHeaderTokenName to change it.
            HeaderTokenName = headerToken.TokenName.ConvertToSafeName();

            FieldType = type;
            Token = headerToken;
            // The lambda reads Token each time it is evaluated, so a later WithToken still shows
            // through DynamicToken unless DynamicToken itself is replaced.
            DynamicToken = () => Token;
            FieldBindingPath = fieldBindingPath;
            IsEditable = isEditable;
            // Same pattern for the other flags: each Dynamic* default reads the plain property
            // when evaluated. Calling a WithDynamic* method replaces the lambda, and from then on
            // the plain property is no longer consulted through it.
            DynamicIsEditable = () => IsEditable;

            IsSortable = true;
            DynamicIsSortable = () => IsSortable;
            IsVisible = true;
            DynamicIsVisible = () => IsVisible;
            ShowInColumnChooser = true;
            DynamicShowInColumnChooser = () => ShowInColumnChooser;
            AllowMoving = true;
            // Null input is allowed unless WithAllowNullInput(false) is called.
            AllowNullInput = true;
            // IsFixed is a nullable bool. The constructor starts it at false, not null;
            // WithIsFixed can set it to null.
            IsFixed = false;
            HorizontalAlignment = NorrorelGridFieldAlignment.Left;
            // A collection is created up front because AddContextMenuButton adds to
            // ContextMenuItems without creating it first.
            ContextMenuItems = new NorrorelMenuItemCollection();
            ShowClearButton = false;
            AllowReplace = true;
        }

        /// <summary>
        /// Create a new grid field
        /// </summary>
        /// <param name="type">grid field type</param>
        /// <param name="gridFieldKey">gridField key for getting tokens</param>
        /// <param name="fieldBindingPath">name of the grid data field that the field will be bound to</param>
        /// <param name="isEditable">whether this field is editable or read-only</param>
        public NorrorelGridField(
            NorrorelGridFieldType type,
            NorrorelGridFieldKey gridFieldKey,
            string fieldBindingPath,
            bool isEditable) : this(type, gridFieldKey.TranslateToken, fieldBindingPath, isEditable)
        {
            // Runs after the chained constructor, so the header token and every default are
            // already set when Key is assigned.
            Key = gridFieldKey;
        }

        /// <summary>
        /// Set IsLabelTextBound and return the NorrorelGridField for chaining
        /// </summary>
        /// <param name="isTextBound">Sets IsLabelTextBound</param>
        /// <returns>The NorrorelGridField instance</returns>
        public NorrorelGridField WithIsLabelTextBound(bool isTextBound = true)
        {
            IsLabelTextBound = isTextBound;
            return this;
        }

        /// <summary>
        /// Set the NorrorelTextStyle and return the NorrorelGridField for chaining
        /// </summary>
        /// <param name="textStyle">Wanted NorrorelTextStyle to use</param>
        /// <returns>the NorrorelGridField instance</returns>
        public NorrorelGridField WithApplyRichTextStyle(NorrorelTextStyle textStyle)
        {
            // Applying a rich text style also switches on custom text formatting. It leaves
            // AllowRichTextFormat unchanged; that flag is set through WithAllowRichTextFormat.
            AllowTextCustomFormatting = true;
            RichTextStyle = textStyle;

            return this;
        }

        /// <summary>
        /// Set AllowRichTextFormat and return the NorrorelGridField for chaining
        /// </summary>
        /// <param name="allowRichText">Wether the rich text should be allowed</param>
        /// <returns>the NorrorelGridField instance</returns>
        public NorrorelGridField WithAllowRichTextFormat(bool allowRichText = true)
        {
            AllowRichTextFormat = allowRichText;

            return this;
        }

        /// <summary>
        /// Sets the format specifier for the field. Eg. "MM-dd-yyyy","{0:P], "{0:c}" etc
        /// </summary>
        /// <param name="formatSpecifier"></param>
        /// <returns></returns>
        public NorrorelGridField WithFormatSpecifier(string formatSpecifier)
        {
            FormatSpecifier = formatSpecifier;

            return this;
        }

        /// <summary>
        /// Sets the tooltip button of the grid
        /// </summary>
        /// <param name="token">the tooltip of the button</param>
        /// <returns></returns>
        public NorrorelGridField WithCommandButtonTooltip(NorrorelTranslateToken token)
        {
            CommandButtonTooltip = token;

            return this;
        }

        /// <summary>
        /// Sets the path to the image to display as the image of the grid
        /// </summary>
        /// <typeparam name="T">The row type</typeparam>
        /// <param name="imageExpression">Expression to the image (path)</param>
        /// <returns>The NorrorelGridField instance</returns>
        public NorrorelGridField WithDynamicCommandButtonImage<T>(Expression<Func<T, NorrorelImage>> imageExpression)
        {
            // Only the property path of the expression is kept, as a string relative to the row
            // object, e.g. x => x.Icon gives "Icon".
            CommandButtonImageBindingPath = imageExpression.PropertyPath();

            return this;
        }

        /// <summary>
        /// Sets the IsDynamic flag on the grid field to the specified value.
        /// </summary>
        /// <param name="isDynamic">The value to set IsDynamic to</param>
        /// <returns>the field being updated</returns>
        public NorrorelGridField WithIsDynamic(bool isDynamic = true)
        {
            IsDynamic = isDynamic;

            return this;
        }

        /// <summary>
        /// Applies sets the user setting of the grid for a dynamically generated column
        /// </summary>
        /// <param name="nameParts">name parts used for creating the unique name of the field</param>
        /// <returns>the field being updated</returns>
        public NorrorelGridField WithHasDynamicUserSetting(params string[] nameParts)
        {
            // The name is the prefix plus the parts joined by the separator, e.g. ("Price", "2")
            // gives "__DyN_Price_2". With no parts the name is the bare prefix, so callers should
            // pass parts that keep names unique. This replaces any name set by WithName.
            Name = DynamicNamePrefix + string.Join(DynamicNameSeparator, nameParts);
            // A field with a dynamic user setting is always marked dynamic as well.
            IsDynamic = true;
            HasDynamicUserSetting = true;

            return this;
        }

        /// <summary>
        /// Sets if the field is resizable or fixed (or auto)
        /// </summary>
        /// <param name="isResizable">If true, the column can be resized by the user (default). Otherwise it is fixed in size</param>
        /// <returns>the same field with the required value set</returns>
        public NorrorelGridField WithIsResizable(bool isResizable)
        {
            IsResizable = isResizable;
            return this;
        }

        /// <summary>
        /// Sets whether the field is required
        /// </summary>
        /// <param name="isRequired">Whether the field is required</param>
        /// <returns>The same NorrorelGridField field with the required field set</returns>
        public NorrorelGridField WithIsRequired(bool isRequired)
        {
            IsRequired = isRequired;
            return this;
        }

        /// <summary>
        /// Sets IsSortable
        /// </summary>
        /// <param name="isSortable">Can be sorted</param>
        /// <returns>The NorrorelGridField instance</returns>
        public NorrorelGridField WithIsSortable(bool isSortable = true)
        {
            IsSortable = isSortable;
            return this;
        }

        /// <summary>
        /// Replaces the default lambda, so IsSortable and WithIsSortable no longer affect
        /// DynamicIsSortable.
        /// </summary>
        public NorrorelGridField WithDynamicIsSortable(Expression<Func<bool>> isSortableExpression)
        {
            DynamicIsSortable = isSortableExpression;
            return this;
        }

        /// <summary>
        /// Sets the binding path to the Dynamic Grid Cell Tooltip
        /// </summary>
        /// <param name="dynamicTooltipBindingPath">Expression to the text, using the row object as the base type</param>
        /// <returns>The NorrorelGridField instance</returns>
        public NorrorelGridField WithDynamicTooltipBindingPath<TRow>(Expression<Func<TRow, object?>>? dynamicTooltipBindingPath)
        {
            // Passing null clears any tooltip binding path set before.
            TooltipBindingPath = dynamicTooltipBindingPath?.PropertyPath();

            return this;
        }

        /// <summary>
        /// Sets IsEditable
        /// </summary>
        /// <param name="isEditable">Can be edited by user</param>
        /// <returns>The NorrorelGridField instance</returns>
        public NorrorelGridField WithIsEditable(bool isEditable = true)
        {
            IsEditable = isEditable;
            return this;
        }

        /// <summary>
        /// Replaces the default lambda, so IsEditable and WithIsEditable no longer affect
        /// DynamicIsEditable.
        /// </summary>
        public NorrorelGridField WithDynamicIsEditable(Expression<Func<bool>> isEditableExpression)
        {
            DynamicIsEditable = isEditableExpression;

            return this;
        }

        /// <summary>
        /// Sets UseMultiLanguageTextLabel
        /// </summary>
        /// <param name="showMultiLanguageTextLabel">Wether to show the multilanguage text label or not</param>
        /// <returns>The NorrorelGridField instance</returns>
        public NorrorelGridField WithUseMultiLanguageTextLabel(bool showMultiLanguageTextLabel = true)
        {
            UseMultiLanguageTextLabel = showMultiLanguageTextLabel;
            return this;
        }

        /// <summary>
        /// Sets AlwaysShowTableImageAndEditButton
        /// </summary>
        /// <param name="alwaysShowTableImageAndEditButton">Wether to always show the TableImage and Command button or not</param>
        /// <returns>The NorrorelGridField instance</returns>
        public NorrorelGridField WithAlwaysShowTableImageAndEditButton(bool alwaysShowTableImageAndEditButton)
        {
            AlwaysShowTableImageAndEditButton = alwaysShowTableImageAndEditButton;
            return this;
        }

        /// <summary>
        /// Sets wether the column should be fixed or not
        /// </summary>
        /// <param name="isFixed">the fixed value</param>
        /// <returns></returns>
        public NorrorelGridField WithIsFixed(bool? isFixed = true)
        {
            IsFixed = isFixed;
            return this;
        }

        /// <summary>
        /// Sets IsVisible
        /// </summary>
        /// <param name="isVisible">Is visible</param>
        /// <returns>The NorrorelGridField instance</returns>
        public NorrorelGridField WithIsVisible(bool isVisible)
        {
            IsVisible = isVisible;
            return this;
        }

        /// <summary>
        /// Replaces the default lambda, so IsVisible and WithIsVisible no longer affect
        /// DynamicIsVisible.
        /// </summary>
        public NorrorelGridField WithDynamicIsVisible(Expression<Func<bool>> isVisibleExpression)
        {
            DynamicIsVisible = isVisibleExpression;
            return this;
        }

        /// <summary>
        /// Sets ShowInColumnChooser
        /// </summary>
        /// <param name="showInColumnChooser">Wether the field should display in the columnChooser</param>
        /// <returns>The NorrorelGridField instance</returns>
        public NorrorelGridField WithShowInColumnChooser(bool showInColumnChooser)
        {
            ShowInColumnChooser = showInColumnChooser;
            return this;
        }

        /// <summary>
        /// Replaces the default lambda, so ShowInColumnChooser no longer affects
        /// DynamicShowInColumnChooser.
        /// </summary>
        public NorrorelGridField WithDynamicShowInColumnChooser(Expression<Func<bool>> dynamicShowInColumnChooser)
        {
            DynamicShowInColumnChooser = dynamicShowInColumnChooser;

            return this;
        }

        /// <summary>
        /// Sets AllowMoving
        /// </summary>
        /// <param name="allowMoving">Is allowed moving</param>
        /// <returns>The NorrorelGridField instance</returns>
        public NorrorelGridField WithAllowMoving(bool allowMoving = true)
        {
            AllowMoving = allowMoving;
            return this;
        }

        /// <summary>
        /// Sets AllowReplace
        /// </summary>
        /// <param name="allowReplace">Is allowed to be replaced</param>
        /// <returns>The NorrorelGridField instance</returns>
        public NorrorelGridField WithAllowReplace(bool allowReplace)
        {
            AllowReplace = allowReplace;
            return this;
        }

        /// <summary>
        /// Sets IsOneWayBinding
        /// </summary>
        /// <param name="isOneWayBinding">Is one way bound</param>
        /// <returns>The NorrorelGridField instance</returns>
        public NorrorelGridField WithIsOneWayBinding(bool isOneWayBinding = true)
        {
            IsOneWayBinding = isOneWayBinding;
            return this;
        }

        /// <summary>
        /// Sets WidthInPixels
        /// </summary>
        /// <param name="widthInPixels">Width in pixels to set for the field</param>
        /// <returns>The NorrorelGridField instance</returns>
        public NorrorelGridField WithWidthInPixels(int? widthInPixels)
        {
            WidthInPixels = widthInPixels;
            return this;
        }

        /// <summary>
        /// Sets MaxLength
        /// </summary>
        /// <param name="maxLength">Sets MaxLength</param>
        /// <returns>The NorrorelGridField instance</returns>
        public NorrorelGridField WithMaxLength(int? maxLength)
        {
            MaxLength = maxLength;
            return this;
        }

        /// <summary>
        /// Sets the binding path to the number of characters to display after the decimal point
        /// </summary>
        /// <param name="numberOfDecimalsBindingPath">Expression to the number of decimals, using the row object as the x in hte linq expression</param>
        /// <returns>The NorrorelGridField instance</returns>
        public NorrorelGridField WithDynamicNumberOfDecimals<T>(Expression<Func<T, int?>>? numberOfDecimalsBindingPath)
        {
            // Passing null clears the binding path. The fixed NumberOfDecimals property is kept
            // separately and is not touched here.
            NumberOfDecimalsBindingPath = numberOfDecimalsBindingPath?.PropertyPath();

            return this;
        }

        /// <summary>
        /// Sets WidthInStars
        /// </summary>
        /// <param name="widthInStars">Width in stars</param>
        /// <returns>The NorrorelGridField instance</returns>
        public NorrorelGridField WithWidthInStars(int? widthInStars = 1)
        {
            WidthInStars = widthInStars;
            return this;
        }

        /// <summary>
        /// Sets HeaderImage
        /// </summary>
        /// <param name="image">image to have on the header</param>
        /// <returns>The NorrorelGridField instance</returns>
        public NorrorelGridField WithHeaderImage(NorrorelImage image)
        {
            HeaderImage = image;
            return this;
        }

        /// <summary>
        /// Sets a custom sort handler
        /// </summary>
        /// <param name="columnSortHandler">A custom sort handler</param>
        /// <returns>The NorrorelGridField instance</returns>
        public NorrorelGridField WithCustomSortHandler(INorrorelGridSortHandler columnSortHandler)
        {
            CustomSortHandler = columnSortHandler;
            return this;
        }

        /// <summary>
        /// Sets the alignment of the column
        /// </summary>
        /// <param name="alignment">the alignment</param>
        /// <returns>the NorrorelGridField with the alignment set</returns>
        public NorrorelGridField WithAlignment(NorrorelGridFieldAlignment alignment)
        {
            HorizontalAlignment = alignment;
            return this;
        }

        /// <summary>
        /// Sets the context menu items of the field
        /// </summary>
        /// <param name="items">Items to use as context menu</param>
        /// <returns>the NorrorelGridField with the context menu items set</returns>
        public NorrorelGridField WithContextMenuItems(NorrorelMenuItemCollection items)
        {
            // This replaces the whole collection. Buttons added earlier through
            // AddContextMenuButton are dropped, and passing null makes later AddContextMenuButton
            // calls fail.
            ContextMenuItems = items;
            return this;
        }

        /// <summary>
        /// Keeps only the property path of the row expression; the per-row read-only state is bound
        /// by that path.
        /// </summary>
        public NorrorelGridField WithDynamicIsReadonly<T>(Expression<Func<T, bool>> readonlyExpression)
        {
            IsReadOnlyBindingPath = readonlyExpression.PropertyPath();
            return this;
        }

        public NorrorelGridField WithIsHighlighted<T>(Expression<Func<T, bool>> isHighlightedExpression)
        {
            IsHighlightedBindingPath = isHighlightedExpression.PropertyPath();
            return this;
        }

        public NorrorelGridField WithDynamicIsRequired<T>(Expression<Func<T, bool>> requiredExpression)
        {
            IsRequiredBindingPath = requiredExpression.PropertyPath();

            return this;
        }

        /// <summary>
        /// Appends to the current ContextMenuItems, so it must be called after any
        /// WithContextMenuItems that should keep these buttons.
        /// </summary>
        public NorrorelGridField AddContextMenuButton(NorrorelTranslateToken token, NorrorelImage image, ICommand command, Expression<Func<bool>> hasaccess)
        {
            ContextMenuItems.Add(new NorrorelMenuButton(
                    token,
                    image,
                    command,
                    hasaccess));

            return this;
        }

        /// <summary>
        /// Sets Band
        /// </summary>
        /// <param name="band">Is a band of a specific type</param>
        /// <returns>The NorrorelGridField instance</returns>
        public NorrorelGridField WithBand(NorrorelGridBand band)
        {
            Band = band;
            return this;
        }

        public NorrorelGridField WithSimpleLookUp(bool simpleLookUp)
        {
            SimpleLookUp = simpleLookUp;
            return this;
        }

        /// <summary>
        /// Overwrites the key given to the key-based constructor, but the header token and
        /// HeaderTokenName taken from the first key stay as they were.
        /// </summary>
        public NorrorelGridField WithFieldKey(NorrorelGridFieldKey key)
        {
            Key = key;
            return this;
        }

        public NorrorelGridField WithHeaderButtons(NorrorelMenuItemCollection headerButtons)
        {
            HeaderButtons = headerButtons;
            return this;
        }

        public NorrorelGridField WithAllowNullInput(bool allowNullInput = true)
        {
            AllowNullInput = allowNullInput;
            return this;
        }

        public NorrorelGridField WithAllowNullInputBindingPath(string allowNullInputBindingPath)
        {
            AllowNullInputBindingPath = allowNullInputBindingPath;
            return this;
        }

        /// <summary>
        /// Sets the value of ShowCheckboxAutoFilterOptions
        /// </summary>
        /// <param name="showCheckboxAutoFilterOptions">Show auto contains filter options as checkboxes or not</param>
        /// <returns>The NorrorelGridField instance</returns>
        public NorrorelGridField WithShowCheckboxAutoFilterOptions(bool showCheckboxAutoFilterOptions = true)
        {
            ShowCheckboxAutoFilterOptions = showCheckboxAutoFilterOptions;
            return this;
        }

        /// <summary>
        /// Sets the value of ShowHeaderCheckBox
        /// </summary>
        /// <param name="showHeaderCheckBox">Show checkbox in header or not</param>
        /// <returns>The NorrorelGridField instance</returns>
        public NorrorelGridField WithShowHeaderCheckBox(bool showHeaderCheckBox = true)
        {
            ShowHeaderCheckBox = showHeaderCheckBox;
            return this;
        }

        /// <summary>
        /// Sets the value of HeaderCheckboxDefaultChecked
        /// </summary>
        /// <param name="headerCheckboxDefaultChecked">Is header checked as default or not</param>
        /// <returns>The NorrorelGridField instance</returns>
        public NorrorelGridField WithHeaderCheckboxDefaultChecked(bool headerCheckboxDefaultChecked = true)
        {
            HeaderCheckboxDefaultChecked = headerCheckboxDefaultChecked;
            return this;
        }

        /// <summary>
        /// Sets the value of HeaderCheckboxChanged
        /// </summary>
        /// <param name="headerCheckBoxChanged">Is the checkbox in the header checked</param>
        /// <returns>The NorrorelGridField instance</returns>
        public NorrorelGridField WithHeaderCheckboxChanged(Action<bool> headerCheckBoxChanged)
        {
            HeaderCheckboxChanged = headerCheckBoxChanged;
            return this;
        }

        /// <summary>
        /// Sets the filter display options of the grid Field
        /// </summary>
        /// <param name="filterDisplayOption">The filter display option of the grid Field</param>
        /// <returns>The NorrorelGridField instance</returns>
        public NorrorelGridField WithFilterDisplayOption(NorrorelFilterDisplayOption filterDisplayOption)
        {
            FilterDisplayOption = filterDisplayOption;
            return this;
        }

        /// <summary>
        /// Sets the filter options of the column
        /// </summary>
        /// <param name="filterOptions">the filter options of the column</param>
        /// <returns>the NorrorelGridField instance</returns>
        public NorrorelGridField WithFilterOptions(List<string> filterOptions)
        {
            FilterOptions = filterOptions;
            return this;
        }

        /// <summary>
        /// Sets the filter options type
        /// </summary>
        /// <param name="filterOptionsType">the filter options type</param>
        /// <returns></returns>
        public NorrorelGridField WithFilterOptionsType(Type filterOptionsType)
        {
            FilterOptionsType = filterOptionsType;
            return this;
        }

        /// <summary>
        /// Sets the footer text
        /// </summary>
        /// <param name="footerText">the footer text</param>
        /// <returns>the NorrorelGridField with the footer text set</returns>
        public NorrorelGridField WithFooterText(string footerText)
        {
            FooterText = footerText;
            return this;
        }

        public NorrorelGridField WithName(string name)
        {
            Name = name;
            return this;
        }

        /// <summary>
        /// HeaderTokenName is not recomputed from the new token; DynamicToken picks the new token
        /// up only while it is still the default lambda.
        /// </summary>
        public NorrorelGridField WithToken(NorrorelTranslateToken token)
        {
            Token = token;
            return this;
        }

        public NorrorelGridField WithShowClearButton(bool showClearButton = true)
        {
            ShowClearButton = showClearButton;
            return this;
        }

        /// <summary>
        /// What happens when the user pressed the replace all button
        /// </summary>
        /// <param name="onColumnReplaceValues">What to do when replace button is pressed</param>
        /// <returns>The NorrorelGridField instance</returns>
        public NorrorelGridField WithColumnReplaceValues(Func<IList, Task> onColumnReplaceValues)
        {
            OnColumnReplaceValues = onColumnReplaceValues;
            return this;
        }

        public bool AllowRichTextFormat { get; set; }

        public bool AllowTextCustomFormatting { get; set; }

        public NorrorelTextStyle RichTextStyle { get; set; }

        public string FormatSpecifier { get; set; }

        public bool IsDynamic { get; set; }

        public bool HasDynamicUserSetting { get; set; }

        public NorrorelFilterDisplayOption FilterDisplayOption { get; set; }

        public List<string> FilterOptions { get; set; }

        public Type FilterOptionsType { get; set; }

        public bool AllowNullInput { get; set; }

        public string AllowNullInputBindingPath { get; set; }

        public string Name { get; private set; }

        public string HeaderTokenName { get; private set; }

        /// <summary>
        /// The only public way to change HeaderTokenName after construction.
        /// </summary>
        public void OverrideHeaderTokenName(string name)
        {
            HeaderTokenName = name;
        }

        public string ActualHeaderDisplayValue { get; set; }

        public NorrorelGridBand Band { get; set; }

        public NorrorelMenuItemCollection HeaderButtons { get; set; } = new NorrorelMenuItemCollection();

        public INorrorelGridSortHandler CustomSortHandler { get; set; }

        public NorrorelGridFieldType FieldType { get; private set; }

        public string FieldBindingPath
        {
            // A non-null FieldOverrideBindingPath always wins over the path given to the
            // constructor. Setting it back to null restores the original path.
            get => FieldOverrideBindingPath ?? _fieldBindingPath;
            private set => _fieldBindingPath = value;
        }

        public string IsHighlightedBindingPath { get; set; }

        public string FieldOverrideBindingPath { get; set; }

        public string DisplayFieldBindingPath { get; set; }

        public bool IsOneWayBinding { get; set; }

        public bool IsEditable { get; set; }

        public Expression<Func<bool>> DynamicIsEditable { get; set; }

        public bool IsLabelTextBound { get; set; }

        /// <summary>
        /// Always the opposite of IsLabelTextBound; it has no setter of its own.
        /// </summary>
        public bool IsLabelTokenBound => !IsLabelTextBound;

        public bool UseMultiLanguageTextLabel { get; set; }

        public NorrorelMenuItemCollection ContextMenuItems { get; set; }

        public string IsReadOnlyBindingPath { get; set; }

        public string IsRequiredBindingPath { get; set; }

        public bool IsSortable { get; set; }

        public Expression<Func<bool>> DynamicIsSortable { get; set; }

        public bool IsRequired { get; set; }

        public bool IsHiddenColumn { get; set; }

        /// <summary>
        /// Set by the AddFieldNumeric forms that take hideIfEmptyColumn.
        /// </summary>
        public bool HideIfEmptyColumn { get; set; }

        public bool IsVisible { get; set; }

        public Expression<Func<bool>> DynamicIsVisible { get; set; }

        public bool ShowInColumnChooser { get; set; }

        public Expression<Func<bool>> DynamicShowInColumnChooser { get; set; }

        public bool AllowMoving { get; set; }

        public bool AllowReplace { get; set; }

        public NorrorelTranslateToken Token { get; internal set; }

        public Expression<Func<NorrorelTranslateToken>> DynamicToken { get; set; }

        public NorrorelColor HeaderBackgroundColor { get; set; }

        public int? WidthInPixels { get; set; }

        public int? WidthInStars { get; set; }

        public NorrorelGridFieldAlignment HorizontalAlignment { get; set; }

        public NorrorelImage HeaderImage { get; set; }

        public bool ShowCheckboxAutoFilterOptions { get; set; }

        public bool ShowHeaderCheckBox { get; set; }

        public bool HeaderCheckboxDefaultChecked { get; set; }

        public Action<bool> HeaderCheckboxChanged { get; set; }

        public bool? IsFixed { get; set; }

        public bool IsResizable { get; set; } = true;

        public ICommand Command { get; set; }

        public ICommand AdditionalCommand { get; set; }

        public bool IsCommandEditTextEditable { get; set; }

        /// <summary>
        /// By default the command button shows "..." as its text.
        /// </summary>
        public NorrorelTranslateToken CommandButtonText { get; set; } = TokenExtensions.AsToken("...");

        public NorrorelTranslateToken CommandButtonTooltip { get; set; }

        public string CommandButtonImageBindingPath { get; set; }

        public NorrorelGridField WithCommand(ICommand command)
        {
            Command = command;
            return this;
        }

        public Func<IList, Task> OnColumnReplaceValues { get; set; }

        public Func<RowCellValue, Task> OnGridCellUserEdited
        {
            // Setter only. A single-cell handler is wrapped into a list handler and stored in
            // OnGridCellsUserEdited, replacing any handler set there before; the last assignment
            // wins.
            set => OnGridCellsUserEdited = RowCellValueExtensions.ToListHandler(value);
        }

        public Func<List<RowCellValue>, Task> OnGridCellsUserEdited { get; set; }

        public Func<RowCellValue, Task> OnGridCellUserEditing
        {
            // Same wrapping as OnGridCellUserEdited, stored in OnGridCellsUserEditing.
            set => OnGridCellsUserEditing = RowCellValueExtensions.ToListHandler(value);
        }

        public Func<List<RowCellValue>, Task> OnGridCellsUserEditing { get; set; }

        public Func<object, object> GridCellValueConverter { get; set; }

        public int? MaxLength { get; set; }

        public NorrorelGridFieldKey Key { get; set; }

        public NorrorelImage CheckboxImageTrue { get; set; } = NorrorelImage.Checked;

        public NorrorelImage CheckboxImageFalse { get; set; } = NorrorelImage.Unchecked;

        public string ImageBindingPath { get; set; }

        public string TooltipBindingPath { get; set; }

        public Func<object, NorrorelImage> ImageMapper { get; set; }

        public Func<object, string> TooltipMapper { get; set; }

        public IValueConverter CustomImageConverter { get; set; }

        public int? NumberOfDecimals { get; set; }

        public string NumberOfDecimalsBindingPath { get; set; }

        public bool UsePeriodDecimalSeparator { get; set; }

        public bool IsInteger { get; set; }

        /// <summary>
        /// Calculated, Numeric and NumericSpin count as numeric; every other field type does not.
        /// </summary>
        public bool IsNumericFieldType =>
            FieldType == NorrorelGridFieldType.Calculated
            || FieldType == NorrorelGridFieldType.Numeric
            || FieldType == NorrorelGridFieldType.NumericSpin;

        public decimal? MinimumSpinValue { get; set; }

        public decimal? MaximumSpinValue { get; set; }

        public INorrorelGridContext GridContext { get; set; }

        public Dictionary<NorrorelDomainType, INorrorelGridContext> EntitiesGridContexts { get; set; }

        public Expression<Func<object>> SelectedItem { get; set; }

        public INorrorelFilter LookupListFilter { get; set; }

        public List<string> DynamicFilterValueBindingPaths { get; set; }

        public bool ShowClearButton { get; set; }

        public bool ShowSelectFromList { get; set; }

        public LookupType LookupType { get; set; }

        public NorrorelGridField WithLookupFilter<TLookup>(
            NorrorelBooleanOperator andOr,
            Expression<Func<TLookup, object>> filterLookupFieldBindingPath,
            NorrorelFilterOperator operation,
            object filterValue,
            NorrorelFilterFieldParenthesisMode parenthesisMode = default)
        {
            // The filter is created on first use with the TLookup of that first call. Later calls
            // add their fields to the same filter, whatever TLookup they use.
            if (LookupListFilter == null)
            {
                LookupListFilter = new NorrorelFilter<TLookup>();
            }

            // Each call adds one more condition, joined by andOr, in call order.
            LookupListFilter.AddFilterField(andOr, filterLookupFieldBindingPath.PropertyPath(), operation, filterValue, parenthesisMode);
            return this;
        }

        public NorrorelGridField WithDynamicLookupFilter<TLookup, TRow>(
            NorrorelBooleanOperator andOr,
            Expression<Func<TLookup, object>> filterLookupFieldBindingPath,
            NorrorelFilterOperator operation,
            Expression<Func<TRow, object>> dynamicfilterValueBindingPath,
            NorrorelFilterFieldParenthesisMode parenthesisMode = default)
        {
            // The filter field is added with a null value; the actual value comes per row from the
            // binding path kept below.
            WithLookupFilter(andOr, filterLookupFieldBindingPath, operation, null, parenthesisMode);

            // The list is created on first use. Entries are added only by dynamic filter calls, in
            // call order, so static filter fields have no entry here.
            if (DynamicFilterValueBindingPaths == null)
            {
                DynamicFilterValueBindingPaths = new List<string>();
            }

            DynamicFilterValueBindingPaths.Add(dynamicfilterValueBindingPath.PropertyPath());
            return this;
        }

        public string TypeBindingPath { get; set; }

        public string ListValuesBindingPath { get; set; }

        public bool SimpleLookUp { get; set; }

        public IControlUserSetting SettingForListValuesGrid { get; set; }

        public IControlUserSetting SettingForListValuesLookup { get; set; }

        public bool AlwaysShowTableImageAndEditButton { get; set; }

        public bool ShowFullDateTime { get; set; }

        /// <summary>
        /// The column's values whose DateTimeKind is Unspecified are UTC times.
        /// </summary>
        public bool SetDateTimeUnspecifiedToUtc { get; set; }

        public string RegexMask { get; set; }

        public string RegexMaskBindingPath { get; set; }

        public NorrorelGridField WithDynamicRegExBindingPath<TRow>(Expression<Func<TRow, object?>>? dynamicRegExBindingPath)
        {
            // Passing null clears the binding path. The fixed RegexMask is kept separately.
            RegexMaskBindingPath = dynamicRegExBindingPath?.PropertyPath();
            return this;
        }

        public int? BindingDelayInMilliseconds { get; set; }

        public NorrorelGridField WithBindingDelayInMilliseconds(int? bindingDelayInMilliseconds)
        {
            BindingDelayInMilliseconds = bindingDelayInMilliseconds;
            return this;
        }

        public string FooterText { get; set; }

        public NorrorelGridField WithDecorator(INorrorelGridCellDecorator decorator)
        {
            GridCellDecorator = decorator;
            return this;
        }

        public NorrorelGridField WithDecorator<TRow>(NorrorelGridCellDecorator<TRow> decorator) where TRow : class
        {
            GridCellDecorator = decorator;
            return this;
        }

        /// <summary>
        /// A plain cell function is wrapped with object as the row type.
        /// </summary>
        public NorrorelGridField WithDecorator(Func<RowCellValue, NorrorelGridCellDecoration> decorator)
        {
            GridCellDecorator = new NorrorelGridCellDecorator<object>(decorator);
            return this;
        }

        /// <summary>
        /// otherBoundFields are passed on to the decorator together with the function.
        /// </summary>
        public NorrorelGridField WithDecorator<TRow>(Func<RowCellValue<TRow>, NorrorelGridCellDecoration> decorator, params Expression<Func<TRow, object>>[] otherBoundFields) where TRow : class
        {
            GridCellDecorator = new NorrorelGridCellDecorator<TRow>(decorator, otherBoundFields);
            return this;
        }

        public INorrorelGridCellDecorator GridCellDecorator { get; set; }

        public string AutomationId { get; private set; }

        public NorrorelGridField WithAutomationId(string automationId)
        {
            // The helper prefix is always put in front, so AutomationId never equals the raw value
            // passed in.
            AutomationId = AutomationIdHelper.RowDataRowBindingPrefix + automationId;
            return this;
        }

        /// <summary>
        /// PropertyChanged.Fody adds the change notifications to the auto-properties and raises
        /// this event, so each setting change reaches the screen.
        /// </summary>
        public event PropertyChangedEventHandler? PropertyChanged;
    }
}
