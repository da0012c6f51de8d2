/*
 * Converts value strings, kept in invariant culture, to and from int, uint, float and double, and
 * turns them into display text and back according to an item's properties (DataType, Format,
 * MaxLength, MinValue, MaxValue, Items, PasswordChar). Format entries are picked per array index
 * through Parsing.getValFromTokenString and may name a Unit from a PmDataView, whose FromSI scales
 * stored values for display while ToSI scales typed input back. Instance methods use the view
 * given to the constructor; the static entry points share StaticPmDataView.
 * WritePmDataItemsToObject copies item values onto matching members by reflection.
 */
using System;
using System.Text;
using System.Collections;
using System.Reflection;
using System.Globalization;
using de.dordato.util;

namespace de.dordato.pm.core
{
	/// <summary>
	/// PmConversion is a conversion class that is used to convert strings to 
	/// certain numeral types.
	/// </summary>
	public class PmConversion
	{
		/// <summary>
		/// View passed to every instance formatting and parsing call. GetFormattedValue reads
		/// members of it directly, so it must be set there, while the formatting paths also accept
		/// null.
		/// </summary>
		private PmDataView pmDataView = null;

		/// <summary>
		/// Backing field of StaticPmDataView, one value shared by every static caller that does not
		/// pass its own view.
		/// </summary>
		static PmDataView _StaticPmDataView = null;

		/// <summary>
		/// The view may be null; formatting then builds units from the format text alone, and
		/// parsing ignores units.
		/// </summary>
		public PmConversion (PmDataView pmDataView)
		{
			this.pmDataView = pmDataView;
		}

		public void DeInit()
		{
			// Afterwards the instance behaves as if built with a null view, and GetFormattedValue
			// can no longer be used because it reads the view's members.
			pmDataView = null;
		}
	
		public static PmDataView StaticPmDataView
		{
			get{return _StaticPmDataView;}
			set{_StaticPmDataView = value;}
		}

		public static event EventHandler ConversionErrorNaN;

		// int conversion

		public static int ToInt(string sValue)
		{
			// Null, empty or whitespace-only text gives 0 rather than an error. Other text goes to
			// int.Parse with the invariant format and the default integer style, so " -42 "
			// parses, while "1.5" or "1,000" throw FormatException and values beyond int range
			// throw OverflowException.
			if (sValue != null && sValue.Trim().Length>0)
			{
				return int.Parse(sValue, NumberFormatInfo.InvariantInfo);
			}
			return 0;
		}

		public static int[] ToIntArray(string[] saValues)
		{
			// Only the first element is tested for emptiness: {"", "3"} gives an empty array,
			// while {"3", ""} gives {3, 0} because ToInt maps the blank later element to 0. A null
			// array throws on Length.
			if (saValues.Length<1 || saValues[0].Length<1)
			{
				return new int[0];
			}
			int[] a = new int[saValues.Length];
			for (int i=0; i<a.Length; i++)
			{
				a[i] = PmConversion.ToInt(saValues[i]);
			}
			return a;
		}

		public static int[] ToIntArray(string sValues)
		{
			// Semicolon is the default separator for the list overloads in this class.
			return ToIntArray(sValues, ';');
		}

		public static int[] ToIntArray(string sValues, char chSeparator)
		{
			string[] saValues = Parsing.getStringsFromTokenString(sValues, chSeparator);
			if (saValues.Length<1 || saValues[0].Length<1)
			{
				return new int[0];
			}
			int[] a = new int[saValues.Length];
			for (int i=0; i<a.Length; i++)
			{
				// Unlike the string[] overload, each token goes straight to int.Parse, so an empty
				// or whitespace token after the first throws FormatException instead of becoming
				// 0.
				a[i] = int.Parse(saValues[i], NumberFormatInfo.InvariantInfo);
			}
			return a;
		}

		public static string[] ToStringArray(ArrayList al)
		{
			// int and float elements get invariant text. Every other element, including double,
			// falls back to object.ToString, which uses the current culture for numbers. A null
			// element throws NullReferenceException.
			string[] sa = new string[al.Count];
			for (int i=0; i<sa.Length; i++)
			{
				object o = al[i];
				if (o is int)
				{
					sa[i] = ToString((int)o);
				} 
				else if (o is float)
				{
					sa[i] = ToString((float)o);
				}
				else
				{
					sa[i] = o.ToString();
				}
			}
			return sa;
		}

		public static string ToString(int nValue)
		{
			return nValue.ToString(NumberFormatInfo.InvariantInfo);
		}

		/// <summary>
		/// Converts array to string (with ';' as delimiter)
		/// </summary>
		public static string ToString(int[] naValues)
		{
			// Each value is followed by ';', the last one too: {1, 2} gives "1;2;", and an empty
			// array gives "".
			string ret = "";
			foreach (int i in naValues)
				ret += ToString(i) + ";";
			return ret;
		}

		public static uint ToUInt(string sValue)
		{
			// Same rules as ToInt. Negative text such as "-1" throws OverflowException, since uint
			// has no negative range.
			if (sValue != null && sValue.Trim().Length>0)
			{
				return uint.Parse(sValue, NumberFormatInfo.InvariantInfo);
			}
			return 0;
		}

		public static string ToString(uint nValue)
		{
			return nValue.ToString(NumberFormatInfo.InvariantInfo);
		}

		// float conversion

		public static float ToFloat(string sValue)
		{
			if (sValue != null && sValue.Trim().Length>0)
			{
				// Commas become dots first, so "1,5" reads as 1.5, but text with both, such as
				// "1,000.5", becomes "1.000.5" and fails. NumberStyles.Float allows surrounding
				// whitespace, a sign, one decimal point and an exponent, but no group separators.
				sValue = sValue.Replace(',', '.');
				float fValue;
				if (float.TryParse(sValue, NumberStyles.Float, NumberFormatInfo.InvariantInfo, out fValue))
				{
					// The invariant NaN symbol parses successfully, so the text "NaN" reaches this
					// test. It is reported through ConversionErrorNaN when a handler listens and
					// treated as a format error otherwise. Infinity passes through unchanged.
					if (float.IsNaN(fValue))
					{
						if (ConversionErrorNaN != null)
						{
							de.dordato.winforms.WinFormUtils.FireEventSynchronized(ConversionErrorNaN, typeof(PmConversion), EventArgs.Empty);
							return fValue;
						}
						else
						{
							throw new FormatException("Could not convert to float value: " + sValue);
						}
					}
					return fValue; 
				}
				else
				{
					throw new FormatException("Could not convert to float value: " + sValue);
				}
			}
			// Null or blank input yields 0, as in ToInt.
			return 0.0f;
		}

		public static float[] ToFloatArray(string[] saValues)
		{
			// Same first-element rule as ToIntArray(string[]). Later elements go through ToFloat,
			// so blank ones become 0 and NaN follows the event rules.
			if (saValues.Length<1 || saValues[0].Length<1)
			{
				return new float[0];
			}
			float[] a = new float[saValues.Length];
			for (int i=0; i<a.Length; i++)
			{
				a[i] = PmConversion.ToFloat(saValues[i]);
			}
			return a;
		}

