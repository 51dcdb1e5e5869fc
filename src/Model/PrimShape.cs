/*
 * Pairs a region with caliper settings, and the constructor creates both, so neither starts null.
 */
using ZalmeFen.Controls.ControlCanvas.Model;

namespace ZalmeFen.Controls.ControlCanvas.Model
{
    public class PrimShape
    {
        public RegionBase Region { set; get; }
        public CaliperParams Calper { set; get; }
        public PrimShape()
        {
            Region = new RegionBase();
            Calper = new CaliperParams();
        }
    }
}
