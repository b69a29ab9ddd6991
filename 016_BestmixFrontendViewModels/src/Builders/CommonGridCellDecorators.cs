/*
 * Builds per-cell grid decorations (icons and background colours) for constraint-style columns. As
 * a side effect it recolours whole rows and sets or clears row-level entity errors. The two public
 * restriction decorators each take one cell's field name plus the row's bound values. They compare
 * values against minimum/maximum, limit, root and batch/quantity bounds within a relative
 * tolerance and collect icons into a fresh decoration. Row colouring goes to private helpers that
 * paint a dark/light red pair when a bound is broken and, before clearing that pair, ask a "needs
 * to stay applied" check whether the row should keep it. User settings are read on each call for
 * icon toggles and colours, and ValueEqual with MinOrMaxConstraintsValueEqualColor serve every
 * equality highlight.
 */
using Norrorel.Framework;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.UserSettings;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.Dtos.Formulas;
using Bestmix.Domain.Dtos.PushPull;
using Bestmix.Domain.Enums;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Dtos.Formulas;
using System.Collections.Generic;
using System.Linq;

namespace Bestmix.Frontend.ViewModels.Builders
{
    /// <summary>
    /// Holds no state of its own: every member works from its arguments, the row objects passed in
    /// and the user settings service, so results can change between calls when settings change.
    /// </summary>
    public static class CommonGridCellDecorators
    {
        /// <summary>
        /// Resolved through the application services on every access rather than stored, so each
        /// decorator call reads the settings service that is current at that moment.
        /// </summary>
        public static IUserSettingsService UserSettingsService => ViewModelBase.ApplicationServices.UserSettingsService;

