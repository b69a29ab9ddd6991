/*
 * Exposes an OriginValueCollection to scripts through a single value kind named "Value". The kind
 * overrides only Get, reading the Value of each element and giving null for a null element.
 * RegisterScriptObjectClass gives the runtime PopulateIntellisense so the editor can list the
 * collection's names for that one kind. There is no converter override here.
 */
using System.ComponentModel;
using Norrorel.Framework.Scripting.Helpers;
using Norrorel.Framework.Scripting.Interfaces;
using Norrorel.Framework.Scripting.Wrappers;
using Bestmix.Domain.Blobs;
using JetBrains.Annotations;

namespace Bestmix.Domain.Scripting.Common.Blobs
{
    public class OriginValues : NorrorelScriptBlobCollection<OriginValueCollection>
    {
        #region Public Fields

        public OriginValue Value;

        #endregion

        #region Construction

        /// <summary>
        /// Passes false to the base and binds the single value kind to this collection.
        /// </summary>
        public OriginValues() : base(false) { Value = new OriginValue(this); }

        #endregion

        #region Public Methods

        [EditorBrowsable(EditorBrowsableState.Never), UsedImplicitly]
        public static void RegisterScriptObjectClass(NorrorelScriptRuntime runtime)
        {
            runtime.AddScriptObjectType(typeof(OriginValues), PopulateIntellisense);
        }

        [EditorBrowsable(EditorBrowsableState.Never), UsedImplicitly]
        public static void PopulateIntellisense(NorrorelScriptRuntime runtime, INorrorelScriptEditor editor)
        {
            var names = runtime.GetIntellisenseValuesForBlobCollectionType(typeof(OriginValueCollection));
            var types = new[]
                        {
                            typeof(OriginValue)
                        };

            editor.AddIndexerIntellisense(types, names);
        }

        #endregion
    }

    /// <summary>
    /// Shares its simple name with Bestmix.Domain.Blobs.OriginValue. Inside this namespace the bare
    /// name resolves to this class ahead of the using import, which is why the element type is
    /// written fully qualified.
    /// </summary>
    public sealed class OriginValue : NorrorelScriptBlobValue<OriginValues, OriginValueCollection, Bestmix.Domain.Blobs.OriginValue>
    {
        #region Construction

        public OriginValue(OriginValues parent) : base(parent, "Value") { }
        #endregion

        #region Protected Methods

        /// <summary>
        /// Null-conditional read: a null element returns null rather than throwing.
        /// </summary>
        protected override object Get(Bestmix.Domain.Blobs.OriginValue originValue)
        {
            return originValue?.Value;
        }
        #endregion
    }
}
