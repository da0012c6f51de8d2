/*
 * Wraps a PLC variable registered with the base as type "struct" with count 1. It keeps Int32 read
 * and write values that start at 0, and GetValString and GetValWriteString report them as decimal
 * text.
 */
using System;

namespace de.dordato.pm.winforms
{
	/// <summary>
	/// Summary description for PviStruct.
	/// </summary>
	public class PviStruct:PviObject
	{
		internal Int32 nValRead=0;
		internal Int32 nValWrite=0;
		internal Int32 nCount=0;

		public PviStruct(PviCom pviCom, 
			string sTaskName, 
			string sVarName, 
			int nAccessMode, 
			int nRefreshRate, 
			bool bConnect) 
			: base(pviCom, sTaskName, sVarName, nAccessMode, nRefreshRate, "struct", -1, 1, bConnect) 
		{
		}

		public PviStruct(PlcVarProperties plcVarProberties)
			: base(plcVarProberties)
		{
		}

		/// <summary>
		/// Count reports nCount, which is initialized to 0.
		/// </summary>
		public int Count
		{
			get {return nCount;}
		}

		public override string GetValString()
		{
			return nValRead.ToString();
		}
		
		public override string GetValWriteString()
		{
			return nValWrite.ToString();
		}

		public int getVal() 
		{
			return nValRead;
		}

		protected internal override void doWrite() 
		{
		}

		public void setVal(int nVal) 
		{
		}
	}
}
