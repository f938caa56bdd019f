/*
 * Keeps the keyboard shortcut table and routes key events to it. Combinations are loaded from
 * config text files into myShortcutsCommands, keyed by action name. Each combination string
 * becomes a Shortcut stored in myShortcutsTable by modifier group and key code. On KeyDown, the
 * current modifiers pick the group, every enabled shortcut bound to the key runs, and repeatable
 * ones are remembered until a KeyUp makes their stop call succeed. registerShortcutAction binds
 * code to an action only after its combinations have been registered.
 */
using System.Collections.Generic;
using App;
using App.Processing;
using Collections;
using ni.serialization;
using ni.utils.str;
using UnityEngine;

namespace ni.ui.shortcuts {
    public class ShortcutManager {
        /// <summary>
        /// Eight slots, one per Ctrl/Alt/Shift group from calculateGroup; each holds shortcut lists
        /// indexed by (int)KeyCode.
        /// </summary>
        private readonly ItemList<ItemList<Shortcut>>[] myShortcutsTable = new ItemList<ItemList<Shortcut>>[8];
        /// <summary>
        /// Repeatable shortcuts whose repeat job may still be running; only KeyUp removes entries.
        /// </summary>
        private readonly List<Shortcut> myRepeatable = new List<Shortcut>();

        /// <summary>
        /// Maps an action name to every combination string recorded for it, plus its repeatable
        /// flag.
        /// </summary>
        private readonly Dictionary<Str, ShortcutItem> myShortcutsCommands =
            new Dictionary<Str, ShortcutItem>();

        public ShortcutManager() {
            loadShortcuts();
            GameContext.eventRouter.registerListener((KeyDownEvent evt) => {
                var group = calculateGroup(GameContext.windowManager.isAnyControlPressed(),
                    GameContext.windowManager.isAnyAltPressed(), GameContext.windowManager.isAnyShiftPressed());
                var keyCodes = myShortcutsTable[group];
                if (keyCodes != null) {
                    var shortcutList = keyCodes.get((int) evt.myKeyCode);
                    if (shortcutList != null) {
                        for (var i = 0; i < shortcutList.size(); i++) {
                            var shortcut = shortcutList.get(i);
                            if (shortcut != null && shortcut.isEnabled()) {
                                shortcut.doAction();
                                if (shortcut.Repeatable) {
                                    myRepeatable.Add(shortcut);
                                }
                            }
                        }
                    }
                }
            });
            GameContext.eventRouter.registerListener((KeyUpEvent evt) => {
                // Walks backwards so RemoveAt does not skip the next element. A shortcut whose
                // stop returns false stays listed and is tried again on the next KeyUp.
                for (var i = myRepeatable.Count - 1; i >= 0; i--) {
                    if (myRepeatable[i].stop()) {
                        myRepeatable.RemoveAt(i);
                    }
                }
            });
        }

        private class ShortcutItem {
            public readonly List<Str> commands = new List<Str>();
            public bool repeatable;
        }

        public void loadShortcuts() {
            // Custom shortcuts load second and are appended to the same actions, so they add
            // combinations rather than replace those from the first file.
            var json = JsonSerializer.createFromCommonTextFile(Str.create("Config/shortcuts"), false);
            registerShortcuts(json);
            json = JsonSerializer.createFromCommonTextFile(Str.create("Config/customshortcuts"), false);
            registerShortcuts(json);
        }

        private void registerShortcuts(JsonSerializer json) {
            if (json != null && json.validate()) {
                var shortcuts = json.getJsonSerializerArray("shortcuts");
                for (var i = 0; i < shortcuts.size(); i++) {
                    var item = shortcuts.getItem(i);
                    // One entry may list several combinations separated by ';'.
                    registerShortcutCombination(item.getString("shortcut", "").Split(';'),
                        item.getStr("shortcutAction"), item.getBool("repeatable", false));
                }
            }
        }

        /// <summary>
        /// Removes the action's bound shortcuts from every table slot its combinations map to. The
        /// combinations stay recorded, so a later registerShortcutAction binds them again.
        /// </summary>
        public void unRegisterShortcutAction(Str shortcutAction) {
            myShortcutsCommands.TryGetValue(shortcutAction, out var item);
            if (item != null) {
                foreach (var command in item.commands) {
                    var keyCode = getKeyCode(command);
                    var group = calculateGroup(command);
                    var shortcutList = myShortcutsTable[group].get((int) keyCode);
                    for (var i = shortcutList.size() - 1; i >= 0; i--) {
                        if (shortcutList.get(i).ActionName.Equals(shortcutAction)) {
                            shortcutList.removeAt(i);
                        }
                    }
                }
            }
        }

