/*
 * Holds the game's tunable settings as static members of GameConfig, grouped into asset paths,
 * loading switches, save limits, character, world-time, battle, compass, scene-loading and culling
 * values, most marked for Json.NET. The culling thresholds live in one shared CullingLevelValue
 * instance instead of loose statics. Format strings with {0} and {1} placeholders are filled by
 * callers with ids; GetModelPathFormat picks which model format applies, and GetSaveFilePath
 * builds save-file paths. Logger wraps Unity's Debug output, and its level check reads
 * GameConfig.LogLevel, so changing that static changes what gets printed.
 */
using Fenratro.Data;
using Fenratro.Data.Converter;
using Fenratro.UI;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System;
using System.IO;
using System.Text;
using UnityEngine;

namespace Fenratro
{
    /// <summary>
    /// Integer thresholds for culling and scene loading, rising from Closest = 4 to TerrainVisible
    /// = 768; GameConfig keeps one instance in LodLevelValue, so a value changed there is seen by
    /// every reader of that field.
    /// </summary>
    public class CullingLevelValue
    {
        [JsonProperty]
        public int Closest = 4;
        [JsonProperty]
        public int Near = 8;
        [JsonProperty]
        public int Mid = 16;
        [JsonProperty]
        public int Far = 32;
        [JsonProperty]
        public int NpcVisible = 40;
        [JsonProperty]
        public int NpcPool = 60;
        [JsonProperty]
        public int SceneLoad64 = 64;
        [JsonProperty]
        public int SceneLoad96 = 96;
        [JsonProperty]
        public int SceneLoad128 = 128;
        [JsonProperty]
        public int SceneLoad256 = 256;
        [JsonProperty]
        public int SceneLoad512 = 512;
        [JsonProperty]
        public int TerrainVisible = 768;
    }


    /// <summary>
    /// Every member is static, so the values are shared process-wide and GameConfig is never used
    /// through an instance; JsonProperty or JsonIgnore marks each member for Json.NET, while a few,
    /// such as ScreenShotCount and NpcCapsuleRadius, carry neither.
    /// </summary>
    [System.Serializable]
    public sealed class GameConfig
    {

        /* 工程项目资源 */
        #region Resource


        #region Config
        // Config.json file location
        [JsonProperty]
        public static string ConfigName = "Config.json";

        //截图路径
        [JsonIgnore]
        public static string ScreenShotPath = "ScreenShot/ScreenShot{0}.png";

        // 截图数目
        public static int ScreenShotCount = 0;
        #endregion

        #region AssetBundle
        // AssetBundle 路径
        [JsonProperty]
        public static string AssetBundlePath = "AssetBundles/";
        // AssetBundle.sheet location
        [JsonProperty]
        public static string AssetBundleSheet = "AssetBundles/AssetBundle.sheet";
        //   AssetBundle 常驻内存大小单位MB
        [JsonProperty]
        public static int AssetBundlePreloadSizeMB = 50;
        //   AssetBundle 常驻内存数量
        [JsonProperty]
        public static int AssetBundleMaxCount = 100;


        #endregion



        #region 待优化的开关
        // 开关所有按需加载
        [JsonProperty]
        public static bool IsLoadAll = true;
        // 开关Npc模型加载
        [JsonProperty]
        public static bool IsLoadNpc = true;
        //开关 事件区域
        [JsonProperty]
        public static bool IsLoadEventCube = true;
        // 加载一次性事件区域
        [JsonProperty]
        public static bool IsLoadTriggerCubeOnStart = false;
        // 绘制gizmos
        [JsonProperty]
        public static bool IsDrawGizmos = false;
        // 开放所有传送点
        [JsonProperty]
        public static bool IsOpenAllTeleporters = false;
        // 加载的场景是AssetBundle
        [JsonProperty]
        public static bool IsAssetBundleLoadScene = true;
        // 资源只从AssetBundle加载
        [JsonProperty]
        public static bool IsResourcesLoadFromAssetBundle = true;
        // 透视相机
        [System.Obsolete]
        [JsonProperty]
        public static bool UsePerspectiveCamera = true;
        // 自动设置场合物件的开关
        [JsonProperty]
        public static bool AutoCloseRoomInObject = true;
        // 动态加载Json文件
        [JsonProperty]
        public static bool ReloadJson = true;
        // 开启SRDebug
        [JsonProperty]
        public static bool OpenDebugTools = false;
        #endregion

