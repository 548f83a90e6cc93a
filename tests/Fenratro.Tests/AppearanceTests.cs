using System.Collections.Generic;
using System.IO;
using System.Linq;
using Fenratro.Data;
using Fenratro.UI;
using FileHelpers;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Fenratro.Tests
{
	public class AppearanceTests : GameTest
	{
		// beside the navmesh placeholder that data/AssetBundles ships
		static readonly string Sheet = Path.Combine(DataFolder, "AssetBundles", "AssetBundle.sheet");

		public override void Dispose()
		{
			File.Delete(Sheet);
			base.Dispose();
		}

		[Fact]
		public void ChangedHairIsSavedIntoTheAppearanceRow()
		{
			// Unity's part: the asset bundle build's sheet of assets, the base model and a hair prefab, the editor scene's camera and form
			File.WriteAllText(Sheet,
				"{\"assetBuildInfos\":{\"assets/character/ma00000/prefab/ma00000.prefab\":\"c\",\"assets/character/ma01002/prefab/ma01002.prefab\":\"c\"}}");
			var rows = Path.Combine(Folder("Mod"), "Config", "TextFiles");
			Directory.CreateDirectory(rows);
			Assets["GameObject:Character/ma00000/Prefab/ma00000.prefab"] = Model("ma00000", "hair", "head0", "Reye", "Leye", "body0", "body", "feet0", "feet", "foot0", "foot");
			Assets["GameObject:Character/ma01002/Prefab/ma01002.prefab"] = Model("ma01002", "hair");
			Assets["GameObject:Character/ma00000/Prefab/ma00000_beard.prefab"] = new GameObject("ma00000_beard");
			new GameObject("Camera") { tag = "MainCamera" }.AddComponent<Camera>();
			var go = new GameObject("UIAppearance");
			go.SetActive(false);
			var ui = go.AddComponent<UIAppearance>();
			Field(ui, "id", Input("Id"));
			Field(ui, "desc", Input("Desc"));
			Field(ui, "colorsField", Enumerable.Range(0, 5).Select(i => Input("Color")).ToList());
			Field(ui, "tabControls", new List<TabControlEntry> { new TabControlEntry { Tab = new GameObject("Tab").AddComponent<Button>(), Panel = new GameObject("Panel") } });
			var edit = Widget<WgBase>("WgColorEdit");
			new GameObject("Button").AddComponent<Button>().transform.SetParent(edit.transform);
			Field(ui, "prefabs", new List<GameObject> { Widget<WgOptions>("WgDropDown"), Widget<WgOptionsMultiple>("WgDropDownButton"), Widget<WgSlider>("WgSlider"), edit });
			Fill(ui, 2);
			go.SetActive(true);

			var hair = (WgOptions)((List<WgBase>)Field(ui, "appearances"))[3];
			((Dropdown)typeof(WgOptions).GetField("dropdown", Any).GetValue(hair)).value = 1;
			((InputField)Field(ui, "id")).text = "ap_editor";
			((Button)Field(ui, "btnSave")).onClick.Invoke();

			var saved = new FileHelperEngine<AppearanceItem>().ReadFile(Path.Combine(rows, "AppearanceItem.txt"));
			Assert.Equal(new[] { "ma01002" }, saved.Single(a => a.Id == "ap_editor").Hair);
			Assert.Contains(saved, a => a.Id == "ma99998");
		}

		// a character prefab: its parts as skinned renderers, and the head's attach point
		static GameObject Model(string name, params string[] parts)
		{
			var model = new GameObject(name);
			model.AddComponent<Animator>();
			foreach (var part in parts.Append("ha_Head_F"))
			{
				var child = new GameObject(part);
				child.transform.SetParent(model.transform);
				if (part != "ha_Head_F")
					child.AddComponent<SkinnedMeshRenderer>().sharedMaterial = new Material((Shader)null);
			}
			return model;
		}

		static InputField Input(string name)
		{
			var field = new GameObject(name).AddComponent<InputField>();
			field.transform.SetParent(new GameObject(name + "Box").transform);
			return field;
		}

		static GameObject Widget<T>(string name) where T : WgBase
		{
			var widget = Fill(new GameObject(name).AddComponent<T>());
			return widget.gameObject;
		}
	}
}
