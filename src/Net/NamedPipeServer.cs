/*
 * Runs a per-user command channel over named pipes, so that one copy of a program can pass its
 * arguments to a copy that is already running. StartServer creates the listening pipe and starts a
 * background loop. For each client, the loop sends a new GUID line, reads one line of arguments
 * and hands them to the listener on a separate thread. Run then connects back, as a client, to a
 * reply pipe named by that GUID, which SendArgsToNamedPipeServerAndWaitForResult creates, and
 * writes "exitCode:message". StopServer depends on StartServer having set stopCommand. On Windows,
 * both pipes are limited to the current user, and clients check the pipe's owner before sending.
 */
using System;
using System.Collections;
using System.Threading;
using System.IO;
using System.IO.Pipes;
using Quarelix.Core.IO;
using System.Reflection;
using System.Security.AccessControl;
using System.Security.Principal;


namespace Quarelix.Core.Net
{
	public static class NamedPipeServer
	{
		private static IPipeServerListener listener;

		/// <summary>
		/// The namespace of the entry point's declaring type plus ".PipeServer." plus the logon
		/// name, e.g. "App.PipeServer.sam", lets copies of the same program under the same user
		/// meet on one pipe, while other users get other names.
		/// </summary>
		private static string GetInvariantServerName()
		{
			String windowsLogonName = Environment.UserName;
			String invariantServerName = Assembly.GetEntryAssembly().EntryPoint.DeclaringType.Namespace + ".PipeServer." + windowsLogonName;
			return invariantServerName;
		}

		private static readonly bool IsWindows = Environment.OSVersion.Platform == PlatformID.Win32NT;

		/// <summary>
		/// Returns null off Windows, so the pipe gets default security; on Windows the current user
		/// is the owner and holds the only access rule.
		/// </summary>
		private static PipeSecurity CreatePipeSecurity()
		{
			if (!IsWindows) return null;
			SecurityIdentifier user = WindowsIdentity.GetCurrent().User;
			PipeSecurity pipeSecurity = new PipeSecurity();
			pipeSecurity.SetOwner(user);
			pipeSecurity.AddAccessRule(new PipeAccessRule(user, PipeAccessRights.FullControl, AccessControlType.Allow));
			return pipeSecurity;
		}

		/// <summary>
		/// Throws if the server pipe's owner is not the current user, so arguments are not sent to
		/// a pipe created under another account.
		/// </summary>
		private static void CheckServerOwner(PipeStream pipe)
		{
			if (!IsWindows) return;
			SecurityIdentifier owner = (SecurityIdentifier)pipe.GetAccessControl().GetOwner(typeof(SecurityIdentifier));
			if (owner == null || !owner.Equals(WindowsIdentity.GetCurrent().User))
				throw new UnauthorizedAccessException("Pipe server is owned by another user.");
		}


		/// <summary>
		/// Also called from the server loop after a connection failure, to build a new pipe and
		/// thread with the stored listener.
		/// </summary>
		public static void StartServer(IPipeServerListener listener)
		{
			if (listener == null ) throw new ArgumentNullException("listener");
			String invariantServerName = GetInvariantServerName();
			stopCommand = "StopPipeServer" + invariantServerName;

			NamedPipeServer.listener = listener;
			// Allows at most one instance of this pipe name.
			state.pipeServer = new NamedPipeServerStream(invariantServerName, PipeDirection.InOut, 1, PipeTransmissionMode.Byte, PipeOptions.None, 0, 0, CreatePipeSecurity());

			thread = new Thread(new ParameterizedThreadStart(StartPipeServerThread));
			thread.Name = "NamedPipeServer.StartServer";
			thread.IsBackground = true;
			thread.Start(state);

			IsStarted = true;
		}

		/// <summary>
		/// Clearing listen first makes the loop end after this exchange. The method then plays a
		/// client: it reads and discards the GUID line and sends stopCommand, which the loop breaks
		/// on.
		/// </summary>
		public static void StopServer()
		{
			String invariantServerName = GetInvariantServerName();

			state.listen = false;
			using ( NamedPipeClientStream clientPipe = new NamedPipeClientStream(".", invariantServerName, PipeDirection.InOut, PipeOptions.None))
			{
				clientPipe.Connect(1000);
				CheckServerOwner(clientPipe);
				StreamReader sr = new StreamReader(clientPipe);
				StreamWriter sw = new StreamWriter(clientPipe);
				sr.ReadLine();
				sw.WriteLine(stopCommand);
				sw.Flush();
				
				if (clientPipe.IsConnected)
					clientPipe.Close();
			}
		}

		private static String stopCommand = null;

		/// <summary>
		/// Holds GUIDs that have been handed out but not yet answered; the server thread adds them
		/// and Run threads remove them.
		/// </summary>
		private static Hashtable htGUID = Hashtable.Synchronized(new Hashtable());

		private class ServerState
		{
			public NamedPipeServerStream pipeServer;
			public bool listen = true;
		}
		private static ServerState state = new ServerState();
		private static Thread thread = null;
		public static bool IsStarted = false;
		/// <summary>
		/// Counts consecutive connection failures and is reset after each successful read.
		/// </summary>
		private static int ErrorCount = 0;

