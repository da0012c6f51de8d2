/*
 * Loads a process-matrix data model from one or more XML files into a PmNode tree. It then reads
 * and writes value sets per category and type, either as files under a base directory (XML or a
 * line-based "MatrixText" format with an optional hash line) or as rows of an ODBC table, and on
 * load lays stored values over preset values. Type names are cached per category, each with a
 * file-safe ID, and on the file store every Save compares new values with old ones and raises
 * PmDataChanged for each difference. A second API keeps pmid/selector/index values in ObjectDb zip
 * tables or ODBC tables chosen by DbType. Calls must run in order: AddModelXmlFile, then
 * InitForFileDb (or DbType and InitForOdbc), then LoadDataModel, and only then Load, Save or
 * GetTypes, because these read the model root and the resolved base directories.
 */
using System;
using System.IO;
using System.Xml;
using System.Data;
using System.Data.Odbc;
using System.Text;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;

using de.dordato.util;
using de.dordato.winforms;

using System.Web.Security;

namespace de.dordato.pm.core
{
	/// <summary>
	/// Manages data of the process matrix.
	/// </summary>
	public class PmDataManager
	{
		#region definitions
		/// <summary>
		/// Format of a stored value file. XML is the element tree written by WriteXmlDbTypeTree,
		/// MatrixText is the "H:/D:/F:" line format, and Unknown is only the readers' starting
		/// value before the format is detected.
		/// </summary>
		public enum enumFileDbFormat
		{
			Unknown,
			XML,
			MatrixText
		};
		/// <summary>
		/// Static, so it is shared by every instance and by the nested hashing writer and reader.
		/// When true, MatrixText files get a trailing hash line, reads check that hash, and one
		/// recorded corrupted file stops all file-store saves in the process.
		/// </summary>
		public static bool CheckFileDbIntegrity = false;
		/// <summary>
		/// Full paths of files whose hash check failed while CheckFileDbIntegrity was on. Entries
		/// are added only in ReadValuesFromXmlFile and never removed here, so one entry blocks Save
		/// for good.
		/// </summary>
		public static readonly List<string> CorruptedFileNames = new List<string>();
		/// <summary>
		/// Counts .inf writes across all instances; it is only written to Debug output.
		/// </summary>
		public static int SaveTypeInfoCount = 0;
		#endregion definitions
		#region Variables
		/// <summary>
		/// Root of the tree built by LoadDataModel and null until then. Load, Save, GetTypes and
		/// the readers all dereference it.
		/// </summary>
		PmNodeDataModel pmNodeDataModel;

		/// <summary>
		/// XmlFileDb is the default, so a manager that only calls InitForFileDb needs no other
		/// setup.
		/// </summary>
		private PmDataStorageType _PmDataStorageType = PmDataStorageType.XmlFileDb;

		/// <summary>
		/// Folder and file names are built from these prefixes: category "Cfg" with type ID "Main"
		/// maps to "PmCfg/TMain.dat" for values and "PmCfg/TMain.inf" for the type info.
		/// </summary>
		public const string sPmTablePrefix = "Pm";
		public const string sTypeFilePrefix = "T";
		public const string sValChangeProtSuffix = "ChgPrt";

		/// <summary>
		/// Shared by the ODBC connection and by ObjectDb tables, which read a BaseDir entry from it
		/// in CreateDbTableIfNotExists.
		/// </summary>
		private String _DbConnectionString = "";
		/// <summary>
		/// Exists only while DbType is Access, MSDE or MySQL; ODBC storage members fail while it is
		/// null.
		/// </summary>
		private IDbConnection _DbConnection = null;
		private string _DbType = "none";

		/// <summary>
		/// Either a folder or a file inside the folder; ConnectToDbProxy resolves it to _BaseDir.
		/// </summary>
		private string _XmlFileDbPath = string.Empty;
		private string _XmlFileDbSystemPath = string.Empty;
		private enumFileDbFormat _FileDbFormat = enumFileDbFormat.XML;

		// Der ArrayList alModelXmlFiles enthaelt alle Dateien, die als tail in den Datenbaum integriert werden.
		// Die Reihenfolge der Tails ist wichtig!
		private ArrayList alModelXmlFiles = new ArrayList();

		// Hashtable for replacment values for ${Placeholder} for every in ModelXmlFiles
		Dictionary<string, NameValueList> htDataModelReplacementValues = new Dictionary<string, NameValueList>();

		// Gleiches gilt für die Preset-XML-Dateien.
		private ArrayList alPresetXmlFiles = new ArrayList();

		private ArrayList alPmNodesStruct = new ArrayList();

		/// <summary>
		/// Only stored and returned here; of the three change-protocol settings, Save reads just
		/// the suspended flag.
		/// </summary>
		private int m_ChangeProtocolDepthInRecords = 100;
		private int m_ChangeProtocolDepthInDays = 100;
		private bool m_ChangeProtocolSuspended = false;

		/// <summary>
		/// Category to a Hashtable of type name to TypeInfo. GetTypes fills it from .inf files or
		/// ODBC rows, and MakeTypeInfo adds generated entries.
		/// </summary>
		private Hashtable htTypeNames = new Hashtable(); // Dictionary per Category
		/// <summary>
		/// Category to an ArrayList of type names found in preset files. An entry marks the preset
		/// scan for that category as done, and its SyncRoot is the lock in GetTypes.
		/// </summary>
		private Hashtable htTypeNamesFromPresetFiles = new Hashtable();
		/// <summary>
		/// Both base dirs are set by ConnectToDbProxy and stay valid after DisConnectFromDbProxy,
		/// which only lowers the counter.
		/// </summary>
		private DirectoryInfo _BaseDir = null;
		private DirectoryInfo _BaseDirSystem = null;

		/// <summary>
		/// Nesting depth of file-store connects. Directories are resolved again only when an
		/// outermost connect sees it below 1.
		/// </summary>
		private int nConnectionCnt = 0;

		// typed hash tables to save XML files
		Hashtable htPmDataItemsPresetsByCategoryByType = null;
		/// <summary>
		/// Cache of values read from type files: category to type to (qualified PmId string to
		/// PmDataItem). It is null until the first ReadValuesFromXmlFile; the preset cache above it
		/// is created by Load.
		/// </summary>
		Hashtable htPmDataItemsFromDbByCategoryByType = null;

		#region Types
		/// <summary>
		/// Pairs a type name, which is the key in htTypeNames and shown to callers, with the ID
		/// used in file names and the meta info saved in the .inf file.
		/// </summary>
		class TypeInfo
		{
			string sName = string.Empty;
			string sID = string.Empty;
			NameValueList nvlMetaInfo = new NameValueList();

			public TypeInfo( string sTypeName )
			{
				sName = sTypeName;
			}

			public TypeInfo( string sTypeName, string sTypeID )
			{
				sName = sTypeName;
				sID = sTypeID;
			}

			/// <summary>
			/// Takes a Clone of the meta info rather than sharing the list, so the snapshot kept in
			/// htSavedTypeInfos is a separate object from the live entry.
			/// </summary>
			public TypeInfo( TypeInfo that )
				: this( that.Name, that.ID )
			{
				MetaInfo = that.MetaInfo.Clone() as NameValueList;
			}

			public string Name
			{
				get
				{
					return sName;
				}
			}

			public string ID
			{
				get
				{
					return sID;
				}
				set
				{
					sID = value;
				}
			}

			public NameValueList MetaInfo
			{
				get
				{
					return nvlMetaInfo;
				}
				set
				{
					nvlMetaInfo = value;
				}
			}
		}

		/// <summary>
		/// Category to type name to a copy of the TypeInfo as last read from or written to an .inf
		/// file. SaveTypeInfo compares against it to skip rewriting unchanged files.
		/// </summary>
		readonly Hashtable htSavedTypeInfos = new Hashtable();

		/// <summary>
		/// Lowercased table name to ObjectDbTable, created on first use by
		/// CreateDbTableIfNotExists.
		/// </summary>
		Hashtable htObjectDbs = new Hashtable();
		/// <summary>
		/// Set by BeginDbTransaction; while true, the ODBC table methods leave opening and closing
		/// the connection to Begin/Commit/Cancel.
		/// </summary>
		bool bInTransaction = false;
		#endregion Types
		#endregion Variables

		#region Constructor
		public PmDataManager()
		{
		}
		#endregion Constructor

		#region Destructor
		/// <summary>
		/// The file store only drops its directory references, while ODBC closes an open
		/// connection. Errors go to ErrorHandling.Raise instead of being thrown.
		/// </summary>
		public virtual void Dispose()
		{
			try
			{
				if (this.PmDataStorageType == PmDataStorageType.XmlFileDb)
				{
					_BaseDirSystem = null;
					_BaseDir = null;
				}
				else if (this.PmDataStorageType == PmDataStorageType.Odbc)
				{
					if (_DbConnection != null)
					{
						if (_DbConnection.State == ConnectionState.Open)
						{
							_DbConnection.Close();
						}
					}
				}
			}
			catch (Exception e)
			{
				ErrorHandling.Raise(e);
			}
		}
		#endregion Destructor

		#region LoadDataModel
		/// <summary>
		/// Loads model from xml
		/// </summary>
		public void LoadDataModel()
		{
			// The first model file found becomes the document, and each later file adds its root's
			// child elements behind the existing ones, so the order in which files were added is
			// the order of the tails. Placeholders are replaced in children of the root only, not
			// in root attributes.
			XmlDocument xmlDoc = null;

			// Load model xml documents
			foreach( string sModelXmlFile in alModelXmlFiles )
			{
				// get model replacements for the file
				NameValueList modelReplacements;
				// Replacement sets are looked up by the path as added, then by file name, so two
				// model files with the same name in different folders may share one set.
				if( !htDataModelReplacementValues.TryGetValue( sModelXmlFile, out modelReplacements ) )
					htDataModelReplacementValues.TryGetValue( Path.GetFileName( sModelXmlFile ), out modelReplacements );

				// Load model from resource
				Stream stream = null;
				// A path on disk wins; otherwise the file name alone is looked up as an embedded
				// resource.
				if (File.Exists(sModelXmlFile))
				{
					stream = new FileStream(sModelXmlFile, FileMode.Open, System.IO.FileAccess.Read);
				}
				else
				{
					stream = Utils.GetResourceStream(Path.GetFileName( sModelXmlFile ));
				}
				if (stream == null)
				{
					// A missing file is only a warning and is skipped. If every file is missing,
					// xmlDoc stays null and the exception below is thrown.
					ErrorHandling.Raise(ErrorHandling.Level.Warning, "ModelXmlFile '" + sModelXmlFile + "' not found." );
					continue;
				}

				try
				{
					if( xmlDoc == null )
					{
						xmlDoc = new XmlDocument();
						// With no resolver, no external DTDs or entities are fetched during Load.
						xmlDoc.XmlResolver = null;
						xmlDoc.Load( stream );
						stream.Close();

						// do replacements
						if( modelReplacements != null )
							foreach( XmlNode node in xmlDoc.DocumentElement.ChildNodes )
								DoReplacementsRecursive( modelReplacements, node );
					}
					else
					{
						XmlDocument newDoc = new XmlDocument();
						newDoc.XmlResolver = null;
						newDoc.Load( stream );

						foreach( XmlNode xmlNodeTail in newDoc.DocumentElement.ChildNodes )
						{
							// do replacements
							if( modelReplacements != null )
								DoReplacementsRecursive( modelReplacements, xmlNodeTail );

							// ImportNode with deep=true copies the node into the first document so
							// it can be appended there.
							xmlDoc.DocumentElement.AppendChild( xmlDoc.ImportNode( xmlNodeTail, true ) );
						}
					}
				}
				catch( Exception e )
				{
					PerformanceMonitors.Instance.AddEntry("MatrixConfig", "PmDataManager.LoadDataModel.Exception: " + e.Message);
					// Any parse or replacement error aborts the whole load, with the file name
					// added to the message.
					throw new ApplicationException( "Exception opening the PmDataModel XML file '" + sModelXmlFile + "': " + e.Message, e );
				}
			}

			if( xmlDoc == null )
				throw new Exception( "PmDataManager.LoadDataModel() was called without ModelXmlFiles being added." );

			// The cast needs the first file's root element to be named PmDataModel;
			// BuildTreeFromXml builds any other known name as a different node class.
			this.pmNodeDataModel = (PmNodeDataModel)BuildTreeFromXml( xmlDoc.DocumentElement );
			// model data must be saved in db too!
			if (this.PmDataStorageType == PmDataStorageType.XmlFileDb)
			{
				try
				{
                    // _BaseDir is set by ConnectToDbProxy, so InitForFileDb must run before this;
                    // otherwise the error lands in ErrorHandling.Raise and the merged copy is not
                    // written.
                    if (!_BaseDir.Exists)
                    {
                        _BaseDir.Create();
                    }
                    string sDestPath = Path.Combine(_BaseDir.FullName, "PmDataModel.xml");
					{
						// if first model is not the DestPath, copy the file; unix can not overwrite
						if (!alModelXmlFiles.Count.Equals(1) || !alModelXmlFiles[0].Equals(sDestPath))
						{
							// Written whenever more than one model file was added or the only one
							// lies elsewhere, so with two files the merged result is written even
							// if the first file is this very path.
							XmlTextWriter xmlWriter = new XmlTextWriter(sDestPath, System.Text.Encoding.UTF8);
							xmlWriter.Formatting = Formatting.Indented;
							xmlWriter.Indentation = 2;
							xmlWriter.IndentChar = ' ';
							xmlDoc.WriteTo(xmlWriter);
							xmlWriter.Close();
						}
					}
				}
				catch (Exception e)
				{
					ErrorHandling.Raise(e);
					return;
				}
			}
		}
		#endregion LoadDataModel

		#region DoReplacementsRecursive
		/// <summary>
		/// Walks the attributes of the node and all its descendants and replaces each ${Key} with
		/// its value, or with "UnknownPlaceholder:Key" when the list has no such key. For example,
		/// with Root=C: the value "${Root}/x" becomes "C:/x".
		/// </summary>
		private void DoReplacementsRecursive(NameValueList nvlReplacements, XmlNode node)
		{
			// Text and comment nodes have no attributes, so the recursion ends at them.
			if (nvlReplacements == null || node == null || node.Attributes == null)
				return;

			foreach (XmlAttribute attrib in node.Attributes)
			{
				// replace PlaceHolders like ${XYZ}
				string sAttribValue = attrib.Value;

				// first get all names for the replacements
				int ii = 0;
				// The key names are collected first and deduplicated, so a key used twice in one
				// value is replaced in a single Replace call.
				int jj = sAttribValue.IndexOf("${", ii);
				var keys = new List<string>();
				while (jj >= 0)
				{
					ii = sAttribValue.IndexOf("}", jj);
					string sKey = sAttribValue.Substring(jj + 2, ii - jj - 2);
					if (!keys.Contains( sKey))
					    keys.Add( sKey );

					// The search goes on after the closing brace, so "${A}${B}" yields the keys A
					// and B.
					jj = sAttribValue.IndexOf("${", ii + 1);
				}

				// do all replacements
                foreach (string sKey in keys)
				    sAttribValue = sAttribValue.Replace("${" + sKey + "}", nvlReplacements.GetProperty(sKey, "UnknownPlaceholder:" + sKey));

				// store replacement
				attrib.Value = sAttribValue;
			}

			// do replacements recursively too
			foreach (XmlNode childNode in node.ChildNodes)
				DoReplacementsRecursive(nvlReplacements, childNode);
		}
		#endregion DoReplacementsRecursive

