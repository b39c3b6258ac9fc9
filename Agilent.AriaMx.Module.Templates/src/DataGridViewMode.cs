using System;
using System.Collections.Generic;

namespace Agilent.AriaMx.Module.Templates
{
    /// <summary>
    ///     This Enum lists which viewmode of DataGrid has been used
    ///     List , Tile
    /// </summary>
    public enum DataGridViewMode
    {
        /// <summary>
        /// List is 0, so it is the default value of the field.
        /// </summary>
        List = 0,
        Tile
    }

    /// <summary>
    ///     This Enum lists which viewmode has been used on template navigation toolbox
    ///     Database , Local or both has been reflected for template
    /// </summary>
    public enum TemplateViewMode
    {
        /// <summary>
        /// Both is 0, so the default filter shows database and local templates.
        /// </summary>
        Both = 0,
        Database,
        Local
    }
}
