/*
 * Turns validated BSOD and notification commands into job responses by chaining F# function
 * objects, and defines a comparable record that holds a code and a date range. Each handler pulls
 * one value out of the JSON message. Option.toChoice turns a missing or invalid value into
 * FullErrorDetails, and Choice.bind passes a good value to the next continuation, so the first
 * failure ends the chain. The BSOD chain reads the header's Message object and its DateTime text,
 * parses the text as ISO 8601, and registers an analysis job. The notification chain reads Message
 * and its Type text, parses the body type, and registers a notification job. Each step copies the
 * same sender, interface and agent references into the next one it creates, and a registered job
 * is started by posting StartJob to the shared job processor agent.
 */
using System;
using FSharp.Data.Runtime;
using FSharp.Data.Runtime.BaseTypes;
using FSharpx.Control;
using Microsoft.FSharp.Core;
using static SydeVel.Workers.Helpers;

namespace SydeVel
{
  /// <summary>
  /// Functions for parsing the message into a structured job request, for error handling, and for building
  /// response messages.
  /// </summary>
  public static partial class MessageBuilder
  {
    #region Nested types

    internal sealed partial class BsodAnalyzeContinuation : FSharpFunc<DateTime, FSharpChoice<MessageBuilder.JobResponse, MessageErrorDetails.FullErrorDetails>>
    {
      /// <summary>
      /// This is the last BSOD step. It registers the analysis job for the parsed date and maps the
      /// registration result onto a JobResponse. All three outcomes are returned as Choice1Of2, so
      /// a failed registration reaches the caller as a JobError response and not as
      /// FullErrorDetails.
      /// </summary>
      public override FSharpChoice<MessageBuilder.JobResponse, MessageErrorDetails.FullErrorDetails> Invoke(DateTime dateTime)
      {
        // The analysis call is built from the stored sender and interface and then run by invoking
        // it with the job processor agent. Its RegistrationResponse is checked straight away,
        // before this method returns.
        RegistrationResponse response = BSOD.createBsodAnalyzeAsync(torritixSender, phobos, false, dateTime).Invoke(jobProcessor);

        RegistrationResponse.RegistrationError error = response as RegistrationResponse.RegistrationError;
        if (error != null)
        {
          // Only the second item of the error tuple, the text, goes into JobError. The first item
          // is dropped here.
          return FSharpChoice<MessageBuilder.JobResponse, MessageErrorDetails.FullErrorDetails>.NewChoice1Of2(MessageBuilder.JobResponse.NewJobError(error.Item.Item2));
        }

        RegistrationResponse.RegistrationSuccessDelayed delayed = response as RegistrationResponse.RegistrationSuccessDelayed;
        if (delayed != null)
        {
          // A delayed registration passes both items of its tuple unchanged into JobDelay, and no
          // StartJob is posted for it.
          return FSharpChoice<MessageBuilder.JobResponse, MessageErrorDetails.FullErrorDetails>.NewChoice1Of2(MessageBuilder.JobResponse.NewJobDelay(delayed.Item.Item1, delayed.Item.Item2));
        }

        // Any result that is neither an error nor a delayed result is cast to RegistrationSuccess.
        // A case outside these three would throw InvalidCastException at this cast.
        Guid jobId = ((RegistrationResponse.RegistrationSuccess)response).Item;
        // StartJob with the new id is posted to the agent before JobSuccess is returned, so the id
        // the caller receives belongs to a job whose start message is already queued.
        jobProcessor.Post(JobProcessor.JobProcessorInfo<object>.NewStartJob(jobId));
        return FSharpChoice<MessageBuilder.JobResponse, MessageErrorDetails.FullErrorDetails>.NewChoice1Of2(MessageBuilder.JobResponse.NewJobSuccess(jobId));
      }
    }

    /// <summary>
    /// This is the third BSOD step. It turns the DateTime text into a DateTime and hands it to
    /// BsodAnalyzeContinuation, which it builds from its own three references.
    /// </summary>
    [Serializable]
    internal sealed class ParseDateContinuation : FSharpFunc<string, FSharpChoice<MessageBuilder.JobResponse, MessageErrorDetails.FullErrorDetails>>
    {
      /// <summary>
      /// These references are carried along the chain unchanged and are only passed on to the next
      /// continuation.
      /// </summary>
      public FSharpFunc<IJsonDocument, Unit> torritixSender;
      public PhobosInterface.IPhobos phobos;
      public AutoCancelAgent<JobProcessor.JobProcessorInfo<object>> jobProcessor;

