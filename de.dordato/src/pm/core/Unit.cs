using System;

namespace de.dordato.pm.core
{
	public class Unit
	{

		#region Constructors

		public Unit()
		{
		}

		public Unit(
			string sSIUnitID,
			string sUnitID,
			double dOffsetFromSI,
			double dFactorFromSI)
		{
			_SIUnitID= sSIUnitID;
			_UnitID = sUnitID;
			OffsetFromSI = dOffsetFromSI;
			FactorFromSI = dFactorFromSI;
		}

		#endregion Constructors

		#region Methods

		public double FromSI(double dSIValue)
		{
			// The conversion adds the offset first and then scales. For Kelvin to Fahrenheit: (K -
			// 255.37) * 1.8, so 273.15 K gives 32 °F.
			double dFromSI = (dSIValue + _OffsetFromSI) * _FactorFromSI;
			return dFromSI;
		}

		public double ToSI(double dValue)
		{
			// ToSI is the exact inverse of FromSI. A factor of zero makes it divide by zero.
			double dToSI = dValue / _FactorFromSI - _OffsetFromSI;
			return dToSI;
		}

		#endregion Methods

		#region Properties

		/// <summary>
		/// UnitID of associated SI unit.
		/// </summary>
		public string SIUnitID
		{
			get { return _SIUnitID; }
			set { _SIUnitID = value; }
		}

		/// <summary>
		/// UnitID of any unit.
		/// </summary>
		public string UnitID
		{
			get { return _UnitID; }
			set { _UnitID = value; }
		}

		/// <summary>
		/// Value to be added in transforming from SI unit to unit.
		/// </summary>
		public double OffsetFromSI
		{
			get { return _OffsetFromSI; }
			set { _OffsetFromSI = value; }
		}

		/// <summary>
		/// Value to multiply with in transforming from SI unit to unit.
		/// </summary>
		public double FactorFromSI
		{
			get { return _FactorFromSI; }
			set
			{
				_FactorFromSI = value;
				// Both branches compute the same value. FractionChange is minus the floor of log10
				// of the factor. A factor of 0.001 gives 3, 1/25.4 (about 0.0394) gives 2, 100
				// gives -2, and 1.8 gives 0.
				if (_FactorFromSI < 1)
				{
					_FractionChange =
						- (int) Math.Floor(Math.Log10(_FactorFromSI));
				}
				else
				{
					_FractionChange =
						- (int) Math.Floor(Math.Log10(_FactorFromSI));
				}
			}
		}

		/// <summary>
		/// Quantity of decimal digits by which the value of this unit is shifted
		/// to the SI unit. Read only, because calculated by the factor.
		/// </summary>
		public int FractionChange
		{
			get { return _FractionChange; }
		}

		/// <summary>
		/// By setting the DynamicPrecision to a value > 0 it's the number of
		/// not-superflous decimal digits with which the framework is to display
		/// values of this unit. Per default (with DynamicPrecision = -1) or by
		/// setting the DynamicPrecision to 0, it depends on the factor between
		/// SI unit and the unit.
		/// </summary>
		public int DynamicPrecision
		{
			get { return _DynamicPrecision; }
			set { _DynamicPrecision = value; }
		}

		#endregion Properties

		#region Fields-Private

		private string _SIUnitID;
		private string _UnitID;
		private double _OffsetFromSI;
		private double _FactorFromSI;
		private int _FractionChange;
		private int _DynamicPrecision = -1;

		#endregion Fields-Private

		#region Inventory of Units

		public static readonly Unit InchFromMillimeter =
			new Unit("mm", "\"", 0, 1/25.4); // Inch
		public static readonly Unit InchFromHideMillimeter =
			new Unit("Hide_mm", "", 0, 1/25.4); // Inch
		public static readonly Unit InchFromCentimeter =
			new Unit("cm", "\"", 0, 1/2.54); // Inch
		public static readonly Unit InchFromMeter =
			new Unit("m", "\"", 0, 1 / 0.0254); // Inch
		public static readonly Unit SquareInchFromSquareMillimeter =
			new Unit("qmm", "\"²", 0, 1/(25.4*25.4)); // Squareinch
		public static readonly Unit SquareFeetFromSquareMeter =
			new Unit("qm", "sqft", 0, 1 / 0.09290304); // Squarefeet

		/// <summary>
		/// 273.15 K is 0 °C.
		/// </summary>
		public static readonly Unit CelsiusFromKelvin =
			new Unit("K", "°C", -273.15, 1); // Celsius
		/// <summary>
		/// 255.372… is 273.15 - 32 / 1.8, so 273.15 K gives 32 °F.
		/// </summary>
		public static readonly Unit FahrenheitFromKelvin =
			new Unit("K", "°F", -255.37222222222223, 1.8); // Fahrenheit
		/// <summary>
		/// 17.777… is 32 / 1.8, so (°C + 17.78) * 1.8 gives °C * 1.8 + 32. 0 °C gives 32 °F.
		/// </summary>
		public static readonly Unit FahrenheitFromCelsius =
			new Unit("°C", "°F", 17.77777777777778, 1.8); // Fahrenheit

		public static readonly Unit CelsiusFromZehntelCelsius =
			new Unit("z°C", "°C", 0, 0.1); // Celsius
		/// <summary>
		/// This matches Celsius to Fahrenheit applied to tenths: the factor 1.8 * 0.1 is 0.18, and
		/// the offset 17.777… °C is written in tenths, 177.777… (32 / 0.18). 200 (20.0 °C) gives
		/// 68 °F.
		/// </summary>
		public static readonly Unit FahrenheitFromZehntelCelsius =
			new Unit("z°C", "°F", 177.77777777777777, 0.18); // Fahrenheit-T