		#region InitForFileDb
		/// <summary>
		/// The connect/disconnect pair resolves both directories and creates the main one if it
		/// does not exist yet; the directories stay set afterwards for LoadDataModel and later
		/// calls.
		/// </summary>
		public void InitForFileDb(string xmlFileDbPath, string xmlFileDbSystemPath)
		{
			_XmlFileDbPath = xmlFileDbPath;
			_XmlFileDbSystemPath = xmlFileDbSystemPath;
			this.PmDataStorageType = PmDataStorageType.XmlFileDb;
			ConnectToDbProxy();
			DisConnectFromDbProxy();
		}
		#endregion InitForFileDb
		#region InitForOdbc
		/// <summary>
		/// DbType must already be Access, MSDE or MySQL so that _DbConnection exists. The
		/// open/close pair tests the connection string, and a failure is thrown to the caller.
		/// </summary>
		public void InitForOdbc(string sOdbcConnectionString)
		{
			_DbConnection.ConnectionString = sOdbcConnectionString;
			this.PmDataStorageType = PmDataStorageType.Odbc;
			ConnectToDbProxy();
			DisConnectFromDbProxy();
		}
		#endregion InitForOdbc

		#region AddReplacementsForModel
		public void AddReplacementsForModel(string sModelXmlFile, NameValueList nvlReplacements)
		{
			// Null or empty lists are ignored, so an earlier set under the same key is kept. The
			// key is used as given; LoadDataModel also tries the bare file name.
			if (nvlReplacements != null && nvlReplacements.Count > 0)
			    htDataModelReplacementValues[sModelXmlFile] = nvlReplacements;
		}
		#endregion AddReplacementsForModel

		#region AddModelXmlFile
		public void AddModelXmlFile(string sModelXmlFile, NameValueList nvlReplacements)
		{
			AddModelXmlFile(sModelXmlFile);
			AddReplacementsForModel(sModelXmlFile, nvlReplacements);
		}

		public void AddModelXmlFile(string sModelXmlFile)
		{
			alModelXmlFiles.Add(sModelXmlFile);
		}
		#endregion AddModelXmlFile

		#region AddPresetXmlFile
		public void AddPresetXmlFile( string sPresetXmlFile )
		{
			alPresetXmlFiles.Add( sPresetXmlFile );
		}
		#endregion AddPresetXmlFile

		#region RemovePresetXmlFile
		/// <summary>
		/// Only the list changes. Presets already read by Load or GetTypes stay in their caches;
		/// ClearTypeCache resets only the type-name part.
		/// </summary>
		public bool RemovePresetXmlFile( string sPresetXmlFile )
		{
			if( alPresetXmlFiles.Contains( sPresetXmlFile ) )
			{
			    alPresetXmlFiles.Remove( sPresetXmlFile );
			    return true;
			}
			else
                return false;
		}
		#endregion RemovePresetXmlFile

		#region PresetXmlFiles
		public string[] PresetXmlFiles
		{
			get
			{
				// A copy, so Add/Remove calls during a preset scan do not change the array being
				// iterated.
				string[] sPresetXmlFiles = new string[ alPresetXmlFiles.Count ];
				for (int i = 0; i < sPresetXmlFiles.Length; i++)
					sPresetXmlFiles[ i ] = (string)alPresetXmlFiles[ i ];
				return sPresetXmlFiles;
			}
		}
		#endregion PresetXmlFiles

		#region PmDataStorageType
		public PmDataStorageType PmDataStorageType
		{
			get
			{
				return _PmDataStorageType;
			}
			set
			{
				// Switching storage neither reconnects nor clears any cache.
				if (value != _PmDataStorageType)
				{
					_PmDataStorageType = value;
				}
			}
		}
		#endregion PmDataStorageType

		#region OdbcConnectionString
		public String OdbcConnectionString
		{
			get
			{
				return _DbConnectionString;
			}
			set
			{
				_DbConnectionString = value;
				if (_DbConnection != null)
				{
					// The DbType setter also applies the string to connections it creates, so the
					// two properties can be set in either order.
					_DbConnection.ConnectionString = _DbConnectionString;
				}
			}
		}
		#endregion OdbcConnectionString

		#region DbType
		[DefaultValue( "none" )	, Description( "The database type." )]
		public string DbType
		{
			get
			{
				return _DbType;
			}
			set
			{
				// Only these five names are accepted; anything else throws before the state
				// changes.
				if (value != "Access"
					&& value != "MSDE"
					&& value != "MySQL"
					&& value != "ObjectDb"
					&& value != "none")
				{
					throw new ArgumentOutOfRangeException(); 
				}
				_DbType = value;
				// Each set to an ODBC type creates a new OdbcConnection with the current string.
				// ObjectDb and none leave no connection, so the ODBC storage members cannot be
				// used then.
				if (value == "Access" || value == "MSDE" || value == "MySQL")
				{
					_DbConnection = new OdbcConnection();
				}
				else
				{
					_DbConnection = null;
				}
				if (_DbConnection != null)
				{
					_DbConnection.ConnectionString =  _DbConnectionString;
				}
			}
		}
		#endregion DbType

		#region XmlFileDbPath
		public string XmlFileDbPath
		{
            get
            {
                return _XmlFileDbPath;
            }
		}
		#endregion XmlFileDbPath

		#region XmlFileDbSystemPath
		public string XmlFileDbSystemPath
		{
			get
			{
				return _XmlFileDbSystemPath;
			}
		}
		#endregion XmlFileDbSystemPath

		#region FileDbFormat

		public enumFileDbFormat FileDbFormat
		{
			get { return _FileDbFormat; }
			set
			{
            if (value != _FileDbFormat)
                _FileDbFormat = value;
			}
		}

		#endregion

		#region BuildTreeFromXml
		/// <summary>
		/// Maps element names to node classes. An unknown element name returns null, and its whole
		/// subtree is dropped, because children are read only under a created node.
		/// </summary>
		public static PmNode BuildTreeFromXml( XmlElement element )
		{
			// create PmNode for this element
			PmNode pmNode = null;

			NameValueList nvlProperties = new NameValueList();
			XmlNamedNodeMap map = element.Attributes;
			for( int i = 0; i < map.Count; i++ )
			{
				// Only the first decoded part of the attribute name is used as the property key.
				string sAttributeName = Parsing.DecodeAttributeValues( map.Item( i ).Name, 1 )[ 0 ];
				if( sAttributeName == "DefVal" || sAttributeName == "Values" )
				{
					// DefVal and Values are decoded into their parts, and each part is quoted and
					// ended with ";", so a two-part value is stored as two quoted parts each
					// followed by ";".
					string[] arrAttributeValues = Parsing.DecodeAttributeValues( map.GetNamedItem( sAttributeName ).Value );
					string sAttributeValue = "";
					foreach( string sAttrVal in arrAttributeValues )
						sAttributeValue += Parsing.getQuotedString( sAttrVal ) + ";";
					nvlProperties[ sAttributeName ] = sAttributeValue;
				}
				else
					nvlProperties[ sAttributeName ] = map.GetNamedItem( sAttributeName ).Value;
			}

			if( element.Name.Equals( "PmDataModel" ) )
			{
				PmNodeDataModel pmNodeDataModel = new PmNodeDataModel( nvlProperties );
				pmNode = pmNodeDataModel;
			}
			else if( element.Name.Equals( "PmNode" ) )
			{
				pmNode = new PmNode( nvlProperties );
			}
			else if( element.Name.Equals( "PmDataItem" ) )
			{
				PmNodeDataItem pmNodeDataItem = new PmNodeDataItem( nvlProperties );
				pmNode = pmNodeDataItem;
			}
			else if( element.Name.Equals( "PmConstraint" ) )
			{
				// A constraint gets its Id from the operator: Operator="And" gives
				// "Constraint.And", and no operator gives "Constraint.".
				nvlProperties.PutProperty( "Id", "Constraint." + nvlProperties.GetProperty( "Operator", "" ) );
				PmNodeConstraint pmNodeConstraint = new PmNodeConstraint( nvlProperties );
				pmNode = pmNodeConstraint;
			}
			else if( element.Name.Equals( "PmDataValue" ) )
			{
				PmNodeDataValue pmNodeDataValue = new PmNodeDataValue( nvlProperties );
				pmNode = pmNodeDataValue;
			}
			else if( element.Name.Equals( "PmDataFile" ) )
			{
				PmNodeDataFile pmNodeDataFile = new PmNodeDataFile( nvlProperties );
				pmNode = pmNodeDataFile;
			}
			else if( element.Name.Equals( "PmDataSet" ) )
			{
				PmNodeDataSet pmNodeDataSet = new PmNodeDataSet( nvlProperties );
				pmNode = pmNodeDataSet;
			}

			// recursively add all children to PmNode
			if( pmNode != null )
			{
				XmlNodeList xmlNodeList = element.ChildNodes;
				foreach( XmlNode xmlNode in xmlNodeList )
				{
					XmlElement xmlElement = xmlNode as XmlElement;
					if( xmlElement != null )
					{
						PmNode pmChildNode = BuildTreeFromXml( xmlElement );
						if( pmChildNode != null )
						{
							// avoid duplicate identical name
							foreach( PmNode pmChildChildNode in pmNode.GetChildNodes() )
								if( pmChildChildNode.Id == pmChildNode.Id && ( pmChildChildNode is PmNodeDataItem || pmChildNode is PmNodeDataItem ) )
									throw new ApplicationException( "Two nodes at the same level have the same PmId '" + pmChildChildNode.PmId + "'!" );

							pmNode.AddNode( pmChildNode );
						}
					}
				}
			}

			return pmNode;
		}
		#endregion BuildTreeFromXml

		#region WriteXmlDbTypeTree
		/// <summary>
		/// Walks the whole model in GetNextNode order and writes one PmDataValue for each item
		/// whose PmId matches a data item node. Output therefore follows model order, not array
		/// order; items not in the model are not written, and several items with one PmId but
		/// different qualifiers are each written.
		/// </summary>
		private void WriteXmlDbTypeTree( XmlWriter xmlWriter, string sCategory, string sType, PmDataItem[] pmDataItems )
		{
			xmlWriter.WriteStartElement( "PmDataSet" );

			xmlWriter.WriteAttributeString( "PmDataManager", this.pmNodeDataModel.Name );
			xmlWriter.WriteAttributeString( "Category", sCategory );
			xmlWriter.WriteAttributeString( "Type", sType );

			for( PmNode pmNode = this.pmNodeDataModel; pmNode != null; pmNode = PmNode.GetNextNode( pmNode ) )
			{
				if( pmNode is PmNodeDataItem )
				{
					PmNodeDataItem pmNodeDataItem = (PmNodeDataItem)pmNode;
					for( int i = 0; i < pmDataItems.Length; i++ )
					{
						// Runs once for every pair of model node and item, keeping the UI
						// responsive on large models.
						WinFormUtils.DoEvents();

						if( pmNodeDataItem.PmId.Equals( pmDataItems[ i ].PmId ) )
						{
							// no deprecated PmDataValues (extra tag for this)
							if( pmNodeDataItem.GetPropertyInherited( "Deprecated" ) != "true" )
							{
								string sValueArray = Parsing.EncodeAttributeValues( pmDataItems[ i ].GetValues() );
								string sPmId = pmDataItems[ i ].QualifiedPmId.ToString();
								xmlWriter.WriteStartElement( "PmDataValue" );
								xmlWriter.WriteAttributeString( "PmId", sPmId );
								xmlWriter.WriteAttributeString( "Values", sValueArray );
								xmlWriter.WriteEndElement();
							}
						}
					}
				}
			}
			xmlWriter.WriteEndElement();
		}
		#endregion WriteXmlDbTypeTree

		#region ChangeProtocolDepthInRecords
		public int ChangeProtocolDepthInRecords
		{
			get
			{
				return m_ChangeProtocolDepthInRecords;
			}
			set
			{
				m_ChangeProtocolDepthInRecords = value;
			}
		}
		#endregion ChangeProtocolDepthInRecords

		#region ChangeProtocolDepthInDays
		public int ChangeProtocolDepthInDays
		{
			get
			{
				return m_ChangeProtocolDepthInDays;
			}
			set
			{
				m_ChangeProtocolDepthInDays = value;
			}
		}
		#endregion ChangeProtocolDepthInDays

		#region ChangeProtocolSuspended
		public bool ChangeProtocolSuspended
		{
			get
			{
				return m_ChangeProtocolSuspended;
			}
			set
			{
				m_ChangeProtocolSuspended = value;
			}
		}
		#endregion ChangeProtocolSuspended

		#region PmNodeDataModel
		public PmNodeDataModel PmNodeDataModel
		{
			get
			{
				return pmNodeDataModel;
			}
		}
		#endregion PmNodeDataModel

		#region GetPmNode
		/// <summary>
		/// Looks up the plain PmId in the loaded model, so LoadDataModel must have run.
		/// </summary>
		public PmNode GetPmNode(string sPmId)
		{
			PmNode pmNode = this.pmNodeDataModel.GetChildNode(sPmId);
			return pmNode;
		}
		#endregion GetPmNode

		#region GetTypeInfo
		/// <summary>
		/// Returns the cached entry or creates one. The ID is the trimmed name with everything but
		/// ASCII letters and digits removed: "Main Line-2" becomes "MainLine2". If another type in
		/// the category already uses that ID, 1, 2, ... is appended to the base, giving
		/// "MainLine21", then "MainLine22".
		/// </summary>
		TypeInfo MakeTypeInfo( string sCat, string sType )
		{
			TypeInfo typeInfo = GetTypeInfo( sCat, sType );

			if (typeInfo == null)
			{
				typeInfo = new TypeInfo( sType );

				// generate an id
				string sID = sType.Trim();
				int ii = 0;
				while (ii < sID.Length)
				{
					char ch = sID[ii];
					if (char.IsLetterOrDigit(ch) && ch < (char)127)
						++ii;
					else
						sID = sID.Remove(ii, 1);
				}
				typeInfo.ID = sID;

				// GetTypeInfo above ran GetTypes for this category, so the table is in place
				// before IDs are compared.
				Hashtable htTypes = (Hashtable)htTypeNames[sCat];
				// add postfix if ID is not unique
				string sIDOrg = typeInfo.ID;
				int nPor = 1;
				while (true)
				{
					bool bIsNotUnique = false;
					foreach (TypeInfo ti in htTypes.Values)
						if (ti.ID == typeInfo.ID)
						{
							typeInfo.ID = sIDOrg + nPor;
							++nPor;
							bIsNotUnique = true;
							break;
						}
					if (!bIsNotUnique)
						break;
				}

				// Registering it here makes later calls return the same ID instead of generating
				// one again.
				SetTypeInfo( sCat, typeInfo );
			}
			return typeInfo;
		}

		/// <summary>
		/// The first access to a category runs GetTypes to fill the cache from presets and storage.
		/// The method returns null for a type name not known there.
		/// </summary>
		TypeInfo GetTypeInfo( string sCat, string sType )
		{
			Hashtable htTypes = (Hashtable)htTypeNames[sCat];
			if (htTypes == null)
				GetTypes( sCat );
			htTypes = (Hashtable)htTypeNames[sCat];
			TypeInfo typeInfo = (TypeInfo)htTypes[sType];
			return typeInfo;
		}
		#endregion GetTypeInfo

		#region GetTypeID
		public string GetTypeID( string sCat, string sType )
		{
			// Unlike GetRelativeFilePath, this creates no entry, so the type must already be
			// known.
			return GetTypeInfo( sCat, sType ).ID;
		}
		#endregion GetTypeID

		#region SetTypeInfo
		void SetTypeInfo( string sCat, TypeInfo typeInfo )
		{
			Hashtable htTypes = (Hashtable)htTypeNames[sCat];
			if (htTypes == null)
			{
				GetTypes( sCat );
			}
			htTypes = (Hashtable)htTypeNames[sCat];
			// Keyed by Name, so an entry with the same name is replaced.
			htTypes[typeInfo.Name] = typeInfo;
		}
		#endregion SetTypeInfo

		#region GetRelativeFilePath
		public string GetRelativeFilePath(string sCat, string sType)
		{
			// Creates the type entry if needed. Category "Cfg" with type "Main Line" gives
			// Path.Combine("PmCfg", "TMainLine"), without an extension.
			TypeInfo typeInfo = MakeTypeInfo(sCat, sType);
			string sFilePath = Path.Combine(sPmTablePrefix + sCat, sTypeFilePrefix + typeInfo.ID);
			return sFilePath;
		}
		#endregion GetRelativeFilePath

