using System;
using System.Collections;
using System.Windows.Forms;
using BR.AN.PviServices;
using System.Runtime.InteropServices;
using System.Xml.Serialization;
using System.Management;
using System.Runtime.Serialization.Formatters;
using System.Runtime.Serialization.Formatters.Binary;
using System.Resources;
using System.Text;
using System.Web;
using System.Web.Services;
using System.Web.Services.Protocols;
using System.IO;

using de.dordato.winforms;
using de.dordato.pm.core;
using de.dordato.util;

namespace de.dordato.pm.winforms
{
	/// <summary>
	/// Parameter for the connection to Cpu by PviCPU. 
	/// An instance of type PViCpuObject accept an instance of this type to connect to PviCpu.
	/// </summary>
	public class PviCpuObjectParam
	{
		private string sCpuName = "";
		private byte nDA = 0;
		private byte nSA = 0;
		/// <summary>
		/// This default device type applies only until a constructor runs, and both constructors
		/// overwrite it.
		/// </summary>
		private DeviceType deviceType = (DeviceType)5;
		private string sIpAddress = "";
		private uint nPortNumber = 11159;
		private int nResponseTimeout = 1000;
		private bool bAutomaticDA = true;
		private bool bAutomaticIpAddress = false;
		private int nBaudRate = 56800;
		private byte nChannel = 1;
		
		/// <summary>
		/// Constructor
		/// </summary>
		public PviCpuObjectParam(string sCpuName, DeviceType deviceType, int nDA, byte nSA, string sIpAddress, uint nPortNumber, int nResponseTimeout)
		{
			this.sCpuName = sCpuName;
			this.deviceType = deviceType;
			
			// A negative nDA means the controller address is chosen automatically. DA then stays 0
			// and AutomaticDA stays true. For example, -1 leaves DA at 0 with AutomaticDA true,
			// while 5 gives DA 5 with AutomaticDA false.
			if (nDA >= 0)
			{
				bAutomaticDA = false;
				this.nDA = (byte)nDA;
			}
			this.nSA = nSA;
			this.deviceType = deviceType;
			// An empty IP string marks the address as automatic, and IpAddress keeps its empty
			// default. Any other string is stored as given, with no format check.
			if (sIpAddress == "")
			{
				bAutomaticIpAddress = true;
			}
			else
			{
				bAutomaticIpAddress = false;
				this.sIpAddress = sIpAddress;
			}
			this.nPortNumber = nPortNumber;
			this.nResponseTimeout = nResponseTimeout;
		}

		/// <summary>
		/// Constructor
		/// </summary>
		public PviCpuObjectParam(string sCpuName, DeviceType deviceType, int nBaudRate, byte nChannel)
		{
			// The serial constructor leaves DA and SA at 0, AutomaticDA true, AutomaticIpAddress
			// false, the port at 11159 and the timeout at 1000 ms, because it only sets name,
			// device type, baud rate and channel.
			this.sCpuName = sCpuName;
			this.deviceType = deviceType;
			this.nBaudRate = nBaudRate;
			this.nChannel = nChannel;			
		}
		
		/// <summary>
		/// Name for PVICOM.DLL
		/// </summary>
		public string CpuName
		{
			get
			{
				return sCpuName;
			}
		}

		/// <summary>
		/// PLC address (0-63).<para />
		/// Note: Gets a new address when it does not exist yet.<para />
		/// Note: Gets a new automatic IP Address when IP Address does not exist (e.g. if there is only IP Address parameter in PVICom.cfg-File)
		/// </summary>
		public byte DA
		{
			get
			{
				return nDA;
			}
		}

		/// <summary>
		/// Source address (0-63)
		/// </summary>
		public byte SA
		{
			get
			{
				return nSA;
			}
		}

		/// <summary>
		/// Initialization: DeviceType
		/// </summary>
		public DeviceType DeviceType
		{
			get
			{
				return deviceType;
			}
		}

