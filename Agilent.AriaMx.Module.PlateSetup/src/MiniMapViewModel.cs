using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel.Composition;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Agilent.AriaMx.Infrastructure;
using Agilent.AriaMx.ModelNew.Generic.GeneralNew;
using Agilent.AriaMx.ModelNew.Generic.Plate;
using Agilent.AriaMx.ModelNew.PlateSetup;
using Agilent.AriaMx.Module.PlateSetup.Events;
using Microsoft.Practices.Prism.Events;

namespace Agilent.AriaMx.Module.PlateSetup
{ 
	[PartCreationPolicy(CreationPolicy.NonShared)]
	[Export]
	public class MiniMapViewModel : PlateSetupViewModelBase
	{
		#region Members

		private Visibility m_showAllButtonVisibility;
		private bool       m_showWellsOnly;
		private double     m_sliderValue;
		private bool       m_is384WellsSupported;
		private int        m_maxZoomValue;
		private double     m_zoomFontSize;
		private int        m_rows;
		private int        m_columns;
		private int        m_numberOfTick;

		private bool m_isPerformingUndoRedo;

		private SubscriptionToken m_updateMinimapWellsToken;
		private SubscriptionToken m_changePlateModeToken;
		private SubscriptionToken m_plateSetupGridContextMenuItemSelectedToken;
		private SubscriptionToken m_undoRedoTriggeredEventToken;

		#endregion Members

		#region Constructors

		public MiniMapViewModel()
		{
			// The parameterless constructor has no event aggregator, so the commands still work
			// but the publishing members do nothing.
			m_wells = new ObservableCollection<IWellType>();
			InitializeCommands();
			Is384WellsSupported = false;
		}

		[ImportingConstructor]
		public MiniMapViewModel(
			IEventAggregator eventAggregator,
			IExperimentService service,
			IExperimentsContainer container)
			: base(eventAggregator, service, container)
		{
			Is384WellsSupported = false;
		}

		#endregion Constructors

		#region Properties

		/// <summary>
		/// Close MiniMap
		/// </summary>
		public ICommand MiniMapCloseCommand { get; private set; }

		/// <summary>
		/// Command for MiniMap.
		/// </summary>
		public ICommand ExpandZoomThumbCommand { get; set; }

		/// <summary>
		/// Callback to set the new size
		/// </summary>
		public Action<int, int, ZoomModes> UpdatePartZoomThumbSizeAction { get; set; }

		/// <summary>
		/// Callback to update the plate
		/// </summary>
		public Action UpdatePlate { get; set; }

		/// <summary>
		/// Callback to let the viewer know that the closing of the window has been confirmed
		/// </summary>
		public Action DisposeAction { get; set; }

		/// <summary>
		/// Experiment Plate Protocol Model
		/// </summary>
		public IPlateProtocolModel PlateProtocolModel
		{
			get { return m_plateProtocolModel; }
			set { 
				m_plateProtocolModel = value;
				// Assigning null here throws inside UpdateWells, which reads WellCount with no
				// null check.
				UpdateWells();
			}
		}

		/// <summary>
		/// Wells.
		/// </summary>
		private ObservableCollection<IWellType> m_wells = new ObservableCollection<IWellType>();

		public ObservableCollection<IWellType> Wells
		{
			get { return m_wells; }
			set
			{
				if (m_wells == value)
				    return;

				m_wells = value;
				RaisePropertyChanged(() => Wells);
			}
		}

		/// <summary>
		/// Rows to display
		/// </summary>
		public int Rows
		{
			get
			{
				return m_rows;
			}

			set
			{
				if (m_rows == value)
					return;

				m_rows = value;
				RaisePropertyChanged(() => Rows);
			}
		}

		/// <summary>
		/// Columns to display
		/// </summary>
		public int Columns
		{
			get
			{
				return m_columns;
			}

			set
			{
				if (m_columns == value)
					return;

				m_columns = value;
				RaisePropertyChanged(() => Columns);
			}
		}

		/// <summary>
		/// Zoom slider position
		/// </summary>
		public double SliderValue
		{
			get { return m_sliderValue; }
			set
			{
				// Assigns and notifies even when the value is unchanged, so setting 0 again still
				// runs both callbacks and redraws the plate. PlateProtocolModel must be non-null
				// whenever UpdatePartZoomThumbSizeAction is set, or this throws.
				m_sliderValue = value;
				RaisePropertyChanged(() => SliderValue);

				if (UpdatePartZoomThumbSizeAction != null)
					UpdatePartZoomThumbSizeAction(PlateProtocolModel.ColumnCount, PlateProtocolModel.RowCount, ZoomModes);

				if (UpdatePlate != null)
					UpdatePlate();
			}
		}