		#region GetTypes
		/// <summary>
		/// Works in three phases: it scans preset files once per category and caches the result,
		/// scans the store (.inf files or ODBC rows) once per category, then returns the union
		/// without empty names, sorted. Errors in a phase go to ErrorHandling.Raise, and the names
		/// gathered so far are still returned.
		/// </summary>
		public string[] GetTypes(string sCategory)
		{
			ArrayList alTypeNames = new ArrayList();

			// Guards only the preset phase. The lock is re-entrant, so the nested GetTypes reached
			// through MakeTypeInfo below does not block.
			lock (htTypeNamesFromPresetFiles.SyncRoot)
			{ 
				try
				{
					// This is the cached list object itself; the later phases add stored type
					// names to it and sort it, so the cache entry collects them too.
					alTypeNames = (ArrayList)htTypeNamesFromPresetFiles[sCategory];
					if (alTypeNames == null)
					{
						// load or get preset values from xml or matrix file
						alTypeNames = new ArrayList();
						// The marker is stored before scanning, so the nested GetTypes reached
						// through MakeTypeInfo skips this phase and goes straight to loading the
						// stored types.
						htTypeNamesFromPresetFiles[sCategory] = alTypeNames;
						foreach (string sPresetXmlFile in PresetXmlFiles)
						{
							Stream stream = null;
							if (File.Exists(sPresetXmlFile))
							{
								stream = new FileStream(sPresetXmlFile, FileMode.Open, System.IO.FileAccess.Read);
							}
							else
							{
								stream = Utils.GetResourceStream(Path.GetFileName(sPresetXmlFile));
							}
							if (stream != null)
							{
								try
								{
									// Is the file a matrix text file?
									Dictionary<string, TypeAndPmDataItems> dictItems = new Dictionary<string, TypeAndPmDataItems>();
									PmDataItem[] pmDataItemsDeprecated;
									UnknownPmDataLoadedEventArgs[] unknownPmDataLoadedEventArgs;
									// The text format is tried first. It returns false on any
									// exception or on a line starting with "<", which an XML file
									// has, so XML files fall through to the branch below.
									if (TryReadMatrixTextStream(stream, dictItems, out pmDataItemsDeprecated, out unknownPmDataLoadedEventArgs))
									{
										foreach (string sCatInPresetFile in dictItems.Keys)
										{
											var res = dictItems[sCatInPresetFile];

											string typeInPresetFile = res.Type;
											// A category that never got a Type header adds no
											// name.
											if (typeInPresetFile == null )
											    continue;

											if (sCatInPresetFile.Equals( sCategory ))
											{
												if (!Utils.StringArrayListContains(alTypeNames, typeInPresetFile))
													alTypeNames.Add(typeInPresetFile);
											}
										}
									}
									else
									{
										// reset steam for the full xml read option
										stream.Position = 0;							

										// read full xml file to get categories (and types)
										XmlDocument xmlDoc = new XmlDocument();
										xmlDoc.XmlResolver = null;
										xmlDoc.Load(stream);
										PmNode pmNode = BuildTreeFromXml(xmlDoc.DocumentElement);

										PmNode[] childNodes = pmNode.GetChildNodes();
										foreach (PmNode pmNodePreset in childNodes)
										{
											if (pmNodePreset.GetProperty("Category").Equals(sCategory))
											{
												string sType = pmNodePreset.GetProperty("Type");
												if (!Utils.StringArrayListContains(alTypeNames, sType))
													alTypeNames.Add(sType);
											}
										}
									}
								}
								catch (Exception e)
								{
									PerformanceMonitors.Instance.AddEntry("MatrixConfig", "PmDataManager.GetTypes.Exception: " + e.Message);
									// This is caught below and raised, so the remaining preset
									// files are not scanned and the partial list stays cached as
									// done.
									throw new ApplicationException("Exception opening the preset file '" + sPresetXmlFile + "': " + e.Message, e);
								}
								finally
								{
									stream.Close();
								}
							}
						}

						// Iterates a copy because MakeTypeInfo leads to GetTypes, which appends
						// stored type names to this same list. That step also loads the stored
						// types before any ID is generated, so new IDs avoid the existing files.
						foreach( string sTypeInPresetFile in (ArrayList)alTypeNames.Clone() )
							MakeTypeInfo( sCategory, sTypeInPresetFile );
					}
				}
				catch (Exception ePreset)
				{
					ErrorHandling.Raise(ePreset);
				}
			}

			try
			{
				if (PmDataStorageType == PmDataStorageType.XmlFileDb)
				{
					Hashtable htTypes = (Hashtable)htTypeNames[sCategory];
					if (htTypes == null)
					{
						// Makes sure _BaseDir and _BaseDirSystem are resolved before the category
						// folder is built.
						ConnectToDbProxy();
						htTypes = new Hashtable();
						Hashtable htInfos = new Hashtable();

						DirectoryInfo diBase = GetBaseDir(sCategory);
						DirectoryInfo diTable = 
							new DirectoryInfo(diBase.FullName + Path.DirectorySeparatorChar.ToString() + sPmTablePrefix + sCategory);
						FileInfo[] aFiles = new FileInfo[0];
						try
						{
							if (diTable.Exists)
							{
								// Errors while listing are ignored and leave no stored types.
								aFiles = diTable.GetFiles("T*.dat");
							}
						}
						catch (Exception)
						{
						}

						foreach (FileInfo fi in aFiles)
						{
							// The ID is the name between the "T" prefix and the 4-character
							// ".dat": "TMainLine.dat" gives "MainLine", which is then read from
							// "TMainLine.inf".
							string sTypeFile =
								fi.Name.Substring(sTypeFilePrefix.Length, fi.Name.Length - sTypeFilePrefix.Length - 4);

							FileInfo infoFile =
								new FileInfo(diBase.FullName + Path.DirectorySeparatorChar.ToString() + sPmTablePrefix + sCategory +
											Path.DirectorySeparatorChar.ToString() + sTypeFilePrefix + sTypeFile + ".inf");
							// A .dat file without a matching .inf file adds no type.
							if (infoFile.Exists)
							{
								try
								{
									XmlDocument xmlDoc = new XmlDocument();
									xmlDoc.XmlResolver = null;
									xmlDoc.Load(infoFile.FullName);
									try
									{
										PmNode pmNode = BuildTreeFromXml(xmlDoc.DocumentElement);
										// A file from another model is reported, but its type is
										// still added.
										if (!pmNode.GetProperty("PmDataManager").Equals(pmNodeDataModel.Name))
											ErrorHandling.Raise(ErrorHandling.Level.Error,
												"PmDataManager in file '" + infoFile.FullName +
												"' is not identical to this model's name (" + pmNodeDataModel.Name + ").");

										string type = pmNode.GetProperty("Type");
										TypeInfo typeInfo = new TypeInfo(type, sTypeFile);
										typeInfo.MetaInfo = new NameValueList(pmNode.GetProperty("MetaInfo"));
										htTypes[typeInfo.Name] = typeInfo;
										// A separate snapshot, so that later edits to the live
										// MetaInfo show up as changes in SaveTypeInfo.
										htInfos[typeInfo.Name] = new TypeInfo(typeInfo);
									}
									catch (Exception e1)
									{
										ErrorHandling.Raise(e1);
									}
								}
								catch (Exception eOpen)
								{
									PerformanceMonitors.Instance.AddEntry("MatrixConfig", "PmDataManager.GetTypes.Exception: " + eOpen.Message);
									// When the .inf will not load, the bytes are checked up to the
									// first non-zero byte. A file of only zero bytes (for example
									// 512 of them) is reported as corrupted; an empty file or one
									// with any non-zero byte raises the original error.
									FileStream fStream = new FileStream(infoFile.FullName, FileMode.Open, System.IO.FileAccess.Read);
									bool bCompletelyEmpty = true;
									int iLength = 0;
									while (true)
									{
										int i = fStream.ReadByte();
										if (i == -1)
											break;
										iLength++;
										if (i != 0)
										{
											bCompletelyEmpty = false;
											break;
										}
									}
									fStream.Close();
									if (iLength > 0 & bCompletelyEmpty)
									{
										ErrorHandling.Raise(ErrorHandling.Level.Error,
											"The file '" + infoFile.FullName + "' is corrupted.\r\n\r\n" +
											"If the storage medium is a flash, the maximum write cycles might be exceeded. Consider replacing the storage medium.");
									}
									else
									{
										ErrorHandling.Raise(eOpen);
									}
								}
							}
						}
						// Cached only after the full scan, so later calls skip the disk.
						htTypeNames[sCategory] = htTypes;
						htSavedTypeInfos[sCategory] = htInfos;
						DisConnectFromDbProxy();
					}

					foreach (string s in htTypes.Keys)
					{
						if (!Utils.StringArrayListContains(alTypeNames, s))
							alTypeNames.Add(s);
					}
				}
				else if (PmDataStorageType == PmDataStorageType.Odbc)
				{
					Hashtable htTypes = (Hashtable)htTypeNames[sCategory];
					if (htTypes == null)
					{
						ConnectToDbProxy();
						htTypes = new Hashtable();

						IDbCommand dbCommand = _DbConnection.CreateCommand();
						// ODBC parameters are positional ("?"), so they must be added in the order
						// the placeholders appear.
						dbCommand.CommandText = "SELECT Type FROM tabvalues WHERE Category=?";
						AddDbParameter(dbCommand, sCategory);
						IDataReader dataReader = dbCommand.ExecuteReader();
						while (dataReader.Read())
						{
							string sType = dataReader.GetString(0);
							// ODBC types have no .inf file; the ID equals the name, and duplicate
							// rows collapse into one entry.
							TypeInfo typeInfo = new TypeInfo(sType, sType);
							htTypes[typeInfo.Name] = typeInfo;
						}
						dataReader.Close();
						htTypeNames[sCategory] = htTypes;
						DisConnectFromDbProxy();
					}
					foreach (string s in htTypes.Keys)
					{
						if (!Utils.StringArrayListContains(alTypeNames, s))
							alTypeNames.Add(s);
					}
				}
			}
			catch (Exception e)
			{
				ErrorHandling.Raise(e);
			}

			// Runs from the end so that RemoveAt does not shift entries still to be checked.
			for (int i = alTypeNames.Count - 1; i >= 0; i--)
				if ((string)alTypeNames[i] == "")
					alTypeNames.RemoveAt(i);

			alTypeNames.Sort();

			string[] sTypeName = new string[alTypeNames.Count];
			alTypeNames.CopyTo(sTypeName);
			return sTypeName;
		}
		#endregion GetTypes

		#region DeleteType
		/// <summary>
		/// The file store deletes the .dat and .inf files of the type's ID and then drops the name
		/// from the type cache. ODBC deletes the rows and updates the caches itself before
		/// returning early. Both clear the category's preset name list, so the next GetTypes scans
		/// the presets again.
		/// </summary>
		public void DeleteType(string sCategory, string sType)
		{
			try
			{
				if (this.PmDataStorageType == PmDataStorageType.XmlFileDb)
				{
					ConnectToDbProxy();
					// This may run GetTypes, whose own connect/disconnect pair only nests in the
					// counter.
					TypeInfo typeInfo = GetTypeInfo(sCategory, sType);
					if (typeInfo != null)
					{
						FileInfo xmlFile = new FileInfo(
							GetBaseDir(sCategory).FullName + Path.DirectorySeparatorChar.ToString() + sPmTablePrefix + sCategory +
							Path.DirectorySeparatorChar.ToString() + sTypeFilePrefix + typeInfo.ID + ".dat");
						if (xmlFile.Exists)
						{
							xmlFile.Delete();
						}
						FileInfo infoFile = new FileInfo(
							GetBaseDir(sCategory).FullName + Path.DirectorySeparatorChar.ToString() + sPmTablePrefix + sCategory +
							Path.DirectorySeparatorChar.ToString() + sTypeFilePrefix + typeInfo.ID + ".inf");
						if (infoFile.Exists)
						{
							infoFile.Delete();
						}
					}
					DisConnectFromDbProxy();
				}
				else
				{
					ConnectToDbProxy();
					IDbCommand cmd = _DbConnection.CreateCommand();
					cmd.CommandText = "DELETE FROM tabvalues " +
						" WHERE category=? AND type=?";
					AddDbParameter(cmd, sCategory);
					AddDbParameter(cmd, sType);
					cmd.ExecuteNonQuery();

					Hashtable htOdbcTypes = (Hashtable)htTypeNames[sCategory];
					if (htOdbcTypes != null)
						htOdbcTypes.Remove(sType);
					htTypeNamesFromPresetFiles.Remove(sCategory);

					DisConnectFromDbProxy();
					return;
				}
			}
			catch (Exception e)
			{
				ErrorHandling.Raise(e);
			}

			// Reached on the file path, or after an error on the ODBC path.
			Hashtable htTypes = (Hashtable)htTypeNames[sCategory];
			if(htTypes!=null)
				htTypes.Remove(sType);

			try
			{
				htTypeNamesFromPresetFiles.Remove(sCategory);	// clear cache for all preset sources
			}
			catch(Exception e)
			{
				ErrorHandling.Raise(e);
			}
		}
		#endregion DeleteType

		#region GetBaseDir
		public DirectoryInfo GetBaseDir(string sCategory)
		{
			// Only the category named "System" lives under the system directory; every other
			// category uses the main one.
			if (sCategory == "System")
			{
				return _BaseDirSystem;
			}
			else
			{
				return _BaseDir;
			}
		}
		#endregion GetBaseDir

		#region ConnectToDbProxy
		/// <summary>
		/// For the file store, the outermost call turns the configured paths into directories. The
		/// main path may name a folder, a missing folder (which is created) or a file (whose folder
		/// is used). ODBC opens the connection directly on each call, with no counter.
		/// </summary>
		private void ConnectToDbProxy()
		{
			if (this.PmDataStorageType == PmDataStorageType.XmlFileDb)
			{
				if( nConnectionCnt < 1 )
				{
					_BaseDirSystem = new DirectoryInfo( _XmlFileDbSystemPath );

					// remove trailing dirchar
					string fileOrDir = _XmlFileDbPath;
					// A trailing separator is cut so that "data/" and "data" resolve the same way.
					if( fileOrDir.EndsWith( Path.DirectorySeparatorChar.ToString() ) )
						fileOrDir = fileOrDir.Substring( 0, fileOrDir.Length - 1 );

					FileSystemInfo file_or_dir = !File.Exists( fileOrDir ) ? (FileSystemInfo)new DirectoryInfo( fileOrDir ) : new FileInfo( fileOrDir );

					if( Directory.Exists( file_or_dir.FullName ) )
					{
						// is dir, exists
						_BaseDir = new DirectoryInfo( file_or_dir.FullName );
					}
					else if( !file_or_dir.Exists )
					{
						// file or dir don't exist yet. Create it.
						_BaseDir = Directory.CreateDirectory( file_or_dir.FullName );
						if( _BaseDir == null )
							throw new IOException( "Could not create directory '" + file_or_dir + "'." );
					}
					else
					{
						// is file, take its directory
						_BaseDir = Directory.GetParent( file_or_dir.FullName );
					}
				}
				// Incremented on every call, even when nothing was resolved, so each connect needs
				// exactly one matching disconnect.
				nConnectionCnt++;
			}
			else if (this.PmDataStorageType == PmDataStorageType.Odbc)
			{
				_DbConnection.Open();
			}
		}
		#endregion ConnectToDbProxy

		#region DisConnectFromDbProxy
		private void DisConnectFromDbProxy()
		{
			try
			{
				if (this.PmDataStorageType == PmDataStorageType.XmlFileDb)
				{
					// Only lowers the count; the directories stay set for code that runs after the
					// disconnect.
					nConnectionCnt--;
				}
				else if (this.PmDataStorageType == PmDataStorageType.Odbc)
				{
					_DbConnection.Close();
				}
			}
			catch (Exception e)
			{
				ErrorHandling.Raise(e);
			}
		}
		#endregion DisConnectFromDbProxy