		public static float[] ToFloatArray(string sValues)
		{
			return ToFloatArray(sValues, ';');
		}

		public static float[] ToFloatArray(string sValues, char chSeparator)
		{
			string[] saValues = Parsing.getStringsFromTokenString(sValues, chSeparator);
			if (saValues.Length<1 || saValues[0].Length<1)
			{
				return new float[0];
			}
			float[] a = new float[saValues.Length];
			for (int i=0; i<a.Length; i++)
			{
				// Here the tokens do pass through ToFloat, so a blank later token gives 0, whereas
				// the int version throws.
				a[i] = PmConversion.ToFloat(saValues[i]);
			}
			return a;
		}

		public static string ToString(float fValue)
		{
			// Invariant formatting uses '.' as the decimal separator, so the text reads back
			// through ToFloat whatever the current culture.
			return fValue.ToString(NumberFormatInfo.InvariantInfo);
		}

		public static string ToString(float[] faValues)
		{
			// Same layout as the int version: every value is followed by ';', including the last.
			string ret = "";
			foreach (float f in faValues)
				ret += ToString(f) + ";";
			return ret;
		}

		// double conversion

		public static double ToDouble(string sValue)
		{
			if (sValue != null && sValue.Trim().Length>0)
			{
				// Mirrors ToFloat, including comma replacement and NaN handling, but keeps double
				// precision.
				sValue = sValue.Replace(',', '.');
				double dValue;
				if (double.TryParse(sValue, NumberStyles.Float, NumberFormatInfo.InvariantInfo, out dValue))
				{
					if (double.IsNaN(dValue))
					{
						if (ConversionErrorNaN != null)
						{
							de.dordato.winforms.WinFormUtils.FireEventSynchronized(ConversionErrorNaN, typeof(PmConversion), EventArgs.Empty);
							return dValue;
						}
						else
						{
							throw new FormatException("Could not convert to double value: " + sValue);
						}
					}
					return dValue; 
				}
				else
				{
					throw new FormatException("Could not convert to double value: " + sValue);
				}

			}
			return 0.0;
		}

		public static double[] ToDoubleArray(string[] saValues)
		{
			if (saValues.Length<1 || saValues[0].Length<1)
			{
				return new double[0];
			}
			double[] a = new double[saValues.Length];
			for (int i=0; i<a.Length; i++)
			{
				a[i] = double.Parse(saValues[i].Replace(',', '.'), NumberStyles.Float, NumberFormatInfo.InvariantInfo);
			}
			return a;
		}

		public static double[] ToDoubleArray(string sValues)
		{
			// Always splits on ';'; doubles have no overload with a custom separator.
			string[] saValues = Parsing.getStringsFromTokenString(sValues, ';');
			if (saValues.Length<1 || saValues[0].Length<1)
			{
				return new double[0];
			}
			double[] a = new double[saValues.Length];
			for (int i=0; i<a.Length; i++)
			{
				a[i] = double.Parse(saValues[i].Replace(',', '.'), NumberStyles.Float, NumberFormatInfo.InvariantInfo);
			}
			return a;
		}

		public static string ToString(double dValue)
		{
			return dValue.ToString(NumberFormatInfo.InvariantInfo);
		}

		public static string ToString(double[] faValues)
		{
			string ret = "";
			foreach (double f in faValues)
				ret += ToString(f) + ";";
			return ret;
		}

		/// <summary>
		/// checks, wheter a value is valid. Is default-implementation, which should be 
		/// inherited to aspect-oriented dataviews
		/// </summary>
		public static string CheckValue(string sValue, int nIdx, NameValueList properties)
		{
			// DataType is compared case-sensitively against "String", "int", "float" and "double";
			// any other value throws FormatException. For MaxLength, MinValue and MaxValue, the
			// entry that Parsing.getValFromTokenString returns for nIdx applies, so array elements
			// can carry different limits. On success the value comes back normalized to invariant
			// text.
			string sDataType = properties.GetProperty("DataType", "String"); // default as in PmNodeDataItem
			if (sDataType == "String")
			{
				string sLength = properties.GetProperty("MaxLength", null);
				if (sLength != null)
				{
					string sL = Parsing.getValFromTokenString(sLength, nIdx);
					// An empty entry for this index means no length limit, even when MaxLength is
					// set.
					if (sL!="")
					{
						int nL = PmConversion.ToInt(sL);
						// The limit is inclusive: with a limit of 4, "abcd" passes and "abcde"
						// throws. A null sValue throws NullReferenceException here.
						if (sValue.Length > nL)
						{
							throw new FormatException("String is too long" + System.Environment.NewLine + "PmConversion.CheckValue(" + sValue + "," + nIdx + "," + properties);
						}
					}
				}
				return sValue;
			}
			else if (sDataType == "int")
			{
				// Blank input becomes 0 through ToInt and is then checked against the bounds like
				// any other value.
				int nValue = PmConversion.ToInt(sValue);
				string sMinValue = Parsing.getValFromTokenString(properties.GetProperty("MinValue", ""), nIdx);
				if (sMinValue != "")
				{
					int nMinValue = PmConversion.ToInt(sMinValue);
					// Both bounds are inclusive. The message carries the value, the index and the
					// property list, so the failing rule can be traced.
					if (nValue < nMinValue)
					{
						throw new FormatException("Set value lower than MinValue" + System.Environment.NewLine + "PmConversion.CheckValue(" + sValue + "," + nIdx + "," + properties);
					}
				}
				string sMaxValue = Parsing.getValFromTokenString(properties.GetProperty("MaxValue", ""), nIdx);
				if (sMaxValue != "")
				{
					int nMaxValue = PmConversion.ToInt(sMaxValue);
					if (nValue > nMaxValue)
					{
						throw new FormatException("Set value higher than MaxValue" + System.Environment.NewLine + "PmConversion.CheckValue(" + sValue + "," + nIdx + "," + properties);
					}
				}
				// Returns the parsed number, not the input, so " 007 " comes back as "7".
				return nValue.ToString(NumberFormatInfo.InvariantInfo);
			}
			else if (sDataType == "float")
			{
				// Dots and commas are collapsed first, so only the last separator stays decimal:
				// "1.234,5" becomes "1234.5" before ToFloat. The bounds go to ToFloat directly,
				// where a comma is read as a decimal point.
				float fValue = PmConversion.ToFloat(RemoveCommasFromFloatString(sValue));
				string sMinValue = Parsing.getValFromTokenString(properties.GetProperty("MinValue", ""), nIdx);
				if (sMinValue != "")
				{
					float fMinValue = PmConversion.ToFloat(sMinValue);
					if (fValue < fMinValue)
					{
						throw new FormatException("Set value lower than MinValue" + System.Environment.NewLine + "PmConversion.CheckValue(" + sValue + "," + nIdx + "," + properties);
					}
				}
				string sMaxValue = Parsing.getValFromTokenString(properties.GetProperty("MaxValue", ""), nIdx);
				if (sMaxValue != "")
				{
					float fMaxValue = PmConversion.ToFloat(sMaxValue);
					if (fValue > fMaxValue)
					{
						throw new FormatException("Set value higher than MaxValue" + System.Environment.NewLine + "PmConversion.CheckValue(" + sValue + "," + nIdx + "," + properties);
					}
				}
				// The result drops the input's own formatting: "1,50" comes back as "1.5".
				return fValue.ToString(NumberFormatInfo.InvariantInfo);
			}
			else if (sDataType == "double")
			{
				// Same steps as the float branch, with double precision.
				double dValue = PmConversion.ToDouble(RemoveCommasFromFloatString(sValue));
				string sMinValue = Parsing.getValFromTokenString(properties.GetProperty("MinValue", ""), nIdx);
				if (sMinValue != "")
				{
					double dMinValue = PmConversion.ToDouble(sMinValue);
					if (dValue < dMinValue)
					{
						throw new FormatException("Set value lower than MinValue" + System.Environment.NewLine + "PmConversion.CheckValue(" + sValue + "," + nIdx + "," + properties);
					}
				}
				string sMaxValue = Parsing.getValFromTokenString(properties.GetProperty("MaxValue", ""), nIdx);
				if (sMaxValue != "")
				{
					double dMaxValue = PmConversion.ToDouble(sMaxValue);
					if (dValue > dMaxValue)
					{
						throw new FormatException("Set value higher than MaxValue" + System.Environment.NewLine + "PmConversion.CheckValue(" + sValue + "," + nIdx + "," + properties);
					}
				}
				return dValue.ToString(NumberFormatInfo.InvariantInfo);
			}
			else
				throw new FormatException("PmConversion.CheckValue(" + sValue + "," + nIdx + "," + properties);
		}

