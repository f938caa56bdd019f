/*
 * Builds a named LevelEditorMainWindow: it starts the object's creation, sets its name, then calls
 * onObjectCreated directly, so the name is already set when setup runs.
 */
using ni.game.based;
using AnimatorPartsEditor;

namespace BoundsEditing
{
    public abstract class WindowFactory : LevelEditorMainWindow
    {
        public static LevelEditorMainWindow CreateWindow(string name)
        {
            var window = BaseObject.startObjectCreation<LevelEditorMainWindow>(null);
            InitWindow(window, name);
            return window;
        }

        public static void InitWindow(LevelEditorMainWindow window, string name)
        {
            window.name = name;
            window.onObjectCreated();
        }
    }
}
