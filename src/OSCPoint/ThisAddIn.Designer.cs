// The part of ThisAddIn that Visual Studio generates for a VSTO add-in. The host that loads the add-in
// (PowerPoint; here the example host and the tests) hands in the Application and starts and stops it through it.
namespace OSCPoint
{
    public partial class ThisAddIn
    {
        internal Microsoft.Office.Interop.PowerPoint.Application Application;

        public static ThisAddIn Start(Microsoft.Office.Interop.PowerPoint.Application application)
        {
            Globals.ThisAddIn = new ThisAddIn { Application = application };
            Globals.ThisAddIn.ThisAddIn_Startup(Globals.ThisAddIn, System.EventArgs.Empty);
            return Globals.ThisAddIn;
        }

        public void Stop()
        {
            ThisAddIn_Shutdown(this, System.EventArgs.Empty);
        }
    }

    internal sealed partial class Globals
    {
        internal static ThisAddIn ThisAddIn { get; set; }
    }
}
