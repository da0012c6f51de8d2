/*
 * Drives a Windows serial port through Win32Com calls, either read on demand or fed by a
 * background timer. Open configures the port and starts a 50 ms System.Timers.Timer. In the two
 * event modes, each tick drains up to about 4 KB and stores it under lock(this). It then raises
 * BinaryDataReceived, or AsciiStringReceived once the end-of-record sequence has arrived. Callers
 * pull the data with ReadBinaryData, ReadBinaryString or ReadAsciiString. When ControlForInvoke is
 * set, events are posted to that control's thread.
 */
using System;
using System.Threading;
using System.Windows.Forms;

namespace de.dordato.util
{
	public enum CommPortReceiveMode
	{
		Polled,
		EventBinary,
		EventAscii
	}

	/// <summary>
	/// Summary description for CommPort.
	/// </summary>
	public class CommPort
	{
		/// <summary>
		/// Port number appended to \\.\COM when opening.
		/// </summary>
		public int		PortNum;
		public int		BaudRate;
		public byte		ByteSize;
		public byte		Parity;
		public byte		StopBits;
		/// <summary>
		/// Goes into ReadTotalTimeoutConstant, the fixed part of each read's time limit, in
		/// milliseconds.
		/// </summary>
		public uint		ReadTimeout;
		public bool		Opened
		{
			get
			{
				return _Opened;
			}
		}

		#region Member Variables

		/// <summary>
		/// When set, events are raised through BeginInvoke on this control instead of on the
		/// timer's thread.
		/// </summary>
		public System.Windows.Forms.Control ControlForInvoke 	= null;
		/// <summary>
		/// -1 marks that no handle is open; the read, write, flush, purge and direction methods
		/// check it before calling into Win32Com.
		/// </summary>
		private System.IntPtr	hComm 							= (IntPtr)(-1);
		private System.Timers.Timer    timer 					= null;
		private bool         	_Opened           				= false;
		/// <summary>
		/// Code page 1252, used by Write(string) and ReadBinaryString.
		/// </summary>
		private System.Text.Encoding encANSI 					= System.Text.Encoding.GetEncoding(1252);

		/// <summary>
		/// Record terminator searched by ReadAsciiString and the timer; an empty value makes each
		/// ASCII read return all buffered text.
		/// </summary>
		public  string 			AsciiEndOfRecordSequence		= "\r\n";
		/// <summary>
		/// Bytes from the latest timer tick in event modes; each tick replaces this buffer rather
		/// than appending to it.
		/// </summary>
		private byte[]			baBinaryData					= new byte[0];
		private System.Text.StringBuilder sbAsciiString			= new System.Text.StringBuilder(); 
		public CommPortReceiveMode
								ReceiveMode						= CommPortReceiveMode.Polled;

		#endregion

		#region Constructors

		public CommPort()
		{
		}

		#endregion

