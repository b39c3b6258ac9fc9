/*
 * Describes one plotted trace, identified by dye, well, replicate and well type, with its CT value
 * and its display state. Because it extends INotifyPropertyChanged, implementations can raise
 * change notifications when the settable visible, enabled, highlight or dye values change.
 */
using System.ComponentModel;

namespace Agilent.AriaMx.Module.Analysis
{
    public interface IPlotsData : INotifyPropertyChanged
    {
        string DyeName { get; set; }

        string WellIdentifier { get; }

        int Replicate { get; }

        string WellTypeName { get; }

        bool Visible { get; set; }

        bool Enabled { get; set; }

        bool IsSelected { get; }

        double CTValue { get; }

        bool IsHighlighted { get; set; }

        bool IsVisibleBeforeHighlighted { get; set; }
    }
}
