using System;
using System.Drawing;
using System.Management;
using System.Diagnostics;
using System.Windows.Forms;
using System.IO;
using System.Globalization ;
using System.Collections;
using System.Reflection;
using System.Xml;

using de.dordato.util;

namespace de.dordato.winforms
{
  //*****************************************************************************
	//************************* NavNode *****************************************
  //*****************************************************************************

  /// <summary>
  /// This is the data storage class for navigating expandable trees. 
  /// The XML representation is:
  /// <code><![CDATA[<NavTree> ... </NavTree>]]>
  /// </code>
  /// NavNode was redesigned at 2005-01-12.
  /// </summary>
  public class NavNode
  {
    /// <summary>
    /// Base folder for resolving AssemblyFile paths; when null, Application.StartupPath is used
    /// instead.
    /// </summary>
    public static string ApplicationRootPath;

    //=== Private Members ===

    // This is meant as a list of child nodes.
    protected ArrayList vChildNodes = new ArrayList();

    // The parent node. It is not serialized.
    [NonSerialized]
    protected NavNode _ParentNode = null;

    // NavNodeType is the classname of the original XML node including its namespace of the original 
    // XML document. Currently using values are:"Action, Group, TaskButton" and "MenuItem".
    private string _NavNodeType = "";

    // This is meant as an image shown in the explorer like view of the application.
    private Image _Image = null;

    // This is meant as an storage for state dependent properties.
    protected NameValueList _Properties;

    // This is meant as a storage for the original state and properties.
    protected NameValueList _PropertiesOriginal;

    // This is to let a node be on different sublevels for different applications.
    private NavNode _GlobalFKeyNode = null;

    // This is just the node name.
    protected string sNavId;

    // This is the path through the tree plus the node name.
    protected string sFullNavId;

    // The current Navigatable and its callback.
    private Navigatable _Navigatable;
    /// <summary>
    /// Resolved in PreInit from "Class.Method" in the NavNodeEventHandler property; checked to be
    /// static with (object, NavNodeEventArgs) parameters.
    /// </summary>
    private MethodInfo _NavNodeEventHandler;

    // The NavNodeEventHandler may return a special NavTarget or it returns null.
    private string _NavigationTarget = null;

    // Enabled states determines whether the UI is potentially allowed to enable the control representing this node.
    private bool _Enabled = true;

    // For associating stuff from FlexButtons
    private FlexButton _FlexButton = null;

    // Default constructor of the Navigatable and the field holding the condition delegate.
    private ConstructorInfo navigatableConstructorInfo = null;
    /// <summary>
    /// Static field holding a NavCondition_Delegate; Init reads it with GetValue(null) and removes
    /// the node when it returns false.
    /// </summary>
    private FieldInfo navigatableConditionInfo = null;


    //*****************************************************************************
    //************************* Construction **************************************
    //*****************************************************************************
    
    /// <summary>
    /// Creates an empty NavNode instance.
    /// </summary>
    public NavNode (string sNavNodeType, NameValueList properties)
    {
      _NavNodeType = sNavNodeType;
      _Properties = properties;
      // The clone keeps the XML state for the GetOriginal* methods, so later PutProperty calls
      // change only _Properties.
      _PropertiesOriginal = (NameValueList)properties.Clone();
      PreInit();
      // PreInit sets the flag to true, but it is reset here so that Init runs PreInit again once
      // the node has its parent and final properties.
      bPreInitWasCalled = false;
    }
    /// <summary>
    /// Creates an empty NavNode instance.
    /// </summary>
    public NavNode () : this ("", new NameValueList())
    {
    }

    /// <summary>
    /// This is fired after a node was added to this node or one of its sub nodes.
    /// </summary>
    public event NavNodeEventHandler AfterAddNode;

    /// <summary>
    /// Bubbles up the parent chain, so handlers on any ancestor, including the root, see every node
    /// added below them.
    /// </summary>
    protected void OnAfterAddNode (NavNodeEventArgs e)
    {
      if (AfterAddNode != null)
      {
        AfterAddNode (this, e);
      }
      if (ParentNode != null)
      {
        ParentNode.OnAfterAddNode (e);
      }
    }

		public string NavNodeType
		{
			[DebuggerStepThrough]
			get
			{
				return _NavNodeType;
			}
		}

    public NameValueList Properties
    {
      [DebuggerStepThrough]
      get
      {
        return _Properties;
      }
    }

    public Image Image
    {
      [DebuggerStepThrough]
      get
      {
        return _Image;
      }
      set
      {
	      _Image = value;
      }
    }

    /// <summary>
    /// Looks up a Keys enum member by its exact field name, for example "F5"; an unknown name gives
    /// Keys.None.
    /// </summary>
    public static Keys GetKeyDataFromName (string name)
    {
      Type type = typeof (Keys);
      FieldInfo fieldInfo = type.GetField (name);
      if (fieldInfo != null)
      {
        object valueAsObject = fieldInfo.GetValue (null);
        Keys value = (Keys)valueAsObject;
        return value;
      }
      return Keys.None;
    }

    public Keys KeyData
    {
      get
      {
        string s = Properties.GetProperty ("KeyData", null);
        if (s != null)
        {
          return GetKeyDataFromName (s);
        }
        else
        {
          return Keys.None;
        }
      }
    }

		public NavNode GlobalFKeyNode
		{
			[DebuggerStepThrough]
			get
			{
				return _GlobalFKeyNode;
			}
      set
      {
        _GlobalFKeyNode = value;
      }
		}

    /// <summary>
    /// Gets or sets the Navigatable instance.
    /// </summary>
    public Navigatable Navigatable
    {
      [DebuggerStepThrough]
      get
      {
        return _Navigatable;
      }
      set
      {
        _Navigatable = value;
      }
    }

    /// <summary>
    /// Gets or sets the NavNodeEventHandler MethodInfo of the navigatation callback implementation.
    /// It must be a static method of signature void NavNodeEventHandler(object sender, NavNodeEventArgs e). The
    /// NavNodeEventArgsensOnly knows the NavNode object behind, no other info is given.
    /// </summary>
    public MethodInfo NavNodeEventHandler
    {
      [DebuggerStepThrough]
      get
      {
        return _NavNodeEventHandler;
      }
      set
      {
        _NavNodeEventHandler = value;
      }
    }

