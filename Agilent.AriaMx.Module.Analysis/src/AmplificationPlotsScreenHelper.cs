/*
 * Builds the filtered view of amplification graph data for one plate of a multi-plate run and
 * exposes that run's analysis results. The constructor reads term settings, analysis settings and
 * any threshold and well results from the run model, creates AmplificationPlotsData, and puts the
 * default collection view of its GraphData under FilterData. A change of the fluorescence term
 * refreshes the view, which runs FilterData again on every item. Replicate de-duplication state
 * lives in dyeReplicateCollection and is cleared whenever the view's current item changes. CleanUp
 * detaches both event handlers and releases the objects it holds.
 */
using System.Collections.Specialized;

namespace Agilent.AriaMx.Module.Analysis
{
	using System.Windows.Data;
	using Agilent.AriaMx.Infrastructure;
	using Agilent.AriaMx.Model.Analysis;
	using Agilent.AriaMx.Model.Analysis.Results;
	using Agilent.AriaMx.ModelNew.PlateRun;
	using System;
	using System.ComponentModel;
	
	/// <summary>
	/// Conatins graph data source and settings for analysis screen
	/// </summary>
	public class AmplificationPlotsScreenHelper : ICleanable
	{
		#region Member Variables

		private AnalysisTermSettings termSettings;
		
		private AnalysisSettings plateAnalysisSettings;

		/// <summary>
		/// Picks this plate's entries in the filter model's dye and well-type lists inside
		/// FilterData.
		/// </summary>
		private int m_plateIndex;

		MultiPlateRunScreenSetModel multiPlateRunModel;

		AmplificationPlotsData ampPlotsData;

		WellAnalysisResult analysisResult;
		
		ThresholdAnalysisResult thresholdAnalysisResult;

		/// <summary>
		/// Maps a replicate number, as a string, to the dye names already let through for it.
		/// NameValueCollection returns several values under one key as a single comma-joined
		/// string. Entries build up across filter passes and are cleared only in
		/// CollectionView_CurrentChanged and CleanUp.
		/// </summary>
		NameValueCollection dyeReplicateCollection;

		ICollectionView collectionView;
		#endregion

		/// <summary>
		///  Initialize AmplificationPlotsScreenHelper instance
		/// </summary>
		/// <param name="multiPlateRunScreenSetModel">Multi plate run model</param>
		/// <param name="plateIndex">Index of the plate</param>
		public AmplificationPlotsScreenHelper(MultiPlateRunScreenSetModel multiPlateRunScreenSetModel, int plateIndex)
		{
			this.multiPlateRunModel = multiPlateRunScreenSetModel;
			m_plateIndex = plateIndex;

			if (multiPlateRunModel != null)
			{
				this.termSettings = multiPlateRunModel.AnalysisModel.TermSettings;
				termSettings.PropertyChanged += termSettings_PropertyChanged;
			}
			
			// Analysis settings come from index 0 of the run model whatever plateIndex is;
			// plateIndex is used only in FilterData.
			this.plateAnalysisSettings = multiPlateRunModel[0].AnalysisScreenModel;
			this.ampPlotsData = new AmplificationPlotsData(multiPlateRunModel, this);
			
			// Each result stays null when there is no plate analysis or it lacks that result type,
			// and ThresholdCycleData then returns null.
			if (multiPlateRunModel.AnalysisModel.PlateAnalysis != null &&
				multiPlateRunModel.AnalysisModel.PlateAnalysis.AnalysisResults.ContainsKey(AnalysisResultType.ThresholdAnalysisResult))
			{
				thresholdAnalysisResult = (ThresholdAnalysisResult) multiPlateRunModel.AnalysisModel.PlateAnalysis.
				                                                          AnalysisResults[AnalysisResultType.ThresholdAnalysisResult];
			}

			if (multiPlateRunModel.AnalysisModel.PlateAnalysis != null &&
				multiPlateRunModel.AnalysisModel.PlateAnalysis.AnalysisResults.ContainsKey(AnalysisResultType.WellAnalysisResult))
			{
				analysisResult = (WellAnalysisResult) multiPlateRunModel.AnalysisModel.PlateAnalysis.
				                                         AnalysisResults[AnalysisResultType.WellAnalysisResult];
			}
			
			dyeReplicateCollection = new NameValueCollection();

			// dyeReplicateCollection has to exist before Filter is assigned, because assigning a
			// filter can run FilterData over the items at once.
			collectionView = CollectionViewSource.GetDefaultView(ampPlotsData.GraphData);
			collectionView.CurrentChanged += CollectionView_CurrentChanged;
			collectionView.Filter = FilterData;
		}

		void termSettings_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			// Only a fluorescence-term change refreshes the view; SelectedRType, and so
			// ThresholdCycleData, read that term.
			if (e.PropertyName.Equals("FluorescenceTerm"))
			{
				this.CollectionView.Refresh();
			}
		}

		/// <summary>
		/// Gets Collection View
		/// </summary>
		public ICollectionView CollectionView
		{
			get { return collectionView; }
		}

		/// <summary>
		/// Gets or sets data required to display amplification plot
		/// </summary>
		public AmplificationPlotsData AmpPlotsData
		{
			get { return ampPlotsData; }
			set { ampPlotsData = value; }
		}
		
