/*
 * Switches the game to a fullscreen resolution picked by a height preset and saves that preset in
 * PlayerPrefs. Set keeps the current screen aspect ratio, asks GetHeight for a height that suits
 * that ratio and derives the width from it, while the Native preset reapplies the current screen
 * size unchanged.
 */
using UnityEngine;

namespace MiveRix
{
    public class CaltavioResolutionSetting
    {
        public struct ResolutionDefine
        {
            public const int Low = 720;
            public const int High = 1080;
            public const int Native = 0;
        }

        public const string PlayerPrefsKey = "Resolution";
        
        public static void Set(int define)
        {
            int width = Screen.width;
            int height = Screen.height;

            if (define != ResolutionDefine.Native)
            {
                float aspectRatio = (float)width / height;
                height = GetHeight(aspectRatio, define);
                // Width follows from the new height and the old ratio: on 2560x1440 (ratio about
                // 1.778) with High, height is 1080 and width is round(1080 * 1.778) = 1920.
                width = Mathf.RoundToInt(height * aspectRatio);
            }

            // Always fullscreen, with 30 passed as the refresh rate.
            Screen.SetResolution(width, height, true, 30);
            PlayerPrefs.SetInt(PlayerPrefsKey, define);
        }

        // 각각 16:9, 16:10, 3:2 해상도
        static int GetHeight(float aspectRatio, int define)
        {
            int height;
            if (aspectRatio >= 1.7f)
            {
                height = define;
            }
            else if (aspectRatio >= 1.6f)
            {
                // Below 1.7 the preset value is not used as a height; any define other than Low
                // gets the larger fixed height, so a 1.6 ratio with High gives 1200.
                height = ResolutionDefine.Low==define ? 800 : 1200;
            }
            else if (aspectRatio >= 1.5f)
            {
                height = ResolutionDefine.Low==define ? 700 : 1000;
            }
            else
            {
                // Any ratio under 1.5, including portrait screens, lands here.
                height = ResolutionDefine.Low==define ? 768 : 1152;
            }
            return height;
        }
    }
}
