using System;
using Animation2;
using App;
using ni.game.based;
using UnityEngine;

namespace ni.ui.alignment
{
    /// <summary>
    /// Positions one layout element against another. The static instances are the only anchors; the
    /// constructor is private and createAnchor hands back these shared objects. Coordinates grow
    /// right in x and up in y: an element's absolute x is its left edge and its absolute y is its
    /// top edge.
    /// </summary>
    public sealed class Anchor
    {
        #region STATIC INSTANCES

        /// <summary>
        /// An anchor picks which point of the moved element lands on the target point. A null
        /// corrector adds 0 on that axis, so LEFT_TOP leaves the left-top corner on the target.
        /// </summary>
        public static readonly Anchor TOP = new Anchor(correctByHalfWidth, null,
            AnchorType.ct);
        public static readonly Anchor RIGHT_TOP = new Anchor(correctByWidth, null,
            AnchorType.rt);

        /// <summary>
        /// On x, correctors subtract width to move the reference point rightwards. On y, correctors
        /// add height because y grows upward, so raising the top edge by the height puts the bottom
        /// edge on the target.
        /// </summary>
        public static readonly Anchor RIGHT = new Anchor(correctByWidth, correctByHalfHeight,
            AnchorType.rc);
        public static readonly Anchor RIGHT_BOTTOM = new Anchor(correctByWidth, correctByHeight,
            AnchorType.rb);
        public static readonly Anchor BOTTOM = new Anchor(correctByHalfWidth, correctByHeight,
            AnchorType.cb);

        public static readonly Anchor LEFT_BOTTOM = new Anchor(null, correctByHeight,
            AnchorType.lb);
        public static readonly Anchor LEFT = new Anchor(null, correctByHalfHeight,
            AnchorType.lc);
        public static readonly Anchor LEFT_TOP = new Anchor(null, null,
            AnchorType.lt);

        public static readonly Anchor CENTER = new Anchor(correctByHalfWidth, correctByHalfHeight,
            AnchorType.cc);
        
        #endregion

        #region INSTANCE
        
        /// <summary>
        /// Returns the shift, in the same units as the holder's size, that turns a target point
        /// into the absolute x or y of the moved element.
        /// </summary>
        private delegate float CorrectorDelegate(AlignmentHolder alignmentHolder);

        private readonly AnchorType anchorType;
        private readonly CorrectorDelegate xCorrector;
        private readonly CorrectorDelegate yCorrector;

        /// <summary>
        /// Anchor enum
        /// </summary>
        public AnchorType AnchorType
        {
            get { return anchorType; }
        }
        
        /// <summary>
        /// Returns anchor type
        /// </summary>
        public override string ToString()
        {
            return anchorType.ToString();
        }

        private Anchor(CorrectorDelegate xCorrector, CorrectorDelegate yCorrector, AnchorType anchorType)
        {
            this.xCorrector = xCorrector;
            this.yCorrector = yCorrector;
            this.anchorType = anchorType;
        }

        /// <summary>
        /// Uses the size of the element being moved, not the reference element.
        /// </summary>
        private float getOffsetX(AlignmentHolder alignmentHolder)
        {
            if (this.xCorrector != null) return this.xCorrector.Invoke(alignmentHolder);
            return 0;
        }

        private float getOffsetY(AlignmentHolder alignmentHolder)
        {
            if (this.yCorrector != null) return this.yCorrector.Invoke(alignmentHolder);
            return 0;
        }
        
        #endregion

        
        #region STATIC METHODS
        
        /// <summary>
        /// Like names of anchors, ex. lt
        /// </summary>
        private static AnchorType getAnchorType(string anchorName)
        {
            // Enum.TryParse also accepts numeric strings that match no member. IsDefined rejects
            // those, so only real names get through.
            AnchorType anchorType;
            if (Enum.TryParse(anchorName, out anchorType)
                && Enum.IsDefined(typeof(AnchorType), anchorType)) return anchorType;
            // Empty, null or unknown names end here, as do names whose case does not match (this
            // TryParse overload is case-sensitive).
            return AnchorType.error;
        }

