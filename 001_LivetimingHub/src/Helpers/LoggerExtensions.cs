using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Globalization;
using System.Runtime.CompilerServices;
using System.Threading;

namespace LivetimingHub.Helpers;

/// <summary>
/// Class LoggerExtensions.
/// </summary>
public static class LoggerExtensions {
  #region Fields

  /// <summary>
  /// The class initialized
  /// </summary>
  private static readonly Action<ILogger, int, string, Exception?> _classInitialized =
                LoggerMessage.Define<int, string>(LogLevel.Debug, new EventId(1001, nameof(ClassInitialized)),
                "[{Thread}] {Class} initialized");

  /// <summary>
  /// The module called
  /// </summary>
  private static readonly Action<ILogger, int, string, Exception?> _moduleCalled =
                LoggerMessage.Define<int, string>(LogLevel.Debug, new EventId(1002, nameof(ModuleCalled)),
                "[{Thread}] {Module} called");

  /// <summary>
  /// The module with string called
  /// </summary>
  private static readonly Action<ILogger, int, string, string, Exception?> _moduleWithStringCalled =
                LoggerMessage.Define<int, string, string>(LogLevel.Debug, new EventId(1003, nameof(ModuleWithStringCalled)),
                "[{Thread}] {Module} called {input}");

  /// <summary>
  /// The module with identifier called
  /// </summary>
  private static readonly Action<ILogger, int, string, string, Exception?> _moduleWithIdCalled =
                LoggerMessage.Define<int, string, string>(LogLevel.Debug, new EventId(1004, nameof(ModuleWithIdCalled)),
                "[{Thread}] {Module} called with Id:{Id}");

  /// <summary>
  /// The module with identifier update identifier called
  /// </summary>
  private static readonly Action<ILogger, int, string, string, int, Exception?> _moduleWithIdUpdateIdCalled =
                LoggerMessage.Define<int, string, string, int>(LogLevel.Debug, new EventId(1005, nameof(ModuleWithIdUpdateIdCalled)),
                "[{Thread}] {Module} called with Id:{Id} UpdateId:{UpdateId}");

  /// <summary>
  /// The module with identifier event number called
  /// </summary>
  private static readonly Action<ILogger, int, string, string, string, Exception?> _moduleWithIdEventNumberCalled =
                LoggerMessage.Define<int, string, string, string>(LogLevel.Debug, new EventId(1006, nameof(ModuleWithIdEventNumberCalled)),
                "[{Thread}] {Module} called with Id:{Id} EventNumber:{EventNumber}");

  /// <summary>
  /// The module with identifier event number heat number called
  /// </summary>
  private static readonly Action<ILogger, int, string, string, string, string, Exception?> _moduleWithIdEventNumberHeatNumberCalled =
                LoggerMessage.Define<int, string, string, string, string>(LogLevel.Debug, new EventId(1007, nameof(ModuleWithIdEventNumberHeatNumberCalled)),
                "[{Thread}] {Module} called with Id:{Id} EventNumber:{EventNumber} HeatNumber:{HeatNumber}");

  /// <summary>
  /// The module with identifier event number swimmer swim club called
  /// </summary>
  private static readonly Action<ILogger, int, string, string, string, string, Exception?> _moduleWithIdEventNumberSwimmerSwimClubCalled =
                LoggerMessage.Define<int, string, string, string, string>(LogLevel.Debug, new EventId(1008, nameof(ModuleWithIdEventNumberSwimmerSwimClubCalled)),
                "[{Thread}] {Module} called with Id:{Id} EventNumber:{EventNumber} Swimmers/SwimClubs:{Swimmers}");

  /// <summary>
  /// The property changed notification
  /// </summary>
  private static readonly Action<ILogger, int, string, string, Exception?> _propertyChangedNotification =
                LoggerMessage.Define<int, string, string>(LogLevel.Debug, new EventId(1202, nameof(PropertyChangedNotification)),
                "[{Thread}] {Property} property notified -> {newValue}");

  /// <summary>
  /// The collection changed notification
  /// </summary>
  private static readonly Action<ILogger, int, string, string, Exception?> _collectionChangedNotification =
                LoggerMessage.Define<int, string, string>(LogLevel.Debug, new EventId(1203, nameof(CollectionChangedNotification)),
                "[{Thread}] {Property} collection notified -> {newValue}");

