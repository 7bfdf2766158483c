/*
 * Event data naming a target, the ids of its job items and the processing status to give them. The
 * constructor takes either a sequence of ids or a single id.
 */
using System;
using System.Collections.Generic;
using De.Lantavo.Common;

namespace De.Lantavo.Server
{
	public class LantavoQueryJobItemsDeleteEventArgs : EventArgs
	{
		public long TargetId { get; private set; }
		public IEnumerable<long> JobItemIds { get; private set; }
		public LantavoProcessingStatuses NewStatus { get; private set; }
		public LantavoQueryJobItemsDeleteEventArgs(long targetId, IEnumerable<long> jobItemIds, LantavoProcessingStatuses newStatus)
		{
			JobItemIds = jobItemIds;
			TargetId = targetId;
			NewStatus = newStatus;
		}
		public LantavoQueryJobItemsDeleteEventArgs(long targetId, long jobItemId, LantavoProcessingStatuses newStatus)
		{
			// A single id is wrapped in a one-element list, so handlers read both forms the same
			// way.
			JobItemIds = new List<long>{jobItemId};
			TargetId = targetId;
			NewStatus = newStatus;
		}
	}
}
