/*
 * Holds the canvas's display and interaction settings and reports any change through a single
 * EnvironmentChanged event. The settings cover zoom limits, nudge distances, hotspot and selection
 * sizes, colours kept as int values, permission flags, logo options and tooltip options. Most
 * property setters store the value and then call FireEnvironmentChanged, and the constructor
 * routes the nested CanvasTooltipInfo's own change event into the same notification. Clone and
 * Copy move every setting through the public setters, so the SelectionMethod check runs and change
 * events fire on the target. Serialize writes a version number followed by a fixed field sequence,
 * and Deserialize reads that number first to pick the matching field layout, assigning this
 * class's fields directly.
 */
using Gsi.Framework;
using System;
using System.ComponentModel;
using System.IO;

namespace ZalmeFen.Controls.ControlCanvas.Model
{
    /// <summary>
    /// Defines a set of visual and interaction settings for the canvas.
    /// </summary>
    public class CanvasEnvironmentVariables
    {
        #region Fields
        /// <summary>
        /// Binary format version stamps. Serialize writes one of them as the first Int32 of its
        /// output, and Deserialize compares against them. Deserialize tests them with == and &lt;=
        /// in ascending order, so their numeric order decides which layout a stored number maps to.
        /// For example, a stored 1500 is above 1002 and at most 2103, so it is read with the
        /// SerializeVersion4 layout. A new, larger stamp would fall into the &gt;=
        /// SerializeVersion5 branch unless a branch is added for it.
        /// </summary>
        [NonSerialized]
        private const int SerializeVersion1 = 1000;
        private const int SerializeVersion2 = 1001;
        private const int SerializeVersion3 = 1002;
        private const int SerializeVersion4 = 2103;
        /// <summary>
        /// Newest layout and the value LatestVersion returns. Deserialize reads any stored number
        /// at or above it with this layout, which is the only one that carries nudgeDistanceInReal,
        /// nudgeMode and canvasZoomDirection.
        /// </summary>
        private const int SerializeVersion5 = 2104;

        /// <summary>
        /// Created once in the constructor, which also subscribes to its change event. Clone and
        /// Copy copy into this existing object rather than replacing the reference. Only the
        /// layouts from SerializeVersion4 on write and read it.
        /// </summary>
        private CanvasTooltipInfo canvasTooltipInfo;
        /// <summary>
        /// Defaults to 1.4. Like the zoom limits below, the setter stores any value it is given.
        /// </summary>
        private float zoomInOrOutStep;
        /// <summary>
        /// Maximum and minimum zoom, defaulting to 100000 and 0.0005. Each setter stores its limit
        /// on its own, so keeping the minimum below the maximum is up to the caller.
        /// </summary>
        private float maximumZoomFactor;
        private float minimumZoomFactor;
        /// <summary>
        /// The two chamfer distances are the only geometry values whose setters raise no
        /// EnvironmentChanged; the fillet, offsetting and stroke gap setters do raise it.
        /// </summary>
        private float chamferDistance1;
        private float chamferDistance2;
        private float filletRadius;
        private float offsettingGap;
        private float strokeGap;
        /// <summary>
        /// Permission flags. The constructor sets all three to true, and every binary layout stores
        /// them in this order.
        /// </summary>
        private bool allowDeletion;
        private bool allowSelection;
        private bool allowEditing;
        private float selectionPixelDistance;
        private float hotspotPixelSize;
        private int editableHotspotColor;
        private int editingSelectedHotspotColor;
        /// <summary>
        /// The CrossesOrInsideShapes colour pair is set in the constructor and present in every
        /// layout. The InsideShapes pair is not set there, so it keeps the int default until
        /// assigned or read from a layout at 1002 or later.
        /// </summary>
        private int selectionWindowBorderColorCrossesOrInsideShapes;
        private int selectionWindowBackgroundColorCrossesOrInsideShapes;
        private int selectionWindowBorderColorInsideShapes;
        private int selectionWindowBackgroundColorInsideShapes;

        private int actionGuidesAndTextColor;
        private int insertingShapeColor;
        private int editingShapeColor;
        private int axisColor;
        private bool showAxis;
        private bool allowZoomByMouseWheel;
        private bool allowPanByMouseWheelButton;
        private int shapeHighlightingColor;
        private bool highlightTheShapesSelecting;
        private int canvasBackgroundColor;
        private int nonEditableHotSpotColor;
        private bool showOnscreenValueBoxes;
        /// <summary>
        /// Pixel and real nudge distances are stored side by side. Every layout stores the pixel
        /// distance, but only the 2104 layout stores the real distance and nudgeMode.
        /// </summary>
        private float nudgeDistanceInPixels;
        private float nudgeDistanceInReal;
        private NudgeMode nudgeMode;
        /// <summary>
        /// Not set by the constructor, so a new instance starts at false. Only the 2104 layout
        /// persists it.
        /// </summary>
        private bool canvasZoomDirection;
        /// <summary>
        /// A flag set combined with bitwise OR. The SelectionMethod setter refuses ShiftToRemove
        /// together with NoMultipleSelection or ShiftToAdd, but direct assignments to this field in
        /// the constructor and in Deserialize do not go through that check.
        /// </summary>
        private CanvasSelectionMethods selectionMethod;
        private float defaultLineThicknessInPixels;
        private float axisLineThicknessInPixels;
        /// <summary>
        /// Persisted as its Int32 value in every layout, directly after the two chamfer distances.
        /// </summary>
        private LogoViewOptions logoView;
        private int logoCbnLengthLargeLimit;
        /// <summary>
        /// Setter raises no event. Layouts from 1001 on write it as their last value, so a 1000
        /// stream leaves whatever value was already here.
        /// </summary>
        private float onscreenValueBoxesMaxValue;
        #endregion

