/*
 * Builds a timeline editor panel: a scroll view holding a TimelineGrid, plus a row of buttons. Add
 * Key, Remove Key and Set Length act on the grid's current frame through setKeyFrame and
 * setLastFrame, so those changes reach whatever callbacks are set on the grid. Play and Pause only
 * call the delegates given to setDelegates.
 */
using App.Processing;
using Core;
using UnityEngine.UI;
using UnityEngine;
using ni.utils.str;
using UnityEngine.Events;

namespace ni.ui.std.timeline {
    // ReSharper disable once InconsistentNaming
    public class TimelinePanel : PanelStd {
        private const int BUTTON_WIDTH = 60;
        private const int BUTTON_HEIGHT = 20;

        private ButtonStd myAddKeyFrame;
        private ButtonStd myRemoveKeyFrame;
        private ButtonStd mySetLength;
        private ButtonStd myPlay;
        private ButtonStd myPause;
        private TimelineGrid myTimelineGrid;
        private ActionHandler myPlayDelegate;
        private ActionHandler myPauseDelegate;

        /// <summary>
        /// May be called at any time after create, since the click handlers read these fields when
        /// clicked; until then, Play and Pause do nothing.
        /// </summary>
        public void setDelegates(ActionHandler onPlay, ActionHandler onPause) {
            myPlayDelegate = onPlay;
            myPauseDelegate = onPause;
        }

        public static TimelinePanel create() {
            var panel = new TimelinePanel();
            panel._init("TimelinePanel", new Color(0.2f, 0.2f, 0.2f, 1f));
            panel.setAlignment(AlignmentStd.TopLeft);
            panel.setRectTransform(new Vector2(200, -450), new Vector2(600, 100));
            var grid = UIHelper.createScrollView("scrollview");
            grid.setAlignment(AlignmentStd.TopLeft);
            grid.setRectTransform(new Vector2(0, 0), new Vector2(600, 60));
            panel.addChild(grid);
            panel.myTimelineGrid = TimelineGrid.create();
            panel.myTimelineGrid.setAlignment(AlignmentStd.TopLeft);
            // A width of 10000 fits the grid's 1000 frames at 10 units each, which lets the scroll
            // view reach the last frame.
            panel.myTimelineGrid.setRectTransform(new Vector2(0, 0), new Vector2(10000, 40));
            grid.addContent(panel.myTimelineGrid);

            // All buttons share the row at y -65, below the 60-high scroll view. The first three
            // are spaced 65 apart: their 60 width plus a 5 gap.
            panel.myAddKeyFrame = createButton("Add Key", Color.blue, 5, -65);
            panel.addChild(panel.myAddKeyFrame);
            panel.myAddKeyFrame.onClick.AddListener(() => {
                var frame = panel.myTimelineGrid.getCurrentFrame();
                panel.myTimelineGrid.setKeyFrame(frame, true);
            });

            panel.myRemoveKeyFrame = createButton("Remove Key", Color.red, 70, -65);
            panel.addChild(panel.myRemoveKeyFrame);
            panel.myRemoveKeyFrame.onClick.AddListener(() => {
                var frame = panel.myTimelineGrid.getCurrentFrame();
                panel.myTimelineGrid.setKeyFrame(frame, false);
            });

            // The grid ignores a length shorter than its highest key frame, so this click can do
            // nothing.
            panel.mySetLength = createButton("Set Length", Color.gray, 135, -65);
            panel.addChild(panel.mySetLength);
            panel.mySetLength.onClick.AddListener(() => {
                var frame = panel.myTimelineGrid.getCurrentFrame();
                panel.myTimelineGrid.setLastFrame(frame);
            });

            panel.myPlay = createButton("Play", Color.gray, 400, -65);
            panel.addChild(panel.myPlay);
            panel.myPlay.onClick.AddListener(() => {
                if (panel.myPlayDelegate != null) {
                    panel.myPlayDelegate();
                }
            });

            panel.myPause = createButton("Pause", Color.gray, 470, -65);
            panel.addChild(panel.myPause);
            panel.myPause.onClick.AddListener(() => {
                if (panel.myPauseDelegate != null) {
                    panel.myPauseDelegate();
                }
            });


            return panel;
        }

        public TimelineGrid getTimelineGrid() {
            return myTimelineGrid;
        }

        /// <summary>
        /// Clears the key frames and resets the current and last frame to 0 without firing the
        /// grid's callbacks.
        /// </summary>
        public void reset() {
            myTimelineGrid.reset();
        }

        private static ButtonStd createButton(string buttonText, Color buttonColor, int x, int y) {
            var btn = UIHelper.createSimpleButton(buttonText, buttonColor);
            btn.setAlignment(AlignmentStd.TopLeft);
            btn.setRectTransform(new Vector2(x, y), new Vector2(BUTTON_WIDTH, BUTTON_HEIGHT));
            var txt = UIHelper.createText("txt");
            // Pivot (0,1) puts the label's origin at its top-left corner, matching the TopLeft
            // alignment, so at (0,0) it covers the whole button.
            txt.setPivot(new Vector2(0, 1));
            txt.setRectTransform(new Vector2(0, 0), new Vector2(BUTTON_WIDTH, BUTTON_HEIGHT));
            txt.setAlignment(AlignmentStd.TopLeft);
            txt.color = Color.white;
            txt.font = FontStyleData.LoadFont(Str.create("Arial"));
            txt.fontSize = 8;
            txt.text = buttonText;
            txt.alignment = TextAnchor.MiddleCenter;
            btn.addChild(txt);
            return btn;
        }
    }
}
