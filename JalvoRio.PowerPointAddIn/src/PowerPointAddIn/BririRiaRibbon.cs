/*
 * Serves a PowerPoint ribbon whose XML comes from the remote adapter and whose per-control labels,
 * images, enabled and visible flags and click actions live in one keyed map. Callers push values
 * with SetAttribute using keys such as "#id.label". Each push stores the value under the id plus
 * "!" or "?" plus the attribute, then invalidates that control, so Office calls GetLabel,
 * GetImage, GetEnabled, GetVisible or OnAction again, and these read the same map. GetCustomUI
 * checks the XML against the customUI schema. Load captures the IRibbonUI, without which
 * invalidation does nothing, and binds the settings menu.
 */
using System;
using System.Collections.Concurrent;
using System.Runtime.InteropServices;
using System.Diagnostics;
using Microsoft.Office.Core;
using System.Xml;
using System.Xml.Schema;
using System.IO;
using System.Drawing;
using JalvoRio.Interfaces;
using JalvoRio.ErrorHandling;
using System.Runtime.Remoting.Lifetime;
using System.Text.RegularExpressions;

namespace JalvoRio.PowerPointAddIn
{
	/// <summary>
	/// The getters read Instance.binding rather than this.binding, so values set through the
	/// singleton are what every callback sees.
	/// </summary>
	[ComVisible(true)]
	[Serializable]
	public class BririRiaRibbon: MarshalByRefObject, IRibbonExtensibility, IRibbon
	{
		/// <summary>
		/// Guards the lazy creation in Instance so that concurrent first calls build a single
		/// object.
		/// </summary>
		private static readonly object padlock = new object();

        private static BririRiaRibbon instance = null;
        /// <summary>
        /// Maps "controlId!attribute" to a string, bool or Bitmap, and "controlId?function" to an
        /// Action; AddOrUpdate replaces an existing entry, so the latest value per key wins.
        /// </summary>
        private ConcurrentDictionary<string, object> binding;
        /// <summary>
        /// Stays null until Load runs; before that, Update, ActivateTab and single-control
        /// invalidation do nothing.
        /// </summary>
        IRibbonUI ribbonUI;

        /// <summary>
        /// Raised by handleException after any exception from invalidating the ribbon or activating
        /// a tab.
        /// </summary>
        public event RibbonExceptionHandler RibbonHadException;

        public static BririRiaRibbon Instance
        {
            get
            {
                lock (padlock)
                {
                    if (instance == null)
                    {
                        instance = new BririRiaRibbon();
                    }
                    return instance;
                }
            }
        }

        private BririRiaRibbon()
        {
            binding = new ConcurrentDictionary<string, object>();
        }

        /// <summary>
        /// The ribbonID argument is not used; markup that fails validation is replaced by an empty
        /// string, so invalid XML is never handed to Office.
        /// </summary>
        public string GetCustomUI(string ribbonID)
        {
            string customUI = Adapter.Instance.Remote.RibbonXml();
            Trace.TraceInformation("Loading ribbon " + customUI);
            if (validRibbonXml(customUI))
            {
                return customUI;
            }
            else
            {
                return "";
            }
        }

        /// <summary>
        /// The message filter is registered before anything else, and Update forces every callback
        /// to run again. The key "#menu-settings-network.onclick" is stored as
        /// "menu-settings-network?onclick", which OnAction builds when that control is clicked.
        /// </summary>
        public void Load(IRibbonUI ui)
        {
			try
			{
				MessageFilter.Register();

				ribbonUI = ui;
				Instance.Update();
				Instance.SetAttribute("#menu-settings-network.onclick", () =>
				{
					SettingsForm f = new SettingsForm();
					f.ShowDialog();
				});
			}
			catch (Exception e)
			{
				// Any exception here is only logged and Load returns normally, so the settings
				// action may be left unbound.
				ErrorHandler.Instance.LogError("win_ribbon_invalid", "Load ribbon failed: " + e.Message);
			}


        }

        /// <summary>
        /// Looks up control.Id + "?onclick". A missing entry yields the no-op delegate from
        /// GetAttribute, and an exception thrown by the action is logged instead of reaching
        /// Office.
        /// </summary>
        public void OnAction(IRibbonControl control)
        {
            if (control == null)
            {
                ErrorHandler.Instance.LogError("win_ribbon_invalid", "BririRia Ribbon OnAction - control is null");
                return;
            }
            try
            {
                Action predicate;
                this.GetAttribute(control.Id + "?onclick", out predicate);
                if (predicate != null)
                {
                    predicate();
                }
            }
            catch (Exception e)
            {
                ErrorHandler.Instance.LogError("win_ribbon_invalid", "OnAction for control " + control.Id + ": " + e.Message);
            }
        }