        #region Lifetime
        /// <summary>
        /// Fills in defaults, some straight into fields and some through the setters. On a fresh
        /// instance EnvironmentChanged has no subscribers, so the setters' FireEnvironmentChanged
        /// calls do nothing here.
        /// </summary>
        public CanvasEnvironmentVariables()
        {
            // Both thickness setters raise no event, so writing the fields directly is equivalent
            // to going through them.
            defaultLineThicknessInPixels = 5;
            axisLineThicknessInPixels = 1;

            canvasTooltipInfo = new CanvasTooltipInfo();
            // Forwarding the tooltip object's change event makes tooltip edits surface as
            // EnvironmentChanged on this object.
            canvasTooltipInfo.CanvasTooltipInfoChanged += new EventHandler(canvasTooltipInfo_CanvasTooltipInfoChanged);


            maximumZoomFactor = 100000.0f;
            minimumZoomFactor = 0.0005f;

            zoomInOrOutStep = 1.4f;

            // Default nudge distances are 4 pixels and 1.0 real, with the mode set to
            // NudgeMode.Real. A stream older than 2104 does not overwrite these three values or
            // canvasZoomDirection.
            nudgeDistanceInPixels = 4;
            nudgeDistanceInReal = 1.0f;
            nudgeMode = NudgeMode.Real;

            // From here on, defaults go through the public setters.
            HotspotPixelSize = 10;
            SelectionPixelDistance = 7;

            EditableHotspotColor = GsiColor.FromArgb(255, 228, 97, 196);
            CanvasBackgroundColor = GsiColor.Black;
            AxisColor = GsiColor.Red;
            NonEditableHotspotColor = GsiColor.FromArgb(255, 136, 136, 136);
            ShapeHighlightingColor = GsiColor.FromArgb(255, 0, 132, 223);
            HighlightTheShapesSelecting = true;
            SelectionWindowBorderColorCrossesOrInsideShapes = GsiColor.Black;
            SelectionWindowBackgroundColorCrossesOrInsideShapes = GsiColor.FromArgb(40, 127, 233, 255);
            InsertingShapeColor = GsiColor.FromArgb(255, 22, 227, 96);
            EditingShapeColor = GsiColor.FromArgb(255, 0, 132, 223);
            EditingSelectedHotspotColor = GsiColor.FromArgb(255, 0, 0, 255);
            ActionGuidesAndTextColor = GsiColor.FromArgb(255, 200, 50, 146);
            ShowOnscreenValueBoxes = true;
            ShowAxis = true;
            AllowZoomByMouseWheel = true;
            AllowPanByMouseWheelButton = true;
            AllowDeletion = true;
            AllowSelection = true;
            AllowEditing = true;
            // LogoView and LogoCbnLengthLargeLimit are written next to each other in every binary
            // layout, as an Int32 cast and an Int32.
            LogoView = LogoViewOptions.ShowAllWhenLogoIsSmall;
            LogoCbnLengthLargeLimit = 300000;

            // Assigned to the field, so the setter's check does not run here. The combination
            // contains ShiftToRemove but neither NoMultipleSelection nor ShiftToAdd, so it would
            // also pass that check.
            selectionMethod = CanvasSelectionMethods.ClickOnTheShape | CanvasSelectionMethods.CrossingWindow | CanvasSelectionMethods.ShiftToRemove | CanvasSelectionMethods.ClearSelectionWhenNothingSelected;
            // Goes through a setter that raises no event.
            OnscreenValueBoxesMaxValue = 100000f;

        }
        #endregion

        #region Properties

        /// <summary>
        /// Stores the value without raising EnvironmentChanged, unlike most settings in this class.
        /// Every binary layout writes it second to last, before axisLineThicknessInPixels.
        /// </summary>
        public float DefaultLineThicknessInPixels
        {
            get { return defaultLineThicknessInPixels; }
            set
            {
                defaultLineThicknessInPixels = value;
            }
        }

        /// <summary>
        /// Rejects two flag combinations before storing anything: ShiftToRemove with
        /// NoMultipleSelection, and ShiftToRemove with ShiftToAdd. For example, ShiftToAdd |
        /// ShiftToRemove makes both masks in the second test non-zero, so ArgumentException is
        /// thrown, the old value stays and no event fires. Clone and Copy pass values through here,
        /// so a forbidden combination in their source also throws.
        /// </summary>
        public CanvasSelectionMethods SelectionMethod
        {
            get { return selectionMethod; }
            set
            {
                if (0 != (value & CanvasSelectionMethods.NoMultipleSelection) && 0 != (value & CanvasSelectionMethods.ShiftToRemove))
                    throw new ArgumentException("NoMultipleSelection and ShiftToRemove cannot be combined");
                if (0 != (value & CanvasSelectionMethods.ShiftToAdd) && 0 != (value & CanvasSelectionMethods.ShiftToRemove))
                    throw new ArgumentException("ShiftToAdd and ShiftToRemove cannot be combined");
                // Stores only after both tests pass, then notifies listeners.
                selectionMethod = value;
                FireEnvironmentChanged();
            }
        }

        /// <summary>
        /// Nudge distance in pixels.
        /// </summary>
        public float NudgeDistanceInPixels
        {
            get { return nudgeDistanceInPixels; }
            set
            {
                // Like most setters here, it stores first and then raises EnvironmentChanged, so
                // handlers read the new value. The event fires even when the value equals the old
                // one, and zero or negative distances are accepted.
                nudgeDistanceInPixels = value;
                FireEnvironmentChanged();
            }
        }

        /// <summary>
        /// Real nudge distance.
        /// </summary>
        public float NudgeDistanceInReal
        {
            get { return nudgeDistanceInReal; }
            set
            {
                // Written and read only by the 2104 layout, directly after the pixel distance.
                nudgeDistanceInReal = value;
                FireEnvironmentChanged();
            }
        }

        /// <summary>
        /// Determines what distance is enaled for nudge.
        /// </summary>
        public NudgeMode NudgeMode
        {
            get { return nudgeMode; }
            set
            {
                // Persisted as an Int32. Deserialize casts whatever number it reads back to
                // NudgeMode, including numbers that name no member.
                nudgeMode = value;
                FireEnvironmentChanged();
            }
        }


        /// <summary>
        /// canvas zoomIn (return true) or zoomOut (return false) directing
        /// </summary>
        public bool CanvasZoomDirection
        {
            get { return canvasZoomDirection; }
            set
            {
                // Written and read only by the 2104 layout, as a Boolean between nudgeMode and
                // selectionMethod.
                canvasZoomDirection = value;
                FireEnvironmentChanged();
            }
        }

        /// <summary>
        /// OnscreenValueBoxes.
        /// </summary>
        public bool ShowOnscreenValueBoxes
        {
            get { return showOnscreenValueBoxes; }
            set
            {
                // Every layout persists it, in the Boolean run after highlightTheShapesSelecting.
                showOnscreenValueBoxes = value;
                FireEnvironmentChanged();
            }
        }

        public float ZoomInOrOutStep
        {
            get { return zoomInOrOutStep; }
            set
            {
                // The first value after the version number in layouts up to 1002, and the first
                // after the tooltip block in later ones.
                zoomInOrOutStep = value;
                FireEnvironmentChanged();
            }
        }

        /// <summary>
        /// DesignerSerializationVisibility.Content makes the designer serializer write the tooltip
        /// object's own properties instead of assigning a new instance.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        public CanvasTooltipInfo CanvasTooltipInfo
        {
            get { return canvasTooltipInfo; }
            set
            {
                // Replaces the reference without raising EnvironmentChanged. Clone and Copy leave
                // this setter alone and copy into the existing object instead.
                canvasTooltipInfo = value;
            }
        }

        public int ActionGuidesAndTextColor
        {
            get { return actionGuidesAndTextColor; }
            set
            {
                actionGuidesAndTextColor = value;
                FireEnvironmentChanged();
            }
        }

        /// <summary>
        /// From this value the canvas becomes no enough precision to represent the scale 
        /// associated.
        /// </summary>
        public float MaximumZoomFactor
        {
            get { return maximumZoomFactor; }
            set
            {
                // Stored as given, with no comparison against MinimumZoomFactor.
                maximumZoomFactor = value;
                FireEnvironmentChanged();
            }
        }

