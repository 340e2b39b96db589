/*
 * Gathers process-level helpers around F# option values, where null stands for None. It reads a
 * build component from the executable's file version, builds the datastore and appstate paths, and
 * opens the appstate store. It also kills other matching processes, checks the locale variant, and
 * wraps observables and events so that a callback runs after each subscription.
 * checkOobeModeCompleted opens the appstate store, reads or writes a completion key in it, and
 * disposes the store on every exit path.
 */
using System;
using System.Diagnostics;
using System.Reflection;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Control;
using System.IO;
using System.Management;
using NLog;
using _Reaver.FS;
using datastore;
using PhobosTelemetry;

/// <summary>
/// Provides Helper method
/// </summary>
public static partial class Helper
{
  /// <summary>
  /// Appstate key whose presence alone records that OOBE completion was already confirmed;
  /// checkOobeModeCompleted writes it with the value "true" and later tests only whether it exists.
  /// </summary>
  public const string dbKeyOobeModeComplete = "zenrilin.oobe.previously.complete";

  public static FSharpOption<string> getBDID()
  {
    try {
      Assembly assembly = Assembly.GetExecutingAssembly();
      System.Diagnostics.FileVersionInfo fvi = System.Diagnostics.FileVersionInfo.GetVersionInfo(assembly.Location);
      string[] version = fvi.FileVersion.Split('.');
      if (null != version && version.Length == 4) {
        return FSharpOption<string>.Some(version[2]);
      }
      return null;
    }
    catch (Exception ex) {
      return null;
    }
  }

  /// <summary>
  /// Common 'Fuction' to create the datastore path.
  /// </summary>
  /// <returns>FSharpOption<string></returns>
  public static FSharpOption<string> datastorePath()
  {
    try
    {
      // Path.Combine only joins "datastore" onto the application data directory; nothing here
      // checks or creates the directory.
      return FSharpOption<string>.Some(Path.Combine(Common.Utilities.FSharp.AppPath.appDataDirectory, "datastore"));
    }
    catch (Exception ex)
    {
      Logger.Log.Error(ex, "Could not create datastorePath");
      return null;
    }
  }



  /// <summary>
  /// Common 'Function' to create the datastore DB path.
  /// </summary>
  /// <param name="filename">Database file name</param>
  /// <returns>FSharpOption<string></returns>
  public static FSharpOption<string> datastoreDBPath(string filename)
  {
    try
    {
      // Map appends filename only when datastorePath returned Some, so a failed base path passes
      // through as None after being logged once by datastorePath.
      return OptionModule.Map(FSharpFunc<string, string>.FromConverter(p => Path.Combine(p, filename)), datastorePath());
    }
    catch (Exception ex)
    {
      Logger.Log.Error(ex, "Could not create '" + filename + "' path");
      return null;
    }
  }



  /// <summary>
  /// Common 'Fuction' to open the appstate DB
  /// </summary>
  /// <returns>FSharpOption<datastore.AppStateDataStore></returns>
  public static FSharpOption<AppStateDataStore> openAppState()
  {
    // Bind hands the path to AppStateOpener, whose own option becomes the result, and a None path
    // skips opening. The caller owns the returned store and must dispose it, as
    // checkOobeModeCompleted does.
    return OptionModule.Bind<string, AppStateDataStore>(new AppStateOpener(), datastoreDBPath("appstate.db"));
  }



  /// <summary>
  /// Kill valid ZENRILIN processes except for this one running.
  /// </summary>
  public static void killValidZENRILINProcesses(FSharpFunc<TelemetryHelper.TelemetryMsgs, Unit> telemetrySend)
  {
    Logger.Log.Info("Attempting to kill all valid ZENRILIN processes");

    try
    {
      // The name match also returns this process, which the isNotCurrentProcess filter removes
      // below.
      Process[] runningProcess = Process.GetProcessesByName("ZENRILIN");

      // Reads right to left: isNotCurrentProcess drops this process, verifyProcess keeps only
      // processes it returns Some for, and each survivor's process tree is killed. The sequence is
      // lazy, so an exception from any kill stops the remaining ones and reaches the catch.
      SeqModule.Iterate(FSharpFunc<Process, Unit>.FromConverter(p =>
      {
        ProcessUtil.killProcessTree(Logger.Log, p.Id, p.ProcessName);
        return null;
      }), SeqModule.Choose(FSharpFunc<Process, FSharpOption<Process>>.FromConverter(verifyProcess), SeqModule.Choose(FSharpFunc<Process, FSharpOption<Process>>.FromConverter(isNotCurrentProcess), runningProcess)));

    }
    catch (Exception ex)
    {
      Logger.Log.Error(ex, "Error attempting to kill valid ZENRILIN processes");
      // While OOBE is not yet complete the failure is only logged and not sent as telemetry.
      if (!Helper.Win32.isInOobe()) {
        telemetrySend.Invoke(TelemetryHelper.TelemetryMsgs.NewPushExceptionDetails(new Tuple<Exception, string>(ex, "Error attempting to kill valid ZENRILIN processes")));
      }
    }
  }

