/*
 * Manages Unity NavMesh data in 64-unit square blocks, together with the off-mesh links that join
 * neighbouring blocks. NavMeshManager reads a NavMeshLinkCollection from an LZ4 MessagePack
 * config. For each grid cell it builds a NavMeshBlock whose NavMeshData comes from an asset bundle
 * through NavMeshResourceProvider and whose links become NavMeshLinkData. The manager keeps two
 * maps keyed by block center: every block created so far, and the blocks currently registered with
 * the NavMesh. LoadTile and UnloadTile move blocks in and out of the registered set through
 * Restore and Suspend, and Dispose tears everything down.
 */
using MessagePack;
using MessagePack.Resolvers;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.AI;
using Fenratro.Data;
using Fenratro.Resource;
using Fenratro.Features;
using Fenratro.Utility;

namespace Fenratro.Map
{
    /// <summary>
    /// Grid constants shared by the manager and the link collection. A block is BlockSize units on
    /// a side and is addressed by its center, which sits HalfBlockSize in from the cell's corner.
    /// </summary>
    public static class NavMeshSettings
    {
        public static readonly Vector3 NavMeshHalfBlockSize = new Vector3(64f, 1024f, 64f);
        public static readonly int BlockSize = 64;
        public static readonly int HalfBlockSize = BlockSize >> 1;
        public static readonly int GroundHeight = 64;
    }

    /// <summary>
    /// 實現資料結構
    /// </summary>
    class NavMeshBlock
    {
        /// <summary>
        /// position is the block's center key. handle and each link instance are only meaningful
        /// between Restore and Suspend.
        /// </summary>
        internal Vector2Int position;
        internal NavMeshData data;
        internal NavMeshDataInstance handle;
        /// <summary>
        /// Entries are value tuples, so changing an instance means writing a whole new tuple back
        /// into the list, as Restore does.
        /// </summary>
        internal List<(NavMeshLinkData data, NavMeshLinkInstance instance)> links;

        /// <summary>
        /// Unregisters the mesh data and every link instance from the global NavMesh but keeps data
        /// and the link definitions, so Restore can register them again without reloading the
        /// asset.
        /// </summary>
        internal void Suspend()
        {
            NavMesh.RemoveNavMeshData(handle);
            if (links.HasData())
            {
                for (int i = 0; i < links.Count; i++)
                {
                    NavMesh.RemoveLink(links[i].instance);
                }
            }
        }

        /// <summary>
        /// Registers data again and replaces each stored link instance with the fresh handle from
        /// AddLink. A block whose asset failed to load has null data, so neither its mesh nor its
        /// links ever enter the NavMesh.
        /// </summary>
        internal void Restore()
        {
            if (data == null)
                return;
            handle = NavMesh.AddNavMeshData(data);
            if (links.HasData())
            {
                for (int i = 0; i < links.Count; i++)
                {
                    links[i] = (links[i].data, NavMesh.AddLink(links[i].data));
                }
            }
        }
    }

    public class Vector2IntComparer : IEqualityComparer<Vector2Int>
    {
        /// <summary>
        /// Compares Vector2Int keys component by component; hashing uses Vector2Int's own hash.
        /// </summary>
        public bool Equals(Vector2Int a, Vector2Int b)
        {
            return a.x == b.x && a.y == b.y;
        }

        public int GetHashCode(Vector2Int obj)
        {
            return obj.GetHashCode();
        }
    }

    public class NavMeshManager : IDisposable
    {
        private IResourceProvider resource;
        private NavMeshLinkCollection collection;

        /// <summary>
        /// Every block built so far, keyed by center coordinates such as (32, 96). Blocks stay here
        /// after unloading so later loads reuse them.
        /// </summary>
        private Dictionary<Vector2Int, NavMeshBlock> createdBlocks = new Dictionary<Vector2Int, NavMeshBlock>(new Vector2IntComparer());
        /// <summary>
        /// Blocks currently registered with the NavMesh. A block is added to createdBlocks before
        /// it is added here, and Dispose clears both maps.
        /// </summary>
        private Dictionary<Vector2Int, NavMeshBlock> loaded = new Dictionary<Vector2Int, NavMeshBlock>(new Vector2IntComparer());
        private NavMeshLinkCollection.Key[] queryKeys = new NavMeshLinkCollection.Key[4];

