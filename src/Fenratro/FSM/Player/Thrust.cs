/*
 * Runs a player boost meter as a small state machine. OnStateChange records the status and swaps
 * the delegate that FixedUpdate invokes each physics step. Idle waits for thrust input in the Move
 * state, then shows the bar, enables motion blur and optionally adds the water layer to the ground
 * mask. Consume drains the meter until input stops or it empties, then undoes those effects and
 * enters Recovery. Recovery refills until full, which returns to Idle, and allows boosting again
 * once the meter is above recoveryAfterTime.
 */
using Fenratro.Controller;
using Fenratro.UI;
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;

namespace Fenratro.FSM.Player
{
    /// <summary>
    /// 加速系統
    /// 10秒為極限時間
    /// 1秒為速度回復時間
    /// </summary>
    [RequireComponent(typeof(PlayerStateMachine))]
    public class Thrust : MonoBehaviour
    {
        [SerializeField]
        private float maxTime = 10;

        /// <summary>
        /// Remaining meter, kept between 0 and maxTime by the clamps in the drain and refill steps.
        /// </summary>
        [SerializeField]
        private float currentTime = 10;

        [SerializeField]
        private float consumeRate = 1;

        /// <summary>
        /// Meter level Recovery must exceed before thrust input can restart Consume.
        /// </summary>
        [SerializeField]
        private float recoveryAfterTime = 1;

        [SerializeField]
        private float recoveryRate = 0.5f;

        [SerializeField]
        internal Status status;

        System.Action stateUpdate;

        private PlayerStateMachine fsm;

        private UIThrustBar uiThrustBar;

        [SerializeField]
        internal bool changeGroundLayer;

        [SerializeField]
        private MotionBlur motionBlur;

        public enum Status
        {
            Idle,
            Consume,
            Recovery,
            BurnOut,
        }

        private void Awake()
        {
            // Blur settings come from the volume's sharedProfile, so toggling active changes that
            // shared profile object rather than a per-volume copy.
            var postProcessVolume = Game.CameraController.Camera.GetComponent<PostProcessVolume>();
            if(postProcessVolume)
            {
                if(postProcessVolume.sharedProfile.TryGetSettings(out motionBlur))
                {
                    motionBlur.active = false;
                }
            }
            else
            {
                Logger.LogError("PostProcessVolume is null !!");
            }
            fsm = GetComponent<PlayerStateMachine>();
            uiThrustBar = Game.UI.Open<UIThrustBar>();
            if (uiThrustBar)
                uiThrustBar.Hide();
            // Setting the initial state here assigns stateUpdate before the first FixedUpdate,
            // which invokes the delegate without a null check.
            OnStateChange(Status.Idle);
        }

        private void OnDisable()
        {
            if (uiThrustBar)
                uiThrustBar.Hide();
            if (motionBlur)
                motionBlur.active = false;
        }

        private void OnEnable()
        {
            // The bar may have been destroyed while this component was disabled, so it is reopened
            // and kept hidden until thrust starts.
            if (uiThrustBar == null || uiThrustBar.IsDestroyed())
            {
                uiThrustBar = Game.UI.Open<UIThrustBar>();
                uiThrustBar.Hide();
            }

            // Blur is restored only when disabling interrupted an active boost.
            if(motionBlur && status == Status.Consume)
            {
                motionBlur.active = true;
            }
        }

        private void FixedUpdate()
        {
            stateUpdate.Invoke();
        }

        /// <summary>
        /// 切換通知
        /// </summary>
        /// <param name="status"></param>
        private void OnStateChange(Status status)
        {
            this.status = status;

            switch (status)
            {
                case Status.Idle:
                    stateUpdate = OnIdleUpdate;
                    break;
                case Status.Consume:
                    stateUpdate = OnConsumeUpdate;
                    break;
                case Status.Recovery:
                    stateUpdate = OnRecoveryUpdate;
                    break;
                case Status.BurnOut:
                    stateUpdate = OnBurnOutUpdate;
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// 等候中每幀更新
        /// </summary>
        private void OnIdleUpdate()
        {
            if (fsm.enabledState is Move && fsm.isThrust)
            {
                uiThrustBar.Show();
                if (changeGroundLayer)
                {
                    // Adding the water layer lets ground checks treat water as walkable while
                    // boosting; every exit from Consume clears it again, whether or not
                    // changeGroundLayer is set.
                    fsm.groundMask |= fsm.waterLayer;
                }
                if (motionBlur)
                    motionBlur.active = true;
                OnStateChange(Status.Consume);
            }
        }

        /// <summary>
        /// 加速中每幀更新
        /// </summary>
        private void OnConsumeUpdate()
        {
            if (fsm.enabledState is Move && fsm.isThrust)
            {
                // 消耗加速度
                currentTime -= consumeRate * Time.fixedDeltaTime;

                // 加速結束
                if (currentTime <= 0)
                {
                    // With consumeRate 1 and a fixed step of 0.02, each step drains 0.02, so a
                    // full meter of 10 lasts about 10 seconds of held thrust.
                    currentTime = 0;
                    fsm.groundMask &= ~fsm.waterLayer;
                    uiThrustBar.Hide();
                    if (motionBlur)
                        motionBlur.active = false;
                    OnStateChange(Status.Recovery);
                }
            }
            else
            {
                fsm.groundMask &= ~fsm.waterLayer;
                uiThrustBar.Hide();
                if (motionBlur)
                    motionBlur.active = false;
                OnStateChange(Status.Recovery);
            }

            // 狀態條滿減少
            uiThrustBar.UpdateValue(currentTime / maxTime);
        }

        /// <summary>
        /// 加速回復每幀更新
        /// </summary>
        private void OnRecoveryUpdate()
        {
            // Refill runs first, so if it reaches maxTime the state becomes Idle, but the input
            // check below can still switch straight to Consume in the same step.
            OnBurnOutUpdate();
            if (fsm.enabledState is Move && fsm.isThrust)
            {
                // From empty with recoveryRate 0.5, the meter passes 1 after about 2 seconds,
                // before boosting can resume.
                if (currentTime > recoveryAfterTime)
                {
                    uiThrustBar.Show();
                    if (changeGroundLayer)
                    {
                        fsm.groundMask |= fsm.waterLayer;
                    }
                    if (motionBlur)
                        motionBlur.active = true;
                    OnStateChange(Status.Consume);
                }
            }
        }

        /// <summary>
        /// 全退燒狀態每幀更新
        /// </summary>
        private void OnBurnOutUpdate()
        {
            // 開始回復
            currentTime += recoveryRate * Time.fixedDeltaTime;

            // 回復結束
            if (currentTime >= maxTime)
            {
                currentTime = maxTime;
                OnStateChange(Status.Idle);
            }

            // 狀態條增加
            uiThrustBar.UpdateValue(currentTime / maxTime);
        }

        /// <summary>
        /// Resets the meter to full at the new capacity. The refill rate is recomputed so a refill
        /// from empty always takes 10 seconds, e.g. time 20 gives rate 2. consumeRate is unchanged,
        /// so the drain time scales with the capacity.
        /// </summary>
        public void SetMaxTime(float time)
        {
            currentTime = maxTime = time;
            recoveryRate = maxTime / 10;
        }
    }
}
