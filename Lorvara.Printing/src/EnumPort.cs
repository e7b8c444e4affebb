namespace Lorvara.Printing
{
	/// <summary>
	/// A port of the machine as EnumPorts lists it (PORT_INFO_2).
	/// </summary>
	public class EnumPort
	{
		public string PortName { get; set; }
		public string MonitorName { get; set; }
		public string Description { get; set; }
	}
}
