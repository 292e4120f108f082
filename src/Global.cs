/*
 * Holds shared static settings: the server endpoint, resource paths for config tables, UI prefabs,
 * panel animations, icons, tanks, story images, effects and music, and ReadCfg, which loads four
 * config tables through CfgManager.
 */
using config;

public class Global
{

    public static string serverUrl = "game-server.example:7774";
    public static bool isNotShowStory = false;

    public static string cfgListFile = "CfgJson/ConfigList";
    /// <summary>
    /// Directory prefixes end with a slash so a file name can be appended directly.
    /// </summary>
    public static string cfgJsonDir = "CfgJson/";

    public static string panelLoading = "UIPrefab/PanelLoadingMask";
    public static string sceneLoading = "UIPrefab/PanelSceneMask";
    public static string panelScaleAni = "PanelAnim/PanelScaleAni";
    public static string panelRightAni = "PanelAnim/PanelRightAni";
    public static string tankHomeIconPath = "Icon/TankHomeIcon/";
    public static string tankHomeLockIcon = "Icon/TankHomeIcon/lock";

    public static string tankPrefabPath = "TankPrefab/";

    public static string storyImagePath = "Image/Story/";

    public static string bulletPrefab = "BulletPrefab/NormalBullet";
    public static string FireEffectPrefab = "ParticlesPrefab/Fire";
    public static string ExplosionEffectPrefab = "ParticlesPrefab/Explosion";

    /// <summary>
    /// Each music entry pairs a resource path with a float and is handed as a whole to
    /// SoundManager.PlayBgMusic.
    /// </summary>
    public static object[] bgMusic = new object[] { "Sound/BeiZhanMiLu", 0.7f };
    public static object[] fightMusic = new object[] { "Sound/6", 0.8f };

    public static void ReadCfg()
    {
        CfgManager.Read<Tank>();
        CfgManager.Read<Story>();
        CfgManager.Read<StrengthenCost>();
        CfgManager.Read<Test>();
    }
}