		/// <summary>
		/// IP Nummer as string, e.g. "10.100.222.255".<para />
		/// </summary>
		public string IpAddress
		{
			get
			{
				return sIpAddress;
			}
		}

		/// <summary>
		/// Port Number for Ethernet communication (default: 11159)
		/// Note: 11159 = Acp10
		/// </summary>
		public uint PortNumber
		{
			get
			{
				return nPortNumber;
			}
		}

		/// <summary>
		/// Time in ms to wait for an response from master.
		/// </summary>
		public int ResponseTimeout
		{
			get
			{
				return nResponseTimeout;
			}
		}

		/// <summary>
		/// Is DA automatic.<para />
		/// Note: Returns TRUE when no DA exists (e.g. when only IP Address exists, e.g. configured in PVICom.cfg)
		/// </summary>
		public bool AutomaticDA
		{
			get
			{
				return bAutomaticDA;
			}
		}

		/// <summary>
		/// Is IP Address is automatic
		/// </summary>
		public bool AutomaticIpAddress
		{
			get
			{
				return bAutomaticIpAddress;
			}
		}

		/// <summary>
		/// BaudRate
		/// </summary>
		public int BaudRate
		{
			get
			{
				return nBaudRate;
			}
		}

		/// <summary>
		/// Channel
		/// </summary>
		public byte Channel
		{
			get
			{
				return nChannel;
			}
		}
	}

	/// <summary>
	/// Data beyond the interface to the operator contained in PMControls.
	/// </summary>
	public class PviUserData
	{
		private bool bArrayObject = false;
		private string sPmId = "";
		private string sTaskName = "";
		private string sVarName = "";
		private uint nIndex = 0;
		private int nVarIndex = 0;
		private bool bEventMode = false;
		private bool bWriteValueAutomatic = false;

		/// <summary>
		/// Constructor
		/// </summary>
		public PviUserData(string sPmIdAndIndex, string sTaskName, string sVarName, uint nIndex, int nVarIndex, bool bEventMode, bool bWriteValueAutomatic)
		{
			// Check if variable belongs to array
			if (sPmIdAndIndex.EndsWith("]"))
			{
				// The brackets are searched from the end, so only the last bracket pair counts.
				// For "Push.Start[3]" the brackets are at 10 and 12, and the text between them is
				// "3".
				int nLeftBracket = sPmIdAndIndex.LastIndexOf("[");
				int nRightBracket = sPmIdAndIndex.LastIndexOf("]");
				// Adjacent brackets, as in "Push.Start[]", leave nothing between them, so the item
				// is treated as a whole array rather than one element.
				if (nRightBracket - nLeftBracket > 1)
				{
					string sVarIndex = sPmIdAndIndex.Substring(nLeftBracket+1, nRightBracket-nLeftBracket-1);
					Int32.TryParse(sVarIndex, out nVarIndex);
				}
				else
				{
					bArrayObject = true;
				}
				// PmId keeps everything before the last "[", so "Push.Start[3]" and "Push.Start[]"
				// both give "Push.Start".
				sPmId = sPmIdAndIndex.Substring(0, nLeftBracket);
			}
			else
			{
				sPmId = sPmIdAndIndex;
			}
			this.sTaskName = sTaskName;
			this.sVarName = sVarName;
			this.nIndex = nIndex;
			this.bEventMode = bEventMode;
			this.nVarIndex = nVarIndex;
			this.bWriteValueAutomatic = bWriteValueAutomatic;
		}

		/// <summary>
		/// Is object an array
		/// <para />
		/// Note: Returns true when Pm Id do contain "[]" or PmNodeDataItem can be casted in PiVariableGroup
		/// </summary>
		public bool ArrayObject
		{
			get
			{
				return bArrayObject;
			}
		}

