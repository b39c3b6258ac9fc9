/*
 * Holds the cover page and header/footer settings for a report, split into display strings and
 * flags that show or hide each item. Every setter raises Prism's PropertyChanged only when the
 * value differs, so bound views refresh only on real changes. CopyTo writes the settings into an
 * existing instance, so that instance's listeners see each changed value, while Clone builds a new
 * one. In CopyTo, the database host fields are copied only in compliance mode and cleared
 * otherwise. Clone copies them unconditionally.
 */
using System;
using Microsoft.Practices.Prism.ViewModel;
using Agilent.AriaMx.Infrastructure;
using System.Xml.Serialization;

namespace Agilent.AriaMx.Module.Reports.Models
{
    /// <summary>
    /// NotificationObject supplies RaisePropertyChanged. The lambda form takes the property name
    /// from the expression, so renaming a property keeps its notification name in step.
    /// </summary>
    public class CoverPageSettings : NotificationObject, ICloneable
    {
        #region Members
        /// <summary>
        /// Stored and copied as plain text. No signing or checking happens in this class.
        /// </summary>
        private string m_eSignature;
        private string m_reportTitle, m_reportDescription;
        private string m_leftText, m_centerText, m_rightText;
        /// <summary>
        /// Every run and instrument detail is kept as a preformatted string, so dates and times get
        /// no parsing or formatting here. All of them start as null until assigned.
        /// </summary>
        private string m_runBy, m_runStartDateTime,
                        m_runEndDateTime, m_instrumentName, m_instrumentType, m_softwareVersion, m_ElapsedTime,
                        m_lastModifiedDateTime, m_experimentType, m_firmwareVersion, m_serialNo, m_databaseHost;
        /// <summary>
        /// Every visibility flag starts true, so a new instance shows every item until it is turned
        /// off. IsRunDateVisible is backed by m_isRunDateeVisible.
        /// </summary>
        private bool m_showExperimentInfo = true, m_isSoftwareVersionVisible = true,
                    m_isInstrumentNameVisible = true, m_isInstrumentTypeVisible = true, m_isRunTimeVisible = true,
                    m_isLastModifiedDateTimeVisible = true, m_isRunDateeVisible = true, m_isRunByVisible = true, m_isGraphicsVisible = true,
                    m_reportGenerationDateVisible = true, m_isFooterVisible = true, m_showExperimentsList = true,
                    m_isFirmwareVersionVisible = true, m_isSerialNoVisible = true, m_isDatabaseHostVisible = true;
        /// <summary>
        /// Held as text like the other dates. Nothing in this class fills it in.
        /// </summary>
        private string m_reportGeneratedDate;
        #endregion

        #region Constructor
        /// <summary>
        /// There is no initialization beyond the field initializers, so strings are null and flags
        /// are true.
        /// </summary>
        public CoverPageSettings()
        {

        }
        #endregion

        #region Properties
        public string ESignature
        {
            get { return m_eSignature; }

            set
            {
                if (m_eSignature != value)
                {
                    m_eSignature = value;
                    // String != compares contents, so assigning an equal string raises nothing.
                    this.RaisePropertyChanged(() => this.ESignature);
                }
            }
        }
        /// <summary>
        /// It is set from outside and copied as is by both CopyTo and Clone.
        /// </summary>
        public string ReportGeneratedDate
        {
            get { return m_reportGeneratedDate; }

            set
            {
                if (m_reportGeneratedDate != value)
                {
                    m_reportGeneratedDate = value;
                    this.RaisePropertyChanged(() => this.ReportGeneratedDate);
                }
            }
        }
        /// <summary>
        /// Changes to this flag and the other flags notify under their own property names, so each
        /// binding refreshes separately.
        /// </summary>
        public bool ShowExperimentsList
        {
            get { return m_showExperimentsList; }

            set
            {
                if (m_showExperimentsList != value)
                {
                    m_showExperimentsList = value;
                    this.RaisePropertyChanged(() => this.ShowExperimentsList);
                }
            }
        }



