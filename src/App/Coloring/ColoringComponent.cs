/*
 * Edits one hue-change entry of a coloring panel through a loaded window of spin controls, color
 * pickers, pipette buttons, a disable checkbox and a delete button. Create loads the layout,
 * onObjectCreated finds the child controls by name and attaches callbacks, and Initialize copies
 * the entry's values into the controls. Each callback writes one field of the shared HueChange and
 * passes the whole entry, with the current index, to the panel's updateHueChange. Pipettes sample
 * the hue of the texture under the cursor, and the copy and paste shortcuts move all seven control
 * values through one static clipboard shared by every instance.
 */
namespace App.Coloring {
    using App.Processing;
    using System;
    using ni.ui;
    using UnityEngine;
    using Collections;

    public class ColoringComponent : ni.game.based.SceneBaseObject {
		/// <summary>
		/// Shared by all instances, so values copied in one coloring entry can be pasted into
		/// another; it stays null until the first copy.
		/// </summary>
		private static ClipboardData myClipboardObject;
		private ni.game.based.ui.NISpinControl myFromHueSpinControl;
		private ni.game.based.ui.NISpinControl myToHueSpinControl;
		private ni.game.based.ui.NISpinControl myRangeSpinControl;
		private ni.game.based.ui.NISpinControl myAASpinControl;
		private ni.game.based.ui.NISpinControl mySaturationMultiplierSpinControl;
		private ni.game.based.ui.NISpinControl myBrightnessMultiplierSpinControl;
		private ni.game.based.ui.NISpinControl myAlphaMultiplierSpinControl;
		private ni.ui.controls.ButtonControl myFromColorPickerButton;
		private ni.ui.controls.ButtonControl myToColorPickerButton;
		private ni.ui.controls.ButtonControl myFromPipetteButton;
		private ni.ui.controls.ButtonControl myToPipetteButton;
		private ni.ui.controls.ButtonControl myDeleteButton;
		private ni.ui.controls.CheckboxControl myDisableColoringCheck;
		private int myIndex;
		public ni.animation.HueChange myHueChange;
		public ColoringEditorPanel myColoringPanel;

		[System.Runtime.CompilerServices.SpecialName]
		public int GetIndex() {
			return this.myIndex;
		}

		/// <summary>
		/// Callbacks read myIndex at the moment they run, so after a call here, later edits and the
		/// delete button target the new index.
		/// </summary>
		[System.Runtime.CompilerServices.SpecialName]
		public void SetIndex(int index) {
			this.myIndex = index;
		}

		/// <summary>
		/// Initialize runs last because it dereferences the control fields that onObjectCreated
		/// fills from the loaded layout.
		/// </summary>
		public static ColoringComponent Create(ni.animation.HueChange hueChange, int index, ColoringEditorPanel panel) {
			ColoringComponent component;
			component = ni.game.based.BaseObject.startObjectCreation<ColoringComponent>(null);
			component.name = "coloringComponent";
			component.loadFromFile(ColoringComponent.strEditorColoringComponent);
			component.Initialize(hueChange, index, panel);
			return component;
		}

		private void Initialize(ni.animation.HueChange hueChange, int index, ColoringEditorPanel panel) {
			this.myHueChange = hueChange;
			this.myIndex = index;
			this.myColoringPanel = panel;
			// myHueRange holds from hue, range and AA in x, y and z, while myHueRangeColors holds
			// to hue, saturation, brightness and alpha in x, y, z and w.
			this.myFromHueSpinControl.setValue(hueChange.myHueRange.x, false);
			this.myRangeSpinControl.setValue(hueChange.myHueRange.y, false);
			this.myAASpinControl.setValue(hueChange.myHueRange.z, false);
			this.myToHueSpinControl.setValue(hueChange.myHueRangeColors.x, false);
			this.mySaturationMultiplierSpinControl.setValue(hueChange.myHueRangeColors.y, false);
			this.myBrightnessMultiplierSpinControl.setValue(hueChange.myHueRangeColors.z, false);
			this.myAlphaMultiplierSpinControl.setValue(hueChange.myHueRangeColors.w, false);
			// The checkbox is inverted: checked means the coloring is disabled, so an active entry
			// shows unchecked.
			this.myDisableColoringCheck.setChecked(!hueChange.myIsActive);
		}

