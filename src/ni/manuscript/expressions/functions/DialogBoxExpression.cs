/*
 * Manuscript functions that drive tutorial and UI windows from scripts. OpenDialogBox and
 * OpenTutorialBox share a timed pattern. unSerialize turns a millisecond "delay" string into
 * seconds. The window is built on the call where the remaining time equals the full delay, and
 * each call subtracts deltaTime until the remainder goes negative; then the timer resets and true
 * is returned. The other classes each finish in one call: OpenWindow maps a type name to a
 * WindowType, ReadUserProfile writes a profile flag into a result variable with forced-false
 * cases, OpenNotificationWindow shows a level notification for entities, and
 * OpenTransparentFogScreen opens the tutorial fog with a sound.
 */
using System;
using UnityEngine;
using Core;
using Components;
using Events;
using App;
using ni.game.based;
using ni.game.briefings;
using ni.ui;
using ni.utils.math;
using ni.utils.str;
using ni.manuscript;
using ni.serialization;
using Entity = Core.Entity;

namespace ni.manuscript.expressions.functions
{
	public class OpenDialogBox : BinaryFunctionExpression
	{
		/// <summary>
		/// The window built on the first call of each run. It is kept as a field so its width and
		/// height can be read while placing it.
		/// </summary>
		ni.game.tutorial.BaseTutorialWindowOld myMessageBox;
		string myText;
		string myTime;
		float myFloatTime = 1f;
		/// <summary>
		/// Counts down from myFloatTime. It equals myFloatTime only before the first call of a run,
		/// which is how execute decides to build the window.
		/// </summary>
		float myRemainingTime;
		string myDistance;
		string myType;
		
		public OpenDialogBox()
		 	:base("dialogBox")
		{
			
		}		
		
		public override IManuscriptExpression create()
		{
			return new OpenDialogBox();
		}	
		
		public override IManuscriptExpression clone()
		{
			OpenDialogBox e = (OpenDialogBox)base.clone();
			
			e.myText = myText;
            e.myDistance = myDistance;
            e.myType = myType;
			e.myTime = myTime;
			e.myFloatTime = myFloatTime;
			
			// The copy starts with a full timer, so its first execute builds its own window.
			e.myRemainingTime = myFloatTime;
			
			return e;

		}	
		
		public override void serialize(JsonSerializer serializer)
		{
			base.serialize(serializer);
			
			serializer.add("text", myText);
			if (!String.IsNullOrEmpty(myTime))
			{
				serializer.add("delay", myTime);
			}

            if (!String.IsNullOrEmpty(myDistance))
            {
                serializer.add("distance", myDistance);
            }
            if (!String.IsNullOrEmpty(myType))
            {
                serializer.add("type", myType);
            }
        }

        public override void unSerialize(JsonSerializer serializer)
		{
			// "text" holds the name of a script variable, not the message itself; execute looks
			// the variable up.
			myText = serializer.getString("text", "");
            myDistance = serializer.getString("distance", "");
            myType = serializer.getString("type", "");
            myTime = serializer.getString("delay", "");
			
			if (String.IsNullOrEmpty(myTime))
			{
				myFloatTime = 0;
			} else
			{
				// The delay is in milliseconds: "1500" gives 1.5 seconds. A missing delay gives 0,
				// so with a positive deltaTime the box opens and the call returns true at once.
				myFloatTime = NIMathUtils.ParseToFloat( myTime ) / 1000f;
			}
			myRemainingTime = myFloatTime;
			
			base.unSerialize(serializer);
		}
		
