/*
 * Holds the current raw-data plot selection: a segment number, an element number within that
 * segment, and the element's type. It saves the selection to XML and loads it back. Both
 * UpdateRawDataPlotsModel and ReadXml set all three values and then raise RawDataPlotsModelChanged
 * with a snapshot of them. Until one of those runs, the numbers are -1 and the type is Ramp.
 */
using System;
using System.Xml;
using System.Xml.Serialization;
using System.Xml.Schema;
using Agilent.AriaMx.Util;

namespace Agilent.AriaMx.ModelNew.ThermalProfileSetup
{
	/// <summary>
	/// Immutable snapshot of the three selection values at the moment the change event was raised.
	/// </summary>
	public class RawDataPlotsModelChangedEventArgs : EventArgs
	{
		private int m_RawDataSegmentNumber;
		private int m_RawDataSegmentElementNumber;
		private SegmentElement m_RawDataSegmentElementType;

		public RawDataPlotsModelChangedEventArgs(int selectedSegmentNumber,
			int selectedSegmentElementNumber, SegmentElement selectedSegmentElement)
		{
			m_RawDataSegmentNumber = selectedSegmentNumber; 
			m_RawDataSegmentElementNumber = selectedSegmentElementNumber;
			m_RawDataSegmentElementType = selectedSegmentElement;
		}

		public int RawDataSegmentNumber
		{
			get { return m_RawDataSegmentNumber; }
		}

		public int RawDataSegmentElementNumber
		{
			get { return m_RawDataSegmentElementNumber; }
		}
		 
		public SegmentElement RawDataSelectedSegmentElementType
		{
			get { return m_RawDataSegmentElementType; }
		}
	}

	public class RawDataPlotsModel : IXmlSerializable
	{
		public int RawDataSegmentNumber
		{
			get; private set;
		}

		public int RawDataSegmentElementNumber
		{
			get; private set;
		}

		public SegmentElement RawDataSegmentElementType
		{
			get; private set;
		}

		public event EventHandler<RawDataPlotsModelChangedEventArgs> RawDataPlotsModelChanged;

		#region Constructors:
		public RawDataPlotsModel()
		{
			RawDataSegmentNumber = -1;
			RawDataSegmentElementNumber = -1;
			RawDataSegmentElementType = SegmentElement.Ramp;
		}
		#endregion Constructors

		#region IXmlSerializable Members:
		public XmlSchema GetSchema() 
		{
			return null;
		}

		public void ReadXml(XmlReader reader) 
		{
			// Depth of the start element; it is used further down to skip any unread children and
			// to consume the matching end tag.
			int depth = reader.Depth;
			// Steps past the wrapper element, and past the writer's own wrapper when the
			// serializer has added an outer one. Each child is then read in a fixed order, so
			// reordering the writer breaks loading.
			reader.Read();
			if( reader.MoveToContent() == XmlNodeType.Element 
				&& reader.LocalName == "RawDataPlotsModel")
				reader.Read();
			if( reader.MoveToContent() == XmlNodeType.Element 
				&& reader.LocalName == "RawDataSegmentNumber")
				RawDataSegmentNumber = Convert.ToInt32(reader["Value"]);
			reader.Read();
			if( reader.MoveToContent() == XmlNodeType.Element 
				&& reader.LocalName == "RawDataSegmentElementNumber")
				RawDataSegmentElementNumber = Convert.ToInt32(reader["Value"]);
			reader.Read();
			if( reader.MoveToContent() == XmlNodeType.Element 
				&& reader.LocalName == "RawDataSegmentElementType")
				RawDataSegmentElementType = (SegmentElement) Enum.Parse(typeof (SegmentElement), 
					reader["Value"].ToString());
			// Leaves the reader just past this element whatever children it held, so the next
			// sibling can be read.
			while( reader.Depth > depth)
				reader.Read();
			if( reader.Depth == depth && reader.NodeType == XmlNodeType.EndElement)
				reader.Read();

				
			// A load notifies subscribers exactly as UpdateRawDataPlotsModel does.
			var eventArgs = new RawDataPlotsModelChangedEventArgs(RawDataSegmentNumber, 
				RawDataSegmentElementNumber, RawDataSegmentElementType); 
			this.OnRawDataPlotsModelChanged(eventArgs);
		}

		public void WriteXml(XmlWriter writer) 
		{
			
			// The writer emits its own wrapper element, and ReadXml skips past it.
			writer.WriteStartElement("RawDataPlotsModel");
			writer.WriteStartElement("RawDataSegmentNumber");
			writer.WriteAttributeString("Value", RawDataSegmentNumber.ToString());
			writer.WriteEndElement();
			writer.WriteStartElement("RawDataSegmentElementNumber");
			writer.WriteAttributeString("Value", RawDataSegmentElementNumber.ToString());
			writer.WriteEndElement();
			writer.WriteStartElement("RawDataSegmentElementType");
			// Written as the integer value of the enum, not its name.
			writer.WriteAttributeString("Value", 
				Convert.ToInt32(RawDataSegmentElementType).ToString());
			writer.WriteEndElement();
			writer.WriteEndElement();
			
		}
		#endregion
	
		/// <summary>
		/// Sets all three values and always raises the event, even when nothing changed.
		/// </summary>
		public void UpdateRawDataPlotsModel(int segmentNumber, int segmentElementNumber, 
			SegmentElement segmentElementType)
		{
			RawDataSegmentNumber = segmentNumber;
			RawDataSegmentElementNumber = segmentElementNumber;
			RawDataSegmentElementType = segmentElementType;

			var eventArgs = new RawDataPlotsModelChangedEventArgs(RawDataSegmentNumber, 
				RawDataSegmentElementNumber, RawDataSegmentElementType);
			this.OnRawDataPlotsModelChanged(eventArgs);
		}

		protected virtual void OnRawDataPlotsModelChanged(RawDataPlotsModelChangedEventArgs e)
		{
			if(RawDataPlotsModelChanged != null)
				RawDataPlotsModelChanged(this, e);
		}
	}
}
