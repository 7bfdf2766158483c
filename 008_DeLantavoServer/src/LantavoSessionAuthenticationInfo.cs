/*
 * Records one user's authentication within a session; the constructor stamps the local time and
 * issues a fresh random Guid token that identifies this entry.
 */
using System;
using De.Lantavo.Common.Model;

namespace De.Lantavo.Server
{
	public class LantavoSessionAuthenticationInfo
	{
		public LantavoUser User { get; private set; }
		public Guid Token { get; private set; }
		public DateTime Timestamp { get; private set; }

		public LantavoSessionAuthenticationInfo(LantavoUser user)
		{
			User = user;
			Timestamp = DateTime.Now;
			Token = Guid.NewGuid();
		}
	}
}
