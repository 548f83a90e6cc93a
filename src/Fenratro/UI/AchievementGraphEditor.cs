/*
 * Provides an in-game editing tool for achievement graph files. It lists the JSON files under
 * Config/Achievement in the data path, loads one into Current as a name plus a list of
 * AchievementNodeInfo, and spawns a draggable WgAchievementNode under nodeParent for each entry.
 * nodeList maps each node Id to its widget, so DeleteNode and ApplyNode can find the widget for
 * CurrentNode, which is set when a node drag begins. Creating, deleting and applying nodes change
 * only the in-memory list; SaveFile writes Current back to disk as JSON. Start pushes an
 * EmptyController onto Game.Input, and OnDestroy pops it.
 */
namespace Fenratro.UI
{
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using Fenratro.Controller;
    using Fenratro.Data;
    using Fenratro.Utility;
    using Newtonsoft.Json;
    using UnityEngine;
    using UnityEngine.UI;

    public class AchievementGraphEditor : MonoBehaviour
    {
        #region New File View
        [SerializeField]
        private GameObject searchBloack;
        [SerializeField]
        private Button btn_openFile;
        [SerializeField]
        private Button btn_newFile;
        [SerializeField]
        private Button btn_saveFile;
        [SerializeField]
        private ScrollRect fileScrollRect;
        [SerializeField]
        private Transform Content;
        [SerializeField]
        private Button btn_fileCell;
        [SerializeField, Space(10)]
        private GameObject createFileBlock;
        [SerializeField]
        private InputField fd_namedFile;
        [SerializeField]
        private Button btn_NamedFile;
        #endregion

        #region Node Block
        [SerializeField, Space(10)]
        private GameObject graphView;
        [SerializeField]
        private Text graphName;
        [SerializeField]
        private Image graphImage;
        [SerializeField]
        private Transform nodeParent;
        [SerializeField]
        private WgAchievementNode nodePrefab;
        #endregion

        #region 基礎操作按鈕
        [SerializeField, Space(10)]
        private GameObject controllBlock;
        [SerializeField]
        private Button btn_changeBG;
        [SerializeField]
        private Button btn_createNode;
        [SerializeField]
        private Button btn_deleteNode;
        #endregion

        #region 添加節點的資訊
        [SerializeField, Space(10)]
        private GameObject nodeInfoBlock;
        [SerializeField]
        private Button btn_closeInfo;
        [SerializeField]
        private InputField fd_nodeId;
        [SerializeField]
        private InputField fd_nodeImage;
        [SerializeField]
        private Button btn_ApplyNode;
        [SerializeField]
        private Text nodePosition;

        #endregion
        // Data
        Dictionary<string, string> fileList;
        /// <summary>
        /// Maps each node Id to its spawned widget. It is rebuilt empty each time a file is opened,
        /// and CreateNode, DeleteNode and ApplyNode keep it in step with Current.Item2.
        /// </summary>
        Dictionary<string, WgAchievementNode> nodeList;
        (string Item1, List<AchievementNodeInfo> Item2) Current;
        /// <summary>
        /// The node info picked by the last drag start. DeleteNode and ApplyNode act on it, and
        /// both return at once while it is null.
        /// </summary>
        AchievementNodeInfo CurrentNode;

        /// <summary>
        /// Start pushes this exact instance onto Game.Input and OnDestroy pops it, so the push and
        /// the pop must stay paired.
        /// </summary>
        EmptyController emptyController;

        void Start()
        {
            emptyController = new EmptyController();
            Game.Input.Push(emptyController);
            LoadFiles();
            RegisterButtons();
            // All four panels start hidden. OpenFile, NewFile, a file click and a node drag show
            // them later.
            createFileBlock.gameObject.SetActive(false);
            graphView.gameObject.SetActive(false);
            controllBlock.gameObject.SetActive(false);
            nodeInfoBlock.gameObject.SetActive(false);
        }

        void OnDestroy()
        {
            UnregisterButtons();
            Game.Input.Pop(emptyController);
        }

