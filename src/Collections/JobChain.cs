/*
 * Runs a chain of asynchronous steps: a ChainJob holds a body functor and an ordered list of Then
 * and Catch steps, and a ChainRunner drives it through callbacks. The runner first calls the body
 * with result and error continuations, then keeps asking the job to run its next step. A normal
 * result moves on to the next Then step, and an error skips ahead to the next Catch step. A step
 * that returns a ChainJob pushes it as a nested chain whose blackboard's parent is the outer
 * job's. When the outermost job runs out of steps, the done or unhandled-error callback fires, and
 * deep recursion is broken up by deferring through GameContext.jobProcessor.
 */
using System;
using System.Collections.Generic;
using App;

namespace Collections
{
    /// <summary>
    /// A step is either a Then step, run on results, or a Catch step, run on errors.
    /// </summary>
    internal class ChainStep {
        private readonly ChainContinuation myCallback;
        private readonly bool myIsCatcher;

        public ChainStep(ChainContinuation callback, bool myIsCatcher) {
            this.myCallback = callback;
            this.myIsCatcher = myIsCatcher;
        }

        public bool IsCatcher() {
            return myIsCatcher;
        }

        public object Run(object value, Blackboard blackboard) {
            // ChainJob.Execute reads a catcher's return value as a bool meaning handled, so a
            // catcher that throws counts as not handled.
            if (myIsCatcher) {
                try {
                    return myCallback(value, blackboard);
                }
                catch (Exception) {
                    return false;
                }
            }
            return myCallback(value, blackboard);
        }
    }

    public class ChainJob {
        private readonly string myName;
        internal readonly ChainFunctor myFunctor;
        private readonly List<ChainStep> mySteps = new List<ChainStep>();
        internal readonly Blackboard myBlackboard = new Blackboard();
        /// <summary>
        /// Index of the next step to consider; it is never reset, so a ChainJob passes through its
        /// steps only once.
        /// </summary>
        private int myCurrentStep;
        private readonly PerfTimer mySlowStepReporter = new PerfTimer("SlowStep");

        public ChainJob (ChainFunctor functor, string name) {
            myName = name;
            myFunctor = functor;
        }

        public Blackboard GetBlackboard() {
            return myBlackboard;
        }

        /// <summary>
        /// Runs at most one step per call and reports through exactly one of the four callbacks,
        /// which the runner answers by calling Execute again.
        /// </summary>
        public void Execute(object result, object error, ChainAction onCaught, ChainAction onError, ChainAction onResult, ChainAction onFinished) {
            if (error != null) {
                int count = mySteps.Count;
                while (myCurrentStep < count) {
                    ChainStep stepItem = mySteps[myCurrentStep];
                    // While an error is pending, Then steps are skipped and each Catch step is
                    // tried in turn; its result must be a boxed bool or the cast throws, and the
                    // first that returns true hands control back through onCaught.
                    if (stepItem.IsCatcher() && ((bool)stepItem.Run(error, myBlackboard)))
                    {
                        ++myCurrentStep;
                        onCaught(null);
                        return;
                    }
                    ++myCurrentStep;
                }
            } else {
                int count = mySteps.Count;
                while (myCurrentStep < count) {
                    ChainStep stepItem = mySteps[myCurrentStep];
                    // Without an error, Catch steps are skipped and the next Then step runs, and
                    // its result or exception goes to the runner.
                    if (!stepItem.IsCatcher()) {
                        ++myCurrentStep;
                        mySlowStepReporter.Start();
                        object stepResult = null;
                        Exception stepError = null;
                        try {
                            stepResult = stepItem.Run(result, myBlackboard);
                        } catch (Exception e) {
                            stepError = e;
                        }
                        if (stepError != null) {
                            onError(stepError);
                        } else {
                            onResult(stepResult);
                        }
                        // The timer stops after the callback returns, so the measured time
                        // includes whatever the runner ran synchronously inside it; 0.1 is in
                        // PerfTimer's units.
                        if (mySlowStepReporter.Stop() > 0.1) {
                            mySlowStepReporter.StopAndLog(myName);
                        }
                        return;
                    }
                    ++myCurrentStep;
                }
            }
            onFinished(null);
        }

        public ChainJob Catch(ChainContinuation callback) {
            ChainStep step = new ChainStep(callback, true);
            mySteps.Add(step);
            return this;
        }

        public ChainJob Then(ChainContinuation callback) {
            ChainStep step = new ChainStep(callback, false);
            mySteps.Add(step);
            return this;
        }

        /// <summary>
        /// Each call builds a new runner, and time is the budget for one synchronous stretch,
        /// checked in ChainRunner.Continue.
        /// </summary>
        public void Start(ChainContinuation doneCallback, ChainContinuation unhandelEexceptionCallback, float time = float.PositiveInfinity) {
            ChainRunner runner = new ChainRunner(doneCallback, unhandelEexceptionCallback, time);
            runner.Start(this);
        }
    }