		/// <summary>
		/// Convert string value into formatted string.
		/// </summary>
		public string ToFormattedString(string sValue, int nIdx, NameValueList properties)
		{
			// Uses this instance's view, which may be null.
			return ToFormattedStringStatic(pmDataView, sValue, nIdx, properties);
		}

		/// <summary>
		/// Convert float to formatted string. Added due to decimal separator problems in decimal view of devicepilot.
		/// </summary>
		public string ToFormattedString(float fValue, string sFormat)
		{
			// Builds a property list holding only DataType float and the given Format, so the
			// float branch of ToFormattedStringStatic handles the value. nIdx 0 selects the
			// format's first entry.
			NameValueList properties = new NameValueList(new string[][] {
														 new string[] { "DataType", "float" }, 
														 new string[] { "Format", sFormat } });
			// The float is first written as invariant text and parsed back by ToFloat inside the
			// formatter, so no culture-dependent separator enters the path.
			return ToFormattedStringStatic(pmDataView, ToString(fValue), 0, properties);
		}

		public static string ToFormattedStringStatic(string sValue, int nIdx, NameValueList properties)
		{
			// Static callers format with the shared StaticPmDataView.
			return ToFormattedStringStatic(StaticPmDataView, sValue, nIdx, properties);
		}

		public static string ToDecimalString(float fValue, int nFraction)
		{
			// Builds a custom format of "0." followed by nFraction zeros: nFraction 2 gives
			// "0.00", so 3.14159 becomes "3.14" with an invariant '.'. A zero or negative
			// nFraction adds no zeros.
			StringBuilder sb = new StringBuilder("0.");
			for (int i=0; i<nFraction; i++)
			{
				sb.Append('0');
			}
			return fValue.ToString(sb.ToString(), NumberFormatInfo.InvariantInfo);
		}

		public static string ToDecimalString(double dValue, int nFraction)
		{
			// Same pattern as the float overload, applied to a double.
			StringBuilder sb = new StringBuilder("0.");
			for (int i=0; i<nFraction; i++)
			{
				sb.Append('0');
			}
			return dValue.ToString(sb.ToString(), NumberFormatInfo.InvariantInfo);
		}

