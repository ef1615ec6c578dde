/*
 * Reports unexpected errors by writing them to the trace log and sending them to Airbrake through
 * one static client created on first use. The object overloads pass real exceptions to the main
 * handler and wrap anything else in a new Exception. Each notice's CGI data gets a nonzero
 * HRESULT, the caller's extra info and the shared airbrakeVars.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Runtime.InteropServices;

using SharpBrake;
using SharpBrake.Serialization;
using System.Diagnostics;

using JalvoRio.ErrorHandler.Properties;


namespace JalvoRio.ErrorHandler {
	public class GardaTro {
		/// <summary>
		/// Built once from airbrake_env and the api key setting; later changes to either don't
		/// reach it.
		/// </summary>
		static AirbrakeClient client;
		public static string airbrake_env = "unset";
		public static readonly List<AirbrakeVar> airbrakeVars = new List<AirbrakeVar>();
		public static string proxy = "";

		public static void HandleUnexpectedException(Exception e, Dictionary<string, string> extraInfo = null) {
			string extraString = "";

			extraString += e.ToString();
			// Pairs are joined as "key: value, key: value" and appended right after e.ToString()
			// with no separator.
			extraString += extraInfo == null ? "" : string.Join(", ", extraInfo.Select(pair => pair.Key + ": " + pair.Value));

			Trace.TraceError("An unexpected error occurred.\n"
				+ extraString + "\n");
			Trace.TraceError("Error StackTrace: {0}\n", e.StackTrace);
			Trace.TraceError("Env StackTrace: {0}\n", Environment.StackTrace);

			SendToAirbrake(e, extraInfo);
		}

		public static void HandleUnexpectedException(object e) {
			if (e is Exception) {
				HandleUnexpectedException((Exception)e);
				return;
			}
			SendToAirbrake(new Exception("Not an Exception object: " + e));
			Trace.TraceError("Not an Exception object: " + e);
		}

		public static void HandleUnexpectedException(object e, string message) {
			Trace.TraceError(message);
			HandleUnexpectedException(e);
		}

		private static void SendToAirbrake(Exception e, Dictionary<string, string> extraInfo = null) {
			try {
				if (client == null)
				{
					var config = new AirbrakeConfiguration();
					config.ApiKey = Settings.Default.api_key;
					config.EnvironmentName = GardaTro.airbrake_env;

					client = new AirbrakeClient(config);
				}

				// Only ExternalException carries an HRESULT; other exceptions give 0, so no
				// HRESULT entry is added.
				int errorCode = (e is ExternalException) ? ((ExternalException)e).ErrorCode : 0;

				var notice = client.builder.Notice(e);

				var cgiData = notice.Request.CgiData != null ? notice.Request.CgiData.ToList() : new List<AirbrakeVar>();
				if (errorCode != 0) {
					cgiData.Add(new AirbrakeVar("HRESULT", errorCode));
				}
				if (extraInfo != null) {
					foreach (var info in extraInfo) {
						cgiData.Add(new AirbrakeVar(info.Key, info.Value));
					}
				}

				cgiData.AddRange(airbrakeVars);

				notice.Request.CgiData = cgiData.ToArray();

				client.Send(notice, proxy);
			} catch (Exception okaySeriously) {
				Trace.TraceError("Well f");
				Trace.TraceError(okaySeriously.ToString());
			}
		}
	}
}