        /// <summary>
        /// Same change-only notification as the other flags, with true as the default.
        /// </summary>
        public bool IsGraphicsVisible
        {
            get { return m_isGraphicsVisible; }

            set
            {
                if (m_isGraphicsVisible != value)
                {
                    m_isGraphicsVisible = value;
                    this.RaisePropertyChanged(() => this.IsGraphicsVisible);
                }
            }
        }
        /// <summary>
        /// The property name has an Is prefix, but its backing field m_reportGenerationDateVisible
        /// does not. The notification uses the property name.
        /// </summary>
        public bool IsReportGenerationDateVisible
        {
            get { return m_reportGenerationDateVisible; }

            set
            {
                if (m_reportGenerationDateVisible != value)
                {
                    m_reportGenerationDateVisible = value;
                    this.RaisePropertyChanged(() => this.IsReportGenerationDateVisible);
                }
            }
        }
        /// <summary>
        /// It defaults to true like every other flag here.
        /// </summary>
        public bool IsFooterVisible
        {
            get { return m_isFooterVisible; }

            set
            {
                if (m_isFooterVisible != value)
                {
                    m_isFooterVisible = value;
                    this.RaisePropertyChanged(() => this.IsFooterVisible);
                }
            }
        }

        /// <summary>
        /// LeftText, CenterText and RightText are three independent strings. Nothing joins or
        /// checks them in this class.
        /// </summary>
        public string LeftText
        {
            get { return m_leftText; }

            set
            {
                if (m_leftText != value)
                {
                    m_leftText = value;
                    this.RaisePropertyChanged(() => this.LeftText);
                }
            }
        }
        public string CenterText
        {
            get { return m_centerText; }

            set
            {
                if (m_centerText != value)
                {
                    m_centerText = value;
                    this.RaisePropertyChanged(() => this.CenterText);
                }
            }
        }
        public string RightText
        {
            get { return m_rightText; }

            set
            {
                if (m_rightText != value)
                {
                    m_rightText = value;
                    this.RaisePropertyChanged(() => this.RightText);
                }
            }
        }
        /// <summary>
        /// This is a text value, not an enum, so any string is accepted.
        /// </summary>
        public string ExperimentType
        {
            get { return m_experimentType; }

            set
            {
                if (m_experimentType != value)
                {
                    m_experimentType = value;
                    this.RaisePropertyChanged(() => this.ExperimentType);
                }
            }
        }

        /// <summary>
        /// Null is allowed. A change from null to a value, or back, raises a notification.
        /// </summary>
        public string ReportTitle
        {
            get { return m_reportTitle; }

            set
            {
                if (m_reportTitle != value)
                {
                    m_reportTitle = value;
                    this.RaisePropertyChanged(() => this.ReportTitle);
                }
            }
        }
        /// <summary>
        /// It is copied by both CopyTo and Clone with no trimming or length limit.
        /// </summary>
        public string ReportDescription
        {
            get { return m_reportDescription; }

            set
            {
                if (m_reportDescription != value)
                {
                    m_reportDescription = value;
                    this.RaisePropertyChanged(() => this.ReportDescription);
                }
            }
        }
        /// <summary>
        /// The flag only records whether the value should be shown. SoftwareVersion keeps its text
        /// either way.
        /// </summary>
        public bool IsSoftwareVersionVisible
        {
            get { return m_isSoftwareVersionVisible; }

            set
            {
                if (m_isSoftwareVersionVisible != value)
                {
                    m_isSoftwareVersionVisible = value;
                    this.RaisePropertyChanged(() => this.IsSoftwareVersionVisible);
                }
            }
        }
        /// <summary>
        /// It is paired with FirmwareVersion in the same way.
        /// </summary>
        public bool IsFirmwareVersionVisible
        {
            get { return m_isFirmwareVersionVisible; }

            set
            {
                if (m_isFirmwareVersionVisible != value)
                {
                    m_isFirmwareVersionVisible = value;
                    this.RaisePropertyChanged(() => this.IsFirmwareVersionVisible);
                }
            }
        }
        /// <summary>
        /// It is paired with SerialNo.
        /// </summary>
        public bool IsSerialNoVisible
        {
            get { return m_isSerialNoVisible; }

            set
            {
                if (m_isSerialNoVisible != value)
                {
                    m_isSerialNoVisible = value;
                    this.RaisePropertyChanged(() => this.IsSerialNoVisible);
                }
            }
        }

