/*
 * Builds the level editor's settings menu: a list of checkboxes, each tied to one boolean key in
 * LevelEditorConfig. Every checkbox starts from the stored value. Its handler in ToggleHandlers
 * writes the new state back to the config. Some handlers also change the scene right away: terrain
 * colliders, power station production areas, or bounds visibility through LevelEditorController.
 * The static helpers can be called without a menu instance, and SetTerrainColliderEnabled also
 * keeps the terrain checkbox in step when a menu exists.
 */
using Collections;
using Core;
using Components;
using Animation2;
using ni.ui.controls;
using ni.ui;
using ni.game.based;
using ni.animation;
using ni.utils.str;
using ni.ui.alignment;
using App;
using ni.game.based.text;
using System;
using Spots;
using UnityEngine;

namespace AnimatorPartsEditor
{
  /// <summary>
  /// Closing only deactivates the menu, so one instance can be shown again through ShowAt.
  /// </summary>
  public class LevelEditorContextMenu : ContextMenuControl
  {
    /// <summary>
    /// Static and shared by all instances: it holds the terrain checkbox of the last menu built and
    /// stays null until onObjectCreated runs once.
    /// </summary>
    private static ni.ui.controls.CheckboxControl enableTerrainColliderCheckbox;

    public override void onObjectCreated()
    {
      base.onObjectCreated();
      // Keeps the object alive after it is closed, which OnCloseButtonPressed depends on because
      // it only calls setActive(false).
      this.AutoDestroy = false;
      // Each checkbox reads its key with a default value. Its handler delegate is created only on
      // first use and cached in a ToggleHandlers static field through ??, so later menus reuse the
      // same delegate.
      this.AddCheckbox("Быстрая смена сиквенса", LevelEditorConfig.GetBool("FastSequenceSwitch", false), ToggleHandlers.FastSequenceSwitchHandler ?? (ToggleHandlers.FastSequenceSwitchHandler = new ButtonBaseControl.onButtonPressed(ToggleHandlers.Instance.OnFastSequenceSwitchChanged)));
      // This is the only checkbox kept in a field, because SetTerrainColliderEnabled changes it
      // from outside. Its default is true, while every other key here defaults to false.
      enableTerrainColliderCheckbox = this.AddCheckbox("Кликабельный террейн", LevelEditorConfig.GetBool("EnableTerrainCollider", true), ToggleHandlers.TerrainColliderHandler ?? (ToggleHandlers.TerrainColliderHandler = new ButtonBaseControl.onButtonPressed(ToggleHandlers.Instance.OnTerrainColliderChanged)));
      this.AddCheckbox("Показывать системные сиквенсы", LevelEditorConfig.GetBool("ShowSystemSequences", false), ToggleHandlers.SystemSequencesHandler ?? (ToggleHandlers.SystemSequencesHandler = new ButtonBaseControl.onButtonPressed(ToggleHandlers.Instance.OnSystemSequencesChanged)));
      this.AddCheckbox("Показывать контрол фреймов", LevelEditorConfig.GetBool("ShowFrameControl", false), ToggleHandlers.FrameControlHandler ?? (ToggleHandlers.FrameControlHandler = new ButtonBaseControl.onButtonPressed(ToggleHandlers.Instance.OnFrameControlChanged)));
      this.AddCheckbox("Показывать зону электростанции", LevelEditorConfig.GetBool("ShowProductionArea", false), ToggleHandlers.ProductionAreaHandler ?? (ToggleHandlers.ProductionAreaHandler = new ButtonBaseControl.onButtonPressed(ToggleHandlers.Instance.OnProductionAreaChanged)));
      this.AddCheckbox("Показывать баундс для Логики", LevelEditorConfig.GetBool("ShowGameLogicBounds", false), ToggleHandlers.GameLogicBoundsHandler ?? (ToggleHandlers.GameLogicBoundsHandler = new ButtonBaseControl.onButtonPressed(ToggleHandlers.Instance.OnGameLogicBoundsChanged)));
      this.AddCheckbox("Показывать парты при поиске", LevelEditorConfig.GetBool("ShowPartsInSearch", false), ToggleHandlers.PartsInSearchHandler ?? (ToggleHandlers.PartsInSearchHandler = new ButtonBaseControl.onButtonPressed(ToggleHandlers.Instance.OnPartsInSearchChanged)));
      this.AddCheckbox("Отмечать не декор без логики", LevelEditorConfig.GetBool("ShowMarkForNotDecor", false), ToggleHandlers.MarkForNotDecorHandler ?? (ToggleHandlers.MarkForNotDecorHandler = new ButtonBaseControl.onButtonPressed(ToggleHandlers.Instance.OnMarkForNotDecorChanged)));
      // Runs once, after all items are added, so the menu size takes every row into account.
      this.layout();
    }

