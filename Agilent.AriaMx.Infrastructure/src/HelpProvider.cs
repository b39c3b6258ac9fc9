/*
 * Links WPF elements to a compiled HTML Help file. The static constructor binds the Help command
 * for every FrameworkElement, finds the help file beside the executable, and loads an XML table
 * that maps context IDs to topic values. When Help runs on an element whose ShowHelp attached
 * value is true, ShowContextHelp reads the element's ContextHelpId, LookupHTMLHelpPathFromID turns
 * it into a topic value, and ShowHelp opens the file at that topic. The lookup also uses the page
 * name last stored by SetState and, for several keys, the selected experiment's first plate
 * protocol type and MEA support, both fetched through the service locator at call time. SetState
 * must therefore be called as pages change, or help follows the page recorded earlier.
 */
namespace Agilent.AriaMx.Infrastructure
{
    using Agilent.AriaMx.Configuration;
    using Agilent.AriaMx.ModelNew.PlateRun;
    using Agilent.AriaMx.Util;
    using global::System;
    using global::System.Collections.Specialized;
    using global::System.ComponentModel.Composition;
    using global::System.IO;
    using global::System.Windows;
    using global::System.Windows.Input;
    using global::System.Xml;
    using Microsoft.Practices.ServiceLocation;

    /// <summary>A help provider.</summary>
    public static class HelpProvider
    {
        #region private const fields

        /// <summary>
        /// ing the context ID to HTML path mapping XML file
        /// </summary>
        private const string MappingFileName = @"Agilent.AriaMx.HelpContextMapping.xml";

        /// <summary>
        /// ing the ID map element name
        /// </summary>
        private const string MapElementName = @"IDMap";

        /// <summary>
        /// ing the context ID element name
        /// </summary>
        private const string ContextIdElementName = @"ContextID";

        /// <summary>
        /// ing the ID attribute
        /// </summary>
        private const string IdAttribute = @"ID";

        /// <summary>
        /// The html path attribute
        /// </summary>
        private const string HTMLPathAttribute = @"MapID";
        #endregion private const fields

        #region Fields
        /// <summary>A dictionary of contexts.</summary>
        static private StringDictionary ContextIdToHelpFilePath = null;

        /// <summary>
        /// The help file name
        /// </summary>
        static private string HelpFileName = AriaMxConfigurationManager.Current.GetAppSetting("HelpFileName") ?? "AriaMx_Help.chm";

        /// <summary>
        /// The help file path
        /// </summary>
        static private string HelpFilePath = string.Empty;

        /// <summary>
        /// The mapping file path
        /// </summary>
        static private string MappingFilePath = string.Empty;

        /// <summary>A dependency property used to attach a string containing help for a control.</summary>
        public static readonly DependencyProperty HelpStringOrFilePathProperty = DependencyProperty.RegisterAttached("HelpStringOrFilePath", typeof(string), typeof(HelpProvider));

        /// <summary>A dependency property specifying the help navigator enumerator which can be used with a control.</summary>
        public static readonly DependencyProperty HelpNavigatorProperty = DependencyProperty.RegisterAttached("HelpNavigator", typeof(System.Windows.Forms.HelpNavigator), typeof(HelpProvider), new PropertyMetadata(System.Windows.Forms.HelpNavigator.TableOfContents));

        /// <summary>A dependency property used to attach a string that is an identifier for help for a specific control.</summary>
        public static readonly DependencyProperty ContextHelpIdProperty = DependencyProperty.RegisterAttached("ContextHelpId", typeof(string), typeof(HelpProvider));

        /// <summary>A dependency property used to attach a bool specifying whether or not help is shown for a control.</summary>
        public static readonly DependencyProperty ShowHelpProperty = DependencyProperty.RegisterAttached("ShowHelp", typeof(bool), typeof(HelpProvider));

        /// <summary>
        /// Previous state
        /// </summary>
        public static string PreviousState = string.Empty;

        /// <summary>
        /// Current state
        /// </summary>
        public static string CurrentState = string.Empty;

        #endregion Fields
        #region constructor

        /// <summary>Initializes static members of the HelpProvider class.</summary>
        static HelpProvider()
        {
            // The class binding attaches Executed and CanExecute to ApplicationCommands.Help for
            // every FrameworkElement, so one static handler pair serves all elements. It is
            // registered once, when the static constructor runs on first use of any HelpProvider
            // member, including the attached properties referenced from markup.
            CommandManager.RegisterClassCommandBinding(typeof(FrameworkElement), new CommandBinding(ApplicationCommands.Help, Executed, CanExecute));
            if (HelpFileName == null)
            {
                HelpFileName = "AriaMx_Help.chm";
                HelpFilePath = Path.Combine(System.Windows.Forms.Application.StartupPath,HelpFileName );
            }
            else
            {
                // HelpFileName holds the configured name, or the default set by its field
                // initializer, which runs before this constructor body. The file is looked for in
                // the executable's startup folder rather than the working directory, so launching
                // from another folder still finds it.
                HelpFilePath = Path.Combine(System.Windows.Forms.Application.StartupPath, HelpFileName);
            }
            // The mapping XML is expected beside the executable too. This path must be set before
            // ReadMappingFile runs, because that method reads it.
            MappingFilePath = Path.Combine(System.Windows.Forms.Application.StartupPath, MappingFileName);
            // The map is read once per process, so edits to the XML take effect only after a
            // restart. A file that is not well-formed, or that repeats an ID, throws out of this
            // constructor, and every later use of HelpProvider then fails with
            // TypeInitializationException.
            ReadMappingFile();
        }
        #endregion constructor

        #region Properties

        /// <summary>Gets the context IDs to help file path.</summary>
        static private System.Collections.Specialized.StringDictionary ContextPaths
        {
            // Returns the dictionary built by ReadMappingFile, which is created before the file
            // check and so is never null after the static constructor. Its keys compare
            // case-insensitively, and its indexer returns null for an absent key instead of
            // throwing.
            get { return ContextIdToHelpFilePath; }
        }
        #endregion Properties

        #region Requied Methods
        /// <summary>A DependencyObject extension method that gets the help string or file path.</summary>
        /// <param name="obj">  DependencyObject to act on.</param>
        /// <returns>The help string or file path.</returns>
        public static string GetHelpStringOrFilePath(DependencyObject obj)
        {
            // Getters and setters follow the WPF attached-property GetX/SetX pattern, which lets
            // markup set HelpStringOrFilePath on any element. The obj argument must not be null,
            // since GetValue is called on it directly.
            return (string)obj.GetValue(HelpStringOrFilePathProperty);
        }

        /// <summary>A DependencyObject extension method that sets the help string or file path.</summary>
        /// <param name="obj">  DependencyObject to act on.</param>
        /// <param name="value">The value.</param>
        public static void SetHelpStringOrFilePath(DependencyObject obj, string value)
        {
            // Stores the value in the element's own property store, so each element keeps its own
            // text independently of the others.
            obj.SetValue(HelpStringOrFilePathProperty, value);
        }

