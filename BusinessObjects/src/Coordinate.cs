using System;
using System.Globalization;

namespace ElneRel.SmartDispo.BusinessObjects
{
	/// <summary>
	/// A WGS84 position: X is the longitude, Y the latitude, both in decimal degrees.
	/// </summary>
	public class Coordinate
	{
		public Coordinate(double longitude, double latitude)
		{
			X = longitude;
			Y = latitude;
		}

		public double X { get; set; }

		public double Y { get; set; }

		/// <summary>
		/// Inside the value ranges and not the point 0/0, which the stored objects use for "no
		/// position known".
		/// </summary>
		public bool Valid
		{
			get { return Math.Abs(Y) <= 90 && Math.Abs(X) <= 180 && !(X == 0 && Y == 0); }
		}

		/// <summary>
		/// "latitude, longitude"; local uses the current culture's decimal separator, with a
		/// semicolon between the two when that separator is a comma.
		/// </summary>
		public string Str(bool local)
		{
			CultureInfo ci = local ? CultureInfo.CurrentCulture : CultureInfo.InvariantCulture;
			string separator = ci.NumberFormat.NumberDecimalSeparator == "," ? "; " : ", ";
			return Y.ToString("0.000000", ci) + separator + X.ToString("0.000000", ci);
		}

		/// <summary>
		/// The text a user reads and types: latitude first, then longitude. The setter takes
		/// "48.1, 11.5", "48,1; 11,5" or "48.1 11.5" and throws a FormatException on other text.
		/// </summary>
		public string DisplayCoord
		{
			get { return Str(false); }
			set
			{
				string text = (value ?? "").Trim();
				string[] parts = text.Split(';');
				if (parts.Length != 2)
					parts = text.Split(',');
				if (parts.Length != 2)
					parts = text.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
				double latitude, longitude;
				if (parts.Length != 2 || !ParseDegrees(parts[0], out latitude) || !ParseDegrees(parts[1], out longitude)
					|| Math.Abs(latitude) > 90 || Math.Abs(longitude) > 180)
					throw new FormatException("Keine gültige Koordinate: " + value);
				Y = latitude;
				X = longitude;
			}
		}

		static bool ParseDegrees(string text, out double degrees)
		{
			return double.TryParse(text.Trim().Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out degrees);
		}
	}
}
