using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.PowerPoint;
using NLog;
using NLog.Targets;
using SharpOSC;
using Xunit;

namespace OSCPoint.Tests
{
    [CollectionDefinition("AddIn")]
    public class AddInCollection : ICollectionFixture<AddInFixture>
    {
    }

    // One add-in for all tests, loaded as the example host loads it: on the stand-in PowerPoint, with its ribbon.
    // OSC goes to it over UDP on the settings' ports; its feedback, the stand-in's printed lines and the errors
    // that it logs are kept.
    public sealed class AddInFixture : IDisposable
    {
        public readonly Application Application = new Application();
        public readonly RibbonHost Ribbon;
        public readonly OscMessage StartupEvent;
        public readonly MemoryTarget Errors = new MemoryTarget { Layout = "${message} ${exception:format=tostring}" };
        private readonly List<OscMessage> received = new List<OscMessage>();
        private readonly StringWriter output = new StringWriter();
        private readonly TextWriter console;
        private readonly UDPListener feedback;
        private readonly UDPSender sender;
        private readonly ThisAddIn addIn;

        public AddInFixture()
        {
            // Writes through this wrapper lock on the wrapper itself, so lock (console) below
            // keeps the reads and the clear from interleaving with lines printed on other threads.
            console = TextWriter.Synchronized(output);
            Console.SetOut(console);
            LogManager.Setup().LoadConfiguration(config => config.ForLogger(LogLevel.Error).WriteTo(Errors));
            // Settings are reset before their ports are read, so the tests use the default ports
            // rather than saved ones.
            Properties.Settings.Default.Reset();
            sender = new UDPSender("127.0.0.1", Properties.Settings.Default.localPort);
            feedback = new UDPListener(Properties.Settings.Default.remotePort, packet =>
            {
                lock (received)
                {
                    // Bundles are flattened so that every message can be found by its own address.
                    received.AddRange(packet is OscBundle bundle ? bundle.Messages : new List<OscMessage> { (OscMessage)packet });
                }
            });
            // The listener is already open here, so the start-up event is not missed.
            addIn = ThisAddIn.Start(Application);
            Ribbon = new RibbonHost(addIn.CreateRibbonExtensibilityObject());
            StartupEvent = WaitFor("/oscpoint/v2/event", "add_in_startup");
        }

        // each test starts with no show, default settings and one example deck, Deck.pptx
        public Presentation Reset()
        {
            // The shows end before their presentations close.
            foreach (SlideShowWindow window in Application.SlideShowWindows)
            {
                window.View.Exit();
            }
            foreach (Presentation presentation in Application.Presentations)
            {
                presentation.Close();
            }
            Properties.Settings.Default.Reset();
            // Without this wait, feedback from the closing could arrive after the clear and be
            // counted in the next test.
            Thread.Sleep(250); // the feedback of the closing goes out
            lock (received)
            {
                received.Clear();
            }
            lock (console)
            {
                output.GetStringBuilder().Clear();
            }
            Errors.Logs.Clear();
            // The deck opens after the clear, so its open feedback stays visible to the test.
            return Example.Program.OpenDeck(Application, "Deck.pptx");
        }

        public void Send(string address, params object[] args)
        {
            sender.Send(new OscMessage(address, args));
        }

        // the add-in handles messages in order: once it has handled /actions/enable, it has handled all before
        public void Sync()
        {
            // This relies on each /actions/enable printing at least one more line that starts with
            // "Ribbon:".
            int count = Lines("Ribbon:").Count;
            Send("/oscpoint/actions/enable");
            Until(() => Lines("Ribbon:").Count > count);
        }

        public void Until(Func<bool> condition)
        {
            bool done = condition();
            // The condition is checked up to 101 times, 50 ms apart, so about 5 s, before the
            // assert fails.
            for (int i = 0; i < 100 && !done; i++)
            {
                Thread.Sleep(50);
                done = condition();
            }
            Assert.True(done);
        }

        public List<OscMessage> Received(string address)
        {
            lock (received)
            {
                return received.Where(message => message.Address == address).ToList();
            }
        }

        // the first message to the address whose first arguments are these; it and the messages to the address
        // before it are taken off, so that waits in a row see what came in that order
        public OscMessage WaitFor(string address, params object[] args)
        {
            OscMessage found = null;
            Until(() =>
            {
                lock (received)
                {
                    // Arguments are compared with Equals, so the types must match as well: an int
                    // 3 never matches a long 3.
                    found = received.FirstOrDefault(message => message.Address == address && args.Select((arg, i) => arg.Equals(message.Arguments[i])).All(equal => equal));
                    // When nothing is found, IndexOf(null) gives -1 and nothing is removed. Going
                    // backwards keeps the lower indexes valid while removing.
                    for (int i = received.IndexOf(found); i >= 0; i--)
                    {
                        if (received[i].Address == address)
                        {
                            received.RemoveAt(i);
                        }
                    }
                    return found != null;
                }
            });
            return found;
        }

        public List<string> Lines(string start)
        {
            lock (console)
            {
                // Lines split on '\n' may keep a trailing '\r'. StartsWith ignores it.
                return output.ToString().Split('\n').Where(line => line.StartsWith(start)).ToList();
            }
        }

        public void Dispose()
        {
            // The add-in stops before the listener closes, so its last feedback still has a
            // receiver.
            addIn.Stop();
            feedback.Close();
        }
    }
}
