/*
 * Tells the player which keyboard key shows the cursor. On Show it finds the ShowCursor binding in
 * the keyboard mapping, looks up the key's localized name and formats it into the UIMouseHint
 * template. If there is no binding, the form hides itself.
 */
using Fenratro.Controller;
using Fenratro.Data;
using Fenratro.Utility;
using Fenratro.GameInput;
using UnityEngine;
using UnityEngine.UI;

namespace Fenratro.UI
{
    public class UIMouseHint : UIForm
    {
        [SerializeField]
        private Text hintText;
        private StringTableController StringTable;

        protected override void Awake()
        {
            base.Awake();

            StringTable = new StringTableController();
        }

        public override void Show()
        {
            base.Show();

            if (hintText != null)
            {
                // 取滑鼠指標按鍵
                var data = Game.Input.GetMapping<KeyboardControl>().Find(x => x.Key == Key.ShowCursor);

                if (data == null)
                {
                    Hide();
                    return;
                }

                // 取按鍵描述
                string keyName = StringTable["KeyName_" + data.KeyCode.ToString()];

                // Falls back to the raw KeyCode name, e.g. "F1", when the string table has no
                // matching entry such as "KeyName_F1".
                if (keyName.IsNullOrEmpty())
                {
                    keyName = data.KeyCode.ToString();
                }

                // 取文字模板
                string text = StringTable["UIMouseHint"];

                // 排版
                text = string.Format(text, keyName);
                hintText.text = text;
            }
        }
    }
}