		public void Open()
		{
			// The timer is created once and reused on reopen. It starts before the port opens, but
			// its handler does nothing until Opened is true.
			if (timer == null) 
			{
				timer = new System.Timers.Timer(50);
				timer.AutoReset = true;
				timer.Elapsed += new System.Timers.ElapsedEventHandler(timer_Elapsed);
			}
			timer.Start();

			Win32Com.DCB              dcb;
			dcb = new Win32Com.DCB();
			Win32Com.COMMTIMEOUTS     cto;
			cto = new Win32Com.COMMTIMEOUTS();

			// Share mode 0 opens the port exclusively, so opening fails while another handle holds
			// it.
			hComm = Win32Com.CreateFile(@"\\.\COM" + PortNum.ToString(),
						 Win32Com.GENERIC_READ   | Win32Com.GENERIC_WRITE,// access (read-write) mode
						 0,									   			// share mode
						 IntPtr.Zero,		                    			// pointer to security attributes
						 Win32Com.OPEN_EXISTING,               			// how to create
						 0,						        			// file attributes
						 IntPtr.Zero);
			if  (((Int32)hComm)==-1)
			{
				// Get error code from Win32Com
				int nErrorCode	= Win32Com.GetLastError();
				throw new System.ApplicationException("Comm Port " + PortNum + " Can Not Be Opened (Error " + nErrorCode + ")");
			}

			// Get the current commtimeouts		
			bool result;
			result = Win32Com.GetCommTimeouts(hComm, out cto);
			cto.ReadTotalTimeoutConstant				= this.ReadTimeout;
			// A read ends when 100 ms pass between bytes, or when the total limit of ReadTimeout
			// plus 1 ms per requested byte is exceeded; with ReadTimeout 200, Read(10) waits at
			// most 210 ms. Zero write values mean writes have no timeout.
			cto.ReadIntervalTimeout						= 100;				
			cto.ReadTotalTimeoutMultiplier				= 1;
			cto.WriteTotalTimeoutMultiplier 			= 0;			
			cto.WriteTotalTimeoutConstant				= 0;

			// Assign new timeouts
			result = Win32Com.SetCommTimeouts(hComm, ref cto);

			// Get the current dcb
			result = Win32Com.GetCommState(hComm, ref dcb);
			dcb.init((Parity>0), false, false, 1, false, false, false, false, 1);
			dcb.BaudRate				= BaudRate;
			// 0x11 and 0x13 are the standard XON and XOFF characters.
			dcb.XonChar					= 0x11;
			dcb.XonLim					= 2048;
			dcb.XoffChar				= 0x13;
			dcb.XoffLim					= 512;
			dcb.Parity					= Parity;
			dcb.ByteSize				= ByteSize;
			dcb.StopBits				= StopBits;
			result = Win32Com.SetCommState(hComm, ref dcb);
			if(result == false)
			{
				throw new System.ApplicationException("Comm Port Can Not Be Opened");
			}

			// Discards data left from an earlier session before the timer starts filling the
			// buffers.
			baBinaryData = new byte[0];
			sbAsciiString.Length = 0;

			// Set last, so the timer reads only after configuration has succeeded.
			_Opened = true;
		} //Open()


		public void Close()
		{
			// timer is not null here, because the handle only leaves -1 inside Open, after the
			// timer exists.
			if (!(((Int32)hComm)==-1))
			{
				Win32Com.CloseHandle(this.hComm);
				timer.Stop();
				_Opened = false;
			}
		}

		public void Flush()
		{
			if (!(((Int32)hComm)==-1))
			{
				Win32Com.FlushFileBuffers(this.hComm);
			}
		}

		public void Purge()
		{
			if (((Int32)hComm)!=-1){
				uint dwFlags = Win32Com.PURGE_RXCLEAR | Win32Com.PURGE_TXCLEAR;
				Win32Com.PurgeComm(this.hComm, dwFlags);
			}
		}

		public void SetDirection(bool bSend)
		{
			if (!(((Int32)hComm)==-1))
			{
				Win32Com.EscapeCommFunction(this.hComm, (uint) (bSend ? Win32Com.SETRTS : Win32Com.CLRRTS));
			}
			else
			{
				throw new System.ApplicationException("Comm Port Not Open");
			}
		}

		public byte[] Read(int NumBytes)
		{
			byte[] ba = new byte[NumBytes];
			byte[] ba2;
			if (!(((Int32)hComm)==-1))
			{
				uint nRead;
				Win32Com.OVERLAPPED Overlap = new Win32Com.OVERLAPPED();
				// Returns when NumBytes arrive or a timeout set in Open expires, so nRead can be
				// anything from 0 to NumBytes; the copy below trims the result to that length.
				Win32Com.ReadFile(
					hComm,				// handle to serial port
					ba,					// buffer for incoming data 
					(uint) NumBytes,	// number of bytes to read 
					out nRead,			// number of bytes read
					ref Overlap);		// overlapped structure
				ba2 = new byte[(int) nRead];
				for(int i = 0; i < ba2.Length; i ++)
				{
					ba2[i] = ba[i];
				}
			}
			else
			{
				throw new System.ApplicationException("Comm Port Not Open");
			}
			return ba2;
		}

		public void WriteAscii(string sData)
		{
			// ASCII encoding turns characters above 127 into '?', whereas Write(string) keeps them
			// via code page 1252.
			this.Write(System.Text.Encoding.ASCII.GetBytes(sData));
		}