		/// <summary>
		/// Convert string value into formatted string.
		/// </summary>
		static string ToFormattedStringStatic(PmDataView pmDataView, string sValue, int nIdx, NameValueList properties)
		{
			// The indexer is used here, not GetProperty with a default, so an item without
			// DataType, or with "String" or any unknown type, reaches the last branch and comes
			// back unchanged.
			string sDataType = properties["DataType"];
			if (sDataType == "int")
			{
				int nValue = PmConversion.ToInt(sValue);
				// Without Format the int is just rewritten as invariant text. With it, the entry
				// for nIdx chooses one of three layouts: "%<n>B" binary, "%<n>H" hex, or a unit
				// format "<unit>[.<fraction>]".
				string sFormat = properties.GetProperty("Format", null);
				if (sFormat != null)
				{
					sFormat = Parsing.getValFromTokenString(sFormat,nIdx);
					if (sFormat.StartsWith("%") && sFormat.EndsWith("B"))
					{
						// The digits between '%' and 'B' give the bit count. Text that ToInt
						// cannot parse leaves 32, and an empty count, as in "%B", becomes 0 and
						// yields an empty string.
						string sBinaryLength = sFormat.Substring(1, sFormat.Length - 2);
						int iBinaryLength = 32;
						try
						{
							iBinaryLength = ToInt(sBinaryLength);
						}
						catch {}
						// dx starts at the highest requested bit and walks down. With "%8B" and
						// value 5, dx runs 128, 64, ..., 1 and the result is "00000101"; a
						// negative value shows its low bits, so -1 gives "11111111".
						uint dx = 1u << (iBinaryLength - 1);
						string sResult = "";
						for (int i = 0; i < iBinaryLength; i++)
						{
							sResult += (nValue & dx) == 0 ? "0" : "1";
							dx >>= 1;
						}
						return sResult;
					}
					else if (sFormat.StartsWith("%") && sFormat.EndsWith("H"))
					{
						string hexLength = sFormat.Substring(1, sFormat.Length - 2);
						int iHexLength = 1;
						// int.TryParse sets iHexLength to 0 on failure, overriding the initial 1,
						// so "%H" yields "X0" and no padding. With "%4H", 255 gives "00FF" and -1
						// gives "FFFFFFFF".
						int.TryParse(hexLength, out iHexLength);
						string sResult = nValue.ToString("X" + iHexLength.ToString(), NumberFormatInfo.InvariantInfo);
						return sResult;
					}
					else
					{
						// check whether there are .fraction)
						int iDot = sFormat.IndexOf('.');
						string sDF = "F";
						string sF = "";
						int iFraction = 0;
						if (iDot >= 0)
						{
							// Text before the dot names the unit and text after it gives the
							// decimals: "mm.2" means unit "mm" with 2 decimals.
							string sUnit = sFormat.Substring(0, iDot);
							Unit unit;
							if (pmDataView != null)
							{
								unit = pmDataView.GetCurrentUnit(sUnit);
							}
							else
							{
								// Without a view a Unit is built from the format text, so unit is
								// not null on this path. Only a view whose GetCurrentUnit returns
								// null reaches the branch that prints the raw unit text.
								unit = new Unit(sUnit, sUnit, 0, 1);
							}
							sF = sFormat.Substring(iDot + 1);
							if (sF.Length > 0)
							{
								// Non-numeric decimals leave iFraction at 0, because TryParse
								// writes 0 on failure.
								int.TryParse(sF, out iFraction);
							}
							// With a dot format the int value is read as float text, so the output
							// may carry decimals.
							float fValue = PmConversion.ToFloat(sValue);
							if (unit!=null)
							{
								// The unit's FractionChange shifts the requested decimals and the
								// sum is clamped at 0: "mm.2" with FractionChange 1 gives "F3",
								// and with FractionChange -3 it gives "F0".
								int iFracX = Math.Max(0, iFraction + unit.FractionChange);
								string sFracX = sDF + iFracX.ToString();
								// The result is the value converted by FromSI, fixed-point
								// formatted, with UnitID appended without a space.
								return unit.FromSI(fValue).ToString(sFracX, NumberFormatInfo.InvariantInfo) + unit.UnitID;
							}
							else
							{
								string sFracX = sDF + sF;
								// sF is used raw here. An empty fraction, as in "mm.", leaves
								// plain "F", which uses the invariant default of two decimals.
								return fValue.ToString(sFracX, NumberFormatInfo.InvariantInfo) + sUnit;
							}
						}
						else
						{
							// Without a dot the whole entry is the unit name, and only the unit's
							// FractionChange decides the decimals.
							string sUnit = sFormat;

							// check whether there is a unit
							Unit unit;
							if (pmDataView != null)
							{
								unit = pmDataView.GetCurrentUnit(sUnit);
							}
							else
							{
								unit = new Unit(sUnit, sUnit, 0, 1);
							}
							if (unit!=null)
							{
								int iFracX = Math.Max(0, unit.FractionChange);
								string sFracX = sDF + iFracX.ToString();
								return unit.FromSI(nValue).ToString(sFracX, NumberFormatInfo.InvariantInfo) + unit.UnitID;
							}
							else
							{
								string sValDF = "d";
								// Plain integer digits followed by the format text, so 42 with
								// "rpm" gives "42rpm".
								return nValue.ToString(sValDF, NumberFormatInfo.InvariantInfo) + sUnit;
							}
						}
					}
				}
				else
				{
					return PmConversion.ToString(nValue);
				}
			}
			else if (sDataType == "float")
			{
				// Float branch: like the int unit format, but without the binary and hex layouts,
				// and the fraction part may also choose a format letter.
				float fValue = PmConversion.ToFloat(sValue);
				string sFormat = properties.GetProperty("Format", null);
				if (sFormat != null)
				{
					sFormat = Parsing.getValFromTokenString(sFormat,nIdx);
					// check whether there are .fraction)
					int iDot = sFormat.IndexOf('.');
					string sDF = "F";
					string sF = "";
					int iFraction = 0;
					if (iDot >= 0)
					{
						string sUnit = sFormat.Substring(0, iDot);
						Unit unit;
						if (pmDataView != null)
						{
							unit = pmDataView.GetCurrentUnit(sUnit);
						}
						else
						{
							unit = new Unit(sUnit, sUnit, 0, 1);
						}
						sF = sFormat.Substring(iDot + 1);
						if (sF.Length > 0)
						{
							// A fraction that is not a number is read as a format letter plus
							// optional digits: "m.e3" gives "e" with 3 digits, and "m.G" gives "G"
							// with 0 digits. For other letters, sDF takes the letter while
							// iFraction stays 0.
							if (!int.TryParse(sF, out iFraction))
							{
								sDF = sF.Substring(0, 1);
								if (sDF == "g" || sDF == "G" || sDF == "e" || sDF == "E")
								{
									if (sF.Length > 1)
									{
										sF = sF.Substring(1);
										int.TryParse(sF, out iFraction);
									}
									else
									{
										sF = "";
									}
								}
							}
						}
						if (unit!=null)
						{
							int iFracX = Math.Max(0, iFraction + unit.FractionChange);
							// A non-negative DynamicPrecision replaces the computed digit count
							// entirely, ignoring both the format's fraction and FractionChange.
							if (unit.DynamicPrecision >= 0)
							{
								iFracX = unit.DynamicPrecision;
							}
							string sFracX = sDF + iFracX.ToString();
							return unit.FromSI(fValue).ToString(sFracX, NumberFormatInfo.InvariantInfo) + unit.UnitID;
						}
						else
						{
							// Here the raw sF follows the letter, so "m.3" gives "F3" and "m.e3"
							// gives "e3".
							string sFracX = sDF + sF;
							return fValue.ToString(sFracX, NumberFormatInfo.InvariantInfo) + sUnit;
						}
					}
					else
					{
						string sUnit = sFormat;

						// check whether there is a unit
						Unit unit;
						if (pmDataView != null)
						{
							unit = pmDataView.GetCurrentUnit(sUnit);
						}
						else
						{
							unit = new Unit(sUnit, sUnit, 0, 1);
						}
						if (unit != null)
						{
							// Without a dot no decimals are shown: fixed-point with 0 digits
							// rounds the value, and DynamicPrecision is not consulted.
							string sFracX = sDF + "0";
							return unit.FromSI(fValue).ToString(sFracX, NumberFormatInfo.InvariantInfo) + unit.UnitID;
						}
						else
						{
							string sValDF = sDF + "0";
							return fValue.ToString(sValDF, NumberFormatInfo.InvariantInfo) + sUnit;
						}
					}
				}
				else
				{
					// Without Format the float is written as invariant text.
					return PmConversion.ToString(fValue);
				}
			}
			else if (sDataType == "double")
			{
				// The double branch mirrors the float branch step for step, at double precision.
				double dValue = PmConversion.ToDouble(sValue);
				string sFormat = properties.GetProperty("Format", null);
				if (sFormat != null)
				{
					sFormat = Parsing.getValFromTokenString(sFormat,nIdx);
					// check whether there are .fraction)
					int iDot = sFormat.IndexOf('.');
					string sDF = "F";
					string sF = "";
					int iFraction = 0;
					if (iDot >= 0)
					{
						string sUnit = sFormat.Substring(0, iDot);
						Unit unit;
						if (pmDataView != null)
						{
							unit = pmDataView.GetCurrentUnit(sUnit);
						}
						else
						{
							unit = new Unit(sUnit, sUnit, 0, 1);
						}
						sF = sFormat.Substring(iDot + 1);
						if (sF.Length > 0)
						{
							if (!int.TryParse(sF, out iFraction))
							{
								sDF = sF.Substring(0, 1);
								if (sDF == "g" || sDF == "G" || sDF == "e" || sDF == "E")
								{
									if (sF.Length > 1)
									{
										sF = sF.Substring(1);
										int.TryParse(sF, out iFraction);
									}
									else
									{
										sF = "";
									}
								}
							}
						}
						if (unit!=null)
						{
							int iFracX = Math.Max(0, iFraction + unit.FractionChange);
							if (unit.DynamicPrecision >= 0)
							{
								iFracX = unit.DynamicPrecision;
							}
							string sFracX = sDF + iFracX.ToString();
							return unit.FromSI(dValue).ToString(sFracX, NumberFormatInfo.InvariantInfo) + unit.UnitID;
						}
						else
						{
							string sFracX = sDF + sF;
							return dValue.ToString(sFracX, NumberFormatInfo.InvariantInfo) + sUnit;
						}
					}
					else
					{
						string sUnit = sFormat;

						// check whether there is a unit
						Unit unit;
						if (pmDataView != null)
						{
							unit = pmDataView.GetCurrentUnit(sUnit);
						}
						else
						{
							unit = new Unit(sUnit, sUnit, 0, 1);
						}
						if (unit != null)
						{
							string sFracX = sDF + "0";
							return unit.FromSI(dValue).ToString(sFracX, NumberFormatInfo.InvariantInfo) + unit.UnitID;
						}
						else
						{
							string sValDF = sDF + "0";
							return dValue.ToString(sValDF, NumberFormatInfo.InvariantInfo) + sUnit;
						}
					}
				}
				else
				{
					return PmConversion.ToString(dValue);
				}
			}
			else
			{
				// Strings and unknown types are returned as given.
				return sValue;
			}


		}

