/*
 * Builds one row of the terrain polygon list: a button narrowed to width 2, a colour swatch at the
 * left, a text label beside it, and hidden and lock checkboxes at the right.
 * TerrainEditorPanel.onProvideContent looks up the child names color, txt, hiddenCheckbox and
 * lockCheckbox, so renaming any of them breaks that lookup.
 */
using ni.animation;
using ni.animation.mesh;
using ni.events;
using ni.game;
using ni.game.based;
using ni.game.based.text;
using ni.ui;
using ni.ui.alignment;
using ni.ui.controls;
using ni.ui.controls.scroll;
using ni.utils.str;
using UnityEngine;
using ButtonBaseControl = ni.ui.controls.ButtonBaseControl;

#pragma warning disable 0109
namespace App.Editor.Transform
{
    public class TerrainPolygonItem : ButtonItem
    {
        private TerrainPolygons myTerrainPolygons;
        private ButtonControl myButtonControl;

        public TerrainPolygons GetPolygons()
        {
            return myTerrainPolygons;
        }

        public void SetPolygons(TerrainPolygons terrainPolygons)
        {
            myTerrainPolygons = terrainPolygons;
        }

        public ButtonControl GetButton()
        {
            return myButtonControl;
        }
        
        public override void onObjectCreated()
        {
            // The button is created with an empty press handler; the panel attaches its own click
            // listener later through GetButton.
            ButtonItemClass.construct(
                this, 
                BaseObject.strButtonFont, 
                "", 
                2.2f, 0.28f, 
                (ButtonBaseControl x) => {}, 
                out myButtonControl);
            myButtonControl.setWindowWidth(2f);
            myButtonControl.layout();

            ButtonControl color = AnimatorRegistry.createFromJson<ButtonControl>(Str.create("rbtn1"));
            color.initialize();
            color.name = "color";
            color.setWindowWidth(0.24f);
            // The panel replaces this first tint with the colour of the polygon's terrain type.
            color.RGBT = StringUtils.vector4ColorFromHex("");
            color.updateShader();
            this.addChild(color, new Vector3(0,0,-0.001f));
            color.setBubbleListener(ni.ui.EventDispatcher._leftClickEvent, x => { });
            this.addLayout(new LeftCenterLayout(color, this, Anchor.LEFT, 0.1f, 0f));

            TextObjectTMP txt = TextObjectTMPClass.build("txt", "Shape", BaseObject.strNormalFont);
            this.addChild(txt, new Vector3(0,0,-0.001f));
            // The label is laid out against the swatch, not the row, so it moves with the swatch.
            this.addLayout(new RightCenterLayout(txt, color, Anchor.LEFT, 0.1f, 0f));

            CheckboxControl hcb = CheckboxControlClass.build(Str.create("rsmallbtn9"), false);
            hcb.initialize();
            hcb.name = "hiddenCheckbox";
            this.addChild(hcb, new Vector3(0,0,-0.001f));
            this.addLayout(new RightCenterLayout(hcb, this, Anchor.RIGHT, -0.02f, 0f));
            
            CheckboxControl lcb = CheckboxControlClass.build(Str.create("rsmallbtn8"), false);
            lcb.initialize();
            lcb.name = "lockCheckbox";
            this.addChild(lcb, new Vector3(0,0,-0.001f));
            // The lock checkbox is placed against the hidden checkbox, so it sits just to the left
            // of it at the right end.
            this.addLayout(new LeftCenterLayout(lcb, hcb, Anchor.RIGHT, -0.02f, 0f));
            
            // Layout runs on the assembled children, and base.onObjectCreated is called last.
            this.layout();
            
            base.onObjectCreated();
        }
    }
}
#pragma warning restore 0109
