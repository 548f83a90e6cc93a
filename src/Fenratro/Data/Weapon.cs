/*
 * Static rules that turn equipped weapons into attach points on the character model and into hold
 * modes and poses. Spear, stick and bow types count as two-handed. An attach point comes either
 * from the weapon type or from the model name's prefix looked up in a table built by the static
 * constructor. The item-based GetAttachPoint extracts types and the model name, then the
 * mode-based overload picks the type lookup or the prefix lookup. CheckWeapon(CharacterEquipArray)
 * derives a TakeWeaponMode, and CheckWeapon(Character) turns a mode and the equipment into a
 * TakeWeaponPose.
 */
using System.Collections.Generic;
using Fenratro.Features.Wearing;

namespace Fenratro.Data {
    public static class Weapon {
        /// <summary>
        /// Maps a model-name prefix to an attach point. It is filled once in the static constructor
        /// and read by the model-name overload.
        /// </summary>
        private static Dictionary<string, AttachPointType> attach;

        public static bool IsTwoHanded(InventoryType inventoryType) {
            if (inventoryType == InventoryType.Spear_Weapon)
                return true;
            if (inventoryType == InventoryType.Stick_Weapon)
                return true;
            if (inventoryType == InventoryType.Bow_Weapon)
                return true;

            return false;
        }

        /// <summary>
        /// A null slot or a non-equipment item counts as not two-handed.
        /// </summary>
        public static bool IsTwoHanded(InventoryEx weaponItem) {
            EquipInventoryItem equipInventoryItem = null;
            if (weaponItem != null && weaponItem.Item is EquipInventoryItem equipInventoryItem2) {
                equipInventoryItem = equipInventoryItem2;
            }
            if (equipInventoryItem == null)
                return false;

            return IsTwoHanded(equipInventoryItem.Type);
        }

        /// <summary>
        /// Returns None for an empty slot or an item that isn't equipment.
        /// </summary>
        public static InventoryType GetEquipItemType(InventoryEx equipItem) {
            EquipInventoryItem equipInventoryItem = null;
            if (equipItem != null && equipItem.Item is EquipInventoryItem equipInventoryItem2) {
                equipInventoryItem = equipInventoryItem2;
            }
            if (equipInventoryItem == null)
                return InventoryType.None;

            return equipInventoryItem.Type;
        }

        /// <summary>
        /// Bows go to the left hand and every other type goes to the right.
        /// </summary>
        public static AttachPointType GetAttachPoint(InventoryType inventoryType) {
            if (inventoryType == InventoryType.Spear_Weapon) // 長槍類
                return AttachPointType.ha_Hand_R;
            if (inventoryType == InventoryType.Stick_Weapon) // 棍棒類
                return AttachPointType.ha_Hand_R;
            if (inventoryType == InventoryType.Bow_Weapon) // 弓類
                return AttachPointType.ha_Hand_L;

            return AttachPointType.ha_Hand_R;
        }

        /// <summary>
        /// Same as the type-only overload, except that a minor weapon of any other type also goes
        /// to the left hand.
        /// </summary>
        public static AttachPointType GetAttachPoint(EquipType type, InventoryType inventoryType) {
            if (inventoryType == InventoryType.Spear_Weapon) // 長槍類
                return AttachPointType.ha_Hand_R;
            if (inventoryType == InventoryType.Stick_Weapon) // 棍棒類
                return AttachPointType.ha_Hand_R;
            if (inventoryType == InventoryType.Bow_Weapon) // 弓類
                return AttachPointType.ha_Hand_L;
            if (type == EquipType.MinorWeapon) // 小武器
                return AttachPointType.ha_Hand_L;

            return AttachPointType.ha_Hand_R;
        }

        public static AttachPointType GetAttachPoint(EquipType type, string modelID) {
            AttachPointType result = AttachPointType.ha_Hand_R;

            // Every key that the model name starts with overwrites the result, so a later match
            // replaces an earlier one. With no match, the right hand is kept. For example,
            // "acm4r_01" matches only "acm4r", giving ha_UpperArm_R.
            foreach (var item in attach) {
                if (modelID.StartsWith(item.Key)) {
                    result = item.Value;
                }
            }

            //ac3b 背後問題
            if (type == EquipType.MinorWeapon && result == AttachPointType.ha_Spine1_BR)
                result = AttachPointType.ha_Spine1_B;

            return result;
        }