        #region SaveData
        // 手动存档数
        [JsonProperty]
        public static int SaveFileMaxCount = 20;
        // 自动存档数
        [JsonProperty]
        public static int AutoSaveFileMaxCount = 3;
        // 存档版本号
        [JsonProperty]
        public static string SaveDataVersion = "FENRATRO_1_0";
        #endregion

        #region Resources Path

        /// <summary>
        /// Private format used only by GetSaveFilePath: {0} takes the SaveType name and {1} the
        /// zero-padded index.
        /// </summary>
        [JsonIgnore]
        static string SaveFilePath = "SaveData/{0}{1}.save";

        #endregion //Resources Path


        #region 图片
        /// <summary>
        /// Five loading-screen sprite paths, numbered 00 to 04.
        /// </summary>
        [JsonProperty]
        public static string[] LoadingImage = new string[]
        {
            "UI/Sprite/Loading/loading_00.png",
            "UI/Sprite/Loading/loading_01.png",
            "UI/Sprite/Loading/loading_02.png",
            "UI/Sprite/Loading/loading_03.png",
            "UI/Sprite/Loading/loading_04.png"
        };
        #endregion //图片

        #region Video

        //開場視頻
        [JsonProperty]
        public static string LogoVideo = "Logo.mp4";

        //開場視頻
        [JsonProperty]
        public static string OpeiningVideo = "Opening.mp4";

        //結尾視頻
        [JsonProperty]
        public static string EndingVideo = "Ending.mp4";
        #endregion //Video


        #region UI
        /// <summary>
        /// Filled with an ending id; with DefaultEndingMovieId it becomes
        /// "UI/Final/Ending00.prefab".
        /// </summary>
        [JsonProperty]
        public static string EndingMoviePathFormat = "UI/Final/{0}.prefab";

        [JsonProperty]
        public static string DefaultEndingMovieId = "Ending00";
        #endregion //UI

        #region BGM

        [JsonProperty]
        public static string TitleBGM = "J2010.wav";

        #endregion //BGM
        #endregion //工程项目资源


        #region 游戏配置
        /* 测试 */
        #region test
        // 可以跳過片頭動畫
        [JsonProperty]
        public static bool CanSkipFirstOpening = true;

        #endregion /*test*/

        // 场景物件
        [JsonProperty]
        public static string MainGameObjectName = "Game";

        #region 角色相关
        /// <summary>
        /// Id string for the player's appearance, used as it stands.
        /// </summary>
        [JsonProperty]
        public static string PlayerAppearanceId = "ma99998";

        [JsonProperty]
        public static string PlayerTag = "Player";

        // 玩家角色姓氏
        [JsonProperty]
        public static string PlayerSurname = "小";

        // 玩家角色名字
        [JsonProperty]
        public static string PlayerName = "虾米";

        // 玩畫角色性別 
        [JsonProperty]
        public static Gender Gender = Gender.Male;

        //玩家初始地圖坐標
        [JsonProperty]
        [JsonConverter(typeof(ShortVector3Converter))]
        public static Vector3 PlayerPosition = new Vector3(-4.69f, 150.119f, -1319.702f);

        //Npc 
        [JsonProperty]
        public static float NpcMoveSpeed = 1.25f; // Npc 玩家 移動速度

        /// <summary>
        /// Capsule height; NpcCapsuleRadius below is the matching radius and TerrainRadiusScale
        /// scales the terrain contact point.
        /// </summary>
        [JsonProperty]
        public static float NpcCapsuleHeight = 1.8f;    // Npc 玩家 膠囊的高度

        //Npc 玩家 膠囊的半徑
        public static float NpcCapsuleRadius = 0.35f;

