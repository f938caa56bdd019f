/*
 * Central switch for the level editor's editing tools, with at most one current tool at a time.
 * Each Edit* method registers a per-frame update, clears the selection, opens its own static tool
 * instance and makes it current. ReleaseEditor and CloseEditor take that tool off again.
 * ShowContextMenu builds the scene overlay menu: the current tool adds its items first, then every
 * tool in myEditors that accepts the selected object.
 */
using System;
using ni.ui.controls;
using ni.game.logic;
using Core;
using Components;
using ni.leveleditor;
using Collections;
using ni.ui;
using ni.utils.str;
using ni.animation.mesh;
using Events;
using ni.game.based;
using App.Processing;
using AnimatorPartsEditor;
using UnityEngine;

namespace App
{
  public static class EditorController
  {
    /// <summary>
    /// These are separate instances from the tool fields below. They are used only to add context
    /// menu entries for the selected object.
    /// </summary>
    private static readonly PooledList<IContextMenuHost> myEditors = EditorController.CreateEditors();
    private static readonly PolygonEditTool myMeshPolygonEditor = new PolygonEditTool();
    private static readonly MultilineEditor myMultilineEditor = new MultilineEditor();
    private static readonly TerrainPolygonEditor myTerrainPolygonsEditor = new TerrainPolygonEditor();
    private static readonly BoundsEditor myBoundsEditor = new BoundsEditor();
    private static readonly TerrainEditor myRuler = new TerrainEditor();
    /// <summary>
    /// Null means no tool is open. The frame listener and ShowContextMenu both check for this.
    /// </summary>
    private static IContextMenuHost myCurrentEditor;

    private static void UpdateCurrentEditor(float deltaTime)
    {
      if (myCurrentEditor == null)
        return;
      // Called every frame while registered; it does nothing while no tool is current.
      myCurrentEditor.update();
    }

    private static PooledList<IContextMenuHost> CreateEditors()
    {
      PooledList<IContextMenuHost> editors = new PooledList<IContextMenuHost>(4, false, "");
      editors.add((IContextMenuHost) new PolygonEditTool());
      editors.add((IContextMenuHost) new TerrainPolygonEditor());
      editors.add((IContextMenuHost) new BoundsEditor());
      editors.add((IContextMenuHost) new MultilineEditor());
      editors.add((IContextMenuHost) new ObjectWindowController());
      return editors;
    }

    public static void ShowContextMenu(Vector2 position = default (Vector2))
    {
      BaseObject selectedObject = null;
      // Only a single selected entity counts; with no selection or several, selectedObject stays
      // null.
      Core.Entity selected = SelectionManager.GetSingleSelected();
      if (selected != null)
        selectedObject = selected.getComponent<EntityTransform>(EntityTransform.index).GetBaseObject();
      SceneOverlayMenu menu = BaseObject.createObject<SceneOverlayMenu>(null);
      if (myCurrentEditor != null)
        myCurrentEditor.Show(selectedObject, (ContextMenuControl) menu);
      if ((UnityEngine.Object) selectedObject != (UnityEngine.Object) null)
      {
        for (int index = 0; index < myEditors.GetCount(); ++index)
        {
          IContextMenuHost editor = myEditors.GetItem(index);
          // Each registered tool decides for itself whether it applies, so several tools can add
          // entries to the same menu.
          if (editor.CanOpenFor(selectedObject))
            editor.Show(selectedObject, (ContextMenuControl) menu);
        }
        // The selected entity's own menu: its worker base, blackboard, brain, path and logs panels.
        menu.addButtonItem("Entity", 4f, 0.28f, (ButtonBaseControl.onButtonPressed) (_ =>
        {
          ObjectContextMenu.ShowContextMenu(selected);
          // The overlay menu is destroyed once the entity menu opens in its place.
          menu.destroy();
        }));
      }
      // The flag tells the menu whether a tool is currently open.
      menu.Build(myCurrentEditor != null);
      // A zero vector means no position was given, so a request for exactly (0, 0) also takes the
      // under-mouse branch.
      if (position != new Vector2())
      {
        Vector3 current = menu.transform.position;
        menu.transform.position = new Vector3(position.x, position.y, current.z);
      }
      else
      {
        GameContext.windowManager.addWindow((BaseObject) menu, WindowType.SystemTopNoModal);
        menu.setPositionUnderMouse();
      }
    }

