using System;
using System.Collections.Generic;
using System.IO;
using App;
using ni.core;
using ni.game.based;
using ni.game.briefings;
using ni.ui;
using ni.utils.str;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// Briefings: the data model reads the levels' dialogs from Config/Dialogs, and the boot
    /// manager plays one in the game's dialog window, a frame at a time, until Next passes the
    /// last frame or Skip finishes it; then the window hides and the caller's callback runs once.
    /// </summary>
    [Collection("GameContext")]
    public class BriefingTests : IDisposable
    {
        /// <summary> The developer's copy of the dialogs, which the data model reads first. </summary>
        private const string DialogsPath = "Assets/DontCommit/Resources/Common/Config/Dialogs.txt";

        /// <summary>
        /// The game's dialog window, less its art: it keeps the frames it is given to show.
        /// </summary>
        private class RecordingDialogWindow : BaseDialogWindow
        {
            public readonly List<DialogFrame> myShownFrames = new List<DialogFrame>();
            public bool myIsShown;

            public override void initialize(DialogFrame frame)
            {
                myShownFrames.Add(frame);
            }

            protected override void onShowWindow()
            {
                myIsShown = true;
            }

            protected override void onHideWindow()
            {
                myIsShown = false;
            }
        }

        private class TestBootManager : BaseBootManager
        {
            public RecordingDialogWindow myWindow;

            public override Str str_baseName
            {
                get { return Str.create("test"); }
            }

            protected override Type getLevelType()
            {
                return typeof(LevelObject);
            }

            protected override DataModel createDataModel()
            {
                return new DataModel();
            }

            protected override void onProcessDataModel(DataModel model)
            {
            }

            public override bool openPauseMenu()
            {
                return false;
            }

            public override BaseDialogWindow createDialogWindow()
            {
                return myWindow;
            }
        }

        private readonly BaseBootManager myPreviousBootManager;
        private readonly GameObject myBootObject;
        private readonly TestBootManager myBootManager;
        private readonly DialogControl myDialog;

        public BriefingTests()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(DialogsPath));
            File.WriteAllText(DialogsPath,
                "{\"dialogs\":[{\"level\":\"testLevel\",\"name\":\"foreword\",\"frames\":["
                + "{\"leftRes\":\"captain\",\"leftText\":\"Rain is coming.\"},"
                + "{\"rightRes\":\"pilot\",\"rightText\":\"The helicopter is ready.\"}]}]}");
            DataModel model = new DataModel();
            model.readData();
            myDialog = model.getLevelDialogs(Str.create("testLevel"), Str.create("foreword"));

            myPreviousBootManager = GameContext.GetBootManager();
            myBootObject = new GameObject("BriefingTestsBoot");
            myBootManager = myBootObject.AddComponent<TestBootManager>();
            myBootManager.myWindow = BaseObject.startObjectCreation<RecordingDialogWindow>();
            GameContext.SetBootManager(myBootManager);
        }

        public void Dispose()
        {
            GameContext.SetBootManager(myPreviousBootManager);
            // At once: a boot manager left for the next frame would start and tick the game there.
            UnityEngine.Object.DestroyImmediate(myBootObject);
            File.Delete(DialogsPath);
        }

        [Fact]
        public void DialogLoadedFromJsonShowsItsFramesInOrderThenCompletes()
        {
            RecordingDialogWindow window = myBootManager.myWindow;
            int completed = 0;
            Assert.Equal("foreword", myDialog.getName().String);

            myBootManager.processDialog(myDialog, () => completed++);

            Assert.True(DialogControl.isActive);
            Assert.True(window.myIsShown);
            Assert.Single(window.myShownFrames);
            Assert.Equal("captain", window.myShownFrames[0].myLeftRes.String);
            Assert.Equal("Rain is coming.", window.myShownFrames[0].myLeftText);

            // Next, as the window's button calls it.
            myDialog.startNextFrame();
            Assert.Equal(2, window.myShownFrames.Count);
            Assert.Equal("pilot", window.myShownFrames[1].myRightRes.String);
            Assert.Equal("The helicopter is ready.", window.myShownFrames[1].myRightText);
            Assert.Equal(0, completed);
            Assert.False(myDialog.myIsFinished);

            // Next on the last frame finishes the dialog.
            myDialog.startNextFrame();
            Assert.Equal(2, window.myShownFrames.Count);
            Assert.True(myDialog.myIsFinished);
            Assert.False(DialogControl.isActive);
            Assert.False(window.myIsShown);
            Assert.Equal(1, completed);

            // Finishing it again, as a level unload does, doesn't run the callback twice.
            myDialog.finish();
            Assert.Equal(1, completed);
        }

        [Fact]
        public void SkippedDialogCompletesAndPlaysAgainFromItsFirstFrame()
        {
            RecordingDialogWindow window = myBootManager.myWindow;
            int firstRun = 0;
            int secondRun = 0;

            myBootManager.processDialog(myDialog, () => firstRun++);
            myDialog.startNextFrame();
            // Skip.
            myDialog.finish();
            Assert.Equal(1, firstRun);
            Assert.False(window.myIsShown);

            window.myShownFrames.Clear();
            myBootManager.processDialog(myDialog, () => secondRun++);
            Assert.True(window.myIsShown);
            Assert.Equal("Rain is coming.", window.myShownFrames[0].myLeftText);
            myDialog.finish();
            Assert.Equal(1, firstRun);
            Assert.Equal(1, secondRun);
        }
    }
}
