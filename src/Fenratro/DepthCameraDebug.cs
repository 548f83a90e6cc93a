using System;
using UnityEngine;

public class DepthCameraDebug : MonoBehaviour {
    [SerializeField] private bool isDebug;
    [SerializeField] private Rect rect = new Rect(40, 0, 20, 60);
    [SerializeField] private Camera depthCamera;
    [SerializeField] private Material visibilityMaterial;

    // Start is called before the first frame update
    void Start() {
        var depthCamera = Fenratro.Game.CameraController.transform.Find("DepthCamera");
        if (depthCamera) {
            this.depthCamera = depthCamera.GetComponent<Camera>();
        }
    }

    private void OnGUI() {
        var result = GUI.Toggle(rect, isDebug, string.Empty);

        if (result == isDebug)
            return;

        if (visibilityMaterial == null) {
            var renderer = UnityEngine.Object.FindObjectOfType<TinyRocketGames.Perspective.VisibilityShader.PerspectiveObject>();

            if (renderer) {
                var mesh = renderer.GetComponent<MeshRenderer>();
                if (mesh) {
                    visibilityMaterial = Array.Find<Material>(mesh.sharedMaterials, r => { return r.name == "Visibility Tester"; });
                }
            }
        }

        if (result) {
            depthCamera.depth = 0;
            if (visibilityMaterial) {
                visibilityMaterial.SetInt("_Clip", 1);
            }
        } else {
            depthCamera.depth = -2;
            if (visibilityMaterial) {
                visibilityMaterial.SetInt("_Clip", 0);
            }
        }

        isDebug = result;
    }
}
