/*
 * Builds a right-click menu for one editor entity and shows it at the mouse. ShowContextMenu adds
 * a button only for each component or descriptor feature the entity carries. Panel buttons open an
 * inspector window bound to the entity, placed beside the pressed item. Other buttons run debug
 * actions: granting a cost's resources, copying descriptor keys to the clipboard, freeing or
 * reporting busy spots, and dumping the blackboard or AI state to text files. The menu becomes
 * visible only after all items exist, when it is laid out, registered as a top non-modal window
 * and moved under the cursor.
 */
using System.Collections.Generic;
using ni.game.based;
using ni.ui;
using ni.ui.alignment;
using ni.ui.controls;
using UnityEngine;

namespace	AnimatorPartsEditor
{
	/// <summary>
	/// Context menu whose items depend on the components of the entity it was opened for; it is
	/// filled and shown by ShowContextMenu.
	/// </summary>
	public class ObjectContextMenu : ContextMenuControl
	{
		//-----------------------------------------------------------------------------------------
		public ButtonControl AddButton(string caption, ButtonBaseControl.onButtonPressed pressed = null)
		{
			// Every item in this menu gets the same two size arguments, 5 and 0.28, so rows match;
			// SceneOverlayMenu passes 3 for the first one.
			return addButtonItem(caption, 5f, 0.28f, pressed);
		}
		//-----------------------------------------------------------------------------------------
		public static void	ShowContextMenu(Core.Entity _rootEditorPanel)
		{
			// The menu is created empty and stays off screen until the end of this method, so
			// items can be added in any order before layout.
			ObjectContextMenu	menu		= createObject<ObjectContextMenu>();

			// The test runs once, at menu build time, so the panel factory is only reached for
			// entities that had the component when the menu opened.
			if (_rootEditorPanel.getComponent<Components.WorkerBaseComponent>(Components.WorkerBaseComponent.index)!=null)
				menu.AddButton("WorkerBase"			,pressed		:delegate (ButtonBaseControl _)
                {
					// The order matters: the panel is bound to the entity, computes its values
					// against the main window, becomes its child and is registered as a form. Only
					// then is it aligned to the pressed button `_`, so it opens at that item's
					// top-right, and layoutPreservingPosition keeps that spot.
					BoundsEditing.WorkerPanel				form = BoundsEditing.WorkerPanelFactory.SetEntity(_rootEditorPanel);
					form.setCalcVars(global::App.GameContext.windowManager.MainVisibleAppWindow);
					global::App.GameContext.windowManager.MainVisibleAppWindow.addChild(form);
					global::App.GameContext.windowManager.addWindow(form,WindowType.Form);
					Anchor.AlignRightTop(form.getAlignmentHolder(), _.getAlignmentHolder(), 0, 0, Anchor.RIGHT_TOP);
					form.layoutPreservingPosition();
				});
			// Same open-and-place sequence as above, for the blackboard inspector.
			if (_rootEditorPanel.getComponent<Spots.BlackboardComponent>(Spots.BlackboardComponent.index)!=null)
				menu.AddButton("Blackboard"			,pressed		:delegate (ButtonBaseControl _)
                {
					BlackboardPanel				control = BoundsEditing.BlackboardPanelFactory.SetEntity(_rootEditorPanel);
					control.setCalcVars(global::App.GameContext.windowManager.MainVisibleAppWindow);
					global::App.GameContext.windowManager.MainVisibleAppWindow.addChild(control);
					global::App.GameContext.windowManager.addWindow(control, WindowType.Form);
					Anchor.AlignRightTop(control.getAlignmentHolder(), _.getAlignmentHolder(), 0, 0, Anchor.RIGHT_TOP);
					control.layoutPreservingPosition();
				});
			// Same sequence for the brain inspector; the ThoughtComponent check gates it.
			if (_rootEditorPanel.getComponent<Spots.ThoughtComponent>(Spots.ThoughtComponent.index)!=null)
				menu.AddButton("Brain"				,pressed		:delegate (ButtonBaseControl _)
                {
					BrainPanel					control = BoundsEditing.BrainPanelFactory.SetEntity(_rootEditorPanel);
					control.setCalcVars(global::App.GameContext.windowManager.MainVisibleAppWindow);
					global::App.GameContext.windowManager.MainVisibleAppWindow.addChild(control);
					global::App.GameContext.windowManager.addWindow(control, WindowType.Form);
					Anchor.AlignRightTop(control.getAlignmentHolder(), _.getAlignmentHolder(), 0, 0, Anchor.RIGHT_TOP);
					control.layoutPreservingPosition();
				});
			// Same sequence for the path follower inspector.
			if (_rootEditorPanel.getComponent<Components.PathFollowerComponent>(Components.PathFollowerComponent.index)!=null)
				menu.AddButton("Path Follower"		,pressed		:delegate (ButtonBaseControl _)
                {
					BoundsEditing.PathFollowerPanel				control = BoundsEditing.PathFollowerPanelFactory.SetEntity(_rootEditorPanel);
					control.setCalcVars(global::App.GameContext.windowManager.MainVisibleAppWindow);
					global::App.GameContext.windowManager.MainVisibleAppWindow.addChild(control);
					global::App.GameContext.windowManager.addWindow(control, WindowType.Form);
					Anchor.AlignRightTop(control.getAlignmentHolder(), _.getAlignmentHolder(), 0, 0, Anchor.RIGHT_TOP);
					control.layoutPreservingPosition();
				});
			// Same sequence for the log inspector, gated by LogComponent.
			if (_rootEditorPanel.getComponent<Spots.LogComponent>(Spots.LogComponent.index)!=null)
            {
				menu.AddButton("Logs"				,pressed		:delegate (ButtonBaseControl _)
                {
					DebugPanel						control = BoundsEditing.DebugPanelFactory.SetEntity(_rootEditorPanel);
					control.setCalcVars(global::App.GameContext.windowManager.MainVisibleAppWindow);
					global::App.GameContext.windowManager.MainVisibleAppWindow.addChild(control);
					global::App.GameContext.windowManager.addWindow(control, WindowType.Form);
					Anchor.AlignRightTop(control.getAlignmentHolder(), _.getAlignmentHolder(), 0, 0, Anchor.RIGHT_TOP);
					control.layoutPreservingPosition();
				});
			}

			// The remaining descriptor buttons are added only when the entity has a descriptor
			// component.
			Components.GameObjectDescriptorComponent	godc						= _rootEditorPanel.getComponent<Components.GameObjectDescriptorComponent>(Components.GameObjectDescriptorComponent.index);
			if (godc!=null)
			{
				// The feature is looked up by key and cast directly; a null result just leaves out
				// the resources button.
				ni.game.logic.features.ActorWorkFeature		actorWorkFeature			= (ni.game.logic.features.ActorWorkFeature)godc.GetGameObjectDescriptor().getFeature(ni.game.logic.SystemStrings.str_actorWork);
				if (actorWorkFeature!=null)
				{
					// Each cost entry is added to the global logic variable with the same name,
					// read with 0 as its default. Example: cost entry value 3 and variable at 5
					// makes it 8; with no variable yet it should end at 3.
					menu.AddButton("Add necessary resources", pressed		: (_)=>
                    {
						// The cost list is read when the button is pressed, not when the menu is
						// built.
						System.Collections.Generic.IReadOnlyList<ni.utils.calc.CalcVar>	cost	= actorWorkFeature.getCost();
						for (int costI = 0; costI<cost.Count; ++costI)
                        {
							ni.utils.calc.CalcVar				calcVar					= cost[costI];
							global::App.GameContext.logicManager.getVariable(calcVar.getName(), 0f).inc(calcVar.getValue());
                        }
                    });
				}

				// Both copy buttons fetch the descriptor again on press and put the string form of
				// its binding key or name into the system clipboard.
				if (godc.GetGameObjectDescriptor()!=null)
				{
					menu.AddButton("Copy BindKey",pressed: delegate(ButtonBaseControl _) { GUIUtility.systemCopyBuffer	= godc.GetGameObjectDescriptor().getBindingKey().String; });
					menu.AddButton("Copy AnimName",pressed: delegate(ButtonBaseControl _) { GUIUtility.systemCopyBuffer	= godc.GetGameObjectDescriptor().getName().String; });
				}

				// UnblockSpots gets an empty completion callback, so nothing happens after the
				// spots are freed.
				menu.AddButton("Free busy spots"		,pressed		:delegate
                {
					godc.UnblockSpots(() => { });
				});
				menu.AddButton("Report busy spots"		,pressed		:delegate
                {
					// The solo capacity stays 0 unless the entity has a mesh animator; then it is
					// the unit threshold looked up by that animator's name.
					Components.MeshAnimatorComponent		meshAnimatorComponent			= _rootEditorPanel.getComponent<Components.MeshAnimatorComponent>(Components.MeshAnimatorComponent.index);
					int						soloCapacity					= 0;
					if (meshAnimatorComponent!=null && meshAnimatorComponent.GetMeshAnimator()!=null)
						soloCapacity					= ni.game.based.SpotManager.getUnitThreshold(meshAnimatorComponent.GetMeshAnimator().getName());

					// Each busy spot node is resolved to a room with that capacity and reported;
					// the dashed LogError lines bracket the whole report in the log.
					Events.IIndexedCollection<ni.game.spots.SpotNode> busyZones		= godc.GetBusySpots();
					UnityEngine.Debug.LogError("---------------------------------------------------------");
					for (int i=0, n=busyZones.GetCount(); i<n; ++i)
                    {
						ni.algo.graph.Node<ni.game.spots.SpotNode.Room>					zone1						= ni.game.based.SpotManager.getRoom(busyZones.GetItem(i), soloCapacity);
						ni.game.based.SpotManager.report(zone1);
                    }
					UnityEngine.Debug.LogError("---------------------------------------------------------");
				});
			}

			// Writes every blackboard entry to "bbc_<base object name>_<entity id>.txt" in the
			// config folder; an entity "Door" with id 42 gives bbc_Door_42.txt. The folder is
			// created first so the writer has a target.
			if (_rootEditorPanel.getComponent<Spots.BlackboardComponent>(Spots.BlackboardComponent.index)!=null)
			menu.AddButton("Save BlackBoard To File",pressed		:delegate
            {
				Components.EntityTransform									goc							= _rootEditorPanel.getComponent<Components.EntityTransform>(Components.EntityTransform.index);
				string														fileName					= "bbc_"+goc.GetBaseObject().getName()?.ToString()+"_"+_rootEditorPanel.getEntityId().ToString();

				Spots.BlackboardComponent									blackBoard					= _rootEditorPanel.getComponent<Spots.BlackboardComponent>(Spots.BlackboardComponent.index);
				string														path						= Animation2.ProjectPaths.ConfigFolder();
				System.IO.Directory.CreateDirectory(path);

				ni.serialization.JsonSerializer								json						= new ni.serialization.JsonSerializer();
				List<string>												strings						= new List<string>();

				// Only the keys are gathered here; values are read back per key after sorting, so
				// the file lists entries in key order.
				blackBoard.ForEachEntry(								(ni.utils.str.Str _key, object _value, bool _valueCalcVarPropertyComputed) =>
                {
                    strings.Add(_key.String);
                });

				strings.Sort();

				for (int i=0, n=strings.Count; i<n; ++i)
                {
					object													val							= blackBoard.GetObject(ni.utils.str.Str.create(strings[i]));
					// Entity values are written as their id and key chains as their string form;
					// every value ends up stored as a string.
					if (val is Core.Entity entity)
						val								= entity.getEntityId();
					else if (val is ni.game.logic.features.FeatureBindKeyChain butKeyChain)
						val								= butKeyChain.ToString();

					json.add(strings[i],val.ToString());
                }

				global::Animation2.TextFileWriter							fos							= new global::Animation2.TextFileWriter(path+"/"+fileName+".txt", System.Text.Encoding.UTF8);
				fos.WriteAll(json.serialize());
            });

			// Writes the AI state to "ai_<base object name>_<entity id>.txt" in the config folder,
			// using the same naming and folder steps as the blackboard dump.
			if (_rootEditorPanel.getComponent<Spots.ThoughtComponent>(Spots.ThoughtComponent.index)!=null)
			menu.AddButton("Save AI Callstack To File",pressed: delegate
            {
				Components.EntityTransform									goc							= _rootEditorPanel.getComponent<Components.EntityTransform>(Components.EntityTransform.index);
				string														fileName					= "ai_"+goc.GetBaseObject().getName()?.ToString()+"_"+_rootEditorPanel.getEntityId().ToString();

				// The button is only added when the entity has this component.
				Spots.ThoughtComponent										aicbCalstack				= _rootEditorPanel.getComponent<Spots.ThoughtComponent>(Spots.ThoughtComponent.index);
				string														path						= Animation2.ProjectPaths.ConfigFolder();
				System.IO.Directory.CreateDirectory(path);

				ni.serialization.JsonSerializer								json						= new ni.serialization.JsonSerializer();
				// The thought component fills the serializer itself; this code only chooses the
				// file and writes the result.
				aicbCalstack.serialize(json);

				global::Animation2.TextFileWriter							fos							= new global::Animation2.TextFileWriter(path+"/"+fileName+".txt", System.Text.Encoding.UTF8);
				fos.WriteAll(json.serialize());
            });

			// The menu is parked and laid out before it is registered, so its size is known when
			// it appears.
			WindowManager.park(menu, default(Vector3));
			menu.layout();

			global::App.GameContext.windowManager.addWindow(menu,WindowType.SystemTopNoModal);
			Vector3							pos1			= menu.transform.position;
			// The mouse point is turned into world space by the main camera; only x and y are
			// taken, and the menu keeps its own z so its depth order is unchanged.
			Vector3							pos			= global::App.GameContext.MainCamera.ScreenToWorldPoint(WindowManager.getMousePoint());
			menu.transform.position			= new Vector3(pos.x, pos.y, pos1.z);
		}
	}
}
