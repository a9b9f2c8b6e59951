/*
 * HandleString ignores its argument and returns the same fixed string for every input; nothing
 * else in this class has behaviour.
 */
using Microsoft.Office.Core;
using Microsoft.Office.Interop.PowerPoint;
using System.Windows.Forms;
using Microsoft.VisualStudio.Tools.Applications.Runtime;
using NLog;

namespace OSCPoint
{
    public class StringHandler
    {
        public static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        public static string HandleString(string namedSlideShowName)
        {
            return "PIES";
        }
    }
}
