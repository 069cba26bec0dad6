using System;
using System.Linq;
using log4net;
using log4net.Appender;

namespace Calranex.UnityConnection.ClientWebRedirector
{
	/// <summary>
	/// Static wrapper over log4net, configured from web.config at application start
	/// </summary>
	public static class Log
	{
		private static readonly ILog _log = LogManager.GetLogger("ClientWebRedirector");

		public static void Debug(string pMessage) { _log.Debug(pMessage); }
		public static void Info(string pMessage) { _log.Info(pMessage); }
		public static void Warn(string pMessage) { _log.Warn(pMessage); }
		public static void Warn(string pMessage, Exception pException) { _log.Warn(pMessage, pException); }
		public static void Error(string pMessage) { _log.Error(pMessage); }

		/// <summary>
		/// The file the configured file appender writes to - blank if there is none
		/// </summary>
		public static string CurrentLogFileName()
		{
			FileAppender oAppender = LogManager.GetRepository().GetAppenders().OfType<FileAppender>().FirstOrDefault();
			return oAppender == null ? "" : oAppender.File;
		}
	}
}
