/*
 * Holds one sensor reading for binding: where it came from (server, machine, PLC source, sensor
 * id), its sensor and data type, a timestamp, and four nullable value slots, one per kind of
 * value. Every setter compares the new value with the stored one and raises PropertyChanged only
 * on a difference, so writing the same value again triggers no refresh. The class does not link
 * DataType to the slot that holds a value; each slot is set on its own.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace SellaTra.Presentation.Models.Cockpit
{
    public class SensorData : INotifyPropertyChanged
    {
        private long _id;
        private string _serverName = string.Empty;
        private string _machineCode = string.Empty;
        private string _plcSource = string.Empty;
        private int _sensorId;
        private SensorType _sensorType;
        private SensorDataType _dataType;
        /// <summary>
        /// The slots are nullable so an unused one can stay null; a change from null to a value, or
        /// back, counts as a difference and notifies.
        /// </summary>
        private double? _valueNumeric;
        private bool? _valueBoolean;
        private int? _valueInteger;
        private string? _valueString;
        private DateTime _timestamp;

        public long Id
        {
            get => _id;
            set
            {
                // This equality guard keeps bindings from refreshing, and listeners from running,
                // when the same id is written again.
                if (_id != value)
                {
                    _id = value;
                    OnPropertyChanged(nameof(Id));
                }
            }
        }
        public string ServerName
        {
            get => _serverName;
            // String != compares contents, not references, so an equal string from a new read
            // raises nothing.
            set { if (_serverName != value) { _serverName = value; OnPropertyChanged(nameof(ServerName)); } }
        }
        public string MachineCode
        {
            get => _machineCode;
            set { if (_machineCode != value) { _machineCode = value; OnPropertyChanged(nameof(MachineCode)); } }
        }
        public string PlcSource
        {
            get => _plcSource;
            set { if (_plcSource != value) { _plcSource = value; OnPropertyChanged(nameof(PlcSource)); } }
        }

        public int SensorId
        {
            get => _sensorId;
            set
            {
                if (_sensorId != value)
                {
                    _sensorId = value;
                    OnPropertyChanged(nameof(SensorId));
                }
            }
        }

        public SensorType SensorType
        {
            get => _sensorType;
            set
            {
                if (_sensorType != value)
                {
                    _sensorType = value;
                    OnPropertyChanged(nameof(SensorType));
                }
            }
        }

        public SensorDataType DataType
        {
            get => _dataType;
            set
            {
                if (_dataType != value)
                {
                    _dataType = value;
                    OnPropertyChanged(nameof(DataType));
                }
            }
        }

        public double? ValueNumeric
        {
            get => _valueNumeric;
            set
            {
                // Under lifted comparison NaN != NaN is true, so writing NaN again raises
                // ValueNumeric every time.
                if (_valueNumeric != value)
                {
                    _valueNumeric = value;
                    OnPropertyChanged(nameof(ValueNumeric));
                }
            }
        }

        public bool? ValueBoolean
        {
            get => _valueBoolean;
            set
            {
                if (_valueBoolean != value)
                {
                    _valueBoolean = value;
                    OnPropertyChanged(nameof(ValueBoolean));
                }
            }
        }

        public int? ValueInteger
        {
            get => _valueInteger;
            set
            {
                if (_valueInteger != value)
                {
                    _valueInteger = value;
                    OnPropertyChanged(nameof(ValueInteger));
                }
            }
        }

        public string? ValueString
        {
            get => _valueString;
            set
            {
                if (_valueString != value)
                {
                    _valueString = value;
                    OnPropertyChanged(nameof(ValueString));
                }
            }
        }

        public DateTime Timestamp
        {
            get => _timestamp;
            set
            {
                // DateTime equality compares ticks only, so a value with the same ticks but a
                // different Kind neither replaces the stored one nor notifies.
                if (_timestamp != value)
                {
                    _timestamp = value;
                    OnPropertyChanged(nameof(Timestamp));
                }
            }
        }

        public event PropertyChangedEventHandler? PropertyChanged;

        /// <summary>
        /// Every setter passes nameof explicitly, so the CallerMemberName default is not relied on
        /// here; handlers run synchronously on the setter's thread.
        /// </summary>
        protected virtual void OnPropertyChanged([CallerMemberName] string? propertyName = null)
        {
            // The null-conditional call skips raising when no handler is attached.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
