namespace Agilent.AriaMx.UndoRedo
{
    /// <summary>
    /// What action to execute an undo or redo.
    /// </summary>
    public enum ActionMode
    {
        /// <summary>
        /// No action.
        /// </summary>
        None,
        /// <summary>
        /// Plate setup column types changed.
        /// </summary>
        PlateSetup,
        /// <summary>
        /// Thermal profile changed.
        /// </summary>
        ThermalProfileSetup
    }
}
