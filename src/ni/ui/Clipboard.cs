/*
 * Keeps a process-wide clipboard that mirrors the operating system copy buffer as a string and a
 * parsed float, and also holds keyed objects and a set of copied level entities. The String and
 * Float getters first re-read the system buffer, so a copy made in another application replaces
 * the cached values. The setters write through to the system buffer via setString. Copied entities
 * are hidden and parented under one lazily built holder object, and each new copy destroys the
 * live entities held from the previous copy.
 */
using System.Collections.Generic;
using App;
using App.Processing;
using Collections;
using Components;
using Core;
using ni.game.based;
using ni.utils.math;
using ni.utils.str;
using UnityEngine;
using Entity = Core.Entity;

namespace ni.ui
{
    public static class Clipboard
    {
        public static readonly Str CLIPBOARD_COPY = Str.create("clipboard.copy");
        public static readonly Str CLIPBOARD_INSERT = Str.create("clipboard.insert");

        /// <summary>
        /// Highlight colour built from a hex string through the fromHex extension.
        /// </summary>
        public static readonly Color CLIPBOARD_ACTIVE = "174fd0".fromHex();

        /// <summary>
        /// Parent for hidden entity copies; it stays null until getClipboardHolder first needs it.
        /// </summary>
        private static BaseObject myClipboardHolder;

        /// <summary>
        /// Entities from the latest addEntitiesToClipboard call; only entities that have an
        /// EntityTransform are added.
        /// </summary>
        private static readonly ItemList<Entity> myClipboardEntities = new ItemList<Entity>(8);

        /// <summary>
        /// Cached float form of the clipboard; it changes only when the text parses, so unparsable
        /// text leaves the last number in place.
        /// </summary>
        private static float  myFloat;
        private static string myString = "";
        /// <summary>
        /// Keyed object storage kept apart from the text buffer and filled only through
        /// setToClipboard.
        /// </summary>
        private static readonly HashMap<Str, object> myClipboardObjects = new HashMap<Str, object>(true, "");

        static Clipboard()
        {
            GameContext.shortcutManager.registerShortcutAction(CLIPBOARD_COPY, new ActionHandler(() =>
            {
            }), new ConditionCheck(() => true), false);
            GameContext.shortcutManager.registerShortcutAction(CLIPBOARD_COPY, new ActionHandler(() =>
            {
            }), new ConditionCheck(() => true), false);
        }

        public static void setToClipboard(Str key, object obj) => myClipboardObjects.Put(key, obj);

        public static object getFromClipboard(Str key) => myClipboardObjects[key];

        /// <summary>
        /// Text view of the clipboard; for example, if the system buffer holds "abc", the getter
        /// returns "abc" and Float keeps its previous value.
        /// </summary>
        public static string String
        {
            get
            {
                checkSystemBuffer();
                return myString;
            }
            set
            {
                setString(value);
                // The float is updated only when the text parses; otherwise it keeps its old
                // value.
                if (NIMathUtils.TryParse(value, out float val)) myFloat = val;
            }
        }

        public static float Float
        {
            get
            {
                checkSystemBuffer();
                return myFloat;
            }
            set
            {
                myFloat = value;
                // Uses the shared culture from StringUtils so the text written to the system
                // buffer is formatted the same way on every machine.
                setString(value.ToString(StringUtils._cultureInfo));
            }
        }

        public static EntityList<Entity> ClipboardEntities => myClipboardEntities;

        /// <summary>
        /// Replaces the clipboard contents: live entities from the last copy are removed from the
        /// entity engine before the list is cleared and refilled.
        /// </summary>
        public static void addEntitiesToClipboard(List<Entity> selectedEntities)
        {
            for (int i = 0; i < myClipboardEntities.Size(); i++)
            {
                Entity entity = myClipboardEntities.Get(i);
                if (entity.isAlive())
                    GameContext.entityEngine.removeEntity(entity);
            }

            myClipboardEntities.Clear();
            for (int i = 0; i < selectedEntities.Count; i++)
            {
                Entity entity = selectedEntities[i];
                EntityTransform comp = entity.getComponent<EntityTransform>(EntityTransform.index);
                if (comp != null)
                {
                    myClipboardEntities.Add(entity);
                    // Deactivates the copy and parents it under the holder at its current
                    // position, so it stays out of the scene until pasted.
                    comp.GetBaseObject().setActive(false);
                    getClipboardHolder().addChild(comp.GetBaseObject(), comp.GetPosition(), false);
                }
            }
        }

        /// <summary>
        /// Pulls the current system buffer into the cache; a null buffer becomes an empty string,
        /// so the String getter never returns null.
        /// </summary>
        private static void checkSystemBuffer()
        {
            string buff = UnityEngine.GUIUtility.systemCopyBuffer;
            if (buff == null)
                buff = string.Empty;

            setString(buff);
            if (NIMathUtils.TryParse(buff, out float val)) myFloat = val;
        }

        private static void setString(string value)
        {
            myString = value;
            // Writes the system buffer once when it does not already read back equal to the value.
            if (UnityEngine.GUIUtility.systemCopyBuffer != value)
                UnityEngine.GUIUtility.systemCopyBuffer = value;
        }

        /// <summary>
        /// Creates the holder on first use and parks it through WindowManager; every later call
        /// returns the same object.
        /// </summary>
        private static BaseObject getClipboardHolder()
        {
            if (myClipboardHolder == null)
            {
                myClipboardHolder = BaseObjectClass.build("LevelEditorClipboardHolder", true);
                WindowManager.park(myClipboardHolder, default);
            }

            return myClipboardHolder;
        }
    }
}
