/*
 * Holds the settings for one caliper measurement as private fields behind get/set properties that
 * only store and return values, with no range or value checks. The parameterless constructor fills
 * in defaults, and the second constructor takes ten values in a fixed order. Neither constructor
 * sets isMask, so it starts false either way. Other code reads and writes these settings through
 * the properties, for example through the Calper property of PrimShape.
 */
using ZalmeFen.Controls.ControlCanvas.DrawingControl;
using System.Runtime.CompilerServices;
using System.Windows;

namespace ZalmeFen.Controls.ControlCanvas.Model
{
    public class CaliperParams
    {
        /// <summary> 卡钳工具的最大测量数量 </summary>
        private int numMeasures;
        /// <summary> 
        /// 卡钳测量的实例数量，默认为12，
        /// 超出实例数量的测量会被丢弃不作个体化分析
        /// </summary>
        private int numInstances;
        /// <summary> 卡钳工具的标准差大小 </summary>
        private double measureSigma;
        /// <summary> 卡钳工具沿着ROI方向延伸的宽度 </summary>
        private double measureLength1;
        /// <summary> 卡钳工具垂直于ROI方向的延伸量 </summary>
        private double measureLength2;
        /// <summary> 卡钳测量的灰度阈值 </summary>
        private double measureThreshold;
        /// <summary> 卡钳测量的最低得分 </summary>
        private double minScore;
        /// <summary> 卡钳测量的测量方式 </summary>
        private string measureSelect;
        /// <summary> 卡钳测量的边缘极性 </summary>
        private string measureTransition;
        /// <summary> 卡钳测量的插值方式 </summary>
        private string measureInterpolation;
        /// <summary>
        /// Neither constructor assigns this field, so it keeps the bool default of false until
        /// IsMask is set.
        /// </summary>
        private bool isMask;


        public int NumMeasures
        {
            get { return numMeasures; }
            set { numMeasures = value; }
        }

        public int NumInstances
        {
            get { return numInstances; }
            set { numInstances = value; }
        }

        public double MeasureSigma
        {
            get { return measureSigma; }
            set { measureSigma = value; }
        }


        public double MeasureLength1
        {
            get { return measureLength1; }
            set { measureLength1 = value; }
        }

        public double MeasureLength2
        {
            get { return measureLength2; }
            set { measureLength2 = value; }
        }

        public double MeasureThreshold
        {
            get { return measureThreshold; }
            set { measureThreshold = value; }
        }

        public double MinScore
        {
            get { return minScore; }
            set { minScore = value; }
        }

        public string MeasureTransition
        {
            get { return measureTransition; }
            set { measureTransition = value; }
        }

        public string MeasureSelect
        {
            get { return measureSelect; }
            set { measureSelect = value; }
        }

        public string MeasureInterpolation
        {
            get { return measureInterpolation; }
            set { measureInterpolation = value; }
        }

        public bool IsMask
        {
            get => isMask; 
            set => isMask = value;
        }

        /// <summary>
        /// The defaults are 15 measures, 12 instances, sigma 1.0, lengths 25 and 8, threshold 30,
        /// min score 0.65, "all" for select and transition, and "bicubic" for interpolation. The
        /// last two go through their properties, which gives the same result as writing the fields,
        /// because those setters only assign.
        /// </summary>
        public CaliperParams()
        {
            this.numMeasures = 15;
            this.numInstances = 12;
            this.measureSigma = 1.0;
            this.measureLength1 = 25.0;
            this.measureLength2 = 8.0;
            this.measureThreshold = 30.0;
            this.minScore = 0.65;
            this.measureSelect = "all";
            this.MeasureTransition = "all";
            this.MeasureInterpolation = "bicubic";
        }
        /// <summary>
        /// The values are stored in parameter order exactly as given, so a null string or a
        /// negative length passes through unchanged. Swapping two same-typed arguments, such as
        /// measure_Length1 and measure_Length2, compiles but mixes the settings up.
        /// </summary>
        public CaliperParams(int num_Measures, int num_Instances, double measure_Sigma, double measure_Length1, double measure_Length2, double measure_Threshold, double min_Score, string measure_Select, string measure_transition, string measure_interpolation)
        {
            this.numMeasures = num_Measures;
            this.numInstances = num_Instances;
            this.measureSigma = measure_Sigma;
            this.measureLength1 = measure_Length1;
            this.measureLength2 = measure_Length2;
            this.measureThreshold = measure_Threshold;
            this.minScore = min_Score;
            this.measureSelect = measure_Select;
            this.MeasureTransition = measure_transition;
            this.MeasureInterpolation = measure_interpolation;
        }


    }

}
