/*
 * Names a subset of Chromium Embedded Framework network result codes by their negative integer
 * values, so callers can compare load errors against named members.
 */
using System.Runtime.CompilerServices;

namespace JalvoRio.Shared
{
	// From https://www.magpcss.org/ceforum/apidocs3/projects/(default)/cef_resultcode_t.html
    public enum CefErrors
    {
		Aborted = -3,
		BlockedByClient = -20,
		ConnectionFailed = -104,
		NameNotResolved = -105,
		InternetDisconnected = -106,
		TunnelConnectionFailed = -111,
		ProxyConnectionFailed = -130,
		MandatoryProxyConfigurationFailed = -131,
		UnexpectedProxyAuth = -323
	}
}
