/*
 * Holds the static state of a tutorial step: a modal fog screen that blocks key input, one arrow,
 * one balloon window, and a set of highlighted entities. openFogScreen first closes any existing
 * fog, then builds a new one and fires an open event. closeFogScreen unblocks keys, clears every
 * highlighted object, destroys the fog and fires a close event. addObject undarkens an entity's
 * object, registers it with the fog's dispatcher pump and starts a pulsing brightness tween;
 * removeObject and removeAllObjects undo this.
 */
using App;
using Components;
using Core;
using Events;
using ni.events;
using ni.game.based;
using ni.ui;
using ni.ui.alignment;
using ni.utils.str;
using UnityEngine;
using Entity = Core.Entity;
using TweenRegistry = Components.TweenRegistry;

namespace ni.game.tutorial
{
	public static class TutorialManager
	{
		private static NIContainer myTutorialFogScreen; 
		
		private static TutorialArrow myArrow;
		private static BaseObject myTutorialWindow; 
		
		/// <summary>
		/// A second open only logs a warning. closeFogScreen then removes the old fog, clears
		/// tracked objects and fires a close event before the new open event.
		/// </summary>
		public static void openFogScreen()
		{
			if (myTutorialFogScreen != null)
			{
				GameContext.GetWarningLogger(LogLevel.tutorial)?.Log("red", "Trying to create second FogScreen for tutorial");
			}
			
			closeFogScreen();
			
			GameContext.windowManager.blockKeyPressed(true);
			
			myTutorialFogScreen = createFogScreen();
			
			TutorialOpenFogScreenEvent.fire();
		}
		
		/// <summary>
		/// Builds a 10000 by 10000 container with a hover collider, centred on the window manager's
		/// centre placeholder and added as a system modal window. Calling it directly neither
		/// stores the fog nor blocks keys.
		/// </summary>
		public static NIContainer createFogScreen()
		{
			NIContainer container = NIContainerClass.build("TutorialFogScreen", 10000, 10000);
			container.addCollider();
			container.applyModifications();
			container.registerHoverCollider(container.getCollider());
			Anchor.AlignCenter(container.getAlignmentHolder(), GameContext.windowManager.CenterPlaceHolder.getAlignmentHolder(), 0f, 0f, Anchor.CENTER);
            
			GameContext.windowManager.addWindow(container, WindowType.SystemModal);
			
			return container;
		}
		
		public static TutorialArrow getArrow()
		{
			return myArrow;
		}
		
		public static bool isFogScreenOpened()
		{
			return myTutorialFogScreen != null;
		}
		
		/// <summary>
		/// The previous arrow is destroyed first, so passing null just removes the current one.
		/// </summary>
		public static void addArrow(TutorialArrow bo)
		{
			removeArrow();
			
			myArrow = bo;
		}
		
		public static void removeArrow()
		{
			if (myArrow != null)
			{
				myArrow.destroy();
				myArrow = null;
			}
		}
		
		/// <summary>
		/// A different balloon hides the previous one, which is not destroyed; passing the current
		/// balloon again does nothing.
		/// </summary>
		public static void addBalloon(BaseObject tutorialWindow)
		{
			if (tutorialWindow != myTutorialWindow)
			{
				parkTutorialWindow();
				
				myTutorialWindow = tutorialWindow;
			}
		}
		
		/// <summary>
		/// Hides but keeps the reference, so a later addBalloon with the same window is ignored.
		/// </summary>
		public static void parkTutorialWindow()
		{
			if (myTutorialWindow != null)
			{
				myTutorialWindow.hideWindow();
			}
		}
		
		/// <summary>
		/// Filled together by addObject. The removal methods clear or remove from each list by
		/// value.
		/// </summary>
		private static readonly PooledList<BaseObject> myObjects = new PooledList<BaseObject>(4, true, "TutorialManager.myObjects");
		private static readonly PooledList<Entity> myEntities = new PooledList<Entity>(4, true, "TutorialManager.myEntities");
		
		public static IIndexedCollection<BaseObject> getObjects()
		{
			return myObjects;
		}
		
		public static IIndexedCollection<Entity> getEntities()
		{
			return myEntities;
		}
		
		private static readonly Str str_tutorial_brightness_effect = Str.create("tutorial_brightness_effect");
		