    /// <summary>
    /// Gets or sets the current target of the summary page of NavigationHelper.
    /// </summary>
    public string NavigationTarget
    {
      [DebuggerStepThrough]
      get
      {
        return _NavigationTarget;
      }
      set
      {
        _NavigationTarget = value;
      }
    }

    /// <summary>
    /// Gets the unique identifier of this NavNode instance, which is often not the displayed text of the action.
    /// </summary>
    public string NavId
    {
      [DebuggerStepThrough]
      get
      {
        return sNavId;
      }
    }

    /// <summary>
    /// Gets the path through the tree plus the NavId of this NavNode instance.
    /// </summary>
    public string FullNavId
    {
      [DebuggerStepThrough]
      get
      {
        return sFullNavId;
      }
    }

    /// <summary>
    /// Gets the displayed text of this NavNode instance; the NavId if no text is set.
    /// If not set, it contains at least "".
    /// </summary>
    public string Text
    {
      get
      {
        string s = Properties.GetProperty ("Text", null);
        if (s != null)
          return s;
        return (NavId == null ? "" : NavId);
      }
    }

    /// <summary>
    /// Built from the TextArgs string on every call, so changing the returned list does not change
    /// the node.
    /// </summary>
    public NameValueList TextReplacements
    {
      get
      {
        return new NameValueList(Properties.GetProperty ("TextArgs", ""));
      }
    }

    /// <summary>
    /// Without TextIsTranslatable, only an explicit Text is translatable, because a fallback NavId
    /// is not. A value that bool.Parse rejects counts as true.
    /// </summary>
    public bool TextIsTranslatable
    {
      get
      {
        string s = Properties.GetProperty ("TextIsTranslatable", null);
        if (s == null)
        {
          string s2 = Properties.GetProperty ("Text", null);
          return (s2 != null);
        }
        else
        {
          try
          {
            return bool.Parse (s);
          }
          catch (Exception)
          {
          }
        }
        return true;
      }
    }

    /// <summary>
    /// Determines if the UI should enable the element which represents this node, for example a tree view node.
    /// False means it is disabled.
    /// </summary>
    public bool Enabled
    {
      [DebuggerStepThrough]
      get
      {
        return _Enabled;
      }
      set
      {
        _Enabled = value;
      }
    }

    /// <summary>
    /// Gets or sets a FlexButton, which represents this node.
    /// </summary>
    public FlexButton FlexButton
    {
      [DebuggerStepThrough]
      get
      {
        return _FlexButton;
      }
      set
      {
        _FlexButton = value;
      }
    }

    /// <summary>
    /// This is a design issue. Although it would be sufficient to supply the original NavNode objects, in this method
    /// a new array is created. Otherwise a user could maliciously add some other object of another type to the list.
    /// </summary>
    public NavNode[] ChildNodes
    {
      get
      {
        // Returns a copy taken under the lock, so callers can walk it while nodes are added or
        // removed.
        lock (vChildNodes)
        {
          NavNode[] refArray = new NavNode [vChildNodes.Count];
          vChildNodes.CopyTo (refArray);
          return refArray;
        }
      }
    }

    /// <summary>
    /// Gets all child node which do not have a visualization flag.
    /// </summary>
    public NavNode[] VisibleChildNodes
    {
      get
      {
        lock (vChildNodes)
        {
          NavNode[] refArray = new NavNode[vChildNodes.Count];
          vChildNodes.CopyTo(refArray);
          const string SUBNAV = "SubNavigatable";
          const string VISIBLE = "Visible";
          const string VISIVILITY_MIN_LEVEL = "VisibilityMinLevel";
          ArrayList alNodes = new ArrayList();
          for (int i = 0; i < refArray.Length; i++)
          {
            NavNode node = refArray[i];
            // Only the exact lowercase "false" hides a node; "False" or any other value keeps it
            // visible.
            if (!node.Properties.GetProperty(VISIBLE, "true").Equals("false"))
            {
              // SubNavigatable children are shown only while this node's navigation helper is
              // active or has no sub node selected.
              if (node.GetProperty(SUBNAV) == "" || (this.Navigatable != null && (this.Navigatable.NavigationHelper.Active || this.Navigatable.NavigationHelper.SubNavNode == null)))
              {
                int iVisibilityMinLevel = 0;
                // An unparsable VisibilityMinLevel leaves the node visible. Otherwise the node is
                // shown when its level is not above CurrentUserAccessLevel, for example level 2
                // with user level 3.
                if (!int.TryParse(node.Properties.GetProperty(VISIVILITY_MIN_LEVEL, "0"), out iVisibilityMinLevel) || !(iVisibilityMinLevel > CurrentUserAccessLevel))
                {
                  alNodes.Add(node);
                }
              }
            }
          }
          NavNode[] resArray = new NavNode[alNodes.Count];
          alNodes.CopyTo(resArray);
          return resArray;
        }
      }
    }

    /// <summary>
    /// Gets all visible child nodes which are marked as SubNavigatable.
    /// </summary>
    public NavNode[] SubNavigatableChildNodes
    {
      get
      {
        lock (vChildNodes)
        {
          NavNode[] refArray = new NavNode[vChildNodes.Count];
          vChildNodes.CopyTo(refArray);
          const string SUBNAV = "SubNavigatable";
          const string VISIBLE = "Visible";
          ArrayList alNodes = new ArrayList();
          for (int i = 0; i < refArray.Length; i++)
          {
            NavNode node = refArray[i];
            if (!node.Properties.GetProperty(VISIBLE, "true").Equals("false"))
            {
              if (node.GetProperty(SUBNAV) != "")
              {
                alNodes.Add(node);
              }
            }
          }
          NavNode[] resArray = new NavNode[alNodes.Count];
          alNodes.CopyTo(resArray);
          return resArray;
        }
      }
    }

		/// <summary>
		/// Joins with one slash: ("a","b") gives "a/b", ("a/","b") gives "a/b", and (null or
		/// "","b") gives "b".
		/// </summary>
		public static string CombineNavIds (string firstId, string secondId)
    {
      if (firstId == null || firstId.Equals (""))
      {
        return secondId;
      }
      else if (firstId.EndsWith ("/"))
			{
        return firstId + secondId;
			}
      else
      {
	      return firstId + "/" + secondId;
      }
    }

