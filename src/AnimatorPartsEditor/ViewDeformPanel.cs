/*
 * Provides a draggable editor panel for the view scale, view angle and frame-pivot flag of the
 * single selected entity's transform. getInstance creates one shared panel. refreshFromSelection
 * must be called to attach the controls to the current selection; after that, every edit is
 * rounded and written straight to that transform. The panel's position is read from the editor
 * config under two fixed keys and written back on each drag and by positionWindow.
 */
using ni.ui;
using UnityEngine;
using ni.ui.controls;
using ni.game.based;
using ni.utils.str;
using ni.animation;
using ni.animation.mesh;
using ni.ui.alignment;
using ni.utils.math;
using ni.camera;
using App;
using Core;
using Components;
using Animation2;
using Entity = Core.Entity;


namespace AnimatorPartsEditor
{
	public class ViewDeformPanel : VerticalLayoutPanel
	{
		EditBoxControl mySpinScaleXControl;
		EditBoxControl mySpinScaleYControl;
		EditBoxControl mySpinAngleControl;
		CheckboxControl myCheckboxUseFramePivot;

		/// <summary>
		/// Transform of the last single selection. It is null until refreshFromSelection finds one,
		/// and it is not cleared when the selection later becomes empty.
		/// </summary>
		EntityTransform myTDC;
		static string xPositionConfigKey = "ViewDeformPanelPositionX";
		static string yPositionConfigKey = "ViewDeformPanelPositionY";
		static ViewDeformPanel myPanelInstance;

        override public void onObjectCreated()
		{
            base.onObjectCreated();
			setBackground();

			addCloseButton();
			createContent();

			WindowManager.park(this);
			setWindowWidth(2.4f);
			setWindowHeight(9.22f);
			layout();

			name = "ViewDeformPanel";
			setWindowX(0);
			setWindowY(0);

			enableDD(true);

			// The saved position, defaulting to 0, overrides the zero window position set above.
			TransformDataComponent.SetX(LevelEditorConfig.GetFloat(xPositionConfigKey, 0f));
			TransformDataComponent.SetY(LevelEditorConfig.GetFloat(yPositionConfigKey, 0f));
			TransformDataComponent.ApplyChanges();

			// forDD is hooked into the drag listeners, so a moved panel writes its new position
			// back to the config.
			setDDListeners(null,null, forDD);
		}

		void createContent()
		{
			global::ni.game.based.text.TextObjectTMP dctr;
			AddLabel(BaseObject.strTitleFont, "View Deform", out dctr);

			AddLabel(BaseObject.strNormalFont, "Scale X", out dctr);
			mySpinScaleXControl = EditBoxControlClass.build("mySpinScaleXControl", 2.2f, 0.28f, false, true);
			mySpinScaleXControl.IsCycled = false;
			mySpinScaleXControl.setStep(0.01f);
			addContainerItem(mySpinScaleXControl);

			AddLabel(BaseObject.strNormalFont, "Scale Y", out dctr);
			mySpinScaleYControl = EditBoxControlClass.build("mySpinScaleYControl", 2.2f, 0.28f, false, true);
			mySpinScaleYControl.IsCycled = false;
			mySpinScaleYControl.setStep(0.01f);
			addContainerItem(mySpinScaleYControl);

			AddLabel(BaseObject.strNormalFont, "Angle", out dctr);
			mySpinAngleControl = EditBoxControlClass.build("mySpinAngleControl", 2.2f, 0.28f, false, true);
			// The angle runs from 0 to 359 and is cycled, so stepping past either end wraps
			// around. The scale boxes are not cycled and step by 0.01.
			mySpinAngleControl.setMinValue(0, true);
			mySpinAngleControl.setMaxValue(359, true);
			mySpinAngleControl.IsCycled = true;
			addContainerItem(mySpinAngleControl);

			// During creation myTDC is still null, so the checkbox starts unchecked until the
			// first refresh.
			myCheckboxUseFramePivot = addCheckboxItem(Str.create("EditorFont2"), "Use Pivot", 2.2f, 0.28f, isUseFrameChecked(), onUseFramePressed);
		}

		bool isUseFrameChecked()
		{
			if(myTDC == null) return false;
            if(myTDC.IsUseFramePivot()) return true;
            return false;
		}

		protected override void addCloseButton()
		{
			ButtonControl closeBtn = AnimatorRegistry.createFromJson<ButtonControl>(Str.create("rsmallbtn12"));
			closeBtn.addListener(new ButtonBaseControl.onButtonPressed(onCloseBtnPressed));
			closeBtn.initialize();
			addChild(closeBtn, new Vector3(0, 0, -0.001f));

			addLayout(new RightTopLayout(closeBtn, this, Anchor.RIGHT_TOP, 0, 0));
		}

