using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.WpfControls.Controls.Charting;
using DevExpress.Xpf.Editors;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace Norrorel.Framework.Frontend.WpfControls.Controls
{
    /// <summary>
    /// Represents a custom color editor control for Norrorel applications, providing color picking and display functionality.
    /// </summary>
    public class NorrorelColorEdit : PopupColorEdit
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="NorrorelColorEdit"/> class, setting the maximum height of the popup
        /// window.
        /// </summary>
        public NorrorelColorEdit()
        {
            // Limits the popup height to 300 so a long list of palettes scrolls inside the popup
            // rather than filling the screen.
            PopupMaxHeight = 300;
        }

        /// <summary>
        /// Palettes are read once, after XAML has set CustomColorPalettes; if the list is replaced
        /// or changed later, Palettes is not rebuilt.
        /// </summary>
        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);

            if (!CustomColorPalettes.IsNullOrEmpty())
            {
                var colorPaletteHelper = new NorrorelChartPaletteHelper();

                foreach (var norrorelColorPalette in CustomColorPalettes)
                {
                    // Only System palettes are added; palettes in any other category, and any
                    // other Type, are skipped without notice.
                    if (norrorelColorPalette.Category == NorrorelColorPaletteCategory.System && norrorelColorPalette.Type == NorrorelColorPaletteType.Predefined)
                    {
                        Palettes.Add(colorPaletteHelper.GetColorEditCustomPaletteFromPredefined(norrorelColorPalette.Name, norrorelColorPalette.TranslateToken));
                    }
                    else if (norrorelColorPalette.Category == NorrorelColorPaletteCategory.System && norrorelColorPalette.Type == NorrorelColorPaletteType.Custom)
                    {
                        // Each color name goes through WPF ColorConverter, so it must be a name or
                        // hex string that WPF knows. A name it cannot parse throws, and
                        // initialization fails.
                        Palettes.Add(new CustomPalette(norrorelColorPalette.TranslateToken,
                            norrorelColorPalette.ColorNames.Select(c => (System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString(c))));
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets the list of custom color palettes available for selection in the color picker.
        /// </summary>
        /// <remarks>
        /// This property allows for the customization of color options in the color picker interface.
        /// Users can select from a variety of predefined color palettes, enhancing the user experience by providing tailored color schemes.
        /// </remarks>
        public List<NorrorelColorPalette> CustomColorPalettes
        {
            get { return (List<NorrorelColorPalette>)GetValue(CustomColorPalettesProperty); }
            set { SetValue(CustomColorPalettesProperty, value); }
        }

        /// <summary>
        /// Identifies the <see cref="CustomColorPalettes"/> dependency property.
        /// This property is used for data binding and can be accessed via <see cref="DependencyProperty"/>.
        /// </summary>
        public static readonly DependencyProperty CustomColorPalettesProperty =
            DependencyProperty.Register(
                nameof(CustomColorPalettes),
                typeof(List<NorrorelColorPalette>),
                typeof(NorrorelColorEdit),
                new PropertyMetadata(null));
    }
}
