/*
 * Static helpers that sort or test shapes against a shape document. They remove or detect shapes
 * that are modify-locked, hidden or non-selectable, either by their own ShapeFlag or by the
 * LayerFlag of their layer. They also drop hatches and path texts whose Associativity is set, and
 * flag elliptical arcs whose sweep exceeds one full turn. Every layer test follows the same path:
 * a ShapeCompositeIndexSearcher over the document finds the shape's CompositeIndex, and its
 * LayerIndex selects the LayerList entry whose LayerFlag is tested. Shape flags are always tested
 * before that lookup. A separate helper checks whether the clipboard offers a fixed custom format.
 */
using System;
using System.Collections.Generic;
using Gsi.Framework.Shapes;
using Gsi.Framework.Algorithms;
using ZalmeFen.Controls.ControlCanvas.Interface;
using Gsi.Framework.Factory;

namespace ZalmeFen.Controls.ControlCanvas.Model
{
    /// <summary>
    /// CanvasUtil 클래스는 IActionReceiver의 Helper 성격의 기능을 수행한다.
    /// </summary>
    public sealed class CanvasUtil
    {
        /// <summary>
        /// The private constructor blocks instantiation; every member shown is static and is called
        /// through the class name.
        /// </summary>
        private CanvasUtil()
        {
        }

        /// <summary>
        /// 잠금형상을 필터링하여 리스트로 리턴한다. 
        /// </summary>
        /// <param name="shapeList">ShapeList</param>
        /// <param name="actReceiver">실행자 인터페이스</param>
        /// <returns>잠겨있지 않은 Shape에 대한 List</returns>
        public static IList<GsiShape> FilterLockedShapes(IEnumerable<GsiShape> shapeList,
            IActionReceiver actReceiver)
        {
            // The result keeps input order and holds only shapes that pass both the shape lock
            // test and the layer lock test; an empty input gives an empty list.
            PagedList<GsiShape> unlockedShapes = new PagedList<GsiShape>();

            // One searcher is built per call and reused for every shape in the loop.
            ShapeCompositeIndexSearcher indexSearcher = new ShapeCompositeIndexSearcher(
                actReceiver.Document);

            foreach (GsiShape shape in shapeList)
            {
                // This bitwise test is true only when the ModifyLock bit is set, whatever other
                // bits are present. A shape locked by its own flag is skipped without any layer
                // lookup, so it never triggers the exception below.
                if ((shape.ShapeFlag & GsiShapeFlag.ModifyLock) != GsiShapeFlag.ModifyLock)
                {
                    CompositeIndex ci = indexSearcher.FindShapeIndex(shape);
                    // An unlocked shape that is not found in the document aborts the whole call
                    // with ArgumentException; no partial list is returned.
                    if (ci == null)
                    {
                        throw new ArgumentException(
                            "Some shapes on shapeList cannot find in the ShapeDocumnet");
                    }

                    // The layer's ModifyLock bit also excludes the shape, so an unlocked shape on
                    // a locked layer is dropped.
                    if ((actReceiver.Document.LayerList[ci.LayerIndex].LayerFlag &
                        GsiLayerFlag.ModifyLock) != GsiLayerFlag.ModifyLock)
                        unlockedShapes.Add(shape);
                }
            }

            return unlockedShapes;
        }

