/*
 * Describes one keyboard shortcut: a key, a set of Ctrl/Alt/Shift flags and an action, with an
 * optional enabled check and an optional end delegate. doAction runs the action once. A repeatable
 * shortcut then schedules a job that, after a delay, keeps calling _doAction until stop sees the
 * combination released or the enabled check fails. The modifier flags are folded into a group
 * number by ShortcutManager.calculateGroup, which the manager uses to find the shortcut when a key
 * is pressed.
 */
using Animation2;
using App;
using App.Processing;
using ni.utils.str;
using System;
using UnityEngine;

namespace ni.ui.shortcuts {
    public class Shortcut {
        private bool myCtrl;
        private bool myAlt;
        private bool myShift;
        private bool myRepeatable;
        private readonly Str myActionName;
        private KeyCode myKeyCode;
        private int myGroup;
        private int myFunctionJob;

        private readonly ActionHandler myEndProcessDelegate;
        private ActionHandler myAction;
        private ConditionCheck myEnabled;

        public Shortcut(KeyCode keyCode, Str shortcutActionName, bool ctrl, bool alt, bool shift, ActionHandler actionDelegate,
            ConditionCheck enabledDelegate = null, bool repeatable = false, ActionHandler endProcessDelegate = null) {
            myEndProcessDelegate = endProcessDelegate;
            myActionName = shortcutActionName;
            init(keyCode, ctrl, alt, shift, actionDelegate, enabledDelegate, repeatable);
        }

        /// <summary>
        /// Parses text such as "Ctrl+Shift+F". The last part is the key name, which is passed to
        /// Enum.Parse; that call throws on an unknown name. Each modifier counts if it appears
        /// anywhere in the string. This form leaves the end delegate unset.
        /// </summary>
        public Shortcut(Str str, Str shortcutActionName, ActionHandler actionDelegate, ConditionCheck enabledDelegate, bool repeatable = false) {
            myActionName = shortcutActionName;
            var keys = str.String.Split('+');
            var keyCode = (KeyCode) Enum.Parse(typeof(KeyCode), keys[keys.Length - 1]);
            init(keyCode, PositionUtils.indexOf(keys, "Ctrl") != -1, PositionUtils.indexOf(keys, "Alt") != -1,
                PositionUtils.indexOf(keys, "Shift") != -1, actionDelegate,
                enabledDelegate, repeatable);
        }

        private void init(KeyCode keyCode, bool ctrl, bool alt, bool shift, ActionHandler actionDelegate,
            ConditionCheck enabledDelegate, bool repeatable) {
            // Both constructors reach this check, so a shortcut without an action cannot be built.
            if (actionDelegate == null) {
                throw new GameDataException("Shortcut must have action");
            }

            myAction = actionDelegate;
            myEnabled = enabledDelegate;
            myKeyCode = keyCode;
            myCtrl = ctrl;
            myAlt = alt;
            myShift = shift;
            myGroup = ShortcutManager.calculateGroup(myCtrl, myAlt, myShift);
            myRepeatable = repeatable;
        }

        /// <summary>
        /// Returns true once no repeat job runs: a running one is cancelled when the combination is
        /// no longer fully held. The end delegate runs on every call either way.
        /// </summary>
        public bool stop() {
            bool success = myFunctionJob == 0;
            if (myFunctionJob > 0) {
                // Any mismatch counts as a release, so pressing an extra modifier while holding
                // the combination also ends the repeat.
                if (GameContext.windowManager.isAnyControlPressed() != myCtrl ||
                    ((GameContext.windowManager.isAnyAltPressed() != myAlt || GameContext.windowManager.isAnyShiftPressed() != myShift) ||
                     !GameContext.windowManager.isKeyPressed(myKeyCode))) {
                    GameContext.jobProcessor.Cancel(myFunctionJob);
                    myFunctionJob = 0;
                    success = true;
                }
            }

            if (myEndProcessDelegate != null) {
                myEndProcessDelegate();
            }

            return success;
        }


        public Str ActionName {
            get { return myActionName; }
        }

        public KeyCode KeyCode {
            get { return myKeyCode; }
        }

        public int Group {
            get { return myGroup; }
        }

        public bool Repeatable {
            get { return myRepeatable; }
        }

        public bool isEnabled() {
            return myEnabled == null || myEnabled();
        }


        private ConditionCheck Enabled {
            get { return myEnabled; }
            set { myEnabled = value; }
        }

        /// <summary>
        /// Repeat step: runs the action while enabled. Once the enabled check fails, it cancels the
        /// repeat job and calls stop, which then finds no job and runs only the end delegate.
        /// </summary>
        private void _doAction() {
            if (isEnabled()) {
                try {
                    myAction();
                } catch (Exception e) {
                    GameContext.errorManager.registerException(e, "");
                }
            }
            else {
                if (myFunctionJob > 0) {
                    GameContext.jobProcessor.Cancel(myFunctionJob);
                    myFunctionJob = 0;
                }
                stop();
            }
        }

        public void doAction() {
            GameContext.GetLogger(LogLevel.player)?.Log("blue", "shortcut: " + myActionName);
            // Exceptions from the action go to the error manager rather than being thrown, so the
            // manager's key handler carries on with the remaining shortcuts.
            try {
                myAction();
            } catch (Exception e) {
                GameContext.errorManager.registerException(e, "");
            }

            if (myRepeatable) {
                // The first job waits 1000 before the repeat starts. When it fires, it stores the
                // id of a new 10-interval job in myFunctionJob, so stop and _doAction always
                // cancel whichever job is current.
                myFunctionJob = GameContext.jobProcessor.Schedule(1000, () => {
                    myFunctionJob = GameContext.jobProcessor.Schedule(10, () => _doAction(), "shortcut", true, 0, null);
                    _doAction();
                }, "shortcut", false, 0, null);
            }
        }
    }
}
