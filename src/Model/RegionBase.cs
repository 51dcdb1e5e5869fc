namespace ZalmeFen.Controls.ControlCanvas.Model
{
    /// <summary>
    /// Common base for all region shapes. Id is the creation sequence number used for lookups.
    /// </summary>
    public class RegionBase
    {
        /// <summary>
        /// 创建时的序号，用于在数据库中搜索
        /// </summary>
        public int Id { set; get; }
        /// <summary> 区域的类型，用于生成标签 </summary>
        public string RegionType { set; get; }
        /// <summary> 区域的名称，可用以替代标签的类型名 </summary>
        public string Name { set; get; }
    }
}
