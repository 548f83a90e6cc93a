/*
 * Routes controller and keyboard input through a group of InputNavigation elements under one UI
 * object, tracking which element is current and moving between them by direction. OnKeyDown moves
 * the current element, sends the key to it as a key-down event, or hands the key to the parent
 * group when no neighbour exists. OnKeyHeld repeats that only while the current element is
 * unchanged since the last press. Neighbours come from explicit links or from a spatial search
 * that scores candidates by alignment and distance. EnterState or ResetInputNavations must fill
 * the element list first, since input is ignored while it is empty.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using Fenratro.Controller;
using Fenratro.UI;

namespace Fenratro.GameInput
{
    public class UIInputSelectable : MonoBehaviour
    {
        /// <summary>
        /// When true, moving onto a neighbour with a direction key sends it a MouseLeft key-down
        /// instead of selecting it in the EventSystem.
        /// </summary>
        [DisplayName("使用方向鍵時, 是否直接按下")]
        [SerializeField]
        public bool directionSumbit;

        /// <summary>
        /// Group that receives keys this one cannot handle; set by SetParent, or found in Awake on
        /// the direct transform parent if still unset.
        /// </summary>
        private UIInputSelectable parentInputSelectable;

        public InputNavigation Current
        {
            get { return current; }
            private set { current = value; }
        }

        private static EventSystem cachedEventSystem;

        /// <summary>
        /// Falls back to the EventSystem cached at construction when none is current, so selection
        /// calls still have a target.
        /// </summary>
        private static EventSystem eventSystem
        {
            get { return EventSystem.current != null ? EventSystem.current : cachedEventSystem; }
            set { cachedEventSystem = value; }
        }

        /// <summary>
        /// Each is reused for every dispatched event: each Get call resets and refills the same
        /// instance, so a handler that keeps the object sees later values.
        /// </summary>
        private KeyEventData keyEventData;
        private MoveEventData moveEventData;

        protected InputNavigation current;
        
        /// <summary>
        /// Holds the current element as it stood after the last OnKeyDown; OnKeyUp clears it, and
        /// OnKeyHeld only repeats while it still matches current.
        /// </summary>
        protected InputNavigation downNavigation;

        protected List<InputNavigation> inputNavigations = new List<InputNavigation>();

        public UIInputSelectable()
        {
            eventSystem = EventSystem.current;
        }

        private void Awake()
        {
            if (parentInputSelectable == null)
            {
                parentInputSelectable = transform.parent?.GetComponent<UIInputSelectable>();
            }
        }

        /// <summary>
        /// Rebuilds the list from the children, then selects current in the EventSystem, defaulting
        /// to the first element, unless the list is empty or the mouse is the active input. Current
        /// survives the rebuild, so a group entered again keeps its earlier selection.
        /// </summary>
        public void EnterState()
        {
            ResetInputNavations();
            if (inputNavigations.Count <= 0 || Game.Input.CurrentInput.InputType == InputType.Mouse)
            {
                return;
            }
            if (current == null)
            {
                current = inputNavigations[0];
            }
            eventSystem.SetSelectedGameObject(current.gameObject);
        }

        public void SetParent(UIInputSelectable parent)
        {
            parentInputSelectable = parent;
        }

        /// <summary>
        /// A null object clears current, while an object whose InputNavigation is disabled leaves
        /// current unchanged. GetNavigation adds an InputNavigation to the object if it has none.
        /// </summary>
        public void SetCurrent(GameObject go)
        {
            var nav = go == null ? null : GetNavigation(go);
            if (nav != null && !nav.enabled)
            {
                return;
            }
            if (current != nav)
            {
                current = nav;
            }   
        }

        public void SetCurrentInputNavigation(UIBehaviour behaviour)
        {
            SetCurrent(behaviour.gameObject);
        }

        public virtual void OnLeftStickMove(Vector2 diretion)
        {
            ExecuteLeftStickMove(diretion);
        }

        public virtual void OnRightStickMove(Vector2 diretion)
        {
            ExecuteRightStickMove(diretion);
        }

        public virtual void OnKeyDown(Key key)
        {
            if (!CheckCurrent())
            {
                return;
            }

            // Direction keys move within this group. The Number keys skip this group and send the
            // matching arrow to the parent, which moves the parent's current element instead. LB
            // and RB always move and submit, and any other key goes to the current element as a
            // key-down event.
            switch (key)
            {
                case Key.Up: case Key.Down: case Key.Left: case Key.Right:
                case Key.DpadUp: case Key.DpadDown: case Key.DpadLeft: case Key.DpadRight:
                    ExecuteDirection(key, directionSumbit);
                    break;
                case Key.NumberUp:
                    parentInputSelectable?.OnKeyDown(Key.Up);
                    break;
                case Key.NumberDown:
                    parentInputSelectable?.OnKeyDown(Key.Down);
                    break;
                case Key.NumberLeft:
                    parentInputSelectable?.OnKeyDown(Key.Left);
                    break;
                case Key.NumberRight:
                    parentInputSelectable?.OnKeyDown(Key.Right);
                    break;
                case Key.LB: case Key.RB:
                    ExecuteDirection(key, true);
                    break;
                default:
                    ExecuteKeyDown(key);
                    break;
            }

            // Recorded after the move, so a held direction key keeps matching the new current and
            // auto-repeats.
            downNavigation = current;
        }


        public virtual void OnKeyUp(Key key)
        {
            if (!CheckCurrent())
            {
                return;
            }
            ExecuteKeyUp(key);
            downNavigation = null;
        }

        /// <summary>
        /// Ignores a held key when current was changed by another route, such as SetCurrent or a
        /// mouse selection, or after OnKeyUp cleared the record.
        /// </summary>
        public virtual void OnKeyHeld(Key key)
        {
            if (downNavigation != current)
            {
                return;
            }
            OnKeyDown(key);
        }

        protected void ExecuteKeyDown(Key key)
        {
            if (current != null)
            {
                var data = GetKeyEventData(key);
                ExecuteEvents.Execute(current.gameObject, data, KeyExecuteEvents.KeyDownHandler);
            }
        }

        protected void ExecuteKeyUp(Key key)
        {
            if (current != null)
            {
                var data = GetKeyEventData(key);
                ExecuteEvents.Execute(current.gameObject, data, KeyExecuteEvents.KeyUpHandler);
            }
        }

        protected void ExecuteLeftStickMove(Vector2 diretion)
        {
            if (current != null)
            {
                var data = GetMoveEventData(diretion);
                ExecuteEvents.Execute(current.gameObject, data, StickMoveExecuteEvents.LeftStickMoveHandler);
            }
        }

        protected void ExecuteRightStickMove(Vector2 diretion)
        {
            if (current != null)
            {
                var data = GetMoveEventData(diretion);
                ExecuteEvents.Execute(current.gameObject, data, StickMoveExecuteEvents.RightStickMoveHandler);
            }
        }

        protected void ExecuteDirection(Key key, bool submit = false)
        {
            // Mode.None blocks movement and does not pass the key to the parent either.
            if (current.m_Mode == InputNavigation.Mode.None) return;

            var nav = FindNavigation(key);
            if (nav != null)
            {
                current = nav;
                // Submitting sends the new element a MouseLeft key-down without changing the
                // EventSystem selection; otherwise the element is only selected.
                if (submit)
                {
                    var data = GetKeyEventData(Key.MouseLeft);
                    ExecuteEvents.Execute(current.gameObject, data, KeyExecuteEvents.KeyDownHandler);
                }
                else
                {
                    eventSystem.SetSelectedGameObject(current.gameObject);
                }
            }
            else
            {
                // With no neighbour here, the parent group moves its own current element with the
                // same key, and that can bubble further up.
                parentInputSelectable?.OnKeyDown(key);
            }
        }

        protected InputNavigation FindNavigation(Key key)
        {
            if (current == null)
            {
                return null;
            }

            InputNavigation nav = null;
            // LB and RB reuse the horizontal search. Keys outside these cases give null, so
            // ExecuteDirection passes them to the parent.
            switch (key)
            {
                case Key.Up: case Key.DpadUp:
                    nav = FindSelectableOnUp(current);
                    break;
                case Key.Down: case Key.DpadDown:
                    nav = FindSelectableOnDown(current);
                    break;
                case Key.Right: case Key.RB: case Key.DpadRight:
                    nav = FindSelectableOnRight(current);
                    break;
                case Key.Left: case Key.LB: case Key.DpadLeft:
                    nav = FindSelectableOnLeft(current);
                    break;
            }
            return nav;
        }

        protected virtual KeyEventData GetKeyEventData(Key key)
        {
            if (keyEventData == null)
            {
                keyEventData = new KeyEventData(eventSystem);
            }
            keyEventData.Reset();
            keyEventData.Key = key;
            return keyEventData;
        }

        protected virtual MoveEventData GetMoveEventData(Vector2 direction)
        {
            if (moveEventData == null)
            {
                moveEventData = new MoveEventData(eventSystem);
            }
            moveEventData.Reset();
            moveEventData.Diretion = direction;
            return moveEventData;
        }

        private bool CheckCurrent()
        {
            if (inputNavigations.Count <= 0)
            {
                return false;
            }
            // With the mouse active, this group only accepts keys when the EventSystem's selected
            // object is one of its elements, and it adopts that object as current. GetNavigation
            // may add an InputNavigation to that object as a side effect.
            if (Game.Input.CurrentInput.InputType == InputType.Mouse)
            {
                if (eventSystem.currentSelectedGameObject == null) return false;
                var isHave = false;
                var nav = GetNavigation(eventSystem.currentSelectedGameObject);
                for (int i = 0; i < inputNavigations.Count; i++)
                {
                    if (inputNavigations[i] == nav)
                    {
                        current = nav;
                        isHave = true;
                    }
                }
                return isHave;
            }
            // Other input types start from the first element if nothing is current.
            if (current == null)
            {
                current = inputNavigations[0];
            }
            return true;
        }

        /// <summary>
        /// The search starts from the point where dir leaves the edge of t's rect, so candidates
        /// are measured from the side facing the move rather than from the centre.
        /// </summary>
        public InputNavigation FindNavigation(Vector3 dir, Transform t)
        {
            dir = dir.normalized;
            var localDir = Quaternion.Inverse(t.rotation) * dir;
            var pos = t.TransformPoint(GetPointOnRectEdge(t as RectTransform, localDir));
            var maxScore = Mathf.NegativeInfinity;
            InputNavigation result = null;
            for (int i = 0; i < inputNavigations.Count; ++i)
            {
                var nav = inputNavigations[i];

                if (nav == this || nav == null || nav.m_Mode == InputNavigation.Mode.None || !nav.gameObject.activeInHierarchy || !nav.enabled)
                {
                    continue;
                }
                var myRect = nav.transform as RectTransform;
                Vector3 center = myRect != null ? (Vector3)myRect.rect.center : Vector3.zero;
                var dist = nav.transform.TransformPoint(center) - pos;
                var dot = Vector3.Dot(dir, dist);

                // Candidates at or behind the edge point, relative to dir, are dropped.
                if (dot <= 0)
                {
                    continue;
                }

                // The score is the dot product over the squared distance, that is the cosine of
                // the angle divided by the distance, which favours near, well-aligned elements.
                // For example, an element straight ahead at 100 scores 100/10000 = 0.01. One at
                // 45° and 50 away scores about 35.36/2500 ≈ 0.0141, so it wins.
                var score = dot / dist.sqrMagnitude;
                
                if (score > maxScore)
                {
                    maxScore = score;
                    result = nav;
                }
            }
            return result;
        }

        /// <summary>
        /// Scales dir so its larger component is ±1, which puts it on the unit square, then maps
        /// that onto the rect in local space. For example, dir (0.6, 0.8) becomes (0.75, 1), and on
        /// a 200×100 rect centred at the origin that gives (75, 50) on the top edge. A zero dir
        /// yields the centre, and a null rect yields the local origin.
        /// </summary>
        static Vector3 GetPointOnRectEdge(RectTransform rect, Vector2 dir)
        {
            if (rect == null)
            {
                return Vector3.zero;
            }

            if (dir != Vector2.zero)
            {
                dir /= Mathf.Max(Mathf.Abs(dir.x), Mathf.Abs(dir.y));
            }

            dir = rect.rect.center + Vector2.Scale(rect.rect.size, dir * 0.5f);
            return dir;
        }

        #region FindSelectable

        /// <summary>
        /// Explicit mode returns the linked element without searching, even when that link is null.
        /// Otherwise the matching Horizontal or Vertical flag enables a spatial search among this
        /// group's elements, along the element's own rotated axis.
        /// </summary>
        public virtual InputNavigation FindSelectableOnLeft(InputNavigation navigation)
        {
            if (navigation.m_Mode == InputNavigation.Mode.Explicit)
            {
                return navigation.m_SelectOnLeft;
            }
            if ((navigation.m_Mode & InputNavigation.Mode.Horizontal) != 0)
            {
                return FindNavigation(navigation.transform.rotation * Vector3.left, navigation.transform);
            }
            return null;
        }

        public virtual InputNavigation FindSelectableOnRight(InputNavigation navigation)
        {
            if (navigation.m_Mode == InputNavigation.Mode.Explicit)
            {
                return navigation.m_SelectOnRight;
            }
            if ((navigation.m_Mode & InputNavigation.Mode.Horizontal) != 0)
            {
                return FindNavigation(navigation.transform.rotation * Vector3.right, navigation.transform);
            }
            return null;
        }

        public virtual InputNavigation FindSelectableOnUp(InputNavigation navigation)
        {
            if (navigation.m_Mode == InputNavigation.Mode.Explicit)
            {
                return navigation.m_SelectOnUp;
            }
            if ((navigation.m_Mode & InputNavigation.Mode.Vertical) != 0)
            {
                return FindNavigation(navigation.transform.rotation * Vector3.up, navigation.transform);
            }
            return null;
        }

        public virtual InputNavigation FindSelectableOnDown(InputNavigation navigation)
        {
            if (navigation.m_Mode == InputNavigation.Mode.Explicit)
            {
                return navigation.m_SelectOnDown;
            }
            if ((navigation.m_Mode & InputNavigation.Mode.Vertical) != 0)
            {
                return FindNavigation(navigation.transform.rotation * Vector3.down, navigation.transform);
            }
            return null;
        }
        #endregion

        /// <summary>
        /// Skips elements already listed and any on this object itself, which
        /// GetComponentsInChildren also returns. Each added element gets this group as its
        /// m_ParentInputSelectable.
        /// </summary>
        public void SetInputButtons(InputNavigation[] navigations)
        {
            for (int i = 0; i < navigations.Length; i++)
            {
                if (!inputNavigations.Contains(navigations[i]) && navigations[i].gameObject != gameObject)
                {
                    navigations[i].m_ParentInputSelectable = this;
                    inputNavigations.Add(navigations[i]);
                }
            }
        }

        public void SetInputButton(GameObject obj)
        {
            var nav = GetNavigation(obj);
            if (!inputNavigations.Contains(nav) && nav.gameObject != gameObject)
            {
                nav.m_ParentInputSelectable = this;
                inputNavigations.Add(nav);
            }
        }

        public void SetInputButton(InputNavigation navigation)
        {
            if (!inputNavigations.Contains(navigation) && navigation.gameObject != gameObject)
            {
                navigation.m_ParentInputSelectable = this;
                inputNavigations.Add(navigation);
            }
        }

        public void SetInputButton(UIBehaviour behaviour)
        {
            var nav = GetNavigation(behaviour.gameObject);
            if (!inputNavigations.Contains(nav) && nav.gameObject != gameObject)
            {
                nav.m_ParentInputSelectable = this;
                inputNavigations.Add(nav);
            }
        }

        /// <summary>
        /// For a non-null object this never returns null, because it adds an InputNavigation when
        /// one is missing, so calling it alters the object.
        /// </summary>
        public InputNavigation GetNavigation(GameObject go)
        {
            InputNavigation nav = go.GetComponent<InputNavigation>();
            if (nav == null)
            {
                nav = go.AddComponent<InputNavigation>();
            }
            return nav;
        }

        /// <summary>
        /// After clearing the list, collects the InputNavigation components of the whole active
        /// subtree, including those under nested UIInputSelectable objects. Current is left as it
        /// was.
        /// </summary>
        public void ResetInputNavations()
        {
            inputNavigations.Clear();
            var navs = GetComponentsInChildren<InputNavigation>();
            SetInputButtons(navs);
        }
    }
}