        //Npc 玩家 膠囊和地表碰撞點系數(較高碰撞點係數)
        [JsonProperty]
        public static float TerrainRadiusScale = 1.5f;

        // 同行成員 數量(不包含自己 最大 4 在戰鬥中可用 )
        [JsonProperty]
        public static int TeammatesMaxCount = 4;
        #endregion 角色相關

        #region 世界時間
        // 每天的遊戲時長 108
        [JsonProperty]
        public static float DayLengthInMinutes = 108;

        // 遊戲開始世界時間
        [JsonProperty]
        [JsonConverter(typeof(IsoDateTimeConverter))]
        public static DateTime DefaultWorldTime = new DateTime(2018, 07, 10, 7, 00, 0);

        #endregion


        /// <summary>
        /// Lower and upper bound of the range for skill properties at player creation; Min should
        /// not exceed Max.
        /// </summary>
        [JsonProperty]
        public static int CreatePlayerSkillPropertyMin = 25;
        [JsonProperty]
        public static int CreatePlayerSkillPropertyMax = 40;

        // 每朋友度賣出的收益
        [JsonProperty]
        public static int SellMoneyPerFriendly = 100;

        /// <summary>
        /// Id string of the default quiver, used as it stands.
        /// </summary>
        [JsonProperty]
        public static string DefaultQuiver = "ac6e0047";

        [JsonProperty]
        public static string DefaultBaseModelPath = "Character/ma00000/Prefab/ma00000.prefab";
        [JsonProperty]
        public static string ManUnderWear = "Character/ma20000/Prefab/ma20000.prefab";
        [JsonProperty]
        public static string WomanUnderWear = "Character/wa20000/Prefab/wa20000.prefab";
        [JsonProperty]
        public static string KidUnderWear = "Character/ka20000/Prefab/ka20000.prefab";

        /// <summary>
        /// The id fills {0} twice, so "ma00000" gives "Character/ma00000/Prefab/ma00000.prefab";
        /// the Animal and Static formats follow the same pattern under their own folders.
        /// </summary>
        [JsonProperty]
        public static string HumanModelPathFormat = "Character/{0}/Prefab/{0}.prefab";
        [JsonProperty]
        public static string AnimalModelPathFormat = "Character/Animal/{0}/Prefab/{0}.prefab";
        [JsonProperty]
        public static string StaticModelPathFormat = "Character/Ateam/{0}/Prefab/{0}.prefab";

        /// <summary>
        /// Folder prefix alone, without the per-model format.
        /// </summary>
        [JsonProperty]
        public static string AnimalModelPath = "Character/Animal/";

        /// <summary>
        /// Chooses a format by the name's prefix: "al..." gives AnimalModelPathFormat, "at..."
        /// gives StaticModelPathFormat, and anything else, including an empty name, falls back to
        /// HumanModelPathFormat; a null name throws. The match is case-sensitive, so "AL01" is
        /// treated as human.
        /// </summary>
        public static string GetModelPathFormat(string modelName)
        {
            if(modelName.StartsWith("al"))
            {
                return AnimalModelPathFormat;
            }
            else if(modelName.StartsWith("at"))
            {
                return StaticModelPathFormat;
            }
            return HumanModelPathFormat;
        }

        // BGM PATH
        [JsonProperty]
        public static string BGMPath = "Resources_Audio/BGM/";
        /// <summary>
        /// {0} takes the talk audio file name inside the Talk folder.
        /// </summary>
        [JsonProperty]
        public static string TalkAudioPath = "Resources_Audio/Talk/{0}";

        #region UI音效
        /// <summary>
        /// Sound ids for UI confirm, cancel, slide and mute, passed as ids rather than paths.
        /// </summary>
        [JsonProperty]
        public static string UIConfirmSoundID = "Confirm";
        [JsonProperty]
        public static string UICancelSoundID = "Cancel";
        [JsonProperty]
        public static string UISlideSoundID = "Slide";
        [JsonProperty]
        public static string MuteSoundID = "Mute";
        #endregion //UI音效

