/*
 * Implements IObjects by turning each request into one space-separated text command handed to the
 * writeMessage callback, and keeps a registry of ControllerObject instances grouped by their id
 * cast to int. Registering an object hands it this repository through SetObjectRepository, which
 * is how its actions come back here. Subscribe methods set a DataState flag (Requested or
 * Received) before writing d_obj or status and, in the single-object form, clear it again if the
 * write throws. When read-only, the action, scheduler and enable methods return without writing,
 * while subscribe and Sonos commands are still sent. Each async method yields first, so its work
 * runs after the caller has the task.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Veltelio
{
    public class ControllerObjectsRepository : IObjects
    {
        /// <summary>
        /// Receives every outgoing command line; any exception it throws reaches the caller of the
        /// method that wrote it.
        /// </summary>
        private readonly Action<string> _writeMessage;

        /// <summary>
        /// Gates only the action, state, scheduler and enable commands; registration, subscription
        /// and Sonos commands ignore it.
        /// </summary>
        private readonly bool _isReadOnly;

        /// <summary>
        /// Keyed by the id cast to int. The inner HashSet is not thread-safe, so this class locks
        /// each set while it changes or walks it.
        /// </summary>
        public readonly ConcurrentDictionary<int, HashSet<ControllerObject>> Data = new ConcurrentDictionary<int, HashSet<ControllerObject>>();

        public ControllerObjectsRepository(Action<string> writeMessage, bool isReadOnly = false)
        {
            _isReadOnly = isReadOnly;
            _writeMessage = writeMessage;
        }

        /// <summary>
        /// Only the Disconnected state has an effect; every other state leaves the registered
        /// objects untouched.
        /// </summary>
        public void OnConnectionStateChanged(ControllerClient.ControllerClientConnectionState to)
        {
            if (to == ControllerClient.ControllerClientConnectionState.Disconnected)
            {
                foreach (var objects in Data.Values)
                {
                    lock (objects)
                    {
                        foreach (var v in objects)
                        {
                            // Sets Disconnected and clears Changing in one step; for example a
                            // value with Received and Changing becomes Received and Disconnected,
                            // so ImmediateStatus on setting objects falls back to their received
                            // Status.
                            v.DataState = (v.DataState | ControllerObjectDataState.Disconnected) & ~ControllerObjectDataState.Changing;
                        }
                    }
                }
            }
        }

        public async Task InvokeAsync(ControllerAction action, params object[] arguments)
        {
            // Makes the rest of the method run asynchronously, so the caller regains control
            // before any command is written.
            await Task.Yield();

            if (_isReadOnly)
            {
                return;
            }

            switch (action)
            {
                // A SetControllerAction writes its value to ValueId and then triggers its own Id;
                // for ValueId 12, Id 5 and argument 3 the lines are "set_value 12 3" then
                // "new_state 5 0".
                case SetControllerAction sa:
                    // An Id of -1 means there is no state object to trigger, so only the set_value
                    // line is sent.
                    if (sa.Id == -1)
                    {
                        // Ids go through ToInvariantString, but arguments are joined with
                        // string.Join, which uses each object's own ToString and so the current
                        // culture for numbers.
                        _writeMessage("set_value " + Extensions.ToInvariantString((int)sa.ValueId) + " " + string.Join(" ", arguments));

                        return;
                    }
                    _writeMessage("set_value " + Extensions.ToInvariantString((int)sa.ValueId) + " " + string.Join(" ", arguments));
                    _writeMessage("new_state " + Extensions.ToInvariantString((int)sa.Id) + " 0");

                    return;
            }

            // A plain action with no arguments is triggered as "new_state {Id} 0"; with arguments
            // it becomes a set_value instead, never both.
            if (arguments.Length == 0)
            {
                _writeMessage("new_state " + Extensions.ToInvariantString((int)action.Id) + " 0");

                return;
            }
            // For Id 7 and arguments 1 and 0 this writes "set_value 7 1 0".
            _writeMessage("set_value " + Extensions.ToInvariantString((int)action.Id) + " " + string.Join(" ", arguments));
        }

        public async Task InvokeStateAsync(ControllerAction action, int state)
        {
            await Task.Yield();

            if (_isReadOnly)
            {
                return;
            }

            // For Id 7 and state 2 this writes "new_state 7 2".
            _writeMessage("new_state " + Extensions.ToInvariantString((int)action.Id) + " " + Extensions.ToInvariantString(state));
        }

        public async Task SetThermostatSchedulerSlotAsync(ThermostatSchedulerSlot slot, ThermostatModusType type, WeekDays weekDays, TimeSpan timeAfterMidnight, bool isOccupied)
        {
            await Task.Yield();

            if (_isReadOnly)
            {
                return;
            }

            // Field order is scheduler id, zero-based slot index (Index is one-based), 3 or 0 for
            // occupied, raw modus value, weekday mask as int, and minutes after midnight truncated
            // by the int cast; slot Index 2 on scheduler 40, occupied, raw value 1, mask 31 and
            // 07:30:45 give "set_mtimer 40 1 3 1 31 450".
            _writeMessage("set_mtimer " + Extensions.ToInvariantString((int)slot.Scheduler.Id) + " " + Extensions.ToInvariantString(slot.Index - 1) + " " + (isOccupied ? "3" : "0") + " " + Extensions.ToInvariantString(ThermostatModus.GetRawValueFromThermostatModusType(type)) + " " + Extensions.ToInvariantString((int)weekDays) + " " + Extensions.ToInvariantString((int)timeAfterMidnight.TotalMinutes));
        }

        public async Task SetLightSchedulerSlotAsync(LightSchedulerSlot slot, RoomLightModusType type, WeekDays weekDays, TimeSpan timeAfterMidnight, bool isOccupied)
        {
            await Task.Yield();

            if (_isReadOnly)
            {
                return;
            }

            // Same set_mtimer layout as the thermostat form; only the raw modus value comes from
            // RoomLightModus.GetRawValueFromScheduleRoomLightModusType.
            _writeMessage("set_mtimer " + Extensions.ToInvariantString((int)slot.Scheduler.Id) + " " + Extensions.ToInvariantString(slot.Index - 1) + " " + (isOccupied ? "3" : "0") + " " + Extensions.ToInvariantString(RoomLightModus.GetRawValueFromScheduleRoomLightModusType(type)) + " " + Extensions.ToInvariantString((int)weekDays) + " " + Extensions.ToInvariantString((int)timeAfterMidnight.TotalMinutes));
        }

        public async Task SetUniversalSchedulerSlotAsync(UniversalSchedulerSlot slot, IModusType type, WeekDays weekDays, TimeSpan timeAfterMidnight, bool isOccupied)
        {
            await Task.Yield();

            if (_isReadOnly)
            {
                return;
            }

            // Same set_mtimer layout again, with the raw value taken from the IModusType itself.
            _writeMessage("set_mtimer " + Extensions.ToInvariantString((int)slot.Scheduler.Id) + " " + Extensions.ToInvariantString(slot.Index - 1) + " " + (isOccupied ? "3" : "0") + " " + Extensions.ToInvariantString(type.GetRawValue()) + " " + Extensions.ToInvariantString((int)weekDays) + " " + Extensions.ToInvariantString((int)timeAfterMidnight.TotalMinutes));
        }

        public async Task SetEnableAsync(ControllerObject obj, bool value)
        {
            await Task.Yield();

            if (_isReadOnly)
            {
                return;
            }

            // Sends 1 to enable and 0 to disable, for example "set_enable 15 1".
            _writeMessage("set_enable " + Extensions.ToInvariantString((int)obj.Id) + " " + (value ? "1" : "0"));
        }

        public event AlarmEventHandler AlarmTriggered, AlarmCancelled, AlarmCountdownAborted, AlarmCountdown;

        /// <summary>
        /// Adds the object to the registry only if its id set does not already hold it, but the
        /// subscribe command is written either way, so calling again re-requests data for an object
        /// that is already registered.
        /// </summary>
        public async Task RegisterAndSubscribeToObjectAsync(ControllerObject obj, bool isUseStatus = false)
        {
            await Task.Yield();

            var id = obj.Id;
            var objects = Data.GetOrAdd((int)id, f => new HashSet<ControllerObject>());
            // The per-id HashSet is not thread-safe, so the membership check and the add happen
            // under its lock to keep them together.
            lock (objects)
            {
                if (!objects.Contains(obj))
                {
                    obj.SetObjectRepository(this);
                    objects.Add(obj);
                }
            }
            if (isUseStatus)
            {
                // The flag is set before the write and removed if the write throws, so a failed
                // send does not leave the object marked as Received.
                obj.DataState |= ControllerObjectDataState.Received;
                try
                {
                    _writeMessage("status " + Extensions.ToInvariantString((int)id));
                }
                catch
                {
                    obj.DataState &= ~ControllerObjectDataState.Received;

                    throw;
                }

                return;
            }

            // Default path asks for the full object with d_obj and marks it Requested, rolling the
            // flag back on a failed write as above.
            obj.DataState |= ControllerObjectDataState.Requested;
            try
            {
                _writeMessage("d_obj " + Extensions.ToInvariantString((int)id));
            }
            catch
            {
                obj.DataState &= ~ControllerObjectDataState.Requested;

                throw;
            }
        }

        /// <summary>
        /// Batch form that skips null entries and objects already registered, groups the new ones
        /// by id, and sends one d_obj per distinct id; new objects with ids 4, 4 and 9 produce
        /// "d_obj 4" and "d_obj 9".
        /// </summary>
        public async Task RegisterAndSubscribeToObjectsAsync(IEnumerable<ControllerObject> objects)
        {
            await Task.Yield();

            var groups = new Dictionary<int, HashSet<ControllerObject>>();

            foreach (var o in objects)
            {
                if (o is null)
                {
                    continue;
                }

                var key = (int)o.Id;
                var objects1 = Data.GetOrAdd(key, f => new HashSet<ControllerObject>());
                lock (objects1)
                {
                    if (objects1.Contains(o))
                    {
                        // Already registered objects are neither flagged nor requested again,
                        // unlike the single-object method.
                        continue;
                    }

                    o.SetObjectRepository(this);
                    objects1.Add(o);
                }
                if (!groups.TryGetValue(key, out var v))
                {
                    groups.Add(key, v = new HashSet<ControllerObject>());
                }
                v.Add(o);
            }
            // All Requested flags are set before the first command is written.
            foreach (var v in groups)
            {
                foreach (var o in v.Value)
                {
                    o.DataState |= ControllerObjectDataState.Requested;
                }
            }
            foreach (var v in groups.Select(o => "d_obj " + Extensions.ToInvariantString(o.Key)))
            {
                _writeMessage(v);
            }
        }

        /// <summary>
        /// Empties the registry only; no command is sent and the objects keep their DataState flags
        /// and repository link.
        /// </summary>
        public void UnsubscribeAll()
        {
            Data.Clear();
        }

        public void RegisterObject(ControllerObject obj)
        {
            RegisterObjects(new[] { obj });
        }

        /// <summary>
        /// Registers without sending any command or touching DataState; objects are grouped by id
        /// so each per-id set is locked once per group.
        /// </summary>
        public void RegisterObjects(IEnumerable<ControllerObject> objects)
        {
            foreach (var v in objects.GroupBy(o => (int)o.Id))
            {
                var objects1 = Data.GetOrAdd(v.Key, f => new HashSet<ControllerObject>());
                lock (objects1)
                {
                    foreach (var o in v)
                    {
                        objects1.Add(o);
                        // Runs even when the add found the object already present, so the
                        // repository link is always refreshed.
                        o.SetObjectRepository(this);
                    }
                }
            }
        }

        /// <summary>
        /// Writes "sonos 1" or "sonos 0"; like ShowSonosModulesAsync it is sent even when the
        /// repository is read-only.
        /// </summary>
        public async Task SetEnableSonosDiscoveryAsync(bool isEnable)
        {
            await Task.Yield();

            _writeMessage("sonos " + (isEnable ? "1" : "0"));
        }

        public async Task ShowSonosModulesAsync()
        {
            await Task.Yield();

            _writeMessage("d_sonos");
        }
    }
}
