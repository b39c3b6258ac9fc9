/*
 * Builds the analysis object for a run: the protocol type picks the analysis class, and the run's
 * plates then decide two optional result groups. The melt-curve group is kept only when some
 * plate's thermal profile has a Melt segment, and the standard-curve group only when some plate
 * has a Standard well. Each is added when needed and missing, or removed when present and not
 * needed, so an analysis class with either default ends up matching the run. Both checks go over
 * every plate in the multi-plate model and stop at the first plate that matches.
 */
namespace Agilent.AriaMx.Infrastructure
{
	using System;
	using System.Linq;

	using Agilent.AriaMx.Configuration;
	using Agilent.AriaMx.Model.Analysis;
	using Agilent.AriaMx.Model.Analysis.QuickstartAnalysis;
	using Agilent.AriaMx.ModelNew.PlateRun;
	using Agilent.AriaMx.ModelNew.PlateSetup;
	using Agilent.AriaMx.ModelNew.ThermalProfileSetup;

	public class PlateAnalysisGenerator
	{
		/// <summary>
		/// Get a new instance of Plate analysis per 
		/// currentProtocolType and analysis params.
		/// </summary>
		/// <param name="currentProtocolType"></param>
		/// <param name="multiPlateRunScreenSetModel"></param>
		/// <returns></returns>
		public static IPlateAnalysis GetPlateAnalysis(ProtocolType currentProtocolType, MultiPlateRunScreenSetModel multiPlateRunScreenSetModel)
		{
			// Stays null when the protocol type has no case below; the null checks on the later
			// steps then skip all result adjustment and the caller receives null.
			IPlateAnalysis plateAnalysis = null;
			switch (currentProtocolType)
			{
				// A user-defined experiment is analysed as a new one is made (the default options' probe type);
				// QPCR, MeltCurve and SQ are the types worked out from the wells and the profile.
				case ProtocolType.QPCRFluorescentProbe:
				case ProtocolType.UserDefined:
				case ProtocolType.QPCR:
					plateAnalysis = new FluorescentProbeAnalysis(multiPlateRunScreenSetModel);
					break;
				case ProtocolType.QPCRdsDNABindingDye:
				case ProtocolType.MeltCurve:
					plateAnalysis = new DsDnaBindingDyeAnalysis(multiPlateRunScreenSetModel);
					break;
				case ProtocolType.ComparativeQuantitation:
				case ProtocolType.SQ:
					plateAnalysis = new ComparativeQuantitationAnalysis(multiPlateRunScreenSetModel);
					break;
				// All allele discrimination variants share one analysis class.
				case ProtocolType.AlleleDiscrimination:
				case ProtocolType.Allele_Fluorescent_Probe:
				case ProtocolType.AlleleDiscriminationFluorescenceProbe:
				case ProtocolType.AlleleDiscriminationRealTime:
				case ProtocolType.AlleleDiscriminationPlateRead:
				case ProtocolType.AlleleDiscriminationAndQuantitation:
				case ProtocolType.AlleleDiscriminationAndQuantitationFAM:
					plateAnalysis = new AlleleDiscriminationAnalysis(multiPlateRunScreenSetModel);
					break;
				case ProtocolType.QualificationTestResults:
					plateAnalysis = new InstrumentQualificationTestAnalysis(multiPlateRunScreenSetModel);
					break;
				case ProtocolType.HRM:
					plateAnalysis = new HRMCalibrationPlateAnalysis(multiPlateRunScreenSetModel);
					break;
				// PowerCal, VerifiCal and SNPQCDRCCurvePlus each have their own case, but all
				// three build the same SelfTestAnalysis as the region below.
				case ProtocolType.PowerCal:
					plateAnalysis = new SelfTestAnalysis(multiPlateRunScreenSetModel);
					break;
				case ProtocolType.VerifiCal:
					plateAnalysis = new SelfTestAnalysis(multiPlateRunScreenSetModel);
					break;
				// BindingDyeAnalysis reuses the dsDNA binding dye analysis already chosen for
				// QPCRdsDNABindingDye and MeltCurve.
				case ProtocolType.BindingDyeAnalysis:
					plateAnalysis = new DsDnaBindingDyeAnalysis(multiPlateRunScreenSetModel);
					break;
				case ProtocolType.SNPQCDRCCurvePlus:
					plateAnalysis = new SelfTestAnalysis(multiPlateRunScreenSetModel);
					break;

				#region FutureImplementation
				// Each quickstart, calibration and verification protocol in this region is
				// analysed as a self test.
				case ProtocolType.QuickstartPreRunCheck:
					plateAnalysis = new SelfTestAnalysis(multiPlateRunScreenSetModel);
					break;
				case ProtocolType.QuickstartPostRunCheck:
					plateAnalysis = new SelfTestAnalysis(multiPlateRunScreenSetModel);
					break;
				case ProtocolType.QuickstartFilterCalibration:
					plateAnalysis = new SelfTestAnalysis(multiPlateRunScreenSetModel);
					break;
				case ProtocolType.QuickstartAlignment:
					plateAnalysis = new SelfTestAnalysis(multiPlateRunScreenSetModel);
					break;
				case ProtocolType.LEDPowerCal:
					plateAnalysis = new SelfTestAnalysis(multiPlateRunScreenSetModel);
					break;
				case ProtocolType.RadiometricCal:
					plateAnalysis = new SelfTestAnalysis(multiPlateRunScreenSetModel);
					break;
				case ProtocolType.OffsetCal:
					plateAnalysis = new SelfTestAnalysis(multiPlateRunScreenSetModel);
					break;
				case ProtocolType.ROICal:
					plateAnalysis = new SelfTestAnalysis(multiPlateRunScreenSetModel);
					break;
				case ProtocolType.ComponentCal:
					plateAnalysis = new SelfTestAnalysis(multiPlateRunScreenSetModel);
					break;
				case ProtocolType.VerifiQC:
					plateAnalysis = new SelfTestAnalysis(multiPlateRunScreenSetModel);
					break;
				case ProtocolType.VerifiPreRunCheck:
					plateAnalysis = new SelfTestAnalysis(multiPlateRunScreenSetModel);
					break;
				#endregion
			}

			//Meltcurve is specific to specific Thermal protocols. Add according to changes in thermal profile.
			var isMeltCurveAllowed = IsMeltCurveResultNeeded(multiPlateRunScreenSetModel, currentProtocolType);

			// The group is judged present by its MeltCurveAnalysisResult key. Adding only when
			// that key is missing keeps the group from being added twice, and removing only when
			// it is there keeps removal from running on an analysis that never had it.
			if (isMeltCurveAllowed && plateAnalysis != null && !plateAnalysis.AnalysisResults.ContainsKey(AnalysisResultType.MeltCurveAnalysisResult))
			{
				plateAnalysis.AddAnalysisResults(AnalysisResultsGroup.MeltCurveAndDifferencePlots);
			}
			else if (!isMeltCurveAllowed && plateAnalysis != null && plateAnalysis.AnalysisResults.ContainsKey(AnalysisResultType.MeltCurveAnalysisResult))
			{
				plateAnalysis.RemoveAnalysisResults(AnalysisResultsGroup.MeltCurveAndDifferencePlots);
			}

			// The Standard result is tied to the StandardCurve group: adding or removing that
			// group is how Standard results follow the presence of Standard wells.
			var isStandardWellTypeAllowed = IsStandardWellTypeExists(multiPlateRunScreenSetModel);

			// The same add-or-remove rule as for melt curves, keyed on
			// StandardCurveAnalysisResult. For example, an analysis without that key on a plate
			// with a Standard well gains the StandardCurve group, and one with the key on a plate
			// without Standard wells loses it.
			if (isStandardWellTypeAllowed && plateAnalysis != null && !plateAnalysis.AnalysisResults.ContainsKey(AnalysisResultType.StandardCurveAnalysisResult))
			{
				plateAnalysis.AddAnalysisResults(AnalysisResultsGroup.StandardCurve);
			}
			else if (!isStandardWellTypeAllowed && plateAnalysis != null && plateAnalysis.AnalysisResults.ContainsKey(AnalysisResultType.StandardCurveAnalysisResult))
			{
				plateAnalysis.RemoveAnalysisResults(AnalysisResultsGroup.StandardCurve);
			}

			return plateAnalysis;
		}

