using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using de.dordato.util;
using de.dordato.winforms;
using de.dordato.pm.core;

namespace de.dordato.pm.winforms
{
	[System.ComponentModel.ToolboxItem(true)]
	[System.Drawing.ToolboxBitmap(typeof(PviPmXfer))]
    public class PviPmXfer : System.ComponentModel.Component
    {
			//TransactionStates und zugehörige Variablen
		public enum TransactionStates
		{
			Idle,
			CollectPviObjects,
			TransmitPviObjects
		}
		private string sTransactionId = "";

		private bool bReceivedNewValueOverPviErrorEventEnabled = false;

        private System.ComponentModel.IContainer components;

		/// <summary>
		/// PviObject
		/// </summary>
		private PviCom _PviCom = null;

		/// <summary>
		/// Dieses Objekt bindet die zu übertragenden PM PlcVariablen ein 
		/// und liefert die vom Plc erhaltenen Werte.
		/// </summary>
		private PmDataGroup pmDataGroup;
		private PmDataView pmDataView;

		/// <summary>
		/// Dictionary/Hashtable zum Finden die PM-IDs der PlcVariablen von PVI-Index
		/// </summary>
        private Hashtable htPviIndexToPmId = new Hashtable();

        private Dictionary<string, string> htPmIdByTaskVarName = new Dictionary<string, string>();

		/// <summary>
		/// Dictionary/Hashtable zum Finden der PviObjects von PM-ID
		/// </summary>
        private Hashtable htPviObjectByPmIdAndIndex = new Hashtable();

        internal Hashtable htTransactionPviObjectByPviIndex = new Hashtable();


        private object lockObject = new object();
        //Variablen zur Transmission

		private TransactionStates _TransactionState = TransactionStates.Idle;

        private Boolean bTransactionActive = false;
        private Boolean _TransactionTimeOut = false;

        private int _TransactionTimeOutMs = 0;
        private int _TransactionTimeOutTicksAtEnd = 0;

