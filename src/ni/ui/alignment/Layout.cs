/*
 * Positions or resizes one object ("what") against another ("relative") by turning a serializable
 * rule into a call to one of Anchor's static helpers. Each concrete subclass fixes which helper
 * its execute runs and passes the objects' alignment holders, the OffsetX/OffsetY values and the
 * Anchor basis, which shifts the result by part of what's own width or height. The static create
 * reads "anchor", "basis", "offsetX" and "offsetY" from a JsonSerializer and builds the matching
 * subclass. Each subclass's serialize writes its own "anchor" string and then calls
 * base.serialize, which writes the basis and any nonzero offsets, so create can read the output
 * back. Nothing is moved until execute is called.
 */
using Animation2;
using App;
using App.Processing;
using ni.game.based;
using ni.serialization;
using ni.utils.math;

namespace ni.ui.alignment
{
    /// <summary>
    /// Base of every layout rule. It holds the state shared by all subclasses; its execute does
    /// nothing, so only subclasses change an object.
    /// </summary>
    public abstract class Layout : ISerializable
    {
        /// <summary>
        /// create reads this enum from the "anchor" key, and each subclass writes one of these
        /// member names back, so renaming a member breaks reading saved data. error is the fallback
        /// create passes when the key is missing or does not parse.
        /// </summary>
        public enum LayoutType
        {
            /// <summary> Unknown </summary>
            error,
            /// <summary> LT </summary>
            LeftTop,
            /// <summary> LB </summary>
            LeftBottom,
            /// <summary> LC </summary>
            LeftCenter,
            
            /// <summary> RT </summary>
            RightTop,
            /// <summary> RB </summary>
            RightBottom,
            /// <summary> RC </summary>
            RightCenter,

            /// <summary> CT </summary>
            CenterTop,
            /// <summary> CB </summary>
            CenterBottom,
            /// <summary> CC </summary>
            Center,
            
            /// <summary> Copy position from another Image </summary>
            pivot,
            /// <summary> sameSizeAs </summary>
            sameSizeAs,
            /// <summary> sameWidthAs </summary>
            sameWidthAs,
            /// <summary> sameWidthAsHeight </summary>
            sameWidthAsHeight,
            /// <summary> sameHeightAs </summary>
            sameHeightAs,
            
            /// <summary> Left </summary>
            Left,
            /// <summary> Right </summary>
            Right,
            /// <summary> Top </summary>
            Top,
            /// <summary> Bottom </summary>
            Bottom,
            /// <summary> CenterX </summary>
            CenterX,
            /// <summary> CenterY </summary>
            CenterY,
        }
        
        /// <summary>
        /// The object that execute moves or resizes; unlike the relative object it can be swapped
        /// later through What.
        /// </summary>
        protected BaseObject myWhat;
        /// <summary>
        /// The reference object whose absolute position or size the result is taken from. It is
        /// fixed at construction.
        /// </summary>
        protected readonly BaseObject myRelative;
        /// <summary>
        /// Basis anchor on what's own box; its correctors add a share of what's width or height to
        /// the computed X or Y.
        /// </summary>
        protected Anchor myBasis;
        /// <summary>
        /// Added to the computed X for position rules, or to the width for SameWidthAs, SameSizeAs
        /// and SameWidthAsHeight.
        /// </summary>
        public float OffsetX { get; set; }
        public float OffsetY { get; set; }

        /// <summary>
        /// Used only by LayoutDelegate, which has no objects; what, relative and basis stay null.
        /// </summary>
        protected Layout() { }
        
        /// <summary>
        /// Both objects must be non-null. They are not checked for being the same object here; the
        /// Anchor helpers throw GameDataException when what and relative share an alignment holder,
        /// but only when execute runs.
        /// </summary>
        protected Layout(BaseObject what, BaseObject relative, Anchor basis, float offsetX = 0, float offsetY = 0)
        {
            if (what == null) throw new GameDataException("what must not be null");
            if (relative == null) throw new GameDataException("relative must not be null");
            myWhat = what;
            myRelative = relative;
            myBasis = basis;
            // A null basis becomes LEFT_TOP, whose X and Y correctors are both null, so no
            // correction is added. Example: a Left rule with relative X 100 and offsetX 10 sets
            // what's X to 110.
            if (myBasis == null) myBasis = Anchor.LEFT_TOP;
            OffsetX = offsetX;
            OffsetY = offsetY;
        }

