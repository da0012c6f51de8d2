/*
 * Picks which backup files to delete so that at most nMaxFiles remain. It keeps the
 * nMinRecentFiles newest files and drops every file older than the retention span. It then thins
 * the rest so that the survivors spread over the logarithm of their age. Each name's date is read
 * from the text before its first underscore and turned into an age. Each round takes the fullest
 * bin of a log-age histogram and removes the file with the smallest gaps to its neighbours, and
 * calcDistance recomputes those gaps after every removal.
 */
using System;
using System.Collections.Generic;


namespace de.dordato.util
{
	public class BackupFile
	{
		/// <summary>
		/// Age of the backup at currentTime, in ticks.
		/// </summary>
		private double dTicks;
		private double dLogOfTicks;
		/// <summary>
		/// Sum of the left and right gaps; within the chosen bin, the file with the smallest sum is
		/// the one deleted.
		/// </summary>
		private double dDistance;
		private double dDistanceR;
		private double dDistanceL;
		private IsoDate id;
		private string sName;

		private BackupFile(string _sName, IsoDate _id, DateTime currentTime)
		{
			sName		= _sName;
			id			= _id;
			dTicks		= currentTime.Ticks - id.DateTime.Ticks;
			dLogOfTicks = System.Math.Log10(this.dTicks);
		}

		/// <summary>
		/// Sets each entry's left gap to the next older entry's age minus its own; the oldest
		/// entry's left gap is its whole age. The right gap is its own age minus the next newer
		/// entry's; for the newest entry it is the retention span minus its age. This assumes sa
		/// runs from oldest to newest. With fewer than two entries nothing changes and it returns
		/// false.
		/// </summary>
		private static bool calcDistance(ref Dictionary<string, BackupFile> dict, List<string> sa, TimeSpan retentionTimeSpan)
		{
			if (sa.Count > 1)
			{
				for(int i = 0; i < sa.Count; i ++)
				{
					if (i == 0)
					{
						dict[sa[i]].dDistanceL = dict[sa[i]].Ticks;
					}
					else
					{
						dict[sa[i]].dDistanceL = dict[sa[i-1]].Ticks - dict[sa[i]].Ticks;
					}
					if (i == sa.Count - 1)
					{
						dict[sa[i]].dDistanceR = retentionTimeSpan.Ticks - dict[sa[i]].Ticks;
					}
					else
					{
						dict[sa[i]].dDistanceR = dict[sa[i]].Ticks - dict[sa[i+1]].Ticks;
					}
					dict[sa[i]].dDistance = dict[sa[i]].dDistanceL + dict[sa[i]].dDistanceR;
				}
				return true;
			}
			else
			{
				return false;
			}
		}
	
		private double Ticks
		{
			get
            {
                return this.dTicks;
            }
		}

		private double LogOfTicks
		{
			get
            {
                return this.dLogOfTicks;
            }
		}


