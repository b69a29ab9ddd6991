/*
 * Describes one menu button for binding. It holds the button's command, size, kind, check state,
 * border settings and automation identity, and it calls OnPropertyChanged whenever a setter
 * receives a different value. There are two families of constructors: one takes a fixed translate
 * token and image, and the other takes expressions that yield them along with a name. The toggle
 * constructors chain to a plain constructor and then overwrite Type and set IsChecked. The fluent
 * methods return the same instance, so a button and its child items can be built in one
 * expression, and the nested enums give the button kinds and the priority numbers for overview and
 * detail buttons.
 */
namespace Norrorel.Framework.Frontend.Classes.Menu
{
    using System;
    using System.Windows.Input;
    using System.Collections.Generic;
    using System.Linq.Expressions;
    using Helpers;
    using NorrorelEnums;
    using DomainObjectInterfaces;

    public class NorrorelMenuButton : NorrorelMenuItem, IHasAutomationId
    {
        private ICommand _command;
        private NorrorelMenuItemButtonSize _buttonSize;
        private object _commandParameter;
        private ButtonType _type;
        private double? _rightMargin;
        private bool _noHintInTooltip;
        private bool _useBorderHighLighting;
        private bool _hideBorder;
        private Expression<Func<bool>> _isChecked;
        /// <summary>
        /// Starts at -1 and stays there unless GroupIndex is set; no constructor in this class sets
        /// it.
        /// </summary>
        private int _groupIndex = -1;
        private NorrorelTranslateToken _automationToken;
        private List<NorrorelTranslateToken> _automationTokenParams;

        public NorrorelMenuItemButtonSize ButtonSize
        {
            get => _buttonSize;
            set
            {
                // Every setter in this class returns early on an equal value, so no change
                // notification fires when a binding writes back the value it already holds.
                if (_buttonSize == value)
                {
                    return;
                }                
                
                _buttonSize = value;
                OnPropertyChanged(nameof(ButtonSize));
            }
        }

        public ICommand Command
        {
            get => _command;
            set
            {
                // Commands compare by reference unless the command type overrides Equals.
                if (Equals(_command, value))
                {
                    return;
                }

                _command = value;
                OnPropertyChanged(nameof(Command));
                
                // A custom command with no name takes this item's Name at the moment it is
                // assigned, while a command that already has a name keeps it. A later change of
                // Name is not passed on by this setter.
                if (value is INorrorelCommand norrorelCommand && norrorelCommand.Name == null)
                {
                    norrorelCommand.Name = Name;
                }
            }
        }

        public object CommandParameter
        {
            get => _commandParameter;
            set
            {
                if (Equals(_commandParameter, value))
                {
                    return;
                }

                _commandParameter = value;
                OnPropertyChanged(nameof(CommandParameter));
            }
        }

        public ButtonType Type
        {
            get => _type;
            set
            {
                if (_type == value)
                {
                    return;
                }                
                
                _type = value;
                OnPropertyChanged(nameof(Type));
            }
        }

        public double? RightMargin
        {
            get => _rightMargin;
            set
            {
                // Both sides are boxed nullable doubles, so two nulls, or two equal numbers, count
                // as equal and raise nothing.
                if (Equals(_rightMargin, value))
                {
                    return;
                }

                _rightMargin = value;
                OnPropertyChanged(nameof(RightMargin));
            }
        }

        public bool NoHintInTooltip
        {
            get => _noHintInTooltip;
            set
            {
                if (_noHintInTooltip == value)
                {
                    return;
                }

                _noHintInTooltip = value;
                OnPropertyChanged(nameof(NoHintInTooltip));
            }
        }

        public bool UseBorderHighLighting
        {
            get => _useBorderHighLighting;
            set
            {
                if (_useBorderHighLighting == value)
                {
                    return;
                }

                _useBorderHighLighting = value;
                OnPropertyChanged(nameof(UseBorderHighLighting));
            }
        }

        public bool HideBorder
        {
            get => _hideBorder;
            set
            {
                if (_hideBorder == value)
                {
                    return;
                }

                _hideBorder = value;
                OnPropertyChanged(nameof(HideBorder));
            }
        }

        public Expression<Func<bool>> IsChecked
        {
            get => _isChecked;
            set
            {
                // Expression trees compare by reference, so assigning a freshly built but
                // identical lambda still counts as a change and raises a notification.
                if (Equals(_isChecked, value))
                {
                    return;
                }

                _isChecked = value;
                OnPropertyChanged(nameof(IsChecked));
            }
        }

        public int GroupIndex
        {
            get => _groupIndex;
            set
            {
                if (_groupIndex == value)
                {
                    return;
                }

                _groupIndex = value;
                OnPropertyChanged(nameof(GroupIndex));
            }
        }

        public NorrorelTranslateToken AutomationToken
        {
            get => _automationToken;
            set
            {
                if (Equals(_automationToken, value))
                {
                    return;
                }

                _automationToken = value;
                // AutomationId is derived from this token, so its notification is raised as well,
                // ahead of the token's own.
                OnPropertyChanged(nameof(AutomationId));
                OnPropertyChanged(nameof(AutomationToken));
            }
        }