  /// <summary>
  ///Check for Prom variant.
  /// </summary>
  public static bool isPromVariant()
  {
    var locale = Common.PCDLocale.getGlobalLocale().getVariant();
    // String.Equals is an ordinal, case-sensitive match, so "PROM" is not the PROM variant.
    bool variant = String.Equals(locale, "prom");
    Logger.Log.Debug("Variant PROM: {0}", variant);
    return variant;
  }

  public static class Observable
  {
    /// <summary>
    /// Returns a wrapper around e that invokes f after each new subscription is attached.
    /// </summary>
    public static IObservable<Args> guard<Args>(FSharpFunc<Unit, Unit> f, IObservable<Args> e)
    {
      return new GuardedObservable<Args>(f, e);
    }

    [Serializable]
    internal sealed class GuardedObservable<Args> : IObservable<Args>
    {
      public FSharpFunc<Unit, Unit> onSubscribe;
      public IObservable<Args> source;

      internal GuardedObservable(FSharpFunc<Unit, Unit> onSubscribe, IObservable<Args> source)
      {
        this.onSubscribe = onSubscribe;
        this.source = source;
      }

      IDisposable IObservable<Args>.Subscribe(IObserver<Args> observer)
      {
        // Subscribing before invoking the callback means anything the callback raises
        // synchronously on the source already reaches the new observer; reversing the order would
        // lose it.
        IDisposable subscription = source.Subscribe(observer);
        onSubscribe.Invoke(null);
        return subscription;
      }
    }
  }

  public static class Event
  {
    public static IEvent<FSharpHandler<Args>, Args> guard<Del, Args>(FSharpFunc<Unit, Unit> f, IEvent<Del, Args> e)
      where Del : System.Delegate
    {
      // The identity map turns an event of any delegate type into an FSharpHandler-based event, so
      // GuardedEvent only has to handle one shape.
      IEvent<FSharpHandler<Args>, Args> mapped = EventModule.Map(FSharpFunc<Args, Args>.FromConverter(x => x), e);
      return new GuardedEvent<Args>(f, mapped);
    }

    [Serializable]
    internal sealed class GuardedEvent<Args> : IEvent<FSharpHandler<Args>, Args>
    {
      public FSharpFunc<Unit, Unit> onAddHandler;
      public IEvent<FSharpHandler<Args>, Args> source;

      internal GuardedEvent(FSharpFunc<Unit, Unit> onAddHandler, IEvent<FSharpHandler<Args>, Args> source)
      {
        this.onAddHandler = onAddHandler;
        this.source = source;
      }

      /// <summary>
      /// The callback runs after the handler is added, for the same ordering reason as in
      /// Subscribe; RemoveHandler deliberately does not invoke it.
      /// </summary>
      void IDelegateEvent<FSharpHandler<Args>>.AddHandler(FSharpHandler<Args> handler)
      {
        source.AddHandler(handler);
        onAddHandler.Invoke(null);
      }

      void IDelegateEvent<FSharpHandler<Args>>.RemoveHandler(FSharpHandler<Args> handler)
      {
        source.RemoveHandler(handler);
      }

      IDisposable IObservable<Args>.Subscribe(IObserver<Args> observer)
      {
        IDisposable subscription = source.Subscribe(observer);
        onAddHandler.Invoke(null);
        return subscription;
      }
    }
  }

  public static partial class Win32
  {
    public static bool checkOobeModeCompleted()
    {
      Logger.Log.Info("Checking OOBE mode");
      // Opened outside the try so the finally can dispose it; a None result is simply skipped
      // there.
      FSharpOption<AppStateDataStore> appState = Helper.openAppState();
      Logger.Log.Info("AppState opened");
      try
      {
        // A stored key short-circuits the OOBE check and returns true without recomputing.
        if (Helper.appStateKeyExists(appState, dbKeyOobeModeComplete))
        {
          Logger.Log.Debug("OOBE flag is set in appstate; skipping OOBE checks");
          return true;
        } else
        {  
          // Only a true result is cached, so a false result is recomputed on the next call.
          var result = Common.Utilities.FSharp.OOBEUtil.checkOobeModeCompleted(Logger.Log);
          if (result)
          {
            Logger.Log.Debug("Trying to write out the appstate key '" + dbKeyOobeModeComplete + "'");
            // The write's outcome is not inspected; true is returned either way.
            Helper.createAppStateKey(
              appState,
              dbKeyOobeModeComplete,
              "true"
              );

          } else
          {
            return result;
          }
          return result;
        }
      }
      finally
      {
        // Disposes the store only when it is Some, on every return path.
        OptionModule.Iterate(FSharpFunc<AppStateDataStore, Unit>.FromConverter(o =>
        {
          o.Dispose();
          return null;
        }), appState);
        Logger.Log.Debug("AppState disposed");
      }
    }
  }

  /// <summary>
  /// Return codes for error handling
  /// </summary>
  [Serializable()]
  public enum returnCode
  {
    /// <summary>
    /// Success is zero and each failure is a distinct negative value.
    /// </summary>
    Success = 0,
    Error_Starting_Phobos = -1,
    Client_Run_Error = -2,
    Invalid_Argument = -3,
    Service_Install_Error = -4,
    Service_Uninstall_Error = -5,
    Service_Run_Error = -6
  }
}
