/*
 * Shows one mesh animator's sequence, camera, frame, FPS and runtime flags in an editor panel, and
 * writes control changes back to it. LoadAnimator, reached through CanEditEntity, stores the
 * animator in myCurrentMeshAnimator and fills the controls. The callbacks wired in onObjectCreated
 * then act on that stored animator. A picked sequence is either switched at once or queued in a
 * static per-instance list, which SetupSequenceChain and PlayNextSequence drain one name per end
 * of animation. The camera spin control holds positions in the static cameraList rather than
 * camera indices, and reset applies the last queued name and unpauses.
 */
using System;
using System.Collections.Generic;
using Animation2;
using App.Coloring;
using Collections;
using Core;
using Spots;
using ni.animation.mesh;
using ni.game.based;
using ni.game.based.ui;
using ni.ui;
using ni.ui.controls;
using Components;
using ni.utils.str;
using ni.leveleditor;
using UnityEngine;

namespace App.Editor.Transform
{
	public class MeshAnimatorComponentPanel : FoldableComponent
	{
		private NIDropDownList myMeshAnimatorSequenceList;
		private EditBoxControl mySpinCamerasControl;
		/// <summary>
		/// Queue of sequence names waiting to play, keyed by animator instance ID and shared by
		/// every panel instance; the code treats a null lookup as no queue yet for that animator.
		/// </summary>
		private static readonly HashMap<int, List<Str>> playingSequences = new HashMap<int, List<Str>>(false, "");
		private NISpinControl myFpsSpinControl;
		private NISpinControl myFrameSpinControl;
		private CheckboxControl myUseAlphaWithColliderCheckbox;
		private CheckboxControl myEnableAtRuntimeCheckbox;
		private CheckboxControl myStopAnimationCheckbox;
		private MeshAnimator myCurrentMeshAnimator;
		private static readonly Str strEditorMeshAnimatorComponentPanelPath = Str.create("Data/Windows/EditorMeshAnimatorComponentPanel");
		/// <summary>
		/// Maps each camera spin control position to a real camera index; UpdateCameraList rebuilds
		/// it and OnCameraValueUpdate reads it, so both must see the same contents.
		/// </summary>
		private static List<int> cameraList = new List<int>();

		public override void onObjectCreated()
		{
			myComponentPanelName = "MeshAnimatorComponent";
			myPanel = GameContext.windowManager.createAsControl<UIWindowBaseObject>(myComponentPanelName);
			myPanel.loadFromFile(strEditorMeshAnimatorComponentPanelPath);
			addChild(myPanel, default(Vector3));
			base.onObjectCreated();
			// The deep child searches below only find controls after the window file has been
			// loaded and the panel added as a child.
			myMeshAnimatorSequenceList = findChildByNameAndTypeDeep<NIDropDownList>("MeshAnimatorSequenceList");
			// The camera control is built in code rather than looked up in the window file.
			mySpinCamerasControl = CreateCamerasSpinControl();
			myFpsSpinControl = findChildByNameAndTypeDeep<NISpinControl>("FpsSpinControl");
			myFrameSpinControl = findChildByNameAndTypeDeep<NISpinControl>("FrameSpinControl");
			myUseAlphaWithColliderCheckbox = findChildByNameAndTypeDeep<CheckboxControl>("UseAlphaWithColliderCheckbox");
			myEnableAtRuntimeCheckbox = findChildByNameAndTypeDeep<CheckboxControl>("EnableAtRuntimeCheckbox");
			myStopAnimationCheckbox = findChildByNameAndTypeDeep<CheckboxControl>("StopAnimationCheckbox");
			myMeshAnimatorSequenceList.setOnSelectItemDelegate(OnSequenceSelected);
			mySpinCamerasControl.setOnValueUpdateDelegate(OnCameraValueUpdate);
			myFrameSpinControl.setOnValueChangeDelegate(OnFrameChanged);
			myFpsSpinControl.setOnValueChangeDelegate(OnFpsChanged);
			myUseAlphaWithColliderCheckbox.addListener(OnUseAlphaWithColliderPressed);
			myEnableAtRuntimeCheckbox.addListener(OnEnableAtRuntimePressed);
			myStopAnimationCheckbox.addListener(OnStopAnimationPressed);
		}

