/*
 * Opens, activates and closes PowerPoint presentations on request and sets the folder they are
 * opened from. That folder is the user profile path plus a relative path held in settings, which
 * SetPath normalises before storing. OpenFile and SetPath both resolve paths and refuse any that
 * land outside their base folder. Opening and closing do nothing while file access is disabled in
 * settings, and a successful SetPath pushes fresh file feedbacks.
 */
using System;
using System.Linq;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.PowerPoint;
using System.Windows.Forms;
using System.Diagnostics;
using Microsoft.VisualStudio.Tools.Applications.Runtime;
using System.IO;
using NLog;
using OSCPoint;

namespace OSCPoint
{
    public class FileActions
    {
        public static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        public static string GetFullPath()
        {
            return Environment.GetFolderPath(Environment.SpecialFolder.UserProfile) + Properties.Settings.Default.path;
        }

        public static void OpenFile(string name)
        {
            if (!Properties.Settings.Default.enableFileAccess)
            {
                return;
            }
            // The name is appended as given, so it may hold subfolders or .. segments; the checks
            // below judge the combined result.
            string fullPath = GetFullPath() + @name;
            if (!File.Exists(fullPath))
            {
                Logger.Debug("File not found: " + fullPath);
                return;
            }
            // Path.GetFullPath collapses .. segments, so with base C:\P\Shows\ the name ..\x.pptx
            // resolves to C:\P\x.pptx, which does not start with the base and is refused.
            if (!Path.GetFullPath(fullPath).StartsWith(Path.GetFullPath(GetFullPath())))
            {
                Logger.Debug("File not in the files folder: " + fullPath);
                return;
            }
            // The extension test is case-sensitive, so a file named A.PPTX is refused.
            if (!name.EndsWith(".ppt") && !name.EndsWith(".pptx"))
            {
                Logger.Debug("File not a PowerPoint file: " + fullPath);
                return;
            }
            Logger.Debug("Opening file: " + fullPath);
            try
            {
                // Starting a file path opens it with the application the shell associates with its
                // extension.
                System.Diagnostics.Process.Start(fullPath);
            }
            catch (Exception error)
            {
                Logger.Error(error);
            }

        }

        public static void ActivateFile(string name)
        {
            // Matches the presentation's Name exactly and activates only the first match; unlike
            // opening and closing, this runs even when file access is disabled.
            foreach (Presentation pres in Globals.ThisAddIn.Application.Presentations)
            {
                if (pres.Name == name)
                {
                    Logger.Debug("Activating file: " + name);
                    pres.Windows[1].Activate();
                    break;
                }
            }
        }

        public static void CloseFile(string name, string action)
        {
            if (Properties.Settings.Default.enableFileAccess == false)
            {
                Logger.Debug("File access disabled, ignoring close request");
                return;
            }

            Logger.Debug("Closing file: " + name);
            foreach (Presentation pres in Globals.ThisAddIn.Application.Presentations)
            {

                if (pres.Name == name)
                {
                    Logger.Debug("Closing file: " + name);
                    // A presentation with no unsaved changes skips the switch and is closed
                    // whatever the action is.
                    if (pres.Saved == MsoTriState.msoFalse)
                    {
                        Logger.Debug(name + " has unsaved changes, handling now");
                        // The action is the OSC address: save then close, refuse to close, or
                        // close without saving; any other value leaves the switch and the
                        // presentation is closed.
                        switch (action)
                        {
                            case "/files/close/save":
                                Logger.Debug("Saving file: " + name);
                                pres.Save();
                                break;
                            case "/files/close":
                                Logger.Debug("Not saving file, aborting close: " + name);
                                return;
                            case "/files/close/force":
                                Logger.Debug("Closing file without saving: " + name);
                                break;

                        }
                    }
                    pres.Close();
                    return;
                }
            }
            // Reached only when no open presentation has the requested name.
            Logger.Debug("CloseFile: File not found, nothing closed: " + name);
        }

        public static void SetPath(string path)
        {
            // These steps leave exactly one backslash on each side, so \\Shows\\ becomes \Shows\,
            // the form GetFullPath expects.
            path = path.TrimStart('\\');
            path = path.TrimEnd('\\');
            // Splitting on every invalid character and joining the pieces with nothing removes
            // those characters.
            path = string.Join("", path.Split(Path.GetInvalidPathChars()));
            path = @"\" + path;
            path += @"\";
            string userProfile = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
            // Rejects paths that resolve outside the profile, e.g. ..\Other becomes \..\Other\ and
            // resolves to a folder beside the profile.
            if (!Path.GetFullPath(userProfile + path).StartsWith(Path.GetFullPath(userProfile + @"\")))
            {
                Logger.Debug("Path not in the user profile: " + path);
                return;
            }
            Logger.Debug("Setting path: " + path);
            Properties.Settings.Default.path = path;
            Properties.Settings.Default.Save();
            // The new folder's listing is queued for receivers straight away.
            FileFeedbacks.RefreshFileFeedbacks();
        }






    }
}