        /// <summary>
        /// The flag and DatabaseHost are the only values whose copy in CopyTo depends on compliance
        /// mode. Outside that mode, CopyTo forces the flag to false.
        /// </summary>
        public bool IsDatabaseHostVisible
        {
            get { return m_isDatabaseHostVisible; }

            set
            {
                if (m_isDatabaseHostVisible != value)
                {
                    m_isDatabaseHostVisible = value;
                    this.RaisePropertyChanged(() => this.IsDatabaseHostVisible);
                }
            }
        }
        /// <summary>
        /// It is independent of ShowExperimentsList. Each flag can be set alone.
        /// </summary>
        public bool ShowExperimentInfo
        {
            get { return m_showExperimentInfo; }

            set
            {
                if (m_showExperimentInfo != value)
                {
                    m_showExperimentInfo = value;
                    this.RaisePropertyChanged(() => this.ShowExperimentInfo);
                }
            }
        }

        /// <summary>
        /// It is paired with the ElapsedTime text.
        /// </summary>
        public bool IsRunTimeVisible
        {
            get { return m_isRunTimeVisible; }

            set
            {
                if (m_isRunTimeVisible != value)
                {
                    m_isRunTimeVisible = value;
                    this.RaisePropertyChanged(() => this.IsRunTimeVisible);
                }
            }
        }
        /// <summary>
        /// It is paired with LastModifiedDateTime.
        /// </summary>
        public bool IsLastModifiedDateTimeVisible
        {
            get { return m_isLastModifiedDateTimeVisible; }

            set
            {
                if (m_isLastModifiedDateTimeVisible != value)
                {
                    m_isLastModifiedDateTimeVisible = value;
                    this.RaisePropertyChanged(() => this.IsLastModifiedDateTimeVisible);
                }
            }
        }
        /// <summary>
        /// It is paired with InstrumentName.
        /// </summary>
        public bool IsInstrumentNameVisible
        {
            get { return m_isInstrumentNameVisible; }

            set
            {
                if (m_isInstrumentNameVisible != value)
                {
                    m_isInstrumentNameVisible = value;
                    this.RaisePropertyChanged(() => this.IsInstrumentNameVisible);
                }
            }
        }
        /// <summary>
        /// It is paired with InstrumentType.
        /// </summary>
        public bool IsInstrumentTypeVisible
        {
            get { return m_isInstrumentTypeVisible; }

            set
            {
                if (m_isInstrumentTypeVisible != value)
                {
                    m_isInstrumentTypeVisible = value;
                    this.RaisePropertyChanged(() => this.IsInstrumentTypeVisible);
                }
            }
        }
        /// <summary>
        /// It is paired with RunBy.
        /// </summary>
        public bool IsRunByVisible
        {
            get { return m_isRunByVisible; }

            set
            {
                if (m_isRunByVisible != value)
                {
                    m_isRunByVisible = value;
                    this.RaisePropertyChanged(() => this.IsRunByVisible);
                }
            }
        }
        /// <summary>
        /// The public name IsRunDateVisible is also the name raised in notifications, although the
        /// backing field is spelled m_isRunDateeVisible.
        /// </summary>
        public bool IsRunDateVisible
        {
            get { return m_isRunDateeVisible; }

            set
            {
                if (m_isRunDateeVisible != value)
                {
                    m_isRunDateeVisible = value;
                    this.RaisePropertyChanged(() => this.IsRunDateVisible);
                }
            }
        }
        /// <summary>
        /// The start and end are separate strings. No order between them is enforced.
        /// </summary>
        public string RunStartDateTime
        {
            get { return m_runStartDateTime; }

            set
            {
                if (m_runStartDateTime != value)
                {
                    m_runStartDateTime = value;
                    this.RaisePropertyChanged(() => this.RunStartDateTime);
                }
            }
        }
        /// <summary>
        /// A free-text value, stored as given.
        /// </summary>
        public string RunBy
        {
            get { return m_runBy; }

            set
            {
                if (m_runBy != value)
                {
                    m_runBy = value;
                    this.RaisePropertyChanged(() => this.RunBy);
                }
            }
        }

