/*
 * Sends each event straight to the OSC receiver under one fixed address with the caller's
 * arguments, bypassing the timed bundle queue; nothing goes out while feedbacks are disabled in
 * settings.
 */
using Microsoft.Office.Core;
using Microsoft.Office.Interop.PowerPoint;
using NLog;
using Sentry;
using SharpOSC;

namespace OSCPoint
{
    public static class EventFeedbacks    
    {
        public static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        public static void Send(params object[] args)
        {
            OscMessage message = new OscMessage("/oscpoint/v2/event", args);
            OscController.SendOscMessage(message);
        }
    }
}
