using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace Agilent.AriaMx.Infrastructure
{
    /// <summary>
    /// The RDML documentation notes of an experiment and the items (samples, targets, cycling
    /// conditions, experiments) they are attached to.
    /// </summary>
    public class DocumentationDetails
    {
        private List<DocumentationType> m_documentations = new List<DocumentationType>();

        private List<AttachedTo> m_attachedTo = new List<AttachedTo>();

        /// <summary>
        /// Documentation notes
        /// </summary>
        public List<DocumentationType> Documentations
        {
            get { return m_documentations; }
            set { m_documentations = value; }
        }

        /// <summary>
        /// Groups of items a note can be attached to
        /// </summary>
        public List<AttachedTo> AttachedTo
        {
            get { return m_attachedTo; }
            set { m_attachedTo = value; }
        }
    }

    /// <summary>
    /// An item (or group of items) a documentation note can be attached to.
    /// </summary>
    public class AttachedTo : INotifyPropertyChanged, ICloneable
    {
        private bool m_isChecked;

        private List<AttachedTo> m_attachedToList = new List<AttachedTo>();

        /// <summary>
        /// Raised when IsChecked changes
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Id of the item (sample, target, conditions or experiment), or the group label
        /// </summary>
        public string Id { get; set; }

        /// <summary>
        /// Id of the note attached to the item, or null
        /// </summary>
        public string DocumentID { get; set; }

        /// <summary>
        /// Whether the item is ticked for the selected note
        /// </summary>
        public bool IsChecked
        {
            get
            {
                return m_isChecked;
            }
            set
            {
                if (m_isChecked != value)
                {
                    m_isChecked = value;
                    PropertyChangedEventHandler handler = PropertyChanged;
                    if (handler != null)
                    {
                        handler(this, new PropertyChangedEventArgs("IsChecked"));
                    }
                }
            }
        }

        /// <summary>
        /// The items of a group
        /// </summary>
        public List<AttachedTo> AttachedToList
        {
            get { return m_attachedToList; }
        }

        /// <summary>
        /// Copies the item and its children, without event handlers.
        /// </summary>
        /// <returns>The copy</returns>
        public object Clone()
        {
            var clone = new AttachedTo { Id = Id, DocumentID = DocumentID, IsChecked = IsChecked };
            foreach (var child in m_attachedToList)
            {
                clone.m_attachedToList.Add((AttachedTo)child.Clone());
            }

            return clone;
        }
    }
}