        public static AttachPointType GetAttachPoint(TakeWeaponMode takeWeaponMode, EquipType type, string modelID,
            InventoryType majorWeaponType, InventoryType minorWeaponType) {
            // Mode None always uses the model prefix. In OneHand mode the major weapon follows its
            // type and the minor weapon its prefix. In BothHands mode the minor weapon uses the
            // prefix if either weapon is two-handed, and otherwise uses its type, which for a
            // minor slot means the left hand. Anything else falls back to the right hand.
            if (takeWeaponMode == TakeWeaponMode.None) {
                return GetAttachPoint(type, modelID);
            } else {
                if (takeWeaponMode == TakeWeaponMode.OneHand) {
                    if (type == EquipType.MajorWeapon) {
                        return GetAttachPoint(majorWeaponType);
                    } else if (type == EquipType.MinorWeapon) {
                        return GetAttachPoint(type, modelID);
                    }
                }

                if (takeWeaponMode == TakeWeaponMode.BothHands) {
                    if (type == EquipType.MajorWeapon) {
                        return GetAttachPoint(majorWeaponType);
                    } else if (type == EquipType.MinorWeapon) {
                        if (IsTwoHanded(majorWeaponType) || IsTwoHanded(minorWeaponType)) {
                            return GetAttachPoint(type, modelID);
                        } else {
                            return GetAttachPoint(type, minorWeaponType);
                        }
                    }
                }
            }

            return AttachPointType.ha_Hand_R;
        }

        public static AttachPointType GetAttachPoint(TakeWeaponMode takeWeaponMode, EquipType type, InventoryEx majorItem,
            InventoryEx minorItem) {
            // Throws NullReferenceException if the requested slot is empty or holds a
            // non-equipment item, or if the type is not a weapon slot. The other slot may be
            // empty, in which case its type stays None.
            string modelID = string.Empty;

            EquipInventoryItem majorWeaponItem = null;
            EquipInventoryItem minorWeaponItem = null;

            InventoryType majorWeaponInventoryType = InventoryType.None;
            InventoryType minorWeaponInventoryType = InventoryType.None;

            if (majorItem != null && majorItem.Item is EquipInventoryItem equipInventoryItem) {
                majorWeaponItem = equipInventoryItem;
                majorWeaponInventoryType = majorWeaponItem.Type;
            }
            if (minorItem != null && minorItem.Item is EquipInventoryItem equipInventoryItem1) {
                minorWeaponItem = equipInventoryItem1;
                minorWeaponInventoryType = minorWeaponItem.Type;
            }

            if (type == EquipType.MajorWeapon) {
                if (majorWeaponItem == null) {
                    throw new System.NullReferenceException("沒有主武器啊~~~不知道要黏在哪個點~~~");
                }
                modelID = majorWeaponItem.ModelName;
            } else if (type == EquipType.MinorWeapon) {
                if (minorWeaponItem == null) {
                    throw new System.NullReferenceException("沒有副武器啊~~~不知道要黏在哪個點~~~");
                }
                modelID = minorWeaponItem.ModelName;
            } else {
                throw new System.NullReferenceException(type + " 不是武器，不要來鬧啦~~~");
            }

            return GetAttachPoint(takeWeaponMode, type, modelID, majorWeaponInventoryType, minorWeaponInventoryType);
        }

        /// <summary>
        /// Returns None when the mode is None or no major equipment is held. BothHands needs a
        /// minor equip item and BothHands mode, and BothHands mode without one gives None. In
        /// OneHand mode the major type decides the pose: fist gives None, spear or stick gives
        /// TwoHanded, bow gives Bow, and any other type gives OneHand.
        /// </summary>
        public static TakeWeaponPose CheckWeapon(Character character) {
            if (character.TakeWeaponMode == TakeWeaponMode.None) {
                return TakeWeaponPose.None;
            }

            EquipInventoryItem major = null;
            EquipInventoryItem minor = null;

            if (character.Equip[EquipType.MajorWeapon] != null &&
                character.Equip[EquipType.MajorWeapon].Item is EquipInventoryItem equipInventoryItem) {
                major = equipInventoryItem;
            }

            if (character.Equip[EquipType.MinorWeapon] != null &&
                character.TakeWeaponMode == TakeWeaponMode.BothHands &&
                character.Equip[EquipType.MinorWeapon].Item is EquipInventoryItem minor1) {
                minor = minor1;
            }

            if (major == null) {
                return TakeWeaponPose.None;
            } else if (major != null) {
                if (minor != null && character.TakeWeaponMode == TakeWeaponMode.BothHands) {
                    return TakeWeaponPose.BothHands;
                } else if (character.TakeWeaponMode == TakeWeaponMode.OneHand) {
                    switch (major.Type) {
                        case InventoryType.Fist_Weapon:
                            return TakeWeaponPose.None;
                        case InventoryType.Spear_Weapon:
                        case InventoryType.Stick_Weapon:
                            return TakeWeaponPose.TwoHanded;
                        case InventoryType.Bow_Weapon:
                            return TakeWeaponPose.Bow;
                        default:
                            return TakeWeaponPose.OneHand;
                    }
                }
                return TakeWeaponPose.None;

            } else {
                return TakeWeaponPose.None;
            }
        }

