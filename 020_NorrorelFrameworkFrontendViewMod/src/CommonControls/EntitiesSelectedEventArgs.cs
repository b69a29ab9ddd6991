/*
 * Carries an optional set of list objects to handlers when entities are selected; it has no
 * behaviour of its own.
 */
using Norrorel.Framework.Frontend.ViewModels.Base;
using System.Collections.Generic;

namespace Norrorel.Framework.Frontend.ViewModels.CommonControls
{
    public class EntitiesSelectedEventArgs
    {
        #region Constructors

        public IEnumerable<ListObjects.IListObject>? Entities { get; set; }

        public EntitiesSelectedEventArgs()
        {

        }

        #endregion
    }
}
