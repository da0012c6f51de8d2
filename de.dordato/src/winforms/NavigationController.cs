/*
 * Keeps a tree of NavNodes under RootNode, plus a separate tree of function-key nodes. On each
 * navigation it swaps the Navigatable of the chosen node into NavigatableContainer and records a
 * back/forward history. A request runs NavigateTo → internalNavigateToNode → internalNavigateTo →
 * internalDoNavigateTo. The third step moves the call to the UI thread and asks CanActivate and
 * CanDeActivate. The last one deactivates the old page, raises the select events, replaces the
 * container's contents and activates the new page. Modal NavDialogs from ShowDialogBegin suspend
 * this until ShowDialogEnd pops them. Inside the current target container, arrow keys move a field
 * selection among NavOperatable controls, and push-button changes are batched through a 50 ms
 * delayed callback.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Security.Cryptography;
using System.Drawing;
using de.dordato.interfaces;
using de.dordato.util;

namespace de.dordato.winforms
{
	/// <summary>
	/// Component that NavOperatable controls report their selection, keys and push-button changes
	/// to, through the NavOperator interface it implements.
	/// </summary>
	[ToolboxItem(false)]
	public class NavigationController : System.ComponentModel.Component, NavOperator
	{
		/// <summary>
		/// Pairs an open dialog with its result handler, so the handler can be passed to ShowDialog
		/// again when the dialog above it is closed.
		/// </summary>
		private class NavDialogInfo
		{
			public NavDialog NavDialog;
			public DialogResultHandler DialogResultHandler;
			public NavDialogInfo(NavDialog navDialog, DialogResultHandler dialogResultHandler)
			{
				NavDialog = navDialog;
				DialogResultHandler = dialogResultHandler;
			}
		}

		/// <summary>
		/// One candidate edit field for keyboard moves: the field's local index within its
		/// NavOperatable, the operatable itself and the edit control that marks its place on
		/// screen.
		/// </summary>
		private class Field
		{
			internal int nIdx;
			internal NavOperatable navOperatable;
			internal System.Windows.Forms.Control control;

			internal Field(int nIdx, NavOperatable navOperatable, System.Windows.Forms.Control control)
			{
				this.nIdx = nIdx;
				this.navOperatable = navOperatable;
				this.control = control;
			}

			/// <summary>
			/// Two fields are equal when index and owning operatable match; the edit control is not
			/// compared.
			/// </summary>
			public override bool Equals(object o)
			{
				if(o is Field)
				{
					Field r = (Field) o;
					return r.nIdx == nIdx && r.navOperatable == navOperatable;
				}
				return false;
			}

			public override int GetHashCode()
			{
				return base.GetHashCode ();
			}
		}

		/// <summary>
		/// Function-key tree; only FireConnectedEvent and PerformGlobalFKey use it, and none of the
		/// node lookups below search it.
		/// </summary>
		private NavNode _GlobalFKeyRootNode = new NavNode();
		private NavNode _RootNode = new NavNode();

		/// <summary>
		/// Node last navigated to; set in internalDoNavigateTo before the new page is activated.
		/// </summary>
		private NavNode _CurrentNode;
		/// <summary>
		/// Node shown before the last container swap; only a non-Form navigation with a container
		/// assigned updates it.
		/// </summary>
		private NavNode _PreviousNode;
		/// <summary>
		/// History array, with index 0 the newest entry; navigateBackIndex marks the entry being
		/// shown.
		/// </summary>
		private NavNode[] _PreviousNodes = new NavNode[0];

		/// <summary>
		/// The three suspended* fields hold a navigation requested while a dialog was open;
		/// ResumeNavigation replays it once the last dialog closes, and a later request overwrites
		/// an earlier one.
		/// </summary>
		private NavNode suspendedNavigationTarget;
		private Navigatable suspendedNavigatable;
		/// <summary>
		/// Navigatable actually shown; can differ from _CurrentNode.Navigatable when a node is
		/// shown through an ancestor's navigatable.
		/// </summary>
		private Navigatable currentNavigatable;
		private bool suspendedStoreHistory;
		/// <summary>
		/// Container whose NavOperatable controls receive keyboard selection; it is set only when
		/// the navigation target is a ContainerControl.
		/// </summary>
		private System.Windows.Forms.ContainerControl targetContainer;

		protected bool bNavigationEnabled = true;

		/// <summary>
		/// Host whose Controls collection is replaced on every navigation; it must be set before
		/// navigating, because internalNavigateTo and AddNavigatableContainerControls read its
		/// InvokeRequired.
		/// </summary>
		protected System.Windows.Forms.Control _NavigatableContainer = null;
		/// <summary>
		/// When true, each successful navigation also makes the new navigatable the key navigation
		/// target.
		/// </summary>
		protected bool _ControlNavigationTarget = false;

		private ITouchInput _TouchInput = null;
		private bool _UseTouchInput = false;

		private System.ComponentModel.IContainer components;
		private DelayedCallback delayedCallbackPushButton;

		public NavigationController(System.ComponentModel.IContainer container)
		{
			container.Add(this);
			InitializeComponent();
		}

		public NavigationController()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Only when a container was assigned, walks the whole RootNode tree, disconnecting each
		/// node and disposing every navigatable that is a Control, so pages not on screen are
		/// disposed as well. Exceptions per node are swallowed so one failing node does not stop
		/// the walk. The function-key tree is not walked.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if(NavigatableContainer != null)
			{
				for(NavNode tn1 = RootNode; tn1 != null; tn1 = NavNode.GetNextNode(tn1))
				{
					try
					{
						tn1.DisConnect();
						if(tn1.Navigatable != null)
						{
							Navigatable nav = tn1.Navigatable;
							if(nav is System.Windows.Forms.Control)
							{
								System.Windows.Forms.Control form = (System.Windows.Forms.Control) nav;
								form.Dispose();
							}
						}
					}
					catch
					{
					}
				}
			}
			// Only the components container, which owns the delayed push-button callback, depends
			// on the disposing flag.
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.delayedCallbackPushButton = new DelayedCallback(this.components);
			// 
			// delayedCallbackPushButton
			// 
			this.delayedCallbackPushButton.Delay = 50;
			this.delayedCallbackPushButton.Elapsed += new System.EventHandler(this.delayedCallbackPushButton_Elapsed);
		}

		/// <summary>
		/// Raised by internalDoNavigateTo after the old page is deactivated and before _CurrentNode
		/// changes; a Form navigatable raises it twice, once for the form and once for the restored
		/// node.
		/// </summary>
		public event NavNodeEventHandler BeforeSelectNode;
		protected void OnBeforeSelectNode(NavNodeEventArgs e)
		{
			if(BeforeSelectNode != null) 
			{
				BeforeSelectNode(this, e);
			}
		}

		public event NavNodeEventHandler AfterSelectNode;
		protected void OnAfterSelectNode(NavNodeEventArgs e)
		{
			if(AfterSelectNode != null) 
			{
				AfterSelectNode(this, e);
			}
		}

		/// <summary>
		/// Raised once per arrow-key move after MoveSelection has picked a target; a handler sets
		/// NavInfluence to Repeat to recompute the target or to Cancel to keep the selection.
		/// </summary>
		public event NavigationEventHandler BeforeMoveIsDone;
		protected void OnBeforeMoveIsDone(NavigationEventArgs e)
		{
			if(BeforeMoveIsDone != null) 
			{
				BeforeMoveIsDone(this, e);
			}
		}

		/// <summary>
		/// Root of the function-key tree.
		/// </summary>
		public NavNode GlobalFKeyRootNode
		{
			get
			{
				return _GlobalFKeyRootNode;
			}
		}

		public NavNode RootNode
		{
			get
			{
				return _RootNode;
			}
		}

		public NavNode CurrentNode
		{
			get
			{
				return _CurrentNode;
			}
		}

		public NavNode PreviousNode
		{
			get
			{
				return _PreviousNode;
			}
		}

		/// <summary>
		/// Empties the history; the next AddNodeToHistory then builds a one-element array.
		/// </summary>
		public void ClearPreviousNodes()
		{
			_PreviousNodes = new NavNode[0];
		}

		/// <summary>
		/// Returns the live array, not a copy.
		/// </summary>
		public NavNode[] PreviousNodes
		{
			get
			{
				return _PreviousNodes;
			}
		}

		/// <summary>
		/// Calls Connect on every node of both trees in GetNextNode order; Dispose undoes this with
		/// DisConnect for the RootNode tree only.
		/// </summary>
		public void FireConnectedEvent()
		{
			NavNode tn1 = RootNode;
			for(; tn1 != null; tn1 = NavNode.GetNextNode(tn1))
			{
				tn1.Connect();
			}
			tn1 = GlobalFKeyRootNode;
			for(; tn1 != null; tn1 = NavNode.GetNextNode(tn1))
			{
				tn1.Connect();
			}
		}

		/// <summary>
		/// While false, NavigateTo, back/forward, dialogs and SetNavigationTarget do nothing; the
		/// setter passes the value down the cascade chain.
		/// </summary>
		public bool NavigationEnabled
		{
			get
			{
				return bNavigationEnabled;
			}
			set
			{
				bNavigationEnabled = value;
				if(CascadedNavigationController != null)
				{
					CascadedNavigationController.NavigationEnabled = bNavigationEnabled;
				}
			}
		}

		public System.Windows.Forms.Control NavigatableContainer
		{
			get
			{
				return _NavigatableContainer;
			}
			set
			{
				_NavigatableContainer = value;
			}
		}

		public bool ControlNavigationTarget
		{
			get
			{
				return _ControlNavigationTarget;
			}
			set
			{
				_ControlNavigationTarget = value;
			}
		}

		public ITouchInput TouchInput
		{
			get
			{
				return _TouchInput;
			}
			set
			{
				_TouchInput = value;
			}
		}
		public bool UseTouchInput
		{
			get
			{
				return _UseTouchInput;
			}
			set
			{
				_UseTouchInput = value;
			}
		}

		/// <summary>
		/// Resolves a path from the root; GetNavNodeByNavId below compares each node's own NavId
		/// instead and returns the first match in traversal order, root included.
		/// </summary>
		public NavNode GetNavNodeByFullNavId(string sFullNavId)
		{
			return _RootNode.GetChildNode(sFullNavId);
		}

		public NavNode GetNavNodeByNavId(string sNavId)
		{
			for(NavNode tn1 = RootNode; tn1 != null; tn1 = NavNode.GetNextNode(tn1))
			{
				if(tn1.NavId.Equals(sNavId))
				{
					return tn1;
				}
			}
			return null;
		}

		/// <summary>
		/// Compares by reference, starting at the root; a null argument matches the first node
		/// whose Navigatable is null.
		/// </summary>
		public NavNode GetNavNodeByNavigatable(Navigatable navigatable)
		{
			NavNode curNavNode = _RootNode;
			do
			{
				if(navigatable == curNavNode.Navigatable)
				{
					return curNavNode;
				}
				curNavNode = NavNode.GetNextNode(curNavNode);
			}
			while(curNavNode != null);
			return null;
		}

		/// <summary>
		/// Matches the exact runtime type, so instances of subclasses are not returned.
		/// </summary>
		public NavNode[] GetNavNodesByNavigatableType(Type navigatableType)
		{
			List<NavNode> values = new List<NavNode>();
			NavNode curNavNode = _RootNode;
			do
			{
				if(curNavNode.Navigatable != null && curNavNode.Navigatable.GetType().Equals(navigatableType))
				{
					values.Add(curNavNode);
				}
				curNavNode = NavNode.GetNextNode(curNavNode);
			}
			while(curNavNode != null);
			return values.ToArray();
		}

		/// <summary>
		/// Sends the key to exactly one receiver, in priority order: the cascaded controller, the
		/// top dialog, the current node's navigatable, then the target container if it is a
		/// Navigatable. When a current node exists but has no navigatable, the key goes nowhere.
		/// </summary>
		public void SendKey(Keys key)
		{
			if(CascadedNavigationController != null)
			{
				CascadedNavigationController.SendKey(key);
			}
			else if(ActiveNavDialogInfo != null)
			{
				ActiveNavDialogInfo.NavDialog.SendKey(key);
			}
			else if(_CurrentNode != null)
			{
				if(_CurrentNode.Navigatable != null)
				{
					_CurrentNode.Navigatable.NavigationHelper.KeyPress(new KeyEventArgs(key));
				}
			}
			else if(targetContainer is Navigatable)
			{
				((Navigatable) targetContainer).NavigationHelper.KeyPress(new KeyEventArgs(key));
			}
		}

		/// <summary>
		/// Collects NavOperatable controls under the container, plus those that any
		/// SelectedNavOperatablesExposer hands out. The flag selects the WinFormUtils walk that
		/// leaves out unselected tab pages, which MoveSelection uses so it never jumps onto a
		/// hidden page.
		/// </summary>
		private static System.Windows.Forms.Control[] GetAllNavOperatables(bool bExcludeNonSelectedTabPages, System.Windows.Forms.Control container)
		{
			System.Windows.Forms.Control[] controls = bExcludeNonSelectedTabPages ? WinFormUtils.GetAllControlsExcludeNonSelectedTabPages(container) : WinFormUtils.GetAllControls(container);
			List<System.Windows.Forms.Control> list = new List<System.Windows.Forms.Control>();
			foreach(System.Windows.Forms.Control control in controls)
			{
				if(control is NavOperatable)
				{
					list.Add(control);
				}
				SelectedNavOperatablesExposer exposer = control as SelectedNavOperatablesExposer;
				if(exposer != null)
				{
					foreach(System.Windows.Forms.Control c in exposer.GetExposedNavOperatables())
					{
						list.Add(c);
					}
				}
			}
			return list.ToArray();
		}

		/// <summary>
		/// Static colors shared by every controller instance through the static properties below.
		/// </summary>
		private static Color _BackColorEditNormal = Color.FromKnownColor(KnownColor.Window);
		private static Color _BackColorEditReadOnly = Color.LightGray;
		private static Color _BackColorEditSelected = Color.LimeGreen;
		private static Color _BackColorEditEditing = Color.Yellow;
		private static Color _BackColorEditError = Color.Red;

		/// <summary>
		/// Stack of open dialogs; the top one is shown. The suspension count tracks the same depth,
		/// except that ResumeNavigation lowers it only after its replayed navigation has run.
		/// </summary>
		private Stack<NavDialogInfo> activeNavDialogInfos = new Stack<NavDialogInfo>();
		private int _IsNavigationSuspendedCount = 0;

		private NavDialogInfo ActiveNavDialogInfo
		{
			get
			{
				if(activeNavDialogInfos.Count > 0)
				{
					return activeNavDialogInfos.Peek();
				}
				else
				{
					return null;
				}
			}
		}

		public bool IsNavigationSuspended
		{
			get
			{
				return _IsNavigationSuspendedCount > 0;
			}
		}

		/// <summary>
		/// Order matters: the count must be raised before the dialog is shown, so any navigation it
		/// triggers is stored rather than run.
		/// </summary>
		private void SuspendNavigation(NavDialogInfo navDialogInfo)
		{
			_IsNavigationSuspendedCount++;
			activeNavDialogInfos.Push(navDialogInfo);
		}

		/// <summary>
		/// Pops and disposes the top dialog. If another dialog remains, it is docked back into the
		/// container and its ShowDialog is called again with its original handler. Otherwise, a
		/// cancel or a missing pending target redraws the current page without adding history. Any
		/// other case runs the stored request. Both paths call internalDoNavigateTo directly,
		/// because CanActivate was already checked when the request was stored.
		/// </summary>
		private void ResumeNavigation(bool cancel)
		{
			NavDialogInfo navDialogInfo = activeNavDialogInfos.Pop();
			if(navDialogInfo.NavDialog is IDisposable)
				((IDisposable) navDialogInfo.NavDialog).Dispose();
			if(ActiveNavDialogInfo != null)
			{
				System.Windows.Forms.Control modalControl = (System.Windows.Forms.Control) ActiveNavDialogInfo.NavDialog;
				modalControl.Dock = System.Windows.Forms.DockStyle.Fill;
				ClearNavigatableContainerControls();
				AddNavigatableContainerControls(modalControl);
				ActiveNavDialogInfo.NavDialog.ShowDialog(ActiveNavDialogInfo.DialogResultHandler);
			}
			else
			{
				if(cancel || suspendedNavigationTarget == null)
				{
					suspendedNavigationTarget = null;
					// Example: a user cancels a dialog opened over page P; P is deactivated and
					// activated again, and _CurrentNode stays P.
					internalDoNavigateTo(currentNavigatable, _CurrentNode, false);
				}
				else
				{
					internalDoNavigateTo(suspendedNavigatable, suspendedNavigationTarget, suspendedStoreHistory);
					suspendedNavigationTarget = null;
				}
			}
			_IsNavigationSuspendedCount--;
		}

		/// <summary>
		/// Target of the navigation in progress, so handlers such as CanDeActivate can see where it
		/// leads. It is reset only after a completed swap and stays set when the old page refuses
		/// or a dialog defers the request.
		/// </summary>
		public NavNode NavNodeToNavigateTo
		{
			get
			{
				return _NavNodeToNavigateTo;
			}
		}

		private NavNode _NavNodeToNavigateTo = null;

		/// <summary>
		/// Delegates that re-run the container methods on the container's thread through
		/// Control.Invoke.
		/// </summary>
		private delegate void AddNavigatableContainerControlsDelegate(System.Windows.Forms.Control control);
		private delegate void ClearNavigatableContainerControlsDelegate();
		private delegate void internalNavigateToDelegate(Navigatable navigatable, NavNode navNode, bool storeHistory);	
		
		/// <summary>
		/// Walks from the node up through its ancestors. The first node that has an event handler,
		/// a NavigationTarget redirect or a navigatable decides what happens, and the walk ends
		/// there. Nodes with none of these pass the decision to their parent; if no ancestor
		/// qualifies, nothing happens.
		/// </summary>
		private void internalNavigateToNode(NavNode navNode, bool storeHistory)
		{
			for(NavNode tn1 = navNode; tn1 != null; tn1 = tn1.ParentNode)
			{
				if(tn1.NavNodeEventHandler != null)
				{
					// The handler receives the original node, not the ancestor that owns the
					// handler.
					tn1.NavNodeEventHandler.Invoke(null, new object[]{this, new NavNodeEventArgs(navNode)});
					return;
				}
				// A redirect starts a fresh path lookup through NavigateTo, with the enable and
				// suspension checks.
				if(tn1.NavigationTarget != null)
				{
					NavigateTo(tn1.NavigationTarget, storeHistory);
					return;
				}
				if(tn1.Navigatable != null)
				{
					// A node with a non-empty SubNavigatable property is a view inside its
					// ancestor's page. If that page is active, only the sub-view changes.
					// Otherwise the sub-node is pre-selected with false, the ancestor page is
					// shown without history, and then the sub-view is selected with true. History
					// is written before that final select, so AddNodeToHistory sees the
					// pre-selected SubNavNode.
					if(navNode.GetProperty("SubNavigatable")!="")
					{
						if(tn1.Navigatable.NavigationHelper.Active)
						{
							if(storeHistory)
							{
								AddNodeToHistory(navNode);
							}
							tn1.Navigatable.NavigationHelper.SelectSubNavigatable(navNode, true);
						}
						else
						{
							tn1.Navigatable.NavigationHelper.SelectSubNavigatable(navNode, false);
							internalNavigateTo(tn1.Navigatable, tn1, false);
							if(storeHistory)
							{
								AddNodeToHistory(navNode);
							}
							tn1.Navigatable.NavigationHelper.SelectSubNavigatable(navNode, true);
						}
					}
					else
					{
						// The ancestor's page is shown, but _CurrentNode becomes the requested
						// node itself; this is why currentNavigatable is tracked apart from it.
						internalNavigateTo(tn1.Navigatable, navNode, storeHistory);
					}
					return;
				}
			}
		}

		/// <summary>
		/// Re-runs itself on the container's thread when called from another thread, and releases
		/// any held push button first.
		/// </summary>
		private void internalNavigateTo(Navigatable navigatable, NavNode navNode, bool storeHistory)
		{
			if(NavigatableContainer.InvokeRequired)
			{
				NavigatableContainer.Invoke(new internalNavigateToDelegate(internalNavigateTo), new object[]{navigatable, navNode, storeHistory});
				return;
			}
			ClearPushButton();
			// Forms and null navigatables skip both the CanActivate and the CanDeActivate check.
			if(navigatable != null && !(navigatable is System.Windows.Forms.Form))
			{
				if(!navigatable.NavigationHelper.CanActivate())
				{
					return;
				}
			}
			_NavNodeToNavigateTo = navNode;
			if(navigatable != null && !(navigatable is System.Windows.Forms.Form))
			{
				if(_CurrentNode != null)
				{
					Navigatable oldNavigatable = currentNavigatable;
					if(oldNavigatable != null)
					{
						if(oldNavigatable is System.Windows.Forms.Form)
						{
							System.Windows.Forms.Form oldForm = (System.Windows.Forms.Form) oldNavigatable;
							System.Windows.Forms.Control activeCtrl = oldForm.ActiveControl;
							// Moves focus off the old form's active control, so its Leave and
							// validation events run before CanDeActivate is asked.
							oldForm.SelectNextControl(activeCtrl, true, false, false, true);
						}
						bool b = oldNavigatable.NavigationHelper.CanDeActivate();
						// Copies the old page's cancel flag, which DeActivatingCancelled exposes
						// to callers.
						bDeActivatingCancelled = oldNavigatable.NavigationHelper.bDeActivatingCancelled;
						// With a dialog open, the request is stored even when CanDeActivate
						// returned false; ResumeNavigation later replays it.
						if(ActiveNavDialogInfo != null)
						{
							suspendedNavigationTarget = navNode;
							suspendedNavigatable = navigatable;
							suspendedStoreHistory = storeHistory;
							return;
						}
						if(!b)
						{
							return;
						}
					}
				}
			}
			internalDoNavigateTo(navigatable, navNode, storeHistory);
			_NavNodeToNavigateTo = null;
		}
		public bool DeActivatingCancelled
		{
			get
			{
				return bDeActivatingCancelled;
			}
		}

		internal bool bDeActivatingCancelled = false;

		/// <summary>
		/// Nested calls, for example from Activate or an event handler, return early when the node
		/// with that FullNavId is already current. Example: an AfterSelectNode handler navigates
		/// again to "a/b" while "a/b" is being shown; the count is 2 and CurrentNode is already
		/// "a/b", so the nested call returns. A top-level call never takes this exit.
		/// </summary>
		int internalDoNavigateTo_RecursionCount = 0;

		private void internalDoNavigateTo(Navigatable navigatable, NavNode navNode, bool storeHistory)
		{
			internalDoNavigateTo_RecursionCount++;
			try
			{
				if(internalDoNavigateTo_RecursionCount >= 2)
				{
					if(CurrentNode != null && CurrentNode.FullNavId == navNode.FullNavId)
						return;
				}
				// The old page is deactivated only when a non-Form navigatable replaces it.
				if(navigatable != null && !(navigatable is System.Windows.Forms.Form))
				{
					if(_CurrentNode != null)
					{
						Navigatable oldNavigatable = currentNavigatable;
						if(oldNavigatable != null)
						{
							oldNavigatable.NavigationHelper.DeActivate();
						}
					}
				}
				OnBeforeSelectNode(new NavNodeEventArgs(navNode));

				// Connected controls belong to the page being left and are detached before the
				// switch.
				ClearConnectedControls();
				NavNode oldCurrentNode = CurrentNode;
				Navigatable oldCurrentNavigatable = currentNavigatable;
				_CurrentNode = navNode;
				currentNavigatable = navigatable;

				// For a null navigatable the node and navigatable fields change, but the
				// container, the history and the AfterSelectNode event are left untouched.
				if(navigatable != null)
				{
					// With no sub-view chosen yet, the last SubNavigatable child of the node is
					// selected.
					if(navigatable.NavigationHelper.SubNavNode == null && navNode.SubNavigatableChildNodes.Length > 0)
					{
						navigatable.NavigationHelper.SelectSubNavigatable(navNode.SubNavigatableChildNodes[navNode.SubNavigatableChildNodes.Length - 1], true);
					}
					// A Form is shown by its own Activate and DeActivate calls. Afterwards the
					// previous node and navigatable are restored with a second Before/After event
					// pair, so listeners see the selection come back. History and _PreviousNode
					// are not changed.
					if(navigatable is System.Windows.Forms.Form)
					{
						navigatable.NavigationHelper.Activate();
						navigatable.NavigationHelper.DeActivate();
						OnAfterSelectNode(new NavNodeEventArgs(_CurrentNode));
	
						OnBeforeSelectNode(new NavNodeEventArgs(oldCurrentNode));
						_CurrentNode = oldCurrentNode;
						currentNavigatable = oldCurrentNavigatable;
						OnAfterSelectNode(new NavNodeEventArgs(_CurrentNode));
					}
					else if(NavigatableContainer != null)
					{
						_PreviousNode = oldCurrentNode;
						if(storeHistory)
						{
							if(_CurrentNode != null)
							{
								AddNodeToHistory(_CurrentNode);
							}
						}
						// The new page fills the container and replaces whatever was there; a
						// navigatable that is not a Control leaves the container empty.
						if(navigatable is System.Windows.Forms.Control)
						{
							System.Windows.Forms.Control control = (System.Windows.Forms.Control) navigatable;
							control.Dock = System.Windows.Forms.DockStyle.Fill;
							ClearNavigatableContainerControls();
							AddNavigatableContainerControls(control);
						}
						else
						{
							ClearNavigatableContainerControls();
						}
						// The navigation target is set before Activate, so the page's fields are
						// already attached to this controller when it activates.
						if(ControlNavigationTarget)
						{
							SetNavigationTarget(navigatable, true);
						}
						navigatable.NavigationHelper.Activate();
						OnAfterSelectNode(new NavNodeEventArgs(_CurrentNode));
					}
				}
			}
			finally
			{
				internalDoNavigateTo_RecursionCount--;
			}
		}

		/// <summary>
		/// Drops entries newer than the current back position and puts the new node in front, as a
		/// browser does. Example: history [C,B,A] with navigateBackIndex 1 (showing B) gives length
		/// max(1, 3−1+1) = 3, newArray[1] = B, newArray[2] = A, so the result is [N,B,A] and C is
		/// gone. The index then returns to 0.
		/// </summary>
		private void AddNodeToHistory(NavNode navNode)
		{
			NavNode[] newArray = new NavNode[Math.Max(1, _PreviousNodes.Length - navigateBackIndex + 1)];
			for(int i=1; i<newArray.Length; i++)
			{
				newArray[i] = _PreviousNodes[navigateBackIndex + i - 1];
			}
			navigateBackIndex = 0;

			// When the node's page has a selected sub-node, that sub-node is stored, so going back
			// returns to the same sub-view through internalNavigateToNode.
			if(navNode.Navigatable != null && navNode.Navigatable.NavigationHelper.SubNavNode != null)
			{
				newArray[0] = navNode.Navigatable.NavigationHelper.SubNavNode;
			}
			else
			{
				newArray[0] = navNode;
			}
			_PreviousNodes = newArray;
		}

		/// <summary>
		/// A null container makes this a no-op; AddNavigatableContainerControls below has no such
		/// guard.
		/// </summary>
		private void ClearNavigatableContainerControls()
		{
			if(NavigatableContainer != null)
			{
				if(NavigatableContainer.InvokeRequired)
				{
					NavigatableContainer.Invoke(new ClearNavigatableContainerControlsDelegate(ClearNavigatableContainerControls));
					return;
				}
				NavigatableContainer.Controls.Clear();
			}
		}

		private void AddNavigatableContainerControls(System.Windows.Forms.Control control)
		{
			if(NavigatableContainer.InvokeRequired)
			{
				NavigatableContainer.Invoke(new AddNavigatableContainerControlsDelegate(AddNavigatableContainerControls), new object[]{control});
				return;
			}
			NavigatableContainer.Controls.Add(control);
		}

		/// <summary>
		/// An event handler wins; otherwise the node's NavigationTarget property is navigated with
		/// history, and an empty property does nothing.
		/// </summary>
		public void PerformGlobalFKey(NavNode globalFKeyNode)
		{
			if(globalFKeyNode.NavNodeEventHandler != null)
			{
				globalFKeyNode.NavNodeEventHandler.Invoke(null, new object[]{this, new NavNodeEventArgs(globalFKeyNode)});
			}
			else
			{
				string navTarget = globalFKeyNode.GetProperty("NavigationTarget");
				if(navTarget != "")
				{
					NavigateTo(navTarget);
				}
			}
		}

		public void NavigateTo(string fullNavId)
		{
			NavigateTo(fullNavId, true);
		}

		/// <summary>
		/// Ignored while disabled or while a dialog is open. An empty path means the root's
		/// AutoStart child. An unknown path only raises a warning through ErrorHandling. The
		/// elapsed time is logged through StopWatches.
		/// </summary>
		public void NavigateTo(string fullNavId, bool storeHistory)
		{
			if(bNavigationEnabled && !IsNavigationSuspended)
			{
				StopWatches.Instance.Reset("NavigationController.NavigateTo");
				NavNode node;
				if(fullNavId == "")
				{
					string navId = RootNode.GetProperty("AutoStart");
					node = RootNode.GetChildNode(navId);
				}
				else
				{
					node = RootNode.GetChildNode(fullNavId);
				}
				if(node == null)
				{
					// The warning shows fullNavId, so an unresolved AutoStart is reported as an
					// empty path.
					ErrorHandling.Raise(ErrorHandling.Level.Warning, "Navigation path '" + fullNavId + "' not found.");
				}
				else
				{
					internalNavigateToNode(node, storeHistory);
				}
				StopWatches.Instance.LogTotalTime("NavigationController.NavigateTo");
			}
		}
		/// <summary>
		/// Creates or reuses an invisible child under the given parent and shows it at once with
		/// history. The explicit arguments are set after parsing additionalProperties, so they
		/// override entries of the same name. The parent path must exist. The call skips ancestor
		/// resolution and the dialog-suspension check of NavigateTo.
		/// </summary>
		public void NavigateToHiddenPage(string fullNavIdParent, string navId, string text, string navigatable, string assemblyFile, string additionalProperties)
		{
			if(bNavigationEnabled)
			{
				NameValueList properties = new NameValueList(additionalProperties);
				properties["NavId"] = navId;
				properties["Text"] = text;
				properties["Navigatable"] = navigatable;
				properties["AssemblyFile"] = assemblyFile;
				properties["Visible"] = "false";
				NavNode parentNode = RootNode.GetChildNode(fullNavIdParent);
				NavNode newNode = parentNode.GetOrCreateChildNode("MenuItem", properties);
				internalNavigateTo(newNode.Navigatable, newNode, true);
			}
		}

		/// <summary>
		/// Navigates to the nearest ancestor that has a navigatable, without history; with no such
		/// ancestor, or no current node, it goes to the root's AutoStart child with history.
		/// </summary>
		public void NavigateToParent()
		{
			if(bNavigationEnabled)
			{
				NavNode navNode = CurrentNode;
				while(navNode != null)
				{
					navNode = navNode.ParentNode;
					if(navNode != null)
					{
						if(navNode.Navigatable != null)
						{
							NavigateTo(navNode.FullNavId, false);
							return;
						}
					}
				}
				string navId = RootNode.GetProperty("AutoStart");
				NavigateTo(navId);
			}
		}


		/// <summary>
		/// True when the previous node's path does not begin with the current one, that is, when
		/// the user arrived from outside the current subtree. Example: previous "main/customers",
		/// current "main/orders" → true; previous "main/orders/detail" → false. Null nodes throw
		/// inside the try and give false.
		/// </summary>
		public bool IsCalledFromOutside()
		{
			try
			{
				if(!PreviousNode.FullNavId.StartsWith(CurrentNode.FullNavId))
				{
					return true;
				}
			}
			catch
			{
			}
			return false;
		}

		/// <summary>
		/// LIFO of PreviousNode values recorded by PushCaller. The flag blocks pushes made while
		/// NavigateToCaller's own navigation is running.
		/// </summary>
		private ArrayList alCallStack = new ArrayList();
		private bool bIsNavigatingToCaller = false;

		public void PushCaller()
		{
			if(!bIsNavigatingToCaller)
			{
				try
				{
					alCallStack.Add(PreviousNode);
				}
				catch
				{
				}
			}
		}

		/// <summary>
		/// Pops the most recent caller and navigates there without history; with an empty stack it
		/// falls back to NavigateToParent.
		/// </summary>
		public void NavigateToCaller()
		{
			if(bNavigationEnabled)
			{
				int lastIdx = alCallStack.Count - 1;
				if(lastIdx >= 0)
				{
					NavNode previousNode = (NavNode) alCallStack[lastIdx];
					alCallStack.RemoveAt(lastIdx);
					bIsNavigatingToCaller = true;
					NavigateTo(previousNode.FullNavId, false);
					bIsNavigatingToCaller = false;
				}
				else
				{
					NavigateToParent();
				}
			}
		}

		public void ClearCallStack()
		{
			alCallStack.Clear();
		}

		/// <summary>
		/// Position in _PreviousNodes being shown. Example: with 3 entries, index 0 can go back and
		/// index 2 cannot; any index above 0 can go forward.
		/// </summary>
		private int navigateBackIndex = 0;

		public bool CanNavigateBack()
		{
			return navigateBackIndex < _PreviousNodes.Length - 1;
		}

		public void NavigateBack()
		{
			if(bNavigationEnabled)
			{
				if(
					ActiveNavDialogInfo == null &&
					CanNavigateBack()
					)
				{
					// Back and forward clear the call stack and pass storeHistory false, so the
					// history array itself stays unchanged.
					ClearCallStack();
					// When NoHistory is "true" on the current node or an ancestor, the index is
					// not advanced, so the entry at the current index is navigated to instead of
					// the next older one.
					bool bNoHistory = (CurrentNode!= null && CurrentNode.GetPropertyInherited("NoHistory") == "true");
					if(!bNoHistory)
					{
						navigateBackIndex++;
					}
					NavNode previousNode = PreviousNodes[navigateBackIndex];
					internalNavigateToNode(previousNode, false);
				}
			}
		}

		public bool CanNavigateForward()
		{
			return navigateBackIndex > 0;
		}

		public void NavigateForward()
		{
			if(bNavigationEnabled)
			{
				if(
					ActiveNavDialogInfo == null &&
					CanNavigateForward()
					)
				{
					ClearCallStack();
					navigateBackIndex--;
					NavNode nextNode = PreviousNodes[navigateBackIndex];
					internalNavigateToNode(nextNode, false);
				}
			}
		}

		/// <summary>
		/// The dialog must be a Control. Navigation is suspended before the container is cleared,
		/// so navigations during ShowDialog are stored. The current page is removed from the
		/// container but not deactivated. While navigation is disabled the call is silently
		/// ignored, and a matching ShowDialogEnd then throws.
		/// </summary>
		public void ShowDialogBegin(NavDialog navDialog, DialogResultHandler dialogResultHandler)
		{
			if(bNavigationEnabled)
			{
				if(navDialog is System.Windows.Forms.Control)
				{
					SuspendNavigation(new NavDialogInfo(navDialog, dialogResultHandler));
					System.Windows.Forms.Control modalControl = (System.Windows.Forms.Control) navDialog;
					modalControl.Dock = System.Windows.Forms.DockStyle.Fill;
					ClearNavigatableContainerControls();
					AddNavigatableContainerControls(modalControl);
					navDialog.ShowDialog(dialogResultHandler);
				}
				else
				{
					throw new System.ApplicationException("NavDialog is not a control.");
				}
			}
		}

		/// <summary>
		/// Must pair with ShowDialogBegin; with no dialog on the stack it throws
		/// ApplicationException.
		/// </summary>
		public void ShowDialogEnd(bool cancel)
		{
			if(ActiveNavDialogInfo != null)
			{
				ResumeNavigation(cancel);
			}
			else
			{
				throw new System.ApplicationException("NavigationController.ShowDialogEnd() called without prior call to ShowDialogBegin().");
			}
		}

		/// <summary>
		/// SendKey and NavigationEnabled go straight to this controller; NavKeyDown forwards only
		/// after its own target and touch-input checks pass.
		/// </summary>
		private NavigationController _CascadedNavigationController = null;
		public NavigationController CascadedNavigationController
		{
			get
			{
				return _CascadedNavigationController;
			}
			set
			{
				_CascadedNavigationController = value;
			}
		}

		public static Color BackColorEditNormal
		{
			get
			{
				return _BackColorEditNormal;
			}
			set
			{
				_BackColorEditNormal = value;
			}
		}

		public static Color BackColorEditReadOnly
		{
			get
			{
				return _BackColorEditReadOnly;
			}
			set
			{
				_BackColorEditReadOnly = value;
			}
		}
	
		public static Color BackColorEditSelected
		{
			get
			{
				return _BackColorEditSelected;
			}
			set
			{
				_BackColorEditSelected = value;
			}
		}

		public static Color BackColorEditEditing
		{
			get
			{
				return _BackColorEditEditing;
			}
			set
			{
				_BackColorEditEditing = value;
			}
		}

		public static Color BackColorEditError
		{
			get
			{
				return _BackColorEditError;
			}
			set
			{
				_BackColorEditError = value;
			}
		}


		/// <summary>
		/// True for keys without Alt or Ctrl that are not in the exclusion list. Most keys are
		/// compared by KeyData, which includes modifiers. Example: Keys.A → true, Keys.F5 → false,
		/// Shift+F5 → true. ShiftKey is compared by KeyCode, so a bare Shift press is rejected
		/// whatever else is held. Arrow keys are not excluded.
		/// </summary>
		public static bool IsInputCharacter(KeyEventArgs e)
		{
			if(     !e.Alt
					&& !e.Control
					&& e.KeyData != Keys.F1
					&& e.KeyData != Keys.F2
					&& e.KeyData != Keys.F3
					&& e.KeyData != Keys.F4
					&& e.KeyData != Keys.F5
					&& e.KeyData != Keys.F6
					&& e.KeyData != Keys.F7
					&& e.KeyData != Keys.F8
					&& e.KeyData != Keys.F9
					&& e.KeyData != Keys.F10
					&& e.KeyData != Keys.F11
					&& e.KeyData != Keys.F12
					&& e.KeyCode != Keys.ShiftKey
					&& e.KeyData != Keys.NumLock
					&& e.KeyData != Keys.Delete
					&& e.KeyData != Keys.Insert
					&& e.KeyData != Keys.Back
					&& e.KeyData != Keys.Capital
					&& e.KeyData != Keys.LWin
					&& e.KeyData != Keys.RWin
					&& e.KeyData != Keys.Apps
					&& e.KeyData != Keys.Next
					&& e.KeyData != Keys.Prior
					&& e.KeyData != Keys.Home
					&& e.KeyData != Keys.End
					&& e.KeyData != Keys.Escape
					&& e.KeyData != Keys.Return
					)
			{
				return true;
			}
			else
				return false;
		}

		/// <summary>
		/// The operatable holding the field selection, and, per target container, the selection to
		/// restore when that container becomes the target again.
		/// </summary>
		private System.Windows.Forms.Control selectedControl = null;
		private Hashtable htSelectedControlOnTargetForm = new Hashtable();
		private Navigatable _NavigationTarget = null;
		/// <summary>
		/// Controls added through addConnectedControl, used when no target container is set; every
		/// navigation clears them.
		/// </summary>
		private ArrayList vConnectedControls = new ArrayList();

		/// <summary>
		/// Saves the old container's selection, detaches its operatables, then attaches and
		/// deselects the new container's operatables. It picks a selected control: the remembered
		/// one if its handle is live, scanning from there in tab order for the first non-read-only
		/// one; otherwise the first non-read-only operatable found. The lowest writable field is
		/// then selected. With no candidate, focus goes to the container and each parent.
		/// </summary>
		public void SetNavigationTarget(Navigatable value, bool bUsePrevSelectedControl)
		{
			if(bNavigationEnabled)
			{
				_NavigationTarget = value;
				// A container being disposed is skipped, so its controls are not touched.
				if(targetContainer != null && !targetContainer.Disposing)
				{
					try
					{
						if(selectedControl != null)
						{
							htSelectedControlOnTargetForm[targetContainer] = selectedControl;
						}
						foreach(System.Windows.Forms.Control control in GetAllNavOperatables(false, targetContainer))
						{
							if(control is NavOperatable)
							{
								((NavOperatable) control).NavDeSelect();
								((NavOperatable) control).NavOperator = null;
							}
						}
					}
					catch
					{
						// When detaching fails, the remembered selection for that container is
						// discarded.
						htSelectedControlOnTargetForm.Remove(targetContainer);
					}
					// Clearing the target also forgets the old container's saved selection.
					if(value == null)
					{
						htSelectedControlOnTargetForm.Remove(targetContainer);
					}
				}
				if(value != null)
				{
					// The navigatable gets this controller as operator even when it is not a
					// container.
					value.NavigationHelper.SetNavOperator(this);
				}
				if(value is ContainerControl)
				{
					targetContainer = (ContainerControl) value;
				}
				else
				{
					targetContainer = null;
				}
				selectedControl = null;
				if(targetContainer != null)
				{
					foreach(NavOperatable control in GetAllNavOperatables(false, targetContainer))
					{
						control.NavOperator = this;
						control.NavDeSelect();
					}
					System.Windows.Forms.Control control2;
					if(bUsePrevSelectedControl)
					{
						control2 = (System.Windows.Forms.Control) htSelectedControlOnTargetForm[targetContainer];
						if(control2 != null)
						{
							try
							{
								// A remembered control whose handle is zero, or whose Handle
								// throws, is dropped and the scan starts from the container.
								if(control2.Handle.ToInt32() == 0)
								{
									control2 = null;
								}
							}
							catch
							{
								control2 = null;
							}
						}
						if(control2 == null)
						{
							control2 = targetContainer;
						}
						// The starting control is tested first; GetNextControl then steps forward
						// until it wraps back to the container or returns null.
						do
						{
							if(control2 is NavOperatable)
							{
								if(!((NavOperatable) control2).NavIsReadOnly())
								{
									selectedControl = control2;
									break;
								}
							}
							control2 = targetContainer.GetNextControl(control2, true);
						}
						while(control2 != targetContainer && control2 != null);
					}
					else
					{
						// Without reuse, the saved selection is forgotten.
						htSelectedControlOnTargetForm.Remove(targetContainer);
						control2 = targetContainer;
					}
					if(selectedControl == null)
					{
						foreach(NavOperatable control in GetAllNavOperatables(false, targetContainer))
						{
							if(!control.NavIsReadOnly())
							{
								selectedControl = (System.Windows.Forms.Control) control;
								break;
							}
						}
					}

					if(selectedControl != null)
					{
						NavOperatable navOperatable = (NavOperatable) selectedControl;
						// Tests indexes 0, 1, 2… and stops at the first missing edit field; a
						// control with no writable field keeps selectedControl set with no field
						// selected.
						for(int n=0;;n++)
						{
							if(navOperatable.NavEditField(n) == null)
							{
								break;
							}
							if(navOperatable.NavIsWritable(n))
							{
								navOperatable.NavSelect(n);
								break;
							}
						}
					}
					else
					{
						for(System.Windows.Forms.Control container = targetContainer; container != null; container = container.Parent)
						{
							container.Focus();
						}
					}
				}
			}
		}

		/// <summary>
		/// Detaches and reattaches the same target. The null step forgets the saved selection, so
		/// the reattach starts its scan from the container's tab order.
		/// </summary>
		public void RefreshNavigationTarget()
		{
			Navigatable navTarget = _NavigationTarget;
			if(navTarget != null)
			{
				SetNavigationTarget(null, false);
				SetNavigationTarget(navTarget, true);
			}
		}

		/// <summary>
		/// Every saved target is a container control. Fields are unlinked by walking the tab order until
		/// it wraps or ends.
		/// </summary>
		public void RemoveAllTargetForms()
		{
			foreach(System.Windows.Forms.ContainerControl f in htSelectedControlOnTargetForm.Keys)
			{
				System.Windows.Forms.Control ctrl = f;
				do
				{
					ctrl = f.GetNextControl(ctrl, true);
					if(ctrl is NavOperatable)
					{
						((NavOperatable) ctrl).NavOperator = null;
					}
					
				}
				while(ctrl != null && ctrl != f);
			}
			// Clears the saved selections; targetContainer and selectedControl stay as they are.
			htSelectedControlOnTargetForm.Clear();
		}

		/// <summary>
		/// Links a NavOperatable that is not under a target container; the first one becomes
		/// selectedControl, but NavSelect is not called on it.
		/// </summary>
		public void addConnectedControl(System.Windows.Forms.Control control)
		{
			if(control is NavOperatable)
			{
				if(selectedControl == null)
				{
					selectedControl = control;
				}
				((NavOperatable) control).NavOperator = this;
				vConnectedControls.Add(control);
			}
		}
	
		/// <summary>
		/// Called on every navigation; detaches each connected control and drops the selection.
		/// </summary>
		public void ClearConnectedControls()
		{
			foreach(NavOperatable o in vConnectedControls)
			{
				o.NavDeSelect();
				o.NavOperator = null;
			}
			vConnectedControls.Clear();
			selectedControl = null;
		}
	
		public bool isEnter(Keys a_keyData)
		{
			return a_keyData == Keys.Return;
		}

		public bool isEscape(Keys a_keyData)
		{
			return a_keyData == Keys.Escape;
		}
	
		/// <summary>
		/// Up, Down, Left and Right each also accept a second key code (Shift+F9, Shift+F10, F19,
		/// F20), which NavKeyDown treats the same way.
		/// </summary>
		public bool isUp(Keys a_keyData)
		{
			return a_keyData == Keys.Up || a_keyData == (Keys.F9 | Keys.Shift);
		}
	
		public bool isDown(Keys a_keyData)
		{
			return a_keyData == Keys.Down || a_keyData == (Keys.F10 | Keys.Shift);
		}
			
		public bool isLeft(Keys a_keyData)
		{
			return a_keyData == Keys.Left || a_keyData == Keys.F19;
		}
			
		public bool isRight(Keys a_keyData)
		{
			return a_keyData == Keys.Right || a_keyData == Keys.F20;
		}

		/// <summary>
		/// Called by an operatable that became selected. A read-only sender is not adopted. A
		/// writable one becomes the selection, and every other operatable in the target container,
		/// or in the connected list when there is none, is deselected.
		/// </summary>
		public void NavControlWasSelected(System.Windows.Forms.Control sendingControl)
		{
			if(selectedControl != sendingControl)
			{
				if(sendingControl is NavOperatable && !((NavOperatable) sendingControl).NavIsReadOnly())
				{
					selectedControl = sendingControl;
					if(targetContainer != null)
					{
						foreach(System.Windows.Forms.Control control in GetAllNavOperatables(false, targetContainer))
						{
							if(control is NavOperatable)
							{
								if(control != selectedControl)
								{
									((NavOperatable) control).NavDeSelect();
								}
							}
						}
					}
					else
					{
						foreach(System.Windows.Forms.Control control in vConnectedControls)
						{
							if(control != selectedControl)
							{
								((NavOperatable) control).NavDeSelect();
							}
						}
					}
				}
			}
			// When a selection exists, the selected field is reselected, using the
			// index relative to the field offset.
			NavOperatable op = selectedControl as NavOperatable;
			if(op != null)
			{
				// Example: selected index 5 with field offset 3 gives NavSelect(2).
				int nSelected = op.NavGetSelectedIndex() - op.NavGetFieldIndexOffset();
				op.NavSelect(nSelected);
			}
		}

		public void NavControlSelectedIndexChanged(System.Windows.Forms.Control control)
		{
		}

		/// <summary>
		/// False when no operatable is selected.
		/// </summary>
		public bool NavOperatableIsEditing()
		{
			if(selectedControl is NavOperatable)
			{
				NavOperatable navOperatable = (NavOperatable) selectedControl;
				return navOperatable.NavIsEditing();
			}
			else
			{
				return false;
			}
		}

		public Control SelectedControl
		{
			get
			{
				return selectedControl;
			}
		}

		/// <summary>
		/// Sends a release for the last recorded key; internalNavigateTo calls it first, so a held
		/// button does not carry over to the new page.
		/// </summary>
		public void ClearPushButton()
		{
			NavPushButtonChanged(null, new PushButtonEventArgs(previousPushButtonKey, false));
		}

		/// <summary>
		/// A press is recorded against the current node's navigatable only when no press is
		/// pending. Any other event, whether a release or a second press, records a release for the
		/// pending target. Delivery waits for the delayed callback. Example: press F on page P
		/// stores {P: F pressed}; a release before the callback runs overwrites it with {P: F
		/// released}, so only the release is delivered.
		/// </summary>
		public void NavPushButtonChanged(Control sendingControl, PushButtonEventArgs e)
		{
			// The same lock guards the table in delayedCallbackPushButton_Elapsed, which copies
			// and clears it.
			lock(htPushButtonEventArgsByTargets)
			{
				Navigatable currentNavigatable = CurrentNode == null ? null : CurrentNode.Navigatable;
				if(currentNavigatable != null && previousPushButtonTarget == null && e.Pushed)
				{
					previousPushButtonTarget = currentNavigatable;
					previousPushButtonKey = e.Key;
					htPushButtonEventArgsByTargets[currentNavigatable] = e;
					delayedCallbackPushButton.Trigger();
				}
				else
				{
					if(previousPushButtonTarget != null)
					{
						htPushButtonEventArgsByTargets[previousPushButtonTarget] = new PushButtonEventArgs(previousPushButtonKey, false);
						previousPushButtonTarget = null;
						delayedCallbackPushButton.Trigger();
					}
				}
			}
		}

		private Navigatable previousPushButtonTarget = null;
		private Keys previousPushButtonKey = Keys.None;
		private Hashtable htPushButtonEventArgsByTargets = new Hashtable();
		
		/// <summary>
		/// Takes a snapshot and clears the table under the lock, then delivers outside it. Before a
		/// press, a release of the previously delivered key is sent. Example: recent F1 and new
		/// press F2 → F1 released, then F2 pressed. A release event sends a release of the recent
		/// key and then the event itself.
		/// </summary>
		private void delayedCallbackPushButton_Elapsed(object sender, EventArgs e)
		{
			ArrayList targetList = new ArrayList();
			lock(htPushButtonEventArgsByTargets)
			{
				foreach(Navigatable target in htPushButtonEventArgsByTargets.Keys)
				{
					targetList.Add(new object[]{target, htPushButtonEventArgsByTargets[target]});
				}
				htPushButtonEventArgsByTargets.Clear();
			}
			foreach(object[] array in targetList)
			{
				Navigatable target = (Navigatable) array[0];
				PushButtonEventArgs navPushButtonEventArgs = (PushButtonEventArgs) array[1];
				if(navPushButtonEventArgs.Pushed)
				{
					if(recentPushedKey != Keys.None)
					{
						target.NavigationHelper.PushButtonChange(new PushButtonEventArgs(recentPushedKey, false));
					}
					recentPushedKey = navPushButtonEventArgs.Key;
				}
				else
				{
					if(recentPushedKey != Keys.None)
					{
						target.NavigationHelper.PushButtonChange(new PushButtonEventArgs(recentPushedKey, false));
					}
					recentPushedKey = Keys.None;
				}
				target.NavigationHelper.PushButtonChange(navPushButtonEventArgs);
			}
		}

		/// <summary>
		/// Last pressed key that was delivered, or Keys.None when none is held.
		/// </summary>
		private Keys recentPushedKey = Keys.None;

		/// <summary>
		/// Touch input counts as active only when enabled, assigned and reporting Active.
		/// </summary>
		public bool IsTouchInputActive()
		{
			return UseTouchInput && TouchInput != null && TouchInput.Active;
		}

		#region NavOperator Members

		/// <summary>
		/// The setters only set these local flags; each getter is true when its flag is set or when
		/// the touch input reports the same state.
		/// </summary>
		private bool _IsActivatingPmMiniTouchKeyboard = false;
		private bool _IsDeActivatingPmMiniTouchKeyboard = false;

		bool NavOperator.IsActivatingTouchInput
		{
			get
			{
				if(_IsActivatingPmMiniTouchKeyboard)
				{
					return true;
				}
				if(TouchInput != null)
				{
					return TouchInput.IsActivatingTouchInput;
				}
				return false;
			}
			set
			{
				_IsActivatingPmMiniTouchKeyboard = value;
			}
		}

		bool NavOperator.IsDeActivatingTouchInput
		{
			get
			{
				if(_IsDeActivatingPmMiniTouchKeyboard)
				{
					return true;
				}
				if(TouchInput != null)
				{
					return TouchInput.IsDeActivatingTouchInput;
				}
				return false;
			}
			set
			{
				_IsDeActivatingPmMiniTouchKeyboard = value;
			}
		}
		#endregion

		/// <summary>
		/// Returns true when the key was consumed. It declines at once when there is no target
		/// container and no connected control, or when touch input is active.
		/// </summary>
		public bool NavKeyDown(Control sendingControl, Keys keyData)
		{
			if(targetContainer == null && vConnectedControls.Count < 1)
			{
				return false;
			}
			if(IsTouchInputActive())
			{
				return false;
			}
			if(CascadedNavigationController != null)
			{
				return CascadedNavigationController.NavKeyDown(sendingControl, keyData);
			}
			bool bRet = true;
			NavOperatable navOperatable = (NavOperatable) selectedControl;
			if(isEnter(keyData))
			{
				if(navOperatable!=null)
				{
					// After Enter, if the operatable is now editing and touch input is configured,
					// the touch input opens for the selected edit field; an ApplicationException
					// from it is ignored.
					navOperatable.NavEnter();
					if(UseTouchInput && TouchInput != null && navOperatable.NavIsEditing())
					{
						try
						{
							TouchInput.ActivateFor(navOperatable.NavEditField(navOperatable.NavGetSelectedIndex() - navOperatable.NavGetFieldIndexOffset()), false, Point.Empty);
						}
						catch(ApplicationException)
						{
						}
					}
				}
				return true;
			}
			if(isEscape(keyData))
			{
				// Escape is consumed only while the selected field is editing, so otherwise it
				// reaches the caller.
				if(navOperatable != null && navOperatable.NavIsEditing())
				{
					navOperatable.NavEscape();
				}
				else
				{
					bRet = false;
				}
				return bRet;
			}
			if(isUp(keyData))
			{
				// Arrow keys are always consumed, even when MoveSelection finds nothing to move
				// to.
				MoveSelection(navOperatable, NavigationEventArgs.DIRECTION_UP);
				return true;
			}
			if(isDown(keyData))
			{
				MoveSelection(navOperatable, NavigationEventArgs.DIRECTION_DOWN);
				return true;
			}
			if(isLeft(keyData))
			{
				MoveSelection(navOperatable, NavigationEventArgs.DIRECTION_LEFT);
				return true;
			}
			if(isRight(keyData))
			{
				MoveSelection(navOperatable, NavigationEventArgs.DIRECTION_RIGHT);
				return true;
			}
			return false;
		}
		
		/// <summary>
		/// Decides where the other rectangle lies. When it is fully separated on both axes, the
		/// larger gap wins and a tie goes to the vertical direction. Example: current
		/// (100,100,50,20), other (0,0,40,20): xDistance = 100−40 = 60, yDistance = 100−20 = 80, so
		/// UP. Rectangles that only touch, with one's X+Width equal to the other's X, do not count
		/// as separated.
		/// </summary>
		private int GetDirection(Rectangle rectCurrent, Rectangle rectOther)
		{
			if(rectOther.X + rectOther.Width < rectCurrent.X)
			{
				int xDistance = rectCurrent.X - (rectOther.X + rectOther.Width);
				if(rectOther.Y + rectOther.Height < rectCurrent.Y)
				{
					int yDistance = rectCurrent.Y - (rectOther.Y + rectOther.Height);
					if(xDistance > yDistance)
					{
						return NavigationEventArgs.DIRECTION_LEFT;
					}
					else
					{
						return NavigationEventArgs.DIRECTION_UP;
					}
				}
				else if(rectCurrent.Y + rectCurrent.Height < rectOther.Y)
				{
					int yDistance = rectOther.Y - (rectCurrent.Y + rectCurrent.Height);
					if(xDistance > yDistance)
					{
						return NavigationEventArgs.DIRECTION_LEFT;
					}
					else
					{
						return NavigationEventArgs.DIRECTION_DOWN;
					}
				}
				else
				{
					return NavigationEventArgs.DIRECTION_LEFT;
				}
			}
			else if(rectCurrent.X + rectCurrent.Width < rectOther.X)
			{
				int xDistance = rectOther.X - (rectCurrent.X + rectCurrent.Width);
				if(rectOther.Y + rectOther.Height < rectCurrent.Y)
				{
					int yDistance = rectCurrent.Y - (rectOther.Y + rectOther.Height);
					if(xDistance > yDistance)
					{
						return NavigationEventArgs.DIRECTION_RIGHT;
					}
					else
					{
						return NavigationEventArgs.DIRECTION_UP;
					}
				}
				else if(rectCurrent.Y + rectCurrent.Height < rectOther.Y)
				{
					int yDistance = rectOther.Y - (rectCurrent.Y + rectCurrent.Height);
					if(xDistance > yDistance)
					{
						return NavigationEventArgs.DIRECTION_RIGHT;
					}
					else
					{
						return NavigationEventArgs.DIRECTION_DOWN;
					}
				}
				else
				{
					return NavigationEventArgs.DIRECTION_RIGHT;
				}
			}
			else if(rectOther.Y + rectOther.Height < rectCurrent.Y)
			{
				int yDistance = rectCurrent.Y - (rectOther.Y + rectOther.Height);
				if(rectOther.X + rectOther.Width < rectCurrent.X)
				{
					int xDistance = rectCurrent.X - (rectOther.X + rectOther.Width);
					if(xDistance > yDistance)
					{
						return NavigationEventArgs.DIRECTION_LEFT;
					}
					else
					{
						return NavigationEventArgs.DIRECTION_UP;
					}
				}
				else if(rectCurrent.X + rectCurrent.Width < rectOther.X)
				{
					int xDistance = rectOther.X - (rectCurrent.X + rectCurrent.Width);
					if(xDistance > yDistance)
					{
						return NavigationEventArgs.DIRECTION_RIGHT;
					}
					else
					{
						return NavigationEventArgs.DIRECTION_UP;
					}
				}
				else
				{
					return NavigationEventArgs.DIRECTION_UP;
				}
			}
			else if(rectCurrent.Y + rectCurrent.Height < rectOther.Y)
			{
				int yDistance = rectOther.Y - (rectCurrent.Y + rectCurrent.Height);
				if(rectOther.X + rectOther.Width < rectCurrent.X)
				{
					int xDistance = rectCurrent.X - (rectOther.X + rectOther.Width);
					if(xDistance > yDistance)
					{
						return NavigationEventArgs.DIRECTION_LEFT;
					}
					else
					{
						return NavigationEventArgs.DIRECTION_DOWN;
					}
				}
				else if(rectCurrent.X + rectCurrent.Width < rectOther.X)
				{
					int xDistance = rectOther.X - (rectCurrent.X + rectCurrent.Width);
					if(xDistance > yDistance)
					{
						return NavigationEventArgs.DIRECTION_RIGHT;
					}
					else
					{
						return NavigationEventArgs.DIRECTION_DOWN;
					}
				}
				else
				{
					return NavigationEventArgs.DIRECTION_DOWN;
				}
			}
			else
			{
				//bad situation - overlapping coords
				Point center1 = new Point(rectCurrent.X + rectCurrent.Width / 2, rectCurrent.Y + rectCurrent.Height / 2);
				// Centers are compared; the axis with the larger offset decides, and a tie goes
				// vertical.
				Point center2 = new Point(rectOther.X + rectOther.Width / 2, rectOther.Y + rectOther.Height / 2);
				if(Math.Abs(center2.X - center1.X) > Math.Abs(center2.Y - center1.Y))
				{
					return center2.X > center1.X ? NavigationEventArgs.DIRECTION_RIGHT : NavigationEventArgs.DIRECTION_LEFT;
				}
				else
				{
					return center2.Y > center1.Y ? NavigationEventArgs.DIRECTION_DOWN : NavigationEventArgs.DIRECTION_UP;
				}
			}
		}

		/// <summary>
		/// Does nothing when no operatable is selected, it is editing, or there is no target
		/// container. Candidates are writable fields of visible, non-read-only operatables on
		/// selected tab pages. They must share the current NavGroupId unless that id is empty, have
		/// a different screen rectangle, and lie in the requested direction. Two rules pick among
		/// them: the nearest field, and a well-aligned field that is not much farther away.
		/// </summary>
		private void MoveSelection(NavOperatable navOperatable, int nDirection)
		{
			bool bRepeat = false;
			do
			{
				if(navOperatable == null)
				{
					break;
				}
				if(navOperatable.NavIsEditing())
				{
					break;
				}
				if(targetContainer == null)
				{
					break;
				}
				Field currentField = new Field(navOperatable.NavGetSelectedIndex() - navOperatable.NavGetFieldIndexOffset(), navOperatable, navOperatable.NavEditField(navOperatable.NavGetSelectedIndex() - navOperatable.NavGetFieldIndexOffset()));
				Field newField = null;
				if(currentField.control == null)
				{
					break;
				}
				double dMinDistance = Double.MaxValue;
				double dMinHypotenuse = Double.MaxValue;
				string navGroupId = currentField.navOperatable.NavGroupId;
				Rectangle currentRect = currentField.control.RectangleToScreen(currentField.control.ClientRectangle);
				// Screen point at the middle of the current field's client area, used as the
				// origin for all distances.
				Point currentCenter = currentField.control.PointToScreen(new System.Drawing.Point(currentRect.Width / 2, currentRect.Height / 2));
				System.Windows.Forms.Control[] controls = GetAllNavOperatables(true, targetContainer);
				foreach(System.Windows.Forms.Control control1 in controls)
				{
					if(control1 is NavOperatable)
					{
						string navGroupId2 = ((NavOperatable) control1).NavGroupId;
						if(!((NavOperatable) control1).NavIsReadOnly() && control1.Visible && ((navGroupId == "") || (navGroupId == navGroupId2)))
						{
							for(int n=0;;n++)
							{
								System.Windows.Forms.Control control2 = ((NavOperatable) control1).NavEditField(n);
								if(control2 == null)
								{
									break;
								}
								if(((NavOperatable) control1).NavIsWritable(n))
								{
									Field field = new Field(n, (NavOperatable) control1, control2);
									Rectangle otherRect = control2.RectangleToScreen(control2.ClientRectangle);
									if(!currentRect.Equals(otherRect))
									{
										if(GetDirection(currentRect, otherRect) == nDirection)
										{
											for(int i=0;i<3;i++)
											{
												for(int j=0;j<3;j++)
												{
													// i and j take the values 0, 1 and 2, sampling nine
													// points: the corners, edge midpoints and center of
													// the candidate.
													Point otherPoint = control2.PointToScreen(new Point(i*otherRect.Width/2, j*otherRect.Height/2));
													double dDistance = Math.Sqrt((currentCenter.X - otherPoint.X)*(currentCenter.X - otherPoint.X) + (currentCenter.Y - otherPoint.Y)*(currentCenter.Y - otherPoint.Y));
													if(dDistance < dMinDistance)
													{
														newField = field;
														dMinDistance = dDistance;
													}
												}
											}
											Point otherCenter = control2.PointToScreen(new Point(otherRect.Width/2, otherRect.Height/2));
											double dDistance1 = double.MaxValue;
											for(int i=0;i<3;i++)
											{
												for(int j=0;j<3;j++)
												{
													Point otherPoint = control2.PointToScreen(new Point(i*otherRect.Width/2, j*otherRect.Height/2));
													double dDistance = Math.Sqrt((currentCenter.X - otherPoint.X)*(currentCenter.X - otherPoint.X) + (currentCenter.Y - otherPoint.Y)*(currentCenter.Y - otherPoint.Y));
													if(dDistance < dDistance1)
													{
														dDistance1 = dDistance;
													}
												}
											}

											double dHypotenuse;
											switch(nDirection)
											{
												case NavigationEventArgs.DIRECTION_LEFT:
												case NavigationEventArgs.DIRECTION_RIGHT:
													// Measures the sideways offset from the line of
													// movement, plus a tiny term along it that breaks
													// ties. Example moving right: a center 2 px lower
													// and 200 px away gives 2 + 0.002 = 2.002, within
													// the limit of 3.
													dHypotenuse = Math.Abs(otherCenter.Y - currentCenter.Y) + 0.00001 * Math.Abs(otherCenter.X - currentCenter.X);
													break;
												default:
													dHypotenuse = Math.Abs(otherCenter.X - currentCenter.X) + 0.00001 * Math.Abs(otherCenter.Y - currentCenter.Y);
													break;
											}
											// dMinDistance already includes this candidate's own
											// points, so 1.5 times the nearest distance found so
											// far is the limit.
											if(dHypotenuse <= 3 && dHypotenuse < dMinHypotenuse && dDistance1 <= 1.5*dMinDistance)
											{
												newField = field;
												dMinHypotenuse = dHypotenuse;
											}
										}
									}
								}
							}
						}
					}
				}

				bool bCancel = false;
				if(!bRepeat)
				{
					NavigationEventArgs e = new NavigationEventArgs(nDirection);
					// The event is raised only on the first pass; Repeat runs the search once more
					// without the event, and Cancel keeps the current selection.
					OnBeforeMoveIsDone(e);
					if(e.NavInfluence == NavigationEventArgs.NavToDo.Repeat)
					{
						bRepeat = true;
					}
					else if(e.NavInfluence == NavigationEventArgs.NavToDo.Cancel)
					{
						bCancel = true;
					}
				}
				else
				{
					bRepeat = false;
				}

				if(!bRepeat && !bCancel)
				{
					// The old operatable is deselected and the new field is selected by its local
					// index.
					if(newField != null && (object) newField != (object) selectedControl)
					{
						((NavOperatable) selectedControl).NavDeSelect();
						selectedControl = (Control) newField.navOperatable;
						newField.navOperatable.NavSelect(newField.nIdx);
					}
				}
			}
			while(bRepeat)
				;
		}

		/// <summary>
		/// Builds a diagnostic tree with the controller at the root and the current navigatable
		/// below it.
		/// </summary>
		public DiagNode GetDiagNodeRoot()
		{
			DiagNode rootNode = new DiagNode(); 
			rootNode.Text = "NavigationController";
			rootNode.Tag = this;
			if (currentNavigatable != null)
			{
				AddNavigatableToDiagNode(rootNode, currentNavigatable);
			}
			return rootNode;
		}

		/// <summary>
		/// Adds one node per navigatable, labelled with its FullNavId and control name, and
		/// recurses into "Connected" and "Children" groups; a group is attached only when it has
		/// entries.
		/// </summary>
		private static void AddNavigatableToDiagNode(DiagNode parentDiagNode, Navigatable navigatable)
		{
			DiagNode diagNode = new DiagNode();
			if (navigatable.NavigationHelper.NavNode != null)
			{
				diagNode.Text = navigatable.NavigationHelper.NavNode.FullNavId;
			}
			if (navigatable is Control)
			{
				diagNode.Text += " (" + ((Control) navigatable).Name + ")";
			}
			diagNode.Tag = navigatable;
			parentDiagNode.AddNode(diagNode);
			DiagNode connectedNodes = new DiagNode();
			connectedNodes.Text = "Connected";
			foreach (Navigatable n in navigatable.NavigationHelper.ConnectedNavigatables)
			{
				AddNavigatableToDiagNode(connectedNodes, n);
			}
			if (connectedNodes.ChildNodes.Length > 0)
			{
				diagNode.AddNode(connectedNodes);
			}
			DiagNode navigatableNodes = new DiagNode();
			navigatableNodes.Text = "Children";
			foreach (Navigatable n in navigatable.NavigationHelper.Navigatables)
			{
				AddNavigatableToDiagNode(navigatableNodes, n);
			}
			if (navigatableNodes.ChildNodes.Length > 0)
			{
				diagNode.AddNode(navigatableNodes);
			}
		}
	}
}
