/*
 * Declares the wizard's single-well, template and whole-plate flags and its current step, with
 * change notification, XML serialization, action notification and disposal.
 */
using System;
using System.ComponentModel;
using System.Xml.Serialization;
using Agilent.AriaMx.UndoRedo;

namespace Agilent.AriaMx.ModelNew.PlateSetup
{
    public interface IWizardSettings : INotifyPropertyChanged, IXmlSerializable, INotifyAction, IDisposable
    {
        Boolean IsSingleWellSample { get; set; }

        Boolean IsTemplateMode { get; set; }

        Boolean UsingEntirePlate { get; set; }

        int WizardStepIndex { get; set; }

    }
}