        /// <summary>A DependencyObject extension method that gets the help navigator.</summary>
        /// <param name="obj">  DependencyObject to act on.</param>
        /// <returns>The help navigator.</returns>
        public static System.Windows.Forms.HelpNavigator GetHelpNavigator(DependencyObject obj)
        {
            // The stored object is cast back to HelpNavigator. With no value set, the metadata
            // default TableOfContents is returned.
            return (System.Windows.Forms.HelpNavigator)obj.GetValue(HelpNavigatorProperty);
        }

        /// <summary>A DependencyObject extension method that sets the help navigator.</summary>
        /// <param name="obj">  DependencyObject to act on.</param>
        /// <param name="value">The value.</param>
        public static void SetHelpNavigator(DependencyObject obj, System.Windows.Forms.HelpNavigator value)
        {
            // Writes the navigator for this element only, leaving the registered default in place
            // for all others.
            obj.SetValue(HelpNavigatorProperty, value);
        }

        /// <summary>A DependencyObject extension method that gets the context help identifier.</summary>
        /// <param name="obj">  DependencyObject to act on.</param>
        /// <returns>The context help identifier.</returns>
        public static string GetContextHelpId(DependencyObject obj)
        {
            // Returns null when no ID is attached, because the property was registered without
            // metadata. In that case the lookup returns an empty string and ShowContextHelp falls
            // back.
            return (string)obj.GetValue(ContextHelpIdProperty);
        }

        /// <summary>A DependencyObject extension method that sets the context help identifier.</summary>
        /// <param name="obj">  DependencyObject to act on.</param>
        /// <param name="value">The value.</param>
        public static void SetContextHelpId(DependencyObject obj, string value)
        {
            // The value set here is the first key LookupHTMLHelpPathFromID tries. It must match an
            // ID attribute in the mapping XML (case is ignored), or no lookup happens at all.
            obj.SetValue(ContextHelpIdProperty, value);
        }

        /// <summary>A DependencyObject extension method that gets the show help.</summary>
        /// <param name="obj">  DependencyObject to act on.</param>
        /// <returns>true if it succeeds, false if it fails.</returns>
        public static bool GetShowHelp(DependencyObject obj)
        {
            // With no value set this yields false, the default for bool, so Help stays disabled on
            // elements that do not opt in.
            return (bool)obj.GetValue(ShowHelpProperty);
        }

        /// <summary>A DependencyObject extension method that sets the show help.</summary>
        /// <param name="obj">  DependencyObject to act on.</param>
        /// <param name="value">The value.</param>
        public static void SetShowHelp(DependencyObject obj, bool value)
        {
            // Setting true on an element is what enables the Help command in CanExecute; a context
            // ID alone does not.
            obj.SetValue(ShowHelpProperty, value);
        }

        /// <summary>
        /// Sets the state
        /// </summary>
        /// <param name="state">The state.</param>
        public static void SetState(Pages state)
        {
           
            // The old current page becomes the previous one before the new name is stored. After
            // SetState(A) then SetState(B), the previous state is A's name and the current state
            // is B's.
            PreviousState = CurrentState;
            // The stored text is the Pages member name produced by ToString. The lookup compares
            // it against literal strings such as "HomePage" and "SetAnalysisCriteria", so renaming
            // a Pages member changes which help branch is taken.
            CurrentState =  state.ToString();
            
        }

        /// <summary>
        /// Returns the page name saved before the latest SetState; it stays empty until SetState
        /// has been called at least twice.
        /// </summary>
        public static string GetPreviousState()
        {
            return PreviousState;
        }

        /// <summary>
        /// Returns the name from the latest SetState, or an empty string before any call. Every
        /// section of LookupHTMLHelpPathFromID reads this value.
        /// </summary>
        public static string GetCurrentState()
        {
            return CurrentState;
        }

        /// <summary>
        /// Determines whether this instance can execute.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">   The System.Windows.RoutedEventArgs instance containing the event data.</param>
        private static void CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // The command's availability mirrors the element's ShowHelp attached value: true
            // enables Help, for example through its F1 gesture, and false or unset disables it.
            FrameworkElement feSender = sender as FrameworkElement;
            if (GetShowHelp(feSender))
                e.CanExecute = true;
            else
                e.CanExecute = false;
        }