		public static readonly Unit MillimeterFromZehntelMillimeter =
			new Unit("zmm", "mm", 0, 0.1);
		public static readonly Unit MillimeterFromHunderdstelMillimeter =
			new Unit("hmm", "mm", 0, 0.01);
		public static readonly Unit MillimeterFromTausendstelMillimeter =
			new Unit("tmm", "mm", 0, 0.001);
		public static readonly Unit MillimeterFromHideMillimeter =
			new Unit("Hide_mm", "", 0, 1);

		/// <summary>
		/// These factors are 1/25.4 scaled by 0.1, 0.01 and 0.001 to match the base unit.
		/// </summary>
		public static readonly Unit InchFromZehntelMillimeter =
			new Unit("zmm", "\"", 0, 0.003937007874015749);
		public static readonly Unit InchFromHunderdstelMillimeter =
			new Unit("hmm", "\"", 0, 0.00039370078740157485);
		public static readonly Unit InchFromTausendstelMillimeter =
			new Unit("tmm", "\"", 0, 3.9370078740157485E-05);

		public static readonly Unit KilometerFromMillionstelKilometer =
			new Unit("miokm", "km", 0, 1e-06);
		public static readonly Unit MeterFromTausendstelMeter =
			new Unit("tm", "m", 0, 0.001);
		/// <summary>
		/// 0.0010936… is 0.001 m expressed in yards, since 1 yd = 0.9144 m.
		/// </summary>
		public static readonly Unit YardsFromTausendstelMeter =
			new Unit("tm", "yd", 0, 0.0010936132983377);

		public static readonly Unit SekundenFromZehntelSekunden =
			new Unit("zs", "s", 0, 0.1);
		public static readonly Unit SekundenFromHunderdstelSekunden =
			new Unit("hs", "s", 0, 0.01);
		public static readonly Unit SekundenFromTausendstelSekunden =
			new Unit("ts", "s", 0, 0.001);
		/// <summary>
		/// 1/3600 converts seconds to hours. FractionChange for this unit is 4.
		/// </summary>
		public static readonly Unit StundenFromSekunden =
			new Unit("hfs", "h", 0, 1.0 / (60 * 60));

		public static readonly Unit PercentFromPerOne =
			new Unit("PerOne", "%", 0, 100);

		public static readonly Unit KiloNewtonFromNewton = 
			new Unit("tkN", "kN", 0, 0.001);

		#endregion Inventory of Units

		#region Methdo to set all units

		/// <summary>
		/// Use 'unit sort by SIUnitID' to see which combinations can be useful.
		/// </summary>
		public static void SetStdUnitsAtPmDataView(PmDataView pmDataView)
		{
			// "SI" stands for pm core standard units.
			pmDataView.AddUnit("SI", MillimeterFromZehntelMillimeter);
			pmDataView.AddUnit("SI", MillimeterFromHunderdstelMillimeter);
			pmDataView.AddUnit("SI", MillimeterFromTausendstelMillimeter);
			pmDataView.AddUnit("SI", MillimeterFromHideMillimeter);
			pmDataView.AddUnit("SI", MeterFromTausendstelMeter);
			pmDataView.AddUnit("SI", KilometerFromMillionstelKilometer);
			pmDataView.AddUnit("SI", SekundenFromZehntelSekunden);
			pmDataView.AddUnit("SI", SekundenFromHunderdstelSekunden);
			pmDataView.AddUnit("SI", SekundenFromTausendstelSekunden);
			pmDataView.AddUnit("SI", StundenFromSekunden);
			pmDataView.AddUnit("SI", CelsiusFromKelvin);
			pmDataView.AddUnit("SI", CelsiusFromZehntelCelsius);
			pmDataView.AddUnit("SI", PercentFromPerOne);
			pmDataView.AddUnit("SI", KiloNewtonFromNewton);

			// "us" stands for units typically used in the US.
			pmDataView.AddUnit("us", InchFromMillimeter);
			pmDataView.AddUnit("us", InchFromHideMillimeter);
			pmDataView.AddUnit("us", SquareInchFromSquareMillimeter);
			pmDataView.AddUnit("us", SquareFeetFromSquareMeter);
			pmDataView.AddUnit("us", InchFromCentimeter);
			pmDataView.AddUnit("us", InchFromZehntelMillimeter);
			pmDataView.AddUnit("us", InchFromHunderdstelMillimeter);
			pmDataView.AddUnit("us", InchFromTausendstelMillimeter);
			pmDataView.AddUnit("us", MeterFromTausendstelMeter);
			pmDataView.AddUnit("us", KilometerFromMillionstelKilometer);
			pmDataView.AddUnit("us", YardsFromTausendstelMeter);
			pmDataView.AddUnit("us", FahrenheitFromKelvin);
			pmDataView.AddUnit("us", FahrenheitFromCelsius);
			pmDataView.AddUnit("us", FahrenheitFromZehntelCelsius);
			pmDataView.AddUnit("us", SekundenFromZehntelSekunden);
			pmDataView.AddUnit("us", SekundenFromHunderdstelSekunden);
			pmDataView.AddUnit("us", SekundenFromTausendstelSekunden);
			pmDataView.AddUnit("us", StundenFromSekunden);
			pmDataView.AddUnit("us", PercentFromPerOne);
			pmDataView.AddUnit("us", KiloNewtonFromNewton);
		}

		#endregion
	}
}
