using System.Collections.Generic;
using System.Globalization;
using System.IO;
using UnityEngine;

public class MorphSlider : MonoBehaviour {
    [TextArea(5, 20), SerializeField]
    private string formatter;
    [TextArea(3, 10), SerializeField]
    private string morphData;

    private Dictionary<string, SingleMorphControl> control = new Dictionary<string, SingleMorphControl>();
    private List<ControlGroup> group = new List<ControlGroup>();

    private Vector2 scrollPos = Vector2.zero;

    #region Class

    private class ControlGroup {
        public string Name { get; set; }
        public List<MorphControl> Controls { get; set; }

        private bool toggle;

        public ControlGroup() {
            Controls = new List<MorphControl>();
        }

        public void OnGUI() {
            GUILayout.BeginVertical("Box");
            {
                GUILayout.BeginHorizontal();
                {
                    GUILayout.Label(Name);
                    if (GUILayout.Button("Random")) {
                        Random();
                    }
                    toggle = GUILayout.Toggle(toggle, "隱藏");
                    GUILayout.EndHorizontal();
                }

                if (!toggle) {
                    Controls.ForEach(c => {
                        c.OnGUI();
                    });
                }

                GUILayout.EndVertical();
            }
        }

        public void Random() {
            Controls.ForEach(c => {
                c.Random();
            });
        }
    }

    private class MorphData {
        public string Id { get; set; }
        public string Name { get; set; }
        public string ParentId { get; set; }
        public int Type { get; set; }
    }

    private class MorphControl {
        public string Name { get; set; }
        public string RawName { get; set; }
        public int Index { get; protected set; }

        public virtual float Value { get; set; }

        public virtual void OnGUI() {
            GUILayout.BeginHorizontal();
            {
                GUILayout.Label(Name, GUILayout.Width(100));
                var result = GUILayout.HorizontalSlider(Value, 0, 100, GUILayout.Width(200));
                if (result != Value) {
                    Value = result;
                }
                GUILayout.Label($"{Value:0.00}", GUILayout.Width(50));
                GUILayout.EndHorizontal();
            }
        }

        public void Random() {
            Value = UnityEngine.Random.Range(0, 100);
        }
    }

    private class SingleMorphControl : MorphControl {
        private SkinnedMeshRenderer renderer;

        public override float Value {
            get {
                return renderer.GetBlendShapeWeight(Index);
            }
            set {
                renderer.SetBlendShapeWeight(Index, value);
            }
        }

        public SingleMorphControl(SkinnedMeshRenderer renderer, string rawName, string name, int index)
            : base() {
            this.renderer = renderer;

            RawName = rawName;
            Name = name;
            Index = index;
        }
    }

    private class PairMoprhControl : MorphControl {
        public MorphControl Left { get; set; }
        public MorphControl Right { get; set; }

        private float _value;

        public override float Value {
            get {
                return _value;
            }
            set {
                if (value > 50) {
                    Left.Value = 0;
                    Right.Value = Mathf.Abs(value - 50) * 2;
                } else {
                    Left.Value = Mathf.Abs(value - 50) * 2;
                    Right.Value = 0;
                }

                _value = value;
            }
        }

        public override void OnGUI() {
            GUILayout.BeginHorizontal();
            {
                GUILayout.Label((Left == null) ? "NULL" : Left.Name, GUILayout.Width(100));
                GUILayout.BeginVertical();
                {
                    var result = GUILayout.HorizontalSlider(Value, 0, 100, GUILayout.Width(200));
                    if (result != Value) {
                        Value = result;
                    }
                    GUILayout.Label($"{Value:0.00}", GUILayout.Width(50));
                    GUILayout.EndVertical();
                }
                GUILayout.Label((Right == null) ? "NULL" : Right.Name, GUILayout.Width(100));
                GUILayout.EndHorizontal();
            }
        }
    }

    private class BindMorphControl : MorphControl {
        public List<MorphControl> Controls { get; set; }

        private float _value;

        public BindMorphControl() : base() {
            Controls = new List<MorphControl>();
        }

        public override float Value {
            get {
                return _value;
            }
            set {
                _value = value;

                Controls.ForEach(c => {
                    c.Value = value;
                });
            }
        }
    }

    #endregion

    #region Methods

