/*
 * Opens the add-in's OSC link from the saved settings. Start sets the shared sender to the remote
 * host and port, and listens on the local port. Each incoming OscMessage goes to Actions.DoAction,
 * and whatever it throws is logged; bundles are ignored.
 */
using System;
using NLog;
using SharpOSC;

namespace OSCPoint
{
    public static class Osc
    {
        public static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        public static UDPSender sender;

        private static UDPListener listener;

        public static void Start()
        {
            sender = new UDPSender(Properties.Settings.Default.remoteHost, Properties.Settings.Default.remotePort);
            listener = new UDPListener(Properties.Settings.Default.localPort, packet =>
            {
                try
                {
                    if (packet is OscMessage message)
                    {
                        Actions.DoAction(message);
                    }
                }
                catch (Exception error)
                {
                    Logger.Error(error);
                }
            });
        }

        public static void Stop()
        {
            // Start must have run first, and the sender is left open.
            listener.Close();
        }
    }
}