        /// <summary>
        /// The provider argument is only used to read the link config at path. Afterwards the field
        /// is replaced by a NavMeshResourceProvider that reads navmesh assets from their own
        /// bundle. Without config bytes the collection is empty, so every cell falls back to ground
        /// height and has no links.
        /// </summary>
        public NavMeshManager(IResourceProvider resource, string path = "Config/NavMeshLink.json")
        {
            var bytes = resource.LoadBytes(path);
            if (bytes.HasData())
            {
                // The contractless resolver used here also fills private members.
                collection = LZ4MessagePackSerializer.Deserialize<NavMeshLinkCollection>(bytes, ContractlessStandardResolverAllowPrivate.Instance);
            }
            else
            {
                collection = new NavMeshLinkCollection();
            }
            this.resource = new NavMeshResourceProvider();
        }

        /// <summary>
        /// For cell (i, j), with i from -32 to 32 and j from -32 to 31, spawns one NAVMESH entity
        /// and builds the block without registering it. The cell's center is (i*64+32, j*64+32);
        /// for i = -1, j = 1 that is (-32, 96), at height GetLinksAverageHeight(-1, 1). The same
        /// args object is mutated and passed for every entity.
        /// </summary>
        public void CreateEntity(IEntityManager manager)
        {
            var param = new NavMeshCreateEventArgs();
            var pos = default(Vector2Int);
            for (int i = -32; i <= 32; i++)
            {
                for (int j = -32; j < 32; j++)
                {
                    param.NavMeshManager = this;
                    param.Position = new Vector3(i * NavMeshSettings.BlockSize + NavMeshSettings.HalfBlockSize, GetLinksAverageHeight(i, j), j * NavMeshSettings.BlockSize + NavMeshSettings.HalfBlockSize);
                    manager.CreateEntity(EntityType.NAVMESH, $"navmesh_x{i}_z{j}", param);

                    pos.x = i * NavMeshSettings.BlockSize + NavMeshSettings.HalfBlockSize;
                    pos.y = j * NavMeshSettings.BlockSize + NavMeshSettings.HalfBlockSize;
                    if (!createdBlocks.ContainsKey(pos))
                    {
                        var block = CreateTile(ref pos);
                        createdBlocks.Add(pos, block);
                    }
                }
            }
        }

        //這邊還是要根據配製好的連結點，去找出平均高度，不然岔路斷到地板或是斷在天花板都會悲劇
        private float GetLinksAverageHeight(int x, int y)
        {
            // Averages four groups: the cell's Down key, its Right key, the Right key of cell x-1
            // and the Down key of cell y-1. A missing group inherits the previous value in that
            // chain (ground, height, right, left), so an absent group doesn't drag the result
            // toward GroundHeight. For example, if only (x, y, Down) exists and averages 80, all
            // four values are 80 and the result is 80.
            float height = NavMeshSettings.GroundHeight;
            var key = new NavMeshLinkCollection.Key { x = x, y = y, direction = Direction.Down };
            if (collection.ContainsKey(key))
            {
                height = GetLinksAverageHeight(collection[key]);
            }

            var right = height;
            key.direction = Direction.Right;
            if (collection.ContainsKey(key))
            {
                right = GetLinksAverageHeight(collection[key]);
            }

            var left = right;
            // key is reused and walked in place: x goes down here and back up before y is
            // decremented, so these lookups depend on this order.
            key.x--;
            if (collection.ContainsKey(key))
            {
                left = GetLinksAverageHeight(collection[key]);
            }

            var bottom = left;
            key.x++;
            key.y--;
            key.direction = Direction.Down;
            if (collection.ContainsKey(key))
            {
                bottom = GetLinksAverageHeight(collection[key]);
            }

            return (height + right + bottom + left) * 0.25f;
        }

