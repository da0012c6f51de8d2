using System;

using de.dordato.util;

namespace de.dordato.pm.core
{
	/// <summary>
	/// What a PmDataViewport calls on each registered client (one per PmDataView, see
	/// PmDataViewportClientImpl): strips before a category or selector is reloaded, the
	/// BeforeLoad notice, the two-step distribution of changed items (first set silently in all
	/// clients, then distributed) and the check whether a client holds an item back for its own
	/// transaction.
	/// </summary>
	public interface PmDataViewportClient
	{
		void LocalDeleteSelectorValue(string sSelectorName, string sSelectorValue);

		void LocalStripSubTree(string sCategory);

		void LocalStripSelectorValues(string sSelectorName);

		void BeforeLoad(object sender, StringEventArgs e);

		void PmData_FromPmDataViewport_SetSilently(object sender, PmDataEventArgs e);

		void PmData_FromPmDataViewport_Distribute(object sender, PmDataEventArgs e);

		/// <summary>
		/// Returns true when the client took the item into one of its open transactions; the
		/// viewport then leaves it out of what it distributes to that client.
		/// </summary>
		bool AddPmDataItemsToTransaction(PmDataItem pmDataItem);
	}
}
