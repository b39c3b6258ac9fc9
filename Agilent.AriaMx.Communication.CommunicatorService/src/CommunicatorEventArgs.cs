/*
 * Event-argument types the communicator uses to report socket connection and disconnection,
 * instrument discovery, assay ownership and recovery progress, dye configuration and
 * experiment-file operations. Nearly all of them take their data through the constructor and
 * expose it through getters only, so a handler receives a fixed snapshot it cannot change. The
 * exception is SocketDeleteCurrentExperimentFileResponse, whose Success has a public setter.
 * SocketDiscoverEventArgs can be built either from any IDiscoveryRepliedMessage, such as the
 * discovery or pending-files reply objects above, or from individual values.
 */
using System;
using System.Collections.Generic;
using Agilent.AriaMx.Communication.CommunicatorService;

namespace Agilent.AriaMx.Communication.CommunicatorService
{
    /// <summary>
    /// Connection result for one endpoint. Success is kept as the raw integer passed in, so
    /// handlers must compare it against the codes used by whatever raises the event.
    /// </summary>
    public class SocketConnectEventArgs : EventArgs
    {
        private string sIPAddress;
        private ushort uConnectionPort;
        private int iSuccess;

        public SocketConnectEventArgs(string IPAddress, ushort ConnectionPort, int Success)
        {
            sIPAddress = IPAddress;
            uConnectionPort = ConnectionPort;
            iSuccess = Success;
        }

        public string IPAddress
        {
            get
            {
                return sIPAddress;
            }
        }

        public ushort ConnectionPort
        {
            get
            {
                return uConnectionPort;
            }
        }
        
        public int Success
        {
            get
            {
                return iSuccess;
            }
        } 
    }

    /// <summary>
    /// Same shape as SocketConnectEventArgs, but built on auto-properties with private setters
    /// instead of explicit backing fields; both are fixed once constructed.
    /// </summary>
    public class SocketDisconnectEventArgs : EventArgs
    {
        public string IPAddress
        {
            get;
            private set;
        }

        public ushort ConnectionPort
        {
            get;
            private set;
        }

        public int Success
        {
            get;
            private set;
        }

        public SocketDisconnectEventArgs(string ipAddress, ushort connectionPort, int success)
        {
            IPAddress = ipAddress;
            ConnectionPort = connectionPort;
            Success = success;
        }
    }

    /// <summary>
    /// Describes one discovered instrument. Values are copied into private fields at construction,
    /// so later changes to the source reply object do not alter an event that has already been
    /// built.
    /// </summary>
    public class SocketDiscoverEventArgs : EventArgs
    {
        private string m_instName;
        private string m_instSerialNumber;
        private string m_instIPAdd;
        private string m_instSubnetMask;
        private string m_instGatewayMask;
        private string m_instMACAdd;
        private ushort m_communicationPort;

        private int m_FWMajorVersion;
        private int m_FWMinorVersion;
        private int m_FWYearMonthRelease;
        private int m_FWDateRevision;

