/*
 * Lets a second launch hand its command-line arguments to the running instance over a named IPC
 * channel, using .NET Remoting. The running instance calls StartServerChannel, which publishes a
 * singleton CommandLine whose method posts the arguments to the main thread's AddFrame. A second
 * launch calls Execute, which connects as a client for the duration of one call. The channel name
 * carries the Windows user name, so each user's instances talk only to each other.
 */
using System;
using System.Collections;
using System.Globalization;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Activation;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Ipc;
using System.Windows.Forms;

namespace Garviria.OnCourse
{
	public class PassCommandLine
	{
		private delegate void CommandLineDelegate(ArrayList args);
		private static IpcServerChannel sServerChannel = null;
		private static Control sMainThreadControl = null;

		static public void StartServerChannel(string channelName)
		{
			if (sServerChannel == null)
			{
				// The hidden control is created on the calling thread. Calls that arrive later on
				// remoting threads are marshalled back to this thread, so this method must run on
				// the thread that owns the application's forms.
				sMainThreadControl = new Control();
				sMainThreadControl.CreateControl();

				sServerChannel = new IpcServerChannel(channelName + "-" + System.Environment.UserName);
				ChannelServices.RegisterChannel(sServerChannel, false);
				RemotingConfiguration.RegisterWellKnownServiceType(
					typeof(CommandLine),
					"commandline",
					WellKnownObjectMode.Singleton);
			}
		}

		static public void Execute(string channelName, string[] args)
		{
			// A fresh client channel is registered and always unregistered in finally, so Execute
			// can be called more than once.
			IpcClientChannel clientChannel = new IpcClientChannel();
			ChannelServices.RegisterChannel(clientChannel, false);

			try
			{
				ArrayList arrayList = new ArrayList(args);

				// Activator.GetObject creates a proxy to the server singleton, not a local object.
				CommandLine command = (CommandLine)Activator.GetObject(
					typeof(CommandLine),
					string.Format(CultureInfo.InvariantCulture, "ipc://{0}/commandline", channelName + "-" + System.Environment.UserName));
				// If no instance is listening, this call throws. The exception is swallowed, and
				// the arguments are simply not delivered.
				command.PassCommandLine(arrayList);
			}
			catch
			{
			}
			finally
			{
				ChannelServices.UnregisterChannel(clientChannel);
			}
		}

		static public void StopServerChannel()
		{
			if (sServerChannel != null)
			{
				ChannelServices.UnregisterChannel(sServerChannel);
				sServerChannel = null;

				sMainThreadControl.Dispose();
				sMainThreadControl = null;
			}
		}

		public class CommandLine : MarshalByRefObject
		{

			public void PassCommandLine(ArrayList args)
			{
				if (MultiFormApplicationContext.Instance != null)
				{
					// The arguments are queued to the main thread, and the call returns without
					// waiting for AddFrame. When no application context exists, the arguments are
					// dropped.
					sMainThreadControl.BeginInvoke(new CommandLineDelegate(MultiFormApplicationContext.Instance.AddFrame), new object[] {args});
				}
			}
		}
	}
}