		/// <summary>
		/// The finally block disconnects after every exchange, so the single-instance pipe can
		/// accept the next client.
		/// </summary>
		private static void StartPipeServerThread(object obj)
		{
			ServerState state = (ServerState)obj;
			NamedPipeServerStream pipeServer = state.pipeServer;
			StreamReader sr = new StreamReader(pipeServer);
			StreamWriter sw = new StreamWriter(pipeServer);

			while (state.listen)
			{
				try
				{
					String guid = null;
					while (true)
					{
						guid = Guid.NewGuid().ToString("N");
						if (htGUID.ContainsKey(guid))
							continue;

						htGUID[guid] = guid;
						break;
					}
					String args = null;

					try
						{
						pipeServer.WaitForConnection();
						
						sw.WriteLine(guid);
						sw.Flush();
						if (IsWindows)
							pipeServer.WaitForPipeDrain();

						args = sr.ReadLine();

						// this helps prevent infinite open/close loop
						ErrorCount = 0;
					}
					catch
					{
						// Failures while listening are handled as follows. The first failure
						// disposes the pipe without waiting, then restarts the server. The second
						// and third each wait 500 ms first. The fourth rethrows, which ends the
						// thread.
						if (state.listen)
						{
							if (ErrorCount >= 3)
							{
								throw;
							}

							if (ErrorCount > 0) Thread.Sleep(500);

							try
							{
								pipeServer.Dispose();
							}
							catch
							{
							}

							ErrorCount++;
							// sometimes connection is broken after machine goes to sleep
							StartServer(listener);
							return;
						}
					}

					// The loop ends, and because listen is false, the finally block disposes the
					// pipe.
					if (args == stopCommand)
					{
						break;
					}

					Request request = new Request();
					request.guid = guid;
					request.CommandLineArgs = args;					
					// Splits on spaces, with double quotes grouping, and keeps the first row; null
					// or empty args give an empty array.
					request.args = (String.IsNullOrEmpty(args) ? new String[]{} : CSVParser.parse(args, ' ', '"')[0]);

					// A thread per request lets the loop accept the next client while the listener
					// runs.
					new Thread(new ParameterizedThreadStart(Run)){ Name = "NamedPipeServer.StartPipeServerThread", IsBackground=true}.Start(request);
				}
				finally
				{
					if (pipeServer.IsConnected)
					{
						pipeServer.Disconnect();
						if (!state.listen)
							pipeServer.Dispose();
					}
				}
			}
		}

		private class Request
		{
			public String guid, CommandLineArgs;
			public String[] args;
		}

		/// <summary>
		/// Turns a listener exception into exit code 1 with the exception's message. Waits up to 10
		/// s for the sender's reply pipe; any failure, such as a sender that set skipExitCode, is
		/// ignored.
		/// </summary>
		private static void Run(object obj)
		{
			Request request = (Request)obj;
			int exitCode = 0;
			String message = null;
			
			try
			{
				listener.MessageReceived(request.args, out exitCode, out message);
			}
			catch (Exception e)
			{
				exitCode = 1;
				message = e.Message;
			}

			try
			{
				using (NamedPipeClientStream clientPipe = new NamedPipeClientStream(".", request.guid, PipeDirection.Out, PipeOptions.None))
				{		
					// Frees the GUID whether or not the reply reaches the sender.
					htGUID.Remove(request.guid);
					
					if (!clientPipe.IsConnected)
						clientPipe.Connect(10000);
					StreamWriter sw = new StreamWriter(clientPipe);
					sw.WriteLine(exitCode + ":" + message);
					sw.Flush();

					if (clientPipe.IsConnected)
						clientPipe.Close();
				}
			} catch {}
		}

		/// <summary>
		/// Leaves exitCode at -1 and message at "" when skipExitCode is set. Otherwise it creates
		/// the GUID-named pipe and waits for Run to connect. The reply is split at its first colon
		/// only, so "0:a:b" gives 0 and "a:b".
		/// </summary>
		public static void SendArgsToNamedPipeServerAndWaitForResult(String args, bool skipExitCode, out int exitCode, out String message, int timeoutMillis = 5 * 1000)
		{
			exitCode = -1;
			message = "";

			String invariantServerName = GetInvariantServerName();

			NamedPipeClientStream clientPipe = new NamedPipeClientStream(".", invariantServerName, PipeDirection.InOut, PipeOptions.None);

			if (!clientPipe.IsConnected)
				clientPipe.Connect(timeoutMillis);
			CheckServerOwner(clientPipe);
			StreamReader sr = new StreamReader(clientPipe);
			StreamWriter sw = new StreamWriter(clientPipe);
			String guid = sr.ReadLine();
			sw.WriteLine(args);
			sw.Flush();
			
			if (clientPipe.IsConnected)
				clientPipe.Close();

			if (!skipExitCode)
			{
				NamedPipeServerStream serverPipe = new NamedPipeServerStream(guid, PipeDirection.In, 1, PipeTransmissionMode.Byte, PipeOptions.None, 0, 0, CreatePipeSecurity());

				sr = new StreamReader(serverPipe);
				serverPipe.WaitForConnection();
				String s = sr.ReadLine();
				int i1 = s.IndexOf(':');
				exitCode = int.Parse(s.Substring(0, i1));
				message = s.Substring(i1 + 1);
				
				if (serverPipe.IsConnected)
					serverPipe.Close();
			}
		}
	}
}