        /// <summary>
        /// Falls back to the bundled settings image when no bitmap is bound or the lookup throws. A
        /// bound bitmap whose OLE conversion fails returns null instead.
        /// </summary>
        public stdole.IPictureDisp GetImage(IRibbonControl control)
        {
            if (control == null)
            {
        		ErrorHandler.Instance.LogError("win_ribbon_invalid", "BririRia Ribbon GetImage - control is null");
                return null;
            }
            try
            {
                Bitmap image;
                this.GetAttribute(control.Id + "!image", out image);
                if (image != null)
                {
                    return OleConverter.ImageToPictureDisp(image);
                }
            }
            catch (Exception e)
            {
                ErrorHandler.Instance.LogError("win_ribbon_invalid", "GetImage for control " + control.Id + ": " + e.Message);
            }
            return OleConverter.ImageToPictureDisp(Properties.Resources.settings);
        }

        /// <summary>
        /// A missing "!enabled" entry comes back true from GetAttribute, so unbound controls are
        /// enabled. A null control gives false, and an exception such as a non-bool stored value
        /// gives true.
        /// </summary>
        public bool GetEnabled(IRibbonControl control)
        {
            if (control == null)
            {
                ErrorHandler.Instance.LogError("win_ribbon_invalid", "BririRia Ribbon GetEnabled - control is null");
                return false;
            }
            try
            {
                bool ret;
                this.GetAttribute(control.Id + "!enabled", out ret);
                return ret;
            }
            catch (Exception e)
            {
                ErrorHandler.Instance.LogError("win_ribbon_invalid", "GetEnabled for control " + control.Id + ": " + e.Message);
            }
            return true;
        }

        /// <summary>
        /// Follows the same defaults as GetEnabled: visible when unbound or after an exception,
        /// hidden only for a null control or a stored false.
        /// </summary>
        public bool GetVisible(IRibbonControl control)
        {
            if (control == null)
            {
                ErrorHandler.Instance.LogError("win_ribbon_invalid", "BririRia Ribbon GetVisible - control is null");
                return false;
            }
            try
            {
                bool ret;
                this.GetAttribute(control.Id + "!visible", out ret);
                return ret;
            }
            catch (Exception e)
            {
                ErrorHandler.Instance.LogError("win_ribbon_invalid", "GetVisible for control " + control.Id + ": " + e.Message);
            }
            return true;
        }

        /// <summary>
        /// Returns an empty label for a null control, a missing entry or any exception.
        /// </summary>
        public string GetLabel(IRibbonControl control)
        {
            if (control == null)
            {
                ErrorHandler.Instance.LogError("win_ribbon_invalid", "BririRia Ribbon GetLabel - control is null");
                return "";
            }
            try
            {
                string ret;
                this.GetAttribute(control.Id + "!label", out ret);
                if(ret != null)
                {
                    return ret;
                }
            }
            catch (Exception e)
            {
                ErrorHandler.Instance.LogError("win_ribbon_invalid", "GetLabel: " + e.Message);
            }
            return "";
        }

        /// <summary>
        /// Accepts only '#' followed by ASCII letters, dots and hyphens. For example, "#btn1.label"
        /// fails on the digit and is logged. The Regex is rebuilt on each call.
        /// </summary>
        private static bool validKey(string key)
        {
            var r = new Regex("^#[a-zA-Z\\.-]+$");
            Match m = r.Match(key);
            if (!m.Success)
            {
                Trace.TraceInformation("Incorrect ribbon id format: {0}", key);
            }
            return m.Success;
        }

        /// <summary>
        /// Counts x from the end of the dot-separated parts. For "#menu-settings-network.onclick",
        /// x = 0 gives "onclick" and x = 1 gives "#menu-settings-network". A key that fails
        /// validKey gives an empty string.
        /// </summary>
        private static string getKeyAtReverseIndex(string key, int x)
        {
            if (validKey(key))
            {
                string[] parts = key.Split('.');
                return parts[(parts.Length - 1) - (x)];
            }
            return "";
        }

