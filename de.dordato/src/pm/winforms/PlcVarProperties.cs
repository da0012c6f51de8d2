/*
 * Holds the description of one PLC variable: its task, name, type, scope, length, count, event
 * mask, access mode, refresh rate, connection mode, full object name and a description string. One
 * constructor parses a "name KEY=value ..." string under a parent object name. The other takes the
 * parts one by one and builds the description itself. The VarType and VarLengthInt setters rerun
 * CreateObjectDescription so the description follows them; the other parts are fixed after
 * construction.
 */
using System;

namespace de.dordato.pm.winforms
{
	//------------------------------------------------------------------------------
	public class PlcVarProperties
	{
		private string sObjectDescription;
		private string sObjectName;
		private string sVarType;
		private string sVarScope;
		private string sVarLength;
		private string sVarCount;
		private string sEventMask;

		private PviCom pviCom = null;
		private string sTaskName = "";
		private string sVarName = "";
		private string sTaskVarName = "";

		/// <summary>
		/// These defaults, with ReadWrite access and Connect.Yes, are what the description-parsing
		/// constructor keeps; the seven-argument constructor passes 1000 too but Connect.No.
		/// </summary>
		private int nRefreshRate = 1000;
		/// <summary>
		/// -1 means no numeric length is known: the description-parsing constructor never sets it,
		/// and the full constructor keeps it when the length is empty or not an integer.
		/// </summary>
		private int nVarLengthInt = -1;

		private PviObject.Access enAccessMode = PviObject.Access.ReadWrite;
		private PviObject.Connect connectionMode = PviObject.Connect.Yes;

		//--------------------------------------------------------------------------
		/// <summary>
		/// constructor
		/// </summary>
		public PlcVarProperties(PviCom pviCom, string sParentObjectName, string sObjectDescription)
		{
			// With no CPU object the prefix is empty, so every parent name matches and the whole
			// parent name, less a leading slash, becomes the task name.
			string sCpuName = "";
			if (pviCom.pviCpu != null)
				sCpuName = pviCom.pviCpu.ObjectName;

			// Example: CPU "Cpu1" and parent "Cpu1/Task1" give task "Task1"; parent "Cpu1" gives
			// an empty task, as does a parent not starting with the CPU name.
			if (sParentObjectName.StartsWith(sCpuName))
			{	// PLC-Task
				sTaskName = sParentObjectName.Substring(sCpuName.Length);
				if (!sTaskName.Equals(""))
				{
					if (sTaskName.StartsWith("/"))
						sTaskName = sTaskName.Substring(1);
				}
			}

			this.sObjectDescription = sObjectDescription;
			// The first space splits the variable name from its KEY=value list, e.g. "myVar VT=INT
			// SC=g" gives "myVar" and "VT=INT SC=g"; with no space both stay empty and every
			// property below defaults to "".
			int iPos = sObjectDescription.IndexOf(' ');
			string sValues = "";
			if (iPos >= 0)
			{
				sValues = sObjectDescription.Substring(iPos + 1, sObjectDescription.Length - (iPos + 1));
				sVarName = sObjectDescription.Substring(0, iPos);
			}
			de.dordato.util.NameValueList parList = new de.dordato.util.NameValueList(sValues, ' ');
			sVarType = parList.GetProperty("VT", "");
			sVarScope = parList.GetProperty("SC", "");
			sVarLength = parList.GetProperty("VL", "");
			sVarCount = parList.GetProperty("VN", "");
			sEventMask = parList.GetProperty("EV", "");
			this.pviCom = pviCom;
			// An empty task still yields a leading slash, e.g. "/myVar"; the object name is the
			// parent name as given, without the task lookup the other constructor does.
			sTaskVarName = sTaskName + "/" + sVarName;
			sObjectName = sParentObjectName + "/" + sVarName;
		}

		//--------------------------------------------------------------------------
		/// <summary>
		/// constructor
		/// </summary>
		public PlcVarProperties(PviCom pviCom, string sTaskName, string sVarName,
			string sVarType, string sVarScope, string sVarLength,
			string sVarCount, PviObject.Access enAccessMode,
			int nRefreshRate, string sEventMask, PviObject.Connect connectionMode)
		{
			this.pviCom = pviCom;
			this.sTaskName = sTaskName;
			this.sVarName = sVarName;
			this.sTaskVarName = sTaskName + "/" + sVarName;
			this.sVarType = sVarType;
			this.sVarScope = sVarScope;
			this.sVarLength = sVarLength;
			this.sVarCount = sVarCount;
			this.enAccessMode = enAccessMode;
			this.nRefreshRate = nRefreshRate;
			this.sEventMask = sEventMask;
			this.connectionMode = connectionMode;
			// A length that is not an integer is ignored, leaving the number at -1 while the
			// string form is kept.
			try
			{
				if ((this.sVarLength != null) && (this.sVarLength != ""))
				{
					this.nVarLengthInt =  Int32.Parse(this.sVarLength);
				}
			}
			catch
			{
			}
			// Reads the type, scope, length, event mask and count fields, so all of them must be
			// non-null here.
			CreateObjectDescription();
			// Resolution order: no task gives CPU/var or just var; a known task object gives its
			// name/var; otherwise CPU/task/var, or task/var without a CPU. Example: unknown task
			// "T1" under CPU "Cpu1" gives "Cpu1/T1/myVar".
			if (sTaskName.Equals(""))
			{
				sObjectName = sVarName;
				if (pviCom.pviCpu != null)
					sObjectName = pviCom.pviCpu.ObjectName + "/" + sVarName;
			}
			else
			{
				PviObject pviObject = pviCom.GetPviTaskObject(sTaskName);
				if (pviObject != null)
					sObjectName = pviObject.ObjectName + "/" + sVarName;
				else if (pviCom.pviCpu != null)
					sObjectName = pviCom.pviCpu.ObjectName + "/" + sTaskName + "/" + sVarName;
				else
					sObjectName = sTaskName + "/" + sVarName;
			}
		}

