using System;

namespace de.dordato.pm.core
{
	/// <summary>
	/// Where a PmDataManager keeps its values: XmlFileDb writes one file per category and type
	/// below the FileDB directory, Odbc stores them in the table "tabvalues" of an ODBC database.
	/// </summary>
	public enum PmDataStorageType
	{
		XmlFileDb,
		Odbc
	}
}