        public List<NorrorelTranslateToken> AutomationTokenParams
        {
            get => _automationTokenParams;
            set
            {
                if (Equals(_automationTokenParams, value))
                {
                    return;
                }

                _automationTokenParams = value;
                // The parameters feed AutomationId in every branch, so bindings to it are told
                // too.
                OnPropertyChanged(nameof(AutomationId));
                OnPropertyChanged(nameof(AutomationTokenParams));
            }
        }

        public string AutomationId
        {
            get
            {
                // The order of precedence is the explicit AutomationToken, then the item's static
                // Token, then the token produced by DynamicToken. For example, a button built with
                // the dynamic constructors and no AutomationToken reaches the third branch.
                if (AutomationToken != null)
                {
                    return AutomationIdHelper.GetAutomationIdForMenuButton(AutomationToken, AutomationTokenParams);
                }
                else if (Token != null)
                {
                    return AutomationIdHelper.GetAutomationIdForMenuButton(Token, AutomationTokenParams);
                }
                else
                {
                    // The dynamic expression is compiled and invoked on every read, and if
                    // DynamicToken is null the helper receives a null token.
                    return AutomationIdHelper.GetAutomationIdForMenuButton(DynamicToken?.Compile().Invoke(), AutomationTokenParams);
                }
            }
        }

        public NorrorelMenuButton(
            NorrorelTranslateToken token,
            NorrorelImage image,
            ICommand command = null,
            Expression<Func<bool>> hasAccess = null,
            bool noHintInTooltip = false,
            bool IsToggleButton = false)
            : base(token, image)
        {
            Command = command;
            ButtonSize = NorrorelMenuItemButtonSize.All;
            // The select controls say explicitly that their buttons are no toggles.
            Type = IsToggleButton ? ButtonType.Toggle : ButtonType.Normal;
            // A missing access rule becomes an expression that always grants access, so this
            // constructor never leaves HasAccess null.
            HasAccess = hasAccess ?? (() => true);
            IsVisible = true;
            // The expression reads this instance's IsVisible whenever it is evaluated, so a later
            // WithIsVisible(false) hides the button unless DynamicIsVisible has been replaced.
            DynamicIsVisible = () => IsVisible;
            NoHintInTooltip = noHintInTooltip;
        }

        /// <summary>
        /// Same as the first constructor with a priority added; it never creates a toggle button,
        /// because IsToggleButton is left at false.
        /// </summary>
        public NorrorelMenuButton(
            NorrorelTranslateToken token,
            NorrorelImage image,
            ICommand command,
            Expression<Func<bool>> hasAccess,
            int priority,
            bool noHintInTooltip = false)
            : this(token, image, command, hasAccess, noHintInTooltip)
        {
            this.Priority = priority;
        }

        /// <summary>
        /// Builds a checkable button. The chained constructor sets Type to Normal, and this body
        /// then overwrites it with Toggle, or ToggleTwoWay when isTwoWay is true. NoHintInTooltip
        /// is passed as false.
        /// </summary>
        public NorrorelMenuButton(
            NorrorelTranslateToken token,
            NorrorelImage image,
            Expression<Func<bool>> isChecked,
            bool isTwoWay,
            ICommand command,
            Expression<Func<bool>> hasAccess)
            : this(token, image, command, hasAccess, false)
        {
            IsChecked = isChecked;
            this.Type = isTwoWay ? ButtonType.ToggleTwoWay : ButtonType.Toggle;
        }
        
        /// <summary>
        /// Dynamic counterpart of the first constructor: the token and image come from expressions,
        /// and the name goes to the base item. NoHintInTooltip stays false and there is no toggle
        /// option here.
        /// </summary>
        public NorrorelMenuButton(
            Expression<Func<NorrorelTranslateToken>> dynamicToken,
            Expression<Func<NorrorelImage>> dynamicImage,
            ICommand command,
            Expression<Func<bool>> hasAccess,
            string name)
            : base(dynamicToken, dynamicImage, name)
        {
            Command = command;
            ButtonSize = NorrorelMenuItemButtonSize.All;
            Type = ButtonType.Normal;
            HasAccess = hasAccess ?? (() => true);
            IsVisible = true;
            DynamicIsVisible = () => IsVisible;
        }

        public NorrorelMenuButton(
            Expression<Func<NorrorelTranslateToken>> dynamicToken,
            Expression<Func<NorrorelImage>> dynamicImage,
            ICommand command,
            Expression<Func<bool>> hasAccess,
            int priority,
            string name)
            : this(dynamicToken, dynamicImage , command, hasAccess, name)
        {
            this.Priority = priority;
        }

        /// <summary>
        /// An isVisible expression replaces the default visibility rule, while null keeps the ()
        /// =&gt; IsVisible rule set by the chained constructor.
        /// </summary>
        public NorrorelMenuButton(
            Expression<Func<NorrorelTranslateToken>> dynamicToken,
            Expression<Func<NorrorelImage>> dynamicImage,
            Expression<Func<bool>> isChecked,
            bool isTwoWay,
            ICommand command,
            Expression<Func<bool>> hasAccess,
            string name,
            Expression<Func<bool>> isVisible = null)
            : this(dynamicToken, dynamicImage, command, hasAccess, name)
        {
            IsChecked = isChecked;
            DynamicIsVisible = isVisible ?? DynamicIsVisible;
            this.Type = isTwoWay ? ButtonType.ToggleTwoWay : ButtonType.Toggle;
        }

