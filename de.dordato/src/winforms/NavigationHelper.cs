/*
 * Ties a form or control into a navigation hierarchy. It keeps the NavNode it was connected with,
 * a list of connected navigatables that share its life cycle, and a table of sub navigatables
 * keyed by id; only the one under ActivatedNavId is shown in NavigatableContainer. Activation,
 * deactivation, key presses and push-button changes first raise this helper's own event. They then
 * go to each connected navigatable and to the activated sub navigatable, while connecting and
 * disconnecting reach all sub navigatables. The Can… methods send the cancelable Activating or
 * DeActivating events down the same path with one shared CancelEventArgs.
 */
using System;
using System.ComponentModel;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;

namespace de.dordato.winforms {
	/// <summary>
	/// The NavigationHelper must be instanciated in any component (form or user control) wished to be
	/// integrated into the navigation framework.
	/// 
	/// It holds the NavNode of its component, the navigatables connected to it and the sub navigatables
	/// shown in its navigatable container, and passes navigation events on to them.
	/// </summary>
	[ToolboxItem( true )]
	[ToolboxBitmap( typeof( NavigationHelper ) )]
	[ProvideProperty( "Connected", typeof( Navigatable ) )]
	public class NavigationHelper:System.ComponentModel.Component, System.ComponentModel.IExtenderProvider {
		/// <summary>
		/// Set by Connect and cleared by DisConnect, so it is null while the helper is not
		/// connected.
		/// </summary>
		[Browsable( false )]
		public NavNode NavNode {
			get { return _NavNode; }
		}

		#region provide a list of features for toolbox components
		/// <summary>
		/// Navigatables whose Connected extender property is true, in the order they were switched
		/// on. They follow this helper through connect, activate, deactivate and input events.
		/// </summary>
		ArrayList alConnectedNavigatables = new ArrayList();
		/// <summary>
		/// Offers the Connected property only to Navigatable components.
		/// </summary>
		bool IExtenderProvider.CanExtend( object extendee ) {
			if ( extendee is Navigatable ) {
				return true;
			} else {
				return false;
			}
		}
		/// <summary>
		/// This getter and SetConnected form the designer's Connected extender property. True means
		/// the navigatable is in the connected list.
		/// </summary>
		[DefaultValue( false )]
		public bool GetConnected( Navigatable navigatable ) {
			return alConnectedNavigatables.Contains( navigatable );
		}
		[DefaultValue( false )]
		public void SetConnected( Navigatable navigatable, bool value ) {
			// Adding a navigatable that is already listed, or removing one that is not, does
			// nothing. One switched on after this helper is connected is connected at once with
			// this NavNode. Switching off only drops it from the list and does not disconnect it.
			if ( value && !alConnectedNavigatables.Contains( navigatable ) ) {
				alConnectedNavigatables.Add( navigatable );
				if ( _Connected ) {
					navigatable.NavigationHelper.Connect( this.NavNode );
				}
			} else if ( !value && alConnectedNavigatables.Contains( navigatable ) ) {
				alConnectedNavigatables.Remove( navigatable );
			}
		}
		public Navigatable[] ConnectedNavigatables {
			get {
				// Returns a copy, so changing the array leaves the connected list as it is.
				Navigatable[] navigatables = new Navigatable[alConnectedNavigatables.Count];
				alConnectedNavigatables.CopyTo( navigatables );
				return navigatables;
			}
		}
		#endregion

		#region navigation operations
		private NavNode _NavNode;
		private System.ComponentModel.Container components = null;

		private bool _Active = false;
		private bool _Connected = false;
		private Navigatable _ParentNavigatable = null;
		/// <summary>
		/// Cleared on the first activation, and DisConnect does not reset it, so FirstTimeActivated
		/// fires once for the helper's lifetime.
		/// </summary>
		private bool FirstActivation = true;
		private int _ActivationCount = 0;
		/// <summary>
		/// this field is set true, when the last deactivation request was refused by a listener.
		/// </summary>
		internal bool bDeActivatingCancelled = false;
		[Browsable( false )]
		public bool Active {
			get { return _Active; }
		}

