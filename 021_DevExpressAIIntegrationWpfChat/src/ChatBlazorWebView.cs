/*
 * Serves the Blazor chat UI's static content to a WPF BlazorWebView from resources embedded in the
 * chat UI assembly, and also uses a physical wwwroot folder under the content root when that
 * folder exists.
 */
using System.Collections.Generic;
using Microsoft.AspNetCore.Components.WebView.Wpf;
using Microsoft.Extensions.FileProviders;

namespace DevExpress.AIIntegration.Wpf.Chat {
    class ChatBlazorWebView : BlazorWebView {
  //Read more at https://aka.ms/blazor-file-provider
        public override IFileProvider CreateFileProvider(string contentRootDir) {
            var embeddedFileProvider = new EmbeddedFileProvider(typeof(DevExpress.AIIntegration.Blazor.Chat.WebView.ChatUIWrapper).Assembly, typeof(DevExpress.AIIntegration.Blazor.Chat.WebView.ChatUIWrapper).Namespace);

            var webRoot = System.IO.Path.Combine(contentRootDir, "wwwroot"); // This matches BlazorWebView default.
            var hasWebRoot = System.IO.Directory.Exists(webRoot);
            if (hasWebRoot) {
                var apps = new List<IFileProvider> {
                    embeddedFileProvider
                };
                // The embedded provider is listed first, so CompositeFileProvider returns an
                // embedded file over a wwwroot file with the same path.
                apps.Add(new PhysicalFileProvider(webRoot));
                return new CompositeFileProvider(apps);
            }

            return embeddedFileProvider;
        }
    }
}
