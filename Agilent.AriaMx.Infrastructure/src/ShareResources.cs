namespace Agilent.AriaMx.Infrastructure
{
	using System;
	using System.Collections.Generic;
	using System.Windows.Media;

	using Agilent.AriaMx.ModelNew.PlateSetup;

	/// <summary>
	/// Helper class to cache certain resources which are expensive to create, but might be required multiple times.
	/// </summary>
	public static class ShareResources
	{
		#region Members

		/// <summary>
		/// The caches are plain Dictionaries with no locking, so they are meant for use from one
		/// thread. Frozen brushes can be shared across threads.
		/// </summary>
		private static Dictionary<string, Color> s_colors = new Dictionary<string, Color>();
		private static Dictionary<string, Brush> s_frozenBrushes = new Dictionary<string, Brush>();
		private static Dictionary<Color, Brush> s_frozenBrushesByColors = new Dictionary<Color, Brush>();

		private static readonly SolidColorBrush[] m_knownBrushes = new SolidColorBrush[]
			{
				Brushes.Orange,
				Brushes.Navy,
				Brushes.Aquamarine,
				Brushes.HotPink,
				Brushes.DarkViolet,
				Brushes.LightSlateGray,
				Brushes.DarkGoldenrod,
				Brushes.PaleGreen
			};
		#endregion

		#region Methods
		/// <summary>
		/// Returns a simple <see cref="SolidColorBrush"/> for the corresponding color.
		/// </summary>
		/// <param name="value">
		/// color string
		/// </param>
		/// <returns>
		/// Frozen SolidColorBrush
		/// </returns>
		public static Brush GetBrush(string value)
		{
			if (!s_frozenBrushes.ContainsKey(value))
			{
				Brush brush = new SolidColorBrush(GetColor(value));

				brush.Freeze();
				s_frozenBrushes.Add(value, brush);
			}

			return s_frozenBrushes[value];
		}

		/// <summary>
		/// Returns a simple <see cref="SolidColorBrush"/> for the given <see cref="Color"/>.
		/// </summary>
		/// <param name="color">
		/// <see cref="Color"/>
		/// </param>
		/// <returns>
		/// Frozen SolidColorBrush
		/// </returns>
		public static Brush GetBrush(Color color)
		{
			if (!s_frozenBrushesByColors.ContainsKey(color))
			{
				Brush brush = new SolidColorBrush(color);

				brush.Freeze();
				s_frozenBrushesByColors.Add(color, brush);
			}

			return s_frozenBrushesByColors[color];
		}


		/// <summary>
		/// Returns a simple <see cref="Brush"/> for the given well type.
		/// </summary>
		/// <param name="wellType">
		/// Well type 
		/// </param>
		/// <returns>
		/// Frozen SolidColorBrush
		/// </returns>
		public static Brush GetBrushByWellType(string wellType)
		{
			// Well type names share the s_frozenBrushes cache with colour strings, so a well type
			// name equal to a colour string would receive that colour's brush.
			if (!s_frozenBrushes.ContainsKey(wellType))
			{
				s_frozenBrushes.Add(wellType, GetBrush(GetWellTypeColorString(wellType)));
			}

			return s_frozenBrushes[wellType];
		}

		/// <summary>
		/// Retruns a simple color for the given <see cref="string"/> value.
		/// </summary>
		/// <param name="value">
		/// Color string
		/// </param>
		/// <returns>
		/// <see cref="Color"/>
		/// </returns>
		public static Color GetColor(string value)
		{
			if (!s_colors.ContainsKey(value))
			{
				// Throws for a string ColorConverter cannot parse, and nothing is cached then.
				s_colors.Add(value, (Color)ColorConverter.ConvertFromString(value));
			}

			return s_colors[value];
		}

		/// <summary>
		/// Returns color string for the given well type.
		/// </summary>
		/// <param name="wellType">
		/// SampleType
		/// </param>
		/// <returns>
		/// color string
		/// </returns>
		private static string GetWellTypeColorString(string wellType)
		{
			if (wellType == QpcrWellType.UNKNOWN.Name)
			{
				return "#FF3260C6";
			}
			else if (wellType == QpcrWellType.STANDARD.Name)
			{
				return "#FFC23939";
			}
			else if (wellType == QpcrWellType.NTC.Name)
			{
				return "#FF2CB618";
			}
			else if (wellType == QpcrWellType.BLANK.Name)
			{
				return "#FFF5F5F5";
			}
			else if (wellType == QpcrWellType.ALLELE_A_POSITIVE_CONTROL.Name)
			{
				return "#FF38B6B3";
			}
			else if (wellType == QpcrWellType.ALLELE_B_POSITIVE_CONTROL.Name)
			{
				return "#FFDEB670";
			}
			else if (wellType == QpcrWellType.MIXED_POSITIVE_CONTROL.Name)
			{
				return "#FF9F4ED0";
			}
			else if (wellType == QpcrWellType.BUFFER.Name)
			{
				return "#FF999999";
			}
			else if (wellType == QpcrWellType.CALIBRATOR.Name)
			{
				return "#FFD45DC5";
			}
			else if (wellType == QpcrWellType.NAC.Name)
			{
				return "#FFCC844F";
			}
			else if (wellType == QpcrWellType.NO_RT.Name)
			{
				return "#FFA3A502";
			}
			else if (wellType == QpcrWellType.NOT_IN_USE.Name)
			{
				return "#FFA3A502";
			}
			else if (wellType == String.Empty)
			{
				return "#FFA3A502";
			}

			// An unrecognised well type yields null, which makes GetBrush fail on the dictionary
			// lookup.
			return null;
		}

		/// <summary>
		/// Gets the Default Data Series Brush for the given index.
		/// </summary>
		/// <param name="index">Index</param>
		/// <returns>Returns Brush color</returns>
		public static string GetDefaultDataSeriesBrush(int index)
		{
			// Indexes past the eight known brushes all get the same red. A negative index throws.
			if (index < m_knownBrushes.Length)
			{
				return m_knownBrushes[index].ToString();
			}

			return "#FF0000";
		}

		#endregion
	}
}