      internal ParseDateContinuation(FSharpFunc<IJsonDocument, Unit> torritixSender, PhobosInterface.IPhobos phobos, AutoCancelAgent<JobProcessor.JobProcessorInfo<object>> jobProcessor)
      {
        this.torritixSender = torritixSender;
        this.phobos = phobos;
        this.jobProcessor = jobProcessor;
      }

      /// <summary>
      /// When parseISO8601 gives None, Option.toChoice turns it into Choice2Of2 with InvalidValue
      /// and the message "Failed to parse DateTime value", and bind then skips the analysis step.
      /// For example, text that parseISO8601 rejects never reaches registration.
      /// </summary>
      public override FSharpChoice<MessageBuilder.JobResponse, MessageErrorDetails.FullErrorDetails> Invoke(string dateText)
      {
        return FSharpx.Choice.bind<DateTime, MessageBuilder.JobResponse, MessageErrorDetails.FullErrorDetails>(
          new MessageBuilder.BsodAnalyzeContinuation(torritixSender, phobos, jobProcessor),
          Option.toChoice<DateTime, MessageErrorDetails.FullErrorDetails>(
            StringUtil.parseISO8601(dateText),
            MessageErrorDetails.FullErrorDetails.NewErrorDesc(MessageErrorDetails.ErrorNumber.InvalidValue, "Failed to parse DateTime value", false)));
      }
    }

    /// <summary>
    /// This is the second BSOD step. It reads the DateTime property of the Message object as a
    /// string.
    /// </summary>
    [Serializable]
    internal sealed class ReadDateTimeContinuation : FSharpFunc<IJsonDocument, FSharpChoice<MessageBuilder.JobResponse, MessageErrorDetails.FullErrorDetails>>
    {
      public FSharpFunc<IJsonDocument, Unit> torritixSender;
      public PhobosInterface.IPhobos phobos;
      public AutoCancelAgent<JobProcessor.JobProcessorInfo<object>> jobProcessor;

      internal ReadDateTimeContinuation(FSharpFunc<IJsonDocument, Unit> torritixSender, PhobosInterface.IPhobos phobos, AutoCancelAgent<JobProcessor.JobProcessorInfo<object>> jobProcessor)
      {
        this.torritixSender = torritixSender;
        this.phobos = phobos;
        this.jobProcessor = jobProcessor;
      }

      /// <summary>
      /// A None from either the property lookup or ConvertString becomes the same InvalidArguments
      /// error. This keeps an absent value apart from present text that will not parse, which the
      /// next step reports as InvalidValue.
      /// </summary>
      public override FSharpChoice<MessageBuilder.JobResponse, MessageErrorDetails.FullErrorDetails> Invoke(IJsonDocument message)
      {
        return FSharpx.Choice.bind<string, MessageBuilder.JobResponse, MessageErrorDetails.FullErrorDetails>(
          new MessageBuilder.ParseDateContinuation(torritixSender, phobos, jobProcessor),
          Option.toChoice<string, MessageErrorDetails.FullErrorDetails>(
            JsonRuntime.ConvertString("", JsonRuntime.TryGetPropertyUnpacked(message, "DateTime")),
            MessageErrorDetails.FullErrorDetails.NewErrorDesc(MessageErrorDetails.ErrorNumber.InvalidArguments, "DateTime object was unexpectedly empty", false)));
      }
    }

    /// <summary>
    /// This is the entry point for a validated BSOD command. Unlike the later steps, it also holds
    /// the message header, because the Message object is read from it.
    /// </summary>
    [Serializable]
    internal sealed class BsodMessageHandler : FSharpFunc<MessageTypeHelpers.Validated.Incoming.BSOD.BsodCommand, FSharpChoice<MessageBuilder.JobResponse, MessageErrorDetails.FullErrorDetails>>
    {
      public FSharpFunc<IJsonDocument, Unit> torritixSender;
      public PhobosInterface.IPhobos phobos;
      public AutoCancelAgent<JobProcessor.JobProcessorInfo<object>> jobProcessor;
      public IJsonDocument header;

