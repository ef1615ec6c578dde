using System;

namespace JalvoRio.PowerPointAddIn
{
	/// <summary>
	/// COM message filter that retries calls the host rejects because it is busy.
	/// </summary>
	public class MessageFilter: IOleMessageFilter
	{
        public static bool Register()
        {
            IOleMessageFilter newFilter = new MessageFilter(); 
            IOleMessageFilter oldFilter = null; 
            return NativeMethods.CoRegisterMessageFilter(newFilter, out oldFilter) == 0;
        }

        public static bool Revoke()
        {
            IOleMessageFilter oldFilter = null;
            return NativeMethods.CoRegisterMessageFilter(null, out oldFilter) == 0;
        }

        int IOleMessageFilter.HandleInComingCall(int dwCallType, IntPtr hTaskCaller, int dwTickCount, IntPtr lpInterfaceInfo)  
        {  
            //Return the flag SERVERCALL_ISHANDLED.  
            return 0;  
        }

        // Thread call was rejected, so try again.  
        int IOleMessageFilter.RetryRejectedCall(IntPtr hTaskCallee, int dwTickCount, int dwRejectType)  
        {  
            // Only a retry-later rejection is retried; 99 asks COM to retry at once, and -1
            // cancels the call.
            if (dwRejectType == 2)
            // flag = SERVERCALL_RETRYLATER.  
            {  
                // Retry the thread call immediately if return >=0 &  
                // <100.  
                return 99;
            }
            // Too busy; cancel call.  
            return -1;  
        }

        int IOleMessageFilter.MessagePending(IntPtr hTaskCallee, int dwTickCount, int dwPendingType)  
        {  
            //Return the flag PENDINGMSG_WAITDEFPROCESS.  
            return 2;  
        }
    }
}