        /// <summary>
        /// It is not compared with RunStartDateTime. Either one may be null.
        /// </summary>
        public string RunEndDateTime
        {
            get { return m_runEndDateTime; }

            set
            {
                if (m_runEndDateTime != value)
                {
                    m_runEndDateTime = value;
                    this.RaisePropertyChanged(() => this.RunEndDateTime);
                }
            }
        }
        /// <summary>
        /// Set from outside, and copied as is.
        /// </summary>
        public string InstrumentName
        {
            get { return m_instrumentName; }

            set
            {
                if (m_instrumentName != value)
                {
                    m_instrumentName = value;
                    this.RaisePropertyChanged(() => this.InstrumentName);
                }
            }
        }
        /// <summary>
        /// Set from outside, and copied as is.
        /// </summary>
        public string InstrumentType
        {
            get { return m_instrumentType; }

            set
            {
                if (m_instrumentType != value)
                {
                    m_instrumentType = value;
                    this.RaisePropertyChanged(() => this.InstrumentType);
                }
            }
        }
        /// <summary>
        /// It is copied by both CopyTo and Clone regardless of IsSoftwareVersionVisible.
        /// </summary>
        public string SoftwareVersion
        {
            get { return m_softwareVersion; }

            set
            {
                if (m_softwareVersion != value)
                {
                    m_softwareVersion = value;
                    this.RaisePropertyChanged(() => this.SoftwareVersion);
                }
            }
        }
        /// <summary>
        /// Held as text with no version parsing.
        /// </summary>
        public string FirmwareVersion
        {
            get { return m_firmwareVersion; }

            set
            {
                if (m_firmwareVersion != value)
                {
                    m_firmwareVersion = value;
                    this.RaisePropertyChanged(() => this.FirmwareVersion);
                }
            }
        }
        /// <summary>
        /// Held as text. No format is checked.
        /// </summary>
        public string SerialNo
        {
            get { return m_serialNo; }

            set
            {
                if (m_serialNo != value)
                {
                    m_serialNo = value;
                    this.RaisePropertyChanged(() => this.SerialNo);
                }
            }
        }
        /// <summary>
        /// In CopyTo it reaches the target only in compliance mode. Clone copies it always.
        /// </summary>
        public string DatabaseHost
        {
            get { return m_databaseHost; }

            set
            {
                if (m_databaseHost != value)
                {
                    m_databaseHost = value;
                    this.RaisePropertyChanged(() => this.DatabaseHost);
                }
            }
        }

