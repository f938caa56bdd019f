using System;
using System.Collections.Generic;
using System.IO;
using App;
using Core;
using Animation2;
using AnimatorPartsEditor;
using ni.game.based;
using ni.leveleditor;
using ni.ui.controls;
using ni.utils.str;
using UnityEngine;

namespace Game.Tests
{
    /// <summary>
    /// The start that the editor panel test classes share, once for a class: the game started, the
    /// level editor opened on level 71 and a stone of the palette placed with Ctrl+click; closed
    /// after, with the objects it made. A class's fixture adds the files it puts back. Its helpers
    /// (the start, the editor opened, clicks, drags, the palette) serve every editor test class.
    /// </summary>
    public class EditorStoneSession : IDisposable
    {
        public const string ConfigFile = "Assets/DontCommit/Resources/Common/Config/levelEditorConfig.txt";

        private readonly HashSet<GameObject> myRootsBefore = new HashSet<GameObject>(EngineLoop.rootObjects());

        public EditorStoneSession() : this(true)
        {
        }

        /// <summary>With no stone: only the game started (see startGame).</summary>
        protected EditorStoneSession(bool stone)
        {
            startGame();
            if (!stone) return;
            openEditor("71");
            // A stone of the palette is placed with Ctrl+click.
            click(paletteButton("decor.stone"));
            controlClick(835, 470);
        }

        /// <summary>
        /// The scene's camera and the object with the launcher, run to the main menu; the editor's
        /// remembered settings (a developer's local file) start fresh, with the palette on the decor category.
        /// </summary>
        public static void startGame()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(ConfigFile));
            File.Delete(ConfigFile);
            GameSession.newCamera();
            new GameObject("Launcher").AddComponent<ni.core.Launcher>();
            run(400);
            LevelEditorConfig.SetString("LastSelectedObjectCategory", "decor", true);
        }

        /// <summary>Does the action and waits for the scene load that it starts.</summary>
        public static void untilLoaded(Action action)
        {
            bool loaded = false;
            ni.events.IListenerHolder holder = GameContext.eventRouter.registerListener<SceneLoadedEvent>(e => loaded = true);
            action();
            GameSession.waitFor(() => loaded);
            holder.unlisten();
        }

        /// <summary>
        /// Opens the editor on a level (or, with null, the window editor on the empty window), waits
        /// for its load, and makes layer 0 the current one, unfrozen.
        /// </summary>
        public static LevelEditorWindow openEditor(string levelNum)
        {
            untilLoaded(() =>
            {
                if (levelNum == null) CheatManager.editMeshAnimator();
                else CheatManager.openEditor(levelNum, false);
            });
            run(30);
            LayerManager.SetCurrentLayer(0, false);
            LayerManager.SetLayerFrozen(0, false);
            return mainPanel();
        }

        public virtual void Dispose()
        {
            CheatManager.getLevelEditor()?.CloseLevelEditor();
            GameContext.SetEditorMode(false);
            TimeManager.SetPauseByApplicationPause(false);
            TimeManager.SetPauseByApplicationFocus(false);
            TimeManager.SetPauseByTutorial(false);
            TimeManager.SetPauseBySystemTopWindow(false);
            TimeManager.SetPauseByLevelLogic(false);
            TimeManager.SetPauseByPauseWindow(false);
            TimeManager.SetPauseByCheatManager(false);
            foreach (GameObject root in EngineLoop.rootObjects())
            {
                if (!myRootsBefore.Contains(root)) UnityEngine.Object.DestroyImmediate(root);
            }
            File.Delete(ConfigFile);
        }

        public static void run(int frames)
        {
            for (int i = 0; i < frames; i++) EngineLoop.RunFrame();
        }

        public static Vector3 screenPoint(BaseObject control)
        {
            return Camera.main.WorldToScreenPoint(control.getCollider().Bounds.center);
        }

        public static void click(BaseObject control, int button = 0)
        {
            Vector3 p = screenPoint(control);
            Input.feedClick(p.x, p.y, button);
            run(3);
        }

        public static void click(float x, float y)
        {
            Input.feedClick(x, y);
            run(3);
        }

        /// <summary>Ctrl held a frame before the click and with it, as the host's script holds it.</summary>
        public static void controlClick(float x, float y)
        {
            Input.feedKey(KeyCode.LeftControl);
            EngineLoop.RunFrame();
            Input.feedKey(KeyCode.LeftControl);
            click(x, y);
        }

        /// <summary>Pressed at x,y, moved to x2,y2 over the given frames and released there, as the host's drag line does.</summary>
        public static void drag(float x, float y, float x2, float y2, int frames)
        {
            Input.feedDown(x, y);
            EngineLoop.RunFrame();
            for (int i = 1; i <= frames; i++)
            {
                Input.feedMove(x + (x2 - x) * i / frames, y + (y2 - y) * i / frames);
                EngineLoop.RunFrame();
            }
            Input.feedUp(x2, y2);
            run(3);
        }

        /// <summary>The main panel's palette button of the object of that name.</summary>
        public static ButtonControl paletteButton(string name)
        {
            ButtonControl button = null;
            mainPanel().findChildByNameDeep(Str.create("Content")).forEachChildren<BaseObject>(row =>
            {
                var text = row.findChildByNameAndTypeDeep<ni.game.based.text.TextObjectTMP>("ObjectNameText");
                if (text != null && text.getText() == name) button = row.findChildByNameAndTypeDeep<ButtonControl>("ObjectButton");
                return true;
            }, true);
            return button;
        }

        /// <summary>The button of a menu or panel that shows the caption.</summary>
        public static ButtonControl item(BaseObject menu, string caption)
        {
            foreach (ni.game.based.text.TextObjectTMP text in menu.GetComponentsInChildren<ni.game.based.text.TextObjectTMP>())
            {
                ButtonControl button = text.getText() == caption ? text.transform.parent.gameObject.GetComponentInChildren<ButtonControl>() : null;
                if (button != null) return button;
            }
            return null;
        }

        /// <summary>The open one (menus closed earlier are only hidden).</summary>
        public static T open<T>() where T : Component
        {
            T found = null;
            foreach (T o in UnityEngine.Object.FindObjectsOfType(typeof(T))) if (o.gameObject.activeInHierarchy) found = o;
            return found;
        }

        public static LevelEditorWindow mainPanel()
        {
            return LevelEditorController.levelEditorMainWindow.findChildByNameAndTypeDeep<LevelEditorWindow>("Data_Windows_EditorMainPanel");
        }

        public static T panelOf<T>(string window) where T : Component
        {
            return LevelEditorController.levelEditorMainWindow.findChildByNameDeep(Str.create("Data_Windows_" + window)).gameObject.GetComponentInChildren<T>();
        }
    }
}