    /// <summary>
    /// A node whose FullNavId already exists among the target's children merges its properties into
    /// that node, and its children are merged recursively. Otherwise it is inserted by MergePos.
    /// </summary>
    private static void MergeNavNodes (NavNode targetParentNode, NavNode sourceNode)
    {
      // iterate over all children of navNodeToSet
      foreach (NavNode childNodeInTargetTree in targetParentNode.ChildNodes)
      {
        try
        {
          // if a child if found that has the same id as pNavTreeFragment's root...
          if (childNodeInTargetTree.FullNavId.Equals(sourceNode.FullNavId))
          {
            // then add the attributes that were not in the original, then
            foreach (string i in sourceNode._Properties.AllKeys)
            {
              // Source values overwrite existing ones, and keys found only on the target are kept.
              childNodeInTargetTree._Properties[i] = sourceNode._Properties[i];
            }

            // recurse over the children of the NavTree fragment
            foreach (NavNode i in sourceNode.ChildNodes)
            {
              MergeNavNodes(childNodeInTargetTree, i);
            }
            return;
	        }
        }
        catch (Exception e)
        {
          ErrorHandling.Raise(e);
        }
      }
      // In this case is sourceNode a new node for the global tree in targetParentNode
      // The rule now is that we search for attribute "MergePos" and then decide where to put it.
      double sourcePos = 1;
      try
      {
        string sourceMergePos = sourceNode._Properties["MergePos"];
        if (sourceMergePos != null && sourceMergePos != "")
        {
          sourcePos = double.Parse(sourceMergePos, NumberStyles.Float, NumberFormatInfo.InvariantInfo);
        }
      }
      catch { }
      foreach (NavNode existingNodeInTargetTree in targetParentNode.ChildNodes)
      {
        double existingPos = 1;
        try
        {
          string existingMergePos = existingNodeInTargetTree._Properties["MergePos"];
          if (existingMergePos != null && existingMergePos != "")
          {
            existingPos = double.Parse(existingMergePos, NumberStyles.Float, NumberFormatInfo.InvariantInfo);
          }
        }
        catch { }
        // The node is placed before the first sibling with a strictly larger MergePos, so equal
        // positions keep insertion order. For example, 1.5 goes between 1 and 2.
        if (sourcePos < existingPos)
        {
          targetParentNode.InsertBefore(sourceNode, existingNodeInTargetTree);
          return;
        }
      }
			// In this is just no other node with equal MergePos and no other node with higher MergePos is smaller.
      targetParentNode.Append (sourceNode);
    }

    /// <summary>
    /// Appends the first node to the list of child nodes.
    /// </summary>
    /// <param name="navNode">The node object to insert.</param>
    public void Append (NavNode navNode)
    {
      InsertBefore (navNode, null);
    }

    /// <summary>
    /// Appends the first node to the list of child nodes. If existingChildNode is null, the node gets appended.
    /// </summary>
    /// <param name="navNodeToInsert">The node object to insert.</param>
    /// <param name="existingChildNode">The node object before whom to insert. If this node is not existent, the 
    /// node navNodeToInsert gets appended.</param>
    public void InsertBefore (NavNode navNodeToInsert, NavNode existingChildNode)
    {
      // IndexOf(null) is -1, so a null or foreign existingChildNode appends.
      int index = vChildNodes.IndexOf (existingChildNode);
      if (index < 0)
      {
        vChildNodes.Add (navNodeToInsert);
      }
      else
      {
        vChildNodes.Insert (index, navNodeToInsert);
      }
      // Setting the parent also recomputes FullNavId for this node and its subtree before
      // listeners are notified.
      navNodeToInsert.ParentNode = this;
      OnAfterAddNode (new NavNodeEventArgs (navNodeToInsert));
    }

    /// <summary>
    /// Will merge a NavTree fragment that you could consider starting from the receiver.
    /// </summary>
    /// <param name="navNode">The node object to insert.</param>
    public void AddNode (NavNode navNode)
    {
      MergeNavNodes (this, navNode);
    }


    /// <summary>
    /// Removes a node from the tree.
    /// </summary>
    /// <param name="navNode">The node object to remove.</param>
    public void RemoveNode (NavNode navNode)
    {
      // The removed node keeps its ParentNode link; Init clears it separately.
      vChildNodes.Remove (navNode);
    }


    /// <summary>
    /// Removes all nodes from the tree.
    /// </summary>
    public void RemoveAllNodes ()
    {
      vChildNodes.Clear ();
    }