        /// <summary>
        /// From this value the canvas becomes no enough precision to represent the scale 
        /// associated.
        /// </summary>
        public float MinimumZoomFactor
        {
            get { return minimumZoomFactor; }
            set
            {
                // Stored as given, with no comparison against MaximumZoomFactor.
                minimumZoomFactor = value;
                FireEnvironmentChanged();
            }
        }

        public int SelectionWindowBorderColorCrossesOrInsideShapes
        {
            get { return selectionWindowBorderColorCrossesOrInsideShapes; }
            set
            {
                // Border colour of the CrossesOrInsideShapes selection window. Every layout
                // persists it, just before its background colour.
                selectionWindowBorderColorCrossesOrInsideShapes = value;
                FireEnvironmentChanged();
            }
        }

        public int SelectionWindowBackgroundColorCrossesOrInsideShapes
        {
            get { return selectionWindowBackgroundColorCrossesOrInsideShapes; }
            set
            {
                selectionWindowBackgroundColorCrossesOrInsideShapes = value;
                FireEnvironmentChanged();
            }
        }

        public int SelectionWindowBorderColorInsideShapes
        {
            get { return selectionWindowBorderColorInsideShapes; }
            set
            {
                // InsideShapes colours first appear in the 1002 layout, right after the
                // CrossesOrInsideShapes pair. A 1000 or 1001 stream leaves them unchanged.
                selectionWindowBorderColorInsideShapes = value;
                FireEnvironmentChanged();
            }
        }

        public int SelectionWindowBackgroundColorInsideShapes
        {
            get { return selectionWindowBackgroundColorInsideShapes; }
            set
            {
                selectionWindowBackgroundColorInsideShapes = value;
                FireEnvironmentChanged();
            }
        }


        /// <summary>
        /// Colours throughout this class are kept as int values, such as those produced by
        /// GsiColor in the constructor. They are written to and read from the binary format as
        /// plain Int32.
        /// </summary>
        public int EditingSelectedHotspotColor
        {
            get { return editingSelectedHotspotColor; }
            set
            {
                // The constructor sets this colour with GsiColor.FromArgb. Every layout persists
                // it right after editableHotspotColor.
                editingSelectedHotspotColor = value;
                FireEnvironmentChanged();
            }
        }

        public int CanvasBackgroundColor
        {
            get { return canvasBackgroundColor; }
            set
            {
                // Defaults to GsiColor.Black in the constructor.
                canvasBackgroundColor = value;
                FireEnvironmentChanged();
            }
        }

        public int InsertingShapeColor
        {
            get { return insertingShapeColor; }
            set
            {
                insertingShapeColor = value;
                FireEnvironmentChanged();
            }
        }

        public int EditingShapeColor
        {
            get { return editingShapeColor; }
            set
            {
                editingShapeColor = value;
                FireEnvironmentChanged();
            }
        }

        public int NonEditableHotspotColor
        {
            get { return nonEditableHotSpotColor; }
            set
            {
                // Backed by the field nonEditableHotSpotColor, which Serialize and Deserialize use
                // directly.
                nonEditableHotSpotColor = value;
                FireEnvironmentChanged();
            }
        }

        public int AxisColor
        {
            get { return axisColor; }
            set
            {
                // Defaults to GsiColor.Red. Every layout persists it just before
                // canvasBackgroundColor.
                axisColor = value;
                FireEnvironmentChanged();
            }
        }

        public bool ShowAxis
        {
            get { return showAxis; }
            set
            {
                showAxis = value;
                FireEnvironmentChanged();
            }
        }

        /// <summary>
        /// Indicates if the mouse wheel rotation is enable to be used to zoom in and out
        /// in the canvas.
        /// </summary>
        public bool AllowZoomByMouseWheel
        {
            get { return allowZoomByMouseWheel; }
            set
            {
                // Defaults to true. Every layout persists it together with the pan flag that
                // follows.
                allowZoomByMouseWheel = value;
                FireEnvironmentChanged();
            }
        }

        /// <summary>
        /// Indicates if the pan is enable when the mouse wheel button
        /// is pressed and the mouse is moving.
        /// </summary>
        public bool AllowPanByMouseWheelButton
        {
            get { return allowPanByMouseWheelButton; }
            set
            {
                allowPanByMouseWheelButton = value;
                FireEnvironmentChanged();
            }
        }

        public int ShapeHighlightingColor
        {
            get { return shapeHighlightingColor; }
            set
            {
                shapeHighlightingColor = value;
                FireEnvironmentChanged();
            }
        }

        public bool HighlightTheShapesSelecting
        {
            get { return highlightTheShapesSelecting; }
            set
            {
                // Defaults to true. In the 1000 layout this value is followed by four bytes that
                // are skipped on reading.
                highlightTheShapesSelecting = value;
                FireEnvironmentChanged();
            }
        }

        public float AxisLineThicknessInPixels
        {
            get { return axisLineThicknessInPixels; }
            set
            {
                // Stores the value without raising EnvironmentChanged. Every layout persists it
                // directly after defaultLineThicknessInPixels.
                axisLineThicknessInPixels = value;
            }
        }

        /// <summary>
        /// Color of the handles of editable hotspots.
        /// </summary>
        public int EditableHotspotColor
        {
            get { return editableHotspotColor; }
            set
            {
                // Defaults to a GsiColor.FromArgb value. Every layout persists it right after
                // hotspotPixelSize.
                editableHotspotColor = value;
                FireEnvironmentChanged();
            }
        }

        #region IBroadShape Properties
        public float ChamferDistance1
        {
            get
            {
                return chamferDistance1;
            }
            set
            {
                // Plain store with no EnvironmentChanged, the same as ChamferDistance2.
                chamferDistance1 = value;
            }
        }

        public float ChamferDistance2
        {
            get
            {
                return chamferDistance2;
            }
            set
            {
                chamferDistance2 = value;
            }
        }

        public float FilletRadius
        {
            get
            {
                return filletRadius;
            }
            set
            {
                // Unlike the chamfer distances, this setter and the OffsettingGap and StrokeGap
                // setters notify listeners.
                filletRadius = value;
                FireEnvironmentChanged();
            }
        }

        public float OffsettingGap
        {
            get
            {
                return offsettingGap;
            }
            set
            {
                offsettingGap = value;
                FireEnvironmentChanged();
            }
        }

        public float StrokeGap
        {
            get
            {
                return strokeGap;
            }
            set
            {
                strokeGap = value;
                FireEnvironmentChanged();
            }
        }

        public bool AllowDeletion
        {
            get { return allowDeletion; }
            set
            {
                // The permission flags default to true and each one raises EnvironmentChanged on
                // every assignment.
                allowDeletion = value;
                FireEnvironmentChanged();
            }
        }

        public bool AllowSelection
        {
            get { return allowSelection; }
            set
            {
                allowSelection = value;
                FireEnvironmentChanged();
            }
        }
        public bool AllowEditing
        {
            get { return allowEditing; }
            set
            {
                allowEditing = value;
                FireEnvironmentChanged();
            }
        }

        #endregion

        /// <summary>
        /// Size of the region of the hotspot (editable or not) that when
        /// contains the mouse pointer this is highlighted, it means its
        /// color is changed.
        /// </summary>
        public float HotspotPixelSize
        {
            get { return hotspotPixelSize; }
            set
            {
                // Defaults to 10. Every layout persists it right after selectionPixelDistance.
                hotspotPixelSize = value;
                FireEnvironmentChanged();
            }
        }