		/// <summary>
		/// PM-ID und PviIndex der gerade bearbeiteten PlcVariablen
		/// Wird benötigt, da das Setzen der Objekte im ReceivedNew der Object / des Tasks bei Änderung im PVI OLE
		/// wegen der Synchronisation beider Richtungen gesperrt werden muss. Ggf. auch das PM ereignis Tpm_UpdateItems
		/// </summary>
        private string sLockedPmId = "";
		private int nLockedPmIdIndex = -1;

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if ( components != null )
                {
                    components.Dispose();
                }
                deinitialize();
            }
            base.Dispose(disposing);
        }

        #region Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
			this.components = new System.ComponentModel.Container();
			this.pmDataGroup = new de.dordato.pm.winforms.PmDataGroup(this.components);
			((System.ComponentModel.ISupportInitialize)(this.pmDataGroup)).BeginInit();
			// 
			// pmDataGroup
			// 
			this.pmDataGroup.PmDataViewName = "";
			this.pmDataGroup.PmId = "";
			((System.ComponentModel.ISupportInitialize)(this.pmDataGroup)).EndInit();
        }
        #endregion

        #region Constructor

		/// <summary>
		/// Initializes a new class Instance of PviPmXfer.
		/// </summary>
		/// <param name="container">Container to put the new instance to.</param>
		public PviPmXfer(System.ComponentModel.IContainer container)
		{
			container.Add(this);
			InitializeComponent();
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="PviPmXfer"/> class.
		/// </summary>
		public PviPmXfer()
		{
			InitializeComponent();
		}

        #endregion


        #region Disposing
		/// <summary>
		/// Event Deinitialising
		/// </summary>
		/// <param name="e"></param>
		protected virtual void OnDeinitializing( EventArgs e )
		{
			WinFormUtils.FireEventSynchronized( Deinitializing, this, e );
		}

		public event EventHandler Deinitializing;
		#endregion

		#region Control-Events
		/// <summary>
		/// Event ReceivedNewValueOverPviError
		/// </summary>
		/// <param name="e"></param>
		protected virtual void OnReceivedNewValueOverPviError( StringEventArgs e )
		{
			WinFormUtils.FireEventSynchronized( ReceivedNewValueOverPviError, this, e );
		}

		public event StringEventHandler ReceivedNewValueOverPviError;

		/// <summary>
		/// Event TransmitTransactionReady
		/// </summary>
		/// <param name="e"></param>
		protected virtual void OnTransmitTransactionReady( StringEventArgs e )
		{
			WinFormUtils.FireEventSynchronized( TransmitTransactionReady, this, e );
		}

		public event StringEventHandler TransmitTransactionReady;

		#endregion
		#region Properties
		/// <summary>
		/// ReceivedNewValueOverPviErrorEventEnabled
		/// </summary>
		[System.ComponentModel.DefaultValue(false), System.ComponentModel.Description("Enables or disables an error event, if an exception occurs during ReceivedNewValueOverPvi")]
		public bool ReceivedNewValueOverPviErrorEventEnabled
		{
			[System.Diagnostics.DebuggerStepThrough]
			get
			{
				return this.bReceivedNewValueOverPviErrorEventEnabled;
			}
			set
			{
				if( this.bReceivedNewValueOverPviErrorEventEnabled != value )
				{
					this.bReceivedNewValueOverPviErrorEventEnabled = value;
				}
			}
		}

		/// <summary>
		/// PviCom-Objekt, an das der XFer angeschlossen ist.
		/// Muss vor Init gesetzt werden!
		/// </summary>
        public PviCom PviCom
        {
			set
			{
				if( value != _PviCom )
				{
					_PviCom = value;
				}
			}
			[System.Diagnostics.DebuggerStepThrough]
			get
			{
				return _PviCom;
			}
		}

		/// <summary>
		/// returns a PviVarObject array with all PVI objects.
		/// (simple implementation; PviVarObjects from possibly deactivated PmNodes are also returned!)
		/// </summary>
		/// <returns></returns>
        public PviObject[] getAllPviObjects()
        {
            PviObject[] PviVarObj = new PviObject[htPviIndexToPmId.Count];
            int i = 0;
            // The order follows the hashtable, not the creation order. Objects still waiting for a
            // PVI index are not included.
            foreach (int nPviIndex in this.htPviIndexToPmId.Keys)
            {
                PviVarObj[i] = this._PviCom.GetPviObjectByIndex(nPviIndex);
                i++;
            }
            return PviVarObj;
        }


		/// <summary>
		/// returns all PVI objects participating in the actual transaction
		/// </summary>
		/// <returns></returns>
		public PviObject[] GetTransactionPviObjects()
		{
            PviObject[] TransactionPviVarObjects;

            // The snapshot is taken under the lock, so callers can iterate it while
            // acknowledgements remove entries.
            lock (htTransactionPviObjectByPviIndex.SyncRoot)
            {
                TransactionPviVarObjects = new PviObject[htTransactionPviObjectByPviIndex.Count];
                if (htTransactionPviObjectByPviIndex.Count > 0)
                {
                    int i = 0;
                    foreach (PviObject PviVarObj in htTransactionPviObjectByPviIndex.Values)
                    {
                        TransactionPviVarObjects[i++] = PviVarObj;
                    }
                }
            }
            return TransactionPviVarObjects;
		}

		public TransactionStates TransactionState
		{
			get
			{
				return _TransactionState;
			}
		}

        public bool TransactionTimeOut
        {
            get
            {
                if (_TransactionTimeOutMs > 0)
                {
                    // For example, with a start tick of 5000 and a 10000 ms timeout, this becomes
                    // true once TickCount reaches 15000. It then stays true until the next
                    // TransactionEnd with objects resets it.
                    if (System.Environment.TickCount >=
                        (_TransactionTimeOutTicksAtEnd + _TransactionTimeOutMs))
                    {
                        _TransactionTimeOut = true;
                        _TransactionTimeOutMs = 0;
                    }
                }
                return _TransactionTimeOut;
            }
        }

		public string TransactionId
		{
			get
			{
				return sTransactionId;
            }
        }
		#endregion

	
		#region Methods bezgl. TransactionStates
		public void TransactionStart( string sTransactionId )
		{
			// Only one transaction can exist at a time. TransactionEnd or TransactionAbort must
			// return the state to Idle first.
			if( this._TransactionState != TransactionStates.Idle )
				throw new ApplicationException( "The transaction mechanism is already activ with TransactionId: " + this.sTransactionId + "\n\rIt is not allowed to call more than once!" );

			this.sTransactionId = sTransactionId;
			bTransactionActive = true;
			_TransactionState = PviPmXfer.TransactionStates.CollectPviObjects;
		}

		public void TransactionEnd()
		{
			TransactionEnd( 0 );
		}
		
		/// <summary>
		/// 
		/// </summary>
		/// <param name="nTimeOutMs">TimeOut in ms</param>
		public void TransactionEnd(int nTimeOutMs)
		{
            // With interface "none" there is no controller to acknowledge writes. The transaction
            // is therefore finished at once, and the ready event is always raised, whatever the
            // current state.
            if (this.PviCom.sInterface == "none")
            {
				//	Datenfluß nur im PM und im dVISION ->
				//	Keine Transaktion, somit Transaktionsobjekte löschen und PmEvent auslösen.
				lock( htTransactionPviObjectByPviIndex.SyncRoot )
				{
					htTransactionPviObjectByPviIndex.Clear();
				}
				_TransactionState = TransactionStates.Idle;
				OnTransmitTransactionReady( new StringEventArgs( sTransactionId ) );
				sTransactionId = "";
				return;
			}


			// Only a collecting transaction is moved on. Calling this in the Idle or Transmit
			// state does nothing, except in the "none" interface case above.
			if( _TransactionState == TransactionStates.CollectPviObjects )
			{
				// Writes that arrive after this point are written directly and no longer join the
				// transaction.
				bTransactionActive = false;
				_TransactionState = TransactionStates.TransmitPviObjects;

				//es werden die SenseModes aller noch nicht gesendeten 
				//PviObjecte der Transaktion auf WriteToTransactionBuffer
				//gestellt.
				PviObject[] PviVarObjects = GetTransactionPviObjects();
				foreach( PviObject PviVarObjTemp in PviVarObjects )
				{
					PviVarObjTemp.WriteTransactionValue();
				}

				//Wenn alle Objekte transferiert werden konnten, wird das 
				//Transaktions-Ende-Ereignis von der Funktion Transmit_... ausgelöst 
				//Eventuelle Sonderbehandlung, wenn sich seit Transaktions-START nichts geändert hat
				if( PviVarObjects.Length == 0 )
				{
					_TransactionState = TransactionStates.Idle;
					// Event auslösen
					OnTransmitTransactionReady( new StringEventArgs( sTransactionId ) );
					sTransactionId = "";
				}
				else
				{
					// timeout prüfung starten
					_TransactionTimeOut = false;
					// A timeout of 0 disables the check. The TransactionTimeOut property compares
					// against TickCount, so it is only reported when someone reads it; nothing
					// else aborts the transaction.
					_TransactionTimeOutMs = nTimeOutMs;
					_TransactionTimeOutTicksAtEnd = Environment.TickCount;
				}
			}

		}

		/// <summary>
		/// Hier wird überprüft, ob schon Transaktionen angemeldet sind. Wenn ja, wird die
		/// alte Transaktion gekillt und ein Event ausgelöst. Dieses muss von übergebenden Funktion 
		/// bearbeitet werden.
		/// </summary>
		public void TransactionAbort()
		{
			//Wenn schon Transaktionen aktiv waren
			if( this._TransactionState != TransactionStates.Idle )
			{
				// Alte Transaktion deaktivieren
				bTransactionActive = false;

				_TransactionState = TransactionStates.Idle;

				// Transaktions-Sende-Objekte verwerfen
				lock( htTransactionPviObjectByPviIndex.SyncRoot )
				{
					htTransactionPviObjectByPviIndex.Clear();
				}

				OnTransmitTransactionReady( new StringEventArgs( sTransactionId ) );
				sTransactionId = "";
			}

		}
		#endregion

		#region PviExplicitWrite
		/// <summary>
		/// 
		/// </summary>
		/// <param name="sRootPmId"></param>
		public void WriteExplicit( string sRootPmId )
        {
			PmNode pmNodeRoot = pmDataView.GetPmNode( sRootPmId );  // fix node of action

			PmNode pmNode = pmNodeRoot;
			List<string> selectorValues = new List<string>();
			string rootSelectorPmId = "";

			while ( pmNode != null )
			{
				//  process (e.g.) the Write all parameters of a parameter group
				if ( pmNode is PmNodeDataItem )
				{
					if ( pmNode.GetPropertyInherited( "PviExplicitWrite" ) == "true" )
					{
						List<string> fullQualifiedIdList = new List<string>();

						// Items below an indexed selector node are written once for each selector
						// value. For example, a root "P" with values 1 and 2 and the item "P.x"
						// give "P[1].x" and "P[2].x". An item outside that root clears the
						// selector context.
						if ( rootSelectorPmId != "" && pmNode.PmId.StartsWith( rootSelectorPmId ) )
						{
							foreach ( string selValue in selectorValues )
							{
								string pmId = rootSelectorPmId + "[" + selValue + "]" + pmNode.PmId.Substring( rootSelectorPmId.Length );
								fullQualifiedIdList.Add( pmId );
							}
						}
						else
						{
							rootSelectorPmId = "";
							selectorValues.Clear();
							fullQualifiedIdList.Add( pmNode.PmId );
						}

						foreach ( string fullQlfId in fullQualifiedIdList )
						{

							PmDataItem pmDataItem = ( (PmNodeDataItem)pmNode ).GetPmDataItem( fullQlfId );
							for ( int i = 0; i < pmDataItem.ArraySize; i++ )
							{
								PviObject pviObject = GetPviObjectByPmIdAndIndex( fullQlfId, i );
								if ( pviObject != null )
								{
									if ( ( pviObject.AccessMode & (int)PviObject.Access.Write ) != 0 )
									{
										if ( pviObject is PviInt8 )
										{
											PviInt8 oneOf = (PviInt8)pviObject;
											oneOf.setVal( pmDataItem.GetValueInt( i ) );
										}
										else if ( pviObject is PviUInt8 )
										{
											PviUInt8 oneOf = (PviUInt8)pviObject;
											oneOf.setVal( pmDataItem.GetValueInt( i ) );
										}
										else if ( pviObject is PviInt16 )
										{
											PviInt16 oneOf = (PviInt16)pviObject;
											oneOf.setVal( pmDataItem.GetValueInt( i ) );
										}
										else if ( pviObject is PviUInt16 )
										{
											PviUInt16 oneOf = (PviUInt16)pviObject;
											oneOf.setVal( pmDataItem.GetValueInt( i ) );
										}
										else if ( pviObject is PviInt32 )
										{
											PviInt32 oneOf = (PviInt32)pviObject;
											oneOf.setVal( pmDataItem.GetValueInt( i ) );
										}
										else if ( pviObject is PviFloat32 )
										{
											PviFloat32 oneOf = (PviFloat32)pviObject;
											oneOf.setVal( pmDataItem.GetValueFloat( i ) );
										}
										else if ( pviObject is PviStringUsInt )
										{
											PviStringUsInt oneOf = (PviStringUsInt)pviObject;
											oneOf.setVal( pmDataItem.GetValue( i ) );
										}
										else if ( pviObject is PviString )
										{
											PviString oneOf = (PviString)pviObject;
											oneOf.setVal( pmDataItem.GetValue( i ) );
										}
										else if ( pviObject is PviBool )
										{
											PviBool oneOf = (PviBool)pviObject;
											oneOf.setVal( pmDataItem.GetValueInt( i ) != 0 );
										}
									}
								}
							}
						}
					}
				}
				else
				{
					//  prepare for WriteAll of a selector list
					if ( pmNode.GetProperty( "Indexed" ) == "true" )
					{
						selectorValues.AddRange( pmDataView.GetSelectorValues( pmNode.PmId ) );
						rootSelectorPmId = pmNode.PmId;
					}
				}

				//  go to the next node...
				pmNode = PmNode.GetNextNode( pmNode );

				//  ...which must be a child of our root PmNode
				if ( pmNode == null || !pmNodeRoot.IsParentOf( pmNode ) )
				{
					break;
				}
			}
		}


        public string[] ReadExplicit( string sPmId )
        {
			PmNode pmNodeRoot = pmDataView.GetPmNode( sPmId );  // fix node of action
			PmNode pmNode = pmNodeRoot;
			List< string > sli = new List< string >();

			while ( pmNode != null )
			{
				//  process (e.g.) the Write all parameters of a parameter group
				if ( pmNode is PmNodeDataItem )
				{
					// ReadExplicit covers only ExplicitWrite items, and ReadNonExplicit covers the
					// rest. Each returned "Task/Var" appears only once, even when several array
					// elements share a variable.
					if ( pmNode.GetPropertyInherited( "PviExplicitWrite" ) == "true" )
					{
						PmDataItem pmDataItem = ((PmNodeDataItem)pmNode).GetPmDataItem( (string)null );
						for (int i = 0; i < pmDataItem.ArraySize; i++ )
						{
							PviObject pviObject = GetPviObjectByPmIdAndIndex( pmNode.PmId, i );
							if ( pviObject != null )
							{
								if ((pviObject.AccessMode & (int)PviObject.Access.Read) != 0)
								{
									pviObject.ReadNewValue();
									string ne = pviObject.TaskName + "/" + pviObject.VarName;
									if (!sli.Contains(ne))
									{
										sli.Add(ne);
									}
								}
							}
						}
					}
				}

				//  go to the next node...
				pmNode = PmNode.GetNextNode( pmNode );

				//  ...which must be a child of our root PmNode
				if ( pmNode == null || !pmNodeRoot.IsParentOf( pmNode ) )
				{
					break;
				}
			}

			return sli.ToArray();
		}


        public string[] ReadNonExplicit( string sPmId )
        {
			PmNode pmNodeRoot = pmDataView.GetPmNode( sPmId );  // fix node of action
			PmNode pmNode = pmNodeRoot;
			List< string > sli = new List< string >();

			while ( pmNode != null )
			{
				//  process (e.g.) the Write all parameters of a parameter group
				if ( pmNode is PmNodeDataItem )
				{
					if ( pmNode.GetPropertyInherited( "PviExplicitWrite" ) != "true" )
					{
						PmDataItem pmDataItem = ((PmNodeDataItem)pmNode).GetPmDataItem( (string)null );
						for (int i = 0; i < pmDataItem.ArraySize; i++ )
						{
							PviObject pviObject = GetPviObjectByPmIdAndIndex( pmNode.PmId, i );
							if ( pviObject != null )
							{
								if ((pviObject.AccessMode & (int)PviObject.Access.Read) != 0)
								{
									pviObject.ReadNewValue();
									string ne = pviObject.TaskName + "/" + pviObject.VarName;
									if (!sli.Contains(ne))
									{
										sli.Add(ne);
									}
								}
							}
						}
					}
				}

				//  go to the next node...
				pmNode = PmNode.GetNextNode( pmNode );

				//  ...which must be a child of our root PmNode
				if ( pmNode == null || !pmNodeRoot.IsParentOf( pmNode ) )
				{
					break;
				}
			}

			return sli.ToArray();
        }

        public PviObject GetPviObjectByPmIdAndIndex( string sPmId, int nIdx )
        {
            PviObject PviVarObj = null;

            string sPmIdAndIndex = sPmId + "[" + nIdx.ToString() + "]";
			PviVarObj = (PviObject)htPviObjectByPmIdAndIndex[ sPmIdAndIndex ];
			return PviVarObj;
		}
		#endregion
 
        /// <summary>
		/// GetFullqualifiedPviObjectName<br/>
		/// for internal use only.<br/>
		/// Important for arrays: <br/>
		///   Dimensions in PviObject names must always have a fixed value; variables indexes are not allowed.<br/>
		///   In case of PM arrays we so have to build one with index to access the special values.<br/>
		///   Additional information may be needed for the axes elements.
		/// </summary>
		/// <param name="sPviObject"></param>
		/// <returns></returns>
		private string GetFullQualifiedPviObjectString( string sPviObject, PmDataItem pmDataItem )
        {
			string sFullQualifiedPviObject = "";
			if ( sPviObject.IndexOf( "[" ) >= 0 )
			{
				//  Now we are going to replace axes indices by the indices stored in the selector properties:
				//  1.) We have to decompose the (full) configured variable name
				ArrayList alIdcs = new ArrayList();
				ArrayList alPlain = new ArrayList();
				string text = sPviObject;
				while ( true )
				{
					int nTxtIdx = text.IndexOf( "[" );
					if ( nTxtIdx >= 0 )
					{
						alPlain.Add( text.Substring( 0, nTxtIdx ) );
						text = text.Substring( nTxtIdx + 1, text.Length - ( nTxtIdx + 1 ) );
						int nIdxIdx = text.IndexOf( "]" );
						if ( nIdxIdx >= 0 )
						{
							alIdcs.Add( text.Substring( 0, nIdxIdx ) );
							text = text.Substring( nIdxIdx + 1, text.Length - ( nIdxIdx + 1 ) );
							if ( text.StartsWith( "." ) )
							{
								text = text.Substring( 1, text.Length - 1 );
							}
						}
					}
					else
					{
						if ( text != "" )
						{
							alPlain.Add( text );
							alIdcs.Add( "" );
						}
						break;
					}
				}
				// When the configured name has no literal index anywhere, each index is taken to
				// be the dotted path so far. For example, "A[].B[]" looks up the selector nodes
				// "A" and "A.B".
				bool bThereAreNoFixedNumbers = true;
				for ( int i = 0; i < alIdcs.Count; i++ )
				{
					if ( (string)alIdcs[ i ] != "" )
					{
						bThereAreNoFixedNumbers = false;
						break;
					}
				}
				//  2.) Now we have to check whether the current dimension is
				//      A.) a fixed numnber -> bypass
				//      B.) a configuration setting with numbers as value -> build and bypass
				//          2 options: - Harmonized PmId for UI selector his UI scaling problems in VB6
				//                     - Internal PmId for performence
				//      C.) a configuration setting with symbolic names as value -> build and bypass
				for ( int i = 0; i < alPlain.Count; i++ )
				{
					string sTerm = ".";
					if (i == alPlain.Count - 1)
					{
						sTerm = "";
					}
					string txt = "";
					txt = (string)alIdcs[ i ];
					if ( bThereAreNoFixedNumbers )
					{
						if ( i < alPlain.Count - 1 )
						{
							for ( int j = 0; j <= i && j < alPlain.Count; j++)
							{
								string sDtTm = "";
								if ( j < i )
								{
									sDtTm = ".";
								}
								txt += ( (string)alPlain[j] ) + sDtTm;
							}
						}
					}
					int nIdx = -1;
					// A numeric index is kept as it is. A symbolic index that names an indexed
					// node is replaced by that selector's value from the item's qualified PmId
					// properties.
					if ( !int.TryParse( txt, out nIdx ) )
					{
						PmNode pmNode = pmDataView.GetPmNode( txt );
						if (pmNode != null)
						{
							if (pmNode.GetProperty("Indexed") == "true")
							{
								string strValue = pmDataItem.QualifiedPmId.Properties[ txt ];
								int test = -1;
								try
								{
									if (strValue != null)
									{
										test = Convert.ToInt32(strValue);
									}
								}
								catch{}
								// A selector value that is missing, not numeric or negative makes
								// the whole name unresolvable, and "" is returned.
								if ( test >= 0 )
								{
									txt = strValue;
								}
								else
								{
									return "";
								}
							}
						}
					}
					if ( txt != "" )
					{
						txt = "[" + txt + "]";
					}
					sFullQualifiedPviObject += ( (string)alPlain[ i ] ) + txt + sTerm;
				}
				return sFullQualifiedPviObject;
			}
			else
			{
				return sPviObject;
            }
        }


		#region Transmit-Functions

		/// <summary>
		/// Methode zum Senden der Daten (Alle Objekte)
		/// </summary>
        public void TransmitPviObjects()
        {
			TransmitSelectedPlcVars( null );
        }

		/// <summary>
		/// Methode zum Senden der Daten (selektiert nach Kategorie)
		/// </summary>
        public void TransmitPviObjects( string sCategory )
        {
			TransmitSelectedPlcVars( sCategory );
		}

		private void TransmitSelectedPlcVars( string sCategory )
		{
			// Suche aller Datenpunkte nach Kategorie; deaktivierte Knoten (r=0) werden nicht gerliefert
			PmDataItem[] TempData = pmDataView.RootPmNode.GetPmDataItemsForCategory( sCategory );
			// Transmit sufficing PmData of all objects using their PmId (deacivated PmNodes are not given here!)
			pmDataGroup_PmData( null, new PmDataEventArgs( TempData ) );
		}

        #endregion


        /// <summary>
		/// Steuert das eigentliche Senden.
		/// Wird das Ereignis "TransactionEnd" (z.B. vom Retrieve.RecordLoad - Event) des Plotting-Objektes ausgelöst,
		/// muß ein Zwischenpuffer auf die Werte des PM-Objekts angelegt werden, da ansonsten falsche Werte in der 
		/// PLC-Variable zu finden sind. Dazu wird kurz vor dem TransmitPviVarObjects-Aufruf per PmDataGroup_PmData
		/// die Daten des PmDataItem-Obj. empfangen, und dann an PviPmTransactionTable weitergegeben.
		/// Da er Gültigkeitsbereich der PmDataItem-Objekte nur in dieser Methode liegt, muß im zugehörigen PviObject
		/// die Information zur Transaktion hinterlegt sein (sonst kann später kein Bezug zum alten Wert hergestellt werden)
		/// From PviPmDataView.pmDataGroup_PmData:
		///	oder im PmDataView_PmDataChanged -Event Handler, wenn abgefragt ist,
		/// ob die ChangeId des PmDataEventArgs-Objekts "setting" bzw. "loaded" ist. Dann wird die Informatikon aus 
		/// dem PmDataEventArgs an die PviPmXfer-Objekte weitergereicht, wobei die TransactionId 
		/// (hier "-" = Standardmässig geändert; "loaded" = loaded OLD; "saved" = saved existing - im PmProject.OpenXmlFileProject ) aus der ChangeID entnommen wird.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void pmDataGroup_PmData(object sender, PmDataEventArgs e)
		{
			StopWatches.Instance.Reset( "PviPmXfer.pmDataGroup_PmData" );
			foreach( PmDataItem PmDataItemTemp in e.PmDataItems )
			{
				//halbes Promille der Rechenzeit von PM-PVI-Senden verursacht diese Index-Array-Abfrage (leere Abfrage)
				//diese Abfrage ist für die Sicherheit und die nicht verfügbaren Objekte
				try
                {
                    NameValueList PmNodeProperties = pmDataView.GetPmNode(PmDataItemTemp.PmId).GetPropertiesCloned();
					string sPviDataType = PmNodeProperties.GetProperty( "PviDataType", "" );
					PlcVarProperties lctPviAdditionals = null;
					if ( sPviDataType.Length > 0 )
					{
						string sPmId = PmDataItemTemp.QualifiedPmId.ToString();
						for ( int SelectorIndex = 0; SelectorIndex < PmDataItemTemp.ArraySize; SelectorIndex++ )
						{
							// Skips the element whose value is being written into the model by
							// pviCom_ReceivedNew right now, so that the controller's own value is
							// not sent straight back to it. sLockedPmId is set only while that
							// handler runs, and is reset in its finally block.
							if ( sLockedPmId != "" && (sLockedPmId == sPmId && nLockedPmIdIndex == SelectorIndex) )
							{
								//skip
							}
							else
							{
								StopWatches.Instance.Reset( "PviPmXfer.pmDataGroup_PmData.for" );
								string sPmIdAndIndex = sPmId + "[" + SelectorIndex.ToString() + "]";
								//   Suchen des zur Variable gehörenden PVI-VariablenObjekts.
								PviObject PviObjectTemp = (PviObject)htPviObjectByPmIdAndIndex[ sPmIdAndIndex ];

								string sData = PmDataItemTemp.GetValue( SelectorIndex );

								int nAccessMode = 0;
								string sTaskName = null;
								string sPviObject = null;
								string sFPviObject = null;
								int nRefreshRate = 0;
								string sPmDataType = null;
                                string sEventMask = null;

                                bool bExplicitWrite = false;
								bool bDataTypeMismatchError = false;
                                bool bPviConnectDelayed = false;

								StopWatches.Instance.LogLapTimeSpan( "PviPmXfer.pmDataGroup_PmData.for", "010" );
								//  jetzt die Objektbenennung (incl. multiple Index) / PviTask selbst bestimmen
								if ( PviObjectTemp == null )
								{
									StopWatches.Instance.LogLapTimeSpan( "PviPmXfer.pmDataGroup_PmData.for", "011" );

									PmNode pmNode = pmDataView.GetPmNode( sPmId );

									// Der Schalter kommt aus dem Property PviExplicitWrite über die Hierarchie.
									bExplicitWrite = ( pmNode.GetPropertyInherited( "PviExplicitWrite" ) == "true" );
									sPmDataType = ( (PmNodeDataItem)pmNode ).DataType;

									sTaskName = PmNodeProperties.GetProperty("PviTask", "");
									sPviObject = PmNodeProperties.GetProperty("PviObject", sPmId);
									sEventMask = PmNodeProperties.GetProperty("PviEventMask", null);
									bPviConnectDelayed = ( PmNodeProperties.GetProperty("PviConnectDelayed", "false") == "true" );
									StopWatches.Instance.LogLapTimeSpan( "PviPmXfer.pmDataGroup_PmData.for", "012" );

									sFPviObject = GetFullQualifiedPviObjectString( sPviObject, PmDataItemTemp );
									StopWatches.Instance.LogLapTimeSpan( "PviPmXfer.pmDataGroup_PmData.for", "013" );
									// When the name cannot be resolved (a selector property that
									// is missing or negative), clearing the data type makes every
									// type branch below fall through, so no object is created.
									if ( sFPviObject == "" )
									{
										sPviDataType = "";
									}
									// For array items each element gets its own PVI object, with
									// the element index added last. For example, "Axis[2].Pos"
									// with ArraySize 3 and SelectorIndex 1 gives "Axis[2].Pos[1]".
									if ( PmDataItemTemp.ArraySize > 1 )
										sFPviObject += "[" + SelectorIndex.ToString() + "]";

									// Task/Objekt-Mode
									string sAccessModeXML = PmNodeProperties.GetProperty("PviAccess", "r");//nur PviObj.Senden/Empfangen
									// ReadWriteMode
									nAccessMode = (int)PviObject.Access.Read;
									if ( sAccessModeXML.Equals( "w" ) )
									{
										nAccessMode = (int)PviObject.Access.Write;
									}
									else if ( sAccessModeXML.Equals( "rw" ) )
									{
										nAccessMode = (int)PviObject.Access.ReadWrite;
									}

									string nRefreshRateXML = PmNodeProperties.GetProperty("PviRefreshRate", "1000");
									// A refresh rate that is not numeric throws, and the
									// surrounding catch skips the item.
									nRefreshRate = int.Parse( nRefreshRateXML );

									// PlcVarProperties, and with it the event mask and delayed
									// connect, is used only when PviEventMask is configured.
									// Otherwise the plain Create overloads are used.
									PviObject.Connect ConnectTemp = bPviConnectDelayed ? PviObject.Connect.Delayed : PviObject.Connect.Yes;

									if (null != sEventMask)
									{
										lctPviAdditionals = new PlcVarProperties(
											this._PviCom,
											sTaskName,
											sFPviObject, sPviDataType,
											"", // FormatLine,
											"", // TypeLine,
											"", // Einheit,
											(PviObject.Access)Enum.Parse(typeof(PviObject.Access), nAccessMode.ToString()),
											nRefreshRate,
											sEventMask,
											ConnectTemp);
									}
									StopWatches.Instance.LogLapTimeSpan( "PviPmXfer.pmDataGroup_PmData.for", "015" );
								}
								else
								{
									nAccessMode = PviObjectTemp.nAccessMode;
									sTaskName = PviObjectTemp.TaskName;
								}
								StopWatches.Instance.LogLapTimeSpan( "PviPmXfer.pmDataGroup_PmData.for", "020" );
								//  neu anlegen oder ggf. auf PviObject cachen
								if ( sPviDataType.Equals( "f32" ) )
								{
									PviFloat32 PviFloatObjectTemp = (PviFloat32)PviObjectTemp;
									if ( PviFloatObjectTemp == null )
									{
										PviFloatObjectTemp = _PviCom.GetPviFloat32( sTaskName, sFPviObject );
										if ( PviFloatObjectTemp == null )
										{
											if ( lctPviAdditionals == null )
											{
												PviFloatObjectTemp = _PviCom.CreatePviFloat32( sTaskName, sFPviObject, nAccessMode, nRefreshRate );
											}
											else
											{
												PviFloatObjectTemp = _PviCom.CreatePviFloat32( lctPviAdditionals );
											}
                                            PviFloatObjectTemp.ExplicitWrite = bExplicitWrite;
										}
										// The object is still created and written in this pass,
										// but it is only cached when the PM data type matches.
										// With a mismatch it is looked up again every time, and
										// the error is raised every time.
										if ( !sPmDataType.Equals( "float" ) )
										{
											bDataTypeMismatchError = true;
										}
										else
										{
											KeepObjectAndInfos( sPmId, sPmIdAndIndex, PviFloatObjectTemp );
										}
									}
									float fData = PmConversion.ToFloat( pmDataView.GetValue( sPmId, SelectorIndex ) );
									// Objects marked ExplicitWrite are never written here; they
									// are written only through WriteExplicit. Read-only objects
									// are never written.
									if ( ((nAccessMode&(int)PviObject.Access.Write) != 0) && !(PviFloatObjectTemp.ExplicitWrite) )
									{
										// While a transaction collects objects, each written
										// object is also registered under its PVI index. A second
										// write to the same object replaces the entry instead of
										// adding one. Objects that are excluded, or that have a
										// transmit error, are written directly and are not waited
										// for.
										if ( bTransactionActive && !PviFloatObjectTemp.ExcludedFromTransaction && !PviFloatObjectTemp.TransmitError )
										{
											PviFloatObjectTemp.nWriteState = (int)PviObject.WriteState.BlockWriteRequest;
											lock (htTransactionPviObjectByPviIndex.SyncRoot)
											{
												htTransactionPviObjectByPviIndex[PviFloatObjectTemp.PviObjectIndex] = PviFloatObjectTemp;
											}
										}
										PviFloatObjectTemp.setVal( fData );
									}
								}
								else if ( sPviDataType.Equals( "i32" ) 
									|| sPviDataType.Equals( "u32" ) 
									|| sPviDataType.Equals( "time" )
									|| sPviDataType.Equals( "dati" )
									)
								{
									PviInt32 PviIntObjectTemp = (PviInt32)PviObjectTemp;
									if ( PviIntObjectTemp == null )
									{
										PviIntObjectTemp = _PviCom.GetPviInt32( sTaskName, sFPviObject );
										if ( PviIntObjectTemp == null )
										{
											if ( lctPviAdditionals == null )
											{
												PviIntObjectTemp = _PviCom.CreatePviInt32( sTaskName, sFPviObject, nAccessMode, nRefreshRate, sPviDataType );
											}
											else
											{
												PviIntObjectTemp = _PviCom.CreatePviInt32( lctPviAdditionals );
											}
                                            PviIntObjectTemp.ExplicitWrite = bExplicitWrite;
										}
										if ( !sPmDataType.Equals( "int" ) )
										{
											bDataTypeMismatchError = true;
										}
										else
										{
											KeepObjectAndInfos( sPmId, sPmIdAndIndex, PviIntObjectTemp );
										}
                                    }
									if ( ( (nAccessMode&(int)PviObject.Access.Write) != 0) && !(PviIntObjectTemp.ExplicitWrite) )
									{
										if ( bTransactionActive && !PviIntObjectTemp.ExcludedFromTransaction && !PviIntObjectTemp.TransmitError )
										{
											PviIntObjectTemp.nWriteState = (int)PviObject.WriteState.BlockWriteRequest;
											lock (htTransactionPviObjectByPviIndex.SyncRoot)
											{
												htTransactionPviObjectByPviIndex[PviIntObjectTemp.PviObjectIndex] = PviIntObjectTemp;
											}
										}
										PviIntObjectTemp.setVal( PmConversion.ToInt( sData ) );
									}
								}
								else if ( sPviDataType.Equals( "i16" ) )
								{
									PviInt16 PviInt16ObjectTemp = (PviInt16)PviObjectTemp;
									if ( PviInt16ObjectTemp == null )
									{
										PviInt16ObjectTemp = _PviCom.GetPviInt16( sTaskName, sFPviObject );
										if ( PviInt16ObjectTemp == null )
										{
											if ( lctPviAdditionals == null )
											{
												PviInt16ObjectTemp = _PviCom.CreatePviInt16( sTaskName, sFPviObject, nAccessMode, nRefreshRate );
											}
											else
											{
												PviInt16ObjectTemp = _PviCom.CreatePviInt16( lctPviAdditionals );
											}
                                            PviInt16ObjectTemp.ExplicitWrite = bExplicitWrite;
										}
										if ( !sPmDataType.Equals( "int" ) )
										{
											bDataTypeMismatchError = true;
										}
										else
										{
											KeepObjectAndInfos( sPmId, sPmIdAndIndex, PviInt16ObjectTemp );
										}
                                    }
									if ( ( (nAccessMode&(int)PviObject.Access.Write) != 0) && !(PviInt16ObjectTemp.ExplicitWrite) )
									{
										if ( bTransactionActive && !PviInt16ObjectTemp.ExcludedFromTransaction && !PviInt16ObjectTemp.TransmitError )
										{
											PviInt16ObjectTemp.nWriteState = (int)PviObject.WriteState.BlockWriteRequest;
											lock (htTransactionPviObjectByPviIndex.SyncRoot)
											{
												htTransactionPviObjectByPviIndex[PviInt16ObjectTemp.PviObjectIndex] = PviInt16ObjectTemp;
											}
										}
										PviInt16ObjectTemp.setVal( PmConversion.ToInt( sData ) );
									}
								}
								else if ( sPviDataType.Equals( "u16" ) )
								{
									PviUInt16 PviUInt16ObjectTemp = (PviUInt16)PviObjectTemp;
									if ( PviUInt16ObjectTemp == null )
									{
										PviUInt16ObjectTemp = _PviCom.GetPviUInt16( sTaskName, sFPviObject );
										if ( PviUInt16ObjectTemp == null )
										{
											if ( lctPviAdditionals == null )
											{
												PviUInt16ObjectTemp = _PviCom.CreatePviUInt16( sTaskName, sFPviObject, nAccessMode, nRefreshRate );
											}
											else
											{
												PviUInt16ObjectTemp = _PviCom.CreatePviUInt16( lctPviAdditionals );
											}
                                            PviUInt16ObjectTemp.ExplicitWrite = bExplicitWrite;
										}
										if ( !sPmDataType.Equals( "int" ) )
										{
											bDataTypeMismatchError = true;
										}
										else
										{
											KeepObjectAndInfos( sPmId, sPmIdAndIndex, PviUInt16ObjectTemp );
										}
                                    }
									if ( ( (nAccessMode&(int)PviObject.Access.Write) != 0) && !(PviUInt16ObjectTemp.ExplicitWrite) )
									{
										if ( bTransactionActive && !PviUInt16ObjectTemp.ExcludedFromTransaction && !PviUInt16ObjectTemp.TransmitError )
										{
											PviUInt16ObjectTemp.nWriteState = (int)PviObject.WriteState.BlockWriteRequest;
											lock (htTransactionPviObjectByPviIndex.SyncRoot)
											{
												htTransactionPviObjectByPviIndex[PviUInt16ObjectTemp.PviObjectIndex] = PviUInt16ObjectTemp;
											}
										}
										PviUInt16ObjectTemp.setVal( PmConversion.ToInt( sData ) );
									}
								}
								else if (  sPviDataType.Equals( "i8" ) )
								{
									PviInt8 PviInt8ObjectTemp = (PviInt8)PviObjectTemp;
									if ( PviInt8ObjectTemp == null )
									{
										PviInt8ObjectTemp = _PviCom.GetPviInt8( sTaskName, sFPviObject );
										if ( PviInt8ObjectTemp == null )
										{
											if ( lctPviAdditionals == null )
											{
												PviInt8ObjectTemp = _PviCom.CreatePviInt8( sTaskName, sFPviObject, nAccessMode, nRefreshRate );
											}
											else
											{
												PviInt8ObjectTemp = _PviCom.CreatePviInt8( lctPviAdditionals );
											}
                                            PviInt8ObjectTemp.ExplicitWrite = bExplicitWrite;
										}
										if ( !sPmDataType.Equals( "int" ) )
										{
											bDataTypeMismatchError = true;
										}
										else
										{
											KeepObjectAndInfos( sPmId, sPmIdAndIndex, PviInt8ObjectTemp );
										}
                                    }
									if ( ( (nAccessMode&(int)PviObject.Access.Write) != 0) && !(PviInt8ObjectTemp.ExplicitWrite) )
									{
										if ( bTransactionActive && !PviInt8ObjectTemp.ExcludedFromTransaction && !PviInt8ObjectTemp.TransmitError )
										{
											PviInt8ObjectTemp.nWriteState = (int)PviObject.WriteState.BlockWriteRequest;
											lock (htTransactionPviObjectByPviIndex.SyncRoot)
											{
												htTransactionPviObjectByPviIndex[PviInt8ObjectTemp.PviObjectIndex] = PviInt8ObjectTemp;
											}
										}
										PviInt8ObjectTemp.setVal( PmConversion.ToInt( sData ) );
									}
								}
								else if (  sPviDataType.Equals( "u8" ) )
								{
									PviUInt8 PviUInt8ObjectTemp = (PviUInt8)PviObjectTemp;
									if ( PviUInt8ObjectTemp == null )
									{
										PviUInt8ObjectTemp = _PviCom.GetPviUInt8( sTaskName, sFPviObject );
										if ( PviUInt8ObjectTemp == null )
										{
											if ( lctPviAdditionals == null )
											{
												PviUInt8ObjectTemp = _PviCom.CreatePviUInt8( sTaskName, sFPviObject, nAccessMode, nRefreshRate );
											}
											else
											{
												PviUInt8ObjectTemp = _PviCom.CreatePviUInt8( lctPviAdditionals );
											}
                                            PviUInt8ObjectTemp.ExplicitWrite = bExplicitWrite;
										}
										if ( !sPmDataType.Equals( "int" ) )
										{
											bDataTypeMismatchError = true;
										}
										else
										{
											KeepObjectAndInfos( sPmId, sPmIdAndIndex, PviUInt8ObjectTemp );
										}
                                    }
									if ( ( (nAccessMode&(int)PviObject.Access.Write) != 0) && !(PviUInt8ObjectTemp.ExplicitWrite) )
									{
										if ( bTransactionActive && !PviUInt8ObjectTemp.ExcludedFromTransaction && !PviUInt8ObjectTemp.TransmitError )
										{
											PviUInt8ObjectTemp.nWriteState = (int)PviObject.WriteState.BlockWriteRequest;
											lock (htTransactionPviObjectByPviIndex.SyncRoot)
											{
												htTransactionPviObjectByPviIndex[PviUInt8ObjectTemp.PviObjectIndex] = PviUInt8ObjectTemp;
											}
										}
										PviUInt8ObjectTemp.setVal( PmConversion.ToInt( sData ) );
									}
								}
								else if (  sPviDataType.Equals( "boolean" ) )
								{
									PviBool PviBoolObjectTemp = (PviBool)PviObjectTemp;
									if ( PviBoolObjectTemp == null )
									{
										PviBoolObjectTemp = _PviCom.GetPviBool( sTaskName, sFPviObject );
										if ( PviBoolObjectTemp == null )
										{
											if ( lctPviAdditionals == null )
											{
												PviBoolObjectTemp = _PviCom.CreatePviBool( sTaskName, sFPviObject, nAccessMode, nRefreshRate );
											}
											else
											{
												PviBoolObjectTemp = _PviCom.CreatePviBool( lctPviAdditionals );
											}
                                            PviBoolObjectTemp.ExplicitWrite = bExplicitWrite;
										}
										if ( !sPmDataType.Equals( "int" ) )
										{
											bDataTypeMismatchError = true;
										}
										else
										{
											KeepObjectAndInfos( sPmId, sPmIdAndIndex, PviBoolObjectTemp );
										}
                                    }
									int nInt = PmConversion.ToInt( sData );
									if ( ( (nAccessMode&(int)PviObject.Access.Write) != 0) && !(PviBoolObjectTemp.ExplicitWrite) )
									{
										if ( bTransactionActive && !PviBoolObjectTemp.ExcludedFromTransaction && !PviBoolObjectTemp.TransmitError )
										{
											PviBoolObjectTemp.nWriteState = (int)PviObject.WriteState.BlockWriteRequest;
											lock (htTransactionPviObjectByPviIndex.SyncRoot)
											{
												htTransactionPviObjectByPviIndex[PviBoolObjectTemp.PviObjectIndex] = PviBoolObjectTemp;
											}
										}
										if ( nInt == 0 )
											PviBoolObjectTemp.setVal( false );
										else PviBoolObjectTemp.setVal( true );
									}
								}
								else if ( sPviDataType.StartsWith( "wstring" ) )
								{
									try		//in letzter Zeit großes String-Chaos -> abfangen und weitermachen
									{
										PviStringUsInt PviStringObjectTemp = (PviStringUsInt)PviObjectTemp;
										if ( PviStringObjectTemp == null )
										{
											// The length follows the type prefix: "wstring" is 7
											// characters and "string" is 6, so "string80" gives
											// 80. A type string with no number makes Parse throw,
											// and the catch below skips that element.
											int strLen = int.Parse( sPviDataType.Substring( 7 ) );
											PviStringObjectTemp = _PviCom.GetPviStringUsInt( sTaskName, sFPviObject );
											if ( PviStringObjectTemp == null )
											{
												PviStringObjectTemp = _PviCom.CreatePviStringUsInt( sTaskName, sFPviObject, nAccessMode, nRefreshRate, strLen );
												PviStringObjectTemp.ExplicitWrite = bExplicitWrite;
											}
											if ( !sPmDataType.Equals( "String" ) )
											{
												bDataTypeMismatchError = true;
											}
											else
											{
												KeepObjectAndInfos( sPmId, sPmIdAndIndex, PviStringObjectTemp );
											}
                                        }
										if ( ( (nAccessMode&(int)PviObject.Access.Write) != 0) && !(PviStringObjectTemp.ExplicitWrite) )
										{
											if ( bTransactionActive && !PviStringObjectTemp.ExcludedFromTransaction && !PviStringObjectTemp.TransmitError )
											{
												PviStringObjectTemp.nWriteState = (int)PviObject.WriteState.BlockWriteRequest;
												lock (htTransactionPviObjectByPviIndex.SyncRoot)
												{
													htTransactionPviObjectByPviIndex[PviStringObjectTemp.PviObjectIndex] = PviStringObjectTemp;
												}
											}
											PviStringObjectTemp.setVal( sData );
										}
									}
									catch { }
								}
								else if ( sPviDataType.StartsWith( "string" ) )
								{
									try		//in letzter Zeit großes String-Chaos -> abfangen und weitermachen
									{
										PviString PviStringObjectTemp = (PviString)PviObjectTemp;
										if ( PviStringObjectTemp == null )
										{
											int nStringLen = System.Int32.Parse( sPviDataType.Substring( 6 ) );
											PviStringObjectTemp = _PviCom.GetPviString( sTaskName, sFPviObject );
											if ( PviStringObjectTemp == null )
											{
												if ( lctPviAdditionals == null )
												{
													PviStringObjectTemp = _PviCom.CreatePviString( sTaskName, sFPviObject, nAccessMode, nRefreshRate, nStringLen );
												}
												else
												{
													// The shared properties object is completed here
													// because the string length is known only in this
													// branch.
													lctPviAdditionals.VarLengthInt = nStringLen;
													lctPviAdditionals.VarType = "string";
													PviStringObjectTemp = _PviCom.CreatePviString( lctPviAdditionals );
												}
                                                PviStringObjectTemp.ExplicitWrite = bExplicitWrite;
											}
											if ( !sPmDataType.Equals( "String" ) )
											{
												bDataTypeMismatchError = true;
											}
											else
											{
												KeepObjectAndInfos( sPmId, sPmIdAndIndex, PviStringObjectTemp );
											}
                                        }
										if ( ( (nAccessMode&(int)PviObject.Access.Write) != 0) && !(PviStringObjectTemp.ExplicitWrite) )
										{
											if ( bTransactionActive && !PviStringObjectTemp.ExcludedFromTransaction && !PviStringObjectTemp.TransmitError )
											{
												PviStringObjectTemp.nWriteState = (int)PviObject.WriteState.BlockWriteRequest;
												lock (htTransactionPviObjectByPviIndex.SyncRoot)
												{
													htTransactionPviObjectByPviIndex[PviStringObjectTemp.PviObjectIndex] = PviStringObjectTemp;
												}
											}
											PviStringObjectTemp.setVal( sData );
										}
									}
									catch { }
								}
								StopWatches.Instance.LogLapTimeSpan( "PviPmXfer.pmDataGroup_PmData.for", "030" );
								if ( bDataTypeMismatchError )
								{
									ErrorHandling.Raise( ErrorHandling.Level.Error, "PviPmXfer Error: DataType mismatch; PmId=" + sPmId + ", PM DataType=" + sPmDataType + ", PviDataType=" + sPviDataType );
								}
								StopWatches.Instance.LogTotalTime( "PviPmXfer.pmDataGroup_PmData.for" );
							}
						}
                    }
                }
                catch { }
          	}
			StopWatches.Instance.LogTotalTime( "PviPmXfer.pmDataGroup_PmData" );
		}

		#region auxiliary

		/// <summary>
		/// Overwrites any earlier entry for the same key instead of adding a duplicate. Call it
		/// only when an object has just been obtained or created, because it is on the
		/// high-throughput write path.
		/// </summary>
		private void KeepObjectAndInfos( string sPmId, string sPmIdAndIndex, PviObject pviObject )
		{
			//wegen großem Durchsatz dieser Methode bereits vorhandene PviObjektzeiger tauschen
			//-> Also diese Methode nur bei Anlegen der Objekte verwenden !
			lock ( lockObject )
			{
				htPviObjectByPmIdAndIndex[ sPmIdAndIndex ] = pviObject;

				// An object without a PVI index yet (index 0 or below) is parked under "Task/Var".
				// pviCom_PviObjectConnected moves it into htPviIndexToPmId once the index is
				// known.
				if ( pviObject.PviObjectIndex > 0 )
				{
					htPviIndexToPmId[ pviObject.PviObjectIndex ] = sPmId;
				}
				else
				{
                    htPmIdByTaskVarName[pviObject.TaskName + "/" + pviObject.VarName] = sPmId;
				}
			}
		}
		#endregion


		#region initialize/deinitialize

		/// <summary>
		/// Initialize der Klasse PviPmXfer
		/// </summary>
		/// <param name="pmDataView"></param>
		public void initialize( PmDataView pmDataView )
		{
			// PviCom must be set first, because the handlers are attached to it here.
			if ( _PviCom == null )
			{
				throw new ApplicationException( "PviCom is null; set before calling Initialize!" );
			}
			this.pmDataView = pmDataView;
			pmDataGroup.PmDataViewName = pmDataView.PmDataViewName;
			pmDataGroup.Enabled = true;

			// PmData writes are attached only after InitializeFinished, so no model change is sent
			// before the connection is ready.
			_PviCom.ReceivedNewValue += new PviObjectEventHandler( pviCom_ReceivedNew );
			_PviCom.PviObjectConnected += new PviObjectEventHandler( pviCom_PviObjectConnected );
			_PviCom.InitializeFinished += new EventHandler( pviCom_InitializeFinished );
		}

		/// <summary>
		/// Deinitialize der Klasse PviPmXfer
		/// </summary>
		public void deinitialize()
		{
			OnDeinitializing( EventArgs.Empty );
            // Objects are disposed before the maps are cleared, because this map is the only list
            // of the created objects that is shown here.
            foreach (PviObject PviObjectTemp in htPviObjectByPmIdAndIndex.Values)
            {
                PviObjectTemp.dispose();
            }
			htPviObjectByPmIdAndIndex.Clear();
			htPviIndexToPmId.Clear();
			// The abort happens before PviCom is released and raises a last ready event for any
			// open transaction.
			if ( this._TransactionState != TransactionStates.Idle )
			{
				TransactionAbort();
			}
			htTransactionPviObjectByPviIndex.Clear();

			pmDataView = null;
            pmDataGroup.PmDataViewName = "";
			
			if ( _PviCom != null )
			{
				_PviCom.ReceivedNewValue -= new PviObjectEventHandler( pviCom_ReceivedNew );
				_PviCom.PviObjectConnected -= new PviObjectEventHandler( pviCom_PviObjectConnected );
				_PviCom.InitializeFinished -= new EventHandler( pviCom_InitializeFinished );
				_PviCom = null;
			}
		}

		#endregion


		#region PVI event handlers, ReceivedNew
        /// <summary>
		/// Reaktion auf das Pvi-Ereignis wenn ein Pvi Connect aufgelöst wurde.
		/// </summary>
	    private void pviCom_InitializeFinished( object sender, EventArgs e )
	    {
		    // Nach Initialisieren die nötigen EventHandler einhängen:
		    // Wird beim Lesen von Werten aus dem PLC ausgelöst -> Einstellungen changen.
            pmDataGroup.PmData += new PmDataEventHandler( this.pmDataGroup_PmData );
		    // Wird nach Senden aller Werte (Transaktionsbetrieb) im PLC ausgelöst -> Rekord speichern, wenn noch was anliegt.
            _PviCom.TransmittedNewValue += new PviObjectEventHandler( this.pviCom_TransmittedNewValue );
		    //	Einen eventuell bereits aktivierten Transaktionsmodus beenden:
            TransactionEnd( 10000 );
        }

		private void pviCom_TransmittedNewValue(object sender, PviObjectEventArgs e)
		{
			bool bTransmitTransactionReady = false;
			lock ( htTransactionPviObjectByPviIndex.SyncRoot )
			{
				PviObject PviObjectTemp = (PviObject)htTransactionPviObjectByPviIndex[ e.PviObject.PviObjectIndex ];

				if ( PviObjectTemp != null )
				{
					// Erfolgreich gesendetes PviObject aus der Transaktionsliste entfernen
					htTransactionPviObjectByPviIndex.Remove( e.PviObject.PviObjectIndex );
					// Wenn alle Objecte 
					if ( htTransactionPviObjectByPviIndex.Count == 0 )
					{
						bTransmitTransactionReady = true;
					}
				}
			}

			// Wenn jetzt alle Parameter transferiert wurden, wird Speichervorgang initiiert
			if ( bTransmitTransactionReady == true )
			{
				_TransactionState = TransactionStates.Idle;
				OnTransmitTransactionReady( new StringEventArgs( sTransactionId ) );
				sTransactionId = "";
			}
		}
		

		/// <summary>
		/// onPviConnected<br/>
		/// is called from PviCom object when VarObject was can be connected.<br/>
		/// We get a Pvi Index now. Normally the object is known then and we can use the map
		/// to retrieve the PVI Objects, if the object is known and not have thousands of objects.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void pviCom_PviObjectConnected( object sender, PviObjectEventArgs e )
		{
			lock ( lockObject )
			{
				// Ursprungs-PmId eines PviObjektes in htPviIndexToPmId hinterlegen wenn noch nicht früh angelegt
                if (!htPviIndexToPmId.ContainsKey(e.PviObject.PviObjectIndex))
                {
                    string postLate = e.PviObject.TaskName + "/" + e.PviObject.VarName;

                    string s;
                    if (htPmIdByTaskVarName.TryGetValue(postLate, out s))
                    {
                        htPviIndexToPmId[e.PviObject.PviObjectIndex] = s;
                        htPmIdByTaskVarName.Remove(postLate);
                    }
                }
			}
		}

		/// <summary>
		/// Reaktion auf das Pvi-Ereignis wenn ein neuer Wert von der PLC-Seite her vorliegt.
		/// </summary>
		/// <param name="source"></param>
		/// <param name="e"></param>
        protected void pviCom_ReceivedNew(object source, PviObjectEventArgs e)
        {
			int nTickCountBegin = Environment.TickCount;
			PviObject pviObjectTemp = e.PviObject;
			int nPviObjIdx = pviObjectTemp.PviObjectIndex;
			// PviObject-Index wird benutzt, um von den Pvi-Objekten auf die eigentlichen PM-Objekten schließen zu können.
			// Vorteil: Hier entfällt das Parsen bei der Suche der PM-ID bzw. die Liste der geholten Arrays z.B. einer
			//Nackensteife wird möglich - wie aufwendig wäre das per Parsing bei jedem Methodenaufruf speicherdruckoptimier? 
            string sPmId = (string)htPviIndexToPmId[nPviObjIdx];

			// Only variables registered through KeepObjectAndInfos or pviCom_PviObjectConnected
			// have a PM-ID; values for any other PVI object are ignored here, and only the timing
			// statistic is recorded.
			if ( !( sPmId == null || sPmId == "" ) )
			{
				int nIndex = 0;
				try
				{
					//  Wenn der UPDATE Wert beim Laden des Forms zu früh kommt, gibts Exception bei unteren Befehl: dieser wird abgefangen.
					//  mit einem TRY CATCH abgefangen!
					PmNode pmNode = pmDataView.GetPmNode( sPmId );
					NameValueList PmNodeProperties = pmNode.GetPropertiesCloned();

                    string sArraySize = PmNodeProperties.GetProperty("ArraySize", "1");
					// For array items the element index comes from the PVI object. Scalars always
					// use index 0.
					if ( sArraySize != "1" )
					{
						// Wenn die PM-Varibale ein Array ist, muß ihr Index gefunden werden, um auf dem richtigen Array-Element in
						// der PM-Datenbank das set zu machen.
						nIndex = pviObjectTemp.VarIndex;
					}

					string sDataType;
					// The locked PM-ID and index must be set before the model is updated, because
					// setting a value raises PmData events that come back into pmDataGroup_PmData.
					// That handler uses them to skip this element.
					lock ( lockObject )
					{
						nLockedPmIdIndex= nIndex;
						sLockedPmId = sPmId;
					}
					sDataType = PmNodeProperties.GetProperty("DataType", "");
					if ( sDataType.Equals( "int" ) )
					{
						int nValuePM = 0;
						//Der angekommene PVI-Wert wird in PM-Format umgewandelt und die Array-ID stimmt auch
						//(bei Int-Variablen ist das ArrayElement ohne Bedeutung (wenn das Array > als eins ist))
						nValuePM = PmConversion.ToInt(pviObjectTemp.GetValString());

						//Setzen des Wertes in dem PM-Objekt 
						//dies verursacht ein Event, welches die UI aktualisieren lässt (für den Report Monitor)
						pmDataView.SetIntValue( sPmId, nIndex, nValuePM );
					}
					else if ( pviObjectTemp is PviFloat32 )
					{
						float fValue = ( (PviFloat32)pviObjectTemp ).getVal();

						//Setzen des Wertes in dem PM-Objekt 
						//  Dies verursacht ein Event, welches die UI aktualisieren lässt (für den Report Monitor)
						pmDataView.SetFloatValue( sPmId, nIndex, fValue );
                      }
					  else
					  {
						//  Der angekommene PVI-Wert wird umgewandelt und an der ArrayID abgelegt.
						//  Fall, bei dem Arrays nicht indiziert sind: PVI-Array durchläuft alle PM-Arrays synchron,
						//  da dieser Code wegen fehlen des Indexes von 1 bis < ASize (bzw. null bis < ASize) durchgeführt wird.
						//  Da diese Schleife immer von ganz vorne geht, wird der Index zuerst auf null gesetzt.
						//  Fall, bei dem Arrays indiziert sind: Der PVI-Wert sollte nur beim entsprechenden PM-Index gesetzt werden.
						pmDataView.SetValue( sPmId, nIndex, pviObjectTemp.GetValString());
					}
				}
				catch ( Exception f )
				{
					// Early values, for example ones that arrive before the model is ready, are
					// dropped silently unless the error event is enabled.
					if ( ReceivedNewValueOverPviErrorEventEnabled == true )
					{
						FunctionList funcList = new FunctionList( new Function( "PviPmXferError", "Receiving value over PVI and setting at DataView" ) );
						funcList.AddFunction( new Function( "PmId", sPmId ) );
						funcList.AddFunction( new Function( "Value", pviObjectTemp.GetValString() ) );
						funcList.AddFunction( new Function( "Index", nIndex.ToString() ) );
						funcList.AddFunction( new Function( "Message", f.Message ) );
						OnReceivedNewValueOverPviError( new StringEventArgs( funcList.ToString() ) );
					}
				}
				finally 
				{
					// The lock is always cleared, even after an exception, so that later model
					// changes to this element are written to the controller again.
					lock( lockObject )
					{
						sLockedPmId = "";
						nLockedPmIdIndex = -1;
					}
				}
			}
			int nTickCountDiff = Environment.TickCount - nTickCountBegin;
			StatisticalValues.Instance[ "PviPmXfer.onReceivedNewValueOverPvi" ].AddValue( nTickCountDiff );
        }
		#endregion
	}
}
