/*
 * Exercises the reports module's export paths without WPF: ExportManager turns a results table
 * into CSV and padded text, the RDML preview fills an RdmlType from answers the sections publish
 * on an EventAggregator, and two section or dialog view models are checked for validity and for
 * following the export type. Each test makes its own aggregator, or takes one from TestSetup, so
 * no subscription carries over between tests.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Agilent.AriaMx.Infrastructure;
using Agilent.AriaMx.Infrastructure.ReportServices;
using Agilent.AriaMx.Module.Reports;
using Agilent.AriaMx.Module.Reports.Enum;
using Agilent.AriaMx.Module.Reports.Events;
using Agilent.AriaMx.Module.Reports.ViewModels;
using Microsoft.Practices.Prism.Events;
using Xunit;

namespace Program.Tests
{
    /// <summary>
    /// Part 029 (reports and export). The CSV and text export of a results table through the export
    /// manager, and the RDML export through the preview's model with the sections answering on the
    /// event aggregator as their view models do. The LIMS export, the RDML data of an experiment
    /// (RdmlConverter.GetRdmlData) and the report pages read texts through LocalizationManager, whose
    /// class needs WPF and does not load under Mono.
    /// </summary>
    public class ReportsTests
    {
        [Fact]
        public void CsvAndTextExportOfAResultsTableGiveOneRowPerWell()
        {
            // The Target column is marked not visible, so GAPDH and ACTB must appear in neither
            // output; each expected row holds only the three visible fields.
            var data = new ExportData
            {
                PageType = PageType.PlateSetupExportView,
                ColumnHeaderDataCollection = new ObservableCollection<IColumnHeaderDataItem>
                {
                    new ColumnOption { Name = "Well", PropertyField = "Well", IsVisible = true },
                    new ColumnOption { Name = "Sample", PropertyField = "SampleName", IsVisible = true },
                    new ColumnOption { Name = "Dye", PropertyField = "Dye", IsVisible = true },
                    new ColumnOption { Name = "Target", PropertyField = "Target", IsVisible = false },
                },
                ResultDataRowCollection = new ObservableCollection<IResultDataRowItem>
                {
                    new PlateSetupData { Well = "A1", SampleName = "Liver", Dye = "FAM", Target = "GAPDH" },
                    new PlateSetupData { Well = "A2", SampleName = "Kidney 2", Dye = "HEX", Target = "ACTB" },
                },
            };
            var manager = new ExportManager();

            // Splitting on Environment.NewLine with RemoveEmptyEntries drops any blank trailing
            // line, so the arrays hold just the header and one row per well.
            string[] csv = manager.GetExportDataAsString(data, ",", true).Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);
            // Worked widths: the widest Sample value is "Kidney 2" (8 characters), so "Sample"
            // gets two spaces and "Liver" three; the Well column is 4 wide from its header, so
            // "A1" becomes "A1  ".
            string[] text = manager.GetExportDataAsString(data, "\t", false).Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);

            // Every field, the last included, is followed by the separator, which is why each CSV
            // line ends with a comma.
            Assert.Equal(new[] { "Well,Sample,Dye,", "A1,Liver,FAM,", "A2,Kidney 2,HEX," }, csv);
            // The text export pads each column to its widest value.
            Assert.Equal(new[] { "Well\tSample  \tDye\t", "A1  \tLiver   \tFAM\t", "A2  \tKidney 2\tHEX\t" }, text);
        }

        [Fact]
        public void RdmlExportThroughThePreviewFillsTheDetailsTheSectionsGive()
        {
            var aggregator = new EventAggregator();
            // The RDML writer (RdmlExportManager) implements IRdml, whose validation result is a WPF
            // type: without it the preview fills the data and writes nothing.
            var preview = new RdmlExportPreviewViewModel(aggregator, null, null);
            // The sections answer on the publisher thread, as their view models do.
            aggregator.GetEvent<GetExperimenterDetailsEvent>().Subscribe(key => aggregator.GetEvent<ExperimenterDetailsAvailableEvent>()
                .Publish(new KeyValuePair<string, ExperimenterType>(key, new ExperimenterType { Id = "Experimenter1", FirstName = "Ada", LastName = "Byron" })));
            aggregator.GetEvent<GetPublisherDetailsEvent>().Subscribe(key => aggregator.GetEvent<PublisherDetailsAvailableEvent>()
                .Publish(new KeyValuePair<string, RdmlIdType>(key, new RdmlIdType { Publisher = "Lab", SerialNumber = "SN-1" })));
            aggregator.GetEvent<GetDyeDetailsEvent>().Subscribe(key => aggregator.GetEvent<ModifiedDyeDetailsAvailableEvent>()
                .Publish(new KeyValuePair<string, List<DyeType>>(key, new List<DyeType> { new DyeType { Id = "FAM", Description = "Reporter" } })));
            // The experimenter list starts empty and the FAM dye has no description, and Id is not
            // set here; each assertion below can only pass if the preview took the value from the
            // matching answer.
            var rdml = new RdmlType
            {
                Experimenter = new List<ExperimenterType>(),
                Dye = new List<DyeType> { new DyeType { Id = "FAM" } },
            };

            // The call returns false because there is no writer, but the assertions that follow
            // show the details were filled before writing was attempted.
            Assert.False(preview.ExportToRdml(rdml, "run.rdml"));

            Assert.Equal("Byron", rdml.Experimenter.Single().LastName);
            Assert.Equal("SN-1", rdml.Id.Single().SerialNumber);
            Assert.Equal("Reporter", rdml.Dye.Single().Description);
        }

        [Fact]
        public void RdmlExportAsksTickedSectionsThatHaveNoRunDataWithoutAnError()
        {
            var aggregator = new EventAggregator();
            var preview = new RdmlExportPreviewViewModel(aggregator, null, null);
            string error = null;
            // Any message the preview would show is caught here; the test passes only if it stays
            // null.
            preview.ShowErrorMessageAction = message => error = message;
            // Built without run data, the sections hold no dyes, samples or targets; the user ticks them.
            new DyeInformationViewModel(aggregator, null, null).IsDescriptionChecked = true;
            new SampleInformationViewModel(aggregator, null, null).IsChecked = true;
            new TargetInformationViewModel(aggregator, null, null).IsChecked = true;

            preview.ExportToRdml(new RdmlType { Dye = new List<DyeType>() }, "run.rdml");

            Assert.Null(error);
        }

        [Fact]
        public void AQuantityErrorMadeWhileUntickedAndFixedAfterTickingLeavesTheSamplesValid()
        {
            var samples = new SampleInformationViewModel(new EventAggregator(), null, null);

            // The order matters: the error is raised while the quantity is unticked, then the box
            // is ticked, then the error is cleared, and IsValid must follow the cleared state.
            samples.HasErrorInRNAQuantity = true;
            samples.IsTemplateRNAQuantityChecked = true;
            samples.HasErrorInRNAQuantity = false;

            Assert.True(samples.IsValid);
        }

        [Fact]
        public void AColumnDialogMadeWithoutAKeyTakesTheExportTypeOfThePageKeyItIsGiven()
        {
            var aggregator = TestSetup.PublisherThreadEvents();
            var dialog = new ColumnOptionViewModel(aggregator, null, null) { Key = "Run 1" };

            // The key is set in the initializer, after the constructor ran, so the dialog must
            // compare against its key at publish time for this LIMS change to reach it.
            aggregator.GetEvent<ExportSaveTypeChangedEvent>().Publish(new KeyValuePair<string, ExportSaveType>("Run 1", ExportSaveType.LIMS));

            Assert.Equal(ExportSaveType.LIMS, dialog.SelectedExportOutputType);
        }

        [Fact]
        public void ResetInTheLimsColumnDialogKeepsTheParameterNameColumnOff()
        {
            var aggregator = TestSetup.PublisherThreadEvents();
            var dialog = new ColumnOptionViewModel(aggregator, null, null) { Key = "Run 1" };
            aggregator.GetEvent<ExportSaveTypeChangedEvent>().Publish(new KeyValuePair<string, ExportSaveType>("Run 1", ExportSaveType.LIMS));
            // The parameter-name column is shown by default and visible now, while Well is shown
            // by default but not visible; under LIMS a reset must still hide the parameter column.
            var parameterName = new ColumnOption { Name = "Parameter", PropertyField = "Parameter", TypeOfField = ColumnFieldType.ParameterName, ShowByDefault = true, IsVisible = true };
            dialog.ColumnHeaderDataItems = new ObservableCollection<IColumnHeaderDataItem> { parameterName, new ColumnOption { Name = "Well", PropertyField = "Well", ShowByDefault = true } };

            // Reset is followed by Apply so that the column's visibility is checked after the
            // dialog commits its choices.
            dialog.ResetCmd.Execute(null);
            dialog.ApplyCmd.Execute(null);

            Assert.False(parameterName.IsVisible);
        }
    }
}
