/*
 * Represents one track row in the music list. On creation it caches its text, button, scroll bar
 * and progress bar children, and it offers setters for the track name and the elapsed/total time
 * text. The play button doubles as a pause button through its sequence index. Switching it also
 * changes the row background's HSBA value. ButtonFinishPosition gives the furthest x the scroll
 * button may reach on its track.
 */
using ni.animation.mesh;
using ni.game.based;
using ni.game.based.text;
using ni.ui.controls;
using ni.utils.str;
using UnityEngine;

namespace rescueteam.ui.extra
{
    public class MusicItemControl : MultilineItemControl
    {
        protected override Str ItemName
        {
            get;
        } = Str.create("musicwindow.item");

        /// <summary>
        /// The two values differ only in the third component: -0.1 for a row in play state and 0.1
        /// for a row in pause state.
        /// </summary>
        private static readonly Vector4 disabled = new Vector4(0, 0, -0.1f, 1);
        private static readonly Vector4 selected = new Vector4(0, 0, 0.1f, 1);

        /// <summary>
        /// Total-length text set by setMusicDelayText and appended by setMusicTime, so it must be
        /// set first for the total to appear.
        /// </summary>
        private string myMusicDelay;

        private MeshAnimator Back
        {
            get;
            set;
        }
        private TextObjectTMP MusicName
        {
            get;
            set;
        }
        private TextObjectTMP MusicTime
        {
            get;
            set;
        }
        public ButtonControl PlayButton
        {
            get;
            private set;
        }
        public ButtonControl SaveButton
        {
            get;
            private set;
        }
        public ButtonControl ScrollButton
        {
            get;
            private set;
        }
        public MeshAnimator ScrollBack
        {
            get;
            private set;
        }
        public ProgressBarCompositeAnimator ProgressBar
        {
            get;
            private set;
        }

        public float ButtonFinishPosition
        {
            get;
            private set;

        }

        public override void onObjectCreated()
        {
            base.onObjectCreated();

            Back = findChildByNameAndTypeDeep<MeshAnimator>("back");
            MusicName = findChildByNameAndTypeDeep<TextObjectTMP>("musicName");
            BaseObject musicSlider = findChildByNameAndTypeDeep<BaseObject>("musicSlider");
            MusicTime = musicSlider.findChildByNameAndTypeDeep<TextObjectTMP>("time");

            ScrollButton = musicSlider.findChildByNameAndTypeDeep<ButtonControl>("button");
            ScrollBack = musicSlider.findChildByNameAndTypeDeep<MeshAnimator>("back");
            ProgressBar = musicSlider.findChildByNameAndTypeDeep<ProgressBarCompositeAnimator>("progressBar");

            // Found by full path rather than by deep name search because several children of the
            // item are named button.
            PlayButton = (ButtonControl)findChildByHierarchyPath("musicwindow.item/playItem/button");
            SaveButton = (ButtonControl)findChildByHierarchyPath("musicwindow.item/saveItem/button");

            // Rightmost x for the scroll button: its start x plus the track width minus its own
            // width. Example: start 0, track 4 and button 0.5 give 3.5.
            ButtonFinishPosition = ScrollButton.getControlX() + ScrollBack.getWindowWidth() - ScrollButton.getWindowWidth();
        }

        public void setMusicTime(string time)
        {
            MusicTime.setText(StringUtils.createString(time, "/", myMusicDelay));
        }
        public void setMusicDelayText(string time)
        {
            myMusicDelay = time;
        }

        public void setMusicName(string musicName)
        {
            MusicName.setText(musicName);
        }

        /// <summary>
        /// Sequence 0 is the play state and gets the disabled tint. showPauseButton sets sequence 1
        /// with the selected tint, and isPauseButton checks for sequence 1.
        /// </summary>
        public void showPlayButton()
        {
            PlayButton.setSequence(0, ni.animation.mesh.SequenceSwitchType.Force);
            Back.HSBA = disabled;
            Back.updateShader();
        }

        public void showPauseButton()
        {
            PlayButton.setSequence(1, ni.animation.mesh.SequenceSwitchType.Force);
            Back.HSBA = selected;
            Back.updateShader();
        }

        public bool isPauseButton()
        {
            return PlayButton.getCurrentSequenceIndex() == 1;
        }
    }
}