        #region Load 
        /// <summary>
        /// Builds one file button per *.json file in the Config/Achievement folder. Each entry in
        /// fileList is keyed by the file name with its extension and holds the full path.
        /// </summary>
        private void LoadFiles()
        {
            var Files = Directory.GetFiles(Application.dataPath + "/Config/Achievement/", "*.json");
            // When there are no files, it returns before clearing buttons or creating fileList, so
            // fileList stays null. CreateFile creates fileList in that case.
            if (!Files.HasData())
            {
                return;
            }
            // Destroys the file buttons built earlier under Content before rebuilding the list.
            foreach (var item in Content.GetComponentsInChildren<Button>())
            {
                Destroy(item.gameObject);
            }
            fileList = new Dictionary<string, string>();
            foreach (var file in Files)
            {
                // Splits the path on '/' and takes the first segment that contains .json. For
                // example, .../Config/Achievement/Quest.json gives Quest.json.
                var sp = file.Split('/');
                var name = sp.Where(x => x.Contains(".json")).FirstOrDefault();
                if (name.IsNullOrEmpty())
                {
                    Logger.LogError(file + "檔名切字串有問題");
                    continue;
                }
                fileList.Add(name, file);
                var btn = Instantiate(btn_fileCell, Content, false);
                btn.GetComponentInChildren<Text>().text = name;
                // name is declared inside the loop, so each button's lambda opens its own file.
                btn.onClick.AddListener(() => OnFileCellClick(name));
                btn.gameObject.SetActive(true);
            }
            // The list stays hidden until OpenFile toggles it.
            fileScrollRect.gameObject.SetActive(false);
        }
        #endregion

        #region Register 
        

        /// <summary>
        /// Wires each toolbar and panel button to its handler. Start calls it once.
        /// </summary>
        private void RegisterButtons()
        {
            btn_openFile.onClick.AddListener(OpenFile);
            btn_newFile.onClick.AddListener(NewFile);
            btn_NamedFile.onClick.AddListener(CreateFile);
            btn_saveFile.onClick.AddListener(SaveFile);
            btn_changeBG.onClick.AddListener(ChangeGraphBackground);
            btn_createNode.onClick.AddListener(CreateNode);
            btn_deleteNode.onClick.AddListener(DeleteNode);
            btn_ApplyNode.onClick.AddListener(ApplyNode);
            btn_closeInfo.onClick.AddListener(() => nodeInfoBlock.gameObject.SetActive(false));
        }

        /// <summary>
        /// Detaches the handlers that RegisterButtons added. OnDestroy calls it.
        /// </summary>
        private void UnregisterButtons()
        {
            btn_openFile.onClick.RemoveListener(OpenFile);
            btn_newFile.onClick.RemoveListener(NewFile);
            btn_NamedFile.onClick.RemoveListener(CreateFile);
            btn_saveFile.onClick.RemoveListener(SaveFile);
            btn_changeBG.onClick.RemoveListener(ChangeGraphBackground);
            btn_createNode.onClick.RemoveListener(CreateNode);
            btn_deleteNode.onClick.RemoveListener(DeleteNode);
            btn_ApplyNode.onClick.RemoveListener(ApplyNode);
            btn_closeInfo.onClick.RemoveListener(() => nodeInfoBlock.gameObject.SetActive(false));
        }
        #endregion

        #region OnButtonClick 
        private void OnFileCellClick(string name)
        {
            // name is FileName key
            var path = fileList[name];

            // Read and parse failures are only logged. Current then keeps its earlier values, and
            // the check below still decides whether to draw anything.
            try
            {
                var content = File.ReadAllText(path);
                Current.Item2 = JsonConvert.DeserializeObject<List<AchievementNodeInfo>>(content);
                // Strips the extension, so Quest.json becomes Quest. This name is reused for the
                // save path and for the background sprite path.
                Current.Item1 = name.Split('.')[0];
            }
            catch (System.Exception ex)
            {
                //輸出報錯訊息
                Logger.LogError(ex.Message);
            }
            fileScrollRect.gameObject.SetActive(false);
            // Old widgets are destroyed and nodeList is reset before the early return. A failed or
            // empty file therefore leaves no widgets under nodeParent.
            foreach (WgAchievementNode item in nodeParent.GetComponentsInChildren<WgAchievementNode>())
            {
                Destroy(item.gameObject);
            }
            nodeList = new Dictionary<string, WgAchievementNode>();
            if (Current.Item1.IsNullOrEmpty() || !Current.Item2.HasData())
            {
                return;
            }
            foreach (var node in Current.Item2)
            {
                // Tries the achievement icon path first. If no sprite loads there, it falls back
                // to the general icon path.
                var path1 = string.Format(GameConfig.AchievementIconPath, node.iconName);
                var icon = Game.Resource.Load<Sprite>(path1);
                if (icon == null)
                {
                    var path2 = string.Format(GameConfig.IconPath, node.iconName);
                    icon = Game.Resource.Load<Sprite>(path2);
                }
                var pos = new Vector2(node.PositionX, node.PositionY);
                CreateNode(node.Id, icon, pos);
            }
            graphName.text = name;
            
            graphView.gameObject.SetActive(true);
            controllBlock.gameObject.SetActive(true);
            // Loads the background named after Current.Item1, so Current must be set before this
            // call.
            ChangeGraphBackground();
        }


