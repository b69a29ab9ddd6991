/*
 * Bundles three WCF clients for the product, entity and common services behind one object, all
 * built from a single connector URL with one shared timeout and security mode. Each public call
 * opens a tracked dependency named after the calling method and records the request as JSON. It
 * then forwards the request to the matching client and records the JSON result. If the call fails,
 * it reports the exception to the tracker and rethrows it. Dispose closes the three clients in
 * turn.
 */
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Tracking;
using Calnobex.Exess.Services;
using System;
using System.Collections.Generic;
using System.ServiceModel;

namespace Bestmix.Business.ExessApiClient.ServiceClient;

public class ExessServiceClient : IExessServiceClient, IDisposable
{
    private readonly ProductServiceClient _productService;
    private readonly EntityServiceClient _entityService;
    private readonly CommonServiceClient _commonService;
    
    public ExessServiceClient(ProductServiceClient productService, EntityServiceClient entityService, CommonServiceClient commonService)
    {
        _productService = productService;
        _entityService = entityService;
        _commonService = commonService;
    }

    /// <summary>
    /// A default TimeSpan is zero, so leaving out the timeout or passing zero both give one minute.
    /// </summary>
    public static ExessServiceClient CreateInstance(string exessConnectorUrl, TimeSpan wcfTimeout = default)
    {
        if (wcfTimeout == default) wcfTimeout = TimeSpan.FromMinutes(1);
        var securityMode = exessConnectorUrl.StartsWith("https://") ?  SecurityMode.Transport : SecurityMode.None;
        // Each client gets its own binding instance, and its endpoint is the connector URL
        // followed by a slash and the service name, here "Product".
        var productClient = new ProductServiceClient(ExessBinding(wcfTimeout, securityMode), ExessEndpointAddress(exessConnectorUrl, "Product"));
        var entityClient = new EntityServiceClient(ExessBinding(wcfTimeout, securityMode), ExessEndpointAddress(exessConnectorUrl, "Entity"));
        var commonClient = new CommonServiceClient(ExessBinding(wcfTimeout, securityMode), ExessEndpointAddress(exessConnectorUrl, "Common"));
        return new ExessServiceClient(productClient, entityClient, commonClient);
    }
    
    public ICollection<ListItem> GetStatementsList(SearchListItemsParams itemsListParams)
    {
        // The using declaration disposes the dependency when the method exits, whether it returns
        // or rethrows, so the tracked span covers the remote call.
        using var dependency = StartDependency();
        // This runs outside the try, so an exception while serializing the parameter propagates
        // without going through TrackException.
        LogParameter(dependency, itemsListParams);
        try
        {
            var result = _commonService.SearchListItems(itemsListParams);
            LogResult(dependency, result);
            return result;
        }
        catch (Exception ex)
        {
            NorrorelTracker.TrackException(ex);
            // A bare throw rethrows the original exception with its stack trace after tracking.
            throw;
        }
    }
    
    public ICollection<Language> GetLanguages(GetLanguagesParams itemsListParams)
    {
        using var dependency = StartDependency();
        LogParameter(dependency, itemsListParams);
        try
        {
            var result = _commonService.GetLanguages(itemsListParams);
            LogResult(dependency, result);
            return result;
        }
        catch (Exception ex)
        {
            NorrorelTracker.TrackException(ex);
            throw;
        }
    }

    public CreateOrUpdateEntitiesResult CreateOrUpdateEntities(CreateOrUpdateEntitiesParams createUpdateParams)
    {
        using var dependency = StartDependency();
        LogParameter(dependency, createUpdateParams);
        try
        {
            var result = _entityService.CreateOrUpdateEntities(createUpdateParams);
            LogResult(dependency, result);
            return result;
        }
        catch (Exception ex)
        {
            NorrorelTracker.TrackException(ex);
            throw;
        }
    }

    public SearchEntitiesResult SearchEntities(SearchEntitiesParams productParams)
    {
        using var dependency = StartDependency();
        LogParameter(dependency, productParams);
        try
        {
            var result = _entityService.SearchEntities(productParams);
            LogResult(dependency, result);
            return result;
        }
        catch (Exception ex)
        {
            NorrorelTracker.TrackException(ex);
            throw;
        }
    }

    public CalculateGhsClassificationResult CalculateGhsClassification(CalculateGhsClassificationParams calcParams)
    {
        using var dependency = StartDependency();
        LogParameter(dependency, calcParams);
        try
        {
            var result = _productService.CalculateGhsClassification(calcParams); 
            LogResult(dependency, result);
            return result;
        }
        catch (Exception ex)
        {
            NorrorelTracker.TrackException(ex);
            throw;
        }
    }

    public GetProductUfiResult GetProductUfi(GetProductUfiParams p)
    {
        using var dependency = StartDependency();
        LogParameter(dependency, p);
        try
        {
            var result = _productService.GetProductUfi(p);
            LogResult(dependency, result);
            return result;
        }
        catch (Exception ex)
        {
            NorrorelTracker.TrackException(ex);
            throw;
        }
    }

    private static EndpointAddress ExessEndpointAddress(string exEssConnectorUrl, string serviceLayer)
    {
        var endpoint = new EndpointAddress($"{exEssConnectorUrl}/{serviceLayer}");
        return endpoint;
    }

    private static WSHttpBinding ExessBinding(TimeSpan wcfTimeout, SecurityMode securityMode)
    {
        // A reply larger than 2100000 bytes fails. The reader quotas are all int.MaxValue, so this
        // message size limit is the only one that constrains responses. The same timeout applies
        // to open, close, send and receive.
        var binding = new WSHttpBinding(securityMode)
        {
            MaxReceivedMessageSize = 2100000,
            OpenTimeout = wcfTimeout,
            CloseTimeout = wcfTimeout,
            ReceiveTimeout = wcfTimeout,
            SendTimeout = wcfTimeout,
            ReaderQuotas = 
            {
                MaxArrayLength = int.MaxValue,
                MaxStringContentLength = int.MaxValue,
                MaxBytesPerRead = int.MaxValue,
                MaxNameTableCharCount = int.MaxValue
            }
           
        };
        
        return binding;
    }

    /// <summary>
    /// The clients are closed in this order. If one close throws, CloseClient aborts that client
    /// and rethrows, and the clients after it are not closed.
    /// </summary>
    public void Dispose()
    {
        CloseClient(_productService);
        CloseClient(_entityService);
        CloseClient(_commonService);
    }
    
    /// <summary>
    /// The compiler fills memberName with the caller's name, so a call from GetLanguages is tracked
    /// as "ExessServiceClient.GetLanguages". It must be called directly from the public method to
    /// get that name.
    /// </summary>
    private NorrorelTrackDependency StartDependency([System.Runtime.CompilerServices.CallerMemberName] string? memberName = null) => NorrorelTracker.StartDependency(NorrorelTrackDependencyType.Exess, $"ExessServiceClient.{memberName}");
    
    /// <summary>
    /// Close can throw, for example on a faulted channel. Abort then tears the channel down without
    /// a graceful close, and the original exception still reaches the caller.
    /// </summary>
    private void CloseClient(ICommunicationObject client)
    {
        try
        {
            client.Close();
        }
        catch
        {
            client.Abort();
            throw;
        }        
    }

    private void LogParameter(NorrorelTrackDependency dependency, object parameter)
    {
        // Each call adds the request under the key "InputParameter" and, on success, the reply
        // under "Result".
        dependency.Properties.Add("InputParameter", parameter.ToJson());
    }

    private void LogResult(NorrorelTrackDependency dependency, object result)
    {
        dependency.Properties.Add("Result", result.ToJson());
    }
}
