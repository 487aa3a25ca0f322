/*
 * Holds one tag's settings and live state as a model that views can bind to. The CommunityToolkit
 * source generator turns each private field marked [ObservableProperty] into a public property
 * that raises PropertyChanged through ObservableObject, which is why the class is partial. The
 * property takes the field name without its underscore and with the first letter in upper case. No
 * call order is required.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace SellaTra.Presentation.Models
{
    public partial class TBM_Tag : ObservableObject
    {
        [ObservableProperty]
        private int _tagID;

        /// <summary>
        /// Non-nullable string fields start as empty strings, so bound views and string operations
        /// see "" rather than null until a value is assigned.
        /// </summary>
        [ObservableProperty]
        private string _tagName = "";

        [ObservableProperty]
        private string _tagDesc = "";

        [ObservableProperty]
        private string _tagType = "";

        [ObservableProperty]
        private double _tagMax;

        [ObservableProperty]
        private double _tagMin;

        [ObservableProperty]
        private string _tagPrecision = "";

        /// <summary>
        /// This field generates a property named OPCServer, while _opcServer below generates
        /// OpcServer, so the two are separate properties holding separate values.
        /// </summary>
        [ObservableProperty]
        private string _OPCServer = "";

        [ObservableProperty]
        private bool _tagRelease;

        [ObservableProperty]
        private bool _tagStopAdv;

        [ObservableProperty]
        private bool _tagStopCW;

        [ObservableProperty]
        private bool _tagStopRing;

        [ObservableProperty]
        private bool _tagStopBack;

        [ObservableProperty]
        private bool _tagStopRegripp;

        [ObservableProperty]
        private bool _tagStopBelt;

        [ObservableProperty]
        private bool _tagStopBent;

        [ObservableProperty]
        private bool _tagStopGrout;

        [ObservableProperty]
        private bool _tagStopProbe;

        [ObservableProperty]
        private bool _tagStopFOAM;

        [ObservableProperty]
        private string _opcItem = "";

        [ObservableProperty]
        private string _opcServer = "";

        [ObservableProperty]
        private bool _tagPerformance;

        // Properties for store statistic
        [ObservableProperty]
        private string? _errorRing;

        /// <summary>
        /// These nullable error strings, like ErrorRing above, stay null until assigned.
        /// </summary>
        [ObservableProperty]
        private string? _errorDate;

        [ObservableProperty]
        private string? _errorRise;

        [ObservableProperty]
        private string? _errorTime;

        [ObservableProperty]
        private string _tagUnit = "";

        [ObservableProperty]
        private bool _lastError;

        [ObservableProperty]
        private double _value;

        [ObservableProperty]
        private int _indexValue;

        [ObservableProperty]
        private bool _error;

        [ObservableProperty]
        private bool _reported;

        [ObservableProperty]
        private bool _forceBind;

        // PLC Address for ReadDB Tags (e.g., "DB5876.DBD6594")
        [ObservableProperty]
        private string _addressPlc = "";

        // Sensor Type (e.g., 1=Pressure Sensor (AUKON)) from SQL
        [ObservableProperty]
        private int _sensorType;

        /// <summary>
        /// The empty constructor leaves each field at its initializer or default: empty or null
        /// strings, zero numbers and false flags.
        /// </summary>
        public TBM_Tag()
        {
        }
    }
}