        /// <summary>
        /// Decorates one cell of a restriction row. The argument carries all bounds of the row plus
        /// FieldName, which selects which checks produce icons for this cell. The conflict flag,
        /// row colouring and row error are computed from the bounds whatever the field, and the row
        /// colour is overwritten each time, so the row state reflects the cell decorated last. The
        /// argument's Value and ValueForSwing are changed in place.
        /// </summary>
        public static NorrorelGridCellDecoration RestrictionsDecorator(RestrictionsDecoratorArg restrictionsDecoratorArg)
        {
            // Null becomes 0 and is written back into the argument, so the later Value.HasValue
            // tests always pass here. For example, a null value with Minimum 5 on a VisualValue
            // cell is treated as 0 and gets the below-minimum icon.
            restrictionsDecoratorArg.Value = restrictionsDecoratorArg.Value.GetValueOrDefault();
            // Same defaulting for the swing comparison value, which the swing background checks
            // and the row colouring then read as 0 when it was absent.
            restrictionsDecoratorArg.ValueForSwing = restrictionsDecoratorArg.ValueForSwing.GetValueOrDefault();
            // Root optimization switches the value checks and equality highlights to
            // RootMinimum/RootMaximum and drops the limit checks entirely.
            bool isRootOptimization = restrictionsDecoratorArg.OptimizationType.IsRoot();
            // Each toggle falls back to its default when the setting is missing: overwritten and
            // framework-value icons default to shown, local-value icons to hidden.
            bool showFrameworkOverwrittenIcons = (UserSettingsService.Data.GetValueForKey(UserSettingKey.UserSettingsRecipe_ShowFrameworkOverwrittenIcons.Name)?.ToBool()).GetValueOrDefault(true);
            bool showFrameworkValueIcons = (UserSettingsService.Data.GetValueForKey(UserSettingKey.UserSettingsRecipe_ShowFrameworkValueIcons.Name)?.ToBool()).GetValueOrDefault(true);
            bool showLocalValueIcons = (UserSettingsService.Data.GetValueForKey(UserSettingKey.UserSettingsRecipe_ShowLocalValueIcons.Name)?.ToBool()).GetValueOrDefault(false);
            NorrorelGridCellDecoration result = new NorrorelGridCellDecoration();
            // Adds at most one push/pull origin icon, and only for top-level rows, since every
            // branch repeats that test. Priority: an overwritten framework value wins; otherwise a
            // command id marks a framework value; otherwise push/pull data without a command id
            // marks a local value. Each branch is also gated by its own setting. The later
            // branches require the value not to be overwritten, so hiding overwritten icons leaves
            // an overwritten value with no icon at all.
            void AddPushPullMarkerIfNeeded(bool isFrameworkValueOverwritten, int? commandId)
            {
                if (showFrameworkOverwrittenIcons && isFrameworkValueOverwritten && restrictionsDecoratorArg.IsTopLevelRow)
                {
                    result.Icons.Add(new NorrorelGridIcon(BestmixImage.LocalOverwrittenValue, BestmixToken.Tooltip_FrameworkOverwritten));
                }
                else if (showFrameworkValueIcons && commandId.HasValue && !isFrameworkValueOverwritten && restrictionsDecoratorArg.IsTopLevelRow)
                {
                    result.Icons.Add(new NorrorelGridIcon(BestmixImage.FrameworkValue, BestmixToken.Tooltip_FrameworkValue));
                }
                else if (showLocalValueIcons && restrictionsDecoratorArg.HasPushPullData && !commandId.HasValue && !isFrameworkValueOverwritten && restrictionsDecoratorArg.IsTopLevelRow)
                {
                    result.Icons.Add(new NorrorelGridIcon(NorrorelImage.Circle_Orange_md, BestmixToken.Tooltip_LocalValue));
                }
            }

            // Set by any of the five pair checks below even when this cell is not one of the
            // pair's fields, so every cell of a conflicting row reports the conflict to the row
            // error.
            bool hasConflictingConstraints = false;
            // Minimum above Maximum beyond a relative tolerance of 1e-06 is a conflict. The icon
            // goes only on whichever of the two fields this cell shows, with the message worded
            // from that field's side.
            if (restrictionsDecoratorArg.Minimum.HasValue && restrictionsDecoratorArg.Maximum.HasValue && restrictionsDecoratorArg.Minimum.Value.GreaterThanWithinRelativeTolerance(restrictionsDecoratorArg.Maximum.Value, 1e-06))
            {
                hasConflictingConstraints = true;
                if (restrictionsDecoratorArg.FieldName == "VisualMinimum")
                {
                    result.Icons.Add(new NorrorelGridIcon(NorrorelImage.Cancel, BestmixToken.ErrMsg_MinimumGreaterThanMaximum));
                }

                if (restrictionsDecoratorArg.FieldName == "VisualMaximum")
                {
                    result.Icons.Add(new NorrorelGridIcon(NorrorelImage.Cancel, BestmixToken.ErrMsg_MaximumLessThanMinimum));
                }
            }

            // Same pattern for the lower/upper limit pair, with its own two messages.
            if (restrictionsDecoratorArg.LowerLimit.HasValue && restrictionsDecoratorArg.UpperLimit.HasValue && restrictionsDecoratorArg.LowerLimit.Value.GreaterThanWithinRelativeTolerance(restrictionsDecoratorArg.UpperLimit.Value, 1e-06))
            {
                hasConflictingConstraints = true;
                if (restrictionsDecoratorArg.FieldName == "VisualLowerLimit")
                {
                    result.Icons.Add(new NorrorelGridIcon(NorrorelImage.Cancel, BestmixToken.ErrMsg_LowerLimitGreaterThanUpperLimit));
                }

                if (restrictionsDecoratorArg.FieldName == "VisualUpperLimit")
                {
                    result.Icons.Add(new NorrorelGridIcon(NorrorelImage.Cancel, BestmixToken.ErrMsg_UpperLimitLessThanLowerLimit));
                }
            }

            // Cross checks between the two kinds of bound: Minimum above UpperLimit here,
            // LowerLimit above Maximum in the next block, each with field-specific messages.
            if (restrictionsDecoratorArg.Minimum.HasValue && restrictionsDecoratorArg.UpperLimit.HasValue && restrictionsDecoratorArg.Minimum.Value.GreaterThanWithinRelativeTolerance(restrictionsDecoratorArg.UpperLimit.Value, 1e-06))
            {
                hasConflictingConstraints = true;
                if (restrictionsDecoratorArg.FieldName == "VisualMinimum")
                {
                    result.Icons.Add(new NorrorelGridIcon(NorrorelImage.Cancel, BestmixToken.ErrMsg_MinimumGreaterThanUpperLimit));
                }

                if (restrictionsDecoratorArg.FieldName == "VisualUpperLimit")
                {
                    result.Icons.Add(new NorrorelGridIcon(NorrorelImage.Cancel, BestmixToken.ErrMsg_UpperLimitLessThanMinimum));
                }
            }

            if (restrictionsDecoratorArg.LowerLimit.HasValue && restrictionsDecoratorArg.Maximum.HasValue && restrictionsDecoratorArg.LowerLimit.Value.GreaterThanWithinRelativeTolerance(restrictionsDecoratorArg.Maximum.Value, 1e-06))
            {
                hasConflictingConstraints = true;
                if (restrictionsDecoratorArg.FieldName == "VisualLowerLimit")
                {
                    result.Icons.Add(new NorrorelGridIcon(NorrorelImage.Cancel, BestmixToken.ErrMsg_LowerLimitGreaterThanMaximum));
                }

                if (restrictionsDecoratorArg.FieldName == "VisualMaximum")
                {
                    result.Icons.Add(new NorrorelGridIcon(NorrorelImage.Cancel, BestmixToken.ErrMsg_MaximumLessThanLowerLimit));
                }
            }

            // The root pair is checked for conflicts in every mode, not only under root
            // optimization.
            if (restrictionsDecoratorArg.RootMinimum.HasValue && restrictionsDecoratorArg.RootMaximum.HasValue && restrictionsDecoratorArg.RootMinimum.Value.GreaterThanWithinRelativeTolerance(restrictionsDecoratorArg.RootMaximum.Value, 1e-06))
            {
                hasConflictingConstraints = true;
                if (restrictionsDecoratorArg.FieldName == "VisualRootMinimum")
                {
                    result.Icons.Add(new NorrorelGridIcon(NorrorelImage.Cancel, BestmixToken.ErrMsg_RootMinimumGreaterThanRootMaximum));
                }

                if (restrictionsDecoratorArg.FieldName == "VisualRootMaximum")
                {
                    result.Icons.Add(new NorrorelGridIcon(NorrorelImage.Cancel, BestmixToken.ErrMsg_RootMaximumLessThanRootMinimum));
                }
            }

            // Below-minimum icon for value-showing columns, with RootMinimum replacing Minimum
            // under root optimization. AllocatedQuantity and IngredientsUsed take part here and in
            // the above-maximum block, but not in the limit checks. These value checks use the
            // default relative tolerance of the comparison extension rather than an explicit one.
            if (restrictionsDecoratorArg.FieldName is "VisualAmountOnType" or "DisplayValueOnType" or "CalculatedDisplayValueOnType" or "VisualValue" or "AllocatedQuantity" or "IngredientsUsed")
            {
                if (isRootOptimization)
                {
                    if (restrictionsDecoratorArg.Value.HasValue && restrictionsDecoratorArg.RootMinimum.HasValue && restrictionsDecoratorArg.Value.Value.LessThanWithinRelativeTolerance(restrictionsDecoratorArg.RootMinimum.Value))
                    {
                        result.Icons.Add(new NorrorelGridIcon(BestmixImage.ValueDown, BestmixToken.ErrMsg_ValueLessThanRootMinimum));
                    }
                }
                else
                {
                    if (restrictionsDecoratorArg.Value.HasValue && restrictionsDecoratorArg.Minimum.HasValue && restrictionsDecoratorArg.Value.Value.LessThanWithinRelativeTolerance(restrictionsDecoratorArg.Minimum.Value))
                    {
                        result.Icons.Add(new NorrorelGridIcon(BestmixImage.ValueDown, BestmixToken.ErrMsg_ValueLessThanMinimum));
                    }
                }
            }

            // Limit checks apply only outside root optimization and only to the four display value
            // fields listed.
            if (!isRootOptimization && restrictionsDecoratorArg.FieldName is "VisualAmountOnType" or "DisplayValueOnType" or "CalculatedDisplayValueOnType" or "VisualValue")
            {
                if (restrictionsDecoratorArg.Value.HasValue && restrictionsDecoratorArg.LowerLimit.HasValue && restrictionsDecoratorArg.Value.Value.LessThanWithinRelativeTolerance(restrictionsDecoratorArg.LowerLimit.Value))
                {
                    result.Icons.Add(new NorrorelGridIcon(BestmixImage.ValueDown, BestmixToken.ErrMsg_ValueLessThanLowerLimit));
                }
            }

            // Swing columns get the min or max equality colour when their bound matches
            // ValueForSwing within tolerance. A missing swing bound never matches, because
            // ValueEqual needs a constraint.
            if (restrictionsDecoratorArg.FieldName == "VisualSwingMinimum" && ValueEqual(restrictionsDecoratorArg.SwingMinimum, restrictionsDecoratorArg.ValueForSwing))
            {
                result.BackgroundColor = MinOrMaxConstraintsValueEqualColor(UserSettingKey.GridColor_MinConstraintsValueEqual.Name);
            }

            if (restrictionsDecoratorArg.FieldName == "VisualSwingMaximum" && ValueEqual(restrictionsDecoratorArg.SwingMaximum, restrictionsDecoratorArg.ValueForSwing))
            {
                result.BackgroundColor = MinOrMaxConstraintsValueEqualColor(UserSettingKey.GridColor_MaxConstraintsValueEqual.Name);
            }

            // Above-maximum counterpart of the below-minimum block, with the same field set and
            // the same root switch.
            if (restrictionsDecoratorArg.FieldName is "VisualAmountOnType" or "DisplayValueOnType" or "CalculatedDisplayValueOnType" or "VisualValue" or "AllocatedQuantity" or "IngredientsUsed")
            {
                if (isRootOptimization)
                {
                    if (restrictionsDecoratorArg.Value.HasValue && restrictionsDecoratorArg.RootMaximum.HasValue && restrictionsDecoratorArg.Value.Value.GreaterThanWithinRelativeTolerance(restrictionsDecoratorArg.RootMaximum.Value))
                    {
                        result.Icons.Add(new NorrorelGridIcon(BestmixImage.ValueUpRed, BestmixToken.ErrMsg_ValueGreaterThanRootMaximum));
                    }
                }
                else
                {
                    if (restrictionsDecoratorArg.Value.HasValue && restrictionsDecoratorArg.Maximum.HasValue && restrictionsDecoratorArg.Value.Value.GreaterThanWithinRelativeTolerance(restrictionsDecoratorArg.Maximum.Value))
                    {
                        result.Icons.Add(new NorrorelGridIcon(BestmixImage.ValueUpRed, BestmixToken.ErrMsg_ValueGreaterThanMaximum));
                    }
                }
            }

            if (!isRootOptimization && restrictionsDecoratorArg.FieldName is "VisualAmountOnType" or "DisplayValueOnType" or "CalculatedDisplayValueOnType" or "VisualValue")
            {
                if (restrictionsDecoratorArg.Value.HasValue && restrictionsDecoratorArg.UpperLimit.HasValue && restrictionsDecoratorArg.Value.Value.GreaterThanWithinRelativeTolerance(restrictionsDecoratorArg.UpperLimit.Value))
                {
                    result.Icons.Add(new NorrorelGridIcon(BestmixImage.ValueUpRed, BestmixToken.ErrMsg_ValueGreaterThanUpperLimit));
                }
            }

            // Equation icon. Each bound field shows it when its FromEquation flag is true, and for
            // Minimum, Maximum, LowerLimit, UpperLimit and Target only when that bound also has a
            // value; the guaranteed bounds need no value. A supply computed by equation marks
            // every supply and display value column listed, whatever their values. Flags are
            // compared with true, so an unset flag does not match.
            if (restrictionsDecoratorArg.MinimumFromEquation == true && restrictionsDecoratorArg.FieldName == "VisualMinimum" && restrictionsDecoratorArg.Minimum.HasValue || restrictionsDecoratorArg.MaximumFromEquation == true && restrictionsDecoratorArg.FieldName == "VisualMaximum" && restrictionsDecoratorArg.Maximum.HasValue || restrictionsDecoratorArg.MinimumGuaranteedFromEquation == true && restrictionsDecoratorArg.FieldName == "VisualMinimumGuaranteed" || restrictionsDecoratorArg.MaximumGuaranteedFromEquation == true && restrictionsDecoratorArg.FieldName == "VisualMaximumGuaranteed" || restrictionsDecoratorArg.LowerLimitFromEquation == true && restrictionsDecoratorArg.FieldName == "VisualLowerLimit" && restrictionsDecoratorArg.LowerLimit.HasValue || restrictionsDecoratorArg.UpperLimitFromEquation == true && restrictionsDecoratorArg.FieldName == "VisualUpperLimit" && restrictionsDecoratorArg.UpperLimit.HasValue || restrictionsDecoratorArg.TargetFromEquation == true && restrictionsDecoratorArg.FieldName == "VisualTarget" && restrictionsDecoratorArg.Target.HasValue || restrictionsDecoratorArg.SupplyFromEquation == true && restrictionsDecoratorArg.FieldName == "DisplaySupplyValueAbsolute" || restrictionsDecoratorArg.SupplyFromEquation == true && restrictionsDecoratorArg.FieldName == "DisplaySupplyValueOnProduct" || restrictionsDecoratorArg.SupplyFromEquation == true && restrictionsDecoratorArg.FieldName == "DisplaySupplyValueOnDryMatter" || restrictionsDecoratorArg.SupplyFromEquation == true && restrictionsDecoratorArg.FieldName == "DisplaySupplyValueOnReferenceNutrient" || restrictionsDecoratorArg.SupplyFromEquation == true && restrictionsDecoratorArg.FieldName == "DisplaySupplyValueInConcentrate" || restrictionsDecoratorArg.SupplyFromEquation == true && restrictionsDecoratorArg.FieldName == "CalculatedDisplayValueOnType" || restrictionsDecoratorArg.SupplyFromEquation == true && restrictionsDecoratorArg.FieldName == "VisualAmountOnType" || restrictionsDecoratorArg.SupplyFromEquation == true && restrictionsDecoratorArg.FieldName == "ProductDisplayValue")
            {
                result.Icons.Add(new NorrorelGridIcon(BestmixImage.Equation, BestmixToken.ErrMsg_CalculatedByEquation));
            }

            // A limit cell gets a push/pull marker when its limit has a value or when the limits
            // are flagged as an overwritten framework value, so a null limit still gets a marker
            // if that flag is set. Both limit fields share one overwritten flag and one command
            // id.
            bool showLowerLimitMarker = restrictionsDecoratorArg.LowerLimit.HasValue || restrictionsDecoratorArg.IsLimitsFrameworkValueOverwritten;
            bool showUpperLimitMarker = restrictionsDecoratorArg.UpperLimit.HasValue || restrictionsDecoratorArg.IsLimitsFrameworkValueOverwritten;
            // Only the field name and its matching show flag decide entry; the marker call is the
            // same for both limit fields.
            if (restrictionsDecoratorArg.FieldName == "VisualLowerLimit" && showLowerLimitMarker || restrictionsDecoratorArg.FieldName == "VisualUpperLimit" && showUpperLimitMarker || restrictionsDecoratorArg.FieldName == "VisualLowerLimit" && showLowerLimitMarker || restrictionsDecoratorArg.FieldName == "VisualUpperLimit" && showUpperLimitMarker || restrictionsDecoratorArg.FieldName == "VisualLowerLimit" && showLowerLimitMarker || restrictionsDecoratorArg.FieldName == "VisualUpperLimit" && showUpperLimitMarker)
            {
                AddPushPullMarkerIfNeeded(restrictionsDecoratorArg.IsLimitsFrameworkValueOverwritten, restrictionsDecoratorArg.LimitsCommandId);
            }

            // Minimum/maximum markers follow the same rule with their own overwritten flag and
            // command id.
            bool showMinimumMarker = restrictionsDecoratorArg.Minimum.HasValue || restrictionsDecoratorArg.IsMinMaxFrameworkValueOverwritten;
            bool showMaximumMarker = restrictionsDecoratorArg.Maximum.HasValue || restrictionsDecoratorArg.IsMinMaxFrameworkValueOverwritten;
            if (restrictionsDecoratorArg.FieldName == "VisualMinimum" && showMinimumMarker || restrictionsDecoratorArg.FieldName == "VisualMaximum" && showMaximumMarker || restrictionsDecoratorArg.FieldName == "VisualMinimum" && showMinimumMarker || restrictionsDecoratorArg.FieldName == "VisualMaximum" && showMaximumMarker || restrictionsDecoratorArg.FieldName == "VisualMinimum" && showMinimumMarker || restrictionsDecoratorArg.FieldName == "VisualMaximum" && showMaximumMarker)
            {
                AddPushPullMarkerIfNeeded(restrictionsDecoratorArg.IsMinMaxFrameworkValueOverwritten, restrictionsDecoratorArg.MinMaxCommandId);
            }

            // Guaranteed bounds likewise, with a third overwritten flag and command id.
            bool showMinimumGuaranteedMarker = restrictionsDecoratorArg.MinimumGuaranteed.HasValue || restrictionsDecoratorArg.IsMinMaxGuaranteedFrameworkValueOverwritten;
            bool showMaximumGuaranteedMarker = restrictionsDecoratorArg.MaximumGuaranteed.HasValue || restrictionsDecoratorArg.IsMinMaxGuaranteedFrameworkValueOverwritten;
            if (restrictionsDecoratorArg.FieldName == "VisualMinimumGuaranteed" && showMinimumGuaranteedMarker || restrictionsDecoratorArg.FieldName == "VisualMaximumGuaranteed" && showMaximumGuaranteedMarker)
            {
                AddPushPullMarkerIfNeeded(restrictionsDecoratorArg.IsMinMaxGuaranteedFrameworkValueOverwritten, restrictionsDecoratorArg.MinMaxGuaranteedCommandId);
            }

            // Equality background on bound cells: a bound matches when it equals Value or, failing
            // that, CalculatedValue within tolerance. The root branch looks only at root bounds.
            // The other branch colours LowerLimit like Minimum and UpperLimit like Maximum. A
            // later match in this method overwrites an earlier BackgroundColor, but each field
            // name reaches at most one assignment.
            if (isRootOptimization)
            {
                if (restrictionsDecoratorArg.FieldName == "VisualRootMinimum" && ValueEqual(restrictionsDecoratorArg.RootMinimum, restrictionsDecoratorArg.Value, restrictionsDecoratorArg.CalculatedValue))
                {
                    result.BackgroundColor = MinOrMaxConstraintsValueEqualColor(UserSettingKey.GridColor_MinConstraintsValueEqual.Name);
                }

                if (restrictionsDecoratorArg.FieldName == "VisualRootMaximum" && ValueEqual(restrictionsDecoratorArg.RootMaximum, restrictionsDecoratorArg.Value, restrictionsDecoratorArg.CalculatedValue))
                {
                    result.BackgroundColor = MinOrMaxConstraintsValueEqualColor(UserSettingKey.GridColor_MaxConstraintsValueEqual.Name);
                }
            }
            else
            {
                if (restrictionsDecoratorArg.FieldName == "VisualMinimum" && ValueEqual(restrictionsDecoratorArg.Minimum, restrictionsDecoratorArg.Value, restrictionsDecoratorArg.CalculatedValue) || restrictionsDecoratorArg.FieldName == "VisualLowerLimit" && ValueEqual(restrictionsDecoratorArg.LowerLimit, restrictionsDecoratorArg.Value, restrictionsDecoratorArg.CalculatedValue))
                {
                    result.BackgroundColor = MinOrMaxConstraintsValueEqualColor(UserSettingKey.GridColor_MinConstraintsValueEqual.Name);
                }

                if (restrictionsDecoratorArg.FieldName == "VisualMaximum" && ValueEqual(restrictionsDecoratorArg.Maximum, restrictionsDecoratorArg.Value, restrictionsDecoratorArg.CalculatedValue) || restrictionsDecoratorArg.FieldName == "VisualUpperLimit" && ValueEqual(restrictionsDecoratorArg.UpperLimit, restrictionsDecoratorArg.Value, restrictionsDecoratorArg.CalculatedValue))
                {
                    result.BackgroundColor = MinOrMaxConstraintsValueEqualColor(UserSettingKey.GridColor_MaxConstraintsValueEqual.Name);
                }
            }

            // Only rows that expose a custom row colour are recoloured. Side-by-side and internal
            // material constraint rows hold several values each, so they use the multi-value
            // variant, which ignores swing bounds and checks the row's other values before
            // clearing red.
            if (restrictionsDecoratorArg.Row is IHasCustomRowColor hasCustomRowColor)
            {
                if (restrictionsDecoratorArg.Row is SideBySideCompositionRow or SideBySideAnalysisRow or InternalMaterialConstraintRow)
                {
                    ApplyMaterialUnmetConstraintsRowColoringForMultiValueRow(hasCustomRowColor, restrictionsDecoratorArg.Value, restrictionsDecoratorArg.Maximum, restrictionsDecoratorArg.Minimum, restrictionsDecoratorArg.UpperLimit, restrictionsDecoratorArg.LowerLimit, restrictionsDecoratorArg.RootMinimum, restrictionsDecoratorArg.RootMaximum, restrictionsDecoratorArg.FieldName, isRootOptimization);
                }
                else
                {
                    ApplyMaterialUnmetConstraintsRowColoring(hasCustomRowColor, restrictionsDecoratorArg.Value, restrictionsDecoratorArg.Maximum, restrictionsDecoratorArg.Minimum, restrictionsDecoratorArg.UpperLimit, restrictionsDecoratorArg.LowerLimit, restrictionsDecoratorArg.SwingMinimum, restrictionsDecoratorArg.SwingMaximum, restrictionsDecoratorArg.ValueForSwing, restrictionsDecoratorArg.RootMinimum, restrictionsDecoratorArg.RootMaximum, restrictionsDecoratorArg.FieldName, isRootOptimization);
                }
            }

            // The row error is rewritten on every call. A conflict sets it when ErrorOnRow allows;
            // otherwise it is cleared, so a later call after the bounds are fixed removes the
            // error.
            if (restrictionsDecoratorArg.Row is INorrorelErrorInfo norrorelErrorInfo)
            {
                if (restrictionsDecoratorArg.ErrorOnRow && hasConflictingConstraints)
                {
                    norrorelErrorInfo?.SetEntityError(BestmixToken.ErrMsg_ConflictingConstraintsError);
                }
                else
                {
                    // NorrorelTranslateToken.Empty is the token passed to clear the row's entity
                    // error.
                    norrorelErrorInfo?.SetEntityError(NorrorelTranslateToken.Empty);
                }
            }

            // The decoration may hold no icons; its background is set only when an equality
            // highlight matched.
            return result;
        }