    //************************** Public methods ***********************************
    /// <summary>
    /// Stores the navnode from XML in this node.
    /// </summary>
    public void PreInit ()
    {
      // The FullNavId of a node with a parent is set by the ParentNode setter instead.
      sNavId = GetProperty ("NavId");
      if (ParentNode == null)
      {
        sFullNavId = sNavId;
      }

      // Plug-in loading runs only once: after it succeeds, later calls only refresh NavId.
      if (navigatableConstructorInfo == null && NavNodeEventHandler == null && NavigationTarget == null)
      {
        try
        {
          string sAssemblyFile = Properties["AssemblyFile"];
          string sNavigatable = Properties["Navigatable"];
          string sNavNodeEventHandler = Properties["NavNodeEventHandler"];
          string sNavigationTarget = Properties["NavigationTarget"];
          // Priority order: event handler from an assembly, then Navigatable from an assembly,
          // then NavigationTarget, then Navigatable by type name, then a condition only.
          if (sAssemblyFile != null && !sAssemblyFile.Equals("") && sNavNodeEventHandler != null && !sNavNodeEventHandler.Equals(""))
          {
            Assembly navigatableAssembly;

            // Create assemblies from the search pathes:
            string searchPath = "";
            if (ApplicationRootPath == null)
            {
              searchPath = Path.Combine(Application.StartupPath, sAssemblyFile);
            }
            else
            {
              searchPath = Path.Combine(ApplicationRootPath, sAssemblyFile);
            }
            try
            {
              navigatableAssembly = Assembly.LoadFrom(searchPath);
              // The part before the last dot is the type name and the part after it is the method,
              // for example "Ns.Cls.OnNav" gives "Ns.Cls" and "OnNav".
              string sClassname = sNavNodeEventHandler.Substring(0, sNavNodeEventHandler.LastIndexOf('.'));
              string sMethodname = sNavNodeEventHandler.Substring(sNavNodeEventHandler.LastIndexOf('.')+1);
              Type navigatableRef = navigatableAssembly.GetType (sClassname);
              NavNodeEventHandler = navigatableRef.GetMethod (sMethodname, BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);

              // NavNodeEventHandler stays set even when these checks fail, so a later PreInit will
              // not retry.
              if (!NavNodeEventHandler.IsStatic)
                throw new ApplicationException ("NavNodeEventHandler '" + sNavNodeEventHandler + "' must be static.");

              ParameterInfo[] parameterarray = NavNodeEventHandler.GetParameters ();
              if (parameterarray.Length != 2)
                throw new ApplicationException ();
              if (!parameterarray[0].ParameterType.Equals (typeof (object)))
                throw new ApplicationException ("First argument is not of type 'object'.");
              if (!parameterarray[1].ParameterType.Equals (typeof (NavNodeEventArgs)))
                throw new ApplicationException ("Second argument is not of type 'NavNodeEventArgs'.");
            }
            catch
            {
	            ErrorHandling.Raise (ErrorHandling.Level.Error, "NavNodeEventHandler='" + sNavNodeEventHandler + "' not found in AssemblyFile='" + searchPath + "'. \nThe method must be static with a signature 'void NavNodeEventHandler(object sender, NavNodeEventArgs e)'.");
            }
          }
          else if (sAssemblyFile != null && !sAssemblyFile.Equals("") && sNavigatable != null && !sNavigatable.Equals(""))
          {
            Type navigatableRef = null;

            // Create assemblies from the search pathes:
            string searchPath = "";
            if (ApplicationRootPath == null)
            {
              searchPath = Path.Combine(Application.StartupPath, sAssemblyFile);
            }
            else
            {
              searchPath = Path.Combine(ApplicationRootPath, sAssemblyFile);
            }
            try
            { 
              Assembly navigatableAssembly = Assembly.LoadFrom(searchPath);
              navigatableRef = navigatableAssembly.GetType (sNavigatable);

              // Create Delegate
              string sCondition = Properties["Condition"];
              if (sCondition != null)
              {
                // A bare field name is first looked up on the Navigatable type, then as
                // "Class.Field" within the same assembly.
                navigatableConditionInfo = navigatableRef.GetField (sCondition);
                if (navigatableConditionInfo == null)
                {
                  int iIndex = sCondition.LastIndexOf ('.');
                  string classname = sCondition.Substring (0, iIndex);
                  string methodname = sCondition.Substring (iIndex+1);
                  Type navigatableCheckRef = navigatableAssembly.GetType (classname);
                  if (navigatableCheckRef != null)
                  {
                    navigatableConditionInfo = navigatableCheckRef.GetField (methodname);
                  }
                  if (navigatableConditionInfo == null)
                  {
                    throw new ApplicationException ("Condition in '" + NavId + "' is not implemented.");
                  }
                }
              }

              // Create constructor
              navigatableConstructorInfo = navigatableRef.GetConstructor (new Type[] { });

              // Call Init event handler
              string sInitEventHandler = Properties["InitEventHandler"];
              if (sInitEventHandler != null && sInitEventHandler != "")
              {
                try
                {
                  MethodInfo navigationCallbackDeleget = navigatableRef.GetMethod(sInitEventHandler, BindingFlags.Static | BindingFlags.Public);
                  if (!navigationCallbackDeleget.IsStatic)
                    throw new ApplicationException ("InitEventHandler '" + sInitEventHandler + "' must be static.");

                  ParameterInfo[] parametersInfo = navigationCallbackDeleget.GetParameters ();
                  if (parametersInfo.Length != 2)
                    throw new ApplicationException ("Wrong number of parameters; 2 expected.");
                  if (!parametersInfo[0].ParameterType.Equals (typeof (object)))
                    throw new ApplicationException ("First argument is not of type 'object'.");
                  if (!parametersInfo[1].ParameterType.Equals (typeof (NavNodeEventArgs)))
                    throw new ApplicationException ("Second argument is not of type 'NavNodeEventArgs'.");
                  // The init handler runs once per load, with this node passed both as sender and
                  // in the event arguments.
                  navigationCallbackDeleget.Invoke(null, new object[] { this, new NavNodeEventArgs(this) });
                }
                catch (Exception e)
                {
	                ErrorHandling.Raise (ErrorHandling.Level.Error, "Exception calling an InitEventHandler \"" + sNavigatable + "." 
                    + sInitEventHandler + "\" in AssemblyFile=\"" + searchPath + "\".\r\nThe exception was: " + e.Message);
                }
              }
            }
            catch (Exception e)
            {
	            if (navigatableRef == null)
              {
                ErrorHandling.Raise (ErrorHandling.Level.Error, "Navigatable=\"" + sNavigatable + "\" not found in AssemblyFile=\"" + searchPath + "\".\r\nThe exception was: " + e.Message);
              }
              else
              {
                ErrorHandling.Raise (ErrorHandling.Level.Error, "Navigatable=\"" + sNavigatable + "\" could not be created in AssemblyFile=\"" + searchPath + "\".\r\nThe exception was: " + e.Message);
              }
            }
          }
          else if (sNavigationTarget != null)
          {
            NavigationTarget = sNavigationTarget;
          }
          else if (sNavigatable != null && !sNavigatable.Equals(""))
          {
            // create navigatable class
            try
            { 
              // Without an AssemblyFile, Type.GetType needs an assembly-qualified name or a type
              // from an already loaded assembly.
              Type navigatableRef = Type.GetType (sNavigatable);
              navigatableConstructorInfo = navigatableRef.GetConstructor (new Type[] { });
            }
            catch
            {
	            ErrorHandling.Raise (ErrorHandling.Level.Error, "Navigatable=\"" + sNavigatable + "\" not found. No AssemblyFile was spezified.");
            }
          }
          else if (sNavigatable == null)
          {
            // This is the minimum solution for us to be able to simply check with an expression in Condition=" ... " whether a 
            // node is displayed or not.
            string sCondition = Properties["Condition"];
            if (sCondition != null)
            { 
              // Create assemblies from the search pathes:
              string searchPath = "";
              if (ApplicationRootPath == null)
              {
                // sAssemblyFile may be null or empty here, so the path may point at the base
                // folder itself; a failure ends in the catch.
                searchPath = Path.Combine(Application.StartupPath, sAssemblyFile);
              }
              else
              {
                searchPath = Path.Combine(ApplicationRootPath, sAssemblyFile);
              }
              try
              { 
                Assembly navigatableAssembly = Assembly.LoadFrom(searchPath);

                // Create Delegate
                int iIndex = sCondition.LastIndexOf ('.');
                string classname = sCondition.Substring (0, iIndex);
                string methodname = sCondition.Substring (iIndex+1);
                Type navigatableCheckRef = navigatableAssembly.GetType (classname);
                navigatableConditionInfo = navigatableCheckRef.GetField (methodname);
                if (navigatableConditionInfo == null)
                {
                  throw new ApplicationException ("Condition in '" + NavId + "' is not implemented.");
                }
              }
              catch
              {
	              ErrorHandling.Raise (ErrorHandling.Level.Error, "Navigatable=\"" + sNavigatable + "\" not found. No AssemblyFile was spezified.");
              }
            }
          }
        }
        catch (Exception)
        {
          // absorb
        }
      }
      // Set even after load errors, so Init does not call PreInit again.
      bPreInitWasCalled = true;
    }