  /// <summary>
  /// The network unawailable warning called
  /// </summary>
  private static readonly Action<ILogger, int, string, string, Exception?> _networkUnawailableWarningCalled =
                LoggerMessage.Define<int, string, string>(LogLevel.Warning, new EventId(1101, nameof(NetworkUnawailableWarningCalled)),
                "[{Thread}] {Module} network unawailable {Id}");

  /// <summary>
  /// The critical exception
  /// </summary>
  private static readonly Action<ILogger, int, string, Exception> _criticalException =
                LoggerMessage.Define<int, string>(LogLevel.Critical, new EventId(9001, nameof(CriticalException)),
                "[{Thread}] {Module} a critical exception has occured");

  /// <summary>
  /// The error exception
  /// </summary>
  private static readonly Action<ILogger, int, string, Exception> _errorException =
                LoggerMessage.Define<int, string>(LogLevel.Error, new EventId(9001, nameof(ErrorException)),
                "[{Thread}] {Module} an error exception has occured");

  /// <summary>
  /// The warning exception
  /// </summary>
  private static readonly Action<ILogger, int, string, Exception> _warningException =
                LoggerMessage.Define<int, string>(LogLevel.Warning, new EventId(9001, nameof(WarningException)),
                "[{Thread}] {Module} a warning exception has occured");

  /// <summary>
  /// The information exception
  /// </summary>
  private static readonly Action<ILogger, int, string, Exception> _informationException =
                LoggerMessage.Define<int, string>(LogLevel.Information, new EventId(9001, nameof(InformationException)),
                "[{Thread}] {Module} an informational exception has occured");

  /// <summary>
  /// The log critical
  /// </summary>
  private static readonly Action<ILogger, int, string, string, Exception?> _logCritical =
                LoggerMessage.Define<int, string, string>(LogLevel.Critical, new EventId(5001, nameof(CriticalLog)),
                "[{Thread}] {Module} {Message}");

  /// <summary>
  /// The log error
  /// </summary>
  private static readonly Action<ILogger, int, string, string, Exception?> _logError =
                LoggerMessage.Define<int, string, string>(LogLevel.Error, new EventId(5001, nameof(ErrorLog)),
                "[{Thread}] {Module} {Message}");

  /// <summary>
  /// The log warning
  /// </summary>
  private static readonly Action<ILogger, int, string, string, Exception?> _logWarning =
                LoggerMessage.Define<int, string, string>(LogLevel.Warning, new EventId(5001, nameof(WarningLog)),
                "[{Thread}] {Module} {Message}");

  /// <summary>
  /// The log information
  /// </summary>
  private static readonly Action<ILogger, int, string, string, Exception?> _logInformation =
                LoggerMessage.Define<int, string, string>(LogLevel.Information, new EventId(5001, nameof(InformationLog)),
                "[{Thread}] {Module} {Message}");
  #endregion Fields

  #region Methods

  /// <summary>
  /// Classes the initialized.
  /// </summary>
  /// <param name="logger">The logger.</param>
  /// <param name="className">Name of the class.</param>
  public static void ClassInitialized(
    this ILogger logger,
    [CallerMemberName] string className = "") {
    // Analytics events are sent only when GlobalConstants.AppCenterLogging is set; the local log
    // line below is written either way.
    if (GlobalConstants.AppCenterLogging) {
      Analytics.TrackEvent("ClassInitialized",
      new Dictionary<string, string> {
        { "Name", className }
      });
    }
    // The managed thread id fills the {Thread} placeholder so interleaved UI and background calls
    // can be told apart in the log.
    _classInitialized(logger, Thread.CurrentThread.ManagedThreadId, className, null);
  }

  /// <summary>
  /// Modules the called.
  /// </summary>
  /// <param name="logger">The logger.</param>
  /// <param name="moduleName">Name of the module.</param>
  public static void ModuleCalled(
    this ILogger logger,
    [CallerMemberName] string moduleName = "") {
    if (GlobalConstants.AppCenterLogging) {
      // Every ModuleWith* variant sends the same "ModuleCalled" event name and differs only in
      // extra properties, so dashboards group them under one event.
      Analytics.TrackEvent("ModuleCalled",
      new Dictionary<string, string> {
        { "Name", moduleName }
      });
    }
    // className and moduleName default through CallerMemberName, so callers normally pass nothing
    // and get their own member name.
    _moduleCalled(logger, Thread.CurrentThread.ManagedThreadId, moduleName, null);
  }

