/*
 * Builds the text for an asset's QR code from the configured template
 * Model.Instance.Config.QRCodeString and then appends ";" and the tracker id. Ordinary characters
 * are copied as they are. "$$" gives "$", and "$L$" gives a line break, or a space when insertLF
 * is false. "$X$" or "$X:n$" inserts an asset field, where X is N, M, T or S, cut to 256 or n
 * characters. Any other "$" sequence is dropped up to and including its next "$".
 */
using System;
using System.Windows;
using ElneRel.SmartDispo.BusinessObjects;

namespace WPF_Smart
{
	class QRStringParser
	{
		/// <summary>
		/// The codes map to N name, M manufacturer, T type name and S identifier. A missing
		/// AssetType or Identifier, or an unknown code, gives "".
		/// </summary>
		static string GetString(Asset asset, string typ, int num)
		{
			switch (typ)
			{
				case "N":
					{
						string s = asset.Name;
						return s.Length <= num ? s : s.Substring(0, num);
					}
				case "M":
					{
						string s = "";
						if (asset.AssetType != null)
							s = asset.AssetType.Manufacturer;
						return s.Length <= num ? s : s.Substring(0, num);
					}
				case "T":
					{
						string s = "";
						if (asset.AssetType != null)
							s = asset.AssetType.Name;
						return s.Length <= num ? s : s.Substring(0, num);
					}
				case "S":
					{
						string s = "";
						if (asset.Identifier != null)
							s = asset.Identifier;
						return s.Length <= num ? s : s.Substring(0, num);
					}
			}
			return "";
		}

		public static string createQRString(Asset asset, string trackerid, bool insertLF = true)
		{
			string tmpl = Model.Instance.Config.QRCodeString;
			string s = "";
			while (tmpl.Length > 0)
			{
				if (tmpl.Substring(0, 1) != "$")
				{
					s += tmpl.Substring(0, 1);
					tmpl = tmpl.Substring(1);
					continue;
				}
				if (tmpl.StartsWith("$$", StringComparison.Ordinal))
				{
					s += "$";
					tmpl = tmpl.Substring(2);
					continue;
				}
				if (tmpl.StartsWith("$L$", StringComparison.Ordinal))
				{
					if (insertLF)
						s += Environment.NewLine;
					else
						s += " ";
					tmpl = tmpl.Substring(3);
					continue;
				}
				// A lone $ at the very end of the template yields an empty field code.
				string sTyp = tmpl.Length > 1 ? tmpl.Substring(1, 1) : "";
				// The length check keeps Substring(2, 1) in range for short tails such as "$N".
				if (tmpl.Length > 2 && "NMTS".IndexOf(sTyp) >= 0)
				{
					if (tmpl.Substring(2, 1) == "$")
					{
						tmpl = tmpl.Substring(3);
						s += GetString(asset, sTyp, 256);
						continue;
					}
					else if (tmpl.Substring(2, 1) == ":")
					{
						int p = 3;
						bool done = false;
						string sNum = "";
						// For "$N:12$x", the digits "12" are collected, and the "$" at index 5
						// sets done. The loop's ++p then moves p to 6, so the closing "$" is
						// consumed as well.
						for (; p < tmpl.Length && !done; ++p)
						{
							string sNext = tmpl.Substring(p, 1);
							if ("0123456789".IndexOf(sNext) >= 0)
								sNum += sNext;
							else if (sNext == "$")
								done = true;
							else
								break;
						}
						if (done)
						{
							int num = 0;
							// An empty or zero count, as in "$N:$" or "$N:0$", is treated as bad
							// format.
							if (int.TryParse(sNum, out num) && num > 0)
							{
								tmpl = tmpl.Substring(p);
								s += GetString(asset, sTyp, num);
								continue;
							}
						}
					}
				}
				// bad format: next element
				tmpl = tmpl.Substring(1);
				while (tmpl.Length > 0)
				{
					string sNext = tmpl.Substring(0, 1);
					tmpl = tmpl.Substring(1);
					if (sNext == "$")
						break;
				}
			}
			// The tracker id is always appended, even if the template is empty.
			s = s + ";" + trackerid;
			return s;
		}

		public QRStringParser()
		{
		}
	}
}