    private bool bPreInitWasCalled = false;
    private bool bInitWasExecuted = false;

    /// <summary>
    /// Instantiates the actual classes.
    /// </summary>
    public void Init ()
    {
      Init (false);
    }


    /// <summary>
    /// With true, only nodes with no Condition on themselves or an ancestor are initialised. With
    /// false, conditional nodes are evaluated on every call, but unconditional ones only once.
    /// </summary>
    public void Init (bool bUnconditionalNodesOnly)
    {
      if (!bPreInitWasCalled)
      {
        PreInit();
      }
      if (bUnconditionalNodesOnly && GetPropertyInherited ("Condition", null) != null)
      {
        return;
      }
      if (bInitWasExecuted && !bUnconditionalNodesOnly && GetPropertyInherited ("Condition", null) == null)
      {
        return;
      }
      // Condition is tested before navigatable eventhandler
      if (navigatableConditionInfo != null)
      {
        NavCondition_Delegate conditionDeleget = navigatableConditionInfo.GetValue (null) as NavCondition_Delegate;
        if (conditionDeleget == null)
        {
	        ErrorHandling.Raise (ErrorHandling.Level.Error, "Condition in '" + NavId + "' has wrong type.");
        }
        else
        {
          // A false condition removes the node only in a full pass; in the unconditional pass,
          // conditions are never applied.
          if (!conditionDeleget (Properties) && !bUnconditionalNodesOnly)
          {
            // Assumes the node has a parent; a false condition on a root node would fail here.
            ParentNode.RemoveNode (this);
            // Clearing ParentNode lets InitRecursively detect the removal and skip the children.
            ParentNode = null; // remove the only strong back pointer from child to (its old) parent node.
            return;
          }
        }
      }

      // create navigatableConstructorInfo class
      if (navigatableConstructorInfo != null && Navigatable == null)
      {
        try
        { 
          Navigatable = (Navigatable)navigatableConstructorInfo.Invoke (new Object[] { });
        }
        catch (Exception e)
        {
          string sNavigatable = Properties["Navigatable"];
          string sAssemblyFile = Properties["AssemblyFile"];
          string sError = "Navigatable=\"" + sNavigatable + "\" could not be created in AssemblyFile=\"" + sAssemblyFile + "\".\r\nThe exception was: " + e.Message;
          if (e.InnerException != null)
          {
            sError += "\r\n\r\nInner exception:\r\n" + e.InnerException.Message + "\r\n\r\n" + e.InnerException.StackTrace;
          }
	        ErrorHandling.Raise (ErrorHandling.Level.Error, sError);
        }
      }
      bInitWasExecuted = true;
    }

    public void Connect ()
    {
      if (Navigatable != null)
      {
        Navigatable.NavigationHelper.Connect (this);
      }
    }

    public void DisConnect ()
    {
      if (Navigatable != null)
      {
        Navigatable.NavigationHelper.DisConnect ();
      }
    }

    /// <summary>
    /// Updates portions of the tree with xml.
    /// </summary>
    /// <param name="xmlElement">The root node for an XML document.</param>
    /// <param name="progressMonitor">To track progress, if specified.</param>
    public void BuildChildNodeFromXml (XmlElement xmlElement, ProgressMonitor progressMonitor)
    {
      XmlAttribute xmlAttribute_NavId = xmlElement.Attributes["NavId"];
      if (xmlAttribute_NavId == null)
      {
        // Every element, including nested ones, must have a NavId.
        throw new ApplicationException ("NavNode.BuildChildNodeFromXml(" + xmlElement.OuterXml + ") called, but XmlElement contains no NavId attribute.");
      }
      string sNavId = xmlAttribute_NavId.Value;
      string sFullNavId = CombineNavIds (FullNavId, sNavId);
      if (progressMonitor != null) progressMonitor.BeginTask (sFullNavId, 1);
      try
      {
        // The new node is created without a parent, so its FullNavId equals its NavId. The merge
        // therefore finds an existing child only when the paths match exactly.
        NavNode navNode = RootNode.GetChildNode (sFullNavId);
        if (navNode == null)
        {
          // Node does not exist yet.
          navNode = new NavNode (xmlElement.Name, new NameValueList (xmlElement.Attributes));
          AddNode (navNode);
        }
        else
        {
          // A second definition of a TaskButton is rejected, because it is bound to an
          // application.
          if (navNode.NavNodeType == "TaskButton") // These nodes bind an application, therefore their attributes must not be changed.
          {
            throw new ApplicationException ("Navigation item '" + sFullNavId + "' is defined twice with identical NavId. This is not allowed for TaskButton items.");
          }
          NameValueList xmlAttributes = new NameValueList(xmlElement.Attributes);
          foreach (string s in xmlAttributes.AllKeys)
          {
            navNode.PutProperty (s, xmlAttributes[s]);
          }
          // Rerun so that a newly added NavId or plug-in attribute takes effect; loading is
          // skipped if a handler, constructor or target is already set.
          navNode.PreInit ();
        }
        // Records the element name even for merged nodes, whose NavNodeType keeps its first value.
        navNode.PutProperty ("XmlNodeName", xmlElement.Name);
        foreach (XmlNode xmlElement2 in xmlElement.ChildNodes)
        {
          if (xmlElement2 is XmlElement)
          {
            navNode.BuildChildNodeFromXml ((XmlElement)xmlElement2, progressMonitor);
          }
        }
        if (navNode.Navigatable != null)
        {
          if (navNode.Navigatable.NavigationHelper == null)
          {
            throw new Exception("The Navigatable ("+xmlElement.OuterXml+") returns NavigationHelper=null.");
          }
        }
      }
      finally
      {
        if (progressMonitor != null) progressMonitor.EndTask ();
      }
    }

