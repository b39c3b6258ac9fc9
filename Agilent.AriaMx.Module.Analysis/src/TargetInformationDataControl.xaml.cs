/*
 * Code-behind for a MEF-exported grid of target information rows that hands its view-side work to
 * a view model. Setting ViewModel makes it the DataContext and gives it two callbacks.
 * DisposeAction detaches this control's handlers, and GetColumnOrderFunction reports the on-screen
 * column order. Column moves, the pointer entering or leaving cells, and added rows are passed on
 * to the view model or applied to the grid.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System;
using System.Collections.Specialized;
using System.Windows.Input;
using Agilent.AriaMx.Localization;

namespace Agilent.AriaMx.Module.Analysis
{
	/// <summary>
	/// Interaction logic for TargetInformationDataControl.xaml
	/// </summary>
	[PartCreationPolicy(CreationPolicy.NonShared)]
	[Export]
	public partial class TargetInformationDataControl : UserControl
	{
		#region Member Variables

		bool m_isStandardCurveView   = false;

		#endregion

		#region Constructor

		public TargetInformationDataControl()
		{
			this.InitializeComponent();
			standardCurveDataGrid.Columns.CollectionChanged += new NotifyCollectionChangedEventHandler(Columns_CollectionChanged);
		}

		#endregion

		#region IMPORTS

		[Import]
		public TargetInformationDataControlViewModel ViewModel
		{
			// The getter is private, so other code reaches the view model only through the
			// DataContext set here.
			private get
			{
				return this.DataContext as TargetInformationDataControlViewModel;
			}
			set
			{
				// The view model keeps delegates to this control's Dispose and GetColumnOrder, so
				// it can call back into the view without holding the control itself.
				value.DisposeAction = new Action(Dispose);
				this.DataContext = value;
				value.GetColumnOrderFunction = new Func<List<string>>(GetColumnOrder);
			}
		}

		#endregion

		public bool IsStandardCurveView
		{
			get { return m_isStandardCurveView; }
			// ViewModel must be set before this setter runs, since the value is pushed to the view
			// model too.
			set
			{
				m_isStandardCurveView = value;
				ViewModel.IsStandardCurveView = value;
			}
		}

		private void ListView_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
		{
			if(e.Action == NotifyCollectionChangedAction.Add)
			{
				// Any add to the collection selects every row of the grid.
				standardCurveDataGrid.SelectAll();
			}
		}

		private void MouseEnter_DataGridItem(object sender, MouseEventArgs e)
		{
			DataGridCell container = sender as DataGridCell;
			// The row item comes from the cell's DataContext. Passing true on enter and false on
			// leave tells the view model which row the pointer is over.
			TargetInfoRowItem mouseOverTargetInfoRowItem = container.DataContext as TargetInfoRowItem;
			ViewModel.UpdateMouseOverTargetInfo(mouseOverTargetInfoRowItem, true);
		}

		private void MouseLeave_DataGridItem(object sender, MouseEventArgs e)
		{
			DataGridCell container = sender as DataGridCell;
			TargetInfoRowItem mouseOverTargetInfoRowItem = container.DataContext as TargetInfoRowItem;
			ViewModel.UpdateMouseOverTargetInfo(mouseOverTargetInfoRowItem, false);
		}

		private void Columns_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			// Only moves matter here: headers are read in collection order and columns without a
			// header are skipped.
			if (e.Action == NotifyCollectionChangedAction.Move)
			{
				List<string> columnNames = new List<string>();
				GridViewColumnCollection cols = (GridViewColumnCollection) sender;
				for(int i = 0; i < cols.Count; i++)
				{
					if(cols[i].Header != null)
						columnNames.Add(cols[i].Header.ToString ());
				}

				ViewModel.SetColumnOrder(columnNames);
			}
		}

		#region PRIVATE HELPER METHODS

		private void Dispose ()
		{
			// Removing a newly created delegate works because delegates compare equal by target
			// and method. Clearing the view model's two callbacks drops its references back to
			// this control.
			standardCurveDataGrid.MouseEnter -= new MouseEventHandler(MouseEnter_DataGridItem);
			standardCurveDataGrid.MouseLeave -= new MouseEventHandler(MouseLeave_DataGridItem);
			standardCurveDataGrid.Columns.CollectionChanged -= new NotifyCollectionChangedEventHandler(Columns_CollectionChanged);
			ViewModel.DisposeAction = null;
			ViewModel.GetColumnOrderFunction = null;
		}

		private void ScrollToView()
		{
			TargetInfoRowItem selectedItem = null;

			// With nothing highlighted, it scrolls to the first row whose Target equals the first
			// selected target; otherwise it scrolls to the highlighted row. Nothing scrolls when
			// no row is found.
			if (ViewModel.HighlightedTargetInfoRowItem == null && ViewModel.SelectedTargetInfoList.Count > 0)
			{
				for (int i = 0; i < ViewModel.TargetInfoList.Count; i++)
				{
					if (ViewModel.TargetInfoList[i].Target == ViewModel.SelectedTargetInfoList[0])
					{
						selectedItem = ViewModel.TargetInfoList[i];
						break;
					}
				}
			}
			else
			{
				selectedItem = ViewModel.HighlightedTargetInfoRowItem;
			}

            if (selectedItem != null)
                standardCurveDataGrid.ScrollIntoView(selectedItem);

        }
		private List<string> GetColumnOrder()
		{
			List<string> columnOrder = new List<string>();
			string r2 = LocalizationManager.GetLocalizedString("RSq");
			string hd = string.Empty;
			// Sorting by DisplayIndex gives the order the user sees rather than the order of the
			// Columns collection.
			List<DataGridColumn> orderedList = standardCurveDataGrid.Columns
				.OrderBy(x => x.DisplayIndex).ToList();

			for (int i = 0; i < orderedList.Count; i++)
			{
				if (orderedList[i].Header != null)
				{
					// The localized R² header is stored as the key "RSq", so that column is
					// recognized in any language. Other headers are stored as shown, and columns
					// without a header are left out.
					if (orderedList[i].Header.ToString() == r2)
						hd = "RSq";
					else
						hd = orderedList[i].Header.ToString();
					columnOrder.Add(hd);
				}
			}

			return columnOrder;
		}

		#endregion
	}
}