		public override void onObjectCreated() {
			base.onObjectCreated();
			// Controls are found by name anywhere below this object, so these names have to match
			// the layout loaded from Data/Windows/EditorColoringComponent.
			this.myFromHueSpinControl = this.findChildByNameAndTypeDeep<ni.game.based.ui.NISpinControl>("FromHueSpinControl");
			this.myToHueSpinControl = this.findChildByNameAndTypeDeep<ni.game.based.ui.NISpinControl>("ToHueSpinControl");
			this.myRangeSpinControl = this.findChildByNameAndTypeDeep<ni.game.based.ui.NISpinControl>("RangeSpinControl");
			this.myAASpinControl = this.findChildByNameAndTypeDeep<ni.game.based.ui.NISpinControl>("AASpinControl");
			this.mySaturationMultiplierSpinControl = this.findChildByNameAndTypeDeep<ni.game.based.ui.NISpinControl>("SaturationMultiplierSpinControl");
			this.myBrightnessMultiplierSpinControl = this.findChildByNameAndTypeDeep<ni.game.based.ui.NISpinControl>("BrightnessMultiplierSpinControl");
			this.myAlphaMultiplierSpinControl = this.findChildByNameAndTypeDeep<ni.game.based.ui.NISpinControl>("AlphaMultiplierSpinControl");
			this.myFromColorPickerButton = this.findChildByNameAndTypeDeep<ni.ui.controls.ButtonControl>("FromColorPickerButton");
			this.myToColorPickerButton = this.findChildByNameAndTypeDeep<ni.ui.controls.ButtonControl>("ToColorPickerButton");
			this.myFromPipetteButton = this.findChildByNameAndTypeDeep<ni.ui.controls.ButtonControl>("FromPipetteButton");
			this.myToPipetteButton = this.findChildByNameAndTypeDeep<ni.ui.controls.ButtonControl>("ToPipetteButton");
			this.myDeleteButton = this.findChildByNameAndTypeDeep<ni.ui.controls.ButtonControl>("DeleteButton");
			this.myDisableColoringCheck = this.findChildByNameAndTypeDeep<ni.ui.controls.CheckboxControl>("DisableColoringCheck");
			// Each value callback writes one component of the HueChange and immediately sends the
			// whole entry to the panel, so every spin change is pushed as it happens.
			this.myFromHueSpinControl.setOnValueChangeDelegate(delegate(float k) {
				this.myHueChange.myHueRange.x = k;
				this.myColoringPanel.updateHueChange(this.myHueChange, this.myIndex);
			});
			this.myRangeSpinControl.setOnValueChangeDelegate(delegate(float k) {
				this.myHueChange.myHueRange.y = k;
				this.myColoringPanel.updateHueChange(this.myHueChange, this.myIndex);
			});
			this.myAASpinControl.setOnValueChangeDelegate(delegate(float k) {
				this.myHueChange.myHueRange.z = k;
				this.myColoringPanel.updateHueChange(this.myHueChange, this.myIndex);
			});
			// Rereads the checkbox instead of using the sender and stores the inverse as
			// myIsActive.
			this.myDisableColoringCheck.addListener(delegate(ni.ui.controls.ButtonBaseControl k) {
				this.myHueChange.myIsActive = !this.myDisableColoringCheck.isChecked();
				this.myColoringPanel.updateHueChange(this.myHueChange, this.myIndex);
			});
			this.myToHueSpinControl.setOnValueChangeDelegate(delegate(float k) {
				this.myHueChange.myHueRangeColors.x = k;
				this.myColoringPanel.updateHueChange(this.myHueChange, this.myIndex);
			});
			this.mySaturationMultiplierSpinControl.setOnValueChangeDelegate(delegate(float k) {
				this.myHueChange.myHueRangeColors.y = k;
				this.myColoringPanel.updateHueChange(this.myHueChange, this.myIndex);
			});
			this.myBrightnessMultiplierSpinControl.setOnValueChangeDelegate(delegate(float k) {
				this.myHueChange.myHueRangeColors.z = k;
				this.myColoringPanel.updateHueChange(this.myHueChange, this.myIndex);
			});
			this.myAlphaMultiplierSpinControl.setOnValueChangeDelegate(delegate(float k) {
				this.myHueChange.myHueRangeColors.w = k;
				this.myColoringPanel.updateHueChange(this.myHueChange, this.myIndex);
			});
			this.myFromColorPickerButton.addListener(delegate(ni.ui.controls.ButtonBaseControl k) {
				// The starting color uses the from hue with full saturation and 0.5 brightness;
				// for example, 120 degrees becomes hsv2rgb(0.333, 1, 0.5). Only the picked hue is
				// taken back, scaled by 360, and it is set with true.
				ColorPickerWindow.create(ni.utils.color.ColorUtil.hsv2rgb(this.myFromHueSpinControl.getValue() / 360f, 1f, 0.5f), delegate(Color color) {
					this.myFromHueSpinControl.setValue(ni.utils.color.ColorUtil.rgb2hsv(color).x * 360f, true);
				});
			});
			this.myToColorPickerButton.addListener(delegate(ni.ui.controls.ButtonBaseControl k) {
				float hue;
				hue = this.myToHueSpinControl.getValue() / 360f;
				float saturation;
				// Multipliers are converted to the 0 to 1 range that hsv2rgb takes; for example, a
				// saturation multiplier of -50 gives 0.25 and 0 gives 0.5.
				saturation = ColoringComponent.FromMultiplier(this.mySaturationMultiplierSpinControl.getValue());
				float brightness;
				brightness = ColoringComponent.FromMultiplier(this.myBrightnessMultiplierSpinControl.getValue());
				// The picked color replaces all four target values, with alpha scaled from 0..1 to
				// 0..100. The controls are updated with false, and the panel is then notified once
				// explicitly at the end.
				ColorPickerWindow.create(ni.utils.color.ColorUtil.hsv2rgb(hue, saturation, brightness), delegate(Color color) {
					Vector3 hsv;
					hsv = ni.utils.color.ColorUtil.rgb2hsv(color);
					this.myHueChange.myHueRangeColors.x = hsv.x * 360f;
					this.myHueChange.myHueRangeColors.y = ColoringComponent.ToMultiplier(hsv.y);
					this.myHueChange.myHueRangeColors.z = ColoringComponent.ToMultiplier(hsv.z);
					this.myHueChange.myHueRangeColors.w = color.a * 100f;
					this.myToHueSpinControl.setValue(this.myHueChange.myHueRangeColors.x, false);
					this.mySaturationMultiplierSpinControl.setValue(this.myHueChange.myHueRangeColors.y, false);
					this.myBrightnessMultiplierSpinControl.setValue(this.myHueChange.myHueRangeColors.z, false);
					this.myAlphaMultiplierSpinControl.setValue(this.myHueChange.myHueRangeColors.w, false);
					this.myColoringPanel.updateHueChange(this.myHueChange, this.myIndex);
				});
			});
			// Any pipette already running is stopped first, so this component has at most one job
			// and one click listener at a time. All layers are shown and the level editor is
			// marked dirty before sampling starts.
			this.myFromPipetteButton.addListener(delegate(ni.ui.controls.ButtonBaseControl k) {
				this.StopPipette();
				LayerManager.ShowAllLayers();
				ni.leveleditor.CheatManager.getLevelEditor().MarkDirty(true);
				// The scheduled job sets the spin control from the hue under the cursor, passing
				// false, as a preview while the user aims.
				this.myPipetteJob = GameContext.jobProcessor.Schedule(40L, delegate() {
					this.myFromHueSpinControl.setValue(ColoringComponent.PickHueUnderCursor(), false);
				}, "PipetteJob", true, 0, null);
				// A left click ends the session: the job is cancelled, the final hue is set with
				// true, layer states are reloaded, and the listener is removed and nulled so
				// StopPipette treats the session as over. Clicks with other buttons leave it
				// running.
				this.myPipetteMouseClickEventListenerHolder = GameContext.eventRouter.registerListener<MouseClickEvent>(delegate(MouseClickEvent clickEvent) {
					if (clickEvent.isLeftButtonClick) {
						GameContext.jobProcessor.Cancel(this.myPipetteJob);
						this.myFromHueSpinControl.setValue(ColoringComponent.PickHueUnderCursor(), true);
						LayerManager.LoadLayerStates();
						this.myPipetteMouseClickEventListenerHolder.unlisten();
						this.myPipetteMouseClickEventListenerHolder = null;
					}
				});
			});
			// Same flow as the from pipette, but it writes to the to-hue control.
			this.myToPipetteButton.addListener(delegate(ni.ui.controls.ButtonBaseControl k) {
				this.StopPipette();
				LayerManager.ShowAllLayers();
				ni.leveleditor.CheatManager.getLevelEditor().MarkDirty(true);
				this.myPipetteJob = GameContext.jobProcessor.Schedule(40L, delegate() {
					this.myToHueSpinControl.setValue(ColoringComponent.PickHueUnderCursor(), false);
				}, "PipetteJob", true, 0, null);
				this.myPipetteMouseClickEventListenerHolder = GameContext.eventRouter.registerListener<MouseClickEvent>(delegate(MouseClickEvent clickEvent) {
					if (clickEvent.isLeftButtonClick) {
						GameContext.jobProcessor.Cancel(this.myPipetteJob);
						this.myToHueSpinControl.setValue(ColoringComponent.PickHueUnderCursor(), true);
						LayerManager.LoadLayerStates();
						this.myPipetteMouseClickEventListenerHolder.unlisten();
						this.myPipetteMouseClickEventListenerHolder = null;
					}
				});
			});
			this.myDeleteButton.addListener(delegate(ni.ui.controls.ButtonBaseControl k) {
				this.myColoringPanel.RemoveColoringComponent(this.myIndex);
			});
			// Copy creates the shared clipboard object on first use; paste does nothing until
			// something has been copied.
			this.addShortcutDelegate(Clipboard.CLIPBOARD_COPY, delegate() {
				if (ColoringComponent.myClipboardObject == null) {
					ColoringComponent.myClipboardObject = new ClipboardData();
				}
				this.CopySettingsOut(ColoringComponent.myClipboardObject);
			});
			this.addShortcutDelegate(Clipboard.CLIPBOARD_INSERT, delegate() {
				if (ColoringComponent.myClipboardObject == null) {
					return;
				}
				this.ApplySettings(ColoringComponent.myClipboardObject);
			});
		}