		#region ConnectionIsOK
		/// <summary>
		/// Any exception counts as a failed connection. For the file store, the test also creates a
		/// missing main directory.
		/// </summary>
		public bool ConnectionIsOK()
		{
			bool bConnectionIsOK = false;
			try
			{
				ConnectToDbProxy();
				DisConnectFromDbProxy();
				bConnectionIsOK = true;
			}
			catch (Exception)
			{
				// just do nothing
			}
			return bConnectionIsOK;
		}
		#endregion ConnectionIsOK

		#region GetPmTables
		private string[] GetPmTables()
		{
			string[] arrPmTables = null;
			if (this.PmDataStorageType == PmDataStorageType.XmlFileDb)
			{
				// Folders from both base directories are combined; a folder counts as a table when
				// its name starts with "Pm", ignoring case, so "pmCfg" is listed too.
				List<DirectoryInfo> allDirs = new List<DirectoryInfo>( _BaseDir.GetDirectories() );
				allDirs.AddRange( _BaseDirSystem.GetDirectories() );

				ArrayList arlPmTables = new ArrayList();
				for (int i = 0; i < allDirs.Count; i++)
				{
					string sName = allDirs[ i ].Name;
					if (sName.Substring(0, sPmTablePrefix.Length).ToLower().Equals(sPmTablePrefix.ToLower()))
					{
						arlPmTables.Add(sName);
					}
				}
				arrPmTables = new string[arlPmTables.Count];
				for (int i = 0; i < arrPmTables.Length; i++)
					arrPmTables[i] = (string)arlPmTables[i];
			}
			else
			{
				throw new IOException("PmDataManager.GetPmTables(): Called for non-file storage.");
			}
			return arrPmTables;
		}
		#endregion GetPmTables

		#region TryReadMatrixTextStream
		public bool TryReadMatrixTextStream(Stream stream, Dictionary<string, TypeAndPmDataItems> dictItems,
			out PmDataItem[] pmDataItemsDeprecated, out UnknownPmDataLoadedEventArgs[] unknownPmDataLoadedEventArgs)
		{
			bool bIntegrityOk;
			// Same read, with the integrity result thrown away.
			return TryReadMatrixTextStream(stream, dictItems, out pmDataItemsDeprecated, out unknownPmDataLoadedEventArgs, out bIntegrityOk);
		}

		/// <summary>
		/// Reads "H:" headers (Category(...) and Type(...) set the current set), "D:&lt;qualified
		/// PmId&gt;=&lt;encoded values&gt;" data lines and an "F: Hash(...)" line. Results are
		/// merged into dictItems per category. It returns false on any exception or on a line
		/// starting with "&lt;" after trimming, which callers take as "not this format".
		/// </summary>
		public bool TryReadMatrixTextStream(Stream stream, Dictionary<string, TypeAndPmDataItems> dictItems,
			out PmDataItem[] pmDataItemsDeprecated, out UnknownPmDataLoadedEventArgs[] unknownPmDataLoadedEventArgs, out bool bIntegrityOk)
		{
			string sCategory = null;
			string sType = null;

			pmDataItemsDeprecated = null;
			unknownPmDataLoadedEventArgs = null;
			// Becomes true only when a hash line matches; a file without one reports false and,
			// with CheckFileDbIntegrity on, is recorded as corrupted by ReadValuesFromXmlFile.
			bIntegrityOk = false;

			List<PmDataItem> liPmDataItemsInSet = new List<PmDataItem>();
			List<PmDataItem> liPmDataItemsDeprecated = new List<PmDataItem>();
            List<UnknownPmDataLoadedEventArgs> liUnknownPmDataLoadedEventArgs = new List<UnknownPmDataLoadedEventArgs>();

            try
			{
				// Rewinds so the same stream can be passed again after a failed attempt.
				stream.Position = 0;
				HashingStreamReader stmReader = new HashingStreamReader(stream);

                while (true)
				{
					string sLine = stmReader.ReadLine();
					if (sLine == null)
						break;

					// Data element
					if (sLine.StartsWith("D:"))
					{
						int iEqual = sLine.IndexOf('=');
						// The key is the text between "D:" and the first "=": "D:abc=xyz" gives
						// "abc". A line without "=" makes Substring throw, so the whole read
						// returns false.
						string sPmId = sLine.Substring(2, iEqual - 2);

						QualifiedPmId qsPmId = new QualifiedPmId(sPmId);
						// The node is found by the plain PmId; the qualifier parts are kept in the
						// item's properties.
						PmNode pmNode = this.pmNodeDataModel.GetChildNode(qsPmId.PmId);
						// not found in data model?
						if (pmNode == null || !(pmNode is PmNodeDataItem))
						{
							// store unknown data for event function
							string sValueArray = sLine.Substring(iEqual + 1);

                            // Takes the category and type from the headers read so far, which are
                            // still null when data lines come before any header.
                            liUnknownPmDataLoadedEventArgs.Add(new UnknownPmDataLoadedEventArgs(sType, sCategory, new QualifiedPmId(sPmId), sValueArray));
						}
						else
						{
							PmNodeDataItem pmNodeDataItem = (PmNodeDataItem)pmNode;

							string[] arrValues = Parsing.DecodeAttributeValues(sLine.Substring(iEqual + 1), 0);

							PmDataItem pmDataItem =
								new PmDataItem(qsPmId.PmId, pmNodeDataItem.ArraySize, pmNodeDataItem.GetProperty("DefVal"), qsPmId.Properties);

							// extend or clip to current array size
							for (int ii = 0; ii < pmNodeDataItem.ArraySize; ii++)
							{
								if (ii < arrValues.Length)
								{
									pmDataItem.SetValue(ii, arrValues[ii]);
								}
								else
								{
									pmDataItem.SetValue(ii, pmDataItem.GetDefVal(ii));
								}
							}

							liPmDataItemsInSet.Add(pmDataItem);
						}
					}
					// Header element
					else if (sLine.StartsWith("H:"))
					{
						// save former, if exists
						if (liPmDataItemsInSet.Count > 0 && (sCategory != null && sType != null))
						{
							TypeAndPmDataItems typeAndPmDataItems;
							// dictItems is keyed by category only. A second type block in the same
							// category adds its items to the first entry, ahead of the older ones,
							// and keeps the first Type.
							if (!dictItems.TryGetValue(sCategory, out typeAndPmDataItems))
							{
								typeAndPmDataItems = new TypeAndPmDataItems();
								typeAndPmDataItems.Type = sType;
								typeAndPmDataItems.PmDataItems = liPmDataItemsInSet.ToArray();
								dictItems[sCategory] = typeAndPmDataItems;
							}
							else
							{
								liPmDataItemsInSet.AddRange(typeAndPmDataItems.PmDataItems);
								typeAndPmDataItems.PmDataItems = liPmDataItemsInSet.ToArray();
							}
							liPmDataItemsInSet.Clear();
						}

						// read header
						string[][] fla = Parsing.GetFunctionsWithArgsFromString(sLine.Substring(2).Trim());
						// Only the first function of a header line counts, and only Category and
						// Type are used; Format and TimeOfCreation are skipped.
						if (fla[0][0] == "Category")
						{
							sCategory = fla[0][1];
						}
						else if (fla[0][0] == "Type")
						{
							sType = fla[0][1];
						}
					}
					// Function element
					else if (sLine.StartsWith("F:"))
					{
						string[][] funcs = Parsing.GetFunctionsWithArgsFromString(sLine.Substring(2).Trim());
						if (funcs[0][0] == "Hash")
						{
							string sHash = funcs[0][1];
							// The reader's hash covers every non-"F:" line read so far; Save
							// writes the hash line last, so it covers the whole file.
							if (String.Compare(sHash, stmReader.GetHash()) == 0)
							{
								bIntegrityOk = true;
							}
						}
					}
					else
					{
						// svn-merge conflict detection
						sLine = sLine.Trim();
						if (sLine.StartsWith("<"))
						{
							// A conflict marker or an XML line fails the text read, so callers
							// fall back to XML.
							return false;
						}
					}
				}

				// save former, if exists
				if (liPmDataItemsInSet.Count > 0 && (sCategory != null && sType != null))
				{
					TypeAndPmDataItems typeAndPmDataItems;
					if (!dictItems.TryGetValue(sCategory, out typeAndPmDataItems))
					{
						typeAndPmDataItems = new TypeAndPmDataItems();
						typeAndPmDataItems.Type = sType;
						typeAndPmDataItems.PmDataItems = liPmDataItemsInSet.ToArray();
						dictItems[sCategory] = typeAndPmDataItems;
					}
					else
					{
						liPmDataItemsInSet.AddRange(typeAndPmDataItems.PmDataItems);
						typeAndPmDataItems.PmDataItems = liPmDataItemsInSet.ToArray();
					}
					liPmDataItemsInSet.Clear();
				}
			}
			catch (Exception e)
			{
				PerformanceMonitors.Instance.AddEntry("MatrixConfig", "PmDataManager.TryReadMatrixTextStream.Exception: " + e.Message);
				// Output arrays stay null and dictItems may hold partial data; callers pass a
				// fresh dictionary and fall back to XML.
				return false;
			}

            pmDataItemsDeprecated = liPmDataItemsDeprecated.ToArray();
            unknownPmDataLoadedEventArgs = liUnknownPmDataLoadedEventArgs.ToArray();

            return true;
		}
		#endregion TryReadMatrixTextStream

		#region ReadPresetValuesFromXmlFile
		/// <summary>
		/// Adds one preset file to the preset cache (category, type, qualified PmId), which Load
		/// creates before calling this. Later files overwrite equal keys. Unknown and deprecated
		/// values are reported through the events instead of being cached.
		/// </summary>
		private void ReadPresetValuesFromXmlFile(string sFilePath)
		{
			Stream stream = null;
			if (File.Exists(sFilePath))
			{
				stream = new FileStream(sFilePath, FileMode.Open, System.IO.FileAccess.Read);
			}
			else
			{
				stream = Utils.GetResourceStream(Path.GetFileName(sFilePath));
			}
			// A preset that exists neither on disk nor as a resource is skipped without a message.
			if (stream == null)
				return;

			// Load categories from file and set them into a dictionary

			enumFileDbFormat eFormat = enumFileDbFormat.Unknown;

			XmlDocument xmlDoc = null;

			try
			{
				// Is the file a matrix text file?
				Dictionary<string, TypeAndPmDataItems> dictItems = new Dictionary<string, TypeAndPmDataItems>();
				PmDataItem[] pmDataItemsDeprecated;
				UnknownPmDataLoadedEventArgs[] unknownPmDataLoadedEventArgs;
				if (TryReadMatrixTextStream(stream, dictItems, out pmDataItemsDeprecated, out unknownPmDataLoadedEventArgs))
				{
					foreach (string sCategory in dictItems.Keys)
					{
						TypeAndPmDataItems typeAndPmDataItems = dictItems[sCategory];

						string sType = typeAndPmDataItems.Type;
						PmDataItem[] pmDataItems = typeAndPmDataItems.PmDataItems;

						#region Save infactions in private hashtables
						Hashtable htPmDataItemsByType = (Hashtable)htPmDataItemsPresetsByCategoryByType[sCategory];
						if (htPmDataItemsByType == null)
						{
							htPmDataItemsByType = new Hashtable();
							htPmDataItemsPresetsByCategoryByType[sCategory] = htPmDataItemsByType;
						}
						Hashtable htPmDataItems = (Hashtable)htPmDataItemsByType[sType];
						if (htPmDataItems == null)
						{
							htPmDataItems = new Hashtable();
							htPmDataItemsByType[sType] = htPmDataItems;
						}

						foreach (PmDataItem pmDataItem in pmDataItems)
						{
							htPmDataItems[pmDataItem.QualifiedPmId.ToString()] = pmDataItem;
						}
						#endregion

						// fire events for unknown values
						foreach (UnknownPmDataLoadedEventArgs unknownArgs in unknownPmDataLoadedEventArgs)
						{
							// Handlers get the unknown lines, and any ConvertedPmDataItem they set
							// is not added to the preset cache.
							OnUnknownPmDataValueLoaded(unknownArgs);
						}

						// any deprecated value?
						foreach (PmDataItem item in pmDataItemsDeprecated)
						{
							OnDeprecatedPmDataValueLoaded(new PmDataEventArgs(new PmDataItem[] { item }));
						}
					}

					// fetch
					eFormat = enumFileDbFormat.MatrixText;
				}
				else
				{
					// if not, maybe it's an old xml file?
					xmlDoc = new XmlDocument();
					xmlDoc.XmlResolver = null;
					// reset steam for the full xml read option
					stream.Position = 0;
					xmlDoc.Load(stream);

					eFormat = enumFileDbFormat.XML;
				}
			}
			catch (Exception e)
			{
				PerformanceMonitors.Instance.AddEntry("MatrixConfig", "PmDataManager.ReadPresetValues.Exception: " + e.Message);
				throw new ApplicationException("Exception opening the preset file '" + sFilePath + "': " + e.Message, e);
			}
			finally
			{
				// The XML was already fully parsed into xmlDoc, so the stream can be closed before
				// the tree is built.
				stream.Close();
			}

			// if xml, continue with raw processing

			if (eFormat == enumFileDbFormat.XML)
			{
				// could be multiple categories in preset file, so get all
				PmNode pmNode = BuildTreeFromXml(xmlDoc.DocumentElement);
				// One preset file may hold several sets; each child gives its own Category and
				// Type.
				PmNode[] childNodes = pmNode.GetChildNodes();

				foreach (PmNode pmNodePreset in childNodes)
				{
					string sCategory = pmNodePreset.GetProperty("Category");
					string sType = pmNodePreset.GetProperty("Type");

					#region Load all information
					foreach (PmNode pmNodeChildNode in pmNodePreset.GetChildNodes())
					{
						if (pmNodeChildNode is PmNodeDataValue)
						{
							PmNodeDataValue pmNodeDataValue = (PmNodeDataValue)pmNodeChildNode;
							string sPmId = pmNodeDataValue.PmId;
							PmNode pmNodeTest = this.pmNodeDataModel.GetChildNode(sPmId);
							if (pmNodeTest == null || !(pmNodeTest is PmNodeDataItem))
							{
								// could be, that PmProcess has been renamed
								string sOldPmProcess2Id = pmNodeDataValue.GetProperty("PmId");
								string sOldPmProcess2ValueArray = pmNodeDataValue.GetProperty("Values");
								OnUnknownPmDataValueLoaded(
									new UnknownPmDataLoadedEventArgs(sType, sCategory, new QualifiedPmId(sOldPmProcess2Id), sOldPmProcess2ValueArray));
							}
							else
							{
								PmNodeDataItem pmNodeDataItem = (PmNodeDataItem)pmNodeTest;

								PmDataItem pmDataItem =
									new PmDataItem(sPmId, pmNodeDataItem.ArraySize, pmNodeDataItem.GetProperty("DefVal"), pmNodeDataValue.GetSelectors());

								// extend or clip to current array size
								for (int ii = 0; ii < pmNodeDataItem.ArraySize; ii++)
								{
									pmDataItem.SetValue(ii, pmNodeDataValue.GetValue(ii));
								}

								// Deprecated values are only reported, never cached, so they do
								// not reach the merged result of Load.
								if (pmNodeDataItem.GetPropertyInherited("Deprecated") == "true")
								{
									// No deprecated data in tree, but must be handled
									OnDeprecatedPmDataValueLoaded(new PmDataEventArgs(new PmDataItem[] { pmDataItem }));
								}
								else
								{
									Hashtable htPmDataItemsByType = (Hashtable)htPmDataItemsPresetsByCategoryByType[sCategory];
									if (htPmDataItemsByType == null)
									{
										htPmDataItemsByType = new Hashtable();
										htPmDataItemsPresetsByCategoryByType[sCategory] = htPmDataItemsByType;
									}
									Hashtable htPmDataItems = (Hashtable)htPmDataItemsByType[sType];
									if (htPmDataItems == null)
									{
										htPmDataItems = new Hashtable();
										htPmDataItemsByType[sType] = htPmDataItems;
									}

									htPmDataItems[pmDataItem.QualifiedPmId.ToString()] = pmDataItem;
								}
							}
						}
					}
					#endregion
				}
			}
		}
		#endregion ReadPresetValuesFromXmlFile