		public override bool execute(Manuscript script, float deltaTime)
		{		
			if (NIMathUtils.equal(myRemainingTime, myFloatTime))
			{
				VarExpression text = script.getVar(myText);
				
				myMessageBox = ni.game.tutorial.BaseTutorialWindowOldClass.build();
				myMessageBox.setBoxText(text.getValue());
                if (!String.IsNullOrEmpty(myDistance))
                {
                    // The distance is stored in hundredths: "50" becomes 0.5.
                    float distance = NIMathUtils.ParseToFloat(myDistance) / 100f;
                    myMessageBox.setTargetDistance(distance);
                }
                myMessageBox.setup(null);

                // Speech balloons are placed next to the first tutorial entity's frame. x is its
                // right edge minus a quarter of its width, and y is its top plus the window
                // height, capped at 4. If the window's right side would pass 6.2, x moves to the
                // frame's left edge minus the window width. Example: right edge 3, frame width 2,
                // window width 4 gives x 2.5, which reaches 6.5, so x becomes left edge 1 minus 4,
                // that is -3.
                if (myType == "speakBalloon")
                {
                    IIndexedCollection<Entity> entities = ni.game.tutorial.TutorialManager.getEntities();
                    if (entities.GetCount() > 0)
                    {
                        Entity entity = entities.GetItem(0);
                        EntityTransform transformCmp = entity.getComponent<EntityTransform>(EntityTransform.index);
                        if (transformCmp != null)
                        {
                            BaseObject baseObject = transformCmp.GetBaseObject();
                            // Frame bounds are recomputed before the edge and width getters below
                            // read them.
                            baseObject.calculateFrameAABB();
                            float posX = baseObject.getFrameRightX(transformCmp) - baseObject.getFrameWidth(transformCmp) / 4;
                            float posY = baseObject.getFrameTopY(transformCmp) + myMessageBox.getWindowHeight();
                            if (posY > 4)
                            {
                                posY = 4;
                            }
                            if (posX + myMessageBox.getWindowWidth() > 6.2f)
                            {
                                posX = baseObject.getFrameLeftX(transformCmp) - myMessageBox.getWindowWidth();
                            }
                            myMessageBox.transform.position = new Vector3(posX, posY, myMessageBox.transform.position.z);
                        }
                    }
                }

                ni.game.tutorial.TutorialManager.addBalloon(myMessageBox);
				
				GameContext.windowManager.addWindow(myMessageBox, WindowType.Tooltip);
			}
            // Example: with a 1 s delay and 0.4 s frames, the calls return false, false, then true
            // on the third call (remaining -0.2). The timer is then reset for the next run.
            myRemainingTime -= deltaTime;
		
			if (myRemainingTime < 0)
			{
				myRemainingTime = myFloatTime;
				return true;
			}
			
			return false;
		}
	}
	
	public class OpenTutorialBox : BinaryFunctionExpression
	{
		/// <summary>
		/// Filled by createMessageBox on the first call of each run; protected so derived classes
		/// can reach it.
		/// </summary>
		protected ni.game.tutorial.BaseTutorialWindow myMessageWindow;
		string myText;
		string myTime;
		float myFloatTime = 1f;
		float myRemainingTime;
		/// <summary>
		/// Arrow distance, stored as the serialized value divided by 100.
		/// </summary>
		float myDistance;
		bool myShowMouseIcon = true;
		/// <summary>
		/// Name of the script variable that holds the entity the box points at.
		/// </summary>
		string myTargetObjectVarName;
		
		public OpenTutorialBox()
		 	:base("tutorialBox")
		{
			
		}
		
		/// <summary>
		/// Lets a derived class register under another function name.
		/// </summary>
		public OpenTutorialBox(string name)
		 	:base(name)
		{
			
		}
		
		public override IManuscriptExpression create()
		{
			return new OpenTutorialBox();
		}	
		
		public override IManuscriptExpression clone()
		{
			OpenTutorialBox e = (OpenTutorialBox)base.clone();
			
			e.myText = myText;
			e.myTime = myTime;
			e.myFloatTime = myFloatTime;
			
			e.myRemainingTime = myFloatTime;

			e.myDistance = myDistance;
			e.myTargetObjectVarName = myTargetObjectVarName;
            e.myShowMouseIcon = myShowMouseIcon;
			
			return e;
		}	
		
