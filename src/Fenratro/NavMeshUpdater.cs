using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AI;
using Fenratro.Utility;

public class NavMeshUpdater : MonoBehaviour {
    [SerializeField] private Vector3 size = new Vector3(80, 20, 80);
    [SerializeField] private Transform target;

    private Bounds bound;

    private NavMeshData meshData;
    private NavMeshBuildSettings setting;
    private NavMeshDataInstance instance;
    private AsyncOperation asyncOperation;

    [SerializeField] private Dictionary<Transform, NavMeshBuildSource> mapping = new Dictionary<Transform, NavMeshBuildSource>();
    private List<NavMeshBuildSource> buildSource = new List<NavMeshBuildSource>();

    [SerializeField] private NavMeshData navMeshData;

    public void OnTriggerEnter(Collider other) {
        var filter = other.GetComponent<MeshFilter>();
        if (filter == null)
            return;

        var source = new NavMeshBuildSource() {
            shape = NavMeshBuildSourceShape.Mesh,
            transform = other.transform.localToWorldMatrix,
            sourceObject = filter.sharedMesh,
            area = 0
        };

        mapping.Add(other.transform, source);
        buildSource.Add(source);
    }

    private void OnTriggerExit(Collider other) {
        if (mapping.ContainsKey(other.transform)) {
            buildSource.Remove(mapping[other.transform]);
            mapping.Remove(other.transform);
        }
    }

    private IEnumerator Start() {
        while (true) {
            Build();
            yield return asyncOperation;
            yield return new WaitForSeconds(3);
        }
    }

    private void OnEnable() {
        meshData = new NavMeshData();
        setting = NavMesh.GetSettingsByID(0);

        instance = NavMesh.AddNavMeshData(meshData);
    }

    private void OnDisable() {
        instance.Remove();
    }

    private static Vector3 Quantize(Vector3 v, Vector3 quant) {
        float x = quant.x * Mathf.Floor(v.x / quant.x);
        float y = quant.y * Mathf.Floor(v.y / quant.y);
        float z = quant.z * Mathf.Floor(v.z / quant.z);

        return new Vector3(x, y, z);
    }

    private Bounds QuantizedBounds() {
        return new Bounds(
            Quantize(target ? target.position : transform.position, 0.1f * size),
            size);
    }
   
    [Button]
    public void Build() {
        bound = QuantizedBounds();
        asyncOperation = NavMeshBuilder.UpdateNavMeshDataAsync(meshData, setting, buildSource, bound);
    }

    [Button]
    public void SetNavMesh() {
        NavMesh.AddNavMeshData(navMeshData);
    }
}