		/// <summary>
		/// Entities without a transform or base object are skipped entirely. Objects must be added
		/// after openFogScreen, because opening calls closeFogScreen, which clears both lists.
		/// </summary>
		public static void addObject(Entity entity, bool allowTween = true)
		{
			GameContext.GetLogger(LogLevel.tutorial)?.Log("red", "addObject");
			
			EntityTransform transform = entity.GetComponent<EntityTransform>(EntityTransform.index);
			if (transform == null || transform.GetBaseObject() == null)
			{
				return;
			}
			
			myObjects.Add(transform.GetBaseObject());
			myEntities.Add(entity);

			if (myTutorialFogScreen != null)
			{
				myTutorialFogScreen.addToDispatcherPump(transform.GetBaseObject());
			}
			
			transform.GetBaseObject().setDarken(false);
			
			transform.GetBaseObject().updateShader();

			if (!allowTween)
			{
				return;
			}
			
			TweenRegistry registry = entity.GetComponent<TweenRegistry>(TweenRegistry.index);

			if (registry == null)
			{
				return;
			}
			
			ni.tween.ITween tween = registry.FindTween(str_tutorial_brightness_effect);

			// An existing tween is taken out of the engine and rewound, so the pulse restarts once
			// instead of running twice.
			if (tween == null)
			{
				tween = ni.tween.TweenEffects.pulseBrightnessForSelectedMAEffect(transform.GetBaseObject(), false, 1f);
				registry.AddTween(str_tutorial_brightness_effect, tween);
			}
			else
			{
				ni.tween.TweenEngine.removeTween(tween);
				tween.rewind();
			}

			ni.tween.TweenEngine.addTween(tween);
		}
		
		/// <summary>
		/// Re-darkens the entity, unregisters its object from the fog, destroys the pulse tween,
		/// and sets the z component of the effect HSBA to 0. The entity leaves myEntities even when
		/// it has no transform.
		/// </summary>
		public static void removeObject(Entity entity)
		{
			GameContext.GetLogger(LogLevel.tutorial)?.Log("red", "removeObject");
			
			if (entity != null)
			{
				EntityTransform component = entity.GetComponent<EntityTransform>(EntityTransform.index);
				if (component != null)
				{
					BaseObject bo = component.GetBaseObject();
					WindowManager.setDarkenHSBA(entity);
					
					myObjects.Remove(bo);
					
					if (myTutorialFogScreen != null)
					{
						myTutorialFogScreen.removeFromDispatcherPump(bo);
					}
					
					// A tracked entity with a transform may have no TweenRegistry.
					entity.GetComponent<TweenRegistry>(TweenRegistry.index)?.destroyTween(str_tutorial_brightness_effect);
					
					Vector4 hsba = component.GetBaseObject().getEffectHSBA();
					component.GetBaseObject().setEffectHSBA(new Vector4(hsba.x, hsba.y, 0f, hsba.w));
				}
				
				myEntities.Remove(entity);
			}
			else
			{
				GameContext.GetWarningLogger(LogLevel.tutorial)?.Log("red", "TutorialObject.removeObject() called with NULL argument (Entity entity == null)");
			}
		}
		
		/// <summary>
		/// When closing is true, entities are not re-darkened, since the fog is going away. Unlike
		/// removeObject, this does not reset the effect HSBA. It also removes the arrow and hides
		/// the balloon.
		/// </summary>
		public static void removeAllObjects(bool closing = false)
		{
			GameContext.GetLogger(LogLevel.tutorial)?.Log("red", "removeAllObjects");
			
			for (int i = 0; i < myObjects.GetCount(); i++)
			{
				BaseObject bo = myObjects.GetItem(i);
				if (myTutorialFogScreen != null)
				{
					myTutorialFogScreen.removeFromDispatcherPump(bo);
				}
			}
			
			myObjects.Clear();

			for (int i = 0; i < myEntities.GetCount(); i++)
			{
				Entity entity = myEntities.GetItem(i);
				EntityTransform component = entity.GetComponent<EntityTransform>(EntityTransform.index);
				if (component != null)
				{
					if (!closing)
					{
						WindowManager.setDarkenHSBA(entity);
					}
					
					if (myTutorialFogScreen != null)
					{
						myTutorialFogScreen.removeFromDispatcherPump(component.GetBaseObject());
					}
					
					entity.GetComponent<TweenRegistry>(TweenRegistry.index)?.destroyTween(str_tutorial_brightness_effect);
				}
			}

			myEntities.Clear();
			
			removeArrow();
			parkTutorialWindow();
		}
		
		/// <summary>
		/// Also runs with no fog open: it still unblocks keys, clears the tracked objects and fires
		/// the close event.
		/// </summary>
		public static void closeFogScreen()
		{
			GameContext.windowManager.blockKeyPressed(false);
			
			removeAllObjects(true);
			
			if (myTutorialFogScreen != null)
			{
				GameContext.windowManager.removeWindow(myTutorialFogScreen);
				myTutorialFogScreen.destroy();
				myTutorialFogScreen = null;
			}
			
			TutorialCloseFogScreenEvent.fire();
		}

		public static bool isTutorialActive()
		{
			// The tutorial counts as active when the logic variable converts to an integer greater
			// than 0.
			return ni.utils.math.TypeConvert.asInt(GameContext.logicManager.getVariableValue(logic.SystemStrings.str_IsTutorialActive)) > 0;
		}
	}
}