		/// <summary>
		/// Pm Id and Index as string
		/// e.g.: "Push.Start[]" or "Push.Start[1]"
		/// </summary>
		public string PmIdAndIndex
		{
			get
			{
				// The array form always ends in empty brackets, whatever VarIndex holds.
				if (bArrayObject)
				{
					return sPmId+@"[]";
				}
				else
				{
					// A bracketed index is always written, even for VarIndex 0. PmId "Push.Start"
					// with VarIndex 0 gives "Push.Start[0]".
					return sPmId+@"["+String.Format("{0}", nVarIndex)+@"]";
				}
			}
		}

		/// <summary>
		/// Pm Id as string e.g. "Push.Start"
		/// </summary>
		public string PmId
		{
			get
			{
				return sPmId;
			}
		}

		/// <summary>
		/// Shows which task the variable belongs to.
		/// </summary>
		public string TaskName
		{
			get
			{
				return sTaskName;
			}
		}

		/// <summary>
		/// Shows which variable is responsible for the group variable.
		/// </summary>
		public string VarName
		{
			get
			{
				return sVarName;
			}
		}

		/// <summary>
		/// Task/Var as string
		/// e.g. prg/VarGroup[]
		/// </summary>
		public string TaskVarName
		{
			get
			{
				return sTaskName+@"/"+sVarName;
			}
		}

		/// <summary>
		/// Value is 0 for simple variables.<para />
		/// Value is > 0 for group variables contained in major variables.
		/// </summary>
		public uint Index
		{
			get
			{
				return nIndex;
			}
		}

		/// <summary>
		/// Position in reduced array.<para />
		/// Value is >= 0 
		/// </summary>
		public int VarIndex
		{
			get
			{
				return nVarIndex;
			}
		}

		/// <summary>
		/// Is this event driven object.
		/// </summary>
		public bool EventMode
		{
			get
			{
				return bEventMode;
			}
		}

		public bool WriteValueAutomatic
		{
			get
			{
				return bWriteValueAutomatic;
			}
		}
	}

	/// <summary>
	/// Native entry points of the PVI communication library. Every function except PviGetVersion
	/// returns an int status. Handles and link IDs are passed as plain int values.
	/// </summary>
	public class PviXComDll
	{
		//
		// Functions:
		//
		[DllImport("PVICom.dll", CharSet=CharSet.Ansi)]
		public static extern int PviXInitialize(
			out int						hPvi, 
			int							nTimeout, 
			int							nRetryTime, 
			[MarshalAs(UnmanagedType.LPStr)] 
			string						sInitParam,
			byte						[] pRes2
			);
		
		/// <summary>
		/// hPvi must be the handle that PviXInitialize returned through its out parameter.
		/// </summary>
		[DllImport("PVICOM.DLL")]
		public static extern int		PviXDeinitialize(	
			int							hPvi
			);
		
		/// <summary>
		/// The caller sizes sbVersion. nVersionBfLen should not exceed the StringBuilder's
		/// capacity, or the native side may write past the buffer.
		/// </summary>
		[DllImport("PVICOM.DLL")]
		public static extern void		PviGetVersion(	
			StringBuilder					sbVersion,
			int							nVersionBfLen
			);
		
		[DllImport("PVICOM.DLL")]
		public static extern int		PviXSetGlobEventMsg(	
			int							hPvi,
			int							nGlobEvent,
			int							hWndEventMsg,
			int							nEventMsgNo,
			int							nEventParam
			);

		/// <summary>
		/// pLinkID is an array so that the native side can write the new link ID into its first
		/// element. It needs at least one element.
		/// </summary>
		[DllImport("PVICom.dll", CharSet=CharSet.Ansi)]
		public static extern int		PviXCreate(		
			int							hPvi,
			int							[] pLinkID,
			[MarshalAs(UnmanagedType.LPStr)]
			string						sObjectName, 
			int							nObjectType,
			[MarshalAs(UnmanagedType.LPStr)]
			string						sObjectDescriptor,
			int							hWndEventMsg,
			int							nEventMsgNo,
			int							nEventParam,
			[MarshalAs(UnmanagedType.LPStr)]
			string						sLinkDescriptor
			);
		
