using System;

namespace Lorvara.Printing
{
	/// <summary>
	/// A job of a queue as EnumJobs lists it (JOB_INFO_1).
	/// </summary>
	public class EnumJob
	{
		public uint JobId { get; set; }
		public string MachineName { get; set; }
		public string Username { get; set; }
		public string Document { get; set; }
		public string Datatype { get; set; }
		public string StatusString { get; set; }
		public uint Status { get; set; }
		public uint Priority { get; set; }
		public uint Position { get; set; }
		public uint TotalPages { get; set; }
		public DateTime Submitted { get; set; }
	}
}
