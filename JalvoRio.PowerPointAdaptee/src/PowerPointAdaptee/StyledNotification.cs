/*
 * Shows a user notification by opening the notification web app route through the given
 * controller, with the body carried in the query string and the header passed as its own argument.
 * Any null controller or blank text is only traced as an error and never thrown, so callers get no
 * signal.
 */
using System.Diagnostics;
using JalvoRio.Shared.Json;
using JalvoRio.Shared.UrlUtilities;
using System.Drawing;

namespace JalvoRio.PowerPointAdaptee
{
	public class StyledNotification
	{
		public static void Show(IWebAppController appController, string header, string body)
		{
			if (appController == null)
			{
				Trace.TraceError("Can't show a NordaLio notification. Web app controller is null.");
				return;
			}
			// Whitespace-only text counts as blank, so such input opens no window.
			if ((string.IsNullOrWhiteSpace(header)) || (string.IsNullOrWhiteSpace(body)))
			{
				Trace.TraceError("Can't show a NordaLio notification. The message header or body is blank.");
				return;
			}

			// Header and body are traced before the open call, so they are logged even if opening
			// fails.
			Trace.TraceInformation( "Showing user notification" );
			Trace.TraceInformation( $"Header: {header}" );
			Trace.TraceInformation( $"Body: {body}" );
			// The body travels, encoded, as the message query parameter, in a fixed 400 by 220
			// window at the shared origin.
			appController.OpenWebApp(AppRoute.NOTIFICATION, $"?message={System.Uri.EscapeDataString(body)}", header, new Rectangle(RibbonCustomization.WINDOW_ORIGIN, new Size(400, 220)), false);
		}
	}
}