        // 头像路径
        [JsonProperty]
        public static string HeadImagePath = "UI/Sprite/HeadImage/{0}.png";
        // 物品图标的存放地址
        [JsonProperty]
        public static string IconPath = "UI/Sprite/Icon/{0}.png";

        // 成就物品图标的存放地址
        public static string AchievementIconPath = "UI/Sprite/Achievement/Node/{0}.png";

        // 技能图标路径
        public static string SkillIconPath = "UI/Sprite/SkillTree/Node/{0}.png";

        // 天赋图标路径
        public static string TalentIconPath = "UI/Sprite/TalentTree/Node/{0}.png";

        // Buffer图标的存放路径
        public static string BufferIconPath = "UI/Sprite/Buffer/{0}.png";

        // 特效json路径
        [JsonProperty]
        public static string EffectPath = "Config/Effect/";

        // 特效json路径
        [JsonProperty]
        public static string EffectPathFormat = "Config/Effect/{0}.json";

        // 特效Prefab路径
        [JsonProperty]
        public static string EffectPrefabPath = "Resources_Art/Art3D/Effects";

        // 特效Prefab路径
        [JsonProperty]
        public static string EffectPrefabPathFormat = "Resources_Art/Art3D/Effects/{0}.prefab";

        // 角色称谓脚本
        [JsonProperty]
        public static string NickNameScriptPath = "Config/NickName/";

        // 动作音效
        [JsonProperty]
        public static string AudioClipPath = "Resources_Art";

        // 动作音效
        [JsonProperty]
        public static string AudioClipPathFormat = "Resources_Art/{0}.wav";

        // 动画播放脚本
        [JsonProperty]
        public static string MovieEventPath = "Config/MovieEvent";

        // 动画播放脚本
        [JsonProperty]
        public static string MovieEventPathFormat = "Config/MovieEvent/{0}.json";

        // 播放对白语音
        [JsonProperty]
        public static bool PlayTalkAudio = true;

        /// <summary>
        /// Area id kept as an id string.
        /// </summary>
        [JsonProperty]
        public static string PublicArea = "ar00000";
        /// <summary>
        /// Prefix for flag names; callers add their own suffix.
        /// </summary>
        [JsonProperty]
        public static string SecretForgeFlag = "SecretForge_";

        /// <summary>
        /// {0} takes the help image name.
        /// </summary>
        [JsonProperty]
        public static string HelpImagePath = "UI/Sprite/Help/{0}.png";

        #region Achievement 成就
        /// <summary>
        /// Name prefixes that tell the achievement kinds apart: plain "A_", total "AA_", timed
        /// "TA_", and "Reward_" for rewards.
        /// </summary>
        [JsonProperty]
        public static string AchievementTitle = "A_";

        [JsonProperty]
        public static string TotalAchievementTitle = "AA_";

        [JsonProperty]
        public static string TimedAchievementTitle = "TA_";
        [JsonProperty]
        public static string AchievementRewardTitle = "Reward_";
        #endregion //Achievement




        /// <summary>
        /// Boss NPC id and the name of the flag that goes with it.
        /// </summary>
        [JsonProperty]
        public static string BossId = "n07001";
        [JsonProperty]
        public static string BossSetFlag = "BossSet";


        #region Animator 动画控制器

        // NPC 动画控制器
        [JsonProperty]
        public static string NpcMaleAnimatorPath = "Characters/Animator/NPCMaleOverride.overrideController";
        /// <summary>
        /// Female and child override controllers sit beside the male one in the same folder.
        /// </summary>
        [JsonProperty]
        public static string NpcFemaleAnimatorPath = "Characters/Animator/NPCFemaleOverride.overrideController";
        [JsonProperty]
        public static string NpcChildAnimatorPath = "Characters/Animator/NPCChildOverride.overrideController";
        /// <summary>
        /// Folder only; animal controllers are picked inside it per model.
        /// </summary>
        [JsonProperty]
        public static string NpcAnimalAnimatorPath = "Characters/Animator/Animal/";

