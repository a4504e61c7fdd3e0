using System;
using System.Collections.Generic;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Lifetime;

namespace ZenvoLia.Internal
{
	/// <summary>
	/// Keeps the objects a script receives from another AppDomain alive while one evaluation runs:
	/// it sponsors their remoting leases from registration until UnregisterAll.
	/// </summary>
	internal class SponsorshipManager : MarshalByRefObject, ISponsor
	{
		private List<ILease> _leases = new List<ILease>();

		public void Register(IScriptObject o)
		{
			if (o == null || !RemotingServices.IsTransparentProxy(o))
				return;

			ILease lease = RemotingServices.GetLifetimeService((MarshalByRefObject)o) as ILease;
			if (lease != null && !_leases.Contains(lease))
			{
				lease.Register(this);
				_leases.Add(lease);
			}
		}

		public void UnregisterAll()
		{
			if (_leases.Count == 0)
				return;

			foreach (ILease lease in _leases)
			{
				try
				{
					lease.Unregister(this);
				}
				catch (RemotingException)
				{
					// the other AppDomain is gone
				}
			}
			_leases.Clear();
			RemotingServices.Disconnect(this);
		}

		public TimeSpan Renewal(ILease lease)
		{
			return lease.InitialLeaseTime;
		}

		public override object InitializeLifetimeService()
		{
			// lives as long as the evaluation, which disconnects it
			return null;
		}
	}
}
