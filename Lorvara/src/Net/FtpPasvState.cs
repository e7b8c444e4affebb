using System.Collections.Concurrent;

namespace Lorvara.Net
{
	/// <summary>
	/// The tickets of one client address, handed out to its data connections in order.
	/// </summary>
	public class FtpPasvState
	{
		private readonly ConcurrentQueue<FtpPasvTicket> mTickets = new ConcurrentQueue<FtpPasvTicket>();

		public FtpPasvTicket CreateTicket()
		{
			var ticket = new FtpPasvTicket();
			mTickets.Enqueue(ticket);
			return ticket;
		}

		/// <summary>
		/// The oldest waiting ticket, or null when none waits.
		/// </summary>
		public FtpPasvTicket ReleaseTicket() => mTickets.TryDequeue(out var ticket) ? ticket : null;
	}
}
