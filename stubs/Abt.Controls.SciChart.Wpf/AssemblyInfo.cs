// A stand-in for the SciChart 1.x WPF chart library, written for this project; it draws nothing.
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.abtsoftware.co.uk/scichart", "Abt.Controls.SciChart")]
