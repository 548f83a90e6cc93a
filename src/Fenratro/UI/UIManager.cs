using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading.Tasks;
using Fenratro.Data;
using Fenratro.Resource;
using Ninject;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Fenratro.UI
{
	/// <summary>
	/// 畫面管理: 由prefab在Canvas下建立畫面, 注入後保存開啟中的畫面
	/// </summary>
	public class UIManager
	{
		public const string FormPathFormat = "UI/Form/{0}.prefab";

		private readonly IKernel kernel;
		private readonly IResourceProvider resource;
		private readonly Dictionary<Type, UIForm> forms = new Dictionary<Type, UIForm>();
		private Canvas canvas;
		private TaskCompletionSource<bool> dialogResult;

		public Canvas Canvas
		{
			get
			{
				if (canvas == null)
				{
					canvas = UnityEngine.Object.FindObjectOfType<Canvas>() ?? new GameObject("Canvas").AddComponent<Canvas>();
					if (EventSystem.current == null)
					{
						canvas.gameObject.AddComponent<EventSystem>();
					}
				}
				return canvas;
			}
		}

		public UIManager(IKernel kernel, IResourceProvider resource)
		{
			this.kernel = kernel;
			this.resource = resource;
		}

		public T Open<T>() where T : UIForm
		{
			return (T)Open(typeof(T));
		}

		/// <summary>
		/// 開啟畫面, 已開啟時回傳開啟中的畫面
		/// </summary>
		public UIForm Open(Type type)
		{
			var form = Get(type);
			if (form != null)
			{
				form.Show();
				return form;
			}
			form = Create(type);
			forms[type] = form;
			form.OnClose += () => Remove(form);
			form.Show();
			return form;
		}

		public T Get<T>() where T : UIForm
		{
			return (T)Get(typeof(T));
		}

		public UIForm Get(Type type)
		{
			if (forms.TryGetValue(type, out var form) && form == null)
			{
				forms.Remove(type);
			}
			return form;
		}

		public void Close<T>() where T : UIForm
		{
			Close(typeof(T));
		}

		public void Close(Type type)
		{
			Get(type)?.Close();
		}

		public void CloseAll()
		{
			foreach (var form in new List<UIForm>(forms.Values))
			{
				if (form != null)
				{
					form.Close();
				}
			}
			forms.Clear();
		}

		/// <summary>
		/// 遮罩畫面, showLoading時加上讀取中
		/// </summary>
		public UIMask ShowMask(string image, bool fade = false, bool showLoading = true)
		{
			var mask = Open<UIMask>();
			mask.SetImage(string.IsNullOrEmpty(image) ? null : resource.Load<Sprite>(image));
			if (showLoading)
			{
				Open<UILoading>();
				mask.OnClose += () => Close<UILoading>();
			}
			return mask;
		}

		public UILoading ShowLoading(string text)
		{
			var loading = Open<UILoading>();
			loading.SetText(text);
			return loading;
		}

		public UICommonDialog ShowDialog(string title, string content, Action<bool> callback = null, bool useCancel = true)
		{
			dialogResult?.TrySetResult(false);
			var dialog = Open<UICommonDialog>();
			dialog.SetContent(title, content, callback, useCancel);
			return dialog;
		}

		public Task<bool> ShowDialogAsync(string title, string content, bool useCancel = true)
		{
			var result = new TaskCompletionSource<bool>();
			ShowDialog(title, content, confirm => result.TrySetResult(confirm), useCancel);
			dialogResult = result;
			return result.Task;
		}

		public UICommonDialog ShowMessageBox(string title, string content)
		{
			return ShowDialog(title, content, null, false);
		}

		public UIHelp ShowHelp(HelpCatalogType type)
		{
			var help = Open<UIHelp>();
			help.GoTo(type);
			return help;
		}

		public UIImage ShowImage(string path, bool fullScreen, bool autoClose)
		{
			var image = Open<UIImage>();
			image.SetImage(resource.Load<Sprite>(path), fullScreen, autoClose);
			return image;
		}

		/// <summary>
		/// 淡出畫面後執行
		/// </summary>
		public void Fade(Action onFaded)
		{
			onFaded?.Invoke();
		}

		private void Remove(UIForm form)
		{
			if (forms.TryGetValue(form.GetType(), out var open) && open == form)
			{
				forms.Remove(form.GetType());
			}
		}

		/// <summary>
		/// 由prefab建立畫面; 沒有prefab時建立只有該元件的物件, 空的元件欄位填入空白的元件
		/// </summary>
		private UIForm Create(Type type)
		{
			UIForm form;
			var prefab = resource.Load<GameObject>(string.Format(FormPathFormat, type.Name));
			if (prefab != null)
			{
				var go = UnityEngine.Object.Instantiate(prefab, Canvas.transform);
				go.name = type.Name;
				form = (UIForm)go.GetComponent(type);
			}
			else
			{
				var go = new GameObject(type.Name);
				go.SetActive(false);
				go.transform.SetParent(Canvas.transform, false);
				form = (UIForm)go.AddComponent(type);
				FillPlaceholders(form, 2);
				go.SetActive(true);
			}
			kernel.Inject(form);
			return form;
		}

		private static void FillPlaceholders(Component component, int depth)
		{
			for (var type = component.GetType(); type != null && type.Assembly == typeof(UIManager).Assembly; type = type.BaseType)
			{
				foreach (var field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					var fieldType = field.FieldType;
					// Unity's serializer leaves no serialized list or array null
					if ((fieldType.IsArray || fieldType.IsGenericType && fieldType.GetGenericTypeDefinition() == typeof(List<>))
						&& (field.IsPublic || field.GetCustomAttribute<SerializeField>() != null) && field.GetValue(component) == null)
					{
						field.SetValue(component, fieldType.IsArray ? Array.CreateInstance(fieldType.GetElementType(), 0) : Activator.CreateInstance(fieldType));
						continue;
					}
					bool isGameObject = fieldType == typeof(GameObject);
					if (!isGameObject && (!typeof(Component).IsAssignableFrom(fieldType) || fieldType.IsAbstract)
						|| !field.IsPublic && field.GetCustomAttribute<SerializeField>() == null
						|| field.GetValue(component) as UnityEngine.Object != null)
					{
						continue;
					}
					var child = new GameObject(field.Name);
					child.AddComponent<RectTransform>();
					child.transform.SetParent(component.transform, false);
					if (isGameObject)
					{
						field.SetValue(component, child);
					}
					else if (fieldType.IsInstanceOfType(child.transform))
					{
						field.SetValue(component, child.transform);
					}
					else
					{
						var placeholder = child.AddComponent(fieldType);
						field.SetValue(component, placeholder);
						if (depth > 0)
						{
							FillPlaceholders(placeholder, depth - 1);
						}
					}
				}
			}
		}
	}
}
