/*
 * Sets the Windows desktop wallpaper to an image file by calling SystemParametersInfo from user32
 * with the set-wallpaper action. The two flags combined in Set store the change in the user
 * profile and broadcast it so running windows pick it up.
 */
using Microsoft.Office.Interop.PowerPoint;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using NLog;

namespace OSCPoint
{
    public static class Wallpaper
    {
        [DllImport("user32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern int SystemParametersInfo(int uAction, int uParam, string lpvParam, int fuWinIni);

        public static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        public const int SPI_SETDESKWALLPAPER = 20;
        public const int SPIF_UPDATEINIFILE = 0x01;
        public const int SPIF_SENDCHANGE = 0x2;

        //set the desktop wallpaper
        public static void Set(string ImgPath)
        {
            SystemParametersInfo(SPI_SETDESKWALLPAPER, 0, ImgPath, (SPIF_UPDATEINIFILE | SPIF_SENDCHANGE));
        }
    }
}
