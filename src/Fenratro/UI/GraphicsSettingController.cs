/*
 * Pushes a GraphicsSetting model onto the running scene. The constructor finds the player, camera
 * and main-scene components once and caches them in fields. ApplySetting then writes each value of
 * a setting onto those cached components and onto Unity's global QualitySettings. It handles the
 * top-level values itself and hands the sky, post-processing and vegetation sub-settings to three
 * private helpers, in that order. A static table maps each quality Level to a preset, and SetLevel
 * replaces Model from that table; the change reaches the scene only when ApplySetting is called
 * afterwards.
 */
using AmplifyBloom;
using AwesomeTechnologies;
using AwesomeTechnologies.TouchReact;
using DeluxeEyeAdaptation;
using GPUInstancer;
using Fenratro.Data;
using RootMotion.FinalIK;
using System.Collections.Generic;
using WeldeRo;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.PostProcessing;
using UnityEngine.SceneManagement;
using static Fenratro.UI.GraphicsSetting;

namespace Fenratro.UI
{
    public class GraphicsSettingController : Controller<GraphicsSetting>
    {
        /// <summary>
        /// Built once by the static constructor and shared by all instances; its keys are the six
        /// Level values.
        /// </summary>
        static Dictionary<Level, GraphicsSetting> defaultSetting;

        GrounderFBBIK playerIK = null;
        PerLayerCulling culling = null;
        EnviroSky enviroSky;
        EnviroSkyRendering enviroSkyRendering;
        AmplifyOcclusionBase occlusion;
        AmplifyBloomBase bloom;
        BeautifyEffect.Beautify beautify = null;
        DeluxeEyeAdaptation.DeluxeEyeAdaptation eyeAdaptation;
        NGSS_ContactShadows screenSpaceShadows;
        PostProcessLayer postProcessLayer;
        PostProcessVolume postProcessVolume;

        VegetationSystem vegetation = null;
        GPUInstancerDetailManager instancerManager = null;
        TouchReactSystem touchReact = null;
        TouchReactCollider touchReactCollider = null;
        /// <summary>
        /// Fills the preset table from the static Fastest to Fantastic members of GraphicsSetting,
        /// which the using static directive imports; Dictionary.Add throws if a level is listed
        /// twice.
        /// </summary>
        static GraphicsSettingController()
        {
            var dict = new Dictionary<GraphicsSetting.Level, GraphicsSetting>();
            dict.Add(GraphicsSetting.Level.Fastest, Fastest);
            dict.Add(GraphicsSetting.Level.Fast, Fast);
            dict.Add(GraphicsSetting.Level.Simple, Simple);
            dict.Add(GraphicsSetting.Level.Good, Good);
            dict.Add(GraphicsSetting.Level.Beautiful, Beautiful);
            dict.Add(GraphicsSetting.Level.Fantastic, Fantastic);
            defaultSetting = dict;
        }

