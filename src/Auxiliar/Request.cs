/*
 * Holds one pending request id that the window sets and the external event handler reads, using
 * atomic exchanges.
 */
using System.Threading;

namespace LevelManager.Auxiliar
{
	/// <summary>
	/// Request id
	/// </summary>
	public enum RequestId
	{
		Invalid,
		Ok,
		Cancel
	}

	/// <summary>
	/// Request class
	/// </summary>
	public class Request
	{
		private int m_request = (int)RequestId.Invalid;

		public RequestId Take()
		{
			// Resets the slot to Invalid while reading, so each request is taken once.
			return (RequestId)Interlocked.Exchange(ref m_request, (int)RequestId.Invalid);
		}

		public void Make(RequestId request)
		{
			Interlocked.Exchange(ref m_request, (int)request);
		}
	}
}
