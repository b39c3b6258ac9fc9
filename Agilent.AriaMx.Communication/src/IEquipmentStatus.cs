using Agilent.AriaMx.Util;
using System.Net.Sockets;

namespace Agilent.AriaMx.Communication
{
    /// <summary>
    /// Interface to get Instrument current status
    /// </summary>
    
    public interface IEquipmentStatus
    {
        /// <summary>
        /// Gets the server IP address.
        /// </summary>
        /// <value>
        /// The server IP address.
        /// </value>
        string ServerIPAddress { get; }

        /// <summary>
        /// Gets a value indicating whether this instrument is available.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instrument is available; otherwise, <c>false</c>.
        /// </value>
        bool InstrumentAvailable { get; }    

        /// <summary>
        /// Gets a value indicating whether [data available].
        /// </summary>
        /// <value>
        /// <c>true</c> if [data available]; otherwise, <c>false</c>.
        /// </value>
        bool DataAvailable { get; }

        /// <summary>
        /// Gets a value indicating whether [access door closed].
        /// </summary>
        /// <value>
        /// <c>true</c> if [access door closed]; otherwise, <c>false</c>.
        /// </value>
        bool AccessDoorClosed { get; }

        /// <summary>
        /// Gets a value indicating whether [is home position].
        /// </summary>
        /// <value>
        /// <c>true</c> if [is home position]; otherwise, <c>false</c>.
        /// </value>
        bool HomePosition { get; }

        /// <summary>
        /// Gets a value indicating whether [is detector access position].
        /// </summary>
        /// <value>
        /// <c>true</c> if [is detector access position]; otherwise, <c>false</c>.
        /// </value>
        bool DetectorAccessPosition { get; }

        /// <summary>
        /// Gets a value indicating whether [initialize in progress].
        /// </summary>
        /// <value>
        /// <c>true</c> if [initialize in progress]; otherwise, <c>false</c>.
        /// </value>
        bool InitializeInProgress { get; }

        /// <summary>
        /// Gets a value indicating whether [experiment in progress].
        /// </summary>
        /// <value>
        /// <c>true</c> if [experiment in progress]; otherwise, <c>false</c>.
        /// </value>
        bool ExperimentInProgress { get; }

        /// <summary>
        /// Gets a value indicating whether this <see cref="IEquipmentStatus"/> is captured.
        /// </summary>
        /// <value>
        ///   <c>true</c> if captured; otherwise, <c>false</c>.
        /// </value>
        bool Captured { get; }

        /// <summary>
        /// Gets a value indicating whether [assay defined].
        /// </summary>
        /// <value>
        /// <c>true</c> if [assay defined]; otherwise, <c>false</c>.
        /// </value>
        bool AssayDefined { get; }

        /// <summary>
        /// Gets a value indicating whether [Hardware is Ready].
        /// </summary>
        /// <value>
        /// <c>true</c> if [Hardware is Ready]; otherwise, <c>false</c>.
        /// </value>
        bool Ready { get; }

        /// <summary>
        /// Gets a value indicating whether [temperature alarm detected].
        /// </summary>
        /// <value>
        /// <c>true</c> if [temperature alarm detected]; otherwise, <c>false</c>.
        /// </value>
        bool TemperatureAlarmDetected { get; }

        /// <summary>
        /// Gets a value indicating whether [temperature sensing circuit fault].
        /// </summary>
        /// <value>
        /// <c>true</c> if [temperature sensing circuit fault]; otherwise, <c>false</c>.
        /// </value>
        bool TemperatureSensingCircuitFault { get; }

        /// <summary>
        /// Gets a value indicating whether [hardwaretest calibrate in progress].
        /// </summary>
        /// <value>
        /// <c>true</c> if [hardwaretest calibrate in progress]; otherwise, <c>false</c>.
        /// </value>
        bool HardwareTestCalibrateInProgress { get; }

        /// <summary>
        /// Gets a value indicating whether [primed client].
        /// </summary>
        /// <value>
        /// <c>true</c> if [primed client]; otherwise, <c>false</c>.
        /// </value>
        bool PrimedClient { get; }

        /// <summary>
        /// Gets a value indicating whether [monitor available].
        /// </summary>
        /// <value>
        /// <c>true</c> if [monitor available]; otherwise, <c>false</c>.
        /// </value>
        bool MonitorAvailable { get; }

        /// <summary>
        /// Gets a value indicating whether this <see cref="IEquipmentStatus"/> is monitored.
        /// </summary>
        /// <value>
        ///   <c>true</c> if monitored; otherwise, <c>false</c>.
        /// </value>
        bool MonitoredClient { get; }

        /// <summary>
        /// Gets a value indicating whether [monitored allow].
        /// </summary>
        /// <value>
        /// <c>true</c> if [monitored allow]; otherwise, <c>false</c>.
        /// </value>
        bool MonitoredAllow { get; }

        /// <summary>
        /// Gets a value indicating whether [instrument fault].
        /// </summary>
        /// <value>
        /// <c>true</c> if [instrument fault]; otherwise, <c>false</c>.
        /// </value>
        bool InstrumentFault { get; }

        /// <summary>
        /// Gets the remaining run time in second.
        /// </summary>
        /// <value>
        /// The remaining run time.
        /// </value>
        int RemainingRunTime { get; }

        /// <summary>
        /// Gets the Number of CFR pending files
        /// </summary>
        /// <value>
        /// The CFR pending files.
        /// </value>
        int CFRPendingFiles { get; }

        /// <summary>
        /// Gets the Number of Non CFR pending files
        /// </summary>
        /// <value>
        /// The non-CFR pending files.
        /// </value>
        int NonCFRPendingFiles { get; }

        /// <summary>
        /// Gets the user level.
        /// </summary>
        /// <value>
        /// The user level.
        /// </value>
        int UserLevel { get; }

        /// <summary>
        /// Gets the type of the user.
        /// </summary>
        /// <value>
        /// The type of the user.
        /// </value>
        int UserType { get; }

        /// <summary>
        /// Gets the name of the user.
        /// </summary>
        /// <value>
        /// The name of the user.
        /// </value>
        string UserName { get; }

        /// <summary>
        /// Gets the name of the database.
        /// </summary>
        /// <value>
        /// The name of the database.
        /// </value>
        string DatabaseName { get; }

        /// <summary>
        /// Gets the type of the diagnostic.
        /// </summary>
        /// <value>
        /// The type of the diagnostic.
        /// </value>
        InstrumentDiagnosticType DiagnosticType { get; }
        /// <summary>
        /// Set when the instrument reports low disk space.
        /// </summary>
        bool LowDiskSpace { get; }

        string ApplicationVersion { get; }

     }
}
