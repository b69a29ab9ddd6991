/*
 * Closes the generic flyout view model over ListObject and gives it a parameterless constructor
 * that passes the base nulls, two falses and a final true.
 */
using Norrorel.Framework.ListObjects;

namespace Norrorel.Framework.Frontend.ViewModels.CommonControls;

public class SelectModelsFromSearchableFlyoutViewModelDesignTimeType : SelectModelsFromSearchableFlyoutViewModel<ListObject>
{
    public SelectModelsFromSearchableFlyoutViewModelDesignTimeType()
    :base(null, null, null, null, null, null, false, false, null, true)
    {
    }

}