        /// <summary>
        /// Like names of anchors, ex. lt
        /// </summary>
        public static Anchor createAnchor(string anchorName)
        {
            // Names are the AnchorType member names, the same text ToString writes. Saving with
            // ToString and reading back with this method returns the same instance.
            switch (getAnchorType(anchorName))
            {
                case AnchorType.error:
                    // The null-conditional skips logging when no logger is returned, but the
                    // fallback to LEFT_TOP still happens.
                    GameContext.GetLogger(LogLevel.error)?.Log(
                        "red",
                        $"Unknown anchor name: {anchorName}, defaulting to LT");
                    return LEFT_TOP;
                case AnchorType.ct: return TOP;
                case AnchorType.rt: return RIGHT_TOP;
                case AnchorType.rc: return RIGHT;
                case AnchorType.rb: return RIGHT_BOTTOM;
                case AnchorType.cb: return BOTTOM;
                case AnchorType.lb: return LEFT_BOTTOM;
                case AnchorType.lc: return LEFT;
                case AnchorType.lt: return LEFT_TOP;
                case AnchorType.cc: return CENTER;
                // Reached only if AnchorType gains a member that is not mapped here.
                default: throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Example: width 50 gives -50, which moves the left edge so the right edge lands on the
        /// target x.
        /// </summary>
        private static float correctByWidth(AlignmentHolder alignmentHolder)
        {
            return -alignmentHolder.getWidthCalcVar().asFloat();
        }

        /// <summary>
        /// Example: width 50 gives -25, so the horizontal centre lands on the target x.
        /// </summary>
        private static float correctByHalfWidth(AlignmentHolder alignmentHolder)
        {
            return -alignmentHolder.getWidthCalcVar().asFloat() / 2;
        }

        private static float correctByHeight(AlignmentHolder alignmentHolder)
        {
            // Example: height 40 gives +40, so the top is 40 above the target y and the bottom
            // lands on it.
            return alignmentHolder.getHeightCalcVar().asFloat();
        }

        private static float correctByHalfHeight(AlignmentHolder alignmentHolder)
        {
            return alignmentHolder.getHeightCalcVar().asFloat() / 2;
        }
        #endregion
        

        
        #region STATIC UTILS
        
        /// <summary>
        /// Example: relative x=100, width=200, offset 0, with CENTER on an element 50 wide. The
        /// result is 100+100-25=175, so the element spans 175..225 and is centred at 200.
        /// </summary>
        private static float _cX(AlignmentHolder what, AlignmentHolder relative, float offsetX, Anchor basis)
        {
            // Aligning an element to itself would read the values it is about to overwrite, so it
            // is refused.
            if (what == relative) throw new GameDataException("what == relative");

            var relativeHalfWidth = relative.getWidthCalcVar().asFloat() / 2;

            return relative.getAbsoluteX().asFloat()
                   + relativeHalfWidth
                   + offsetX
                   + basis.getOffsetX(what);
        }

        private static float _cY(AlignmentHolder what, AlignmentHolder relative, float offsetY, Anchor basis)
        {
            if (what == relative) throw new GameDataException("what == relative");
            // The sign is negative because the centre lies below the top edge when y grows upward.
            var relativeHalfHeight = -relative.getHeightCalcVar().asFloat() / 2;

            return relative.getAbsoluteY().asFloat()
                   + relativeHalfHeight
                   + offsetY
                   + basis.getOffsetY(what);
        }

        private static float _left(AlignmentHolder what, AlignmentHolder relative, float offsetX, Anchor basis)
        {
            if (what == relative) throw new GameDataException("what == relative");

            return relative.getAbsoluteX().asFloat()
                   + offsetX
                   + basis.getOffsetX(what);
        }

        private static float _right(AlignmentHolder what, AlignmentHolder relative, float offsetX, Anchor basis)
        {
            if (what == relative) throw new GameDataException("what == relative");

            // The right edge of relative is its left x plus its width.
            return relative.getAbsoluteX().asFloat()
                   + relative.getWidthCalcVar().asFloat()
                   + offsetX
                   + basis.getOffsetX(what);
        }

        private static float _top(AlignmentHolder what, AlignmentHolder relative, float offsetY, Anchor basis)
        {
            if (what == relative) throw new GameDataException("what == relative");

            return relative.getAbsoluteY().asFloat()
                   + offsetY
                   + basis.getOffsetY(what);
        }

        /// <summary>
        /// Example: relative y=300, height=100, offset 0, LEFT_BOTTOM on an element 40 high. The
        /// result is 300-100+40=240, so the element's bottom sits at 200, on relative's bottom.
        /// </summary>
        private static float _bottom(AlignmentHolder what, AlignmentHolder relative, float offsetY, Anchor basis)
        {
            if (what == relative) throw new GameDataException("what == relative");

            // The bottom edge is the top minus the height, because y grows upward.
            return relative.getAbsoluteY().asFloat()
                   - relative.getHeightCalcVar().asFloat()
                   + offsetY
                   + basis.getOffsetY(what);
        }
        #endregion

        /// <summary>
        /// Set x of what, conditions to relative center x and offsetX
        /// </summary>
        public static void AlignCenterX(AlignmentHolder what, AlignmentHolder relative, float offsetX, Anchor basis)
        {
            // This check is repeated in each public method so the exception is thrown before
            // anything is written.
            if (what == relative) throw new GameDataException("what == relative");
            what.setAbsoluteX(_cX(what, relative, offsetX, basis));
        }

        /// <summary>
        /// Set y of what, conditions to relative center y and offsetY
        /// </summary>
        public static void AlignCenterY(AlignmentHolder what, AlignmentHolder relative, float offsetY, Anchor basis)
        {
            if (what == relative) throw new GameDataException("what == relative");
            what.setAbsoluteY(_cY(what, relative, offsetY, basis));
        }

        /// <summary>
        /// Set left x of what, conditions to left (min) x of relative and offsetX
        /// </summary>
        public static void left(AlignmentHolder what, AlignmentHolder relative, float offsetX, Anchor basis)
        {
            if (what == relative) throw new GameDataException("what == relative");
            what.setAbsoluteX(_left(what, relative, offsetX, basis));
        }

        /// <summary>
        /// Set right x of what, conditions to right (max) x of relative and offsetX
        /// </summary>
        public static void right(AlignmentHolder what, AlignmentHolder relative, float offsetX, Anchor basis)
        {
            if (what == relative) throw new GameDataException("what == relative");
            what.setAbsoluteX(_right(what, relative, offsetX, basis));
        }

        /// <summary>
        /// Set top y of what, conditions to top (max) y of relative and offsetY
        /// </summary>
        public static void top(AlignmentHolder what, AlignmentHolder relative, float offsetY, Anchor basis)
        {
            if (what == relative) throw new GameDataException("what == relative");
            what.setAbsoluteY(_top(what, relative, offsetY, basis));
        }

        /// <summary>
        /// Set bottom y of what, conditions to bottom (min) y of relative and offsetY
        /// </summary>
        public static void bottom(AlignmentHolder what, AlignmentHolder relative, float offsetY, Anchor basis)
        {
            if (what == relative) throw new GameDataException("what == relative");
            what.setAbsoluteY(_bottom(what, relative, offsetY, basis));
        }

        /// <summary>
        /// Set center position of what, conditions to center of relative and offsets x and y
        /// </summary>
        public static void AlignCenter(AlignmentHolder what, AlignmentHolder relative, float offsetX, float offsetY, Anchor basis)
        {
            // X and y are computed independently, so the order of these two calls does not change
            // the result.
            AlignCenterX(what, relative, offsetX, basis);
            AlignCenterY(what, relative, offsetY, basis);
        }

        /// <summary>
        /// Works on transform positions, not on alignment holders. The anchor argument is not used
        /// here, and there is no what == relative check.
        /// </summary>
        public static void samePivot(BaseObject what, BaseObject relative, float offsetX, float offsetY, Anchor basis)
        {
            var relativePos = relative.TransformDataComponent.GetPosition2D();
            var whatTrs = what.TransformDataComponent;
            whatTrs.SetPositionXY(relativePos.x + offsetX, relativePos.y + offsetY);
            // Both coordinates are set first and then applied together.
            whatTrs.ApplyChanges();
        }

        /// <summary>
        /// Set this alignment holder to the size of a relative holder + offset
        /// </summary>
        public static void sameSizeAs(AlignmentHolder what, AlignmentHolder relative, float offsetX, float offsetY)
        {
            // The offsets are added to the sizes, not used as positions: offsetX changes the width
            // and offsetY the height.
            sameWidthAs(what, relative, offsetX);
            sameHeightAs(what, relative, offsetY);
        }

        /// <summary>
        /// Set this alignment holder to the pixel width of a relative holder + offset
        /// </summary>
        public static void sameWidthAs(AlignmentHolder what, AlignmentHolder relative, float offsetX)
        {
            if (what == relative) throw new GameDataException("what == relative");
            // The result is not clamped, so a negative offset larger than the width gives a
            // negative width.
            what.getWidthCalcVar().setValue(relative.getWidthCalcVar().asFloat() + offsetX);
        }
        

        /// <summary>
        ///  Set this alignment holder to the pixel height of a relative holder + offset
        /// </summary>
        public static void sameHeightAs(AlignmentHolder what, AlignmentHolder relative, float offsetY)
        {
            if (what == relative) throw new GameDataException("what == relative");
            what.getHeightCalcVar().setValue(relative.getHeightCalcVar().asFloat() + offsetY);
        }

        /// <summary>
        /// Set this alignment holder to the pixel width of a relative holder + offset (this takes Height!)
        /// </summary>
        public static void sameWidthAsHeight(AlignmentHolder what, AlignmentHolder relative, float offsetX)
        {
            if (what == relative) throw new GameDataException("what == relative");
            // The width is taken from relative's height, which lets an element be made square to
            // another element's height.
            var newWidthValue = relative.getHeightCalcVar().asFloat() + offsetX;
            // Unlike sameWidthAs, a negative result is clamped to 0.
            if (newWidthValue <= 0) newWidthValue = 0;
            what.getWidthCalcVar().setValue(newWidthValue);
        }

        /// <summary>
        /// Set the absolute position of a relative holder to a target holder
        /// </summary>
        public static void samePosAs(AlignmentHolder what, AlignmentHolder relative)
        {
            // Copies only the left-top corner. Size is left alone and no anchor or offset is
            // applied.
            if (what == relative) throw new GameDataException("what == relative");
            what.setAbsoluteX(relative.getAbsoluteX().asFloat());
            what.setAbsoluteY(relative.getAbsoluteY().asFloat());
        }



        /// <summary>
        /// Left Top
        /// 
        /// X - left of the image
        /// Y - top of the image
        /// </summary>
        /// <see cref="left">Left(what image, relative, offset)</see>
        /// <see cref="top">Top(what image, relative, offset)</see>
        public static void AlignLeftTop(AlignmentHolder what, AlignmentHolder relative, float offsetX, float offsetY,
            Anchor basis)
        {
            // Each axis is written by its own call, so the order of the pair does not affect the
            // result.
            left(what, relative, offsetX, basis);
            top(what, relative, offsetY, basis);
        }
        
        /// <summary>
        /// Right Top
        /// 
        /// X - right of the image
        /// Y - top of the image
        /// </summary>
        /// <see cref="right">Right(what image, relative, offset)</see>
        /// <see cref="top">Top(what image, relative, offset)</see>
        public static void AlignRightTop(AlignmentHolder what, AlignmentHolder relative, float offsetX, float offsetY,
            Anchor basis)
        {
            right(what, relative, offsetX, basis);
            top(what, relative, offsetY, basis);
        }
        
        /// <summary>
        /// Left Bottom
        /// 
        /// X - left of the image
        /// Y - bottom of the image
        /// </summary>
        /// <see cref="left">Left(what image, relative, offset)</see>
        /// <see cref="bottom">bottom(what image, relative, offset)</see>
        public static void AlignLeftBottom(AlignmentHolder what, AlignmentHolder relative, float offsetX, float offsetY,
            Anchor basis)
        {
            left(what, relative, offsetX, basis);
            bottom(what, relative, offsetY, basis);
        }
        
        /// <summary>
        /// Right Bottom
        /// 
        /// X - right of the image
        /// Y - bottom of the image
        /// </summary>
        /// <see cref="right">Right(what image, relative, offset)</see>
        /// <see cref="bottom">Bottom(what image, relative, offset)</see>
        public static void AlignRightBottom(AlignmentHolder what, AlignmentHolder relative, float offsetX, float offsetY,
            Anchor basis)
        {
            right(what, relative, offsetX, basis);
            bottom(what, relative, offsetY, basis);
        }
        
        /// <summary>
        /// Center Top
        /// 
        /// X - center of the image
        /// Y - top of the image
        /// </summary>
        /// <see cref="AlignCenterX">AlignCenterX(what image, relative, offset)</see>
        /// <see cref="top">Top(what image, relative, offset)</see>
        public static void AlignCenterTop(AlignmentHolder what, AlignmentHolder relative, float offsetX, float offsetY,
            Anchor basis)
        {
            AlignCenterX(what, relative, offsetX, basis);
            top(what, relative, offsetY, basis);
        }
        
        /// <summary>
        /// Center Bottom
        /// 
        /// X - center of the image
        /// Y - bottom of the image
        /// </summary>
        /// <see cref="AlignCenterX">AlignCenterX(what image, relative, offset)</see>
        /// <see cref="bottom">Bottom(what image, relative, offset)</see>
        public static void AlignCenterBottom(AlignmentHolder what, AlignmentHolder relative, float offsetX, float offsetY,
            Anchor basis)
        {
            AlignCenterX(what, relative, offsetX, basis);
            bottom(what, relative, offsetY, basis);
        }
        
        /// <summary>
        /// Left Center
        /// 
        /// X - left of the image
        /// Y - center of the image
        /// </summary>
        /// <see cref="left">Left(what image, relative, offset)</see>
        /// <see cref="AlignCenterY">AlignCenterY(what image, relative, offset) </see>
        public static void AlignLeftCenter(AlignmentHolder what, AlignmentHolder relative, float offsetX, float offsetY,
            Anchor basis)
        {
            left(what, relative, offsetX, basis);
            AlignCenterY(what, relative, offsetY, basis);
        }
        /// <summary>
        /// Right Center
        /// 
        /// X - right of the image
        /// Y - center of the image
        /// </summary>
        /// <see cref="right">Right(what image, relative, offset)</see>
        /// <see cref="AlignCenterY">AlignCenterY(what image, relative, offset) </see>
        public static void AlignRightCenter(AlignmentHolder what, AlignmentHolder relative, float offsetX, float offsetY,
            Anchor basis)
        {
            right(what, relative, offsetX, basis);
            AlignCenterY(what, relative, offsetY, basis);
        }
    }
}