		/// <summary>
		/// Convert formatted string into value.
		/// </summary>
		public string FromFormattedString(string sFormattedString, int nIdx, NameValueList properties)
		{
			// Reverse of ToFormattedString: turns user text back into stored invariant text, using
			// this instance's view for units.
			return FromFormattedStringStatic(pmDataView, sFormattedString, nIdx, properties);
		}

		public static string FromFormattedStringStatic(string sFormattedString, int nIdx, NameValueList properties)
		{
			// Static form relying on StaticPmDataView.
			return FromFormattedStringStatic(StaticPmDataView, sFormattedString, nIdx, properties);
		}

		/// <summary>
		/// Convert formatted string into value.
		/// </summary>
		public static string FromFormattedStringStatic(PmDataView pmDataView, string sFormattedString, int nIdx, NameValueList properties)
		{
			// Defaults to "String" like CheckValue, whereas the formatter reads DataType through
			// the indexer. Strings are only length-checked against the MaxLength entry for nIdx
			// and are returned unchanged.
			string sDataType = properties.GetProperty("DataType", "String"); // default as in PmNodeDataItem
			if (sDataType == "String")
			{
				string sLength = Parsing.getValFromTokenString(properties.GetProperty("MaxLength", ""), nIdx);
				if (sLength != null && sLength != "")
				{
					int nL = PmConversion.ToInt(sLength);
					if (sFormattedString.Length > nL)
					{
						// Inclusive limit. Unlike CheckValue's messages, this one carries no
						// context.
						throw new FormatException("String is too long");
					}
				}
				return sFormattedString;
			}
			else if (sDataType == "int")
			{
				string sFormat = properties.GetProperty("Format", null);
				if (sFormat != null)
				{
					sFormat = Parsing.getValFromTokenString(sFormat, nIdx);
					if (sFormat.StartsWith("%") && sFormat.EndsWith("B"))
					{
						// Binary text is read from the rightmost character, which is worth 1, and
						// the weight doubles each step. Only '1' adds, any other character counts
						// as 0: "101" gives 5, and the bit count in the format is not checked.
						int dx = 1;
						int nValue = 0;
						for (int i = 0; i < sFormattedString.Length; i++)
						{
							if (sFormattedString[sFormattedString.Length - 1 - i] == '1')
							{
								nValue += dx;
							}
							dx <<= 1;
						}
						return PmConversion.ToString(nValue);
					}
					else if (sFormat.StartsWith("%") && sFormat.EndsWith("H"))
					{
						// Reads back the hex text that "%<n>H" shows, so "00FF" gives 255 and
						// "FFFFFFFF" gives -1.
						int nValue = int.Parse(sFormattedString, NumberStyles.HexNumber, NumberFormatInfo.InvariantInfo);
						// The number is stored back as decimal text. The hex digits may carry
						// surrounding whitespace, but int.Parse rejects a "0x" prefix with
						// FormatException.
						return PmConversion.ToString(nValue);
					}
					else
					{
						// check whether there are .fraction)
						int iDot = sFormat.IndexOf('.');
						if (iDot >= 0)
						{
							string sUnitID = sFormat.Substring(0, iDot);
							Unit unit;
							// Parsing has no fallback Unit: without a view, unit stays null and
							// only a literal suffix equal to the format's unit name is stripped.
							if (pmDataView != null)
							{
								unit = pmDataView.GetCurrentUnit(sUnitID);
							}
							else
							{
								unit = null;
							}
							if (unit != null)
							{
								string sV = sFormattedString;
								string sRU = unit.UnitID;
								// Strips the unit's own UnitID when the text ends with it, so
								// "12.5mm" becomes "12.5"; text without the suffix is parsed as it
								// is.
								if (sFormattedString.EndsWith(sRU))
								{
									sV = sFormattedString.Substring(0, sFormattedString.Length - sRU.Length);
								}
								double dValue = PmConversion.ToFloat(sV);
								// With a dot format the int item is stored as float text from
								// ToSI, not rounded to an integer.
								float fValueSI = (float)unit.ToSI(dValue);
								string sValue = PmConversion.ToString(fValueSI);
								return sValue;
							}
							else
							{
								float fValue;
								string sV = sFormattedString;
								if (sFormattedString.EndsWith(sUnitID))
								{
									sV = sFormattedString.Substring(0, sFormattedString.Length - sUnitID.Length);
								}
								// No unit conversion here; the number is only normalized through
								// float.
								fValue = PmConversion.ToFloat(sV);
								string sValue = PmConversion.ToString(fValue);
								return sValue;
							}
						}
						else
						{
							string sUnitID = sFormat;

							// check whether there is a unit
							Unit unit;
							if (pmDataView != null)
							{
								unit = pmDataView.GetCurrentUnit(sUnitID);
							}
							else
							{
								unit = null;
							}
							if (unit != null)
							{
								string sV = sFormattedString;
								string sRU = unit.UnitID;
								if (sFormattedString.EndsWith(sRU))
								{
									sV = sFormattedString.Substring(0, sFormattedString.Length - sRU.Length);
								}
								double dValue = PmConversion.ToFloat(sV);
								// Without a dot the SI value is rounded to an int. Math.Round
								// rounds halves to even, so 2.5 becomes 2 and 3.5 becomes 4.
								int nValue = (int)Math.Round(unit.ToSI(dValue));
								string sValue = PmConversion.ToString(nValue);
								return sValue;
							}
							else
							{
								string sV = sFormattedString;
								if (sFormattedString.EndsWith(sUnitID))
								{
									sV = sFormattedString.Substring(0, sFormattedString.Length - sUnitID.Length);
								}
								// ToInt rejects decimals, so "12.5" throws FormatException on this
								// path, and blank text gives 0.
								int nValue = PmConversion.ToInt(sV);
								string sValue = PmConversion.ToString(nValue);
								return sValue;
							}
						}
					}
				}
				else
				{
					// Without Format the text is parsed and rewritten, so " 12 " is stored as
					// "12".
					int nValue = PmConversion.ToInt(sFormattedString);
					string sValue = PmConversion.ToString(nValue);
					return sValue;
				}
			}
			else if (sDataType == "float")
			{
				// Separators are collapsed before the unit suffix is looked for, so the text
				// compared with UnitID already has its commas turned into dots.
				sFormattedString = RemoveCommasFromFloatString(sFormattedString);
				string sFormat = properties.GetProperty("Format", null);
				if (sFormat != null)
				{
					sFormat = Parsing.getValFromTokenString(sFormat, nIdx);
					// check whether there are .fraction)
					int iDot = sFormat.IndexOf('.');
					if (iDot >= 0)
					{
						string sUnitID = sFormat.Substring(0, iDot);
						Unit unit;
						if (pmDataView != null)
						{
							unit = pmDataView.GetCurrentUnit(sUnitID);
						}
						else
						{
							unit = null;
						}
						if (unit != null)
						{
							string sV = sFormattedString;
							string sRU = unit.UnitID;
							if (sFormattedString.EndsWith(sRU))
							{
								sV = sFormattedString.Substring(0, sFormattedString.Length - sRU.Length);
							}
							double dValue = PmConversion.ToFloat(sV);
							// The value is parsed as float, converted by ToSI, and narrowed back
							// to float before being stored.
							float fValueSI = (float)unit.ToSI(dValue);
							string sValue = PmConversion.ToString(fValueSI);
							return sValue;
						}
						else
						{
							string sV = sFormattedString;
							if (sFormattedString.EndsWith(sUnitID))
							{
								sV = sFormattedString.Substring(0, sFormattedString.Length - sUnitID.Length);
							}
							float fValue = PmConversion.ToFloat(sV);
							string sValue = PmConversion.ToString(fValue);
							return sValue;
						}
					}
					else
					{
						string sUnitID = sFormat;

						// check whether there is a unit
						Unit unit;
						if (pmDataView != null)
						{
							unit = pmDataView.GetCurrentUnit(sUnitID);
						}
						else
						{
							unit = null;
						}
						if (unit != null)
						{
							string sV = sFormattedString;
							string sRU = unit.UnitID;
							if (sFormattedString.EndsWith(sRU))
							{
								sV = sFormattedString.Substring(0, sFormattedString.Length - sRU.Length);
							}
							double dValue = PmConversion.ToFloat(sV);
							float fValueSI = (float)unit.ToSI(dValue);
							string sValue = PmConversion.ToString(fValueSI);
							return sValue;
						}
						else
						{
							string sV = sFormattedString;
							if (sFormattedString.EndsWith(sUnitID))
							{
								sV = sFormattedString.Substring(0, sFormattedString.Length - sUnitID.Length);
							}
							float fValue = PmConversion.ToFloat(sV);
							string sValue = PmConversion.ToString(fValue);
							return sValue;
						}
					}
				}
				else
				{
					float fValue = PmConversion.ToFloat(sFormattedString);
					string sValue = PmConversion.ToString(fValue);
					return sValue;
				}
			}
			else if (sDataType == "double")
			{
				sFormattedString = RemoveCommasFromFloatString(sFormattedString);
				string sFormat = properties.GetProperty("Format", null);
				if (sFormat != null)
				{
					sFormat = Parsing.getValFromTokenString(sFormat, nIdx);
					// check whether there are .fraction)
					int iDot = sFormat.IndexOf('.');
					if (iDot >= 0)
					{
						string sUnitID = sFormat.Substring(0, iDot);
						Unit unit;
						if (pmDataView != null)
						{
							unit = pmDataView.GetCurrentUnit(sUnitID);
						}
						else
						{
							unit = null;
						}
						if (unit != null)
						{
							string sV = sFormattedString;
							string sRU = unit.UnitID;
							if (sFormattedString.EndsWith(sRU))
							{
								sV = sFormattedString.Substring(0, sFormattedString.Length - sRU.Length);
							}
							double dValue = PmConversion.ToDouble(sV);
							double dValueSI = unit.ToSI(dValue);
							string sValue = PmConversion.ToString(dValueSI);
							return sValue;
						}
						else
						{
							string sV = sFormattedString;
							if (sFormattedString.EndsWith(sUnitID))
							{
								sV = sFormattedString.Substring(0, sFormattedString.Length - sUnitID.Length);
							}
							double dValue = PmConversion.ToDouble(sV);
							string sValue = PmConversion.ToString(dValue);
							return sValue;
						}
					}
					else
					{
						string sUnitID = sFormat;

						// check whether there is a unit
						Unit unit;
						if (pmDataView != null)
						{
							unit = pmDataView.GetCurrentUnit(sUnitID);
						}
						else
						{
							unit = null;
						}
						if (unit != null)
						{
							string sV = sFormattedString;
							string sRU = unit.UnitID;
							if (sFormattedString.EndsWith(sRU))
							{
								sV = sFormattedString.Substring(0, sFormattedString.Length - sRU.Length);
							}
							double dValue = PmConversion.ToDouble(sV);
							double dValueSI = unit.ToSI(dValue);
							string sValue = PmConversion.ToString(dValueSI);
							return sValue;
						}
						else
						{
							string sV = sFormattedString;
							if (sFormattedString.EndsWith(sUnitID))
							{
								sV = sFormattedString.Substring(0, sFormattedString.Length - sUnitID.Length);
							}
							double dValue = PmConversion.ToDouble(sV);
							string sValue = PmConversion.ToString(dValue);
							return sValue;
						}
					}
				}
				else
				{
					double dValue = PmConversion.ToDouble(sFormattedString);
					string sValue = PmConversion.ToString(dValue);
					return sValue;
				}
			}
			else
				throw new FormatException();
		}

