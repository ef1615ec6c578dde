using System;
using System.Diagnostics;
using System.Text;
using System.Runtime.Remoting.Lifetime;

namespace JalvoRio.PowerPointAddIn
{

    // Because ISponsor is an interface and multiple inheritance is not supported,
    // the easiest way to implement a sponsor is to derive from MarshalByRefObject
    // and implement ISponsor.
    public sealed class ResourceSponsor : MarshalByRefObject, ISponsor
    {
        /// <summary>
        /// Every renewal extends the lease by a year, keeping sponsored remote objects alive while
        /// the add-in runs.
        /// </summary>
        public TimeSpan Renewal(ILease lease)
        {
            Trace.TraceInformation("Renew lease for object");
            return TimeSpan.FromDays(365);
        }

        /// <summary>
        /// A null lease means this sponsor itself never expires.
        /// </summary>
        public override object InitializeLifetimeService()
        {
            return null;
        }
    }

    class Util
    {
        private const string productName = "ProductName";
        
        /// <summary>
        /// True only when the first installed product whose name contains "JalvoRio" reports
        /// assignment type "1" (per machine); any failure or no match gives false.
        /// </summary>
        public static bool InstalledAsEveryone()
        {
            try
            {

                // 39 characters holds a braced product GUID plus the terminating null.
                StringBuilder sbProductGUID = new StringBuilder(39);

                int sumInstalledProducts = 0;
                const int MAXLEN = 1024;
                StringBuilder sbAssignmentType = new StringBuilder(MAXLEN);
                const int MAXLEN2 = 512;
                StringBuilder sbProductName = new StringBuilder(MAXLEN2);

                // The index is incremented after each call, so products are enumerated from 0
                // until the call returns nonzero.
                while (NativeMethods.MsiEnumProducts(sumInstalledProducts++, sbProductGUID) == 0)
                {
                    // Cleared so a failed lookup does not leave the previous product's name
                    // behind.
                    sbProductName.Clear();
                    int len = MAXLEN2;
                    NativeMethods.MsiGetProductInfo(sbProductGUID.ToString(), productName, sbProductName, ref len);
                    if (sbProductName.ToString().Contains("JalvoRio"))
                    {
                        // Buffer lengths are reset before each call because the call overwrites
                        // them.
                        int len2 = MAXLEN;
                        NativeMethods.MsiGetProductInfo(sbProductGUID.ToString(), "AssignmentType", sbAssignmentType, ref len2);

                        Console.WriteLine(String.Format("assignment type {0}: {1}", sbProductName, sbAssignmentType));
                        if (sbAssignmentType.Length > 0)
                        {
                            return sbAssignmentType[0] == '1';
                        }
                        else
                        {
                            return false;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
				ErrorHandling.ErrorHandler.Instance.LogError(ex);
			}
			return false;
		}
	}
}
