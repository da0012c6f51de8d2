using System;
using System.Collections.Generic;

namespace de.dordato.pm.core
{
	/// <summary>
	/// Registry of the named PmDataManagers and the PmDataViewports built on them. Views that
	/// name the same viewport share it (PmDataView.InitDistributed), so their edits reach each
	/// other through the viewport's clients.
	/// </summary>
	public class PmFactory : MarshalByRefObject
	{
		private readonly Dictionary<string, PmDataManager> htPmDataManagersByName = new Dictionary<string, PmDataManager>();
		private readonly Dictionary<string, PmDataViewport> htPmDataViewportsByName = new Dictionary<string, PmDataViewport>();

		public PmFactory()
		{
		}

		/// <summary>
		/// Registers the manager under the name; a manager already registered under it is
		/// replaced.
		/// </summary>
		public void AddPmDataManager(string sPmDataManagerName, PmDataManager pmDataManager)
		{
			lock (this)
			{
				htPmDataManagersByName[sPmDataManagerName] = pmDataManager;
			}
		}

		/// <summary>
		/// Creates a viewport on the named manager and registers it under the viewport name,
		/// replacing one of the same name. Callers pass "" as the third argument; no service of
		/// that kind exists in this tree, so it is not used.
		/// </summary>
		public PmDataViewport CreatePmDataViewport(string sPmDataViewportName, string sPmDataManagerName, string sServiceName)
		{
			PmDataManager pmDataManager;
			lock (this)
			{
				if (!htPmDataManagersByName.TryGetValue(sPmDataManagerName, out pmDataManager))
				{
					throw new ApplicationException("PmDataManager '" + sPmDataManagerName + "' is unknown in PmFactory.CreatePmDataViewport().");
				}
			}
			PmDataViewport pmDataViewport = new PmDataViewport(pmDataManager);
			lock (this)
			{
				htPmDataViewportsByName[sPmDataViewportName] = pmDataViewport;
			}
			return pmDataViewport;
		}

		/// <summary>
		/// Throws an ApplicationException for a name that was never created; PmDataView.InitDistributed
		/// relies on that to create the viewport.
		/// </summary>
		public PmDataViewport GetPmDataViewport(string sPmDataViewportName)
		{
			lock (this)
			{
				PmDataViewport pmDataViewport;
				if (!htPmDataViewportsByName.TryGetValue(sPmDataViewportName, out pmDataViewport))
				{
					throw new ApplicationException("PmDataViewport '" + sPmDataViewportName + "' is unknown in PmFactory.GetPmDataViewport().");
				}
				return pmDataViewport;
			}
		}
	}
}
