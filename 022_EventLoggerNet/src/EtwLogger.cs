/*
 * Sends formatted log messages to a native event-writing function, filtered by a severity
 * threshold read from the 32-bit LocalMachine registry view. WriteLog formats the message, creates
 * the shared instance on first use, and discards any exception thrown inside.
 */
using System;
using System.Runtime.InteropServices;
using EventLogger.Net;
using Microsoft.Win32;

namespace EventLogger.Net
{
	public sealed class EtwLogger
	{
		/// <summary>
		/// Ordered from most to least severe, since filtering compares these ordinal values.
		/// </summary>
		public enum Level
		{
			Critical,
			Error,
			Warning,
			Info,
			Verbose
		}

		private static EtwLogger theLogger;

		private readonly bool isEnabled;

		private readonly Level maxLevel;


		public static void WriteLog(Level requestLevel, string formatMsg, params object[] args)
		{

			try
			{
				GetInstance()._writeLog(requestLevel, string.Format(formatMsg, args));
			}
			catch (Exception e)
			{
				// eat the exception
			}
		}

		private EtwLogger()
		{
			using (var localMachine = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32))
			{
				using (var subkey = localMachine.OpenSubKey(@"Software\Evritra\SmartStandby"))
				{
					object value = subkey?.GetValue("LogLevel");
					// Maps LogLevel: missing or 2 gives Info, 0 disables, 1 gives Warning, any
					// other integer gives Verbose.
					if ((value == null) || (int)value == 2) // default setting
					{
						isEnabled = true;
						maxLevel = Level.Info;
					}
					else if ((int)value == 0)
					{
						// maxLevel keeps its default, Critical, but is ignored while disabled.
						isEnabled = false;
					}
					else if ((int)value == 1)
					{
						isEnabled = true;
						maxLevel = Level.Warning;
					}
					else
					{
						isEnabled = true;
						maxLevel = Level.Verbose;
					}
				}
			}
		}

		internal static class NativeMethods
		{
			[DllImport("EventLogger.dll", EntryPoint = "MyEventWrite", CharSet = CharSet.Unicode)]
			public static extern void MyEventWrite(int providerId, Level level, string msg);
		}

		private static EtwLogger GetInstance()
		{
			// The registry is read once, so later LogLevel changes need a new instance.
			if (theLogger == null)
				theLogger = new EtwLogger();
			return theLogger;
		}

		private void _writeLog(Level requestLevel, string msg)
		{
			// By prepending our app name it makes it easier to filter out our ETW events later.
			string _msg = string.Format("{0}: {1}", AppDomain.CurrentDomain.FriendlyName, msg);

			// For example, with maxLevel Warning (2), Error (1) is written and Info (3) is
			// dropped.
			if(isEnabled && requestLevel <= maxLevel)
				NativeMethods.MyEventWrite(1, requestLevel, _msg);
		}
	}
}