    internal class ChainRunner
    {
        private object myError;
        private object myResult;
        private ChainJob myCurrentJob;
        private Blackboard myBlackboard;
        private readonly ChainContinuation myDoneCallback;
        private readonly ChainContinuation myUnhandledErrorCallback;
        private readonly Stack<ChainJob> myJobStack = new Stack<ChainJob>();
        /// <summary>
        /// Depth of nested Continue calls on the current stack.
        /// </summary>
        private int myLockCounter;
        /// <summary>
        /// True while the current job's body functor has not been called yet; PushJob sets it and
        /// RunJobBody clears it.
        /// </summary>
        private bool myRunJobBody = true;

        private readonly PerfTimer myWatcher = new PerfTimer("JobTimeWatcher");
        private readonly float myTimeQuoteInMilliseconds;

        public ChainRunner(ChainContinuation doneCallback, ChainContinuation unhandledErrorCallback, float time = float.PositiveInfinity) {
            myDoneCallback = doneCallback;
            myUnhandledErrorCallback = unhandledErrorCallback;
            myTimeQuoteInMilliseconds = time;
        }

        private void SetError(object error) {
            myError = error;
        }

        private void ClearError() {
            myError = null;
        }

        private void SetResultAndContinue(object result) {
            myResult = result;
            Continue();
        }

        private void SetErrorAndContinue(object error) {
            SetError(error);
            Continue();
        }

        private object OnFunctorResult(object result, Blackboard blackboard) {
            SetResultAndContinue(result);
            return null;
        }

        private object OnFunctorError(object error, Blackboard blackboard) {
            SetErrorAndContinue(error);
            return null;
        }

        private void RunJobBody() {
            // Records whether the functor already invoked one of its continuations; if it throws
            // after that, the chain has already moved on, so the exception is rethrown instead of
            // becoming a second error continuation.
            bool settled = false;
            try {
                myRunJobBody = false;
                myCurrentJob.myFunctor(
                    new ChainContinuation((r, b) => { settled = true; return OnFunctorResult(r, b); }),
                    new ChainContinuation((er, b) => { settled = true; return OnFunctorError(er, b); }));
            } catch (Exception e) {
                if (settled) {
                    throw;
                }
                SetErrorAndContinue(e);
            }
        }

        private void OnCaught(object value = null) {
            // Clearing the error puts the chain back in normal mode, and myResult keeps the value
            // it had before the error.
            this.ClearError();
            Continue();
        }

        private void OnStepError(object error) {
            SetError(error);
            Continue();
        }

        private void OnStepResult(object result) {
            // Only an object whose exact type is ChainJob is nested; an instance of a subclass
            // becomes an ordinary result.
            if (result != null && result.GetType() == typeof(ChainJob)) {
                PushJob((ChainJob)result);
            } else {
                myResult = result;
            }
            Continue();
        }

        private void OnJobFinished(object value) {
            PopJob();
            // A nested job finished, so the outer job resumes with the nested job's final result
            // and error.
            if (myCurrentJob != null) {
                Continue();
            } else if (myError != null && myUnhandledErrorCallback != null) {
                myUnhandledErrorCallback(myError, myBlackboard);
            } else if (myError == null && myDoneCallback != null) {
                myDoneCallback(myResult, myBlackboard);
            }
        }

        private void ExecuteCurrentJob() {
            myCurrentJob.Execute(myResult, myError, new ChainAction(OnCaught), new ChainAction(OnStepError), new ChainAction(OnStepResult), new ChainAction(OnJobFinished));
        }

        private void PushJob(ChainJob job) {
            if (myCurrentJob == null) {
                job.GetBlackboard().SetParent(this.myBlackboard);
            } else
            {
                job.GetBlackboard().SetParent(myCurrentJob.GetBlackboard());
            }
            myJobStack.Push(job);
            myCurrentJob = job;
            // The new job's body runs at the next Iterate, before any of its steps.
            myRunJobBody = true;
        }

        private void PopJob() {
            if (myJobStack.Count > 0) {
                // Pop removes the job that just finished, and the outer job on top, if any, is
                // resumed.
                myJobStack.Pop();
            }
            if (myJobStack.Count > 0) {
                myCurrentJob = myJobStack.Peek();
            } else {
                myCurrentJob = null;
            }
        }

        private void Iterate() {
            if (myRunJobBody)
            {
                RunJobBody();
                return;
            }
            ExecuteCurrentJob();
        }

        /// <summary>
        /// Each result or error advances the chain by calling Continue from inside a callback, so a
        /// long synchronous chain goes deeper on the stack. When the time since the outermost
        /// Continue exceeds the budget, or the depth passes 100, the next Iterate is scheduled with
        /// zero delay and this stack unwinds. With the default budget of infinity, only the depth
        /// limit applies.
        /// </summary>
        private void Continue() {
            if (myLockCounter == 0) {
                myWatcher.Start();
            }
            ++myLockCounter;
            if (myWatcher.Stop() > myTimeQuoteInMilliseconds || myLockCounter > 100) {
                GameContext.jobProcessor.Schedule(0, new JobCallback(Iterate), "JobChainIteration");
            }
            else {
                Iterate();
            }
            --myLockCounter;
        }

        public void Start(ChainJob jobChain) {
            // The root job's blackboard becomes the one passed to the final done or
            // unhandled-error callback.
            myBlackboard = jobChain.GetBlackboard();
            PushJob(jobChain);
            Continue();
        }
    }
}
