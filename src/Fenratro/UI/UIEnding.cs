/*
 * Shows one game ending. It loads the ending's prefab into the panel and lets the prefab's
 * WgEnding widget read from the data provider. It then starts the ending's background music and
 * returns how long the ending animation runs, so the caller can time what follows. The resource,
 * data and audio services come in through injection.
 */
using Fenratro.Controller;
using Fenratro.Data;
using Fenratro.Resource;
using Ninject;
using UnityEngine;
using UnityEngine.UI;

namespace Fenratro.UI
{
    public class UIEnding : UIForm
    {
        [Inject]
        public IResourceProvider Resource { private get; set; }

        [Inject]
        public IDataProvider Data { private get; set; }

        [Inject]
        public Fenratro.Audio.IAudioManager Audio { private get; set; }

        [SerializeField]
        private RectTransform panel;

        [SerializeField]
        private Text txt_waitting;

        protected override void Start()
        {
            base.Start();
        }

        // 將資訊設定到畫面上
        public float StartEnding(EndingItem ending)
        {
            // Returns -1 when the ending is null or its prefab does not load, so any negative
            // result means nothing was shown.
            if (ending != null)
            {
                var prefab = Resource.Load<GameObject>("UI/Widget/Ending/" + ending.PrefabName + ".prefab");
                if (prefab)
                {
                    GameObject end = Instantiate(prefab, panel, false);

                    string EndName = end.GetComponentInChildren<Animator>().runtimeAnimatorController.name;
                    string animPath = string.Format("UI/Final/{0}.anim", EndName);
                    var cinemachineClip = Resource.Load<AnimationClip>(animPath);
                    // The clip is found under UI/Final by the name of the Animator controller on
                    // the spawned prefab. If no clip is found, the returned duration falls back to
                    // 1 second.
                    float animPlayTime = cinemachineClip != null ? cinemachineClip.length : 1;

                    WgEnding ui = end.GetComponent<WgEnding>();
                    ui.Replace(Data);

                    //播放結局音樂
                    Audio.Play(Fenratro.Audio.GameAudioType.Bgm, GameConfig.BGMPath + ending.BgmName);

                    return animPlayTime;

                }else{
                    return -1;
                }
            }else{
                return -1;
            }

        }
    }

}
