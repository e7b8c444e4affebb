using System.IO;
using System.Threading;

namespace Lorvara.Net
{
	/// <summary>
	/// A session's wait for its passive data connection; Set hands the connection over.
	/// </summary>
	public class FtpPasvTicket
	{
		private readonly ManualResetEventSlim mArrived = new ManualResetEventSlim();

		public Stream Stream { get; set; }

		public void Set() => mArrived.Set();

		/// <summary>
		/// False when no connection arrived in time.
		/// </summary>
		public bool Wait(int milliseconds) => mArrived.Wait(milliseconds);
	}
}
