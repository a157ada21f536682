namespace Quarelix.Core.Net
{
	/// <summary>
	/// Receives each request that NamedPipeServer reads from its pipe.
	/// </summary>
	public interface IPipeServerListener
	{
		/// <param name="args">The request's arguments, as the client's command line split them.</param>
		/// <param name="exitCode">The code sent back to the client.</param>
		/// <param name="message">The text sent back to the client with the code.</param>
		void MessageReceived(string[] args, out int exitCode, out string message);
	}
}
