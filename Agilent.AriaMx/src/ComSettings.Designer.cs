namespace Agilent.AriaMx {
    
    
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "10.0.0" +
        ".0")]
    internal sealed partial class ComSettings : global::System.Configuration.ApplicationSettingsBase {
        
        private static ComSettings defaultInstance = ((ComSettings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new ComSettings())));
        
        public static ComSettings Default {
            get {
                return defaultInstance;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute(@"<?xml version=""1.0"" encoding=""utf-16""?>
<DyeConfiguration>
  <Filtersets>
    <Filterset name=""FAM Module"" excitationwavelength=""492"" emissionwavelength=""516"" ID=""95"" PreferredDye=""FAM"">
      <CrosstalkList>
        <Crosstalk filtersetName=""ATTO425"" Percentage=""9"" DefaultValue=""9"" />
        <Crosstalk filtersetName=""HEX-JOE"" Percentage=""0"" DefaultValue=""0"" />
        <Crosstalk filtersetName=""CY3"" Percentage=""0"" DefaultValue=""0"" />
      </CrosstalkList>
    </Filterset>
    <Filterset name=""HEX-JOE Module"" excitationwavelength=""535"" emissionwavelength=""555"" ID=""115"" PreferredDye=""HEX"">
      <CrosstalkList>
        <Crosstalk filtersetName=""FAM"" Percentage=""0"" DefaultValue=""0"" />
        <Crosstalk filtersetName=""ROX"" Percentage=""0"" DefaultValue=""0"" />
      </CrosstalkList>
    </Filterset>
    <Filterset name=""CY3 Module"" excitationwavelength=""545"" emissionwavelength=""568"" ID=""135"" PreferredDye=""CY3"">
      <CrosstalkList>
        <Crosstalk filtersetName=""FAM"" Percentage=""0"" DefaultValue=""0"" />
        <Crosstalk filtersetName=""ROX"" Percentage=""0"" DefaultValue=""0"" />
      </CrosstalkList>
    </Filterset>
    <Filterset name=""ROX Module"" excitationwavelength=""585"" emissionwavelength=""610"" ID=""155"" PreferredDye=""ROX"">
      <CrosstalkList>
        <Crosstalk filtersetName=""HEX-JOE"" Percentage=""0"" DefaultValue=""0"" />
        <Crosstalk filtersetName=""CY3"" Percentage=""0"" DefaultValue=""0"" />
        <Crosstalk filtersetName=""CY5"" Percentage=""0"" DefaultValue=""0"" />
      </CrosstalkList>
    </Filterset>
    <Filterset name=""CY5 Module"" excitationwavelength=""635"" emissionwavelength=""665"" ID=""165"" PreferredDye=""CY5"">
      <CrosstalkList>
        <Crosstalk filtersetName=""ROX"" Percentage=""4"" DefaultValue=""4"" />
      </CrosstalkList>
    </Filterset>
    <Filterset name=""ATTO425 Module"" excitationwavelength=""436"" emissionwavelength=""484"" ID=""85"" PreferredDye=""ATTO425"">
      <CrosstalkList>
        <Crosstalk filtersetName=""FAM"" Percentage=""0"" DefaultValue=""0"" />
      </CrosstalkList>
    </Filterset>
  </Filtersets>
  <Targets>
    <Target name=""&lt;None&gt;"" brush=""#00FFFFFF"" />
  </Targets>
  <Dyes>
    <Dye name=""SYBR"" brush=""#FF0000FF"" CustomDye=""false"" filterset=""FAM Module"" />
    <Dye name=""FAM"" brush=""#FF0000FF"" CustomDye=""false"" filterset=""FAM Module"" />
    <Dye name=""HEX"" brush=""#FF008000"" CustomDye=""false"" filterset=""HEX-JOE Module"" />
    <Dye name=""JOE"" brush=""#FF007F7F"" CustomDye=""false"" filterset=""HEX-JOE Module"" />
    <Dye name=""CY3"" brush=""#FFFFA500"" CustomDye=""false"" filterset=""CY3 Module"" />
    <Dye name=""TEXASRD"" brush=""#FFFF0000"" CustomDye=""false"" filterset=""ROX Module"" />
    <Dye name=""ROX"" brush=""#FFD2691E"" CustomDye=""false"" filterset=""ROX Module"" />
    <Dye name=""CY5"" brush=""#FF800080"" CustomDye=""false"" filterset=""CY5 Module"" />
    <Dye name=""VIC"" brush=""#FF007F7F"" CustomDye=""false"" filterset=""HEX-JOE Module"" />
    <Dye name=""ATTO425"" brush=""#FF000000"" CustomDye=""false"" filterset=""ATTO425 Module"" />
  </Dyes>
  <OpticModules>
    <OpticModule name=""FAM"" />
    <OpticModule name=""ROX"" />
    <OpticModule name=""HEX"" />
    <OpticModule name=""CY5"" />
    <OpticModule name=""CY3"" />
    <OpticModule name=""ATTO425"" />
  </OpticModules>
</DyeConfiguration>")]
        public global::System.Xml.XmlDocument DyeConfiguration {
            get {
                return ((global::System.Xml.XmlDocument)(this["DyeConfiguration"]));
            }
            set {
                this["DyeConfiguration"] = value;
            }
        }
    }
}
