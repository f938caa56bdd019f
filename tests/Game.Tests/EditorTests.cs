using System;
using System.IO;
using App;
using Core;
using ni.game.based;
using ni.serialization;
using ni.utils.str;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// The level editor's work on files: saving the edited level to the text file it is loaded
    /// from, and the temporary copy of the level that it keeps while editing and drops when a new
    /// editing session starts.
    /// </summary>
    [Collection("GameContext")]
    public class EditorTests
    {
        [Fact]
        public void SavedLevelIsWrittenToItsFileAndReadBackFromIt()
        {
            // A loaded level has a name (the file's, or its number).
            LevelObject level = LevelObject.createLevelObject(typeof(EELevelObject));
            level.setLevelName(Str.create("901"));
            LevelEditorController editor = LevelEditorController.levelEditor;
            Str levelPath = Str.create("Data/Levels/level901");
            string file = "Assets/Resources/Common/Data/Levels/level901.txt";
            try
            {
                editor.MarkDirty(true);
                editor.SaveLevel(levelPath);

                // Saving clears the unsaved-changes flag, and the file is where the level
                // loader looks for the level's path: one entry per layer.
                Assert.False(editor.GetDirty());
                Assert.True(File.Exists(file));
                JsonSerializer saved = JsonSerializer.createFromCommonTextFile(levelPath);
                Assert.Equal(ConfigConstants.LayersNumber(), saved.getJsonSerializerArray("layers").size());
            }
            finally
            {
                File.Delete(file);
                // The level is closed, so that no other test finds it open.
                UnityEngine.Object.DestroyImmediate(level.gameObject);
            }
        }

        [Fact]
        public void TemporaryCopyIsKeptUntilTheHistoryIsCleared()
        {
            // A loaded level has a name (the file's, or its number).
            LevelObject level = LevelObject.createLevelObject(typeof(EELevelObject));
            level.setLevelName(Str.create("901"));
            LevelEditorController editor = LevelEditorController.levelEditor;
            string saves = Path.Combine(Path.GetTempPath(), "editor-tests-" + Guid.NewGuid().ToString("N"));
            string before = GameContext.ApplicationSavesPath;
            GameContext.SetApplicationSavesPath(saves);
            try
            {
                // The copy keeps unsaved changes without touching the level file; its folder
                // name marks it as a temporary level.
                editor.MarkDirty(true);
                editor.SaveTempLevel();
                Assert.True(File.Exists(saves + "/editor/tempLevel/level.txt"));
                Assert.True(editor.GetDirty());

                LevelEditorController.ClearUndoHistory();
                Assert.False(Directory.Exists(saves + "/editor/tempLevel"));
                // With nothing kept, clearing again does nothing.
                LevelEditorController.ClearUndoHistory();
            }
            finally
            {
                GameContext.SetApplicationSavesPath(before);
                if (Directory.Exists(saves))
                    Directory.Delete(saves, true);
                UnityEngine.Object.DestroyImmediate(level.gameObject);
            }
        }
    }
}
