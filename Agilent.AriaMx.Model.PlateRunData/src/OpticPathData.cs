/*
 * Holds the fluorescence readings of one optic path in two maps keyed by step index: one for
 * plateau steps and one for ramp or melt steps. Plateau readings from all steps are combined into
 * one series indexed by cycle, while ramp readings are read only from the last ramp step, either
 * as fluorescence or as temperature.
 */
namespace Agilent.AriaMx.Model.PlateRunData
{
    using System.Runtime.Serialization;
    using System.Collections.Generic;
    using Agilent.AriaMx.Math;

    /// <summary>
    /// The fluorescence data of one optic path, per plateau step and per ramp/melt step.
    /// </summary>
    [DataContract(Name = "OpticPathData")]
    public class OpticPathData : IOpticPathData
    {
        [DataMember]
        private Dictionary<int, StepData> plateauStepData;

        [DataMember]
        private Dictionary<int, StepData> rampMeltStepData;

        public OpticPathData() : base()
        {
            this.plateauStepData = new Dictionary<int, StepData>();
            this.rampMeltStepData = new Dictionary<int, StepData>();
        }

        /// <summary>
        /// Returns the live dictionary, not a copy, so callers fill in step data by adding to it
        /// directly.
        /// </summary>
        public IDictionary<int, StepData> PlateauStepData
        {
            get
            {
                return this.plateauStepData;
            }
        }

        public IDictionary<int, StepData> RampMeltStepData
        {
            get
            {
                return this.rampMeltStepData;
            }
        }

        public IDoubleVector GetPlateauCycleValues()
        {
            IDoubleVector data = new DoubleVector();
            // One vector per plateau step, so each step's readings stay separate until they are
            // averaged.
            IDoubleVector[] stepData = new DoubleVector[this.plateauStepData.Count];
            for (int i = 0; i < stepData.Length; i++)
            {
                stepData[i] = new DoubleVector();
            }

            if (this.plateauStepData != null && this.plateauStepData.Count > 0)
            {
                int i = 0;
                IStepData stepDataItem;
                foreach (int stepIndex in this.plateauStepData.Keys)
                {
                    stepDataItem = this.plateauStepData[stepIndex];
                    // Each reading is stored at the position equal to its cycle key, so the
                    // per-step vectors line up by cycle.
                    foreach (int cycle in stepDataItem.FluorescentStepData.Keys)
                    {
                        ((DoubleVector) stepData[i]).SetDataAt(cycle, stepDataItem.FluorescentStepData[cycle].FluorescentValue);
                    }
                    
                    i++;
                }
            }

            // The per-step vectors are passed with the output vector to CalculateAverage, which
            // fills data. With no plateau steps, the array is empty.
            IDoubleVectorOps.CalculateAverage(stepData, data);

            return data;
        }

        public IDoubleVector GetRampCycleValues()
        {
            return this.GetRampValues(true);
        }

        public IDoubleVector GetRampTemperatureValues()
        {
            return this.GetRampValues(false);
        }

        private IDoubleVector GetRampValues(bool cycleValues)
        {
            IDoubleVector data = new DoubleVector();

            int lastStep = 0;

            if (this.rampMeltStepData != null && this.rampMeltStepData.Count > 0)
            {
                // The last step is taken to be key Count-1. For example, keys 0, 1 and 2 give step
                // 2. With no entries, key 0 is looked up and not found, so an empty vector is
                // returned.
                lastStep = this.rampMeltStepData.Count - 1;
            }

            IStepData stepData = null;
            if (this.rampMeltStepData.ContainsKey(lastStep))
            {
                stepData = this.rampMeltStepData[lastStep];
            }

            if (stepData != null)
            {
                // Entries are read by the keys 0 to Count-1 in turn, so the output follows that
                // key order.
                for (int i = 0; i < stepData.FluorescentStepData.Count; i++)
                {
                    IFluorescentData fluorescentData = stepData.FluorescentStepData[i];
                    if (cycleValues)
                    {
                        data.Add(fluorescentData.FluorescentValue);
                    }
                    else
                    {
                        data.Add(fluorescentData.Temperature);
                    }
                }
            }

            return data;
        }
    }
}