		[DllImport("PVICom.dll", CharSet=CharSet.Ansi)]
		public static extern int		PviXCreateRequest(		
			int							hPvi,
			[MarshalAs(UnmanagedType.LPStr)]
			string						sObjectName, 
			int							nObjectType,
			[MarshalAs(UnmanagedType.LPStr)]
			string						sObjectDescriptor, 
			int							hWndEventMsg,
			int							nEventMsgNo,	
			int							nEventParam,
			[MarshalAs(UnmanagedType.LPStr)]
			string						sLinkDescriptor,
			int							hWndResEventMsg,
			int							nResEventMsgNo,	
			int							nResEventParam
			);
		
		/// <summary>
		/// wParam is the value delivered with the response event that the matching request asked
		/// for.
		/// </summary>
		[DllImport("PVICOM.DLL")]
		public static extern int		PviXCreateResponse(		
			int							hPvi,
			int							wParam,			
			int							[] pLinkID
			);
		
		[DllImport("PVICom.dll", CharSet=CharSet.Ansi)]
		public static extern int		PviXLink(		
			int							hPvi,
			int							[] pLinkID,
			[MarshalAs(UnmanagedType.LPStr)]
			string						sObjectName, 
			int							hWndEventMsg, 
			int							nEventMsgNo,	
			int							nEventParam,
			[MarshalAs(UnmanagedType.LPStr)]
			string						sLinkDescriptor
			);
		
		[DllImport("PVICOM.DLL")]
		public static extern int		PviXUnlink(		
			int							hPvi,
			int							nLinkID
			);
		
		[DllImport("PVICOM.DLL")]
		public static extern int		PviXReadRequest(		
			int							hPvi,
			int							nLinkID, 
			int							nAccess, 
			int							hWndEventMsg,
			int							nEventMsgNo,	
			int							nEventParam
			);
		
		/// <summary>
		/// The byte and float overloads share one native function and differ only in how the buffer
		/// is marshalled. nDataLen is the size the native side may fill.
		/// </summary>
		[DllImport("PVICOM.DLL")]
		public static extern int		PviXReadResponse(		
			int							hPvi,
			int							wParam,			
			byte						[] pData,
			int							nDataLen
			);
		[DllImport("PVICOM.DLL")]
		public static extern int		PviXReadResponse(		
			int							hPvi,
			int							wParam,			
			float						[] pData,
			int							nDataLen
			);

		/// <summary>
		/// nInfoLen should match the marshalled size of T_RESPONSE_INFO so that the native side
		/// fills the whole struct.
		/// </summary>
		[DllImport("PVICom.dll")]
		public static extern int		PviXGetResponseInfo( 	
			int							hPvi,
			int							wParam,			
			out int						pParam,
			out int						pDataLen,
			ref PviCom.T_RESPONSE_INFO	pInfo,
			int							nInfoLen
			);
		
		[DllImport("PVICOM.DLL")]
		public static extern int		PviXRead(		
			int							hPvi,
			int							nLinkID, 
			int							nAccess, 
			byte						[] pArgData,
			int							nArgDataLen,
			byte						[] pData, 
			int							nDataLen
			);
		
		/// <summary>
		/// The byte, float and string overloads of PviXWriteRequest all send nDataLen units from
		/// the given buffer. The string overload marshals the text as 8-bit ANSI.
		/// </summary>
		[DllImport("PVICOM.DLL")]
		public static extern int		PviXWriteRequest(		
			int							hPvi,
			int							nLinkID, 
			int							nAccess, 
			byte						[] pData,
			int							nDataLen,
			int							hWndEventMsg, 
			int							nEventMsgNo,	
			int							nEventParam
			);
		[DllImport("PVICOM.DLL")]
		public static extern int		PviXWriteRequest(		
			int							hPvi,
			int							nLinkID, 
			int							nAccess, 
			float							[] pData,
			int							nDataLen,
			int							hWndEventMsg, 
			int							nEventMsgNo,	
			int							nEventParam
			);
		
