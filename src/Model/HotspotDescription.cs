using Gsi.Framework.Shapes.Manipulator;

namespace ZalmeFen.Controls.ControlCanvas.Model
{
    /// <summary>
    /// HotspotDescription 클래스는 도형의 Hotspot(조작돌기)에 대한 정보를 가진다.
    /// </summary>
    public class HotspotDescription
    {
        /// <summary>
        /// Holds only the identifier of one manipulation handle of a shape.
        /// </summary>
        private int hotspotId;

        /// <summary>
        /// 조작돌기 식별 아이디
        /// </summary>
        public int HotspotId
        {
            get { return hotspotId; }
            set { hotspotId = value; }
        }

        /// <summary>
        /// 생성자
        /// </summary>
        /// <param name="hotspotId">조작돌기 식별 아이디</param>
        public HotspotDescription(int hotspotId)
        {
            this.hotspotId = hotspotId;
        }
    }
}
