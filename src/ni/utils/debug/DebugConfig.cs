using App;
using ni.events;
using ni.game.based;
using ni.serialization;
using ni.ui;
using ni.utils.str;

namespace ni.utils.debug
{
    /// <summary>
    /// The debug menus' switches, kept by name in a JSON text file and loaded on first use, like
    /// the level editor's config. A switch that was never set reads as the caller's default.
    /// </summary>
    public static class DebugConfig
    {
        private static readonly Str filePath = Str.create("Assets/DontCommit/Resources/Common/Config/debugConfig.txt");
        private static JsonSerializer mySerializer;
        private static IListenerHolder myMouseClickListener;

        /// <summary>
        /// Reads the file again; a missing file leaves every switch at its default.
        /// </summary>
        public static void load()
        {
            Animation2.TextFileWriter config = new Animation2.TextFileWriter(filePath.String, System.Text.Encoding.UTF8);
            string saveData = config.Exists() ? config.ReadAll().Trim() : "{}";
            if (mySerializer == null)
                mySerializer = new JsonSerializer();
            mySerializer.unSerialize(saveData);
        }

        private static void save()
        {
            System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(filePath.String));
            Animation2.TextFileWriter config = new Animation2.TextFileWriter(filePath.String, System.Text.Encoding.UTF8);
            config.WriteAll(getSerializer().serialize());
        }

        private static JsonSerializer getSerializer()
        {
            if (mySerializer == null)
                load();
            return mySerializer;
        }

        public static bool getBool(string key, bool defaultValue = false)
        {
            return getSerializer().getBool(key, defaultValue);
        }

        public static void setBool(string key, bool value, bool thenSave = true)
        {
            getSerializer().add(key, value);
            if (thenSave)
                save();
        }

        /// <summary>
        /// The debug probe: while it is on, each left click logs what is known about the object
        /// under the mouse.
        /// </summary>
        public static void activateMouseClickListener(bool active)
        {
            if (myMouseClickListener != null)
            {
                myMouseClickListener.unlisten();
                myMouseClickListener = null;
            }
            if (!active)
                return;
            myMouseClickListener = GameContext.eventRouter.registerListener<MouseClickEvent>(e =>
            {
                BaseObject hovered = GameContext.windowManager.HoveredObject;
                if (e.isLeftButtonClick && hovered != null && hovered.getEntity() != null)
                    GameContext.GetLogger(null)?.Log(EntityUtils.getEntityInfo(hovered.getEntity()));
            });
        }
    }
}
