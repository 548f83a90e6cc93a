/*
 * Contracts for camera-relative visibility culling of components. Each component is added with a
 * position, updated as it moves, removed when done, and queried by culling level.
 */
using System;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.Rendering;

namespace Fenratro.Features
{
    /// <summary>
    /// Backed by int and listed in ascending order, from Closest 3 up to TerrainVisible 768. Each
    /// SceneLoad member carries its value in its name.
    /// </summary>
    public enum CullingLevel : int
    {
        Closest = 3,
        Near = 5,
        Mid = 10,
        Far = 20,

        NpcVisible = 40,
        NpcPool = 60,

        SceneLoad64 = 64,
        SceneLoad96 = 96,
        SceneLoad128 = 128,
        SceneLoad256 = 256,
        SceneLoad512 = 512,

        TerrainVisible = 768
    }

    /// <summary>
    /// 用于实体可见性的半静态空间索引科技。
    /// </summary>
    public interface ICullingManager : IDisposable
    {
        Camera CullingCamera { get; set; }
        Transform ReferenceTransform { get; set; }

        bool Enabled { get; set; }

        void Add(CullingComponent comp, Vector3 pos);
        void Draw();
        IEnumerable<CullingComponent> Query(CullingLevel cullingLevel);
        /// <summary>
        /// Both QueryIndices overloads write into an array the caller passes by ref, starting at
        /// startIndex, and return an int. One overload keys by culling level and the other by a raw
        /// distance index.
        /// </summary>
        int QueryIndices(CullingLevel cullingLevel, ref int[] result, int startIndex = 0);
        int QueryIndices(int distanceIndex, ref int[] result, int startIndex = 0);
        void Remove(CullingComponent comp);
        void Update(CullingComponent comp, Vector3 pos);
    }
}

namespace Fenratro.Features
{
    public interface ICullingEventComponent
    {
        void OnCullingLevelIncrease(float prevDistance, float currDistance);

        void OnCullingLevelDecrease(float prevDistance, float currDistance);
    }
}
