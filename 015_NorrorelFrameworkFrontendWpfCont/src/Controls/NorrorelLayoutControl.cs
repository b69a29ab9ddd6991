/*
 * Hosts DevExpress layout groups and saves or restores their layout as JSON through an attached
 * IControlUserSetting. The control registers with that settings object in two places: when the
 * UserSettings property changes and when the control loads. It unregisters when the property
 * changes and when the control unloads. ReadUserSettingsFromControl and ApplyUserSettingsToControl
 * pass the actual work to NorrorelLayoutControlSettings. Groups collects the nested
 * NorrorelLayoutGroups and names any unnamed ones in this control's namescope. The constructor
 * installs a thin, semi-transparent style for the sizers between items.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.WpfControls.Controls.LayoutControl;
using Norrorel.Framework.Frontend.WpfControls.Helpers;
using Norrorel.Framework.UserSettings.Controls;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.LayoutControl;

namespace Norrorel.Framework.Frontend.WpfControls.Controls
{
    /// <summary>
    /// Layout container whose group sizes and arrangement are saved and restored through the
    /// attached UserSettings object; it needs a non-empty Name once it contains
    /// NorrorelLayoutGroups.
    /// </summary>
    public class NorrorelLayoutControl : DevExpress.Xpf.LayoutControl.LayoutControl, ISupportsUserSettings
    {

        public static readonly DependencyProperty ApplyAutoLayoutOnUserSettingsProperty =
            DependencyProperty.Register("ApplyAutoLayoutOnUserSettings", typeof (bool), typeof (NorrorelLayoutControl),
                                        new PropertyMetadata(true));

        /// <summary>
        /// Changing this value moves the control's registration from the old settings object to the
        /// new one through OnUserSettingsChanged. A null value on either side skips that half of
        /// the move.
        /// </summary>
        public static readonly DependencyProperty UserSettingsProperty =
            DependencyProperty.Register("UserSettings", typeof (IControlUserSetting), typeof (NorrorelLayoutControl),
                new PropertyMetadata(null, OnUserSettingsChanged));

        #region [private]

        /// <summary>
        /// Cache behind Groups. It is null until the first read, then filled once and never
        /// rebuilt, so groups added to the tree after that first read are not included.
        /// </summary>
        private List<NorrorelLayoutGroup> _groups;

        #endregion

        #region [public]

        public NorrorelLayoutControl()
        {
            ApplyDefaultElementSizerStyle();
            // Turns off drag scrolling and bringing children into view; NorrorelLayoutGroup turns
            // AllowBringChildIntoView off the same way.
            DragScrolling = false;
            AllowBringChildIntoView = false;
        }

        public List<NorrorelLayoutGroup> Groups
        {
            get
            {
                if (_groups != null) return _groups;
                _groups = new List<NorrorelLayoutGroup>();
                // FindElements gathers every descendant that matches the predicate into this list;
                // OfType below narrows the DependencyObjects to the group type.
                var groups = new List<DependencyObject>();
                this.FindElements(dpo => dpo is NorrorelLayoutGroup, groups);

                var norrorelLayoutGroups = groups.OfType<NorrorelLayoutGroup>().ToList();
                if (norrorelLayoutGroups.Any())
                {
                    // A Name is required only when at least one group exists, so a layout without
                    // groups may stay unnamed. The Name also seeds the names generated for groups
                    // below.
                    Ensure.That(!string.IsNullOrEmpty(Name),
                        "NorrorelLayoutControlSettings usersettings require a unique name to be defined for NorrorelLayoutControl within its namescope!");
                    // Seeded with the control's own Name and passed to ConvertToUniqueSafeName as
                    // the set of names already taken.
                    var existing = new HashSet<string> { Name };
                    foreach (var group in norrorelLayoutGroups)
                    {
                        // Groups that already have a Name keep it; only unnamed ones get a
                        // generated name.
                        if (!string.IsNullOrEmpty(group.Name)) continue;
                        // Give group a save name
                        group.Name = Name.ConvertToUniqueSafeName(existing);
                        // Adds the generated name to this control's namescope, so FindName can
                        // locate the group just like one declared with x:Name.
                        RegisterName(group.Name, group);
                    }
                    _groups.AddRange(norrorelLayoutGroups);
                }
                return _groups;
            }
        }

        protected override void OnLoaded()
        {
            base.OnLoaded();
            // The null-conditional call leaves a control without settings untouched. The same
            // registration also happens when UserSettings is assigned.
            UserSettings?.Register(this);
        }

        protected override void OnUnloaded()
        {
            base.OnUnloaded();
            // Passes true as the second argument to Unregister, the same way OnUserSettingsChanged
            // does for the old value.
            UserSettings?.Unregister(this, true);
        }

        protected override ElementSizers CreateItemSizers()
        {
            // Replaces the base sizers with NorrorelElementSizers; NorrorelLayoutGroup overrides
            // this method the same way.
            return new NorrorelElementSizers(this);
        }

        protected override Type GetGroupType()
        {
            // Reports NorrorelLayoutGroup as this control's group type, which is the same type
            // Groups searches for.
            return typeof(NorrorelLayoutGroup);
        }

        /// <summary>
        /// Wrapper over ApplyAutoLayoutOnUserSettingsProperty; it reads true until something sets
        /// it otherwise.
        /// </summary>
        public bool ApplyAutoLayoutOnUserSettings
        {
            get => (bool)GetValue(ApplyAutoLayoutOnUserSettingsProperty);
            set => SetValue(ApplyAutoLayoutOnUserSettingsProperty, value);
        }



        private void ApplyDefaultElementSizerStyle()
        {
            // At rest, sizers show at 0.40 opacity. Hovering raises them to 1.0 with a black
            // foreground, and leaving returns them to 0.4 with dark gray. Bottom sizers are 3 high
            // and right sizers 3 wide.
            Style style = new Style(typeof(ElementSizer));
            style.Setters.Add(new Setter
            {
                Property = OpacityProperty,   Value = 0.40
            });
            // Marks each sizer so the helper assigns NorrorelSideProperty, which the Bottom and
            // Right triggers below depend on.
            style.Setters.Add(new Setter
            {
                Property = NorrorelLayoutControlHelper.IsSideSetProperty,  Value = true
            });
            TriggerCollection triggers = style.Triggers;
            Trigger trigger = new Trigger
            {
                Property = IsMouseOverProperty,   Value=true
            };
            trigger.Setters.Add(new Setter
            {
                Property = OpacityProperty,  Value = 1.0
            });
            trigger.Setters.Add(new Setter
            {
                Property = ForegroundProperty,  Value = new System.Windows.Media.SolidColorBrush((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("Black"))
            });
            triggers.Add(trigger);
            // style.Triggers returns the same collection each time, so triggers, triggers2,
            // triggers3 and triggers4 all add to one list.
            TriggerCollection triggers2 = style.Triggers;
            Trigger trigger2 = new Trigger
            {
                Property = IsMouseOverProperty,
                Value=false
            };
            trigger2.Setters.Add(new Setter
            {
                Property = OpacityProperty,
                Value = 0.4
            });
            trigger2.Setters.Add(new Setter
            {
                Property = ForegroundProperty,
                Value = new System.Windows.Media.SolidColorBrush((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("DarkGray"))
            });
            triggers2.Add(trigger2);
            TriggerCollection triggers3 = style.Triggers;
            // The side triggers never set Opacity or Foreground, so they combine with whichever
            // mouse-over trigger is active. For example, a hovered bottom sizer is 3 high at full
            // opacity.
            Trigger trigger3 = new Trigger
            {
                Property = NorrorelLayoutControlHelper.NorrorelSideProperty,
                Value = Side.Bottom
            };
            trigger3.Setters.Add(new Setter
            {
                Property = HeightProperty,
                Value = 3.0
            });
            triggers3.Add(trigger3);
            TriggerCollection triggers4 = style.Triggers;
            Trigger trigger4 = new Trigger
            {
                Property = NorrorelLayoutControlHelper.NorrorelSideProperty,
                Value = Side.Right
            };
            trigger4.Setters.Add(new Setter
            {
                Property = WidthProperty,
                Value = 3.0
            });
            triggers4.Add(trigger4);
            ItemSizerStyle = style;
        }

        public string ReadUserSettingsFromControl()
        {
            // Serializes a snapshot of the current layout to JSON; ApplyUserSettingsToControl
            // accepts this same string back.
            return new NorrorelLayoutControlSettings(this).ToJson();
        }

        public void ApplyUserSettingsToControl(string serializedSettings)
        {
            // Null or empty input means nothing was stored, so the current layout is kept as it
            // is.
            if (string.IsNullOrEmpty(serializedSettings)) return;
            var userSettings = serializedSettings.FromJson<NorrorelLayoutControlSettings>();
            userSettings.ApplySettings(this);
        }

        private static void OnUserSettingsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = (NorrorelLayoutControl)d;
            // The old object is unregistered before the new one is registered, so setting
            // UserSettings to null only unregisters.
            if (e.OldValue is IControlUserSetting oldUserSetting)
            {
                //unsubscribe for usersettings changes of control
                oldUserSetting.Unregister(control, true);
            }

            if (e.NewValue is IControlUserSetting newUserSetting)
            {
                //subscribe for usersettings changes of control
                newUserSetting.Register(control);
            }
        }

        public IControlUserSetting UserSettings
        {
            get => (IControlUserSetting)GetValue(UserSettingsProperty);
            set => SetValue(UserSettingsProperty, value);
        }
        #endregion

    }
}