        public void addShortcut(Shortcut shortcut) {
            var keyCodes = myShortcutsTable[shortcut.Group];
            if (keyCodes == null) {
                keyCodes = new ItemList<ItemList<Shortcut>>(8);
                myShortcutsTable[shortcut.Group] = keyCodes;
            }

            var shortcutList = keyCodes.get((int) shortcut.KeyCode);
            if (shortcutList == null) {
                shortcutList = new ItemList<Shortcut>(8);
                keyCodes.set((int) shortcut.KeyCode, shortcutList);
            }

            shortcutList.add(shortcut);
        }

        /// <summary>
        /// Only records the bare key name, which maps to group 0; nothing is bound until
        /// registerShortcutAction runs.
        /// </summary>
        public void registerShortcutCombination(KeyCode keyCode, Str shortcutActionName) {
            myShortcutsCommands.TryGetValue(shortcutActionName, out var item);
            if (item == null) {
                item = new ShortcutItem();
                myShortcutsCommands.Add(shortcutActionName, item);
            }

            item.commands.Add(Str.create(keyCode.ToString()));
        }

        public void registerShortcutCombination(string[] shortcuts, Str shortcutActionName, bool repeatable) {
            myShortcutsCommands.TryGetValue(shortcutActionName, out var item);
            if (item == null) {
                item = new ShortcutItem();
                myShortcutsCommands.Add(shortcutActionName, item);
            }

            // The latest call overwrites this flag, and registerShortcutAction reads it later.
            item.repeatable = repeatable;
            var firstNew = item.commands.Count;
            for (var i = 0; i < shortcuts.Length; i++) {
                item.commands.Add(Str.create(shortcuts[i]));
            }

            // Configured combinations trigger a named shortcut event through the window manager
            // rather than a direct action.
            // Only the combinations added by this call are bound here.
            ActionHandler dispatch = () => {
                GameContext.windowManager._sys_dispatchShortcutEvent(shortcutActionName);
            };
            for (var i = firstNew; i < item.commands.Count; i++) {
                addShortcut(new Shortcut(item.commands[i], shortcutActionName, dispatch, null, item.repeatable));
            }
        }

        /// <summary>
        /// Binds actionDelegate to each recorded combination of the action; an action with no
        /// recorded combinations gets nothing. Config combinations already carry a dispatch
        /// shortcut, so a key press then runs both. The shortcut repeats if either the config or
        /// the caller asks for it.
        /// </summary>
        public void registerShortcutAction(Str shortcutAction, ActionHandler actionDelegate, ConditionCheck enabledDelegate = null,
            bool repeatable = false) {
            myShortcutsCommands.TryGetValue(shortcutAction, out var item);
            if (item != null) {
                foreach (var str in item.commands) {
                    addShortcut(new Shortcut(str, shortcutAction, actionDelegate, enabledDelegate,
                        item.repeatable || repeatable));
                }
            }
        }

        /// <summary>
        /// Uses the same parsing rule as Shortcut's string constructor, so the table slot found
        /// here matches the one addShortcut used.
        /// </summary>
        public static KeyCode getKeyCode(Str str) {
            var keys = str.String.Split('+');
            return (KeyCode) System.Enum.Parse(typeof(KeyCode), keys[keys.Length - 1]);
        }

        public static int calculateGroup(Str str) {
            var keys = str.String.Split('+');
            return calculateGroup(PositionUtils.indexOf(keys, "Ctrl") != -1, PositionUtils.indexOf(keys, "Alt") != -1,
                PositionUtils.indexOf(keys, "Shift") != -1);
        }

        public static int calculateGroup(bool ctrl, bool alt, bool shift) {
            // Ctrl, Alt and Shift are weighted 4, 2 and 1: Ctrl+Shift gives 5, no modifier gives 0
            // and all three give 7, so the result always fits the eight-slot table.
            return (ctrl ? 4 : 0) + (alt ? 2 : 0) + (shift ? 1 : 0);
        }
    }
}
