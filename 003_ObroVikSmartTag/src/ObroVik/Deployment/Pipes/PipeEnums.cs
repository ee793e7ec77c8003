namespace ObroVik.Deployment.Pipes
{
	/// <summary>
	/// The direction data flows through a pipe (the values of System.IO.Pipes.PipeDirection).
	/// </summary>
	public enum PipeDirection
	{
		In = 1,
		Out = 2,
		InOut = 3
	}

	/// <summary>
	/// How a pipe is opened (the values of System.IO.Pipes.PipeOptions).
	/// </summary>
	public enum PipeOptions
	{
		None = 0,
		WriteThrough = unchecked((int)0x80000000),
		Asynchronous = 0x40000000
	}

	/// <summary>
	/// How a pipe carries data: as a stream of bytes or as whole messages.
	/// </summary>
	public enum PipeTransmissionMode
	{
		Byte = 0,
		Message = 1
	}
}