      internal BsodMessageHandler(FSharpFunc<IJsonDocument, Unit> torritixSender, PhobosInterface.IPhobos phobos, AutoCancelAgent<JobProcessor.JobProcessorInfo<object>> jobProcessor, IJsonDocument header)
      {
        this.torritixSender = torritixSender;
        this.phobos = phobos;
        this.jobProcessor = jobProcessor;
        this.header = header;
      }

      public override FSharpChoice<MessageBuilder.JobResponse, MessageErrorDetails.FullErrorDetails> Invoke(MessageTypeHelpers.Validated.Incoming.BSOD.BsodCommand messageKind)
      {
        // Tag 1 is logged as a details acknowledgement and answered at once with Ack, without
        // reading the header. Every other tag is handled as an analyze request.
        if (messageKind.Tag == 1)
        {
          Logger.Log.Info("Details ack received...");
          return FSharpChoice<MessageBuilder.JobResponse, MessageErrorDetails.FullErrorDetails>.NewChoice1Of2(MessageBuilder.JobResponse.Ack);
        }

        Logger.Log.Info("Analyze request received...");
        // Message is fetched packed as a JSON document, so ReadDateTimeContinuation can look up
        // its own properties in it. If the header has no Message property, the request fails with
        // InvalidArguments before any date is read.
        return FSharpx.Choice.bind<IJsonDocument, MessageBuilder.JobResponse, MessageErrorDetails.FullErrorDetails>(
          new MessageBuilder.ReadDateTimeContinuation(torritixSender, phobos, jobProcessor),
          Option.toChoice<IJsonDocument, MessageErrorDetails.FullErrorDetails>(
            JsonRuntime.TryGetPropertyPacked(header, "Message"),
            MessageErrorDetails.FullErrorDetails.NewErrorDesc(MessageErrorDetails.ErrorNumber.InvalidArguments, "Message object was unexpectedly empty", false)));
      }
    }

    /// <summary>
    /// This is the last notification step. It registers a notification job for the parsed body type
    /// and maps the registration result exactly as the BSOD analysis step does.
    /// </summary>
    [Serializable]
    internal sealed class NotificationBodyHandler : FSharpFunc<MessageTypeHelpers.MessageBodyType, FSharpChoice<MessageBuilder.JobResponse, MessageErrorDetails.FullErrorDetails>>
    {
      public FSharpFunc<IJsonDocument, Unit> torritixSender;
      public PhobosInterface.IPhobos phobos;
      /// <summary>
      /// Unlike the BSOD chain, the notification chain also carries the telemetry sender and the
      /// init-settings and TTL agents. This file passes them only to createNotificationsAsync.
      /// </summary>
      public FSharpFunc<PhobosTelemetry.TelemetryHelper.TelemetryMsgs, Unit> telemetrySend;
      public AutoCancelAgent<JobProcessor.JobProcessorInfo<object>> jobProcessor;
      public AutoCancelAgent<MessageInitSettings.InitSettingsData> jobInitSettings;
      public AutoCancelAgent<LifetimeState.TTLAction> enumTTL;

      internal NotificationBodyHandler(FSharpFunc<IJsonDocument, Unit> torritixSender, PhobosInterface.IPhobos phobos, FSharpFunc<PhobosTelemetry.TelemetryHelper.TelemetryMsgs, Unit> telemetrySend, AutoCancelAgent<JobProcessor.JobProcessorInfo<object>> jobProcessor, AutoCancelAgent<MessageInitSettings.InitSettingsData> jobInitSettings, AutoCancelAgent<LifetimeState.TTLAction> enumTTL)
      {
        this.torritixSender = torritixSender;
        this.phobos = phobos;
        this.telemetrySend = telemetrySend;
        this.jobProcessor = jobProcessor;
        this.jobInitSettings = jobInitSettings;
        this.enumTTL = enumTTL;
      }

