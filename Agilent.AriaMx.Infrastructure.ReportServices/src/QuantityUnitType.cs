namespace Agilent.AriaMx.Infrastructure
{
	using System.Xml.Serialization;
	
	
	[System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.233")]
	[System.SerializableAttribute()]
	[System.Xml.Serialization.XmlTypeAttribute(TypeName="quantityUnitType", Namespace="http://www.rdml.org")]
	public enum QuantityUnitType {

		[System.Xml.Serialization.XmlEnumAttribute("cop")]
		Cop,
		
		[System.Xml.Serialization.XmlEnumAttribute("fold")]
		Fold,
		
		[System.Xml.Serialization.XmlEnumAttribute("dil")]
		Dil,
		
		[System.Xml.Serialization.XmlEnumAttribute("ng")]
		Ng,
		
		[System.Xml.Serialization.XmlEnumAttribute("nMol")]
		NMol,
		
		[System.Xml.Serialization.XmlEnumAttribute("other")]
		Other,
	}
}