        /// <summary>
        /// What has a setter so a rule can be pointed at another object; the change takes effect on
        /// the next execute.
        /// </summary>
        public BaseObject What
        {
            get { return myWhat; }
            set { myWhat = value; }
        }

        public BaseObject Relative
        {
            get { return myRelative; }
        }

        public Anchor Anchor
        {
            get { return myBasis; }
        }

        /// <summary>
        /// Replaces the basis used from the next execute on; unlike the constructor, it does not
        /// turn null into LEFT_TOP.
        /// </summary>
        public void setNewAnchor(Anchor newAnchor)
        {
            this.myBasis = newAnchor;
        }

        /// <summary>
        /// Subclasses call this first and then apply their own alignment. It is also what
        /// LayoutDelegate inherits before invoking its handler.
        /// </summary>
        public virtual void execute()
        {
        }

        /// <summary>
        /// Public entry point for building a layout from saved data; it hands all work to _create.
        /// </summary>
        public static Layout create(BaseObject what, BaseObject relative, JsonSerializer serializer)
        {
            return _create(what, relative, serializer);
        }

        private static Layout _create(BaseObject what, BaseObject relative,  JsonSerializer serializer)
        {
            // If "basis" is missing, createAnchor gets an empty string, logs an unknown-anchor
            // error and returns LEFT_TOP.
            var anchorType = serializer.getEnum<LayoutType>("anchor", LayoutType.error);
            var basis = Anchor.createAnchor(serializer.getString("basis", ""));
            // Missing offsets read as 0, which matches serialize leaving out zero offsets.
            var offsetX = serializer.getFloat("offsetX", 0);
            var offsetY = serializer.getFloat("offsetY", 0);

            switch (anchorType)
            {
                // An unknown or missing "anchor" is logged and treated as LeftTop, so loading
                // continues instead of failing.
                case LayoutType.error:
                    GameContext.GetLogger(LogLevel.error)?.Log(
                        "red",
                        $"Unknown anchor name: {serializer.getString("anchor", "")}, defaulting to LT");
                    return new LeftTopLayout(what, relative, basis, offsetX, offsetY);
                case LayoutType.LeftTop: return new LeftTopLayout(what, relative, basis, offsetX, offsetY);
                case LayoutType.LeftBottom: return new LeftBottomLayout(what, relative, basis, offsetX, offsetY);
                case LayoutType.LeftCenter: return new LeftCenterLayout(what, relative, basis, offsetX, offsetY);
                   
                case LayoutType.RightTop: return new RightTopLayout(what, relative, basis, offsetX, offsetY);
                case LayoutType.RightBottom: return new RightBottomLayout(what, relative, basis, offsetX, offsetY);
                case LayoutType.RightCenter: return new RightCenterLayout(what, relative, basis, offsetX, offsetY);

                case LayoutType.CenterTop: return new CenterTopLayout(what, relative, basis, offsetX, offsetY);
                case LayoutType.CenterBottom: return new CenterBottomLayout(what, relative, basis, offsetX, offsetY);
                case LayoutType.Center: return new CenterLayout(what, relative, basis, offsetX, offsetY);

                // The size rules and Pivot also receive the basis, but their execute methods do
                // not use it.
                case LayoutType.pivot: return  new Pivot(what, relative, basis, offsetX, offsetY);
                case LayoutType.sameSizeAs: return  new SameSizeAs(what, relative, basis, offsetX, offsetY);
                case LayoutType.sameWidthAs: return new SameWidthAs(what, relative, basis, offsetX, offsetY);
                case LayoutType.sameWidthAsHeight: return new SameWidthAsHeight(what, relative, basis, offsetX, offsetY);
                case LayoutType.sameHeightAs: return  new SameHeightAs(what, relative, basis, offsetX, offsetY);
                    
                case LayoutType.Left: return new Left(what, relative, basis, offsetX, offsetY);
                case LayoutType.Right: return new Right(what, relative, basis, offsetX, offsetY);
                case LayoutType.Top: return  new Top(what, relative, basis, offsetX, offsetY);
                case LayoutType.Bottom: return new Bottom(what, relative, basis, offsetX, offsetY);
                case LayoutType.CenterX: return new CenterXLayout(what, relative, basis, offsetX, offsetY);
                case LayoutType.CenterY: return new CenterYLayout(what, relative, basis, offsetX, offsetY);
                // Only a LayoutType value with no case above reaches this throw.
                default: throw new System.ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Writes the basis as its AnchorType name, such as "lt", which createAnchor parses back.
        /// Offsets are written only when NIMathUtils.notZero holds, and create reads missing ones
        /// as 0. Subclasses add their "anchor" key before calling this.
        /// </summary>
        public virtual void serialize(JsonSerializer serializer)
        {
            serializer.add("basis", myBasis.ToString());
            if (NIMathUtils.notZero(OffsetX)) serializer.add("offsetX", OffsetX);
            if (NIMathUtils.notZero(OffsetY)) serializer.add("offsetY", OffsetY);
        }

        /// <summary>
        /// Restores only the basis; the layout type, both objects and the offsets come from create.
        /// </summary>
        public void unSerialize(JsonSerializer serializer)
        {
            this.myBasis = Anchor.createAnchor(serializer.getString("basis", ""));
        }
    }

    /// <summary>
    /// Sets X through Anchor.left and Y through Anchor.top. Example: relative at X 100, Y 200 with
    /// offsets 10 and -5 and basis LEFT_TOP gives X 110, Y 195. With basis CENTER and what 40 wide
    /// and 20 high, X is 100+10-20=90 and Y is 200-5+10=205.
    /// </summary>
    public class LeftTopLayout : Layout
    {
        /// <summary>
        /// The basis defaults to null here, which the base constructor turns into LEFT_TOP.
        /// </summary>
        public LeftTopLayout(BaseObject what, BaseObject relative, Anchor basis = null, float offsetX = 0, float offsetY = 0)
            : base(what, relative, basis, offsetX, offsetY)
        {
        }

        public override void execute()
        {
            base.execute();
            Anchor.AlignLeftTop(myWhat.getAlignmentHolder(), myRelative.getAlignmentHolder(), OffsetX, OffsetY, myBasis);
        }
        
        public override void serialize(JsonSerializer serializer)
        {
            serializer.add("anchor","LeftTop");
            base.serialize(serializer);
        }
    }
    
    /// <summary>
    /// Y comes from Anchor.bottom, which subtracts relative's height. Example: relative Y 200,
    /// height 50, offsetY 0 and basis LEFT_TOP give Y 150.
    /// </summary>
    public class LeftBottomLayout : Layout
    {
        public LeftBottomLayout(BaseObject what, BaseObject relative, Anchor basis, float offsetX = 0, float offsetY = 0)
            : base(what, relative, basis, offsetX, offsetY)
        {
        }

        public override void execute()
        {
            base.execute();
            Anchor.AlignLeftBottom(myWhat.getAlignmentHolder(), myRelative.getAlignmentHolder(), OffsetX, OffsetY, myBasis);
        }
        
        public override void serialize(JsonSerializer serializer)
        {
            serializer.add("anchor","LeftBottom");
            base.serialize(serializer);
        }
    }
    
    
    /// <summary>
    /// Y comes from AlignCenterY, which is relative Y minus half of relative's height, plus offsetY
    /// and the basis correction. Example: relative Y 200 with height 50 gives 175 under LEFT_TOP.
    /// </summary>
    public class LeftCenterLayout : Layout
    {
        public LeftCenterLayout(BaseObject what, BaseObject relative, Anchor basis, float offsetX = 0, float offsetY = 0)
            : base(what, relative, basis, offsetX, offsetY)
        {
        }

        public override void execute()
        {
            base.execute();
            Anchor.AlignLeftCenter(myWhat.getAlignmentHolder(), myRelative.getAlignmentHolder(), OffsetX, OffsetY, myBasis);
        }
        
        public override void serialize(JsonSerializer serializer)
        {
            serializer.add("anchor","LeftCenter");
            base.serialize(serializer);
        }
    }
    
    /// <summary>
    /// X is relative X plus relative width plus offsetX plus the basis correction. Example:
    /// relative X 100 and width 80 give 180; with basis RIGHT_TOP and what 30 wide, the X
    /// correction is -30, giving 150.
    /// </summary>
    public class RightTopLayout : Layout
    {
        public RightTopLayout(BaseObject what, BaseObject relative, Anchor basis, float offsetX = 0, float offsetY = 0)
            : base(what, relative, basis, offsetX, offsetY)
        {
        }

        public override void execute()
        {
            base.execute();
            Anchor.AlignRightTop(myWhat.getAlignmentHolder(), myRelative.getAlignmentHolder(), OffsetX, OffsetY, myBasis);
        }
        
        public override void serialize(JsonSerializer serializer)
        {
            serializer.add("anchor","RightTop");
            base.serialize(serializer);
        }
    }
    
    /// <summary>
    /// Combines the right-edge X of RightTopLayout with the bottom Y of LeftBottomLayout.
    /// </summary>
    public class RightBottomLayout : Layout
    {
        public RightBottomLayout(BaseObject what, BaseObject relative, Anchor basis, float offsetX = 0, float offsetY = 0)
            : base(what, relative, basis, offsetX, offsetY)
        {
        }

        public override void execute()
        {
            base.execute();
            Anchor.AlignRightBottom(myWhat.getAlignmentHolder(), myRelative.getAlignmentHolder(), OffsetX, OffsetY, myBasis);
        }
        
        public override void serialize(JsonSerializer serializer)
        {
            serializer.add("anchor","RightBottom");
            base.serialize(serializer);
        }
    }
    
    /// <summary>
    /// The basis defaults to null, so direct construction without one falls back to LEFT_TOP.
    /// </summary>
    public class RightCenterLayout : Layout
    {
        public RightCenterLayout(BaseObject what, BaseObject relative, Anchor basis = null, float offsetX = 0, float offsetY = 0)
            : base(what, relative, basis, offsetX, offsetY)
        {
        }

        public override void execute()
        {
            base.execute();
            Anchor.AlignRightCenter(myWhat.getAlignmentHolder(), myRelative.getAlignmentHolder(), OffsetX, OffsetY, myBasis);
        }
        
        public override void serialize(JsonSerializer serializer)
        {
            serializer.add("anchor","RightCenter");
            base.serialize(serializer);
        }
    }
    
    /// <summary>
    /// X is relative X plus half of relative's width, plus offsetX and the basis correction; Y is
    /// computed as in LeftTopLayout.
    /// </summary>
    public class CenterTopLayout : Layout
    {
        public CenterTopLayout(BaseObject what, BaseObject relative, Anchor basis, float offsetX = 0, float offsetY = 0)
            : base(what, relative, basis, offsetX, offsetY)
        {
        }

        public override void execute()
        {
            base.execute();
            Anchor.AlignCenterTop(myWhat.getAlignmentHolder(), myRelative.getAlignmentHolder(), OffsetX, OffsetY, myBasis);
        }
        
        public override void serialize(JsonSerializer serializer)
        {
            serializer.add("anchor","CenterTop");
            base.serialize(serializer);
        }
    }
    
    /// <summary>
    /// Same X as CenterTopLayout; Y subtracts relative's full height as in LeftBottomLayout.
    /// </summary>
    public class CenterBottomLayout : Layout
    {
        public CenterBottomLayout(BaseObject what, BaseObject relative, Anchor basis, float offsetX = 0, float offsetY = 0)
            : base(what, relative, basis, offsetX, offsetY)
        {
        }

        public override void execute()
        {
            base.execute();
            Anchor.AlignCenterBottom(myWhat.getAlignmentHolder(), myRelative.getAlignmentHolder(), OffsetX, OffsetY, myBasis);
        }
        
        public override void serialize(JsonSerializer serializer)
        {
            serializer.add("anchor","CenterBottom");
            base.serialize(serializer);
        }
    }
    
    /// <summary>
    /// Centers on both axes through AlignCenter, which sets X first and then Y.
    /// </summary>
    public class CenterLayout : Layout
    {
        /// <summary>
        /// A null basis becomes CENTER here rather than LEFT_TOP. create always passes a basis from
        /// createAnchor, so this default applies only to direct construction. Example: relative X
        /// 100 and width 80 with what 40 wide gives X 100+40-20=120.
        /// </summary>
        public CenterLayout(BaseObject what, BaseObject relative, Anchor basis = null, float offsetX = 0, float offsetY = 0)
            : base(what, relative, basis ?? Anchor.CENTER, offsetX, offsetY)
        {
        }

        public override void execute()
        {
            base.execute();
            Anchor.AlignCenter(myWhat.getAlignmentHolder(), myRelative.getAlignmentHolder(), OffsetX, OffsetY, myBasis);
        }
        
        public override void serialize(JsonSerializer serializer)
        {
            serializer.add("anchor","Center");
            base.serialize(serializer);
        }
    }
    
    
    
    /// <summary>
    /// Works on the BaseObjects' transform components instead of their alignment holders. It copies
    /// relative's 2D position plus both offsets, applies the change, and does not run the
    /// same-object check used by the other rules.
    /// </summary>
    public class Pivot : Layout
    {
        public Pivot(BaseObject what, BaseObject relative, Anchor basis, float offsetX = 0, float offsetY = 0)
            : base(what, relative, basis, offsetX, offsetY)
        {
        }

        public override void execute()
        {
            base.execute();
            Anchor.samePivot(What, Relative, OffsetX, OffsetY, myBasis);
        }
        public override void serialize(JsonSerializer serializer)
        {
            serializer.add("anchor","pivot");
            base.serialize(serializer);
        }
    }
    

    
    /// <summary>
    /// Sets what's width to relative width plus OffsetX and its height to relative height plus
    /// OffsetY. The basis plays no part and neither result is clamped.
    /// </summary>
    public class SameSizeAs : Layout
    {
        public SameSizeAs(BaseObject what, BaseObject relative, Anchor basis = null, float offsetX = 0, float offsetY = 0)
            : base(what, relative, basis, offsetX, offsetY)
        {
        }

        public override void execute()
        {
            base.execute();
            Anchor.sameSizeAs(myWhat.getAlignmentHolder(), myRelative.getAlignmentHolder(), OffsetX, OffsetY);
        }
        public override void serialize(JsonSerializer serializer)
        {
            serializer.add("anchor","sameSizeAs");
            base.serialize(serializer);
        }
    }
    
    /// <summary>
    /// Only width changes; OffsetY is stored and serialized but never read by execute.
    /// </summary>
    public class SameWidthAs : Layout
    {
        public SameWidthAs(BaseObject what, BaseObject relative, Anchor basis, float offsetX = 0, float offsetY = 0)
            : base(what, relative, basis, offsetX, offsetY)
        {
        }

        public override void execute()
        {
            base.execute();
            Anchor.sameWidthAs(myWhat.getAlignmentHolder(), myRelative.getAlignmentHolder(), OffsetX);
        }
        public override void serialize(JsonSerializer serializer)
        {
            serializer.add("anchor","sameWidthAs");
            base.serialize(serializer);
        }
    }
    
    /// <summary>
    /// Sets what's width from relative's height plus OffsetX and clamps the result at 0. Example:
    /// height 30 with offsetX -40 gives width 0 rather than -10.
    /// </summary>
    public class SameWidthAsHeight : Layout
    {
        public SameWidthAsHeight(BaseObject what, BaseObject relative, Anchor basis, float offsetX = 0, float offsetY = 0)
            : base(what, relative, basis, offsetX, offsetY)
        {
        }

        public override void execute()
        {
            base.execute();
            Anchor.sameWidthAsHeight(myWhat.getAlignmentHolder(), myRelative.getAlignmentHolder(), OffsetX);
        }
        public override void serialize(JsonSerializer serializer)
        {
            serializer.add("anchor","sameWidthAsHeight");
            base.serialize(serializer);
        }
    }
    
    /// <summary>
    /// Only height changes, using OffsetY; OffsetX goes unused.
    /// </summary>
    public class SameHeightAs : Layout
    {
        public SameHeightAs(BaseObject what, BaseObject relative, Anchor basis, float offsetX = 0, float offsetY = 0)
            : base(what, relative, basis, offsetX, offsetY)
        {
        }

        public override void execute()
        {
            base.execute();
            Anchor.sameHeightAs(myWhat.getAlignmentHolder(), myRelative.getAlignmentHolder(), OffsetY);
        }
        public override void serialize(JsonSerializer serializer)
        {
            serializer.add("anchor","sameHeightAs");
            base.serialize(serializer);
        }
    }
    
    
    
    /// <summary>
    /// Sets only X, from relative's absolute X; what's Y is left as it was.
    /// </summary>
    public class Left : Layout
    {
        public Left(BaseObject what, BaseObject relative, Anchor basis, float offsetX = 0, float offsetY = 0)
            : base(what, relative, basis, offsetX, offsetY)
        {
        }

        public override void execute()
        {
            base.execute();
            Anchor.left(myWhat.getAlignmentHolder(), myRelative.getAlignmentHolder(), OffsetX, myBasis);
        }
        public override void serialize(JsonSerializer serializer)
        {
            serializer.add("anchor","Left");
            base.serialize(serializer);
        }
    }
    
    /// <summary>
    /// Sets only X, to relative's X plus its width plus the offset and basis correction.
    /// </summary>
    public class Right : Layout
    {
        public Right(BaseObject what, BaseObject relative, Anchor basis, float offsetX = 0, float offsetY = 0)
            : base(what, relative, basis, offsetX, offsetY)
        {
        }

        public override void execute()
        {
            base.execute();
            Anchor.right(myWhat.getAlignmentHolder(), myRelative.getAlignmentHolder(), OffsetX, myBasis);
        }
        
        public override void serialize(JsonSerializer serializer)
        {
            serializer.add("anchor","Right");
            base.serialize(serializer);
        }
    }
    
    /// <summary>
    /// Sets only Y, from relative's absolute Y plus OffsetY and the basis Y correction.
    /// </summary>
    public class Top : Layout
    {
        public Top(BaseObject what, BaseObject relative, Anchor basis, float offsetX = 0, float offsetY = 0)
            : base(what, relative, basis, offsetX, offsetY)
        {
        }

        public override void execute()
        {
            base.execute();
            Anchor.top(myWhat.getAlignmentHolder(), myRelative.getAlignmentHolder(), OffsetY, myBasis);
        }
        
        public override void serialize(JsonSerializer serializer)
        {
            serializer.add("anchor","Top");
            base.serialize(serializer);
        }
    }
    
    /// <summary>
    /// Sets only Y, subtracting relative's height before adding OffsetY and the correction.
    /// </summary>
    public class Bottom : Layout
    {
        public Bottom(BaseObject what, BaseObject relative, Anchor basis, float offsetX = 0, float offsetY = 0)
            : base(what, relative, basis, offsetX, offsetY)
        {
        }

        public override void execute()
        {
            base.execute();
            Anchor.bottom(myWhat.getAlignmentHolder(), myRelative.getAlignmentHolder(), OffsetY, myBasis);
        }
        
        public override void serialize(JsonSerializer serializer)
        {
            serializer.add("anchor","Bottom");
            base.serialize(serializer);
        }
    }
    
    /// <summary>
    /// Sets only X, to relative's horizontal center plus OffsetX and the correction.
    /// </summary>
    public class CenterXLayout : Layout
    {
        public CenterXLayout(BaseObject what, BaseObject relative, Anchor basis, float offsetX = 0, float offsetY = 0)
            : base(what, relative, basis, offsetX, offsetY)
        {
        }

        public override void execute()
        {
            base.execute();
            Anchor.AlignCenterX(myWhat.getAlignmentHolder(), myRelative.getAlignmentHolder(), OffsetX, myBasis);
        }
        
        public override void serialize(JsonSerializer serializer)
        {
            serializer.add("anchor","CenterX");
            base.serialize(serializer);
        }
    }
    
    /// <summary>
    /// Sets only Y through AlignCenterY and passes OffsetY, not OffsetX.
    /// </summary>
    public class CenterYLayout : Layout
    {
        public CenterYLayout(BaseObject what, BaseObject relative, Anchor basis, float offsetX = 0, float offsetY = 0)
            : base(what, relative, basis, offsetX, offsetY)
        {
        }

        public override void execute()
        {
            base.execute();
            Anchor.AlignCenterY(myWhat.getAlignmentHolder(), myRelative.getAlignmentHolder(),
                OffsetY, myBasis);
        }
        
        public override void serialize(JsonSerializer serializer)
        {
            serializer.add("anchor","CenterY");
            base.serialize(serializer);
        }
    }
    
    /// <summary>
    /// Runs an arbitrary handler as a layout step. It uses the parameterless base constructor, so
    /// What, Relative and Anchor are null on this type.
    /// </summary>
    public class LayoutDelegate : Layout
    {
        private readonly ActionHandler myLayoutDelegate;

        public LayoutDelegate(ActionHandler layoutDelegate)
        {
            // Rejecting null here lets execute invoke the handler without checking.
            if (layoutDelegate == null) throw new GameDataException("layoutDelegate must not be null");
            myLayoutDelegate = layoutDelegate;
        }

        public override void execute()
        {
            base.execute();
            myLayoutDelegate.Invoke();
        }
        
        /// <summary>
        /// Always throws, so a layout list that holds one of these cannot be written through
        /// serialize.
        /// </summary>
        public override void serialize(JsonSerializer serializer)
        {
            throw new GameLoadException("Cannot be serialized");
        }
    }
}
