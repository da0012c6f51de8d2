/*
 * Exposes one PmDataView through the PmDataViewportClient interface and forwards each call to it,
 * while deriving from MarshalByRefObject lets callers in another application domain use it by
 * reference.
 */
using System;
using System.Diagnostics;

using de.dordato.util;

namespace de.dordato.pm.core
{
    [DebuggerDisplay("PmDataViewName={pmDataView.PmDataViewName}")]
    public class PmDataViewportClientImpl : MarshalByRefObject, PmDataViewportClient
	{
		private PmDataView			pmDataView;

		/// <summary>
		/// Internal, so only code in this assembly can create a client; the view is stored as
		/// given, without a null check.
		/// </summary>
		internal PmDataViewportClientImpl(PmDataView pmDataView)
		{
			this.pmDataView		= pmDataView;
		}

		public PmDataView			PmDataView
		{ 
			get { return pmDataView; }
		}
				
		public void		LocalDeleteSelectorValue(string sSelectorName, string sSelectorValue)
		{
			pmDataView.LocalDeleteSelectorValue(sSelectorName, sSelectorValue);
		}

		public void		LocalStripSubTree(string sCategory)
		{
			pmDataView.LocalStripSubTree(sCategory);
		}

		public void		LocalStripSelectorValues(string sSelectorName)
		{
			pmDataView.LocalStripSelectorValues(sSelectorName);
		}

		/// <summary>
		/// Only the event arguments reach the view; the sender is dropped, unlike the two PmData
		/// handlers below, which pass it on.
		/// </summary>
		public void		BeforeLoad(object sender, StringEventArgs e)
		{
			pmDataView.FireBeforeLoad(e);
		}

		public void		PmData_FromPmDataViewport_SetSilently(object sender, PmDataEventArgs e)
		{
			pmDataView.PmData_FromPmDataViewport_SetSilently(sender, e);
		}

		public void		PmData_FromPmDataViewport_Distribute(object sender, PmDataEventArgs e)
		{
			pmDataView.PmData_FromPmDataViewport_Distribute(sender, e);
		}

		public bool 	AddPmDataItemsToTransaction(PmDataItem pmDataItem)
		{
			return pmDataView.AddPmDataItemsToTransaction(pmDataItem); 
		}
	}
}
