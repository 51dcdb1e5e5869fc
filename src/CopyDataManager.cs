/*
 * Copies the canvas's selected shapes to the Windows clipboard in a binary format named "GSICAD"
 * and reads them back for pasting. The payload holds the document's unit data, then the shape
 * count as an Int32, then for each shape its type as an Int32 followed by the shape's own
 * serialized data, all written with the latest GsiVersion. Pasting reads the same layout in the
 * same order, so the writer and the reader must change together. A nested, list-based IDataObject
 * carries the byte array onto the clipboard.
 */
using Gsi.Framework;
using Gsi.Framework.Factory;
using Gsi.Framework.Shapes;
using ZalmeFen.Controls.ControlCanvas.Interface;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;

namespace ZalmeFen.Controls.ControlCanvas
{
    public sealed class CopyDataManager
    {
        /// <summary>
        /// The private constructor prevents instances, so the class is used only through its static
        /// methods.
        /// </summary>
        private CopyDataManager()
        {
        }

        public static void CopySelectedShapesToClipboard(IActionReceiver actReceiver)
        {
            Unit unitDoc = actReceiver.Document.Units;
            var selectedShapes = actReceiver.SelectedShapes;

            using (var memoryStream = new MemoryStream())
            {
                using (var binaryWriter = new BinaryWriter(memoryStream))
                {
                    unitDoc.Serialize(binaryWriter, GsiVersion.LatestVersion);
                    // The count is written before the records so the reader knows how many to
                    // read. The type code before each record lets pasting create the matching
                    // shape class.
                    binaryWriter.Write(selectedShapes.Count);
                    foreach (var rgn in selectedShapes)
                    {
                        binaryWriter.Write((int)rgn.ShapeType);
                        rgn.Serialize(binaryWriter, GsiVersion.LatestVersion);
                    }
                    // Flushes buffered bytes into the stream before ToArray copies them.
                    binaryWriter.Flush();

                    var outClipboardData = new DataObject();
                    outClipboardData.SetData("GSICAD", memoryStream.ToArray());

                    Clipboard.SetDataObject(outClipboardData);
                }
            }
        }

        /// <summary>
        /// Appends the pasted shapes to the caller's list and returns the pasted unit. When the
        /// clipboard has no data or no "GSICAD" entry, the list is left unchanged and a new Unit is
        /// returned.
        /// </summary>
        public static Unit FillShapesFromClipboardAndGetCopiedShapeUnit(List<GsiShape> shapeList)
        {
            var myClipboardData = Clipboard.GetDataObject();
            Unit unitPaste = new Unit();
            if (myClipboardData != null && myClipboardData.GetDataPresent("GSICAD"))
            {
                using (var binaryReader = new BinaryReader(new MemoryStream((byte[])myClipboardData.GetData("GSICAD"))))
                {
                    unitPaste.Deserialize(binaryReader, GsiVersion.LatestVersion);
                    int shapesCountSaved = binaryReader.ReadInt32();
                    for (int shapeCounter = 0; shapeCounter < shapesCountSaved; shapeCounter++)
                    {
                        // The factory creates an empty shape of the recorded type, and Deserialize
                        // then fills it from the stream.
                        GsiShape shape = ShapeFactory.CreateShape((GsiShapeType)binaryReader.ReadInt32());
                        shape.Deserialize(binaryReader, GsiVersion.LatestVersion);
                        // Gives each pasted shape a new Id, so pasted copies do not share Ids with
                        // the originals.
                        shape.RenewShapeId();
                        shapeList.Add(shape);
                    }
                }
            }
            return unitPaste;
        }


        /// <summary>
        /// Inside CopyDataManager this nested DataObject hides System.Windows.Forms.DataObject. It
        /// keeps format names and data in two parallel lists, in which index i pairs a name with
        /// its data.
        /// </summary>
        class DataObject : IDataObject
        {
            private List<string> formatNames = new List<string>();
            private List<object> dataSet = new List<object>();

            /// <summary>
            /// Matches on the exact runtime type of the stored data, not on a stored format, and
            /// returns the first match or null.
            /// </summary>
            public object GetData(System.Type format)
            {
                foreach (var item in dataSet)
                {
                    if (item.GetType().Equals(format))
                        return item;
                }
                return null;
            }

            /// <summary>
            /// Returns the data of the first entry with an equal name, or null when none has it.
            /// </summary>
            public object GetData(string format)
            {
                for (int i = 0; i < formatNames.Count; i++)
                {
                    if (formatNames[i] == format)
                        return dataSet[i];
                }
                return null;
            }

            /// <summary>
            /// autoConvert is ignored, and the lookup is the same as the one-argument overload.
            /// </summary>
            public object GetData(string format, bool autoConvert)
            {
                for (int i = 0; i < formatNames.Count; i++)
                {
                    if (formatNames[i] == format)
                        return dataSet[i];
                }
                return null;
            }

            public bool GetDataPresent(System.Type format)
            {
                foreach (var item in dataSet)
                {
                    if (item.GetType().Equals(format))
                        return true;
                }
                return false;
            }

            public bool GetDataPresent(string format)
            {
                for (int i = 0; i < formatNames.Count; i++)
                {
                    if (formatNames[i] == format)
                        return true;
                }
                return false;
            }

            public bool GetDataPresent(string format, bool autoConvert)
            {
                for (int i = 0; i < formatNames.Count; i++)
                {
                    if (formatNames[i] == format)
                        return true;
                }
                return false;
            }

            /// <summary>
            /// Entries stored without a name, through the object or Type overloads, are skipped.
            /// </summary>
            public string[] GetFormats()
            {
                List<string> strs = new List<string>();
                for (int i = 0; i < formatNames.Count; i++)
                {
                    string item = formatNames[i];
                    if (item != null)
                    {
                        strs.Add(item);
                    }
                }
                return strs.ToArray();
            }

            public string[] GetFormats(bool autoConvert)
            {
                List<string> strs = new List<string>();
                for (int i = 0; i < formatNames.Count; i++)
                {
                    string item = formatNames[i];
                    if (item != null)
                    {
                        strs.Add(item);
                    }
                }
                return strs.ToArray();
            }

            /// <summary>
            /// Stores the data with a null name, so it can be found only by type and not by a
            /// format string.
            /// </summary>
            public void SetData(object data)
            {
                formatNames.Add(null);
                dataSet.Add(data);
            }

            public void SetData(System.Type format, object data)
            {
                formatNames.Add(null);
                dataSet.Add(data);
            }

            /// <summary>
            /// A repeated name adds another entry, and lookups return only the first one.
            /// </summary>
            public void SetData(string format, object data)
            {
                formatNames.Add(format);
                dataSet.Add(data);
            }

            public void SetData(string format, bool autoConvert, object data)
            {
                formatNames.Add(format);
                dataSet.Add(data);
            }
        }
    }
}