        /// <summary>
        /// List내에 잠금상태의 형상이 있는가를 판단한다. 
        /// </summary>
        /// <param name="shapeList">ShapeList</param>
        /// <param name="actReceiver">실행자 인터페이스</param>
        /// <returns>잠겨있으면 true</returns>
        public static bool IsLockedShapeInShapeList(IEnumerable<GsiShape> shapeList,
            IActionReceiver actReceiver)
        {
            // This value stays false and is returned only after every shape has passed, which
            // includes an empty list; any locked shape returns true early.
            bool isLockedSatisfied = false;

            ShapeCompositeIndexSearcher indexSearcher =
                new ShapeCompositeIndexSearcher(actReceiver.Document);

            foreach (GsiShape shape in shapeList)
            {
                // The shape-level lock returns before the index lookup, so a locked shape is
                // reported even if it is absent from the document.
                if ((shape.ShapeFlag & GsiShapeFlag.ModifyLock) == GsiShapeFlag.ModifyLock)
                    return true;

                // Order matters for a shape missing from the document. With [unlocked-missing,
                // locked] the call throws; with [locked, unlocked-missing] it returns true before
                // reaching the missing shape.
                CompositeIndex ci = indexSearcher.FindShapeIndex(shape);
                if (ci == null)
                {
                    throw new ArgumentException(
                        "Some shapes on shapeList cannot find in the ShapeDocumnet");
                }
                // A shape that is unlocked itself still counts as locked when its layer has the
                // ModifyLock bit.
                if ((actReceiver.Document.LayerList[ci.LayerIndex].LayerFlag &
                    GsiLayerFlag.ModifyLock) == GsiLayerFlag.ModifyLock) return true;
            }

            return isLockedSatisfied;
        }

        /// <summary>
        /// List내에 잠금상태의 형상이 있는가를 판단한다.
        /// </summary>
        /// <param name="shapeList">ShapeList</param>
        /// <param name="shapeDocument">도면</param>
        /// <returns>잠겨있으면 true</returns>
        public static bool IsLockedShapeInShapeList(IEnumerable<GsiShape> shapeList,
            ShapeDocument shapeDocument)
        {
            // Same logic as the IActionReceiver overload, but it reads layers from the given
            // shapeDocument instead of actReceiver.Document.
            bool isLockedSatisfied = false;

            ShapeCompositeIndexSearcher indexSearcher = new ShapeCompositeIndexSearcher(
                shapeDocument);

            foreach (GsiShape shape in shapeList)
            {
                if ((shape.ShapeFlag & GsiShapeFlag.ModifyLock) == GsiShapeFlag.ModifyLock)
                    return true;

                CompositeIndex ci = indexSearcher.FindShapeIndex(shape);
                if (ci == null)
                {
                    throw new ArgumentException(
                        "Some shapes on shapeList cannot find in the ShapeDocumnet");
                }
                if ((shapeDocument.LayerList[ci.LayerIndex].LayerFlag &
                    GsiLayerFlag.ModifyLock) == GsiLayerFlag.ModifyLock) return true;
            }

            return isLockedSatisfied;
        }

        /// <summary>
        /// Associativity Setting이 되어 있지 않은 Hatch 만을 List에 포함시킨다.
        /// </summary>
        /// <param name="shapeList">대상 Shape List</param>
        /// <returns>Associativity Setting이 되어 있지 않은 Hatch 만을 List에 포함시킨다.</returns>
        public static IList<GsiShape> FilterAssociatedHatch(IList<GsiShape> shapeList)
        {
            // Shapes that are not hatches always pass; a hatch passes only when Associativity is
            // false. Example: [line, associative hatch, plain hatch] gives [line, plain hatch].
            PagedList<GsiShape> result = new PagedList<GsiShape>();

            foreach (GsiShape shape in shapeList)
            {
                if (shape.ShapeType == GsiShapeType.Hatch)
                {
                    // The cast depends on ShapeType matching the runtime class; a shape reporting
                    // Hatch that is not a GsiHatch throws InvalidCastException here.
                    GsiHatch hatch = (GsiHatch)shape;
                    if (!hatch.Associativity) result.Add(hatch);
                }
                else
                {
                    result.Add(shape);
                }
            }

            return result;
        }

