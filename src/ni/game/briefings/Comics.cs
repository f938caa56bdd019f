using System.Collections.Generic;
using App;
using Collections;
using ni.serialization;
using ni.ui;
using ni.utils.str;

namespace ni.game.briefings
{
    /// <summary>
    /// A named comic of a level, read from Config/Comics: frames, each a picture with a caption,
    /// that the comics window (the frame popup) shows one at a time. The window's buttons page
    /// through them and complete the comic, which runs the onComplete callback; the popup stays
    /// until destroyFramePopup.
    /// </summary>
    public class Comics
    {
        /// <summary>
        /// The names under which a level's foreword and afterword comics are kept.
        /// </summary>
        private static readonly Str str_foreword = Str.create("foreword");
        private static readonly Str str_afterword = Str.create("afterword");
        private static readonly Str str_DataWindows_Comics = Str.create("Data/Windows/Comics");

        /// <summary>
        /// True from a comic's start until it completes.
        /// </summary>
        public static bool isActive { get; private set; }

        private Str myName;
        private readonly List<ComicsFrame> myFrames = new List<ComicsFrame>();
        private int myCurrentFrameIndex;
        private ComicsWindow myFramePopup;
        private JobCallback myCompleteDelegate;

        public Str Name
        {
            get { return myName; }
        }

        public static Comics getComics(Str levelName, Str comicsName)
        {
            return GameContext.GetBootManager().getGameDataModel().getComics(levelName, comicsName);
        }

        public static Comics getForewordComics(Str levelName)
        {
            return getComics(levelName, str_foreword);
        }

        public static Comics getAfterwordComics(Str levelName)
        {
            return getComics(levelName, str_afterword);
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
                    ComicsFrame frame = new ComicsFrame();
                    frame.unSerialize(frames.getItem(i));
                    myFrames.Add(frame);
                }
            }
        }

        /// <summary>
        /// Sets the callback that complete runs; a later call replaces it.
        /// </summary>
        public void onComplete(JobCallback completed)
        {
            myCompleteDelegate = completed;
        }

        /// <summary>
        /// Shows the first frame, in the popup this comic still has open or in a new one.
        /// </summary>
        public void start()
        {
            isActive = true;
            myCurrentFrameIndex = 0;
            if (myFramePopup == null || !myFramePopup.isAlive())
            {
                myFramePopup = GameContext.windowManager.openWindow<ComicsWindow>(str_DataWindows_Comics, WindowType.PopupModal);
            }
            myFramePopup.currentComics = this;
            myFramePopup.initialize();
        }

        public void startNextFrame()
        {
            myCurrentFrameIndex++;
            myFramePopup.initialize();
        }

        public void startPreviousFrame()
        {
            myCurrentFrameIndex--;
            myFramePopup.initialize();
        }

        /// <summary>
        /// The popup stays on its last frame but no longer belongs to the comic, so its Skip then
        /// closes it.
        /// </summary>
        public void complete()
        {
            isActive = false;
            myFramePopup.currentComics = null;
            myCompleteDelegate();
        }

        public void destroyFramePopup()
        {
            myFramePopup.destroy();
            myFramePopup = null;
        }

        public int getCurrentFrameIndex()
        {
            return myCurrentFrameIndex;
        }

        public int getFramesCount()
        {
            return myFrames.Count;
        }

        public Str getCurrentFrameBackgroundRes()
        {
            return myFrames[myCurrentFrameIndex].myBackgroundRes;
        }

        public string getCurrentFrameText()
        {
            return myFrames[myCurrentFrameIndex].myText;
        }
    }
}