		/// <summary>
		/// Stops the updater, and in the stop callback switches to the head of the queue, removes
		/// that head and resumes play. While names remain it installs the hook again, so the next
		/// end of animation plays the next name.
		/// </summary>
		private void PlayNextSequence(AnimationComponent deltaTimeUpdaterComponent, List<Str> sequenceName)
		{
			deltaTimeUpdaterComponent.Stop(delegate
			{
				MeshAnimator meshAnimator = (MeshAnimator)deltaTimeUpdaterComponent.TargetObject();
				meshAnimator.setSequence(sequenceName[0], SequenceSwitchType.Normal);
				// sequenceName is the same list object stored in playingSequences, so this removal
				// also shrinks the shared queue.
				sequenceName.RemoveAt(0);
				deltaTimeUpdaterComponent.Play();
				UpdateCameraList(meshAnimator);
				// The editor view is refreshed only if this animator is still the one the panel
				// shows, since the user may have selected another entity while the chain ran.
				if (myCurrentMeshAnimator == meshAnimator)
				{
					EntityHelpers.updatePartVisibilityForSelected();
					GameContext.eventRouter.fireEvent(new EditorEvent());
				}
				myFpsSpinControl.setValue(meshAnimator.getCurrentSequenceFPS(), false);
				if (sequenceName.Count != 0)
				{
					SetupSequenceChain(meshAnimator, sequenceName);
				}
			}, SequenceSwitchType.Normal);
		}

		/// <summary>
		/// Range 0 to 7, cycled, starting at 6; UpdateCameraList later narrows the maximum to the
		/// camera list's size.
		/// </summary>
		private EditBoxControl CreateCamerasSpinControl()
		{
			EditBoxControl editBoxControl = EditBoxControlClass.build("mySpinCamerasControl", 0.7f, 0.28f, false, true);
			editBoxControl.HasInputField = false;
			editBoxControl.setMinValue(0f, true);
			editBoxControl.setMaxValue(7f, true);
			editBoxControl.IsCycled = true;
			editBoxControl.setValue(6f, true);
			addChild(editBoxControl, new Vector3(-0.85f, -0.9f, -0.0001f));
			return editBoxControl;
		}

		/// <summary>
		/// Hooks the end of the current animation: on the animator when the current sequence has no
		/// mainSequence, otherwise on that mainSequence. When the hook fires with the queue empty
		/// it clears the animator's hook; otherwise it plays the next name. Example: queue [A, B]
		/// plays A at the next end, then B at the end after that.
		/// </summary>
		private void SetupSequenceChain(MeshAnimator meshAnimator, List<Str> sequenceName)
		{
			if (meshAnimator.getCurrentSequence().mainSequence == null)
			{
				meshAnimator.setEndAnimationHook(delegate
				{
					if (sequenceName.Count == 0)
					{
						meshAnimator.setEndAnimationHook(null);
					}
					else
					{
						PlayNextSequence(meshAnimator.DeltaTimeUpdaterComponent, sequenceName);
					}
				});
			}
			else
			{
				meshAnimator.getCurrentSequence().mainSequence.endOfAnimationHook = delegate
				{
					if (sequenceName.Count == 0)
					{
						meshAnimator.setEndAnimationHook(null);
					}
					else
					{
						PlayNextSequence(meshAnimator.DeltaTimeUpdaterComponent, sequenceName);
					}
				};
			}
		}

		/// <summary>
		/// Applies only the last queued name, skipping any in between: queue [A, B, C] forces C,
		/// then empties. It also unpauses the updater, which OnFrameChanged pauses.
		/// </summary>
		public override void reset()
		{
			base.reset();
			if (myCurrentMeshAnimator.isAlive())
			{
				int instanceID = myCurrentMeshAnimator.GetInstanceID();
				if (playingSequences[instanceID] != null && playingSequences[instanceID].Count > 0)
				{
					myCurrentMeshAnimator.setSequence(playingSequences[instanceID][playingSequences[instanceID].Count - 1], SequenceSwitchType.Force);
					playingSequences[instanceID].Clear();
				}
				myCurrentMeshAnimator.DeltaTimeUpdaterComponent.SetPaused(false);
			}
			myCurrentMeshAnimator = null;
		}

		/// <summary>
		/// True only when the entity has a MeshAnimatorComponent whose animator is not
		/// TerrainPolygons and LoadAnimator accepts it; LoadAnimator also makes that animator the
		/// current one.
		/// </summary>
		public bool CanEditEntity(global::Core.Entity mEntity)
		{
			MeshAnimatorComponent meshAnimatorComponent = mEntity.getComponent<MeshAnimatorComponent>(MeshAnimatorComponent.index);
			if (meshAnimatorComponent != null && !(meshAnimatorComponent.GetMeshAnimator() is TerrainPolygons) && LoadAnimator(meshAnimatorComponent.GetMeshAnimator()))
			{
				return true;
			}
			return false;
		}

