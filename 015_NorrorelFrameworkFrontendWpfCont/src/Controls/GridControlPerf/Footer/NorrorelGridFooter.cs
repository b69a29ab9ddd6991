/*
 * Builds a grid control footer: a three-column layout with caller-supplied content on the left and
 * a translated line of item counts on the right. The count text is bound to TranslateToken.
 * FormatNumItems rebuilds that token whenever the selected, visible or total counts change, or
 * when one of the two flags that decide which counts appear changes. The two flags are bound to
 * the parent grid control in OnInitialized, so ParentGridControl is what feeds them.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Frontend.WpfControls.Helpers;

namespace Norrorel.Framework.Frontend.WpfControls.Controls.GridControlPerf.Footer;

    /// <summary>
    /// Raises its own PropertyChanged, because the token and count properties are announced from
    /// their setters through RaisePropertyChanged.
    /// </summary>
    public class NorrorelGridFooter : NorrorelGrid, IHasTranslateToken, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// With CallerMemberName, a setter that calls this with no argument sends its own property
        /// name.
        /// </summary>
        protected void RaisePropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #region TranslateToken
        /// <summary>
        /// Starts as the selected/visible/total token without parameters. The explicit
        /// FormatNumItems call in OnInitialized replaces it.
        /// </summary>
        private NorrorelTranslateToken _translateToken = NorrorelTranslateToken.GridControl_FooterSelectedVisibleTotal;

        public NorrorelTranslateToken TranslateToken
        {
            get
            {
                return _translateToken;
            }
            set
            {
                // An equal token is ignored, so the text block binding is not refreshed for no
                // reason.
                if (object.Equals(_translateToken, value)) return;

                _translateToken = value;
                RaisePropertyChanged();
            }
        }
        #endregion

        #region формирование содержимого футера
        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);

            // Column 0 stretches and holds FooterContent, and column 2 holds the counts text.
            // Nothing in this file places content in column 1.
            Columns = "*,Auto,Auto";
            Rows = "Auto";

            // Turns off automatic layout so that the explicit column indexes set on the children
            // decide where they go.
            AutoLayout = AutoLayoutMode.None;

            var textBlock = new TextBlock
            {
                Margin = new Thickness(0, 0, 20, 0)
            };

            // Puts the counts text in the right-hand column, with a 20-pixel gap before the edge.
            textBlock.SetValue(ColumnProperty, 2);

            textBlock.BindTo(TextBlock.TextProperty, () => TranslateToken.TokenTranslatedValue);
            Children.Add(textBlock);

            // A flag that arrives through these bindings skips the CLR setter and its
            // RaisePropertyChanged call, but the property callback still reruns FormatNumItems.
            this.BindTo(IsSelectedOnFooterVisibleProperty, () => ParentGridControl.IsSelectedOnFooterVisible);
            this.BindTo(IsTotalOnFooterVisibleProperty, () => ParentGridControl.IsTotalOnFooterVisible);

            // The property callbacks fire only on change, so flags and counts left at their
            // defaults would never produce text. This call ensures they do: with both flags false
            // it shows the visible-only token with 0.
            FormatNumItems();
        }

        private void FormatNumItems()
        {
            // Parameters always go in the order selected, visible, total. For example, with the
            // total flag on, the selected flag off, 40 visible and 100 total items, the result is
            // FooterVisibleTotal with (40, 100).
            TranslateToken = IsTotalOnFooterVisible
                ? IsSelectedOnFooterVisible
                    ? NorrorelTranslateToken.GridControl_FooterSelectedVisibleTotal.WithParams(SelectedItems, VisibleItems, TotalItems)
                    : NorrorelTranslateToken.GridControl_FooterVisibleTotal.WithParams(VisibleItems, TotalItems)
                : IsSelectedOnFooterVisible
                    ? NorrorelTranslateToken.GridControl_FooterSelectedVisible.WithParams(SelectedItems, VisibleItems)
                    : NorrorelTranslateToken.GridControl_FooterVisible.WithParams(VisibleItems);
        }
        #endregion

        #region dependency properties
        /// <summary>
        /// Gets or sets the total items.
        /// </summary>
        /// <value>The total items.</value>
        public int TotalItems
        {
            get
            {
                return (int) GetValue(TotalItemsProperty);
            }
            set
            {
                // The setters skip equal values. Every count and flag property also has a callback
                // that recomputes the token on any change, including changes from bindings.
                if (TotalItems == value)
                {
                    return;
                }

                SetValue(TotalItemsProperty, value);
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Gets or sets the parent grid control.
        /// </summary>
        /// <value>The parent grid control.</value>
        public NorrorelGridControl ParentGridControl
        {
            get
            {
                return (NorrorelGridControl) GetValue(ParentGridControlProperty);
            }
            set
            {
                if (Equals(ParentGridControl, value))
                {
                    return;
                }

                // This property has no change callback. A new parent reaches the flags only
                // through the bindings created in OnInitialized.
                SetValue(ParentGridControlProperty, value);
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Gets or sets the visible items.
        /// </summary>
        /// <value>The visible items.</value>
        public int VisibleItems
        {
            get
            {
                return (int) GetValue(VisibleItemsProperty);
            }
            set
            {
                if (VisibleItems == value)
                {
                    return;
                }

                SetValue(VisibleItemsProperty, value);
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Gets or sets the selected items.
        /// </summary>
        /// <value>The selected items.</value>
        public int SelectedItems
        {
            get
            {
                return (int) GetValue(SelectedItemsProperty);
            }
            set
            {
                if (SelectedItems == value)
                {
                    return;
                }

                SetValue(SelectedItemsProperty, value);
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is total on footer visible.
        /// </summary>
        /// <value><c>true</c> if this instance is total on footer visible; otherwise, <c>false</c>.</value>
        public bool IsTotalOnFooterVisible
        {
            get
            {
                return (bool) GetValue(IsTotalOnFooterVisibleProperty);
            }
            set
            {
                if (IsTotalOnFooterVisible == value)
                {
                    return;
                }

                SetValue(IsTotalOnFooterVisibleProperty, value);
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is selected on footer visible.
        /// </summary>
        /// <value><c>true</c> if this instance is selected on footer visible; otherwise, <c>false</c>.</value>
        public bool IsSelectedOnFooterVisible
        {
            get
            {
                return (bool) GetValue(IsSelectedOnFooterVisibleProperty);
            }
            set
            {
                if (IsSelectedOnFooterVisible == value)
                {
                    return;
                }

                SetValue(IsSelectedOnFooterVisibleProperty, value);
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Gets or sets the footer content.
        /// </summary>
        /// <value>The footer content.</value>
        public FrameworkElement FooterContent
        {
            get
            {
                return (FrameworkElement) GetValue(FooterContentProperty);
            }
            set
            {
                if (Equals(FooterContent, value))
                {
                    return;
                }

                SetValue(FooterContentProperty, value);
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Регистрация DependencyProperty
        /// </summary>
        public static readonly DependencyProperty TotalItemsProperty = DependencyProperty.Register("TotalItems", typeof(int), typeof(NorrorelGridFooter), new PropertyMetadata(0, (o, args) => ((NorrorelGridFooter) o).FormatNumItems()));
        public static readonly DependencyProperty ParentGridControlProperty = DependencyProperty.Register("ParentGridControl", typeof(NorrorelGridControl), typeof(NorrorelGridFooter), new PropertyMetadata(null));
        /// <summary>
        /// A changed visible count rebuilds the token. The same goes for TotalItems, SelectedItems
        /// and both flags.
        /// </summary>
        public static readonly DependencyProperty VisibleItemsProperty = DependencyProperty.Register("VisibleItems", typeof(int), typeof(NorrorelGridFooter), new PropertyMetadata(0, (o, args) => ((NorrorelGridFooter) o).FormatNumItems()));
        public static readonly DependencyProperty SelectedItemsProperty = DependencyProperty.Register("SelectedItems", typeof(int), typeof(NorrorelGridFooter), new PropertyMetadata(0, (o, args) => ((NorrorelGridFooter) o).FormatNumItems()));
        public static readonly DependencyProperty IsTotalOnFooterVisibleProperty = DependencyProperty.Register("IsTotalOnFooterVisible", typeof(bool), typeof(NorrorelGridFooter), new PropertyMetadata(false, (o, args) => ((NorrorelGridFooter) o).FormatNumItems()));
        public static readonly DependencyProperty IsSelectedOnFooterVisibleProperty = DependencyProperty.Register("IsSelectedOnFooterVisible", typeof(bool), typeof(NorrorelGridFooter), new PropertyMetadata(false, (o, args) => ((NorrorelGridFooter) o).FormatNumItems()));
        /// <summary>
        /// FooterContentChanged swaps the content element inside Children.
        /// </summary>
        public static readonly DependencyProperty FooterContentProperty = DependencyProperty.Register("FooterContent", typeof(FrameworkElement), typeof(NorrorelGridFooter), new PropertyMetadata(null, FooterContentChanged));

        private static void FooterContentChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var gridFooter = (NorrorelGridFooter) d;
            // Removes the previous element first, so that replacing the content never leaves two
            // elements in column 0. Setting null only removes.
            if (e.OldValue is FrameworkElement oldElement)
            {
                gridFooter.Children.Remove(oldElement);
            }
            if (e.NewValue is FrameworkElement newElement)
            {
                // Forces the new element into column 0 whatever column it was given before.
                // Assigning the same element again does not run this callback.
                newElement.SetValue(ColumnProperty, 0);
                gridFooter.Children.Add(newElement);
            }
        }
        #endregion dependency properties
    }
