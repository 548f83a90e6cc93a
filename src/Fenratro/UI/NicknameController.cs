/*
 * Lists the nicknames a character may wear and lets the player pick one, which is equipped when
 * Finalize runs. Current holds the highlighted cell and nickname from SelectCell, and CellClick
 * copies it into Equipping, which UpdateCell uses to mark the equipped row. GetNicknameList must
 * run first to fill the list; Finalize then applies Equipping to the character and resets all
 * state.
 */
using System;
using System.Collections.Generic;
using Fenratro.Data;
using UnityEngine;

namespace Fenratro.UI {
    public class NicknameController {
        Character Model;
        (UIScrollCellBase, NicknameItem) Current;
        (UIScrollCellBase, NicknameItem) Equipping;

        List<NicknameItem> nicknameList = new List<NicknameItem>();

        public System.Action<string> UpdateNameTitle;
        public System.Action<string> UpdateNickName;
        public System.Action<NicknameItem> UpdateDetails;
        public System.Action<int> OnUpdateView;

        /// <summary>
        /// A null character falls back to the player's character.
        /// </summary>
        public NicknameController(Character character) {
            if (character == null) {
                Model = Game.PlayData.Player;
            }
            else {
                Model = character;
            }
        }

        public void GetNicknameList() {
            foreach (string item in Game.PlayData.AvailableNicknames) {
                NicknameItem nickname = Game.Data.Get<NicknameItem>(item);
                if (nickname != null) {
                    bool onlyAvailableForChara = false;
                    // A nickname with no OnlyAvailableFor entries is open to every character;
                    // otherwise the character's Id must appear in the list, compared without
                    // regard to case.
                    if (nickname.OnlyAvailableFor == null || nickname.OnlyAvailableFor.Count <= 0) {
                        onlyAvailableForChara = true;
                    }
                    else {
                        if (nickname.OnlyAvailableFor.Exists(c => c.Equals(Model?.Id, StringComparison.OrdinalIgnoreCase))) {
                            onlyAvailableForChara = true;
                        }
                    }


                    if (nickname.isAvailable && onlyAvailableForChara) {
                        // Entries are appended here, and the list is emptied only by Finalize
                        // after an equip.
                        nicknameList.Add(nickname);
                        if (Model.Nickname!=null) {
                            if (nickname.Id == Model.Nickname?.Id) {
                                // The nickname already being worn starts out as Equipping, with no
                                // cell attached.
                                Equipping.Item1 = null;
                                Equipping.Item2 = nickname;
                            }
                        }
                    }
                }
            }
            UpdateView();
        }

        public void Finalize() {
            // With nothing chosen, Finalize returns before changing any state, so the isNew flags
            // and the list stay as they are.
            if (Equipping.Item2 == null) {
                return;
            }
            Model.EquipNickName(Equipping.Item2.Id);
            // Every listed nickname loses its new flag once an equip is applied.
            foreach (NicknameItem item in nicknameList) {
                if (item.isNew) {
                    item.isNew = false;
                }
            }
            UpdateNickName?.Invoke(Equipping.Item2.Name);

            nicknameList.Clear();
            Current.Item1 = null;
            Current.Item2 = null;
            Equipping.Item1 = null;
            Equipping.Item2 = null;
            // All state is cleared here, Model included.
            Model = null;
        }

        public void UpdateView() {
            int items = nicknameList.Count;            
            OnUpdateView?.Invoke(items);
        }

        public void UpdateCell(UIScrollCellBase cell, int idx) {
            // An index past the end of the list leaves the cell untouched.
            if (nicknameList.Count <= idx) {
                return;
            }
            NicknameItem item = nicknameList[idx];
            string id = string.Empty;
            string name = string.Empty;
            bool isNew = false;
            string isEquipping = string.Empty;
            if (item != null) {
                id = item.Id;
                name = item.Name;
                isNew = item.isNew;
                // The equipped row gets the UINicknameEquipping string from the string table; if
                // that entry is missing, the value is null rather than text.
                isEquipping = Equipping.Item2 != null ? Equipping.Item2.Id == item.Id ? Game.Data.Get<StringTableItem>("UINicknameEquipping")?.StringValue : string.Empty : string.Empty;
            }

            object[] param = new object[] { id, name, isNew, isEquipping };
            cell.SetCellView(param);
        }

        /// <summary>
        /// The index is ignored: the click commits whatever SelectCell last stored in Current, so
        /// SelectCell must run first or nothing changes.
        /// </summary>
        public void CellClick(int idx) {
            if (Current.Item2 != null) {
                Equipping.Item1 = Current.Item1;
                Equipping.Item2 = Current.Item2;
            }

            UpdateView();
        }

        public void SelectCell(UIScrollCellBase cell, int idx) {
            Current.Item1 = cell;
            Current.Item2 = nicknameList[idx];
            UpdateDetails?.Invoke(Current.Item2);
        }

        public void SetDefaultSelected() {
            if (Current.Item2 != null) {
                Current.Item1?.Select();
                UpdateNameTitle?.Invoke(Current.Item2.Name);
            }
            else {
                //沒選過
                string name = nicknameList.Count > 0 ? nicknameList[0].Name : string.Empty;
                UpdateNameTitle?.Invoke(name);
                UpdateDetails?.Invoke(null);
            }
        }
    }
}