        /// <summary>
        /// Folder holding NPC animation clips.
        /// </summary>
        [JsonProperty]
        public static string NpcAnimationPath = "Character/All_action/Animation/";



        // 战斗动画控制器
        [JsonProperty]
        public static string BattleAnimatorPath = "Characters/Animator/BattleOverride.overrideController";
        #endregion //Animator



        #region 战斗相关
        /// <summary>
        /// Movement speed on the battle field, far below NpcMoveSpeed outside battle.
        /// </summary>
        [JsonProperty]
        public static float BattleMoveSpeed = 0.15f; // 战斗 移动速度
        /// <summary>
        /// Radius value for the zone of control around a battle unit.
        /// </summary>
        [JsonProperty]
        public static float ZoneOfControlRadius = 0.6f;

        // 离开战斗场地时展示触发范围盒子
        [JsonProperty]
        public static bool ShowEventCubeWhenBattle = true;

        /// <summary>
        /// Battle config folder; BattleConfigPathFormat below adds "{0}.json" to the same folder.
        /// </summary>
        [JsonProperty]
        public static string BattleConfigPath = "Config/BattleConfig/";

        // 战斗脚本 Buff
        [JsonProperty]
        public static string BattleBuffScriptPath = "Config/BattleConfig/Buffer/";
        /// <summary>
        /// Folder for buff scripts used outside battle, a sibling of BattleBuffScriptPath.
        /// </summary>
        [JsonProperty]
        public static string NormalBuffScriptPath = "Config/BattleConfig/NormalBuffer/";
        // 战斗脚本 AI
        [JsonProperty]
        public static string BattleAIScriptPath = "Config/BattleConfig/AI/";
        /// <summary>
        /// {0} takes a battle id, e.g. "b01" gives "Config/BattleConfig/b01.json".
        /// </summary>
        [JsonProperty]
        public static string BattleConfigPathFormat = "Config/BattleConfig/{0}.json";

        // 技能
        [JsonProperty]
        public static string SkillScriptPath = "Config/SkillTree/Skill/";

        // 战斗 BGM
        [JsonProperty]
        public static string BattleBGM = "J2009.wav";

        // 战斗结算 BGM
        [JsonProperty]
        public static string BattleSummaryBGM = "J2021.wav";

        // 主角技能栏最大数量
        [JsonProperty]
        public static int MaxSkillShortcutCount = 6;
        /// <summary>
        /// AP costs of battle actions: using an item costs 3, changing weapon 1, changing neigong
        /// 4.
        /// </summary>
        [JsonProperty]
        public static int UseItemAp = 3;
        [JsonProperty]
        public static int ChangeWeaponAp = 1;
        [JsonProperty]
        public static int ChangeNeigongAp = 4;

        #endregion

        #region Compass


        // 罗盘UI显示最远任务距离
        [JsonProperty]
        public static float UICompassQuestMax = 1000000f;
        // 罗盘UI显示最远位置距离
        [JsonProperty]
        public static float UICompassAreaMax = 200f;
        // 罗盘UI显示范围
        [JsonProperty]
        public static float UICompassAngle = 120f;

        #endregion


        #region 解卡
        /// <summary>
        /// Flag name for the stuck-escape action.
        /// </summary>
        [JsonProperty]
        public static string EscapeFlag = "StuckEscape";
        #endregion


        #region 场景加载

        /// <summary>
        /// Scene names to load in the 64 group; every entry starts with that number, matching the
        /// SceneLoad64 threshold in CullingLevelValue, and the 96, 128 and 256 arrays below follow
        /// the same pattern.
        /// </summary>
        [JsonProperty]
        public static string[] SceneLoad64 = new string[]
        {
            "64AFS_Bush",
            "64ENV_Animals",
            "64SpDetailThing",
        };

        /// <summary>
        /// Single scene in the 96 group.
        /// </summary>
        [JsonProperty]
        public static string[] SceneLoad96 = new string[]
        {
            "96Vegetation",
        };

        /// <summary>
        /// Three scenes in the 128 group.
        /// </summary>
        [JsonProperty]
        public static string[] SceneLoad128 = new string[]
        {
            "128BigMap_IOC",
            "128Cave",
            "128RockNoVS",
        };