  /// <summary>
  /// Modules the with string called.
  /// </summary>
  /// <param name="logger">The logger.</param>
  /// <param name="input">The input.</param>
  /// <param name="moduleName">Name of the module.</param>
  public static void ModuleWithStringCalled(
    this ILogger logger,
    string input,
    [CallerMemberName] string moduleName = "") {
    // The input string goes into the analytics properties as given; a null value here reaches
    // TrackEvent unchanged.
    if (GlobalConstants.AppCenterLogging) {
      Analytics.TrackEvent("ModuleCalled",
      new Dictionary<string, string> {
        { "Name", moduleName },
        { "InputString", input }
      });
    }
    _moduleWithStringCalled(logger, Thread.CurrentThread.ManagedThreadId, moduleName, input, null);
  }

  /// <summary>
  /// Modules the with identifier called.
  /// </summary>
  /// <param name="logger">The logger.</param>
  /// <param name="id">The identifier.</param>
  /// <param name="moduleName">Name of the module.</param>
  public static void ModuleWithIdCalled(
    this ILogger logger,
    string id,
    [CallerMemberName] string moduleName = "") {
    if (GlobalConstants.AppCenterLogging) {
      Analytics.TrackEvent("ModuleCalled",
      new Dictionary<string, string> {
        { "Name", moduleName },
        { "Id", id }
      });
    }
    _moduleWithIdCalled(logger, Thread.CurrentThread.ManagedThreadId, moduleName, id, null);
  }

  /// <summary>
  /// Modules the with identifier update identifier called.
  /// </summary>
  /// <param name="logger">The logger.</param>
  /// <param name="id">The identifier.</param>
  /// <param name="updateId">The update identifier.</param>
  /// <param name="moduleName">Name of the module.</param>
  public static void ModuleWithIdUpdateIdCalled(
    this ILogger logger,
    string id,
    int updateId,
    [CallerMemberName] string moduleName = "") {
    if (GlobalConstants.AppCenterLogging) {
      // updateId is formatted with the invariant culture so the analytics property reads the same
      // whatever the device culture is.
      Analytics.TrackEvent("ModuleCalled",
      new Dictionary<string, string> {
        { "Name", moduleName },
        { "Id", id },
        { "UpdateId", updateId.ToString(CultureInfo.InvariantCulture) }
      });
    }
    // The log template takes updateId as an int, so only the analytics dictionary needs the string
    // form.
    _moduleWithIdUpdateIdCalled(logger, Thread.CurrentThread.ManagedThreadId, moduleName, id, updateId, null);
  }

  /// <summary>
  /// Modules the with identifier event number called.
  /// </summary>
  /// <param name="logger">The logger.</param>
  /// <param name="id">The identifier.</param>
  /// <param name="eventNumber">The event number.</param>
  /// <param name="moduleName">Name of the module.</param>
  public static void ModuleWithIdEventNumberCalled(
    this ILogger logger,
    string id,
    string eventNumber,
    [CallerMemberName] string moduleName = "") {
    if (GlobalConstants.AppCenterLogging) {
      Analytics.TrackEvent("ModuleCalled",
      new Dictionary<string, string> {
        { "Name", moduleName },
        { "Id", id },
        { "EventNumber", eventNumber }
      });
    }
    _moduleWithIdEventNumberCalled(logger, Thread.CurrentThread.ManagedThreadId, moduleName, id, eventNumber, null);
  }

  /// <summary>
  /// Modules the with identifier event number heat number called.
  /// </summary>
  /// <param name="logger">The logger.</param>
  /// <param name="id">The identifier.</param>
  /// <param name="eventNumber">The event number.</param>
  /// <param name="heatNumber">The heat number.</param>
  /// <param name="moduleName">Name of the module.</param>
  public static void ModuleWithIdEventNumberHeatNumberCalled(
    this ILogger logger,
    string id,
    string eventNumber,
    string heatNumber,
    [CallerMemberName] string moduleName = "") {
    if (GlobalConstants.AppCenterLogging) {
      Analytics.TrackEvent("ModuleCalled",
      new Dictionary<string, string> {
        { "Name", moduleName },
        { "Id", id },
        { "EventNumber", eventNumber },
        { "HeatNumber", heatNumber }
      });
    }
    _moduleWithIdEventNumberHeatNumberCalled(logger, Thread.CurrentThread.ManagedThreadId, moduleName, id, eventNumber, heatNumber, null);
  }

