using System.Collections.Generic;
using App;
using Collections;
using Events;
using ni.serialization;
using ni.ui;
using ni.utils.str;

namespace ni.game.briefings
{
    /// <summary>
    /// A named dialog of a level, read from Config/Dialogs: frames that the game's dialog window
    /// shows one after another. Next moves to the following frame, and moving past the last one or
    /// Skip finishes the dialog: the window hides and the finish delegates run, each once.
    /// </summary>
    public class DialogControl
    {
        /// <summary>
        /// The names under which a level's foreword and afterword dialogs are kept.
        /// </summary>
        private static readonly Str str_foreword = Str.create("foreword");
        private static readonly Str str_afterword = Str.create("afterword");

        /// <summary>
        /// True from a dialog's start until it finishes.
        /// </summary>
        public static bool isActive { get; private set; }

        public bool myIsFinished;

        private Str myName;
        private readonly List<DialogFrame> myFrames = new List<DialogFrame>();
        private int myCurrentFrameIndex;
        private BaseDialogWindow myWindow;
        private float myFrameShownTime;
        private readonly List<JobCallback> myFinishDelegates = new List<JobCallback>();

        public static DialogControl getDialog(Str levelName, Str dialogName)
        {
            return GameContext.GetBootManager().getGameDataModel().getLevelDialogs(levelName, dialogName);
        }

        public static DialogControl getForewordDialog(Str levelName)
        {
            return getDialog(levelName, str_foreword);
        }

        public static DialogControl getAfterwordDialog(Str levelName)
        {
            return getDialog(levelName, str_afterword);
        }

        public Str getName()
        {
            return myName;
        }

        /// <summary>
        /// Reads "name" and the "frames" array; the entry's "level" and "runnerScript" are the data
        /// model's.
        /// </summary>
        public void unSerialize(JsonSerializer serializer)
        {
            myName = serializer.getStr("name");
            myFrames.Clear();
            JsonSerializer.Array frames = serializer.getJsonSerializerArray("frames");
            if (frames != null)
            {
                for (int i = 0; i < frames.size(); i++)
                {
                    DialogFrame frame = new DialogFrame();
                    frame.unSerialize(frames.getItem(i));
                    myFrames.Add(frame);
                }
            }
        }

        /// <summary>
        /// Makes a dialog that was shown before new again: not finished, at its first frame, and
        /// without the finish delegates of the earlier run.
        /// </summary>
        public void reset()
        {
            myIsFinished = false;
            myFinishDelegates.Clear();
            resetCurrentFrame();
        }

        public void resetCurrentFrame()
        {
            myCurrentFrameIndex = 0;
        }

        public void addFinishDelegate(JobCallback finishDelegate)
        {
            myFinishDelegates.Add(finishDelegate);
        }

        /// <summary>
        /// Opens the game's dialog window on the current frame, with its Next and Skip buttons shown
        /// or hidden. A dialog without frames finishes at once.
        /// </summary>
        public void start(bool showButtons)
        {
            myIsFinished = false;
            isActive = true;
            myWindow = GameContext.GetBootManager().createDialogWindow();
            myWindow.setCurrentDialog(this);
            myWindow.showButtons(showButtons);
            myWindow.showWindow();
            showCurrentFrame();
        }

        /// <summary>
        /// Next is taken once the window has shown the frame: its tweens are done, and the frame has
        /// been up for the window's show time (seconds) plus the configured DialogClickDelay (ms).
        /// </summary>
        public bool canStartNextFrame()
        {
            if (myIsFinished || myWindow.isAnyTweenWorking())
            {
                return false;
            }
            float shownFor = TimeManager.RealtimeSinceStartup - myFrameShownTime;
            return shownFor >= myWindow.getShowFrameTime() + ConfigConstants.DialogClickDelay() / 1000f;
        }

        public void startNextFrame()
        {
            myCurrentFrameIndex++;
            showCurrentFrame();
        }

        /// <summary>
        /// Hides the window and runs the finish delegates once; they are taken off first, so one
        /// that starts this dialog again adds its own for the new run.
        /// </summary>
        public void finish()
        {
            myIsFinished = true;
            isActive = false;
            if (myWindow != null)
            {
                myWindow.hideWindow();
                myWindow = null;
            }

            JobCallback[] finishDelegates = myFinishDelegates.ToArray();
            myFinishDelegates.Clear();
            for (int i = 0; i < finishDelegates.Length; i++)
            {
                finishDelegates[i]();
            }
        }

        /// <summary>
        /// Past the last frame the dialog finishes.
        /// </summary>
        private void showCurrentFrame()
        {
            if (myCurrentFrameIndex >= myFrames.Count)
            {
                finish();
                return;
            }
            myWindow.initialize(myFrames[myCurrentFrameIndex]);
            myFrameShownTime = TimeManager.RealtimeSinceStartup;
        }
    }
}