		public override void serialize(JsonSerializer serializer)
		{
			base.serialize(serializer);
			
			serializer.add("text", myText);
			if (!String.IsNullOrEmpty(myTime))
			{
				serializer.add("delay", myTime);
			}	
			
			if (!String.IsNullOrEmpty(myTargetObjectVarName))
			{
				serializer.add("target", myTargetObjectVarName);
			}
			// Saved back in hundredths, matching the /100 conversion on load.
			if (myDistance > 0)
			{
			    serializer.add("distance", myDistance * 100f);
			}

            if (!myShowMouseIcon)
            {
                serializer.add("showMouseIcon", myShowMouseIcon);
            }
		}

        public override void unSerialize(JsonSerializer serializer)
		{
			myText = serializer.getString("text", "");
			myTargetObjectVarName = serializer.getString("target", "");
			// A missing distance defaults to 12 hundredths, that is 0.12.
			myDistance = serializer.getFloat("distance", 12) / 100f;
            myTime = serializer.getString("delay", "");
			
			if (String.IsNullOrEmpty(myTime))
			{
				myFloatTime = 0;
			} else
			{
				myFloatTime = NIMathUtils.ParseToFloat( myTime ) / 1000f;
			}

            // The mouse icon defaults to shown, and serialize writes the key only when it is
            // turned off.
            myShowMouseIcon = serializer.getBool("showMouseIcon", true);

			myRemainingTime = myFloatTime;
			
			base.unSerialize(serializer);
		}
		
		public override bool execute(Manuscript script, float deltaTime)
		{		
			if (NIMathUtils.equal(myRemainingTime, myFloatTime))
			{
				VarExpression messageText = script.getVar(myText);
				Entity targetEntity = script.getVarAsEntity(myTargetObjectVarName);
				Vector2 pos = Vector2.zero;
				// Distance and position stay zero unless the target entity exists and is alive. In
				// that case the box gets myDistance. If the tutorial arrow is also alive, the box
				// sits above it by the arrow's distance plus its bounding-box height plus half the
				// window height.
				float distance = 0;

				createMessageBox();

			    myMessageWindow.TutorialText.setText(messageText.getValue());
			    // Layout runs right after the text is set and before getWindowHeight is read for
			    // placement.
			    myMessageWindow.layout();

				if ((targetEntity != null) && targetEntity.isAlive())
				{
					distance = myDistance;
					ni.game.tutorial.TutorialArrow arrow = ni.game.tutorial.TutorialManager.getArrow();
					if ((arrow != null) && arrow.isAlive())
					{
						pos = (Vector2)arrow.transform.position + new Vector2(0, arrow.Distance + arrow.calculateMaxAABB().size.y + myMessageWindow.getWindowHeight()/2);
					}
				}

				myMessageWindow.setTargetDistance(distance);
				myMessageWindow.setBoxPosition(pos);
				myMessageWindow.showWindow(); 
			}
			myRemainingTime -= deltaTime;
		
			if (myRemainingTime < 0)
			{
				myRemainingTime = myFloatTime;
				return true;
			}
			
			return false;
		}

	    /// <summary>
	    /// Virtual hook that creates the window. A derived class can override it to supply a
	    /// different window, which execute then fills in and shows.
	    /// </summary>
	    protected virtual void createMessageBox()
	    {
	        myMessageWindow = GameContext.GetBootManager().createTutorialWindow();   		
	    }
	}

    public class OpenWindow : BinaryFunctionExpression
    {
        public OpenWindow()
            : base("openWindow")
        {

        }

        public override IManuscriptExpression create()
        {
            return new OpenWindow();
        }

        public override bool execute(Manuscript script, float deltaTime)
        {
            VarExpression windowName = script.getVar(myVar1);
            VarExpression windowType = script.getVar(myVar2);

            // Any type name not matched below falls back to PopupModal.
            WindowType type = WindowType.PopupModal;

            switch (windowType.getValue())
            {
                case "System": type = WindowType.SystemModal; break;
                case "Form": type = WindowType.Form; break;
                case "HUD": type = WindowType.HUD; break;
                case "Tooltip": type = WindowType.Tooltip; break;
            }

            // Only System windows are opened with fog.
            if (type == WindowType.SystemModal)
                GameContext.windowManager.openWindowWithFog<UIWindowBaseObject>(Str.create(windowName.getValue()), type, null);
            else GameContext.windowManager.openWindow<UIWindowBaseObject>(Str.create(windowName.getValue()), type);

            return true;
        }
    }