        /// <summary>
        /// Associativity Setting이 되어 있지 않은 Hatch 와 PathText 만을 List에 포함시킨다.
        /// </summary>
        /// <param name="shapeList">대상 Shape List</param>
        /// <returns>Associativity Setting이 되어 있지 않은 Hatch 와 PathText 만을 List에 포함시킨다.</returns>
        public static IList<GsiShape> FilterAssociatedHatchAndPathText(IEnumerable<GsiShape> shapeList)
        {
            // Both filters run in one pass: an associative PathText and an associative Hatch are
            // both dropped, and every other shape is kept in input order.
            PagedList<GsiShape> result = new PagedList<GsiShape>();

            foreach (GsiShape shape in shapeList)
            {
                if (shape.ShapeType == GsiShapeType.PathText)
                {
                    GsiPathText pathText = (GsiPathText)shape;
                    if (!pathText.Associativity) result.Add(pathText);
                }
                else if (shape.ShapeType == GsiShapeType.Hatch)
                {
                    GsiHatch hatch = (GsiHatch)shape;
                    if (!hatch.Associativity) result.Add(hatch);
                }
                else
                {
                    result.Add(shape);
                }
            }

            return result;
        }

        /// <summary>
        /// Associativity Setting이 되어 있지 않은 PathText 만을 List에 포함시킨다.
        /// </summary>
        /// <param name="shapeList">대상 Shape List</param>
        /// <returns>Associativity Setting이 되어 있지 않은 PathText 만을 List에 포함시킨다.</returns>
        public static IList<GsiShape> FilterAssociatedPathText(IList<GsiShape> shapeList)
        {
            // Only PathText is filtered here; a hatch passes whatever its Associativity.
            PagedList<GsiShape> result = new PagedList<GsiShape>();

            foreach (GsiShape shape in shapeList)
            {
                if (shape.ShapeType == GsiShapeType.PathText)
                {
                    GsiPathText pathText = (GsiPathText)shape;
                    if (!pathText.Associativity) result.Add(pathText);
                }
                else
                {
                    result.Add(shape);
                }
            }

            return result;
        }

        /// <summary>
        /// 잠금상태나 숨김상태인 형상이 List에 있는지를 판단한다. 
        /// </summary>
        /// <param name="shapeList">ShapeList</param>
        /// <param name="actReceiver">실행자 인터페이스</param>
        /// <returns>잠겨있으면 true</returns>
        public static bool IsLockedOrHiddenShapeInShapeList(IEnumerable<GsiShape> shapeList,
           IActionReceiver actReceiver)
        {
            // Returns true for the first shape that is locked or hidden itself or lies on a locked
            // or hidden layer; false is returned only after all shapes pass.
            bool isLockedSatisfied = false;

            ShapeCompositeIndexSearcher indexSearcher =
                new ShapeCompositeIndexSearcher(actReceiver.Document);

            foreach (GsiShape shape in shapeList)
            {
                // Either bit on the shape is enough, and the layer is then not consulted.
                if ((shape.ShapeFlag & GsiShapeFlag.ModifyLock) == GsiShapeFlag.ModifyLock ||
                    (shape.ShapeFlag & GsiShapeFlag.Hidden) == GsiShapeFlag.Hidden)
                    return true;

                CompositeIndex ci = indexSearcher.FindShapeIndex(shape);
                if (ci == null)
                {
                    // As in the lock-only check, an unlisted shape throws unless an earlier shape
                    // already returned true.
                    throw new ArgumentException(
                        "Some shapes on shapeList cannot find in the ShapeDocumnet");
                }
                // Both bits are read from the same LayerList entry; either one makes the result
                // true.
                if ((actReceiver.Document.LayerList[ci.LayerIndex].LayerFlag &
                    GsiLayerFlag.ModifyLock) == GsiLayerFlag.ModifyLock ||
                    (actReceiver.Document.LayerList[ci.LayerIndex].LayerFlag &
                    GsiLayerFlag.Hidden) == GsiLayerFlag.Hidden) return true;
            }

            return isLockedSatisfied;
        }