        /// <summary>
        /// size of the region that responds to a selection action of a shape
        /// </summary>
        public float SelectionPixelDistance
        {
            get { return selectionPixelDistance; }
            set
            {
                // Defaults to 7. Every layout persists it directly after the three permission
                // flags, apart from the extra Boolean the 1000 layout puts in between.
                selectionPixelDistance = value;
                FireEnvironmentChanged();
            }
        }

        /// <summary>
        /// in which circumstances should the logo be visible
        /// </summary>
        public LogoViewOptions LogoView
        {
            get { return logoView; }
            set
            {
                // Defaults to LogoViewOptions.ShowAllWhenLogoIsSmall. Like the other enums here,
                // it round-trips as an Int32 cast.
                logoView = value;
                FireEnvironmentChanged();
            }
        }

        /// <summary>
        /// what is the lower limit at which to consider a CBN length large.
        /// For such lengths the canvas will only show when zoomed in certain ranges
        /// </summary>
        public int LogoCbnLengthLargeLimit
        {
            get { return logoCbnLengthLargeLimit; }
            set
            {
                // Defaults to 300000.
                logoCbnLengthLargeLimit = value;
                FireEnvironmentChanged();
            }
        }
        public float OnscreenValueBoxesMaxValue
        {
            get
            {
                return onscreenValueBoxesMaxValue;
            }
            set
            {
                // Stores the value without raising EnvironmentChanged. It defaults to 100000 and
                // is kept unchanged when a 1000 stream is read.
                onscreenValueBoxesMaxValue = value;
            }
        }
        #endregion


        #region Methods
        /// <summary>
        /// Create a copy of this style.
        /// </summary>
        /// <returns></returns>
        public CanvasEnvironmentVariables Clone()
        {
            // Starts from a fresh instance, which brings the constructor defaults and a tooltip
            // object already wired to the copy's own EnvironmentChanged. The setter calls below
            // raise events on the copy, which has no subscribers yet. SelectionMethod's flag check
            // runs again on the copied value, so the order of assignment matters only for that
            // throw.
            CanvasEnvironmentVariables retValue = new CanvasEnvironmentVariables();

            retValue.ActionGuidesAndTextColor = ActionGuidesAndTextColor;
            retValue.AllowDeletion = AllowDeletion;
            retValue.AllowEditing = AllowEditing;
            retValue.AllowSelection = AllowSelection;
            retValue.AxisColor = AxisColor;
            retValue.ShapeHighlightingColor = ShapeHighlightingColor;
            retValue.HighlightTheShapesSelecting = HighlightTheShapesSelecting;
            retValue.AxisLineThicknessInPixels = AxisLineThicknessInPixels;
            retValue.CanvasBackgroundColor = CanvasBackgroundColor;
            retValue.ChamferDistance1 = ChamferDistance1;
            retValue.ChamferDistance2 = ChamferDistance2;
            retValue.DefaultLineThicknessInPixels = DefaultLineThicknessInPixels;
            retValue.EditableHotspotColor = EditableHotspotColor;
            retValue.EditingSelectedHotspotColor = EditingSelectedHotspotColor;
            retValue.EditingShapeColor = EditingShapeColor;
            retValue.FilletRadius = FilletRadius;
            retValue.HotspotPixelSize = HotspotPixelSize;
            retValue.InsertingShapeColor = InsertingShapeColor;
            retValue.MaximumZoomFactor = MaximumZoomFactor;
            retValue.MinimumZoomFactor = MinimumZoomFactor;
            retValue.NonEditableHotspotColor = NonEditableHotspotColor;
            retValue.NudgeDistanceInPixels = NudgeDistanceInPixels;
            retValue.NudgeDistanceInReal = NudgeDistanceInReal;
            retValue.NudgeMode = this.NudgeMode;
            retValue.OffsettingGap = OffsettingGap;
            retValue.SelectionMethod = SelectionMethod;
            retValue.SelectionPixelDistance = SelectionPixelDistance;
            retValue.SelectionWindowBackgroundColorCrossesOrInsideShapes = SelectionWindowBackgroundColorCrossesOrInsideShapes;
            retValue.SelectionWindowBorderColorCrossesOrInsideShapes = SelectionWindowBorderColorCrossesOrInsideShapes;
            retValue.SelectionWindowBackgroundColorInsideShapes = SelectionWindowBackgroundColorInsideShapes;
            retValue.SelectionWindowBorderColorInsideShapes = SelectionWindowBorderColorInsideShapes;
            retValue.ShowOnscreenValueBoxes = ShowOnscreenValueBoxes;
            retValue.ShowAxis = ShowAxis;
            retValue.AllowZoomByMouseWheel = AllowZoomByMouseWheel;
            retValue.AllowPanByMouseWheelButton = AllowPanByMouseWheelButton;
            retValue.StrokeGap = StrokeGap;
            retValue.ZoomInOrOutStep = ZoomInOrOutStep;
            retValue.LogoView = LogoView;
            retValue.LogoCbnLengthLargeLimit = LogoCbnLengthLargeLimit;
            // Copies the tooltip settings into the copy's own tooltip instance, so the two objects
            // do not share the source's tooltip reference.
            retValue.CanvasTooltipInfo.Copy(CanvasTooltipInfo);
            retValue.OnscreenValueBoxesMaxValue = OnscreenValueBoxesMaxValue;
            retValue.CanvasZoomDirection = CanvasZoomDirection;

            return retValue;
        }
        /// <summary>
        /// setup current CanvasEnvironmentVariables by deep copying
        /// </summary>
        /// <param name="source"></param>
        public void Copy(CanvasEnvironmentVariables source)
        {
            // Overwrites this instance through its public setters, in the order listed.
            // Subscribers get one EnvironmentChanged per event-raising setter rather than one at
            // the end, and handlers run while only part of the settings has been copied. A null
            // source throws NullReferenceException at the first access. If source's flags fail the
            // SelectionMethod check, the ArgumentException leaves the earlier settings already
            // overwritten.
            ActionGuidesAndTextColor = source.ActionGuidesAndTextColor;
            AllowDeletion = source.AllowDeletion;
            AllowEditing = source.AllowEditing;
            AllowSelection = source.AllowSelection;
            AxisColor = source.AxisColor;
            ShapeHighlightingColor = source.ShapeHighlightingColor;
            HighlightTheShapesSelecting = source.HighlightTheShapesSelecting;
            AxisLineThicknessInPixels = source.AxisLineThicknessInPixels;
            CanvasBackgroundColor = source.CanvasBackgroundColor;
            ChamferDistance1 = source.ChamferDistance1;
            ChamferDistance2 = source.ChamferDistance2;
            DefaultLineThicknessInPixels = source.DefaultLineThicknessInPixels;
            EditableHotspotColor = source.EditableHotspotColor;
            EditingSelectedHotspotColor = source.EditingSelectedHotspotColor;
            EditingShapeColor = source.EditingShapeColor;
            FilletRadius = source.FilletRadius;
            // Copies into this object's existing tooltip instance and keeps the reference, so the
            // subscription made in the constructor stays in place.
            CanvasTooltipInfo.Copy(source.CanvasTooltipInfo);
            HotspotPixelSize = source.HotspotPixelSize;
            InsertingShapeColor = source.InsertingShapeColor;
            MaximumZoomFactor = source.MaximumZoomFactor;
            MinimumZoomFactor = source.MinimumZoomFactor;
            NonEditableHotspotColor = source.NonEditableHotspotColor;
            NudgeDistanceInPixels = source.NudgeDistanceInPixels;
            NudgeDistanceInReal = source.NudgeDistanceInReal;
            this.NudgeMode = source.NudgeMode;
            OffsettingGap = source.OffsettingGap;
            // Runs the same flag check as any other caller of this setter.
            SelectionMethod = source.SelectionMethod;
            SelectionPixelDistance = source.SelectionPixelDistance;
            SelectionWindowBackgroundColorCrossesOrInsideShapes = source.SelectionWindowBackgroundColorCrossesOrInsideShapes;
            SelectionWindowBorderColorCrossesOrInsideShapes = source.SelectionWindowBorderColorCrossesOrInsideShapes;
            SelectionWindowBackgroundColorInsideShapes = source.SelectionWindowBackgroundColorInsideShapes;
            SelectionWindowBorderColorInsideShapes = source.SelectionWindowBorderColorInsideShapes;
            ShowOnscreenValueBoxes = source.ShowOnscreenValueBoxes;
            ShowAxis = source.ShowAxis;
            AllowZoomByMouseWheel = source.AllowZoomByMouseWheel;
            AllowPanByMouseWheelButton = source.AllowPanByMouseWheelButton;
            StrokeGap = source.StrokeGap;
            ZoomInOrOutStep = source.ZoomInOrOutStep;
            LogoView = source.LogoView;
            LogoCbnLengthLargeLimit = source.LogoCbnLengthLargeLimit;
            OnscreenValueBoxesMaxValue = source.OnscreenValueBoxesMaxValue;
            CanvasZoomDirection = source.CanvasZoomDirection;
        }