		[DllImport("PVICom.dll", CharSet=CharSet.Ansi)]
		public static extern int		PviXWriteRequest(		
			int							hPvi,
			int							nLinkID, 
			int							nAccess, 
			[MarshalAs(UnmanagedType.LPStr)]
			string						sData,
			int							nDataLen,
			int							hWndEventMsg, 
			int							nEventMsgNo,	
			int							nEventParam
			);
		
		// +++	See also PviXCreateResponse for an alternative to PviXWriteResponse, with which other return values can be defined.
		[DllImport("PVICOM.DLL")]
		public static extern int PviXWriteResponse(
			int							hPvi,
			int							wParam
			);
		
		[DllImport("PVICOM.DLL")]
		public static extern int		PviXWriteResultResponse(		
			int							hPvi,
			int							wParam,			
			byte						[] pRstData,
			int							nRstDataLen
			);
		
		[DllImport("PVICOM.DLL")]
		public static extern int		PviXWrite(		
			int							hPvi,
			int							nLinkID, 
			int							nAccess, 
			byte						[] pData, 
			int							nDataLen, 
			byte						[] pRstData,
			int							nRstDataLen
			);
		
		[DllImport("PVICOM.DLL")]
		public static extern int		PviXWrite(		
			int							hPvi,
			int							nLinkID, 
			int							nAccess, 
			[MarshalAs(UnmanagedType.LPStr)]
			string						sData, 
			int							nDataLen, 
			byte						[] pRstData,
			int							nRstDataLen
			);
	}
	/// <summary>
	/// Utilities for PmControls in Windows Forms.
	/// </summary>
	public class WinFormPmUtils
	{
		/// <summary>
		///  Sets a selector for all PmControls within a container control
		/// </summary>
		public static void SetSelectorForAllPmControls(Control container, string name, string value)
		{
			SetSelectorForAllPmControls(container, "", name, value);
		}

		/// <summary>
		///  Sets selectors for all PmControls within a container control
		/// <para />
		/// e.g. properties A=1, B=2 and Pm Id test will create the qualified Pm Id test[1,2].
		/// </summary>
		public static void SetSelectorForAllPmControls(Control container, NameValueList properties)
		{
			SetSelectorForAllPmControls(container, "", properties);
		}

		/// <summary>
		///  Sets a selector for all PmControls within a container control belonging to the given Pm data view.
		/// </summary>
		public static void SetSelectorForAllPmControls(Control container, string sPmDataViewName, string name, string value)
		{
			// The name is parsed once, and its own PmId becomes the selector key holding the new
			// value.
			QualifiedPmId qid = new QualifiedPmId(name);
			qid.Properties[qid.PmId] = value;
			// The trailing dot limits matches to controls below this Pm Id. "test." matches
			// "test.A" but not "testX.A".
			string pmId = qid.PmId+".";

			// The control list includes nested controls, so selectors reach controls inside panels
			// and group boxes as well.
			Control [] controls = WinFormUtils.GetAllControls(container);
			foreach (Control control in controls)
			{
				if (control is PmControlBase)
				{
					PmControlBase pmControl = (PmControlBase)control;

					if (pmControl.PmId.StartsWith(pmId))
					{
						// An empty view name means every matching control is updated, whatever
						// data view it belongs to.
						if (sPmDataViewName == "")
						{
							pmControl.SetSelectors(qid.Properties);
						}
						else
						{
							if (pmControl.PmDataViewName == sPmDataViewName)
							{
								pmControl.SetSelectors(qid.Properties);
							}
						}
					}
				}
				else if (control is PmLed)
				{
					PmLed pmControl = (PmLed)control;
					if (pmControl.PmId.StartsWith(pmId))
					{
						if (sPmDataViewName == "")
						{
							pmControl.SetSelectors(qid.Properties);
						}
						else
						{
							if (pmControl.PmDataViewName == sPmDataViewName)
							{
								pmControl.SetSelectors(qid.Properties);
							}
						}
					}
				}
			}
		}

