// A stand-in for the C1 WPF chart library, written for this project; it draws nothing.
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.componentone.com/winfx/2006/xaml", "C1.WPF.C1Chart")]
