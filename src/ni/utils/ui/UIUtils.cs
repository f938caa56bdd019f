/*
 * Provides UI helpers: a pooled "circles" highlight effect on entities, icon and cost-row
 * placement in containers, click-to-close wiring, size fitting and drag sliders. The circles
 * effect schedules jobs on the gameplay processor, and each job takes a circle from a pool keyed
 * by colour. Each circle plays scale and alpha tweens, then returns to the pool under a parked
 * holder. A level-unloaded listener, registered once, sends back any circles still in use. The
 * static fields (pool, used list, holder, width registry) are shared across all callers.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using ni.animation;
using ni.events;
using ni.animation.mesh;
using ni.utils.calc;
using ni.game.based;
using ni.game.based.text;
using ni.serialization;
using ni.tween;
using ni.ui;
using ni.ui.controls;
using ni.ui.alignment;
using ni.utils.str;
using UnityEngine;
using ni.game.logic;
using App;
using App.Processing;
using Animation2;
using Collections;
using Components;
using Events;
using Spots;
using static ni.game.logic.SystemStrings;
using Entity = Core.Entity;

namespace ni.utils.ui
{
    public static class UIUtils
    {
        /// <summary>
        /// Built lazily on the first freeCircle call and parked. Idle pooled circles are reparented
        /// under it.
        /// </summary>
        private static BaseObject myCirclesHolder;
        /// <summary>
        /// Static and registered once, so repeated addCirclesEffect calls do not add more unload
        /// handlers.
        /// </summary>
        private static IListenerHolder myLevelUnloadedListener;

        /// <summary>
        /// Reads the stored job id from the entity's descriptor and cancels the job only when the
        /// id is positive. This stops further circles from starting, but circles already running
        /// finish their tweens.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void removeCirclesEffect(Entity entity)
        {
            int otherCirclesRunnerJobId = (int) entity.getComponent<GameObjectDescriptorComponent>(GameObjectDescriptorComponent.index).GetObject(str_otherCirclesRunnerJob);
            if(otherCirclesRunnerJobId > 0)
                GameContext.gameplayProcessor.Cancel(otherCirclesRunnerJobId);
		}
		
        /// <summary>
        /// Key under which the repeating job id is stored on the entity's descriptor component.
        /// </summary>
        private static readonly Str str_otherCirclesRunnerJob = Str.create("otherCirclesRunnerJob");
        
        /// <summary>
        /// Default circle count for addCirclesEffect. The value is large, so the effect keeps
        /// running until it is removed.
        /// </summary>
        public const int maxCirclesCount = 100500;

        /// <summary>
        /// A null colour defaults to str_green. Any existing effect is cancelled first, so one
        /// entity never has two runners. The first circle is scheduled at once. The rest go through
        /// a second job that is passed 800 and circlesCount - 1, and its id is saved for
        /// removeCirclesEffect. With circlesCount 1, only the first job exists and nothing is
        /// stored.
        /// </summary>
        public static void addCirclesEffect(Entity entity, Str circlesColor = null, int circlesCount = maxCirclesCount, bool stopOnClick = false)
        {
            if (circlesColor == null)
                circlesColor = str_green;
            removeCirclesEffect(entity);
            MeshAnimatorComponent meshAnimatorComponent = entity.getComponent<MeshAnimatorComponent>(MeshAnimatorComponent.index);
            GameContext.gameplayProcessor.Schedule(0, () => _runCircle(meshAnimatorComponent.GetMeshAnimator(), circlesColor), "FirstCircleRunnerJob");
            if (circlesCount > 1)
            {
                int otherCirclesRunnerJobId = GameContext.gameplayProcessor.Schedule(800, () => _runCircle(meshAnimatorComponent.GetMeshAnimator(), circlesColor), "OtherCirclesRunnerJob", true, circlesCount - 1);
                entity.getComponent<GameObjectDescriptorComponent>(GameObjectDescriptorComponent.index).SetObject(str_otherCirclesRunnerJob, otherCirclesRunnerJobId);
            }
            if (stopOnClick)
            {
                // Declared before assignment so the lambda can capture the holder and unlisten
                // itself on the first click.
                IListenerHolder mouseClickListener = null;
                mouseClickListener = GameContext.eventRouter.registerListener<MouseClickEvent>(
                    _ =>
                    {
                        mouseClickListener.unlisten();
                        removeCirclesEffect(entity);
                    }
                );
            }
            if(myLevelUnloadedListener == null)
                myLevelUnloadedListener = GameContext.eventRouter.registerListener<LevelUnLoadedEvent>(
                    _ =>
                    {
                        // Returns every circle still in use to the pool. It passes false because
                        // the list is cleared afterwards: removing entries inside the loop would
                        // shift the indices being walked.
                        for (int i = 0; i < myUsedCircles.Count; i++)
                        {
                            freeCircle(myUsedCircles[i], false);
                        }

                        myUsedCircles.Clear();
                    }
                );
        }

        /// <summary>
        /// Small z offset so the circle sits just in front of or behind the parent mesh, depending
        /// on the camera's axis.
        /// </summary>
        private static readonly Vector3 circlePosition = new Vector3(0, 0, 0.0003f);

        /// <summary>
        /// Pooled circles keep the scale and alpha from their last run, so both are reset before
        /// the tweens start. The scale tween starts at once. The alpha fade is only added after
        /// 2300, and when it completes the circle goes back to the pool.
        /// </summary>
        private static void _runCircle(BaseObject parent, Str circlesColor)
        {
            MeshAnimator circle = getCircleFromPool(circlesColor);
            parent.addChild(circle, circlePosition);
            circle.transform.localScale = defaultCircleScale;
            circle.setAlpha(1f);
            circle.updateShader();
            ITween scaleTween = TweenEffects.scaleEffect(circle.transform, 0.3f, 2.4f, true, 3f, null);
            TweenEngine.addTween(scaleTween);
            ITween alphaTween = TweenEffects.alphaEffect(circle, true, 1f, 0f, 0.7f);
			alphaTween.setTweenCompletedDelegate(() => freeCircle(circle));
            GameContext.gameplayProcessor.Schedule(2300, () => TweenEngine.addTween(alphaTween),
                "AlphaTweenRunnerJob");
		}
		
		/// <summary>
		/// Resource names for circle meshes. getCirclesResourceName picks one by colour.
		/// </summary>
		private static readonly Str str_resourceRed = Str.create("highlight2");
        private static readonly Str str_resourceGreen = Str.create("highlight1");
        private static readonly Str str_resourceBlue = Str.create("highlightblue");
        /// <summary>
        /// One stack of idle circles per colour. Because Str instances are interned, equal colour
        /// texts share a key.
        /// </summary>
        private static readonly HashMap<Str, Stack<MeshAnimator>> myCirclesPool = new HashMap<Str, Stack<MeshAnimator>>(true, "UIUtils.myCirclesPool");
        /// <summary>
        /// Circles currently attached to entities. The level-unloaded listener reclaims them all.
        /// </summary>
        private static readonly List<MeshAnimator> myUsedCircles = new List<MeshAnimator>();
        private static readonly Vector3 defaultCircleScale = new Vector3(1, 0.5f, 1);

        /// <summary>
        /// On an empty stack it builds a new circle. The name "circle_" plus the colour text is
        /// what freeCircle later reads to find the right stack. Both paths add the circle to the
        /// used list.
        /// </summary>
        private static MeshAnimator getCircleFromPool(Str circlesColor)
        {
            Stack<MeshAnimator> circlesStack = getCirclesStack(circlesColor);
            if (circlesStack.Count == 0)
            {
                MeshAnimator circle = AnimatorRegistry.createFromJson<MeshAnimator>(getCirclesResourceName(circlesColor), true);
                circle.setSequence(str_idle0);
                circle.name = "circle_" + circlesColor;
                circle.transform.localScale = defaultCircleScale;
                myUsedCircles.Add(circle);
                return circle;
            }

            MeshAnimator circleFromPool = circlesStack.Pop();
            myUsedCircles.Add(circleFromPool);
            return circleFromPool;
        }

        /// <summary>
        /// Reparents the circle under the holder, which detaches it from the entity it decorated.
        /// It then pushes the circle onto the stack matching its name.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static void freeCircle(MeshAnimator circle, bool removeFromUsedCirclesList = true)
        {
            if (myCirclesHolder == null)
            {
                myCirclesHolder = BaseObjectClass.build("CirclesHolder");
                WindowManager.park(myCirclesHolder);
            }
            myCirclesHolder.addChild(circle);
            getCirclesStack(getColorByCircleName(circle.name)).Push(circle);
            if (removeFromUsedCirclesList)
                myUsedCircles.Remove(circle);
        }

        /// <summary>
        /// Creates and stores an empty stack the first time a colour is requested, so callers never
        /// get null.
        /// </summary>
        private static Stack<MeshAnimator> getCirclesStack(Str color)
        {
            Stack<MeshAnimator> circlesStack = myCirclesPool[color];
            if (circlesStack == null)
            {
                circlesStack = new Stack<MeshAnimator>();
                myCirclesPool.Put(color, circlesStack);
            }

            return circlesStack;
        }

        /// <summary>
        /// Uses reference equality, which matches because str_red and str_blue are interned. Any
        /// other colour, including a custom one, gets the green resource.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static Str getCirclesResourceName(Str color){
            if (color == str_red)
                return str_resourceRed;
            if (color == str_blue)
                return str_resourceBlue;
            return str_resourceGreen;
        }

        /// <summary>
        /// Inverse of the naming in getCircleFromPool. A name outside these three cases pools the
        /// circle under Str.Empty, so a later request for that colour will not reuse it.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static Str getColorByCircleName(string name)
        {
            switch (name)
            {
                case "circle_red":
                    return str_red;
                case "circle_blue":
                    return str_blue;
                case "circle_green":
                    return str_green;
                default:
                    return Str.Empty;
			}
        }

        /// <summary>
        /// Turns off the icon's delta-time updates before adding it. By default the parent's
        /// MeshAnimator children and layouts are cleared first, and a CenterLayout is used when no
        /// layout is given.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void addIcon(this BaseObject parent, BaseObject icon, Layout layout = null,
            bool needRepack = false, bool ignoreResize = false, bool destroyChildren = true)
        {
            icon.DeltaTimeUpdaterComponent.SetUpdateEnabled(false);
            parent.NeedRepack = needRepack;
            if (destroyChildren)
                destroyAllChildAndClearLayouts(parent);
            parent.addChild(icon, ignoreResize:ignoreResize);
            if (layout == null)
                layout = new CenterLayout(icon, parent);
            parent.addLayout(layout);
		}

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static MeshAnimator addIconToContainer(this BaseObject container, Str iconName, bool destroyChild = true)
        {
            if (destroyChild)
                destroyAllChildAndClearLayouts(container);

            return createIcon(container, iconName);
        }
        
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void destroyAllChildAndClearLayouts(this BaseObject container)
        {
            // Only MeshAnimator children are destroyed; children of other types stay. Both layout
            // lists are then emptied.
            container.forEachChildren<MeshAnimator>(child =>
            {
                child.destroy();
                return true;
            });
            
            container.clearLayouts();
            container.clearTailLayouts();
        }
        
        /// <summary>
        /// If the resource cannot be created, it logs at debug level and returns an error animator
        /// in its place rather than null. The scale is applied only when iconScale is positive, so
        /// the default -1 keeps the asset's own scale. The icon is centred and the container is
        /// laid out at once.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static MeshAnimator createIcon(this BaseObject container, Str iconName, bool needRepack = false, float iconScale = -1)
        {
            MeshAnimator icon = AnimatorRegistry.createFromJson<MeshAnimator>(iconName);
            if (icon == null)
            {
                App.Logger logger = GameContext.GetLogger(LogLevel.debug);
                logger?.Log("Нету иконки=" + iconName);
                return MeshAnimator.createErrorAnimator<MeshAnimator>(iconName);
            }

            icon.setSequence(icon.getDefaultSequence());
            icon.setCameraIndex(6);
            if (iconScale > 0f)
            {
                icon.TransformDataComponent.SetScale(iconScale, iconScale);
                icon.TransformDataComponent.ApplyChanges();
            }

            AnimationComponent animationComponent = icon.getEntity().getComponent<AnimationComponent>(AnimationComponent.index);
            animationComponent?.SetUpdateEnabled(true);
            
            container.NeedRepack = needRepack;
            container.addChild(icon);
            container.addLayout(new CenterLayout(icon, container));
            container.layout();
            return icon;
        }
        
        /// <summary>
        /// Rebuilds the container with one icon-and-value control per cost entry. The icon comes
        /// from the game data resource named by the entry. The first control anchors left-top, and
        /// each later one is placed against the previous control with Anchor.LEFT and a 0.2 offset,
        /// forming a row. An empty list just clears the container.
        /// </summary>
        public static void setupCostContainer(BaseObject container, IReadOnlyList<CalcVar> costList, Str icontextcontrolResName)
        {
            destroyAllChildAndClearLayouts(container);
            IconTextControl prevControl = null;
            for (int i = 0; i < costList.Count; i++)
            {
                IconTextControl control = AnimatorRegistry.createFromJson<IconTextControl>(icontextcontrolResName);

                control.name = "iconText" + i;
                AnimationComponent animationComponent = control.getEntity().getComponent<AnimationComponent>(AnimationComponent.index);
                animationComponent?.SetUpdateEnabled(true);
                
                addIconToContainer(control.getIconContainer(), GameContext.GetBootManager().getGameDataModel().getResource(costList[i].getName()).getIcon());
                control.getText().setText(costList[i].getValue().ToString(), "");

                container.addChild(control);
                if (i == 0)
                    container.addLayout(new LeftTopLayout(control, container));
                else
                    container.addLayout(new RightCenterLayout(control, prevControl, Anchor.LEFT, 0.2f, 0f));
                prevControl = control;
            }
            container.layoutPreservingPosition();
        }
        
        /// <summary>
        /// A null fontStyle leaves the current style unchanged. The text is set as given.
        /// </summary>
        public static void setText(TextObjectTMP textObject, string text, Str fontStyle)
        {
            if (fontStyle != null)
                textObject.setFontStyle(fontStyle);
            textObject.setTextAsIs(text);
        }

        /// <summary>
        /// Listens in the capture phase on the main visible window, so clicks anywhere reach the
        /// handler. The destroy handler removes the listener, so it does not outlive the window it
        /// closes.
        /// </summary>
        public static void addCloseByClick(BaseObject window, ActionHandler closeDelegate)
        {
            ValueCallback<IEvent> clickListener = evt =>
            {
                closeOnCLickDelegate(evt, window, closeDelegate);
            };
            GameContext.windowManager.MainVisibleAppWindow.addCaptureListener(EventDispatcher._leftClickEvent, clickListener);
            window.addDestroyHandler(() =>
            {
                GameContext.windowManager.MainVisibleAppWindow.removeCaptureListener(EventDispatcher._leftClickEvent, clickListener);
            });
        }

        /// <summary>
        /// Same as the overload above, but listens on the given object instead of the main window.
        /// </summary>
        public static void addCloseByClick(BaseObject window, ActionHandler closeDelegate, BaseObject listeningObject)
        {
            ValueCallback<IEvent> clickListener = evt =>
            {
                closeOnCLickDelegate(evt, window, closeDelegate);
            };
            listeningObject.addCaptureListener(EventDispatcher._leftClickEvent, clickListener);
            window.addDestroyHandler(() =>
            {
                listeningObject.removeCaptureListener(EventDispatcher._leftClickEvent, clickListener);
            });
        }

        /// <summary>
        /// Acts only while the window is active. It stops propagation so the closing click does not
        /// also reach other listeners.
        /// </summary>
        private static void closeOnCLickDelegate(IEvent evt, BaseObject window, ActionHandler closeDelegate)
        {
            if (window.isActive())
            {
                evt.setStopPropagation(true);
                closeDelegate();
            }
        }

        /// <summary>
        /// Shrinks the child to fit inside the parent while keeping its aspect ratio, using the
        /// larger overflow ratio. Example: parent 100x50, child 200x50 gives w=2 and h=1. A
        /// window-mode child becomes 100x25, and any other child has its scale divided by 2. If the
        /// child already fits, it is just centred.
        /// </summary>
        public static void saveSizeAsParent(BaseObject parent, MeshAnimator child, Vector3 position = default)
        {
            float parentWidth = parent.getWindowWidth();
            float parentHeight = parent.getWindowHeight();
            float childWidth = child.getWindowWidth();
            float childHeight = child.getWindowHeight();
            bool isInWindowMode = child.getMode()== MeshAnimator.Mode.Window;
            if (!isInWindowMode)
            {
	            // Outside window mode the size comes from calc vars, so they are reset and the
	            // size is read again before comparing.
	            child.setCalcVars(null);
                childWidth = child.getWindowWidth();
                childHeight = child.getWindowHeight();
            }

            if (childWidth > parentWidth || childHeight > parentHeight)
            {
                float w = childWidth / parentWidth;
                float h = childHeight / parentHeight;
                if (isInWindowMode)
                {
                    if (w > h)
                    {
                        child.setWindowWidth(parentWidth);
                        child.setWindowHeight(childHeight / w);
                    }
                    else
                    {
                        child.setWindowWidth(childWidth / h);
                        child.setWindowHeight(parentHeight);
                    }
                }
                else
                {
                    EntityTransform transformComponent = child.TransformDataComponent;
                    float transformComponentScaleX = transformComponent.GetScaleX();
                    float transformComponentScaleY = transformComponent.GetScaleY();
                    if (w > h)
	                    transformComponent.SetScale(transformComponentScaleX/w, transformComponentScaleY/w);
                    else
	                    transformComponent.SetScale(transformComponentScaleX/h, transformComponentScaleY/h);

                    // With an explicit position, the child is placed there and the method returns
                    // early, skipping the centring addIcon at the end.
                    if (position != default)
                    {
	                    parent.addChild(child, position, true);
                        parent.NeedRepack = false;
	                    transformComponent.ApplyChanges();
						return;
                    }
                    else
                        transformComponent.ApplyChanges();
                }
            }

            addIcon(parent, child, new CenterLayout(child, parent), needRepack:false, ignoreResize:true);
        }
        
        
        /// <summary>
        /// Pairs each container with its content until applyMaxWidthForAllContainers consumes and
        /// clears them.
        /// </summary>
        private static readonly KeyedRegistry<NIContainer, BaseObject> containerAndContentMap = new KeyedRegistry<NIContainer, BaseObject>(true, "UIUtils.containerAndContentMap");

        public static void addObjectForSetMaxSize(NIContainer parent, BaseObject child)
        {
	        containerAndContentMap.put(parent, child);
        }

        /// <summary>
        /// Finds the widest content across all registered pairs and gives every registered
        /// container that width. The registry is then emptied, so each batch is applied once. With
        /// nothing registered, both loops do nothing.
        /// </summary>
        public static void applyMaxWidthForAllContainers()
        {
	        float maxWidth = float.MinValue;
	        for (int i = containerAndContentMap.size() - 1; i >= 0; i--)
	        {
		        BaseObject content = containerAndContentMap.get(i);
                float width = content.getWindowWidth();
                if (maxWidth < width)
	                maxWidth = width;
	        }

	        for (int i = containerAndContentMap.size() - 1; i >= 0; i--)
	        {
		        BaseObject container = containerAndContentMap.getKey(i);
		        container.setWindowWidth(maxWidth);
	        }
	        containerAndContentMap.clear();
        }

        /// <summary>
        /// Lets the button be dragged along the track's width. Example: start 10, track 200 and
        /// button 40 give finish 170 and distance -160. Dragging to 90 gives t = 80 / -160 = -0.5,
        /// and its absolute value 0.5 is passed to onChangeDelegate. t runs from 0 at the start to
        /// 1 at the finish.
        /// </summary>
        public static void enableHorizontalButtonMoving(ButtonControl button,
	        BaseObject scrollBack, ValueCallback<float> onChangeDelegate, ActionHandler stopDelegate)
        {
	        button.enableDD(true);
	        float buttonStartPosition = button.getControlX();
	        float buttonFinishPosition = buttonStartPosition + scrollBack.getWindowWidth() - button.getWindowWidth();
	        float buttonDistance = buttonStartPosition - buttonFinishPosition;
	        button.IgnoredChildForResize = true;
	        button.setDDListeners(null, delegate(Vector3 delta, BaseObject _)
	        {
		        float controlX = button.getControlX();
		        // Ignores drags that push further past either end. Any remaining overshoot is
		        // clamped below.
		        if (controlX >= buttonFinishPosition && delta.x > 0)
			        return;
		        if (controlX <= buttonStartPosition && delta.x < 0)
			        return;
		        
		        controlX += delta.x;
		        controlX = Mathf.Clamp(controlX, buttonStartPosition, buttonFinishPosition);
		        button.setControlX(controlX);
		        float t = (controlX - buttonStartPosition) / buttonDistance;
		        if (t < 0)
			        t = -t;
		        onChangeDelegate(t);
	        }, stopDelegate);
        }

        /// <summary>
        /// Vertical version, where the finish lies below the start. Example: start 300,
        /// movingDistance 200 and button height 40 give finish 140 and distance 160. At Y 220, t =
        /// -80 / 160 = -0.5, so 0.5 is reported.
        /// </summary>
        public static void enableVerticalButtonMoving(ButtonControl button, float movingDistance,
	        ValueCallback<float> onChangeDelegate, ActionHandler stopDelegate)
        {
	        button.enableDD(true);
	        float buttonStartPosition = button.getControlY();
	        float buttonFinishPosition = buttonStartPosition - movingDistance + button.getWindowHeight();
	        float buttonDistance = buttonStartPosition - buttonFinishPosition;
	        button.IgnoredChildForResize = true;
	        button.setDDListeners(null, delegate(Vector3 delta, BaseObject _)
	        {
		        float controlX = button.getControlY();
		        if (controlX <= buttonFinishPosition && delta.y < 0)
			        return;
		        if (controlX >= buttonStartPosition && delta.y > 0)
			        return;
		        
		        controlX += delta.y;
		        controlX = Mathf.Clamp(controlX, buttonFinishPosition, buttonStartPosition);
		        button.setControlY(controlX);
		        float t = (controlX - buttonStartPosition) / buttonDistance;
		        if (t < 0)
			        t = -t;
		        onChangeDelegate(t);
	        }, stopDelegate);
        }
        
	        /// <summary>
	        /// When the dependent object's right edge passes mainObject's X, every TextObjectTMP
	        /// child gets a fit width of the available gap times 100. Example: mainX 150,
	        /// dependentX 100 and width 80 overlap, so fit width becomes 5000. Without overlap,
	        /// nothing changes.
	        /// </summary>
	        public static void setMaxWidthForDependent(BaseObject mainObject, BaseObject dependentObject)
					{
						float mainX = mainObject.getControlX();
						float dependentX = dependentObject.getControlX();
						float dependentWidth = dependentObject.getWindowWidth();
						if (mainX < (dependentX + dependentWidth))
						{
							int newFitToWidth = Convert.ToInt32((mainX - dependentX) * 100);
							dependentObject.forEachChildren<TextObjectTMP>(child =>
							{
								child.myFitToWidth = newFitToWidth;
								return true;
							}, false);
						}
					}

        /// <summary>
        /// The popup appears to the right of the button's centre, offset by half its width. When a
        /// window is given, hovering shows the popup only while that window is inactive; hiding on
        /// hover-leave always happens.
        /// </summary>
        public static void addShowInfoPopupForButtons(ButtonControl button, BaseObject window, Str title, Str description)
        {
            LevelInfoPopup levelInfoPopup = GameContext.GetBootManager().getLevelInfoPopup();
            button.setTitle(title);
            if (window != null)
            {
                button.setHoverEnterListener(evt =>
                {
                    if (!window.isActive())
                    {
                        Vector3 position = button.transform.position;
                        position.x += button.getWindowWidth() / 2;
                        levelInfoPopup.showPopupWithTitleAndDescription(button.getEntity(), title, description, position, false);
                    }
                });
                button.setHoverLeaveListener(evt => { levelInfoPopup.hidePopup(); });
            }
            else
            {
                button.setHoverEnterListener(evt =>
                {
                    Vector3 position = button.transform.position;
                    position.x += button.getWindowWidth() / 2;
                    levelInfoPopup.showPopupWithTitleAndDescription(button.getEntity(), title, description, position, false);

                });
                button.setHoverLeaveListener(evt => { levelInfoPopup.hidePopup(); });
            }
        }

        /// <summary>
        /// Raises the minimum of the narrower width calc var to the wider one's current value. On a
        /// tie, baseObject1's minimum is set.
        /// </summary>
        public static void setSameWidth(BaseObject baseObject1, BaseObject baseObject2)
        {
	        CalcVar width1 = baseObject1.getAlignmentHolder().getWidthCalcVar();
	        CalcVar width2 = baseObject2.getAlignmentHolder().getWidthCalcVar();
	        float width1_value = width1.getValue();
	        float width2_value = width2.getValue();

	        if (width1_value > width2_value)
	        {
		        width2.setMinValue(width1_value);
	        }
	        else
	        {
		        width1.setMinValue(width2_value);
	        }
        }
    }
}
