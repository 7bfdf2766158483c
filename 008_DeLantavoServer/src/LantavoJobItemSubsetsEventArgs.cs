/*
 * Event data carrying a set of job item subsets; the constructor stores the given sequence as is,
 * with no copy or null check.
 */
using System;
using System.Collections.Generic;
using De.Lantavo.Common;
using De.Lantavo.Common.Model;

namespace De.Lantavo.Server
{
	public class LantavoJobItemSubsetsEventArgs : EventArgs
	{
		public IEnumerable<LantavoJobItemSubset> JobItemSubsets { get; private set; }
		public LantavoJobItemSubsetsEventArgs(IEnumerable<LantavoJobItemSubset> jobItemSubsets)
		{
			JobItemSubsets = jobItemSubsets;
		}
	}
}