        private int m_MinPCMajorVersion;
        private int m_MinPCMinorVersion;
        private int m_MinPCYearMonthRelease;
        private int m_MinPCDateRevision;
        private string m_ApplicationVersion;
        /// <summary>
        /// Maps the reply onto the event: InstrumentIdentificationString becomes InstrumentName,
        /// and the rest are copied field by field. The address, subnet, gateway and MAC strings are
        /// dereferenced by ToString, so if any of them is null this throws NullReferenceException.
        /// A null name, serial number or application version, by contrast, passes through as null.
        /// </summary>
        public SocketDiscoverEventArgs(IDiscoveryRepliedMessage discoveryRepliedMessage)
        {
            m_instName = discoveryRepliedMessage.InstrumentIdentificationString;
            m_instSerialNumber = discoveryRepliedMessage.InstrumentSerialNumber;
            m_instIPAdd = discoveryRepliedMessage.InstrumentIPAddress.ToString();
            m_instSubnetMask = discoveryRepliedMessage.InstrumentSubnetMask.ToString();
            m_instGatewayMask = discoveryRepliedMessage.InstrumentGatewayMask.ToString();
            m_instMACAdd = discoveryRepliedMessage.InstrumentMACAddress.ToString();
            m_communicationPort = discoveryRepliedMessage.InstrumentCommunicationPort;

            m_FWMajorVersion = discoveryRepliedMessage.FWMajorVersion;
            m_FWMinorVersion = discoveryRepliedMessage.FWMinorVersion;
            m_FWYearMonthRelease = discoveryRepliedMessage.FWYearMonthRelease;
            m_FWDateRevision = discoveryRepliedMessage.FWDateRevision;

            m_MinPCMajorVersion = discoveryRepliedMessage.MinPCMajorVersion;
            m_MinPCMinorVersion = discoveryRepliedMessage.MinPCMinorVersion;
            m_MinPCYearMonthRelease = discoveryRepliedMessage.MinPCYearMonthRelease;
            m_MinPCDateRevision = discoveryRepliedMessage.MinPCDateRevision;
            m_ApplicationVersion = discoveryRepliedMessage.ApplicationVersion;
        }
        /// <summary>
        /// Builds the event from separate values given in field order. This overload takes no
        /// application version, so ApplicationVersion stays null for events built this way.
        /// </summary>
        public SocketDiscoverEventArgs(String InstrumentName, string InstrumentSerialNumber, string InstrumentIPAddress, string InstrumentSubnetMask, string InstrumentGatewayMask, string InstrumentMACAddress, ushort InstrumentCommunicationPort,
                                       int FWMajorVersion, int FwMinorVersion, int FWYearMonthRelease, int FWDateRevision,
                                       int MinPCMajorVersion, int MinPCMinorVersion, int MinPCYearMonthRelease, int MinPCDateRevision)
        {
            m_instName = InstrumentName;
            m_instSerialNumber = InstrumentSerialNumber;
            m_instIPAdd = InstrumentIPAddress;
            m_instSubnetMask = InstrumentSubnetMask;
            m_instGatewayMask = InstrumentGatewayMask;
            m_instMACAdd = InstrumentMACAddress;
            m_communicationPort = InstrumentCommunicationPort;

            m_FWMajorVersion = FWMajorVersion;
            m_FWMinorVersion = FwMinorVersion;
            m_FWYearMonthRelease = FWYearMonthRelease;
            m_FWDateRevision = FWDateRevision;

            m_MinPCMajorVersion = MinPCMajorVersion;
            m_MinPCMinorVersion = MinPCMinorVersion;
            m_MinPCYearMonthRelease = MinPCYearMonthRelease;
            m_MinPCDateRevision = MinPCDateRevision;
        }

        public string InstrumentName
        {
            get
            {
                return m_instName;
            }
        }

        public string InstrumentSerialNumber
        {
            get
            {
                return m_instSerialNumber;
            }
        }
        public string InstrumentIPAddress
        {
            get
            {
                return m_instIPAdd;
            }
        }
        public string InstrumentSubnetMask
        {
            get
            {
                return m_instSubnetMask;
            }
        }
        public string InstrumentGatewayMask
        {
            get
            {
                return m_instGatewayMask;
            }
        }

        public string InstrumentMACAddress
        {
            get
            {
                return m_instMACAdd;
            }
        }
        public ushort InstrumentCommunicationPort
        {
            get
            {
                return m_communicationPort;
            }
        }
        
        public int FWMajorVersion
        {
            get
            {
                return m_FWMajorVersion;
            }
        }

        public int FwMinorVersion
        {
            get
            {
                return m_FWMinorVersion;
            }
        }

        public int FWYearMonthRelease
        {
            get
            {
                return m_FWYearMonthRelease;
            }
        }

        public int FWDateRevision
        {
            get
            {
                return m_FWDateRevision;
            }
        }

        public int MinPCMajorVersion
        {
            get
            {
                return m_MinPCMajorVersion;
            }
        }

        public int MinPCMinorVersion
        {
            get
            {
                return m_MinPCMinorVersion;
            }
        }

        public int MinPCYearMonthRelease
        {
            get
            {
                return m_MinPCYearMonthRelease;
            }
        }

        public int MinPCDateRevision
        {
            get
            {
                return m_MinPCDateRevision;
            }
        }
        public string ApplicationVersion
        {
            get
            {
                return m_ApplicationVersion;
            }
        }

    }

    /// <summary>
    /// Answer to an assay ownership query. The three flags are stored separately, so more than one
    /// may be true at once and nothing here ranks them.
    /// </summary>
    public class SocketAssayOwnerResponseEventArgs : EventArgs
    {
        private bool bOwner;
        private bool bAssayFileError;
        private bool bAssayIDMismatch;

        public SocketAssayOwnerResponseEventArgs(bool Owner,bool AssayFileError,bool AssayIDMismatch)
        {
            bOwner = Owner;
            bAssayFileError = AssayFileError;
            bAssayIDMismatch = AssayIDMismatch;
        }

        public bool Owner
        {
            get
            {
                return bOwner;
            }
        }

        public bool AssayFileError
        {
            get
            {
                return bAssayFileError;
            }
        }

