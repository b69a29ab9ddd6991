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
        private bool ajkg;
        public bool IsServingLayoutComponent
        {
            get => ajkg;
            set
            {
                if (ajkg == value)
                    return;

                ajkg = value;

                // Each tab and grid visibility flag depends on this value, so all of them are
                // raised when it changes.
                OnPropertyChanged(nameof(IsServingParametersTabVisible));
                OnPropertyChanged(nameof(IsServingColumnOrderGridVisible));
                OnPropertyChanged(nameof(IsServingValueSettingsTabVisible));
                OnPropertyChanged(nameof(IsServingFontTabVisible));
                OnPropertyChanged(nameof(IsServingLayoutComponent));
            }
        }
        #endregion

        #region Data Bound Properties

        private LayoutSettingsServing ajkh;
        public LayoutSettingsServing LayoutSettingsServing
        {
            get => ajkh;
            set
            {
                // Equals skips the notifications when the same settings are assigned again.
                if (Equals(ajkh, value))
                    return;

                ajkh = value;

                // These derived flags read from LayoutSettingsServing, so they are raised with it;
                // a new derived flag must be added here too.
                OnPropertyChanged(nameof(ServingAnalysisVolumeUnitIsVisible));
                OnPropertyChanged(nameof(ShowServingGuaranteedAnalysisOneColumn));
                OnPropertyChanged(nameof(ShowServingGuaranteedAnalysisTwoColumns));
                OnPropertyChanged(nameof(LayoutSettingsServing));
            }
        }

        private PreviewSettingsServing ajki;
        public PreviewSettingsServing PreviewSettingsServing
        {
            get => ajki;
            set
            {
                if (Equals(ajki, value))
                    return;

                ajki = value;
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

        private INorrorelFormContext ajkj;
        /// <summary>
        /// Gets the generated parameters form context.
        /// </summary>
        public INorrorelFormContext ServingParametersFormContext
        {
            get => ajkj;
            private set
            {
                if (Equals(ajkj, value))
                    return;

                ajkj = value;
                OnPropertyChanged(nameof(ServingParametersFormContext));
            }
        }

        private INorrorelFormContext ajkk;
        /// <summary>
        /// Gets the generated value settings form context.
        /// </summary>
        public INorrorelFormContext ServingValueSettingsFormContext
        {
            get => ajkk;
            private set
            {
                if (Equals(ajkk, value))
                    return;

                ajkk = value;
                OnPropertyChanged(nameof(ServingValueSettingsFormContext));
            }
        }

        private INorrorelFormContext ajkl;
        /// <summary>
        /// Gets the generated font form context.
        /// </summary>
        public INorrorelFormContext ServingFontFormContext
        {
            get => ajkl;
            private set
            {
                if (Equals(ajkl, value))
                    return;

                ajkl = value;
                OnPropertyChanged(nameof(ServingFontFormContext));
            }
        }

        private NorrorelGridContext<LayoutComponentColumnOrder> ajkm;
        /// <summary>
        /// Gets the generated column order grid context.
        /// </summary>
        public NorrorelGridContext<LayoutComponentColumnOrder> ServingColumnOrderGridContext
        {
            get => ajkm;
            private set
            {
                if (Equals(ajkm, value))
                    return;

                ajkm = value;
                OnPropertyChanged(nameof(ServingColumnOrderGridContext));
            }
        }

        private INorrorelFormContext ajkn;
        /// <summary>
        /// Gets the generated embedded preview settings form context.
        /// </summary>
        public INorrorelFormContext ServingPreviewSettingsFormContext
        {
            get => ajkn;
            private set
            {
                if (Equals(ajkn, value))
                    return;

                ajkn = value;
                OnPropertyChanged(nameof(ServingPreviewSettingsFormContext));
            }
        }

        private IList<ListServing> ajko;
        /// <summary>
        /// Gets the available servings.
        /// </summary>
        public IList<ListServing> AllServings
        {
            get => ajko;
            private set
            {
                if (Equals(ajko, value))
                    return;

                ajko = value;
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