    /// <summary>
    /// If Init removed this node, its subtree is not visited. In the unconditional pass, the
    /// children of a conditional node are skipped.
    /// </summary>
    public void InitRecursively (bool bUnconditionalNodesOnly)
    {
      NavNode oldParentNode = ParentNode;
      Init (bUnconditionalNodesOnly);
      if (oldParentNode != null && ParentNode == null)
      {
        // we have just been deleted, two stacks below us ...
        return ;
      }
      if (navigatableConditionInfo == null || !bUnconditionalNodesOnly)
      {
        foreach (NavNode child in ChildNodes)
          child.InitRecursively (bUnconditionalNodesOnly);
      }
    }

    /// <summary>
    /// Updates portions of the tree.
    /// </summary>
    /// <param name="sNavNodeType">The node name.</param>
    /// <param name="properties">The attribute list for this node.</param>
    /// <returns>The NavNode that was added to this or one of the sub nodes.</returns>
    public NavNode GetOrCreateChildNode (string sNavNodeType, NameValueList properties)
    {
      string sNavId = properties["NavId"];
      // A missing NavId makes the indexer return null in this check, which throws
      // NullReferenceException instead of this message.
      if (sNavId.Length == 0)
      {
        throw new Exception ("NavNode.GetOrCreateChildNode() called, but properties contain no NavId attribute.");
      }
      string sFullNavId = CombineNavIds (FullNavId, sNavId);
      NavNode navNode = RootNode.GetChildNode (sFullNavId);
      if (navNode == null)
      {
        // Node does not exist yet.
        navNode = new NavNode (sNavNodeType, properties);
        AddNode (navNode);
      }

      try
      {
        string sAssemblyFile = properties["AssemblyFile"];
        string sNavigatable = properties["Navigatable"];

        // Create navigatable class
        if (sAssemblyFile != null && !sAssemblyFile.Equals("") && sNavigatable != null && !sNavigatable.Equals(""))
        {
          // Create assemblies from the search pathes:
          string searchPath = "";
          if (ApplicationRootPath == null)
          {
            searchPath = Path.Combine(Application.StartupPath, sAssemblyFile);
          }
          else
          {
            searchPath = Path.Combine(ApplicationRootPath, sAssemblyFile);
          }
          try
          { 
            Assembly navigatableAssembly = Assembly.LoadFrom(searchPath);
							// GetTypes forces every type to load, so a broken assembly fails here
							// with ReflectionTypeLoadException before the lookup.
							Type[] types = navigatableAssembly.GetTypes();
            Type navigatableRef = navigatableAssembly.GetType (sNavigatable);
            if (navigatableRef == null)
            {
	            ErrorHandling.Raise (ErrorHandling.Level.Error, "Navigatable=\"" + sNavigatable + "\" not found in AssemblyFile=\"" + searchPath + "\".");
            }
            else
            {
              ConstructorInfo navigatableConstructorInfo = navigatableRef.GetConstructor (new Type[] { });
              if (navigatableConstructorInfo == null)
              {
	              ErrorHandling.Raise (ErrorHandling.Level.Error, "Navigatable=\"" + sNavigatable + "\" has no default constructor.");
              }
              else
              {
                // This replaces any Navigatable the existing node already had with a new instance.
                Navigatable navigatable = (Navigatable)navigatableConstructorInfo.Invoke (new Object[] { });
                navNode.Navigatable = navigatable;
              }
            }
          }
          catch (Exception e)
          {
            string sError = "Navigatable=\"" + sNavigatable + "\" could not be created in AssemblyFile=\"" + sAssemblyFile + "\".\r\nThe exception was: " + e.Message;
            if (e.InnerException != null)
            {
              sError += "\r\n\r\nInner exception:\r\n" + e.InnerException.Message + "\r\n\r\n" + e.InnerException.StackTrace;
            }
	          ErrorHandling.Raise (ErrorHandling.Level.Error, sError);
          }
        }
        // Create navigatable class
        else if (sNavigatable != null && !sNavigatable.Equals(""))
        { 
          try
          {
            Type navigatableRef = Type.GetType (sNavigatable);
            if (navigatableRef == null)
            {
	            ErrorHandling.Raise (ErrorHandling.Level.Error, "Navigatable=\"" + sNavigatable + "\" not found.");
            }
            else
            {
              ConstructorInfo navigatableConstructorInfo = navigatableRef.GetConstructor (new Type[] { });
              if (navigatableConstructorInfo == null)
              {
	              ErrorHandling.Raise (ErrorHandling.Level.Error, "Navigatable=\"" + sNavigatable + "\" has no default constructor.");
              }
              else
              {
                Navigatable navigatable = (Navigatable)navigatableConstructorInfo.Invoke (new Object[] { });
                navNode.Navigatable = navigatable;
              }
            }
          }
          catch (Exception e)
          {
            string sError = "Navigatable=\"" + sNavigatable + "\" could not be created in AssemblyFile=\"" + sAssemblyFile + "\".\r\nThe exception was: " + e.Message;
            if (e.InnerException != null)
            {
              sError += "\r\n\r\nInner exception:\r\n" + e.InnerException.Message + "\r\n\r\n" + e.InnerException.StackTrace;
            }
	          ErrorHandling.Raise (ErrorHandling.Level.Error, sError);
          }
        }
      }
      catch (Exception)
      {
        // absorb
      }
      // problem: in Connect we do not know whether the navigatable is already connected.
      // solution: in GetOrCreateChildNode we also connect the node. What else to do?
      // the problem was one of "Attempt Konnect twice is unallowed" and "no Konnect if disconnected".
      if (navNode.Navigatable != null)
      {
        // Connects on every call, including when an existing node was only found again.
        navNode.Navigatable.NavigationHelper.Connect (navNode);
      }

      return navNode;
    }


		/// <summary>
		/// Gets or sets the parent navNode.
		/// </summary>
		/// <remarks>All Redesign changes at 2005-01-12. sFullNavId will get recalculated if the parent changes.
		/// In addition the children are notified about their change.</remarks>
		public NavNode ParentNode
		{
			[DebuggerStepThrough]
			get
			{
				return _ParentNode;
			}
			set
			{
				_ParentNode = value;
				// A parent with an empty FullNavId acts as an unnamed root, so the child's path is
				// just its NavId.
				if (_ParentNode == null || _ParentNode.FullNavId == null || _ParentNode.FullNavId.Equals (""))
				{
					sFullNavId = sNavId;
				}
				else
				{
					sFullNavId = CombineNavIds (_ParentNode.FullNavId, sNavId);
					// Children are re-parented only on this branch, so moving a node under a root
					// or detaching it leaves the children's FullNavIds unchanged.
					foreach (NavNode navNode in ChildNodes)
					{
						navNode.ParentNode = this;
					}
				}
			}
		}


