/*
 * Declares only interfaces, with no implementations: the calls controller objects make to the
 * controller, the store for debug messages, and callbacks for Sonos device discovery and for
 * controller polling and firmware updates.
 */
using System;
using System.Threading.Tasks;

namespace Veltelio {
  /// <summary>
  /// What a controller object uses to reach the controller; ControllerObjectsRepository writes
  /// each call as a command line.
  /// </summary>
  public interface IObjects {
    Task InvokeAsync(ControllerAction action, params object[] arguments);
    Task InvokeStateAsync(ControllerAction action, int state);
    Task SetThermostatSchedulerSlotAsync(ThermostatSchedulerSlot slot, ThermostatModusType type, WeekDays weekDays, TimeSpan timeAfterMidnight, bool isOccupied);
    Task SetLightSchedulerSlotAsync(LightSchedulerSlot slot, RoomLightModusType type, WeekDays weekDays, TimeSpan timeAfterMidnight, bool isOccupied);
    /// <summary>
    /// Unlike the thermostat and light overloads, which take a fixed modus type, this one takes any
    /// IModusType, so the slot's mode reaches the implementation as whatever GetRawValue returns.
    /// </summary>
    Task SetUniversalSchedulerSlotAsync(UniversalSchedulerSlot slot, IModusType type, WeekDays weekDays, TimeSpan timeAfterMidnight, bool isOccupied);
    Task SetEnableAsync(ControllerObject obj, bool value);
  }

  public interface IModusType {
    int GetRawValue();
  }

  /// <summary>
  /// Collects debug messages for upload when logging is allowed.
  /// </summary>
  public interface IConnectionStateRepository {
    bool IsLogAllowed();
    void AddMessage(string message, DebugOptions bitKind);
    void UploadMessages();
  }

  public interface IConnectionStateMonitor {
  }

  public interface ISonosDelegate {
    void DevicesFound();
    void DevicesNotFound();
    void NoAccessError();
    void OtherError(Exception e);
    void MediaSavedToServer();
  }

  public interface IPollCompleted {
    void PollCompleted();
    void AllControllersUpdated();
    /// <summary>
    /// UpdateFailed names the one controller whose firmware update failed, while PollCompleted and
    /// AllControllersUpdated carry no data.
    /// </summary>
    void UpdateFailed(ControllerFirmware failedController);
  }

  public interface IAITelemetry {
  }
}
