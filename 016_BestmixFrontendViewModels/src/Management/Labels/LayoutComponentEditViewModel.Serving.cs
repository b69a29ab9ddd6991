/*
 * Holds the state behind the serving label page: the flag that marks a component as a serving
 * component, the serving layout and preview settings, the generated form and grid contexts, and
 * the list of available servings. Every setter here compares the new value with the old one,
 * returns early when they are equal, and otherwise stores the value and raises PropertyChanged.
 * The flag setter and the layout settings setter also raise notifications for computed properties
 * that have no backing field. A serving tab is visible only when the flag is set and the user also
 * holds the matching function permission. The column order grid follows the parameters tab.
 */
using System.Collections.Generic;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Classes.Grid;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs.Labels;
using Bestmix.Domain.DomainObjectFunctionPermissions;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.ListObjects;
using Bestmix.Frontend.ViewModels.Builders;
using UserSettingKey = Bestmix.Domain.NorrorelEnums.UserSettingKey;

namespace Bestmix.Frontend.ViewModels.Management.Labels
{
    public partial class LayoutComponentEditViewModel
    {
        #region Is Serving
        /// <summary>
        /// The four serving visibility properties combine this flag with a function permission.
        /// </summary>
        private bool _isServingLayoutComponent;
        public bool IsServingLayoutComponent
        {
            get => _isServingLayoutComponent;
            set
            {
                // The early return avoids raising notifications when the value is assigned but not
                // changed.
                if (_isServingLayoutComponent == value)
                    return;

                _isServingLayoutComponent = value;

                // IsServingColumnOrderGridVisible only forwards IsServingParametersTabVisible. It
                // still needs its own notification, because bindings listen by property name.
                OnPropertyChanged(nameof(IsServingParametersTabVisible));
                OnPropertyChanged(nameof(IsServingColumnOrderGridVisible));
                OnPropertyChanged(nameof(IsServingValueSettingsTabVisible));
                OnPropertyChanged(nameof(IsServingFontTabVisible));
                OnPropertyChanged(nameof(IsServingLayoutComponent));
            }
        }
        #endregion

        #region Data Bound Properties

        /// <summary>
        /// ServingAnalysisVolumeUnitIsVisible and the two guaranteed analysis column properties are
        /// computed from this object.
        /// </summary>
        private LayoutSettingsServing _layoutSettingsServing;
        public LayoutSettingsServing LayoutSettingsServing
        {
            get => _layoutSettingsServing;
            set
            {
                // The static Equals accepts null on either side, so assigning null over null, or
                // null over a value, does not throw here.
                if (Equals(_layoutSettingsServing, value))
                    return;

                _layoutSettingsServing = value;

                // The three computed properties are re-raised only when a different settings
                // object is assigned. Changing CalculateOnVolumeBase or PrintGuaranteedAnalysis
                // inside the same object does not pass through this setter.
                OnPropertyChanged(nameof(ServingAnalysisVolumeUnitIsVisible));
                OnPropertyChanged(nameof(ShowServingGuaranteedAnalysisOneColumn));
                OnPropertyChanged(nameof(ShowServingGuaranteedAnalysisTwoColumns));
                OnPropertyChanged(nameof(LayoutSettingsServing));
            }
        }

        /// <summary>
        /// These are the serving preview settings; assigning them notifies only this property's own
        /// name.
        /// </summary>
        private PreviewSettingsServing _previewSettingsServing;
        public PreviewSettingsServing PreviewSettingsServing
        {
            get => _previewSettingsServing;
            set
            {
                if (Equals(_previewSettingsServing, value))
                    return;

                _previewSettingsServing = value;
                OnPropertyChanged(nameof(PreviewSettingsServing));
            }
        }

        #endregion

        #region Formcontexts

        /// <summary>
        /// Builds the page-local tab visibility from function permissions.
        /// </summary>
        public bool IsServingParametersTabVisible => IsServingLayoutComponent && Permissions.HasFunctionPermission(BestmixFunctionPermission.LayoutComponent_Tab_Parameters, false);

        /// <summary>
        /// Builds the page-local tab visibility from function permissions.
        /// </summary>
        public bool IsServingValueSettingsTabVisible => IsServingLayoutComponent && Permissions.HasFunctionPermission(BestmixFunctionPermission.LayoutComponent_Tab_ValueSettings, false);

        /// <summary>
        /// Builds the page-local tab visibility from function permissions.
        /// </summary>
        public bool IsServingFontTabVisible => IsServingLayoutComponent && Permissions.HasFunctionPermission(BestmixFunctionPermission.LayoutComponent_Tab_Font, false);

