namespace Agilent.AriaMx.Infrastructure
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Agilent.AriaMx.Configuration;
    using Agilent.AriaMx.Localization;
    using Agilent.AriaMx.Model.Analysis;
    using Agilent.AriaMx.Model.Analysis.Results;
    using Agilent.AriaMx.Model.PlateRunData;
    using Agilent.AriaMx.ModelNew.Generic.GeneralNew;
    using Agilent.AriaMx.ModelNew.PlateRun;
    using Agilent.AriaMx.ModelNew.PlateSetup;
    using Agilent.AriaMx.ModelNew.ThermalProfileSetup;

    /// <summary>
    /// Specifies functions for collecting RDML data for generating an RDML file.
    /// </summary>
    public static class RdmlConverter
    {
        /// <summary>
        /// Gets the data for an RDML file.
        /// </summary>
        /// <param name="multiPlateRunScreenSetModel">The plate run data.</param>
        /// <returns>An <see cref="RdmlType"/> object</returns>
        public static RdmlType GetRdmlData(MultiPlateRunScreenSetModel multiPlateRunScreenSetModel)
        {
            // A null model yields null, not an empty RdmlType.
            if (multiPlateRunScreenSetModel == null)
            {
                return null;
            }

            var rdmlData = new RdmlType();

            // Documentation contains file name and description.
            rdmlData.Documentation = new List<DocumentationType>();

            // Target contains target details.
            rdmlData.Target = GetTargetDetails(multiPlateRunScreenSetModel);

            // Dye contains Reference dye details.
            rdmlData.Dye = GetDyeDetails(multiPlateRunScreenSetModel);

            // Sample contains sample details.
            rdmlData.Sample = GetSampleDetails(multiPlateRunScreenSetModel);

            // ThermalCyclingConditions contains instrument method.
            rdmlData.ThermalCyclingConditions = GetThermalCyclingConditions(multiPlateRunScreenSetModel);

            // Experiment contains run data.
            rdmlData.Experiment = GetExperiments(multiPlateRunScreenSetModel, rdmlData.Sample, rdmlData.Target);

            // Experimenter contains user details.
            rdmlData.Experimenter = new List<ExperimenterType>();

            return rdmlData;
        }

        /// <summary>
        /// Fills the user specific details.
        /// </summary>
        /// <param name="rdmlData">Rdml data.</param>
        /// <param name="experimenter">Experimenter details.</param>
        public static void FillExperimenterDetails(RdmlType rdmlData, ExperimenterType experimenter)
        {
            // The experimenter list is replaced, not appended to, so after this call exactly one
            // experimenter is present.
            if (rdmlData.Experimenter == null || experimenter == null)
            {
                return;
            }

            rdmlData.Experimenter.Clear();
            rdmlData.Experimenter.Add(experimenter);

            // When there are no cycling conditions, this returns before the run reference is set
            // as well, so the run keeps its previous experimenter references.
            if (rdmlData.ThermalCyclingConditions == null)
            {
                return;
            }

            // Only the first experiment and its first run get the reference, and any earlier
            // references are replaced by this single Id.
            var exp = rdmlData.Experiment?.FirstOrDefault();
            if (exp != null && exp.Run != null)
            {
                var run = exp.Run.FirstOrDefault();
                if (run != null)
                {
                    if (run.Experimenter == null)
                    {
                        run.Experimenter = new List<IdReferencesType>();
                    }
                    else
                    {
                        run.Experimenter.Clear();
                    }

                    run.Experimenter.Add(new IdReferencesType { Id = experimenter.Id });
                }
            }

            var cond = rdmlData.ThermalCyclingConditions.FirstOrDefault();
            if (cond != null)
            {
                if (cond.Experimenter == null)
                {
                    cond.Experimenter = new List<IdReferencesType>();
                }
                else
                {
                    cond.Experimenter.Clear();
                }

                cond.Experimenter.Add(new IdReferencesType { Id = experimenter.Id });
            }
        }

        /// <summary>
        /// Fills the publisher specific details.
        /// </summary>
        /// <param name="rdmlData">Rdml data.</param>
        /// <param name="rdmlId">RDML Id details.</param>
        public static void FillPublisherDetails(RdmlType rdmlData, RdmlIdType rdmlId)
        {
            // A publisher record with neither publisher nor serial number removes the whole Id
            // list rather than keeping an older entry.
            if (!IsDataPresent(rdmlId))
            {
                rdmlData.Id = null;
                return;
            }

            // The list is cleared first, so repeated calls leave a single Id entry.
            if (rdmlData.Id == null)
            {
                rdmlData.Id = new List<RdmlIdType>();
            }
            else
            {
                rdmlData.Id.Clear();
            }

            rdmlData.Id.Add(rdmlId);
        }

        /// <summary>
        /// Determines whether serial number or publisher name is set.
        /// </summary>
        /// <param name="rdmlId">Rdml Id details.</param>
        /// <returns>Returns true when serial number or publisher name is set.</returns>
        private static bool IsDataPresent(RdmlIdType rdmlId)
        {
            return rdmlId != null && (
                !string.IsNullOrEmpty(rdmlId.Publisher) ||
                !string.IsNullOrEmpty(rdmlId.SerialNumber));
        }

        /// <summary>
        /// Fills the run specific details.
        /// </summary>
        /// <param name="rdmlData">Rdml data.</param>
        /// <param name="runType">Run details.</param>
        public static void FillRunDetails(RdmlType rdmlData, RunType runType)
        {
            if (rdmlData == null || rdmlData.Experiment == null || rdmlData.Experiment.Count == 0)
            {
                return;
            }

            var exptType = rdmlData.Experiment[0];

            if (exptType == null || exptType.Run == null || exptType.Run.Count == 0)
            {
                return;
            }

            // Only runs in the first experiment are searched. Details for an Id that matches no
            // run are dropped.
            var currentRun = exptType.Run.Where(r => r.Id == runType.Id).FirstOrDefault();

            if (currentRun == null)
            {
                return;
            }

            // Empty incoming values keep the current ones, so a description or background method
            // cannot be cleared through this call.
            if (!string.IsNullOrEmpty(runType.Description))
            {
                currentRun.Description = runType.Description;
            }

            if (!string.IsNullOrEmpty(runType.BackgroundDeterminationMethod))
            {
                currentRun.BackgroundDeterminationMethod = runType.BackgroundDeterminationMethod;
            }
        }

        /// <summary>
        /// Fills the target specific details.
        /// </summary>
        /// <param name="rdmlData">Rdml data.</param>
        /// <param name="targetList">Target list.</param>
        public static void FillTargetDetails(RdmlType rdmlData, List<TargetType> targetList)
        {
            if (targetList == null || rdmlData == null || rdmlData.Target == null)
            {
                return;
            }

            foreach (var updatedTarget in targetList)
            {
                // Targets are matched on Id, which for configured dyes carries the appended "1".
                // An entry whose Id is not present is ignored.
                var currentTarget = rdmlData.Target.Where(trgt => trgt.Id == updatedTarget.Id).FirstOrDefault();

                if (currentTarget != null)
                {
                    if (!string.IsNullOrEmpty(updatedTarget.Description))
                    {
                        currentTarget.Description = updatedTarget.Description;
                    }

                    if (!string.IsNullOrEmpty(updatedTarget.AmplificationEfficiencyMethod))
                    {
                        currentTarget.AmplificationEfficiencyMethod = updatedTarget.AmplificationEfficiencyMethod;
                    }

                    if (updatedTarget.Sequences != null)
                    {
                        // Each oligo is copied only when at least one of its three fields is set.
                        // Once it is copied, all three fields overwrite the destination, including
                        // empty ones.
                        if (IsDataPresent(updatedTarget.Sequences.ForwardPrimer))
                        {
                            if (currentTarget.Sequences == null)
                            {
                                currentTarget.Sequences = new SequencesType();
                            }

                            if (currentTarget.Sequences.ForwardPrimer == null)
                            {
                                currentTarget.Sequences.ForwardPrimer = new OligoType();
                            }

                            CopyData(updatedTarget.Sequences.ForwardPrimer, currentTarget.Sequences.ForwardPrimer);
                        }

                        if (IsDataPresent(updatedTarget.Sequences.ReversePrimer))
                        {
                            if (currentTarget.Sequences == null)
                            {
                                currentTarget.Sequences = new SequencesType();
                            }

                            if (currentTarget.Sequences.ReversePrimer == null)
                            {
                                currentTarget.Sequences.ReversePrimer = new OligoType();
                            }

                            CopyData(updatedTarget.Sequences.ReversePrimer, currentTarget.Sequences.ReversePrimer);
                        }

                        if (IsDataPresent(updatedTarget.Sequences.Probe1))
                        {
                            if (currentTarget.Sequences == null)
                            {
                                currentTarget.Sequences = new SequencesType();
                            }

                            if (currentTarget.Sequences.Probe1 == null)
                            {
                                currentTarget.Sequences.Probe1 = new OligoType();
                            }

                            CopyData(updatedTarget.Sequences.Probe1, currentTarget.Sequences.Probe1);
                        }

                        if (IsDataPresent(updatedTarget.Sequences.Probe2))
                        {
                            if (currentTarget.Sequences == null)
                            {
                                currentTarget.Sequences = new SequencesType();
                            }

                            if (currentTarget.Sequences.Probe2 == null)
                            {
                                currentTarget.Sequences.Probe2 = new OligoType();
                            }

                            CopyData(updatedTarget.Sequences.Probe2, currentTarget.Sequences.Probe2);
                        }

                        if (IsDataPresent(updatedTarget.Sequences.Amplicon))
                        {
                            if (currentTarget.Sequences == null)
                            {
                                currentTarget.Sequences = new SequencesType();
                            }

                            if (currentTarget.Sequences.Amplicon == null)
                            {
                                currentTarget.Sequences.Amplicon = new OligoType();
                            }

                            CopyData(updatedTarget.Sequences.Amplicon, currentTarget.Sequences.Amplicon);
                        }
                    }

                    // A commercial assay needs both company and order number before it is copied.
                    // Other sections accept any single field.
                    if (IsDataPresent(updatedTarget.CommercialAssay))
                    {
                        if (currentTarget.CommercialAssay == null)
                        {
                            currentTarget.CommercialAssay = new CommercialAssayType();
                        }

                        CopyData(updatedTarget.CommercialAssay, currentTarget.CommercialAssay);
                    }
                }
            }
        }

        /// <summary>
        /// Fills the sample specific details.
        /// </summary>
        /// <param name="rdmlData">Rdml data.</param>
        /// <param name="sampleList">Sample list.</param>
        public static void FillSampleDetails(RdmlType rdmlData, List<SampleType> sampleList)
        {
            if (sampleList == null || rdmlData == null || rdmlData.Sample == null)
            {
                return;
            }

            foreach (var updatedSample in sampleList)
            {
                // Samples are matched on the generated name Id. Incoming entries with no match are
                // ignored.
                var currentSample = rdmlData.Sample.Where(samp => samp.Id == updatedSample.Id).FirstOrDefault();

                if (currentSample != null)
                {
                    // Each section overwrites the destination as a whole once its presence check
                    // passes. The checks are: a non-zero quantity value, a quality method or
                    // non-zero result, or an enzyme, priming method or cycling reference.
                    if (IsDataPresent(updatedSample.CdnaSynthesisMethod))
                    {
                        if (currentSample.CdnaSynthesisMethod == null)
                        {
                            currentSample.CdnaSynthesisMethod = new CdnaSynthesisMethodType();
                        }

                        CopyData(updatedSample.CdnaSynthesisMethod, currentSample.CdnaSynthesisMethod);

                    }

                    if (IsDataPresent(updatedSample.TemplateRNAQuality))
                    {
                        if (currentSample.TemplateRNAQuality == null)
                        {
                            currentSample.TemplateRNAQuality = new TemplateQualityType();
                        }

                        CopyData(updatedSample.TemplateRNAQuality, currentSample.TemplateRNAQuality);
                    }

                    if (IsDataPresent(updatedSample.TemplateRNAQuantity))
                    {
                        if (currentSample.TemplateRNAQuantity == null)
                        {
                            currentSample.TemplateRNAQuantity = new QuantityType();
                        }

                        CopyData(updatedSample.TemplateRNAQuantity, currentSample.TemplateRNAQuantity);
                    }

                    if (IsDataPresent(updatedSample.TemplateDNAQuality))
                    {
                        if (currentSample.TemplateDNAQuality == null)
                        {
                            currentSample.TemplateDNAQuality = new TemplateQualityType();
                        }

                        CopyData(updatedSample.TemplateDNAQuality, currentSample.TemplateDNAQuality);
                    }

                    if (IsDataPresent(updatedSample.TemplateDNAQuantity))
                    {
                        if (currentSample.TemplateDNAQuantity == null)
                        {
                            currentSample.TemplateDNAQuantity = new QuantityType();
                        }

                        CopyData(updatedSample.TemplateDNAQuantity, currentSample.TemplateDNAQuantity);
                    }
                }
            }
        }

        public static void CopyData(OligoType source, OligoType destination)
        {
            destination.FivePrimeTag = source.FivePrimeTag;
            destination.ThreePrimeTag = source.ThreePrimeTag;
            destination.Sequence = source.Sequence;
        }

        /// <summary>
        /// Fills the dye specific details.
        /// </summary>
        /// <param name="rdmlData">Rdml data.</param>
        /// <param name="dyeList">Dye details list.</param>
        public static void FillDyeDetails(RdmlType rdmlData, List<DyeType> dyeList)
        {
            if (dyeList == null || rdmlData == null || rdmlData.Dye == null)
            {
                return;
            }

            foreach (var modifiedDye in dyeList)
            {
                // Only descriptions are taken from the incoming dyes, and an empty one is skipped,
                // so a dye description cannot be cleared here.
                if (!string.IsNullOrEmpty(modifiedDye.Description))
                {
                    var currentDye = rdmlData.Dye.Where(dye => dye.Id == modifiedDye.Id).FirstOrDefault();

                    if (currentDye != null)
                    {
                        currentDye.Description = modifiedDye.Description;
                    }
                }
            }
        }

        /// <summary>
        /// Fills the documentation specific details.
        /// </summary>
        /// <param name="rdmlData">Rdml data.</param>
        /// <param name="documentationDetails">Documentation details.</param>
        public static void FillDocumentationDetails(RdmlType rdmlData, DocumentationDetails documentationDetails)
        {
            // With no documents, attachments are ignored too, even if AttachedTo has entries.
            if (documentationDetails.Documentations.Count == 0)
            {
                return;
            }

            if (rdmlData.Documentation == null)
            {
                rdmlData.Documentation = new List<DocumentationType>();
            }

            // Documents are appended, not replaced, so calling this twice duplicates them.
            rdmlData.Documentation.AddRange(documentationDetails.Documentations);

            foreach (var attachDetails in documentationDetails.AttachedTo)
            {
                // Entries without a document id are skipped. The rest resolve against samples,
                // then targets, then cycling conditions, then experiments. The first match wins,
                // so an Id shared by a sample and a target attaches to the sample only.
                foreach (var attachTo in attachDetails.AttachedToList.Where(att => !string.IsNullOrEmpty(att.DocumentID)))
                {
                    if (rdmlData.Sample != null)
                    {
                        var currentSample = rdmlData.Sample.Where(samp => samp.Id == attachTo.Id).FirstOrDefault();
                        if (currentSample != null)
                        {
                            if (currentSample.Documentation == null)
                            {
                                currentSample.Documentation = new List<IdReferencesType>();
                            }

                            // References are appended without a duplicate check.
                            currentSample.Documentation.Add(new IdReferencesType { Id = attachTo.DocumentID });
                            continue;
                        }
                    }

                    if (rdmlData.Target != null)
                    {
                        var currentTarget = rdmlData.Target.Where(targ => targ.Id == attachTo.Id).FirstOrDefault();
                        if (currentTarget != null)
                        {
                            if (currentTarget.Documentation == null)
                            {
                                currentTarget.Documentation = new List<IdReferencesType>();
                            }

                            currentTarget.Documentation.Add(new IdReferencesType { Id = attachTo.DocumentID });
                            continue;
                        }
                    }

                    if (rdmlData.ThermalCyclingConditions != null)
                    {
                        var currentSample = rdmlData.ThermalCyclingConditions.Where(cond => cond.Id == attachTo.Id).FirstOrDefault();
                        if (currentSample != null)
                        {
                            if (currentSample.Documentation == null)
                            {
                                currentSample.Documentation = new List<IdReferencesType>();
                            }

                            currentSample.Documentation.Add(new IdReferencesType { Id = attachTo.DocumentID });
                            continue;
                        }
                    }

                    if (rdmlData.Experiment != null)
                    {
                        var currentExpt = rdmlData.Experiment.Where(exprm => exprm.Id == attachTo.Id).FirstOrDefault();

                        if (currentExpt != null)
                        {
                            if (currentExpt.Documentation == null)
                            {
                                currentExpt.Documentation = new List<IdReferencesType>();
                            }

                            currentExpt.Documentation.Add(new IdReferencesType { Id = attachTo.DocumentID });
                        }
                    }
                }
            }
        }

        private static void CopyData(CdnaSynthesisMethodType sourceCdnaSynthesisMethodType, CdnaSynthesisMethodType destinationCdnaSynthesisMethodType)
        {
            // DnaseTreatment and Enzyme are always overwritten. The priming method below is
            // changed only when the source marks it as specified.
            destinationCdnaSynthesisMethodType.DnaseTreatment = sourceCdnaSynthesisMethodType.DnaseTreatment;
            destinationCdnaSynthesisMethodType.Enzyme = sourceCdnaSynthesisMethodType.Enzyme;

            /* If not specified in the source file the RDML will be updated to RetrotranscriptionPrimed which is the default in the schema. */
            /* If a user checks the unspecified check box the checkbox state will not change from reload to reload.  It will be unspecified for all of the reloads.*/
            if (sourceCdnaSynthesisMethodType.PrimingMethodSpecified)
            {
                destinationCdnaSynthesisMethodType.PrimingMethodSpecified = sourceCdnaSynthesisMethodType.PrimingMethodSpecified;
                destinationCdnaSynthesisMethodType.PrimingMethod = sourceCdnaSynthesisMethodType.PrimingMethod;
            }

            if (sourceCdnaSynthesisMethodType.ThermalCyclingConditions != null && !string.IsNullOrEmpty(sourceCdnaSynthesisMethodType.ThermalCyclingConditions.Id))
            {
                // The reference object is assigned, so source and destination share the same
                // instance.
                destinationCdnaSynthesisMethodType.ThermalCyclingConditions = sourceCdnaSynthesisMethodType.ThermalCyclingConditions;
            }
        }

        private static void CopyData(QuantityType sourceQuantity, QuantityType destinationQuantity)
        {
            destinationQuantity.Value = sourceQuantity.Value;
            destinationQuantity.Unit = sourceQuantity.Unit;
        }

        private static void CopyData(TemplateQualityType sourceTemplateQuality, TemplateQualityType destinationTemplateQuality)
        {
            destinationTemplateQuality.Result = sourceTemplateQuality.Result;
            destinationTemplateQuality.Method = sourceTemplateQuality.Method;
        }

        public static void CopyData(CommercialAssayType sourceCommercialAssay, CommercialAssayType destinationCommercialAssay)
        {
            destinationCommercialAssay.Company = sourceCommercialAssay.Company;
            destinationCommercialAssay.OrderNumber = sourceCommercialAssay.OrderNumber;
        }

        /// <summary>
        /// Determines whether the given quantity is present with some value.
        /// </summary>
        /// <param name="quantity">Quantity value.</param>
        /// <returns>Returns true when the value is not null and value is non zero.</returns>
        public static bool IsDataPresent(QuantityType quantity)
        {
            // A quantity of exactly 0 counts as absent, so a zero value is never merged.
            return quantity != null && quantity.Value != 0;
        }

        /// <summary>
        /// Determines whether the given template quality is present with some value.
        /// </summary>
        /// <param name="templateQuality">TemplateQualityType object.</param>
        /// <returns>Returns true when the value is not null and value is non zero.</returns>
        public static bool IsDataPresent(TemplateQualityType templateQuality)
        {
            // A quality counts as present with just a method, or with just a non-zero result.
            return templateQuality != null && (
                !string.IsNullOrEmpty(templateQuality.Method) ||
                templateQuality.Result != 0);
        }

        /// <summary>
        /// Determines whether the given CdnaSynthesisMethodType is present with some value.
        /// </summary>
        /// <param name="cDNASynthesisMethod">CdnaSynthesisMethodType object.</param>
        /// <returns>Returns true when Enzyme, PrimingMethod or ThermalCyclingConditions id is updated.</returns>
        public static bool IsDataPresent(CdnaSynthesisMethodType cDNASynthesisMethod)
        {
            return cDNASynthesisMethod != null && (
                !string.IsNullOrEmpty(cDNASynthesisMethod.Enzyme) ||
                cDNASynthesisMethod.PrimingMethodSpecified ||
                cDNASynthesisMethod.ThermalCyclingConditions != null && !string.IsNullOrEmpty(cDNASynthesisMethod.ThermalCyclingConditions.Id));
        }

        /// <summary>
        /// Determines whether the given OligoType has some data.
        /// </summary>
        /// <param name="sequence">OligoType object.</param>
        /// <returns>Returns true when FivePrimeTag, ThreePrimeTag or Sequences is updated.</returns>
        public static bool IsDataPresent(OligoType sequence)
        {
            return sequence != null && (
                !string.IsNullOrEmpty(sequence.FivePrimeTag) ||
                !string.IsNullOrEmpty(sequence.ThreePrimeTag) ||
                !string.IsNullOrEmpty(sequence.Sequence));
        }

        /// <summary>
        /// Determines whether the given CommercialAssayType has some data.
        /// </summary>
        /// <param name="commercialAssay">CommercialAssayType object.</param>
        /// <returns>Returns true when Company and OrderNumber is updated.</returns>
        public static bool IsDataPresent(CommercialAssayType commercialAssay)
        {
            // Both fields must be non-empty, unlike the other checks, which accept any one field.
            return commercialAssay != null && !string.IsNullOrEmpty(commercialAssay.Company) && !string.IsNullOrEmpty(commercialAssay.OrderNumber);
        }

        /// <summary>
        /// Gets the experiment section data from the plate run data.
        /// </summary>
        /// <param name="multiPlateRunScreenSetModel">Plate run data.</param>
        /// <param name="sampleList">Sample data list.</param>
        /// <param name="targetList">Target list.</param>
        /// <returns>The list of <see cref="ExperimentType"/> objects.</returns>
        private static List<ExperimentType> GetExperiments(MultiPlateRunScreenSetModel multiPlateRunScreenSetModel, List<SampleType> sampleList, List<TargetType> targetList)
        {
            var experimentsList = new List<ExperimentType>();

            // we only have 1 Experiment within the Experiment list
            var experimentType = new ExperimentType
            {
                Id = "Experiment1",
            };

            // we only have 1 Run within the Experiment  Run list
            var runType = new RunType
            {
                Id = "Run1",
            };

            runType.DataCollectionSoftware = new DataCollectionSoftwareType
            {
                Name = LocalizationManager.Title
            };

            var plateRunData = GetSinglePlateRunScreenSetModel(multiPlateRunScreenSetModel);
            var protocol = GetPlateProtocolModel(multiPlateRunScreenSetModel);

            // Without instrument data the Experiment list is returned empty, not as an experiment
            // with no run. FillRunDetails and FillExperimenterDetails then find no run to update.
            if (plateRunData == null || protocol == null || plateRunData.PlateRunInstrumentData == null)
            {
                return experimentsList;
            }

            // DataCollectionSoftware
            if (plateRunData.ExperimentInfo != null)
            {
                // The version is set only when experiment info exists, but the name above is
                // always set.
                runType.DataCollectionSoftware.Version = plateRunData.ExperimentInfo.SWVersion;
            }

            // Instrument
            runType.Instrument = "Agilent AriaMx Instrument";

            // RunDate
            runType.RunDate = plateRunData.PlateRunInstrumentData.ExperimentRunTime;

            // if available, use the experiment start time that matches what shows on the reports and Run Setup/Results exports
            var expStart = plateRunData.ExperimentInfo?.Experiment.GetStartTime() ?? DateTime.MinValue;
            // DateTime.MinValue marks a missing start time. In that case the instrument's
            // ExperimentRunTime set above stays as the run date.
            if (expStart != DateTime.MinValue)
            {
                runType.RunDate = expStart;
            }


            // The run date is always flagged as specified, whichever source supplied it.
            runType.RunDateSpecified = true;

            // PCR Format
            runType.PcrFormat = new PcrFormatType();

            // CqDetectionMethod
            if (plateRunData.AnalysisScreenModel != null && plateRunData.AnalysisScreenModel.AnalysisCriteria != null)
            {
                // Manual settings are reported when baseline correction data was changed, and
                // automated settings otherwise. The method is left unspecified when there are no
                // analysis criteria.
                runType.CqDetectionMethod = plateRunData.AnalysisScreenModel.AnalysisCriteria.IsBaselineCorrectionDataChanged ? CqDetectionMethodType.Manualthresholdandbaselinesettings : CqDetectionMethodType.Automatedthresholdandbaselinesettings;
                runType.CqDetectionMethodSpecified = true;
            }

            runType.PcrFormat.Columns = protocol.ColumnCount;
            runType.PcrFormat.Rows = protocol.RowCount;
            // Columns are numbered and rows lettered, so wells read as "B3".
            runType.PcrFormat.ColumnLabel = LabelFormatType.Item123;
            runType.PcrFormat.RowLabel = LabelFormatType.ABC;

            experimentType.Run = new List<RunType>();
            experimentType.Run.Add(runType);

            runType.React = new List<ReactType>();
            int reactId = 1;

            // loop to all segment collections
            foreach (int segmentKey in plateRunData.PlateRunInstrumentData.SegmentDataList.Keys)
            {
                ISegmentData objSegmentData = plateRunData.PlateRunInstrumentData.SegmentDataList[segmentKey];

                // loop to all Segment Element collections
                foreach (int elementKey in objSegmentData.SegmentElementData.Keys)
                {
                    ISegmentElementData objSegElementData = objSegmentData.SegmentElementData[elementKey];

                    // loop to all Well Data collections
                    foreach (int wellKey in objSegElementData.WellData.Keys)
                    {
                        IWellData objWellData = objSegElementData.WellData[wellKey];

                        // loop to all optical paths
                        foreach (int opticalPathKey in objWellData.PathData.Keys)
                        {
                            OpticPathData currentOpticalPath = objWellData.PathData[opticalPathKey];
                            // This default is overwritten whenever step data is found below.
                            SegmentElement segmentElementName = SegmentElement.Ramp;
                            IDictionary<int, StepData> stepDataKeyValue = null;

                            // Plateau data takes precedence. A path carrying both plateau and
                            // ramp-melt data is written as an amplification curve only. A path
                            // with neither leaves stepDataKeyValue null and is skipped.
                            if (objSegElementData.WellData.Count > 0 && objSegElementData.WellData[wellKey].PathData.Count > 0)
                            {
                                if (objSegElementData.WellData[wellKey].PathData[opticalPathKey].PlateauStepData.Count > 0)
                                {
                                    segmentElementName = SegmentElement.Plateau;
                                    stepDataKeyValue = currentOpticalPath.PlateauStepData;
                                }
                                else if (objSegElementData.WellData[wellKey].PathData[opticalPathKey].RampMeltStepData.Count > 0)
                                {
                                    segmentElementName = SegmentElement.Ramp;
                                    stepDataKeyValue = currentOpticalPath.RampMeltStepData;
                                }
                            }

                            if (stepDataKeyValue == null)
                            {
                                continue;
                            }

                            // The well key doubles as the plate protocol element index, and the
                            // path key as the optical path index, as in GetSampleDetails.
                            string dyeName = protocol[wellKey][opticalPathKey].AssignedDyeName;

                            // Wells with no dye or no well type are skipped. GetSampleDetails
                            // skips the same wells, so no reaction refers to a sample that was
                            // never built.
                            if (string.IsNullOrEmpty(dyeName) || protocol[wellKey].WellType == null)
                            {
                                continue;
                            }

                            IWellType curWellType = QpcrWellType.GetWellType(protocol[wellKey].WellType.ToString());
                            int curReplicateIndex = protocol[wellKey].ReplicateIndex;
                            // This name must be built exactly as in GetSampleDetails:
                            // abbreviation, "_" and dye, then "_" and the replicate only when it
                            // is above 0, then "_" and the quantity only for standards with a
                            // non-NaN quantity. For example, replicate 2 with quantity 1000 gives
                            // "<abbr>_<dye>_2_1000". If the two builders drift apart, the lookup
                            // below finds no sample and the reaction is written without a Sample
                            // reference.
                            string sampleName = curWellType.Abbreviation + "_" + dyeName;
                            if (curReplicateIndex > 0)
                            {
                                sampleName += "_" + curReplicateIndex;
                            }
                            if (curWellType == QpcrWellType.STANDARD)
                            {
                                double initialQty = protocol[wellKey][opticalPathKey].InitialQuantity;
                                if (!double.IsNaN(initialQty))
                                {
                                    sampleName += "_" + initialQty;
                                }
                            }

                            // The reaction id only advances after a reaction is actually added at
                            // the end of this loop. Skipped paths therefore leave no gaps, and ids
                            // run 1, 2, 3 and so on. Every segment, element, well and path
                            // combination that has data becomes its own reaction.
                            var react = new ReactType
                            {
                                Id = reactId.ToString(),
                            };

                            // When no sample has this name, the reaction is written without a
                            // Sample reference.
                            var sample = sampleList.Where(samp => samp.Id == sampleName).FirstOrDefault();

                            if (sample != null)
                            {
                                react.Sample = new IdReferencesType { Id = sample.Id };
                            }

                            react.Data = new List<DataType>();

                            // The target is found through DyeId, which always holds the bare dye
                            // name, not through the target Id.
                            var target = targetList.Where(trgt => trgt.DyeId != null && trgt.DyeId.Id == dyeName).FirstOrDefault();
                            var reactData = new DataType();
                            AnalysisTerm theTerm;
                            ProtocolType protocolType = plateRunData.CurrentProtocolType;

                            // Allelic runs read Cq under the allele plate-read term and all others
                            // under the threshold term. If the chosen term has no results, Cq
                            // stays unset and CqSpecified stays false.
                            if (protocolType == ProtocolType.AlleleDiscrimination)
                            {
                                theTerm = multiPlateRunScreenSetModel.AnalysisModel?.TermSettings.AllelePlateReadTerm ?? default(AnalysisTerm);
                            }
                            else
                            {
                                theTerm = multiPlateRunScreenSetModel.AnalysisModel?.TermSettings.ThresholdTerm ?? default(AnalysisTerm);
                            }

                            double val = double.NaN;

                            if (multiPlateRunScreenSetModel.AnalysisModel != null && 
                                multiPlateRunScreenSetModel.AnalysisModel.PlateAnalysis != null && 
                                multiPlateRunScreenSetModel.AnalysisModel.PlateAnalysis.AnalysisResults.ContainsKey(AnalysisResultType.ThresholdAnalysisResult))
                            {

                                var thresholdResult = multiPlateRunScreenSetModel.AnalysisModel.PlateAnalysis.AnalysisResults[AnalysisResultType.ThresholdAnalysisResult] as ThresholdAnalysisResult;
                                if (thresholdResult != null && thresholdResult.ThresholdCycleResults.ContainsKey(theTerm))
                                {
                                    // Results are indexed by the same well and optical-path keys
                                    // the loops walk here.
                                    val = thresholdResult.ThresholdCycleResults[theTerm][0, wellKey, opticalPathKey];
                                    // A stored value of 0.0 stays 0.0, so a well with no threshold
                                    // crossing is still written as 0. Any other value gets one
                                    // cycle added; for example, a stored 23.4 is written as Cq
                                    // 24.4. The amplification points below also use key + 1 as the
                                    // cycle number, so Cq and Adp cycles stay on the same scale.
                                    val = val == 0.0 ? val : val + 1;  // Add 1 back to make the "fake-0" cycles show up going into Analyze
                                    reactData.Cq = Convert.ToSingle(val);
                                    reactData.CqSpecified = true;
                                }
                            }

                            reactData.Tar = new IdReferencesType { Id = target.Id };
                            react.Data.Add(reactData);

                            // MDP - melt curve data point - array
                            // the provided example has MDP inside Data

                            // ADP - Amplification data point
                            // array apparently in global space; "1" is already indexed

                            // we should end up with reactData.Adp.Count == number of cycles
                            foreach (int key in stepDataKeyValue.Keys)
                            {
                                foreach (var k in stepDataKeyValue[key].FluorescentStepData.Keys)
                                {
                                    var fluor = stepDataKeyValue[key].FluorescentStepData[k].FluorescentValue;
                                    var temp = stepDataKeyValue[key].FluorescentStepData[k].Temperature;

                                    if (segmentElementName == SegmentElement.Plateau)
                                    {
                                        if (reactData.Adp == null)
                                        {
                                            reactData.Adp = new List<DpAmpCurveType>();
                                        }

                                        reactData.Adp.Add(new DpAmpCurveType
                                        {
                                            Cyc = k + 1,
                                            Fluor = fluor,
                                            Tmp = Convert.ToSingle(temp),
                                            TmpSpecified = true,
                                        });
                                    }
                                    else
                                    {
                                        if (reactData.Mdp == null)
                                        {
                                            reactData.Mdp = new List<DpMeltingCurveType>();
                                        }

                                        // Melt points are unique by temperature after conversion
                                        // to float. The first fluorescence read at a given
                                        // temperature is kept, and later readings that round to
                                        // the same float are dropped.
                                        if (!reactData.Mdp.Where(d => d.Tmp == Convert.ToSingle(temp)).Any())
                                        {
                                            reactData.Mdp.Add(new DpMeltingCurveType
                                            {
                                                Fluor = fluor,
                                                Tmp = Convert.ToSingle(temp),
                                            });
                                        }
                                    }
                                }
                            }

                            // react.Data only ever holds the one reactData, so this skips a
                            // reaction whose step data produced no points at all.
                            if (!react.Data.Where(d => d.Adp != null).Any() && !react.Data.Where(d => d.Mdp != null).Any())
                                continue;

                            runType.React.Add(react);
                            reactId++;
                        }
                    }
                }
            }

            experimentsList.Add(experimentType);

            return experimentsList;
        }

        /// <summary>
        /// Gets the thermal profile settings from the plate run data.
        /// </summary>
        /// <param name="multiPlateRunScreenSetModel">Plate run data.</param>
        /// <returns>A <see cref="ThermalCyclingConditionsType"/> object.</returns>
        private static List<ThermalCyclingConditionsType> GetThermalCyclingConditions(MultiPlateRunScreenSetModel multiPlateRunScreenSetModel)
        {
            var cyclingConditions = new List<ThermalCyclingConditionsType>();

            var plateRunData = GetSinglePlateRunScreenSetModel(multiPlateRunScreenSetModel);

            if (plateRunData == null || plateRunData.ThermalProfileSetupScreenModel == null)
            {
                return cyclingConditions;
            }

            var protocol = plateRunData.ThermalProfileSetupScreenModel.ThermalProfileProtocol as ThermalProfileProtocolModel;

            if (protocol == null)
            {
                return cyclingConditions;
            }

            // set up the step listing ahead of time and then look for items to fill it with
            var condition = new ThermalCyclingConditionsType();
            // This Id is the one documentation attachments and cDNA ThermalCyclingConditions
            // references must use to point at the cycling profile.
            condition.Id = "ThermalCyclingConditions1";
            var stepList = new List<StepType>();
            int StepListCounter = 1;
            condition.Step = stepList;
            cyclingConditions.Add(condition); // we have only one thermal cycle conditions in RDML for our instrument

            foreach (ThermalProfileProtocolSegment segment in protocol)
            {
                // Segments should only consist of 2 Plateau steps and, optionally, 2 Ramps steps between them
                segment.UpdatePlateauAndRampModel();

                // This holds the number of the segment's first step before its plateaus are
                // numbered, so the loop step written after them jumps back to the start of this
                // segment.
                int stepLoopCounter = StepListCounter;
                foreach (var stepInterval in segment.IntervalList)
                {
                    // we aren't interested in the ramp steps
                    var plateau = stepInterval as ThermalProfileProtocolPlateau;
                    if (plateau != null)
                    {
                        var step = new StepType();
                        step.Nr = StepListCounter.ToString();
                        StepListCounter++;
                        
                        var temp = new TemperatureType();
                        // Duration is written in seconds as text, and the temperature is the
                        // plateau's RightTemperature.
                        temp.Duration = plateau.DurationInSeconds.ToString();
                        temp.Temperature = Convert.ToSingle(plateau.RightTemperature);

                        // logic is that if previous ramp exists and the plateau isn't in the first step of a segment
                        // (and therefore SegEleAmplifyPlateau), then specify the ramp rate
                        // need to decide what to do about a potential optics-off step; if there is no ramp rate specification
                        // the instrument will go as fast as physically possible. If in this case we specify the ramp based on the
                        // previous settings then it won't match what was physically done.
                        // Does the instrument support an off step only? if there is no specified scan step the optics get left at the
                        // previous setting anyway.
                        if (plateau.PreviousRamp != null && plateau.PreviousRamp.IsCollectDataEnabled && plateau.ParentSegment != null)
                        {
                            // The ramp rate is written only when the preceding ramp collects data,
                            // and it comes from the segment Resolution. Other plateaus carry no
                            // ramp rate.
                            temp.Ramp = (float)plateau.ParentSegment.Resolution; // if ramping up we should specify Ramp and not RampDown as we still have a temp change
                            temp.RampSpecified = true;
                        }

                        // Every plateau in a melt-curve segment is marked Meltcurve, and every other
                        // plateau is marked None.
                        temp.Measure = segment.SegmentType == SegmentType.Melt ? MeasureType.Meltcurve : MeasureType.None;

                        step.Item = temp;
                        stepList.Add(step);
                    }
                }

                // A segment of one cycle gets no loop step. For example, a one-plateau hold (step
                // 1) followed by a two-plateau segment of 40 cycles gives steps 2 and 3, then loop
                // step 4 with Goto 2 and Repeat 40. Step numbers continue across segments.
                if (segment.NumberOfCyclesRequested > 1)
                {
                    // the last step (that we don't explicitly write to the RDML) has a variable ramp rate (user setting specific) and off/scan state.
                    // It is anglicized as "0" ramp rate
                    // so to support variable ramp rates, we generate this "0" step only if required by other segments in the protocol
                    var loopStep = new StepType();
                    loopStep.Nr = StepListCounter.ToString();
                    StepListCounter++;

                    var loop = new LoopType();
                    loop.Goto = stepLoopCounter.ToString();
                    loop.Repeat = segment.NumberOfCyclesRequested.ToString();
                    loopStep.Item = loop;
                    stepList.Add(loopStep);
                }
            }

            return cyclingConditions;
        }

        /// <summary>
        /// Gets the sample details from the plate run data.
        /// </summary>
        /// <param name="multiPlateRunScreenSetModel">The plate run data.</param>
        /// <returns>The list of <see cref="SampleType"/> objects.</returns>
        private static List<SampleType> GetSampleDetails(MultiPlateRunScreenSetModel multiPlateRunScreenSetModel)
        {
            var sampleList = new List<SampleType>();
            var plateSetupDataList = new List<PlateSetupData>();
            var plateRunData = GetSinglePlateRunScreenSetModel(multiPlateRunScreenSetModel);

            if (plateRunData == null)
            {
                return sampleList;
            }

            // Preparing the sample list by fetching the data from the plate set up protocol
            if (plateRunData != null && plateRunData.AnalysisScreenModel != null
                && plateRunData.AnalysisScreenModel.PlateSetupScreenModel != null
                && plateRunData.AnalysisScreenModel.PlateSetupScreenModel.PlateProtocol != null
                && plateRunData.AnalysisScreenModel.PlateSetupScreenModel.PlateProtocol.ElementCount > 0)
            {
                IPlateProtocolModel plateProtocol = plateRunData.AnalysisScreenModel.PlateSetupScreenModel.PlateProtocol;
                // The outer index walks protocol elements (wells) and the inner one their optical
                // paths, matching protocol[wellKey][opticalPathKey] in GetExperiments.
                for (int rowIndex = 0; rowIndex < plateProtocol.ElementCount; rowIndex++)
                {
                    for (int columnIndex = 0; columnIndex < plateProtocol[rowIndex].OpticalPathList.ElementCount; columnIndex++)
                    {
                        if (!string.IsNullOrEmpty(plateProtocol[rowIndex][columnIndex].AssignedDyeName))
                        {
                            var plateSetupData = new PlateSetupData();
                            // A dye without a well type yields no sample, in line with the skip in
                            // GetExperiments.
                            if (plateProtocol[rowIndex].WellType != null)
                            {
                                plateSetupData.Replicate = plateProtocol[rowIndex].ReplicateIndex;
                                plateSetupData.WellType = plateProtocol[rowIndex].WellType.ToString();
                                plateSetupData.Dye = plateProtocol[rowIndex][columnIndex].AssignedDyeName;
                                plateSetupData.Quantity = plateProtocol[rowIndex][columnIndex].InitialQuantity;
                                plateSetupDataList.Add(plateSetupData);
                            }
                        }
                    }
                }
            }

            foreach (var plateSetupData in plateSetupDataList)
            {
                IWellType wellType = QpcrWellType.GetWellType(plateSetupData.WellType);
                // This must match the name built in GetExperiments character for character, since
                // reactions find their sample by this Id. Both sides format the quantity with the
                // default double ToString.
                string sampleName = wellType.Abbreviation + "_" + plateSetupData.Dye;
                if (plateSetupData.Replicate > 0)
                {
                    sampleName += "_" + plateSetupData.Replicate;
                }
                if (wellType == QpcrWellType.STANDARD && !double.IsNaN(plateSetupData.Quantity))
                {
                    sampleName += "_" + plateSetupData.Quantity;
                }

                // Quantity, need the sample type, valid values are: "unkn" "pos", "ntc", "nac", "std" , "opt" , "nrt, "srs", "calibrator", "ladder".
                if (sampleList.Any(samp => samp.Id == sampleName))
                {
                    continue;
                }

                var sample = new SampleType();
                sample.Id = sampleName;
                sample.Type = GetSampleType(plateSetupData.WellType);
                // Calibrator wells are flagged here and also typed Opt by GetSampleType.
                sample.CalibratorSample = wellType == QpcrWellType.CALIBRATOR;

                // if the well type is a standard, then we need to know the quantity and its unit.
                if (plateSetupData.WellType == QpcrWellType.STANDARD.Name && !double.IsNaN(plateSetupData.Quantity))
                {
                    if (sample.Quantity == null)
                    {
                        sample.Quantity = new QuantityType();
                    }

                    sample.Quantity.Value = Convert.ToSingle(plateSetupData.Quantity);

                    // quantity unit; valid values are: "cop", "ng", "other". Masses are converted to ng.
                    switch (plateRunData.PlateSetupScreenModel.PlateProtocol.Unit)
                    {
                        case DyeQuantityUnits.copies:
                            sample.Quantity.Unit = QuantityUnitType.Cop;
                            break;
                        case DyeQuantityUnits.relative:
                            sample.Quantity.Unit = QuantityUnitType.Other;
                            break;
                        case DyeQuantityUnits.femtograms:
                            sample.Quantity.Value *= (float)0.000001;
                            sample.Quantity.Unit = QuantityUnitType.Ng;
                            break;
                        case DyeQuantityUnits.micrograms:
                            sample.Quantity.Value *= 1000;
                            sample.Quantity.Unit = QuantityUnitType.Ng;
                            break;
                        case DyeQuantityUnits.picograms:
                            sample.Quantity.Value *= (float)0.001;
                            sample.Quantity.Unit = QuantityUnitType.Ng;
                            break;
                        case DyeQuantityUnits.nanograms:
                            sample.Quantity.Unit = QuantityUnitType.Ng;
                            break;
                    }
                }

                sampleList.Add(sample);
            }

            return sampleList;
        }

        /// <summary>
        /// Gets the sample type from the well type.
        /// </summary>
        /// <param name="wellType">Well type.</param>
        /// <returns>Returns string value from quantity type enum.</returns>
        private static SampleTypeType GetSampleType(string wellType)
        {
            // we need to interpret the welltype as type or unit
            if (wellType == QpcrWellType.UNKNOWN.Abbreviation)
            {
                // For unknown well type
                return SampleTypeType.Unkn;
            }
            else if (wellType == QpcrWellType.STANDARD.Abbreviation)
            {
                // For standard well type
                return SampleTypeType.Std;
            }
            else if (wellType == QpcrWellType.NTC.Abbreviation)
            {
                // For NTC well type
                return SampleTypeType.Ntc;
            }
            else if (wellType == QpcrWellType.BLANK.Abbreviation)
            {
                // For "Blank" well type
                // Not supported by RDML unknown on import to Express
                // This was type NAC due to rdml/zip being unreadable
                return SampleTypeType.Unkn;
            }
            else if (wellType == QpcrWellType.ALLELE_A_POSITIVE_CONTROL.Abbreviation)
            {
                // For POSITIVECONTROLA well type
                // Not supported by RDML unknown on import to Express
                return SampleTypeType.Pos;
            }
            else if (wellType == QpcrWellType.ALLELE_B_POSITIVE_CONTROL.Abbreviation)
            {
                // For POSITIVECONTROLB well type
                // Not supported by RDML unknown on import to Express
                return SampleTypeType.Pos;
            }
            else if (wellType == QpcrWellType.MIXED_POSITIVE_CONTROL.Abbreviation)
            {
                // For POSITIVECONTROLAB well type
                // Not supported by RDML unknown on import to Express
                return SampleTypeType.Pos;
            }
            else if (wellType == QpcrWellType.BUFFER.Abbreviation)
            {
                // For BUFFER well type
                // Not supported by RDML unknown on import to Express
                return SampleTypeType.Unkn;
            }
            else if (wellType == QpcrWellType.CALIBRATOR.Abbreviation)
            {
                // For CALIBRATOR well type
                // see comment above about matching type = opt to Cal Sample in Express
                return SampleTypeType.Opt;
            }
            else if (wellType == QpcrWellType.NAC.Abbreviation)
            {
                // For NAC well type
                // Note - NAC is a special wellType that is not editable nor shown on the UI. It is assigned to any unused wells after a protocol is executed.
                return SampleTypeType.Nac;
            }
            else if (wellType == QpcrWellType.NO_RT.Abbreviation)
            {
                // For No RT (noRT) well type
                // Not supported by RDML unknown on import to Express
                return SampleTypeType.Nrt;
            }
            else if (wellType == QpcrWellType.NOT_IN_USE.Abbreviation)
            {
                // For Not In Use (notUsed) well type
                // Note - notUsed is a special wellType that is not editable nor shown on the UI. It is assigned to any unused wells after running Auto-Assign Well Quantities with Automatic Dilution enabled.
                return SampleTypeType.Unkn;
            }
            else if (wellType == string.Empty)
            {
                // For Empty wells
                return SampleTypeType.Unkn;
            }

            // Any string matched by none of the branches, including null, is reported as Unkn.
            return SampleTypeType.Unkn;
        }

        /// <summary>
        /// Gets the dye details from the plate run data.
        /// </summary>
        /// <param name="multiPlateRunScreenSetModel">The plate run data.</param>
        /// <returns>The list of <see cref="DyeType"/> objects.</returns>
        private static List<DyeType> GetDyeDetails(MultiPlateRunScreenSetModel multiPlateRunScreenSetModel)
        {
            var plateProtocol = GetPlateProtocolModel(multiPlateRunScreenSetModel);

            var dyeList = new List<DyeType>();
            if (plateProtocol == null)
            {
                return dyeList;
            }

            var dyes = plateProtocol.GetUniqueAssignedDyeNames();

            // Currently RDML specification supports dye chemistry and data setting so adding both dye channels as one.
            foreach (var dye in dyes)
            {
                // The dye Id is the bare dye name, which is the value targets reference through
                // DyeId.
                dyeList.Add(new DyeType { Id = dye });
            }

            return dyeList;
        }

        /// <summary>
        /// Gets the target details from the plate run data.
        /// </summary>
        /// <param name="multiPlateRunScreenSetModel">The plate run data.</param>
        /// <returns>The list of <see cref="TargetType"/> objects.</returns>
        private static List<TargetType> GetTargetDetails(MultiPlateRunScreenSetModel multiPlateRunScreenSetModel)
        {
            var plateRunData = GetSinglePlateRunScreenSetModel(multiPlateRunScreenSetModel);
            var protocol = GetPlateProtocolModel(multiPlateRunScreenSetModel);
            var targetList = new List<TargetType>();

            if (plateRunData == null || protocol == null)
            {
                return targetList;
            }

            var dyes = protocol.GetUniqueAssignedDyeNames();
            // A null reference dye is turned into an empty string for the comparison that assigns
            // the ref type.
            var referenceDyeName = !string.IsNullOrEmpty(protocol.ReferenceDye) ? protocol.ReferenceDye : string.Empty;

            // The configured dye list is read once here and then checked for each dye to decide
            // the Id suffix.
            var availableDyes = protocol.AriaMxDyeConfiguration.Dyes.ToList();

            foreach (var dyeName in dyes)
            {
                var target = new TargetType();

                string id = dyeName;

                // amplification info is tied to the dyes involved in the run
                if (plateRunData.AnalysisScreenModel != null && plateRunData.AnalysisScreenModel.AnalysisCriteria != null &&
                    plateRunData.AnalysisScreenModel.AnalysisCriteria.DyeEfficiencies != null)
                {
                    var dyeEfficiencies = plateRunData.AnalysisScreenModel.AnalysisCriteria.DyeEfficiencies;
                    // FirstOrDefault on a dictionary yields a default KeyValuePair when nothing
                    // matches. That pair has a null Value, which is why the check below tests
                    // Value rather than the pair.
                    var dyeEfficiency = dyeEfficiencies.Where(eff => eff.Value.DyeName == dyeName).FirstOrDefault();

                    if (dyeEfficiency.Value != null)
                    {
                        target.AmplificationEfficiency = Convert.ToSingle(dyeEfficiency.Value.Efficiency);
                        target.AmplificationEfficiencySpecified = true;
                    }
                }

                // Only the target whose dye equals the reference dye is typed ref, and every other
                // target is toi.
                target.Type = referenceDyeName == dyeName ? TargetTypeType.Ref : TargetTypeType.Toi; // "ref" for reference dye
                if (availableDyes.Any(dye => dye.DyeName == dyeName))
                {
                    // When the dye is in the instrument dye configuration, the target Id gets "1"
                    // appended, so a configured dye "X" gives target "X1" while DyeId stays "X".
                    // Reactions look targets up by DyeId, but FillTargetDetails and documentation
                    // attachments match on this Id.
                    id = dyeName + "1"; // because dyes are defined in terms of their chemistries
                }
                
                target.Id = id;

                target.DyeId = new IdReferencesType { Id = dyeName };
                targetList.Add(target);
            }

            return targetList;
        }

        /// <summary>
        /// Gets the plate setup protocol data from the plate run data.
        /// </summary>
        /// <param name="multiPlateRunScreenSetModel">Plate run data.</param>
        /// <returns>Returns <see cref="PlateProtocolModel"/> object.</returns>
        private static PlateProtocolModel GetPlateProtocolModel(MultiPlateRunScreenSetModel multiPlateRunScreenSetModel)
        {
            var plateRunData = GetSinglePlateRunScreenSetModel(multiPlateRunScreenSetModel);

            if (plateRunData == null || plateRunData.PlateSetupScreenModel == null)
            {
                return null;
            }

            // A protocol of another implementation type gives null here, and the callers then
            // return empty lists.
            return plateRunData.PlateSetupScreenModel.PlateProtocol as PlateProtocolModel;
        }

        /// <summary>
        /// Gets plate run data for a single plate.
        /// </summary>
        /// <param name="multiPlateRunScreenSetModel">Multi plate screen set model which consists of single plate run screen set model.</param>
        /// <returns>Returns SinglePlateRunScreenSetModel.</returns>
        private static SinglePlateRunScreenSetModel GetSinglePlateRunScreenSetModel(MultiPlateRunScreenSetModel multiPlateRunScreenSetModel)
        {
            SinglePlateRunScreenSetModel returnData = null;

            // In the future for multiple plates generate the multiple RDML XML document by looping through MultiPlateRunDataModel
            if (multiPlateRunScreenSetModel != null && multiPlateRunScreenSetModel.PlateCount > 0 && multiPlateRunScreenSetModel[0] != null)
            {
                returnData = multiPlateRunScreenSetModel[0];
            }

            return returnData;
        }
    }
}
