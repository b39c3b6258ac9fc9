namespace Agilent.AriaMx.Module.PlateSetup
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Runtime.CompilerServices;
    using System.Windows.Media;
    using Agilent.AriaMx.Configuration;
    using Agilent.AriaMx.Infrastructure;
    using Agilent.AriaMx.UndoRedo;
    using Microsoft.Practices.Prism.ViewModel;

    /// <summary>
    /// DyeSetting info.
    /// </summary>
    public class DyeSettingInfo : NotificationObject, INotifyAction
    {
        private bool m_isUsed;
        private DyeInfo m_dyeInfo;
        private String m_targetName;
        private bool m_isEnabled;
        private bool m_isEnableDyeSelection;
        private bool m_isTargetNameEnabled;
        private bool m_isTargetNameShowed;
        private ObservableCollection<DyeInfo> m_dyes;
        private DyeConfiguration m_dyeConfiguration;
        private bool m_isNotInInstrumentFilterSet;

        // Undo Redo
        public event EventHandler<NotifyActionEventArgs> NotifyAction;

        /// <summary>
        /// Initializes a new instance of the DyeSettingInfo class.
        /// </summary>
        /// <param name="dyeConfiguration">The dye configuration holding the available dyes and targets.</param>
        public DyeSettingInfo(DyeConfiguration dyeConfiguration)
        {
            this.m_isEnabled = true;
            this.m_isEnableDyeSelection = true;
            this.HaveInstrumentData = false;
            this.m_targetName = string.Empty;
            this.m_dyes = new ObservableCollection<DyeInfo>();
            this.m_dyeConfiguration = dyeConfiguration;
        }

        /// <summary>
        /// Gets or sets Dye setting is from AssayDye or not
        /// </summary>
        public bool HaveInstrumentData { get; set; }

    

        /// <summary>
        /// Preferred key for colour lookup in TargetBrush, unless the target name matches a known
        /// target.
        /// </summary>
        public string AssignedDyeName { get; set; }

        /// <summary>
        /// index in the dev config dyes and also the index in the flattened array
        /// </summary>
        public int PathIndex { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether Dye was applied to each wells.
        /// </summary>
        public bool IsUsed
        {
            get
            {
                return this.m_isUsed;
            }

            set
            {
                if (this.m_isUsed == value)
                {
                    return;
                }

                this.m_isUsed = value;
                this.RaisePropertyChanged(() => this.IsUsed);
            }
        }

        
        /// <summary>
        /// Gets or sets Dye setting assigned Dye Name
        /// </summary> 
        public DyeInfo Dye
        {
            get
            {
                return this.m_dyeInfo;
            }

            set
            {
                if (this.m_dyeInfo == value)
                {
                    return;
                }

                // The old dye is reported inside a StartAction/EndAction pair so the undo manager
                // can record it as one step and restore it later.
                this.ExperimentService.GetUndoRedoManager(this.Key,"PlateSetup").StartAction();
                this.NotifyUndoRedo("Dye", this.m_dyeInfo);

                // When the setting is disabled, the action is closed before the new dye is stored
                // and announced. When enabled, it is closed only after the Dye, TargetBrush and
                // TargetColor notifications have been raised.
                if (this.IsEnabled == false)
                {
                    this.ExperimentService.GetUndoRedoManager(this.Key, "PlateSetup").EndAction();
                }

                this.m_dyeInfo = value;
                this.RaisePropertyChanged(() => this.Dye);
                this.RaisePropertyChanged(() => this.TargetBrush);
                this.RaisePropertyChanged(() => this.TargetColor);

                if (this.IsEnabled == true)
                {
                    this.ExperimentService.GetUndoRedoManager(this.Key, "PlateSetup").EndAction();
                }

                // A dye with an empty name disables both the setting and dye selection. A named
                // dye, or no dye, re-enables selection only, so IsEnabled stays as it was.
                if (this.m_dyeInfo != null && string.IsNullOrEmpty(this.m_dyeInfo.DyeName))
                {
                    this.IsEnabled = false;
                    this.IsEnableDyeSelection = false;
                }
                else
                {
                    this.IsEnableDyeSelection = true;
                }
            }
        }

        /// <summary>
        /// Gets or sets Target Name enable or not
        /// </summary>
        public bool IsTargetNameEnabled
        {
            get
            {
                return this.m_isTargetNameEnabled;
            }

            set
            {
                if (this.m_isTargetNameEnabled == value)
                {
                    return;
                }

                this.m_isTargetNameEnabled = value;
                this.RaisePropertyChanged(() => this.IsTargetNameEnabled);
            }
        }

        /// <summary>
        /// Gets or sets Dye Collection for the combo box selection
        /// </summary>
        public ObservableCollection<DyeInfo> Dyes
        {
            get
            {
                return this.m_dyes;
            }

            set
            {
                if (this.m_dyes == value)
                {
                    return;
                }

                this.m_dyes = value;
                this.RaisePropertyChanged(() => this.Dyes);
            }
        }

        /// <summary>
        /// Gets or sets Target Name
        /// </summary>
        public String TargetName
        {
            get
            {

                return this.m_targetName;
            }

            set
            {

                // Values are stored trimmed, so "  T1 " and "T1" count as the same name and raise
                // nothing. A null value throws on Trim.
                var tmpTargetName = value.Trim();
                if (this.m_targetName == tmpTargetName)
                {
                    return;
                }

                this.m_targetName = tmpTargetName;
                // The brush and colour depend on the target name, so they are announced together
                // with it.
                this.RaisePropertyChanged(() => this.TargetName);
                this.RaisePropertyChanged(() => this.TargetBrush);
                this.RaisePropertyChanged(() => this.TargetColor);
            }
        }

        /// <summary>
        /// Gets Target Brush for dye setting
        /// </summary>
        public Brush TargetBrush
        {
            // Colour lookup order: start from AssignedDyeName, and replace it with TargetName when
            // that names a known target. A null key uses the Dye's brush. Otherwise a configured
            // dye with that name wins, then a configured target with that name. Anything else is
            // black.
            get
            {
                string colorString = this.AssignedDyeName;

                // if dye setting TargetName is a known target, then get the color base on
                // the TargetName
                if (!string.IsNullOrEmpty(this.TargetName))
                {
                    IEnumerable<TargetInfo> selectedTarget;
                    // For example, with AssignedDyeName "D1" and TargetName "T1" listed among
                    // Targets, the key becomes "T1". If "T1" is not listed, "D1" is used.
                    selectedTarget = this.m_dyeConfiguration.Targets.Where(p => p.TargetName == this.TargetName);

                    if (selectedTarget.Count() > 0)
                    {
                        colorString = this.TargetName;
                    }
                }


                // assigned Dye name
                var Dyeinfo = this.Dye;
                // Null only when no dye name is assigned and the target name is not a known
                // target. If Dye is also null, the result is black.
                if (colorString == null)
                {
                    if (Dyeinfo != null)
                    {
                        return Dyeinfo.DyeBrush;
                    }

                }
                else
                {
                    var samedyeNameColor = this.m_dyeConfiguration.Dyes.Where(d => d.DyeName == colorString);
                    if (samedyeNameColor.Count() > 0)
                    {
                        return samedyeNameColor.First().DyeBrush;
                    }

                    var selectedTarget = this.m_dyeConfiguration.Targets.Where(p => p.TargetName == colorString);

                    // assigned target name
                    if (selectedTarget.Count() > 0)
                    {
                        // A target whose stored colour is transparent has no colour of its own, so
                        // it falls back to the Dye's brush, or to black when there is no dye.
                        if (selectedTarget.First().TargetBrushString.Equals(Brushes.Transparent.ToString()))
                        {
                            if ( Dyeinfo == null) 
                            {
                                return Brushes.Black;
                            }
                            return Dyeinfo.DyeBrush;
                        }
                        return ShareResources.GetBrush(selectedTarget.First().TargetBrushString);
                    }


                }


                return Brushes.Black;
            }
        }

        /// <summary>
        /// Gets Target Color for dye setting
        /// </summary>
        public Color TargetColor
        {
            get
            {
                // Assumes TargetBrush is a SolidColorBrush. Any other brush type makes this cast
                // yield null.
                return (this.TargetBrush as SolidColorBrush).Color;
            }

            // value is the new selected color
            set
            {
                // Original color
                var oldColor = this.TargetColor;

                // update assay dye color into TargetInfo list if TargetName is in list
                if (!string.IsNullOrEmpty(this.TargetName) && this.m_dyeConfiguration.Targets.Any(p => p.TargetName == this.TargetName))
                {
                    IEnumerable<TargetInfo> selectedTarget;
                    // For a known target, the new colour is written into the shared configuration
                    // entry. Every setting that resolves to this target therefore picks it up.
                    selectedTarget = this.m_dyeConfiguration.Targets.Where(p => p.TargetName == this.TargetName);

                    if (selectedTarget.Count() > 0)
                    {
                        selectedTarget.First().TargetBrushString = value.ToString();
                    }
                }
                else
                {
                    // If there is no known target name, update Dye color directly
                    var originalDyeColor = (this.TargetBrush as SolidColorBrush).Color;
                    // With no known target name, the colour is written straight into the brush that
                    // TargetBrush currently returns, unless that brush is frozen.
                    if (originalDyeColor != value && !this.TargetBrush.IsFrozen)
                    {
                        (this.TargetBrush as SolidColorBrush).Color = value;
                    }
                }

                // Undo Redo
                if (value != oldColor)
                {
                    this.ExperimentService.GetUndoRedoManager(this.Key, "PlateSetup").StartAction();
                    this.NotifyUndoRedo("TargetColor", oldColor);
                }
                
                this.RaisePropertyChanged(() => this.TargetColor);
                this.RaisePropertyChanged(() => this.TargetBrush); 

                // Closes the action opened above, after the notifications, so the recorded step
                // covers the refreshed brush.
                if (value != oldColor)
                {
                    this.ExperimentService.GetUndoRedoManager(this.Key, "PlateSetup").EndAction();
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the dye setting is enabled
        /// </summary>
        public bool IsEnabled
        {
            get
            {
                return this.m_isEnabled;
            }

            set
            {
                // A setting whose dye has no name can never be enabled. Any value is forced to
                // false here, and this reads m_dyeInfo, so Dye must be set first.
                if (String.IsNullOrEmpty(this.m_dyeInfo.DyeName))
                {
                    value = false;
                }

                if (this.m_isEnabled == value)
                {
                    return;
                }

                this.m_isEnabled = value;
                this.RaisePropertyChanged(() => this.IsEnabled);
            }
        }

        /// <summary>
        /// Gets or sets dye setting is  enabled or not
        /// </summary>
        public bool IsEnableDyeSelection
        {
            get
            {
                return this.m_isEnableDyeSelection;
            }

            set
            {
                if (this.m_isEnableDyeSelection == value)
                {
                    return;
                }

                this.m_isEnableDyeSelection = value;
                this.RaisePropertyChanged(() => this.IsEnableDyeSelection);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether Target Name is show or not
        /// </summary>
        public bool IsTargetNameShowed
        {
            get
            {
                return this.m_isTargetNameShowed;
            }

            set
            {
                if (this.m_isTargetNameShowed == value)
                {
                    return;
                }

                this.m_isTargetNameShowed = value;
                this.RaisePropertyChanged(() => this.IsTargetNameShowed);
            }
        }

        /// <summary>
        /// for asasy/filter wheel consistency 
        /// </summary>
        public bool IsNotInInstrumentFilterSet
        {
            get
            {
                return this.m_isNotInInstrumentFilterSet;
            }

            set
            {
                if ( this.m_isNotInInstrumentFilterSet == value)
                {
                    return;
                }

                this.m_isNotInInstrumentFilterSet = value;
                this.RaisePropertyChanged(() => this.IsNotInInstrumentFilterSet);
            }
        }

        /// <summary>
        /// Gets or sets Experiment service instance
        /// </summary>
        public IExperimentService ExperimentService { get; set; }

        /// <summary>
        /// Gets or sets Key setting for undoredo.
        /// </summary>
        public string Key { get; set; }

        /// <summary>
        /// Register this instance.
        /// </summary>
        public void Register()
        {
        }

        /// <summary>
        /// Unregister this instance.
        /// </summary>
        public void Unregister()
        {
        }

        /// <summary>
        /// Notify whe undoredo happen.
        /// </summary>
        /// <param name="propertyName">Current changed property name.</param>
        /// <param name="oldValue">Old value.</param>
        private void NotifyUndoRedo(string propertyName, object oldValue)
        {
            // Listeners receive the property name and its previous value. With no subscribers,
            // nothing is recorded.
            if (this.NotifyAction != null)
            {
                this.NotifyAction(this, new NotifyActionEventArgs(propertyName, oldValue));
            }
        }
    }
}