        /// <summary>
        /// 잠금상태나 숨김상태인 형상이 List에 있는지를 판단한다.
        /// 지원하지 않는 형상이 포함되어있는지를 판단한다.
        /// </summary>
        /// <param name="shapeList">ShapeList</param>
        /// <param name="actReceiver">실행자 인터페이스</param>
        /// <returns>잠겨있으면 true</returns>
        public static bool IsLockedOrHiddenOrNotSupportForModificationShapeInShapeList(IEnumerable<GsiShape> shapeList, IActionReceiver actReceiver)
        {
            // The lock and hidden check runs first and can throw ArgumentException for a shape
            // missing from the document before the support check is reached. Each check enumerates
            // shapeList, so the sequence may be read twice.
            bool res = IsLockedOrHiddenShapeInShapeList(shapeList, actReceiver);

            if (res)
                return res;

            res = IsNotSupportForModificationShapeInShapeList(shapeList);

            return res;
        }

        /// <summary>
        /// 지원하지 않는 형상이 포함되어있는지를 판단한다.
        /// </summary>
        public static bool IsNotSupportForModificationShapeInShapeList(IEnumerable<GsiShape> shapeList)
        {
            bool res = false;

            foreach (GsiShape shape in shapeList)
            {
                // Stops at the first unsupported shape; an empty list gives false.
                if (IsNotSupportedShape(shape))
                    return true;
            }

            return res;
        }

        /// <summary>
        /// 지원하지 않는 형상인지의 확인
        /// </summary>
        private static bool IsNotSupportedShape(GsiShape shape)
        {
            bool res = false;
            // Only GsiEllipticalArc instances can be unsupported. Any other shape, and a null
            // shape, fails the as-cast and yields false.
            GsiEllipticalArc arc = shape as GsiEllipticalArc;
            if (arc != null)
            {
                // halfCircularine holds 2π, about 6.2832, which is one full turn in radians.
                float halfCircularine = ((float)Math.PI) * 2f;
                // A sweep beyond one full turn in either direction is unsupported, while exactly
                // ±2π, the value used for a full circle, is allowed. Example: SweepAngle 7.0 is
                // rejected; 6.2832 and -6.2832 pass.
                if (arc.SweepAngle < -halfCircularine || arc.SweepAngle > halfCircularine)
                {
                    res = true;
                }
            }

            return res;
        }

        /// <summary>
        /// 지원하지 않는 형상 필터링
        /// </summary>
        public static IList<GsiShape> FilterNotSupportedShapes(IEnumerable<GsiShape> shapeList)
        {
            // Keeps every shape that IsNotSupportedShape accepts, in input order; shapes that are
            // not arcs always stay.
            PagedList<GsiShape> supportedShapes = new PagedList<GsiShape>();

            foreach (GsiShape shape in shapeList)
            {
                if (!IsNotSupportedShape(shape))
                {
                    supportedShapes.Add(shape);
                }
            }

            return supportedShapes;
        }

        /// <summary>
        /// 잠금상태가 아니면서 잠긴상태가 아닌 레이어에 있는 형상들만 추림
        /// </summary>
        public static IList<GsiShape> GetShapesNotLockedOrNotInLockedLayers(IEnumerable<GsiShape> shapes, ShapeDocument shapeDocument)
        {
            PagedList<GsiShape> validShapes = new PagedList<GsiShape>();
            // Unlike FilterLockedShapes, a shape the searcher cannot find is silently left out
            // here instead of raising ArgumentException.
            ShapeCompositeIndexSearcher indexSearcher = new ShapeCompositeIndexSearcher(shapeDocument);

            foreach (GsiShape shape in shapes)
            {
                // A shape with its own ModifyLock bit is dropped before any lookup.
                if ((shape.ShapeFlag & GsiShapeFlag.ModifyLock) != GsiShapeFlag.ModifyLock)
                {
                    var index = indexSearcher.FindShapeIndex(shape);
                    if (index != null)
                    {
                        var layerIndex = index.LayerIndex;
                        // An unlocked shape is kept only if its layer is also not modify-locked.
                        if ((shapeDocument.LayerList[layerIndex].LayerFlag & GsiLayerFlag.ModifyLock) != GsiLayerFlag.ModifyLock)
                        {
                            validShapes.Add(shape);
                        }
                    }
                }
            }

            return validShapes;
        }