		static string RemoveCommasFromFloatString(string sFloatString)
		{
			// Every comma becomes a dot, then all dots but the last are removed, so the last
			// separator is taken as the decimal point. "1,234,567.89" becomes "1234567.89" and
			// "1,5" becomes "1.5", while a single dot stays, so "1.234" reads as 1.234. Null input
			// throws.
			string result = sFloatString.Replace(',', '.');

			// delete every . except the last one
			if (result.LastIndexOf('.') >= 0)
			{
				// Loops while the first dot lies before the last one, that is, while more than one
				// dot remains.
				while (result.IndexOf('.') < result.LastIndexOf('.'))
				{
					result = result.Remove(result.IndexOf('.'), 1);
				}
			}
			return result;
		}

		/// <summary>
		/// Is this value valid?
		/// </summary>
		public bool IsValidValue(string sValue, int nIdx, NameValueList properties)
		{
			// Any exception from CheckValue, including parse, range and null errors, counts as
			// invalid. The normalized value is discarded.
			try
			{
				CheckValue(sValue, nIdx, properties);
				return true;
			}
			catch
			{
				return false;
			}
		}


		/// <summary>
		/// Encryption of Strings.
		/// </summary>
		public string Encrypt(string s)
		{
			// Produces one character per input character from running sums over the characters.
			// Nothing random is involved, so equal strings give equal results. An empty string
			// gives "" and null throws.
			string result = "";
			int n = s.Length;

			// n starts as the length plus a term per character, so it depends on every character
			// before any of them is consumed.
			foreach (char c in s.ToCharArray())
				n += (c * 47) % 13;
		
			ArrayList al = new ArrayList(s.ToCharArray());
		
			int i = 1860;
			// Characters leave the list one at a time, at a position chosen by the running value i
			// modulo the remaining count. Each removed character feeds back into n, so earlier
			// picks change later ones.
			while (al.Count > 0)
			{
				i += n;
				int within = i % al.Count;
				char c = (char)al[within];
				al.RemoveAt(within);
				n += c;
				int d = 48 + (c * (5 * n + 7 * i % 44 + 189) + (438 + 3 * n)) % 10;
				result += ((char)d).ToString();
			}
			return result;
		}
		
