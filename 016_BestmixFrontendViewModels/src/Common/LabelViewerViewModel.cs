/*
 * Shows a preview of a label definition in a dialog. On initialization it clones the given
 * definition, asks the API for the label's product data, wraps that in a LabelDataSource attached
 * to the clone, and publishes the clone as PreviewLabel. The caller's definition therefore never
 * gains the data source. When the dialog is deactivated with close set, an optional callback runs.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Notifications;
using Norrorel.Framework.Core;
using Norrorel.Framework.ApiInterfaces;
using Norrorel.Framework.Cloning;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Notifications.Interfaces;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.Dtos.Labeling;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.Helpers;
using System;
using System.Threading.Tasks;

namespace Bestmix.Frontend.ViewModels.Common;

public class LabelViewerViewModel : DialogViewModelBase
{
    private readonly Action _closeCallback;
    private readonly ViewModelBase _viewModelBase;
    private readonly LabelDefinition _originalLabelDefinition;

    private bool _UseLivePreview;
    private ILabel _PreviewLabel;


    public bool UseLivePreview
    {
        get => _UseLivePreview;
        set
        {
            if (_UseLivePreview == value)
            {
                return;
            }

            _UseLivePreview = value;
            OnPropertyChanged(nameof(UseLivePreview));
        }
    }

    /// <summary>
    /// Yields a null title when no label definition was passed in.
    /// </summary>
    public override NorrorelTranslateToken DisplayToken => _originalLabelDefinition?.DisplayToken;

    public override NorrorelImage Image => NorrorelImage.PrintPreview;

    public ILabel PreviewLabel
    {
        get => _PreviewLabel;
        set
        {
            if (Equals(_PreviewLabel, value))
            {
                return;
            }

            _PreviewLabel = value;
            OnPropertyChanged(nameof(PreviewLabel));
        }
    }


    public LabelViewerViewModel(LabelDefinition labelDefinition, ViewModelBase vmb, Boolean useLivePreview = false, Action closeCallback = null)
    {
        _originalLabelDefinition = labelDefinition;
        UseLivePreview = useLivePreview;
        _closeCallback = closeCallback;
        _viewModelBase = vmb;
    }

    public override async Task OnInitialized()
    {
        // The wait cursor covers the whole load and is disposed when the using block ends, even if
        // an exception escapes.
        using (WaitCursor.CreateWaitCursor(false))
        {
            await base.OnInitialized();

            // The clone takes the DataSource assignment, so the definition the caller still holds
            // stays unchanged.
            var labelDefinition = NorrorelCloner.Clone<LabelDefinition>(_originalLabelDefinition);

            try
            {
                var res = await ExecuteFunction(ApiFunction.GetLabelProductDataForLabelEdit, labelDefinition);
                var item = res.Result.Json.FromJson<LabelProductAndDeviatingData>();
                var data = new LabelDataSource(NorrorelApplication.CurrentApplication.GetListObjectCache(), labelDefinition, ClientContext.ApplicationSettings, ClientContext.Permissions);

                // Whether the user has product-specification permission is passed as a flag that
                // SetProductData receives along with the fetched data.
                data.SetProductData(item, Permissions.IsProductSpecification());

                labelDefinition.DataSource = data;
            }
            catch (NorrorelException e)
            {
                // Only NorrorelException is handled here; any other exception propagates out of
                // OnInitialized and skips the assignment below.
                ExceptionHandler.Handle(e);
            }

            // Assigned outside the try, so after a handled API failure the clone is still shown,
            // just without a data source.
            PreviewLabel = labelDefinition;
        }
    }

    public override async Task OnDeactivated(bool close)
    {
        await base.OnDeactivated(close);
        // The callback runs only when the deactivation is a close.
        if (close)
        {
            _closeCallback?.Invoke();
        }
    }
}