        /// <summary>
        /// 도형이 잠금상태나 잠긴상태인 레이어에 포함된 도형인지 판단
        /// </summary>
        public static bool IsShapeIsLockedOrInLockedLayer(GsiShape shape, ShapeDocument shapeDocument)
        {
            // A shape locked by its own flag returns true at once, without building a searcher.
            if ((shape.ShapeFlag & GsiShapeFlag.ModifyLock) != GsiShapeFlag.ModifyLock)
            {
                bool isLockedSatisfied = false;

                // A new searcher is built on each call. The overload taking a
                // ShapeCompositeIndexSearcher lets a caller that tests many shapes reuse a single
                // one.
                ShapeCompositeIndexSearcher indexSearcher = new ShapeCompositeIndexSearcher(shapeDocument);

                var index = indexSearcher.FindShapeIndex(shape);
                // A shape not found in the document counts as not locked and yields false.
                if (index != null)
                {
                    var layerIndex = index.LayerIndex;
                    if ((shapeDocument.LayerList[layerIndex].LayerFlag & GsiLayerFlag.ModifyLock) == GsiLayerFlag.ModifyLock)
                    {
                        isLockedSatisfied = true;
                    }
                }

                return isLockedSatisfied;
            }
            else
            {
                return true;
            }
        }

        /// <summary>
        /// 도형이 잠금상태나 잠긴상태인 레이어에 포함된 도형인지 판단
        /// </summary>
        public static bool IsShapeIsLockedOrInLockedLayer(GsiShape shape, ShapeDocument shapeDocument, ShapeCompositeIndexSearcher compositeSearcher)
        {
            if ((shape.ShapeFlag & GsiShapeFlag.ModifyLock) != GsiShapeFlag.ModifyLock)
            {
                bool isLockedSatisfied = false;
                // The caller's searcher must be built over the same shapeDocument whose LayerList
                // is indexed below, or LayerIndex may select the wrong layer.
                var index = compositeSearcher.FindShapeIndex(shape);
                if (index != null)
                {
                    var layerIndex = index.LayerIndex;
                    if ((shapeDocument.LayerList[layerIndex].LayerFlag & GsiLayerFlag.ModifyLock) == GsiLayerFlag.ModifyLock)
                    {
                        isLockedSatisfied = true;
                    }
                }

                return isLockedSatisfied;
            }
            else
            {
                return true;
            }
        }

        /// <summary>
        /// 도형이 선택되지 않거나 선택되지 않는 레이어에 포함된 도형인지 판단
        /// </summary>
        public static bool IsShapeIsNonSelectableOrInNonSelectableLayer(GsiShape shape, ShapeDocument shapeDocument)
        {
            // Same pattern as the lock check, using the NonSelectable bits. The shape's own flag
            // returns true first, and otherwise the layer decides.
            if ((shape.ShapeFlag & GsiShapeFlag.NonSelectable) != GsiShapeFlag.NonSelectable)
            {
                bool nonSelectableSatisfied = false;

                ShapeCompositeIndexSearcher indexSearcher = new ShapeCompositeIndexSearcher(shapeDocument);

                // A shape missing from the document is treated as selectable and returns false.
                var index = indexSearcher.FindShapeIndex(shape);
                if (index != null)
                {
                    var layerIndex = index.LayerIndex;
                    if ((shapeDocument.LayerList[layerIndex].LayerFlag & GsiLayerFlag.NonSelectable) == GsiLayerFlag.NonSelectable)
                    {
                        nonSelectableSatisfied = true;
                    }
                }

                return nonSelectableSatisfied;
            }
            else
            {
                return true;
            }
        }