		public static string[] GetFilesToDelete(string[] saBackupFileNames, int nMinRecentFiles, int nMaxFiles, TimeSpan retentionTimeSpan, DateTime currentTime)
		{
			List<string> lstTF = new List<string>();

			// Later steps treat index 0 as the oldest file and the last index as the newest, so
			// this relies on the names sorting in date order.
			Array.Sort(saBackupFileNames);
			List<string> sa = new List<string>();
			for(int i = 0; i < saBackupFileNames.Length; i ++)
			{
				sa.Add(saBackupFileNames[i]);
			}
			if (nMinRecentFiles > nMaxFiles)
			{
				throw new System.ApplicationException("nMinRecentFiles is bigger than nMaxFiles.");
			}
			Dictionary<string, BackupFile> dict = new Dictionary<string, BackupFile>();
			foreach(string s in sa)
			{
				int nPos = s.IndexOf('_');
				if (nPos < 0)
				{
					throw new System.ApplicationException("Filename must contain an underscore: " + s);
				}
				string sT = s.Substring(0, nPos);
				BackupFile bakF   	= new BackupFile(s, new IsoDate(sT), currentTime);
				dict[s]			= bakF;
			}

			// Nothing is deleted when the count is already within nMaxFiles.
			if (sa.Count <= nMaxFiles)
			{
				// do nothing  
				lstTF.Clear();
			}
			else
			{
				int nRemainingFiles = dict.Count;
				// if minimum number of files is given then discard the most recent ones
				if (nMinRecentFiles > 0)
				{
					// Drops the nMinRecentFiles newest entries from both lists so they are always
					// kept. Since count > nMaxFiles >= nMinRecentFiles, the index stays in range.
					for(int i = nRemainingFiles-1; i > nRemainingFiles-1-nMinRecentFiles; i --)
					{
						dict.Remove(sa[i]);
						sa.Remove(sa[i]);
					}
				}
				nRemainingFiles = dict.Count;
				for(int i = nRemainingFiles-1; i >= 0; i --)
				{
					// Files older than the retention span are deleted outright, whatever the
					// count.
					if (dict[sa[i]].Ticks > retentionTimeSpan.Ticks)
					{
						dict.Remove(sa[i]);
						lstTF.Add(sa[i]);
						sa.Remove(sa[i]);
					}
				}
				// Slots left for the thinned files; this is also the number of histogram bins,
				// capped at the number of files left.
				int n = nMaxFiles - nMinRecentFiles;
				if (dict.Count < n)
				{
					n = dict.Count;
				}
				if (n != 0)
				{
					double[,] da = new double[n, 2];
					double dMinTicks;
					double dMaxTicks;
					double d;
					// Number of files to remove by thinning. For example, with 10 files, nMaxFiles
					// 5, nMinRecentFiles 2 and none expired, 8 remain, n = 3 and nN = 5, leaving 3
					// + 2 = 5 files. A zero or negative value skips the loop.
					int nN 		= dict.Count - (nMaxFiles - nMinRecentFiles);
					dMinTicks	= dict[sa[sa.Count - 1]].LogOfTicks;
					dMaxTicks	= (dict[sa[0]].LogOfTicks);
					// Bins split log10 of age evenly. If the newest file's log is 2, the oldest's
					// is 5 and n is 3, then d = 1 and the lower edges are 2, 3 and 4; column 1
					// counts the files in each bin.
					d 			= (dMaxTicks - dMinTicks)/n;
					da[0, 0]	= dMinTicks;
					for(int i = 1; i < n; i ++)
					{
						da[i, 0] = da[i-1, 0] + d;
						for (int j = 0; j < sa.Count; j ++)
						{
							if (dict[sa[j]].LogOfTicks >= da[i-1, 0] && dict[sa[j]].LogOfTicks < da[i, 0])
							{
								da[i - 1, 1] ++;
							}
							else
							{
								if (i == n-1 && dict[sa[j]].LogOfTicks > da[i, 0])
								{
									da[i, 1] ++;
								}
							}
						}
					}
					calcDistance(ref dict, sa, retentionTimeSpan);
					for(int k = 0; k < nN; k ++)
					{
						double dd 	= da[0, 0];
						double dd2 	= da[0, 1];
						// Finds the fullest bin; on a tie, the first (newest) bin wins.
						for (int ii = 1; ii < (da.Length/2); ii ++)
						{
							if (dd2 < da[ii, 1])
							{
								dd = da[ii, 0];
								dd2 = da[ii, 1];
							}
						}
						int nn = 0;
						// Walks from the newest end to the first file at or above the bin's lower
						// edge, and takes the dd2 files ending there as the bin's members.
						for (int j = sa.Count - 1; j >= 0; j --)
						{
							if (dict[sa[j]].LogOfTicks >= dd)
							{
								nn = j + 1 - (int)dd2;
								break;
							}
						}
						int nnn 			= nn;
						double dblDistance 	= dict[sa[nn]].dDistance;
						for (int j = nn + 1; j < dd2 + nn; j ++)
						{
							if (dblDistance > dict[sa[j]].dDistance)
							{
								dblDistance 	= dict[sa[j]].dDistance;
								nnn 			= j;
							}
						}
						// Removes the member with the smallest neighbour gaps, lowers that bin's
						// count and recomputes the gaps for the next round.
						dict.Remove(sa[nnn]);
						lstTF.Add(sa[nnn]); 
						sa.Remove(sa[nnn]); 
						for(int i = 0; i < (da.Length/2); i ++)
						{
							if (da[i, 0] == dd)
							{
								da[i, 1] --;
								break;
							}
						}
						calcDistance(ref dict, sa, retentionTimeSpan);
					}
				}
			}
			lstTF.Sort();
			return lstTF.ToArray();
		}
	}
}
