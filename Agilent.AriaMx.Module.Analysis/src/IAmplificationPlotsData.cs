/*
 * Gives read-only access to the selected threshold fluorescence data and to the threshold cycle
 * presenters used as amplification graph data.
 */
using System.Collections.Generic;
using Agilent.AriaMx.Model.Analysis;

namespace Agilent.AriaMx.Module.Analysis
{
	public interface IAmplificationPlotsData
	{
		List<ThresholdFluorescenceControlData> SelectedThresholdFluorescenceDataList { get; }

		List<IThresholdCycleDataPresenter> GraphData { get; }
	}
}
