/*
 * Areas and groups, numbered implicitly 0 to 32 from 江湖散人 to 家畜, followed by a shop block that
 * restarts at 101.
 */
using EnumsNET;

namespace Fenratro.Data
{
    public enum Area
    {
        江湖散人, // 獨自行動角色歸屬於此地區
        拱石村,
        漱玉磯,
        大研鎮,
        鷹獵人聚落,
        擎天寨,
        一世富貴酒莊,
        丈人村,

        錦城兵營,
        青城,
        赤丹宮,
        石家莊,

        初一十五,
        研安寨,
        白馬居,
        藏花草棚,

        南詔段氏,
        五毒教,
        禾家馬幫,
        葉家馬幫,

        噶瑪寺,
        野獸,
        青樓,
        迷魂水寨,

        閒賦書院,
        天龍寺,
        珍饈會,

        狼蠻族,
        金石谷,
        蔘王山,
        百獸莊,

        獵物,
        家畜,
        
        /// <summary>
        /// Pinned at 101, so the shops after it run up to 玉坊 = 115; inserting a member above this
        /// line moves every implicit value that follows it.
        /// </summary>
        [DisplayName("商業聯盟/鐵匠舖")]
        鐵匠舖 = 101,
        [DisplayName("商業聯盟/旅店")]
        旅店,
            
        [DisplayName("商業聯盟/當舖")]
        當舖,
        [DisplayName("商業聯盟/毛皮店")]
        毛皮店,
        [DisplayName("商業聯盟/肉舖")]
        肉舖,
        [DisplayName("商業聯盟/雜貨店")]
        雜貨店,
        [DisplayName("商業聯盟/藥舖")]
        藥舖,
        [DisplayName("商業聯盟/蔬菜舖")]
        蔬菜舖,
        [DisplayName("商業聯盟/水果舖")]
        水果舖,
        [DisplayName("商業聯盟/魚舖")]
        魚舖,

        [DisplayName("商業聯盟/樵夫")]
        樵夫,

        [DisplayName("商業聯盟/布莊")]
        布莊,
        [DisplayName("商業聯盟/食品店")]
        食品店,
        [DisplayName("商業聯盟/酒樓")]
        酒樓,

        [DisplayName("商業聯盟/玉坊")]
        玉坊,

        /// <summary>
        /// 無 is 116, one past 玉坊, and it shifts whenever a shop is added before it.
        /// </summary>
        無,
    }
}
