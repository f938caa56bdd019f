using App;
using ni.manuscript;
using ni.serialization;
using ni.utils.str;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// Manuscripts, the scripts that run a level's scenario and the tutorials: a script is a list
    /// of commands read from JSON ("cmd" names the command). The engine steps each autorun script
    /// once a frame, one command at a time: a command that is not done yet (a delay) is run again
    /// next frame, goto and if jump to a labelled command, and a script that has run past its last
    /// command is completed and dropped.
    /// </summary>
    [Collection("GameContext")]
    public class ManuscriptTests
    {
        /// <summary>
        /// Counts i up from 0 by one until it equals 3, then jumps to the end of the script.
        /// </summary>
        private const string CountingScript =
            "{\"name\":\"counting\",\"state\":\"autorun\",\"type\":\"test\",\"script\":["
            + "{\"cmd\":\"var\",\"name\":\"i\",\"value\":\"0\"},"
            + "{\"cmd\":\"+\",\"label\":\"loop\",\"operand1\":\"i\",\"operand2\":\"1\",\"result\":\"i\"},"
            + "{\"cmd\":\"==\",\"operand1\":\"i\",\"operand2\":\"3\",\"result\":\"done\"},"
            + "{\"cmd\":\"if\",\"operand1\":\"done\",\"goto\":\"endOfScript\"},"
            + "{\"cmd\":\"goto\",\"operand1\":\"loop\"},"
            + "{\"cmd\":\"var\",\"name\":\"never\",\"value\":\"1\"}"
            + "]}";

        private static Manuscript load(string text)
        {
            ManuscriptEngine.removeAll();
            ManuscriptEngine.allowExecution(true);
            return ManuscriptEngine.loadScript(JsonSerializer.createFromText(text));
        }

        /// <summary>
        /// Runs frames as the game does (the frame loop, then the engine's update) until the script
        /// is no longer registered, at most the given number.
        /// </summary>
        private static int runFrames(int maxFrames)
        {
            int frames = 0;
            while (frames < maxFrames && ManuscriptEngine.getCount() > 0)
            {
                EngineLoop.RunFrame();
                ManuscriptEngine.update();
                frames++;
            }
            return frames;
        }

        [Fact]
        public void ScriptLoadedFromJsonRunsToItsEndAndCompletes()
        {
            Manuscript script = load(CountingScript);
            int completed = 0;
            script.addCompletedListener(() => completed++);
            Assert.Equal(1, ManuscriptEngine.getCount());
            Assert.Equal("counting", script.getName());
            Assert.Same(Str.create("test"), script.getType());

            int frames = runFrames(100);

            Assert.Equal(1, completed);
            Assert.Equal(0, ManuscriptEngine.getCount());
            Assert.Equal("3", script.getVar("i").getValue());
            Assert.True(script.getVar("done").getValueAsBool());
            // The command after the jump to the end never ran, so its variable was never set.
            Assert.Equal("never", script.getVar("never").getValue());
            // One command a frame: var, three rounds of +, ==, if and goto (less the last goto),
            // then the frame that completes the script.
            Assert.Equal(1 + 3 * 4 - 1 + 1, frames);
            // A completed script is dropped from the engine's names too.
            Assert.Null(ManuscriptEngine.getScript("counting"));
        }

        [Fact]
        public void DelayKeepsTheScriptOnTheCommandUntilItsTimeHasPassed()
        {
            Manuscript script = load(
                "{\"name\":\"waiting\",\"state\":\"autorun\",\"script\":["
                + "{\"cmd\":\"delay\",\"time\":100},"
                + "{\"cmd\":\"var\",\"name\":\"after\",\"value\":\"yes\"}"
                + "]}");

            EngineLoop.RunFrame();
            ManuscriptEngine.update();
            Assert.Equal(0, script.getCurrentCommand());

            // 100 ms are six frames of 1/60 s, and the delay ends on the first frame past them:
            // five more frames of waiting, the one that ends it, the var command, and the frame
            // that completes the script.
            int frames = runFrames(100);
            Assert.Equal(5 + 1 + 1 + 1, frames);
            Assert.Equal("yes", script.getVar("after").getValue());
            Assert.Equal(0, ManuscriptEngine.getCount());
        }

        [Fact]
        public void OnlyAutorunScriptsOfEnabledTypesAreStepped()
        {
            Manuscript script = load(CountingScript);
            ManuscriptEngine.enableScriptsForType(Str.create("test"), false);
            runFrames(5);
            Assert.Equal(0, script.getCurrentCommand());
            Assert.False(ManuscriptEngine.isEnabledScriptsForType(Str.create("test")));

            ManuscriptEngine.enableScriptsForType(Str.create("test"), true);
            runFrames(100);
            Assert.Equal(0, ManuscriptEngine.getCount());

            // A script that is not autorun is kept for getScript but never stepped.
            ManuscriptEngine.removeAll();
            Manuscript sub = ManuscriptEngine.loadScript(JsonSerializer.createFromText(
                "{\"name\":\"sub\",\"script\":[{\"cmd\":\"var\",\"name\":\"x\",\"value\":\"1\"}]}"));
            Assert.False(sub.isAutorun());
            Assert.Equal(0, ManuscriptEngine.getCount());
            ManuscriptEngine.update();
            Assert.Equal(0, sub.getCurrentCommand());
            Manuscript copy = ManuscriptEngine.getScript("sub");
            Assert.NotSame(sub, copy);
            Assert.Equal("sub", copy.getName());
        }

        [Fact]
        public void AReplacedScriptThatFinishesLeavesItsSuccessorFoundByName()
        {
            load("{\"name\":\"same\",\"state\":\"autorun\",\"script\":["
                + "{\"cmd\":\"var\",\"name\":\"x\",\"value\":\"1\"}]}");
            ManuscriptEngine.loadScript(JsonSerializer.createFromText(
                "{\"name\":\"same\",\"state\":\"autorun\",\"script\":["
                + "{\"cmd\":\"delay\",\"time\":1000}]}"));

            // The first script runs its one command, then is completed and dropped; the second
            // still waits.
            for (int frame = 0; frame < 2; frame++)
            {
                EngineLoop.RunFrame();
                ManuscriptEngine.update();
            }

            Assert.Equal(1, ManuscriptEngine.getCount());
            Assert.NotNull(ManuscriptEngine.getScript("same"));
        }

        /// <summary>
        /// A waitForAction with a timeout and a goto label: the awaited action goes on with the next
        /// command, and the timeout jumps to the label; so does waitButtonClick's timeout.
        /// </summary>
        [Fact]
        public void WaitForActionGoesOnWhenTheActionComesAndJumpsToItsLabelOnTimeout()
        {
            const string waiting = "{\"name\":\"waitingForAction\",\"state\":\"autorun\",\"script\":["
                + "{\"cmd\":\"waitForAction\",\"action\":\"tests.awaited\",\"timeout\":\"100\",\"goto\":\"timedOut\"},"
                + "{\"cmd\":\"var\",\"name\":\"result\",\"value\":\"caught\"},"
                + "{\"cmd\":\"goto\",\"operand1\":\"endOfScript\"},"
                + "{\"cmd\":\"var\",\"label\":\"timedOut\",\"name\":\"result\",\"value\":\"timedOut\"}"
                + "]}";

            Manuscript caught = load(waiting);
            EngineLoop.RunFrame();
            ManuscriptEngine.update();
            GameContext.eventRouter.fireEvent(new ni.game.gameresources.events.ActionEvent("tests.awaited"));
            runFrames(100);
            Assert.Equal("caught", caught.getVar("result").getValue());

            Manuscript timedOut = load(waiting);
            runFrames(100);
            Assert.Equal(0, ManuscriptEngine.getCount());
            Assert.Equal("timedOut", timedOut.getVar("result").getValue());

            // waitButtonClick's label is for a timeout too.
            Manuscript buttonTimedOut = load(waiting.Replace("\"waitForAction\",\"action\":\"tests.awaited\",\"timeout\":\"100\"",
                "\"waitButtonClick\",\"timeout\":\"0\""));
            runFrames(100);
            Assert.Equal("timedOut", buttonTimedOut.getVar("result").getValue());
        }

        /// <summary>
        /// setTextFunction names its label by a path from a root object; a path whose last
        /// segment names no child finds nothing, and the script goes on.
        /// </summary>
        [Fact]
        public void SetTextOnAPathWhoseLastChildIsMissingSetsNothingAndTheRestRuns()
        {
            GameObject root = new GameObject("manuscriptTestRoot");
            try
            {
                Manuscript script = load(
                    "{\"name\":\"setTextMissing\",\"state\":\"autorun\",\"script\":["
                    + "{\"cmd\":\"var\",\"name\":\"path\",\"value\":\"manuscriptTestRoot/missing\"},"
                    + "{\"cmd\":\"var\",\"name\":\"text\",\"value\":\"hello\"},"
                    + "{\"cmd\":\"setTextFunction\",\"operand1\":\"path\",\"operand2\":\"text\"},"
                    + "{\"cmd\":\"var\",\"name\":\"x\",\"value\":\"done\"}"
                    + "]}");

                runFrames(10);
                Assert.Equal("done", script.getVar("x").getValue());
            }
            finally
            {
                Object.DestroyImmediate(root);
            }
        }

        [Fact]
        public void UnknownCommandIsSkippedAndTheRestRuns()
        {
            Manuscript script = load(
                "{\"name\":\"unknown\",\"state\":\"autorun\",\"script\":["
                + "{\"cmd\":\"noSuchCommand\",\"operand1\":\"x\"},"
                + "{\"cmd\":\"var\",\"name\":\"x\",\"value\":\"done\"}"
                + "]}");

            runFrames(10);
            Assert.Equal(0, ManuscriptEngine.getCount());
            Assert.Equal("done", script.getVar("x").getValue());
        }
    }
}
