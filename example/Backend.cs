/*
 * Resolves the backend base URL once: either a non-blank QUAVITOR_BACKEND_URL or, failing that, a
 * server started here. Url then appends a script name to that base.
 */
using System;
using QuavitorServer;

namespace Example
{
    // Where the scenes' URL fields point: QUAVITOR_BACKEND_URL, else the backend stand-in started in-process.
    public static class Backend
    {
        public static string BaseUrl;
        public static BackendServer Server;

        public static void EnsureStarted()
        {
            if (!string.IsNullOrEmpty(BaseUrl))
                return;

            string env = Environment.GetEnvironmentVariable("QUAVITOR_BACKEND_URL");
            if (!string.IsNullOrWhiteSpace(env))
            {
                BaseUrl = env.TrimEnd('/') + "/";
                return;
            }

            Server = BackendServer.Start();
            BaseUrl = Server.BaseUrl;
        }

        public static string Url(string php)
        {
            EnsureStarted();
            return BaseUrl + php;
        }
    }
}