		#region ClearCacheValuesFromXmlFile
		public void ClearCacheValuesFromXmlFile( string sCategory)
		{
			// Replaces the whole category with an empty table, so the next Load of any of its
			// types reads from disk.
			htPmDataItemsFromDbByCategoryByType[ sCategory ] = new Hashtable();
		}

		private void ClearCacheValuesFromXmlFile(string sCategory, string sType)
		{
			Hashtable htPmDataItemsByType = (Hashtable)htPmDataItemsFromDbByCategoryByType[sCategory];
			if (htPmDataItemsByType != null)
				htPmDataItemsByType.Remove(sType);
		}
		#endregion ClearCacheValuesFromXmlFile

		#region ClearTypeCache
		/// <summary>
		/// Only the name caches are reset. Saved .inf snapshots remain, and IDs are generated again
		/// from disk on the next GetTypes.
		/// </summary>
		public void ClearTypeCache()
		{
			htTypeNames.Clear();
			htTypeNamesFromPresetFiles.Clear();
		}
		#endregion ClearTypeCache

		#region ReadValuesFromXmlFile
		/// <summary>
		/// Returns a table of qualified PmId string to PmDataItem. On a cache hit every item is
		/// cloned, so callers cannot change the cache. On a miss the returned table itself is
		/// stored as the cache entry before reading, so that first caller holds the cached objects.
		/// </summary>
		private Hashtable ReadValuesFromXmlFile(FileInfo file, string sCategory, string sType)
		{
			PerformanceMonitors.Instance.AddEntry("MatrixSystem", "Matrix.PmDataManager.ReadValuesFromXmlFile(" + sCategory + "," + sType + ")" );
			StopWatches.Instance.Reset("PmDataManager.ReadValuesFromXmlFile");
			try
			{
				Hashtable htPmDataItems = new Hashtable();

				// get typed hash table from category
				if (htPmDataItemsFromDbByCategoryByType == null)
				{
					htPmDataItemsFromDbByCategoryByType = new Hashtable();
				}
				Hashtable htPmDataItemsByType = (Hashtable)htPmDataItemsFromDbByCategoryByType[sCategory];
				if( htPmDataItemsByType == null )
				{
					htPmDataItemsByType = new Hashtable();
					htPmDataItemsFromDbByCategoryByType[sCategory] = htPmDataItemsByType;
				}

				Hashtable htPmDataItemsTmp = (Hashtable)htPmDataItemsByType[sType];

				// found hash table with values from self
				if (htPmDataItemsTmp != null)
				{
					foreach (PmDataItem pmDataItem in htPmDataItemsTmp.Values)
					{
						WinFormUtils.DoEvents();

						// Clone PmDataItem
						PmDataItem pmDataItemNew =
							new PmDataItem(pmDataItem.PmId, pmDataItem.ArraySize, pmDataItem.DefVal, pmDataItem.QualifiedPmId.Properties);
						// The clone gets its own value array through SetValues, so edits to it do
						// not reach the cached item.
						pmDataItemNew.SetValues(pmDataItem.GetValues());
						htPmDataItems[pmDataItemNew.QualifiedPmId.ToString()] = pmDataItemNew;
					}
				}
				else
				{
					// set empty item (only if should be saved onto DB)
					htPmDataItemsByType[sType] = htPmDataItems;

					if (!file.Exists)
					{
						// no save data exists
						return htPmDataItems;
					}

					// found xml file in db
					PerformanceMonitors.Instance.AddEntry("MatrixSystem", "Matrix.PmDataManager.ReadValuesFromXmlFile.ReadFile.Begin" );
					StopWatches.Instance.Reset("PmDataManager.ReadFile");							
					enumFileDbFormat eFormat = enumFileDbFormat.Unknown;
					Stream stream = new FileStream(file.FullName, FileMode.Open, System.IO.FileAccess.Read);
					XmlDocument xmlDoc = null;
					try
					{
						// Is the file a matrix text file?
						Dictionary<string, TypeAndPmDataItems> dictItems = new Dictionary<string, TypeAndPmDataItems>();
						PmDataItem[] pmDataItemsDeprecated;
						UnknownPmDataLoadedEventArgs[] unknownPmDataLoadedEventArgs;
						bool bIntegrityOk;
						if (TryReadMatrixTextStream(stream, dictItems, out pmDataItemsDeprecated, out unknownPmDataLoadedEventArgs, out bIntegrityOk))
						{
							// store detected corrupted file
							if (CheckFileDbIntegrity && !bIntegrityOk)
							{
								if (!CorruptedFileNames.Contains(file.FullName))
									CorruptedFileNames.Add(file.FullName);									
							}

							foreach (string sCurCategory in dictItems.Keys)
							{
								TypeAndPmDataItems typeAndPmDataItems = dictItems[sCurCategory];

								string sCurType = typeAndPmDataItems.Type;
								PmDataItem[] pmDataItems = typeAndPmDataItems.PmDataItems;

								if (sCurCategory != sCategory)
								{
									// A file must hold only the category it is filed under; any
									// other category aborts the read.
									throw new ApplicationException("File contained category '" + sCurCategory + "', but '" + sCategory + "' was expected.");
								}

								if (sCurType == sType)
								{
									foreach (PmDataItem pmDataItem in pmDataItems)
									{
										htPmDataItems[pmDataItem.QualifiedPmId.ToString()] = pmDataItem;
									}

									foreach (PmDataItem item in pmDataItemsDeprecated)
									{
										OnDeprecatedPmDataValueLoaded(new PmDataEventArgs(new PmDataItem[]{item}));
									}
								}
							}

							// fire events after complete loading to make sure that just matrix text is updated (not from xml)
							foreach (UnknownPmDataLoadedEventArgs unknownArgs in unknownPmDataLoadedEventArgs)
							{
								// Handlers may fill ConvertedPmDataItem(s); these are added last
								// and so override a file item with the same key.
								if (unknownArgs.Type == sType)
								{
									OnUnknownPmDataValueLoaded(unknownArgs);

									// add converted PmDataItems
									if (unknownArgs.ConvertedPmDataItem != null)
									{
										htPmDataItems[unknownArgs.ConvertedPmDataItem.QualifiedPmId.ToString()] = unknownArgs.ConvertedPmDataItem;
									}
									foreach (PmDataItem pmDataItem in unknownArgs.ConvertedPmDataItems)
									{
										htPmDataItems[pmDataItem.QualifiedPmId.ToString()] = pmDataItem;
									}
								}
							}
						
							eFormat = enumFileDbFormat.MatrixText; 
						}
						else
						{
							// if not, maybe it's an old xml file?
							xmlDoc = new XmlDocument();
							xmlDoc.XmlResolver = null;
							// reset steam for the full xml read option
							stream.Position = 0;							
							xmlDoc.Load(stream);
							stream.Close();

							eFormat = enumFileDbFormat.XML;
						}
					}
					catch (Exception e)
					{
						PerformanceMonitors.Instance.AddEntry("MatrixConfig", "PmDataManager.ReadValuesFromXmlFile.Exception: " + e.Message);
						throw new ApplicationException("Exception opening the PmDataFile text file '" + file.FullName + "': " + e.Message, e);
					}
					finally
					{
						stream.Close();
					}
					StopWatches.Instance.LogTotalTime( "PmDataManager.ReadFile" );							
					PerformanceMonitors.Instance.AddEntry("MatrixSystem", "Matrix.PmDataManager.ReadValuesFromXmlFile.ReadFile.End" );							

					if (eFormat == enumFileDbFormat.XML)
					{
						#region Read XML File
						StopWatches.Instance.LogLapTimeSpan("PmDataManager.ReadValuesFromXmlFile", "Load XML");

						PmNode pmNode = BuildTreeFromXml( xmlDoc.DocumentElement );
						
						StopWatches.Instance.LogLapTimeSpan("PmDataManager.ReadValuesFromXmlFile", "BuildTreeFromXml");

						PmNode[] childNodes = pmNode.GetChildNodes();
						foreach (PmNode pmNodeChildNode in childNodes)
						{
							string sCurCategory = pmNodeChildNode.GetProperty("Category");
							// A category other than the requested one is an error here too, unless
							// no category was requested.
							if (sCategory != null && sCurCategory != sCategory)
							{
								throw new ApplicationException("File contained category '" + sCurCategory + "', but '" + sCategory + "' was expected.");
							}

							if( ( sCategory == null || sCurCategory == sCategory ) && ( sType == null || pmNodeChildNode.GetProperty( "Type" ).Equals( sType ) ) )
							{
								foreach( PmNode pmChildNode in pmNodeChildNode.GetChildNodes() )
								{
									WinFormUtils.DoEvents();

									if (pmChildNode is PmNodeDataValue)
									{
										PmNodeDataValue pmNodeDataValue = (PmNodeDataValue)pmChildNode;
										string sPmId = pmNodeDataValue.PmId;
										PmNode pmNode2 = pmNodeDataModel.GetChildNode(sPmId);
										if (pmNode2 == null || !(pmNode2 is PmNodeDataItem))
										{
											// could be, that PmProcess has been renamed
											string sOldPmId = pmNodeDataValue.GetProperty("PmId");
											string sOldValueArray = pmNodeDataValue.GetProperty("Values");
											OnUnknownPmDataValueLoaded(new UnknownPmDataLoadedEventArgs(sType, sCategory, new QualifiedPmId(sOldPmId), sOldValueArray));
										}
										else
										{
											PmNodeDataItem pmNodeDataItem = (PmNodeDataItem)pmNode2;

											PmDataItem pmDataItem =
												new PmDataItem(sPmId, pmNodeDataItem.ArraySize, pmNodeDataItem.GetProperty("DefVal"), pmNodeDataValue.GetSelectors());

											// extend or clip to current array size
											for (int ii = 0; ii < pmNodeDataItem.ArraySize; ii++)
											{
												pmDataItem.SetValue(ii, pmNodeDataValue.GetValue(ii));
											}

											if (pmNode2.GetPropertyInherited("Deprecated") == "true")
											{
												OnDeprecatedPmDataValueLoaded(new PmDataEventArgs(new PmDataItem[] { pmDataItem }));
											}
											else
											{
												htPmDataItems[pmDataItem.QualifiedPmId.ToString()] = pmDataItem;
											}
										}
									}
								}
							}
						}
						// An XML file read while the target format is MatrixText is saved again as
						// text. The nested Save finds the cache entry just filled, so it sees no
						// changes, and errors there are only logged.
						if (FileDbFormat == enumFileDbFormat.MatrixText)
						{
							try
							{
								var pmDataItems = new List<PmDataItem>();
								foreach (PmDataItem item in htPmDataItems.Values)
								{
									pmDataItems.Add(item);
								}
								Save(pmDataItems.ToArray(), sCategory, sType, "");
							}
							catch
							{
								PerformanceMonitors.Instance.AddEntry("MatrixConfig", "PmDataManager.ReadValuesFromXmlFile.Save.Exception");
							}
						}
						#endregion
					}
				}

				return htPmDataItems;
			}
			catch
			{
				// The cache entry for the type was filled before the file was parsed. A read that
				// failed must not leave it behind, or the next read (e.g. after a backup was
				// restored) would return it instead of the file's values.
				ClearCacheValuesFromXmlFile(sCategory, sType);
				throw;
			}
			finally
			{
				StopWatches.Instance.LogTotalTime( "PmDataManager.ReadValuesFromXmlFile" );							
			}
		}
		#endregion ReadValuesFromXmlFile

		#region ReadValuesFromOdbc
		/// <summary>
		/// Expects an open connection, which Load provides. Rows for PmIds not in the model are
		/// skipped with a warning. When the stored value count differs from the model's size, the
		/// values are copied only up to the shorter length.
		/// </summary>
		private Hashtable ReadValuesFromOdbc(string sCategory, string sType)
		{
			Hashtable htPmDataItems = new Hashtable();
			IDbCommand dbCommand = _DbConnection.CreateCommand();
			dbCommand.CommandText =
				"SELECT QualifiedPmId,ValueArray" +
				" FROM tabvalues WHERE Category=? AND Type=?";
			AddDbParameter(dbCommand, sCategory);
			AddDbParameter(dbCommand, sType);
			IDataReader dataReader = dbCommand.ExecuteReader();
			while (dataReader.Read())
			{
				QualifiedPmId qualifiedPmId = new QualifiedPmId(dataReader.GetString(0));
				string sPmId = qualifiedPmId.PmId;

				PmNode pmNode = this.pmNodeDataModel.GetChildNode(sPmId);
				if (pmNode is PmNodeDataItem)
				{
					PmNodeDataItem pmNodeDataItem = (PmNodeDataItem)pmNode;
					PmDataItem pmDataItem =
						new PmDataItem(sPmId, pmNodeDataItem.ArraySize, pmNodeDataItem.GetProperty("DefVal"), qualifiedPmId.Properties);

					// backward compatibility
					string[] arrValues = Parsing.DecodeAttributeValues(dataReader.GetString(1));
					if (arrValues.Length == pmDataItem.ArraySize)
					{
						pmDataItem.SetValues(arrValues);
						htPmDataItems[pmDataItem.QualifiedPmId.ToString()] = pmDataItem;
					}
					else
					{
						for (int i = 0; i < pmDataItem.ArraySize; i++)
						{
							if (i < arrValues.Length)
							{
								pmDataItem.SetValue(i, arrValues[i]);
							}
						}
						htPmDataItems[pmDataItem.QualifiedPmId.ToString()] = pmDataItem;
					}
				}
				else
				{
					ErrorHandling.Raise( ErrorHandling.Level.Warning, "PmDataValue(" + sPmId + ") not found in data model." );
				}
			}
			dataReader.Close();
			return htPmDataItems;
		}
		#endregion ReadValuesFromOdbc

