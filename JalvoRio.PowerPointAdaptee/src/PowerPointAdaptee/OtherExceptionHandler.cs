/*
 * Static helpers for configuration trouble. One reports a corrupted-config error and tries to
 * delete the file named by its inner exception. The other reads the stored user email and returns
 * a placeholder string on any failure.
 */
using System;
using System.IO;
using System.Linq;
using System.Configuration;
using JalvoRio.ErrorHandling;

namespace JalvoRio.PowerPointAdaptee
{
    class OtherExceptionHandler
    {
        public static void FeeblyStruggleWhenConfigFileIsCorrupted(ConfigurationErrorsException cee)
        {
            ErrorHandler.Instance.HandleException(cee);

            try
            {
                // If the inner exception is not a ConfigurationErrorsException, the cast yields
                // null. The exception that follows is reported by the catch below rather than
                // thrown to the caller.
                File.Delete((cee.InnerException as ConfigurationErrorsException).Filename);                
            }
            catch (Exception e) 
            { 
                ErrorHandler.Instance.HandleException(e); 
            }
        }

        public static string getUserEmail()
        {
            try
            {
                Properties.Settings prefs = Properties.Settings.Default;
                return prefs.user_email;
            }
            catch (Exception)
            {
                return "{exception when getting email from config}";
            }
        }
    }
}
