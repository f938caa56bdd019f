/*
 * Draws an editable frame timeline as one row of 1000 clickable frame cells, under a green
 * current-frame marker and a black bar that shows the length. It tracks the current frame, a list
 * of key frames and the last frame, and reports changes through optional callbacks that callers
 * set. Key frames keep the length at least as far as the highest of them: adding one beyond it
 * extends the length, and setLastFrame refuses to cut one off.
 */
using Collections;
using Core;
using ni.utils.str;
using UnityEngine;
using UnityEngine.UI;

namespace ni.ui.std.timeline {
    // ReSharper disable once InconsistentNaming
    public class TimelineGrid : PanelStd {
        private const int FRAME_WIDTH = 10;
        private const int FRAME_HEIGHT = 20;

        private readonly ItemList<ButtonStd> myButtons = new ItemList<ButtonStd>(8);
        private ImageStd myIndicator;
        private ImageStd myLengthIndicator;
        private readonly ItemList<TextStd> myButtonTexts = new ItemList<TextStd>(8);

        /// <summary>
        /// Frame numbers in insertion order. Each one is also used as an index into myButtonTexts,
        /// so it must lie in 0..999.
        /// </summary>
        private readonly ItemList<int> myKeyFrames = new ItemList<int>(8);

        private int myCurrentFrame;
        private int myLastFrame;

        private ValueCallback<int> myCurrentFrameDelegate;
        private ValueCallback<int> mySetKeyFrameDelegate;
        private ValueCallback<int> myResetKeyFrameDelegate;
        private ValueCallback<int> myLastFrameDelegate;

        public static TimelineGrid create() {
            var grid = new TimelineGrid();
            grid._init("TimelineGrid", new Color(0.2f, 0.2f, 0.2f, 1f));

            grid.myIndicator = UIHelper.createImage("indicator");
            grid.myIndicator.setAlignment(AlignmentStd.TopLeft);
            // The marker takes the top 10 units. The length bar and the frame-number labels share
            // the band below it, above the cells, which start at -FRAME_HEIGHT.
            grid.myIndicator.setRectTransform(new Vector2(0, 0), new Vector2(FRAME_WIDTH, FRAME_WIDTH));
            grid.myIndicator.color = Color.green;
            grid.addChild(grid.myIndicator);
            grid.myLengthIndicator = UIHelper.createImage("lengthIndicator");
            grid.myLengthIndicator.setAlignment(AlignmentStd.TopLeft);
            grid.myLengthIndicator.setRectTransform(new Vector2(0, -FRAME_WIDTH), new Vector2(FRAME_WIDTH, FRAME_WIDTH));
            grid.myLengthIndicator.color = Color.black;
            grid.addChild(grid.myLengthIndicator);
            for (var y = 0; y < 1; y++) {
                // One cell per frame, with a number label on every fifth frame centred over its
                // cell; for example, frame 5's label is centred at x 55.
                for (var x = 0; x < 1000; x++) {
                    if (x % 5 == 0) {
                        var txt = UIHelper.createText("txt");
                        txt.setRectTransform(
                            new Vector2(x * FRAME_WIDTH + FRAME_WIDTH / 2f, -FRAME_WIDTH - FRAME_WIDTH / 2f),
                            new Vector2(20, 10));
                        txt.setAlignment(AlignmentStd.TopLeft);
                        txt.color = Color.white;
                        txt.font = FontStyleData.LoadFont(Str.create("Arial"));
                        txt.fontSize = 8;
                        txt.text = x.ToString();
                        txt.alignment = TextAnchor.MiddleCenter;
                        grid.addChild(txt);
                    }

                    // Cells are created in frame order, so myButtonTexts.get(frame) returns that
                    // frame's own text.
                    grid.createButton(x, y, x);
                }
            }

            return grid;
        }

        public bool isKeyFrame(int frame) {
            return myKeyFrames.indexOf(frame) != -1;
        }


        public void setCurrentFrameDelegate(ValueCallback<int> currentFrameDelegate) {
            myCurrentFrameDelegate = currentFrameDelegate;
        }


        public void setKeyFrameDelegate(ValueCallback<int> setKeyFrameDelegate, ValueCallback<int> resetKeyFrameDelegate) {
            mySetKeyFrameDelegate = setKeyFrameDelegate;
            myResetKeyFrameDelegate = resetKeyFrameDelegate;
        }

        public void setLastFrameDelegate(ValueCallback<int> lastFrameDelegate) {
            myLastFrameDelegate = lastFrameDelegate;
        }

