/*
 * Exposes one feeding-sheet composition row to scripts as a wrapper over its Source value. Flags,
 * customer, site, code and description are read-only through GetProperty. Only the visual minimum
 * and maximum can be written back, through SetProperty. Registration adds the type to the runtime
 * without an intellisense callback.
 */
using Bestmix.Domain.Dtos.Formulas;
using Norrorel.Framework.Scripting.Wrappers;
using Norrorel.Framework.Scripting.Helpers;
using System.ComponentModel;

namespace Bestmix.Domain.Scripting.Base.Dtos
{
    /// <inheritdoc cref="ScriptFormulaFeedingSheetCompositionMaterialValue" />
    public abstract class FeedingSheetMaterial : NorrorelScriptListObject<ScriptFormulaFeedingSheetCompositionValue>
    {
        /// <inheritdoc cref="RegisterScriptObject" />
        [EditorBrowsable(EditorBrowsableState.Never)]        
        public static new void RegisterScriptObjectClass(NorrorelScriptRuntime runtime)
        {
            // The null second argument means no intellisense populate method is attached, unlike
            // TableParameters, which passes PopulateIntellisense here; `new` hides the static
            // registration method of the base list object.
            runtime.AddScriptObjectType(typeof(FeedingSheetMaterial), null);
        }

        /// <inheritdoc cref="ScriptFormulaFeedingSheetCompositionValue.Concentrate" />
        public bool Concentrate => GetProperty(Source.Concentrate, nameof(Concentrate));

        /// <inheritdoc cref="ScriptFormulaFeedingSheetCompositionValue.Customer" />
        public int? Customer => GetProperty(Source.CustomerId, nameof(Customer));

        /// <inheritdoc cref="ScriptFormulaFeedingSheetCompositionValue.Site" />
        public int? Site => GetProperty(Source.SiteId, nameof(Site));

        /// <inheritdoc cref="ScriptFormulaFeedingSheetCompositionValue.Code" />
        public string Code => GetProperty(Source.Code, nameof(Code));

        /// <inheritdoc cref="ScriptFormulaFeedingSheetCompositionValue.Description" />
        public string Description => GetProperty(Source.Description, nameof(Description));

        /// <inheritdoc cref="ScriptFormulaFeedingSheetCompositionValue.Balance" />
        public bool Balance => GetProperty(Source.Balance, nameof(Balance));

        /// <inheritdoc cref="ScriptFormulaFeedingSheetCompositionValue.RobotFeeding" />
        public bool RobotFeeding => GetProperty(Source.RobotFeeding, nameof(RobotFeeding));

        #region "Visuals"
        /// <inheritdoc cref="ScriptFormulaFeedingSheetCompositionValue.VisualMinimum" />
        public double? FeedingSheetMinimum
        {
            // The script name FeedingSheetMinimum is mapped onto the source field VisualMinimum,
            // so scripts never see the source name.
            get => GetProperty(Source.VisualMinimum, nameof(FeedingSheetMinimum));
            // The lambda is the only place Source.VisualMinimum is assigned; SetProperty also
            // receives the current source value and the script-facing name along with the new
            // value.
            set => SetProperty((x) => Source.VisualMinimum = x, value, Source.VisualMinimum, nameof(FeedingSheetMinimum));
        }

        /// <inheritdoc cref="ScriptFormulaFeedingSheetCompositionValue.VisualMaximum" />
        public double? FeedingSheetMaximum
        {
            // Same mapping as the minimum: the script name FeedingSheetMaximum reads
            // Source.VisualMaximum.
            get => GetProperty(Source.VisualMaximum, nameof(FeedingSheetMaximum));
            // Writes go through the lambda into Source.VisualMaximum, with the current value and
            // the name passed alongside, as for FeedingSheetMinimum.
            set => SetProperty((x) => Source.VisualMaximum = x, value, Source.VisualMaximum, nameof(FeedingSheetMaximum));
        }

        #endregion

    }
}
