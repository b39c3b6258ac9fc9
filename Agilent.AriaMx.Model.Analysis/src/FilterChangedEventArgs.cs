/*
 * Carries one filter toggle from FilterModel to FilterChanged subscribers: the plate index,
 * whether the change covered every plate, the filter kind, the toggled value, and whether that
 * value was added to the filter.
 */
using System;
using Agilent.AriaMx.Infrastructure;


namespace Agilent.AriaMx.Model.Analysis
{
   public class FilterChangedEventArgs : EventArgs
   {
      public FilterChangedEventArgs(int plateIndex, bool forceAll, FilterType type, string filter, bool enabled)
      {
         PlateIndex = plateIndex;
         ForceAll = forceAll;
         FilterType = type;
         Filter = filter;
         Enabled = enabled;
      }

      public int PlateIndex { get; set; }
      public bool ForceAll { get; set; }
      public FilterType FilterType { get; set; }
      public string Filter { get; set; }
      public bool Enabled { get; set; }

   }
}