		/// <summary>
		/// Returns the root NavNode object through recursion.
		/// </summary>
		public NavNode RootNode
		{
			get
			{
        NavNode navNode = this;
        while (true)
        {
          NavNode parentNode = navNode.ParentNode;
          if (parentNode == null)
          {
            return navNode;
          }
          navNode = parentNode;
        }
			}
		}


		/// <summary>
		/// Returns true if the given NavNode object is a member of the subtree thats this NavNode belongs to.
		/// </summary>
		/// <param name="navNode">The node to test for.</param>
		/// <returns>true if the NavNode object is a member of the tree. false otherwise.</returns>
    public bool IsParentOf (NavNode navNode)
    {
      // Starts at the argument's parent, so a node is never counted as its own parent.
      while (navNode != null)
      {
        navNode = navNode.ParentNode;
        if (navNode == this)
        {
          return true;
        }
      }
      return false;
    }


		/// <summary>
		/// Returns the specified child node object if relative to this node, default null.
    /// The NavId may either be from the beginning relative to the enclosing RootNode, or starting from this one.
		/// </summary>
		/// <param name="sNavId">A string that represents the path from the receiver to the node.</param>
		/// <returns>The NavNode object specified by the given path if it is a subpath of the node, null otherwise.</returns>
    public NavNode GetChildNode (string sNavId)
    {
      if (sNavId.Equals (""))
      {
        return this;
      }
      NavNode navNode = this;
      string[] names = Parsing.getStringsFromTokenString (sNavId, '/');
      int i;
      // "./a/b" is relative to this node. Otherwise the path is scanned for this node's NavId and
      // resolved after it; for example, node "b" with "a/b/c" finds child "c".
      if (names[0] == ".")
      {
        i = 1;
      }
      else if (this.sNavId == null || this.sNavId.Equals (""))
      {
        // An unnamed node, typically a root, treats the whole path as relative.
        i = 0;
      }
      else
      {
        i = 0;
        while (!this.sNavId.Equals (names[i]))
        {
          i++;
          if (i >= names.Length)
          {
            return null;
          }
        };
        i++;
      }
      for (; i<names.Length; i++)
      {
        NavNode[] existingChildNodesArray = navNode.ChildNodes;
        navNode = null;
        for (int j=0; j<existingChildNodesArray.Length; j++)
        {
          // Only the first child with a matching NavId is used if there are duplicates.
          if (existingChildNodesArray[j].sNavId.Equals (names[i]))
          {
            navNode = existingChildNodesArray[j];
            break;
          }
        }
        if (navNode == null)
        {
          return null;
        }
      }
      return navNode;
    }



    /// <summary>
    /// Gets the nav node instance before this in the parent's child list. If not existing of if it is the
    /// only child, null is returned.
    /// </summary>
    /// <param name="bWrapAround">If true and bVisibleOnly is false, if the node of itself is the first element, the last element
    /// of the child nodes is returned. If bVisibleOnly is set to true, the last child must not have the attribute (value) Visibility='false';
    /// otherwise the second last survivor is returned. If bWrapAround is set to true and no other node becomes in account, null is 
    /// returned.</param>
    /// <param name="bVisibleOnly">If true, it returns on elements which do not have the attribute (value) Visibility='false'.</param>
    /// <returns>null or the first child or the node before element of its parent.</returns>
    public NavNode GetPreviousSibling (bool bVisibleOnly, bool bWrapAround)
    {
      NavNode navNode = ParentNode;
      if (navNode == null)
      {
        return null;
      }
      NavNode[] vSiblings = navNode.ChildNodes;
      int iFoundIndex = -1;
      for (int i=0; i<vSiblings.Length; i++)
      {
        if (vSiblings[i] == this)
        {
          iFoundIndex = i;
          break;
        }
      }
      if (iFoundIndex >= 0)
      {
        for (int i=iFoundIndex-1; i>=0; i--)
        {
          // Visibility is inherited here, and only "false" hides; VisibleChildNodes reads
          // "Visible" on the node alone.
          if (!bVisibleOnly || vSiblings[i].GetPropertyInherited ("Visible", "") != "false")
          {
            return vSiblings[i];
          }
        }
        // Wrap-around can return this node itself if it is the only visible sibling.
        if (bWrapAround)
        {
          for (int i=vSiblings.Length - 1; i>=0; i--)
          {
            if (!bVisibleOnly || vSiblings[i].GetPropertyInherited ("Visible", "") != "false")
            {
              return vSiblings[i];
            }
          }
        }
      }
      return null;
    }

    /// <summary>
    /// Gets the nav node instance before this in the parent's child list. If not existing of if it is the
    /// only child, null is returned.
    /// </summary>
    /// <returns>null or the first child or the node before element of its parent.</returns>
    public NavNode GetPreviousSibling ()
    {
      return GetPreviousSibling (false, false);
    }


    /// <summary>
    /// Gets the nav node instance behind this in the parent's child list. if not existing of if it is the
    /// only child, null is returned.
    /// </summary>
    /// <param name="bWrapAround">If true and bVisibleOnly is false, if the node of itself is the first element, the last element
    /// of the child nodes is returned. If bVisibleOnly is set to true, the last child must not have the attribute (value) Visibility='false';
    /// otherwise the second last survivor is returned. If bWrapAround is set to true and no other node becomes in account, null is 
    /// returned.</param>
    /// <param name="bVisibleOnly">If true, it returns on elements which do not have the attribute (value) Visibility='false'.</param>
    /// <returns>null or the first child or the node after element of its parent.</returns>
    public NavNode GetNextSibling (bool bVisibleOnly, bool bWrapAround)
    {
      NavNode navNode = ParentNode;
      if (navNode == null)
      {
        return null;
      }
      NavNode[] vSiblings = navNode.ChildNodes;
      int iFoundIndex = -1;
      for (int i=0; i<vSiblings.Length; i++)
      {
        if (vSiblings[i] == this)
        {
          iFoundIndex = i;
          break;
        }
      }
      if (iFoundIndex >= 0)
      {
        for (int i=iFoundIndex+1; i<vSiblings.Length; i++)
        {
          if (!bVisibleOnly || vSiblings[i].GetPropertyInherited ("Visible", "") != "false")
          {
            return vSiblings[i];
          }
        }
        // Wrap-around can return this node itself when no other sibling qualifies.
        if (bWrapAround)
        {
          for (int i=0; i<vSiblings.Length; i++)
          {
            if (!bVisibleOnly || vSiblings[i].GetPropertyInherited ("Visible", "") != "false")
            {
              return vSiblings[i];
            }
          }
        }
      }
      return null;
    }

