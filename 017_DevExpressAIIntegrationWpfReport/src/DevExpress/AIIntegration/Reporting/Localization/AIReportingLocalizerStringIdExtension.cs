/*
 * A XAML markup extension that returns the localized AI integration string for StringId when the
 * markup is evaluated.
 */
using System;
using System.Windows.Markup;
using DevExpress.AIIntegration.Localization;

namespace DevExpress.AIIntegration.Reporting.Localization {
    public class AIReportingLocalizerStringIdExtension : MarkupExtension {
        public AIIntegrationStringId StringId { get; set; }

        public override object ProvideValue(IServiceProvider serviceProvider) {
            return AIIntegrationLocalizer.GetString(StringId);
        }
    }
}
