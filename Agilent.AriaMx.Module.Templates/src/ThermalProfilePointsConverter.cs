/*
 * Turns a list of temperatures into WPF polyline points for one-way binding; any other value is
 * passed through unchanged.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;

namespace Agilent.AriaMx.Module.Templates
{
  public class ThermalProfilePointsConverter : IValueConverter
  {
    public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
      var thermalProfiles = value as List<double>;

      if (thermalProfiles == null)
      {
        return value;
      }
      else
      {
        //need on more space for left and right side end.
        const double scaledMax = 140;
        // Points are spaced over 140 units from x = 2, with y = 75 - t * 0.75, so 100 sits at the
        // top and 0 on the baseline. Example [25, 95, 95, 60, 60]: the step is 35, x runs 2 to
        // 142, and y is 56.25, 3.75, 3.75, 30, 30, with the line dropped to y 75 at both ends.
        double stepUnit = scaledMax / (thermalProfiles.Count - 1);

        PointCollection points = new PointCollection();
        points.Add(new Point(2, 75));
        double currentHorizontalPosition = 2;
        foreach (var profile in thermalProfiles)
        {
          points.Add(new Point(currentHorizontalPosition, 75 - profile / 100 * 75));
          currentHorizontalPosition = currentHorizontalPosition + stepUnit;
        }
        points.Add(new Point(currentHorizontalPosition - stepUnit, 75));
        return points;
      }
    }

    public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
      throw new NotImplementedException();
    }
  }
}