		#region Load
		/// <summary>
		/// Starts from a copy of the presets for the category and type, falls back to the presets
		/// stored with an empty Type, and then lays the stored values over them by qualified key.
		/// For example, preset keys A,B and stored keys B,C give A, the stored B, and C. The array
		/// order follows the Hashtable and is not defined.
		/// </summary>
		public PmDataItem[] Load(string sCategory, string sType)
		{
			PerformanceMonitors.Instance.AddEntry("MatrixSystem", "Matrix.PmDataManager.Load(" + sCategory + "," + sType + ")" );
			StopWatches.Instance.Reset("PmDataManager.Load");

			// Load xml of presets, if any exists and has not yet been loaded
			if (htPmDataItemsPresetsByCategoryByType == null)
			{
				htPmDataItemsPresetsByCategoryByType = new Hashtable();
				foreach (string sPresetXmlFile in PresetXmlFiles)
					ReadPresetValuesFromXmlFile(sPresetXmlFile);
				StopWatches.Instance.LogLapTimeSpan("PmDataManager.Load", "PresetXML");
			}

			// Are there data for this category and type?
			Hashtable htPmDataItemsFromPresetByType = null;
			Hashtable htPmDataItemsFromPresetByQualPmId = (Hashtable)htPmDataItemsPresetsByCategoryByType[sCategory];
			if (htPmDataItemsFromPresetByQualPmId != null)
			{
				htPmDataItemsFromPresetByType = (Hashtable)htPmDataItemsFromPresetByQualPmId[sType];
				if (htPmDataItemsFromPresetByType != null)
				{
					// A copy of the preset table, so the stored values written into it do not
					// change the preset cache; the item objects themselves are shared.
					htPmDataItemsFromPresetByType = new Hashtable(htPmDataItemsFromPresetByType, null);
				}
				else
				{
					// A preset set with an empty Type applies to every type of the category that
					// has no preset set of its own.
					htPmDataItemsFromPresetByType = (Hashtable)htPmDataItemsFromPresetByQualPmId[""];
					if (htPmDataItemsFromPresetByType != null)
					{
						htPmDataItemsFromPresetByType = new Hashtable(htPmDataItemsFromPresetByType, null);
					}
				}
			}
			if (htPmDataItemsFromPresetByType == null)
			{
				htPmDataItemsFromPresetByType = new Hashtable();
			}

			ConnectToDbProxy();
			StopWatches.Instance.LogLapTimeSpan("PmDataManager.Load", "ConnectToDbProxy");

			Hashtable htPmDataItems = new Hashtable();
			if (this.PmDataStorageType == PmDataStorageType.XmlFileDb)
			{
				// Look for file
				TypeInfo typeInfo = MakeTypeInfo(sCategory, sType);
				FileInfo xmlFile;
				// System values are read from the system directory first and from the main
				// directory only when no file exists there.
				if (sCategory == "System")
				{
					xmlFile = new FileInfo(
						_BaseDirSystem.FullName + Path.DirectorySeparatorChar.ToString() + sPmTablePrefix + sCategory +
						Path.DirectorySeparatorChar.ToString() + sTypeFilePrefix + typeInfo.ID + ".dat");
					if (!xmlFile.Exists)
					{
						xmlFile = new FileInfo(
							_BaseDir.FullName + Path.DirectorySeparatorChar.ToString() + sPmTablePrefix + sCategory +
							Path.DirectorySeparatorChar.ToString() + sTypeFilePrefix + typeInfo.ID + ".dat");
					}
				}
				else
				{
					xmlFile = new FileInfo(
						_BaseDir.FullName + Path.DirectorySeparatorChar.ToString() + sPmTablePrefix + sCategory +
						Path.DirectorySeparatorChar.ToString() + sTypeFilePrefix + typeInfo.ID + ".dat");
				}
				if (xmlFile.Exists)
				{
					// Read from file
					try
					{
						htPmDataItems = ReadValuesFromXmlFile(xmlFile, sCategory, sType);
					}
					catch (Exception e)
					{
						PerformanceMonitors.Instance.AddEntry("MatrixConfig", "PmDataManager.Load.ReadValuesFromXmlFile.Exception: " + e.Message);
						throw new ApplicationException("Exception reading data from XML file '" + xmlFile.FullName + "': " + e.Message, e);
					}
				}
				else
				{
					// No stored file yet: handlers get "category;type", for example "Cfg;Main",
					// and the result is presets only.
					OnCategoryDataCreated(new StringEventArgs(sCategory + ";" + sType));
				}
				StopWatches.Instance.LogLapTimeSpan("PmDataManager.Load", "ReadDBXML");
			}
			else if (this.PmDataStorageType == PmDataStorageType.Odbc)
			{
				// Read from database
				try
				{
					htPmDataItems = ReadValuesFromOdbc(sCategory, sType);
				}
				catch (Exception e)
				{
					PerformanceMonitors.Instance.AddEntry("MatrixConfig", "PmDataManager.Load.ReadValuesFromOdbc.Exception: " + e.Message);
					throw new ApplicationException("Exception reading data from ODBC database: " + e.Message, e);
				}
			}
			DisConnectFromDbProxy();

			// first, add values from file
			foreach (string sKey in htPmDataItems.Keys)
			{
				PmNode pmNode = this.PmNodeDataModel.GetChildNode(sKey);

				// don't save transient data
				if (pmNode.GetPropertyInherited("Transient") != "true")
				{
					PmDataItem pmDataItem = (PmDataItem)htPmDataItems[sKey];
					htPmDataItemsFromPresetByType[sKey] = pmDataItem;
				}
			}

			// create PmDataItem array
			PmDataItem[] pmDataItems = new PmDataItem[htPmDataItemsFromPresetByType.Values.Count];
			htPmDataItemsFromPresetByType.Values.CopyTo(pmDataItems, 0);

			StopWatches.Instance.LogTotalTime( "PmDataManager.Load" );							
			return pmDataItems;
		}
		#endregion Load

		#region GetMetaInfo
		/// <summary>
		/// Creates the type entry if missing and returns its live meta list, so changes to it are
		/// written by the next SaveTypeInfo.
		/// </summary>
		public NameValueList GetMetaInfo(string sCategory, string sType)
		{
			NameValueList nvlMetaInfo = new NameValueList();
			TypeInfo typeInfo = MakeTypeInfo(sCategory, sType);
			if (typeInfo != null)
			{
				nvlMetaInfo = typeInfo.MetaInfo;
			}
			return nvlMetaInfo;
		}
		#endregion GetMetaInfo

		#region SetMetaInfo
		public void SetMetaInfo(string sCategory, string sType, NameValueList nvlMetaInfo)
		{
			TypeInfo typeInfo = MakeTypeInfo(sCategory, sType);
			if (typeInfo != null)
			{
				// Only the cache changes; the .inf file is updated by the next SaveTypeInfo or
				// Save.
				typeInfo.MetaInfo = nvlMetaInfo;
			}
		}
		#endregion SetMetaInfo

		#region GetOrCreateDirCat
		private string GetOrCreateDirCat( string sCategory )
		{
			string sBaseDir;
			// When the system directory differs from the main one, any "PmSystem" folder under the
			// main directory is deleted with its contents, so Load's fallback cannot pick up those
			// files. A failed delete is only logged.
			if( sCategory == "System" )
			{
				// remove
				if (_BaseDirSystem.FullName != _BaseDir.FullName)
				{
					try
					{
						string sRemovePath = _BaseDir.FullName + Path.DirectorySeparatorChar.ToString() + sPmTablePrefix + sCategory;
						if (Directory.Exists(sRemovePath))
						{
							Directory.Delete(sRemovePath, true);
						}
					}
					catch
					{
						PerformanceMonitors.Instance.AddEntry("MatrixConfig", "PmDataManager.GetOrCreateDirCat.Exception");
					}
				}

				sBaseDir = _BaseDirSystem.FullName;
			}
			else
			{
				sBaseDir = _BaseDir.FullName;
			}

			string sDirCat = sBaseDir + Path.DirectorySeparatorChar.ToString() + sPmTablePrefix + sCategory;
			if (!Directory.Exists(sDirCat))
			{
				Directory.CreateDirectory(sDirCat);
			}
			return sDirCat;
		}
		#endregion GetOrCreateDirCat

		#region SaveTypeInfo
		/// <summary>
		/// Makes sure the category folder exists before writing the .inf file.
		/// </summary>
		public void SaveTypeInfo( string sCategory, string sType )
		{
			string sDirCat = GetOrCreateDirCat( sCategory );


			SaveTypeInfo( sCategory, sType, sDirCat );
		}

		/// <summary>
		/// The write is skipped only when the .inf file exists and the snapshot has the same ID and
		/// equal meta info (same count and GetCompatible). Otherwise the snapshot is refreshed when
		/// the file exists, and the file is written again.
		/// </summary>
		private void SaveTypeInfo(string sCategory, string sType, string sDirCat)
		{
			// check for info file
			TypeInfo typeInfo = MakeTypeInfo(sCategory, sType);
			FileInfo infoFile = new FileInfo(sDirCat + Path.DirectorySeparatorChar.ToString() + "T" + typeInfo.ID + ".inf");

			// check if typeInfo exists already in db
			if (infoFile.Exists)
			{
				Hashtable htInfos = (Hashtable)htSavedTypeInfos[sCategory];
				if (htInfos != null)
				{
					TypeInfo savedTypeInfo = htInfos[typeInfo.Name] as TypeInfo;
					if (savedTypeInfo != null)
					{
						if (savedTypeInfo.ID.Equals(typeInfo.ID))
						{
							if (savedTypeInfo.MetaInfo.Count == typeInfo.MetaInfo.Count
								&& savedTypeInfo.MetaInfo.GetCompatible(typeInfo.MetaInfo))
							{
								return;
							}
						}
					}
				}
				else
				{
					htInfos = new Hashtable();
					htSavedTypeInfos[sCategory] = htInfos;
				}
				htInfos[typeInfo.Name] = new TypeInfo(typeInfo);

			}

			Debug.WriteLine("SaveTypeInfoCount=" + (++SaveTypeInfoCount).ToString());

			// (if not) save it
			XmlDocument xmlDoc = new XmlDocument();
			// The root is a PmDataFile with the model name, type name and meta info as attributes,
			// which GetTypes reads back into a TypeInfo.
			xmlDoc.LoadXml( "<?xml version=\"1.0\" encoding=\"utf-8\" ?><PmDataFile PmDataManager=\"" + this.pmNodeDataModel.Name + "\"/>" );
			xmlDoc.DocumentElement.SetAttribute( "Type", typeInfo.Name );
			xmlDoc.DocumentElement.SetAttribute( "MetaInfo", typeInfo.MetaInfo.ToString() );

			XmlTextWriter xmlWriter = new XmlTextWriter(infoFile.FullName, System.Text.Encoding.UTF8);
			xmlWriter.Formatting = Formatting.Indented;
			xmlWriter.Indentation = 2;
			xmlWriter.IndentChar = ' ';
			xmlDoc.WriteTo(xmlWriter);

			xmlWriter.Close();
		}
		#endregion SaveTypeInfo

		#region Save
		/// <summary>
		/// For the file store, the steps are: stop if a corrupted file is recorded, write the .inf
		/// file, read the old values, write a .$$$ temp file, compare and raise change events, then
		/// replace the .dat with the temp file. ODBC inserts or updates one row per item and raises
		/// no change events.
		/// </summary>
		public void Save(PmDataItem[] pmDataItems, string sCategory, string sType, string sUserName)
		{
			StopWatches.Instance.Reset("PmDataManager.Save");
			if (this.PmDataStorageType == PmDataStorageType.XmlFileDb)
			{
				if (CheckFileDbIntegrity && CorruptedFileNames.Count >= 1)
					return;

				ConnectToDbProxy();

				// ensure category directory
				string sDirCat = GetOrCreateDirCat( sCategory );

				// save type info
				SaveTypeInfo( sCategory, sType, sDirCat );
				TypeInfo typeInfo = MakeTypeInfo(sCategory, sType);
				StopWatches.Instance.LogLapTimeSpan("PmDataManager.Save", "010 Info");

				// Read all data values of (presumably former) existing
				// type file, so we can compare whether something changed
				FileInfo fileType = new FileInfo(sDirCat + Path.DirectorySeparatorChar.ToString() + "T" + typeInfo.ID + ".dat");
				Hashtable htOldValues = null;
				try
				{
					// A file that cannot be opened gives an IOException and counts as having no
					// old values. Parse errors come wrapped in ApplicationException and abort the
					// save.
					htOldValues = ReadValuesFromXmlFile(fileType, sCategory, sType);
					// The cache is dropped so the next Load reads the file written below.
					ClearCacheValuesFromXmlFile( sCategory, sType );
				}
				catch (IOException e)
				{
					PerformanceMonitors.Instance.AddEntry("MatrixConfig", "PmDataManager.Save.Exception: " + e.Message);
					htOldValues = new Hashtable();
				}
				StopWatches.Instance.LogLapTimeSpan("PmDataManager.Save", "020 Read");

				// Name without ".dat" --> ".$$$"
				string sFileTemp = fileType.FullName;
				// Cuts ".dat": ".../PmCfg/TMain.dat" becomes ".../PmCfg/TMain.$$$".
				sFileTemp = sFileTemp.Substring(0, sFileTemp.Length - 4);
				FileInfo fileTemp = new FileInfo(sFileTemp + ".$$$");
				try
				{
					// A temp file left by an earlier save is removed first; if that fails, the
					// error is raised and the save stops.
					if (fileTemp.Exists)
					{
						fileTemp.Delete();
					}
				}
				catch (Exception e)
				{
					ErrorHandling.Raise(e);
					return;
				}

				// Compare given with old values for change detection
				for (int i = 0; i < pmDataItems.Length; i++)
				{
					PmDataItem pmDataItem = pmDataItems[i];
					PmNode pmNode = GetPmNode(pmDataItem.PmId);
					if (!pmNode.GetDontProtocolChanges() && !ChangeProtocolSuspended)
					{
						string sPmId = pmDataItem.QualifiedPmId.ToString();
						PmDataItem pmDataItemOld = (PmDataItem)htOldValues[ sPmId ];
						for (int ii = 0; ii < pmDataItem.ArraySize; ii++)
						{
							WinFormUtils.DoEvents();

							string sNewVal = pmDataItem.GetValue(ii);
							string sOldVal = null;
							if (pmDataItemOld != null && pmDataItemOld.ArraySize > ii)
							{
								sOldVal = pmDataItemOld.GetValue(ii);
							}
							// A value counts as changed when it is new and non-empty (missing to
							// "5"), cleared (from "5" to ""), or different ("" to "x"). Missing to
							// "" is no change. An index beyond the old array size counts as
							// missing, and items that exist only in the old file are not reported.
							if ((sOldVal == null && sNewVal != null && sNewVal != "")
								|| (sOldVal != null && sOldVal != "" && sNewVal == "")
								|| (sOldVal != null && !sOldVal.Equals(sNewVal)))
							{
								// Change detected
								PmDataChange pmDataChange =
									new PmDataChange(new IsoDate(), sUserName, sPmId, sCategory, sType, ii, sOldVal == null ? "" : sOldVal, sNewVal);
								try
								{
									// A failing handler is logged and ignored, so the remaining
									// comparisons and the write still run.
									OnPmDataChanged(new PmDataChangeEventArgs(pmDataChange));
								}
								catch
								{
									PerformanceMonitors.Instance.AddEntry("MatrixConfig", "PmDataManager.Save.OnPmDataChanged.Exception");
								}
							}
						}
					}
				}
				StopWatches.Instance.LogLapTimeSpan("PmDataManager.Save", "030 Compare");

				if (FileDbFormat == enumFileDbFormat.XML)
				{
					// Save file into xml temp file
					XmlTextWriter xmlWriter = new XmlTextWriter(fileTemp.FullName, System.Text.Encoding.UTF8);
					xmlWriter.Formatting = Formatting.Indented;
					xmlWriter.Indentation = 2;
					xmlWriter.IndentChar = ' ';
					xmlWriter.WriteStartDocument();
					xmlWriter.WriteStartElement("PmDataFile");
					xmlWriter.WriteAttributeString("xmlns", "http://dordato.de/xml-schemas/PmSchema.xsd");
					WriteXmlDbTypeTree(xmlWriter, sCategory, sType, pmDataItems);
					xmlWriter.WriteEndElement();
					xmlWriter.WriteEndDocument();
					xmlWriter.Close();
				}
				else if (FileDbFormat == enumFileDbFormat.MatrixText)
				{
					// Save file into new temp file
					var hashStreamWriter = new HashingStreamWriter(fileTemp.FullName);

					// Write information
					hashStreamWriter.WriteLine("H: Format(\"MatrixText 1.0\")");
					hashStreamWriter.WriteLine("H: TimeOfCreation(\"" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + "\")");
					hashStreamWriter.WriteLine("H: Category(\"" + sCategory + "\")");
					hashStreamWriter.WriteLine("H: Type(\"" + sType + "\")");

					int jj = 0;
					foreach (PmDataItem pmDataItem in pmDataItems)
					{
						string sValueArray = Parsing.EncodeAttributeValues(pmDataItem.GetValues());
						string sPmId = pmDataItem.QualifiedPmId.ToString();
						hashStreamWriter.WriteLine("D:" + sPmId + "=" + sValueArray);

						// Hands control to the UI once every 1000 data lines.
						if (++jj % 1000 == 0)
						{
							WinFormUtils.DoEvents();
						}
					}

					if (CheckFileDbIntegrity)
					{
						// The writer's hash covers every line written before it; the reader leaves
						// out "F:" lines, so both hash the same text.
						hashStreamWriter.WriteLine("F: Hash(\"" + hashStreamWriter.GetHash() + "\")");
					}

					hashStreamWriter.Close();
				}
				else
				{
					throw new ApplicationException("Unknown FileDbFormat " + FileDbFormat.ToString());
				}
				StopWatches.Instance.LogLapTimeSpan("PmDataManager.Save", "040 Write");

				// Now that the temp file is complete, delete the former and
				// rename the temp.
				string sFileTypeNew = fileType.FullName;
				if (fileType.Exists)
				{
					try
					{
						// A failed delete is reported, but the move is still tried.
						fileType.Delete();
					}
					catch (Exception e)
					{
						ErrorHandling.Raise(e);
					}
				}
				try
				{
					// The FileInfo was created before the temp file was written; Refresh drops its
					// cached "does not exist" state, which MoveTo would otherwise act on (Mono).
					fileTemp.Refresh();
					fileTemp.MoveTo(sFileTypeNew);
				}
				catch (Exception e)
				{
					ErrorHandling.Raise(e);
				}

				DisConnectFromDbProxy();
			}
			else if (this.PmDataStorageType == PmDataStorageType.Odbc)
			{
				ConnectToDbProxy();
				IDbCommand dbCommand = _DbConnection.CreateCommand();
				foreach (PmDataItem pmDataItem in pmDataItems)
				{
					// One command is reused; clearing the parameters matters because ODBC binds
					// them by position.
					dbCommand.Parameters.Clear();
					dbCommand.CommandText =
						"SELECT ValueArray" +
						" FROM tabvalues WHERE QualifiedPmId=? AND Category=? AND Type=?";
					AddDbParameter(dbCommand, pmDataItem.QualifiedPmId.ToString());
					AddDbParameter(dbCommand, sCategory);
					AddDbParameter(dbCommand, sType);
					IDataReader dataReader = dbCommand.ExecuteReader();
					if (!dataReader.Read())
					{
						dataReader.Close();
						dbCommand.Parameters.Clear();
						dbCommand.CommandText =
							"INSERT INTO tabvalues (QualifiedPmId,Category,Type,ValueArray)" +
							" VALUES (?,?,?,?)";
						AddDbParameter(dbCommand, pmDataItem.QualifiedPmId.ToString());
						AddDbParameter(dbCommand, sCategory);
						AddDbParameter(dbCommand, sType);
						AddDbParameter(dbCommand, Parsing.EncodeAttributeValues( pmDataItem.GetValues() ));
						dbCommand.ExecuteNonQuery();
					}
					else
					{
						dataReader.Close();
						dbCommand.Parameters.Clear();
						dbCommand.CommandText =
							"UPDATE tabvalues SET ValueArray=?" +
							" WHERE QualifiedPmId=? AND Category=? AND Type=?";
						AddDbParameter(dbCommand, Parsing.EncodeAttributeValues( pmDataItem.GetValues() ));
						AddDbParameter(dbCommand, pmDataItem.QualifiedPmId.ToString());
						AddDbParameter(dbCommand, sCategory);
						AddDbParameter(dbCommand, sType);
						dbCommand.ExecuteNonQuery();
					}
				}
				DisConnectFromDbProxy();
			}
			StopWatches.Instance.LogTotalTime( "PmDataManager.Save" );							
		}
		#endregion Save