        /// <summary>
        /// Single scene in the 256 group.
        /// </summary>
        [JsonProperty]
        public static string[] SceneLoad256 = new string[]
        {
            "256Tree",
        };
        #endregion




        #region 剔除



        /// <summary>
        /// The one shared set of culling thresholds; replacing this object rather than editing its
        /// fields changes what later readers see.
        /// </summary>
        [JsonProperty]
        public static CullingLevelValue LodLevelValue = new CullingLevelValue();


        #region NevMesh

        /// <summary>
        /// Switches navmesh use on or off.
        /// </summary>
        [JsonProperty]
        public static bool NevMeshEnabled = true;

        /// <summary>
        /// {0} and {1} take the x and z cell indices, e.g. 3 and -2 give
        /// "Resources_Art/NavMesh/Nav_x3_z-2.asset".
        /// </summary>
        [JsonProperty]
        public static string NavMeshPathFormat = "Resources_Art/NavMesh/Nav_x{0}_z{1}.asset";
        #endregion NevMesh

        #region


        /// <summary>
        /// Folder name for mods.
        /// </summary>
        [JsonProperty]
        public static string ModDirectory = "Mod";


        /// <summary>
        /// Switch for whether a movie waits on NPCs.
        /// </summary>
        [JsonProperty]
        public static bool IsMovieWaitNpc = true;


        /// <summary>
        /// Name of the default mod, kept as a literal.
        /// </summary>
        [JsonProperty]
        public static string DefaultModName = "河洛群侠传";
        #endregion //mod
        /// <summary>
        /// Distance thresholds for the IOC LOD steps, 96 then 192, with IOC_Hide_Delay as the hide
        /// delay value.
        /// </summary>
        [JsonProperty]
        public static int IOC_Lod1_Distance = 96;

        [JsonProperty]
        public static int IOC_Lod2_Distance = 192;

        [JsonProperty]
        public static int IOC_Hide_Delay = 30;


        #region Console Log Level

        /// <summary>
        /// Logger compares against this by enum order; at NONE, leveled Logger.Log calls print only
        /// NONE-level messages, while LogFormat and LogWarning print nothing at all.
        /// </summary>
        [JsonProperty]
        public static Logger.LogLevel LogLevel = Logger.LogLevel.NONE;
        #endregion

        #endregion //剔除




        /* 其他 */
        #region other
        [JsonProperty]
        public static bool PreLoadScene = true;
        /// <summary>
        /// Preload switches for NPCs and event cubes, beside PreLoadScene.
        /// </summary>
        [JsonProperty]
        public static bool PreLoadNPC = true;
        [JsonProperty]
        public static bool PreloadEventCube = true;
        #endregion //other
        #endregion //游戏配置


        #region 其它

        /// <summary>
        /// Platform and version strings kept as literals without JSON marks.
        /// </summary>
        public static string GamePlatform = " wsc";
        public static string GameVersion = "J2 1.25";

        /// <summary>
        /// Switch for dynamic dll loading.
        /// </summary>
        [JsonProperty]
        public static bool DynamicLoadDll = true;

        #endregion //其它

        #region FilePath

        /// <summary>
        /// Builds the relative save path from SaveFilePath and logs it at MESSAGE level; the log
        /// only shows when LogLevel is MESSAGE or higher.
        /// </summary>
        public static string GetSaveFilePath(SaveType type, int index, string rootPath = null)
        {
            // The "000" format pads the index to three digits, so index 7 gives "SaveData/" + the
            // type name + "007.save"; indexes of 1000 or more print all their digits.
            string newPath = string.Format(SaveFilePath, type.ToString(), index.ToString("000"));
            Logger.Log("================Save : " + newPath, Logger.LogLevel.MESSAGE, "white");
            return newPath;
        }

        #endregion //FilePath
    }