		/// <summary>
		///  Sets selectors for all PmControls within a container control
		/// <para />
		/// e.g. properties A=1, B=2 and Pm Id test will create the qualified Pm Id test[1,2].
		/// </summary>
		public static void SetSelectorForAllPmControls(Control container, string sPmDataViewName, NameValueList properties)
		{
			// The longest key is taken as the Pm Id. On equal lengths the first key found wins,
			// and an empty list leaves "".
			string []arPmId = properties.AllKeys;
			string sPmId = "";
			foreach (string sId in arPmId)
			{
				if (sId.Length > sPmId.Length)
				{
					sPmId = sId;
				}
			}
			
			QualifiedPmId qid = new QualifiedPmId(sPmId, properties);
			// The dot rule is the same as in the single-selector overload: only controls below
			// this Pm Id are touched.
			string pmId = qid.PmId+".";

			Control [] controls = WinFormUtils.GetAllControls(container);
			foreach (Control control in controls)
			{
				if (control is PmControlBase)
				{
					PmControlBase pmControl = (PmControlBase)control;

					if (pmControl.PmId.StartsWith(pmId))
					{
						if (sPmDataViewName == "")
						{
							pmControl.SetSelectors(qid.Properties);
						}
						else
						{
							if (pmControl.PmDataViewName == sPmDataViewName)
							{
								pmControl.SetSelectors(qid.Properties);
							}
						}
					}
				}
			}
		}

		/// <summary>
		///  Removes a selector for all PmControls within a container control
		/// </summary>
		public static void RemoveSelectorForAllPmControls(Control container, string name)
		{
			RemoveSelectorForAllPmControls(container, "", name);
		}

