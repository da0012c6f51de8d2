/*
 * Keeps records in memory, each keyed by a selector value and holding a NameValueList of PM ID to
 * value, and persists the whole table as one zip file. Load replaces the table from FilePath, and
 * Save writes it back only after a change has marked it dirty; both record their duration under a
 * named statistic. SetValue and GetValue build indexed keys the same way, so values written by one
 * are found by the other. FilePath must be set before Load or Save.
 */
using System;
using System.Collections;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.IO;

using de.dordato.pm.core;
using ICSharpCode.SharpZipLib.Zip;
using System.Text.RegularExpressions;
using de.dordato.util;

namespace de.dordato.pm.core
{
	public class ObjectDbTable
	{
		private string _FilePath = "";
		IFormatter formatter = new BinaryFormatter();
		Hashtable htRecords = new Hashtable(); // Structure: Keys: record name (e.g. C_PM_VTbl), each pointing to => NameValueList, with key=PM ID => value = PM value
		/// <summary>
		/// Starts true so a newly created table is written on its first Save even with no changes;
		/// Load and Save clear it and each mutation sets it.
		/// </summary>
		private bool bDirty = true;

		public ObjectDbTable()
		{
		}

		public string FilePath
		{
			get
			{
				return _FilePath;
			}
			set
			{
				if (value != _FilePath)
				{
					_FilePath = value;
				}
			}
		}

		public bool IsDirty()
		{
			return bDirty;
		}

		public void Save()
		{
			if (bDirty)
			{
				de.dordato.util.StopWatch sw = new de.dordato.util.StopWatch();

				FileStream fs = new FileStream(FilePath, FileMode.Create, FileAccess.Write, FileShare.None);
				ZipOutputStream zs = new ZipOutputStream(fs);
				// The whole Hashtable goes into the single entry "data.bin", so every save
				// rewrites the file in full.
				ZipEntry ze = new ZipEntry("data.bin");
				zs.PutNextEntry(ze);
				formatter.Serialize(zs, htRecords);
				zs.Close();

				StatisticalValues.Instance["ObjectDb.Save"].AddValue(sw.MillisecondsSinceCreation);

				bDirty = false;
			}
		}

		public void Load()
		{
			de.dordato.util.StopWatch sw = new de.dordato.util.StopWatch();

			// OpenOrCreate creates a missing file empty; deserializing it then throws, and the
			// catch leaves an empty table.
			FileStream fs = new FileStream(FilePath, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None);
			try
			{
				ZipInputStream zs = new ZipInputStream(fs);
				ZipEntry ze = zs.GetNextEntry();
				object o = formatter.Deserialize(zs);
				// If the stream holds something other than a Hashtable, the table held before the
				// call is kept.
				if (o is Hashtable)
				{
					htRecords = (Hashtable)o;
				}
			}
			catch (Exception)
			{
				// on error we just start over with an empty table
				htRecords = new Hashtable();
			}
			fs.Close();

			StatisticalValues.Instance["ObjectDb.Load"].AddValue(sw.MillisecondsSinceCreation);

			bDirty = false;
		}

		public string[] GetSelectorValues()
		{
			string[] sa = new string[htRecords.Keys.Count];
			htRecords.Keys.CopyTo(sa, 0);
			return sa;
		}

		/// <summary>
		/// Search <b>all</b> Selectors for a PmId for a regex
		/// </summary>
		/// <param name="sPmId"></param>
		/// <param name="sSearchPattern"></param>
		/// <returns></returns>
		public string[] SearchSelectorsForValue(string sPmId, string sSearchPattern)
		{
			ArrayList al = new ArrayList();
			// Selector keys come back in Hashtable enumeration order, which is not sorted.
			foreach (string sKey in htRecords.Keys)
			{
				NameValueList nvlRecord = (NameValueList)htRecords[sKey];
				string sValue = nvlRecord[sPmId];
				// Records without this PM ID are skipped and never matched against the pattern.
				if (sValue != null)
				{
					if (Regex.IsMatch(sValue, sSearchPattern))
					{
						al.Add(sKey);
					}
				}
			}
			string[] sa = new string[al.Count];
			al.CopyTo(sa);
			return sa;
		}

		public void DeleteSelectorValue(string sSelectorValue)
		{
			htRecords.Remove(sSelectorValue);
			bDirty = true;
		}

		public void RenameSelectorValue(string sOldSelectorValue, string sNewSelectorValue)
		{
			// An unknown old name changes nothing and leaves the dirty flag as it was; an existing
			// record under the new name is overwritten.
			NameValueList nvlRecord = (NameValueList)htRecords[sOldSelectorValue];
			if (nvlRecord != null)
			{
				htRecords.Remove(sOldSelectorValue);
				htRecords[sNewSelectorValue] = nvlRecord;
				bDirty = true;
			}
		}

		public void SetValue(string sSelectorValue, string sPmId, int nIdx, string sValue)
		{
			NameValueList nvlRecord = (NameValueList)htRecords[sSelectorValue];
			if (nvlRecord == null)
			{
				nvlRecord = new NameValueList();
				htRecords[sSelectorValue] = nvlRecord;
			}
			// An index above zero stores under "id[n]", e.g. SetValue("S", "P", 2, "v") writes key
			// "P[2]"; zero or a negative index writes plain "P".
			if (nIdx > 0)
			{
				nvlRecord[sPmId + "[" + nIdx.ToString() + "]"] = sValue;
			}
			else
			{
				nvlRecord[sPmId] = sValue;
			}
			bDirty = true;
		}

		public void SetValues(string sSelectorValue, NameValueList nvlRecord)
		{
			htRecords[sSelectorValue] = nvlRecord;
			bDirty = true;
		}

		public string GetValue(string sSelectorValue, string sPmId, int nIdx)
		{
			NameValueList nvlRecord = (NameValueList)htRecords[sSelectorValue];
			if (nvlRecord != null)
			{
				if (nIdx > 0)
				{
					return nvlRecord[sPmId + "[" + nIdx.ToString() + "]"];
				}
				else
				{
					return nvlRecord[sPmId];
				}						
			}
			// An unknown selector yields null rather than an exception.
			return null;
		}

	}
}
