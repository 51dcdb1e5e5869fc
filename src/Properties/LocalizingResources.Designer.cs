using System.Drawing;
using System.Globalization;
using System.Resources;

namespace ZalmeFen.Controls.ControlCanvas.Properties
{
    /// <summary>
    /// Strongly typed access to LocalizingResources.resx (NumericTextBox messages and the delay image).
    /// </summary>
    public class LocalizingResources
    {
        private static ResourceManager resourceMan;

        internal LocalizingResources()
        {
        }

        public static ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                {
                    resourceMan = new ResourceManager("ZalmeFen.Controls.ControlCanvas.Properties.LocalizingResources", typeof(LocalizingResources).Assembly);
                }
                return resourceMan;
            }
        }

        public static CultureInfo Culture { get; set; }

        public static Bitmap delay
        {
            get { return (Bitmap)ResourceManager.GetObject("delay", Culture); }
        }

        public static string EnterDecimalValueMsg { get { return ResourceManager.GetString("EnterDecimalValueMsg", Culture); } }
        public static string EnterIntegerValueMsg { get { return ResourceManager.GetString("EnterIntegerValueMsg", Culture); } }
        public static string NegativeValuesAreNotAllowedMsg { get { return ResourceManager.GetString("NegativeValuesAreNotAllowedMsg", Culture); } }
        public static string ValueCannotBeEmptyMsg { get { return ResourceManager.GetString("ValueCannotBeEmptyMsg", Culture); } }
        public static string ValueCannotBeZeroMsg { get { return ResourceManager.GetString("ValueCannotBeZeroMsg", Culture); } }
        public static string ValueGreaterThanEqualMinAndLessThanEqualMax { get { return ResourceManager.GetString("ValueGreaterThanEqualMinAndLessThanEqualMax", Culture); } }
        public static string ValueGreaterThanEqualMinAndLessThanMax { get { return ResourceManager.GetString("ValueGreaterThanEqualMinAndLessThanMax", Culture); } }
        public static string ValueGreaterThanMinAndLessThanEqualMax { get { return ResourceManager.GetString("ValueGreaterThanMinAndLessThanEqualMax", Culture); } }
        public static string ValueGreaterThanMinAndLessThanMax { get { return ResourceManager.GetString("ValueGreaterThanMinAndLessThanMax", Culture); } }
    }
}