        private float GetLinksAverageHeight(List<NavMeshLinkCollection.Link> list)
        {
            // Takes the mean of every start and end y in the list. For example, links with y pairs
            // (10, 20) and (30, 40) give 100 * 0.5 / 2 = 25. An empty list counts as ground
            // height.
            if (list.Count == 0)
                return NavMeshSettings.GroundHeight;
            var sum = 0f;
            for (int i = 0; i < list.Count; i++)
            {
                sum += list[i].start.y;
                sum += list[i].end.y;
            }
            return sum * 0.5f / list.Count;
        }

        public void LoadTile(Vector3 position)
        {
            // Floors x and z into the key, so a caller must pass a block center such as (32, y,
            // 96) to reach a block created by CreateEntity. Any other point becomes its own key
            // and gets a separately built block.
            var x = Mathf.FloorToInt(position.x);
            var y = Mathf.FloorToInt(position.z);
            var pos = new Vector2Int(x, y);
            LoadTile(ref pos);
        }

        private void LoadTile(ref Vector2Int pos)
        {
            // Loading an already loaded key does nothing. Otherwise the cached or newly created
            // block is restored into the NavMesh and recorded as loaded.
            if (loaded.ContainsKey(pos))
                return;


            NavMeshBlock block = null;
            if (createdBlocks.ContainsKey(pos))
            {
                block = createdBlocks[pos];
            }
            else
            {
                block = CreateTile(ref pos);
                createdBlocks.Add(pos, block);
            }
            block.Restore();
            loaded.Add(pos, block);
        }

        public void UnloadTile(Vector3 position)
        {
            var x = Mathf.FloorToInt(position.x);
            var y = Mathf.FloorToInt(position.z);
            var pos = new Vector2Int(x, y);
            UnloadTile(ref pos);
        }

        private void UnloadTile(ref Vector2Int pos)
        {
            // Unloading an unloaded key does nothing. The block is only suspended and stays in
            // createdBlocks with its data, so loading it again doesn't reload the asset.
            if (!loaded.ContainsKey(pos))
                return;

            loaded[pos].Suspend();
            loaded.Remove(pos);
        }

        private NavMeshBlock CreateTile(ref Vector2Int pos)
        {
            var block = new NavMeshBlock();
            block.position = pos;
            block.links = new List<(NavMeshLinkData data, NavMeshLinkInstance)>(256);
            // Converts the center back to a cell index by removing the half offset and dividing by
            // BlockSize, so (-32, 96) gives (-64/64, 64/64) = (-1, 1). Integer division here
            // truncates toward zero.
            var key = new NavMeshLinkCollection.Key
            {
                x = (pos.x - NavMeshSettings.HalfBlockSize) / NavMeshSettings.BlockSize,
                y = (pos.y - NavMeshSettings.HalfBlockSize) / NavMeshSettings.BlockSize,
                direction = Direction.Down
            };
            // Only the cell's own Down and Right groups are attached; links filed under a
            // neighbour's key are registered by that neighbour's block.
            AddLink(ref key, block.links);
            key.direction = Direction.Right;
            AddLink(ref key, block.links);

            // The asset path is formatted from the center coordinates, not the cell index. If
            // loading fails the error is logged and data stays null, which makes Restore skip this
            // block.
            string path = string.Format(GameConfig.NavMeshPathFormat, pos.x, pos.y);
            var dataAsset = resource.Load<NavMeshData>(path);
            if (dataAsset)
            {
                block.data = dataAsset;
            }
            else
            {
                Logger.LogError("Can't load navmesh " + path);
            }
            return block;
        }

        private void AddLink(ref NavMeshLinkCollection.Key key, List<(NavMeshLinkData data, NavMeshLinkInstance instance)> list)
        {
            // Converts every config link under key into bidirectional NavMeshLinkData for agent
            // type 0, with the link's mask as its area and a cost modifier of 1. The instances
            // stay default placeholders until Restore calls AddLink.
            if (!collection.ContainsKey(key))
                return;

            var links = collection[key];
            for (int i = 0; i < links.Count; i++)
            {
                var link = links[i];
                var data = new NavMeshLinkData
                {
                    startPosition = link.start,
                    endPosition = link.end,
                    area = link.mask,
                    width = link.width,
                    costModifier = 1f,
                    agentTypeID = 0,
                    bidirectional = true
                };
                list.Add((data, default(NavMeshLinkInstance)));
            }
        }