        /// <summary>
        /// Executeds the given sender.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">   The System.Windows.RoutedEventArgs instance containing the event data.</param>
        private static void Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // Runs when Help executes on an element. The cast result goes straight to
            // ShowContextHelp, which does nothing when it is null.
            FrameworkElement feSender = sender as FrameworkElement;
            HelpProvider.ShowContextHelp(feSender);
        }

        /// <summary>
        /// Shows the context help.
        /// </summary>
        /// <param name="senderElement">The sender element.</param>
        public static void ShowContextHelp(FrameworkElement senderElement)
        {
        // Starts null and stays null only when no element is given, in which case nothing is
        // shown.
        string HelpHTMLPath = null;
            if (null != senderElement)
            {
                // The element's ContextHelpId goes through the full lookup, which also consults
                // the current page and the selected experiment. The same element can therefore
                // open different topics at different times.
                HelpHTMLPath = LookupHTMLHelpPathFromID(HelpProvider.GetContextHelpId(senderElement));
                // A null or empty result means the ID was missing or unknown, or that the key
                // chosen by the lookup had no entry in the map.
                if (!string.IsNullOrEmpty(HelpHTMLPath))
                {
                    // The found MapID text is passed on to be read as a hexadecimal topic value.
                    // The success flag that ShowHelp returns is not checked here.
                    HelpProvider.ShowHelp(senderElement, HelpHTMLPath);
                    // Returning here skips the fallback in the else branch.
                    return;
                }
                else
                {
                    // Any miss, or an empty MapID, falls back to the topic mapped to the key
                    // "GettingStarted".
                    HelpProvider.ShowHelp(senderElement, ContextPaths["GettingStarted"]);
                }
            }
        }
        #endregion


        #region Help Code

        /// <summary>
        /// Marked for MEF import. The lookup also overwrites it from the service locator on every
        /// pass through its experiment branches, so it holds whatever was assigned last.
        /// </summary>
        [Import]
        static public IExperimentService ExperimentService
        {
            get;
            set;
        }

        /// <summary>
        /// Has no Import attribute. The lookup sets it from the service locator's
        /// IExperimentService and reads IsSelectedExperimentSupportMEA from it.
        /// </summary>
        static public IExperimentService MEAExperimentService { get; set; }

        /// <summary>
        /// Used with ExperimentService.SelectedExperimentKey to fetch the selected experiment,
        /// which the lookup casts to MultiPlateRunScreenSetModel so it can read the first plate's
        /// protocol type.
        /// </summary>
        [Import]
        public static IExperimentsContainer ExperimentContainer { get; set; }

        /// <summary>
        /// Lookups the keys.
        /// </summary>
        /// <param name="contextID">The context ID.</param>
        /// <returns>A string.</returns>
        public static string LookupHTMLHelpPathFromID(string contextID)
        {
            // Starts empty. If the ID is null, empty or absent from the map, the method returns
            // this empty string without reading the page state or any service.
            string HTMLPath = string.Empty;
            // ContainsKey ignores case, so an ID that differs from the XML only in case still
            // qualifies. Later branches may replace contextID with another key, whose entry is
            // looked up separately and gives null when missing.
            if (!string.IsNullOrEmpty(contextID) && ContextPaths.ContainsKey(contextID))
            {
                // Sections are tested in a fixed order, and the first one that returns wins. For
                // example, contextID "ThermalProfileSetupQPCRDNABindingDye" with current page
                // "PlateSetupQPCRDNABindingDye" enters this section, not the thermal profile one,
                // and gets a plate setup key.
                if ((contextID == "PlateSetupQPCRDNABindingDye") || (GetCurrentState() == "PlateSetupQPCRDNABindingDye"))
                {
                    // Unlike the later sections, this one proceeds only when the current page
                    // itself is the plate setup page. A matching contextID on any other page falls
                    // through to the sections below.
                    if (CurrentState == "PlateSetupQPCRDNABindingDye")
                    {
                        // This branch runs only while all three service properties are still null,
                        // and it assigns them. Later calls therefore take the else branch, which
                        // resolves the same services again and picks the same key.
                        if ((HelpProvider.ExperimentService == null) && (HelpProvider.ExperimentContainer == null) && (HelpProvider.MEAExperimentService == null))
                        {
                            // Stays false when the experiment has no plates.
                            bool bDNABindingDye = false;
                            // Services come from the global ServiceLocator at call time, so the
                            // answer reflects whichever experiment is selected when Help is
                            // pressed.
                            ExperimentService = ServiceLocator.Current.GetInstance<IExperimentService>();
                            ExperimentContainer = ServiceLocator.Current.GetInstance<IExperimentsContainer>();                        
                            // The as cast gives the multi-plate model, which indexes plates by
                            // position; only plate 0 is consulted below.
                            var experiment = ExperimentContainer.GetExperiment(ExperimentService.SelectedExperimentKey) as MultiPlateRunScreenSetModel;
                            if (experiment.PlateCount > 0)
                                bDNABindingDye = experiment[0].CurrentProtocolType == ProtocolType.QPCRdsDNABindingDye;
                            bool bMEA = false;
                            // Resolved through the same IExperimentService registration as
                            // ExperimentService above.
                            MEAExperimentService = ServiceLocator.Current.GetInstance<IExperimentService>();
                            bMEA = MEAExperimentService.IsSelectedExperimentSupportMEA;
                            // This condition and the else-if below reduce to !bMEA and bMEA, so
                            // the choice turns on MEA support alone and bDNABindingDye does not
                            // change the outcome.
                            if ((!bDNABindingDye && !bMEA) || (bDNABindingDye && !bMEA))
                            {
                                // Each protocol type of plate 0 selects the plate setup key with
                                // the matching suffix. For example,
                                // ProtocolType.ComparativeQuantitation selects
                                // "PlateSetupComparativeQuantitation".
                                if (experiment[0].CurrentProtocolType == ProtocolType.QPCRdsDNABindingDye)
                                {
                                    contextID = "PlateSetupQPCRDNABindingDye";
                                    HTMLPath = ContextPaths[contextID];
                                }

                                else if (experiment[0].CurrentProtocolType == ProtocolType.QPCRFluorescentProbe)
                                {
                                    contextID = "PlateSetupQPCRFluorescentProbe";
                                    HTMLPath = ContextPaths[contextID];
                                }
                                else if (experiment[0].CurrentProtocolType == ProtocolType.AlleleDiscriminationRealTime)
                                {
                                    contextID = "PlateSetupAlleleDiscriminationRealTime";
                                    HTMLPath = ContextPaths[contextID];
                                }
                                else if (experiment[0].CurrentProtocolType == ProtocolType.AlleleDiscriminationFluorescenceProbe)
                                {
                                    // The allele discrimination probe type maps to a key ending in
                                    // "FluorescentProbe" here, which differs from the shorter
                                    // naming used in the thermal profile and graphical display
                                    // sections.
                                    contextID = "PlateSetupAlleleDiscriminationFluorescentProbe";
                                    HTMLPath = ContextPaths[contextID];
                                }
                                else if (experiment[0].CurrentProtocolType == ProtocolType.ComparativeQuantitation)
                                {
                                    contextID = "PlateSetupComparativeQuantitation";
                                    HTMLPath = ContextPaths[contextID];
                                }
                                else if (experiment[0].CurrentProtocolType == ProtocolType.QualificationTestResults)
                                {
                                    contextID = "PlateSetupQualificationTest";
                                    HTMLPath = ContextPaths[contextID];
                                }
                                else if (experiment[0].CurrentProtocolType == ProtocolType.UserDefined)
                                {
                                    contextID = "PlateSetupUserDefined";
                                    HTMLPath = ContextPaths[contextID];
                                }
                                else
                                {
                                    // A protocol type not listed keeps the incoming contextID,
                                    // which already passed ContainsKey, so that ID's own entry is
                                    // returned.
                                    HTMLPath = ContextPaths[contextID];
                                }
                                // Reading the entry again after the chain gives the same value,
                                // because contextID is settled by this point. A chosen key that is
                                // absent from the XML gives null.
                                HTMLPath = ContextPaths[contextID];
                            }
                            else if ((!bDNABindingDye && bMEA) || (bDNABindingDye && bMEA))
                            {
                                MEAExperimentService = ServiceLocator.Current.GetInstance<IExperimentService>();
                                bMEA = MEAExperimentService.IsSelectedExperimentSupportMEA;
                                // Any MEA-capable experiment gets the single MEA plate setup
                                // topic, whatever its protocol type.
                                contextID = "MEAProjectPlateSetup";
                                HTMLPath = ContextPaths[contextID];                                      
                            }
                            HTMLPath = ContextPaths[contextID];
                        }
                        else
                        {
                            // Makes the same resolution and selection as the branch above; this
                            // path serves every call after the services were first set.
                            bool bDNABindingDye = false;
                            ExperimentService = ServiceLocator.Current.GetInstance<IExperimentService>();
                            ExperimentContainer = ServiceLocator.Current.GetInstance<IExperimentsContainer>();
                            var experiment = ExperimentContainer.GetExperiment(ExperimentService.SelectedExperimentKey) as MultiPlateRunScreenSetModel;
                            if (experiment.PlateCount > 0)
                                bDNABindingDye = experiment[0].CurrentProtocolType == ProtocolType.QPCRdsDNABindingDye;

                            bool bMEA = false;
                            MEAExperimentService = ServiceLocator.Current.GetInstance<IExperimentService>();
                            bMEA = MEAExperimentService.IsSelectedExperimentSupportMEA;

                            // Equivalent to !bMEA, as in the branch above.
                            if ((!bDNABindingDye && !bMEA) || (bDNABindingDye && !bMEA))
                            {
                                // Same protocol-to-key table as the first branch, so both paths
                                // give identical keys for identical experiments.
                                if (experiment[0].CurrentProtocolType == ProtocolType.QPCRdsDNABindingDye)
                                {
                                    contextID = "PlateSetupQPCRDNABindingDye";
                                    HTMLPath = ContextPaths[contextID];
                                }

                                else if (experiment[0].CurrentProtocolType == ProtocolType.QPCRFluorescentProbe)
                                {
                                    contextID = "PlateSetupQPCRFluorescentProbe";
                                    HTMLPath = ContextPaths[contextID];
                                }
                                else if (experiment[0].CurrentProtocolType == ProtocolType.AlleleDiscriminationRealTime)
                                {
                                    contextID = "PlateSetupAlleleDiscriminationRealTime";
                                    HTMLPath = ContextPaths[contextID];
                                }
                                else if (experiment[0].CurrentProtocolType == ProtocolType.AlleleDiscriminationFluorescenceProbe)
                                {
                                    contextID = "PlateSetupAlleleDiscriminationFluorescentProbe";
                                    HTMLPath = ContextPaths[contextID];
                                }
                                else if (experiment[0].CurrentProtocolType == ProtocolType.ComparativeQuantitation)
                                {
                                    contextID = "PlateSetupComparativeQuantitation";
                                    HTMLPath = ContextPaths[contextID];
                                }
                                else if (experiment[0].CurrentProtocolType == ProtocolType.QualificationTestResults)
                                {
                                    contextID = "PlateSetupQualificationTest";
                                    HTMLPath = ContextPaths[contextID];
                                }
                                else if (experiment[0].CurrentProtocolType == ProtocolType.UserDefined)
                                {
                                    contextID = "PlateSetupUserDefined";
                                    HTMLPath = ContextPaths[contextID];
                                }
                                else
                                {
                                    // An unlisted protocol type leaves contextID unchanged.
                                    HTMLPath = ContextPaths[contextID];
                                }
                            }
                            else if ((!bDNABindingDye && bMEA) || (bDNABindingDye && bMEA))
                            {
                                MEAExperimentService = ServiceLocator.Current.GetInstance<IExperimentService>();
                                bMEA = MEAExperimentService.IsSelectedExperimentSupportMEA;
                                // MEA experiments map to the single MEA plate setup key here too.
                                contextID = "MEAProjectPlateSetup";
                                HTMLPath = ContextPaths[contextID];                           
                            }
                        }

                        // The entry for the final key is the result. Returning here keeps the
                        // later sections and the page chain from overriding it.
                        HTMLPath = ContextPaths[contextID];
                        return HTMLPath;
                    }
                }
                
                // Thermal profile section. It is entered when the element asks for this key or
                // when the current page is the thermal profile page, even if the element's own ID
                // is different.
                if ((contextID == "ThermalProfileSetupQPCRDNABindingDye") || (GetCurrentState() == "ThermalProfileSetupQPCRDNABindingDye"))
                {
                    // On the home page this section is skipped, and the page chain at the end maps
                    // "HomePage" to its own topic.
                    if (GetCurrentState()!="HomePage")
                    {
                        // As in plate setup, both branches make the same choice; only the first
                        // one runs while the three service properties are still unset.
                        if ((HelpProvider.ExperimentService == null) && (HelpProvider.ExperimentContainer == null) && (HelpProvider.MEAExperimentService == null))
                        {
                            bool bDNABindingDye = false;
                            ExperimentService = ServiceLocator.Current.GetInstance<IExperimentService>();
                            ExperimentContainer = ServiceLocator.Current.GetInstance<IExperimentsContainer>();                         
                            // Fetches the selected experiment to read its first plate's protocol
                            // type.
                            var experiment = ExperimentContainer.GetExperiment(ExperimentService.SelectedExperimentKey) as MultiPlateRunScreenSetModel;
                            if (experiment.PlateCount > 0)
                                bDNABindingDye = experiment[0].CurrentProtocolType == ProtocolType.QPCRdsDNABindingDye;
                            bool bMEA = false;
                            MEAExperimentService = ServiceLocator.Current.GetInstance<IExperimentService>();
                            bMEA = MEAExperimentService.IsSelectedExperimentSupportMEA;
                            // Equivalent to !bMEA, so only MEA support picks between the protocol
                            // table and the MEA key.
                            if ((!bDNABindingDye && !bMEA) || (bDNABindingDye && !bMEA))
                            {
                                // Same table as plate setup with "ThermalProfileSetup" prefixes,
                                // except that the allele discrimination probe type selects
                                // "ThermalProfileSetupAlleleDiscriminationProbe", without
                                // "Fluorescent".
                                if (experiment[0].CurrentProtocolType == ProtocolType.QPCRdsDNABindingDye)
                                {
                                    contextID = "ThermalProfileSetupQPCRDNABindingDye";
                                    HTMLPath = ContextPaths[contextID];
                                }

                                else if (experiment[0].CurrentProtocolType == ProtocolType.QPCRFluorescentProbe)
                                {
                                    contextID = "ThermalProfileSetupQPCRFluorescentProbe";
                                    HTMLPath = ContextPaths[contextID];
                                }
                                else if (experiment[0].CurrentProtocolType == ProtocolType.AlleleDiscriminationRealTime)
                                {
                                    contextID = "ThermalProfileSetupAlleleDiscriminationRealTime";
                                    HTMLPath = ContextPaths[contextID];
                                }
                                else if (experiment[0].CurrentProtocolType == ProtocolType.AlleleDiscriminationFluorescenceProbe)
                                {
                                    contextID = "ThermalProfileSetupAlleleDiscriminationProbe";
                                    HTMLPath = ContextPaths[contextID];
                                }
                                else if (experiment[0].CurrentProtocolType == ProtocolType.ComparativeQuantitation)
                                {
                                    contextID = "ThermalProfileSetupComparativeQuantitation";
                                    HTMLPath = ContextPaths[contextID];
                                }
                                else if (experiment[0].CurrentProtocolType == ProtocolType.QualificationTestResults)
                                {
                                    contextID = "ThermalProfileSetupQualificationTest";
                                    HTMLPath = ContextPaths[contextID];
                                }
                                else if (experiment[0].CurrentProtocolType == ProtocolType.UserDefined)
                                {
                                    contextID = "ThermalProfileSetupUserDefined";
                                    HTMLPath = ContextPaths[contextID];
                                }
                                else
                                {
                                    // Unlisted protocol types keep the incoming key.
                                    HTMLPath = ContextPaths[contextID];
                                    
                                }
                                HTMLPath = ContextPaths[contextID];
                            }
                            else if ((!bDNABindingDye && bMEA) || (bDNABindingDye && bMEA))
                            {
                                MEAExperimentService = ServiceLocator.Current.GetInstance<IExperimentService>();
                                bMEA = MEAExperimentService.IsSelectedExperimentSupportMEA;
                                // MEA experiments get the single MEA thermal profile topic.
                                contextID = "MEAProjectThermalProfile";
                                HTMLPath = ContextPaths[contextID];
                            }
                            HTMLPath = ContextPaths[contextID];

                        }
                        else
                        {
                            // Repeats the selection for calls made after the services are set.
                            bool bDNABindingDye = false;
                            ExperimentService = ServiceLocator.Current.GetInstance<IExperimentService>();
                            ExperimentContainer = ServiceLocator.Current.GetInstance<IExperimentsContainer>();
                            var experiment = ExperimentContainer.GetExperiment(ExperimentService.SelectedExperimentKey) as MultiPlateRunScreenSetModel;                        
                            if (experiment.PlateCount > 0)
                                bDNABindingDye = experiment[0].CurrentProtocolType == ProtocolType.QPCRdsDNABindingDye;

                            bool bMEA = false;
                            MEAExperimentService = ServiceLocator.Current.GetInstance<IExperimentService>();
                            bMEA = MEAExperimentService.IsSelectedExperimentSupportMEA;

                            // Equivalent to !bMEA.
                            if ((!bDNABindingDye && !bMEA) || (bDNABindingDye && !bMEA))
                            {
                                if (experiment[0].CurrentProtocolType == ProtocolType.QPCRdsDNABindingDye)
                                {
                                    contextID = "ThermalProfileSetupQPCRDNABindingDye";
                                    HTMLPath = ContextPaths[contextID];
                                }

                                else if (experiment[0].CurrentProtocolType == ProtocolType.QPCRFluorescentProbe)
                                {
                                    contextID = "ThermalProfileSetupQPCRFluorescentProbe";
                                    HTMLPath = ContextPaths[contextID];
                                }
                                else if (experiment[0].CurrentProtocolType == ProtocolType.AlleleDiscriminationRealTime)
                                {
                                    contextID = "ThermalProfileSetupAlleleDiscriminationRealTime";
                                    HTMLPath = ContextPaths[contextID];
                                }
                                else if (experiment[0].CurrentProtocolType == ProtocolType.AlleleDiscriminationFluorescenceProbe)
                                {
                                    // Uses the same shortened key as the branch above.
                                    contextID = "ThermalProfileSetupAlleleDiscriminationProbe";
                                    HTMLPath = ContextPaths[contextID];
                                }
                                else if (experiment[0].CurrentProtocolType == ProtocolType.ComparativeQuantitation)
                                {
                                    contextID = "ThermalProfileSetupComparativeQuantitation";
                                    HTMLPath = ContextPaths[contextID];
                                }
                                else if (experiment[0].CurrentProtocolType == ProtocolType.QualificationTestResults)
                                {
                                    contextID = "ThermalProfileSetupQualificationTest";
                                    HTMLPath = ContextPaths[contextID];
                                }
                                else if (experiment[0].CurrentProtocolType == ProtocolType.UserDefined)
                                {
                                    contextID = "ThermalProfileSetupUserDefined";
                                    HTMLPath = ContextPaths[contextID];
                                }
                                else
                                {
                                    HTMLPath = ContextPaths[contextID];
                                }
                            }
                            else if ((!bDNABindingDye && bMEA) || (bDNABindingDye && bMEA))
                            {
                                MEAExperimentService = ServiceLocator.Current.GetInstance<IExperimentService>();
                                bMEA = MEAExperimentService.IsSelectedExperimentSupportMEA;
                                // MEA experiments get the single MEA thermal profile key here as
                                // well.
                                contextID = "MEAProjectThermalProfile";
                                HTMLPath = ContextPaths[contextID];                              
                            }

                        }
                        // Returns the final key's entry, or null if the XML lacks that key.
                        HTMLPath = ContextPaths[contextID];
                        return HTMLPath;
                    }
                }
                
                // Graphical displays section. It follows the thermal profile pattern with keys
                // prefixed "GraphicalDisplays", and with "MEAProjectGraphicalDisplays" for MEA
                // experiments.
                if ((contextID == "GraphicalDisplaysQPCRDNABindingDye") || (GetCurrentState() == "GraphicalDisplaysQPCRDNABindingDye"))
                {
                    if (GetCurrentState() != "HomePage")
                    {
                        // Both branches choose identically; the first one also assigns the three
                        // service properties.
                        if ((HelpProvider.ExperimentService == null) && (HelpProvider.ExperimentContainer == null) && (HelpProvider.MEAExperimentService == null))
                        {
                            bool bDNABindingDye = false;
                            ExperimentService = ServiceLocator.Current.GetInstance<IExperimentService>();
                            ExperimentContainer = ServiceLocator.Current.GetInstance<IExperimentsContainer>();                          
                            var experiment = ExperimentContainer.GetExperiment(ExperimentService.SelectedExperimentKey) as MultiPlateRunScreenSetModel;
                            // The flag reads plate 0 directly, so the selected experiment is
                            // expected to have at least one plate.
                            bDNABindingDye = experiment[0].CurrentProtocolType == ProtocolType.QPCRdsDNABindingDye;
                            bool bMEA = false;
                            MEAExperimentService = ServiceLocator.Current.GetInstance<IExperimentService>();
                            bMEA = MEAExperimentService.IsSelectedExperimentSupportMEA;
                            // Equivalent to !bMEA.
                            if ((!bDNABindingDye && !bMEA) || (bDNABindingDye && !bMEA))
                            {
                                if (experiment[0].CurrentProtocolType == ProtocolType.QPCRdsDNABindingDye)
                                {
                                    contextID = "GraphicalDisplaysQPCRDNABindingDye";
                                    HTMLPath = ContextPaths[contextID];
                                }

                                else if (experiment[0].CurrentProtocolType == ProtocolType.QPCRFluorescentProbe)
                                {
                                    contextID = "GraphicalDisplaysQPCRFluorescentProbe";
                                    HTMLPath = ContextPaths[contextID];
                                }
                                else if (experiment[0].CurrentProtocolType == ProtocolType.AlleleDiscriminationRealTime)
                                {
                                    contextID = "GraphicalDisplaysAlleleDiscriminationRealTime";
                                    HTMLPath = ContextPaths[contextID];
                                }
                                else if (experiment[0].CurrentProtocolType == ProtocolType.AlleleDiscriminationFluorescenceProbe)
                                {
                                    // The probe type maps to
                                    // "GraphicalDisplaysAlleleDiscriminationProbe", matching the
                                    // thermal profile naming rather than the plate setup naming.
                                    contextID = "GraphicalDisplaysAlleleDiscriminationProbe";
                                    HTMLPath = ContextPaths[contextID];
                                }
                                else if (experiment[0].CurrentProtocolType == ProtocolType.ComparativeQuantitation)
                                {
                                    contextID = "GraphicalDisplaysComparativeQuantitation";
                                    HTMLPath = ContextPaths[contextID];
                                }
                                else if (experiment[0].CurrentProtocolType == ProtocolType.QualificationTestResults)
                                {
                                    contextID = "GraphicalDisplaysQualificationTest";
                                    HTMLPath = ContextPaths[contextID];
                                }
                                else if (experiment[0].CurrentProtocolType == ProtocolType.UserDefined)
                                {
                                    contextID = "GraphicalDisplaysUserDefined";
                                    HTMLPath = ContextPaths[contextID];
                                }
                                else
                                {
                                    // Unlisted protocol types keep the incoming key.
                                    HTMLPath = ContextPaths[contextID];
                                }
                                HTMLPath = ContextPaths[contextID];
                            }
                            else if ((!bDNABindingDye && bMEA) || (bDNABindingDye && bMEA))
                            {
                                MEAExperimentService = ServiceLocator.Current.GetInstance<IExperimentService>();
                                bMEA = MEAExperimentService.IsSelectedExperimentSupportMEA;
                                // MEA experiments get the single MEA graphical display topic.
                                contextID = "MEAProjectGraphicalDisplays";
                                HTMLPath = ContextPaths[contextID];                             
                            }
                            HTMLPath = ContextPaths[contextID];

                        }
                        else
                        {
                            // Repeats the selection for calls made after the services are set.
                            bool bDNABindingDye = false;
                            ExperimentService = ServiceLocator.Current.GetInstance<IExperimentService>();
                            ExperimentContainer = ServiceLocator.Current.GetInstance<IExperimentsContainer>();
                          
                            var experiment = ExperimentContainer.GetExperiment(ExperimentService.SelectedExperimentKey) as MultiPlateRunScreenSetModel;

                            // Plate 0 is read directly here too, so at least one plate is
                            // expected.
                            bDNABindingDye = experiment[0].CurrentProtocolType == ProtocolType.QPCRdsDNABindingDye;
                            bool bMEA = false;
                            MEAExperimentService = ServiceLocator.Current.GetInstance<IExperimentService>();
                            bMEA = MEAExperimentService.IsSelectedExperimentSupportMEA;
                            // Equivalent to !bMEA.
                            if ((!bDNABindingDye && !bMEA) || (bDNABindingDye && !bMEA))
                            {
                                
                                if (experiment[0].CurrentProtocolType == ProtocolType.QPCRdsDNABindingDye)
                                {
                                    contextID = "GraphicalDisplaysQPCRDNABindingDye";
                                    HTMLPath = ContextPaths[contextID];
                                }

                                else if (experiment[0].CurrentProtocolType == ProtocolType.QPCRFluorescentProbe)
                                {
                                    contextID = "GraphicalDisplaysQPCRFluorescentProbe";
                                    HTMLPath = ContextPaths[contextID];
                                }
                                else if (experiment[0].CurrentProtocolType == ProtocolType.AlleleDiscriminationRealTime)
                                {
                                    contextID = "GraphicalDisplaysAlleleDiscriminationRealTime";
                                    HTMLPath = ContextPaths[contextID];
                                }
                                else if (experiment[0].CurrentProtocolType == ProtocolType.AlleleDiscriminationFluorescenceProbe)
                                {
                                    contextID = "GraphicalDisplaysAlleleDiscriminationProbe";
                                    HTMLPath = ContextPaths[contextID];
                                }
                                else if (experiment[0].CurrentProtocolType == ProtocolType.ComparativeQuantitation)
                                {
                                    contextID = "GraphicalDisplaysComparativeQuantitation";
                                    HTMLPath = ContextPaths[contextID];
                                }
                                else if (experiment[0].CurrentProtocolType == ProtocolType.QualificationTestResults)
                                {
                                    contextID = "GraphicalDisplaysQualificationTest";
                                    HTMLPath = ContextPaths[contextID];
                                }
                                else if (experiment[0].CurrentProtocolType == ProtocolType.UserDefined)
                                {
                                    contextID = "GraphicalDisplaysUserDefined";
                                    HTMLPath = ContextPaths[contextID];
                                }
                                else
                                {
                                    HTMLPath = ContextPaths[contextID];
                                }
                            }
                            else if ((!bDNABindingDye && bMEA) || (bDNABindingDye && bMEA))
                            {
                                MEAExperimentService = ServiceLocator.Current.GetInstance<IExperimentService>();
                                bMEA = MEAExperimentService.IsSelectedExperimentSupportMEA;
                                // MEA experiments use the MEA graphical display key.
                                contextID = "MEAProjectGraphicalDisplays";
                                HTMLPath = ContextPaths[contextID];                             
                            }

                        }

                        // Returns the final key's entry and stops further sections.
                        HTMLPath = ContextPaths[contextID];
                        return HTMLPath;
                    }
                }
                
                // Analysis criteria section. Only MEA support and the current page matter here; no
                // experiment is loaded.
                if ((contextID == "SetAnalysisCriteria") || (GetCurrentState() == "SetAnalysisCriteria"))
                {
                    // Skipped on the home page, which leaves the choice to the page chain below.
                    if (GetCurrentState() != "HomePage")
                    {
                        // Both branches are identical. The null test only marks whether this is
                        // the first resolution of the MEA service.
                        if ((HelpProvider.MEAExperimentService == null))
                        {
                            bool bMEA = false;
                            MEAExperimentService = ServiceLocator.Current.GetInstance<IExperimentService>();
                            bMEA = MEAExperimentService.IsSelectedExperimentSupportMEA;
                            // For a non-MEA experiment on the analysis page this chooses
                            // "SetAnalysisCriteria". Off that page neither test holds, but
                            // contextID must then already be "SetAnalysisCriteria" to have entered
                            // the section, so a non-MEA experiment always ends on that key.
                            if ((GetCurrentState() == "SetAnalysisCriteria") && !bMEA)
                            {
                                contextID = "SetAnalysisCriteria";
                                HTMLPath = ContextPaths[contextID];
                            }  
                            else if (bMEA)
                            {
                                // MEA experiments use the MEA analysis criteria key, whichever way
                                // the section was entered.
                                contextID = "MEAProjectSetAnalysisCriteria";
                                HTMLPath = ContextPaths[contextID];
                            }   
                            HTMLPath = ContextPaths[contextID];
                        }
                        else
                        {                            
                          bool bMEA = false;
                            MEAExperimentService = ServiceLocator.Current.GetInstance<IExperimentService>();
                            bMEA = MEAExperimentService.IsSelectedExperimentSupportMEA;
                            // Same test as above, giving the same outcome.
                            if ((GetCurrentState() == "SetAnalysisCriteria") && !bMEA)
                            {
                                contextID = "SetAnalysisCriteria";
                                HTMLPath = ContextPaths[contextID];
                            }
                            else if (bMEA)
                            {
                                contextID = "MEAProjectSetAnalysisCriteria";
                                HTMLPath = ContextPaths[contextID];
                            }
                        }
                        // Returns the entry for the chosen key.
                        HTMLPath = ContextPaths[contextID];
                        return HTMLPath;
                    }
                }
                
                // Report section. The experiment and its plate 0 are fetched, but the choice
                // between the plain and MEA report keys rests on MEA support alone.
                if ((contextID == "GenerateReportResults") || (GetCurrentState() == "GenerateReportResults"))
                {
                    if (GetCurrentState() != "HomePage")
                    {
                        // Only the MEA service is tested for null here, unlike the setup sections;
                        // both branches still choose identically.
                        if (HelpProvider.MEAExperimentService == null)
                        {
                            bool bDNABindingDye = false;
                            ExperimentService = ServiceLocator.Current.GetInstance<IExperimentService>();
                            ExperimentContainer = ServiceLocator.Current.GetInstance<IExperimentsContainer>();
                            var experiment = ExperimentContainer.GetExperiment(ExperimentService.SelectedExperimentKey) as MultiPlateRunScreenSetModel;
                            // Reads plate 0 directly, so at least one plate is expected.
                            bDNABindingDye = experiment[0].CurrentProtocolType == ProtocolType.QPCRdsDNABindingDye;
                            bool bMEA = false;
                            MEAExperimentService = ServiceLocator.Current.GetInstance<IExperimentService>();
                            bMEA = MEAExperimentService.IsSelectedExperimentSupportMEA;
                            // Equivalent to !bMEA, giving "GenerateReportResults".
                            if ((!bDNABindingDye && !bMEA) || (bDNABindingDye && !bMEA))
                            {
                                contextID = "GenerateReportResults";
                                HTMLPath = ContextPaths[contextID];
                            }
                            else if ((!bDNABindingDye && bMEA) || (bDNABindingDye && bMEA))
                            {
                                // MEA experiments get the MEA report key.
                                contextID = "MEAProjectGenerateReportResults";
                                HTMLPath = ContextPaths[contextID];
                            }
                            HTMLPath = ContextPaths[contextID];
                        }
                        else
                        {
                            bool bDNABindingDye = false;
                            ExperimentService = ServiceLocator.Current.GetInstance<IExperimentService>();
                            ExperimentContainer = ServiceLocator.Current.GetInstance<IExperimentsContainer>();
                            var experiment = ExperimentContainer.GetExperiment(ExperimentService.SelectedExperimentKey) as MultiPlateRunScreenSetModel;

                            // Plate 0 is read again here, with the same expectation of at least
                            // one plate.
                            bDNABindingDye = experiment[0].CurrentProtocolType == ProtocolType.QPCRdsDNABindingDye;
                            bool bMEA = false;
                            MEAExperimentService = ServiceLocator.Current.GetInstance<IExperimentService>();
                            bMEA = MEAExperimentService.IsSelectedExperimentSupportMEA;
                            if ((!bDNABindingDye && !bMEA) || (bDNABindingDye && !bMEA))
                            {
                                contextID = "GenerateReportResults";
                                HTMLPath = ContextPaths[contextID];
                            }
                            else if ((!bDNABindingDye && bMEA) || (bDNABindingDye && bMEA))
                            {
                                contextID = "MEAProjectGenerateReportResults";
                                HTMLPath = ContextPaths[contextID];
                            }
                        }
                        // Returns the chosen report entry.
                        HTMLPath = ContextPaths[contextID];
                        return HTMLPath;
                    }
                }
                
                // Export section. It mirrors the report section, choosing "ExportDataResults" or
                // "MEAProjectExportDataResults".
                if ((contextID =="ExportDataResults" )|| (GetCurrentState() == "ExportDataResults"))
                {
                    if (GetCurrentState() != "HomePage")
                    {
                        if (HelpProvider.MEAExperimentService == null)
                        {
                            bool bDNABindingDye = false;
                            ExperimentService = ServiceLocator.Current.GetInstance<IExperimentService>();
                            ExperimentContainer = ServiceLocator.Current.GetInstance<IExperimentsContainer>();
                            
                            var experiment = ExperimentContainer.GetExperiment(ExperimentService.SelectedExperimentKey) as MultiPlateRunScreenSetModel;
                            // Reads plate 0 directly, so at least one plate is expected.
                            bDNABindingDye = experiment[0].CurrentProtocolType == ProtocolType.QPCRdsDNABindingDye;
                            bool bMEA = false;
                            MEAExperimentService = ServiceLocator.Current.GetInstance<IExperimentService>();
                            bMEA = MEAExperimentService.IsSelectedExperimentSupportMEA;
                            // Equivalent to !bMEA.
                            if ((!bDNABindingDye && !bMEA) || (bDNABindingDye && !bMEA))
                            {
                                contextID = "ExportDataResults";
                                HTMLPath = ContextPaths[contextID];
                            }
                            else if ((!bDNABindingDye && bMEA) || (bDNABindingDye && bMEA))
                            {
                                // MEA experiments get the MEA export key.
                                contextID = "MEAProjectExportDataResults";
                                HTMLPath = ContextPaths[contextID];
                            }
                            HTMLPath = ContextPaths[contextID];
                        }
                        else
                        {
                            bool bDNABindingDye = false;
                            ExperimentService = ServiceLocator.Current.GetInstance<IExperimentService>();
                            ExperimentContainer = ServiceLocator.Current.GetInstance<IExperimentsContainer>();
                            var experiment = ExperimentContainer.GetExperiment(ExperimentService.SelectedExperimentKey) as MultiPlateRunScreenSetModel;

                            bDNABindingDye = experiment[0].CurrentProtocolType == ProtocolType.QPCRdsDNABindingDye;
                            bool bMEA = false;
                            MEAExperimentService = ServiceLocator.Current.GetInstance<IExperimentService>();
                            bMEA = MEAExperimentService.IsSelectedExperimentSupportMEA;
                            if ((!bDNABindingDye && !bMEA) || (bDNABindingDye && !bMEA))
                            {
                                contextID = "ExportDataResults";
                                HTMLPath = ContextPaths[contextID];
                            }
                            else if ((!bDNABindingDye && bMEA) || (bDNABindingDye && bMEA))
                            {
                                contextID = "MEAProjectExportDataResults";
                                HTMLPath = ContextPaths[contextID];
                            }
                        }
                        // Returns the chosen export entry.
                        HTMLPath = ContextPaths[contextID];
                        return HTMLPath;
                    }
                }
                // Reached when no section returned. The page recorded by SetState picks the key
                // and overrides the element's ID: an element with ID "RunStatus" on page
                // "Preferences" gets the Preferences topic.
                if (GetCurrentState() == "HomePage")
                {
                    // This is also the result for any section key pressed on the home page,
                    // because every section above skips or falls through when the page is
                    // "HomePage".
                    contextID = "HomePage";
                    HTMLPath = ContextPaths[contextID];
                }
                else if(GetCurrentState() == "GettingStarted")
                {
                    contextID = "GettingStarted";
                    HTMLPath = ContextPaths[contextID];
                }
                else if(GetCurrentState() == "MEAProjectExperimentsSelectionWindow")
                {
                    contextID = "MEAProjectExperimentsSelectionWindow";
                    HTMLPath = ContextPaths[contextID];
                }
                else if(GetCurrentState() == "RunStatus")
                {
                    contextID = "RunStatus";
                    HTMLPath = ContextPaths[contextID];
                }
                else if(GetCurrentState() == "RunRawDataPlots")
                {
                    contextID = "RunRawDataPlots";
                    HTMLPath = ContextPaths[contextID];
                }
                    else if(GetCurrentState() == "InstrumentExplorer")
                {
                    contextID = "InstrumentExplorer";
                    HTMLPath = ContextPaths[contextID];
                }
                else if(GetCurrentState() == "SupportedOpticsConfiguration")
                {
                    contextID = "SupportedOpticsConfiguration";
                    HTMLPath = ContextPaths[contextID];
                }
                else if(GetCurrentState() == "Preferences")
                {
                    contextID = "Preferences";
                    HTMLPath = ContextPaths[contextID];
                }
                else if(GetCurrentState() == "IQOQPQ")
                {
                    contextID = "IQOQPQ";
                    HTMLPath = ContextPaths[contextID];
                }
               
                else
                {
                    // Pages not listed, including an empty state before any SetState call, leave
                    // the element's own ID to choose the topic.
                    HTMLPath = ContextPaths[contextID];
                }
            }
            // Returns empty for a rejected ID; otherwise it returns the entry text, which is null
            // if a substituted key is absent from the map.
            return HTMLPath;
        }

        /// <summary>
        /// Shows the help.
        /// </summary>
        /// <param name="senderElement">The sender element.</param>
        /// <param name="htmlHelp">Help context</param>
        private static bool ShowHelp(FrameworkElement senderElement, string htmlHelp)
        {
            // Failures are logged and reported as false instead of being thrown, so a bad MapID
            // does not escape into the command handler.
            try
            {
                // Null or empty opens the help file at its default view. This includes the null
                // that ContextPaths returns when "GettingStarted" is not mapped.
                if (string.IsNullOrEmpty(htmlHelp))
                    System.Windows.Forms.Help.ShowHelp(null, HelpFilePath);
                else
                { string str_htmlHelp = Convert.ToInt32(htmlHelp, 16).ToString();
                    // The MapID is read as hexadecimal and passed as decimal text: "1A" becomes 26
                    // and is sent as "26". With base 16, "FFFFFFFF" parses to -1.
                    System.Windows.Forms.Help.ShowHelp(null, HelpFilePath, System.Windows.Forms.HelpNavigator.TopicId, str_htmlHelp);
                }
            }
            catch (ArgumentException argEx)
            {
                // ArgumentException is logged and gives false, the same result as the general
                // handler below.
                Logger.Log(argEx);
                return false;
            }
            catch (Exception ex)
            {
                // Any other failure is logged and gives false, including FormatException for text
                // that is not hexadecimal and OverflowException for more than eight hex digits.
                Logger.Log(ex);
                return false;
            }
            // True only means the call to Help.ShowHelp returned without throwing.
            return true;
        }
        /// <summary>
        /// Entry point for a help button. The caller supplies the help file path and a hexadecimal
        /// topic value in currentState; no mapping lookup or page state is used.
        /// </summary>
        public static bool ShowHelpFromHelpButton(FrameworkElement senderElement, string helpFilePath, string currentState)
        {
            // Null or empty opens the given file at its default view.
            if (string.IsNullOrEmpty(currentState))
                System.Windows.Forms.Help.ShowHelp(null, helpFilePath);
            else
            {
                // Same hex-to-decimal conversion as ShowHelp, but with no try block, so a value
                // that is not hexadecimal throws to the caller.
                string str_htmlHelp = Convert.ToInt32(currentState, 16).ToString();
                System.Windows.Forms.Help.ShowHelp(null, helpFilePath, System.Windows.Forms.HelpNavigator.TopicId, str_htmlHelp);
            }

            // Returns true whenever no exception occurred; this method has no path that returns
            // false.
            return true;
        }


        /// <summary>Reads a mapping file.</summary>
        private static void ReadMappingFile()
        {
            // Hold the attribute pair of the element being read; they are overwritten for each
            // element in the loop.
            string contextID = string.Empty;
            string mapID = string.Empty;
            // A fresh dictionary is created before the file check, so ContextPaths is non-null
            // even when no file exists.
            ContextIdToHelpFilePath = new StringDictionary();
            XmlDocument xdoc = new XmlDocument();
            // A null XmlResolver stops Load from fetching external resources such as a referenced
            // DTD or external entity.
            xdoc.XmlResolver = null;
            // A missing mapping file leaves the dictionary empty but not null, so every lookup
            // misses and help opens the help file without choosing a page.
            if (File.Exists(MappingFilePath))
            {// check to avoid crash of the application.
                // Parse errors from Load are not caught here and propagate to the static
                // constructor.
                xdoc.Load(MappingFilePath);
                // "//ContextID" selects every element with that name at any depth, whatever its
                // parent element.
                XmlNodeList ilist = xdoc.SelectNodes("//ContextID");
                foreach (XmlElement item in ilist)
                {
                    // GetAttribute returns an empty string, not null, when the attribute is
                    // absent.
                    contextID = item.GetAttribute(IdAttribute);
                    // The MapID text is stored unchanged and parsed as hexadecimal only when help
                    // is shown, so a malformed value fails at that point, not here.
                    mapID = item.GetAttribute(HTMLPathAttribute);
                    // Add throws ArgumentException if the ID is already present, compared
                    // case-insensitively, and that aborts loading and the static constructor.
                    ContextIdToHelpFilePath.Add(contextID, mapID);
                }
            }
        }

        #endregion Help Code
    }
}
