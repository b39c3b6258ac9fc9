/*
 * Holds the private state that the other partial pieces of PlateSetupGridViewModel share: well
 * collections, display settings, mouse and bound indexes, state flags, background workers with
 * their event queue and wait handle, and event subscription tokens. No code runs here; the other
 * pieces read and write these fields. Only the two well collections, the instrument event queue
 * and the wait handle are created with the object, and the original display mode starts at
 * Default. Every other reference starts null, every int at zero and every flag false until the
 * other pieces set them.
 */
namespace Agilent.AriaMx.Module.PlateSetup
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.Threading;
    using Agilent.AriaMx.Configuration;
    using Agilent.AriaMx.Infrastructure;
    using Agilent.AriaMx.Math;
    using Agilent.AriaMx.Model.PlateRunData;
    using Agilent.AriaMx.ModelNew.Generic.Plate;
    using Agilent.AriaMx.ModelNew.PlateRun;
    using Agilent.AriaMx.ModelNew.PlateSetup;
    using Agilent.AriaMx.UndoRedo;
    using Agilent.AriaMx.Util;
    using Microsoft.Practices.Prism.Events;

    /// <summary>
    /// The fields of the plate grid view model that its other pieces use, written from their uses.
    /// </summary>
    public partial class PlateSetupGridViewModel
    {
        #region Private Fields

        /// <summary>
        /// Fixed at 999, the largest replicate number named by this constant.
        /// </summary>
        private const int r_maxReplicateNumber = 999;

        /// <summary>
        /// Both well collections exist from construction, so code that reads them never finds them
        /// null, unlike the other reference fields.
        /// </summary>
        private ObservableCollection<Well> m_wellsCollection = new ObservableCollection<Well>();
        private ObservableCollection<Well> m_wellsToDisplay = new ObservableCollection<Well>();
        private IntegerVector m_selectedWells;
        private FilterPanelInfo m_plateRunFilterPanel;
        private System.Windows.Media.Brush m_experimentBorderBrush;
        private ObservableCollection<DyeInfo> m_displayDyes;
        private ObservableCollection<IWellType> m_displayWell;
        private ShallowPlateBoundary m_boundary;
        private IAccessControlService m_accessControlService;
        private EventHandler<NotifyActionEventArgs> m_notifyAction;

        private BackgroundWorker m_updateRawDataPlotWorker;
        private BackgroundWorker m_updateInstrumentDataChangedWorker;
        /// <summary>
        /// Instrument data events are queued here, and the last one handled is kept apart in
        /// m_lastInstrumentDataEvent; the queue is created up front so events can be added before
        /// any worker exists.
        /// </summary>
        private Queue<InstrumentDataEventArgs> m_instrumentDataEventQueue = new Queue<InstrumentDataEventArgs>();
        private InstrumentDataEventArgs m_lastInstrumentDataEvent;
        /// <summary>
        /// Created in the signaled state, so a WaitOne on it returns at once until something calls
        /// Reset.
        /// </summary>
        private ManualResetEvent m_waitUpdateInstrumentRunData = new ManualResetEvent(true);

        private MajorScreen m_majorScreen;
        /// <summary>
        /// Starts at WellDisplayMode.Default rather than the enum's zero value.
        /// </summary>
        private WellDisplayMode m_originalWellDisplayMode = WellDisplayMode.Default;
        private double m_plateButtonRowColumnFontSize;
        private string m_contextMenuAutoIncrementText;

        /// <summary>
        /// These well and bound indexes are plain ints starting at zero, which is also a valid
        /// index, so zero alone does not mean unset.
        /// </summary>
        private int m_initialMouseDownWell;
        private int m_mouseUpWell;
        private int m_currentSampleNameInputWellIndex;
        private int m_startRowBoundIndex;
        private int m_startColumnBoundIndex;
        private int m_endRowBoundIndex;
        private int m_endColumnBoundIndex;

        private bool m_includeBoundary;
        private bool m_isLegend;
        private bool m_isPerformingUndoRedo;
        private bool m_isExperimentReadonly;
        private bool m_isExperimentrunning;
        private bool m_isInSimpleNameBatchInputMode;
        private bool m_ignoreSelectedWells;
        private bool m_enabledPlateSetup;
        private bool m_wellSelectionDisabled;
        private bool m_updateRunData;
        private bool m_addImageInPowerPointConsolidatedSlide;

        /// <summary>
        /// Tokens returned by Prism event Subscribe calls, kept so each subscription can later be
        /// passed to Unsubscribe.
        /// </summary>
        private SubscriptionToken m_changeWellNameToken;
        private SubscriptionToken m_experimentReadOnlyStateChangedEventToken;
        private SubscriptionToken m_experimentRunStatusChangedEventToken;
        private SubscriptionToken m_getPlateSetupDataToken;
        private SubscriptionToken m_importInstrumentDataChangedToken;
        private SubscriptionToken m_normalizerDyeChangedToken;
        private SubscriptionToken m_plateButtonRowColumnChangedToken;
        private SubscriptionToken m_reportImageAmountToken;
        private SubscriptionToken m_savePostRunExperimentCompletedEventToken;
        private SubscriptionToken m_selectedWellDyeChangedToken;
        private SubscriptionToken m_selectedWellTypeChangedToken;
        private SubscriptionToken m_undoRedoTriggeredEventToken;
        private SubscriptionToken m_updateAnalysisSettingEventToken;
        private SubscriptionToken m_updateDisplayPlateEventToken;
        private SubscriptionToken m_updateDyeBrushToken;
        private SubscriptionToken m_updateShowCqToken;

        #endregion
    }
}
