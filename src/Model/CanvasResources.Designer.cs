namespace ZalmeFen.Controls.ControlCanvas.Model {
    // StronglyTypedResourceBuilder에서 자동으로 생성되었습니다.
    // 이 파일을 수정하려면 .ResX 파일을 편집한 다음 /str 옵션을 지정하여 ResGen을
    // 다시 실행하거나 VS 프로젝트를 빌드하십시오.
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "15.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public class CanvasResources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        internal CanvasResources() {
        }
        
        /// <summary>
        ///   이 클래스에서 사용하는 캐시된 ResourceManager 인스턴스를 반환합니다.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("ZalmeFen.Controls.ControlCanvas.Model.CanvasResources", typeof(CanvasResources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   이 강력한 형식의 리소스 클래스를 사용하여 모든 리소스 조회에 대한 현재 스레드의 CurrentUICulture
        ///   속성을 재정의합니다.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        public static string ArcCenterPointTooltip {
            get {
                return ResourceManager.GetString("ArcCenterPointTooltip", resourceCulture);
            }
        }
        
        public static string ArcEndPointTooltip {
            get {
                return ResourceManager.GetString("ArcEndPointTooltip", resourceCulture);
            }
        }
        
        public static string ArcRadiusTooltip {
            get {
                return ResourceManager.GetString("ArcRadiusTooltip", resourceCulture);
            }
        }
        
        public static string ArcSecondPointTooltip {
            get {
                return ResourceManager.GetString("ArcSecondPointTooltip", resourceCulture);
            }
        }
        
        public static string ArcStartAngleTooltip {
            get {
                return ResourceManager.GetString("ArcStartAngleTooltip", resourceCulture);
            }
        }
        
        public static string ArcStartPointTangentTooltip {
            get {
                return ResourceManager.GetString("ArcStartPointTangentTooltip", resourceCulture);
            }
        }
        
        public static string ArcStartPointTooltip {
            get {
                return ResourceManager.GetString("ArcStartPointTooltip", resourceCulture);
            }
        }
        
        public static string ArcSweepAngleTooltip {
            get {
                return ResourceManager.GetString("ArcSweepAngleTooltip", resourceCulture);
            }
        }
        
        public static string BezierPathEndControlPointOfBezierTooltip {
            get {
                return ResourceManager.GetString("BezierPathEndControlPointOfBezierTooltip", resourceCulture);
            }
        }
        
        public static string BezierPathEndPointOfNextBezierTooltip {
            get {
                return ResourceManager.GetString("BezierPathEndPointOfNextBezierTooltip", resourceCulture);
            }
        }
        
        public static string BezierPathFirstMinorControlPointOfBezierTooltip {
            get {
                return ResourceManager.GetString("BezierPathFirstMinorControlPointOfBezierTooltip", resourceCulture);
            }
        }
        
        public static string BezierPathSecondMinorControlPointOfBezierTooltip {
            get {
                return ResourceManager.GetString("BezierPathSecondMinorControlPointOfBezierTooltip", resourceCulture);
            }
        }
        
        public static string BezierPathStartPointTooltip {
            get {
                return ResourceManager.GetString("BezierPathStartPointTooltip", resourceCulture);
            }
        }
        
        public static string BreakingFirstPointTooltip {
            get {
                return ResourceManager.GetString("BreakingFirstPointTooltip", resourceCulture);
            }
        }
        
        public static string BreakingSecondPointTooltip {
            get {
                return ResourceManager.GetString("BreakingSecondPointTooltip", resourceCulture);
            }
        }
        
        public static string BreakingShapeSelectionTooltip {
            get {
                return ResourceManager.GetString("BreakingShapeSelectionTooltip", resourceCulture);
            }
        }
        
        public static string BridgingFirstShapeSelectionTooltip {
            get {
                return ResourceManager.GetString("BridgingFirstShapeSelectionTooltip", resourceCulture);
            }
        }
        
        public static string BridgingGapDistancePointTooltip {
            get {
                return ResourceManager.GetString("BridgingGapDistancePointTooltip", resourceCulture);
            }
        }
        
        public static string BridgingLengthStartTooltip {
            get {
                return ResourceManager.GetString("BridgingLengthStartTooltip", resourceCulture);
            }
        }
        
        public static string BridgingSecondShapeSelectionTooltip {
            get {
                return ResourceManager.GetString("BridgingSecondShapeSelectionTooltip", resourceCulture);
            }
        }
        
        public static string ChamferingDistanceTooltip {
            get {
                return ResourceManager.GetString("ChamferingDistanceTooltip", resourceCulture);
            }
        }
        
        public static string ChamferingFirstShapeSelectionTooltip {
            get {
                return ResourceManager.GetString("ChamferingFirstShapeSelectionTooltip", resourceCulture);
            }
        }
        
        public static string ChamferingPolylineShapeSelectionTooltip {
            get {
                return ResourceManager.GetString("ChamferingPolylineShapeSelectionTooltip", resourceCulture);
            }
        }
        
        public static string ChamferingSecondShapeSelectionTooltip {
            get {
                return ResourceManager.GetString("ChamferingSecondShapeSelectionTooltip", resourceCulture);
            }
        }
        
        public static string CircleCenterPointTooltip {
            get {
                return ResourceManager.GetString("CircleCenterPointTooltip", resourceCulture);
            }
        }
        
        public static string CircleDiameterFirstPointTooltip {
            get {
                return ResourceManager.GetString("CircleDiameterFirstPointTooltip", resourceCulture);
            }
        }
        
        public static string CircleDiameterSecondPointTooltip {
            get {
                return ResourceManager.GetString("CircleDiameterSecondPointTooltip", resourceCulture);
            }
        }
        
        public static string CircleDiameterTooltip {
            get {
                return ResourceManager.GetString("CircleDiameterTooltip", resourceCulture);
            }
        }
        
        public static string CircleFirstPointTooltip {
            get {
                return ResourceManager.GetString("CircleFirstPointTooltip", resourceCulture);
            }
        }
        
        public static string CircleFirstTangentShapeTooltip {
            get {
                return ResourceManager.GetString("CircleFirstTangentShapeTooltip", resourceCulture);
            }
        }
        
        public static string CircleRadiusTooltip {
            get {
                return ResourceManager.GetString("CircleRadiusTooltip", resourceCulture);
            }
        }
        
        public static string CircleSecondPointTooltip {
            get {
                return ResourceManager.GetString("CircleSecondPointTooltip", resourceCulture);
            }
        }
        
        public static string CircleSecondTangentShapeTooltip {
            get {
                return ResourceManager.GetString("CircleSecondTangentShapeTooltip", resourceCulture);
            }
        }
        
        public static string CircleThirdPointTooltip {
            get {
                return ResourceManager.GetString("CircleThirdPointTooltip", resourceCulture);
            }
        }
        
        public static string DotLocationTooltip {
            get {
                return ResourceManager.GetString("DotLocationTooltip", resourceCulture);
            }
        }
        
        public static string EllipseCenterPointTooltip {
            get {
                return ResourceManager.GetString("EllipseCenterPointTooltip", resourceCulture);
            }
        }
        
        public static string EllipseLengthAndAngleTooltip {
            get {
                return ResourceManager.GetString("EllipseLengthAndAngleTooltip", resourceCulture);
            }
        }
        
        public static string EllipseMajorAxisFirstPointTooltip {
            get {
                return ResourceManager.GetString("EllipseMajorAxisFirstPointTooltip", resourceCulture);
            }
        }
        
        public static string EllipseMajorAxisSecondPointTooltip {
            get {
                return ResourceManager.GetString("EllipseMajorAxisSecondPointTooltip", resourceCulture);
            }
        }
        
        public static string EllipseMinorAxisSecondPointTooltip {
            get {
                return ResourceManager.GetString("EllipseMinorAxisSecondPointTooltip", resourceCulture);
            }
        }
        
        public static string EllipticalArcCenterPointTooltip {
            get {
                return ResourceManager.GetString("EllipticalArcCenterPointTooltip", resourceCulture);
            }
        }
        
        public static string EllipticalArcMajorAxisFirstPointTooltip {
            get {
                return ResourceManager.GetString("EllipticalArcMajorAxisFirstPointTooltip", resourceCulture);
            }
        }
        
        public static string EllipticalArcMajorAxisSecondPointTooltip {
            get {
                return ResourceManager.GetString("EllipticalArcMajorAxisSecondPointTooltip", resourceCulture);
            }
        }
        
        public static string EllipticalArcMinorAxisSecondPointTooltip {
            get {
                return ResourceManager.GetString("EllipticalArcMinorAxisSecondPointTooltip", resourceCulture);
            }
        }
        
        public static string EllipticalArcStartAngleTooltip {
            get {
                return ResourceManager.GetString("EllipticalArcStartAngleTooltip", resourceCulture);
            }
        }
        
        public static string EllipticalArcSweepAngleTooltip {
            get {
                return ResourceManager.GetString("EllipticalArcSweepAngleTooltip", resourceCulture);
            }
        }
        
        public static string ExtendingShapeSelectTooltip {
            get {
                return ResourceManager.GetString("ExtendingShapeSelectTooltip", resourceCulture);
            }
        }
        
        public static string FilletingFirstShapeSelectionTooltip {
            get {
                return ResourceManager.GetString("FilletingFirstShapeSelectionTooltip", resourceCulture);
            }
        }
        
        public static string FilletingPolylineShapeSelectionTooltip {
            get {
                return ResourceManager.GetString("FilletingPolylineShapeSelectionTooltip", resourceCulture);
            }
        }
        
        public static string FilletingRadiusTooltip {
            get {
                return ResourceManager.GetString("FilletingRadiusTooltip", resourceCulture);
            }
        }
        
        public static string FilletingSecondShapeSelectionTooltip {
            get {
                return ResourceManager.GetString("FilletingSecondShapeSelectionTooltip", resourceCulture);
            }
        }
        
        public static string ImageFirstDiagonalPointTooltip {
            get {
                return ResourceManager.GetString("ImageFirstDiagonalPointTooltip", resourceCulture);
            }
        }
        
        public static string ImageSecondDiagonalPointTooltip {
            get {
                return ResourceManager.GetString("ImageSecondDiagonalPointTooltip", resourceCulture);
            }
        }
        
        public static string LaserSleepTooltip {
            get {
                return ResourceManager.GetString("LaserSleepTooltip", resourceCulture);
            }
        }
        
        public static string LengthMeasuringEndPointTooltip {
            get {
                return ResourceManager.GetString("LengthMeasuringEndPointTooltip", resourceCulture);
            }
        }
        
        public static string LengthMeasuringStartPointTooltip {
            get {
                return ResourceManager.GetString("LengthMeasuringStartPointTooltip", resourceCulture);
            }
        }
        
        public static string LineEndPointTooltip {
            get {
                return ResourceManager.GetString("LineEndPointTooltip", resourceCulture);
            }
        }
        
        public static string LineLengthAndAngleTooltip {
            get {
                return ResourceManager.GetString("LineLengthAndAngleTooltip", resourceCulture);
            }
        }
        
        public static string LineStartPointTooltip {
            get {
                return ResourceManager.GetString("LineStartPointTooltip", resourceCulture);
            }
        }
        
        public static string LogoFirstDiagonalPointTooltip {
            get {
                return ResourceManager.GetString("LogoFirstDiagonalPointTooltip", resourceCulture);
            }
        }
        
        public static string LogoSecondDiagonalPointTooltip {
            get {
                return ResourceManager.GetString("LogoSecondDiagonalPointTooltip", resourceCulture);
            }
        }
        
        public static string MirroringMirrorLineFirstPointTooltip {
            get {
                return ResourceManager.GetString("MirroringMirrorLineFirstPointTooltip", resourceCulture);
            }
        }
        
        public static string MirroringMirrorLineSecondPointTooltip {
            get {
                return ResourceManager.GetString("MirroringMirrorLineSecondPointTooltip", resourceCulture);
            }
        }
        
        public static string MirroringMirrorLineShapeSelectionTooltip {
            get {
                return ResourceManager.GetString("MirroringMirrorLineShapeSelectionTooltip", resourceCulture);
            }
        }
        
        public static string MovingEndPointTooltip {
            get {
                return ResourceManager.GetString("MovingEndPointTooltip", resourceCulture);
            }
        }
        
        public static string MovingStartPointTooltip {
            get {
                return ResourceManager.GetString("MovingStartPointTooltip", resourceCulture);
            }
        }
        
        public static string PastngBasePointTooltip {
            get {
                return ResourceManager.GetString("PastngBasePointTooltip", resourceCulture);
            }
        }
        
        public static string PathArcSubShapeEndPointTooltip {
            get {
                return ResourceManager.GetString("PathArcSubShapeEndPointTooltip", resourceCulture);
            }
        }
        
        public static string PathBezierSubShapeFirstMinorControlPointTooltip {
            get {
                return ResourceManager.GetString("PathBezierSubShapeFirstMinorControlPointTooltip", resourceCulture);
            }
        }
        
        public static string PathBezierSubShapeSecondMajorControlPointTooltip {
            get {
                return ResourceManager.GetString("PathBezierSubShapeSecondMajorControlPointTooltip", resourceCulture);
            }
        }
        
        public static string PathBezierSubShapeSecondMinorControlPointTooltip {
            get {
                return ResourceManager.GetString("PathBezierSubShapeSecondMinorControlPointTooltip", resourceCulture);
            }
        }
        
        public static string PathPolylineSubShapeNextNodeTooltip {
            get {
                return ResourceManager.GetString("PathPolylineSubShapeNextNodeTooltip", resourceCulture);
            }
        }
        
        public static string PathStartPointTooltip {
            get {
                return ResourceManager.GetString("PathStartPointTooltip", resourceCulture);
            }
        }
        
        public static string PathTextDirectionPointTooltip {
            get {
                return ResourceManager.GetString("PathTextDirectionPointTooltip", resourceCulture);
            }
        }
        
        public static string PathTextPathShapeTooltip {
            get {
                return ResourceManager.GetString("PathTextPathShapeTooltip", resourceCulture);
            }
        }
        
        public static string PathTextStartPointTooltip {
            get {
                return ResourceManager.GetString("PathTextStartPointTooltip", resourceCulture);
            }
        }
        
        public static string PolylineLengthAndAngleTooltip {
            get {
                return ResourceManager.GetString("PolylineLengthAndAngleTooltip", resourceCulture);
            }
        }
        
        public static string PolylineNextNodeTooltip {
            get {
                return ResourceManager.GetString("PolylineNextNodeTooltip", resourceCulture);
            }
        }
        
        public static string PolylineStartPointTooltip {
            get {
                return ResourceManager.GetString("PolylineStartPointTooltip", resourceCulture);
            }
        }
        
        public static string RectangleFirstDiagonalPointTooltip {
            get {
                return ResourceManager.GetString("RectangleFirstDiagonalPointTooltip", resourceCulture);
            }
        }
        
        public static string RectangleSecondDiagonalPointTooltip {
            get {
                return ResourceManager.GetString("RectangleSecondDiagonalPointTooltip", resourceCulture);
            }
        }
        
        public static string RotatingAngleTooltip {
            get {
                return ResourceManager.GetString("RotatingAngleTooltip", resourceCulture);
            }
        }
        
        public static string RotatingReferenceDirectionTooltip {
            get {
                return ResourceManager.GetString("RotatingReferenceDirectionTooltip", resourceCulture);
            }
        }
        
        public static string RotatingReferencePointTooltip {
            get {
                return ResourceManager.GetString("RotatingReferencePointTooltip", resourceCulture);
            }
        }
        
        public static string ScalingHotspotPositionTooltip {
            get {
                return ResourceManager.GetString("ScalingHotspotPositionTooltip", resourceCulture);
            }
        }
        
        public static string ScalingLengthEndPointTooltip {
            get {
                return ResourceManager.GetString("ScalingLengthEndPointTooltip", resourceCulture);
            }
        }
        
        public static string ScalingLengthStartPointTooltip {
            get {
                return ResourceManager.GetString("ScalingLengthStartPointTooltip", resourceCulture);
            }
        }
        
        public static string ScalingRectangleFirstPointTooltip {
            get {
                return ResourceManager.GetString("ScalingRectangleFirstPointTooltip", resourceCulture);
            }
        }
        
        public static string ScalingRectangleSecondPointTooltip {
            get {
                return ResourceManager.GetString("ScalingRectangleSecondPointTooltip", resourceCulture);
            }
        }
        
        public static string SimpleTextInsertPointTooltip {
            get {
                return ResourceManager.GetString("SimpleTextInsertPointTooltip", resourceCulture);
            }
        }
        
        public static string SimplifyPolylinesSegmentAddBrushTooltip {
            get {
                return ResourceManager.GetString("SimplifyPolylinesSegmentAddBrushTooltip", resourceCulture);
            }
        }
        
        public static string SimplifyPolylinesSegmentRemoveBrushTooltip {
            get {
                return ResourceManager.GetString("SimplifyPolylinesSegmentRemoveBrushTooltip", resourceCulture);
            }
        }
        
        public static string SymmetricPolygonCenterPointTooltip {
            get {
                return ResourceManager.GetString("SymmetricPolygonCenterPointTooltip", resourceCulture);
            }
        }
        
        public static string SymmetricPolygonRadiusTooltip {
            get {
                return ResourceManager.GetString("SymmetricPolygonRadiusTooltip", resourceCulture);
            }
        }
        
        public static string TextFirstDiagonalPointTooltip {
            get {
                return ResourceManager.GetString("TextFirstDiagonalPointTooltip", resourceCulture);
            }
        }
        
        public static string TextSecondDiagonalPointTooltip {
            get {
                return ResourceManager.GetString("TextSecondDiagonalPointTooltip", resourceCulture);
            }
        }
        
        public static string TrimmingFencePointTooltip {
            get {
                return ResourceManager.GetString("TrimmingFencePointTooltip", resourceCulture);
            }
        }
        
        public static string TrimmingShapeSelectTooltip {
            get {
                return ResourceManager.GetString("TrimmingShapeSelectTooltip", resourceCulture);
            }
        }
        
        public static string WaitForIOTooltip {
            get {
                return ResourceManager.GetString("WaitForIOTooltip", resourceCulture);
            }
        }
        
        public static string WriteDigitalTooltip {
            get {
                return ResourceManager.GetString("WriteDigitalTooltip", resourceCulture);
            }
        }
    }
}
