namespace DevExpress.AIIntegration.Wpf.Chat {
    /// <summary>
    /// Provides style key constants that can be used as keys for styles that apply a Chat color CSS variable to the appropriate DevExpress control default background, foreground or border color.
    /// </summary>
    public static class ChatColorKey { 
        /// <summary>
        /// Corresponds to the default and subdued background color.
        /// </summary>
        public const string SurfaceNeutralDefaultRest = "--dxds-color-surface-neutral-default-rest";
        /// <summary>
        /// Corresponds to background color for the hovered state.
        /// </summary>
        public const string SurfaceNeutralDefaultHovered = "--dxds-color-surface-neutral-default-hovered";
        /// <summary>
        /// Corresponds to background color for the active state.
        /// </summary>
        public const string SurfaceNeutralDefaultActive = "--dxds-color-surface-neutral-default-active";
        /// <summary>
        /// Corresponds to background color for the disabled state.
        /// </summary>
        public const string SurfaceNeutralDefaultDisabled = "--dxds-color-surface-neutral-default-disabled";
        /// <summary>
        /// Corresponds to transparent background, e.g. submit button.
        /// </summary>
        public const string SurfaceTransparentRest = "--dxds-color-surface-transparent-rest";
        /// <summary>
        /// Corresponds to neutral subdued background rest color.
        /// </summary>
        public const string SurfaceNeutralSubduedRest = "--dxds-color-surface-neutral-subdued-rest";
        /// <summary>
        /// Corresponds to danger checkbox if it is checked.
        /// </summary>
        public const string SurfaceNeutralDeepRest = "--dxds-color-surface-neutral-deep-rest";
        /// <summary>
        /// Corresponds to danger checkbox if it is checked.
        /// </summary>
        public const string SurfaceNeutralDeepHovered = "--dxds-color-surface-neutral-deep-hovered";
        /// <summary>
        /// Corresponds to pressed emoji background.
        /// </summary>
        public const string SurfacePrimaryDefaultRest = "--dxds-color-surface-primary-default-rest";
        /// <summary>
        /// Corresponds to emoji button background hovered state.
        /// </summary>
        public const string SurfacePrimaryDefaultHovered = "--dxds-color-surface-primary-default-hovered";
        /// <summary>
        /// Corresponds to emoji button background active state.
        /// </summary>
        public const string SurfacePrimaryDefaultActive = "--dxds-color-surface-primary-default-active";
        /// <summary>
        /// Corresponds to user bubble background.
        /// </summary>
        public const string SurfacePrimaryDeepRest = "--dxds-color-surface-primary-deep-rest";
        /// <summary>
        /// Corresponds to warning checkbox if it is checked.
        /// </summary>
        public const string SurfaceWarningDefaultRest = "--dxds-color-surface-warning-default-rest";
        /// <summary>
        /// Corresponds to warning checkbox if it is checked.
        /// </summary>
        public const string SurfaceWarningDeepRest = "--dxds-color-surface-warning-deep-rest";
        /// <summary>
        /// Corresponds to danger checkbox if it is checked.
        /// </summary>
        public const string SurfaceDangerDeepRest = "--dxds-color-surface-danger-deep-rest";

        /// <summary>
        /// Corresponds to the default content color such as editors foreground color.
        /// </summary>
        public const string ContentNeutralDefaultRest = "--dxds-color-content-neutral-default-rest";
        /// <summary>
        /// Corresponds to content color for the hovered state.
        /// </summary>
        public const string ContentNeutralDefaultHovered = "--dxds-color-content-neutral-default-hovered";
        /// <summary>
        /// Corresponds to content color for the disabled state.
        /// </summary>
        public const string ContentNeutralDefaultDisabled = "--dxds-color-content-neutral-default-disabled";
        /// <summary>
        /// Corresponds to checked text.
        /// </summary>
        public const string ContentNeutralDefaultStaticDarkRest = "--dxds-color-content-neutral-default-static-dark-rest";
        /// <summary>
        /// Corresponds to embdedded anchor active state.
        /// </summary>
        public const string ContentNeutralDefaultStaticDarkActive = "--dxds-color-content-neutral-default-static-dark-active";
        /// <summary>
        /// Corresponds to neutral subdued content color rest.
        /// </summary>
        public const string ContentNeutralSubduedRest = "--dxds-color-content-neutral-subdued-rest";
        /// <summary>
        /// Corresponds to neutral subdued content color for the hovered state.
        /// </summary>
        public const string ContentNeutralSubduedHovered = "--dxds-color-content-neutral-subdued-hovered";
        /// <summary>
        /// Corresponds to neutral subdued content color for the disabled state.
        /// </summary>
        public const string ContentNeutralSubduedDisabled = "--dxds-color-content-neutral-subdued-disabled";
        /// <summary>
        /// Corresponds to user bubble foreground color.
        /// </summary>
        public const string ContentNeutralDeepRest = "--dxds-color-content-neutral-deep-rest";
        /// <summary>
        /// Corresponds to the emoji button surface on rest.
        /// </summary>
        public const string ContentPrimaryDefaultRest = "--dxds-color-content-primary-default-rest";
        /// <summary>
        /// Corresponds to the emoji button surface on hover.
        /// </summary>
        public const string ContentPrimaryDefaultHovered = "--dxds-color-content-primary-default-hovered";
        /// <summary>
        /// Corresponds to active emoji button.
        /// </summary>
        public const string ContentPrimaryDefaultActive = "--dxds-color-content-primary-default-active";
        /// <summary>
        /// Corresponds to error message foreground.
        /// </summary>
        public const string ContentDangerDefaultRest = "--dxds-color-content-danger-default-rest";
        /// <summary>
        /// Corresponds to warning checkbox if it is checked.
        /// </summary>
        public const string ContentWarningDefaultRest = "--dxds-color-content-warning-default-rest";

        /// <summary>
        /// Corresponds to transparent border color of bordered surfaces, e.g. submit button.
        /// </summary>
        public const string BorderTransparentRest = "--dxds-color-border-transparent-rest";
        /// <summary>
        /// Corresponds to drop down focused border.
        /// </summary>
        public const string BorderNeutralDefaultRest = "--dxds-color-border-neutral-default-rest";
        /// <summary>
        /// Corresponds to neutral default hovered border color.
        /// </summary>
        public const string BorderNeutralDefaultHovered = "--dxds-color-border-neutral-default-hovered";
        /// <summary>
        /// Corresponds to neutral default active border color.
        /// </summary>
        public const string BorderNeutralDefaultActive = "--dxds-color-border-neutral-default-active";
        /// <summary>
        /// Corresponds to neutral default disabled border color.
        /// </summary>
        public const string BorderNeutralDefaultDisabled = "--dxds-color-border-neutral-default-disabled";
        /// <summary>
        /// Corresponds to success checkbox color.
        /// </summary>
        public const string BorderSuccessCompoundRest = "--dxds-color-border-success-compound-rest";
        /// <summary>
        /// Corresponds to editor focus border.
        /// </summary>
        public const string BorderFocusDefault = "--dxds-color-border-focus-default";

        public const string Neutral50 = "--dxds-neutral-50";
    }
}
