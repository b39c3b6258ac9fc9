/*
 * Tests experiment storage: packages written and read back, version and schema checks, signature
 * checks on unpack, the recent-files list and the per-user configuration file. Each test instance
 * gets its own scratch folder under the temp path, a test app.config installed as the current
 * configuration, and a service locator that hands out a UserConfigurationManager and a proxy
 * experiment service. Dispose undoes the folder and the configuration. UserConfigurationManager
 * writes into the user's profile folder, so the constructor moves any file already there aside,
 * and Dispose deletes what the test wrote and puts the saved bytes back. Tests that read that file
 * back are skipped under Mono unless path mapping is on.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using System.Text;
using System.Xml.Serialization;
using Agilent.AriaMx.Configuration;
using Agilent.AriaMx.Infrastructure;
using Agilent.AriaMx.InstrumentDataConversion;
using Agilent.AriaMx.Model.PlateRunData;
using Agilent.AriaMx.ModelNew.PlateRun;
using Agilent.AriaMx.ModelNew.ThermalProfileSetup;
using Agilent.AriaMx.Storage;
using Agilent.AriaMx.UndoRedo;
using Microsoft.Practices.Prism.Events;
using Microsoft.Practices.ServiceLocation;
using Org.BouncyCastle.Bcpg.OpenPgp;
using SBPGP;
using SBPGPKeys;
using SBStringList;
using Xunit;

namespace Program.Tests
{
    /// <summary>
    /// Experiment files, recent files and the user configuration of parts 006/020. Under Mono the writer
    /// (FileStorageManager.Save) and the loader (StorageManager.Load) cannot run: both name their temp folder with
    /// LocalizationManager.Title, whose class holds WPF elements, and the plate of an experiment holds WPF brushes. So
    /// the WPF-free parts of an experiment are written as FileStorageManager.SaveModelObject writes them, packed with
    /// the program's PGPPackage as FileStorageManager.Save packs them, and opened with FileStorageManager's load steps.
    /// UserConfigurationManager writes to the user's folder and has no setting for it: a file found there is kept and
    /// put back.
    /// </summary>
    public class StorageTests : IDisposable
    {
        /// <summary>
        /// xUnit makes a new instance for each test, so every test gets its own randomly named
        /// scratch folder. Dispose deletes the folder recursively.
        /// </summary>
        private readonly string m_work = Path.Combine(Path.GetTempPath(), "StorageTests-" + Path.GetRandomFileName());
        /// <summary>
        /// Built with backslashes as a Windows path. This is why the tests that read the file are
        /// marked UserFolderFact.
        /// </summary>
        private readonly string m_userConfig = Path.Combine(string.Format("{0}\\AppData\\Local\\Agilent\\Agilent AriaMx",
            Environment.GetFolderPath(Environment.SpecialFolder.UserProfile)), UserConfigurationManager.USERCONFIGFILENAME);
        /// <summary>
        /// Stays null when no user configuration existed before the test. Dispose then only deletes
        /// the file and writes nothing back.
        /// </summary>
        private readonly byte[] m_keptUserConfig;
        /// <summary>
        /// Field initializers run before the constructor body, so this captures the configuration
        /// in force before the constructor installs the test one.
        /// </summary>
        private readonly AriaMxConfigurationManager m_keptConfiguration = AriaMxConfigurationManager.Current;
        private readonly EventAggregator m_events = new EventAggregator();

        /// <summary>
        /// The experiment service as the models reach it: every area gets one undo/redo manager.
        /// </summary>
        private class ExperimentServiceProxy : RealProxy
        {
            /// <summary>
            /// One instance shared by every call, so every area that asks the service for an
            /// undo/redo manager gets the same one.
            /// </summary>
            private readonly IActionManager m_manager = new ActionManager<INotifyActionModel>();

            public ExperimentServiceProxy() : base(typeof(IExperimentService))
            {
            }

            /// <summary>
            /// Answers every interface call without real work. A method returning IActionManager
            /// gets the shared manager, a method returning another value type gets that type's
            /// default instance, and anything else gets null. void is excluded explicitly because
            /// it counts as a value type and cannot be instantiated.
            /// </summary>
            public override IMessage Invoke(IMessage msg)
            {
                var call = (IMethodCallMessage)msg;
                Type returnType = ((MethodInfo)call.MethodBase).ReturnType;
                object result = returnType == typeof(IActionManager) ? m_manager
                    : returnType.IsValueType && returnType != typeof(void) ? Activator.CreateInstance(returnType) : null;
                // No out arguments are returned (null array, count 0). The call context is passed
                // through from the incoming call.
                return new ReturnMessage(result, null, 0, call.LogicalCallContext, call);
            }
        }

        /// <summary>
        /// A test that reads the user configuration back: its folder is a Windows path (backslashes), which Mono maps to
        /// folders only under MONO_IOMAP=all; without it XmlDocument.Load reads the path as a URI and finds no file.
        /// </summary>
        private sealed class UserFolderFactAttribute : FactAttribute
        {
            public UserFolderFactAttribute()
            {
                // On Windows the separator is a backslash, so the test always runs there.
                // Elsewhere it runs only when MONO_IOMAP is set to some value; the value itself is
                // not checked.
                if (Path.DirectorySeparatorChar != '\\' && Environment.GetEnvironmentVariable("MONO_IOMAP") == null)
                {
                    // Setting Skip in the constructor makes xUnit report the test as skipped
                    // instead of running it.
                    Skip = "The user configuration folder is a Windows path: run the tests with MONO_IOMAP=all.";
                }
            }
        }

        private class Locator : IServiceLocator
        {
            public readonly Dictionary<Type, object> Services = new Dictionary<Type, object>();

            public TService GetInstance<TService>()
            {
                // Looks the type up by exact key, so asking for a service the constructor did not
                // register throws KeyNotFoundException.
                return (TService)Services[typeof(TService)];
            }
        }

        public StorageTests()
        {
            Directory.CreateDirectory(m_work);
            string config = Path.Combine(m_work, "app.config");
            // The minimal configuration the storage code reads. ApplicationVersion is the value
            // later expected in loaded FileVersion objects. MostRecentlyUsedFilesMaxCount caps the
            // recent-files list at 3, which the reopen test relies on when the fourth entry pushes
            // the oldest out.
            File.WriteAllText(config, "<?xml version=\"1.0\" encoding=\"utf-8\"?><configuration><appSettings><add key=\"ApplicationVersion\" value=\"AriaMx\" />"
                + "<add key=\"MostRecentlyUsedFilesMaxCount\" value=\"3\" /></appSettings></configuration>");
            AriaMxConfigurationManager.Current = new AriaMxConfigurationManager(config);

            var locator = new Locator();
            locator.Services[typeof(IUserConfigStorage)] = new UserConfigurationManager();
            // The transparent proxy implements IExperimentService, and every call on it goes to
            // ExperimentServiceProxy.Invoke.
            locator.Services[typeof(IExperimentService)] = new ExperimentServiceProxy().GetTransparentProxy();
            // The locator is process-wide static state; each test instance replaces it with its
            // own locator.
            ServiceLocator.SetLocatorProvider(() => locator);
            // Moving an existing user configuration aside makes every test start with no file, so
            // lists read back contain only what the test added.
            if (File.Exists(m_userConfig))
            {
                m_keptUserConfig = File.ReadAllBytes(m_userConfig);
                File.Delete(m_userConfig);
            }
        }

        public void Dispose()
        {
            // File.Delete does not throw when the file is missing, so this also works for tests
            // that never wrote the configuration.
            File.Delete(m_userConfig);
            if (m_keptUserConfig != null)
            {
                File.WriteAllBytes(m_userConfig, m_keptUserConfig);
            }
            AriaMxConfigurationManager.Current = m_keptConfiguration;
            Directory.Delete(m_work, true);
        }

        private static void Serialize(string file, object part)
        {
            // FileMode.Create truncates an existing file. Without it, rewriting Version.xml with a
            // shorter object would leave stale trailing bytes and break the XML.
            using (var stream = new FileStream(file, FileMode.Create))
            {
                new XmlSerializer(part.GetType()).Serialize(stream, part);
            }
        }

        /// <summary>
        /// A recent-file entry as StorageManager.Load writes it.
        /// </summary>
        private static string Entry(string file)
        {
            // A fixed culture keeps the bool and date formats stable, for example "False" rather
            // than a localized word. The entry has five ';'-separated fields with the path first,
            // which is why the tests read e.Split(';')[0]. Each call stamps DateTime.Now, so two
            // entries for the same path differ in text.
            return string.Format(new CultureInfo("en-US"), "{0};{1};{2};{3};{4}", file, ProtocolType.QPCRFluorescentProbe, false, DateTime.Now, string.Empty);
        }

        private static ThermalProfileSetupScreenModel Profile()
        {
            var screen = new ThermalProfileSetupScreenModel();
            // A one-cycle hold with a single plateau, followed by a 40-cycle amplification with
            // two plateaus. Only the second amplification plateau collects data
            // (CollectionType.End).
            var hold = new ThermalProfileProtocolSegment("Hold", 1) { SegmentType = SegmentType.HotStart };
            hold.AddPlateauAndRamp(new ThermalProfileProtocolPlateau(180, 95.0));
            var amplification = new ThermalProfileProtocolSegment("Amplification", 40) { SegmentType = SegmentType.Amplification };
            amplification.AddPlateauAndRamp(new ThermalProfileProtocolPlateau(5, 95.0, CollectionType.None));
            amplification.AddPlateauAndRamp(new ThermalProfileProtocolPlateau(10, 60.0, CollectionType.End));
            screen.AddSegment(0, hold);
            screen.AddSegment(1, amplification);
            return screen;
        }

        /// <summary>
        /// Three cycles of well 5, dye 0, read at the end of the anneal plateau of segment 1.
        /// </summary>
        private static PlateRunInstrumentData Data()
        {
            // The elapsed time and the three fluorescence values set here are the numbers the
            // round-trip test asserts after loading.
            var run = new PlateRunInstrumentData { ExperimentElapsedTime = 3725, ExperimentRunTime = new DateTime(2014, 5, 6, 7, 8, 9) };
            var path = new OpticPathData();
            path.PlateauStepData.Add(0, new StepData());
            // Cycles 0, 1 and 2 get the values 1000, 1001 and 1002, so a loaded list sorted by
            // cycle key must read back in that order.
            for (int cycle = 0; cycle < 3; cycle++)
            {
                path.PlateauStepData[0].FluorescentStepData.Add(cycle, new FluorescentData { Temperature = 60, FluorescentValue = (ushort)(1000 + cycle) });
            }
            var well = new WellData();
            well.SetPathDataByIndex(0, path);
            // Keys: segment 1, element 1, well 5, optic path 0, plateau step 0. The load test
            // walks back down exactly this chain.
            run.SegmentDataList.Add(1, new SegmentData());
            run.SegmentDataList[1].SegmentElementData.Add(1, new SegmentElementData());
            run.SegmentDataList[1].SegmentElementData[1].WellData.Add(5, well);
            return run;
        }

        [Fact]
        public void ExperimentIsSavedToAPackageAndOpenedWithTheSameProfileAndData()
        {
            // Builds the package layout by hand. The run's three XML files go in a "Run" folder,
            // that folder is packed into 00Run.SPM beside Version.xml, and the whole folder is
            // then packed into the .amxd file, giving a package inside a package.
            string saving = Path.Combine(m_work, "save");
            string plate = Path.Combine(saving, "Run");
            Directory.CreateDirectory(plate);
            Serialize(Path.Combine(plate, "ThermalProfile.xml"), Profile());
            Serialize(Path.Combine(plate, "ProtocolInfo.xml"), new ProtocolInfo(ProtocolType.QPCRFluorescentProbe));
            InstrumentData.WritePlateRunIntrumentData(Path.Combine(plate, "InstrumentData.xml"), Data());
            // Only Version is set. The ApplicationVersion checked after loading must therefore
            // come from the test app.config.
            Serialize(Path.Combine(saving, "Version.xml"), new FileVersion { Version = "1.4.0" });
            var package = new PGPPackage();
            package.Pack(plate, Path.Combine(saving, "00Run.SPM"));
            string file = Path.Combine(m_work, "Run.amxd");
            package.Pack(saving, file);

            string opened = Path.Combine(m_work, "open");
            Directory.CreateDirectory(opened);
            package.Unpack(file, opened);
            var files = new FileStorageManager();
            files.SetTempFolderPath(opened);
            // Returns true for this package even though no SchemaNumber.xml was written into it.
            Assert.True(files.VerifyFileBasedOnGeneralSettingObject(file));
            FileVersion version = files.LoadVersionObject();
            Assert.Equal(new[] { "1.4.0", "AriaMx" }, new[] { version.Version, version.ApplicationVersion });
            // Exactly one run file must be found, matching the single inner package packed above.
            string run = Assert.Single(files.GetSingleExperimentFiles());
            Dictionary<string, object> parts = files.GetAllObjectsAssociatedWithSingleRun(run, StoragePart.All, true, new ProgressBarChanges(null, false));

            // The parts come back keyed by their file names, each deserialized to its own type.
            Assert.Equal(new[] { "InstrumentData.xml", "ProtocolInfo.xml", "ThermalProfile.xml" }, parts.Keys.OrderBy(k => k));
            var profile = ((ThermalProfileSetupScreenModel)parts["ThermalProfile.xml"]).ThermalProfileProtocol;
            Assert.Equal(new[] { "Hold", "Amplification" }, new[] { profile[0].Name, profile[1].Name });
            Assert.Equal(40, profile[1].NumberOfCyclesRequested);
            // Index 3 of the amplification segment holds its second plateau, the 10 s, 60.0 anneal
            // with end-of-step collection added in Profile.
            var anneal = (IThermalProfileProtocolPlateau)profile[1][3];
            Assert.Equal(new object[] { 10, 60.0, CollectionType.End }, new object[] { anneal.DurationInSeconds, anneal.LeftTemperature, anneal.CollectionType });
            Assert.Equal(ProtocolType.QPCRFluorescentProbe, ((ProtocolInfo)parts["ProtocolInfo.xml"]).CurrentProtocolType);
            // The loaded instrument data is disposable, so the test releases it when done.
            using (var data = (PlateRunInstrumentData)parts["InstrumentData.xml"])
            {
                Assert.Equal(3725, data.ExperimentElapsedTime);
                StepData cycles = data.SegmentDataList[1].SegmentElementData.Single().Value.WellData[5].PathData[0].PlateauStepData.Single().Value;
                Assert.Equal(new ushort[] { 1000, 1001, 1002 }, cycles.FluorescentStepData.OrderBy(c => c.Key).Select(c => c.Value.FluorescentValue));
            }
        }

        [Fact]
        public void FilesOfAnotherEditionANewerSchemaOrDamagedAreRefused()
        {
            // CheckVersionObject refuses a file whose ApplicationVersion differs from the
            // configured one and accepts a default FileVersion.
            var storage = new StorageManager();
            string version = Path.Combine(m_work, "Version.xml");
            Serialize(version, new FileVersion { ApplicationVersion = "AriaDx" });
            Assert.False(storage.CheckVersionObject(version));
            Serialize(version, new FileVersion());
            Assert.True(storage.CheckVersionObject(version));

            var files = new FileStorageManager();
            files.SetTempFolderPath(m_work);
            string schema = Path.Combine(m_work, "SchemaNumber.xml");
            // Schema number 9 is refused. Schema number 8 is accepted only when the stored
            // extension matches the file's, and ".AMXT" passing shows the extension comparison
            // ignores case. A file with the wrong root element is refused rather than throwing.
            File.WriteAllText(schema, "<GeneralSetting><GeneralSetting ExpSchemaNumber=\"9\" StorageExtension=\".amxd\" /></GeneralSetting>");
            Assert.False(files.VerifyFileBasedOnGeneralSettingObject("Run.amxd"));
            File.WriteAllText(schema, "<GeneralSetting><GeneralSetting ExpSchemaNumber=\"8\" StorageExtension=\".amxt\" /></GeneralSetting>");
            Assert.False(files.VerifyFileBasedOnGeneralSettingObject("Run.amxd"));
            Assert.True(files.VerifyFileBasedOnGeneralSettingObject("Run.AMXT"));
            File.WriteAllText(schema, "<int>9</int>");
            Assert.False(files.VerifyFileBasedOnGeneralSettingObject("Run.amxd"));

            var package = new PGPPackage();
            string file = Path.Combine(m_work, "Run.amxd");
            package.Pack(m_work, file);
            byte[] bytes = File.ReadAllBytes(file);
            // Flips bits of one byte in the middle of the package, which must make format
            // validation throw.
            bytes[bytes.Length / 2] ^= 0x55;
            File.WriteAllBytes(file, bytes);
            Assert.ThrowsAny<Exception>(() => package.ValidateFileFormat(file));
            string foreign = Path.Combine(m_work, "Foreign.amxd");
            // Plain text that is not a package at all must make Unpack throw.
            File.WriteAllText(foreign, "not a package");
            Assert.ThrowsAny<Exception>(() => package.Unpack(foreign, m_work));
        }

        /// <summary>
        /// The key pair the program's packages are signed with.
        /// </summary>
        private abstract class PackageKeys : PGPInitBase
        {
            public static TElPGPKeyring Keyring
            {
                get { return s_keyring; }
            }
        }

        [Fact]
        public void UnpackWithVerificationExtractsASignedPackageAndRefusesAnUnsignedOrChangedOne()
        {
            string content = Path.Combine(m_work, "content");
            Directory.CreateDirectory(content);
            string version = Path.Combine(content, "Version.xml");
            File.WriteAllText(version, "<FileVersion Version=\"1.4.0\" />");
            var package = new PGPPackage();
            string signed = Path.Combine(m_work, "Signed.amxd");
            package.Pack(content, signed);
            string opened = Path.Combine(m_work, "Signed");
            Directory.CreateDirectory(opened);
            package.Unpack(signed, opened, true);
            Assert.Equal(File.ReadAllText(version), File.ReadAllText(Path.Combine(opened, "Version.xml")));

            byte[] data = File.ReadAllBytes(version);
            string unsigned = Path.Combine(m_work, "Unsigned.amxd");
            // Writes the file as a bare OpenPGP literal-data packet with no signature at all.
            using (Stream output = File.Create(unsigned))
            using (Stream literal = new PgpLiteralDataGenerator().Open(output, PgpLiteralData.Binary, "Version.xml", data.Length, DateTime.UtcNow))
            {
                literal.Write(data, 0, data.Length);
            }
            string changed = Path.Combine(m_work, "Changed.amxd");
            var names = new TElStringList();
            names.Add(version);
            using (Stream output = File.Create(changed))
            using (Stream input = File.OpenRead(version))
            {
                // Signs with the program's own keyring, so only the content change made below
                // should make this file fail.
                new TElPGPWriter { SigningKeys = PackageKeys.Keyring }.SignFiles(names, new ArrayList { input }, changed, output);
            }
            byte[] bytes = File.ReadAllBytes(changed);
            // The index found in the decoded text is used as a byte index, so the first occurrence
            // of the version text in the signed file has its first digit replaced with '2'.
            bytes[Encoding.GetEncoding(28591).GetString(bytes).IndexOf("1.4.0")] = (byte)'2';
            File.WriteAllBytes(changed, bytes);

            foreach (string refused in new[] { unsigned, changed })
            {
                // Each refused file gets its own folder, named after the file, so the emptiness
                // check sees only what that unpack left.
                string folder = Path.Combine(m_work, Path.GetFileNameWithoutExtension(refused));
                Directory.CreateDirectory(folder);
                // Both files must fail with FileLoadException and leave no file behind, so
                // verification happens before anything is extracted.
                Assert.Throws<FileLoadException>(() => package.Unpack(refused, folder, true));
                Assert.Empty(Directory.GetFiles(folder));
            }
        }

        [UserFolderFact]
        public void RecentFilesListTheLastOpenedFirst()
        {
            var mru = new MostRecentlyUsedFilesManager { EventAggregator = m_events };
            int updates = 0;
            // The third argument keeps a strong reference to the lambda; a weakly held handler
            // could be collected before it counts.
            m_events.GetEvent<UpdateMostRecentlyUsedFilesEvent>().Subscribe(o => updates++, ThreadOption.PublisherThread, true);
            string first = Entry("/data/A.amxd");
            string second = Entry("/data/B.amxd");

            mru.AddItem(first, StorageOption.Experiment, StorageUserConfigOption.OpenFile);
            mru.AddItem(second, StorageOption.Experiment, StorageUserConfigOption.OpenFile);

            // The newest entry comes first, both in memory and in the file written to the user
            // configuration. Each AddItem publishes one update event.
            Assert.Equal(new[] { second, first }, mru.MruFileList);
            Assert.Equal(new[] { second, first }, new UserConfigurationManager().LoadConfig<MostRecentlyUsedStorage>().MruOpenFileList);
            Assert.Equal(2, updates);
        }

        [UserFolderFact]
        public void ReopenedFileMovesToTheTopTheOldestDropsAndResetClearsTheList()
        {
            var mru = new MostRecentlyUsedFilesManager { EventAggregator = m_events };
            var storage = new StorageManager { MruFilesManager = mru };
            bool reset = false;
            m_events.GetEvent<ResetUserSettingsCompletedEvent>().Subscribe(done => reset = done, ThreadOption.PublisherThread, true);
            // Four entries against a cap of 3 from the test app.config.
            string[] entries = { Entry("/data/A.amxd"), Entry("/data/B.amxd"), Entry("/data/C.amxd"), Entry("/data/D.amxd") };
            foreach (string entry in entries.Take(3))
            {
                mru.AddItem(entry, StorageOption.Experiment, StorageUserConfigOption.OpenFile);
            }

            // A is added again with a new timestamp, so the entry text differs. It still replaces
            // the old A instead of duplicating it: matching is by path, and the order becomes A,
            // C, B.
            mru.AddItem(Entry("/data/A.amxd"), StorageOption.Experiment, StorageUserConfigOption.OpenFile);
            Assert.Equal(new[] { "/data/A.amxd", "/data/C.amxd", "/data/B.amxd" }, mru.MruFileList.Select(e => e.Split(';')[0]));
            // D goes on top and the oldest, B, drops off, leaving D, A, C.
            mru.AddItem(entries[3], StorageOption.Experiment, StorageUserConfigOption.OpenFile);
            Assert.Equal(new[] { "/data/D.amxd", "/data/A.amxd", "/data/C.amxd" }, mru.MruFileList.Select(e => e.Split(';')[0]));
            // A template entry added at the cap still leaves three entries in the list.
            mru.AddItem(Entry("/data/E.amxt"), StorageOption.Template, StorageUserConfigOption.OpenFile);
            Assert.Equal(3, mru.MruFileList.Count);

            // The reset empties the list in memory and in the saved file, and publishes the
            // completion event with true.
            storage.ResetUserSetting(StorageUserConfigOption.OpenFile);
            Assert.Empty(mru.MruFileList);
            Assert.Empty(new UserConfigurationManager().LoadConfig<MostRecentlyUsedStorage>().MruOpenFileList);
            Assert.True(reset);
        }

        [UserFolderFact]
        public void UserConfigurationIsSavedAndReadBack()
        {
            var storage = new StorageManager();
            string downloads = Path.Combine(m_work, "Downloads");
            // Saving the download path also creates the folder, as the Directory.Exists check
            // shows.
            storage.SaveDefaultExperimentDownloadFilePath(downloads);
            // Despite its name, GetMRUHCPFileList adds the given file to the saved list. The later
            // read through a fresh manager proves it reached the file on disk.
            storage.GetMRUHCPFileList(new HCPFileInfo { Name = "HCP", Path = "/data/HCP.amxd", LastOpenedDateTime = new DateTime(2020, 1, 2) });

            Assert.Equal(downloads, storage.GetExperimentDownloadFilePath());
            Assert.True(Directory.Exists(downloads));
            Assert.True(File.Exists(m_userConfig));
            var reread = new UserConfigurationManager();
            Assert.Equal(downloads, reread.LoadConfig<ExperimentFileDownloadDataConfiguration>().ExperimentFileDownloadFilePath);
            HCPFileInfo hcp = Assert.Single(reread.LoadConfig<MostRecentUsedHCPFile>().MostRecentUsedHCPFileList);
            Assert.Equal(new object[] { "HCP", "/data/HCP.amxd", new DateTime(2020, 1, 2) }, new object[] { hcp.Name, hcp.Path, hcp.LastOpenedDateTime });
        }

        [UserFolderFact]
        public void ReopenedCalibrationFileIsDatedAgainNotAddedTwice()
        {
            var storage = new StorageManager();
            storage.GetMRUHCPFileList(new HCPFileInfo { Name = "HCP", Path = "/data/HCP.amxd", LastOpenedDateTime = new DateTime(2020, 1, 2) });
            storage.GetMRUHCPFileList(new HCPFileInfo { Name = "Other", Path = "/data/Other.amxd", LastOpenedDateTime = new DateTime(2020, 1, 3) });
            // The same path again keeps a single entry, moves it first, and stamps it with a time
            // later than the one passed in rather than keeping the given date.
            storage.GetMRUHCPFileList(new HCPFileInfo { Name = "HCP", Path = "/data/HCP.amxd", LastOpenedDateTime = new DateTime(2020, 1, 4) });

            List<HCPFileInfo> list = new UserConfigurationManager().LoadConfig<MostRecentUsedHCPFile>().MostRecentUsedHCPFileList;
            Assert.Equal(new[] { "/data/HCP.amxd", "/data/Other.amxd" }, list.Select(f => f.Path));
            Assert.True(list[0].LastOpenedDateTime > new DateTime(2020, 1, 4));
        }

        [UserFolderFact]
        public void DamagedUserConfigurationReadsAsNothingAndIsWrittenAnew()
        {
            var config = new UserConfigurationManager();
            // A truncated document reads as null instead of throwing. The next save replaces it
            // with a readable file.
            File.WriteAllText(m_userConfig, "<UserConfiguration><ExperimentFileDownloadDataConfiguration>");

            Assert.Null(config.LoadConfig<ExperimentFileDownloadDataConfiguration>());
            config.SaveConfig(new ExperimentFileDownloadDataConfiguration { ExperimentFileDownloadFilePath = "/data" });
            Assert.Equal("/data", config.LoadConfig<ExperimentFileDownloadDataConfiguration>().ExperimentFileDownloadFilePath);
        }

        [Fact]
        public void AVersionFileKeepsTheSourceAndFormatVersionItWasWrittenWith()
        {
            string version = Path.Combine(m_work, "Version.xml");
            // Source and Version must survive the write and LoadVersionObject unchanged.
            Serialize(version, new FileVersion { Source = Agilent.AriaMx.Storage.StorageSource.Instrument, Version = "1.0.5" });

            FileVersion loaded = new StorageManager().LoadVersionObject(version);
            Assert.Equal(new object[] { Agilent.AriaMx.Storage.StorageSource.Instrument, "1.0.5" }, new object[] { loaded.Source, loaded.Version });
        }

        /// <summary>
        /// An export beside the folders "Run" and "Run[2]" counts two and first offers "Run[2]"; the name it gets is
        /// the free "Run[1]", not the existing folder it would write into.
        /// </summary>
        [Fact]
        public void TheSuggestedNameIsNeverAnExistingFolder()
        {
            var storage = new StorageManager();
            string[] existing = { "Run", "Run[2]" };

            Assert.Equal("Run[1]", storage.GetSuggestedNewFileName(existing, existing, "Run", "Run[2]"));
        }
    }
}
