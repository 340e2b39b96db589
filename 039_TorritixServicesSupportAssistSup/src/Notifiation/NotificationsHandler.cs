/*
 * Handles notification traffic from PcDr that reaches it through the workflow engine.
 * ConnectToPCDR runs only when the experimental monitor-system feature is on; it starts the PcDr
 * connection and enumeration with a get-notification request built by HardwareNotification, marked
 * Force or Default from the incoming header status. Ack only logs which reply is awaited, and
 * Action passes a queued notification id to the notification processor. Complete first clears a
 * pending PcDr notification callback and sends an ack if one is requested. When the message
 * carries an ID, it records a click on that take-over notification, asks the workflow engine to
 * show take-over notifications and writes a click-feed entry. The private save path turns a JSON
 * notification array into take-over records, stores them and can push a toast for each.
 */
using Torritix.Services.SupportAssist.DomainModel;
using Torritix.Services.SupportAssist.Logger;
using Torritix.Services.SupportAssist.Notification;
using Torritix.Services.SupportAssist.SupportAssistAgentCore;
using Torritix.Services.SupportAssist.SupportAssistHandlers.DiagnosticManager;
using Torritix.Services.SupportAssist.SupportAssistHandlers.ScanController;
using Torritix.Services.SupportAssist.SupportAssistUtilities.Utilities;
using Torritix.Services.SupportAssist.UtilityFiles;
using Torritix.Services.SupportAssist.WorkflowEngine;
using Torritix.Services.SupportAssist.WorkflowEngine.Handler;
using Unity;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Torritix.Services.SupportAssist.SupportAssistHandlers.Notifiation
{
	public class NotificationsHandler : BaseHandler, IRequestHandler, IAckHandler
	{
		#region Private Members

		/// <summary>
		/// One static logger is shared by every instance of the handler.
		/// </summary>
		private static readonly ILogger Logger = LogManager.GetLogger(typeof(NotificationsHandler));

		[Dependency]
		public IWorkflowEngineManager WorkflowEngineManager { get; set; }

		[Dependency]
		public IDiagnosticsManager PcDrScanManager { get; set; }

		[Dependency]
		public INotificationManager NotificationManager { get; set; }

		[Dependency]
		public INotificationProcessor NotificationProcessor { get; set; }

		#endregion Private Members
		#region Public Members
		public void ConnectToPCDR(BaseModel request)
		{
			// Any exception from the feature check or the handshake is logged and swallowed, so
			// the caller never sees it.
			try
			{
				// With the feature off, no handshake is sent and nothing is logged.
				if (!SupportAssistProcessor.IsFeatureAvailable(ESupportAssistFeatures.ExprimentalEnableMonitorSystem))
				{
					return;
				}

				Logger.Info("Handshaking message send to PcDr.");
				// The header status picks the notification type: true becomes Force and false
				// becomes Default, as built by HardwareNotification.
				PcDrScanManager.PcDrConnManager.InitializePcDrConnectionAndEnumeration(EnumerationRequestingPoint.OnServiceStart, HardwareNotification(request.MessageHeader.Status), false);
			}
			catch (Exception e)
			{
				Logger.Error("Exception occurred in while processing ConnectToPCDR request", e);
			}
		}

		public void Ack(BaseModel data)
		{
			try
			{
				// Messages without a payload, metadata or header are dropped silently.
				if (data == null || data.MetaData == null || data.MessageHeader == null)
				{
					return;
				}

				var command = data.MessageHeader.Command;

				switch (command)
				{
					case "Get":
						// The JobID is read only to be logged, and becomes an empty string when
						// the key is absent; commands other than Get and Complete fall through the
						// switch with no effect.
						if (DiagnosticsScanManager.ScanningInfo.BaseInfo.ScanningJobIdInformation != null && data.MessageHeader.Message != null)
						{
							var notificationScanJobId = data.MessageHeader.Message.ContainsKey("JobID") ? Convert.ToString(data.MessageHeader.Message["JobID"]) : string.Empty;
							Logger.Info(string.Format(("PcDr Notification job id updated to : {0}"), notificationScanJobId));
						}

						Logger.Info(string.Format(("Ack received from PCDr for Command = {0}, Waiting for Response message"), data.MessageHeader.Command.ToString()));
						break;

					case "Complete":
						Logger.Info(string.Format(("Ack received from PCDr for Command = {0}, Waiting for Complete message"), data.MessageHeader.Command.ToString()));
						break;
				}
			}
			catch (Exception exception)
			{
				Logger.Error("Exception occurred while processing Ack request ", exception);
			}
		}

		public void Action(BaseModel request)
		{
			// A missing header or message dictionary makes the call a no-op.
			if (request == null || request.MessageHeader == null || request.MessageHeader.Message == null)
			{
				return;
			}

			// The key must be present and its value non-null; the value is passed on as a string,
			// so a stored 42 becomes "42", along with the current pup-fix validity.
			if (request.MessageHeader.Message.ContainsKey(ENotification.NotificationQueueId.ToString()))
			{
				if (request.MessageHeader.Message[ENotification.NotificationQueueId.ToString()] != null)
				{
					var notificationId = request.MessageHeader.Message[ENotification.NotificationQueueId.ToString()];
					NotificationProcessor.ProcessNotificationAndGetPageName(notificationId.ToString(), DiagnosticsScanManager.ScanningInfo.BaseInfo.IsPupFixValid, true);
				}
			}
		}

		/// <summary>
		/// The callback flush runs before the null checks, so it happens even for messages that are
		/// otherwise ignored.
		/// </summary>
		public void Complete(BaseModel request)
		{
			//trigger the call back method to publish result of PcDr notification scan
			FlushPcDrNotificationCallbackMethod();

			if (request.MetaData == null || request.MessageHeader == null)
			{
				return;
			}

			if (request.MetaData.AckRequired)
			{
				// The acknowledgement call is not awaited, so the log line and the take-over
				// handling below run without waiting for it.
				WorkflowEngineManager.SendAcknowledgementAsync(request);
				Logger.Info($"Sent Ack for  MessageID-{request.MessageHeader.MessageID} and Command-{request.MessageHeader.Command}");
			}

			//To Show Click Notification Feed
			if (request.MessageHeader.Message.ContainsKey(EPCDrTakeOverNotification.ID.ToString()))
			{
				// The ID value is stringified; the Result value is used as the target URL and is
				// empty when its key is absent.
				string id = request.MessageHeader.Message[EPCDrTakeOverNotification.ID.ToString()].ToString();
				string targetUrl = request.MessageHeader.Message.ContainsKey(EPCDrTakeOverNotification.Result.ToString()) ? request.MessageHeader.Message[EPCDrTakeOverNotification.Result.ToString()].ToString() : string.Empty;
				TakeOverNotification notification = new TakeOverNotification()
				{
					NotificationID = id,
					ActionTaken = EActionTaken.Clicked,
					Category = ETakeOverNotification.PcDrSupplied
				};
				// The stored take-over record is marked Clicked before the show request is
				// dispatched.
				DataAccess.UpdateTakeOverNotification(notification);
				//Show Notifiaction
				var showRequest = new BaseModel
				{
					MetaData = new MetaData
					{
						MessageType = MessageType.Request,
						Target = ClientSource.WorkFlowEngine,
						Source = ClientSource.WorkFlowEngine,
						Version = "1.0.0.0",
						SequenceNumber = 0,
						AckRequired = false
					},
					MessageHeader = new MessageHeader
					{
						Command = CommandTable.TakeOverNotificationHandlerShow.Command,
						MessageID = CommandTable.TakeOverNotificationHandlerShow.MessageID,
					}
				};
				// The show request asks for no ack, carries no message dictionary, and uses the
				// workflow engine as both source and target.
				WorkflowEngineManager.Execute(showRequest);
				//ClickFeed
				var page = "Home";
				var pageSubSection = id;
				var details1 = targetUrl;
				var details2 = "NA";

				// Each click is logged as one feed entry: page "Home", section = notification id,
				// details1 = target URL, details2 = "NA", written together with device and
				// warranty details.
				var feedmodel = new ClickFeedLogs()
				{
					page = page,
					pageSection = pageSubSection,
					details1 = details1,
					details2 = details2,
				};

				NotificationUtility.GenerateClickFeedFileFromCore(new List<ClickFeedLogs>() { feedmodel }, DataAccess.GetDeviceDetails(), DataAccess.GetWarranty());
			}
		}

		#endregion Public Members

		#region Private Members

		/// <summary>
		/// Builds the get-notification request sent to Manageability with an ack required; its Type
		/// entry is Force when type is true and Default otherwise.
		/// </summary>
		private BaseModel HardwareNotification(bool type)
		{
			var request = new BaseModel()
			{
				MetaData = new MetaData()
				{
					Source = ClientSource.WorkFlowEngine,
					Target = ClientSource.Manageability,
					Version = "1.0.0.0",
					MessageType = MessageType.Request,
					AckRequired = true
				},
				MessageHeader = new MessageHeader()
				{
					Command = CommandTable.PcDrGetNotificationHandler.Command,
					MessageID = CommandTable.PcDrGetNotificationHandler.MessageID,
					Message = new Dictionary<string, dynamic>(),
				}
			};

			request.MessageHeader.Message.Add(ENotification.Type.ToString(), type ? ENotification.Force.ToString() : ENotification.Default.ToString());
			return request;
		}

		/// <summary>
		/// Reset the pcdr notification callback method's call back method in current scan manager instance.
		/// If the new notification is pushed from pcdr, then the new callback method would be set and would be resolved during callback request from pcdr
		/// </summary>
		private void FlushPcDrNotificationCallbackMethod()
		{
			// The stored callback is cleared only when the helper says it belongs to a PcDr
			// notification; any other pending callback stays in place.
			if (PcDrScanManager.PcDrNotificationHelper.VerifyCallbackMethodIsForPcDrNotification(PcDrScanManager.PcDrConnManager.CallBackModel))
			{
				PcDrScanManager.PcDrConnManager.CallBackModel = null;
				Logger.Info("Flushing of PcDr notification callback method is sucessfull.");
			}
		}

		/// <summary>
		/// Returns null when the Notifications key is absent or its value is null. The value is
		/// cast to JArray, Criticality goes through Enum.Parse and TriggerTime through
		/// Convert.ToDateTime, so an unknown criticality name or a bad date throws. Each item is
		/// stamped Open and PcDrSupplied, and File is read from the literal "URL" key.
		/// </summary>
		private List<TakeOverNotification> GetPcDrNotificationList(BaseModel request)
		{
			if (request.MessageHeader.Message.ContainsKey(EPCDrTakeOverNotification.Notifications.ToString()))
			{
				var messageDetails = request.MessageHeader.Message[EPCDrTakeOverNotification.Notifications.ToString()];

				if (messageDetails != null)
				{
					return ((JArray)messageDetails).Select(x => new TakeOverNotification()
					{
						NotificationID = Convert.ToString(x[EPCDrTakeOverNotification.ID.ToString()]),
						ShortText = Convert.ToString(x[EPCDrTakeOverNotification.ShortText.ToString()]),
						Title = Convert.ToString(x[EPCDrTakeOverNotification.Title.ToString()]),
						Criticality = (ETakeoverNotificationCriticality)Enum.Parse(typeof(ETakeoverNotificationCriticality), Convert.ToString(x[EPCDrTakeOverNotification.Criticality.ToString()])),
						TriggerTime = Convert.ToDateTime(x[EPCDrTakeOverNotification.TriggerTime.ToString()]),
						ActionTaken = EActionTaken.Open,
						Category = ETakeOverNotification.PcDrSupplied,
						File = Convert.ToString(x["URL"]),
						Type = Convert.ToString(x[EPCDrTakeOverNotification.Type.ToString()])
					}).ToList();
				}
			}
			return null;
		}

		/// <summary>
		/// Method to store the pcdr notifications details received to db.
		/// </summary>
		/// <param name="request">Request object containing details about pcdr notification saved to db.</param>
		private void SavePcDrNotification(BaseModel request)
		{
			try
			{
				var notificationList = GetPcDrNotificationList(request);
				// A null list and an empty list take the same path.
				if (notificationList == null || (notificationList != null && notificationList.Count <= 0))
				{
					// There are no new notifications , hence mark the existing ones to complete if any
					Logger.Info("No notifications from PcDr, hence mark the existing ones to complete, if any, and delete from WAC");
					// Each stored PcDr notification has its queue id converted to int and is
					// deleted from the notification manager before the take-over status is
					// updated.
					var existingPcDrNotificationsNotPushed = DataAccess.GetPcDrNotifications();
					foreach (var notification in existingPcDrNotificationsNotPushed)
					{
						NotificationManager.DeleteNotification(Convert.ToInt32(notification.QueueId));
					}

					DataAccess.UpdatePcDrTakeOverNotificationStatus();
					return;
				}

				Logger.Info("Saving pcdr notifications in db");
				// Existing PcDr take-over entries are checked and removed before the new batch is
				// saved.
				DataAccess.CheckAndRemovePcDrTakeOverNotification();

				foreach (var notification in notificationList)
				{
					// A take-over record is saved only when none with that id exists, while the
					// PcDr notification record is saved for every item.
					if (DataAccess.CheckTakeOverNotificationEntry(notification.NotificationID) == null)
					{
						DataAccess.SaveTakeoverNotification(notification);
					}

					DataAccess.SavePCdrNotification(notification);

					if (!SupportAssistProcessor.isToasterClickForPcDr)
					{
						//Show Notification
						NotificationManager.PushNotification(ENotificationName.PcDrNotification.ToString(), notification.NotificationID);
					}

					// The evaluation flag is set on every loop pass and also in the catch, so a
					// failure part-way still marks evaluation as done.
					SupportAssistProcessor.isTakeOverNotificationEvaluationDone = true;
				}
			}
			catch (Exception ex)
			{
				// Failures are logged at Info level with only the exception message.
				Logger.Info($"Exception occured while saving pcdr notification : {ex.Message}");
				SupportAssistProcessor.isTakeOverNotificationEvaluationDone = true;
			}
		}

		#endregion Private Helpers
	}
}
