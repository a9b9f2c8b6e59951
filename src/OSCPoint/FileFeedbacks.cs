/*
 * Queues feedback about the files folder for the next OSC bundle: whether file access is on, the
 * relative and full folder path, and a JSON list of the PowerPoint files in it. Each string goes
 * out twice in one message, as text and as UTF-8 bytes. When file access is off only the flag and
 * relative path are queued, and the folder is neither created nor read.
 */
using Microsoft.Office.Core;
using Microsoft.Office.Interop.PowerPoint;
using Newtonsoft.Json;
using NLog;
using SharpOSC;
using System;
using System.Collections.Generic;
using System.IO;
using System.Timers;

namespace OSCPoint
{
    public class FileFeedbacks
    {
        public static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        public static List<OscMessage> OscMessageList = new List<OscMessage>();

        public static void RefreshFileFeedbacks()
        {
            string fullPath = FileActions.GetFullPath();
            // These two are queued even when file access is disabled, so receivers always learn
            // the current state.
            OscController.AddToBundle(new OscMessage("/oscpoint/v2/files/enabled", Properties.Settings.Default.enableFileAccess));
            OscController.AddToBundle(new OscMessage("/oscpoint/v2/files/activefolder", Properties.Settings.Default.path, System.Text.Encoding.UTF8.GetBytes(Properties.Settings.Default.path)));

            if (!Properties.Settings.Default.enableFileAccess)
            {
                return;
            }

            OscController.AddToBundle(new OscMessage("/oscpoint/v2/files/activefolder/fullpath", fullPath, System.Text.Encoding.UTF8.GetBytes(fullPath)));

            bool exists = System.IO.Directory.Exists(fullPath);

            if (!exists)
            {
                // A missing folder is created, so the listing below finds it empty instead of
                // failing.
                System.IO.Directory.CreateDirectory(fullPath);
            }

            // Only files directly in the folder are listed; subfolders are not searched.
            string[] fileEntries = Directory.GetFiles(fullPath);
            List<FileInfoObj> fileList = new List<FileInfoObj>();

            foreach (string fileName in fileEntries)
            {
                FileInfo fi = new FileInfo(fileName);
                // The extension match is case-sensitive, and names starting with a tilde, such as
                // lock files kept beside open documents, are skipped.
                if ((fi.Extension == ".pptx" || fi.Extension == ".ppt") && !fi.Name.StartsWith("~"))
                {
                    // Times are formatted with the machine's current culture, and the byte length
                    // is narrowed to int.
                    FileInfoObj thisFile = new FileInfoObj()
                    {
                        name = fi.Name,
                        fullName = fi.FullName,
                        extension = fi.Extension,
                        length = (int)fi.Length,
                        lastAccessTime = fi.LastAccessTime.ToString(),
                        lastWriteTime = fi.LastWriteTime.ToString(),
                        creationTime = fi.CreationTime.ToString(),
                        isReadOnly = fi.IsReadOnly
                    };
                    fileList.Add(thisFile);
                }
            }


            // An empty folder serialises as an empty JSON array.
            string json = JsonConvert.SerializeObject(fileList);
            OscController.AddToBundle(new OscMessage("/oscpoint/v2/files", json, System.Text.Encoding.UTF8.GetBytes(json)));
        }



    }
}