        public bool AssayIDMismatch
        {
            get
            {
                return bAssayIDMismatch;
            }
        }
    }

    /// <summary>
    /// Carries the single size reported when assay recovery starts; the value is stored unchanged,
    /// with no check for zero or negative input.
    /// </summary>
    public class SocketAssayRecoveryInitiatedStatusEventArgs : EventArgs
    {
        private int iFileSize;

        public SocketAssayRecoveryInitiatedStatusEventArgs(int lFileSize)
        {
            iFileSize = lFileSize;
        }

        public int lFileSize
        {
            get
            {
                return iFileSize;
            }
        }


    }

    /// <summary>
    /// Carries the message size of an assay progress response, stored as given with no range check.
    /// </summary>
    public class SocketAssayProgressReponseEventArgs : EventArgs
    {
        private int iMsgSize;

        public SocketAssayProgressReponseEventArgs(int lMessageSize)
        {
            iMsgSize = lMessageSize;
        }

        public int lMessageSize
        {
            get
            {
                return iMsgSize;
            }
        }
    }
    /// <summary>
    /// Recovered assay definition: the assay ID together with the definition string, both stored
    /// exactly as passed, including null.
    /// </summary>
    public class SocketAssayDefinitionRecoveryEventArgs : EventArgs
    {
        private string sAssayID;
        private string sAssayDefinitionXMLFile;

        public SocketAssayDefinitionRecoveryEventArgs(string AssayID,string AssayDefinitionXMLFile)
        {
            sAssayID = AssayID;
            sAssayDefinitionXMLFile = AssayDefinitionXMLFile;
        }

        public string AssayID
        {
            get
            {
                return sAssayID;
            }
        }

        public string AssayDefinitionXMLFile
        {
            get
            {
                return sAssayDefinitionXMLFile;
            }
        }
    }

    /// <summary>
    /// Outcome of assay recovery. Success and the four failure flags are independent booleans, so
    /// handlers must test each flag themselves rather than rely on a single status value.
    /// </summary>
    public class SocketAssayRecoveryCompleteEventArgs : EventArgs
    {
        private bool bSuccess;
        private bool bAssayAbort;
        private bool bAssayTimeout;
        private bool bAssayFileError;
        private bool bAssayIDMismatch;

        public SocketAssayRecoveryCompleteEventArgs(bool Success,bool AssayAbort,bool AssayTimeout,bool AssayFileError,bool AssayIDMismatch)
        {
            bSuccess = Success;
            bAssayAbort = AssayAbort;
            bAssayTimeout = AssayTimeout;
            bAssayFileError = AssayFileError;
            bAssayIDMismatch = AssayIDMismatch;
        }

        public bool Success
        {
            get
            {
                return bSuccess;
            }
        }

        public bool AssayAbort
        {
            get
            {
                return bAssayAbort;
            }
        }

        public bool AssayTimeout
        {
            get
            {
                return bAssayTimeout;
            }
        }

        public bool AssayFileError
        {
            get
            {
                return bAssayFileError;
            }
        }

        public bool AssayIDMismatch
        {
            get
            {
                return bAssayIDMismatch;
            }
        }

    }

    public class SocketDyeConfigStatusResponseEventArgs : EventArgs
    {
        /// <summary>
        /// Holds the caller's list by reference rather than a copy. Changes made to that list after
        /// the event is built show through Dyes, and a null list is returned as null.
        /// </summary>
        List<int> m_dyes;
        public SocketDyeConfigStatusResponseEventArgs(List<int> dyes)
        {
            m_dyes = dyes;
        }
        public List<int> Dyes { get { return m_dyes; } }
    }

    /// <summary>
    /// Result of copying or deleting an experiment file for a given user type. Status is the
    /// boolean outcome, and all three values are fixed at construction.
    /// </summary>
    public class SocketCopyDeleteExperimentFileResponseEventArgs : EventArgs
    {
        public int UserType { get; private set; }
        public string ExperimentFilePath { get; private set; }
        public Boolean Status { get; private set; }
        public SocketCopyDeleteExperimentFileResponseEventArgs(int userType, string experimentFilePath, Boolean status)
        {
            this.UserType = userType;
            this.ExperimentFilePath = experimentFilePath;
            this.Status = status;
        }
    }

    /// <summary>
    /// Unlike the other event arguments, the result is assigned after construction through a public
    /// setter; Success reads false until it is set.
    /// </summary>
    public class SocketDeleteCurrentExperimentFileResponse : EventArgs
    {
        public Boolean Success { get; set; }

        public SocketDeleteCurrentExperimentFileResponse()
        {
        }
    }

}
