/*
 * Decides whether the user should be warned about the open PowerPoint file and, if so, opens one
 * web-based notice through the controller. CheckStateAndNotify tries protected view, then a final
 * presentation, then a read-only one, and stops at the first match, so each call shows at most one
 * notice. Each check catches any exception and reports false, so a failed query means no notice.
 */
using System;
using System.Diagnostics;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.PowerPoint;
using JalvoRio.Interfaces;
using Application = System.Windows.Forms.Application;
using Window = Microsoft.Office.Interop.PowerPoint.Window;

namespace JalvoRio.PowerPointAdaptee
{
	public class Notifications
	{
		public Notifications(IWebAppController appController, Microsoft.Office.Interop.PowerPoint.Application application)
		{
			this.appController = appController;
			this.application = application;
		}

		/// <summary>
		/// Returns true only when the version check passes and a protected view window exists.
		/// Older versions, or any exception, give false.
		/// </summary>
		private bool checkForProtectedMode()
		{
			try
			{
				if (Util.IsOffice2010OrAbove(application))
				{
					return (null != ((Microsoft.Office.Interop.PowerPoint._Application)application).ActiveProtectedViewWindow);
				}
			}
			catch (Exception e)
			{
				Trace.TraceInformation("Exception expected and caught. Active Protected View window  property does not exist." );
			} 
			return false;
		}

		private bool checkForReadOnly()
		{
			try
			{
				return ((Microsoft.Office.Interop.PowerPoint._Application)application).ActivePresentation.ReadOnly == MsoTriState.msoTrue;
			}
			catch (Exception)
			{
				return false;
			}
		}

		private bool checkForFinal()
		{
			try
			{
				return ((Microsoft.Office.Interop.PowerPoint._Application)application).ActivePresentation.Final;
			}
			catch (Exception)
			{
				return false;
			}
		}

		private bool checkForActivePresentation()
		{
			try
			{
				return (null != ((Microsoft.Office.Interop.PowerPoint._Application)application).ActivePresentation);
			}
			catch ( Exception e)
			{
				return false;
			}
		}

		private void showNotification(string header, string body)
		{
			// The URL is the configured base, then "/#modal?message=", then the body as given, so
			// the message sits after the '#', inside the fragment.
			string url = string.Format("{0}{1}?message={2}", Properties.Settings.Default.web_presenter_url,
			                                                                     "/#modal", body);
			
			appController.OpenWebApp(url, header, 400, 200, 50, 50, false);
		}

		public void CheckStateAndNotify()
		{
			Trace.TraceInformation("Checking file state...");
			
			// 1. Check for protected View
			if (checkForProtectedMode())
			{
				Trace.TraceInformation("Protected mode detected notifying user");
				string header = Properties.Resources.protected_view_header;
				string body = Properties.Resources.protected_view_message_body;
				showNotification(header, body);
			}
			
			// 2. Check for final
			else if (checkForActivePresentation() && checkForFinal())
			{
				Trace.TraceInformation("Final file detected notifying user");
				string header = Properties.Resources.final_header;
				string body = Properties.Resources.final_message_body;
				showNotification(header, body);
			}
			// 3. Check for read-only
			else if (checkForActivePresentation() && checkForReadOnly())
			{
				Trace.TraceInformation("Read-Only file detected notifying user");
				string header = Properties.Resources.read_only_header;
				string body = Properties.Resources.read_only_message_body;
				showNotification(header, body);
			}
		}

		private IWebAppController appController;
		private Microsoft.Office.Interop.PowerPoint.Application application;
	}
}