		/// <summary>
		/// Copies the values the controls display, not the HueChange fields, so the clipboard holds
		/// exactly what the seven controls show.
		/// </summary>
		public void CopySettingsOut(ClipboardData data) {
			data.fromHue = this.myFromHueSpinControl.getValue();
			data.ToHue = this.myToHueSpinControl.getValue();
			data.range = this.myRangeSpinControl.getValue();
			data.Aa = this.myAASpinControl.getValue();
			data.saturation = this.mySaturationMultiplierSpinControl.getValue();
			data.brightness = this.myBrightnessMultiplierSpinControl.getValue();
			data.alpha = this.myAlphaMultiplierSpinControl.getValue();
		}

		/// <summary>
		/// Unlike Initialize, this sets every control with true, in the order from hue, to hue,
		/// range, AA, saturation, brightness, alpha.
		/// </summary>
		public void ApplySettings(ClipboardData data) {
			this.myFromHueSpinControl.setValue(data.fromHue, true);
			this.myToHueSpinControl.setValue(data.ToHue, true);
			this.myRangeSpinControl.setValue(data.range, true);
			this.myAASpinControl.setValue(data.Aa, true);
			this.mySaturationMultiplierSpinControl.setValue(data.saturation, true);
			this.myBrightnessMultiplierSpinControl.setValue(data.brightness, true);
			this.myAlphaMultiplierSpinControl.setValue(data.alpha, true);
		}