        /// <summary>
        /// Resolves every component reference here, once. Each lookup is guarded by Unity's
        /// implicit bool conversion, so a missing player or camera leaves the matching fields null
        /// instead of failing here.
        /// </summary>
        public GraphicsSettingController()
        {
            //find player object
            var player = GameObject.FindGameObjectWithTag(GameConfig.PlayerTag);
            if (player)
            {
                // Searched in the player's children as well as on the player object itself, so the
                // IK and the collider may sit on a child.
                playerIK = player.GetComponentInChildren<GrounderFBBIK>();
                touchReactCollider = player.GetComponentInChildren<TouchReactCollider>();
            }

            //find main camera object
            var main = Game.CameraController.Camera;
            if (main)
            {
                // All camera components are looked up on the camera object only, not on its
                // children; an absent component stays null, and the post-processing helper
                // tolerates that.
                culling = main.GetComponent<PerLayerCulling>();

                occlusion = main.GetComponent<AmplifyOcclusionBase>();
                bloom = main.GetComponent<AmplifyBloomBase>();
                beautify = main.GetComponent<BeautifyEffect.Beautify>();
                eyeAdaptation = main.GetComponent<DeluxeEyeAdaptation.DeluxeEyeAdaptation>();

                screenSpaceShadows = main.GetComponent<NGSS_ContactShadows>();
                enviroSkyRendering = main.GetComponent<EnviroSkyRendering>();
                postProcessLayer = main.GetComponent<PostProcessLayer>();
                postProcessVolume = main.GetComponent<PostProcessVolume>();
            }

            //find main scene object
            var scene = SceneManager.GetSceneByName("Main");
            // Only the roots of the scene named Main are scanned, whichever scene is active.
            var roots = scene.GetRootGameObjects();
            // Each field is filled from the first root that yields a component, and later roots do
            // not overwrite it. The sky and detail-instancer components must sit on a root object
            // itself, while the vegetation and touch-react systems are searched through children,
            // including inactive ones because of the true argument.
            for (var i = 0; i < roots.Length; i++)
            {
                if (enviroSky == null)
                {
                    enviroSky = roots[i].GetComponent<EnviroSky>();
                }

                if (vegetation == null)
                {
                    vegetation = roots[i].GetComponentInChildren<VegetationSystem>(true);
                }

                if (touchReact == null)
                {
                    touchReact = roots[i].GetComponentInChildren<TouchReactSystem>(true);
                }

                if (instancerManager == null)
                {
                    instancerManager = roots[i].GetComponent<GPUInstancerDetailManager>();
                }
            }
        }

        public void ApplySetting()
        {
            ApplySetting(Model);
        }

        /// <summary>
        /// Writes every value of the given setting at once and does not store the setting in Model.
        /// The player IK, culling, sky rendering, sky, vegetation, touch-react and instancer
        /// references are used without checks, so the constructor must have found them in the
        /// scene.
        /// </summary>
        public void ApplySetting(GraphicsSetting setting)
        {
            //Player Part

            //change player ik
            playerIK.enabled = setting.PlayerIK;

            //Camera Part

            //change culling
            culling.distanceMultiplier = setting.CullingDistanceMultiplier;

            //General Part
            var level = QualitySettings.GetQualityLevel();
            // The enum value is used directly as an index into the project's quality levels.
            var newLevel = (int)setting.QualityLevel;
            // Switching the quality level resets Unity's global quality values to that level's
            // preset. That is why the switch comes first and runs only when the index differs, and
            // why the shadow and VSync values are written after it, where it cannot undo them. The
            // true argument lets Unity apply expensive changes at once.
            if (level != newLevel)
            {
                QualitySettings.SetQualityLevel(newLevel, true);
            }

            //change shadow distance
            QualitySettings.shadowDistance = setting.ShadowDistance;

            //change shadow setting
            QualitySettings.shadows = setting.ShadowEnabled ? ShadowQuality.HardOnly : ShadowQuality.Disable;

            //change VSynce
            QualitySettings.vSyncCount = setting.VSync ? 1 : 0;


            OnSkyDomePropertyChange(setting.SkyDome);
            OnPostProcessingPropertyChange(setting.PostProcessing);
            OnVegetationSettingPropertyChange(setting.Vegetation);
        }

        void OnSkyDomePropertyChange(SkyDomeSetting setting)
        {
            enviroSkyRendering.volumeLighting = setting.VolumeLighting;
            enviroSkyRendering.Resolution = setting.Resolution;

            enviroSky.qualitySettings.GlobalParticleEmissionRates = setting.GlobalParticleEmissionRates;

            // High maps to trilight ambient lighting and volumetric clouds; any other
            // BinaryQuality value gives flat ambient lighting and flat clouds.
            enviroSky.lightSettings.ambientMode = setting.AmbientQuality == GraphicsSetting.BinaryQuality.High
                ? AmbientMode.Trilight : AmbientMode.Flat;
            enviroSky.cloudsMode = setting.CloudsQuality == GraphicsSetting.BinaryQuality.High
                ? EnviroSky.EnviroCloudsMode.Volume : EnviroSky.EnviroCloudsMode.Flat;
        }

