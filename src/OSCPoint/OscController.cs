/*
 * Collects outgoing OSC messages and sends them as one timestamped bundle every 200 ms, while
 * SendOscMessage sends a single message at once. Producers call AddToBundle from any thread;
 * AddToBundle and the timer handler lock on the class, so the list is never read and changed at
 * the same time. Nothing is sent while feedbacks are disabled in settings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.PowerPoint;
using System.Diagnostics;
using Microsoft.VisualStudio.Tools.Applications.Runtime;
using NLog;
using SharpOSC;
using System.Net.Sockets;
using System.Timers;

namespace OSCPoint
{
    public static class OscController
    {
        private static Timer OscTimer;
        public static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        public static List<OscMessage> OscMessageList = new List<OscMessage>();

        public static void SetTimers()
        {
            OscTimer = new Timer(200);
            OscTimer.Elapsed += SendOscBundle;
            OscTimer.AutoReset = true;
            OscTimer.Enabled = true;
        }


        // the timer sends and clears the list while actions and events add to it: one at a time
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
        public static void AddToBundle(OscMessage message)
        {
            // Keeps one message per address, so only the newest value is sent; two position
            // updates within one tick leave just the second.
            OscMessageList.RemoveAll(x => x.Address == message.Address);
            OscMessageList.Add(message);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
        private static void SendOscBundle(Object source, ElapsedEventArgs e)
        {
            // While disabled the list is kept, yet it stays bounded because each address holds at
            // most one message.
            if (!Properties.Settings.Default.enableFeedbacks)
            {
                return;
            }

            // if OscMessageList is empty, return
            if (OscMessageList.Count == 0)
            {
                return;
            }
            // The bundle's OSC timetag is the current UTC time.
            ulong date = Utils.DateTimeToTimetag(DateTime.UtcNow);
            OscBundle bundle = new OscBundle(date, OscMessageList.ToArray());
            try
            {
                Osc.sender.Send(bundle);
            }
            catch (SocketException)
            {
                Logger.Debug("OSC bundle sending aborted - network unreachable");
            }
            catch (Exception error)
            {
                Logger.Error(error);
            }

            // Cleared whether or not the send succeeded, so a bundle that failed to send is
            // dropped, not retried.
            OscMessageList.Clear();

        }

        public static void SendOscMessage(OscMessage message)
        {
            if (!Properties.Settings.Default.enableFeedbacks)
            {
                return;
            }
            try
            {
                Osc.sender.Send(message);
            }
            catch (SocketException)
            {
                Logger.Debug("OSC message sending aborted - network unreachable");
            }
            catch (Exception error)
            {
                Logger.Error(error);
            }
        }






    }
}