  /// <summary>
  /// Modules the with identifier event number swimmer swim club called.
  /// </summary>
  /// <param name="logger">The logger.</param>
  /// <param name="id">The identifier.</param>
  /// <param name="eventNumber">The event number.</param>
  /// <param name="swimmersSwimClubs">The swimmers swim clubs.</param>
  /// <param name="moduleName">Name of the module.</param>
  public static void ModuleWithIdEventNumberSwimmerSwimClubCalled(
    this ILogger logger,
    string id,
    string eventNumber,
    string swimmersSwimClubs,
    [CallerMemberName] string moduleName = "") {
    if (GlobalConstants.AppCenterLogging) {
      Analytics.TrackEvent("ModuleCalled",
      new Dictionary<string, string> {
        { "Name", moduleName },
        { "Id", id },
        { "EventNumber", eventNumber },
        { "SwimmersSwimClubs", swimmersSwimClubs }
      });
    }
    _moduleWithIdEventNumberSwimmerSwimClubCalled(logger, Thread.CurrentThread.ManagedThreadId, moduleName, id, eventNumber, swimmersSwimClubs, null);
  }

  /// <summary>
  /// Properties the changed notification.
  /// </summary>
  /// <param name="logger">The logger.</param>
  /// <param name="e">The <see cref="PropertyChangedEventArgs"/> instance containing the event data.</param>
  /// <param name="moduleName">Name of the module.</param>
  public static void PropertyChangedNotification(
    this ILogger logger,
    PropertyChangedEventArgs e,
    [CallerMemberName] string moduleName = "") =>
        _propertyChangedNotification(logger, Thread.CurrentThread.ManagedThreadId, moduleName, (e ?? throw new ArgumentNullException(nameof(e))).PropertyName, null);

  /// <summary>
  /// Collections the changed notification.
  /// </summary>
  /// <param name="logger">The logger.</param>
  /// <param name="e">The <see cref="NotifyCollectionChangedEventArgs"/> instance containing the event data.</param>
  /// <param name="moduleName">Name of the module.</param>
  public static void CollectionChangedNotification(
    this ILogger logger,
    NotifyCollectionChangedEventArgs e,
    [CallerMemberName] string moduleName = "") {
    string action = "null";

    // A null e falls through every case and the action stays "null", so this method never throws
    // on null event args, unlike PropertyChangedNotification.
    switch (e?.Action) {
      case NotifyCollectionChangedAction.Add:
        action = "Add";
        break;
      case NotifyCollectionChangedAction.Remove:
        action = "Remove";
        break;
      case NotifyCollectionChangedAction.Replace:
        action = "Replace";
        break;
      case NotifyCollectionChangedAction.Reset:
        action = "Reset";
        break;
      case NotifyCollectionChangedAction.Move:
        action = "Move";
        break;
    }
    // Only the action name is logged; the changed items themselves never reach the log.
    _collectionChangedNotification(logger, Thread.CurrentThread.ManagedThreadId, moduleName, action, null);
  }

  /// <summary>
  /// Networks the unawailable warning called.
  /// </summary>
  /// <param name="logger">The logger.</param>
  /// <param name="id">The identifier.</param>
  /// <param name="moduleName">Name of the module.</param>
  public static void NetworkUnawailableWarningCalled(
    this ILogger logger,
    string id,
    [CallerMemberName] string moduleName = "") {
    // This event is sent even when AppCenterLogging is off, unlike the ModuleCalled events.
    Analytics.TrackEvent("NetworkUnawailableWarningCalled",
      new Dictionary<string, string> {
        { "Name", moduleName },
        { "Id", id }
      });
    _networkUnawailableWarningCalled(logger, Thread.CurrentThread.ManagedThreadId, moduleName, id, null);
  }