        /// <summary>
        /// Production order counterpart of RestrictionsDecorator working on plain arguments:
        /// quantity bounds are checked against allocatedQuantity and batch bounds against
        /// quantityPerBatch. rowValue is passed on only to the keep-colour check. With errorOnRow
        /// false a conflict still shows icons, but the row error is cleared.
        /// </summary>
        public static NorrorelGridCellDecoration ProductionOrderRestrictionsDecorator(string fieldName, double? rowValue, double? allocatedQuantity, double? quantityPerBatch, double? minimumQuantity, double? maximumQuantity, double? minimumBatch, double? maximumBatch, INorrorelErrorInfo row, bool errorOnRow = true)
        {
            // Missing quantities count as 0 and are written back into the parameters, so the row
            // colouring below reads the defaulted values. For example, a null allocated quantity
            // with minimumQuantity 10 gives the AllocatedQuantity cell a below-minimum icon and
            // paints a colourable row red.
            if (!allocatedQuantity.HasValue)
            {
                allocatedQuantity = 0.0;
            }

            if (!quantityPerBatch.HasValue)
            {
                quantityPerBatch = 0.0;
            }

            NorrorelGridCellDecoration result = new NorrorelGridCellDecoration();
            bool hasError = false;
            // A quantity or batch pair conflicts when its minimum exceeds its maximum beyond
            // relative tolerance 1e-06; either conflict sets hasError for the row error.
            if (minimumQuantity.HasValue && maximumQuantity.HasValue && minimumQuantity.Value.GreaterThanWithinRelativeTolerance(maximumQuantity.Value, 1e-06))
            {
                hasError = true;
                if (fieldName == "VisualMinimumQuantity")
                {
                    result.Icons.Add(new NorrorelGridIcon(NorrorelImage.Cancel, BestmixToken.ErrMsg_MinimumQuantityGreaterThanMaximumQuantity));
                }

                if (fieldName == "VisualMaximumQuantity")
                {
                    result.Icons.Add(new NorrorelGridIcon(NorrorelImage.Cancel, BestmixToken.ErrMsg_MaximumQuantityLessThanMinimumQuantity));
                }
            }

            if (minimumBatch.HasValue && maximumBatch.HasValue && minimumBatch.Value.GreaterThanWithinRelativeTolerance(maximumBatch.Value, 1e-06))
            {
                hasError = true;
                if (fieldName == "VisualMinimumBatch")
                {
                    result.Icons.Add(new NorrorelGridIcon(NorrorelImage.Cancel, BestmixToken.ErrMsg_MinimumBatchGreaterThanMaximumBatch));
                }

                if (fieldName == "VisualMaximumBatch")
                {
                    result.Icons.Add(new NorrorelGridIcon(NorrorelImage.Cancel, BestmixToken.ErrMsg_MaximumBatchLessThanMinimumBatch));
                }
            }

            // Value checks use the default relative tolerance and mark only the value column
            // itself, never the bound cells.
            if (fieldName == "AllocatedQuantity" && minimumQuantity.HasValue && allocatedQuantity.Value.LessThanWithinRelativeTolerance(minimumQuantity.Value))
            {
                result.Icons.Add(new NorrorelGridIcon(BestmixImage.ValueDown, BestmixToken.ErrMsg_ValueLessThanMinimumQuantity));
            }

            if (fieldName == "QuantityPerBatch" && minimumBatch.HasValue && quantityPerBatch.Value.LessThanWithinRelativeTolerance(minimumBatch.Value))
            {
                result.Icons.Add(new NorrorelGridIcon(BestmixImage.ValueDown, BestmixToken.ErrMsg_ValueLessThanMinimumBatch));
            }

            if (fieldName == "AllocatedQuantity" && maximumQuantity.HasValue && allocatedQuantity.Value.GreaterThanWithinRelativeTolerance(maximumQuantity.Value))
            {
                result.Icons.Add(new NorrorelGridIcon(BestmixImage.ValueUpRed, BestmixToken.ErrMsg_ValueGreaterThanMaximumQuantity));
            }

            if (fieldName == "QuantityPerBatch" && maximumBatch.HasValue && quantityPerBatch.Value.GreaterThanWithinRelativeTolerance(maximumBatch.Value))
            {
                result.Icons.Add(new NorrorelGridIcon(BestmixImage.ValueUpRed, BestmixToken.ErrMsg_ValueGreaterThanMaximumBatch));
            }

            // Bound cells equal to their value get the min or max equality colour. A null bound
            // never matches, while the values were already defaulted to 0, so a bound of 0 matches
            // an unset quantity.
            if (fieldName == "VisualMinimumQuantity" && ValueEqual(minimumQuantity, allocatedQuantity) || fieldName == "VisualMinimumBatch" && ValueEqual(minimumBatch, quantityPerBatch))
            {
                result.BackgroundColor = MinOrMaxConstraintsValueEqualColor(UserSettingKey.GridColor_MinConstraintsValueEqual.Name);
            }

            if (fieldName == "VisualMaximumQuantity" && ValueEqual(maximumQuantity, allocatedQuantity) || fieldName == "VisualMaximumBatch" && ValueEqual(maximumBatch, quantityPerBatch))
            {
                result.BackgroundColor = MinOrMaxConstraintsValueEqualColor(UserSettingKey.GridColor_MaxConstraintsValueEqual.Name);
            }

            // Row colour is rechecked against all four bounds whatever fieldName is.
            if (row is IHasCustomRowColor hasCustomRowColor)
            {
                ApplyProductionOrderUnmetConstraintsRowColoring(hasCustomRowColor, rowValue, allocatedQuantity, quantityPerBatch, maximumQuantity, minimumQuantity, maximumBatch, minimumBatch);
            }

            // The row is taken directly here, so a null row skips the error update entirely.
            if (row != null)
            {
                if (errorOnRow && hasError)
                {
                    row.SetEntityError(BestmixToken.ErrMsg_ConflictingConstraintsError);
                }
                else
                {
                    row.SetEntityError(NorrorelTranslateToken.Empty);
                }
            }

            return result;
        }

