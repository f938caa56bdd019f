using System;
using System.Collections.Generic;
using App;
using App.Processing;
using Collections;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// The main-thread job scheduler, driven by its Update each frame as the game does, on the real
    /// clock that TimeManager keeps (seconds, read by the processor as milliseconds). A job's delay
    /// counts from the Update that takes it in.
    /// </summary>
    [Collection("GameContext")]
    public class JobProcessorTests
    {
        private float myNow;
        private readonly JobProcessor myProcessor;
        private readonly List<string> myRuns = new List<string>();

        public JobProcessorTests()
        {
            TimeManager.SetRealtimeSinceStartup(0f);
            myProcessor = new JobProcessor();
        }

        /// <summary>
        /// Moves the clock to the given millisecond and runs one frame.
        /// </summary>
        private void frameAt(float milliseconds)
        {
            myNow = milliseconds;
            TimeManager.UpdateDeltaTime(myNow / 1000f);
            myProcessor.Update();
        }

        private int schedule(long inTime, string name, bool repeat = false, int repeatCount = 0)
        {
            return myProcessor.Schedule(inTime, () => myRuns.Add(name), name, repeat, repeatCount);
        }

        [Fact]
        public void JobsRunWhenTheirTimeComesInTimeOrder()
        {
            schedule(300, "a");
            schedule(100, "b");
            schedule(200, "c");
            schedule(100, "d");
            frameAt(0);
            Assert.Empty(myRuns);
            Assert.Equal(4, myProcessor.GetPendingCount());

            frameAt(99);
            Assert.Empty(myRuns);
            frameAt(150);
            // Due at the same time, the job scheduled first runs first.
            Assert.Equal(new[] { "b", "d" }, myRuns);
            frameAt(1000);
            Assert.Equal(new[] { "b", "d", "c", "a" }, myRuns);
            Assert.Equal(0, myProcessor.GetPendingCount());
        }

        [Fact]
        public void ACancelledJobNeverRuns()
        {
            int before = schedule(100, "cancelled before it was taken in");
            int after = schedule(100, "cancelled while waiting");
            schedule(100, "kept");
            myProcessor.Cancel(before);
            frameAt(0);
            myProcessor.Cancel(after);

            frameAt(500);
            Assert.Equal(new[] { "kept" }, myRuns);
            Assert.Equal(0, myProcessor.GetPendingCount());
        }

        [Fact]
        public void CancellingAnUnknownIdDoesNothing()
        {
            schedule(100, "kept");
            myProcessor.Cancel(-12345);
            frameAt(0);
            frameAt(100);
            Assert.Equal(new[] { "kept" }, myRuns);
        }

        [Fact]
        public void ARepeatingJobRunsItsCountThenStops()
        {
            schedule(100, "tick", true, 3);
            frameAt(0);
            for (int time = 10; time <= 2000; time += 10)
            {
                frameAt(time);
            }
            Assert.Equal(new[] { "tick", "tick", "tick" }, myRuns);
            Assert.Equal(0, myProcessor.GetPendingCount());
        }

        [Fact]
        public void ARepeatingJobWithoutCountRunsUntilCancelled()
        {
            int id = schedule(100, "tick", true);
            frameAt(0);
            // Frames of 10 ms. A repeat is queued again when it runs and taken in at the next
            // frame, so its next run comes 100 ms after that frame: at 100, 210, 320, 430, 540.
            for (int time = 10; time <= 545; time += 10)
            {
                frameAt(time);
            }
            Assert.Equal(5, myRuns.Count);

            myProcessor.Cancel(id);
            for (int time = 550; time <= 2000; time += 10)
            {
                frameAt(time);
            }
            Assert.Equal(5, myRuns.Count);
            Assert.Equal(0, myProcessor.GetPendingCount());
        }

        [Fact]
        public void AJobNeedsANameAndARepeatNeedsADelay()
        {
            Assert.Throws<ArgumentNullException>(() => myProcessor.Schedule(10, () => { }, ""));
            Assert.Throws<Animation2.GameDataException>(() => myProcessor.Schedule(0, () => { }, "every frame", true));
        }

        [Fact]
        public void FrameListenersJoinAtTheNextFrameAndGetTheElapsedMilliseconds()
        {
            List<float> deltas = new List<float>();
            ProgressHandler listener = delta => deltas.Add(delta);
            frameAt(0);
            myProcessor.AddFrameListener(listener);
            Assert.Equal(0, myProcessor.GetFrameListenerCount());
            frameAt(40);
            frameAt(100);
            myProcessor.RemoveFrameListener(listener);
            frameAt(200);

            Assert.Equal(new[] { 40f, 60f }, deltas);
            Assert.Throws<Animation2.GameDataException>(() =>
            {
                myProcessor.AddFrameListener(listener);
                myProcessor.AddFrameListener(listener);
            });
        }
    }
}