    protected override void addCloseButton()
    {
      // The close button is built from a JSON template. Its listener is attached before
      // initialize().
      ButtonControl closeButton = AnimatorRegistry.createFromJson<ButtonControl>(Str.create("rsmallbtn12"), false, false, null, null, null, false, false);
      closeButton.addListener(new ButtonBaseControl.onButtonPressed(this.OnCloseButtonPressed));
      closeButton.initialize();
      // The z offset of -0.001 places the button just in front of the menu surface.
      this.addChild(closeButton, new Vector3(0.0f, 0.0f, -0.001f), false);
      // Keeps the button out of the menu's size calculation; the RightTopLayout below pins it to
      // the top right corner instead.
      closeButton.IgnoredChildForResize = true;
      this.addTailLayout(new RightTopLayout(closeButton, this, Anchor.RIGHT_TOP, 0.0f, 0.0f));
    }

    public ni.ui.controls.CheckboxControl AddCheckbox(string text, bool isChecked, ButtonBaseControl.onButtonPressed onPressed = null)
    {
      // Every checkbox row uses the same fixed values, 2.2 and 0.28.
      return this.addCheckboxItem(text, 2.2f, 0.28f, isChecked, onPressed);
    }

    public void ShowAt(Vector2 position)
    {
      // The menu is registered as a top, non-modal system window before it is moved.
      GameContext.windowManager.addWindow(this, WindowType.SystemTopNoModal);
      Vector3 current = this.transform.position;
      // Places the menu 0.1 below the given point and keeps its current z, so its draw depth does
      // not change.
      this.transform.position = new Vector3(position.x, position.y - 0.1f, current.z);
    }

    public static void SetTerrainColliderEnabled(bool enabled)
    {
      // If no menu has been built yet, no checkbox is updated, but the colliders and the event
      // below still are.
      if ((UnityEngine.Object) LevelEditorContextMenu.enableTerrainColliderCheckbox != (UnityEngine.Object) null)
        LevelEditorContextMenu.enableTerrainColliderCheckbox.setChecked(enabled);
      LevelEditorContextMenu.ApplyTerrainColliderToPolygons(enabled);
      // Fired after the polygon colliders are switched, so listeners see the new collider state.
      GameContext.eventRouter.fireEvent<ni.game.based.LevelObject.EnableTerrainColliderEvent>(ni.game.based.LevelObject.myEnableTerrainColliderEvent);
    }

    private static void ApplyTerrainColliderToPolygons(bool enabled)
    {
      // Visits every entity on every layer, from the last layer down to layer 0.
      for (int layer = ConfigConstants.LayersNumber() - 1; layer >= 0; --layer)
      {
        LayerEntityList<Core.Entity> entities = ((EELevelObject) LevelObject.getLevelObject()).getEntities(layer);
        for (int index = entities.GetCount() - 1; index >= 0; --index)
        {
          MeshAnimatorComponent animatorComponent = entities.GetItem(index).getComponent<MeshAnimatorComponent>(MeshAnimatorComponent.index);
          // Skips entities that have no mesh animator component or whose animator is missing.
          if (animatorComponent != null && !((UnityEngine.Object) animatorComponent.GetMeshAnimator() == (UnityEngine.Object) null))
          {
            // Only animators that are TerrainPolygons carry terrain polygons; all other entities
            // are left alone.
            TerrainPolygons terrainPolygons = animatorComponent.GetMeshAnimator() as TerrainPolygons;
            if ((UnityEngine.Object) terrainPolygons != (UnityEngine.Object) null)
            {
              System.Collections.Generic.IReadOnlyList<BaseObject> polygons = terrainPolygons.getPolygons();
              for (int polygonIndex = 0; polygonIndex < polygons.Count; ++polygonIndex)
              {
                // Each element is a TerrainPolygon or a TerrainConnector, and both get the same
                // collider flag. Elements of any other type are skipped.
                TerrainPolygon terrainPolygon = polygons[polygonIndex] as TerrainPolygon;
                if ((UnityEngine.Object) terrainPolygon != (UnityEngine.Object) null)
                  terrainPolygon.getCollider().Enabled = enabled;
                else if ((UnityEngine.Object) (polygons[polygonIndex] as TerrainConnector) != (UnityEngine.Object) null)
                  ((TerrainConnector) polygons[polygonIndex]).getCollider().Enabled = enabled;
              }
            }
          }
        }
      }
    }

    /// <summary>
    /// Passes every entity on every layer; SetEntityProductionArea itself filters out the ones that
    /// are not power stations.
    /// </summary>
    public static void SetProductionAreasVisible(bool visible)
    {
      for (int layer = ConfigConstants.LayersNumber() - 1; layer >= 0; --layer)
      {
        LayerEntityList<Core.Entity> entities = ((EELevelObject) LevelObject.getLevelObject()).getEntities(layer);
        for (int index = entities.GetCount() - 1; index >= 0; --index)
          LevelEditorContextMenu.SetEntityProductionArea(entities.GetItem(index), visible);
      }
    }