    public static void ReleaseEditor(IContextMenuHost editor)
    {
      // A tool that is not current cannot release anything, so a stale tool cannot unhook the
      // active one.
      if (myCurrentEditor != editor)
        return;
      // Takes the update callback off the job processor, paired with the AddFrameListener call
      // used by every Edit* method when a tool opens.
      GameContext.jobProcessor.RemoveFrameListener(new ProgressHandler(EditorController.UpdateCurrentEditor));
      myCurrentEditor = null;
    }

    public static void CloseEditor()
    {
      if (myCurrentEditor == null)
        return;
      // This clears the current tool only after Hide; with it null, the frame callback returns
      // early.
      myCurrentEditor.Hide();
      myCurrentEditor = null;
    }

    public static bool HasActiveEditor()
    {
      return myCurrentEditor != null;
    }

    public static void ToggleEditorActive()
    {
      if (myCurrentEditor == null)
        return;
      // The current tool must also be a BaseObject, or this cast throws.
      BaseObject baseObject = (BaseObject) myCurrentEditor;
      baseObject.setActive(!baseObject.isActive());
    }

    public static void EditMeshAnimator(MeshAnimator animator)
    {
      GameContext.jobProcessor.AddFrameListener(new ProgressHandler(EditorController.UpdateCurrentEditor));
      SelectionManager.ClearSelection();
      // Binds the animator's entity to the level editor before the multiline tool opens on it.
      CheatManager.getLevelEditor().BindEntity(animator.getEntity());
      EditorController.myMultilineEditor.OpenEditor(animator);
      EditorController.myCurrentEditor = (IContextMenuHost) EditorController.myMultilineEditor;
    }

    public static void EditMeshPolygon(MeshPolygon polygon = null)
    {
      GameContext.jobProcessor.AddFrameListener(new ProgressHandler(EditorController.UpdateCurrentEditor));
      SelectionManager.ClearSelection();
      // With no polygon given, a new one is created and added to the current layer, then edited.
      if ((UnityEngine.Object) polygon == (UnityEngine.Object) null)
      {
        polygon = MeshPolygonClass.build(SystemStrings.strsyswhitepixel, false);
        polygon.IgnoredChildForResize = true;
        polygon.TransformDataComponent.SetAutoUpdate(true);
        polygon.registerForUpdates();
        polygon.registerHoverCollider(polygon.getCollider(), null);
        // The new polygon gets black HSBA at half alpha and sequence 0, and registers for updates
        // and hover events so it can be edited at once.
        polygon.HSBA = new Vector4(0.0f, 0.0f, 0.0f, 0.5f);
        polygon.updateShader();
        polygon.setSequence(0, SequenceSwitchType.Normal);
        ((EELevelObject) LevelObject.getLevelObject()).addEntity(LayerManager.GetCurrentLayer(), polygon.getEntity());
      }
      CheatManager.getLevelEditor().BindEntity(polygon.getEntity());
      EditorController.myMeshPolygonEditor.BeginEditing(polygon);
      EditorController.myCurrentEditor = (IContextMenuHost) EditorController.myMeshPolygonEditor;
    }

    public static void EditTerrainPolygons(TerrainPolygons polygons = null)
    {
      GameContext.jobProcessor.AddFrameListener(new ProgressHandler(EditorController.UpdateCurrentEditor));
      SelectionManager.ClearSelection();
      // The polygon set may be null; it is passed to the tool unchanged.
      EditorController.myTerrainPolygonsEditor.OpenEditor(polygons);
      EditorController.myCurrentEditor = (IContextMenuHost) EditorController.myTerrainPolygonsEditor;
    }

    public static void EditBounds(Str name, int itemIndex, int polygonIndex)
    {
      GameContext.jobProcessor.AddFrameListener(new ProgressHandler(EditorController.UpdateCurrentEditor));
      SelectionManager.ClearSelection();
      EditorController.myBoundsEditor.Open(name, itemIndex, polygonIndex);
      EditorController.myCurrentEditor = (IContextMenuHost) EditorController.myBoundsEditor;
    }

    public static void EditRuler()
    {
      GameContext.jobProcessor.AddFrameListener(new ProgressHandler(EditorController.UpdateCurrentEditor));
      SelectionManager.ClearSelection();
      EditorController.myRuler.Open();
      EditorController.myCurrentEditor = (IContextMenuHost) EditorController.myRuler;
    }
  }
}