		public static string ReplaceValueByItem(PmNodeDataItem pmNodeDataItem, string sValue, de.dordato.interfaces.TranslateService translateService)
		{
			// Looks sValue up among the ItemValues entries, and a non-negative index picks the
			// Items entry at the same position. With ItemValues "10;20;30" and Items
			// "Low;Mid;High", the value "20" gives "Mid", translated when a service is given.
			int nIdx = Parsing.getIndexOf(sValue, Parsing.getStringsFromTokenString(pmNodeDataItem.GetProperty("ItemValues"), ';'));
			if (nIdx >= 0)
			{
				string[] asItems = Parsing.getStringsFromTokenString(pmNodeDataItem.GetProperty("Items"), ';');
				if (nIdx < asItems.Length)
				{
					if (translateService == null)
					{
						return asItems[nIdx];
					}
					else
					{
						return translateService.Translate(asItems[nIdx]);
					}
				}
			}
			// Fallback for int items that have Items but no usable ItemValues match: the value
			// itself is the index, so "2" with Items "Off;On;Auto" gives "Auto". Unparsable text
			// counts as 0 and picks the first item, while a negative or out-of-range index gives
			// "".
			if (!pmNodeDataItem.GetProperty("Items").Equals("") && pmNodeDataItem.DataType.Equals("int"))
			{
				try
				{
					nIdx = ToInt(sValue);
				}
				catch
				{
					nIdx = 0;
				}
				string[] asItems = Parsing.getStringsFromTokenString(pmNodeDataItem.GetProperty("Items"), ';');
				if (nIdx >= 0)
				{
					if (nIdx < asItems.Length)
					{
						if (translateService == null)
						{
							return asItems[nIdx];
						}
						else
						{
							return translateService.Translate(asItems[nIdx]);
						}
					}
				}
				return "";
			}
			else
				return sValue;
		}
	
		/// <summary>
		/// Get formatted value.
		/// </summary>
		public string GetFormattedValue(QualifiedPmId qualifiedPmId, int nIdx)
		{
			// The translation service is looked up by the view's name, falling back to the
			// registry's default.
			de.dordato.interfaces.TranslateService ts = 
				de.dordato.tl.TranslateServiceRegistry.Instance[pmDataView.TranslateServiceName];
			if (ts == null)
				ts = de.dordato.tl.TranslateServiceRegistry.Instance.DefaultTranslateService;

			// The node for the id must be a PmNodeDataItem; otherwise the cast throws
			// InvalidCastException.
			PmNodeDataItem pmNodeDataItem = (PmNodeDataItem)pmDataView.GetPmNode(qualifiedPmId.PmId);
			NameValueList properties = pmNodeDataItem.GetProperties();
			string sValue = pmDataView.GetValue(qualifiedPmId.ToString(), nIdx);

			string sResult = sValue;
			// Order of precedence: an Items list wins, then PasswordChar masking, and only then
			// unit formatting.
			if (properties["Items"] != null)
			{
				sResult = ReplaceValueByItem(pmNodeDataItem, sValue, ts);
			}
			else if (properties["PasswordChar"] != null)
			{
				// Masks by repeating the PasswordChar text once per value character: "abc" with
				// "*" gives "***", and a longer PasswordChar string is repeated whole.
				string c = properties["PasswordChar"];
				string d = "";
				for (int i = 0; i < sValue.Length; i++)
				{
					d += c;
				}
				sResult = d;
			}
			else
			{
				sResult = ToFormattedString(sValue, nIdx, properties);
			}
			return sResult;
		}

		/// <summary>
		/// Get formatted value.
		/// </summary>
		public static string GetFormattedValueStatic(PmNodeDataItem pmNodeDataItem, string sValue, int nIdx)
		{
			// Without a static view, the default translation service is used.
			de.dordato.interfaces.TranslateService ts = null;
			if (StaticPmDataView != null)
			{
				ts = de.dordato.tl.TranslateServiceRegistry.Instance[StaticPmDataView.TranslateServiceName];
			}
			if (ts == null)
				ts = de.dordato.tl.TranslateServiceRegistry.Instance.DefaultTranslateService;

			NameValueList properties = pmNodeDataItem.GetProperties();

			string sResult = sValue;
			if (properties["Items"] != null)
			{
				sResult = ReplaceValueByItem(pmNodeDataItem, sValue, ts);
			}
			else if (properties["PasswordChar"] != null)
			{
				string c = properties["PasswordChar"];
				string d = "";
				for (int i = 0; i < sValue.Length; i++)
				{
					d += c;
				}
				sResult = d;
			}
			else
			{
				// Unit formatting only runs when a static view is set; otherwise the raw value is
				// returned.
				if (StaticPmDataView != null)
				{
					sResult = ToFormattedStringStatic(StaticPmDataView, sValue, nIdx, properties);
				}
			}
			return sResult;
		}