		/// <summary>
		/// Returns true if meltcurve stage with hold need to be enabled.
		/// </summary>
		/// <param name="multiPlateModel">MultiPlateRunScreenSetModel</param>
		/// <param name="protocolType"></param>
		/// <returns></returns>
		private static bool IsMeltCurveResultNeeded(MultiPlateRunScreenSetModel multiPlateModel, ProtocolType protocolType)
		{
			bool result = false;
			// An empty plate set, or plates whose profiles have no Melt segment, leaves the result
			// false. The inner break ends the segment scan, and the outer break stops the plate
			// scan once a Melt segment has been found.
			foreach (SinglePlateRunScreenSetModel singlePlateModel in multiPlateModel)
			{
				foreach (IThermalProfileProtocolSegment item in singlePlateModel.ThermalProfileSetupScreenModel.ThermalProfileProtocol)
				{
					if (item.SegmentType == SegmentType.Melt)
					{
						result = true;
						break;
					}
				}

				if (result)
				{
					break;
				}
			}

			return result;
		}

		/// <summary>
		/// Method to check if Standard type exists in plate setup
		/// </summary>
		/// <param name="multiPlateModel"></param>
		/// <returns></returns>
		public static bool IsStandardWellTypeExists(MultiPlateRunScreenSetModel multiPlateModel)
		{
			var result = false;
			foreach (SinglePlateRunScreenSetModel singlePlateModel in multiPlateModel)
			{
				// Well types are matched by Name string against the STANDARD well type, so only an
				// exact, case-sensitive name match counts as a Standard well.
				var wellTypes = singlePlateModel.PlateSetupScreenModel.PlateProtocol.GetUniqueWellTypes();
				IWellType[] uniqueWellTypes = wellTypes.ToArray();

				for (int i = 0; i < uniqueWellTypes.Count(); i++)
				{
					if (uniqueWellTypes[i].Name == QpcrWellType.STANDARD.Name)
					{
						result = true;
						break;
					}
				}

				// Once one plate has a Standard well, the remaining plates are not read.
				if (result)
				{
					break;
				}
			}

			return result;
		}
	}
}
