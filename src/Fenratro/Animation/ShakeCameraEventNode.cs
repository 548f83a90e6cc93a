/*
 * Shakes the active camera's transform with a DOTween position shake when the node executes, using
 * the duration, strength, vibrato and fade-out settings. When the shake finishes, the camera is
 * put back at its parent's origin.
 */
using DG.Tweening;
using Fenratro.Data;
using Fenratro.Flow;
using UnityEngine;

namespace Fenratro.Animation
{
    [EventNode("攝影機震動")]
    public class ShakeCameraEventNode : AnimatorEventNode
    {
        [InputField("持續時間(秒)")]
        public float shakeTime = 1f;

        [InputField("強度")]
        public float shakeLevel = 0.5f;

        [InputField("速度")]
        public int vibrato = 10;

        /// <summary>
        /// Passed as DOShakePosition's randomness argument, which DOTween reads in degrees from 0
        /// to 180.
        /// </summary>
        private float random = 90;

        [InputField("是否淡出")]
        public bool fadeOut = true;

        private bool snapping = false;

        public override void Execute(GameObject parent)
        {
            var cam = Game.CameraController;
            // Falls back to searching the scene when the game holds no controller; if neither
            // finds one, the next call throws.
            if (cam == null)
            {
                cam = Object.FindObjectOfType<com.ootii.Cameras.CameraController>();
            }
            cam.Camera.transform.DOShakePosition(
                shakeTime,
                shakeLevel,
                vibrato,
                random,
                snapping,
                fadeOut).OnComplete(() =>
                {
                    // Any local offset the camera had before the shake is not restored; it always
                    // ends at zero.
                    cam.Camera.transform.localPosition = Vector3.zero;
                });
        }
    }
}
