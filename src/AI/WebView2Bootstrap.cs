using System.IO;
using Microsoft.Web.WebView2.Core;

namespace DorleRa.AI
{
    /// <summary>
    /// Sets the WebView2 loader DLL search path to the assembly load directory so the
    /// runtime can P/Invoke WebView2Loader.dll without needing it on PATH.
    /// </summary>
    internal static class WebView2Bootstrap
    {
        private static bool _done;

        public static void EnsureLoaderPath()
        {
            if (_done)
            {
                return;
            }

            // Set before trying, so the loader path is attempted only once per process even if it
            // fails.
            _done = true;
            try
            {
                // Location can be empty for assemblies loaded from memory; then the default loader
                // search applies.
                string asmPath = typeof(WebView2Bootstrap).Assembly.Location;
                if (string.IsNullOrEmpty(asmPath))
                {
                    return;
                }

                string asmDir = Path.GetDirectoryName(asmPath);
                if (string.IsNullOrEmpty(asmDir))
                {
                    return;
                }

                CoreWebView2Environment.SetLoaderDllFolderPath(asmDir);
            }
            catch
            {
                // Swallow: SetLoaderDllFolderPath can throw if the path is already
                // set to something else on this process. The control will still
                // initialize as long as the loader DLL is reachable.
            }
        }
    }
}
