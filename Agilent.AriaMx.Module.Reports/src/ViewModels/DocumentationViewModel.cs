/*
 * Holds the editing state for the Documentation section of an RDML export: the documentation
 * entries and a tree of items (samples, targets, thermal cycling conditions, experiments) that
 * each entry can be attached to. The constructor fills both from RDML data built from the run
 * model, and a DocumentationDetailsAvailableEvent can replace them later. The add, save, cancel
 * and delete commands edit that state against a snapshot of the selected entry's text and of the
 * attach tree, which is taken on selection and on save and restored on cancel. Changes to the
 * modified flag and error flags are published as RdmlSectionValidationStateChangedEvent under this
 * page's Key. When a GetDocumentationDetailsEvent arrives for this Key and the section is checked,
 * the current entries and tree are published back.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Collections.ObjectModel;
using System.Windows.Input;
using Agilent.AriaMx.Infrastructure;
using Agilent.AriaMx.Localization;
using Agilent.AriaMx.Module.Reports.Enum;
using Agilent.AriaMx.Module.Reports.Events;
using Agilent.AriaMx.Module.Reports.Models;
using Microsoft.Practices.Prism.Events;

namespace Agilent.AriaMx.Module.Reports.ViewModels
{
    /// <summary>
    /// NonShared makes MEF create a separate instance for each import, so every page gets its own
    /// entries, snapshot and subscriptions.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.NonShared)]
    [Export]
    public class DocumentationViewModel : ResultPageViewModelBase
    {
        #region Declarations

        /// <summary>
        /// Kept so UnsubscribeEventAggregatorEvents can remove the subscription.
        /// </summary>
        private SubscriptionToken m_rdmlSectionSelectionChangedEventToken;
        /// <summary>
        /// Section this view model answers for; it is used in the selection event filter and in
        /// every validation-state publish.
        /// </summary>
        private RdmlSection m_rdmlSection = RdmlSection.Documentation;
        /// <summary>
        /// Whether the whole Documentation section is selected for export; while false,
        /// GetDocumentationDetailsEvent gets no reply.
        /// </summary>
        private bool m_isChecked;
        private bool m_isDocumentationTextChecked;
        private bool m_hasTextError;
        private bool m_hasAttachToError;

        private SubscriptionToken m_documentationDetailsAvailableEventToken;
        /// <summary>
        /// Entries shown in the list; ids are expected to be unique because lookups and attachments
        /// match on Id.
        /// </summary>
        private ObservableCollection<DocumentationType> m_documentations;
        /// <summary>
        /// Two-level tree: top-level group nodes, one per RDML category, each holding one child per
        /// item; a child's DocumentID names the entry it is attached to.
        /// </summary>
        private List<AttachedTo> m_attachedTo;
        private DocumentationType m_selectedDocumentation;
        /// <summary>
        /// Entry created by AddNewCommand and not yet saved; while set, AddNewCommand is disabled
        /// and CancelCommand removes it instead of restoring the snapshot.
        /// </summary>
        private DocumentationType m_newDocumentation;
        /// <summary>
        /// Snapshot of the selected entry's id and text, created once and overwritten by
        /// CloneDocumentationDetails; CancelCommand restores Text from it.
        /// </summary>
        private DocumentationType m_clonedDocument = new DocumentationType();
        /// <summary>
        /// Clones of the attach tree taken with the snapshot; CancelCommand rebuilds AttachedTo
        /// from fresh clones of it so the snapshot itself is never edited.
        /// </summary>
        private List<AttachedTo> m_clonedAttachTo;
        private SubscriptionToken m_getDocumentationDetailsEventToken;
        private bool m_isCurrentDocumentationModified;

        #endregion
        [ImportingConstructor]
        public DocumentationViewModel(IEventAggregator eventAggregator, IExperimentService service, IExperimentsContainer container)
            : base(eventAggregator, service, container)
        {
            // Loading happens here so the page shows data before any event arrives.
            LoadDocumentationDetails();
        }

        #region Properties
        public bool IsCurrentDocumentationModified
        {
            get
            {
                return m_isCurrentDocumentationModified;
            }
            set
            {
                if (m_isCurrentDocumentationModified == value)
                {
                    return;
                }
                m_isCurrentDocumentationModified = value;
                // The modified flag is published as the section's validation state, so unsaved
                // edits count as an error for the section.
                RaiseValidationStateChangedEvent(value);
                RaisePropertyChanged(() => IsCurrentDocumentationModified);
            }
        }
        public bool IsChecked
        {
            get
            {
                return m_isChecked;
            }
            set
            {
                if (m_isChecked == value)
                {
                    return;
                }
                m_isChecked = value;
                // With both error flags set, two events are published with the new checked value;
                // with neither set, none is published.
                if (HasAttachToError)
                {
                    RaiseValidationStateChangedEvent(value);
                }
                if (HasTextError)
                {
                    RaiseValidationStateChangedEvent(value);
                }
                RaisePropertyChanged(() => IsChecked);
            }
        }

        /// <summary>
        /// Set by the view; receives the entry id and returns true to go ahead. While null,
        /// DeleteCommand does nothing.
        /// </summary>
        public Func<string, bool> GetDeleteConfirmation { get; set; }

        public bool IsDocumentationTextChecked
        {
            get
            {
                return m_isDocumentationTextChecked;
            }
            set
            {
                if (m_isDocumentationTextChecked == value)
                {
                    return;
                }
                m_isDocumentationTextChecked = value;
                RaisePropertyChanged(() => IsDocumentationTextChecked);
            }
        }

        public bool HasTextError
        {
            get
            {
                return m_hasTextError;
            }
            set
            {
                if (m_hasTextError == value)
                {
                    return;
                }
                m_hasTextError = value;
                RaiseValidationStateChangedEvent(value);
                RaisePropertyChanged(() => HasTextError);
            }
        }
        public bool HasAttachToError
        {
            get
            {
                return m_hasAttachToError;
            }
            set
            {
                if (m_hasAttachToError == value)
                {
                    return;
                }
                m_hasAttachToError = value;
                RaiseValidationStateChangedEvent(value);
                RaisePropertyChanged(() => HasAttachToError);
            }
        }

        public ObservableCollection<DocumentationType> Documentations
        {
            get { return m_documentations; }
            set
            {
                if (m_documentations == value)
                {
                    return;
                }
                m_documentations = value;
                RaisePropertyChanged(() => Documentations);
            }
        }

        public List<AttachedTo> AttachedTo
        {
            get { return m_attachedTo; }
            set
            {
                if (m_attachedTo == value)
                {
                    return;
                }
                // Handlers are removed from the old children before the list is replaced, so edits
                // to a discarded tree no longer mark this page modified. Only second-level
                // children are observed, never the group nodes.
                if (AttachedTo != null)
                {
                    foreach (var attachTo in AttachedTo)
                    {
                        foreach (var child in attachTo.AttachedToList)
                        {
                            child.PropertyChanged -= AttachTo_PropertyChanged;
                        }
                    }
                }
                m_attachedTo = value;
                if (AttachedTo != null)
                {
                    foreach (var attachTo in AttachedTo)
                    {
                        foreach (var child in attachTo.AttachedToList)
                        {
                            child.PropertyChanged += AttachTo_PropertyChanged;
                        }
                    }
                }
                RaisePropertyChanged(() => AttachedTo);
            }
        }

        public DocumentationType SelectedDocumentation
        {
            get { return m_selectedDocumentation; }
            set
            {
                if (m_selectedDocumentation == value)
                {
                    return;
                }
                // Leaving an entry with unsaved changes runs CancelCommand first, so edits are
                // discarded rather than carried to the next entry.
                if (SelectedDocumentation != null)
                {
                    if (IsCurrentDocumentationModified)
                    {
                        CancelCommand.Execute(null);
                    }
                    // The field is read again because CancelCommand can itself change the
                    // selection.
                    if (m_selectedDocumentation != null)
                    {
                        m_selectedDocumentation.PropertyChanged -= SelectedDocumentation_PropertyChanged;
                    }
                }

                m_selectedDocumentation = value;
                if (SelectedDocumentation != null)
                {
                    m_selectedDocumentation.PropertyChanged += SelectedDocumentation_PropertyChanged;
                    // Ticks each node whose DocumentID matches the new entry and unticks the rest,
                    // then snapshots that state for CancelCommand.
                    UpdateAttachToList(AttachedTo, SelectedDocumentation.Id);
                    CloneDocumentationDetails();
                }

                // The ticking above can reach AttachTo_PropertyChanged, which sets the modified
                // flag; resetting it here makes a fresh selection start unmodified.
                IsCurrentDocumentationModified = false;
                RaisePropertyChanged(() => SelectedDocumentation);
            }
        }

        public ICommand AddNewCommand { get; private set; }

        public ICommand SaveCommand { get; private set; }

        public ICommand CancelCommand { get; private set; }

        public ICommand DeleteCommand { get; private set; }
        
        #endregion

        #region Event Subscriptions and Initialize Commands

        protected override void InitializeAggregateEvents()
        {
            base.InitializeAggregateEvents();

            #region Subscribing to RdmlSectionSelectionChangedEvent
            // Only events for this page's Key and this section get through. RdmlSectionItem.None
            // carries the section-level checkbox and Text carries the text item; other items are
            // ignored.
            m_rdmlSectionSelectionChangedEventToken =
                m_eventAggregator.GetEvent<RdmlSectionSelectionChangedEvent>().Subscribe(n =>
                    {
                        RdmlItemChangeInformation itemChangedInfo = n.Value;
                        if (itemChangedInfo == null)
                        {
                            return;
                        }
                        switch (itemChangedInfo.RdmlSectionItem)
                        {
                            case RdmlSectionItem.None:
                                IsChecked = itemChangedInfo.IsChecked;
                                break;
                            case RdmlSectionItem.Text:
                                IsDocumentationTextChecked = itemChangedInfo.IsChecked;
                                break;
                        }
                    }
                    , ThreadOption.UIThread, true, n => n.Key == Key && n.Value.RdmlSection == m_rdmlSection);
            #endregion

            #region Subscribing to DocumentationDetailsAvailableEvent
            // Replaces the whole data set with externally supplied details and selects the first
            // entry, or none when the list is empty.
            m_documentationDetailsAvailableEventToken =
                m_eventAggregator.GetEvent<Infrastructure.ReportServices.DocumentationDetailsAvailableEvent>().Subscribe(
                    n =>
                    {
                        var documentationDetails = n.Value;
                        if (documentationDetails == null)
                        {
                            return;
                        }
                        AttachedTo = documentationDetails.AttachedTo;
                        Documentations = new ObservableCollection<DocumentationType>(documentationDetails.Documentations);
                        SelectedDocumentation = Documentations.FirstOrDefault();
                    }, ThreadOption.UIThread, true, n => n.Key == Key);
            #endregion

            #region Subscribing to GetDocumentationDetailsEvent
            // Replies on the publisher thread, so the reply is published before the requesting
            // Publish call returns. The entry list is copied with ToList, but the entries and the
            // AttachedTo tree are passed by reference.
            m_getDocumentationDetailsEventToken =
                m_eventAggregator.GetEvent<Infrastructure.ReportServices.GetDocumentationDetailsEvent>().Subscribe(
                        n =>
                        {
                            if (!IsChecked) 
                            { 
                                return; 
                            }
                            DocumentationDetails documentationDetails = new DocumentationDetails
                                {
                                    AttachedTo = AttachedTo,
                                    Documentations = Documentations != null ? Documentations.ToList() : new List<DocumentationType>()
                                };

                            m_eventAggregator.GetEvent<Infrastructure.ReportServices.ModifiedDocumentationDetailsAvailableEvent>()
                                .Publish(new KeyValuePair<string, DocumentationDetails>(Key, documentationDetails));
                        }, ThreadOption.PublisherThread, true, n => n == Key);
            #endregion
        }

        /// <summary>
        /// Called from Cleanup; the null checks let it run after tokens have been cleared.
        /// </summary>
        protected override void UnsubscribeEventAggregatorEvents()
        {
            base.UnsubscribeEventAggregatorEvents();

            m_eventAggregator.GetEvent<RdmlSectionSelectionChangedEvent>().Unsubscribe(m_rdmlSectionSelectionChangedEventToken);
            m_rdmlSectionSelectionChangedEventToken = null;

            if (m_documentationDetailsAvailableEventToken != null)
            {
                m_eventAggregator.GetEvent<Infrastructure.ReportServices.DocumentationDetailsAvailableEvent>().Unsubscribe(m_documentationDetailsAvailableEventToken);
                m_documentationDetailsAvailableEventToken = null;
            }

            if (m_getDocumentationDetailsEventToken != null)
            {
                m_eventAggregator.GetEvent<Infrastructure.ReportServices.GetDocumentationDetailsEvent>().Unsubscribe(m_getDocumentationDetailsEventToken);
            }
        }

        protected override void InitializeCommands()
        {
            base.InitializeCommands();

            #region Add New Commands
            // Any pending edit is discarded first. The id is the localized Documentation prefix
            // plus a number that starts at Count + 1 and goes up past clashes: with entries
            // prefix1 and prefix3, Count + 1 is 3, which clashes, so the new id ends in 4.
            AddNewCommand = new RelayCommand(param =>
            {
                if (IsCurrentDocumentationModified)
                {
                    CancelCommand.Execute(null);
                }
                var number = Documentations.Count + 1;
                while (Documentations.Any(doc => doc.Id == LocalizationManager.Documentation + number))
                {
                    number++;
                }
                m_newDocumentation = new DocumentationType
                    {
                        Id = LocalizationManager.Documentation + number
                    };
                // Selecting the entry runs CloneDocumentationDetails, so cancelling later finds it
                // in the list and removes it.
                Documentations.Add(m_newDocumentation);
                SelectedDocumentation = m_newDocumentation;
                IsCurrentDocumentationModified = true;
                // A new entry has no text and no attachments, so both errors start set and
                // SaveCommand stays disabled until they are cleared.
                HasTextError = true;
                HasAttachToError = true;
            }, param => m_newDocumentation == null);
            #endregion

            #region Save Commands
            // Copies the text onto the list entry with the same id and writes the id into every
            // ticked node. It then clears the unsaved-entry marker and takes a new snapshot, so a
            // later cancel returns to this saved state. It is enabled only when modified, with
            // non-empty text and at least one ticked child.
            SaveCommand = new RelayCommand(param =>
                {
                    var document = Documentations.Where(doc => doc.Id == SelectedDocumentation.Id).FirstOrDefault();
                    if (document == null)
                    {
                        return;
                    }
                    document.Text = SelectedDocumentation.Text;
                    // A ticked node is reassigned to this entry even if it belonged to another,
                    // since a node holds one DocumentID; unticked nodes that held this id are
                    // released.
                    SetDocumentationId(AttachedTo, document.Id);
                    if (m_newDocumentation != null)
                    {
                        m_newDocumentation = null;
                    }
                    IsCurrentDocumentationModified = false;
                    CloneDocumentationDetails();
                }, param => IsCurrentDocumentationModified && SelectedDocumentation != null && !string.IsNullOrEmpty(SelectedDocumentation.Text) && IsAnyItemChecked(AttachedTo));
            #endregion

            #region Cancel Commands
            // An unsaved new entry is removed and the selection moves to the first remaining
            // entry, or to null. Otherwise the attach tree and text are restored from the
            // snapshot.
            CancelCommand = new RelayCommand(param =>
                {
                    if (m_newDocumentation != null && Documentations.Contains(m_newDocumentation))
                    {
                        Documentations.Remove(m_newDocumentation);
                        if (Documentations.Count > 0)
                        {
                            SelectedDocumentation = Documentations[0];
                        }
                        else
                        {
                            SelectedDocumentation = null;
                        }
                        m_newDocumentation = null;
                    }
                    else
                    {
                        // The setter moves the change handlers onto the rebuilt children, so later
                        // ticks are still tracked.
                        AttachedTo = GetAttachToClone(m_clonedAttachTo);
                        // Restoring Text can raise a Text change that sets the modified and error
                        // flags, so the flags are reset only after this step.
                        SelectedDocumentation.Text = m_clonedDocument.Text;
                    }
                    if (HasTextError)
                    {
                        HasTextError = false;
                    }
                    if (HasAttachToError)
                    {
                        HasAttachToError = false;
                    }
                    IsCurrentDocumentationModified = false;
                }, param => IsCurrentDocumentationModified && SelectedDocumentation != null);
            #endregion

            #region Delete Commands
            // The command parameter is the entry id. There is no can-execute check, so the command
            // stays enabled while another entry is being edited.
            DeleteCommand = new RelayCommand(param =>
            {
                var id = param.ToString();
                var document = Documentations.Where(doc => doc.Id == id).FirstOrDefault();
                if (document == null)
                {
                    return;
                }
                if (GetDeleteConfirmation == null)
                {
                    return;
                }
                if (!GetDeleteConfirmation(id))
                {
                    return;
                }
                Documentations.Remove(document);
                // Selecting first re-ticks the tree for the new selection; ClearDocumentId then
                // releases and unticks every node that pointed at the deleted entry.
                SelectedDocumentation = Documentations.FirstOrDefault();
                ClearDocumentId(AttachedTo, document.Id);
                // Whatever edit was pending is gone with the deleted entry, so every flag and the
                // unsaved marker are reset.
                HasAttachToError = false;
                IsCurrentDocumentationModified = false;
                HasTextError = false;
                m_newDocumentation = null;
            });
            #endregion

        }

        #endregion

        #region Cleanup
        /// <summary>
        /// Runs the teardown only once, while IsCleaned is false. Events are unsubscribed before
        /// the collections are cleared, so a late event cannot repopulate them, and clearing the
        /// selection detaches its change handler.
        /// </summary>
        protected override void Cleanup(bool isCleaning)
        {
            if (!IsCleaned)
            {
                if (isCleaning)
                {
                    UnsubscribeEventAggregatorEvents();
                    SelectedDocumentation = null;
                    if (Documentations != null)
                    {
                        Documentations.Clear();
                        Documentations = null;
                    }
                    if (AttachedTo != null)
                    {
                        AttachedTo.Clear();
                        AttachedTo = null;
                    }
                    if (m_clonedAttachTo != null)
                    {
                        m_clonedAttachTo.Clear();
                        m_clonedAttachTo = null;
                    }
                    if (m_clonedDocument != null)
                    {
                        m_clonedDocument = null;
                    }
                }
            }
            base.Cleanup(isCleaning);
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Reacts only to IsChecked changes and only while an entry is selected. The error is set
        /// when no child node remains ticked.
        /// </summary>
        private void AttachTo_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if ((e.PropertyName != "IsChecked") || (SelectedDocumentation == null)) 
            { 
                return;
            }

            HasAttachToError = !IsAnyItemChecked(AttachedTo);
            IsCurrentDocumentationModified = true;
        }

        /// <summary>
        /// Any Text edit marks the entry modified; empty or null text sets the text error.
        /// </summary>
        private void SelectedDocumentation_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Text")
            {
                IsCurrentDocumentationModified = true;
                HasTextError = string.IsNullOrEmpty(SelectedDocumentation.Text);
            }
        }

        /// <summary>
        /// Builds the data from the run model through RdmlConverter, and does nothing when that
        /// yields null. Each documentation entry is copied with its Id and Text. Each category with
        /// at least one item becomes a group node with a localized label, holding one child per
        /// item.
        /// </summary>
        private void LoadDocumentationDetails()
        {
            var rdmlType = RdmlConverter.GetRdmlData(MultiPlateRunScreenSetModel);
            if (rdmlType == null)
            {
                return;
            }

            DocumentationDetails documentationDetails = new DocumentationDetails();
            if (rdmlType.Documentation != null)
            {
                foreach (var doc in rdmlType.Documentation)
                {
                    documentationDetails.Documentations.Add(new DocumentationType{ Id = doc.Id, Text = doc.Text});
                }
            }
            if (rdmlType.Sample != null && rdmlType.Sample.Count > 0)
            {
                AttachedTo sample = new AttachedTo
                    {
                        Id = LocalizationManager.Sample
                    };
                foreach (var s in rdmlType.Sample)
                {
                    var attachTo = new AttachedTo
                                       {
                                           Id = s.Id
                                       };
                    if (s.Documentation != null)
                    {
                        // Only the first documentation reference of an item is kept, since a node
                        // holds one DocumentID.
                        var document = s.Documentation.FirstOrDefault();
                        if (document != null)
                        {
                            attachTo.DocumentID = document.Id;
                        }
                    }
                    sample.AttachedToList.Add(attachTo);
                }
                documentationDetails.AttachedTo.Add(sample);
            }
            if (rdmlType.Target != null && rdmlType.Target.Count > 0)
            {
                AttachedTo target = new AttachedTo
                {
                    Id = LocalizationManager.Target
                };
                foreach (var s in rdmlType.Target)
                {
                    var attachTo = new AttachedTo
                    {
                        Id = s.Id
                    };
                    if (s.Documentation != null)
                    {
                        var document = s.Documentation.FirstOrDefault();
                        if (document != null)
                        {
                            attachTo.DocumentID = document.Id;
                        }
                    }
                    target.AttachedToList.Add(attachTo);
                }
                documentationDetails.AttachedTo.Add(target);
            }

            if (rdmlType.ThermalCyclingConditions != null && rdmlType.ThermalCyclingConditions.Count > 0)
            {
                AttachedTo thermalCyclingCondition = new AttachedTo
                {
                    Id = LocalizationManager.ThermalCyclingConditions
                };
                foreach (var tc in rdmlType.ThermalCyclingConditions)
                {
                    var attachTo = new AttachedTo
                    {
                        Id = tc.Id
                    };
                    if (tc.Documentation != null)
                    {
                        var document = tc.Documentation.FirstOrDefault();
                        if (document != null)
                        {
                            attachTo.DocumentID = document.Id;
                        }
                    }
                    thermalCyclingCondition.AttachedToList.Add(attachTo);
                }
                documentationDetails.AttachedTo.Add(thermalCyclingCondition);
            }

            if (rdmlType.Experiment != null && rdmlType.Experiment.Count > 0)
            {
                AttachedTo experiment = new AttachedTo
                    {
                        Id = LocalizationManager.Experiment
                    };
                foreach (var exp in rdmlType.Experiment)
                {
                    var attachTo = new AttachedTo
                                       {
                                           Id = exp.Id
                                       };
                    if (exp.Documentation != null)
                    {
                        var document = exp.Documentation.FirstOrDefault();
                        if (document != null)
                        {
                            attachTo.DocumentID = document.Id;
                        }
                    }
                    experiment.AttachedToList.Add(attachTo);
                }
                documentationDetails.AttachedTo.Add(experiment);
            }

            if (documentationDetails == null)
            {
                return;
            }
            // The same three steps as the DocumentationDetailsAvailableEvent handler: tree first,
            // so the selection below can tick it.
            AttachedTo = documentationDetails.AttachedTo;
            Documentations = new ObservableCollection<DocumentationType>(documentationDetails.Documentations);
            SelectedDocumentation = Documentations.FirstOrDefault();
        }

        /// <summary>
        /// Payload is this page's Key paired with the section and the flag, so listeners can tell
        /// pages and sections apart.
        /// </summary>
        private void RaiseValidationStateChangedEvent(bool hasError)
        {
            m_eventAggregator.GetEvent<RdmlSectionValidationStateChangedEvent>().Publish(new KeyValuePair<string, KeyValuePair<RdmlSection, bool>>(Key, new KeyValuePair<RdmlSection, bool>(m_rdmlSection, hasError)));
        }

        /// <summary>
        /// Needs a non-null SelectedDocumentation and AttachedTo; GetAttachToClone iterates the
        /// list without a null check.
        /// </summary>
        private void CloneDocumentationDetails()
        {
            m_clonedAttachTo = GetAttachToClone(AttachedTo);
            m_clonedDocument.Id = SelectedDocumentation.Id;
            m_clonedDocument.Text = SelectedDocumentation.Text;
        }

        /// <summary>
        /// Each top-level node is copied through its own Clone method; a null list throws when the
        /// foreach starts.
        /// </summary>
        private List<AttachedTo> GetAttachToClone(List<AttachedTo> attachedTo)
        {
            List<AttachedTo> list = new List<AttachedTo>();
            foreach (var attach in attachedTo)
            {
                list.Add(attach.Clone() as AttachedTo);
            }
            return list;
        }

        /// <summary>
        /// Walks the whole tree recursively. The match is plain string equality, so for id "D2"
        /// only nodes with DocumentID "D2" end up ticked, and a null id ticks every node that has
        /// no DocumentID.
        /// </summary>
        private void UpdateAttachToList(List<AttachedTo> attachToList, string id)
        {
            if (attachToList == null)
            {
                return;
            }
            foreach (var attachTo in attachToList)
            {
                attachTo.IsChecked = id == attachTo.DocumentID;
                UpdateAttachToList(attachTo.AttachedToList, id);
            }
        }

        /// <summary>
        /// Recursively releases every node attached to the given id and unticks it, leaving other
        /// attachments untouched.
        /// </summary>
        private void ClearDocumentId(List<AttachedTo> attachToList, string documentationId)
        {
            if (attachToList == null)
            {
                return;
            }
            foreach (var attachTo in attachToList)
            {
                if (attachTo.DocumentID == documentationId)
                {
                    attachTo.DocumentID = null;
                    attachTo.IsChecked = false;
                }
                ClearDocumentId(attachTo.AttachedToList, documentationId);
            }
        }

        /// <summary>
        /// Recursively writes the id into ticked nodes at every level, group nodes included, and
        /// clears it from unticked nodes that held it.
        /// </summary>
        private void SetDocumentationId(List<AttachedTo> attachToList, string id)
        {
            if (attachToList == null)
            {
                return;
            }
            foreach (var attachTo in attachToList)
            {
                if (attachTo.IsChecked)
                {
                    attachTo.DocumentID = id;
                }
                else if (attachTo.DocumentID == id)
                {
                    attachTo.DocumentID = null;
                }
                SetDocumentationId(attachTo.AttachedToList, id);
            }
        }

        /// <summary>
        /// Looks only at the second level: group nodes and anything deeper are ignored. The list
        /// must not be null, and an empty list gives false.
        /// </summary>
        private bool IsAnyItemChecked(List<AttachedTo> attachToList)
        {
            foreach (var attachTo in attachToList)
            {
                foreach (var attachToChild in attachTo.AttachedToList)
                {
                    if (attachToChild.IsChecked)
                    {
                        return true;
                    }
                }
            }
            return false;
            
        }
        #endregion
    }
}