        /// <summary>
        /// It is stored as text, so it is not computed from the start and end times here.
        /// </summary>
        public string ElapsedTime
        {
            get { return m_ElapsedTime; }

            set
            {
                if (m_ElapsedTime != value)
                {
                    m_ElapsedTime = value;
                    this.RaisePropertyChanged(() => this.ElapsedTime);
                }
            }
        }
        /// <summary>
        /// Held as text like the other timestamps.
        /// </summary>
        public string LastModifiedDateTime
        {
            get { return m_lastModifiedDateTime; }

            set
            {
                if (m_lastModifiedDateTime != value)
                {
                    m_lastModifiedDateTime = value;
                    this.RaisePropertyChanged(() => this.LastModifiedDateTime);
                }
            }
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// The target must be non-null, because the first assignment would otherwise throw. Each
        /// target setter raises a notification only for values that differ, so an identical target
        /// gets none.
        /// </summary>
        public void CopyTo(CoverPageSettings coverPageSetting)
        {
            #region'Copying everything from our reporting object into the variable we were passed in
            // The copy goes through public setters rather than fields, so the target's bindings
            // update.
            coverPageSetting.CenterText = this.CenterText;
            coverPageSetting.ExperimentType = this.ExperimentType;
            coverPageSetting.IsFooterVisible = this.IsFooterVisible;
            coverPageSetting.IsGraphicsVisible = this.IsGraphicsVisible;
            coverPageSetting.IsInstrumentNameVisible = this.IsInstrumentNameVisible;
            coverPageSetting.IsInstrumentTypeVisible = this.IsInstrumentTypeVisible;
            coverPageSetting.IsLastModifiedDateTimeVisible = this.IsLastModifiedDateTimeVisible;
            coverPageSetting.IsReportGenerationDateVisible = this.IsReportGenerationDateVisible;
            coverPageSetting.IsRunByVisible = this.IsRunByVisible;
            coverPageSetting.IsRunDateVisible = this.IsRunDateVisible;
            coverPageSetting.IsRunTimeVisible = this.IsRunTimeVisible;
            coverPageSetting.IsSoftwareVersionVisible = this.IsSoftwareVersionVisible;
            coverPageSetting.IsFirmwareVersionVisible = this.IsFirmwareVersionVisible;
            coverPageSetting.IsSerialNoVisible = this.IsSerialNoVisible;
            // Compliance mode is read at copy time, so the same source can give different targets
            // if the mode changes between calls.
            if (ApplicationConfigurations.InComplianceMode)
            {
                coverPageSetting.IsDatabaseHostVisible = this.IsDatabaseHostVisible;
                coverPageSetting.DatabaseHost = this.DatabaseHost;
            }
            else
            {
                // Outside compliance mode the host is hidden and blanked in the target even when
                // the source has a host set.
                coverPageSetting.IsDatabaseHostVisible = false;
                coverPageSetting.DatabaseHost = string.Empty;
            }
            // Everything after the compliance branch is copied unconditionally.
            coverPageSetting.LeftText = this.LeftText;
            coverPageSetting.ReportDescription = this.ReportDescription;
            coverPageSetting.ReportTitle = this.ReportTitle;
            coverPageSetting.RightText = this.RightText;
            coverPageSetting.ShowExperimentInfo = this.ShowExperimentInfo;
            coverPageSetting.ShowExperimentsList = this.ShowExperimentsList;
            coverPageSetting.ReportGeneratedDate = this.ReportGeneratedDate;
            coverPageSetting.RunStartDateTime = this.RunStartDateTime;
            coverPageSetting.RunEndDateTime = this.RunEndDateTime;
            coverPageSetting.RunBy = this.RunBy;
            coverPageSetting.InstrumentName = this.InstrumentName;
            coverPageSetting.InstrumentType = this.InstrumentType;
            coverPageSetting.SoftwareVersion = this.SoftwareVersion;
            coverPageSetting.FirmwareVersion = this.FirmwareVersion;
            coverPageSetting.SerialNo = this.SerialNo;
            coverPageSetting.ElapsedTime = this.ElapsedTime;
            coverPageSetting.LastModifiedDateTime = this.LastModifiedDateTime;
            // ESignature is copied last. A listener on the target sees every other value already
            // updated when this one changes.
            coverPageSetting.ESignature = this.ESignature;
            #endregion
        }


        #endregion

        #region "ICloneable Implementation"
        public object Clone()
        {
            // Unlike CopyTo, this copies IsDatabaseHostVisible and DatabaseHost without looking at
            // compliance mode. The new object has no subscribers while the initializer runs.
            return new CoverPageSettings()
                           {
                               CenterText = this.CenterText,
                               ExperimentType = this.ExperimentType,
                               IsFooterVisible = this.IsFooterVisible,
                               IsGraphicsVisible = this.IsGraphicsVisible,
                               IsInstrumentNameVisible = this.IsInstrumentNameVisible,
                               IsInstrumentTypeVisible = this.IsInstrumentTypeVisible,
                               IsLastModifiedDateTimeVisible = this.IsLastModifiedDateTimeVisible,
                               IsReportGenerationDateVisible = this.IsReportGenerationDateVisible,
                               IsRunByVisible = this.IsRunByVisible,
                               IsRunDateVisible = this.IsRunDateVisible,
                               IsRunTimeVisible = this.IsRunTimeVisible,
                               IsSoftwareVersionVisible = this.IsSoftwareVersionVisible,
                               IsFirmwareVersionVisible = this.IsFirmwareVersionVisible,
                               IsSerialNoVisible = this.IsSerialNoVisible,
                               IsDatabaseHostVisible = this.IsDatabaseHostVisible,
                               LeftText = this.LeftText,
                               ReportDescription = this.ReportDescription,
                               ReportTitle = this.ReportTitle,
                               RightText = this.RightText,
                               ShowExperimentInfo = this.ShowExperimentInfo,
                               ShowExperimentsList = this.ShowExperimentsList,
                               ReportGeneratedDate = this.ReportGeneratedDate,
                               RunStartDateTime = this.RunStartDateTime,
                               RunEndDateTime = this.RunEndDateTime,
                               RunBy = this.RunBy,
                               InstrumentName = this.InstrumentName,
                               InstrumentType = this.InstrumentType,
                               SoftwareVersion = this.SoftwareVersion,
                               FirmwareVersion = this.FirmwareVersion,
                               SerialNo = this.SerialNo,
                               DatabaseHost = this.DatabaseHost,
                               ElapsedTime = this.ElapsedTime,
                               LastModifiedDateTime = this.LastModifiedDateTime,
                               ESignature = this.ESignature
                           };
        }
        #endregion
    }
}