        /// <summary>
        /// Toggles the file list and closes the create-file panel, so the two panels are never open
        /// together.
        /// </summary>
        private void OpenFile()
        {
            var b = fileScrollRect.gameObject.activeSelf;
            fileScrollRect.gameObject.SetActive(!b);
            if (createFileBlock.gameObject.activeSelf)
            {
                createFileBlock.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Toggles the create-file panel, clears the name field and hides the file list.
        /// </summary>
        private void NewFile()
        {
            var b = createFileBlock.gameObject.activeSelf;
            createFileBlock.gameObject.SetActive(!b);
            fd_namedFile.text = string.Empty;
            if (fileScrollRect.gameObject.activeSelf)
            {
                fileScrollRect.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Writes a new JSON file that holds one starter node, adds a button for it and opens it at
        /// once.
        /// </summary>
        private void CreateFile()
        {
            var fileName = fd_namedFile.text;
            if (fileName.IsNullOrEmpty())
            {
                return;
            }
            var datas = new List<AchievementNodeInfo>();
            datas.Add(new AchievementNodeInfo() { Id = "NewNode", iconName = "it80176", PositionX = 0, PositionY = 0 });
            var path = Application.dataPath + "/Config/Achievement/" + fileName + ".json";
            // An existing file with this name is never overwritten. The method returns without any
            // feedback.
            if (File.Exists(path))
            {
                return;
            }
            var json = JsonConvert.SerializeObject(datas);
            File.WriteAllText(path, json);

            var btn = Instantiate(btn_fileCell, Content, false);
            btn.GetComponentInChildren<Text>().text = fileName;
            btn.onClick.AddListener(() => OnFileCellClick(fileName));
            btn.gameObject.SetActive(true);
            if (fileList == null)
            {
                fileList = new Dictionary<string, string>();
            }
            // This key has no extension, unlike the keys from LoadFiles. OnFileCellClick strips
            // any extension, so both forms give the same Current.Item1.
            fileList.Add(fileName, path);
            OnFileCellClick(fileName);
            createFileBlock.gameObject.SetActive(false);
        }

        /// <summary>
        /// Serializes Current.Item2 to Config/Achievement/&lt;Item1&gt;.json, overwriting the file,
        /// and shows the result in a dialog.
        /// </summary>
        private void SaveFile()
        {
            // With no file open, or with an empty node list, nothing is written and no dialog is
            // shown.
            if (Current.Item1.IsNullOrEmpty() || !Current.Item2.HasData())
            {
                //儲存失敗
                return;
            }
            try
            {
                // Copies the node references into a new list. The JSON produced is the same as for
                // Current.Item2.
                var newDatas = new List<AchievementNodeInfo>();
                foreach (var item in Current.Item2)
                {
                    newDatas.Add(item);
                }
                var path = Application.dataPath + "/Config/Achievement/" + Current.Item1 + ".json";
                var json = JsonConvert.SerializeObject(newDatas);
                File.WriteAllText(path, json);
                Game.UI.ShowDialog(string.Empty, "存檔成功");
            }
            catch (System.Exception ex)
            {
                Game.UI.ShowDialog(string.Empty, "存檔失敗 \n" + ex.Message);
            }
        }
        #endregion

        #region Graph
        /// <summary>
        /// Change Graph Background
        /// </summary>
        private void ChangeGraphBackground()
        {
            // Looks up the sprite by file name under UI/Sprite/Achievement/Graph and assigns
            // whatever Load returns.
            var path = "UI/Sprite/Achievement/Graph/" + Current.Item1 + ".png";
            var sp = Game.Resource.Load<Sprite>(path);
            graphImage.sprite = sp;
        }
        #endregion

        #region Node control
        /// <summary>
        /// Adds a node with the first free NewNode&lt;n&gt; id, a default icon and position (200,
        /// 300). It adds the node both to Current.Item2 and as a widget.
        /// </summary>
        private void CreateNode()
        {
            if (Current.Item1.IsNullOrEmpty() || !Current.Item2.HasData())
            {
                return;
            }
            // Starts at NewNode1 and counts up. If NewNode1 and NewNode2 exist, the loop stops at
            // NewNode3. Ids are checked only against Current.Item2.
            var index = 1;
            var id = "NewNode" + index;
            while (Current.Item2.Exists(node => node.Id == id))
            {
                index++;
                id = "NewNode" + index;
            }
            var iconName = "it80176";
            var position = new Vector2(200, 300);
            Current.Item2.Add(new AchievementNodeInfo() { Id = id, iconName = iconName, PositionX = 200, PositionY = 300 });

            // Unlike file loading, this tries only the general icon path.
            var path1 = string.Format(GameConfig.IconPath, iconName);
            Sprite icon = Game.Resource.Load<Sprite>(path1);
            CreateNode(id, icon, position);
        }

        /// <summary>
        /// Create WgAchievenmentNode
        /// </summary>
        private void CreateNode(string id, Sprite icon, Vector2 pos)
        {
            // Spawns the widget at pos and registers it in nodeList under id. It replaces any
            // widget already mapped to that id.
            var node = Instantiate(nodePrefab, nodeParent, false);
            // The editor passes true as the second argument, the slot that UIAchievement fills
            // with its isAchieved value.
            node.SetData(icon, true);
            node.transform.localPosition = pos;
            node.gameObject.SetActive(true);
            var btn = node.GetComponent<WgButton>();
            // 開始拉
            btn.BeginDragEvent.AddListener(() =>
            {
                btn.GetComponent<RectTransform>().pivot.Set(0, 0);
                // Looks up this widget's current key in nodeList instead of trusting the captured
                // id, because ApplyNode can rename the node. The captured id is then updated, so
                // later lookups start from the new name.
                id = nodeList.FirstOrDefault(p => p.Value == node).Key ?? id;
                // CurrentNode becomes the info with this Id, or null if none matches.
                CurrentNode = Current.Item2.Find(x => x.Id == id);
                fd_nodeId.text = id;
                fd_nodeImage.text = icon?.name ?? string.Empty;
                nodeInfoBlock.gameObject.SetActive(true);
            });
            btn.DragEvent.AddListener(() =>
            {
                // Moves the widget to follow the mouse and shows its local position. The info's
                // PositionX and PositionY change only when ApplyNode runs.
                btn.transform.position = Input.mousePosition;
                nodePosition.text = "x = " + btn.transform.localPosition.x + "  , y = " + btn.transform.localPosition.y;
            });

            if (!nodeList.ContainsKey(id))
            {
                nodeList.Add(id, node);
            }
            else
            {
                nodeList[id] = node;
            }
        }

        /// <summary>
        /// 刪除目前節點
        /// </summary>
        private void DeleteNode()
        {
            // Returns unless a drag picked a node and that Id still has a widget. Otherwise it
            // destroys the widget and drops the entry from nodeList and Current.Item2.
            if (CurrentNode == null)
            {
                return;
            }
            if (!nodeList.ContainsKey(CurrentNode.Id))
            {
                return;
            }
            Destroy(nodeList[CurrentNode.Id].gameObject);
            nodeList.Remove(CurrentNode.Id);
            Current.Item2.Remove(CurrentNode);
            // Cleared so that a second click does not act on the removed entry.
            CurrentNode = null;
        }

        /// <summary>
        /// 套用節點
        /// </summary>
        private void ApplyNode()
        {
            // Copies the panel fields and the widget's current local position into CurrentNode,
            // re-keys nodeList under the new Id and reloads the icon.
            if(CurrentNode == null)
            {
                return;
            }
            var currentNode = nodeList[CurrentNode.Id];
            nodeList.Remove(CurrentNode.Id);
            // An empty Id field becomes newNode.
            CurrentNode.Id = fd_nodeId.text.IsNullOrEmpty() ? "newNode" : fd_nodeId.text;
            // Assigning through the indexer replaces any widget already stored under the new Id.
            nodeList[CurrentNode.Id] = currentNode;
            CurrentNode.iconName = fd_nodeImage.text;
            // This is the only place where a drag's result reaches the data that SaveFile writes.
            CurrentNode.PositionX = currentNode.transform.localPosition.x;
            CurrentNode.PositionY = currentNode.transform.localPosition.y;
            var path1 = string.Format(GameConfig.IconPath, fd_nodeImage.text);
            Sprite icon = Game.Resource.Load<Sprite>(path1);
            currentNode.SetData(icon, true);
            Game.UI.ShowDialog(string.Empty, "套用成功");
        }

        #endregion



    }

}
