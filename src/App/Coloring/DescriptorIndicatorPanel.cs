/*
 * Shows, for the single selected entity, whether game object descriptors exist under three names,
 * from most specific to least. The names are "<base>#<sequence>$<type>", "<base>#<sequence>" and
 * "<base>". Example: base "Chair", current sequence "idle", blackboard type "Wood" give
 * "Chair#idle$Wood", "Chair#idle" and "Chair". Each indicator turns green and opens the
 * descriptor's text file on left click, or turns red and stops taking clicks.
 */
using ni.utils.str;
using ni.ui;
using ni.animation.mesh;
using ni.game.logic;
using UnityEngine;

namespace	App.Coloring
{
    using Entity = Core.Entity;
    /// <summary>
    /// Foldable panel with three colour indicators, one per descriptor name checked by
    /// GetPanelWidth.
    /// </summary>
    public class DescriptorIndicatorPanel : FoldableComponent
    {
        /// <summary>
        /// Layout file loaded into the panel on creation.
        /// </summary>
        static readonly Str	strEditorDescriptorIndicatorPanelPath			= Str.create("Data/Windows/EditorDescriptorIndicatorPanel");
		private MeshAnimator myDescriptorIndicatorName;
		private MeshAnimator myDescriptorIndicatorSequence;
		private MeshAnimator myDescriptorIndicatorObjName;
        //-----------------------------------------------------------------------------------------
        public override void onObjectCreated()
        {
			// The layout is loaded and attached before the deep searches, so the three indicators
			// can be found among its children.
			myPanel										= global::App.GameContext.windowManager.createAsControl<UIWindowBaseObject>("DescriptorIndicatorPanel");
			myPanel.loadFromFile(strEditorDescriptorIndicatorPanelPath);
			addChild(myPanel);

			myDescriptorIndicatorName					= findChildByNameAndTypeDeep<MeshAnimator>("DescriptorIndicatorName");
			myDescriptorIndicatorSequence				= findChildByNameAndTypeDeep<MeshAnimator>("DescriptorIndicatorSequence");
			myDescriptorIndicatorObjName				= findChildByNameAndTypeDeep<MeshAnimator>("DescriptorIndicatorObjName");
        }
		//-----------------------------------------------------------------------------------------
		public void GetPanelWidth()
		{
			global::Core.Entity									dotEntity				= global::App.SelectionManager.GetSingleSelected();
			if (dotEntity==null)
				return;

			global::Components.MeshAnimatorComponent					dotMarker				= dotEntity.getComponent<global::Components.MeshAnimatorComponent>(global::Components.MeshAnimatorComponent.index);
			if (dotMarker==null)
				return;

			global::Spots.BlackboardComponent							blackboard				= global::App.SelectionManager.GetSingleSelected().getComponent<global::Spots.BlackboardComponent>(global::Spots.BlackboardComponent.index);
			global::Components.EntityTransform							goComponent				= dotEntity.getComponent<global::Components.EntityTransform>(global::Components.EntityTransform.index);

			Str															baseName				= goComponent.GetBaseObject().getName();
			// A base object that is a MeshAnimator gives its current sequence name; any other base
			// object uses "play0".
			string														sourceName				= baseName.String+"#"+(goComponent.GetBaseObject() is MeshAnimator ? dotMarker.GetMeshAnimator().getCurrentSequenceName(false)?.ToString(): "play0");
			// A null blackboard type adds nothing after "$", so the name then ends in "$".
			string														name					= sourceName+"$"+blackboard.GetGameObjectType()?.ToString();
			GameObjectDescriptor										descriptor				= global::App.GameContext.gameObjectDescriptorManager.getGameObjectDescriptor(Str.create(name));
			if (descriptor!=null)
            {
				// The white pixel texture makes the green or red tint show as a solid colour.
				myDescriptorIndicatorObjName.rendererHolder.setColor(Color.green);
				global::Events.ResourceHandle<Texture>				@texture				= global::App.GameContext.resourceManager.Load<Texture>(SystemStrings.str_whitePixelPath);
				myDescriptorIndicatorObjName.rendererHolder.setTexture(texture.Asset());
				myDescriptorIndicatorObjName.updateShader();
				// The collider lets the indicator take clicks; the listener opens "<data
				// path>/<descriptor file>.txt".
				myDescriptorIndicatorObjName.addCollider(null);
				{
					string				@file											= global::App.GameContext.GetBootManager().getGameDataModel().getGameObjectDescriptorFileName(descriptor);
					myDescriptorIndicatorObjName.setBubbleListener(EventDispatcher._leftClickEvent, (_) => { global::Animation2.PathUtils.OpenFile(Application.dataPath+"/"+@file+".txt");});
				}
            } else
            {
				myDescriptorIndicatorObjName.rendererHolder.setColor(Color.red);
				global::Events.ResourceHandle<Texture>				@texture				= global::App.GameContext.resourceManager.Load<Texture>(SystemStrings.str_whitePixelPath);
				myDescriptorIndicatorObjName.rendererHolder.setTexture(texture.Asset());
				myDescriptorIndicatorObjName.updateShader();
				// Without a collider the red indicator ignores clicks, so no file is opened for a
				// missing descriptor.
				myDescriptorIndicatorObjName.removeCollider();
            }

			// Second check drops the "$<type>" part.
			descriptor													= global::App.GameContext.gameObjectDescriptorManager.getGameObjectDescriptor(Str.create(sourceName));
			if (descriptor!=null)
            {
				myDescriptorIndicatorSequence.rendererHolder.setColor(Color.green);
				global::Events.ResourceHandle<Texture>				@texture				= global::App.GameContext.resourceManager.Load<Texture>(SystemStrings.str_whitePixelPath);
				myDescriptorIndicatorSequence.rendererHolder.setTexture(texture.Asset());
				myDescriptorIndicatorSequence.updateShader();
				myDescriptorIndicatorSequence.addCollider(null);
				{
					string				@file											= global::App.GameContext.GetBootManager().getGameDataModel().getGameObjectDescriptorFileName(descriptor);
					myDescriptorIndicatorSequence.setBubbleListener(EventDispatcher._leftClickEvent, (_) => { global::Animation2.PathUtils.OpenFile(Application.dataPath+"/"+@file+".txt");});
				}
            } else
            {
				myDescriptorIndicatorSequence.rendererHolder.setColor(Color.red);
				global::Events.ResourceHandle<Texture>				@texture				= global::App.GameContext.resourceManager.Load<Texture>(SystemStrings.str_whitePixelPath);
				myDescriptorIndicatorSequence.rendererHolder.setTexture(texture.Asset());
				myDescriptorIndicatorSequence.updateShader();
				myDescriptorIndicatorSequence.removeCollider();
            }

			// Last check uses the bare base object name.
			descriptor													= global::App.GameContext.gameObjectDescriptorManager.getGameObjectDescriptor(baseName);
			if (descriptor!=null)
            {
				myDescriptorIndicatorName.rendererHolder.setColor(Color.green);
				global::Events.ResourceHandle<Texture>				@texture				= global::App.GameContext.resourceManager.Load<Texture>(SystemStrings.str_whitePixelPath);
				myDescriptorIndicatorName.rendererHolder.setTexture(texture.Asset());
				myDescriptorIndicatorName.updateShader();
				myDescriptorIndicatorName.addCollider(null);
				{
					string				@file											= global::App.GameContext.GetBootManager().getGameDataModel().getGameObjectDescriptorFileName(descriptor);
					myDescriptorIndicatorName.setBubbleListener(EventDispatcher._leftClickEvent, (_) => { global::Animation2.PathUtils.OpenFile(Application.dataPath+"/"+@file+".txt");});
				}
            } else
            {
				myDescriptorIndicatorName.rendererHolder.setColor(Color.red);
				global::Events.ResourceHandle<Texture>				@texture				= global::App.GameContext.resourceManager.Load<Texture>(SystemStrings.str_whitePixelPath);
				myDescriptorIndicatorName.rendererHolder.setTexture(texture.Asset());
				myDescriptorIndicatorName.updateShader();
				myDescriptorIndicatorName.removeCollider();
            }
		}
    }
}