    private void Awake() {
        var renderers = GetComponentsInChildren<SkinnedMeshRenderer>();

        var dict = new Dictionary<string, MorphControl>();

        for (int i = 0; i < renderers.Length; i++) {
            for (int j = 0; j < renderers[i].sharedMesh.blendShapeCount; j++) {
                var rawName = renderers[i].sharedMesh.GetBlendShapeName(j);

                var singleControl = new SingleMorphControl(renderers[i], rawName, "Test", j);
                dict.Add(rawName, singleControl);
                control.Add(rawName, singleControl);
            }
        }

        using (var reader = new StringReader(formatter)) {
            string line = string.Empty;
            var data = new List<MorphData>();

            while ((line = reader.ReadLine()) != null) {
                if (line.StartsWith("類型")) {
                    group.Add(new ControlGroup() {
                        Name = line.Split()[2]
                    });
                } else if (!line.StartsWith("morpher")) {
                    var items = line.Split('\t');
                    var id = items[0];
                    var name = items[1];
                    var parentId = items[2];
                    var type = 0;
                    int.TryParse(items[3], out type);

                    data.Add(new MorphData() {
                        Id = id,
                        Name = name,
                        ParentId = parentId,
                        Type = type
                    });

                    MorphControl result = null;
                    switch (type) {
                        case 1:
                            result = new PairMoprhControl() {
                                RawName = id,
                                Name = name
                            };
                            try {
                                dict.Add(id, result);
                            } catch (System.Exception) {
                                Fenratro.Logger.Log(id);
                            }
                            break;
                        case 2:
                            result = new BindMorphControl() {
                                RawName = id,
                                Name = name
                            };
                            dict.Add(id, result);
                            break;
                        default:
                            if (dict.ContainsKey(id)) {
                                dict[id].Name = name;
                                result = dict[id];
                            }
                            break;
                    }
                    if (result != null) {
                        group[group.Count - 1].Controls.Add(result);
                    }
                }
            }

            foreach (var item in data) {
                if (dict.ContainsKey(item.Id) && dict.ContainsKey(item.ParentId)) {
                    if (string.IsNullOrEmpty(item.ParentId)) {
                        continue;
                    }
                    if (dict[item.ParentId] is PairMoprhControl) {
                        var parent = dict[item.ParentId] as PairMoprhControl;
                        if (parent.Left == null) {
                            parent.Left = dict[item.Id];
                        } else if (parent.Right == null) {
                            parent.Right = dict[item.Id];
                        } else {
                            Fenratro.Logger.LogError("Full !!");
                        }
                    } else if (dict[item.ParentId] is BindMorphControl) {
                        var parent = dict[item.ParentId] as BindMorphControl;
                        parent.Controls.Add(dict[item.Id]);
                    }

                    var group = this.group.Find(x => x.Controls.IndexOf(dict[item.Id]) != -1);
                    if (group != null) {
                        group.Controls.Remove(dict[item.Id]);
                    }
                }
            }
        }

    }

    private void OnGUI() {
        GUILayout.BeginHorizontal();
        if (GUILayout.Button("Reset")) {
            foreach (var item in control) {
                item.Value.Value = 0;
            }
        }
        if (GUILayout.Button("Random")) {
            group.ForEach(g => {
                g.Random();
            });
        }
        if (GUILayout.Button("Copy")) {
            var description = string.Empty;
            foreach (var item in control) {
                description += $"{item.Key},{item.Value.Value},";
            }
            Fenratro.Logger.Log(description);
        }
        if (GUILayout.Button("Apply")) {
            var items = morphData.Split(new char[] { ',' }, System.StringSplitOptions.RemoveEmptyEntries);

            for (int i = 0; i < items.Length; i += 2) {
                control[items[i]].Value = float.Parse(items[i + 1], CultureInfo.InvariantCulture);
            }
        }
        GUILayout.EndHorizontal();
        scrollPos = GUILayout.BeginScrollView(scrollPos, GUILayout.Height(500));
        {
            group.ForEach(g => {
                g.OnGUI();
            });
            GUILayout.EndScrollView();
        }
    }

    [ContextMenu("Reset Morph")]
    private void ResetMorph() {
        var renderers = GetComponentsInChildren<SkinnedMeshRenderer>();

        for (int i = 0; i < renderers.Length; i++) {
            for (int j = 0; j < renderers[i].sharedMesh.blendShapeCount; j++) {
                renderers[i].SetBlendShapeWeight(j, 0);
            }
        }
    }

    [ContextMenu("Apply Morph")]
    private void ApplyMorph() {
        var control = new Dictionary<string, SingleMorphControl>();
        var renderers = GetComponentsInChildren<SkinnedMeshRenderer>();

        for (int i = 0; i < renderers.Length; i++) {
            for (int j = 0; j < renderers[i].sharedMesh.blendShapeCount; j++) {
                var rawName = renderers[i].sharedMesh.GetBlendShapeName(j);

                var singleControl = new SingleMorphControl(renderers[i], rawName, "Test", j);
                control.Add(rawName, singleControl);
            }
        }

        var items = morphData.Split(new char[] { ',' }, System.StringSplitOptions.RemoveEmptyEntries);

        for (int i = 0; i < items.Length; i += 2) {
            control[items[i]].Value = float.Parse(items[i + 1], CultureInfo.InvariantCulture);
        }
    }

    #endregion
}