        /// <summary>
        /// 도형이 선택되지 않거나 선택되지 않는 레이어에 포함된 도형인지 판단
        /// </summary>
        public static bool IsShapeIsNonSelectableOrInNonSelectableLayer(GsiShape shape,
            ShapeDocument shapeDocument, ShapeCompositeIndexSearcher compositeSearcher)
        {
            if ((shape.ShapeFlag & GsiShapeFlag.NonSelectable) != GsiShapeFlag.NonSelectable)
            {
                bool nonSelectableSatisfied = false;

                // This overload reuses the supplied searcher instead of creating one per call.
                var index = compositeSearcher.FindShapeIndex(shape);
                if (index != null)
                {
                    var layerIndex = index.LayerIndex;
                    if ((shapeDocument.LayerList[layerIndex].LayerFlag & GsiLayerFlag.NonSelectable) == GsiLayerFlag.NonSelectable)
                    {
                        nonSelectableSatisfied = true;
                    }
                }

                return nonSelectableSatisfied;
            }
            else
            {
                return true;
            }
        }

        /// <summary>
        /// Returns true when the shape or its layer has the Hidden bit; a shape that the supplied
        /// searcher cannot find counts as not hidden.
        /// </summary>
        public static bool IsShapeIsHiddenOrInHiddenLayer(GsiShape shape,
            ShapeDocument shapeDocument, ShapeCompositeIndexSearcher compositeSearcher)
        {
            if ((shape.ShapeFlag & GsiShapeFlag.Hidden) != GsiShapeFlag.Hidden)
            {
                bool isHidden = false;

                var index = compositeSearcher.FindShapeIndex(shape);
                if (index != null)
                {
                    var layerIndex = index.LayerIndex;
                    if ((shapeDocument.LayerList[layerIndex].LayerFlag & GsiLayerFlag.Hidden) == GsiLayerFlag.Hidden)
                    {
                        isHidden = true;
                    }
                }

                return isHidden;
            }
            else
            {
                return true;
            }
        }

        /// <summary>
        /// 도형이 보이지 않거나 보이지 않는 도형이거나 선택되지 않거나 선택되지 않는 레이어에 포함된 도형인지 판단
        /// </summary>
        /// <param name="shape">대상 도형</param>
        /// <param name="layer">도형이 속한 레이어</param>
        public static bool IsShapeIsHiddenOrNonSelectableOrInHiddenLayerOrInNonSelectableLayer(GsiShape shape,
            GsiLayer layer)
        {
            // The layer is passed in directly, so no searcher or document lookup takes place; the
            // caller must pass the layer that actually holds the shape.
            if ((shape.ShapeFlag & GsiShapeFlag.Hidden) == GsiShapeFlag.Hidden
                || (shape.ShapeFlag & GsiShapeFlag.NonSelectable) == GsiShapeFlag.NonSelectable)
            {
                return true;
            }
            else
            {
                bool hiddenSatisfied = false;
                bool nonSelectableSatisfied = false;

                if ((layer.LayerFlag & GsiLayerFlag.Hidden) == GsiLayerFlag.Hidden)
                {
                    hiddenSatisfied = true;
                }

                if ((layer.LayerFlag & GsiLayerFlag.NonSelectable) == GsiLayerFlag.NonSelectable)
                {
                    nonSelectableSatisfied = true;
                }

                // Non-short-circuit OR on two bools: true if the layer is hidden, non-selectable
                // or both.
                return hiddenSatisfied | nonSelectableSatisfied;
            }
        }

