/*
 * Audio settings panel that edits the ambient, BGM, sound-effect and voice volumes plus a
 * talk-voice switch as pending values, and commits them only on Apply. Start loads the saved
 * GameSetting values into the temp fields and widgets, then hooks each slider to SetVolume so that
 * moving it changes only its temp field. Apply copies the temps into GameSetting, pushes the four
 * volumes to Game.Audio and saves the file. Refresh throws away pending edits by reloading from
 * GameSetting and sending the saved volumes back to Game.Audio. The PlayBGM overloads pass area
 * music requests through to Game.Audio.
 */
using Fenratro.Audio;
using Fenratro.Data;
using Fenratro.GameInput;
using UnityEngine;
using UnityEngine.UI;

namespace Fenratro.UI
{
    internal class WgAudio : WgSettingPanel
    {
        [SerializeField]
        private Text blockTitle;

        [SerializeField]
        private WgInputSlider Ambient;

        [SerializeField]
        private WgInputSlider BGM;
        [SerializeField]
        private WgInputSlider SoundEffect;
        [SerializeField]
        private WgInputSlider Voice;

        [SerializeField]
        private WgToggle toggleTalk;
        [SerializeField]
        private Text textTalkVoice;

        /// <summary>
        /// Pending values edited by the widgets; they can differ from GameSetting until Apply saves
        /// them or Refresh reloads them.
        /// </summary>
        private float tempAmbient;
        private float tempBGM;
        private float tempSoundEffect;
        private float tempVoice;
        private bool tempTalk;

        public StringTableController StringTable { get; set; }

        protected override void Start()
        {
            base.Start();

            blockTitle.text = StringTable["UISettingME"];

            // Each block loads the saved volume into its temp field before setting the slider
            // Value, so the slider and the pending value start out equal.
            var atitle = StringTable["UISettingAmbient"];
            var avol = StringTable["UISettingVolume"];
            tempAmbient = GameSetting.AmbientVolume;
            Ambient.SetTitle(atitle);
            Ambient.SetSubTitle(avol);
            Ambient.Value = tempAmbient;
            // A slider change only records the pending volume through SetVolume; Game.Audio does
            // not hear it until Apply.
            Ambient.onValueChanged += (vol) =>
            {
                SetVolume(GameAudioType.Ambient, vol);
            };

            var bgmtitle = StringTable["UISettingBGM"];
            var bgmvol = StringTable["UISettingVolume"];
            tempBGM = GameSetting.BGMVolume;
            BGM.SetTitle(bgmtitle);
            BGM.SetSubTitle(bgmvol);
            BGM.Value = tempBGM;
            BGM.onValueChanged += (vol) =>
            {
                SetVolume(GameAudioType.Bgm, vol);
            };

            var setitle = StringTable["UISettingME"];
            var sevol = StringTable["UISettingVolume"];
            tempSoundEffect = GameSetting.SoundEffectVolume;
            SoundEffect.SetTitle(setitle);
            SoundEffect.SetSubTitle(sevol);
            SoundEffect.Value = tempSoundEffect;
            SoundEffect.onValueChanged += (vol) =>
            {
                SetVolume(GameAudioType.SoundEffect, vol);
            };

            var voicetitle = StringTable["UISettingVoice"];
            var voicevol = StringTable["UISettingVolume"];
            tempVoice = GameSetting.VoiceVolume;
            Voice.SetTitle(voicetitle);
            Voice.SetSubTitle(voicevol);
            Voice.Value = tempVoice;
            Voice.onValueChanged += (vol) =>
            {
                SetVolume(GameAudioType.Voice, vol);
            };

            tempTalk = GameSetting.TalkVoiceOpen;
            // toggleTalk is optional: a missing or destroyed UnityEngine.Object converts to false,
            // so the label and handler are skipped, and tempTalk keeps the saved flag, which Apply
            // then writes back unchanged.
            if (toggleTalk)
            {
                textTalkVoice.text = StringTable["UISettingTalk"];
                toggleTalk.IsOn = GameSetting.TalkVoiceOpen;
                // The handler writes the value back to the toggle and records it as the pending
                // talk-voice flag.
                toggleTalk.onValueChanged += (on) =>
                {
                    toggleTalk.IsOn = on;
                    tempTalk = on;
                };
            }
        }

