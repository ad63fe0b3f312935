namespace RemoteAccess
{
	/// <summary>
	/// Kind of a log line: picks the grid icon and the log level.
	/// </summary>
	public enum Tips
	{
		normal,
		error,
		warn,
	}
}
