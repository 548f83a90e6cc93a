/*
 * Naming tables for character rigs: bone name constants, attachment point identifiers built from a
 * body part and a side suffix, and renderer part names.
 */
namespace Fenratro.Features.Wearing
{
    /// <summary>
    /// Every constant is a full bone name that begins with "Bip001 ", with the L or R side letter
    /// written as a separate word.
    /// </summary>
    public static class UsualBipeName
    {
        public const string Spine = "Bip001 Spine";
        public const string Spine1 = "Bip001 Spine1";
        public const string Neck = "Bip001 Neck";
        public const string Head = "Bip001 Head";
        public const string Pelvis = "Bip001 Pelvis";

        public const string L_Clavicle = "Bip001 L Clavicle";
        public const string R_Clavicle = "Bip001 R Clavicle";
        public const string L_UpperArm = "Bip001 L UpperArm";
        public const string R_UpperArm = "Bip001 R UpperArm";

        public const string L_Thigh = "Bip001 L Thigh";
        public const string R_Thigh = "Bip001 R Thigh";
        public const string L_Calf = "Bip001 L Calf";
        public const string R_Calf = "Bip001 R Calf";
    }

    /// <summary>
    /// Twenty-one points, numbered implicitly from 0 to 20. Each name is ha_, then a body part,
    /// then a suffix such as F, B, L, R, BL or BR.
    /// </summary>
    public enum AttachPointType
    {
        ha_Head_F,
        ha_Head_L,
        ha_Head_R,
        ha_Hand_L,
        ha_Hand_R,
        ha_Forearm_L,
        ha_Forearm_R,
        ha_UpperArm_L,
        ha_UpperArm_R,
        ha_Spine1_F,
        ha_Spine1_B,
        ha_Spine1_BL,
        ha_Spine1_BR,
        ha_Pelvis_F,
        ha_Pelvis_L,
        ha_Pelvis_R,
        ha_Pelvis_B,
        ha_Pelvis_BL,
        ha_Pelvis_BR, 
        ha_Clavicle_L,
        ha_Clavicle_R
    }

    /// <summary>
    /// All names are lowercase except Reye and Leye. none is listed last, so the zero default is
    /// hair.
    /// </summary>
    public enum RendererType
    {
        hair,
        head0,
        Reye,
        Leye,
        body0,
        body,
        feet0,
        feet,
        foot0,
        foot,
        none
    }
}