		/// <summary>
		///  Removes a selector for all PmControls within a container control belonging to the given Pm data view.
		/// </summary>
		public static void RemoveSelectorForAllPmControls(Control container, string sPmDataViewName, string name)
		{
			QualifiedPmId qid = new QualifiedPmId(name);

			Control [] controls = WinFormUtils.GetAllControls(container);
			foreach (Control control in controls)
			{
				if (control is PmControlBase)
				{
					PmControlBase pmControl = (PmControlBase)control;

					// A control is matched on the plain prefix without a trailing dot. The removal
					// itself is keyed by the full name passed in.
					if (pmControl.PmId.StartsWith(qid.PmId))
					{
						if (sPmDataViewName == "")
						{
							pmControl.QualifiedPmId.Properties.Remove(name);
						}
						else
						{
							if (pmControl.PmDataViewName == sPmDataViewName)
							{
								pmControl.QualifiedPmId.Properties.Remove(name);
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Sets de.dordato.pm.winform.PmDataViewName to sPmDataViewName in PmControls with old 
		/// or not used de.dordato.pm.winform.PmDataViewName but with actual de.dordato.pm.winform.PmAttributes.
		/// </summary>
		public static void SetPmDataViewNameForAllPmControls(Control container, string sPmDataViewName)
		{
			Control [] controls = WinFormUtils.GetAllControls(container);
			foreach (Control control in controls)
			{
				PmControlBase pmControl = control as PmControlBase;
				if (pmControl != null)
				{
					// A control is reassigned when it already has a view name, or when it has no
					// attributes. A control with attributes but an empty view name keeps its empty
					// name.
					if (pmControl.PmDataViewName != "" || pmControl.PmAttributes == "")
					{
						pmControl.PmDataViewName = sPmDataViewName;
					}
				}
			}
		}

		/// <summary>
		/// Refresh data for all PmControls if value has changed or value that has not been received yet.
		/// </summary>
		/// <param name="container"></param>
		public static void RefreshDataForAllPmControls(Control container)
		{
			Control [] controls = WinFormUtils.GetAllControls(container);
			foreach (Control control in controls)
			{
				if (control is PmControlBase)
				{
					PmControlBase pmControl = (PmControlBase)control;
					// The selectors are cloned so the loop compares and writes against a snapshot,
					// not the collection that SetSelector changes.
					NameValueList selectors = (NameValueList)pmControl.GetSelectors().Clone();

					// Selectors are fixed, only (Selector)value has changed, can optimize
					if (selectors.Count > 0)
					{
						bool bSelectorsChanged = false;
						foreach (string selector in selectors.AllKeys)
						{
							// Only selectors whose current value differs from the snapshot are
							// written back, and any such write marks the control as changed.
							if (pmControl.GetSelector(selector) != selectors[selector])
							{
								pmControl.SetSelector(selector, selectors[selector]);
								bSelectorsChanged = true;
							}
						}
						// selectors have not been changed, i.e. value has not been changed
						// we do not store value as reference to Pm Data Item might be changed due to internal handling
						if (!bSelectorsChanged)
						{
							// Values are fetched again for the full qualified Pm Id before the
							// node is looked up. The item is then resolved fresh instead of
							// reusing a stored reference.
							pmControl.PmDataView.GetValues(pmControl.QualifiedPmId.ToString());
							PmNodeDataItem node = (PmNodeDataItem)pmControl.PmDataView.GetPmNode(pmControl.PmId);
							// get value with current selectors
							pmControl.ReceiveNewValue(node.GetOrCreatePmDataItem(selectors));
						}
					}
					else
					{
						// Without a data view there is nothing to refresh, so the control is
						// skipped.
						if (pmControl.PmDataView != null)
						{
							PmNodeDataItem node = (PmNodeDataItem)pmControl.PmDataView.GetPmNode(pmControl.PmId);
							// get value with current selectors
							pmControl.ReceiveNewValue(node.GetPmDataItem((string)null));
						}
					}
				}
			}
		}

		/// <summary>
		/// Get all categories of PmControls within a container control
		/// </summary>
		public static string []GetAllCategoriesOfPmControls(Control container)
		{
			Control [] controls = WinFormUtils.GetAllControls(container);
			ArrayList arList = new ArrayList();
			
			foreach (Control control in controls)
			{
				if (control is PmControlBase)
				{
					PmControlBase pmControl = (PmControlBase)control;

					// When the category lookup throws for a control, that control is left out, and
					// the remaining controls are still collected.
					try
					{
						string sCategory = pmControl.PmNodeDataItem.GetCategory();
						if (!Utils.StringArrayListContains(arList, sCategory))
						{
							arList.Add(sCategory);
						}
					} 
					catch
					{
					}
				}
			}
			// Categories appear in the order first met and without duplicates. The result is empty
			// when no control yields a category.
			string []sCategories = new string[arList.Count];
			arList.CopyTo(sCategories);
			return sCategories;
		}

		/// <summary>
		/// Get all Pm Ids of PmControls within a container control
		/// </summary>
		public static string []GetAllPmIdsOfPmControls(Control container)
		{
			Control [] controls = WinFormUtils.GetAllControls(container);
			ArrayList arList = new ArrayList();
			
			foreach (Control control in controls)
			{
				if (control is PmControlBase)
				{
					PmControlBase pmControl = (PmControlBase)control;

					// As with categories, a control whose node lookup throws is skipped. Each Pm
					// Id appears once, in the order first met.
					try
					{
						string sCategory = pmControl.PmNodeDataItem.PmId;
						if (!Utils.StringArrayListContains(arList, sCategory))
						{
							arList.Add(sCategory);
						}
					} 
					catch
					{
					}
				}
			}
			string []sCategories = new string[arList.Count];
			arList.CopyTo(sCategories);
			return sCategories;
		}
	}
}