		/// <summary>
		/// Maps a 0 to 1 HSV component to a multiplier from -100 to 100, with 0.5 as zero. Both
		/// branches compute (value - 0.5) * 200; for example, 0.25 gives -50 and 0.75 gives 50.
		/// </summary>
		private static float ToMultiplier(float value) {
			if (value < 0.5) {
				return (0.5f - value) * -200f;
			}
			return (value - 0.5f) * 200f;
		}

		/// <summary>
		/// Inverse of ToMultiplier: 50 gives 0.75 and -100 gives 0.
		/// </summary>
		private static float FromMultiplier(float multiplier) {
			return multiplier / 200f + 0.5f;
		}

		/// <summary>
		/// Casts a ray from the main camera through the mouse point and, among up to 100 hits in
		/// the shared buffer, takes the one with the smallest world z. It reads the main texture of
		/// that hit's renderer material at the hit's texture coordinate and returns the hue in
		/// degrees. It returns 0 when there is no hit, no renderer, no Texture2D, a fully
		/// transparent pixel or a UnityException from GetPixel.
		/// </summary>
		public static float PickHueUnderCursor() {
			int hitCount;
			hitCount = Physics.RaycastNonAlloc(GameContext.MainCamera.ScreenPointToRay(WindowManager.getMousePoint()), raycastHitsBuffer, float.PositiveInfinity);
			RaycastHit nearestHit;
			nearestHit = default(RaycastHit);
			if (hitCount > 0) {
				nearestHit = raycastHitsBuffer[0];
				float nearestZ;
				nearestZ = float.PositiveInfinity;
				for (int i = 0; i < hitCount; i++) {
					RaycastHit hit;
					hit = raycastHitsBuffer[i];
					if (nearestZ > hit.point.z) {
						nearestHit = hit;
						nearestZ = hit.point.z;
					}
				}
			}
			// With no hits nearestHit stays default, its transform is null, and the method returns 0.
			if ((UnityEngine.Object) nearestHit.transform == (UnityEngine.Object) null) {
				return 0f;
			}
			Renderer renderer;
			renderer = nearestHit.transform.GetComponent<Renderer>();
			if ((UnityEngine.Object) renderer != (UnityEngine.Object) null) {
				Texture2D texture = renderer.sharedMaterial.GetTexture(ni.utils.material.MaterialUtils._MainTex) as Texture2D;
				if ((UnityEngine.Object) texture != (UnityEngine.Object) null) {
					Vector2 pixel;
					pixel = nearestHit.textureCoord;
					// UV coordinates are scaled to pixel indices and truncated by the int cast;
					// for example, u 0.5 on a 256-wide texture gives column 128.
					pixel.x = pixel.x * texture.width;
					pixel.y = pixel.y * texture.height;
					// GetPixel throws UnityException for textures that are not readable; the catch
					// turns that into the 0 fallback below.
					try {
						Color color;
						color = texture.GetPixel((int) pixel.x, (int) pixel.y);
						if (color.a > 0f) {
							return ni.utils.color.ColorUtil.rgb2hsv(color).x * 360f;
						}
					} catch (UnityException) {
					}
				}
			}
			return 0f;
		}

