
/*
 * Names the actions of the plate well context menu. The members carry no explicit numbers, so each
 * integer value is its position (None 0, Undo 1, through ExportToPowerPoint 16), and inserting a
 * member shifts every value after it.
 */
namespace Agilent.AriaMx.Module.PlateSetup 
{
    /// <summary>
    /// Context menu items offered on the plate setup wells
    /// </summary>
    public enum PlateSetupWellContextMenuItems
    {
        /// <summary>
        /// None is the zero value, so a field of this type that was never assigned, or
        /// default(PlateSetupWellContextMenuItems), reads as None rather than as any command.
        /// </summary>
        None,
        /// <summary>
        /// Undo command as context menu
        /// </summary>
        Undo,

        /// <summary>
        /// Redo command as context menu
        /// </summary>
        Redo,
   
        /// <summary>
        /// Copy command for copying the plate info
        /// </summary>
        Copy,

        /// <summary>
        /// Paste command for pasting the copied plate info
        /// </summary>
        Paste,

        /// <summary>
        /// Zoom In command used for zooming in the plate
        /// </summary>
        ZoomIn,

        /// <summary>
        /// Zoom Out command used for zooming out the plate
        /// </summary>
        ZoomOut,

        /// <summary>
        /// Clear selected well command for removing the info from the plate
        /// </summary>
        ClearSelectedWell,
       
        /// <summary>
        /// Clear selected quad A command for removing the info from quad A of the plate
        /// </summary>
        ClearQuadrantA,
        
        /// <summary>
        /// Clear selected quad B command for removing the info from quad B of the plate
        /// </summary>
        ClearQuadrantB,
        
        /// <summary>
        /// Clear selected quad C command for removing the info from quad C of the plate
        /// </summary>
        ClearQuadrantC,
        
        /// <summary>
        /// Clear selected quad D command for removing the info from quad D of the plate
        /// </summary>
        ClearQuadrantD,
        
        /// <summary>
        /// Clear Plate command for removing the entire plate info from the plate
        /// </summary>
        ClearPlate,

        /// <summary>
        /// Auto Increment command for auto incrementing of plate.
        /// </summary>
        AutoIncrement,

        /// <summary>
        /// Clear Replicates command for clearing the selected and subsequent replicate section.
        /// </summary>
        ClearReplicate,

        /// <summary>
        /// Clear Standard Quantity Assignment command for clearing the selected replicate and subsequent dilution entries in the same
        /// column. 
        /// </summary>
        ClearStandardQuantityAssignment,

        /// <summary>
        /// Exports Selected Well data as Images to PowerPoint
        /// </summary>
        ExportToPowerPoint

    }
}