		/// <summary>
		/// Called every time the navigatable form or control is connected to the navigation structure 
		/// </summary>
		[Description( "Fired if the navigatable form or control is connected to the navigation structure. This happens once at initialization time." )]
		public event EventHandler Connected;
		/// <summary>
		/// The Connected event fires only on the first connect. Each call still reconnects every
		/// connected navigatable with this NavNode and connects any sub navigatable not yet
		/// connected. _Connected is set only after this cascade, so code running during it still
		/// sees this helper as unconnected.
		/// </summary>
		protected virtual void OnConnected( EventArgs e ) {
			if ( !_Connected ) {
				if ( Connected != null ) {
					Connected( this, e );
				}
			}
			foreach ( Navigatable navigatable in alConnectedNavigatables ) {
				navigatable.NavigationHelper.Connect( this.NavNode );
			}
			foreach ( Navigatable navigatable in htNavigatablesByNavId.Values ) {
				if ( !navigatable.NavigationHelper._Connected ) {
					navigatable.NavigationHelper.Connect( this.NavNode );
				}
			}
			_Connected = true;
		}
		/// <summary>
		/// Called every time the navigatable form or control iis disconnected from the navigation structure 
		/// </summary>
		[Description( "Fired if the navigatable form or control is disconnected from the navigation structure. This happens once at the end of the lifetime." )]
		public event EventHandler DisConnected;
		/// <summary>
		/// Unlike Connected, DisConnected fires on every call. Connected navigatables are always
		/// disconnected, but sub navigatables only when they are connected, so a sub navigatable is
		/// not disconnected twice.
		/// </summary>
		protected virtual void OnDisConnected( EventArgs e ) {
			if ( DisConnected != null ) {
				DisConnected( this, e );
			}
			foreach ( Navigatable navigatable in alConnectedNavigatables ) {
				navigatable.NavigationHelper.DisConnect();
			}
			foreach ( Navigatable navigatable in htNavigatablesByNavId.Values ) {
				if ( navigatable.NavigationHelper._Connected ) {
					navigatable.NavigationHelper.DisConnect();
				}
			}
			_Connected = false;
		}
		/// <summary>
		/// Stores the node before raising events, so handlers and the cascaded Connect calls
		/// already see the new NavNode.
		/// </summary>
		internal void Connect( NavNode navNode ) {
			_NavNode = navNode;
			OnConnected( EventArgs.Empty );
		}
		/// <summary>
		/// The helper takes the given parent and operator even when they are null. It hands them on
		/// to its connected navigatables only when both are non-null.
		/// </summary>
		internal void SetParentNavigatable( Navigatable navigatable, NavOperator navOperator ) {
			_ParentNavigatable = navigatable;
			SetNavOperator( navOperator );
			foreach ( Navigatable connectedNavigatable in alConnectedNavigatables ) {
				if ( navigatable != null && navOperator != null ) {
					connectedNavigatable.NavigationHelper.SetParentNavigatable( navigatable, navOperator );
				}
			}
		}
		/// <summary>
		/// Events and the cascade run while NavNode is still set. Afterwards the node is dropped
		/// and the helper counts as inactive, without raising DeActivated.
		/// </summary>
		internal void DisConnect() {
			OnDisConnected( EventArgs.Empty );
			_NavNode = null;
			_Active = false;
		}

		/// <summary>
		/// Called every time the navigatable form or control is going to be activated (deselect another navigatable and select this one)
		/// </summary>
		[Description( "Fired every time the navigatable form or control is going to be activated. The listener can prevent activation by setting e.Cancel=true." )]
		public event System.ComponentModel.CancelEventHandler Activating;
		/// <summary>
		/// One CancelEventArgs travels through this helper's listeners, each connected navigatable
		/// and the activated sub navigatable. A later listener sees, and may overwrite, an earlier
		/// Cancel, so the value left at the end decides.
		/// </summary>
		protected virtual void OnActivating( System.ComponentModel.CancelEventArgs e ) {
			if ( Activating != null ) {
				Activating( this, e );
			}
			foreach ( Navigatable navigatable in alConnectedNavigatables ) {
				navigatable.NavigationHelper.OnActivating( e );
			}
			if ( ActivatedNavigatable != null ) {
				ActivatedNavigatable.NavigationHelper.OnActivating( e );
			}
		}
		/// <summary>
		/// Returns true when no listener in the cascade left Cancel set. Nothing is activated here.
		/// </summary>
		internal bool CanActivate() {
			System.ComponentModel.CancelEventArgs e = new System.ComponentModel.CancelEventArgs();
			OnActivating( e );
			return !e.Cancel;
		}