		private static readonly ni.utils.str.Str strEditorColoringComponent = ni.utils.str.Str.create("Data/Windows/EditorColoringComponent");
		/// <summary>
		/// Fixed at 100 entries and reused by every call, so RaycastNonAlloc allocates nothing and
		/// any hits past the hundredth are dropped.
		/// </summary>
		private static readonly RaycastHit[] raycastHitsBuffer = new RaycastHit[100];

		public class ClipboardData {
			public float fromHue;
			public float ToHue;
			public float range;
			public float Aa;
			public float saturation;
			public float brightness;
			public float alpha;
		}

		/// <summary>
		/// Holds the id returned by Schedule for the current pipette job; it is only meaningful
		/// while the listener holder below is non-null.
		/// </summary>
		private int myPipetteJob;
		private ni.events.IListenerHolder myPipetteMouseClickEventListenerHolder;

		/// <summary>
		/// A non-null listener holder marks a running pipette; when it is set, the job is cancelled
		/// and the listener removed, otherwise nothing happens.
		/// </summary>
		private void StopPipette() {
			if (this.myPipetteMouseClickEventListenerHolder != null) {
				GameContext.jobProcessor.Cancel(this.myPipetteJob);
				this.myPipetteMouseClickEventListenerHolder.unlisten();
				this.myPipetteMouseClickEventListenerHolder = null;
			}
		}
	}
}