		public bool LoadAnimator(MeshAnimator meshAnimator)
		{
			// The animator is stored before the fold check, so the callbacks target it even when
			// the panel is folded and its controls are left unfilled.
			myCurrentMeshAnimator = meshAnimator;
			if (ApplyFoldState())
			{
				return true;
			}
			if (meshAnimator != null)
			{
				List<Str> list = new List<Str>();
				meshAnimator.getSequences().copyTo(list);
				// Unless ShowSystemSequences is set, names containing "new", "del", "in" or "out"
				// are hidden, in any case. Example: "FadeOut" is dropped and "Idle" is kept. The
				// loop runs backwards so removals don't shift entries that are still to be
				// checked.
				if (!LevelEditorConfig.GetBool("ShowSystemSequences", false))
				{
					for (int num = list.Count - 1; num >= 0; num--)
					{
						string str = list[num].ToString().ToLower();
						if (str.Contains("new") || str.Contains("del") || str.Contains("in") || str.Contains("out"))
						{
							list.Remove(list[num]);
						}
					}
				}
				myMeshAnimatorSequenceList.initialize(list);
				myMeshAnimatorSequenceList.setSelectedItem(meshAnimator.getCurrentSequenceName(true));
				UpdateCameraList(meshAnimator);
				myFpsSpinControl.setValue(meshAnimator.getCurrentSequenceFPS(), false);
				myUseAlphaWithColliderCheckbox.setChecked(meshAnimator.rendererHolder.useAlphaWithCollider);
				myEnableAtRuntimeCheckbox.setChecked(meshAnimator.DeltaTimeUpdaterComponent.EnableAtRuntime());
				myStopAnimationCheckbox.setChecked(meshAnimator.DeltaTimeUpdaterComponent.StopAnimation());
				UpdateFrameControl(meshAnimator);
				return true;
			}
			return false;
		}

		/// <summary>
		/// With more than one camera, lists the indices whose base-sequence slot is original or
		/// flipped, or every index if none is. With zero or one camera the list is just [6].
		/// Example: 8 cameras with originals at 0, 2 and 4 give [0, 2, 4], max 2, and camera 4
		/// shows as position 2.
		/// </summary>
		private void UpdateCameraList(MeshAnimator meshAnimator)
		{
			if (meshAnimator != null && mySpinCamerasControl != null)
			{
				cameraList.Clear();
				int camerasCount = meshAnimator.getCamerasCount();
				if (camerasCount > 1)
				{
					for (int i = 0; i < camerasCount; i++)
					{
						Sequence sequence = meshAnimator.getBaseSequence().myCameras.get(i);
						if (sequence != null && (sequence.isOriginalSequence || sequence.isFlippedSequence))
						{
							cameraList.Add(i);
						}
					}
					if (cameraList.Count == 0)
					{
						for (int j = 0; j < camerasCount; j++)
						{
							cameraList.Add(j);
						}
					}
				}
				else
				{
					cameraList.Add(6);
				}
				if (cameraList.Count >= 1)
				{
					mySpinCamerasControl.setMaxValue(cameraList.Count - 1, false);
				}
				else
				{
					mySpinCamerasControl.setMaxValue(0f, false);
				}
				int num = meshAnimator.getCameraIndex();
				// When the current camera is not in the list, the current sequence's copy camera
				// is used instead; if that is -1 or also missing, an error is logged and IndexOf
				// yields -1.
				if (cameraList.IndexOf(num) == -1)
				{
					num = meshAnimator.getCurrentSequence().myCopyCamera;
					if (num == -1 || !cameraList.Contains(num))
					{
						GameContext.GetLogger(LogLevel.error)?.Log("InvalidSequenceState, animator: " + meshAnimator.getName()?.ToString() + " camera: " + meshAnimator.getCameraIndex());
					}
				}
				mySpinCamerasControl.setValue(cameraList.IndexOf(num), true);
			}
		}

		private void UpdateFrameControl(MeshAnimator meshAnimator)
		{
			if (meshAnimator != null && myFrameSpinControl != null)
			{
				// Frames are zero-based, so a 12-frame sequence allows values 0 to 11.
				myFrameSpinControl.setMaxValue(meshAnimator.SequenceFrameCount - 1, false);
				myFrameSpinControl.setValue(meshAnimator.CurFrameIndex, false);
			}
			// Visibility comes from the ShowFrameControl setting on every call, even when the
			// range was not updated.
			myFrameSpinControl.setActive(LevelEditorConfig.GetBool("ShowFrameControl", false));
		}

		/// <summary>
		/// Steps the camera spin control up one position; DecrementCamera steps it down.
		/// </summary>
		public void GetPanelHeight()
		{
			mySpinCamerasControl.incValue();
		}

		public void DecrementCamera()
		{
			mySpinCamerasControl.decValue();
		}

		public void PreviousSequence()
		{
			myMeshAnimatorSequenceList.prevItem();
		}