		[Description( "Fired before the Activated event is fired the first time." )]
		public event EventHandler FirstTimeActivated;

		/// <summary>
		/// Called every time the navigatable form or control is activated (selected and made visible)
		/// </summary>
		[Description( "Fired every time the navigatable form or control is activated (selected and made visible)." )]
		public event EventHandler Activated;

		/// <summary>
		/// Connected navigatables and the activated sub navigatable that lack a connection or a
		/// NavNode are connected first, so they are ready when events fire and when they are
		/// activated at the end. FirstTimeActivated fires once, before Activated. Children are
		/// activated after this helper's own events, so parent handlers run before child handlers.
		/// </summary>
		protected virtual void OnActivated( EventArgs e ) {
			foreach ( Navigatable navigatable in alConnectedNavigatables ) {
				if ( !navigatable.NavigationHelper._Connected || navigatable.NavigationHelper._NavNode == null ) {
					navigatable.NavigationHelper.Connect( this.NavNode );
				}
			}
			if ( ActivatedNavigatable != null ) {
				if ( !ActivatedNavigatable.NavigationHelper._Connected || ActivatedNavigatable.NavigationHelper._NavNode == null ) {
					ActivatedNavigatable.NavigationHelper.Connect( this.NavNode );
				}
			}
			if ( FirstActivation ) {
				FirstActivation = false;
				WinFormUtils.FireEventSynchronized( FirstTimeActivated, this, (EventArgs) e );
			}
			WinFormUtils.FireEventSynchronized( Activated, this, (EventArgs) e );

			foreach ( Navigatable navigatable in alConnectedNavigatables ) {
				navigatable.NavigationHelper.Activate();
			}
			if ( ActivatedNavigatable != null ) {
				ActivatedNavigatable.NavigationHelper.Activate();
			}
		}
		/// <summary>
		/// _Active is set before the events, so a repeated call made during them is ignored. The
		/// count grows only after OnActivated returns, so handlers see the number of earlier
		/// activations, which is 0 on the first.
		/// </summary>
		public void Activate() {
			if ( !_Active ) {
				_Active = true;
				OnActivated( EventArgs.Empty );
				++_ActivationCount;
			}
		}
		public int ActivationCount {
			get { return _ActivationCount; }
		}

		/// <summary>
		/// Called every time the navigatable form or control is going to be deactivated (another navigatable will be activated)
		/// </summary>
		[Description( "Fired every time the navigatable form or control is going to be deactivated. The listener can prevent deactivation by setting e.Cancel=true." )]
		public event System.ComponentModel.CancelEventHandler DeActivating;
		protected virtual void OnDeActivating( System.ComponentModel.CancelEventArgs e ) {
			if ( DeActivating != null ) {
				DeActivating( this, e );
			}
			foreach ( Navigatable navigatable in alConnectedNavigatables ) {
				navigatable.NavigationHelper.OnDeActivating( e );
			}
			if ( ActivatedNavigatable != null ) {
				ActivatedNavigatable.NavigationHelper.OnDeActivating( e );
			}
		}
		/// <summary>
		/// Besides returning the outcome, it records it in bDeActivatingCancelled.
		/// </summary>
		internal bool CanDeActivate() {
			System.ComponentModel.CancelEventArgs e = new System.ComponentModel.CancelEventArgs();
			OnDeActivating( e );
			bDeActivatingCancelled = e.Cancel;
			return !e.Cancel;
		}