        protected override void OnDestroy()
        {
            Ambient.onValueChanged -= (vol) =>
            {
                SetVolume(GameAudioType.Ambient, vol);
            };

            BGM.onValueChanged -= (vol) =>
            {
                SetVolume(GameAudioType.Bgm, vol);
            };
            SoundEffect.onValueChanged -= (vol) =>
            {
                SetVolume(GameAudioType.SoundEffect, vol);
            };
            Voice.onValueChanged -= (vol) =>
            {
                SetVolume(GameAudioType.Voice, vol);
            };

            if (toggleTalk)
                toggleTalk.onValueChanged -= (on) =>
            {
                toggleTalk.IsOn = on;
                tempTalk = on;
            };

            base.OnDestroy();
        }

        /// <summary>
        /// Stores a pending volume for one channel and does not touch Game.Audio; any GameAudioType
        /// other than these four cases is ignored.
        /// </summary>
        public void SetVolume(GameAudioType type, float value)
        {
            switch (type)
            {
                case GameAudioType.Ambient:
                    tempAmbient = value;
                    break;
                case GameAudioType.Bgm:
                    tempBGM = value;
                    break;
                case GameAudioType.SoundEffect:
                    tempSoundEffect = value;
                    break;
                case GameAudioType.Voice:
                    tempVoice = value;
                    break;
            }
        }

        /// <summary>
        /// Cancels unapplied edits by reloading every temp field from GameSetting and showing those
        /// values in the widgets.
        /// </summary>
        public override void Refresh()
        {
            tempAmbient = GameSetting.AmbientVolume;
            tempBGM = GameSetting.BGMVolume;
            tempSoundEffect = GameSetting.SoundEffectVolume;
            tempVoice = GameSetting.VoiceVolume;
            tempTalk = GameSetting.TalkVoiceOpen;

            Ambient.Value = tempAmbient;
            BGM.Value = tempBGM;
            SoundEffect.Value = tempSoundEffect;
            Voice.Value = tempVoice;
            if (toggleTalk)
                toggleTalk.IsOn = tempTalk;

            // Sends the saved volumes back to the audio system, so whatever is playing matches
            // GameSetting again.
            Game.Audio.SetVolume(GameAudioType.Ambient, tempAmbient);
            Game.Audio.SetVolume(GameAudioType.Bgm, tempBGM);
            Game.Audio.SetVolume(GameAudioType.SoundEffect, tempSoundEffect);
            Game.Audio.SetVolume(GameAudioType.Voice, tempVoice);
        }

        /// <summary>
        /// GameSetting is updated first, then the live audio, then the file, so what is saved
        /// matches what is now playing.
        /// </summary>
        public override void Apply()
        {
            GameSetting.AmbientVolume = tempAmbient;
            GameSetting.BGMVolume = tempBGM;
            GameSetting.SoundEffectVolume = tempSoundEffect;
            GameSetting.VoiceVolume = tempVoice;
            GameSetting.TalkVoiceOpen = tempTalk;

            Game.Audio.SetVolume(GameAudioType.Ambient, tempAmbient);
            Game.Audio.SetVolume(GameAudioType.Bgm, tempBGM);
            Game.Audio.SetVolume(GameAudioType.SoundEffect, tempSoundEffect);
            Game.Audio.SetVolume(GameAudioType.Voice, tempVoice);

            // Only this step persists the change; the GameSetting assignments above are not
            // written to disk without it.
            GameSetting.SaveToFile();
        }

        /// <summary>
        /// Plays the area music only when toggleValue is true; false does nothing and does not stop
        /// music that is already playing.
        /// </summary>
        public void PlayBGM(bool toggleValue, string path)
        {
            if (toggleValue)
                Game.Audio.PlayAreaBGM(path);
        }

        /// <summary>
        /// Passes the id straight to Game.Audio with no check.
        /// </summary>
        public void PlayBGM(string areaID)
        {
            Game.Audio.PlayAreaBGM(areaID);
        }
    }
}
