/*
 * Supplies the ribbon XML embedded as OSCPoint.Ribbon.xml and hands the loaded ribbon UI to the
 * add-in. Each checkbox is tied to the boolean setting named by its id: getPressed reads that
 * setting, and onAction writes it and saves it at once.
 */
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using Microsoft.Office.Core;

namespace OSCPoint
{
    // The checkbox ids are the names of the settings they show
    [ComVisible(true)]
    public class Ribbon : IRibbonExtensibility
    {
        public string GetCustomUI(string ribbonID)
        {
            using (StreamReader reader = new StreamReader(Assembly.GetExecutingAssembly().GetManifestResourceStream("OSCPoint.Ribbon.xml")))
            {
                return reader.ReadToEnd();
            }
        }

        public void Ribbon_Load(IRibbonUI ribbonUI)
        {
            Globals.ThisAddIn.ribbonUI = ribbonUI;
        }

        public bool GetPressed(IRibbonControl control)
        {
            // An id with no such setting throws SettingsPropertyNotFoundException.
            return (bool)Properties.Settings.Default[control.Id];
        }

        public void OnAction(IRibbonControl control, bool pressed)
        {
            Properties.Settings.Default[control.Id] = pressed;
            Properties.Settings.Default.Save();

            // Only enableFileAccess leads to more than a save.
            if (control.Id == "enableFileAccess")
            {
                FileFeedbacks.RefreshFileFeedbacks();
            }
        }
    }
}
