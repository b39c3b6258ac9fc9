using System.Windows.Media;
using Agilent.AriaMx.Configuration;
using Agilent.AriaMx.Model.Analysis;
using Agilent.AriaMx.ModelNew.PlateRun;

namespace Agilent.AriaMx.Infrastructure
{
    /// <summary>
    /// Target Info row item.
    /// </summary>
    public interface ITargetInfoRowItem
    {

        /// <summary>
        /// Target Info row color.
        /// </summary>
        Brush Color { get; set; }


        /// <summary>
        /// Dye.
        /// </summary>
        string Dye { get; set; }


        /// <summary>
        /// Efficiency.
        /// </summary>
        string Efficiency { get; set; }


        /// <summary>
        /// Intercept.
        /// </summary>
        string Intercept { get; set; }


        /// <summary>
        /// Gets or sets a value indicating whether mouse is over this row.
        /// </summary>
        bool IsMouseOver { get; set; }


        /// <summary>
        /// Gets or sets a value indicating whether this row is selected.
        /// </summary>
        bool IsSelected { get; set; }


        /// <summary>
        /// Regression line.
        /// </summary>
        string RSq { get; set; }


        /// <summary>
        /// Slope.
        /// </summary>
        string Slope { get; set; }


        /// <summary>
        /// Target.
        /// </summary>
        string Target { get; set; }


        /// <summary>
        /// Threshold.
        /// </summary>
        string Threshold { get; set; }

        /// <summary>
        /// Updates all row info fields.
        /// </summary>
        /// <param name="model">The plate run model.</param>
        /// <param name="target">The target.</param>
        /// <param name="dye">The dye.</param>
        /// <param name="term">The analysis term.</param>
        /// <param name="plateIndex">The plate index.</param>
        /// <param name="mode">The analysis mode.</param>
        void UpdateAll(MultiPlateRunScreenSetModel model, string target, string dye, AnalysisTerm term, int plateIndex, AnalysisMode mode);

        /// <summary>
        /// Declaring GetHashCode here adds no requirement: every implementer already inherits
        /// object.GetHashCode, so no override is forced. If an implementation builds its hash from
        /// settable members such as Target or IsSelected, do not change those while the row is in a
        /// hash set or is a dictionary key.
        /// </summary>
        int GetHashCode();
    }
}