    /// <summary>
    /// Gets the nav node instance behind this in the parent's child list. if not existing of if it is the
    /// only child, null is returned.
    /// </summary>
    /// <returns>null or the first child or the node after element of its parent.</returns>
    public NavNode GetNextSibling ()
    {
      return GetNextSibling (false, false);
    }


    /// <summary>
    /// Gets the nav node instance after the current one.
    /// </summary>
    /// <returns>The node instance which follows this one. If this is the last one in the tree, null is returned.</returns>
    public static NavNode GetNextNode (NavNode navNode)
    {
      NavNode[] childNodes = navNode.ChildNodes;
      if (childNodes.Length > 0)
      {
        return childNodes[0];
      }

      NavNode returnNode;

      try
      {
        returnNode = navNode.GetNextSibling();
      }
      catch (NullReferenceException)
      {
        returnNode = null;
      }

      if (returnNode == null)
      {
        returnNode = null;
        do
        {
          returnNode = navNode.ParentNode;
          if (returnNode == null)
          {
            break;
          }
          navNode = returnNode;
          returnNode = returnNode.GetNextSibling();
        }
        while (returnNode == null);
      }
      return returnNode;
    }


    /// <summary>
    /// Gets the specified property of the NavNode instance.
    /// </summary>
    /// <param name="sPropertyName">The property named sPropertyName is searched.</param>
    /// <returns>The demanded value. If not found, "" is returned.</returns>
    public string GetProperty (string sPropertyName)
    {
      return _Properties.GetProperty (sPropertyName, "");
    }


    /// <summary>
    /// Gets the specified property of the NavNode instance.
    /// </summary>
    /// <param name="sPropertyName">The property named sPropertyName is searched.</param>
    /// <param name="sDefaultValue">If the property is not found, this value is gotten if any.</param>
    /// <returns>The demanded value. If not found, "" is returned.</returns>
    public string GetProperty (string sPropertyName, string sDefaultValue)
    {
      return _Properties.GetProperty (sPropertyName, sDefaultValue);
    }


    /// <summary>
    /// Searches for a parent node with a property with value in the name attribute otherwise null is returned.
    /// </summary>
    /// <param name="sPropertyName">The property name of the node.</param>
    /// <returns>The demanded value. If not found, "" is returned.</returns>
    public string GetPropertyInherited (string sPropertyName)
    {
      return GetPropertyInherited (sPropertyName, "");
    }


    /// <summary>
    /// Searches for a parent node with a property with value in the name attribute otherwise null is returned.
    /// </summary>
    /// <param name="sPropertyName">The property name of the node.</param>
    /// <param name="sDefaultValue">If the property is not found, this value is gotten if any.</param>
    /// <returns>The demanded value. If not found, "" is returned.</returns>
    public string GetPropertyInherited (string sPropertyName, string sDefaultValue)
    {
      NavNode navNode = this;
      do
      {
        string sPropertyValue = navNode._Properties.GetProperty (sPropertyName, null);
        if (sPropertyValue != null)
        {
          return sPropertyValue;
        }
        navNode = navNode.ParentNode;
      }
      while (navNode != null);
      return sDefaultValue;
    }


    /// <summary>
    /// Stroes a special attributes value pair in the node.
    /// </summary>
    /// <param name="sPropertyName">The name of the attribute of the node.</param>
    /// <param name="sPropertyValue">The value of th attribute of the node.</param>
    public void PutProperty (string sPropertyName, string sPropertyValue)
    {
      _Properties.PutProperty (sPropertyName, sPropertyValue);
    }


    /// <summary>
    /// Gets the specified property of the NavNode instance respecting its original value.
    /// </summary>
    /// <param name="sPropertyName">The property named sPropertyName is searched.</param>
    /// <param name="sDefaultValue">If the property is not found, this value is gotten if any.</param>
    /// <returns>The demanded value. If not found, "" is returned.</returns>
    public string GetOriginalProperty (string sPropertyName, string sDefaultValue)
    {
      if (_PropertiesOriginal != null)
      {
        return _PropertiesOriginal.GetProperty (sPropertyName, sDefaultValue);
      }
      return sDefaultValue;
    }


    /// <summary>
    /// Searches for a parent node with a property with value in the name attribute otherwise null is returned respecting its original value.
    /// </summary>
    /// <param name="sPropertyName">The property name of the node.</param>
    /// <returns>The demanded value. If not found, "" is returned.</returns>
    public string GetOriginalPropertyInherited (string sPropertyName)
    {
      NavNode navNode = this;
      do
      {
        // Assumes every ancestor has an original list, which the constructors always create.
        string sPropertyValue = navNode._PropertiesOriginal.GetProperty (sPropertyName, null);
        if (sPropertyValue != null)
        {
          return sPropertyValue;
        }
        navNode = navNode.ParentNode;
      }
      while (navNode != null);
      return "";
    }


    public string[] GetOriginalPropertyNameList ()
    {
      return _PropertiesOriginal.AllKeys;
    }


    public NameValueList GetPropertiesCloned ()
    {
      return (NameValueList)_Properties.Clone ();
    }


    public int GetAccessLevel ()
    {
      try
      {
        string sVal = GetProperty ("AccessLevel", null);
        if (sVal != null)
        {
          // A value that fails to parse falls back to the parent's level, and a root without a
          // level gives 0.
          return int.Parse (sVal);
        }
      }
      catch (Exception)
      {
        // Absorb all; if in doubt: do not allow
      }
      NavNode parentNode = ParentNode;
      if (parentNode == null)
      {
        return 0;
      }
      return parentNode.GetAccessLevel ();
    }


    /// <summary>
    /// Compared against VisibilityMinLevel in VisibleChildNodes; this value is shared by all nodes.
    /// </summary>
    public static int CurrentUserAccessLevel;
  }
}
