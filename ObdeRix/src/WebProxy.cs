/*
 * Sends every request through one fixed proxy URI whatever the destination, and never bypasses it;
 * Credentials is only stored for the caller.
 */
using System;
using System.Net;

namespace ObdeRix
{
    public class WebProxy : IWebProxy
    {
        private readonly Uri _proxyUri;

        public ICredentials Credentials { get; set; }

        public WebProxy(Uri proxyUri)
        {
            _proxyUri = proxyUri;
        }

        public Uri GetProxy(Uri destination)
        {
            return _proxyUri;
        }

        public bool IsBypassed(Uri host)
        {
            return false;
        }
    }
}