		public void NextSequence()
		{
			myMeshAnimatorSequenceList.nextItem();
		}

		/// <summary>
		/// With FastSequenceSwitch the sequence is forced at once and the controls refreshed.
		/// Otherwise the name is appended to this animator's queue, and only the first entry hooks
		/// the chain. Example: picking A gives [A] and sets the hook; picking B before A starts
		/// gives [A, B] and relies on the pending hook.
		/// </summary>
		private void OnSequenceSelected()
		{
			if (myCurrentMeshAnimator != null)
			{
				Str selectedItem = myMeshAnimatorSequenceList.getSelectedItem();
				if (LevelEditorConfig.GetBool("FastSequenceSwitch", false))
				{
					myCurrentMeshAnimator.setSequence(selectedItem, SequenceSwitchType.Force);
					UpdateCameraList(myCurrentMeshAnimator);
					EntityHelpers.updatePartVisibilityForSelected();
					GameContext.eventRouter.fireEvent(new EditorEvent());
					myFpsSpinControl.setValue(myCurrentMeshAnimator.getSequence(selectedItem).myFPS, false);
					myFrameSpinControl.setValue(myCurrentMeshAnimator.CurFrameIndex, false);
					myFrameSpinControl.setMaxValue(myCurrentMeshAnimator.SequenceFrameCount - 1, false);
				}
				else
				{
					int instanceID = myCurrentMeshAnimator.GetInstanceID();
					if (playingSequences[instanceID] == null)
					{
						playingSequences.Put(instanceID, new List<Str>());
					}
					playingSequences[instanceID].Add(selectedItem);
					if (playingSequences[instanceID].Count <= 1)
					{
						MeshAnimator meshAnimator = (MeshAnimator)myCurrentMeshAnimator.DeltaTimeUpdaterComponent.TargetObject();
						SetupSequenceChain(meshAnimator, playingSequences[instanceID]);
					}
				}
			}
		}

		/// <summary>
		/// v is a position in cameraList, not a camera index; the returned text shows the real
		/// index, or "0" with no animator. Example: list [0, 2, 4] and v = 2 select camera 4 and
		/// show "4".
		/// </summary>
		private string OnCameraValueUpdate(float v)
		{
			int num = 0;
			if (myCurrentMeshAnimator != null)
			{
				num = cameraList[(int)v];
				myCurrentMeshAnimator.setCameraIndex(num);
				EntityHelpers.updatePartVisibilityForSelected();
			}
			return num.ToString();
		}

		private void OnFrameChanged(float v)
		{
			if (myCurrentMeshAnimator != null)
			{
				// The SetPaused(true) call on the updater is made before the frame is forced; reset undoes
				// it with SetPaused(false).
				myCurrentMeshAnimator.DeltaTimeUpdaterComponent.SetPaused(true);
				// The spin value is truncated to a whole frame index.
				myCurrentMeshAnimator.forceSetFrame((int)v);
			}
		}

		private void OnFpsChanged(float fps)
		{
			if (myCurrentMeshAnimator != null)
			{
				// Only the current sequence of this one animator changes; MeshAnimatorGlobalsPanel
				// sets FPS for every instance of an object type.
				myCurrentMeshAnimator.setCurrentSequenceFPS((int)fps);
			}
		}

		private void OnUseAlphaWithColliderPressed(ButtonBaseControl butCtrl)
		{
			if (myCurrentMeshAnimator != null)
			{
				myCurrentMeshAnimator.rendererHolder.useAlphaWithCollider = myUseAlphaWithColliderCheckbox.isChecked();
			}
		}

		private void OnEnableAtRuntimePressed(ButtonBaseControl butCtrl)
		{
			if (myCurrentMeshAnimator != null)
			{
				myCurrentMeshAnimator.DeltaTimeUpdaterComponent.SetEnableAtRuntime(myEnableAtRuntimeCheckbox.isChecked());
			}
		}

		/// <summary>
		/// Stores the flag, then stops or plays the entity's AnimationComponent right away, so the
		/// change is visible in the editor.
		/// </summary>
		private void OnStopAnimationPressed(ButtonBaseControl butCtrl)
		{
			if (myCurrentMeshAnimator != null)
			{
				myCurrentMeshAnimator.DeltaTimeUpdaterComponent.SetStopAnimation(myStopAnimationCheckbox.isChecked());
				AnimationComponent z = myCurrentMeshAnimator.getEntity().getComponent<AnimationComponent>(AnimationComponent.index);
				if (myStopAnimationCheckbox.isChecked())
				{
					z.Stop(null, SequenceSwitchType.Normal);
				}
				else
				{
					z.Play();
				}
			}
		}
	}
}
