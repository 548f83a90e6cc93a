/*
 * Builds the audio settings once, in the constructor: each area key from game data maps to that
 * area's music list. The sound-effect map starts empty, and the music and sound-effect folder
 * paths are fixed at the same time.
 */
using Fenratro.Data;
using System.Collections.Generic;

namespace Fenratro.Audio
{
    public class AudioConfig : IAudioConfig
    {
        public Dictionary<string, List<string>> AreaMappingBGM { get; }
        public string BackgroundMusicPath { get; }
        public Dictionary<string, List<string>> IDMappingSoundEffect { get; }
        public string SoundEffectPath { get; }

        public AudioConfig()
        {
            AreaMappingBGM = new Dictionary<string, List<string>>();

            foreach (var item in Game.Data.Get<AreaItem>())
            {
                // Dictionary.Add throws on a repeated key, so every area entry must have a
                // distinct key or construction fails.
                AreaMappingBGM.Add(item.Key, item.Value.Music);
            }

            IDMappingSoundEffect = new Dictionary<string, List<string>>();

            BackgroundMusicPath = GameConfig.BGMPath;
            SoundEffectPath = @"Resources_Audio/SoundEffect/";
        }
    }
}