  /// <summary>
  /// Criticals the exception.
  /// </summary>
  /// <param name="logger">The logger.</param>
  /// <param name="exception">The exception.</param>
  /// <param name="moduleName">Name of the module.</param>
  public static void CriticalException(
    this ILogger logger,
    Exception exception,
    [CallerMemberName] string moduleName = "") {
    // Crash reports are sent for every severity, regardless of AppCenterLogging, and before the
    // local log line is written.
    Crashes.TrackError(exception,
      new Dictionary<string, string> {
        { "Name", moduleName },
        { "Severity", "Critical" }
      });
    // The exception is passed as the LoggerMessage exception argument, so its stack trace goes
    // with the Critical entry rather than into the message text.
    _criticalException(logger, Thread.CurrentThread.ManagedThreadId, moduleName, exception);
  }

  /// <summary>
  /// Errors the exception.
  /// </summary>
  /// <param name="logger">The logger.</param>
  /// <param name="exception">The exception.</param>
  /// <param name="moduleName">Name of the module.</param>
  public static void ErrorException(
    this ILogger logger,
    Exception exception,
    [CallerMemberName] string moduleName = "") {
    Crashes.TrackError(exception,
      new Dictionary<string, string> {
        { "Name", moduleName },
        { "Severity", "Error" }
      });
    // The four exception helpers all share event id 9001 and differ only in log level and the
    // "Severity" property.
    _errorException(logger, Thread.CurrentThread.ManagedThreadId, moduleName, exception);
  }

  /// <summary>
  /// Warnings the exception.
  /// </summary>
  /// <param name="logger">The logger.</param>
  /// <param name="exception">The exception.</param>
  /// <param name="moduleName">Name of the module.</param>
  public static void WarningException(
    this ILogger logger,
    Exception exception,
    [CallerMemberName] string moduleName = "") {
    Crashes.TrackError(exception,
      new Dictionary<string, string> {
        { "Name", moduleName },
        { "Severity", "Warning" }
      });
    _warningException(logger, Thread.CurrentThread.ManagedThreadId, moduleName, exception);
  }

  /// <summary>
  /// Informations the exception.
  /// </summary>
  /// <param name="logger">The logger.</param>
  /// <param name="exception">The exception.</param>
  /// <param name="moduleName">Name of the module.</param>
  public static void InformationException(
    this ILogger logger,
    Exception exception,
    [CallerMemberName] string moduleName = "") {
    Crashes.TrackError(exception,
      new Dictionary<string, string> {
        { "Name", moduleName },
        { "Severity", "Information" }
      });
    // Information-level exceptions are reported through Crashes.TrackError as well, the same as
    // errors.
    _informationException(logger, Thread.CurrentThread.ManagedThreadId, moduleName, exception);
  }

  /// <summary>
  /// Criticals the log.
  /// </summary>
  /// <param name="logger">The logger.</param>
  /// <param name="message">The message.</param>
  /// <param name="moduleName">Name of the module.</param>
  public static void CriticalLog(
    this ILogger logger,
    string message,
    [CallerMemberName] string moduleName = "") =>
        _logCritical(logger, Thread.CurrentThread.ManagedThreadId, moduleName, message, null);

  /// <summary>
  /// Errors the log.
  /// </summary>
  /// <param name="logger">The logger.</param>
  /// <param name="message">The message.</param>
  /// <param name="moduleName">Name of the module.</param>
  public static void ErrorLog(
    this ILogger logger,
    string message,
    [CallerMemberName] string moduleName = "") =>
        _logError(logger, Thread.CurrentThread.ManagedThreadId, moduleName, message, null);

  /// <summary>
  /// Warnings the log.
  /// </summary>
  /// <param name="logger">The logger.</param>
  /// <param name="message">The message.</param>
  /// <param name="moduleName">Name of the module.</param>
  public static void WarningLog(
    this ILogger logger,
    string message,
    [CallerMemberName] string moduleName = "") =>
        _logWarning(logger, Thread.CurrentThread.ManagedThreadId, moduleName, message, null);

  /// <summary>
  /// Informations the log.
  /// </summary>
  /// <param name="logger">The logger.</param>
  /// <param name="message">The message.</param>
  /// <param name="moduleName">Name of the module.</param>
  public static void InformationLog(
    this ILogger logger,
    string message,
    [CallerMemberName] string moduleName = "") =>
        _logInformation(logger, Thread.CurrentThread.ManagedThreadId, moduleName, message, null);
  #endregion Methods
}