        /// <summary>
        /// Strips the leading '#' from the second-to-last segment, turning "#menu-settings-network"
        /// into "menu-settings-network".
        /// </summary>
        private static string getIdFromKey(string key)
        {
            return getKeyAtReverseIndex(key, 1).Substring(1);
        }

        private static string getFunctionFromKey(string key)
        {

            return getKeyAtReverseIndex(key, 0);
        }

        /// <summary>
        /// Returns the same last segment as getFunctionFromKey, for example "label" for
        /// "#title.label".
        /// </summary>
        private static string getTypeFromKey(string key)
        {
            return getFunctionFromKey(key);
        }

        /// <summary>
        /// Parses with null resolvers, so no external entity or DTD is fetched, then validates
        /// against the customui12 resource under the 2006/01 customUI namespace. Parse, schema and
        /// any other exceptions are logged and give false.
        /// </summary>
        private static bool validRibbonXml(string ribbonXml)
        {
            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;

            try
            {
                // Markup that does not parse ends up below, as a schema error does.
                XmlReader reader = XmlReader.Create(new StringReader(ribbonXml), new XmlReaderSettings() { XmlResolver = null });
                doc.Load(reader);
                reader.Dispose();

                XmlSchemaSet sc = new XmlSchemaSet();

                XmlReader reader1 = XmlReader.Create(new StringReader(JalvoRio.PowerPointAddIn.Properties.Resources.customui12));

                //Load the schema from the resource
                sc.Add("http://schemas.microsoft.com/office/2006/01/customui", reader1);

                reader1.Dispose();

                doc.Schemas = sc;

                // The handler logs each problem and throws on errors, which end up below.
                doc.Validate(ValidationEventHandler);
            }
            catch (XmlException e)
            {
                ErrorHandler.Instance.LogError("win_ribbon_invalid", "XmlDocumentValidationExample.XmlException: " + e.Message);
                return false;
            }
            catch (XmlSchemaValidationException e)
            {

                ErrorHandler.Instance.LogError("win_ribbon_invalid", "XmlDocumentValidationExample.XmlSchemaValidationException: " + e.Message);
                return false;
            }
            catch (Exception e)
            {
                ErrorHandler.Instance.LogError("win_ribbon_invalid", "XmlDocumentValidationExample.Exception: " + e.Message);
                return false;
            }


            return true;
        }

        /// <summary>
        /// Asks Office to re-query only this control's callbacks; it is skipped while ribbonUI is
        /// null.
        /// </summary>
        private void invalidateRibbonControl(String id)
        {
            try
            {
                if (ribbonUI != null)
                {
                    ribbonUI.InvalidateControl(id);
                }
            }
            catch (Exception e)
            {
                handleException(e);
            }
        }

        /// <summary>
        /// Logs the exception first, then notifies RibbonHadException subscribers.
        /// </summary>
        private void handleException(Exception ex)
        {
            ErrorHandler.Instance.LogError(ex);
            RibbonHadException(ex);

        }

        /// <summary>
        /// Warnings are only logged. Errors are rethrown, so Validate stops at the first error and
        /// validRibbonXml returns false.
        /// </summary>
        private static void ValidationEventHandler(object sender, ValidationEventArgs args)
        {
            String status = "";
            if (args.Severity == XmlSeverityType.Warning)
                status = "Warning";
            else if (args.Severity == XmlSeverityType.Error)
                status = "Error";

            ErrorHandler.Instance.LogError("win_ribbon_invalid", status + " " + args.Message);
            if (args.Severity == XmlSeverityType.Error)
                throw args.Exception;
        }

        /// <summary>
        /// Bitmap derives from MarshalByRefObject. When it has a remoting lease, a ResourceSponsor
        /// is registered that renews the lease by 365 days each time it expires. The same image is
        /// returned.
        /// </summary>
        private static Bitmap setImageLifetimeServiceSponsor(Bitmap image)
        {
            ILease lease = (ILease)image.GetLifetimeService();
            if (lease != null)
            {
                lease.Register(new ResourceSponsor());
            }
            return image;
        }

        /// <summary>
        /// For example, "#title.label" with "Hello" stores "title!label" → "Hello", then
        /// invalidates "title" so that GetLabel returns the new text.
        /// </summary>
        public void SetAttribute(string key, string val)
        {
            string id = getIdFromKey(key);
            binding.AddOrUpdate(id + "!" + getTypeFromKey(key), val, (k, v) =>
            {
                v = val;
                return val;
            });
            invalidateRibbonControl(id);
        }