		/// <summary>
		/// Called every time the navigatable form or control is deactivated
		/// </summary>
		[Description( "Fired every time the navigatable form or control is deactivated; this happens before another navigatable element is activated." )]
		public event EventHandler DeActivated;
		/// <summary>
		/// Own listeners run first. Then the connected navigatables and the activated sub
		/// navigatable are deactivated, and each of them ignores the call when already inactive.
		/// </summary>
		protected virtual void OnDeActivated( EventArgs e ) {
			if ( DeActivated != null ) {
				DeActivated( this, e );
			}
			foreach ( Navigatable navigatable in alConnectedNavigatables ) {
				navigatable.NavigationHelper.DeActivate();
			}
			if ( ActivatedNavigatable != null ) {
				ActivatedNavigatable.NavigationHelper.DeActivate();
			}
		}
		/// <summary>
		/// Only an active helper raises DeActivated, and _Active is cleared before the events run.
		/// </summary>
		public void DeActivate() {
			if ( _Active ) {
				_Active = false;
				OnDeActivated( new EventArgs() );
			}
		}

		public event KeyEventHandler KeyPressed;
		public event NavNodeEventHandler SubNavigatableSelected;
		protected virtual void OnSubNavigatableSelected( NavNodeEventArgs e ) {
			WinFormUtils.FireEvent( this.SubNavigatableSelected, this, e );
		}
		/// <summary>
		/// Only records the selected sub node. The SubNavigatableSelected event fires only when
		/// bFireEvent is true.
		/// </summary>
		internal void SelectSubNavigatable( NavNode navNode, bool bFireEvent ) {
			_SubNavNode = navNode;
			if ( bFireEvent ) {
				OnSubNavigatableSelected( new NavNodeEventArgs( navNode ) );
			}
		}
		NavNode _SubNavNode = null;
		public NavNode SubNavNode {
			get { return _SubNavNode; }
		}
		/// <summary>
		/// Key presses are not filtered. Every connected navigatable and the activated sub
		/// navigatable get the same KeyEventArgs after this helper's KeyPressed listeners.
		/// </summary>
		protected virtual void OnKeyPressed( KeyEventArgs e ) {
			if ( KeyPressed != null ) {
				KeyPressed( this, e );
			}
			foreach ( Navigatable navigatable in alConnectedNavigatables ) {
				navigatable.NavigationHelper.OnKeyPressed( e );
			}
			if ( ActivatedNavigatable != null ) {
				ActivatedNavigatable.NavigationHelper.OnKeyPressed( e );
			}
		}
		internal void KeyPress( KeyEventArgs e ) {
			OnKeyPressed( e );
		}

		/// <summary>
		/// Called every time some toolbar button is pressed
		/// </summary>
		public event PushButtonEventHandler PushButtonChanged;
		/// <summary>
		/// A push-button change reaches this helper's listeners first, then each connected
		/// navigatable, then the activated sub navigatable, all with the same arguments.
		/// </summary>
		protected virtual void OnPushButtonChanged( PushButtonEventArgs e ) {
			if ( PushButtonChanged != null ) {
				PushButtonChanged( this, e );
			}
			foreach ( Navigatable navigatable in alConnectedNavigatables ) {
				navigatable.NavigationHelper.OnPushButtonChanged( e );
			}
			if ( ActivatedNavigatable != null ) {
				ActivatedNavigatable.NavigationHelper.OnPushButtonChanged( e );
			}
		}
		internal void PushButtonChange( PushButtonEventArgs e ) {
			OnPushButtonChanged( e );
		}
		#endregion

		#region static navigation functions
		protected Control _NavigatableContainer = null;

		#region Initialization
		/// <summary>
		/// Adds the helper to the designer container, so the container disposes it along with its
		/// owner.
		/// </summary>
		public NavigationHelper( System.ComponentModel.IContainer container ) {
			///
			/// Required for Windows.Forms class composition support
			///
			container.Add( this );
			InitializeComponent();
		}
		public NavigationHelper() {
			///
			/// Required for Windows.Forms class composition support
			///
			InitializeComponent();
		}
		private void InitializeComponent() {
			components = new System.ComponentModel.Container();
		}
		#endregion