        /// <summary>
        /// Paints the row dark red with a light red alternate when the value breaks any bound or
        /// the swing value breaks a swing bound. Otherwise it clears both colours unless
        /// DoesColorNeedsToStayApplied returns true.
        /// </summary>
        private static void ApplyMaterialUnmetConstraintsRowColoring(IHasCustomRowColor row, double? rowValue, double? maximum, double? minimum, double? upperLimit, double? lowerLimit, double? swingMin, double? swingMax, double? valueForSwing, double? rootMinimum, double? rootMaximum, string fieldName, bool isRootOptimization)
        {
            // Without a value the row colour is left as it is, neither set nor cleared.
            if (!rowValue.HasValue)
            {
                return;
            }

            // Under root optimization only root bounds count: swing and limit bounds are dropped,
            // and the root pair stands in for minimum and maximum.
            if (isRootOptimization)
            {
                swingMin = (swingMax = (upperLimit = (lowerLimit = null)));
                minimum = rootMinimum;
                maximum = rootMaximum;
            }

            // A missing swing value counts as 0. For example, swingMin 2 with no swing value makes
            // 0 fall below 2 and turns the row red.
            double swingValue = valueForSwing ?? 0.0;
            // Row bounds compare the row value, while swing bounds compare the swing value, both
            // with the default relative tolerance.
            if ((maximum.HasValue && rowValue.Value.GreaterThanWithinRelativeTolerance(maximum.Value)) || (minimum.HasValue && rowValue.Value.LessThanWithinRelativeTolerance(minimum.Value)) || (upperLimit.HasValue && rowValue.Value.GreaterThanWithinRelativeTolerance(upperLimit.Value)) || (lowerLimit.HasValue && rowValue.Value.LessThanWithinRelativeTolerance(lowerLimit.Value)) || (swingMax.HasValue && swingValue.GreaterThanWithinRelativeTolerance(swingMax.Value)) || (swingMin.HasValue && swingValue.LessThanWithinRelativeTolerance(swingMin.Value)))
            {
                row.RowColor = BestmixColor.GridCellColorDarkRed;
                row.AlternateRowColor = BestmixColor.GridCellColorLightRed;
            }
            else if (!DoesColorNeedsToStayApplied(row, swingMin, swingMax, valueForSwing, fieldName, isRootOptimization))
            {
                // Reached only when no bound is broken and the keep-colour check allows clearing.
                row.RowColor = null;
                row.AlternateRowColor = null;
            }
        }

