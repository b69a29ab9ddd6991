/*
 * Exposes a domain ration project to scripts with a settable template id and a lazily created
 * Rations list. Registration adds this type and, only on a successful add, runs the base project
 * registration and registers the Rations class.
 */
using System;
using Bestmix.Domain.Scripting.Base.Objects;
using Bestmix.Domain.DomainObjects.Formulas;
using Norrorel.Framework.Scripting.Helpers;
using System.ComponentModel;
using Norrorel.Framework.Demystification;

namespace Bestmix.Domain.Scripting.RationProjectEquation
{
    [Demystify]
    public sealed partial class RationProject : Base.Objects.FormulaProject
    {
        private Rations _scriptRations;

        /// <summary>
        /// Hides the base Source; the cast throws InvalidCastException when the wrapped object is
        /// not a ration project.
        /// </summary>
        private new Bestmix.Domain.DomainObjects.Formulas.RationProject Source => (Bestmix.Domain.DomainObjects.Formulas.RationProject)SourceObject;

        [EditorBrowsable(EditorBrowsableState.Never)]
        public override void RegisterScriptObject(NorrorelScriptRuntime runtime)
        {
            if (runtime.AddScriptObjectType(GetType(), null))
            {
                base.RegisterScriptObject(runtime);

                Rations.RegisterScriptObjectClass(runtime);
            }
        }

        public Int32 Template
        {
            get => GetProperty<Int32>(Source.ProjectTemplateId, "Template");
            // Writes go through SetProperty with the new and current project template id.
            set => SetProperty<Int32>(x => Source.ProjectTemplateId = x, value, Source.ProjectTemplateId, "Template");
        }

        public Rations Rations => LazyGetProperty(ref _scriptRations, "Rations", Source.ScriptRations);
    }
}
