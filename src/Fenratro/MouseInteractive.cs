using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;

[RequireComponent(typeof(Collider))]
public class MouseInteractive : MonoBehaviour {
    [Serializable]
    public class MouseEvent : UnityEvent<GameObject> {
    }

    public MouseEvent Click;
    public MouseEvent Enter;
    public MouseEvent Exit;

    private void OnMouseUpAsButton() {
        if (!EventSystem.current.IsPointerOverGameObject()) {
            Click?.Invoke(gameObject);
        }
    }

    private void OnMouseEnter() {
        if (!EventSystem.current.IsPointerOverGameObject()) {
            Enter?.Invoke(gameObject);
        }
    }

    private void OnMouseExit() {
        if (!EventSystem.current.IsPointerOverGameObject()) {
            Exit?.Invoke(gameObject);
        }
    }

    public void Test(GameObject go) {
        Fenratro.Logger.Log(go.name);
    }

    public void MouseEnterTest(GameObject go) {
        var render = go.GetComponent<Renderer>();
        render.material.color = Color.red;
    }

    public void MouseExitTest(GameObject go) {
        var render = go.GetComponent<Renderer>();
        render.material.color = Color.white;
    }
}
