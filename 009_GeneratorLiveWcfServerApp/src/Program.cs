using System;
using System.Reflection;
using Concept.Ocf;
using Concept.Utils;
using Ocf;
using Ocf.Native;

namespace GeneratorLiveWcfServerApp
{
	class Program
	{
		public const int Port = 10000;

		static DynamicInvocationServer _server;
		static InvocableReflector _root;


		static void Main(string[] args)
		{
			var assembly = Assembly.GetExecutingAssembly();
			// The runtime license stream is set before the server is created.
			ConceptLicenseUtils.RuntimeLicenseFileStream = assembly.GetManifestResourceStream(assembly.GetName().Name + ".ConceptHmi.RunTime.clic");

			// Each request is answered with a UDP reply on this port.
			_server = new DynamicInvocationServerUdp("Test", Port);

			Console.WriteLine(@"__     __             _            ");
			Console.WriteLine(@"\ \   / /__ _ __   __| | ___  _ __ ");
			Console.WriteLine(@" \ \ / / _ \ '_ \ / _` |/ _ \| '__|");
			Console.WriteLine(@"  \ V /  __/ | | | (_| | (_) | |   ");
			Console.WriteLine(@"   \_/ \___|_| |_|\__,_|\___/|_|   ");
			Console.WriteLine(@"                                   ");
			Console.WriteLine(@"                                   ");
			Console.WriteLine(@"                                   ");
			Console.WriteLine();
			Console.WriteLine(@"This is a Ocf Server (ConceptHmi) demo. All rights reserved.");
			Console.WriteLine(@"Please contact Evnelin S.A. on www.evnelin-software.example for more information.");
			Console.WriteLine(@"Server started on port: " + Port);
			Console.WriteLine();

			// The root is wrapped with InvocationAccess.Read, which sets what clients may do on
			// the tree.
			_root = new InvocableReflectorConcept(CreateConfig(), InvocationAccess.Read);


			// The loop never exits, so the process only ends when it is stopped from outside.
			while (true)
			{
				// we wait for an incomming request every 10 ms. This allows a maximum of 100 updates per seonds and can be customized.
				// in this case the server is using udp protocol,  other server can use a tcp, or http protocol too, this 
				// allows maximum flexibility with the communication system.
				if (_server.WaitInvocation(new TimeSpan(0, 0, 0, 0, 10)))
				{
					// once we have a request from client we execute any invocation (Get/Set/Call) created by the client
					_server.ExecuteInvocation(_root);
				}
			}
		}

		// we create some sample data to ilustrate the possibility of the server
		// this is a full tree of data. All components will auto automatically made
		// accessible from client side. Make sure that you assign values at construction
		// of each conceptComponent (set default value using the attribute for this purpose)
		private static Configuration CreateConfig()
		{
			var config = new Configuration();

			config.Generators.AddNew<GeneratorSinus>("Generator Sinus");
			config.Generators.AddNew<GeneratorSquare>("Generator Square");

			return config;
		}
	}
}
