using System.Collections.Generic;
using Microsoft.Practices.Prism.Events;

namespace Agilent.AriaMx.Infrastructure
{
    /// <summary>
    /// Published when the HRM calibration plate file of an experiment changes: the experiment key and the file name.
    /// </summary>
    public class HRMCalibrationDataChangedEvent : CompositePresentationEvent<KeyValuePair<string, string>>
    {
    }
}