      public override FSharpChoice<MessageBuilder.JobResponse, MessageErrorDetails.FullErrorDetails> Invoke(MessageTypeHelpers.MessageBodyType bodyType)
      {
        Logger.Log.Info("Notification Get body type is '{0}'", bodyType);
        // Only tag 1 of MessageBodyType turns this flag on. Every other body type registers with
        // it false.
        bool isSecondBodyType = bodyType.Tag == 1;
        // The registration function is built with the fixed false flag and the body-type flag,
        // then run by invoking it with the job processor agent.
        RegistrationResponse response = Workers.Notifications.createNotificationsAsync(torritixSender, phobos, false, isSecondBodyType, telemetrySend, jobInitSettings, enumTTL).Invoke(jobProcessor);

        RegistrationResponse.RegistrationError error = response as RegistrationResponse.RegistrationError;
        if (error != null)
        {
          // As in the BSOD path, a registration error still comes back as a Choice1Of2 JobError
          // that carries only the error text.
          return FSharpChoice<MessageBuilder.JobResponse, MessageErrorDetails.FullErrorDetails>.NewChoice1Of2(MessageBuilder.JobResponse.NewJobError(error.Item.Item2));
        }

        RegistrationResponse.RegistrationSuccessDelayed delayed = response as RegistrationResponse.RegistrationSuccessDelayed;
        if (delayed != null)
        {
          return FSharpChoice<MessageBuilder.JobResponse, MessageErrorDetails.FullErrorDetails>.NewChoice1Of2(MessageBuilder.JobResponse.NewJobDelay(delayed.Item.Item1, delayed.Item.Item2));
        }

        // This is the same cast as in the BSOD step: a response that is neither an error nor
        // delayed must be RegistrationSuccess, or the cast throws.
        Guid jobId = ((RegistrationResponse.RegistrationSuccess)response).Item;
        // Posting StartJob here is what starts the notification job; a JobDelay result never
        // reaches this line.
        jobProcessor.Post(JobProcessor.JobProcessorInfo<object>.NewStartJob(jobId));
        return FSharpChoice<MessageBuilder.JobResponse, MessageErrorDetails.FullErrorDetails>.NewChoice1Of2(MessageBuilder.JobResponse.NewJobSuccess(jobId));
      }
    }

    /// <summary>
    /// This is the third notification step. parseMessageBodyType already returns a Choice, so its
    /// own error is passed through unchanged, and no error is created here.
    /// </summary>
    [Serializable]
    internal sealed class ParseBodyTypeContinuation : FSharpFunc<string, FSharpChoice<MessageBuilder.JobResponse, MessageErrorDetails.FullErrorDetails>>
    {
      public FSharpFunc<IJsonDocument, Unit> torritixSender;
      public PhobosInterface.IPhobos phobos;
      public FSharpFunc<PhobosTelemetry.TelemetryHelper.TelemetryMsgs, Unit> telemetrySend;
      public AutoCancelAgent<JobProcessor.JobProcessorInfo<object>> jobProcessor;
      public AutoCancelAgent<MessageInitSettings.InitSettingsData> jobInitSettings;
      public AutoCancelAgent<LifetimeState.TTLAction> enumTTL;

      internal ParseBodyTypeContinuation(FSharpFunc<IJsonDocument, Unit> torritixSender, PhobosInterface.IPhobos phobos, FSharpFunc<PhobosTelemetry.TelemetryHelper.TelemetryMsgs, Unit> telemetrySend, AutoCancelAgent<JobProcessor.JobProcessorInfo<object>> jobProcessor, AutoCancelAgent<MessageInitSettings.InitSettingsData> jobInitSettings, AutoCancelAgent<LifetimeState.TTLAction> enumTTL)
      {
        this.torritixSender = torritixSender;
        this.phobos = phobos;
        this.telemetrySend = telemetrySend;
        this.jobProcessor = jobProcessor;
        this.jobInitSettings = jobInitSettings;
        this.enumTTL = enumTTL;
      }

      /// <summary>
      /// A successful parse reaches NotificationBodyHandler with all six references copied into it.
      /// </summary>
      public override FSharpChoice<MessageBuilder.JobResponse, MessageErrorDetails.FullErrorDetails> Invoke(string typeText)
      {
        return FSharpx.Choice.bind<MessageTypeHelpers.MessageBodyType, MessageBuilder.JobResponse, MessageErrorDetails.FullErrorDetails>(
          new MessageBuilder.NotificationBodyHandler(torritixSender, phobos, telemetrySend, jobProcessor, jobInitSettings, enumTTL),
          MessageTypeHelpers.parseMessageBodyType(typeText));
      }
    }

