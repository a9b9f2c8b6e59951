/*
 * Renders a slide to a small PNG in a temporary folder, sends it base64-encoded as one OSC message
 * straight away, and deletes the file afterwards.
 */
using System;
using System.IO;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.PowerPoint;
using System.Windows.Forms;
using System.Diagnostics;
using Microsoft.VisualStudio.Tools.Applications.Runtime;
using NLog;
using SharpOSC;

namespace OSCPoint
{
    public static class PreviewController
    {
        public static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        public static void DoExport(Slide Sld)
        {
            Directory.CreateDirectory(Path.GetTempPath() + @"OSCPoint\");
            // The slide's ID names the file, so exports of different slides never share a file.
            string imagePath = Path.GetTempPath() + @"OSCPoint\" + Sld.SlideID + ".png";
            Debug.Print("Exporting slide " + Sld.SlideID + "to " + imagePath);
            Sld.Export(imagePath, "PNG", 72, 40); // fixed height to 40 pixels so the preview is always the same size

            byte[] imageArray = File.ReadAllBytes(imagePath);
            string base64ImageRepresentation = Convert.ToBase64String(imageArray);
            
            OscMessage message = new OscMessage("/oscpoint/slide/current/preview", base64ImageRepresentation);
            OscController.SendOscMessage(message);
            File.Delete(imagePath);
        }   
    }
}
