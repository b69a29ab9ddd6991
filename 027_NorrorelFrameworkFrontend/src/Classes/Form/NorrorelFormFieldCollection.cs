/*
 * Collects form fields in order. It can be built empty, from a sequence that may be null, or from
 * a params array, and internal code can append a field or insert it at a forced index.
 */
using Norrorel.Framework.Core;
using System.Collections.Generic;

namespace Norrorel.Framework.Frontend.Classes.Form
{
    /// <summary>
    /// Ordered list of form fields; disposal is handled by the NorrorelDisposableList base.
    /// </summary>
    public class NorrorelFormFieldCollection:NorrorelDisposableList<INorrorelFormField>
    {
        public NorrorelFormFieldCollection() : base()
        {
        }
        public NorrorelFormFieldCollection(IEnumerable<INorrorelFormField> items):base()
        {
            if (items != null) foreach (var f in items) Add(f);
        }

        public NorrorelFormFieldCollection(params INorrorelFormField[] items) : base()
        {
            foreach(var i in items) Add(i);
        }

        public override void Dispose()
        {
            base.Dispose();
        }

        internal void Add(INorrorelFormField result, int? forcePosition)
        {
            // A null position appends at the end; otherwise the field is inserted at that index.
            if(!forcePosition.HasValue || forcePosition == null)
            {
                this.Add(result);
                return;
            }

            this.Insert(forcePosition.Value, result);
        }
    }
}
