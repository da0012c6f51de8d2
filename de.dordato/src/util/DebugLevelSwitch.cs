using System.Diagnostics;

namespace de.dordato.util
{
    public class DebugLevelSwitch : Switch
	{
		private	int		nLevel = 0;

		public DebugLevelSwitch(string displayName, string description) : base (displayName, description)
		{
			// The configured setting is clamped into 0..9 once, at construction.
			Level = SwitchSetting;
		}

		/// <summary>
		/// Warum ist Level=0 ?
		/// Für das DebugSwitch-Level bedeutet 0 eigentlich nur, dass die Initialisierung des gesamten Debug Switch System nicht erfolgreich war.
		/// Im Normalfall sollte aber ein Wert &lt;&gt; 0 (und kleiner/gleich 9) verwendet werden
		/// </summary>
		public int Level 
		{
			get{return(nLevel);}
			private set{SetSwitchSetting(value);}
		}

		public int MaxLevel 
		{
			get{return(9);}
		}

		public int MinLevel 
		{
			get{return(0);}
		}

		public bool IsLevel(int nCompareLevel)
		{
			// A higher level includes all lower ones; IsLevel(0) is always true, even at level 0.
			return(Level >= nCompareLevel);
		}

		private void SetSwitchSetting(int nValue)
		{
			// Out-of-range values are clamped, not rejected, e.g. 15 becomes 9 and -3 becomes 0.
			if (nValue < MinLevel)
				nValue = MinLevel;
			if (nValue > MaxLevel)
				nValue = MaxLevel;

			nLevel =nValue;
		}
	}
}