		/// <summary>
		/// Gets the analysis result
		/// </summary>
		public WellAnalysisResult AnalysisResult
		{
			get { return analysisResult; }
		}
		
		/// <summary>
		/// Threshold Analysis Result
		/// </summary>
		public ThresholdAnalysisResult ThresholdAnalysisResult
		{
			get { return this.thresholdAnalysisResult; }
		}

		/// <summary>
		/// Threshold cycle threshold result data set
		/// </summary>
		public PlateDataSet<double> ThresholdCycleData
		{
			get
			{
				// Looks the data set up by the current fluorescence term. The result is null when
				// there is no threshold result or it has nothing for that term.
				if (this.thresholdAnalysisResult != null && 
					this.thresholdAnalysisResult.ThresholdCycleResults.ContainsKey(this.SelectedRType))
				{
					return this.thresholdAnalysisResult.ThresholdCycleResults[this.SelectedRType];
				}
				else
					return null;
			}
		}

		public AnalysisTerm SelectedRType
		{
			get { return this.multiPlateRunModel.AnalysisModel.TermSettings.FluorescenceTerm; }
		}

		private void CollectionView_CurrentChanged(object sender, EventArgs e)
		{
			dyeReplicateCollection.Clear();
		}

		/// <summary>
		/// Returns true only when all of these hold: the item is IAnalysisFilterableData and its
		/// well is selected; it survives replicate de-duplication; its well type is set; the filter
		/// model has an entry for this plate; neither its dye nor its well-type abbreviation is in
		/// that plate's lists; and its dye name is non-empty.
		/// </summary>
		private bool FilterData(object item)
		{
			FilterModel Filter = multiPlateRunModel.AnalysisModel.FilterModel;
			bool ret = false;

			IAnalysisFilterableData thisData = item as IAnalysisFilterableData;
			if (thisData != null)
			{
				// First check isSelected
				if (!thisData.AnalysisWellData.IsSelected)
					return false;
				
				// Now filter certain data out if applicable
				if (plateAnalysisSettings.AnalysisCriteria.UseReplicates &&
					thisData.AnalysisWellData.Replicate != -1)
				{
					// Check for a dye with the same replicate and keep only the first one
					if (dyeReplicateCollection[thisData.AnalysisWellData.Replicate.ToString()] != null)
					{
						// The test is a substring search in the comma-joined dye names. Example
						// with replicate 3: a FAM item adds "3" with "FAM" and shows. A second FAM
						// item is then hidden. A HEX item is added, so the key reads "FAM,HEX". An
						// empty dye name is hidden once the replicate has any entry.
						if (string.IsNullOrEmpty(thisData.DyeName) ||
						    dyeReplicateCollection[thisData.AnalysisWellData.Replicate.ToString()].Contains(thisData.DyeName))
						{
							return false;
						}
						else
						{
							dyeReplicateCollection.Add(thisData.AnalysisWellData.Replicate.ToString(), thisData.DyeName);
						}
					}
					else
					{
						// The dye is recorded before the dye and well-type checks below. It
						// therefore blocks later items with the same replicate and dye even when
						// this item is rejected by those checks.
						dyeReplicateCollection.Add(thisData.AnalysisWellData.Replicate.ToString(), thisData.DyeName);
					}
				}

				// check dye and well type
                if (thisData.AnalysisWellData.WellType!=null &&
                    Filter.DyeFilter.Count > m_plateIndex &&
                    !Filter.DyeFilter[m_plateIndex].Contains(thisData.DyeName) &&
				    !Filter.WellTypeFilter[m_plateIndex].Contains(thisData.AnalysisWellData.WellType.Abbreviation))
				{
					// An item that passes both lists is still hidden when it has no dye name.
					if (string.IsNullOrEmpty(thisData.DyeName))
					{
						ret = false;
					}
					else
					{
						ret = true;
					}
				}
			}

			return ret;
		}

		public Agilent.AriaMx.Model.Analysis.AnalysisSettings AnalysisSettings
		{
			get { return plateAnalysisSettings; }
		}

		/// <summary>
		/// Detaches from the term settings and the view before releasing the plot data and the
		/// replicate collection. The view's filter is removed and collectionView is set to null
		/// only when a filter is still assigned.
		/// </summary>
		public void CleanUp()
		{
			if (termSettings != null)
				termSettings.PropertyChanged -= termSettings_PropertyChanged;

			if(collectionView != null)
				collectionView.CurrentChanged -= CollectionView_CurrentChanged;
			if (ampPlotsData != null)
			{
				ampPlotsData.CleanUp();
				ampPlotsData = null;
			}

			if (dyeReplicateCollection != null)
			{
				dyeReplicateCollection.Clear();
				dyeReplicateCollection = null;
			}

			if (collectionView != null)
			{
				if (collectionView.Filter != null)
				{
					collectionView.Filter = null;
					collectionView = null;
				}
			}
			this.termSettings = null;
			this.analysisResult = null;
			this.thresholdAnalysisResult = null;
			this.plateAnalysisSettings = null;
			this.multiPlateRunModel = null;
		}
	}
}