		/// <summary>
		/// Sub navigatables keyed by their navigation id. At most the one under _ActivatedNavId is
		/// shown in NavigatableContainer.
		/// </summary>
		Hashtable htNavigatablesByNavId = new Hashtable();
		public Control NavigatableContainer {
			get { return _NavigatableContainer; }
			set { _NavigatableContainer = value; }
		}
		/// <summary>
		/// NavigatableContainer must be set before this runs, because its controls are cleared
		/// first. The activated sub navigatable, if it is in the table, is shown docked to fill; an
		/// id with no entry leaves the container empty. While active, the operator's target is set
		/// to the navigatable of this NavNode, or to the parent navigatable when there is no
		/// NavNode.
		/// </summary>
		private void refreshNavigatableContainer() {
			_NavigatableContainer.Controls.Clear();
			if ( _ActivatedNavId != null ) {
				Navigatable navigatable = (Navigatable) htNavigatablesByNavId[_ActivatedNavId];
				if ( navigatable != null ) {
					Control c = (Control) navigatable;
					c.Show();
					c.Dock = DockStyle.Fill;
					_NavigatableContainer.Controls.Add( c );
				}
				if ( Active ) {
					if ( this.NavOperator != null && this.NavNode != null ) {
						this.NavOperator.SetNavigationTarget( this.NavNode.Navigatable, true );
					} else if ( _NavOperator != null && _ParentNavigatable != null ) {
						_NavOperator.SetNavigationTarget( _ParentNavigatable, true );
					}
				}
			}
		}

