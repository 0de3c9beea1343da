/*
 * True only in the Windows or macOS editor and in Windows, Linux or macOS standalone players; any
 * other platform returns false.
 */
using UnityEngine;

namespace lemon
{
    public class PlatformUtils
    {
        public static bool IsDesktopPlatform()
        {
            return Application.platform == RuntimePlatform.WindowsEditor || Application.platform == RuntimePlatform.OSXEditor || Application.platform == RuntimePlatform.WindowsPlayer || Application.platform == RuntimePlatform.LinuxPlayer || Application.platform == RuntimePlatform.OSXPlayer;
        }
    }
}