        /// <summary>
        /// Multi-value variant: only the amount field can paint the row red, and only from this
        /// cell's value against the passed bounds. Red is removed only if the row currently carries
        /// the exact red pair. For any other field name it is then cleared directly; for the amount
        /// field it is kept while some value of the row still breaks its bounds.
        /// </summary>
        private static void ApplyMaterialUnmetConstraintsRowColoringForMultiValueRow(IHasCustomRowColor row, double? rowValue, double? maximum, double? minimum, double? upperLimit, double? lowerLimit, double? rootMinimum, double? rootMaximum, string fieldName, bool isRootOptimization)
        {
            // True only for VisualAmountOnType.
            bool isAmountField = fieldName == "VisualAmountOnType" || fieldName == "VisualAmountOnType";
            if (!rowValue.HasValue)
            {
                return;
            }

            if (isRootOptimization)
            {
                // Root mode drops the limits and maps the root bounds onto minimum and maximum, as
                // in the single-value variant.
                upperLimit = (lowerLimit = null);
                minimum = rootMinimum;
                maximum = rootMaximum;
            }

            if (isAmountField && ((maximum.HasValue && rowValue.Value.GreaterThanWithinRelativeTolerance(maximum.Value)) || (minimum.HasValue && rowValue.Value.LessThanWithinRelativeTolerance(minimum.Value)) || (upperLimit.HasValue && rowValue.Value.GreaterThanWithinRelativeTolerance(upperLimit.Value)) || (lowerLimit.HasValue && rowValue.Value.LessThanWithinRelativeTolerance(lowerLimit.Value))))
            {
                row.RowColor = BestmixColor.GridCellColorDarkRed;
                row.AlternateRowColor = BestmixColor.GridCellColorLightRed;
            }
            else if (row.RowColor == BestmixColor.GridCellColorDarkRed && row.AlternateRowColor == BestmixColor.GridCellColorLightRed && (!isAmountField || !IsMultiValueRowAndColorNeedsToStayApplied(row, isRootOptimization)))
            {
                row.RowColor = null;
                row.AlternateRowColor = null;
            }
        }