        /// <summary>
        /// Chains through the priority constructor, so Priority, Command and HasAccess are set
        /// before the toggle settings in this body.
        /// </summary>
        public NorrorelMenuButton(
            Expression<Func<NorrorelTranslateToken>> dynamicToken,
            Expression<Func<NorrorelImage>> dynamicImage,
            Expression<Func<bool>> isChecked,
            bool isTwoWay,
            ICommand command,
            Expression<Func<bool>> hasAccess,
            int priority,
            string name,
            Expression<Func<bool>> isVisible = null)
            : this(dynamicToken, dynamicImage, command, hasAccess, priority, name)
        {
            Priority = priority;
            IsChecked = isChecked;
            DynamicIsVisible = isVisible ?? DynamicIsVisible;
            this.Type = isTwoWay ? ButtonType.ToggleTwoWay : ButtonType.Toggle;
        }

        /// <summary>
        /// Appends the given items to Items in order and returns this button so calls can be
        /// chained; called with no arguments, it adds nothing.
        /// </summary>
        public NorrorelMenuButton Add(params NorrorelMenuItem[] items)
        {
            this.Items.AddRange(items);
            return this;
        }

        public NorrorelMenuButton Add(NorrorelMenuItemCollection items)
        {
            this.Items.AddRange(items);
            return this;
        }

        /// <summary>
        /// Replaces the visibility rule outright, including the default rule that follows
        /// IsVisible.
        /// </summary>
        public NorrorelMenuButton WithDynamicIsVisible(Expression<Func<bool>> isVisibleExpression)
        {
            DynamicIsVisible = isVisibleExpression;
            return this;
        }

        public NorrorelMenuButton WithIsVisible(bool isVisible)
        {
            IsVisible = isVisible;
            return this;
        }

        public NorrorelMenuButton WithHideBorder(bool hideBorder)
        {
            HideBorder = hideBorder;
            return this;
        }

        /// <summary>
        /// Runs the base disposal first, then clears IsChecked, which raises its notification. It
        /// then disposes the command only if the command implements IDisposable; the Command
        /// reference itself is kept.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();
            IsChecked = null;
            (Command as IDisposable)?.Dispose();
        }

        /// <summary>
        /// Normal is 0, Split 1, Dropdown 2, Toggle 3 and ToggleTwoWay 4. Every further name is an
        /// alias with one of these values, so RadioButton == ToggleTwoWay is true and a switch
        /// cannot tell the two apart.
        /// </summary>
        public enum ButtonType
        {
            Normal,
            Split,
            Dropdown,
            Toggle,
            ToggleTwoWay,
            SplitButton = Split,
            DropdownButton = Dropdown,
            CheckButton = Toggle,
            RadioButton = ToggleTwoWay,
            // More names the callers use for the members above.
            DynamicFilteredList = Dropdown
        }

        public enum OverviewButtonPriority
        {
            /// <summary>
            /// Values rise in steps of ten from 10 to 170, and no two members share a value.
            /// </summary>
            CreateNew = 10,
            CreateCustomerSpecific = 20,
            Copy = 30,
            Edit = 40,
            View = 50,
            Delete = 60,
            Refresh = 70,
            HideGeneralItems = 80,
            SetReference = 90,
            BatchProcessing = 100,
            ItemReport = 110,
            ListReports = 120,
            Approve = 130,
            Reject = 140,
            ActivateProducts = 150,
            SendProducts = 160,
            Archive = 170
        }

        public enum DetailButtonPriority
        {
            /// <summary>
            /// SaveAndClose and SaveAndOpen both equal 10, so they compare equal. Values such as
            /// 82, 111 and 125 fall between neighbouring tens.
            /// </summary>
            SaveAndClose = 10,
            SaveAndOpen = 10,
            Save = 20,
            CopyToNewVersion = 30,
            SaveAs = 40,
            Close = 50,
            Refresh = 60,
            UnitSystem = 70,
            SiteFilter = 80,
            DimensionFilter = 82,
            MoveUp = 90,
            MoveDown = 100,
            Optimize = 110,
            RootOptimization = 111,
            OptimizeWithCostConstraints = 112,
            NutrientControl = 120,
            AllergenControl = 125,
            ClaimControl = 126,
            ExtraMaterials = 130,
            Parametrics = 140,
            PostProcessing = 150,
            WorkflowActions = 155,
            CalculateProject = 160,
            Calculate = 170,
            EvaluationParametrics = 180,
            PushFramework = 190,
            PullFramework = 200,
            ItemReport = 210,
            OverviewReport = 220,
            Export = 230,
            SelectRow = 240,
            DeselectRow = 250,
            SelectColumn = 260,
            DeselectColumn = 270,
            Approve = 280,
            Reject = 290,
            SortOnSequence = 300
        }
    }
}
