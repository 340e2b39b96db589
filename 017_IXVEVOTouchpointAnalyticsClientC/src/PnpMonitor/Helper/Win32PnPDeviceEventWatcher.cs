using System;
using System.Management;
using log4net;

namespace IXVEVO.TouchpointAnalyticsClient.Commons.PnpMonitor.Helper
{
	/// <summary>
	/// Class representation for Plug and Play device watcher
	/// </summary>
	public class Win32PnPDeviceEventWatcher : IDisposable
	{
		/// <summary>
		/// Logger
		/// </summary>
		private static ILog LOG = LogManager.GetLogger(typeof(Win32PnPDeviceEventWatcher));

		/// <summary>
		/// Event query.
		/// Ex: SELECT * FROM Win32_DeviceChangeEvent WHERE EventType = 2
		/// </summary>
		/// <param name="query">Query</param>
		public Win32PnPDeviceEventWatcher(string query) : this(new EventQuery(query))
		{
		}

		/// <summary>
		/// Event query
		/// </summary>
		/// <param name="eventQuery"></param>
		public Win32PnPDeviceEventWatcher(EventQuery eventQuery)
		{
			_eventWatcher = new ManagementEventWatcher(eventQuery);
		}

		/// <summary>
		/// True, When device added and start event method call success
		/// </summary>
		private bool _eventRegister = false;

		/// <summary>
		/// Management event watcher object
		/// </summary>
		private ManagementEventWatcher _eventWatcher;

		/// <summary>
		/// Check whether device add event register or not
		/// </summary>
		public virtual bool EventRegistered
		{
			get { return _eventRegister; }
		}

		/// <summary>
		/// To un-register listen event
		/// </summary>
		/// <param name="deviceAddHandler">Event handler</param>
		/// <returns>True, On success</returns>
		public virtual bool UnRegisterEvent(EventArrivedEventHandler deviceAddHandler)
		{
			try
			{
				if (!_eventRegister)
				{
					LOG.Debug("Event already not registered. Skip un-register..!!");
					return true;
				}
				// Handlers are matched by delegate equality, so passing the same handler used at
				// registration removes it.
				_eventWatcher.EventArrived -= deviceAddHandler;
				_eventRegister = false;
			}
			catch (Exception)
			{
				//NOP
			}

			// Returns the inverse of the flag, so true here means the handler was removed; false means the
			// removal threw before the flag was cleared.
			return !_eventRegister;
		}

		/// <summary>
		/// To register the event
		/// </summary>
		/// <param name="deviceAddHandler">Event handler</param>
		/// <returns>True, On success</returns>
		public virtual bool RegisterEvent(EventArrivedEventHandler deviceAddHandler)
		{
			try
			{
				if (_eventRegister)
				{
					LOG.Debug("Event already registered. Skip re-register..!!");
					return _eventRegister;
				}
				// Only one handler can be attached; a second RegisterEvent call with a different
				// handler is ignored while the flag is set.
				_eventWatcher.EventArrived += deviceAddHandler;
				_eventRegister = true;
			}
			catch (Exception)
			{
				//NOP
			}

			return _eventRegister;
		}

		/// <summary>
		/// To start the event listen process
		/// </summary>
		/// <returns>True, on success</returns>
		public virtual bool StartEvent()
		{
			try
			{
				if (!_eventRegister)
				{
					// Starting without a handler is treated as a caller error and rethrown, unlike
					// WMI failures, which only return false.
					throw new EventNotRegisterException("Device Add event is not register.");
				}

				_eventWatcher.Start();
				return true;
			}
			catch (EventNotRegisterException ex)
			{
				// Rethrowing with "throw ex" resets the stack trace to this method.
				throw ex;
			}
			catch (Exception)
			{
				//NOP
			}

			return false;
		}

		/// <summary>
		/// Stop the event listen process
		/// </summary>
		/// <returns>True, when success</returns>
		public virtual bool StopEvent()
		{
			try
			{
				// Stop is attempted even if never started; any exception, including after Dispose,
				// yields false.
				_eventWatcher.Stop();
				return true;
			}
			catch (Exception)
			{
				//NOP
			}

			return false;
		}

		public void Dispose()
		{
			// After Dispose the watcher is null, so further Register, Start or Stop calls fail
			// inside their catch blocks and return false.
			_eventWatcher.Dispose();
			_eventWatcher = null;
			_eventRegister = false;
		}
	}
}
