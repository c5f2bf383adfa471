/*
 * Central constants for the game: UI colours, asset folder and prefix names, PlayerPrefs keys,
 * display formats, and the paths and URL used to find asset bundles. AmountToString shortens large
 * amounts. The local manifest path and the remote bundle URL are both built from the same fixed
 * platform folder name.
 */
using System.IO;
using System.Text;
using UnityEngine;

namespace IxsaNia
{
    public static class Constants
    {
        /// <summary>
        /// Integer division means amounts of 100000 or more print in whole thousands with a K, so
        /// 250999 gives "250K". 99999 prints as is, and negative amounts always print in full.
        /// </summary>
        public static string AmountToString(int amount)
        {
            if (amount / 100000 > 0)
            {
                return (amount / 1000).ToString() + "K";
            }
            else
            {
                return amount.ToString();
            }
        }

        /// <summary>
        /// Holds no {0} placeholder despite its name, so it works as a prefix rather than as a
        /// format string.
        /// </summary>
        public const string ProductTitleFormat = "com.elvalio.ixsania.";

        /// <summary>
        /// Unity names the manifest bundle after its build folder, so the platform name appears
        /// twice: StreamingAssets/android/android.
        /// </summary>
        public static string AssetBundleManifestPath => Path.Combine(Application.streamingAssetsPath, Path.Combine(Asset.BundlePlatform, Asset.BundlePlatform));

        public struct Attachment
        {
            /// <summary>
            /// (-1, -1) marks a part as not equipped; PlayerMechExtensions compares EquippedGrid
            /// against it, and Unequip writes it back.
            /// </summary>
            public static readonly Mech.Data.GridAxis UnequipAxis = new Mech.Data.GridAxis(-1, -1);
        }

        /// <summary>
        /// These use the three-argument Unity colour constructor, so alpha is 1.
        /// </summary>
        public struct Color
        {
            public static readonly UnityEngine.Color DarkTextColor = new UnityEngine.Color(0.18431373f, 0.5019608f, 0.9294118f);
            public static readonly UnityEngine.Color DarkImageColor = new UnityEngine.Color(0.6f, 0.6f, 0.6f);
            public static readonly UnityEngine.Color OrangeBtnColor = new UnityEngine.Color(0.93f, 0.47f, 0f);
            public static readonly UnityEngine.Color OrangeGradationColor = new UnityEngine.Color(1f, 0.87f, 0f);
            public static readonly UnityEngine.Color GrayButtonColor = new UnityEngine.Color(0.4f, 0.4f, 0.4f);
            public static readonly UnityEngine.Color GrayGradationColor = new UnityEngine.Color(0.7f, 0.7f, 0.7f);
        }

        public struct RarityColor
        {
            /// <summary>
            /// Five entries read by index, so any index used must be 0 to 4.
            /// </summary>
            public static readonly UnityEngine.Color[] EnhancerRarityColor = new UnityEngine.Color[]
            {
            new UnityEngine.Color(0.53f, 0.51f, 0.6f, 1f),
            new UnityEngine.Color(0.3f, 0.6f, 0.3f, 1f),
            new UnityEngine.Color(0.2f, 0.4f, 0.55f, 1f),
            new UnityEngine.Color(0.45f, 0.2f, 0.56f, 1f),
            new UnityEngine.Color(1f, 0.7f, 0, 1),
            };
        }

        public class Server
        {
            public struct Address
            {
                public const string Test = "https://api.game-server.example";
                public const string Live = "https://api.game-server.example";
            }

            public static string Url
            {
                get
                {
                    if (Debug.isDebugBuild)
                        return Address.Test;

                    return Address.Test;
                }
            }

            /// <summary>
            /// Ends with a slash so bundle names can be appended directly; with version 1.2 the
            /// path part is /assetbundles/1.2/android/.
            /// </summary>
            public static string AssetBundleUrl
            {
                get
                {
                    StringBuilder sb = new StringBuilder();
                    sb.Append(Url)
                        .AppendFormat("/assetbundles/{0}/{1}/", Application.version, Asset.BundlePlatform);
                    return sb.ToString();
                }
            }
        }

        public struct Asset
        {
            public const string VehicleFolder = "vehicles";
            public const string AttachmentFolder = "attachments";
            public const string AttachmentDataFolder = "attachments_data";
            public const string GunSpecDataFolder = "gun_spec";

            public const string VehiclePrefix = "vehicle_";
            public const string AttachmentPrefix = "attachment_";


            public const string CraftRequirementFolder = "craft";
            public const string CraftRequirementPrefix = "craft_requirement_";

            public const string ItemFolder = "items";
            public const string ItemPrefix = "item_";

            public const string SellFolder = "sells";
            public const string SellPrefix = "sell_";

            public const string UpgradeFolder = "upgrades";
            public const string UpgradePrefix = "upgrade_";

            public const string VehicleSkillFolder = "skill";

            public const string AssetBundleExtension = "";
            public const string AIStyleFolder = "ai_styles";
            public const string AIStylePrefix = "style_";

            public const string SpriteAtlasFolder = "spriteatlas";

            /// <summary>
            /// Shared by the manifest path and the bundle URL, so changing it moves both the local
            /// and the remote bundle lookups.
            /// </summary>
            public const string BundlePlatform = "android";
        }

        /// <summary>
        /// Keys into Unity PlayerPrefs; renaming one makes its saved value unreachable.
        /// </summary>
        public struct PlayerPrefsKey
        {
            public const string AssetBundleManifestCRC = "AssetBundleManifestCRC";
            public const string AutoCameraCentering = "AutoCameraCentering";
            public const string PowerSaving = "PowerSaving";
        }

        public struct StringFormat
        {
            /// <summary>
            /// With 3 this gives "x 3".
            /// </summary>
            public const string AmountFormat = "x {0}";
        }

        /// <summary>
        /// Every unit except seconds ends in a space, so joining them in day, hour, minute, second
        /// order gives text like "1D 2H 3M 4S".
        /// </summary>
        public struct TimeUnitFormat
        {
            public const string ScenodUnit = "{0}S";
            public const string MinUnit = "{0}M ";
            public const string HourUnit = "{0}H ";
            public const string DayUnit = "{0}D ";
        }

        public struct Unit
        {

            public const string ScenodUnit = "s";
            public const string FireRateUnit = " rpm";
            public const string PercentUnit = "%";
        }
    }
}