        public void setCurrentFrame(int frame, bool callDelegate = true) {
            myCurrentFrame = frame;
            // The marker moves FRAME_WIDTH per frame; for example, frame 7 puts it at x 70.
            myIndicator.setRectTransform(new Vector2(frame * FRAME_WIDTH, 0), new Vector2(FRAME_WIDTH, FRAME_WIDTH));
            if (myCurrentFrameDelegate != null && callDelegate) {
                myCurrentFrameDelegate(myCurrentFrame);
            }
        }

        public int getCurrentFrame() {
            return myCurrentFrame;
        }

        /// <summary>
        /// Returns -1 when there are no key frames.
        /// </summary>
        public int getMaxKeyFrame() {
            var max = -1;
            for (var i = 0; i < myKeyFrames.size(); i++) {
                if (myKeyFrames.get(i) > max) {
                    max = myKeyFrames.get(i);
                }
            }

            return max;
        }

        public void setLastFrame(int frame, bool notify = true) {
            // Silently refuses any length that would leave a key frame past its end.
            for (var i = 0; i < myKeyFrames.size(); i++) {
                if (myKeyFrames.get(i) > frame) {
                    return;
                }
            }

            // The width covers frames 0 through frame inclusive, so frame 4 gives a width of 50.
            myLengthIndicator.setRectTransform(new Vector2(0, -FRAME_WIDTH),
                new Vector2(FRAME_WIDTH * (frame + 1), FRAME_WIDTH));
            myLastFrame = frame;
            if (myLastFrameDelegate != null && notify) {
                myLastFrameDelegate(frame);
            }
        }

        public void setKeyFrame(int frame, bool isKeyFrame, bool notify = true) {
            if (isKeyFrame) {
                if (myKeyFrames.indexOf(frame) == -1) {
                    myKeyFrames.add(frame);
                    myButtonTexts.get(frame).text = "o";
                    // Extends the length to the new highest key frame. This call uses the default
                    // notify, so the last-frame callback fires even when notify is false.
                    int max = getMaxKeyFrame();
                    if (myLastFrame < max) {
                        setLastFrame(max);
                    }

                    if (mySetKeyFrameDelegate != null && notify) {
                        mySetKeyFrameDelegate(frame);
                    }
                }
            }
            else {
                // Removing a key frame leaves the length as it is.
                if (myKeyFrames.Remove(frame)) {
                    myButtonTexts.get(frame).text = string.Empty;
                    if (myResetKeyFrameDelegate != null && notify) {
                        myResetKeyFrameDelegate(frame);
                    }
                }
            }
        }

        private void createButton(int x, int y, int frame) {
            // Alternates shades 0.4 and 0.5 between even and odd frames.
            var clr = (x % 2) * 0.1f + 0.4f;
            var color = new Color(clr, clr, clr, 1);
            var btn = UIHelper.createSimpleButton("button", color);
            btn.setAlignment(AlignmentStd.TopLeft);
            btn.setRectTransform(new Vector2(FRAME_WIDTH * x, -FRAME_HEIGHT * y - FRAME_HEIGHT),
                new Vector2(FRAME_WIDTH, FRAME_HEIGHT));
            var colors = btn.colors;
            colors.colorMultiplier = 5;
            colors.normalColor = color;
            colors.highlightedColor = Color.green;
            btn.colors = colors;
            addChild(btn);
            var txt = UIHelper.createText("txt");
            txt.setRectTransform(new Vector2(0,0), new Vector2(0,0));
            txt.setAlignment(AlignmentStd.StretchStretch);
            txt.color = Color.black;
            txt.font = FontStyleData.LoadFont(Str.create("Arial"));
            txt.fontSize = 8;
            txt.alignment = TextAnchor.MiddleCenter;
            btn.addChild(txt);
            // Clicking a cell makes it current and fires the current-frame callback.
            btn.onClick.AddListener(() => { setCurrentFrame(x); });
            myButtonTexts.add(txt);
            myButtons.add(btn);
        }

        public void reset() {
            // Runs backwards because each setKeyFrame(false) removes the entry from myKeyFrames.
            // notify is false, so no reset callbacks fire.
            for (var i = myKeyFrames.size() - 1; i >= 0; i--) {
                setKeyFrame(myKeyFrames.get(i), false, false);
            }

            myKeyFrames.clear();
            setCurrentFrame(0, false);
            // Works only because no key frames remain; otherwise setLastFrame(0) could return
            // early.
            setLastFrame(0, false);
        }
    }
}