		void setBackground()
		{
			MeshAnimator back = AnimatorRegistry.createFromJson<MeshAnimator>(Str.create("rbg3"));
			back.RGBT = new Vector4(0.5f, 0.5f, 0.5f, 0.5f);
			back.updateShader();
			back.setSequence(0, SequenceSwitchType.Normal);
			addBack(back);
		}

		public NIContainer AddLabel(Str font, string lable, out global::ni.game.based.text.TextObjectTMP d)
		{
			return addTextItem(font, lable, 2.2f, 0.28f, out d);
		}

		/// <summary>
		/// Hides only the three spin boxes; the pivot checkbox is left as it is.
		/// </summary>
		public void hideSpinControls()
		{
			mySpinScaleXControl.setActive(false);
			mySpinScaleYControl.setActive(false);
			mySpinAngleControl.setActive(false);
		}

		public void refreshFromSelection()
		{
			// With no single selection, all four controls are hidden below.
			Entity entry = SelectionManager.GetSingleSelected();
			if(entry != null)
			{
				EntityTransform transformData = entry.getComponent<EntityTransform>(EntityTransform.index);
				myTDC  = transformData;
                mySpinScaleXControl.setActive(true);
                mySpinScaleYControl.setActive(true);
                mySpinAngleControl.setActive(true);
                myCheckboxUseFramePivot.setActive(true);

				// Each delegate closes over this selection's transform. It rounds the entered
				// value to two digits, writes it and returns the text to display; for example,
				// 1.236 becomes 1.24 and shows "1.24". The delegates are set again on every
				// refresh.
				mySpinScaleXControl.setOnValueUpdateDelegate(delegate(float val)
			   	{
			   		val = NIMathUtils.roundXdigits(val, 2);
			   		transformData.SetViewScaleX(val);
				    return val.ToString("f2");
				});

				mySpinScaleYControl.setOnValueUpdateDelegate(delegate(float val)
			   	{
			   		val = NIMathUtils.roundXdigits(val, 2);
			   		transformData.SetViewScaleY(val);
				    return val.ToString("f2");
				});

				mySpinAngleControl.setOnValueUpdateDelegate(delegate(float val)
			   	{
			   		val = NIMathUtils.roundXdigits(val, 2);
			   		transformData.SetViewAngle(val);
				    return val.ToString("f2");
				});

				// The delegates are installed first, then the boxes are filled with the
				// transform's current values.
				mySpinScaleXControl.setValue(transformData.GetViewScaleX(), true);
				mySpinScaleYControl.setValue(transformData.GetViewScaleY(), true);
				mySpinAngleControl.setValue(transformData.GetViewAngle(), true);
                myCheckboxUseFramePivot.setChecked(myTDC.IsUseFramePivot());

				return;
			}

			mySpinScaleXControl.setActive(false);
            mySpinScaleYControl.setActive(false);
            mySpinAngleControl.setActive(false);
            myCheckboxUseFramePivot.setActive(false);
		}

		void forDD()
		{
            LevelEditorConfig.SetFloat(xPositionConfigKey, TransformDataComponent.GetX(), true);
			LevelEditorConfig.SetFloat(yPositionConfigKey, TransformDataComponent.GetY(), true);
		}

		void onUseFramePressed(ButtonBaseControl btn)
		{
			// Ignores the click when no entity has been bound yet.
			if(myTDC == null) return;
			CheckboxControl cb = (CheckboxControl)btn;
			myTDC.SetUseFramePivot(cb.isChecked());
		}

		void onCloseBtnPressed(ButtonBaseControl btn)
		{
            hideSpinControls();

            // Stores the closed state in the editor config before deactivating the panel.
            LevelEditorConfig.SetBool("ShowViewDeformPanel", false, true);

            setActive(false);
		}

		public void positionWindow()
		{
		    // Places the panel two widths right of the camera's left-top corner and half a height
		    // below it. With that corner at (-10, 5) and the 2.4 by 9.22 size, x = -5.2 and y =
		    // 0.39; z is kept.
		    float x = CameraUtils.getLeftTopPoint().x + getWindowWidth() * 2;
			float y = CameraUtils.getLeftTopPoint().y - getWindowHeight() / 2; 
			transform.position = new Vector3(x, y, transform.position.z); 
			LevelEditorConfig.SetFloat(xPositionConfigKey, x, true);
			LevelEditorConfig.SetFloat(yPositionConfigKey, y, true);
		}

        public static ViewDeformPanel getInstance()
        {
            // Created on the first call and reused afterwards.
            if( myPanelInstance == null)
            {
                myPanelInstance = BaseObject.createObject<ViewDeformPanel>(null);
            }
            return myPanelInstance;
        }
	}
}