        /// <summary>
        /// Builds the page-local grid visibility from function permissions.
        /// </summary>
        public bool IsServingColumnOrderGridVisible => IsServingParametersTabVisible;

        /// <summary>
        /// The form and grid contexts below have private setters, so they are assigned only from
        /// inside this class. Each one notifies only its own name.
        /// </summary>
        private INorrorelFormContext _servingParametersFormContext;
        /// <summary>
        /// Gets the generated parameters form context.
        /// </summary>
        public INorrorelFormContext ServingParametersFormContext
        {
            get => _servingParametersFormContext;
            private set
            {
                if (Equals(_servingParametersFormContext, value))
                    return;

                _servingParametersFormContext = value;
                OnPropertyChanged(nameof(ServingParametersFormContext));
            }
        }

        private INorrorelFormContext _servingValueSettingsFormContext;
        /// <summary>
        /// Gets the generated value settings form context.
        /// </summary>
        public INorrorelFormContext ServingValueSettingsFormContext
        {
            get => _servingValueSettingsFormContext;
            private set
            {
                if (Equals(_servingValueSettingsFormContext, value))
                    return;

                _servingValueSettingsFormContext = value;
                OnPropertyChanged(nameof(ServingValueSettingsFormContext));
            }
        }

        private INorrorelFormContext _servingFontFormContext;
        /// <summary>
        /// Gets the generated font form context.
        /// </summary>
        public INorrorelFormContext ServingFontFormContext
        {
            get => _servingFontFormContext;
            private set
            {
                if (Equals(_servingFontFormContext, value))
                    return;

                _servingFontFormContext = value;
                OnPropertyChanged(nameof(ServingFontFormContext));
            }
        }

        /// <summary>
        /// This is the column order grid context for the serving page, typed to the same
        /// LayoutComponentColumnOrder rows used on the packaging page.
        /// </summary>
        private NorrorelGridContext<LayoutComponentColumnOrder> _servingColumnOrderGridContext;
        /// <summary>
        /// Gets the generated column order grid context.
        /// </summary>
        public NorrorelGridContext<LayoutComponentColumnOrder> ServingColumnOrderGridContext
        {
            get => _servingColumnOrderGridContext;
            private set
            {
                if (Equals(_servingColumnOrderGridContext, value))
                    return;

                _servingColumnOrderGridContext = value;
                OnPropertyChanged(nameof(ServingColumnOrderGridContext));
            }
        }

        private INorrorelFormContext _servingPreviewSettingsFormContext;
        /// <summary>
        /// Gets the generated embedded preview settings form context.
        /// </summary>
        public INorrorelFormContext ServingPreviewSettingsFormContext
        {
            get => _servingPreviewSettingsFormContext;
            private set
            {
                if (Equals(_servingPreviewSettingsFormContext, value))
                    return;

                _servingPreviewSettingsFormContext = value;
                OnPropertyChanged(nameof(ServingPreviewSettingsFormContext));
            }
        }

        /// <summary>
        /// The setter compares list references through Equals. Assigning the same list after
        /// changing its contents raises no notification.
        /// </summary>
        private IList<ListServing> _allServings;
        /// <summary>
        /// Gets the available servings.
        /// </summary>
        public IList<ListServing> AllServings
        {
            get => _allServings;
            private set
            {
                // With IList there is usually no overridden Equals, so this check is in practice a
                // reference comparison. Adding or removing items in the same list is not reported
                // here.
                if (Equals(_allServings, value))
                    return;

                _allServings = value;
                OnPropertyChanged(nameof(AllServings));
            }
        }

        /// <summary>
        /// Gets a value indicating whether the analysis volume unit is visible.
        /// </summary>
        public bool ServingAnalysisVolumeUnitIsVisible => LayoutSettingsServing?.CalculateOnVolumeBase == true;

        /// <summary>
        /// Gets a value indicating whether the guaranteed analysis is printed in one column.
        /// </summary>
        public bool ShowServingGuaranteedAnalysisOneColumn => LayoutSettingsServing?.PrintGuaranteedAnalysis == LayoutComponentPrintGuaranteedAnalysis.InOneColumn.Name;

        /// <summary>
        /// Gets a value indicating whether the guaranteed analysis is printed in two columns.
        /// </summary>
        public bool ShowServingGuaranteedAnalysisTwoColumns => LayoutSettingsServing?.PrintGuaranteedAnalysis == LayoutComponentPrintGuaranteedAnalysis.InTwoColumns.Name;

        #endregion
    }
}
