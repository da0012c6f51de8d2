using System;
using System.ComponentModel;
using de.dordato.pm.core;

namespace de.dordato.pm.winforms
{
	/// <summary>
	/// Tells its owner about the data below one PmId of a PmDataView. While Enabled, the group is
	/// registered with the view (found by PmDataViewName) under PmId and raises PmData with the
	/// changed items. Right after registering, the view sends the current items of the subtree
	/// once. PmId "" covers the whole view.
	/// </summary>
	[ToolboxItem(true)]
	[DefaultEvent("PmData")]
	public class PmDataGroup : Component, ISupportInitialize
	{
		#region Fields
		/// <summary>
		/// Starts true so the first outermost EndInit registers the group even if no property
		/// changed inside the block.
		/// </summary>
		private bool bForceReconnect = true;
		private int initializeDepth = 0;

		private string _PmDataViewName = "";
		private string _PmId = "";
		private bool _Enabled = false;

		// The view and the PmId the group is registered with. Kept apart from the properties, so
		// the registration can be removed after they have changed.
		private PmDataView pmDataViewConnected = null;
		private string sPmIdConnected = null;
		#endregion

		#region Constructors, initialization etc.
		public PmDataGroup(System.ComponentModel.IContainer container)
		{
			container.Add(this);
		}

		public PmDataGroup()
		{
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				DisconnectPmDataView();
			}
			base.Dispose(disposing);
		}

		// (De-)initializing has to be enveloped in BeginInit() / EndInit() calls when several
		// properties are set in code, so the group registers only once, with the final values.
		public void BeginInit()
		{
			initializeDepth++;
		}

		public void EndInit()
		{
			initializeDepth--;

			if (initializeDepth < 1)
			{
				PerformInit();
			}
		}

		private void PerformInit()
		{
			if (initializeDepth < 1)
			{
				if (bForceReconnect)
				{
					bForceReconnect = false;
					ConnectPmDataView();
				}
			}
		}
		#endregion

		#region PM Connection
		protected virtual void ConnectPmDataView()
		{
			// The old registration is always removed first, so a changed view name or PmId, or
			// disabling, leaves no handler behind.
			DisconnectPmDataView();

			if (!DesignMode && Enabled)
			{
				PmDataView pmDataView = PmDataViewName == null ? null : PmDataView.GetPmDataViewByName(PmDataViewName);

				if (pmDataView != null)
				{
					// The view sends the current items of the subtree once, synchronously, before
					// this call returns.
					pmDataView.AddPmDataEventHandler(PmId, new PmDataEventHandler(PmDataView_PmData));
					pmDataViewConnected = pmDataView;
					sPmIdConnected = PmId;
				}
			}
		}

		private void DisconnectPmDataView()
		{
			if (pmDataViewConnected != null)
			{
				pmDataViewConnected.RemovePmDataEventHandler(sPmIdConnected, new PmDataEventHandler(PmDataView_PmData));
				pmDataViewConnected = null;
				sPmIdConnected = null;
			}
		}

		protected void InvalidateReconnect()
		{
			if (initializeDepth < 1)
			{
				ConnectPmDataView();
			}
			else
			{
				bForceReconnect = true;
			}
		}

		private void PmDataView_PmData(object sender, PmDataEventArgs e)
		{
			OnPmData(e);
		}
		#endregion

		#region Events
		[Description("Raised with the changed items below PmId, and once with the current items when the group gets connected.")]
		public event PmDataEventHandler PmData;
		protected virtual void OnPmData(PmDataEventArgs e)
		{
			if (PmData != null)
				PmData(this, e);
		}
		#endregion

		#region Properties
		[Description("The symbolic name of the PmDataView to be used.")]
		public string PmDataViewName
		{
			get
			{
				return _PmDataViewName;
			}

			set
			{
				if (value == null)
				{
					value = "";
				}

				if (!value.Equals(_PmDataViewName))
				{
					_PmDataViewName = value;
					InvalidateReconnect();
				}
			}
		}

		[Description("The PM identifier of the node whose subtree is watched.")]
		public string PmId
		{
			get
			{
				return _PmId;
			}

			set
			{
				if (value == null)
				{
					value = "";
				}

				if (!value.Equals(_PmId))
				{
					_PmId = value;
					InvalidateReconnect();
				}
			}
		}

		[Description("Enables data connection.")]
		[DefaultValue(false)]
		public bool Enabled
		{
			get
			{
				return _Enabled;
			}

			set
			{
				if (!value.Equals(_Enabled))
				{
					_Enabled = value;
					InvalidateReconnect();
				}
			}
		}
		#endregion
	}
}
