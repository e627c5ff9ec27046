#if !RCV_HOST
using Autodesk.AutoCAD.ApplicationServices.Core;
using Microsoft.Web.WebView2.Core;

namespace DorleRa.AI
{
    /// <summary>
    /// Points the WebView2 loader at this plugin's own folder, once, before any WebView2
    /// environment is created.
    /// </summary>
    internal static class WebView2Bootstrap
    {
        private static bool _done;

        public static void EnsureLoaderPath()
        {
            if (_done) return;
            _done = true;
            try
            {
                var pluginFolder = System.IO.Path.GetDirectoryName(typeof(WebView2Bootstrap).Assembly.Location);
                if (string.IsNullOrEmpty(pluginFolder)) return;

                CoreWebView2Environment.SetLoaderDllFolderPath(pluginFolder);
            }
            catch
            {
                // best effort
            }
        }
    }
}
#endif // !RCV_HOST
