/*
 * Camera actions for cutscenes, acting only while the main state machine's enabled state is
 * Performance, except for the stop action. LockCamera switches the camera controller and sets the
 * main camera's field of view to 40. ShakeCamera starts a DOTween shake on the controller's camera
 * and stores the tween on the Blackboard under "_ShakeCamera". StopShakingCamera looks that entry
 * up and completes the tween.
 */
using Artemis;
using DG.Tweening;
using Fenratro.Data;
using Fenratro.Features;
using Fenratro.FSM.Main;
using MoonSharp.Interpreter;
using Newtonsoft.Json;
using System.ComponentModel;
using UnityEngine;

namespace Fenratro.Flow
{
    [Description("Movie/鎖攝影機")]
    public class LockCamera : GameAction
    {
        [InputField("解鎖鏡頭", true)]
        public bool unLock = true;

        public override bool GetValue()
        {
            if (!Application.isPlaying) return false;

            if (!(Game.FSM.enabledState is Performance)) return false;

            // unLock true, the default, disables the controller, and false enables it. The field
            // of view is set to 40 either way.
            Game.CameraController.enabled = !unLock;
            Camera.main.fieldOfView = 40;

            return base.GetValue();
        }
    }

    [Description("Movie/鏡頭震動效果")]
    public class ShakeCamera : RunnableAction
    {
        [InputField("震動持續時間(秒)", true)]
        public float shakeTime;

        [InputField("震動強度(晃動距離)", true)]
        public float shakeLevel = 1f;

        [InputField("震動速度", true)]
        public int vibrato = 10;

        [InputField("是否淡出", true)]
        public bool fadeOut = true;

        /// <summary>
        /// Passed to DOShakePosition as its randomness value.
        /// </summary>
        float random = 90;

        private bool snapping = false;

        public override bool GetValue()
        {
            if (!Application.isPlaying) return false;

            if (!(Game.FSM.enabledState is Performance)) return false;

            var tween = Game.CameraController.Camera.transform
                .DOShakePosition(this.shakeTime, this.shakeLevel, this.vibrato, this.random, this.snapping, this.fadeOut)
                .OnComplete(() =>
                {
                    // The entry is removed when the shake ends, so a later stop finds nothing and
                    // does nothing.
                    Game.Blackboard.RemoveEntry("_ShakeCamera");
                    OnComplete();
                });
            Game.Blackboard.SetEntry("_ShakeCamera", tween);

            return base.GetValue();
        }

        public override void Pause()
        {
            // nop
        }

        public override void Resume()
        {
            // nop
        }

        /// <summary>
        /// Start only runs GetValue. Pause, Resume and Stop are empty, so once started a shake runs
        /// until its tween ends or is stopped through the Blackboard.
        /// </summary>
        public override void Start()
        {
            GetValue();
        }

        public override void Stop()
        {
            // nop
        }
    }

    [Description("Movie/鏡頭停止震動")]
    public class StopShakingCamera : GameAction
    {
        public override bool GetValue()
        {
            if (!Application.isPlaying) return false;

            var tween = Game.Blackboard.GetEntry<DG.Tweening.Tweener>("_ShakeCamera");
            // When no shake is stored, the null-conditional call skips and the action still
            // succeeds.
            tween?.Complete();

            return base.GetValue();
        }
    }
}
