/// <summary>
/// Log provider whose three Log overloads all discard their input unrecorded.
/// </summary>
public class FakeLogProvider : LogProvider
{
	public override void Log(Packet.SendDataBase data)
	{
	}

	public override void Log(Packet.ReceiveDataBase data)
	{
	}

	public override void Log(LogCode logType, params object[] args)
	{
	}
}