    public class ReadUserProfile : BinaryFunctionExpression
    {
        public ReadUserProfile()
            : base("readUserProfile")
        {
        }

        public override IManuscriptExpression create()
        {
            return new ReadUserProfile();
        }

        public override void serialize(JsonSerializer serializer)
        {
            base.serialize(serializer);
        }

        public override void unSerialize(JsonSerializer serializer)
        {
            base.unSerialize(serializer);
        }

        /// <summary>
        /// Writes into the result variable whether the profile key (the value of myVar1's variable)
        /// is set. Three cases force false instead: the AlwaysShowTips debug flag; a
        /// TimeManagerLevel in debug mode with a key starting with "tutorial_level_" or
        /// "tutorial_map_"; and a RescueTeamLevel. Every path returns true.
        /// </summary>
        public override bool execute(Manuscript script, float deltaTime)
        {
            VarExpression proVar = script.getVar(myVar1);
            VarExpression resVar = script.getVar(myResultVarName);

            if (ni.utils.debug.DebugConfig.getBool("AlwaysShowTips", false))
            {
                resVar.setValue(false);
                return true;
            }

            LevelObject lvl = LevelObject.getLevelObject();
            if (lvl != null && lvl is TimeManagerLevel && ConfigConstants.DebugMode())
            {
                if (proVar.getValue().StartsWith("tutorial_level_") || proVar.getValue().StartsWith("tutorial_map_"))
                {
                    resVar.setValue(false);
                    return true;
                }
            }
            if (lvl != null && lvl is rescueteam.RescueTeamLevel)
            {
                resVar.setValue(false);
                return true;
            }
            bool isRead = GameContext.userProfile.GetBool(proVar.getValue());

            resVar.setValue(isRead);

            return true;
        }
    }

    public class OpenNotificationWindow : BinaryFunctionExpression
    {
        public OpenNotificationWindow()
            : base("openNotificationWindow")
        {
        }

        public override IManuscriptExpression create()
        {
            return new OpenNotificationWindow();
        }

        public override bool execute(Manuscript script, float deltaTime)
        {
            var allNotifications = GameContext.GetBootManager().getGameDataModel().getLevelNotificationData();
            if (allNotifications != null)
            {
                // myVar2 is used directly as the notification id, not looked up as a script
                // variable.
                var nd = allNotifications.get(Str.create(myVar2));
                if (nd != null)
                {
                    // A disabled notification ends the call without opening anything.
                    if (!ni.ui.windows.notification.NotificationManager.isNotificationEnabled(nd))
                    {
                        return true;
                    }

                    // myVar1's variable may hold a list of entities, or a single entity that gets
                    // wrapped in a one-item list. Any other value leaves ents null, and that null
                    // is passed on.
                    System.Collections.Generic.List<Entity> ents = null;
                    object varAsEnt = script.getVar(myVar1).getValueAsObject();
                    var entityList = varAsEnt as System.Collections.Generic.List<Entity>;
                    var singleEntity = varAsEnt as Entity;
                    if (entityList != null)
                        ents = entityList;
                    else if (singleEntity != null)
                        ents = new System.Collections.Generic.List<Entity>() { singleEntity };
                    ni.ui.windows.notification.NotificationManager.tryInitializeNotificationWindow(nd, ni.utils.EntityUtils.createBindKeyEntityMap(ents));
                }
            }
            return true;
        }
    }
    
    public class OpenTransparentFogScreen : BaseFunctionExpression
    {
        public OpenTransparentFogScreen()
            : base("openTransparentFog")
        {
        }

        public override IManuscriptExpression create()
        {
            return new OpenTransparentFogScreen();
        }

        public override bool execute(Manuscript script, float deltaTime)
        {
            ni.game.tutorial.TutorialManager.openFogScreen();
            GameContext.audioManager.PlaySoundByName( "start_tutorial", false, 8, false );

            return true;
        }
    }	
}
