/*
 * Edits per-object-type animator settings held in AnimatorRegistry, keyed by the animator's name:
 * the ground flag, per-sequence FPS and category. OnAnimatorSelected stores the animator, fills
 * the controls from the registry and binds fresh delegates on each call. An FPS change goes to
 * every matching entity in the level and into the registry, and apply saves the registry.
 */
using ni.animation;
using ni.animation.mesh;
using ni.game.based;
using ni.game.based.ui;
using ni.ui;
using ni.ui.controls;
using ni.utils.str;
using AnimatorPartsEditor;
using App.Coloring;
using Collections;
using Components;
using Spots;
using UnityEngine;

namespace App.Editor.Transform
{
	public class MeshAnimatorGlobalsPanel : FoldableComponent
	{
		private static readonly Str strEditorMeshAnimatorGlobalPropertiesPath = Str.create("Data/Windows/EditorMeshAnimatorGlobalProperties");
		private NISpinControl myFPSSpinControl;
		private NIDropDownList myMoveToCategoryDropDownList;
		private NIDropDownList mySequenceDropDownList;
		private MeshAnimator myMeshAnimator;
		private CheckboxControl myGroundCheckBox;

		public override void onObjectCreated()
		{
			myComponentPanelName = "MeshAnimatorGlobals";
			myPanel = GameContext.windowManager.createAsControl<UIWindowBaseObject>(myComponentPanelName);
			myPanel.loadFromFile(strEditorMeshAnimatorGlobalPropertiesPath);
			addChild(myPanel, default(Vector3));
			base.onObjectCreated();
			myFPSSpinControl = findChildByNameAndTypeDeep<NISpinControl>("FPSSpin");
			myMoveToCategoryDropDownList = findChildByNameAndTypeDeep<NIDropDownList>("MoveToCategoryDropDownList");
			mySequenceDropDownList = findChildByNameAndTypeDeep<NIDropDownList>("SequenceDropDownList");
			myGroundCheckBox = findChildByNameAndTypeDeep<CheckboxControl>("GroundCheckbox");
			myGroundCheckBox.addListener(OnGroundPressed);
		}

		/// <summary>
		/// When ApplyFoldState is true, nothing is loaded and myMeshAnimator keeps the previous
		/// selection.
		/// </summary>
		public void OnAnimatorSelected(MeshAnimatorComponent entity)
		{
			if (ApplyFoldState())
			{
				return;
			}
			myMeshAnimator = entity.GetMeshAnimator();
			myGroundCheckBox.setChecked(AnimatorRegistry.getGroundToRegistry(myMeshAnimator.getName().String));
			int fPS = AnimatorRegistry.getFPSFromRegistry(myMeshAnimator.getName().String, myMeshAnimator.getCurrentSequenceName(false).String, -1);
			// -1 is the registry's not-found value passed above; 30 is shown in that case.
			if (fPS != -1)
			{
				myFPSSpinControl.setValue(fPS, false);
			}
			else
			{
				myFPSSpinControl.setValue(30f, false);
			}
			// The delegate reads myMeshAnimator when it runs, so it follows the animator selected
			// at that time. The FPS goes to the current sequence of every instance of this type
			// and into the registry.
			myFPSSpinControl.setOnValueChangeDelegate(delegate(float fps)
			{
				SetSequenceFpsForAll(myMeshAnimator.getName(), myMeshAnimator.getCurrentSequenceName(false), (int)fps);
				AnimatorRegistry.setFPSToRegistry(myMeshAnimator.getName().String, myMeshAnimator.getCurrentSequenceName(false).String, (int)fps);
			});
			myMoveToCategoryDropDownList.initialize(AnimatorRegistry.getCategories());
			myMoveToCategoryDropDownList.setSelectedItem(Str.create(AnimatorRegistry.getCategory(myMeshAnimator.getName())));
			myMoveToCategoryDropDownList.setOnSelectItemDelegate(delegate
			{
				AnimatorRegistry.setObjectCategoryToRegistry(myMeshAnimator.getName().String, myMoveToCategoryDropDownList.getSelectedItem().String);
			});
			mySequenceDropDownList.initialize(myMeshAnimator.getSequences());
			MeshAnimator mai = myMeshAnimator;
			if (mai != null)
			{
				// Switching by index takes the FPS from the registry first, falling back to the
				// sequence's own myFPS when the registry has none.
				mySequenceDropDownList.setOnSelectItemDelegate(delegate
				{
					myMeshAnimator.setSequence(mySequenceDropDownList.getSelectedItemIndex(), SequenceSwitchType.Normal);
					int num = AnimatorRegistry.getFPSFromRegistry(myMeshAnimator.getName().String, myMeshAnimator.getCurrentSequenceName(true).String, -1);
					if (num == -1)
					{
						num = (int)mai.getSequence(myMeshAnimator.getCurrentSequenceName(true)).myFPS;
					}
					myFPSSpinControl.setValue(num, true);
				});
				mySequenceDropDownList.setSelectedItemIndex(mai.getCurrentSequenceIndex());
			}
		}

		/// <summary>
		/// Persists the registry changes the controls made, after applying tweens to instances.
		/// </summary>
		public override void apply()
		{
			TweenAnimationPanel.ApplyTweenToInstances();
			AnimatorRegistry.saveRegistry();
		}

		/// <summary>
		/// Runs only when the level object is an EELevelObject, and walks every layer. It changes
		/// entities whose BlackboardComponent type equals objectName and that have a
		/// MeshAnimatorComponent. Example: objectName "Tree", sequence "idle" and fps 24 give every
		/// Tree's idle sequence 24 FPS.
		/// </summary>
		private void SetSequenceFpsForAll(Str objectName, Str currentSequence, int fps)
		{
			LevelObject levelObject = LevelObject.getLevelObject();
			if (!(levelObject is EELevelObject eELevelObject))
			{
				return;
			}
			for (int i = 0; i < ConfigConstants.LayersNumber(); i++)
			{
				LayerEntityList<global::Core.Entity> entities = eELevelObject.getEntities(i);
				for (int num = entities.GetCount() - 1; num >= 0; num--)
				{
					global::Core.Entity k = entities.GetItem(num);
					BlackboardComponent x = k.getComponent<BlackboardComponent>(BlackboardComponent.index);
					if (!(objectName != x.GetGameObjectType()) && k.hasComponent(MeshAnimatorComponent.index))
					{
						MeshAnimator meshAnimator = k.getComponent<MeshAnimatorComponent>(MeshAnimatorComponent.index).GetMeshAnimator();
						if (meshAnimator != null)
						{
							meshAnimator.setSequenceFPS(currentSequence, fps);
						}
					}
				}
			}
		}

		/// <summary>
		/// Writes 30 FPS into the registry for every sequence of this type, removes its category
		/// entry and saves at once. Live animators keep their current FPS.
		/// </summary>
		public void GetPanelWidth()
		{
			ItemList<Str> sequences = myMeshAnimator.getSequences();
			for (int i = 0; i < sequences.GetCount(); i++)
			{
				AnimatorRegistry.setFPSToRegistry(myMeshAnimator.getName().String, sequences.get(i).String, 30);
			}
			AnimatorRegistry.removeObjectCategoryFromRegistry(myMeshAnimator.getName().String);
			AnimatorRegistry.saveRegistry();
		}

		private void OnGroundPressed(ButtonBaseControl butCtrl)
		{
			AnimatorRegistry.setGroundToRegistry(myMeshAnimator.getName().String, myGroundCheckBox.isChecked());
		}
	}
}