		public static void WritePmDataItemsToObject(string[] basePmIds, PmDataItem[] pmDataItems, object target)
		{
			// For each item, every base id that prefixes its qualified id names a member, skipping
			// one character after the prefix. For example, base "Cfg" and id "Cfg.Width" give
			// "Width", and several matching bases each get a try.
			foreach (PmDataItem pmDataItem in pmDataItems)
			{
				string qPmId = QualifiedPmId.GetQualifiedPmId(pmDataItem.PmId, pmDataItem.GetSelectors());
				foreach (string sPartPmId in basePmIds)
				{
					if (qPmId.StartsWith(sPartPmId))
					{
						string sProperty = qPmId.Substring(sPartPmId.Length+1);
						Type type = target.GetType();
						// Everything inside is wrapped, so a failure while resolving or setting a
						// member leaves that member unchanged and the loops go on.
						try
						{
							// A public writable property is tried first. If there is none, or it
							// is read-only, a public field with the same name is used.
							PropertyInfo pi = type.GetProperty(sProperty);
							if (pi!=null && pi.CanWrite)
							{
								// Enum members receive the item's first value as int.
								if (pi.PropertyType.IsEnum)
								{
									pi.SetValue(target, pmDataItem.GetValueInt(0), null);
								}
								else
								{
									// Dispatches on the member's full type name; types not listed
									// are left untouched.
									switch(pi.PropertyType.FullName)
									{
										case "System.String":
											pi.SetValue(target, pmDataItem.GetValue(0), null);
											break;
										case "System.String[]":
											// A single-value item holds a ';'-separated list that
											// is split; a multi-value item maps element by
											// element.
											if (pmDataItem.ArraySize==1)
											{
												string[] asValue = de.dordato.util.Parsing.getStringsFromTokenString(pmDataItem.GetValue(0), ';');
												pi.SetValue(target, asValue, null);
											}
											else
											{
												string[] asValue = new string[pmDataItem.ArraySize];
												for (int i=0;i<asValue.Length;i++)
												{
													asValue[i] = pmDataItem.GetValue(i);
												}
												pi.SetValue(target, asValue, null);
											}
											break;
										case "System.Int32":
											pi.SetValue(target, pmDataItem.GetValueInt(0), null);
											break;
										case "System.Int32[]":
											// Array members get one element per entry of
											// ArraySize, each read by index.
											int[] xValue = new int[pmDataItem.ArraySize];
											for (int i=0;i<xValue.Length;i++)
											{
												xValue[i] = pmDataItem.GetValueInt(i);
											}
											pi.SetValue(target, xValue, null);
											break;
										case "System.Single":
											pi.SetValue(target, (float)pmDataItem.GetValueFloat(0), null);
											break;
										case "System.Single[]":
											float[] yValue = new float[pmDataItem.ArraySize];
											for (int i=0;i<yValue.Length;i++)
											{
												yValue[i] = (float)pmDataItem.GetValueFloat(i);
											}
											pi.SetValue(target, yValue, null);
											break;
										case "System.Double":
											pi.SetValue(target, (double)pmDataItem.GetValueFloat(0), null);
											break;
										case "System.Double[]":
											double[] zValue = new double[pmDataItem.ArraySize];
											for (int i=0;i<zValue.Length;i++)
											{
												zValue[i] = pmDataItem.GetValueFloat(i);
											}
											pi.SetValue(target, zValue, null);
											break;
										case "System.Drawing.Color":
											pi.SetValue(target, de.dordato.winforms.WinFormUtils.GetColorFromString(pmDataItem.GetValue(0)), null);
											break;
										case "System.Drawing.Color[]":
											System.Drawing.Color[] cValue = new System.Drawing.Color[pmDataItem.ArraySize];
											for (int i=0;i<cValue.Length;i++)
											{
												cValue[i] = de.dordato.winforms.WinFormUtils.GetColorFromString(pmDataItem.GetValue(i));
											}
											pi.SetValue(target, cValue, null);
											break;
										case "System.Drawing.Point":
											// Point and Size take elements 0 and 1 as their two
											// coordinates or dimensions.
											pi.SetValue(target, new System.Drawing.Point(pmDataItem.GetValueInt(0), pmDataItem.GetValueInt(1)), null);
											break;
										case "System.Drawing.PointF":
											pi.SetValue(target, new System.Drawing.PointF(pmDataItem.GetValueFloat(0), pmDataItem.GetValueFloat(1)), null);
											break;
										case "System.Drawing.Size":
											pi.SetValue(target, new System.Drawing.Size(pmDataItem.GetValueInt(0), pmDataItem.GetValueInt(1)), null);
											break;
										case "System.Drawing.SizeF":
											pi.SetValue(target, new System.Drawing.SizeF(pmDataItem.GetValueFloat(0), pmDataItem.GetValueFloat(1)), null);
											break;
									}
								}
							}
							else
							{
								// The field path repeats the property conversions, using
								// FieldInfo.SetValue.
								FieldInfo fi = type.GetField(sProperty);
								if (fi!=null)
								{
									if (fi.FieldType.IsEnum)
									{
										fi.SetValue(target, pmDataItem.GetValueInt(0));
									}
									else
									{
										switch(fi.FieldType.FullName)
										{
											case "System.String":
												fi.SetValue(target, pmDataItem.GetValue(0));
												break;
											case "System.String[]":
												if (pmDataItem.ArraySize==1)
												{
													string[] asValue = de.dordato.util.Parsing.getStringsFromTokenString(pmDataItem.GetValue(0), ';');
													fi.SetValue(target, asValue);
												}
												else
												{
													string[] asValue = new string[pmDataItem.ArraySize];
													for (int i=0;i<asValue.Length;i++)
													{
														asValue[i] = pmDataItem.GetValue(i);
													}
													fi.SetValue(target, asValue);
												}
												break;
											case "System.Int32":
												fi.SetValue(target, pmDataItem.GetValueInt(0));
												break;
											case "System.Int32[]":
												int[] xValue = new int[pmDataItem.ArraySize];
												for (int i=0;i<xValue.Length;i++)
												{
													xValue[i] = pmDataItem.GetValueInt(i);
												}
												fi.SetValue(target, xValue);
												break;
											case "System.Single":
												fi.SetValue(target, (float)pmDataItem.GetValueFloat(0));
												break;
											case "System.Single[]":
												float[] yValue = new float[pmDataItem.ArraySize];
												for (int i=0;i<yValue.Length;i++)
												{
													yValue[i] = (float)pmDataItem.GetValueFloat(i);
												}
												fi.SetValue(target, yValue);
												break;
											case "System.Double":
												fi.SetValue(target, (double)pmDataItem.GetValueFloat(0));
												break;
											case "System.Double[]":
												double[] zValue = new double[pmDataItem.ArraySize];
												for (int i=0;i<zValue.Length;i++)
												{
													zValue[i] = pmDataItem.GetValueFloat(i);
												}
												fi.SetValue(target, zValue);
												break;
											case "System.Drawing.Color":
												fi.SetValue(target, de.dordato.winforms.WinFormUtils.GetColorFromString(pmDataItem.GetValue(0)));
												break;
											case "System.Drawing.Color[]":
												System.Drawing.Color[] cValue = new System.Drawing.Color[pmDataItem.ArraySize];
												for (int i=0;i<cValue.Length;i++)
												{
													cValue[i] = de.dordato.winforms.WinFormUtils.GetColorFromString(pmDataItem.GetValue(i));
												}
												fi.SetValue(target, cValue);
												break;
											case "System.Drawing.Point":
												fi.SetValue(target, new System.Drawing.Point(pmDataItem.GetValueInt(0), pmDataItem.GetValueInt(1)));
												break;
											case "System.Drawing.PointF":
												fi.SetValue(target, new System.Drawing.PointF(pmDataItem.GetValueFloat(0), pmDataItem.GetValueFloat(1)));
												break;
											case "System.Drawing.Size":
												fi.SetValue(target, new System.Drawing.Size(pmDataItem.GetValueInt(0), pmDataItem.GetValueInt(1)));
												break;
											case "System.Drawing.SizeF":
												fi.SetValue(target, new System.Drawing.SizeF(pmDataItem.GetValueFloat(0), pmDataItem.GetValueFloat(1)));
												break;
										}
									}
								}
							}
						}
						catch(Exception){}
					}
				}
			}
		}
	}
}