		NavOperator _NavOperator = null;
		[Browsable( false )]
		public NavOperator NavOperator {
			get { return _NavOperator; }
		}
		internal void SetNavOperator( NavOperator value ) {
			_NavOperator = value;
		}
		/// <summary>
		/// Ids come in hashtable order, unsorted, unlike Navigatables.
		/// </summary>
		public string[] NavigatableIDs {
			get {
				string[] navIndices = new string[htNavigatablesByNavId.Keys.Count];
				htNavigatablesByNavId.Keys.CopyTo( navIndices, 0 );
				return navIndices;
			}
		}
		/// <summary>
		/// Hashtable Keys and Values enumerate in matching order. Sorting a copy of the keys with
		/// the values as items therefore orders the navigatables by id: for ids "b" and "a", the
		/// navigatable of "a" comes first.
		/// </summary>
		public Navigatable[] Navigatables {
			get {
				Navigatable[] navigatables = new Navigatable[htNavigatablesByNavId.Values.Count];
				htNavigatablesByNavId.Values.CopyTo( navigatables, 0 );
				string[] navA = new string[navigatables.Length];
				htNavigatablesByNavId.Keys.CopyTo( navA, 0 );
				System.Array.Sort( navA, navigatables );
				return navigatables;
			}
		}
		public bool NavigatableExist( string sNavId ) {
			return htNavigatablesByNavId.ContainsKey( sNavId );
		}
		/// <summary>
		/// Returns null for an unknown id instead of throwing.
		/// </summary>
		public Navigatable GetNavigatable( string sNavId ) {
			if ( htNavigatablesByNavId.ContainsKey( sNavId ) ) {
				return (Navigatable) htNavigatablesByNavId[sNavId];
			} else return null;
		}
		/// <summary>
		/// Only controls are accepted, since they are docked into NavigatableContainer. Replacing
		/// the activated entry switches ActivatedNavId away and back. The old instance is thereby
		/// deactivated, and the new one is shown and, while active, activated. A new navigatable is
		/// connected here only if it is unconnected and this helper already has a NavNode;
		/// otherwise OnConnected connects it later.
		/// </summary>
		public void AddNavigatable( string sNavId, Navigatable navigatable ) {
			if ( !( navigatable is Control ) ) {
				throw new ArgumentException( "Only controls may be added." );
			}
			if ( sNavId == ActivatedNavId ) {
				ActivatedNavId = "";
				htNavigatablesByNavId[sNavId] = navigatable;
				ActivatedNavId = sNavId;
			} else {
				htNavigatablesByNavId[sNavId] = navigatable;
			}
			( (Control) navigatable ).Show();
			if ( !navigatable.NavigationHelper._Connected ) {
				if ( this.NavNode != null ) {
					navigatable.NavigationHelper.Connect( this.NavNode );
				}
			}
		}
		public void RemoveNavigatable( string sNavId ) {
			RemoveNavigatable( sNavId, false );
		}
		/// <summary>
		/// Only a connected navigatable is disconnected and, with bDispose, disposed. The entry is
		/// removed either way, and an unknown id leaves the table unchanged. ActivatedNavId is
		/// kept, so removing the shown navigatable leaves the container empty.
		/// </summary>
		public void RemoveNavigatable( string sNavId, bool bDispose ) {
			Navigatable navigatable = (Navigatable) htNavigatablesByNavId[sNavId];
			if ( navigatable != null && navigatable.NavigationHelper._Connected ) {
				navigatable.NavigationHelper.DisConnect();
				if ( bDispose ) {
					Control control = navigatable as Control;
					if ( control != null ) {
						control.Dispose();
					}
				}
			}
			htNavigatablesByNavId.Remove( sNavId );
			refreshNavigatableContainer();
		}
		public void ClearNavigatables() {
			ClearNavigatables( false );
		}
		/// <summary>
		/// Applies the RemoveNavigatable rules to every entry: only connected ones are disconnected
		/// or disposed. ActivatedNavId is kept while the container is emptied.
		/// </summary>
		public void ClearNavigatables( bool bDispose ) {
			foreach ( Navigatable navigatable in htNavigatablesByNavId.Values ) {
				if ( navigatable.NavigationHelper._Connected ) {
					navigatable.NavigationHelper.DisConnect();
					if ( bDispose ) {
						Control control = navigatable as Control;
						if ( control != null ) {
							control.Dispose();
						}
					}
				}
			}
			htNavigatablesByNavId.Clear();
			refreshNavigatableContainer();
		}
		/// <summary>
		/// Looks up the current id on each call, so it returns null when no id is set or the id has
		/// no entry.
		/// </summary>
		[Browsable( false )]
		public Navigatable ActivatedNavigatable {
			get { 
				if ( _ActivatedNavId == null ) {
					return null;
				} else {
					return (Navigatable) htNavigatablesByNavId[_ActivatedNavId]; 
				}
			}
		}
		private string _ActivatedNavId = null;
		[Browsable( false )]
		public string ActivatedNavId {
			get { return _ActivatedNavId; }
			// Setting the same id does nothing. A change runs in fixed order. First the operator's
			// target is cleared and the old sub navigatable is deactivated. Then the id is
			// switched and the container refilled. Finally the target is set and the new one is
			// activated. Deactivation and activation happen only while this helper is active. The
			// operator of this NavNode's navigatable is preferred over the helper's own.
			set {
				if ( value != _ActivatedNavId ) {
					NavOperator navOperator = null;
					if ( this.NavNode != null ) {
						navOperator = this.NavNode.Navigatable.NavigationHelper.NavOperator;
					}
					if ( _ActivatedNavId != null ) {
						Navigatable prevNavigatable = (Navigatable) htNavigatablesByNavId[_ActivatedNavId];
						if ( prevNavigatable != null ) {
							if ( navOperator != null ) {
								navOperator.SetNavigationTarget( null, false );
							} else if ( _NavOperator != null ) {
								_NavOperator.SetNavigationTarget( null, true );
							}
							if ( Active ) {
								prevNavigatable.NavigationHelper.DeActivate();
							}
						}
					}
					_ActivatedNavId = value;
					refreshNavigatableContainer();
					if ( _ActivatedNavId != null ) {
						Navigatable navigatable = (Navigatable) htNavigatablesByNavId[_ActivatedNavId];
						if ( navigatable != null ) {
							if ( navOperator != null ) {
								navOperator.SetNavigationTarget( this.NavNode.Navigatable, true );
							} else if ( _NavOperator != null && _ParentNavigatable != null ) {
								_NavOperator.SetNavigationTarget( _ParentNavigatable, true );
							}
							if ( Active ) {
								navigatable.NavigationHelper.Activate();
							}
						}
					}
				}
			}
		}
		#endregion
	}
}