    /// <summary>
    /// This is the second notification step. It reads the Type property of the Message object as a
    /// string and fails with InvalidArguments when it is absent or is not turned into a string.
    /// </summary>
    [Serializable]
    internal sealed class ReadTypeContinuation : FSharpFunc<IJsonDocument, FSharpChoice<MessageBuilder.JobResponse, MessageErrorDetails.FullErrorDetails>>
    {
      public FSharpFunc<IJsonDocument, Unit> torritixSender;
      public PhobosInterface.IPhobos phobos;
      public FSharpFunc<PhobosTelemetry.TelemetryHelper.TelemetryMsgs, Unit> telemetrySend;
      public AutoCancelAgent<JobProcessor.JobProcessorInfo<object>> jobProcessor;
      public AutoCancelAgent<MessageInitSettings.InitSettingsData> jobInitSettings;
      public AutoCancelAgent<LifetimeState.TTLAction> enumTTL;

      internal ReadTypeContinuation(FSharpFunc<IJsonDocument, Unit> torritixSender, PhobosInterface.IPhobos phobos, FSharpFunc<PhobosTelemetry.TelemetryHelper.TelemetryMsgs, Unit> telemetrySend, AutoCancelAgent<JobProcessor.JobProcessorInfo<object>> jobProcessor, AutoCancelAgent<MessageInitSettings.InitSettingsData> jobInitSettings, AutoCancelAgent<LifetimeState.TTLAction> enumTTL)
      {
        this.torritixSender = torritixSender;
        this.phobos = phobos;
        this.telemetrySend = telemetrySend;
        this.jobProcessor = jobProcessor;
        this.jobInitSettings = jobInitSettings;
        this.enumTTL = enumTTL;
      }

      public override FSharpChoice<MessageBuilder.JobResponse, MessageErrorDetails.FullErrorDetails> Invoke(IJsonDocument messageBody)
      {
        return FSharpx.Choice.bind<string, MessageBuilder.JobResponse, MessageErrorDetails.FullErrorDetails>(
          new MessageBuilder.ParseBodyTypeContinuation(torritixSender, phobos, telemetrySend, jobProcessor, jobInitSettings, enumTTL),
          Option.toChoice<string, MessageErrorDetails.FullErrorDetails>(
            JsonRuntime.ConvertString("", JsonRuntime.TryGetPropertyUnpacked(messageBody, "Type")),
            MessageErrorDetails.FullErrorDetails.NewErrorDesc(MessageErrorDetails.ErrorNumber.InvalidArguments, "Type object was unexpectedly empty", false)));
      }
    }

    /// <summary>
    /// This is the entry point for a validated notification command. It reads the Message object
    /// from the header it holds and starts the Type and body-type chain.
    /// </summary>
    [Serializable]
    internal sealed class NotificationGetHandler : FSharpFunc<MessageTypeHelpers.Validated.Incoming.Notification.NotificationCommand, FSharpChoice<MessageBuilder.JobResponse, MessageErrorDetails.FullErrorDetails>>
    {
      public FSharpFunc<IJsonDocument, Unit> torritixSender;
      public PhobosInterface.IPhobos phobos;
      public FSharpFunc<PhobosTelemetry.TelemetryHelper.TelemetryMsgs, Unit> telemetrySend;
      public AutoCancelAgent<JobProcessor.JobProcessorInfo<object>> jobProcessor;
      public AutoCancelAgent<MessageInitSettings.InitSettingsData> jobInitSettings;
      public AutoCancelAgent<LifetimeState.TTLAction> enumTTL;
      public IJsonDocument header;

      internal NotificationGetHandler(FSharpFunc<IJsonDocument, Unit> torritixSender, PhobosInterface.IPhobos phobos, FSharpFunc<PhobosTelemetry.TelemetryHelper.TelemetryMsgs, Unit> telemetrySend, AutoCancelAgent<JobProcessor.JobProcessorInfo<object>> jobProcessor, AutoCancelAgent<MessageInitSettings.InitSettingsData> jobInitSettings, AutoCancelAgent<LifetimeState.TTLAction> enumTTL, IJsonDocument header)
      {
        this.torritixSender = torritixSender;
        this.phobos = phobos;
        this.telemetrySend = telemetrySend;
        this.jobProcessor = jobProcessor;
        this.jobInitSettings = jobInitSettings;
        this.enumTTL = enumTTL;
        this.header = header;
      }