        /// <summary>
        /// Each camera effect is toggled only if the constructor found it on the camera, so a
        /// camera without, for example, bloom simply ignores the Bloom flag.
        /// </summary>
        void OnPostProcessingPropertyChange(PostProcessingSetting setting)
        {
            //change effect
            if (occlusion)
            {
                occlusion.enabled = setting.Occlusion;
            }

            if (bloom)
            {
                bloom.enabled = setting.Bloom;
            }

            if (eyeAdaptation)
            {
                eyeAdaptation.enabled = setting.EyeAdaptation;
            }

            if (screenSpaceShadows)
            {
                screenSpaceShadows.enabled = setting.ScreenSpaceShadow;
            }

            if (postProcessVolume)
            {
                postProcessVolume.enabled = setting.PostProcessVolume;
            }

            if (beautify)
            {
                beautify.enabled = setting.Beautify;
            }

            //change post porcessing layer
            if (postProcessLayer)
            {
                // Low and High both select SMAA and differ only in its quality preset. None turns
                // anti-aliasing off, and any other value leaves the layer's current mode
                // unchanged.
                switch (setting.AntiAliasing)
                {
                    case GraphicsSetting.AntiAliasing.None:
                        postProcessLayer.antialiasingMode = PostProcessLayer.Antialiasing.None;
                        break;

                    case GraphicsSetting.AntiAliasing.Low:
                        postProcessLayer.antialiasingMode = PostProcessLayer.Antialiasing.SubpixelMorphologicalAntialiasing;
                        postProcessLayer.subpixelMorphologicalAntialiasing.quality = SubpixelMorphologicalAntialiasing.Quality.Low;
                        break;

                    case GraphicsSetting.AntiAliasing.High:
                        postProcessLayer.antialiasingMode = PostProcessLayer.Antialiasing.SubpixelMorphologicalAntialiasing;
                        postProcessLayer.subpixelMorphologicalAntialiasing.quality = SubpixelMorphologicalAntialiasing.Quality.High;
                        break;

                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Switches the vegetation package first, then overwrites the distance and density values,
        /// then toggles touch reaction and far instancing, and last sets the active state of the
        /// hierarchy.
        /// </summary>
        void OnVegetationSettingPropertyChange(VegetationSetting setting)
        {
            //change packahe
            var package = vegetation.VegetationPackageIndex;
            var newPackage = (int)setting.Package;
            // SetVegetationPackage runs only when the index differs, and the enum value serves as
            // the package index.
            if (package != newPackage)
            {
                vegetation.SetVegetationPackage(newPackage, true);
            }

            //change visible distance
            vegetation.vegetationSettings.VegetationDistance = setting.VisibleDistance;
            // The single Density value drives both grass and plant density, while trees have their
            // own value.
            vegetation.vegetationSettings.GrassDensity = setting.Density;
            vegetation.vegetationSettings.PlantDensity = setting.Density;
            vegetation.vegetationSettings.TreeDensity = setting.TreeDensity;

            touchReact.enabled = setting.TouchReact;
            instancerManager.enabled = setting.FarVegetations;

            // Only the player collider is checked here, since it stays null when no player was
            // found.
            if (touchReactCollider)
            {
                touchReactCollider.enabled = setting.TouchReact;
            }

            //change vegetation active status
            if (vegetation.gameObject.transform.root.gameObject.activeSelf != setting.Enable)
            {
                vegetation.gameObject.transform.root.gameObject.SetActive(setting.Enable);
            }
        }

        /// <summary>
        /// Replaces Model with the result of Clone on the level's preset but does not touch the
        /// scene; call ApplySetting() afterwards to make it visible. A level missing from the table
        /// leaves Model unchanged.
        /// </summary>
        public void SetLevel(GraphicsSetting.Level level)
        {
            if (defaultSetting.ContainsKey(level))
            {
                Model = defaultSetting[level].Clone() as GraphicsSetting;
            }
        }
    }
}