		public void Write(byte[] baData)
		{
			if (!(((Int32)hComm)==-1))
			{
				Win32Com.OVERLAPPED Overlap = new Win32Com.OVERLAPPED();
				uint nWritten;
				Win32Com.WriteFile(
					hComm,					// handle to serial port
					baData,					// buffer for data
					(uint) baData.Length,	// number of bytes to write
					out nWritten,			// number of bytes written
					ref Overlap);			// overlapped structure
			}
			else
			{
				throw new System.ApplicationException("Comm Port Not Open");
			}
		}

		public void Write(string sData)
		{
			if (!(((Int32)hComm)==-1))
			{
				Win32Com.OVERLAPPED Overlap = new Win32Com.OVERLAPPED();
				uint nWritten;
				byte[] baData = encANSI.GetBytes(sData);
				Win32Com.WriteFile(
					hComm,					// handle to serial port
					baData,					// buffer for data
					(uint) baData.Length,	// number of bytes to write
					out nWritten,			// number of bytes written
					ref Overlap);			// overlapped structure
			}
			else
			{
				throw new System.ApplicationException("Comm Port Not Open");
			}
		}

		public byte[] ReadBinaryData()
		{
			if (ReceiveMode != CommPortReceiveMode.EventBinary &&
				ReceiveMode != CommPortReceiveMode.Polled)
			{
				throw new System.ApplicationException("Wrong mode");
			}

			if (ReceiveMode == CommPortReceiveMode.EventBinary)
			{
				lock (this)
				{
					// Hands over the buffer and leaves an empty one, so each tick's bytes are
					// returned only once.
					byte[] baReturn = this.baBinaryData;
					this.baBinaryData = new byte[0];
					return baReturn;
				}
			}
			else
			{
				byte[] ba = new byte[4096];
				int i = 0;
				// Polled mode reads 10 bytes at a time until a read returns nothing or fewer than
				// 10 slots remain, so at most 4095 bytes come back. The final empty read costs one
				// full timeout.
				while (i < ba.Length-10)
				{
					byte[] ba2 = Read(10);
					if (ba2.Length < 1) { break; }
					ba2.CopyTo(ba, i);
					i += ba2.Length;
				}
				byte[] ba3 = new byte[i];
				Array.Copy(ba, ba3, i);
				return ba3;
			}
		}

		public string ReadBinaryString()
		{
			if (ReceiveMode != CommPortReceiveMode.EventBinary &&
				ReceiveMode != CommPortReceiveMode.Polled)
			{
				throw new System.ApplicationException("Wrong mode");
			}

			if (ReceiveMode == CommPortReceiveMode.EventBinary)
			{
				lock (this)
				{
					byte[] baReturn = this.baBinaryData;
					this.baBinaryData = new byte[0];
					return encANSI.GetString(baReturn);
				}
			}
			else
			{
				byte[] ba = new byte[4096];
				int i = 0;
				while (i < ba.Length-10)
				{
					byte[] ba2 = Read(10);
					if (ba2.Length < 1) { break; }
					ba2.CopyTo(ba, i);
					i += ba2.Length;
				}
				byte[] ba3 = new byte[i];
				Array.Copy(ba, ba3, i);
				return encANSI.GetString(ba3);
			}
		}

		public string ReadAsciiString()
		{
			if (ReceiveMode != CommPortReceiveMode.EventAscii)
			{
				throw new System.ApplicationException("Wrong mode");
			}
			else
			{
				lock (this)
				{
					string s = sbAsciiString.ToString();
					// With an empty terminator, everything buffered is handed back.
					if (AsciiEndOfRecordSequence == "")
					{
						sbAsciiString.Length = 0;
						return s;
					}
					// Returns one record without its terminator and keeps the rest: "A\r\nB" gives
					// "A" and leaves "B". If no terminator has arrived yet, it returns "".
					int n = s.IndexOf(AsciiEndOfRecordSequence);
					if (n < 0)
					{
						return "";
					}
					sbAsciiString.Remove(0, n+AsciiEndOfRecordSequence.Length);
					return s.Substring(0, n);
				}
			}
		}
							