		//--------------------------------------------------------------------------
		/// <summary>
		/// constructor
		/// </summary>
		public PlcVarProperties(PviCom pviCom, string sTaskName, string sVarName,
			string sVarType, string sVarScope, string sVarLength,
			string sVarCount) 
			: this(pviCom, sTaskName, sVarName, sVarType, sVarScope, sVarLength,
			sVarCount, PviObject.Access.ReadWrite, 1000, "ed",
			PviObject.Connect.No)
		{
		}
		
		//--------------------------------------------------------------------------
		/// <summary>
		/// CreateObjectDescription
		/// </summary>
		private void CreateObjectDescription()
		{
			// Each non-empty part adds KEY=value and a trailing space, but EV is always written:
			// an empty mask gives a bare "EV=" with no space, and a struct type keeps the key but
			// drops the mask. Example: type "INT", mask "ed", others empty give "VT=INT EV=ed ";
			// type "struct" gives "VT=struct EV= ".
			this.sObjectDescription = 
				(sVarType.Equals("") ? "" : "VT=" + sVarType + " ") +
				(sVarScope.Equals("") ? "" : "SC=" + sVarScope + " ") +
				(sVarLength.Equals("") ? "" : "VL=" + sVarLength + " ") +
				(sEventMask.Equals("") ? "EV=" : "EV=" + ((sVarType == "struct") ? "" : sEventMask) + " ") +
				(sVarCount.Equals("") ? "" : "VN=" + sVarCount);
		}

		//--------------------------------------------------------------------------
		// Properties
		public PviCom PviCom
		{
			get
			{
				return pviCom;
			}
		}
		//--------------------------------------------------------------------------
		public string TaskVarName
		{
			get
			{
				return sTaskVarName;
			}
		}
		//--------------------------------------------------------------------------
		public string ObjectName
		{
			get
			{
				return sObjectName;
			}
		}
		//--------------------------------------------------------------------------
		public string TaskName
		{
			get
			{
				return sTaskName;
			}
		}
		//--------------------------------------------------------------------------
		public string VarName
		{
			get
			{
				return sVarName;
			}
		}
		//--------------------------------------------------------------------------
		public string VarType
		{
			get
			{
				return sVarType;
			}
			set
			{
				if (sVarType != value)
				{
					this.sVarType = value;
					CreateObjectDescription();
				}
			}
		}
		//--------------------------------------------------------------------------
		public string VarScope
		{
			get
			{
				return sVarScope;
			}
		}
		//--------------------------------------------------------------------------
		public string VarLength
		{
			get
			{
				return sVarLength;
			}
		}
		//--------------------------------------------------------------------------
		public int VarLengthInt
		{
			get
			{
				return nVarLengthInt;
			}
			set
			{
				if (nVarLengthInt != value)
				{
					nVarLengthInt = value;
					// The string length follows the number so both forms and the description
					// agree; setting 8 makes VarLength "8" and adds "VL=8 ".
					sVarLength = nVarLengthInt.ToString();
					CreateObjectDescription();
				}
			}
		}
		//--------------------------------------------------------------------------
		public string VarCount
		{
			get
			{
				return sVarCount;
			}
		}
		//--------------------------------------------------------------------------
		public string EventMask
		{
			get
			{
				return sEventMask;
			}
		}
		//--------------------------------------------------------------------------
		public string ObjectDescription
		{
			get
			{
				return sObjectDescription;
			}
		}
        //--------------------------------------------------------------------------
		public int RefreshRate
		{
			get
			{
				return nRefreshRate;
			}
		}
		//--------------------------------------------------------------------------
		public PviObject.Access AccessMode
		{
			get
			{
				return enAccessMode;
			}
			set
			{
				// Access mode is not part of the description, so nothing is rebuilt.
				enAccessMode = value;
			}
		}
		//--------------------------------------------------------------------------
		public PviObject.Connect ConnectionMode
		{
			get
			{
				return connectionMode;
			}
		}
		//--------------------------------------------------------------------------
	}
	//------------------------------------------------------------------------------
}
