namespace Agilent.AriaMx.Module.Analysis
{
	using System;
	using System.ComponentModel.Composition;
	using Agilent.AriaMx.Infrastructure;
	using Agilent.AriaMx.Model.Analysis.Results.Model;
	using Agilent.AriaMx.ModelNew.PlateRun;

	/// <summary>
	/// Contains graph data source and settings for analysis screen
	/// </summary>
	[Export]
	[PartCreationPolicy(CreationPolicy.NonShared)]
	public class DissociationPlotsScreenHelper : ICleanable
	{
		/// <summary>
		/// Dissociation Plot Data 
		/// Holds RFU data, Resultant data, Selection settings, and Graph settings.
		/// </summary>
		private DissociationPlotsData dissociationPlotsData;

		#region Constructors

		/// <summary>
		/// Initializes a new instance of the DissociationPlotsScreenHelper class.
		/// </summary>
		public DissociationPlotsScreenHelper()
		{
			
		}
	
		/// <summary>
		/// Initializes a new instance of the DissociationPlotsScreenHelper class.
		/// </summary>
		public DissociationPlotsScreenHelper(MultiPlateRunScreenSetModel multiPlateModel)
		{
			this.InitializeDissociationPlotsScreenHelper(multiPlateModel);
		}

		#endregion Constructors

		#region Public Methods

		/// <summary>
		/// Get's or sets the Dissociation Plots Data Object
		/// </summary>
		public DissociationPlotsData DissociationPlotsDataObject
		{
			get { return dissociationPlotsData ; }
			set { dissociationPlotsData = value; }
		}

		/// <summary>
		/// Get's or sets the MeltCurveAnalysisSettingsData Object
		/// </summary>
		public MeltCurveAnalysisSettingData MeltCurveAnalysisSettingsData
		{
			get;
			set;
		}

		/// <summary>
		/// Initialize Dissociation Analysis Screen Helper
		/// </summary>
		/// <param name="multiPlateModel"></param>
		public void InitializeDissociationPlotsScreenHelper(MultiPlateRunScreenSetModel multiPlateModel)
		{
			if (multiPlateModel != null && multiPlateModel.PlateCount > 0)
			{
				// Plot data is created only for a model with at least one plate; otherwise the
				// object stays null.
				dissociationPlotsData = new DissociationPlotsData(multiPlateModel);
			}
		}

		/// <summary>
		/// Freeup resources.
		/// </summary>
		public void CleanUp()
		{
			// Plot data may be null when the helper was created empty or with a model without
			// plates.
			if (dissociationPlotsData != null)
			{
				dissociationPlotsData.CleanUp();
			}
		}

		#endregion Public Methods
	}
}