    /// <summary>
    /// Thin wrapper over UnityEngine.Debug; only Log(object, ...), LogFormat and LogWarning consult
    /// GameConfig.LogLevel, and the other three always print.
    /// </summary>
    public static class Logger
    {
        /// <summary>
        /// Declaration order matters because Log compares levels numerically: NONE = 0 through MAX
        /// = 7.
        /// </summary>
        public enum LogLevel
        {
            NONE,
            MESSAGE,
            INFO,
            NOTICE,
            DEBUG,
            WARNING,
            ERROR,
            MAX
        }

        /// <summary>
        /// The caller-info attributes fill the last three parameters at compile time, so callers
        /// pass only the message, level and color.
        /// </summary>
        public static void Log(object message, LogLevel level = LogLevel.MESSAGE, string color = "white",
            [System.Runtime.CompilerServices.CallerMemberName] string memberName = "",
            [System.Runtime.CompilerServices.CallerFilePath] string sourceFilePath = "",
            [System.Runtime.CompilerServices.CallerLineNumber] int sourceLineNumber = 0)
        {
            // A message prints only when its level is at or below the configured one; with
            // LogLevel = INFO, MESSAGE and INFO print while DEBUG, WARNING and ERROR do not.
            if (level > GameConfig.LogLevel)
                return;

            // Prefixes the caller's file name, member and line, e.g. "[Player.cs][Move][10] text".
            var msg = "[" + Path.GetFileName(sourceFilePath) + "]" + "[" + memberName + "]" + "[" + sourceLineNumber + "] " + message;

            // Unity rich-text tags show the level in yellow and the message in the given color
            // name.
            Debug.Log(string.Format("<color=yellow>[{0}]</color><color={1}>{2}</color>", level.ToString(), color, msg));
        }

        /// <summary>
        /// Shared buffer reused by the params overload, cleared at the start of each call.
        /// </summary>
        static StringBuilder sb = new StringBuilder();
        /// <summary>
        /// Never filtered by LogLevel; each element is written on its own line through ToString, so
        /// a null element throws.
        /// </summary>
        public static void Log(params object[] message)
        {
            sb.Clear();
            for (int i = 0; i < message.Length; i++)
                sb.AppendLine(message[i].ToString());

            Debug.Log(sb.ToString());
        }


        /// <summary>
        /// Skips output only at NONE; at every other level the format string and args go straight
        /// to Debug.LogFormat.
        /// </summary>
        public static void LogFormat(string message, params object[] args)
        {
            if (GameConfig.LogLevel == LogLevel.NONE)
                return;

            Debug.LogFormat(message, args);
        }

        /// <summary>
        /// Never filtered; errors always reach the Unity console with the same caller prefix as
        /// Log.
        /// </summary>
        public static void LogError(object message,
            [System.Runtime.CompilerServices.CallerMemberName] string memberName = "",
            [System.Runtime.CompilerServices.CallerFilePath] string sourceFilePath = "",
            [System.Runtime.CompilerServices.CallerLineNumber] int sourceLineNumber = 0)
        {
            var msg = "[" + Path.GetFileName(sourceFilePath) + "]" + "[" + memberName + "]" + "[" + sourceLineNumber + "] " + message;
            Debug.LogError(msg);
        }

        /// <summary>
        /// Passes the exception to Unity unchanged and unfiltered.
        /// </summary>
        public static void LogException(Exception e)
        {
            Debug.LogException(e);
        }

        /// <summary>
        /// Unlike Log, this checks only for NONE, so a warning prints at every other level, MESSAGE
        /// included.
        /// </summary>
        public static void LogWarning(object message,
            [System.Runtime.CompilerServices.CallerMemberName] string memberName = "",
            [System.Runtime.CompilerServices.CallerFilePath] string sourceFilePath = "",
            [System.Runtime.CompilerServices.CallerLineNumber] int sourceLineNumber = 0)
        {
            if (GameConfig.LogLevel == LogLevel.NONE)
                return;

            var msg = "[" + Path.GetFileName(sourceFilePath) + "]" + "[" + memberName + "]" + "[" + sourceLineNumber + "] " + message;
            Debug.LogWarning(msg);
        }
    }



}