        /// <summary>
        /// Reads an Int32 version and chooses the field layout by testing it in ascending order.
        /// Exactly 1000 takes the first layout; any other value up to 1001, including values below
        /// 1000, takes the second; up to 1002 the third; up to 2103 the fourth; and 2104 or more
        /// the fifth. So every number picks some layout. The reader must sit where Serialize began
        /// writing, and settings missing from the chosen layout keep the values this instance
        /// already had.
        /// </summary>
        public void Deserialize(BinaryReader reader)
        {
            // The Int32 is held in a float. The comparisons, and the version passed to
            // canvasTooltipInfo.Deserialize, use that float.
            float version = reader.ReadInt32();
            #region shiny
            // Layout for 1000. It follows the later order but reads and throws away two extra
            // slots: a Boolean after allowEditing and four bytes after
            // highlightTheShapesSelecting. It has no onscreenValueBoxesMaxValue and no tooltip
            // block.
            if (version == SerializeVersion1)
            {
                zoomInOrOutStep = reader.ReadSingle();
                maximumZoomFactor = reader.ReadSingle();
                minimumZoomFactor = reader.ReadSingle();
                chamferDistance1 = reader.ReadSingle();
                chamferDistance2 = reader.ReadSingle();

                logoView = (LogoViewOptions)reader.ReadInt32();
                logoCbnLengthLargeLimit = reader.ReadInt32();

                filletRadius = reader.ReadSingle();
                offsettingGap = reader.ReadSingle();
                strokeGap = reader.ReadSingle();

                allowDeletion = reader.ReadBoolean();
                allowSelection = reader.ReadBoolean();
                allowEditing = reader.ReadBoolean();
                // Discarded Boolean. The SerializeVersion1 branch of Serialize writes true in this
                // slot.
                reader.ReadBoolean();
                selectionPixelDistance = reader.ReadSingle();
                hotspotPixelSize = reader.ReadSingle();
                editableHotspotColor = reader.ReadInt32();
                editingSelectedHotspotColor = reader.ReadInt32();
                selectionWindowBorderColorCrossesOrInsideShapes = reader.ReadInt32();
                selectionWindowBackgroundColorCrossesOrInsideShapes = reader.ReadInt32();
                actionGuidesAndTextColor = reader.ReadInt32();
                insertingShapeColor = reader.ReadInt32();
                editingShapeColor = reader.ReadInt32();
                axisColor = reader.ReadInt32();
                canvasBackgroundColor = reader.ReadInt32();
                nonEditableHotSpotColor = reader.ReadInt32();
                shapeHighlightingColor = reader.ReadInt32();
                highlightTheShapesSelecting = reader.ReadBoolean();
                // Discarded four bytes. The SerializeVersion1 branch writes the Int32 1 here,
                // which has the same width as a Single.
                reader.ReadSingle();
                showOnscreenValueBoxes = reader.ReadBoolean();
                showAxis = reader.ReadBoolean();
                allowZoomByMouseWheel = reader.ReadBoolean();
                allowPanByMouseWheelButton = reader.ReadBoolean();
                nudgeDistanceInPixels = reader.ReadSingle();

                // Enum fields are read as Int32 and cast without validation. Assigning the field
                // directly skips the SelectionMethod setter's combination check.
                selectionMethod = (CanvasSelectionMethods)reader.ReadInt32();

                defaultLineThicknessInPixels = reader.ReadSingle();
                axisLineThicknessInPixels = reader.ReadSingle();
            }
            else if (version <= SerializeVersion2)
            {
                zoomInOrOutStep = reader.ReadSingle();
                maximumZoomFactor = reader.ReadSingle();
                minimumZoomFactor = reader.ReadSingle();
                chamferDistance1 = reader.ReadSingle();
                chamferDistance2 = reader.ReadSingle();

                logoView = (LogoViewOptions)reader.ReadInt32();
                logoCbnLengthLargeLimit = reader.ReadInt32();

                filletRadius = reader.ReadSingle();
                offsettingGap = reader.ReadSingle();
                strokeGap = reader.ReadSingle();

                allowDeletion = reader.ReadBoolean();
                allowSelection = reader.ReadBoolean();
                allowEditing = reader.ReadBoolean();
                selectionPixelDistance = reader.ReadSingle();
                hotspotPixelSize = reader.ReadSingle();
                editableHotspotColor = reader.ReadInt32();
                editingSelectedHotspotColor = reader.ReadInt32();
                selectionWindowBorderColorCrossesOrInsideShapes = reader.ReadInt32();
                selectionWindowBackgroundColorCrossesOrInsideShapes = reader.ReadInt32();
                actionGuidesAndTextColor = reader.ReadInt32();
                insertingShapeColor = reader.ReadInt32();
                editingShapeColor = reader.ReadInt32();
                axisColor = reader.ReadInt32();
                canvasBackgroundColor = reader.ReadInt32();
                nonEditableHotSpotColor = reader.ReadInt32();
                shapeHighlightingColor = reader.ReadInt32();
                highlightTheShapesSelecting = reader.ReadBoolean();
                showOnscreenValueBoxes = reader.ReadBoolean();
                showAxis = reader.ReadBoolean();
                allowZoomByMouseWheel = reader.ReadBoolean();
                allowPanByMouseWheelButton = reader.ReadBoolean();
                nudgeDistanceInPixels = reader.ReadSingle();

                selectionMethod = (CanvasSelectionMethods)reader.ReadInt32();

                defaultLineThicknessInPixels = reader.ReadSingle();
                axisLineThicknessInPixels = reader.ReadSingle();
                // Last value of this layout. Serialize's matching branch writes it last as well.
                onscreenValueBoxesMaxValue = reader.ReadSingle();
            }
            #endregion
            #region
            else if (version <= SerializeVersion3)
            {
                zoomInOrOutStep = reader.ReadSingle();
                maximumZoomFactor = reader.ReadSingle();
                minimumZoomFactor = reader.ReadSingle();
                chamferDistance1 = reader.ReadSingle();
                chamferDistance2 = reader.ReadSingle();

                logoView = (LogoViewOptions)reader.ReadInt32();
                logoCbnLengthLargeLimit = reader.ReadInt32();

                filletRadius = reader.ReadSingle();
                offsettingGap = reader.ReadSingle();
                strokeGap = reader.ReadSingle();

                allowDeletion = reader.ReadBoolean();
                allowSelection = reader.ReadBoolean();
                allowEditing = reader.ReadBoolean();
                selectionPixelDistance = reader.ReadSingle();
                hotspotPixelSize = reader.ReadSingle();
                editableHotspotColor = reader.ReadInt32();
                editingSelectedHotspotColor = reader.ReadInt32();
                selectionWindowBorderColorCrossesOrInsideShapes = reader.ReadInt32();
                selectionWindowBackgroundColorCrossesOrInsideShapes = reader.ReadInt32();
                selectionWindowBorderColorInsideShapes = reader.ReadInt32();
                selectionWindowBackgroundColorInsideShapes = reader.ReadInt32();

                actionGuidesAndTextColor = reader.ReadInt32();
                insertingShapeColor = reader.ReadInt32();
                editingShapeColor = reader.ReadInt32();
                axisColor = reader.ReadInt32();
                canvasBackgroundColor = reader.ReadInt32();
                nonEditableHotSpotColor = reader.ReadInt32();
                shapeHighlightingColor = reader.ReadInt32();
                highlightTheShapesSelecting = reader.ReadBoolean();
                showOnscreenValueBoxes = reader.ReadBoolean();
                showAxis = reader.ReadBoolean();
                allowZoomByMouseWheel = reader.ReadBoolean();
                allowPanByMouseWheelButton = reader.ReadBoolean();
                nudgeDistanceInPixels = reader.ReadSingle();

                selectionMethod = (CanvasSelectionMethods)reader.ReadInt32();

                defaultLineThicknessInPixels = reader.ReadSingle();
                axisLineThicknessInPixels = reader.ReadSingle();
                onscreenValueBoxesMaxValue = reader.ReadSingle();
            }
            #endregion
            else if (version <= SerializeVersion4)
            {
                // Must come first, because Serialize writes the tooltip block straight after the
                // version and before zoomInOrOutStep.
                canvasTooltipInfo.Deserialize(reader, version);

                zoomInOrOutStep = reader.ReadSingle();
                maximumZoomFactor = reader.ReadSingle();
                minimumZoomFactor = reader.ReadSingle();
                chamferDistance1 = reader.ReadSingle();
                chamferDistance2 = reader.ReadSingle();

                logoView = (LogoViewOptions)reader.ReadInt32();
                logoCbnLengthLargeLimit = reader.ReadInt32();

                filletRadius = reader.ReadSingle();
                offsettingGap = reader.ReadSingle();
                strokeGap = reader.ReadSingle();

                allowDeletion = reader.ReadBoolean();
                allowSelection = reader.ReadBoolean();
                allowEditing = reader.ReadBoolean();
                selectionPixelDistance = reader.ReadSingle();
                hotspotPixelSize = reader.ReadSingle();
                editableHotspotColor = reader.ReadInt32();
                editingSelectedHotspotColor = reader.ReadInt32();
                selectionWindowBorderColorCrossesOrInsideShapes = reader.ReadInt32();
                selectionWindowBackgroundColorCrossesOrInsideShapes = reader.ReadInt32();
                selectionWindowBorderColorInsideShapes = reader.ReadInt32();
                selectionWindowBackgroundColorInsideShapes = reader.ReadInt32();

                actionGuidesAndTextColor = reader.ReadInt32();
                insertingShapeColor = reader.ReadInt32();
                editingShapeColor = reader.ReadInt32();
                axisColor = reader.ReadInt32();
                canvasBackgroundColor = reader.ReadInt32();
                nonEditableHotSpotColor = reader.ReadInt32();
                shapeHighlightingColor = reader.ReadInt32();
                highlightTheShapesSelecting = reader.ReadBoolean();
                showOnscreenValueBoxes = reader.ReadBoolean();
                showAxis = reader.ReadBoolean();
                allowZoomByMouseWheel = reader.ReadBoolean();
                allowPanByMouseWheelButton = reader.ReadBoolean();
                nudgeDistanceInPixels = reader.ReadSingle();

                selectionMethod = (CanvasSelectionMethods)reader.ReadInt32();

                defaultLineThicknessInPixels = reader.ReadSingle();
                axisLineThicknessInPixels = reader.ReadSingle();
                onscreenValueBoxesMaxValue = reader.ReadSingle();
            }
            else if (version >= SerializeVersion5)
            {
                canvasTooltipInfo.Deserialize(reader, version);

                zoomInOrOutStep = reader.ReadSingle();
                maximumZoomFactor = reader.ReadSingle();
                minimumZoomFactor = reader.ReadSingle();
                chamferDistance1 = reader.ReadSingle();
                chamferDistance2 = reader.ReadSingle();

                logoView = (LogoViewOptions)reader.ReadInt32();
                logoCbnLengthLargeLimit = reader.ReadInt32();

                filletRadius = reader.ReadSingle();
                offsettingGap = reader.ReadSingle();
                strokeGap = reader.ReadSingle();

                allowDeletion = reader.ReadBoolean();
                allowSelection = reader.ReadBoolean();
                allowEditing = reader.ReadBoolean();
                selectionPixelDistance = reader.ReadSingle();
                hotspotPixelSize = reader.ReadSingle();
                editableHotspotColor = reader.ReadInt32();
                editingSelectedHotspotColor = reader.ReadInt32();
                selectionWindowBorderColorCrossesOrInsideShapes = reader.ReadInt32();
                selectionWindowBackgroundColorCrossesOrInsideShapes = reader.ReadInt32();
                selectionWindowBorderColorInsideShapes = reader.ReadInt32();
                selectionWindowBackgroundColorInsideShapes = reader.ReadInt32();

                actionGuidesAndTextColor = reader.ReadInt32();
                insertingShapeColor = reader.ReadInt32();
                editingShapeColor = reader.ReadInt32();
                axisColor = reader.ReadInt32();
                canvasBackgroundColor = reader.ReadInt32();
                nonEditableHotSpotColor = reader.ReadInt32();
                shapeHighlightingColor = reader.ReadInt32();
                highlightTheShapesSelecting = reader.ReadBoolean();
                showOnscreenValueBoxes = reader.ReadBoolean();
                showAxis = reader.ReadBoolean();
                allowZoomByMouseWheel = reader.ReadBoolean();
                allowPanByMouseWheelButton = reader.ReadBoolean();
                nudgeDistanceInPixels = reader.ReadSingle();
                // These three reads have no counterpart in older layouts, so any change to their
                // order must match Serialize's final branch.
                nudgeDistanceInReal = reader.ReadSingle();
                nudgeMode = (NudgeMode)reader.ReadInt32();
                canvasZoomDirection = reader.ReadBoolean();
                selectionMethod = (CanvasSelectionMethods)reader.ReadInt32();

                defaultLineThicknessInPixels = reader.ReadSingle();
                axisLineThicknessInPixels = reader.ReadSingle();
                onscreenValueBoxesMaxValue = reader.ReadSingle();
            }
        }
        /// <summary>
        /// Writes LatestVersion as an Int32 and then the fields in the order of the matching
        /// Deserialize branch. Changing the sequence in one place without the other makes stored
        /// data read back shifted. With LatestVersion returning 2104, the == 1000, &lt;= 1001,
        /// &lt;= 1002 and &lt;= 2103 tests all fail and the final branch produces the output.
        /// Values come straight from the backing fields, not the getters.
        /// </summary>
        public void Serialize(BinaryWriter writer)
        {
            // Float copy of the version, passed to canvasTooltipInfo.Serialize in the branches
            // that write tooltip data.
            float currentSerializeVersion;
            if (LatestVersion == SerializeVersion1)
            {
                #region
                currentSerializeVersion = LatestVersion;
                writer.Write(LatestVersion);

                writer.Write(zoomInOrOutStep);
                writer.Write(maximumZoomFactor);
                writer.Write(minimumZoomFactor);
                writer.Write(chamferDistance1);
                writer.Write(chamferDistance2);

                writer.Write((int)logoView);
                writer.Write(logoCbnLengthLargeLimit);

                writer.Write(filletRadius);
                writer.Write(offsettingGap);
                writer.Write(strokeGap);

                writer.Write(allowDeletion);
                writer.Write(allowSelection);
                writer.Write(allowEditing);
                // Fills the Boolean slot that the 1000 layout reads and discards.
                writer.Write(true);
                writer.Write(selectionPixelDistance);
                writer.Write(hotspotPixelSize);
                writer.Write(editableHotspotColor);
                writer.Write(editingSelectedHotspotColor);
                writer.Write(selectionWindowBorderColorCrossesOrInsideShapes);
                writer.Write(selectionWindowBackgroundColorCrossesOrInsideShapes);
                writer.Write(actionGuidesAndTextColor);
                writer.Write(insertingShapeColor);
                writer.Write(editingShapeColor);
                writer.Write(axisColor);
                writer.Write(canvasBackgroundColor);
                writer.Write(nonEditableHotSpotColor);
                writer.Write(shapeHighlightingColor);
                writer.Write(highlightTheShapesSelecting);
                // Writes the Int32 1, four bytes, into the slot the 1000 layout skips with
                // ReadSingle.
                writer.Write(1);
                writer.Write(showOnscreenValueBoxes);
                writer.Write(showAxis);
                writer.Write(allowZoomByMouseWheel);
                writer.Write(allowPanByMouseWheelButton);
                writer.Write(nudgeDistanceInPixels);

                writer.Write((int)selectionMethod);

                writer.Write(defaultLineThicknessInPixels);
                writer.Write(axisLineThicknessInPixels);
                #endregion
            }
            else if (LatestVersion <= SerializeVersion2)
            {
                #region
                currentSerializeVersion = LatestVersion;
                writer.Write(LatestVersion);

                writer.Write(zoomInOrOutStep);
                writer.Write(maximumZoomFactor);
                writer.Write(minimumZoomFactor);
                writer.Write(chamferDistance1);
                writer.Write(chamferDistance2);
                writer.Write((int)logoView);
                writer.Write(logoCbnLengthLargeLimit);
                writer.Write(filletRadius);
                writer.Write(offsettingGap);
                writer.Write(strokeGap);
                writer.Write(allowDeletion);
                writer.Write(allowSelection);
                writer.Write(allowEditing);
                writer.Write(selectionPixelDistance);
                writer.Write(hotspotPixelSize);
                writer.Write(editableHotspotColor);
                writer.Write(editingSelectedHotspotColor);
                writer.Write(selectionWindowBorderColorCrossesOrInsideShapes);
                writer.Write(selectionWindowBackgroundColorCrossesOrInsideShapes);
                writer.Write(actionGuidesAndTextColor);
                writer.Write(insertingShapeColor);
                writer.Write(editingShapeColor);
                writer.Write(axisColor);
                writer.Write(canvasBackgroundColor);
                writer.Write(nonEditableHotSpotColor);
                writer.Write(shapeHighlightingColor);
                writer.Write(highlightTheShapesSelecting);
                writer.Write(showOnscreenValueBoxes);
                writer.Write(showAxis);
                writer.Write(allowZoomByMouseWheel);
                writer.Write(allowPanByMouseWheelButton);
                writer.Write(nudgeDistanceInPixels);
                writer.Write((int)selectionMethod);

                writer.Write(defaultLineThicknessInPixels);
                writer.Write(axisLineThicknessInPixels);
                // This layout ends with the on-screen value box limit, which the 1000 layout
                // lacks.
                writer.Write(onscreenValueBoxesMaxValue);
                #endregion
            }
            else if (LatestVersion <= SerializeVersion3)
            {
                #region
                currentSerializeVersion = LatestVersion;
                writer.Write(LatestVersion);

                writer.Write(zoomInOrOutStep);
                writer.Write(maximumZoomFactor);
                writer.Write(minimumZoomFactor);
                writer.Write(chamferDistance1);
                writer.Write(chamferDistance2);
                writer.Write((int)logoView);
                writer.Write(logoCbnLengthLargeLimit);
                writer.Write(filletRadius);
                writer.Write(offsettingGap);
                writer.Write(strokeGap);
                writer.Write(allowDeletion);
                writer.Write(allowSelection);
                writer.Write(allowEditing);
                writer.Write(selectionPixelDistance);
                writer.Write(hotspotPixelSize);
                writer.Write(editableHotspotColor);
                writer.Write(editingSelectedHotspotColor);
                writer.Write(selectionWindowBorderColorCrossesOrInsideShapes);
                writer.Write(selectionWindowBackgroundColorCrossesOrInsideShapes);
                // The InsideShapes colour pair is first written in this branch, directly after the
                // CrossesOrInsideShapes pair.
                writer.Write(selectionWindowBorderColorInsideShapes);
                writer.Write(selectionWindowBackgroundColorInsideShapes);

                writer.Write(actionGuidesAndTextColor);
                writer.Write(insertingShapeColor);
                writer.Write(editingShapeColor);
                writer.Write(axisColor);
                writer.Write(canvasBackgroundColor);
                writer.Write(nonEditableHotSpotColor);
                writer.Write(shapeHighlightingColor);
                writer.Write(highlightTheShapesSelecting);
                writer.Write(showOnscreenValueBoxes);
                writer.Write(showAxis);
                writer.Write(allowZoomByMouseWheel);
                writer.Write(allowPanByMouseWheelButton);
                writer.Write(nudgeDistanceInPixels);
                writer.Write((int)selectionMethod);

                writer.Write(defaultLineThicknessInPixels);
                writer.Write(axisLineThicknessInPixels);
                writer.Write(onscreenValueBoxesMaxValue);
                #endregion
            }
            else if (LatestVersion <= SerializeVersion4)
            {
                #region
                currentSerializeVersion = LatestVersion;
                writer.Write(LatestVersion);
                // The tooltip block goes right after the version number and ahead of every other
                // field, the order Deserialize expects.
                this.canvasTooltipInfo.Serialize(writer, currentSerializeVersion);
                writer.Write(zoomInOrOutStep);
                writer.Write(maximumZoomFactor);
                writer.Write(minimumZoomFactor);
                writer.Write(chamferDistance1);
                writer.Write(chamferDistance2);
                writer.Write((int)logoView);
                writer.Write(logoCbnLengthLargeLimit);
                writer.Write(filletRadius);
                writer.Write(offsettingGap);
                writer.Write(strokeGap);
                writer.Write(allowDeletion);
                writer.Write(allowSelection);
                writer.Write(allowEditing);
                writer.Write(selectionPixelDistance);
                writer.Write(hotspotPixelSize);
                writer.Write(editableHotspotColor);
                writer.Write(editingSelectedHotspotColor);
                writer.Write(selectionWindowBorderColorCrossesOrInsideShapes);
                writer.Write(selectionWindowBackgroundColorCrossesOrInsideShapes);
                writer.Write(selectionWindowBorderColorInsideShapes);
                writer.Write(selectionWindowBackgroundColorInsideShapes);

                writer.Write(actionGuidesAndTextColor);
                writer.Write(insertingShapeColor);
                writer.Write(editingShapeColor);
                writer.Write(axisColor);
                writer.Write(canvasBackgroundColor);
                writer.Write(nonEditableHotSpotColor);
                writer.Write(shapeHighlightingColor);
                writer.Write(highlightTheShapesSelecting);
                writer.Write(showOnscreenValueBoxes);
                writer.Write(showAxis);
                writer.Write(allowZoomByMouseWheel);
                writer.Write(allowPanByMouseWheelButton);
                writer.Write(nudgeDistanceInPixels);
                writer.Write((int)selectionMethod);

                writer.Write(defaultLineThicknessInPixels);
                writer.Write(axisLineThicknessInPixels);
                writer.Write(onscreenValueBoxesMaxValue);
                #endregion
            }
            else if (LatestVersion >= SerializeVersion5)
            {
                #region
                currentSerializeVersion = LatestVersion;
                writer.Write(LatestVersion);
                // Same position as in the previous branch. The tooltip object receives the float
                // version so it can choose its own format.
                this.canvasTooltipInfo.Serialize(writer, currentSerializeVersion);
                writer.Write(zoomInOrOutStep);
                writer.Write(maximumZoomFactor);
                writer.Write(minimumZoomFactor);
                writer.Write(chamferDistance1);
                writer.Write(chamferDistance2);
                writer.Write((int)logoView);
                writer.Write(logoCbnLengthLargeLimit);
                writer.Write(filletRadius);
                writer.Write(offsettingGap);
                writer.Write(strokeGap);
                writer.Write(allowDeletion);
                writer.Write(allowSelection);
                writer.Write(allowEditing);
                writer.Write(selectionPixelDistance);
                writer.Write(hotspotPixelSize);
                writer.Write(editableHotspotColor);
                writer.Write(editingSelectedHotspotColor);
                writer.Write(selectionWindowBorderColorCrossesOrInsideShapes);
                writer.Write(selectionWindowBackgroundColorCrossesOrInsideShapes);
                writer.Write(selectionWindowBorderColorInsideShapes);
                writer.Write(selectionWindowBackgroundColorInsideShapes);

                writer.Write(actionGuidesAndTextColor);
                writer.Write(insertingShapeColor);
                writer.Write(editingShapeColor);
                writer.Write(axisColor);
                writer.Write(canvasBackgroundColor);
                writer.Write(nonEditableHotSpotColor);
                writer.Write(shapeHighlightingColor);
                writer.Write(highlightTheShapesSelecting);
                writer.Write(showOnscreenValueBoxes);
                writer.Write(showAxis);
                writer.Write(allowZoomByMouseWheel);
                writer.Write(allowPanByMouseWheelButton);
                writer.Write(nudgeDistanceInPixels);
                // The three values only this layout carries, in the position where Deserialize's
                // final branch reads them.
                writer.Write(nudgeDistanceInReal);
                writer.Write((int)nudgeMode);
                writer.Write(canvasZoomDirection);
                writer.Write((int)selectionMethod);

                writer.Write(defaultLineThicknessInPixels);
                writer.Write(axisLineThicknessInPixels);
                writer.Write(onscreenValueBoxesMaxValue);
                #endregion
            }

        }

