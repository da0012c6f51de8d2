/*
 * Wraps a PLC byte array of nLength elements, registered with the base as type "u8". Both
 * constructors allocate read and write buffers of that same length. setVal copies the caller's
 * bytes into the write buffer, then either calls doWriteSynced or, while nWriteState is 3, sets it
 * to 4. doWrite sends a copy of the write buffer through WriteAsync.
 */
using System;

namespace de.dordato.pm.winforms
{
	/// <summary>
	/// Summary description for PviData.
	/// </summary>
	public class PviData:PviObject
	{
		internal byte[] nValRead;
		internal byte[] nValWrite;
		internal int nLength = 0;
         
		public PviData(PviCom pviCom, 
			string sTaskName, 
			string sVarName, 
			int nAccessMode, 
			int nRefreshRate, 
			int nLength, bool bConnect) 
			: base(pviCom, sTaskName, sVarName, nAccessMode, nRefreshRate, "u8", -1, nLength, bConnect) 
		{
			this.nLength = nLength;
			nValRead = new byte[nLength];
			nValWrite = new byte[nLength];
		}

		public PviData(PlcVarProperties plcVarProberties)
			: base(plcVarProberties)
		{
			// VarCount must parse as an integer, since Int32.Parse throws otherwise; the parsed
			// value sets the size of both buffers.
			nLength = Int32.Parse(plcVarProberties.VarCount);
			nValRead = new byte[nLength];
			nValWrite = new byte[nLength];
		}

		public override void CopyReadValueToWriteValue()
		{
			for (int i=0;i<nLength;i++)
				nValWrite[i] = nValRead[i];
			base.CopyReadValueToWriteValue();
		}

		public override string GetValString() 
		{
			return nValRead.ToString();
		}
		
		public override string GetValWriteString()
		{
			return nValWrite.ToString();
		}

		public byte[] getVal() 
		{
			return nValRead;
		}

		protected internal override void doWrite() 
		{
			// The write buffer is copied, so WriteAsync receives an array separate from nValWrite.
			byte[] nByteArray = new byte[nLength];
			for (int i=0; i<nLength; i++) 
			{
				nByteArray[i] = nValWrite[i];
			}
            this.WriteAsync(nByteArray);
		}

		public void setVal(byte[] nVal) 
		{
			// Shorter input is zero-padded: with nLength 4, {7,8} gives {7,8,0,0}. A longer array
			// throws before any byte is changed.
			if (nVal.Length>nLength) 
			{
				throw new ArgumentOutOfRangeException("PviData nVal.Length="+nVal.Length, "Byte array is too long!");
			}
			for (int i = 0; i < nLength; i++) 
			{
				if (nVal.Length > i) 
				{
					nValWrite[i] = nVal[i];
				} 
				else 
				{
					nValWrite[i] = 0;
				}
			}
			
			if (nWriteState == 3)
				nWriteState = 4;
			else
				doWriteSynced();
			if (pviCom.IsPresent == false) 
			{
                Array.Copy(nValWrite, 0, nValRead, 0, nValWrite.Length);
				bValidReadValue=true;
			} 
			else 
			{
				bValidReadValue=false;
			}
		}
	}
}
