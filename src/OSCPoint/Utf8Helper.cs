/*
 * Turns an OSC argument into a trimmed string of at most 512 characters: a string is taken as it
 * is, a byte blob is decoded as UTF-8, and any other type yields an empty string.
 */
using NLog;
using System;
using System.Text;

namespace OSCPoint
{
    public class Utf8Helper
    {
        public static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        public static String ParseOSCArgument(Object Argument)
        {

            Logger.Debug("Argument type: " + Argument.GetType()?.ToString());
            String stringArg = "";
            if (Argument is string)
            {
                stringArg = Argument.ToString();
                Logger.Debug("Argument is a string - returning as string: " + stringArg);
            }

            if (Argument is byte[])
            {
                byte[] byteArray = (byte[])Argument;
                stringArg = Encoding.UTF8.GetString(byteArray);
                Logger.Debug("OSC argument is a BLOB - converting to UTF-8 string: " + stringArg);
            }

            stringArg = stringArg.Trim();
            if (stringArg.Length > 512)
            {
                Logger.Debug("OSC argument is too long - truncating to 512 characters");
                // The cut comes after trimming, so the limit counts characters without surrounding
                // whitespace; e.g. 600 remaining characters become the first 512.
                stringArg = stringArg.Substring(0, 512);
            }

            return stringArg;

        }

    }

}
