/*
 * Tracks loaded scenes and throttles the streaming of terrain loads and unloads. LoadMesh runs
 * first: it collects low-poly terrain and village LOD objects by key, loads the background scenes
 * and creates the terrain and detail entities. LoadScene and UnloadScene only queue work, and
 * Update, called each frame, starts at most one load per 0.1 s and one unload per 0.5 s. The two
 * queues interact: queuing a load cancels a pending unload of the same name, and a dequeued load
 * is dropped while its name is pending unload. loadedScene caches Scene handles for LoadAsync,
 * CheckHasScene and the unload methods.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Fenratro.Data;
using Fenratro.Resource;
using Fenratro.Features;
using Fenratro.Events;
using System.Threading.Tasks;
using Fenratro.Flow;
using Fenratro.Controller;
using System;
using Fenratro.Utility;

namespace Fenratro.Map
{
    public class FenratroSceneManager
    {
        /// <summary>
        /// Keyed by the name that LoadAsync passes both to LoadSceneAsync and to GetSceneByPath, so
        /// each key serves as a scene path.
        /// </summary>
        Dictionary<string, SceneItem> scenes;
        Dictionary<string, SceneDetailThing> detailthings;

        IResourceProvider resource;
        IEntityManager entityManager;

        /// <summary>
        /// Loads are dequeued in the queue's priority order rather than in the order LoadScene was
        /// called.
        /// </summary>
        PriorityQueue<TerrainComponent> willLoadScene = new PriorityQueue<TerrainComponent>(); //要載入的場景名稱
        List<string> unloadSecnes = new List<string>(); //要釋放的場景名稱

        Dictionary<string, Scene> loadedScene = new Dictionary<string, Scene>(); //已經載入的場景

        public NavMeshManager NavMeshManager { get; private set; }

        /// <summary>
        /// Both counters add up Time.deltaTime only while their queue has work, and they keep any
        /// overshoot past the interval.
        /// </summary>
        float loadCount;
        float unloadCount;

        /// <summary>
        /// Keys are the first two characters of each low-poly terrain child's name, or the part of
        /// a village root's name before "villagebding".
        /// </summary>
        Dictionary<string, GameObject> meshObject = new Dictionary<string, GameObject>();

        List<string> backgroundScenes = new List<string>() {
        "Resources_Art/Art3D/Scene/BG_Mountain/00BG_Mountain.unity",
        "Resources_Art/Art3D/Scene/GlobeTreeForTerrain/GlobeTreeForTerrain.unity",
        "Resources_Art/Art3D/Scene/VillageBuilding/S99_Villagebding.unity"
        };

        //載入和釋放的間隔(秒)
        float loadTime = 0.1f;
        float unloadTime = 0.5f;

        public FenratroSceneManager(IResourceProvider rsource, IEntityManager entityManager, IDataProvider data)
        {
            resource = rsource;
            scenes = data.Get<SceneItem>();
            detailthings = data.Get<SceneDetailThing>();

            NavMeshManager = new NavMeshManager(resource, "Config/NavMeshLink.json");
            resource = rsource;
            this.entityManager = entityManager;
        }
        async Task LoadIni(string scenePath)
        {
               await resource.LoadSceneAsync(scenePath);
        }
        public async Task LoadMesh()
        {

            // The whole body is guarded by this check, so a later call repeats every load and
            // entity creation if the first call added no mesh object.
            if (meshObject.Count <= 0)
            {
                string scenePath = "Assets/Resources_Art/Art3D/Scene/LowPolyMeshTerrain/00MeshTerrainLowPoly.unity";
                var p1 = resource.LoadSceneAsync(scenePath);
                await p1;
                if (p1.Result)
                {
                    var tempScene = SceneManager.GetSceneByPath(scenePath);
                    // Requires a root object whose name starts with "00MeshTerrain", because the
                    // code below dereferences it.
                    var baseObj = tempScene.GetRootGameObjects().ToList().Find(obj => obj.name.StartsWith("00MeshTerrain"));

                    var child = baseObj.GetComponentsInChildren<Transform>();

                    for (var i = 0; i < baseObj.transform.childCount; i++)
                    {
                        var t = baseObj.transform.GetChild(i);
                        // For example, a child named "A3_Terrain" gives the key "A3". A name
                        // shorter than two characters makes Substring throw.
                        var key = t.name.Substring(0, 2);

                        if (!meshObject.ContainsKey(key)) 
                        {
                            meshObject.Add(key, t.gameObject);
                        }
                        else
                        {
                            Logger.LogError($"FenratroSceneManager : {key} 重複加入 !!");
                        }
                    }
                }

                scenePath = "Assets/Resources_Art/Art3D/Scene/VillageBuilding/all_Lod02_Villagebding.unity";
                var p2 = resource.LoadSceneAsync(scenePath);
                await p2;
                if (p2.Result)
                {
                    var tempScene = SceneManager.GetSceneByPath(scenePath);
                    var rootList = tempScene.GetRootGameObjects();

                    for(int i = 0; i < rootList.Length; i++)
                    {
                        if (rootList[i].name.ToLower().Contains("villagebding"))
                        {
                            // The match ignores case, but the key keeps the original case. For
                            // example, "S01_Villagebding_LOD2" gives index 4 and the key "S01_".
                            int index = rootList[i].name.ToLower().IndexOf("villagebding");

                            //如果 VillageBuilding.unity 才需要進一步 Key 名稱
                            if (index >= 0)
                            {
                                string key = rootList[i].name.Substring(0, index);

                                if (!meshObject.ContainsKey(key))
                                {
                                    meshObject.Add(key, rootList[i]);
                                }
                                else
                                {
                                    Logger.LogError("VillageBuilding all_Lod02 have same Key");
                                }

                            }
                        }
                    }
                }
                // The background scenes load concurrently, and entity creation waits until all of
                // them have finished.
                List<Task> tasks = new List<Task>();
                foreach (var s in backgroundScenes)
                {
                    tasks.Add(LoadIni(s));
                }
                await Task.WhenAll(tasks);

                // Only enabled SceneItems get a TERRAIN entity, and this manager is passed to each
                // one.
                foreach(var scene in scenes)
                {
                    if(scene.Value.Enabled)
                        entityManager.CreateEntity(EntityType.TERRAIN, scene.Value, this);
                }

                // Detail-thing entities are created here only when PreLoadScene is on.
                if (GameConfig.PreLoadScene)
                {
                    foreach (var scene in detailthings)
                    {
                        entityManager.CreateEntity(EntityType.DTHING, scene.Value, this);
                    }
                }
                await AsyncTools.Delay(0);
            }
        }

        /// <summary>
        /// An unknown key gives null rather than throwing.
        /// </summary>
        public GameObject GetMeshObject(string sceneName)
        {
            if (meshObject.ContainsKey(sceneName))
            {
                return meshObject[sceneName];
            }
            return null;
        }

        public bool CheckHasScene(string sceneName)
        {
            return loadedScene.ContainsKey(sceneName);
        }

        //載入場景
        public async Task<Scene?> LoadAsync(string sceneName)
        {
            // The cache is checked first, so repeated calls return the same Scene. A name that is
            // not in scenes, an entry that is disabled, and a failed load all give null.
            RemoveUnload(sceneName); //從 unload 刪除,避免過了幾秒im場景被屠殺

            if (loadedScene.ContainsKey(sceneName))
            {
                return loadedScene[sceneName];
            }

            if (scenes.TryGetValue(sceneName, out var value) && value.Enabled)
            {
                var load = Game.Resource.LoadSceneAsync(sceneName);
                await load;

                if (load.Result)
                {
                    Scene scene = SceneManager.GetSceneByPath(sceneName);
                    // Caching the scene here is what lets CheckHasScene and UnloadAsync(string)
                    // find it later.
                    loadedScene.Add(sceneName, scene);

                    return scene;
                }
                return null;
            }
            //場景不存在!
            return null;
        }

        public async Task<Scene?[]> LoadAsync(Vector3 position, float radius)
        {
            await AsyncTools.Delay(0);
            return null;
        }

        /// <summary>
        /// Lazy: a scene counts as near when its centre lies within radius plus its scaled extent.
        /// For example, a scene centre 10 away, radius 3, Extend magnitude 5 and TerrainRadiusScale
        /// 2 give a limit of 3 + 10 = 13, so the scene is yielded.
        /// </summary>
        public IEnumerable<string> Analyze(Vector3 position, float radius)
        {
            foreach (var scene in scenes)
            {
                var distance = scene.Value.Position - position;

                if (distance.magnitude <= radius + scene.Value.Extend.magnitude * GameConfig.TerrainRadiusScale)
                    yield return scene.Key;
            }
        }

        /// <summary>
        /// With isFade the player moves only when the fade-out calls back, but the nearby terrains
        /// below are always found from the target position, so loading does not wait for the move.
        /// </summary>
        public async Task TransitionsPlayer(Vector3 position, bool isFade = false, Action Completed = null)
        {
            //移動至該區域
            if (isFade)
            {
                new FieldboardFadeAction
                {
                    state = FieldboardFadeAction.FadeState.Out,
                    duration = 0.2f,
                    Completed = () =>
                    {
                        Game.PlayerFSM.Player.transform.position = position;
                    }
                }.GetValue();
            }
            else
            {
                Game.PlayerFSM.Player.transform.position = position;
            }

            var curNear = Analyze(position, 3f).ToList();

            if (GameConfig.IsAssetBundleLoadScene && GameConfig.IsResourcesLoadFromAssetBundle)
            {
                foreach (var near in curNear)
                {
                    var terr = Game.EntityManager.GetComponent<TerrainComponent>(near);
                    //需要等待完成的才處理
                    if (GameConfig.PreLoadScene && terr._loadType != TerrainComponent.LoadType.far)
                        continue;
                    // A load that is already in progress is awaited rather than started a second
                    // time.
                    if (terr.sceneLoadReq != null)
                        await terr.sceneLoadReq;
                    else
                        await terr.SceneLoadAsync();
                }
            }

            //有 Terrain 事件所以需要 delay
            await AsyncTools.Delay(1f);

            //轉場畫面完成後才發布
            if (GameConfig.PreLoadScene && Completed != null)
            {
                //addeventlistener 會在 addevent時執行一次所以需要註冊事件
                Game.WorldPreLoader.RegisteredCompleted(Completed);
            }
            else
            {
                //allobject載入完畢事件
                ObjectCreateHandler handler = Game.Event.ObjectHandler;
                // While objects are still being created, Completed is chained to
                // AllObjectCompleted. Otherwise it runs now, and a null Completed is skipped.
                if (handler.IsLoading)
                {
                    handler.AllObjectCompleted += Completed;
                }
                else
                {
                    Completed?.Invoke();
                }
            }

            // Runs after the completion callback has been handed off or called, not after it
            // finishes.
            Game.CameraController.SetDefaultCulling();
        }
        //將場景加進要刪除清單
        void AddUnload(string name)
        {
            // Every change to unloadSecnes goes through a lock on the list, and adding a name
            // twice has no effect.
            lock (unloadSecnes)
            {
                if (!unloadSecnes.Contains(name))
                {
                    unloadSecnes.Add(name);
                }
            }
        }
        //用來查核是否本來要的場景被刪除
        bool CheckUnload(string name)
        {
            lock (unloadSecnes)
            {
                if (unloadSecnes.Contains(name))
                {
                    return true;
                }
                return false;
            }
        }
        //從清單中移除場景
        void RemoveUnload(string name)
        {
            lock (unloadSecnes)
            {
                if (unloadSecnes.Contains(name))
                {
                    unloadSecnes.Remove(name);
                }
            }
        }
        void AddWillLoad(TerrainComponent t, int priotity)
        {
            lock (willLoadScene)
            {
                willLoadScene.Enqueue(t, priotity);
            }
        }
        /// <summary>
        /// Cancels a pending unload of this terrain before queuing it, so the load is not dropped
        /// in ProcessWillLoad.
        /// </summary>
        public void LoadScene(TerrainComponent t, int priotity)
        {
            RemoveUnload(t.TerrainName);
            AddWillLoad(t, priotity);
        }
        public void UnloadScene(string name)
        {
            AddUnload(name);
        }
        public void ProcessWillLoad()
        {
            if (willLoadScene.Count > 0)
            {
                //做間隔處理
                if (loadCount < loadTime)
                {
                    loadCount += Time.deltaTime;
                    return;
                }
                else
                {
                    loadCount -= loadTime;
                }
                TerrainComponent sceneName;
                lock (willLoadScene)
                {
                    sceneName = willLoadScene.Dequeue();
                    // The dequeued terrain is dropped rather than re-queued, so a later LoadScene
                    // call is needed to load it.
                    if (CheckUnload(sceneName.TerrainName))
                    {
                        return;
                    }
                    //work
                    sceneName.SceneLoadAsync();
                }
            }
        }

        //强制释放所有已加载的 static mesh
        public void UnloadAllSceneImmediately()
        {
            // Each cached scene gets an unload, started without waiting, and then the cache is
            // cleared. CheckHasScene returns false at once while the unloads are still running.
            lock (loadedScene)
            {
                foreach (var s in loadedScene)
                {
                    UnloadAsync(s.Key);
                }
                loadedScene.Clear();
            }
        }
        /// <summary>
        /// async void, so callers cannot await it. A name that is not cached does nothing. The
        /// resource is released and the cache entry removed only after Unity finishes the unload.
        /// </summary>
        async
        public void UnloadAsync(string sceneName)
        {

            if (loadedScene.TryGetValue(sceneName, out var scene))
            {
                await AsyncTools.GetAwaiter(SceneManager.UnloadSceneAsync(scene));

                resource.Unload(sceneName);
                //scene.isLoaded不正確改成remove
                loadedScene.Remove(sceneName);
            }
        }
        /// <summary>
        /// This overload only unloads the scene and leaves loadedScene and the resource provider
        /// untouched.
        /// </summary>
        async
        public void UnloadAsync(Scene scene)
        {
            await AsyncTools.GetAwaiter(SceneManager.UnloadSceneAsync(scene));
           
        }

        /// <summary>
        /// Unloads are taken first in, first out, one every 0.5 s, with the same overshoot handling
        /// as loads.
        /// </summary>
        public void ProcessUnLoad()
        {
            if (unloadSecnes.Count > 0)
            {
                //做間隔處理
                if (unloadCount < unloadTime)
                {
                    unloadCount += Time.deltaTime;
                    return;
                }
                else
                {
                    unloadCount -= unloadTime;
                }

                string sceneName;
                lock (unloadSecnes)
                {
                    sceneName = unloadSecnes[0];
                    unloadSecnes.RemoveAt(0);
                    //work
                    UnloadAsync(sceneName);
                }
            }
        }
        /// <summary>
        /// Must be called every frame, because the queues drain only from here.
        /// </summary>
        public void Update()
        {
            ProcessWillLoad();
            ProcessUnLoad();
        }

    }
}
