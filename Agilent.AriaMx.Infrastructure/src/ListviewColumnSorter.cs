using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;

namespace Agilent.AriaMx.Infrastructure
{
    /// <summary>
    /// Column sorter
    /// </summary>
    public class ListviewColumnSorter
    {
     
      // This private variable will keep a reference to the last gridview column to be 
      // sorted so we can remove the adorners next time sorting is done on a nother column.
      private static GridViewColumnHeader m_columnHeader = null;

      // Registering attached properties for Command, PropertyName, SortAdorner and AutoSort
      public static readonly DependencyProperty CommandProperty =
          DependencyProperty.RegisterAttached("Command", typeof(ICommand), typeof(ListviewColumnSorter),
            new UIPropertyMetadata(null, (o, e) =>
            {
                // Command accepts any ItemsControl. The click handler is added here only when
                // AutoSort is off, because with AutoSort on its own callback already registered
                // the handler, and a second registration would run ColumnHeader_Click twice per
                // click.
                var listView = o as ItemsControl;

                if (listView != null)
                {
                    if (!GetAutoSort(listView))
                    {
                        // Only null-to-value and value-to-null changes touch the handler, so
                        // replacing one command with another keeps the single registration.
                        if (e.OldValue != null && e.NewValue == null)
                        {
                            listView.RemoveHandler(ButtonBase.ClickEvent, new RoutedEventHandler(ColumnHeader_Click));
                        }
                        if (e.OldValue == null && e.NewValue != null)
                        {
                            listView.AddHandler(ButtonBase.ClickEvent, new RoutedEventHandler(ColumnHeader_Click));
                        }
                    }
                }
            }));
      public static readonly DependencyProperty AutoSortProperty =
          DependencyProperty.RegisterAttached("AutoSort", typeof(bool), typeof(ListviewColumnSorter),
            new UIPropertyMetadata(false, (o, e) =>
            {
                // AutoSort acts only on a ListView, unlike Command.
                var listView = o as ListView;
                if (listView != null)
                {
                    // When a Command is set, the Command callback owns the handler registration.
                    if (GetCommand(listView) == null)
                    {
                        bool oldValue = (bool)e.OldValue, newValue = (bool)e.NewValue;
                        // Only real false/true transitions add or remove, so repeating a value
                        // never registers a duplicate.
                        if (oldValue && !newValue)
                        {
                            listView.RemoveHandler(ButtonBase.ClickEvent, new RoutedEventHandler(ColumnHeader_Click));
                        }
                        if (!oldValue && newValue)
                        {
                            listView.AddHandler(ButtonBase.ClickEvent, new RoutedEventHandler(ColumnHeader_Click));
                        }
                    }
                }
            }));
      
      /// <summary>
      /// Read from the GridViewColumn, not from the header or the list view.
      /// </summary>
      public static readonly DependencyProperty PropertyNameProperty =
          DependencyProperty.RegisterAttached("PropertyName", typeof(string), typeof(ListviewColumnSorter),
            new UIPropertyMetadata(null));
      public static readonly DependencyProperty SortAdornerProperty =
          DependencyProperty.RegisterAttached("SortAdorner", typeof(Adorner), typeof(ListviewColumnSorter),
            new UIPropertyMetadata(null));

      /// <summary>
      /// Get/Set Command
      /// </summary>
      /// <param name="obj"></param>
      /// <returns></returns>
      public static ICommand GetCommand(DependencyObject obj)
      {
          return (ICommand)obj.GetValue(CommandProperty);
      }
      public static void SetCommand(DependencyObject obj, ICommand value)
      {
          obj.SetValue(CommandProperty, value);
      }
      /// <summary>
      /// Get/Set AutoSort
      /// </summary>
      /// <param name="obj"></param>
      /// <returns></returns>
      public static bool GetAutoSort(DependencyObject obj)
      {
          return (bool)obj.GetValue(AutoSortProperty);
      }
      public static void SetAutoSort(DependencyObject obj, bool value)
      {
          obj.SetValue(AutoSortProperty, value);
      }
      /// <summary>
      /// Get/Set PropertyName
      /// </summary>
      /// <param name="obj"></param>
      /// <returns></returns>
      public static string GetPropertyName(DependencyObject obj)
      {
          return (string)obj.GetValue(PropertyNameProperty);
      }
      public static void SetPropertyName(DependencyObject obj, string value)
      {
          // Spaces are stripped on set, so "Sample Name" is stored as "SampleName". value must not
          // be null.
          obj.SetValue(PropertyNameProperty, value.Replace(" ", string.Empty));
      }
      /// <summary>
      /// Get/Set SortAdorner
      /// </summary>
      /// <param name="obj"></param>
      /// <returns></returns>
      public static Adorner GetSortAdorner(DependencyObject obj)
      {
          return (Adorner)obj.GetValue(SortAdornerProperty);
      }
      public static void SetSortAdorner(DependencyObject obj, Adorner value)
      {
          obj.SetValue(SortAdornerProperty, value);
      }