      public override FSharpChoice<MessageBuilder.JobResponse, MessageErrorDetails.FullErrorDetails> Invoke(MessageTypeHelpers.Validated.Incoming.Notification.NotificationCommand request)
      {
        Logger.Log.Info("Notification Get received");
        // If the header has no Message property, this gives InvalidArguments, as in the BSOD
        // entry, and nothing further runs.
        return FSharpx.Choice.bind<IJsonDocument, MessageBuilder.JobResponse, MessageErrorDetails.FullErrorDetails>(
          new MessageBuilder.ReadTypeContinuation(torritixSender, phobos, telemetrySend, jobProcessor, jobInitSettings, enumTTL),
          Option.toChoice<IJsonDocument, MessageErrorDetails.FullErrorDetails>(
            JsonRuntime.TryGetPropertyPacked(header, "Message"),
            MessageErrorDetails.FullErrorDetails.NewErrorDesc(MessageErrorDetails.ErrorNumber.InvalidArguments, "Message object was unexpectedly empty", false)));
      }
    }

    [System.Serializable]
    [Microsoft.FSharp.Core.CompilationMappingAttribute(Microsoft.FSharp.Core.SourceConstructFlags.ObjectType)]
    public sealed partial class SLCData : System.IEquatable<MessageBuilder.SLCData>, System.Collections.IStructuralEquatable, System.IComparable<MessageBuilder.SLCData>, System.IComparable, System.Collections.IStructuralComparable
    {
      /// <summary>
      /// This holds the value exposed by SLC and is set by the constructor.
      /// </summary>
      internal string CodeText;

      public string SLC
      {
        get { return CodeText; }
      }

      public System.DateTime StartDate { get; }

      public System.DateTime EndDate { get; }

      /// <summary>
      /// The record is formatted through F# structured printing with the %+A pattern.
      /// </summary>
      public override string ToString()
      {
        return Microsoft.FSharp.Core.ExtraTopLevelOperators.PrintFormatToString<Microsoft.FSharp.Core.FSharpFunc<MessageBuilder.SLCData, string>>(new Microsoft.FSharp.Core.PrintfFormat<Microsoft.FSharp.Core.FSharpFunc<MessageBuilder.SLCData, string>, Microsoft.FSharp.Core.Unit, string, string, MessageBuilder.SLCData>("%+A")).Invoke(this);
      }

      /// <summary>
      /// Compares SLC first with ordinal string comparison, then StartDate, then EndDate, and
      /// returns the first non-zero result. For example, SLC "A" against "B" gives a negative value
      /// from CompareOrdinal, and the dates are never looked at. Callers should rely only on the
      /// sign, since CompareOrdinal can return any magnitude.
      /// </summary>
      public int CompareTo(MessageBuilder.SLCData obj)
      {
        if (this != null)
        {
          if (obj != null)
          {
            int num;
            num = System.String.CompareOrdinal(this.SLC, obj.SLC);
            if (num < 0)
            {
              return num;
            }
            else
            {
              if (num > 0)
              {
                return num;
              }
              else
              {
                int num0000;
                num0000 = Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<System.DateTime>(Microsoft.FSharp.Core.LanguagePrimitives.GenericComparer, this.StartDate, obj.StartDate);
                if (num0000 < 0)
                {
                  return num0000;
                }
                else
                {
                  if (num0000 > 0)
                  {
                    return num0000;
                  }
                  else
                  {
                    return Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<System.DateTime>(Microsoft.FSharp.Core.LanguagePrimitives.GenericComparer, this.EndDate, obj.EndDate);
                  }
                }
              }
            }
          }
          else
          {
            // A null argument counts as smaller, so any instance compares greater than null.
            return 1;
          }
        }
        else
        {
          if (obj != null)
          {
            return -1;
          }
          else
          {
            return 0;
          }
        }
      }

