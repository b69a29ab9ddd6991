/*
 * Describes one header band of a grid: a required translated header token, an optional image, and
 * display and behaviour settings. The With methods each set one property and return the same
 * instance, so a band can be configured in a single chained expression. Token, SerializationName
 * and Image can only be set from inside the assembly, through the constructors or through
 * WithHasDynamicUserSetting. The PropertyChanged attribute has the weaver add change notification
 * to the property setters at build time.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Frontend.Classes.Menu;
using System;
using System.Linq.Expressions;
using System.Windows;
using Norrorel.Framework.Exceptions;
using PropertyChanged;

namespace Norrorel.Framework.Frontend.Classes.Grid
{
    [AddINotifyPropertyChangedInterface]
    public class NorrorelGridBand
    {
        #region Fields
        #region Constants

        /// <summary>
        /// Used both as a prefix and as the join string, so the parts ("Orders", 3) give the name
        /// "_Orders_3".
        /// </summary>
        private const string SerializationNameSeparator = "_"; 

        #endregion

        private NorrorelTranslateToken? _token;
        private string _serializationName;
        private NorrorelImage _image = NorrorelImage.None;
        private bool _allowMoving = true;
        private FontWeight _headerFontWeight = FontWeights.Bold;
        private object _tag;
        private NorrorelMenuItemCollection _headerButtons = new NorrorelMenuItemCollection();
        private NorrorelColor _backgroundColor;
        private Expression<Func<bool>> _dynamicIsVisible;
        private bool _isDynamic;
        private bool _hasDynamicUserSetting;
        /// <summary>
        /// Nullable, starting at false. WithIsFixed defaults its argument to true, and an explicit
        /// null is passed through unchanged.
        /// </summary>
        private bool? _isFixed = false;

        #endregion

        public NorrorelGridBand(NorrorelTranslateToken headerToken)
        {
            // The null-coalescing throw raises NorrorelException before anything else is assigned,
            // so construction never finishes with a null token.
            Token = headerToken ?? throw new NorrorelException(NorrorelExceptionCode.WpfFramework, "Cannot have empty headerToken for gridband");
            // Starts the visibility expression as one that always yields true, so it is non-null
            // unless a caller later sets it to null.
            DynamicIsVisible = () => true;
        }

        public NorrorelGridBand(NorrorelTranslateToken headerToken, NorrorelImage image)
        {
            Token = headerToken ?? throw new NorrorelException(NorrorelExceptionCode.WpfFramework, "Cannot have empty headerToken for gridband");
            Image = image;
            DynamicIsVisible = () => true;
        }

        public NorrorelTranslateToken? Token
        {
            get => _token;
            internal set => _token = value;
        }

        public string SerializationName
        {
            get => _serializationName;
            internal set => _serializationName = value;
        }

        public NorrorelImage Image
        {
            get => _image;
            internal set => _image = value;
        }

        public bool AllowMoving
        {
            get => _allowMoving;
            set => _allowMoving = value;
        }

        public FontWeight HeaderFontWeight
        {
            get => _headerFontWeight;
            set => _headerFontWeight = value;
        }

        public NorrorelMenuItemCollection HeaderButtons
        {
            get => _headerButtons;
            set => _headerButtons = value;
        }

        public bool IsDynamic
        {
            get => _isDynamic;
            set => _isDynamic = value;
        }

        public bool HasDynamicUserSetting
        {
            get => _hasDynamicUserSetting;
            set => _hasDynamicUserSetting = value;
        }

        public bool? IsFixed
        {
            get => _isFixed;
            set => _isFixed = value;
        }

        public NorrorelGridBand WithIsDynamic(bool isDynamic = true)
        {
            IsDynamic = isDynamic;
            return this;
        }

        public NorrorelGridBand WithHasDynamicUserSetting(params object[] nameParts)
        {
            // Object parts are turned into text and joined. With no parts the result is just "_",
            // and passing an explicit null array makes string.Join throw ArgumentNullException.
            SerializationName = SerializationNameSeparator + string.Join(SerializationNameSeparator, nameParts);
            // Enabling a user setting also forces IsDynamic to true. A later WithIsDynamic(false)
            // clears IsDynamic but leaves HasDynamicUserSetting true, so the order of the chained
            // calls matters.
            IsDynamic = true;
            HasDynamicUserSetting = true;
            return this;
        }

        public object Tag
        {
            get => _tag;
            set => _tag = value;
        }

        public NorrorelColor BackgroundColor
        {
            get => _backgroundColor;
            set => _backgroundColor = value;
        }

        public NorrorelGridBand WithHeaderButtons(NorrorelMenuItemCollection headerButtons)
        {
            // Replaces the whole collection instance rather than adding to the default empty one,
            // and null is accepted.
            HeaderButtons = headerButtons;
            return this;
        }

        public NorrorelGridBand WithAllowMoving(bool allowMoving = true)
        {
            AllowMoving = allowMoving;
            return this;
        }

        public NorrorelGridBand WithTag(object tag)
        {
            Tag = tag;
            return this;
        }

        public Expression<Func<bool>> DynamicIsVisible
        {
            get => _dynamicIsVisible;
            set => _dynamicIsVisible = value;
        }

        public NorrorelGridBand WithDynamicIsVisible(Expression<Func<bool>> isVisibleExpression)
        {
            DynamicIsVisible = isVisibleExpression;
            return this;
        }

        public NorrorelGridBand WithIsFixed(bool? isFixed = true)
        {
            IsFixed = isFixed;
            return this;
        }
    }
}