		#region MakeHash
		/// <summary>
		/// Takes the SHA1 hex string from FormsAuthentication and rotates it left by the absolute
		/// .NET hash code of that string modulo its length. With a remainder of 3, "ABCDEF..."
		/// becomes "DEF...ABC". The writer and reader both use this, so their hashes are
		/// comparable.
		/// </summary>
		internal static string MakeHash(string sText)
		{
			string sHash = FormsAuthentication.HashPasswordForStoringInConfigFile(sText, "SHA1");
			int iMod = Math.Abs(sHash.GetHashCode()) % sHash.Length;
			sHash = sHash.Substring(iMod) + sHash.Substring(0, iMod);
			return sHash;
		}
		#endregion MakeHash

		#region Event PmDataChanged
		public event PmDataChangeEventHandler PmDataChanged;

		/// <summary>
		/// Runs the handlers directly on the saving thread, unlike the other events, which go
		/// through WinFormUtils.FireEventSynchronized.
		/// </summary>
		protected virtual void OnPmDataChanged( PmDataChangeEventArgs e )
		{
			if( PmDataChanged != null )
			    PmDataChanged(this, e);
		}
		#endregion Event PmDataChanged

		#region Properties for DbConnection Object

		#region DbConnection
		public IDbConnection DbConnection
		{
			get
			{
				return _DbConnection;
			}
		}
		#endregion DbConnection

		#endregion Properties for DbConnection Object

		#region Methods for DbConnection Object

		#region AddDbParameter
		private static void AddDbParameter(IDbCommand dbCommand, object value)
		{
			IDbDataParameter dbParameter = dbCommand.CreateParameter();
			// Null becomes an empty string, so every placeholder still gets a parameter at its
			// position.
			dbParameter.Value = value ?? string.Empty;
			dbCommand.Parameters.Add(dbParameter);
		}
		#endregion AddDbParameter

		#region GetObjectDbTableNames
		public string[] GetObjectDbTableNames()
		{
			string[] sTableNames = new string[htObjectDbs.Keys.Count];
			htObjectDbs.Keys.CopyTo(sTableNames, 0);
			return sTableNames;
		}
		#endregion GetObjectDbTableNames

		#region GetObjectDbTable
		public ObjectDbTable GetObjectDbTable(string sTableName)
		{
			// Tables are stored and found under lowercased names, so the lookup ignores case.
			return (ObjectDbTable)htObjectDbs[sTableName.ToLower()];
		}
		#endregion GetObjectDbTable

		#region BeginDbTransaction
		/// <summary>
		/// No database transaction is started. ObjectDb only sets the flag, ODBC types open the
		/// connection and hold it, and "none" or "" does nothing.
		/// </summary>
		public void BeginDbTransaction(string sDbTable)
		{
			if (DbType == "ObjectDb")
			{
				bInTransaction = true;
			}
			else if (DbType != "none" && DbType != "")
			{
				_DbConnection.Open();
				bInTransaction = true;
			}
		}
		#endregion BeginDbTransaction

		#region CommitDbTransaction
		/// <summary>
		/// ObjectDb writes the table's file; ODBC types only close the connection held since
		/// BeginDbTransaction.
		/// </summary>
		public void CommitDbTransaction(string sDbTable)
		{
			if (DbType == "ObjectDb")
			{
				CreateDbTableIfNotExists(sDbTable);
				ObjectDbTable objDbTable = (ObjectDbTable)htObjectDbs[sDbTable.ToLower()];
				objDbTable.Save();
				bInTransaction = false;
			}
			else if (DbType != "none" && DbType != "")
			{
				bInTransaction = false;
				_DbConnection.Close();
			}
		}
		#endregion CommitDbTransaction

		#region CancelDbTransaction
		/// <summary>
		/// ObjectDb reloads the table from its file, dropping changes in memory. ODBC types only
		/// close the connection, and statements already run stay in effect.
		/// </summary>
		public void CancelDbTransaction(string sDbTable)
		{
			if (DbType == "ObjectDb")
			{
				CreateDbTableIfNotExists(sDbTable);
				ObjectDbTable objDbTable = (ObjectDbTable)htObjectDbs[sDbTable.ToLower()];
				objDbTable.Load();
				bInTransaction = false;
			}
			else if (DbType != "none" && DbType != "")
			{
				bInTransaction = false;
				_DbConnection.Close();
			}
		}
		#endregion CancelDbTransaction

		#region CreateDbTableIfNotExists
		/// <summary>
		/// ObjectDb tables are created once and loaded from "&lt;dir&gt;/&lt;table&gt;.zip", where
		/// dir is the main directory in file storage and otherwise BaseDir from the connection
		/// string, or "." by default. ODBC types create a table keyed by (pmid, selidx, arridx) if
		/// none exists; the table name goes into the SQL text because it cannot be a parameter.
		/// </summary>
		public void CreateDbTableIfNotExists(string sDbTable)
		{
			if (DbType == "ObjectDb")
			{
				ObjectDbTable objDbTable = (ObjectDbTable)htObjectDbs[sDbTable.ToLower()];
				if (objDbTable == null)
				{
					objDbTable = new ObjectDbTable();
					NameValueList nvlProps = new NameValueList(OdbcConnectionString);
					string sDir = nvlProps["BaseDir"] ?? ".";
					if (this.PmDataStorageType == PmDataStorageType.XmlFileDb)
					{
						sDir = _BaseDir.FullName;
					}
					else
					{
						Directory.CreateDirectory(sDir);
					}
					objDbTable.FilePath = Path.Combine(sDir, sDbTable + ".zip");
					objDbTable.Load();
					htObjectDbs[sDbTable.ToLower()] = objDbTable;
				}
			}
			else if (DbType != "none" && DbType != "")
			{
				// Outside a transaction the connection is opened and closed around this check.
				if (!bInTransaction)
				{
					_DbConnection.Open();
				}
				IDbCommand dbCommand = _DbConnection.CreateCommand();
				if (DbType == "Access")
				{
					try
					{
						// Access and MSDE test for the table with a query, and a failure means it
						// must be created; MySQL uses IF NOT EXISTS instead.
						dbCommand.CommandText = "SELECT TOP 1 val FROM " + sDbTable.ToLower() + "\n";
						IDataReader dataReader = dbCommand.ExecuteReader();
						dataReader.Close();
					}
					catch
					{
						dbCommand.CommandText =
							"CREATE TABLE " + sDbTable + " (" +
							"pmid TEXT," +
							"selidx TEXT," +
							"arridx INTEGER," +
							"val TEXT," +
							"CONSTRAINT PrimKey PRIMARY KEY (pmid,selidx,arridx));\n";
						try
						{
							dbCommand.ExecuteNonQuery();
						}
						catch (Exception e)
						{
							// On Access a failed create is only raised, while on MSDE it throws to
							// the caller.
							ErrorHandling.Raise(e);
						}
					}
				}
				else if (DbType == "MSDE")
				{
					try
					{
						dbCommand.CommandText = "SELECT TOP 1 val FROM " + sDbTable;
						IDataReader dataReader = dbCommand.ExecuteReader();
						dataReader.Close();
					}
					catch
					{
						dbCommand.CommandText =
							"CREATE TABLE " + sDbTable + " (" +
							"pmid NVARCHAR(255) NOT NULL," +
							"selidx NVARCHAR(50) NOT NULL," +
							"arridx INT NOT NULL," +
							"val TEXT NULL," +
							"PRIMARY KEY (pmid,selidx,arridx))";
						dbCommand.ExecuteNonQuery();
					}
				}
				else if (DbType == "MySQL")
				{
					dbCommand.CommandText =
						"CREATE TABLE IF NOT EXISTS " + sDbTable + " (" +
						"pmid VARCHAR(255) NOT NULL," +
						"selidx VARCHAR(50) NOT NULL," +
						"arridx INT NOT NULL," +
						"val TEXT NULL," +
						"PRIMARY KEY (pmid,selidx,arridx))";
					dbCommand.ExecuteNonQuery();
				}
				if (!bInTransaction)
				{
					_DbConnection.Close();
				}
			}
		}
		#endregion CreateDbTableIfNotExists

		#region GetDbValue
		/// <summary>
		/// Returns the value for (pmid, selector, index), or an empty string when there is no row
		/// or DbType is none.
		/// </summary>
		public string GetDbValue(string sDbTable, string sPmId, string sSelectorValue, int nIdx)
		{
			string sValue = string.Empty;
			if (DbType == "ObjectDb")
			{
				CreateDbTableIfNotExists(sDbTable);
				ObjectDbTable objDbTable = (ObjectDbTable)htObjectDbs[sDbTable.ToLower()];
				sValue = objDbTable.GetValue(sSelectorValue, sPmId, nIdx);
			}
			else if (DbType != "none" && DbType != "")
			{
				CreateDbTableIfNotExists(sDbTable);
				if (!bInTransaction)
				{
					_DbConnection.Open();
				}
				IDbCommand cmd = _DbConnection.CreateCommand();
				// Access compares the array index as number, the others as string
				object oArrIdx = DbType == "Access" ? (object)nIdx : nIdx.ToString();
				cmd.CommandText = "SELECT val FROM " + sDbTable + " WHERE pmid=? AND selidx=? AND arridx=?;";
				AddDbParameter(cmd, sPmId);
				AddDbParameter(cmd, sSelectorValue);
				AddDbParameter(cmd, oArrIdx);
				IDataReader dataReader = cmd.ExecuteReader();
				if (dataReader.Read())
				{
					sValue = dataReader.GetString(0);
				}
				dataReader.Close();
				if (!bInTransaction)
				{
					_DbConnection.Close();
				}
			}
			return sValue;
		}
		#endregion GetDbValue

		#region SetDbValue
		/// <summary>
		/// Checks whether the row exists, then inserts or updates; the index is always passed as a
		/// string here.
		/// </summary>
		public void SetDbValue(string sDbTable, string sPmId, string sSelectorValue, int nIdx, string sValue)
		{
			if (DbType == "ObjectDb")
			{
				CreateDbTableIfNotExists(sDbTable);
				ObjectDbTable objDbTable = (ObjectDbTable)htObjectDbs[sDbTable.ToLower()];
				objDbTable.SetValue(sSelectorValue, sPmId, nIdx, sValue);
			}
			else if (DbType != "none" && DbType != "")
			{
				CreateDbTableIfNotExists(sDbTable);
				if (!bInTransaction)
				{
					_DbConnection.Open();
				}
				IDbCommand cmd = _DbConnection.CreateCommand();
				cmd.CommandText =
					"SELECT val FROM " + sDbTable +
					" WHERE pmid=? AND selidx=? AND arridx=?";
				AddDbParameter(cmd, sPmId);
				AddDbParameter(cmd, sSelectorValue);
				AddDbParameter(cmd, nIdx.ToString());
				IDataReader dataReader = cmd.ExecuteReader();
				if (!dataReader.Read())
				{
					dataReader.Close();
					cmd.Parameters.Clear();
					cmd.CommandText =
						"INSERT INTO " + sDbTable + " (pmid,selidx,arridx,val)" +
						" VALUES (?,?,?,?)";
					AddDbParameter(cmd, sPmId);
					AddDbParameter(cmd, sSelectorValue);
					AddDbParameter(cmd, nIdx.ToString());
					AddDbParameter(cmd, sValue);
					cmd.ExecuteNonQuery();
				}
				else
				{
					dataReader.Close();
					cmd.Parameters.Clear();
					cmd.CommandText =
						"UPDATE " + sDbTable + " SET val=?" +
						" WHERE pmid=? AND selidx=? AND arridx=?";
					AddDbParameter(cmd, sValue);
					AddDbParameter(cmd, sPmId);
					AddDbParameter(cmd, sSelectorValue);
					AddDbParameter(cmd, nIdx.ToString());
					cmd.ExecuteNonQuery();
				}
				if (!bInTransaction)
				{
					_DbConnection.Close();
				}
			}
		}
		#endregion SetDbValue