      /// <summary>
      /// The argument is cast first, so a non-null object of another type throws
      /// InvalidCastException. A null argument goes to the typed overload and gives 1.
      /// </summary>
      public int CompareTo(object obj)
      {
        return this.CompareTo((MessageBuilder.SLCData)obj);
      }

      /// <summary>
      /// The fields are compared in the same order as in the typed CompareTo, but the two date
      /// comparisons use the supplied comparer. SLC is still compared ordinally and does not use
      /// comp. The cast runs before any comparison, so a wrong argument type throws first.
      /// </summary>
      public int CompareTo(object obj, System.Collections.IComparer comp)
      {
        MessageBuilder.SLCData _unboxPostedArg = (MessageBuilder.SLCData)obj;
        if (this != null)
        {
          if ((MessageBuilder.SLCData)obj != null)
          {
            int num;
            num = System.String.CompareOrdinal(this.SLC, _unboxPostedArg.SLC);
            if (num < 0)
            {
              return num;
            }
            else
            {
              if (num > 0)
              {
                return num;
              }
              else
              {
                int num0000;
                num0000 = Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<System.DateTime>(comp, this.StartDate, _unboxPostedArg.StartDate);
                if (num0000 < 0)
                {
                  return num0000;
                }
                else
                {
                  if (num0000 > 0)
                  {
                    return num0000;
                  }
                  else
                  {
                    return Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<System.DateTime>(comp, this.EndDate, _unboxPostedArg.EndDate);
                  }
                }
              }
            }
          }
          else
          {
            return 1;
          }
        }
        else
        {
          if ((MessageBuilder.SLCData)obj != null)
          {
            return -1;
          }
          else
          {
            return 0;
          }
        }
      }

      /// <summary>
      /// Mixes the field hashes in the order EndDate, StartDate, SLC. Each step adds the constant,
      /// the field hash, and the running value shifted left by 6 and right by 2. Starting from 0,
      /// the first step leaves num equal to the constant plus the EndDate hash. A null SLC adds 0.
      /// Any field added to Equals must also be mixed in here, or equal records could hash
      /// differently.
      /// </summary>
      public int GetHashCode(System.Collections.IEqualityComparer comp)
      {
        if (this != null)
        {
          int num;
          num = 0;
          num = -1640531527 + (Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<System.DateTime>(comp, this.EndDate) + ((num << 6) + (num >> 2)));
          num = -1640531527 + (Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<System.DateTime>(comp, this.StartDate) + ((num << 6) + (num >> 2)));
          num = -1640531527 + (((System.Object)this.SLC != null ? this.SLC.GetHashCode() : 0) + ((num << 6) + (num >> 2)));
          return num;
        }
        else
        {
          return 0;
        }
      }

      /// <summary>
      /// The date hashes use F#'s generic equality comparer.
      /// </summary>
      public sealed override int GetHashCode()
      {
        return GetHashCode(Microsoft.FSharp.Core.LanguagePrimitives.GenericEqualityComparer);
      }

      /// <summary>
      /// Two records are equal only when the other object is an SLCData with the same SLC text and
      /// equal start and end dates under comp. SLC uses ordinal String.Equals, so two null codes
      /// count as equal, and an object of any other type gives false.
      /// </summary>
      public bool Equals(object obj, System.Collections.IEqualityComparer comp)
      {
        if (this != null)
        {
          MessageBuilder.SLCData that = obj as MessageBuilder.SLCData;
          if (that != null)
          {
            if (System.String.Equals(this.SLC, that.SLC))
            {
              if (Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<System.DateTime>(comp, this.StartDate, that.StartDate))
              {
                return Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<System.DateTime>(comp, this.EndDate, that.EndDate);
              }
              else
              {
                return false;
              }
            }
            else
            {
              return false;
            }
          }
          else
          {
            return false;
          }
        }
        else
        {
          // This branch runs only when the instance itself is null, in which case only a null
          // argument counts as equal.
          return obj == null;
        }
      }

      /// <summary>
      /// The code is stored in CodeText, which SLC returns. The two dates go into get-only
      /// properties, so they cannot change after construction.
      /// </summary>
      public SLCData(string sLC, System.DateTime startDate, System.DateTime endDate)
      {
        this.CodeText = sLC;
        this.StartDate = startDate;
        this.EndDate = endDate;
      }
    }

    #endregion
  }
}
