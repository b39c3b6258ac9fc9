/*
 * Holds the plate-setup wizard's three flags and its step index, reports flag changes to undo/redo
 * listeners and to data binding, and writes and reads the flags as XML attributes. The constructor
 * registers the object with the undo/redo manager that the experiment service returns for the
 * selected experiment under the "PlateSetup" key, and Dispose unregisters it. Each flag setter
 * first raises NotifyAction with the old value, then stores the new value, then raises
 * PropertyChanged.
 */
using Microsoft.Practices.ServiceLocation;
using System;
using System.ComponentModel;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using Agilent.AriaMx.Infrastructure;
using Agilent.AriaMx.UndoRedo;

namespace Agilent.AriaMx.ModelNew.PlateSetup
{
    public class WizardSettings : IWizardSettings
    {
        bool isSingleWellSample;
        bool isTemplateMode;
        bool usingEntirePlate;

        public WizardSettings()
        {
            Register();
        }

        /// <summary>
        /// Plain auto-property: changing it raises no notification, and WriteXml and ReadXml do not
        /// carry it.
        /// </summary>
        public int WizardStepIndex { get; set; }

        #region IWizardSettings Members
        public Boolean IsSingleWellSample
        {
            get { return isSingleWellSample; }
            // This setter has no equality check, unlike the other two flags, so assigning the
            // current value still raises both notifications.
            set
            {
                this.OnNotifyAction("IsSingleWellSample", isSingleWellSample);
                isSingleWellSample = value;
                OnPropertyChanged("IsSingleWellSample");
            }
        }

        public Boolean IsTemplateMode
        {
            get { return isTemplateMode; }
            set
            {
                // Returning early on an unchanged value stops a no-op assignment from raising
                // NotifyAction or PropertyChanged.
                if (isTemplateMode == value) return;

                // Raised before the field is overwritten, so listeners receive the previous value.
                this.OnNotifyAction("IsTemplateMode", isTemplateMode);
                isTemplateMode = value;
                OnPropertyChanged("IsTemplateMode");
            }
        }

        public Boolean UsingEntirePlate
        {
            get { return usingEntirePlate; }
            set
            {
                if (usingEntirePlate == value) return;

                this.OnNotifyAction("UsingEntirePlate", usingEntirePlate);
                usingEntirePlate = value;
                OnPropertyChanged("UsingEntirePlate");
            }
        }
        #endregion

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(String propertyName)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        #endregion

        #region IXmlSerializable Members

        public XmlSchema GetSchema()
        {
            return null;
        }

        public void ReadXml(XmlReader reader)
        {
            // Values pass through the setters, so loading raises notifications: for
            // IsSingleWellSample every time, and for the other two only when they change. A
            // missing attribute reads as null, which Convert.ToBoolean turns into false. Text
            // other than True or False, in any letter case, throws FormatException.
            IsSingleWellSample = Convert.ToBoolean(reader["IsSingleWellSample"]);
            IsTemplateMode = Convert.ToBoolean(reader["IsTemplateMode"]);
            UsingEntirePlate = Convert.ToBoolean(reader["UsingEntirePlate"]);
        }

        public void WriteXml(XmlWriter writer)
        {
            // Boolean.ToString writes "True" or "False", which ReadXml parses back.
            writer.WriteAttributeString("IsSingleWellSample", IsSingleWellSample.ToString());
            writer.WriteAttributeString("IsTemplateMode", IsTemplateMode.ToString());
            writer.WriteAttributeString("UsingEntirePlate", UsingEntirePlate.ToString());
        }
        #endregion

        #region INotifyAction Members

        public event EventHandler<NotifyActionEventArgs> NotifyAction;

        protected void OnNotifyAction(String propertyName, Object oldValue)
        {
            if (NotifyAction != null)
            {
                NotifyAction(this, new NotifyActionEventArgs(propertyName, oldValue));
            }
        }

        private void OnNotifyAction(CollectionActType actType, Object oldValue, int elementIndex)
        {
            if (NotifyAction != null)
            {
                NotifyAction(this, new NotifyActionEventArgs(actType, oldValue, elementIndex));
            }
        }

        public void Register()
        {
            // Construction depends on ServiceLocator.Current being configured. When the service is
            // null, no registration takes place.
            IExperimentService expService = ServiceLocator.Current.GetInstance<IExperimentService>();

            if (expService != null)
            {
                // The manager is chosen by whichever experiment is selected at the moment of
                // construction.
                IActionManager urManager = expService.GetUndoRedoManager(expService.SelectedExperimentKey, "PlateSetup");
                urManager.Register(this);
            }
        }

        /// <summary>
        /// Stop caring about undo/redo actions
        /// </summary>
        public void Unregister()
        {
            IExperimentService expService = ServiceLocator.Current.GetInstance<IExperimentService>();

            if (expService != null)
            {
                // The manager is looked up again by the experiment selected now, so this reaches
                // the same manager as Register only if the selection has not changed.
                IActionManager urManager = expService.GetUndoRedoManager(expService.SelectedExperimentKey, "PlateSetup");
                urManager.Unregister(this);
            }
        }
        #endregion

        #region IDispoable Members
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        protected void Dispose(Boolean disposing)
        {
            // Only the disposing path does any work. Each call to Dispose runs Unregister again.
            if (disposing)
            {
                this.Unregister();
            }
        }
        #endregion
    }
}