    public static void SetEntityProductionArea(Core.Entity entity, bool visible)
    {
      // Only entities whose blackboard name matches electrohouse go on. The two Str values are
      // compared by object reference, because both are cast to object.
      if ((object) entity.getComponent<BlackboardComponent>(BlackboardComponent.index).GetName() != (object) Str.create("electrohouse"))
        return;
      MeshAnimatorComponent animatorComponent = entity.getComponent<MeshAnimatorComponent>(MeshAnimatorComponent.index);
      BaseObject productionArea = animatorComponent.GetMeshAnimator().getPartByType(PartTypeEnum.productionArea, false);
      // A missing production part is created first, even on a hide call. So hiding also adds the
      // part, and then turns off its renderer.
      if ((UnityEngine.Object) productionArea == (UnityEngine.Object) null)
        productionArea = ni.game.logic.BuildingCreationManager.addProductionPart(animatorComponent.GetMeshAnimator(), Str.create("productionArea"));
      if (visible)
      {
        productionArea.rendererHolder.Enabled = true;
        // Shows the area at half alpha in the shared production area color from TerrainManager.
        // updateShader applies both values.
        productionArea.setAlpha(0.5f);
        productionArea.RGBT = (Vector4) ni.terrain.TerrainManager.myProductionAreaColor;
        productionArea.updateShader();
      }
      else
        productionArea.rendererHolder.Enabled = false;
    }

    private void OnCloseButtonPressed(ButtonBaseControl button)
    {
      // Only deactivates the menu; AutoDestroy is false, so the instance survives and can be shown
      // again.
      this.setActive(false);
    }

    [Serializable]
    private sealed class ToggleHandlers
    {
      /// <summary>
      /// This one instance supplies the target of every cached delegate below.
      /// </summary>
      public static readonly LevelEditorContextMenu.ToggleHandlers Instance = new LevelEditorContextMenu.ToggleHandlers();
      /// <summary>
      /// The delegates stay null until the first menu is built; after that, onObjectCreated reuses
      /// them.
      /// </summary>
      public static ButtonBaseControl.onButtonPressed FastSequenceSwitchHandler;
      public static ButtonBaseControl.onButtonPressed TerrainColliderHandler;
      public static ButtonBaseControl.onButtonPressed SystemSequencesHandler;
      public static ButtonBaseControl.onButtonPressed FrameControlHandler;
      public static ButtonBaseControl.onButtonPressed ProductionAreaHandler;
      public static ButtonBaseControl.onButtonPressed GameLogicBoundsHandler;
      public static ButtonBaseControl.onButtonPressed PartsInSearchHandler;
      public static ButtonBaseControl.onButtonPressed MarkForNotDecorHandler;

      internal void OnFastSequenceSwitchChanged(ButtonBaseControl button)
      {
        // The sender must be the CheckboxControl itself, since the handler reads the new state
        // from it. The state is stored with the third argument set to true.
        bool flag = ((CheckboxControl) button).isChecked();
        LevelEditorConfig.SetBool("FastSequenceSwitch", flag, true);
      }

      internal void OnTerrainColliderChanged(ButtonBaseControl button)
      {
        bool flag = ((CheckboxControl) button).isChecked();
        LevelEditorConfig.SetBool("EnableTerrainCollider", flag, true);
        // Besides storing the flag, this switches the terrain colliders in the scene and syncs the
        // static checkbox.
        LevelEditorContextMenu.SetTerrainColliderEnabled(flag);
      }

      internal void OnSystemSequencesChanged(ButtonBaseControl button)
      {
        bool flag = ((CheckboxControl) button).isChecked();
        LevelEditorConfig.SetBool("ShowSystemSequences", flag, true);
      }

      internal void OnFrameControlChanged(ButtonBaseControl button)
      {
        bool flag = ((CheckboxControl) button).isChecked();
        LevelEditorConfig.SetBool("ShowFrameControl", flag, true);
      }

      internal void OnProductionAreaChanged(ButtonBaseControl button)
      {
        bool flag = ((CheckboxControl) button).isChecked();
        LevelEditorConfig.SetBool("ShowProductionArea", flag, true);
        // Shows or hides the production area of every power station right away.
        LevelEditorContextMenu.SetProductionAreasVisible(flag);
      }

      internal void OnGameLogicBoundsChanged(ButtonBaseControl button)
      {
        bool flag = ((CheckboxControl) button).isChecked();
        LevelEditorConfig.SetBool("ShowGameLogicBounds", flag, true);
        // Stores ShowGameLogicBounds, then re-applies bounds visibility using the stored
        // AllShowBoundsCheckbox value, not the flag just set. EntityHelpers.SetBoundsVisibility
        // reads ShowGameLogicBounds when it decides whether game logic bounds show.
        LevelEditorController.SetBlockerBoundsVisible(LevelEditorConfig.GetBool("AllShowBoundsCheckbox", false));
      }

      internal void OnPartsInSearchChanged(ButtonBaseControl button)
      {
        bool flag = ((CheckboxControl) button).isChecked();
        LevelEditorConfig.SetBool("ShowPartsInSearch", flag, true);
      }

      internal void OnMarkForNotDecorChanged(ButtonBaseControl button)
      {
        bool flag = ((CheckboxControl) button).isChecked();
        LevelEditorConfig.SetBool("ShowMarkForNotDecor", flag, true);
        // Turning this on or off re-applies all bounds visibility, which is where the not-decor
        // marks are drawn or cleared.
        LevelEditorController.SetAllBoundsVisible(flag);
      }
    }
  }
}
