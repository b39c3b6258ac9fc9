/*
 * Maps a well type name to a stroke brush for one-way WPF binding. Each listed QpcrWellType name
 * has its own static brush, and any other value gets black. A brush is frozen the first time it is
 * returned, so all converter instances and bindings share the same read-only brush objects.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media; 

using Agilent.AriaMx.Infrastructure;
using Agilent.AriaMx.ModelNew.PlateSetup;

namespace Agilent.AriaMx.Module.Templates
{
  internal class WellTypeStrokeConverter : IValueConverter
  {
    /// <summary>
    /// These are public static fields, so assigning one replaces the brush for every instance, and
    /// the new brush is frozen on its next use.
    /// </summary>
    public static Brush s_unknownStrokeBrush = ShareResources.GetBrush("#FF2D52A3");
    public static Brush s_standardStrokeBrush = ShareResources.GetBrush("#FFA1201C");
    public static Brush s_NTCStrokeBrush = ShareResources.GetBrush("#FF138B04");
    public static Brush s_blankStrokeBrush = ShareResources.GetBrush("#FFBCBCBC");
    public static Brush s_alleleABrush = ShareResources.GetBrush("#FF01A39F");
    public static Brush s_alleleBBrush = ShareResources.GetBrush("#FFA16700");
    public static Brush s_mixedBrush = ShareResources.GetBrush("#FF6E00AF");
    public static Brush s_bufferBrush = ShareResources.GetBrush("#FF7A7777");
    public static Brush s_calibratorBrush = ShareResources.GetBrush("#FFBA3FB0");
    public static Brush s_NACBrush = ShareResources.GetBrush("#FFB24900");
    public static Brush s_noRTBrush = ShareResources.GetBrush("#FFA39D03");
    /// <summary>
    /// Brushes.Black is already frozen, so its IsFrozen check in Convert never calls Freeze.
    /// </summary>
    public static Brush s_blackBrush = Brushes.Black;


    /// <summary>
    /// Compares the value against each QpcrWellType Name in turn with ordinal, case-sensitive
    /// string equality and returns the brush of the first match, so a name differing only in letter
    /// case falls through to black.
    /// </summary>
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
      string wellType = value as string;

      if (wellType == QpcrWellType.UNKNOWN.Name)
      {
        // Freezing makes the brush immutable, which lets one instance be shared by many bindings
        // and across threads.
        if (!s_unknownStrokeBrush.IsFrozen)
        {
          s_unknownStrokeBrush.Freeze();
        }

        return s_unknownStrokeBrush;
      }
      else if (wellType == QpcrWellType.STANDARD.Name)
      {
        if (!s_standardStrokeBrush.IsFrozen)
        {
          s_standardStrokeBrush.Freeze();
        }

        return s_standardStrokeBrush;
      }
      else if (wellType == QpcrWellType.NTC.Name)
      {
        if (!s_NTCStrokeBrush.IsFrozen)
        {
          s_NTCStrokeBrush.Freeze();
        }

        return s_NTCStrokeBrush;
      }
      else if (wellType == QpcrWellType.BLANK.Name)
      {
        if (!s_blankStrokeBrush.IsFrozen)
        {
          s_blankStrokeBrush.Freeze();
        }

        return s_blankStrokeBrush;
      }
      else if (wellType == QpcrWellType.ALLELE_A_POSITIVE_CONTROL.Name)
      {
        if (!s_alleleABrush.IsFrozen)
        {
          s_alleleABrush.Freeze();
        }

        return s_alleleABrush;
      }
      else if (wellType == QpcrWellType.ALLELE_B_POSITIVE_CONTROL.Name)
      {
        if (!s_alleleBBrush.IsFrozen)
        {
          s_alleleBBrush.Freeze();
        }
        return s_alleleBBrush;
      }
      else if (wellType == QpcrWellType.MIXED_POSITIVE_CONTROL.Name)
      {
        if (!s_mixedBrush.IsFrozen)
        {
          s_mixedBrush.Freeze();
        }

        return s_mixedBrush;
      }
      else if (wellType == QpcrWellType.BUFFER.Name)
      {
        if (!s_bufferBrush.IsFrozen)
        {
          s_bufferBrush.Freeze();
        }

        return s_bufferBrush;
      }
      else if (wellType == QpcrWellType.CALIBRATOR.Name)
      {
        if (!s_calibratorBrush.IsFrozen)
        {
          s_calibratorBrush.Freeze();
        }

        return s_calibratorBrush;
      }
      else if (wellType == QpcrWellType.NAC.Name)
      {
        if (!s_NACBrush.IsFrozen)
        {
          s_NACBrush.Freeze();
        }

        return s_NACBrush;
      }
      else if (wellType == QpcrWellType.NO_RT.Name)
      {
        if (!s_noRTBrush.IsFrozen)
        {
          s_noRTBrush.Freeze();
        }

        return s_noRTBrush;
      }
      else
      {
        // Reached for unmatched names and for null or non-string values, since value as string
        // yields null for anything that is not a string.
        if (!s_blackBrush.IsFrozen)
        {
          s_blackBrush.Freeze();
        }
        return s_blackBrush;
      }
    }
    /// <summary>
    /// Converting back is not supported, so bindings using this converter must be one-way.
    /// </summary>
    public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
      throw new NotImplementedException();
    }

  }
}
