using Animation2;
using App;
using ni.game.based;
using ni.game.tutorial;
using ni.serialization;
using ni.ui;
using ni.ui.alignment;
using ni.ui.panel;
using ni.utils.calc;
using ni.utils.str;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// The alignment rules that lay out the windows: an element's alignment holder (left x, top y,
    /// width, height, y growing upward) is placed against another's through an anchor point, and
    /// the layouts of the windows apply those rules. Also the notification panel, which hides
    /// while a tutorial fog screen or a dialog is open.
    /// </summary>
    [Collection("GameContext")]
    public class LayoutTests
    {
        private static AlignmentHolder holder(float x, float y, float width, float height)
        {
            AlignmentHolder result = new AlignmentHolder();
            result.setAbsoluteX(x);
            result.setAbsoluteY(y);
            result.getWidthCalcVar().setValue(width);
            result.getHeightCalcVar().setValue(height);
            return result;
        }

        private static float x(AlignmentHolder h) => h.getAbsoluteX().asFloat();
        private static float y(AlignmentHolder h) => h.getAbsoluteY().asFloat();

        [Fact]
        public void AnchorPointIsPutOnTheEdgesOfTheRelative()
        {
            AlignmentHolder relative = holder(100, 300, 200, 100);
            AlignmentHolder what = holder(0, 0, 50, 40);

            // Left-top on left-top: the corners meet, shifted by the offsets.
            Anchor.AlignLeftTop(what, relative, 5, -5, Anchor.LEFT_TOP);
            Assert.Equal(105f, x(what));
            Assert.Equal(295f, y(what));

            // The centre of what on the centre of relative: 100 + 100 - 25, 300 - 50 + 20.
            Anchor.AlignCenter(what, relative, 0, 0, Anchor.CENTER);
            Assert.Equal(175f, x(what));
            Assert.Equal(270f, y(what));

            // Right-bottom corners meet: 100 + 200 - 50, 300 - 100 + 40.
            Anchor.AlignRightBottom(what, relative, 0, 0, Anchor.RIGHT_BOTTOM);
            Assert.Equal(250f, x(what));
            Assert.Equal(240f, y(what));

            // Only the named axis moves.
            Anchor.left(what, relative, 0, Anchor.LEFT_TOP);
            Assert.Equal(100f, x(what));
            Assert.Equal(240f, y(what));
        }

        [Fact]
        public void SizesFollowTheRelativePlusOffsets()
        {
            AlignmentHolder relative = holder(0, 0, 4, 3);
            AlignmentHolder what = holder(0, 0, 1, 1);

            Anchor.sameSizeAs(what, relative, 0.5f, -1f);
            Assert.Equal(4.5f, what.getWidthCalcVar().asFloat());
            Assert.Equal(2f, what.getHeightCalcVar().asFloat());

            // The width taken from the height never goes below 0.
            Anchor.sameWidthAsHeight(what, relative, 1f);
            Assert.Equal(4f, what.getWidthCalcVar().asFloat());
            Anchor.sameWidthAsHeight(what, relative, -10f);
            Assert.Equal(0f, what.getWidthCalcVar().asFloat());

            Anchor.samePosAs(what, holder(7, 8, 1, 1));
            Assert.Equal(7f, x(what));
            Assert.Equal(8f, y(what));
        }

        [Fact]
        public void AnElementIsNeverAlignedToItself()
        {
            AlignmentHolder h = holder(1, 2, 3, 4);
            Assert.Throws<GameDataException>(() => Anchor.AlignLeftTop(h, h, 0, 0, Anchor.LEFT_TOP));
            Assert.Throws<GameDataException>(() => Anchor.sameWidthAs(h, h, 0));
            Assert.Equal(1f, x(h));
            Assert.Equal(2f, y(h));
        }

        [Fact]
        public void AnchorsAreSavedByTheirShortNames()
        {
            Anchor[] all =
            {
                Anchor.LEFT_TOP, Anchor.TOP, Anchor.RIGHT_TOP, Anchor.LEFT, Anchor.CENTER, Anchor.RIGHT,
                Anchor.LEFT_BOTTOM, Anchor.BOTTOM, Anchor.RIGHT_BOTTOM
            };
            foreach (Anchor anchor in all)
            {
                Assert.Same(anchor, Anchor.createAnchor(anchor.ToString()));
            }

            Assert.Equal("cc", Anchor.CENTER.ToString());
            // Unknown names, and numbers of no anchor, fall back to left-top.
            Assert.Same(Anchor.LEFT_TOP, Anchor.createAnchor("middle"));
            Assert.Same(Anchor.LEFT_TOP, Anchor.createAnchor("42"));
        }

        [Fact]
        public void RulersFollowTheSmallestAndLargestOfTheirSources()
        {
            CalcVar a = new CalcVar(Str.Empty, 3f);
            CalcVar b = new CalcVar(Str.Empty, 8f);
            MinRuler min = new MinRuler();
            MaxRuler max = new MaxRuler();
            int calls = 0;
            min.addDelegate(() => calls++);
            foreach (Ruler ruler in new Ruler[] { min, max })
            {
                ruler.addSource(a);
                ruler.addSource(b);
                ruler.applyRuler();
            }
            Assert.Equal(3f, min.getResult());
            Assert.Equal(8f, max.getResult());
            Assert.Equal(1, calls);

            // A change of any source recomputes the result and calls the delegate.
            a.setValue(10f);
            Assert.Equal(8f, min.getResult());
            Assert.Equal(10f, max.getResult());
            Assert.Equal(2, calls);

            // After clear the sources are no longer watched.
            min.clear();
            Assert.Equal(0f, min.getResult());
            b.setValue(1f);
            Assert.Equal(0f, min.getResult());
            Assert.Equal(2, calls);
            Assert.Equal(10f, max.getResult());
        }

        [Fact]
        public void WindowLayoutsPlaceTheirElement()
        {
            NIContainer parent = NIContainerClass.build("parent", 10f, 6f);
            NIContainer child = NIContainerClass.build("child", 2f, 1f);
            parent.getAlignmentHolder().setAbsoluteX(-5f);
            parent.getAlignmentHolder().setAbsoluteY(3f);

            // Without a basis a centre layout centres the element.
            Layout centre = new CenterLayout(child, parent);
            Assert.Same(Anchor.CENTER, centre.Anchor);
            centre.execute();
            Assert.Equal(-1f, x(child.getAlignmentHolder()));
            Assert.Equal(0.5f, y(child.getAlignmentHolder()));

            new LeftTopLayout(child, parent, Anchor.LEFT_TOP, 0.5f, -0.5f).execute();
            Assert.Equal(-4.5f, x(child.getAlignmentHolder()));
            Assert.Equal(2.5f, y(child.getAlignmentHolder()));

            new RightCenterLayout(child, parent, Anchor.RIGHT, offsetX: -1f).execute();
            Assert.Equal(2f, x(child.getAlignmentHolder()));
            Assert.Equal(0.5f, y(child.getAlignmentHolder()));

            new SameSizeAs(child, parent, null, 1f, 0f).execute();
            Assert.Equal(11f, child.getAlignmentHolder().getWidthCalcVar().asFloat());
            Assert.Equal(6f, child.getAlignmentHolder().getHeightCalcVar().asFloat());
        }

        [Fact]
        public void LayoutsAreSavedAndBuiltFromData()
        {
            NIContainer parent = NIContainerClass.build("parent", 10f, 6f);
            NIContainer child = NIContainerClass.build("child", 2f, 1f);

            JsonSerializer saved = new JsonSerializer();
            new RightTopLayout(child, parent, Anchor.RIGHT_TOP, 0f, 0.25f).serialize(saved);
            Assert.Equal("rt", saved.getString("basis", ""));
            // Zero offsets are left out.
            Assert.Equal(new[] { "anchor", "basis", "offsetY" }, saved.getKeys());

            // What is saved is built back.
            Layout built = Layout.create(child, parent, saved);
            Assert.IsType<RightTopLayout>(built);
            Assert.Same(Anchor.RIGHT_TOP, built.Anchor);
            Assert.Equal(0f, built.OffsetX);
            Assert.Equal(0.25f, built.OffsetY);

            // Without a layout name the layout is left-top; the basis is still read.
            Layout fallback = Layout.create(child, parent, JsonSerializer.createFromText("{\"basis\":\"cc\"}"));
            Assert.IsType<LeftTopLayout>(fallback);
            Assert.Same(Anchor.CENTER, fallback.Anchor);
        }

        [Fact]
        public void NotificationPanelHidesWhileFogOrDialogIsOpen()
        {
            NotificationPanel panel = BaseObject.startObjectCreation<NotificationPanel>();
            panel.onObjectCreated();
            panel.setActive(true);

            DialogOpenedEvent.fire();
            Assert.False(panel.gameObject.activeSelf);
            // No tutorial fog screen is open, so closing the dialog shows the panel again.
            DialogClosedEvent.fire();
            Assert.True(panel.gameObject.activeSelf);

            TutorialOpenFogScreenEvent.fire();
            Assert.False(panel.gameObject.activeSelf);
            TutorialCloseFogScreenEvent.fire();
            Assert.True(panel.gameObject.activeSelf);
        }
    }
}
