/*
 * Base scanner with a Scanning flag, empty StartScan and StopScan hooks for subclasses, and the
 * bookkeeping of which status nodes to notify. UpdateNotifiableNodes adds or removes entries in a
 * caller-owned dictionary keyed by node id.
 */
using System;
using System.Collections.Concurrent;
using PelleDor.Status;
using static System.Net.Mime.MediaTypeNames;

namespace PelleDor.Printers.BleAd
{
	public class AdScanner
	{
		public bool Scanning { get; set; }

		public virtual void StartScan()
		{
		}

		public virtual void StopScan()
		{
		}

		/// <summary>
		/// The id "root" covers all notifiable leaves, or clears everything on removal. A map or
		/// array builder covers the leaves whose id contains its id as a substring, so
		/// "notifications" matches "notificationstray_is_open". Any other node covers only itself.
		/// TryAdd keeps an entry that is already present.
		/// </summary>
		public void UpdateNotifiableNodes(string id, StatusNodeBuilder node, bool notify, LanrotorAbstractStatus status, ConcurrentDictionary<string, StatusNodeBuilder> notifyNodes)
		{
			if (notify)
			{
				if (id == "root")
				{
					foreach (var n in status.LeafNodes)
					{
						if (n.isNotifiable == true)
						{
							notifyNodes.TryAdd(n.id, n);
						}
					}
				}
				else if (node.GetType() == typeof(StatusMapBuilder) || node.GetType() == typeof(StatusArrayBuilder))
				{
					foreach (var n in status.LeafNodes)
					{
						if (n.id.Contains(node.id))
						{
							if (n.isNotifiable == true)
							{
								notifyNodes.TryAdd(n.id, n);
							}
						}
					}
				}
				else
				{
					if (node.isNotifiable == true)
					{
						notifyNodes.TryAdd(node.id, node);
					}
				}
			}
			else
			{
				if (id == "root")
				{
					notifyNodes.Clear();
				}
				else if (node.GetType() == typeof(StatusMapBuilder) || node.GetType() == typeof(StatusArrayBuilder))
				{
					foreach (var n in status.LeafNodes)
					{
						if (n.id.Contains(node.id))
						{
							StatusNodeBuilder tempNode = n;
							notifyNodes.TryRemove(n.id, out tempNode);
						}
					}
				}
				else
				{
					StatusNodeBuilder tempNode = node;
					notifyNodes.TryRemove(id, out tempNode);
				}
			}
		}
	}
}
