/*
 * Tracks whether this object is inside an area by listening for AreaEventEventArgs on the game
 * event bus, and it listens only while enabled. Each event stops any running tween and eases town
 * toward 1 on enter or 0 on exit over transitionTime seconds, so Town gives a smooth 0..1 weight.
 * townName holds the entered item's name and is cleared on exit.
 */
using DG.Tweening;
using Fenratro.Events;
using UnityEngine;

namespace Fenratro.Components.Environment
{
    public class AreaSensor : MonoBehaviour, IEventListener<AreaEventEventArgs>
    {
        [SerializeField] float transitionTime = 10f;
        [Header("Info")]
        [SerializeField] float town;
        [SerializeField] string townName;

        public float Town { get { return town; } }

        Tweener tweener;

        private void OnEnable()
        {
            Game.Event.AddListener<AreaEventEventArgs>(this);
        }

        private void OnDisable()
        {
            Game.Event.RemoveListener<AreaEventEventArgs>(this);
        }

        public void OnEvent(AreaEventEventArgs e)
        {
            // The tween is stopped without completing, so town keeps its in-between value and the
            // new tween starts from there; e.g. leaving halfway through an enter eases from about
            // 0.5 down to 0.
            tweener?.Kill(false);
            if (e.Enter)
            {
                tweener = DOTween.To(() =>
                {
                    return town;
                }, (n) =>
                {
                    town = n;
                }, 1f, transitionTime);
                townName = e.Item.Name;
            }
            else
            {
                tweener = DOTween.To(() =>
                {
                    return town;
                }, (n) =>
                {
                    town = n;
                }, 0f, transitionTime);
                townName = string.Empty;
            }
        }

        public void OnEvent(System.EventArgs e)
        {
            
        }
    }
}
