/*
 * Shows a character preview on its own render layer. Start turns off a contact-shadow effect found
 * in the scene and limits the child camera and light to LayerId. SetAvatar finds the character's
 * appearance, takes a model instance from the object pool under AvatarTarget, dresses it through
 * AvatarComponent, sets a gender-based animator override and moves the model's transforms onto
 * LayerId. RemoveAvatar runs before each new avatar and again on destroy, where the shadow effect
 * is turned back on only if Start turned it off.
 */
using Fenratro.Data;
using Fenratro.Features;
using Fenratro.Features.Wearing;
using Fenratro.Resource;
using Fenratro.Utility.Pool;
using System;
using UnityEngine;

namespace Fenratro.UI
{
	public class Show3DModel : MonoBehaviour
	{
		[SerializeField]
		public Transform AvatarTarget;
		//顯示層, 須和場景衣裝視窗隔離開
		[SerializeField]
		private int LayerId;
		
		public GameObject avatarObject;
		private AvatarComponent avatar;
		
		private NpcAnimationComponent animationComp;
		
		//接觸咬合。特效要先關掉，否則模型不會亮
		private NGSS_ContactShadows ngss;

		/// <summary>
		/// ngss is kept only when this component turned the effect off; otherwise it is nulled, so
		/// OnDestroy never turns on an effect it did not touch.
		/// </summary>
		private void Start()
		{
			ngss = FindObjectOfType<NGSS_ContactShadows>();
			if (ngss != null && ngss.enabled)
			{
				ngss.enabled = false;
			}
			else
			{
				ngss = null;
			}
			//指定顯示的攝像機
			Camera camera = GetComponentInChildren<Camera>();
			if (camera != null)
			{
				// With LayerId 8 the mask is 1 << 8 = 256, so the camera draws only layer 8;
				// SetLayer must put the avatar on the same layer or the preview stays empty.
				camera.cullingMask = 1 << LayerId;
			}

			Light light = GetComponentInChildren<Light>();
			if (light != null)
			{
				light.cullingMask = 1 << LayerId;
			}
		}

		/// <summary>
		/// Replaces any current avatar. An empty appearance ID logs and returns with nothing shown,
		/// and any exception inside is logged and swallowed rather than rethrown.
		/// </summary>
		public void SetAvatar(ICharacter data)
		{
			RemoveAvatar();
			IDataProvider data2 = Game.Data;
			IResourceProvider resource = Game.Resource;
			try
			{
				string appearanceID = data.AppearanceID;
				if (string.IsNullOrEmpty(appearanceID))
				{
					Logger.Log(data.Name + " 沒有外觀編號");
					return;
				}
				AppearanceItem appearanceItem = data2.Get<AppearanceItem>(appearanceID);
				string path = String.Empty;
				// A missing item or empty ModelName falls back to the default base model;
				// otherwise the format string chosen for that model name is filled with the name
				// itself.
				if (appearanceItem == null || appearanceItem.ModelName == string.Empty)
				{
					path = GameConfig.DefaultBaseModelPath;
				}
				else
				{
					path = string.Format(GameConfig.GetModelPathFormat(appearanceItem.ModelName), appearanceItem.ModelName);
				}

				GameObject avatar = ObjectPoolManager.Instance.GetObjectFromPool(path, 5, AvatarTarget);
				avatarObject = avatar;
				//main avatar
				this.avatar = new AvatarComponent(avatarObject, true);
				this.avatar.Apply(appearanceItem);
                this.avatar.SetCharacterData(data, LayerId);
                this.avatar.SetDynaminBone(true);

				// modelName is empty when no appearance item was found, so the prefix test below
				// fails and the hair branch is skipped.
				string modelName = appearanceItem?.ModelName ?? string.Empty;

				//1:动画控制器
				Animator animator = avatarObject.GetComponent<Animator>();
				if ((bool)animator)
				{
					// The override controller is chosen by gender through AnimatorControllerPath;
					// without an Animator on the model no animation component is created.
					AnimatorOverrideController overrideController = resource.Load<AnimatorOverrideController>(AnimatorControllerPath(data.Gender));
					animator.runtimeAnimatorController = overrideController;
					animationComp = new NpcAnimationComponent(animator);
					animationComp.UITeam = true;
				}

				if (modelName.StartsWith("ma") || modelName.StartsWith("wa") || modelName.StartsWith("ka"))
				{
					if (this.avatar[RendererType.hair] != null)
					{
						// Takes the first hair-renderer material whose name starts with the given
						// prefix or contains "hair", then moves it to render queue 2450.
						Material hairMaterial = Array.Find(this.avatar[RendererType.hair].materials, m => m.name.StartsWith("ma99998_H") || m.name.IndexOf("hair") != -1);
						if ((bool)hairMaterial)
						{
							hairMaterial.renderQueue = 2450;
						}
						else
						{
						    Logger.Log("hairMaterialIndex == -1 !!");
                        }
					}
					else
					{
						Logger.LogError($"ID : {appearanceID}Model :  {appearanceItem.ModelName}  找不到頭髮 hair");
					}
				}
				// Runs last so that every transform of the pooled model, whatever layer it came
				// with, ends on LayerId.
				SetLayer();
			}
			catch(Exception ex)
			{
				Logger.LogError("讀取外觀模型時出了問題 : " + ex);
			}
		}

		/// <summary>
		/// Female and Child have their own paths; Male and every other value use the male path.
		/// </summary>
		private string AnimatorControllerPath(Gender gender)
		{
			switch (gender)
			{
				case Gender.Female:
					return GameConfig.NpcFemaleAnimatorPath;
				case Gender.Child:
					return GameConfig.NpcChildAnimatorPath;
				default:
					return GameConfig.NpcMaleAnimatorPath;
			}
		}

		/// <summary>
		/// Can be called with no avatar shown, in which case only avatarObject is cleared.
		/// </summary>
		public void RemoveAvatar()
		{
			if (avatar != null)
			{
				avatar.RemoveCharacterData();
				avatar.OnDisabled(null);
				avatar = null;
			}
			avatarObject = null;
		}

		private void SetWeapon(ICharacter data)
		{
			avatar.SetCharacterData(data, LayerId);
		}

		private void SetLayer()
		{
			// Without includeInactive this reaches the root and active descendants only; inactive
			// children keep their old layer.
			Transform[] array = avatarObject.GetComponentsInChildren<Transform>();
			for (int i = 0; i < array.Length; i++)
			{
				array[i].gameObject.layer = LayerId;
			}
		}

		/// <summary>
		/// Restores the shadow effect only if Start turned it off, then releases the avatar.
		/// </summary>
		private void OnDestroy()
		{
			if (ngss != null)
			{
				ngss.enabled = true;
			}
			RemoveAvatar();
		}
	}
}