		public uint GetModemStatus()
		{
			uint dwStatus;
			// Unlike the read and write methods, this skips the open check.
			Win32Com.GetCommModemStatus(hComm, out dwStatus);
			return dwStatus;
		}

		public void SetModemControlSignal(uint dwFunc)
		{
			Win32Com.EscapeCommFunction(hComm, dwFunc);
		}


		#region AsciiStringReceived Event

		///<summary>
		///Add an EventHandler with this Event
		///</summary>
		public event EventHandler AsciiStringReceived;
 
		///<summary>
		///Helper called by InvokeControl
		///</summary>
		private void OnAsciiStringReceivedInvoked(object o, EventArgs e)
		{
			if (AsciiStringReceived != null)
			{
				AsciiStringReceived(o, e);
			}
		}
		///<summary>
		///Raise the AsciiStringReceived Event
		///</summary>
		protected virtual void OnAsciiStringReceived(EventArgs e)
		{
			if (this.ControlForInvoke == null)
			{
				if (AsciiStringReceived != null)
				{
					AsciiStringReceived(this,e);
				}
			}
			else
			{
				// BeginInvoke queues the call on the control's thread and returns at once; the
				// helper then raises the event with this object as sender.
				this.ControlForInvoke.BeginInvoke(new EventHandler(OnAsciiStringReceivedInvoked), new Object[] { this, e});
			}
		}
		#endregion

		#region BinaryDataReceived Event
		///<summary>
		///Add an EventHandler with this Event
		///</summary>
		public event EventHandler BinaryDataReceived;
 
		///<summary>
		///Helper called by InvokeControl
		///</summary>
		private void OnBinaryDataReceivedInvoked(object o, EventArgs e)
		{
			if (BinaryDataReceived != null)
			{
				BinaryDataReceived(o, e);
			}
		}

		///<summary>
		///Raise the BinaryDataReceived Event
		///</summary>
		private void OnBinaryDataReceived(EventArgs e)
		{
			if (this.ControlForInvoke == null)
			{
				if (BinaryDataReceived != null)
				{
					BinaryDataReceived(this,e);
				}
			}
			else
			{
				this.ControlForInvoke.BeginInvoke(new EventHandler(OnBinaryDataReceivedInvoked), new Object[] { this, e});
			}
		}
		#endregion

		
		private void timer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
		{
			// Runs on a thread-pool thread every 50 ms; in polled mode, reading is left to the
			// caller.
			if (Opened && ReceiveMode != CommPortReceiveMode.Polled)
			{
				byte[] ba = new byte[4096];
				int i = 0;
				while (i < ba.Length-10)
				{
					byte[] ba2 = Read(10);
					if (ba2.Length < 1) { break; }
					ba2.CopyTo(ba, i);
					i += ba2.Length;
				}
				if (i > 0)
				{
					if (ReceiveMode == CommPortReceiveMode.EventBinary)
					{
						lock (this)
						{
							// Overwrites the previous tick's bytes even if ReadBinaryData has not
							// taken them yet.
							this.baBinaryData = new byte[i];
							Array.Copy(ba, this.baBinaryData, i);
						}
						OnBinaryDataReceived(EventArgs.Empty);
					}
					else
					{
						bool bFireEvent = false;
						lock (this)
						{
							this.baBinaryData = new byte[i];
							Array.Copy(ba, this.baBinaryData, i);
							// ASCII mode also appends the decoded text, so a record can span
							// several ticks. An empty terminator matches at index 0, so the event
							// fires on every tick that brings data.
							this.sbAsciiString.Append( System.Text.Encoding.ASCII.GetChars(this.baBinaryData) );
							if (this.sbAsciiString.ToString().IndexOf(this.AsciiEndOfRecordSequence) >= 0)
							{
								bFireEvent = true;
							}
						}
						// Raised after the lock is released, so handlers run without holding it.
						if (bFireEvent)
						{
							OnAsciiStringReceived(EventArgs.Empty);
						}
					}
				}
			}
		}
	}
}