        /// <summary>
        /// 클립보드에서 도형 붙여넣기가 가능한지 확인한다.
        /// </summary>
        public static bool IsShapesAvailableToPasteOnCanvas()
        {
            bool available = false;

            // Clipboard.GetDataObject needs a single-threaded apartment thread in Windows Forms.
            // It can return null when the clipboard is empty, which is why null is checked before
            // GetDataPresent.
            System.Windows.Forms.IDataObject iData = System.Windows.Forms.Clipboard.GetDataObject();

            // Only the custom format name counts; plain text or images on the clipboard leave
            // available false.
            if (iData != null && iData.GetDataPresent("GSICAD"))
            {
                available = true;
            }

            return available;
        }
        
        /// <summary>
        /// 도형이 잠금상태나 숨김상태이거나 
        /// 잠긴상태나 숨김상태인 레이어에 포함된 도형인지 판단
        /// </summary>
        public static bool IsShapeIsLockedOrInLockedLayerOrHiddenOrInHiddenLayer(GsiShape shape,
            ShapeDocument shapeDocument)
        {
            // Either the lock bit or the hidden bit on the shape gives true at once; only
            // otherwise is the layer looked up.
            if ((shape.ShapeFlag & GsiShapeFlag.ModifyLock) != GsiShapeFlag.ModifyLock &&
                (shape.ShapeFlag & GsiShapeFlag.Hidden) != GsiShapeFlag.Hidden)
            {
                bool isLockedSatisfied = false;

                ShapeCompositeIndexSearcher indexSearcher = new ShapeCompositeIndexSearcher(
                    shapeDocument);

                var index = indexSearcher.FindShapeIndex(shape);
                if (index != null)
                {
                    var layerIndex = index.LayerIndex;
                    // Both bits are tested on the shape's own LayerList entry; a shape missing
                    // from the document returns false.
                    if ((shapeDocument.LayerList[layerIndex].LayerFlag & GsiLayerFlag.ModifyLock) == GsiLayerFlag.ModifyLock
                        || (shapeDocument.LayerList[layerIndex].LayerFlag & GsiLayerFlag.Hidden) == GsiLayerFlag.Hidden)
                    {
                        isLockedSatisfied = true;
                    }
                }

                return isLockedSatisfied;
            }
            else
            {
                return true;
            }
        }

        /// <summary>
        /// 도형이 잠금상태나 숨김상태이거나 
        /// 잠긴상태나 숨김상태인 레이어에 포함된 도형이거나 
        /// 수정 기능이 지원되지 않는 도형인지 판단
        /// </summary>
        public static bool IsShapeIsLockedOrInLockedLayerOrHiddenOrInHiddenLayerNotSupportForModification(GsiShape shape,
            ShapeDocument shapeDocument)
        {
            bool res = false;

            // Same lock and hidden test as the method above, but it stores the result in res so
            // the support check can follow.
            if ((shape.ShapeFlag & GsiShapeFlag.ModifyLock) != GsiShapeFlag.ModifyLock &&
                (shape.ShapeFlag & GsiShapeFlag.Hidden) != GsiShapeFlag.Hidden)
            {
                ShapeCompositeIndexSearcher indexSearcher = new ShapeCompositeIndexSearcher(
                    shapeDocument);

                var index = indexSearcher.FindShapeIndex(shape);
                // Unlike the list variants, a shape missing from the document does not throw; res
                // stays false and control falls through to the support check.
                if (index != null)
                {
                    var layerIndex = index.LayerIndex;
                    if ((shapeDocument.LayerList[layerIndex].LayerFlag & GsiLayerFlag.ModifyLock) == GsiLayerFlag.ModifyLock
                        || (shapeDocument.LayerList[layerIndex].LayerFlag & GsiLayerFlag.Hidden) == GsiLayerFlag.Hidden)
                    {
                        res = true;
                    }
                }
            }
            else
            {
                res = true;
            }

            // The support check runs only when no lock or hidden bit matched. Example: a locked
            // arc with a 7.0 sweep returns true from the flag branch without reaching
            // IsNotSupportedShape.
            if (res)
                return res;
            else
                return IsNotSupportedShape(shape);
        }
    }
}
