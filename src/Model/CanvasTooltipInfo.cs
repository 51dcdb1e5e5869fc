using System;
using System.Drawing;
using Gsi.Framework.Serialize;
using Gsi.Framework;
using System.IO;

namespace ZalmeFen.Controls.ControlCanvas.Model
{
    /// <summary>
    /// Graphical information about canvas tooltips
    /// </summary>
    [Serializable]
    public class CanvasTooltipInfo : IBinarySerializable
    {
        #region member variables
        /// <summary>
        /// Tooltip font
        /// </summary>
        private Font tooltipFont;

        /// <summary>
        /// Background center color
        /// </summary>
        private int backgroundCenterColor;

        /// <summary>
        /// Background outer color
        /// </summary>
        private int backgroundOuterColor;

        /// <summary>
        /// Tooltip text color
        /// </summary>
        private int tooltipTextColor;

        /// <summary>
        /// True, if tooltips are enabled;
        /// </summary>
        private bool tooltipsEnabled;
        #endregion


        #region events
        /// <summary>
        /// Tooltip changed
        /// </summary>
        public event EventHandler CanvasTooltipInfoChanged;

        /// <summary>
        /// Calls CanvasTooltipInfoChanged event
        /// </summary>
        private void FireCanvasTooltipInfoChanged()
        {
            // Raised on every assignment, even when the new value equals the old one, so listeners
            // may invalidate more often than needed.
            if (CanvasTooltipInfoChanged != null)
            {
                CanvasTooltipInfoChanged(this, EventArgs.Empty);
            }
        }
        #endregion


        #region properties
        #region TooltipTextColor
        /// <summary>
        /// Color of the tooltip text
        /// </summary>
        public int TooltipTextColor
        {
            get { return tooltipTextColor; }

            set
            {
                tooltipTextColor = value;
                FireCanvasTooltipInfoChanged();
            }
        }
        #endregion


        #region TooltipsEnabled
        /// <summary>
        /// True, if tooltips are enabled;
        /// </summary>
        public bool TooltipsEnabled
        {
            get { return tooltipsEnabled; }

            set
            {
                tooltipsEnabled = value;
                FireCanvasTooltipInfoChanged();
            }
        }
        #endregion


        #region BackgroundCenterColor
        /// <summary>
        /// Tooltip background center color
        /// </summary>
        public int BackgroundCenterColor
        {
            get { return backgroundCenterColor; }

            set
            {
                backgroundCenterColor = value;
                FireCanvasTooltipInfoChanged();
            }
        }
        #endregion


        #region BackgroundOuterColor
        /// <summary>
        /// Tooltip background outer color
        /// </summary>
        public int BackgroundOuterColor
        {
            get { return backgroundOuterColor; }

            set
            {
                backgroundOuterColor = value;
                FireCanvasTooltipInfoChanged();
            }
        }
        #endregion


        #region TooltipFont
        /// <summary>
        /// Tooltip font
        /// </summary>
        public Font TooltipFont
        {
            get { return tooltipFont; }

            set
            {
                tooltipFont = value;
                FireCanvasTooltipInfoChanged();
            }
        }
        #endregion
        #endregion


        #region constructors
        /// <summary>
        /// Creates instance of CanvasTooltipInfo
        /// </summary>
        public CanvasTooltipInfo()
        {
            // Tooltips start disabled, so nothing is rendered until TooltipsEnabled is set to
            // true.
            tooltipFont = SystemFonts.DefaultFont;
            // Colours are held as packed ints from GsiColor.FromArgb and turned back into
            // Color by GsiColor.GetColor when drawn; both backgrounds are partly transparent,
            // text is opaque.
            backgroundCenterColor = GsiColor.FromArgb(120, 210, 154, 49);
            backgroundOuterColor = GsiColor.FromArgb(100, 227, 193, 130);
            tooltipTextColor = GsiColor.FromArgb(255, 0, 0, 0);
            tooltipsEnabled = false;
        }
        #endregion


        #region IBinarySerializable Members
        /// <summary>
        /// Copies CanvasTooltipInfo information
        /// </summary>
        /// <param name="source">Source CanvasTooltipInfo</param>
        public void Copy(CanvasTooltipInfo source)
        {
            // The Font reference is shared with the source, not cloned. Copy raises no change
            // event, so listeners are not told about the new values.
            tooltipFont = source.tooltipFont;
            backgroundCenterColor = source.backgroundCenterColor;
            backgroundOuterColor = source.backgroundOuterColor;
            tooltipsEnabled = source.tooltipsEnabled;
            tooltipTextColor = source.tooltipTextColor;
        }

        /// <summary>
        /// Deserializes CanvasTooltipInfo from a binary stream
        /// </summary>
        /// <param name="reader">Reader with binary stream</param>
        /// <param name="deserializeVersion">Serialization file format version</param>
        public void Deserialize(BinaryReader reader, float deserializeVersion)
        {
            // Field order must match Serialize exactly: font string, centre colour, outer colour,
            // text colour, enabled flag. The version argument is ignored, so any change to this
            // layout breaks reading existing files.
            string s = SerializeHelper.DeserializeStringAsBytes(reader);
            // The font is stored as its FontConverter string form, so it round-trips through name,
            // size and style rather than binary font data.
            tooltipFont = (Font)new FontConverter().ConvertFromString(s);
            backgroundCenterColor = reader.ReadInt32();
            backgroundOuterColor = reader.ReadInt32();
            tooltipTextColor = reader.ReadInt32();
            tooltipsEnabled = reader.ReadBoolean();
        }

        /// <summary>
        /// Serializes CanvasTooltipInfo to a binary stream
        /// </summary>
        /// <param name="writer">Writer with binary stream</param>
        /// <param name="serializeVersion">Serialization file format version</param>
        public void Serialize(BinaryWriter writer, float serializeVersion)
        {
            // Writes the same order Deserialize reads; adding a field here requires the matching
            // read in the same position.
            string fontString = new FontConverter().ConvertToString(tooltipFont);
            SerializeHelper.SerializeStringAsBytes(writer, fontString);
            writer.Write(backgroundCenterColor);
            writer.Write(backgroundOuterColor);
            writer.Write(tooltipTextColor);
            writer.Write(tooltipsEnabled);
        }
        #endregion
    }
}