        /// <summary>
        /// Suspend and Restore act only on loaded blocks; unloaded blocks are untouched by either.
        /// </summary>
        public void Suspend()
        {
            foreach (var block in loaded)
            {
                block.Value.Suspend();
            }
        }

        public void Restore()
        {
            foreach (var block in loaded)
            {
                block.Value.Restore();
            }
        }

        public void Dispose()
        {
            // Loaded blocks are suspended before their data is destroyed; the bundle is unloaded
            // last.
            foreach (var block in loaded)
            {
                block.Value.Suspend();
            }
            foreach (var block in createdBlocks)
            {
                block.Value.data.Destroy();
            }
            loaded.Clear();
            createdBlocks.Clear();
            resource.Unload();
        }
    }

    /// <summary>
    /// Maps a (cell x, cell y, direction) key to the links that cross a block edge, using
    /// KeyComparer for lookups. MessagePackObject(true) serialises members by name.
    /// </summary>
    [MessagePackObject(true)]
    public class NavMeshLinkCollection : InheritableDictionary<NavMeshLinkCollection.Key, List<NavMeshLinkCollection.Link>>
    {
        private const float degreeLimit = 45f;
        private const float nearDistanceLimit = 1f;
        private static readonly int BlockSize = NavMeshSettings.BlockSize;

        public NavMeshLinkCollection() : base(new KeyComparer())
        {

        }

        public void Add(Link link)
        {
            // Normalises the link before filing it: Down links are flipped so start has the larger
            // z, and Right links so start has the smaller x. The key is the cell containing start.
            // The 0.1 nudge moves a start lying just under a boundary into the next cell; start.x
            // = 63.95 gives floor(64.05 / 64) = 1.
            Direction direction = GetDirection(link.start, link.end);
            if (direction == Direction.Down)
            {
                if (link.end.z > link.start.z)
                {
                    Utilities.Swap(ref link.start, ref link.end);
                }
            }
            else if (direction == Direction.Right)
            {
                if (link.start.x > link.end.x)
                {
                    Utilities.Swap(ref link.start, ref link.end);
                }
            }

            var key = new Key
            {
                x = Mathf.FloorToInt((link.start.x + 0.1f) / BlockSize),
                y = Mathf.FloorToInt((link.start.z + 0.1f) / BlockSize),
                direction = direction
            };
            if (!ContainsKey(key))
            {
                Add(key, new List<Link>());
            }
            this[key].Add(link);
        }

        public void Reduce(float distanceLimit = nearDistanceLimit)
        {
            // Links are sorted by start.x + start.z, and each is compared only with the last link
            // kept. It is dropped when both its start and its end lie within distanceLimit of that
            // link's. For example, starts (0,0,0) and (0.5,0,0) with ends 0.3 apart drop the
            // second at the default limit of 1. Two close links separated in sort order by another
            // kept link both survive.
            Comparison<Link> comparison = (Link a, Link b) =>
            {
                float v1 = a.start.x + a.start.z;
                float v2 = b.start.x + b.start.z;
                return v1.CompareTo(v2);
            };

            foreach (var list in Values)
            {
                list.Sort(comparison);
                if (list.Count == 0)
                    continue;
                Link prev = list[0];
                int count = list.Count;
                for (int i = 1; i < list.Count; i++)
                {
                    float distance1 = Vector3.Distance(list[i].start, prev.start);
                    float distance0 = Vector3.Distance(list[i].end, prev.end);
                    if (distance1 < distanceLimit && distance0 < distanceLimit)
                    {
                        // Stepping i back after RemoveAt keeps the next element from being
                        // skipped, and prev stays the comparison point.
                        list.RemoveAt(i);
                        i--;
                        continue;
                    }
                    prev = list[i];
                }
            }
        }

