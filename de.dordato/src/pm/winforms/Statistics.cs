/*
 * Counts PVI traffic and errors for one PviCom. Send and receive counters are public fields, while
 * setError tallies hits per error number, keeps the most recent distinct objects with errors and
 * then raises ErrorOccurred. The tallies, the object list and the clearing of all counters share a
 * lock on this instance, and the event is raised after that lock is released.
 */
namespace de.dordato.pm.winforms
{
	//------------------------------------------------------------------------------
	public class Statistics
	{
		// Statistics
		private PviCom pviCom;
		public int nPviSendCnt = 0;
		public int nPviSendErrCnt = 0;
		public int nPviRecvCnt = 0;
		public int nPviRecvErrCnt = 0;
		private System.Collections.Hashtable htErrorNumberHits = new System.Collections.Hashtable();
		private System.Collections.ArrayList vErrorPviObjectList = new System.Collections.ArrayList();

		//--------------------------------------------------------------------------
		public Statistics(PviCom pviCom)
		{
			this.pviCom = pviCom;
		}
		//--------------------------------------------------------------------------
		public int PviObjectCnt
		{
			get
			{
				return pviCom.nPviObjectCnt;
			}
		}
		//--------------------------------------------------------------------------
		// Event: ErrorOccured
		public event de.dordato.util.StringEventHandler ErrorOccurred;
		//--------------------------------------------------------------------------
		protected virtual void OnErrorOccurred(de.dordato.util.StringEventArgs e)
		{
			de.dordato.winforms.WinFormUtils.FireEventSynchronizedIgnoreExceptions(this.ErrorOccurred, this, e);
		}
		//--------------------------------------------------------------------------
		internal void setError(int nErr, PviObject pviObject)
		{
			lock(this)
			{
				int nNr = nErr;
				// The first hit of an error number creates its entry at 0 before the increment, so
				// its count becomes 1.
				if (htErrorNumberHits[nNr] == null)
					htErrorNumberHits[nNr] = (int) 0;
				int nErrors = (int) htErrorNumberHits[nNr];
				nErrors ++;
				int nMaxObject = 100;
				htErrorNumberHits[nNr] = nErrors;
				// New objects go to the front and the list is cut back to 100, dropping the
				// oldest; an object already listed keeps its place.
				if (!vErrorPviObjectList.Contains(pviObject))
				{
					vErrorPviObjectList.Insert(0, pviObject);
					if (vErrorPviObjectList.Count > nMaxObject)
						vErrorPviObjectList.RemoveRange(nMaxObject, vErrorPviObjectList.Count - nMaxObject);
				}
			}
			OnErrorOccurred(new de.dordato.util.StringEventArgs("Error " + nErr.ToString() +
				" " + pviObject.ToString()));
		}
		//--------------------------------------------------------------------------
		public int[, ] getErrorHitlist(int nLength)
		{
			lock(this)
			{
				// The result always has nLength rows, sorted by error number ascending rather than
				// by hit count, with unused rows left 0. Example: hits {5:2, 3:7} with nLength 3
				// give [3,7], [5,2], [0,0].
				int[, ] ret = new int[ nLength, 2];
				int[] nKeys = new int[htErrorNumberHits.Count];
				int[] nVals = new int[htErrorNumberHits.Count];
				// Keys and values of one Hashtable enumerate in matching order, so the pairs line
				// up before the sort.
				htErrorNumberHits.Keys.CopyTo(nKeys, 0);
				htErrorNumberHits.Values.CopyTo(nVals, 0);
				System.Array.Sort(nKeys, nVals);
				for (int i = 0; i < htErrorNumberHits.Count && i < nLength; i++)
				{
					ret[i, 0] = nKeys[i];
					ret[i, 1] = nVals[i];
				}
				return ret;
			}
		}
		//--------------------------------------------------------------------------
		public void clearStatistics()
		{
			lock(this)
			{
				htErrorNumberHits.Clear();
				vErrorPviObjectList.Clear();
				nPviRecvCnt = 0;
				nPviRecvErrCnt = 0;
				nPviSendCnt = 0;			
				nPviSendErrCnt = 0;
			}
		}
		//--------------------------------------------------------------------------
		public PviObject[] getErrorPviObjectList()
		{
			lock(this)
			{
				PviObject[] ret = new PviObject[vErrorPviObjectList.Count];
				vErrorPviObjectList.CopyTo(ret);
				return ret;
			}
		}
  	}
}