      // When a click event for a column header fires, we either execute the ListView's Command
      // or, when AutoSort is set, sort the ListView.
      /// <summary>
      /// Method that handles the ColumnHeader Click. Fired by AddHandler/RemoveHandler in the
      /// Command/AutoSortProperty registrations.
      /// </summary>
      /// <param name="sender"></param>
      /// <param name="e"></param>
      private static void ColumnHeader_Click(object sender, RoutedEventArgs e)
      {
          // Click bubbles from any ButtonBase inside the list view; clicks not originating from a
          // column header are ignored.
          var headerClicked = e.OriginalSource as GridViewColumnHeader;
          if (headerClicked != null)
          {
              string sortBy;
              try
              {
                  // A header with no Column, or a column with no PropertyName, throws
                  // NullReferenceException here and the click is ignored.
                  sortBy = GetPropertyName(headerClicked.Column).Replace(" ", string.Empty);
              }
              catch (NullReferenceException)
              {
                  return;
              }
              if (!string.IsNullOrEmpty(sortBy))
              {
                  var parent = TreeHelper.GetAncestor<ListView>(headerClicked);
                  if (parent != null)
                  {
                      // The previous adorner lives in the adorner layer of the header it adorns, so it
                      // is removed through that element before m_columnHeader moves to the new header.
                      var adorner = GetSortAdorner(parent) as ListViewSortAdorner;
                      if (adorner != null)
                      {
                          var layer = AdornerLayer.GetAdornerLayer(adorner.AdornedElement);
                          if (layer != null)
                          {
                              layer.Remove(adorner);
                          }
                      }
                      // Set before the command or ApplySort runs, because ApplySort places the new
                      // adorner on m_columnHeader.
                      m_columnHeader = headerClicked;

                      // Try command first, then AutoSort
                      var command = GetCommand(parent);
                      if (command != null)
                      {
                          // The command gets the space-free property name; no adorner is added on
                          // this path.
                          if (command.CanExecute(sortBy))
                          {
                              command.Execute(sortBy);
                          }
                      }
                      else if (GetAutoSort(parent))
                      {
                          ApplySort(parent, sortBy);
                      }
                  }
              }
          }
      }
      /// <summary>
      /// Method to apply sorting for a ListView control.
      /// </summary>
      /// <param name="listview"></param>
      /// <param name="headerName"></param>
      public static void ApplySort(ListView listview, string headerName)
      {
          var view = listview.Items;
          var direction = ListSortDirection.Ascending;

          if (view.SortDescriptions.Count > 0)
          {
              var currentSort = view.SortDescriptions[0];
              // Clicking the sorted column again flips its direction, while a new column starts
              // Ascending. All descriptions are cleared, so one sort applies: Name ascending,
              // click Name gives Name descending, click Date gives Date ascending.
              if (currentSort.PropertyName == headerName) //First, assume it's the same.
              {
                  direction = currentSort.Direction == ListSortDirection.Ascending ?
                    ListSortDirection.Descending : ListSortDirection.Ascending;
              }
              view.SortDescriptions.Clear();
          }
            
          if (!string.IsNullOrEmpty(headerName))
          {
              view.SortDescriptions.Add(new SortDescription(headerName, direction));
              // The adorner goes on m_columnHeader, the header last set by a click, even when this
              // method is called directly.
              SetSortAdorner(listview, new ListViewSortAdorner(m_columnHeader, direction));
              AdornerLayer.GetAdornerLayer(m_columnHeader).Add(GetSortAdorner(listview));
          }
      }


      //Added to apply Descending Sort on SampleColumn ..this is on load and this methode is used in NewExperiment PlateSetup Page

      public static void ApplyDescendingSort(ListView listview, string headerName)
      {
          var view = listview.Items;
          var direction = ListSortDirection.Descending; 

          if (view.SortDescriptions.Count > 0)
          {
              view.SortDescriptions.Clear();
          }

          if (!string.IsNullOrEmpty(headerName))
          {
              Adorner adorner = GetSortAdorner(listview);
              if (adorner != null)
              {
                  var layer = AdornerLayer.GetAdornerLayer(adorner.AdornedElement);
                  if (layer != null)
                  {
                      layer.Remove(adorner);
                  }
              }

              // Only headers given as GridViewColumnHeader objects are checked, and the header
              // text must equal headerName, which is also used as the sort property.
              foreach (var gridviewColumn in ((GridView)listview.View).Columns)
              {
                  var headerClicked = gridviewColumn.Header as GridViewColumnHeader;

                  if (headerClicked != null && headerClicked.Content.ToString() == headerName)
                  {
                      view.SortDescriptions.Add(new SortDescription(headerName, direction));
                      SetSortAdorner(listview, new ListViewSortAdorner(headerClicked, direction));
                      AdornerLayer.GetAdornerLayer(headerClicked).Add(GetSortAdorner(listview));
                  }
              }
          }
      }
    }   
}