        private Direction GetDirection(Vector3 start, Vector3 end)
        {
            // Vector3.Angle gives the unsigned angle from +z, between 0 and 180. Links up to 45
            // degrees from +z, or from 135 degrees on, run mostly along z and count as Down; those
            // between 45 and 135 run mostly along x and count as Right.
            var angle = Vector3.Angle(Vector3.forward, end - start);
            if (angle.Between(0, degreeLimit) || angle.Between(135, 225) || angle.Between(315, 360))
            {
                return Direction.Down;
            }
            else if (angle.Between(degreeLimit, 135) || angle.Between(225, 315))
            {
                return Direction.Right;
            }
            else
            {
                return Direction.Up;
            }
        }

        private class KeyComparer : IEqualityComparer<Key>
        {
            public bool Equals(Key a, Key b)
            {
                // Keys match only when cell x, cell y and direction all agree.
                return a.x == b.x && a.y == b.y && a.direction == b.direction;
            }

            public int GetHashCode(Key obj)
            {
                return obj.GetHashCode();
            }
        }

        [Serializable]
        [MessagePackObject(true)]
        public struct Key
        {
            public int x;
            public int y;
            public Direction direction;

            public override string ToString()
            {
                return $"({x}, {y}, {direction})";
            }
        }

        [Serializable]
        [MessagePackObject(true)]
        public struct Link
        {
            [MessagePackFormatter(typeof(Fenratro.Data.Converter.Vector3Formatter))]
            public Vector3 start;
            [MessagePackFormatter(typeof(Fenratro.Data.Converter.Vector3Formatter))]
            public Vector3 end;
            public int mask;
            public float width;

            public override string ToString()
            {
                return $"{start} -> {end}";
            }
        }
    }

    /// <summary>
    /// Provider for the navmesh asset bundle; Load and LoadAsync accept only NavMeshData.
    /// </summary>
    public class NavMeshResourceProvider : IResourceProvider
    {
        private const string prefix = "Assets/";
        AssetBundle assetBundle;

        /// <summary>
        /// The default bundle file is GameConfig.AssetBundlePath followed by "navmesh".
        /// </summary>
        public NavMeshResourceProvider() : this(GameConfig.AssetBundlePath + nameof(NavMesh).ToLower())
        {

        }

        public NavMeshResourceProvider(string path)
        {
            assetBundle = AssetBundle.LoadFromFile(path);

            // A missing bundle is only logged. assetBundle then stays null, and CheckHasResource
            // reports false.
            if (assetBundle == null)
            {
                Logger.LogError("Navmesh 未載入 !!");
            }
        }

        public string[] GetAllBundleReferenceCount()
        {
            throw new NotImplementedException();
        }

        public T Load<T>(string path) where T : UnityEngine.Object
        {
            if (typeof(T) != typeof(NavMeshData))
            {
                throw new NotImplementedException();
            }
            else
            {
                // Paths are made relative to Assets/ only when they don't already start with it.
                if (!path.StartsWith(prefix))
                    path = prefix + path;
                return assetBundle.LoadAsset<T>(path);
            }
        }

        public async Task<T> LoadAsync<T>(string path) where T : UnityEngine.Object
        {
            if (typeof(T) != typeof(NavMeshData))
            {
                throw new NotImplementedException();
            }
            else
            {
                if (!path.StartsWith(prefix))
                    path = prefix + path;
                var request = assetBundle.LoadAssetAsync<T>(path);
                await request;
                // The asset is cast with as, so an asset of another type comes back as null.
                return request.asset as T;
            }
        }

        public byte[] LoadBytes(string path)
        {
            throw new NotImplementedException();
        }

        public Task<bool> LoadSceneAsync(string path)
        {
            throw new NotImplementedException();
        }

        public void Reset(ICoroutineRunner runner, Mod.IModManager modManager, params Type[] dontCatchType)
        {
            throw new NotImplementedException();
        }

        public bool CheckHasResource(string path)
        {
            // Ignores path and only reports whether the bundle itself loaded.
            if (assetBundle == null)
            {
                return false;
            }
            return true;
        }

        public void Unload()
        {
            // Unload(true) also destroys assets already loaded from the bundle, so block data must
            // not be used afterwards.
            assetBundle.Unload(true);
        }

        public void Unload(string assetPath)
        {
            throw new NotImplementedException();
        }
    }
}
