/*
 * Skill node kinds, each with a Chinese display name. Active comes first, so it is the zero
 * default.
 */
using Newtonsoft.Json;

using Fenratro.Data.Graph;
using Fenratro.Utility;

namespace Fenratro.Data
{
    public enum SkillNodeType
    {
        [DisplayName("主動")]
        Active,
        [DisplayName("被動/熟練")]
        Passive,
        [DisplayName("內功/輕功")]
        Operative,
        [DisplayName("修為")]
        PropertyAdd
    }
}