        public void SetAttribute(string key, bool val)
        {
            this.SetAttribute(key, val, true);
        }

        /// <summary>
        /// For example, "#export.enabled" stores the flag as "export!enabled", which GetEnabled
        /// reads after the control is invalidated.
        /// </summary>
        public void SetAttribute(string key, bool val, bool invalidate)
        {
            string id = getIdFromKey(key);
            binding.AddOrUpdate(id + "!" + getTypeFromKey(key), val, (k, v) =>
            {
                v = val;
                return val;
            });
            invalidateRibbonControl(id);
        }

        /// <summary>
        /// A null bitmap is logged and leaves the map unchanged. Otherwise the lease sponsor is
        /// attached before the bitmap is stored under "id!image".
        /// </summary>
        public void SetAttribute(string key, Bitmap val)
        {
            if (val == null)
            {
                ErrorHandler.Instance.LogError("win_ribbon_invalid", "Ribbon:Set:Bitmap " + key + " invalid");
                return;
            }
            setImageLifetimeServiceSponsor(val);

            string id = getIdFromKey(key);
            binding.AddOrUpdate(getIdFromKey(key) + "!" + getFunctionFromKey(key), val, (k, v) =>
            {
                v = val;
                return val;
            });
            invalidateRibbonControl(id);
        }

        /// <summary>
        /// Stores the action under "id?function". Unlike the value setters, it does not invalidate
        /// the control.
        /// </summary>
        public void SetAttribute(string key, Action predicate)
        {
            if (predicate == null)
            {
                ErrorHandler.Instance.LogError("win_ribbon_invalid", "Ribbon:Set:Action " + key + " invalid");
                return;
            }
            binding.AddOrUpdate(getIdFromKey(key) + "?" + getFunctionFromKey(key), predicate, (k, v) =>
            {
                v = predicate;
                return predicate;
            });
        }

        /// <summary>
        /// A missing key logs and yields an empty string. A stored non-string value makes the cast
        /// throw to the caller.
        /// </summary>
        public void GetAttribute(string key, out string val)
        {
            object ret;
            if (Instance.binding.TryGetValue(key, out ret))
            {
                val = (String)ret;
            }
            else
            {
                val = "";
                ErrorHandler.Instance.LogError("win_ribbon_invalid", "string:" + key + " is not in map");
            }
        }


        /// <summary>
        /// A missing key yields true, which is why GetEnabled and GetVisible default to enabled and
        /// visible.
        /// </summary>
        public void GetAttribute(string key, out bool val)
        {
            object ret;
            if (Instance.binding.TryGetValue(key, out ret))
            {
                val = (Boolean)ret;
            }
            else
            {
                val = true;
                ErrorHandler.Instance.LogError("win_ribbon_invalid", "bool:" + key + " is not in map");
            }
        }

        public void GetAttribute(string key, out Bitmap image)
        {
            object ret;
            if (Instance.binding.TryGetValue(key, out ret))
            {
                image = (Bitmap)ret;
            }
            else
            {
                image = new Bitmap("");
                ErrorHandler.Instance.LogError("win_ribbon_invalid", "Bitmap:" + key + " is not in map");
            }
        }

        /// <summary>
        /// A missing key yields an empty delegate, so callers can invoke the result without a null
        /// check.
        /// </summary>
        public void GetAttribute(string key, out Action predicate)
        {
            object ret;
            if (Instance.binding.TryGetValue(key, out ret))
            {
                predicate = (Action)ret;
            }
            else
            {
                predicate = () => { };
                ErrorHandler.Instance.LogError("win_ribbon_invalid", "Action:" + key + " is not in map");
            }
        }


        /// <summary>
        /// Invalidates the whole ribbon so that Office calls every control callback again; failures
        /// go to handleException.
        /// </summary>
        public void Update()
        {
            try
            {
                if (ribbonUI != null)
                {
                    ribbonUI.Invalidate();
                }
            }
            catch (Exception e)
            {
                handleException(e);
            }
        }

        /// <summary>
        /// Passes the tab id straight to Office; this does nothing until Load has stored ribbonUI.
        /// </summary>
        public void ActivateTab(string tabId)
        {
            try
            {
                if (ribbonUI != null)
                {
                    ribbonUI.ActivateTab(tabId);
                }
            }
            catch (Exception e)
            {
                handleException(e);
            }
        }
    }
}
