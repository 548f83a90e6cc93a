/*
 * Fades a full-screen board image in or out over the UI canvas with DOTween and raises Completed
 * when the tween ends. The board is a static Image shared by every instance. It is created on the
 * first Start and destroyed by Dispose, so all fade actions drive the same object, and Pause,
 * Resume and Stop act on whatever tween it is running.
 */
using DG.Tweening;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.UI;

using Fenratro.UI;
using Fenratro.Utility;
using Fenratro.Features;

namespace Fenratro.Flow
{
    [Description("排程/畫面淡出或淡入")]
    public class FieldboardFadeAction : RunnableAction, System.IDisposable
    {
        [InputField("Ont = 淡出, In = 淡入", true)]
        public FadeState state;

        [InputField("持續時間")]
        public float duration;

        [JsonIgnore]
        static Image board;

        public enum FadeState
        {
            In,
            Out
        }

        public override bool GetValue()
        {
            // Starts the fade and returns at once, without waiting for it to finish.
            Start();
            return base.GetValue();

        }

        public override void Start()
        {
            if (board == null)
            {
                // The prefab instance is stretched to fill the canvas by zeroing both offsets and
                // resetting its scale.
                board = Fenratro.Utility.Extensions.Instantiate(Game.Resource.Load<Image>("UI/Fieldboard.prefab"));
                board.transform.SetParent(Game.UI.Canvas.transform);
                board.rectTransform.offsetMin = Vector2.zero;
                board.rectTransform.offsetMax = Vector2.zero;
                board.transform.localScale = Vector3.one;
            }

            switch (state)
            {
                // In fades alpha to 0 and then hides the board; Out shows the board first and
                // fades it to 1.
                case FadeState.In:
                    board.DOFade(0f, duration)
                        .OnComplete(() =>
                        {
                            board.gameObject.SetActive(false);
                            OnComplete();
                        }
                        );
                    break;
                case FadeState.Out:
                    board.gameObject.SetActive(true);
                    board.DOFade(1f, duration)
                        .OnComplete(OnComplete);
                    // UnloadInternal is called as soon as the fade starts, not after it ends.
                    Game.UnloadInternal();
                    break;
            }
        }

        public override void Stop()
        {
            // Passing true completes the tweens before killing them, so their OnComplete callbacks
            // still run.
            board.DOKill(true);
        }

        public override void Pause()
        {
            board.DOPause();
        }

        public override void Resume()
        {
            board.DOPlay();
        }

        public override string ToString()
        {
            return $"FadeState {state} 時間 {duration}";
        }

        public void Dispose()
        {
            if (board)
            {
                board.gameObject.Destroy();
                // Clearing the static reference makes the next Start build a new board.
                board = null;
            }
        }
    }
}