        /// <summary>
        /// Scans every value of a multi-value row and returns true at the first one that breaks a
        /// bound. It returns false when none does, or when the row is none of the three handled
        /// types. Composition and analysis values are always tested against their normal four
        /// bounds, whatever the mode; only internal material constraints switch to root bounds.
        /// </summary>
        private static bool IsMultiValueRowAndColorNeedsToStayApplied(IHasCustomRowColor row, bool isRootOptimization)
        {
            bool result = false;
            if (row is SideBySideCompositionRow sideBySideCompositionRow)
            {
                foreach (SideBySideCompositionValue compositionValue in sideBySideCompositionRow.Values)
                {
                    // A null amount counts as 0, so a value without an amount breaks any positive
                    // minimum.
                    double amount = compositionValue.VisualAmountOnType ?? 0.0;
                    // The four tests all pass means no bound is broken and the loop moves on;
                    // falling through to the assignment means one is.
                    if ((!compositionValue.VisualMaximum.HasValue || !amount.GreaterThanWithinRelativeTolerance(compositionValue.VisualMaximum.Value)) && (!compositionValue.VisualMinimum.HasValue || !amount.LessThanWithinRelativeTolerance(compositionValue.VisualMinimum.Value)) && (!compositionValue.VisualUpperLimit.HasValue || !amount.GreaterThanWithinRelativeTolerance(compositionValue.VisualUpperLimit.Value)) && (!compositionValue.VisualLowerLimit.HasValue || !amount.LessThanWithinRelativeTolerance(compositionValue.VisualLowerLimit.Value)))
                    {
                        continue;
                    }

                    result = true;
                    break;
                }
            }
            else if (row is SideBySideAnalysisRow sideBySideAnalysisRow)
            {
                foreach (SideBySideAnalysisValue analysisValue in sideBySideAnalysisRow.Values)
                {
                    double amount = analysisValue.VisualAmountOnType ?? 0.0;
                    if ((!analysisValue.VisualMaximum.HasValue || !amount.GreaterThanWithinRelativeTolerance(analysisValue.VisualMaximum.Value)) && (!analysisValue.VisualMinimum.HasValue || !amount.LessThanWithinRelativeTolerance(analysisValue.VisualMinimum.Value)) && (!analysisValue.VisualUpperLimit.HasValue || !amount.GreaterThanWithinRelativeTolerance(analysisValue.VisualUpperLimit.Value)) && (!analysisValue.VisualLowerLimit.HasValue || !amount.LessThanWithinRelativeTolerance(analysisValue.VisualLowerLimit.Value)))
                    {
                        continue;
                    }

                    result = true;
                    break;
                }
            }
            else if (row is InternalMaterialConstraintRow internalMaterialConstraintRow)
            {
                foreach (ExtraConstraintTypedValue visualValue in internalMaterialConstraintRow.VisualValues)
                {
                    // Each visual value is converted to a double, 0 when that yields null, and
                    // matched to its constraint through the row's dictionary by DomainKey.
                    double amount = visualValue.VisualValue.ToNullableDouble() ?? 0.0;
                    InternalMaterialConstraint constraint = internalMaterialConstraintRow.InternalMaterialConstraintsDic.GetValueForKey(visualValue.DomainKey);
                    // In root mode only the root pair is tested, and continue skips the normal
                    // bounds.
                    if (isRootOptimization)
                    {
                        if ((constraint.VisualRootMaximum.HasValue && amount.GreaterThanWithinRelativeTolerance(constraint.VisualRootMaximum.Value)) || (constraint.VisualRootMinimum.HasValue && amount.LessThanWithinRelativeTolerance(constraint.VisualRootMinimum.Value)))
                        {
                            result = true;
                            break;
                        }

                        continue;
                    }

                    if ((constraint.VisualMaximum.HasValue && amount.GreaterThanWithinRelativeTolerance(constraint.VisualMaximum.Value)) || (constraint.VisualMinimum.HasValue && amount.LessThanWithinRelativeTolerance(constraint.VisualMinimum.Value)) || (constraint.VisualUpperLimit.HasValue && amount.GreaterThanWithinRelativeTolerance(constraint.VisualUpperLimit.Value)) || (constraint.VisualLowerLimit.HasValue && amount.LessThanWithinRelativeTolerance(constraint.VisualLowerLimit.Value)))
                    {
                        result = true;
                        break;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Decides whether a row's colour must not be cleared. The result starts true only when
        /// RowColor is not dark red and AlternateRowColor is not light red. Later steps only ever
        /// set it to true, so such a row is never cleared. A red row keeps its colour only if a
        /// batch/quantity bound is still broken or, for the ProductDisplayValue cell of an analysis
        /// row, a nutrient constraint is.
        /// </summary>
        private static bool DoesColorNeedsToStayApplied(IHasCustomRowColor row, double? swingMin, double? swingMax, double? valueForSwing, string fieldName, bool isRootOptimization)
        {
            bool result = row.RowColor != BestmixColor.GridCellColorDarkRed && !(row.AlternateRowColor == BestmixColor.GridCellColorLightRed);
            // Outside root optimization, rows with batch and quantity bounds are judged only by
            // those bounds and return here. A null AllocatedQuantity is written back to the row as
            // 0, changing the row as part of this check.
            if (!isRootOptimization && row is IHasVisualMinMaxBatchQuantity hasVisualMinMaxBatchQuantity)
            {
                double allocatedQuantity = hasVisualMinMaxBatchQuantity.AllocatedQuantity ?? 0.0;
                if (!hasVisualMinMaxBatchQuantity.AllocatedQuantity.HasValue)
                {
                    allocatedQuantity = 0.0;
                    hasVisualMinMaxBatchQuantity.AllocatedQuantity = allocatedQuantity;
                }

                // Example: VisualMinimumBatch 5 with QuantityPerBatch null gives 0 below 5, so a
                // red row stays red.
                double quantityPerBatch = hasVisualMinMaxBatchQuantity.QuantityPerBatch ?? 0.0;
                if ((hasVisualMinMaxBatchQuantity.VisualMaximumQuantity.HasValue && hasVisualMinMaxBatchQuantity.AllocatedQuantity.Value.GreaterThanWithinRelativeTolerance(hasVisualMinMaxBatchQuantity.VisualMaximumQuantity.Value)) || (hasVisualMinMaxBatchQuantity.VisualMinimumQuantity.HasValue && hasVisualMinMaxBatchQuantity.AllocatedQuantity.Value.LessThanWithinRelativeTolerance(hasVisualMinMaxBatchQuantity.VisualMinimumQuantity.Value)) || (hasVisualMinMaxBatchQuantity.VisualMaximumBatch.HasValue && quantityPerBatch.GreaterThanWithinRelativeTolerance(hasVisualMinMaxBatchQuantity.VisualMaximumBatch.Value)) || (hasVisualMinMaxBatchQuantity.VisualMinimumBatch.HasValue && quantityPerBatch.LessThanWithinRelativeTolerance(hasVisualMinMaxBatchQuantity.VisualMinimumBatch.Value)))
                {
                    result = true;
                }

                return result;
            }

            // Analysis rows are rechecked only when the ProductDisplayValue cell is decorated.
            // Nutrient bounds follow the root switch and limits are dropped in root mode. A
            // missing constraint leaves all bounds null, and a missing display value counts as 0.
            if (row is AnalysisRow analysisRow && fieldName == "ProductDisplayValue")
            {
                double? minimum = ((!isRootOptimization) ? analysisRow.NutrientConstraint?.VisualMinimum : analysisRow.NutrientConstraint?.VisualRootMinimum);
                double? maximum = ((!isRootOptimization) ? analysisRow.NutrientConstraint?.VisualMaximum : analysisRow.NutrientConstraint?.VisualRootMaximum);
                double? lowerLimit = ((!isRootOptimization) ? analysisRow.NutrientConstraint?.VisualLowerLimit : null);
                double? upperLimit = ((!isRootOptimization) ? analysisRow.NutrientConstraint?.VisualUpperLimit : null);
                double? displayValue = analysisRow.DisplayValueOnType?.Value;
                double value = displayValue ?? 0.0;
                double swingValue = valueForSwing ?? 0.0;
                if ((maximum.HasValue && value.GreaterThanWithinRelativeTolerance(maximum.Value)) || (minimum.HasValue && value.LessThanWithinRelativeTolerance(minimum.Value)) || (upperLimit.HasValue && value.GreaterThanWithinRelativeTolerance(upperLimit.Value)) || (lowerLimit.HasValue && value.LessThanWithinRelativeTolerance(lowerLimit.Value)) || (swingMax.HasValue && swingValue.GreaterThanWithinRelativeTolerance(swingMax.Value)) || (swingMin.HasValue && swingValue.LessThanWithinRelativeTolerance(swingMin.Value)))
                {
                    result = true;
                }
            }

            return result;
        }

        /// <summary>
        /// Production order version of the keep-colour check. A row not carrying the red pair keeps
        /// its colour. A red row keeps it only if rowValue, defaulting to 0, breaks the row's
        /// VisualMaximum or VisualMinimum, so a red row without batch/quantity bounds is cleared.
        /// </summary>
        private static bool DoesColorForProductionOrderRowNeedsToStayApplied(IHasCustomRowColor row, double? rowValue)
        {
            bool result = row.RowColor != BestmixColor.GridCellColorDarkRed && !(row.AlternateRowColor == BestmixColor.GridCellColorLightRed);
            double value = rowValue ?? 0.0;
            if (row is IHasVisualMinMaxBatchQuantity hasVisualMinMaxBatchQuantity && ((hasVisualMinMaxBatchQuantity.VisualMaximum.HasValue && value.GreaterThanWithinRelativeTolerance(hasVisualMinMaxBatchQuantity.VisualMaximum.Value)) || (hasVisualMinMaxBatchQuantity.VisualMinimum.HasValue && value.LessThanWithinRelativeTolerance(hasVisualMinMaxBatchQuantity.VisualMinimum.Value))))
            {
                result = true;
            }

            return result;
        }

        /// <summary>
        /// Reads allocatedQuantity and quantityPerBatch with .Value whenever the matching bound
        /// exists. ProductionOrderRestrictionsDecorator defaults both to 0 before calling, so those
        /// reads have values on that path.
        /// </summary>
        private static void ApplyProductionOrderUnmetConstraintsRowColoring(IHasCustomRowColor row, double? rowValue, double? allocatedQuantity, double? quantityPerBatch, double? maximumQuantity, double? minimumQuantity, double? maximumBatch, double? minimumBatch)
        {
            if ((maximumQuantity.HasValue && allocatedQuantity.Value.GreaterThanWithinRelativeTolerance(maximumQuantity.Value)) || (minimumQuantity.HasValue && allocatedQuantity.Value.LessThanWithinRelativeTolerance(minimumQuantity.Value)) || (maximumBatch.HasValue && quantityPerBatch.Value.GreaterThanWithinRelativeTolerance(maximumBatch.Value)) || (minimumBatch.HasValue && quantityPerBatch.Value.LessThanWithinRelativeTolerance(minimumBatch.Value)))
            {
                row.RowColor = BestmixColor.GridCellColorDarkRed;
                row.AlternateRowColor = BestmixColor.GridCellColorLightRed;
            }
            else if (!DoesColorForProductionOrderRowNeedsToStayApplied(row, rowValue))
            {
                row.RowColor = null;
                row.AlternateRowColor = null;
            }
        }

        /// <summary>
        /// Highlights, in place, the amount column that matches the selected amount base. Absolute
        /// columns accept both the plain and the Main base, while each percentage column needs its
        /// exact base. When nothing matches, the decoration is left untouched, including any
        /// existing background.
        /// </summary>
        public static void AmountBaseDecorator(NorrorelGridCellDecoration decoration, string fieldName, string amountBaseName)
        {
            if (fieldName == "VisualAmountAbsoluteMain" && (amountBaseName == BestmixAmountBase.Absolute.Name || amountBaseName == BestmixAmountBase.AbsoluteMain.Name) || (fieldName == "VisualAmountAbsoluteDMMain" && (amountBaseName == BestmixAmountBase.AbsoluteOnDryMatter.Name || amountBaseName == BestmixAmountBase.AbsoluteOnDryMatterMain.Name)) || (fieldName == "VisualAmountAbsoluteRefMain" && (amountBaseName == BestmixAmountBase.AbsoluteOnReferenceNutrient.Name || amountBaseName == BestmixAmountBase.AbsoluteOnReferenceNutrientMain.Name)) || (fieldName == "VisualAmountPercentage" && amountBaseName == BestmixAmountBase.Percentage.Name || (fieldName == "VisualAmountPercentageMain" && amountBaseName == BestmixAmountBase.PercentageMain.Name) || (fieldName == "VisualAmountPercentageConcentrate" && amountBaseName == BestmixAmountBase.PercentageConcentrate.Name) || (fieldName == "VisualAmountPercentageDM" && amountBaseName == BestmixAmountBase.PercentageOnDryMatter.Name) || (fieldName == "VisualAmountPercentageDMMain" && amountBaseName == BestmixAmountBase.PercentageOnDryMatterMain.Name) || (fieldName == "VisualAmountPercentageRef" && amountBaseName == BestmixAmountBase.PercentageOnReferenceNutrient.Name) || (fieldName == "VisualAmountPercentageRefMain" && amountBaseName == BestmixAmountBase.PercentageOnReferenceNutrientMain.Name)))
            {
                // A stored colour setting is parsed as hex or name; without one the built-in
                // highlight colour is used.
                string colorValue = UserSettingsService.Data.GetValueForKey(UserSettingKey.GridColor_HighLightedValue.Name);
                NorrorelColor gridColor_HighLightedValue = ((colorValue != null) ? NorrorelColor.FromHexValueOrName(colorValue) : BestmixColor.GridColor_HighLightedValue);
                decoration.BackgroundColor = gridColor_HighLightedValue;
            }
        }

        /// <summary>
        /// Marks a required parameter whose value is empty. Returns null when an argument is
        /// missing, the row is not a ParameterValue, the value is present, or the template does not
        /// mark the parameter as required. Multi-language text counts as empty unless the entry for
        /// the working data set's data language has text, so text in other languages alone still
        /// triggers the error.
        /// </summary>
        public static NorrorelGridCellDecoration InputResultParameterValueRequired(RowCellValue arg, IHasParameterSelectionValues template, WorkingDataSet workingDataSet)
        {
            if (arg == null || template == null || arg.CurrentRow is not ParameterValue parameterValue)
            {
                return null;
            }

            // Multi-language values are always inspected, because the cell object can be non-null
            // while holding no text for the current language.
            bool isMultiLanguageText = parameterValue.DataTypeName == NorrorelDataType.MultiLanguageText.Name;
            if (arg.CellValue == null || isMultiLanguageText)
            {
                if (isMultiLanguageText && arg.CellValue is MultiLanguageText multiLanguageText && !string.IsNullOrEmpty(multiLanguageText.FirstOrDefault((v) => v.LanguageId == workingDataSet.DataLanguageId)?.Text))
                {
                    return null;
                }

                // The selection is looked up by the parameter value's DomainKey; no selection
                // found means no decoration.
                ParameterSelectionValue parameterSelectionValue = template.ParameterSelections.GetByDomainKey(parameterValue.DomainKey);
                if (parameterSelectionValue != null && parameterSelectionValue.Required)
                {
                    return new NorrorelGridCellDecoration(BestmixColor.GridCellColorError, NorrorelImage.Cancel, BestmixToken.ErrMsg_ParameterRequired);
                }
            }

            return null;
        }

        /// <summary>
        /// Flags any empty cell: null, or a value whose ToString is empty or whitespace, gets the
        /// error colour, cancel icon and required message. A null argument gives no decoration.
        /// </summary>
        public static NorrorelGridCellDecoration InputResultValueRequired(RowCellValue arg)
        {
            if (arg == null || arg.CellValue != null && !string.IsNullOrWhiteSpace(arg.CellValue.ToString()))
            {
                return null;
            }

            return new NorrorelGridCellDecoration(BestmixColor.GridCellColorError, NorrorelImage.Cancel, BestmixToken.Field_Required);
        }

        /// <summary>
        /// Builds one tooltip token from the translated equal-to messages of every bound matching
        /// the value, in the order minimum, maximum, lower limit, upper limit, joined by newlines.
        /// Example: value 5 with minimum 5 and upper limit 5 yields the minimum message, a newline,
        /// then the upper limit message. Each piece is prefixed with a newline, and the first
        /// character is cut at the end; with no match the empty string becomes the token.
        /// </summary>
        private static NorrorelTranslateToken GetValueEqualToken(double? value, double? minimum, double? maximum, double? lowerLimit, double? upperLimit)
        {
            string text = "";
            if (ValueEqual(minimum, value))
            {
                text = text + "\n" + BestmixToken.ErrMsg_ValueEqualToMinimum.TokenTranslatedValue;
            }

            if (ValueEqual(maximum, value))
            {
                text = text + "\n" + BestmixToken.ErrMsg_ValueEqualToMaximum.TokenTranslatedValue;
            }

            if (ValueEqual(lowerLimit, value))
            {
                text = text + "\n" + BestmixToken.ErrMsg_ValueEqualToLowerLimit.TokenTranslatedValue;
            }

            if (ValueEqual(upperLimit, value))
            {
                text = text + "\n" + BestmixToken.ErrMsg_ValueEqualToUpperLimit.TokenTranslatedValue;
            }

            return (text.Length > 0 ? text.Substring(1) : text).AsToken();
        }

        /// <summary>
        /// Shared equality test for highlights. It is false when the constraint is null and true
        /// when the value matches within relative tolerance; otherwise it falls back to
        /// calculatedValue when given. Example: constraint 10, value null, calculatedValue 10
        /// returns true; constraint 10, value 9, no calculated value returns false.
        /// </summary>
        internal static bool ValueEqual(double? constraint, double? value, double? calculatedValue = null)
        {
            if (constraint.HasValue)
            {
                if (!value.HasValue || !constraint.EqualsWithinRelativeTolerance(value.Value))
                {
                    if (calculatedValue.HasValue)
                    {
                        // Reached only when value is missing or differs, so the calculated value
                        // acts as a fallback, not as a second requirement.
                        return constraint.EqualsWithinRelativeTolerance(calculatedValue.Value);
                    }

                    return false;
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// Colour lookup order: the specific setting named by colorKey, then the general equality
        /// colour setting, then the fixed hex default. Whichever is chosen is parsed as hex or
        /// name.
        /// </summary>
        internal static NorrorelColor MinOrMaxConstraintsValueEqualColor(string colorKey)
        {
            // The general colour and the fixed default matter only when the specific key has no
            // stored value.
            string defaultColor = UserSettingsService.Data.GetValueForKey(UserSettingKey.GridColor_ConstraintsValueEqual.Name) ?? "#4DFFE100";
            string customColor = UserSettingsService.Data.GetValueForKey(colorKey);
            if (customColor == null)
            {
                return NorrorelColor.FromHexValueOrName(defaultColor);
            }

            return NorrorelColor.FromHexValueOrName(customColor);
        }
    }
}
