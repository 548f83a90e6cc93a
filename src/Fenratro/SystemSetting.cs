/*
 * Holds the player's system settings (window, volumes, map, camera, graphics, mod) as one
 * serializable object. Default builds a fresh instance, SaveToFile writes any instance as JSON to
 * FileName in the working directory, and the Default(group) instance method resets one group of
 * fields in place. Default values partly come from GameConfig, so TalkVoiceOpen follows
 * GameConfig.PlayTalkAudio.
 */
using Fenratro.UI;
using Newtonsoft.Json;
using System;
using System.IO;

namespace Fenratro
{
    [Serializable]
    public class SystemSetting
    {
        /// <summary>
        /// Starts from the field initializers, replaces Graphics with a GraphicsSetting that has
        /// its three sub-settings created, and takes TalkVoiceOpen from GameConfig.PlayTalkAudio
        /// rather than the field's own true.
        /// </summary>
        public static SystemSetting Default()
        {
            return new SystemSetting
            {
                Graphics = new GraphicsSetting
                {
                    SkyDome = new GraphicsSetting.SkyDomeSetting(),
                    PostProcessing = new GraphicsSetting.PostProcessingSetting(),
                    Vegetation = new GraphicsSetting.VegetationSetting(),
                },
                TalkVoiceOpen = GameConfig.PlayTalkAudio,
            };
        }

        /// <summary>
        /// Relative path, so the file lands in the process working directory.
        /// </summary>
        public static string FileName = "System.setting";
        public bool FullScreen = true;
        public float WindowSizeX = 1600f;
        public float WindowSizeY = 900f;

        public float BGMVolume = 80f;
        public float AmbientVolume = 80f;
        public float SoundEffectVolume = 80f;
        public float VoiceVolume = 80f;
        public bool TalkVoiceOpen = true;

        public bool UseMinimap = true;
        public bool UseCompass = false;
        public bool MapPlayerPosition = false;
        public bool MapQuestIcon = true;

        public bool HorizontalReaction = false;
        public bool VerticalReaction = false;

        public bool IsRemoteMod = false;
        /// <summary>
        /// The plain initializer does not fill SkyDome, PostProcessing or Vegetation; Default and
        /// the Screen reset set all three.
        /// </summary>
        public GraphicsSetting Graphics { get; set; } = new GraphicsSetting();


        public float CameraSpeed = 1f;
        public bool CameraFollowCursor = true;

        public string CurrentMod = "J2";

        /// <summary>
        /// Writes the defaults to FileName, overwriting any existing file, and returns that same
        /// instance.
        /// </summary>
        public static SystemSetting CreateFile()
        {
            return SaveToFile(Default());
        }

       /// <summary>
       /// Json.NET serializes with default settings; File.WriteAllText replaces the whole file, and
       /// IO errors propagate to the caller.
       /// </summary>
       public static SystemSetting SaveToFile(SystemSetting systemSetting)
        {
            var setting = systemSetting;
            string jsonString = JsonConvert.SerializeObject(setting);
            File.WriteAllText(FileName, jsonString);
            return setting;
        }

        public SystemSetting SaveToFile()
        {
            return SaveToFile(this);
        }

        /// <summary>
        /// Changes only the fields of the chosen group and returns this, so calls can be chained,
        /// e.g. s.Default(SettingGroup.Audio).SaveToFile(); Vision3D and any other group leave the
        /// object unchanged.
        /// </summary>
        public SystemSetting Default(SettingGroup group)
        {
            switch (group)
            {
                case SettingGroup.Screen:
                    this.FullScreen = true;
                    this.WindowSizeX = 1600f;
                    this.WindowSizeY = 900f;
                    // A new GraphicsSetting replaces the old one entirely, so any reference held
                    // to the previous Graphics object no longer reflects this setting.
                    this.Graphics = new GraphicsSetting
                    {
                        SkyDome = new GraphicsSetting.SkyDomeSetting(),
                        PostProcessing = new GraphicsSetting.PostProcessingSetting(),
                        Vegetation = new GraphicsSetting.VegetationSetting(),
                    };
                    break;
                case SettingGroup.Audio:
                    this.AmbientVolume = 80;
                    this.BGMVolume = 80;
                    this.SoundEffectVolume = 80;
                    // The audio reset sets voice to 60, while the field initializer and Default()
                    // give 80.
                    this.VoiceVolume = 60;
                    this.TalkVoiceOpen = GameConfig.PlayTalkAudio;
                    break;
                case SettingGroup.Operation:
                    this.CameraSpeed = 1;
                    this.HorizontalReaction = false;
                    this.VerticalReaction = false;
                    this.CameraFollowCursor = true;
                    break;
                case SettingGroup.Game:
                    this.UseMinimap = true;
                    this.UseCompass = false;
                    this.MapPlayerPosition = false;
                    this.MapQuestIcon = true;
                    break;
                case SettingGroup.Vision3D:
                    break;
                default:
                    break;
            }
            return this;
        }
    }
}