		#region SetDbValues
		/// <summary>
		/// Writes each key of the record at index 0 under one selector. A selector with no rows
		/// gets fresh rows; otherwise each key's existing rows are updated, and a key without a row
		/// is not added. Errors go to ErrorHandling.Raise.
		/// </summary>
		public void SetDbValues(string sDbTable, string sSelectorValue, NameValueList nvlRecord)
		{
			if (DbType == "ObjectDb")
			{
				CreateDbTableIfNotExists(sDbTable);
				ObjectDbTable objDbTable = (ObjectDbTable)htObjectDbs[sDbTable.ToLower()];
				objDbTable.SetValues(sSelectorValue, nvlRecord);
			}
			else if (DbType != "none" && DbType != "")
			{
				CreateDbTableIfNotExists(sDbTable);
				IDbCommand cmd = DbConnection.CreateCommand();
				cmd.CommandText = "SELECT DISTINCT pmid FROM " + sDbTable + " WHERE selidx=?";
				AddDbParameter(cmd, sSelectorValue);
				try
				{
					IDataReader dataReader = cmd.ExecuteReader();
					if (!dataReader.Read())
					{
						dataReader.Close();
						cmd.Parameters.Clear();
						if (DbType == "Access")
						{
							// Access runs one single-row INSERT per key, resetting the parameters
							// each time.
							StringBuilder sbTemp = new StringBuilder();
							string sCmdPartTemp = "INSERT INTO " + sDbTable + " (pmid,selidx,arridx,val) VALUES ";
							foreach (string sPmId in nvlRecord.AllKeys)
							{
								string sValue = nvlRecord[sPmId];
								sbTemp.Append(sCmdPartTemp);
								sbTemp.Append("(?,?,'0',?);\n");
								cmd.Parameters.Clear();
								AddDbParameter(cmd, sPmId);
								AddDbParameter(cmd, sSelectorValue);
								AddDbParameter(cmd, sValue);
								cmd.CommandText = sbTemp.ToString();
								cmd.ExecuteNonQuery();
								sbTemp.Length = 0;
							}
						}
						else if (DbType == "MSDE")
						{
							StringBuilder sbTemp = new StringBuilder();
							string sCmdPartTemp = "INSERT INTO " + sDbTable + " (pmid,selidx,arridx,val) VALUES ";
							foreach (string sPmId in nvlRecord.AllKeys)
							{
								string sValue = nvlRecord[sPmId];
								sbTemp.Append(sCmdPartTemp);
								// MSDE gets all INSERTs as one batch, with three parameters per
								// key in statement order.
								sbTemp.Append("(?,?,'0',?);");
								AddDbParameter(cmd, sPmId);
								AddDbParameter(cmd, sSelectorValue);
								AddDbParameter(cmd, sValue);
							}
							cmd.CommandText = sbTemp.ToString();
							cmd.ExecuteNonQuery();
						}
						else if (DbType == "MySQL")
						{
							StringBuilder sbTemp = new StringBuilder();
							sbTemp.Append("INSERT INTO " + sDbTable + " (pmid,selidx,arridx,val) VALUES ");
							foreach (string sPmId in nvlRecord.AllKeys)
							{
								string sValue = nvlRecord[sPmId];
								sbTemp.Append("(?,?,'0',?),");
								AddDbParameter(cmd, sPmId);
								AddDbParameter(cmd, sSelectorValue);
								AddDbParameter(cmd, sValue);
							}
							// Drops the trailing comma: "(?,?,'0',?),(?,?,'0',?)," ends with the
							// last ")".
							sbTemp.Remove(sbTemp.Length - 1, 1);
							cmd.CommandText = sbTemp.ToString();
							cmd.ExecuteNonQuery();
						}
					}
					else
					{
						dataReader.Close();
						foreach (string sPmId in nvlRecord.AllKeys)
						{
							string sValue = nvlRecord[sPmId];
							cmd.Parameters.Clear();
							cmd.CommandText =
								"UPDATE " + sDbTable + " SET arridx='0',val=?" +
								" WHERE selidx=? AND pmid=?";
							AddDbParameter(cmd, sValue);
							AddDbParameter(cmd, sSelectorValue);
							AddDbParameter(cmd, sPmId);
							cmd.ExecuteNonQuery();
						}
					}
				}
				catch (Exception e)
				{
					ErrorHandling.Raise(e);
				}
			}
		}
		#endregion SetDbValues
		
		#region DeleteDbSelectorValue
		/// <summary>
		/// Removes every row of the selector, whatever its pmid or index.
		/// </summary>
		public void DeleteDbSelectorValue(string sDbTable, string sSelectorValue)
		{
			if (DbType == "ObjectDb")
			{
				CreateDbTableIfNotExists(sDbTable);
				ObjectDbTable objDbTable = (ObjectDbTable)htObjectDbs[sDbTable.ToLower()];
				objDbTable.DeleteSelectorValue(sSelectorValue);
			}
			else if (DbType != "none" && DbType != "")
			{
				CreateDbTableIfNotExists(sDbTable);
				if (!bInTransaction)
				{
					_DbConnection.Open();
				}
				IDbCommand dbCommand = _DbConnection.CreateCommand();
				dbCommand.CommandText = "DELETE FROM " + sDbTable + " WHERE selidx=?";
				AddDbParameter(dbCommand, sSelectorValue);
				dbCommand.ExecuteNonQuery();
				if (!bInTransaction)
				{
					_DbConnection.Close();
				}
			}
		}
		#endregion DeleteDbSelectorValue

		#region RenameDbSelectorValue
		/// <summary>
		/// Moves every row of the old selector to the new name; rows already under the new name are
		/// kept.
		/// </summary>
		public void RenameDbSelectorValue(string sDbTable, string sOldSelectorValue, string sNewSelectorValue)
		{
			if (DbType == "ObjectDb")
			{
				CreateDbTableIfNotExists(sDbTable);
				ObjectDbTable objDbTable = (ObjectDbTable)htObjectDbs[sDbTable.ToLower()];
				objDbTable.RenameSelectorValue(sOldSelectorValue, sNewSelectorValue);
			}
			else if (DbType != "none" && DbType != "")
			{
				CreateDbTableIfNotExists(sDbTable);
				if (!bInTransaction)
				{
					_DbConnection.Open();
				}
				IDbCommand dbCommand = _DbConnection.CreateCommand();
				dbCommand.CommandText =
					"UPDATE " + sDbTable +
					" SET selidx=? WHERE selidx=?";
				AddDbParameter(dbCommand, sNewSelectorValue);
				AddDbParameter(dbCommand, sOldSelectorValue);
				dbCommand.ExecuteNonQuery();
				if (!bInTransaction)
				{
					_DbConnection.Close();
				}
			}
		}
		#endregion RenameDbSelectorValue

		#region GetDbSelectorValues
		/// <summary>
		/// Distinct selectors of the table; empty when DbType is none or "".
		/// </summary>
		public string[] GetDbSelectorValues(string sDbTable)
		{
			if (DbType == "ObjectDb")
			{
				CreateDbTableIfNotExists(sDbTable);
				ObjectDbTable objDbTable = (ObjectDbTable)htObjectDbs[sDbTable.ToLower()];
				return objDbTable.GetSelectorValues();
			}
			else
			{
				ArrayList alSelectorValues = new ArrayList();
				if (DbType != "none" && DbType != "")
				{
					CreateDbTableIfNotExists(sDbTable);
					if (!bInTransaction)
					{
						_DbConnection.Open();
					}
					IDbCommand dbCommand = _DbConnection.CreateCommand();
					dbCommand.CommandText = "SELECT DISTINCT selidx FROM " + sDbTable;
					IDataReader dataReader = dbCommand.ExecuteReader();
					while (dataReader.Read())
					{
						alSelectorValues.Add(dataReader.GetString(0));
					}
					dataReader.Close();
					if (!bInTransaction)
					{
						_DbConnection.Close();
					}
				}
				string[] sSelectorValues = new string[alSelectorValues.Count];
				alSelectorValues.CopyTo(sSelectorValues);
				return sSelectorValues;
			}
		}
		#endregion GetDbSelectorValues
		
		#region SearchSelectorsForValue
		/// <summary>
		/// The table comes from the model node named by the selector. The pattern goes to LIKE as
		/// given, so callers supply wildcards such as "%abc%". A node without a table throws.
		/// </summary>
		public string[] SearchSelectorsForValue(string sSelectorName, string sPmId, string sSearchPattern)
		{
			PmNode pmNodeLocationData = this.PmNodeDataModel.GetChildNode(sSelectorName);
			string sDbTable = pmNodeLocationData.GetDbTable();
			if (sDbTable != null && sDbTable != "")
			{
				if (DbType == "ObjectDb")
				{
					CreateDbTableIfNotExists(sDbTable);
					ObjectDbTable objDbTable = (ObjectDbTable)htObjectDbs[sDbTable.ToLower()];
					return objDbTable.SearchSelectorsForValue(sPmId, sSearchPattern);
				}
				else
				{
					ArrayList alSelectorValues = new ArrayList();
					if (DbType != "none" && DbType != "")
					{
						CreateDbTableIfNotExists(sDbTable);
						if (!bInTransaction)
						{
							_DbConnection.Open();
						}
						IDbCommand dbCommand = _DbConnection.CreateCommand();
						dbCommand.CommandText =
							"SELECT DISTINCT selidx FROM " + sDbTable +
							" WHERE pmid=? AND val LIKE ?";
						AddDbParameter(dbCommand, sPmId);
						AddDbParameter(dbCommand, sSearchPattern);
						IDataReader dataReader = dbCommand.ExecuteReader();
						while (dataReader.Read())
						{
							alSelectorValues.Add(dataReader.GetString(0));
						}
						dataReader.Close();
						if (!bInTransaction)
						{
							_DbConnection.Close();
						}
					}
					string[] sSelectorValues = new string[alSelectorValues.Count];
					alSelectorValues.CopyTo(sSelectorValues);
					return sSelectorValues;
				}
			}
			throw new NotSupportedException("PmDataManager.SearchSelectorsForValue(): No database table for '" + sSelectorName + "'.");
		}
		#endregion SearchSelectorsForValue
		#endregion  Methods for DbConnection Object

		#region GetFunctionStringFromPmDataChange

		/// <summary>
		/// Function order: Time (only when requested), User, Cat, Type, PmId with the index as a
		/// second argument, OldVal, NewVal.
		/// </summary>
		public static FunctionList GetFunctionListFromPmDataChange(PmDataChange pmDataChange, bool bWithTime)
		{
			var functions = new List<Function>();
			if (bWithTime)
			{
				functions.Add(new Function("Time", pmDataChange.Time.ToString()));
			}
			functions.Add(new Function("User", pmDataChange.User));
			functions.Add(new Function("Cat", pmDataChange.Cat));
			functions.Add(new Function("Type", pmDataChange.Type));
			functions.Add(new Function("PmId", new string[] { pmDataChange.PmId, pmDataChange.Idx.ToString() }));
			functions.Add(new Function("OldVal", pmDataChange.OldVal));
			functions.Add(new Function("NewVal", pmDataChange.NewVal));
			return new FunctionList(functions.ToArray());
		}

		public static string GetFunctionStringFromPmDataChange(PmDataChange pmDataChange, bool bWithoutTime)
		{
			// The flag is passed on unchanged, so true includes the Time function.
			return GetFunctionListFromPmDataChange(pmDataChange, bWithoutTime).ToString();
		}
		#endregion GetFunctionStringFromPmDataChange

		#region GetPmDataChangeFromFunctionString

		public static PmDataChange GetPmDataChangeFromFunctionString(string sFunctionStringWithoutTime, IsoDate dtTime)
		{
			// The time is added in the same "yyyy-MM-dd HH:mm:ss.fff" form that Save uses for
			// headers, and the result is parsed as usual.
			Function fnc = new Function("Time", dtTime.DateTime.ToString("yyyy-MM-dd HH:mm:ss.fff"));
			string sFunctionStringWithTime = Function.AddFunctionToString(fnc, sFunctionStringWithoutTime);

			return GetPmDataChangeFromFunctionString(sFunctionStringWithTime);
		}
		/// <summary>
		/// Reads the functions by name and ignores unknown ones. A missing part keeps its default
		/// ("" or index 0, and a null time), and a repeated name overwrites the earlier value.
		/// </summary>
		public static PmDataChange GetPmDataChangeFromFunctionString(string sFunctionStringWithTime)
		{
			Function[] functions = Function.GetFunctionsFromStringFilteredByName(sFunctionStringWithTime, "", false);
			string user = "";
			IsoDate dateTime = null;
			string cat = "";
			string type = "";
			string pmId = "";
			int idx = 0;
			string oldVal = "";
			string newVal = "";
			for (int jj = 0; jj < functions.Length; jj++)
			{
				switch (functions[jj].Name)
				{
					case "User":
						user = functions[jj].Arguments[0];
						break;
					case "Time":
						string sDate = functions[jj].Arguments[0];
						dateTime = new IsoDate(sDate);
						break;
					case "Cat":
						cat = functions[jj].Arguments[0];
						break;
					case "Type":
						type = functions[jj].Arguments[0];
						break;
					case "PmId":
						pmId = functions[jj].Arguments[0];
						string sIdx = functions[jj].Arguments[1];
						try
						{
							// An index that does not convert is logged and rethrown with the bad
							// text in the message.
							idx = PmConversion.ToInt(sIdx);
						}
						catch (Exception e)
						{
							PerformanceMonitors.Instance.AddEntry("MatrixConfig", "PmDataManager.GetPmDataChangeFromFunctionString.Exception: " + e.Message);
							throw new ApplicationException("PmDataManager.GetPmDataChangeFromFunctionString: Error: " + sIdx + " does NotFiniteNumberException represent an interger!", e.InnerException);
						}
						break;
					case "OldVal":
						oldVal = functions[jj].Arguments[0];
						break;
					case "NewVal":
						newVal = functions[jj].Arguments[0];
						break;
				}
			}
			PmDataChange pmDataChange = new PmDataChange(dateTime, user, pmId, cat, type, idx, oldVal, newVal);
			return pmDataChange;
		}
		#endregion GetPmDataChangeFromFunctionString

		#region Event CategoryDataCreated
		public event StringEventHandler CategoryDataCreated;

		protected virtual void OnCategoryDataCreated(StringEventArgs e)
		{
			// Handlers are called through WinFormUtils.FireEventSynchronized rather than directly.
			WinFormUtils.FireEventSynchronized(CategoryDataCreated, this, e);
		}
		#endregion Event CategoryDataCreated

		#region Event UnknownPmDataValueLoaded
		public event UnknownPmDataLoadedEventHandler UnknownPmDataValueLoaded;

		protected virtual void OnUnknownPmDataValueLoaded(UnknownPmDataLoadedEventArgs e)
		{
			WinFormUtils.FireEventSynchronized(UnknownPmDataValueLoaded, this, e);
		}
		#endregion Event UnknownPmDataValueLoaded

		#region Event DeprecatedPmDataValueLoaded
		public event PmDataEventHandler DeprecatedPmDataValueLoaded;

		protected virtual void OnDeprecatedPmDataValueLoaded(PmDataEventArgs e)
		{
			WinFormUtils.FireEventSynchronized(DeprecatedPmDataValueLoaded, this, e);
		}
		#endregion Event DeprecatedPmDataValueLoaded

		#region Types & classes
		/// <summary>
		/// Writes UTF-8 text, replacing any existing file. It collects the written lines for
		/// hashing only while CheckFileDbIntegrity is true, so the hash covers only lines written
		/// while the flag was on.
		/// </summary>
		internal class HashingStreamWriter
		{
			TextWriter TextWriter;
			readonly StringBuilder Text = new StringBuilder();

			public HashingStreamWriter(string sFilePath)
			{
				TextWriter = new StreamWriter(sFilePath, false, Encoding.UTF8);
			}

			public void WriteLine( string sLine )
			{
				if (CheckFileDbIntegrity)
				{
					// AppendLine adds the same newline in the writer and the reader, so the hash
					// does not depend on the line endings in the file.
					Text.AppendLine(sLine);
				}
				TextWriter.WriteLine(sLine);
			}

			public string GetHash()
			{
				return MakeHash(Text.ToString());
			}

			public void Close()
			{
				TextWriter.Close();
			}
		}

		internal class HashingStreamReader
		{
			StreamReader StreamReader;
			readonly StringBuilder Text = new StringBuilder();

			public HashingStreamReader(Stream stream)
			{
				StreamReader = new StreamReader(stream, Encoding.UTF8);
			}

			/// <summary>
			/// Lines are returned unchanged; only non-"F:" lines are recorded for the hash, so the
			/// hash line does not hash itself.
			/// </summary>
			public string ReadLine()
			{
				string sLine = StreamReader.ReadLine();
				if (CheckFileDbIntegrity && sLine != null)
				{
					// Ist es der Hash selbst?
					if (!sLine.StartsWith("F:"))
					{
						Text.AppendLine(sLine);
					}
				}
				return sLine;
			}

			public string GetHash()
			{
				return MakeHash(Text.ToString());
			}
		}
		#endregion Types & classes

		#region Special type
		/// <summary>
		/// One entry per category from TryReadMatrixTextStream; Type is the first type read for
		/// that category, and PmDataItems holds the items of all its type blocks.
		/// </summary>
		public class TypeAndPmDataItems
		{
			public string Type;
			public PmDataItem[] PmDataItems;
		}
		#endregion Special type
	}
}