		public int NumberOfTick
		{
			get { return m_numberOfTick; }
			set
			{
				if (m_numberOfTick == value)
					return;

				m_numberOfTick = value;
				RaisePropertyChanged(() => NumberOfTick);
			}
		}

		/// <summary>
		/// Visibility of the button to show the whole thumb again
		/// </summary>
		public Visibility ShowAllButtonVisibility
		{
			get { return m_showAllButtonVisibility; }
			set
			{
				if (m_showAllButtonVisibility == value)
					return;

				m_showAllButtonVisibility = value;
				RaisePropertyChanged(() => ShowAllButtonVisibility);
			}
		}

		/// <summary>
		/// Display wells only, if not then turn on the well and the part thumb
		/// </summary>
		public bool ShowWellsOnly
		{
			get { return m_showWellsOnly; }
			set
			{
				if (m_showWellsOnly == value)
					return;

				m_showWellsOnly = value;
				RaisePropertyChanged(() => ShowWellsOnly);
			}
		}

		/// <summary>
		/// Scaling mode
		/// </summary>
		public ZoomModes ZoomModes
		{
			get
			{
				// Maps the slider to a zoom mode by inverting it: slider 0 gives the highest mode
				// (3 with 384-well support, else 2), and each step up lowers the mode by one. With
				// max 2, slider 2 gives mode 0. No range check is made, so a value outside 0..max
				// casts to an undefined enum value.
				return (ZoomModes) (m_maxZoomValue - SliderValue);
			}
		}

		public bool Is384WellsSupported
		{
			get { return m_is384WellsSupported; }
			set
			{
				m_is384WellsSupported = value;
				// Sets the top of the zoom range used by ZoomModes, so it must be set before
				// SliderValue is read. Both constructors set it to false, which gives a max of 2.
				m_maxZoomValue = value ? 3 : 2;
			}
		}

		/// <summary>
		/// Zoom font size
		/// </summary>
		public double ZoomFontSize
		{
			get => m_zoomFontSize;
			set
			{
				if (m_zoomFontSize == value)
				    return;

				m_zoomFontSize = value;
				RaisePropertyChanged(() => ZoomFontSize);

				if (m_eventAggregator != null)
				{
					// The font size is broadcast under this view model's Key so that listeners can
					// pick out the plate it belongs to.
					m_eventAggregator.GetEvent<PlateButtonRowColumnChangedEvent>()
						.Publish(new KeyValuePair<string, double>(Key, ZoomFontSize));
				}
			}
		}
		#endregion Properties

		#region Methods

		public void CloseMinimap()
		{
			if(m_eventAggregator != null)
				m_eventAggregator.GetEvent<CloseMiniMapChangedEvent>()
					.Publish(new KeyValuePair<string, bool>(Key, false));
		}


		/// <summary>
		/// Update the wells
		/// </summary>
		public void UpdateWells()
		{
			var newWells = new List<IWellType>();

			// Get the well type of every well
			for (int i = 0; i < PlateProtocolModel.WellCount; i++)
			{
				newWells.Add(m_plateProtocolModel.GetWellType(i));
			}

			// Check if the update of wells is really needed by checking each Well Abbreviation
			bool doesWellsMatch = true;
			if (m_wells.Count == newWells.Count)
			{
				for (int i = 0; i < m_wells.Count; i++)
				{
					// Counts a well as changed when exactly one side is null. Two nulls count as
					// equal.
					if ((m_wells[i] == null && newWells[i] != null) || (m_wells[i] != null && newWells[i] == null))
					{
						doesWellsMatch = false;
						break;
					}

					if (m_wells[i] != null && newWells[i] != null)
					{
						// Only the abbreviation is compared, so a well type that changes in other
						// ways while keeping its abbreviation does not refresh the map.
						if (m_wells[i].Abbreviation != newWells[i].Abbreviation)
						{
							doesWellsMatch = false;
							break;
						}
					}
				}
			}
			else
			{
				doesWellsMatch = false;
			}

			// Skips replacing the collection when nothing visible changed, which avoids rebuilding
			// the map.
			if (doesWellsMatch)
				return;

			// Replaces the whole collection instead of editing it in place, so bindings pick up
			// one change. The setter already raises the notification; the next line raises it
			// again.
			Wells = new ObservableCollection<IWellType>(newWells);
			RaisePropertyChanged(() => Wells);
		}

		#endregion Methods


		#region Overrides

