using System;
using System.Linq;
using Agilent.AriaMx.Configuration;
using Agilent.AriaMx.Localization;
using Microsoft.Practices.Prism.ViewModel;
using System.Windows;


namespace Agilent.AriaMx.Module.NewExperiment
{
    #region Class ExperimentType

    /// <summary>
    /// Provides the definition of our Experiment Types
    /// </summary>
    public class ExperimentType : NotificationObject
    {
        #region Constructors

        /// <summary>
        /// Constructor that takes a protocol definition.  Based upon the
        /// protocol definition, we determine the Experiment Name, etc.
        /// </summary>
        /// <param name="protocol">Protocol Type to generate ExperimentType</param>
        public ExperimentType(ProtocolType protocol)
        {
            // Protocol must be set before generating the info, because the switch reads it;
            // changing Protocol later does not refresh Name, SubType or Description.
            Protocol = protocol;
            GenerateExperimentTypeInfo();
        }

        #endregion

        #region Public Members

        #region Properties

        /// <summary>
        /// Protocol that is associated with this experiment type.
        /// </summary>
        public ProtocolType Protocol { get; set; }

        /// <summary>
        /// Width of the experiment, provided by the NewExperiment.xaml.cs. This can be used by controls which may want their width to change
        /// to mirror that of the earlier mentioned control.
        /// </summary>
        public double ActualWidth
        {
            get { return m_actualWidth; }

            // Raises change notification on every set, even when the width is unchanged, so bound
            // controls can resize to match.
            set
            {
                m_actualWidth = value;
                RaisePropertyChanged(() => ActualWidth);
            }
        }

        /// <summary>
        /// Experiment Name defined by the protocol
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Experiment Subtype defined by the protocol
        /// </summary>
        public string SubType { get; set; }

        /// <summary>
        /// Description of the Protocol Experiment Type.
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// If this particular choice is what the user has selected, then determine that here.
        /// </summary>
        public bool IsSelected
        {
            get { return m_isSelected; }

            // Notifies on every assignment so the selection highlight in the bound view stays in
            // step with the user's choice.
            set
            {
                m_isSelected = value;
                RaisePropertyChanged(() => IsSelected);
            }
        }
        #endregion

        #endregion


        #region Private Methods

        /// <summary>
        /// Based upon the protocol defined in the initial constructor, determine
        /// the experiment Name, SubType and Description.  This information will
        /// be used by the UI during Experiment Selection.
        /// </summary>
        private void GenerateExperimentTypeInfo()
        {
            //------------------------------------------------------------------
            // Decimate the experiment Name, SubType and Description from the
            // Protocol type.
            //------------------------------------------------------------------
            switch (Protocol)
            {
                // AlleleDiscriminationDyeBased is shown as Quantitative PCR with a DNA binding dye
                // including melt; the displayed name follows the strings here, not the enum member
                // name.
                case ProtocolType.AlleleDiscriminationDyeBased:
                    Name = LocalizationManager.GetLocalizedString("QuantitativePCR");
                    SubType = LocalizationManager.GetLocalizedString("DNABindingDye");
                    Description = LocalizationManager.GetLocalizedString("IncludingMelt");
                    break;

                // An empty Description or SubType means the UI shows no second or third line for
                // that choice.
                case ProtocolType.AbsoluteQuantitation:
                    //----------------------------------------------------------
                    // Quantitative PCR with a Fluorescence Probe
                    //----------------------------------------------------------
                    Name = LocalizationManager.GetLocalizedString("QuantitativePCR");
                    SubType = LocalizationManager.GetLocalizedString("FluorescenceProbe");
                    Description = string.Empty;
                    break;

                case ProtocolType.ComparativeQuantitation:
                    Name = LocalizationManager.GetLocalizedString("ComparativeQuantitation");
                    SubType = string.Empty;
                    Description = string.Empty;
                    break;

                // GenotypingDyeBased is shown under Allele Discrimination with a DNA binding dye
                // including HRM.
                case ProtocolType.GenotypingDyeBased:
                    Name = LocalizationManager.GetLocalizedString("AlleleDiscrimination");
                    SubType = LocalizationManager.GetLocalizedString("DNABindingDye");
                    Description = LocalizationManager.GetLocalizedString("IncludingHRM");
                    break;

                case ProtocolType.UserDefined:
                    Name = LocalizationManager.GetLocalizedString("UserDefined");
                    SubType = string.Empty;
                    Description = string.Empty;
                    break;

                // Any ProtocolType not listed in this switch leaves Name, SubType and Description
                // null.
                case ProtocolType.AlleleDiscriminationFluorescenceProbe:
                    Name = LocalizationManager.GetLocalizedString("AlleleDiscrimination");
                    SubType = LocalizationManager.GetLocalizedString("FluorescenceProbe");
                    Description = string.Empty;
                    break;
            }
        }

        #endregion

        #region Private Members

        /// <summary>
        /// See ActualWidth property
        /// </summary>
        private double m_actualWidth;

        /// <summary>
        /// See IsSelected property
        /// </summary>
        private bool m_isSelected;

        #endregion
    }
    #endregion
}