        public static TakeWeaponMode CheckWeapon(CharacterEquipArray equip, bool both = false) {
            // A single side is OneHand when the slot holds any non-fist item, and None otherwise.
            TakeWeaponMode WeaponMode(InventoryEx weapon) {
                TakeWeaponMode result = TakeWeaponMode.None;
                if (weapon == null)
                    return TakeWeaponMode.None;

                if (weapon.Item == null) {
                    return TakeWeaponMode.None;
                }

                if (weapon != null && weapon.Item.Type != InventoryType.Fist_Weapon) {
                    return TakeWeaponMode.OneHand;
                }

                return result;
            }

            bool IsSwordOrBlade(InventoryItem weapon) {
                return weapon.Type == InventoryType.Sword_Weapon ||
                       weapon.Type == InventoryType.Blade_Weapon ||
                       weapon.Type == InventoryType.Dagger_Weapon ||
                       weapon.Type == InventoryType.Leg_Weapon;
            }

            InventoryEx major = equip[EquipType.MajorWeapon];
            InventoryEx minor = equip[EquipType.MinorWeapon];

            TakeWeaponMode singleSide = WeaponMode(major);

            // With both set, BothHands needs both items to be sword, blade, dagger or leg types.
            // Any other pair gives OneHand, even when the major item is a fist weapon. An empty
            // minor slot falls back to the single-side result.
            if (both) {
                if (major == null) {
                    return TakeWeaponMode.None;
                } else if (minor == null) {
                    return singleSide;
                } else {
                    if (IsSwordOrBlade(major.Item) && IsSwordOrBlade(minor.Item)) {
                        return TakeWeaponMode.BothHands;
                    } else {
                        return TakeWeaponMode.OneHand;
                    }
                }
            } else {
                return singleSide;
            }
        }

        static Weapon() {
            // Keys are matched as prefixes of model names in GetAttachPoint(EquipType, string).
            var att = new Dictionary<string, AttachPointType>();
            att.Add("acm1", AttachPointType.ha_Head_F);
            att.Add("ac1r", AttachPointType.ha_Head_R);
            att.Add("ac1l", AttachPointType.ha_Head_L);
            att.Add("acm2", AttachPointType.ha_Spine1_F);
            att.Add("ac3a", AttachPointType.ha_Spine1_BR);
            att.Add("ac3b", AttachPointType.ha_Spine1_B);
            att.Add("ac3c", AttachPointType.ha_Spine1_BL);
            att.Add("acm4r", AttachPointType.ha_UpperArm_R);
            att.Add("acm4l", AttachPointType.ha_UpperArm_L);
            att.Add("acm5r", AttachPointType.ha_Forearm_R);
            att.Add("acm5l", AttachPointType.ha_Forearm_L);
            att.Add("ac6a", AttachPointType.ha_Pelvis_R);
            att.Add("ac6b", AttachPointType.ha_Pelvis_F);
            att.Add("ac6c", AttachPointType.ha_Pelvis_L);
            att.Add("ac6d", AttachPointType.ha_Pelvis_BR);
            att.Add("ac6e", AttachPointType.ha_Pelvis_B);
            att.Add("ac6f", AttachPointType.ha_Pelvis_BL);
            att.Add("acm7r", AttachPointType.ha_Clavicle_R);
            att.Add("acm7l", AttachPointType.ha_Clavicle_L);
            att.Add("wp", AttachPointType.ha_Hand_R);
            attach = att;
        }
    }
}