        /// <summary>
        /// Raises EnvironmentChanged with this instance as sender and a new EventArgs. When nothing
        /// is subscribed the delegate is null and nothing happens. Each call raises the event, even
        /// when a setter stored a value equal to the old one.
        /// </summary>
        private void FireEnvironmentChanged()
        {
            if (EnvironmentChanged != null)
                EnvironmentChanged(this, new EventArgs());
        }

        /// <summary>
        /// Single notification for all settings. EventArgs carries no detail of which setting
        /// changed.
        /// </summary>
        public event EventHandler EnvironmentChanged;

        /// <summary>
        /// Stamp that Serialize writes. It also selects which write branch runs.
        /// </summary>
        private static int LatestVersion
        {
            get { return SerializeVersion5; }
        }

        /// <summary>
        /// fire environmentChanged event
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void canvasTooltipInfo_CanvasTooltipInfoChanged(object sender, EventArgs e)
        {
            // Subscribed in the constructor to the tooltip object created there, so tooltip
            // changes reach listeners of this class.
            this.FireEnvironmentChanged();
        }

        /// <summary>
        /// fire environmentChanged event
        /// </summary>
        private void rulerInfo_RulersChanged(object sender, EventArgs e)
        {
            // Forwards to FireEnvironmentChanged in the same way as the tooltip handler.
            this.FireEnvironmentChanged();
        }

        /// <summary>
        /// fire environmentChanged event
        /// </summary>
        private void gridInfo_GridChanged(object sender, EventArgs e)
        {
            // Forwards to FireEnvironmentChanged in the same way as the tooltip handler.
            this.FireEnvironmentChanged();
        }
        #endregion


    }
}
