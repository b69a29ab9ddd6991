/*
 * Base for the AI behaviors of the report designer. Its static constructor registers the
 * Temperature and PromptAugmentation dependency properties and the reporting extensions on the
 * default extensions container. On attach it skips a duplicate of the same type, then asks for a
 * behavior source for the designer, and calls ApplyCustomization only when a source comes back.
 * Detach calls RemoveCustomization only if a source exists, then clears it, so each subclass's two
 * hooks run in pairs.
 */
using System.Linq;
using System.Windows;
using DevExpress.Mvvm.UI.Interactivity;
using DevExpress.Mvvm.UI.Native;
using DevExpress.AIIntegration.Wpf.Internal;
using DevExpress.AIIntegration.Wpf.Reporting.Internal;
using DevExpress.Xpf.Reports.UserDesigner;

namespace DevExpress.AIIntegration.Wpf.Reporting {
    public abstract class ReportDesignerBehaviorBase : AIBehavior {
        public static readonly DependencyProperty TemperatureProperty;
        public static readonly DependencyProperty PromptAugmentationProperty;

        static ReportDesignerBehaviorBase() {            
            var registrator = DependencyPropertyRegistrator<ReportDesignerBehaviorBase>.New();
            registrator.Register(nameof(Temperature), out TemperatureProperty, (float?)null);
            registrator.Register(nameof(PromptAugmentation), out PromptAugmentationProperty, (string)null);
            AIReportingIntegration.RegisterReportingExtensions(AIExtensionsContainerDesktop.Default);
        }
        protected abstract void ApplyCustomization();
        protected abstract void RemoveCustomization();
        bool IsSameTypeBehaviorAttached() {
            // Exact runtime types are compared, so different subclasses do not block each other. A
            // count above one means another instance of this same type is in the collection.
            return Interaction.GetBehaviors(AssociatedObject).Count(x => x.GetType() == GetType()) > 1;
        }
        public float? Temperature {
            get { return (float?)GetValue(TemperatureProperty); }
            set { SetValue(TemperatureProperty, value); }
        }
        public string PromptAugmentation {
            get { return (string)GetValue(PromptAugmentationProperty); }
            set { SetValue(PromptAugmentationProperty, value); }
        }
        protected IReportDesignerBehaviorSource BehaviorSource { get; set; }
        protected sealed override void OnAttached() {
            // A duplicate returns before base.OnAttached and leaves BehaviorSource null. Its
            // OnDetaching therefore skips RemoveCustomization.
            if(IsSameTypeBehaviorAttached()) return;
            base.OnAttached();
            BehaviorSource = (IReportDesignerBehaviorSource)CreateBehaviorSourceForDescendant(AssociatedObject, this);
            if(BehaviorSource == null) return;
            ApplyCustomization();
        }
        protected sealed override void OnDetaching() {
            if(BehaviorSource != null)
                RemoveCustomization();
            BehaviorSource = null;
            base.OnDetaching();
        }
    }
}
