/*
 * Wraps a boolean PLC variable, registered with the base as type "boolean" with count 1, and keeps
 * separate Int32 read and write copies. setVal fills the write copy, then either calls
 * doWriteSynced or, while nWriteState is 3, sets it to 4 instead. doWrite sends the write copy as
 * a single byte through WriteAsync.
 */
using System;

namespace de.dordato.pm.winforms
{
	/// <summary>
	/// Summary description for PviBool.
	/// </summary>
	public class PviBool:PviObject
	{
		internal Int32 nValRead;
		internal Int32 nValWrite;
        
		public PviBool(PviCom pviCom, 
			string sTaskName, 
			string sVarName, 
			int nAccessMode, 
			int nRefreshRate, 
			bool bConnect) 
			: base(pviCom, sTaskName, sVarName, nAccessMode, nRefreshRate, "boolean", -1, 1, bConnect) 
		{
		}

		public PviBool(PlcVarProperties plcVarProberties)
			: base(plcVarProberties)
		{
		}

		public override void CopyReadValueToWriteValue()
		{
			nValWrite = nValRead;
			base.CopyReadValueToWriteValue();
		}
		
		public override string GetValString()
		{
			if (nValRead==0)
				return "0";
			else
				return "1";
		}
		
		public override string GetValWriteString()
		{
			if (nValWrite==0)
				return "0";
			else
				return "1";
		}

		public bool getVal() 
		{
			if (nValRead==0) 
				return false;
			else 
				return true;
		}

		protected internal override void doWrite() 
		{
			byte[] nByteArray = new byte[1];
			nByteArray[0] = (byte) nValWrite;
            this.WriteAsync(nByteArray);
		}

		public void setVal(bool bVal) 
		{
			if (!bVal) 
				nValWrite = 0;
			else 
				nValWrite = 1;
			if (nWriteState == 3)
				nWriteState = 4;
			else
				doWriteSynced();
			// With no PviCom present, the written value is mirrored into the read copy and marked
			// valid; otherwise the read copy is flagged as not valid.
			if (pviCom.IsPresent == false) 
			{
				nValRead=nValWrite;
				bValidReadValue=true;
			} 
			else 
			{
				bValidReadValue=false;
			}
		}
	}
}