		/// <summary>
		/// Subscribes the Event Aggregator events (call Base and add to it)
		/// </summary>
		protected override void InitializeAggregateEvents()
		{
			// Call the base method first. This will do most of the subscriptions
			base.InitializeAggregateEvents();

			m_undoRedoTriggeredEventToken = m_eventAggregator.GetEvent<UndoRedoTriggeredEvent>()
				.Subscribe((n) => {
						// Keeps the undo/redo flag, and refreshes the wells only when the
						// operation ends (Value false). This avoids rebuilding on every
						// intermediate change.
						m_isPerformingUndoRedo = n.Value;
						if (!n.Value)
						{
							UpdateWells();
						}
					}, ThreadOption.PublisherThread, true,
					(n) => n.Key == Key);

			// Refresh the wells on request
			m_updateMinimapWellsToken = m_eventAggregator.GetEvent<UpdateMinimapWellsEvent>().Subscribe(
				(n) => {
						UpdateWells();
					},
				ThreadOption.UIThread, true,
				(n) => n == Key);

			// Plate mode changed
			m_changePlateModeToken = m_eventAggregator.GetEvent<ChangePlateModeEvent>().Subscribe(
				(n) => {
						// Rows and columns must be updated before resetting the slider, because
						// the slider setter reads the new plate size for the thumb callback.
						UpdateRowsColumns();

						SliderValue = 0;
					},
				ThreadOption.UIThread, true,
				(n) => n == Key);

			// Handle the zoom items of the context menu
			m_plateSetupGridContextMenuItemSelectedToken = m_eventAggregator.GetEvent<PlateSetupContextMenuItemSelectedEvent>()
				.Subscribe((n) => {
						if (n.Value == PlateSetupWellContextMenuItems.ZoomIn && SliderValue < m_maxZoomValue)
							SliderValue += 1;
						else if (n.Value == PlateSetupWellContextMenuItems.ZoomOut && SliderValue > 0)
							SliderValue -= 1;
					}, ThreadOption.UIThread, true,
					(n) => n.Key == Key);
		}

		/// <summary>
		/// Initialize the commands
		/// </summary>
		protected override void InitializeCommands()
		{
			MiniMapCloseCommand = new RelayCommand((n) => { CloseMinimap(); });
			ExpandZoomThumbCommand = new RelayCommand((n) => { SliderValue = 0; });
		}

		/// <summary>
		/// Initialize the plate setup model if the Plate Protocol Model is not null
		/// </summary>
		protected override void InitializeNewPlateSetupModel()
		{
			// Nothing runs until a plate model is present, since UpdateWells and UpdateRowsColumns
			// both read it.
			if (PlateProtocolModel != null)
			{
				UpdateWells();
				UpdateRowsColumns();

				// A new plate starts at slider 0, the widest zoom mode.
				SliderValue = 0;
			}
		}

		/// <summary>
		/// Update the Rows and Columns based on the plate size
		/// </summary>
		private void UpdateRowsColumns()
		{
			Rows = PlateProtocolModel.RowCount;
			Columns = PlateProtocolModel.ColumnCount;
			// A 16 x 24 plate (384 wells) gets three slider ticks; every other size gets two.
			NumberOfTick = Rows == 16 && Columns == 24 ? 3 : 2;
		}
		#region Event Aggregator

		/// <summary>
		/// Unsubscribe the Event Aggregator events (call Base and add to it)
		/// </summary>
		protected override void UnsubscribeEventAggregatorEvents()
		{
			// Call the base method first. This will do most of the unsubscriptions 
			base.UnsubscribeEventAggregatorEvents();

			if (m_eventAggregator != null)
			{
				// Update the wells
				if (m_updateMinimapWellsToken != null)
				{
					m_eventAggregator.GetEvent<UpdateMinimapWellsEvent>().Unsubscribe(m_updateMinimapWellsToken);
					m_updateMinimapWellsToken = null;
				}


				if (m_changePlateModeToken != null)
				{
					m_eventAggregator.GetEvent<ChangePlateModeEvent>().Unsubscribe(m_changePlateModeToken);
					m_changePlateModeToken = null;
				}

				if (m_plateSetupGridContextMenuItemSelectedToken != null)
				{
					m_eventAggregator.GetEvent<PlateSetupContextMenuItemSelectedEvent>().Unsubscribe(m_plateSetupGridContextMenuItemSelectedToken);
					m_plateSetupGridContextMenuItemSelectedToken = null;
				}

				//Unsubscribe from UndoRedoTriggered event
				if (m_undoRedoTriggeredEventToken != null)
				{
					m_eventAggregator.GetEvent<UndoRedoTriggeredEvent>().Unsubscribe(m_undoRedoTriggeredEventToken);
					m_undoRedoTriggeredEventToken = null;
				}
			}

			// Runs after all unsubscriptions, so the view is told to close only once this view
			// model no longer reacts to events.
			if (DisposeAction != null)
				DisposeAction();
		}

		#endregion Event Aggregator

		#endregion Overrides
	}
}
