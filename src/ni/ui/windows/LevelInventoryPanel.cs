/*
 * Shows a vertical stack of icon-and-count components for the level's special resources and keeps
 * each count in step with its logic variable. On level load, the listener set up in initialize
 * calls createResourcesAmountUpdaters, which resets the panel and attaches one
 * SpecialResourceAmountUpdater to each variable the logic manager returns. Each value change flows
 * into setSpecialResourceComponentValue, which creates, updates or removes the matching component.
 * mySpecialResourceList keeps insertion order, mySpecialResourceComponentsMap holds the components
 * by variable name, and the two are always changed together. Only the first maxDisplayed entries
 * in list order are shown, and currentlyDisplayed counts them.
 */
using ni.animation;
using System;
using System.Collections.Generic;
using ni.ui.controls;
using ni.game.based;
using ni.ui.alignment;
using ni.utils;
using ni.utils.calc;
using UnityEngine;
using ni.tween;
using ni.events;
using ni.game.logic;
using ni.game.gameresources;
using ni.game.gameresources.events;
using ni.utils.math;
using ni.utils.str;
using App;
using Collections;
using Lifecycle;

namespace ni.ui.windows
{

    public class LevelInventoryPanel : UIWindowBase
    {
        private static Str str_SpecialResourceComponentPath = Str.create("Data/Windows/SpecialResourceComponent");
        /// <summary>
        /// Shared by every panel and only ever incremented, so each created component gets a
        /// distinct window-manager name such as SpecialResourceComponent_0, then
        /// SpecialResourceComponent_1.
        /// </summary>
        private static int specialResourceComponentID = 0;
        private readonly List<Str> mySpecialResourceList = new List<Str>();
        private readonly HashMap<Str, SpecialResourceComponent> mySpecialResourceComponentsMap = new HashMap<Str, SpecialResourceComponent>(false, "");
        private readonly List<SpecialResourceAmountUpdater> myUpdaters = new List<SpecialResourceAmountUpdater>();

        /// <summary>
        /// Number of components currently placed and visible; it never exceeds maxDisplayed.
        /// </summary>
        private int currentlyDisplayed = 0;
        private const int maxDisplayed = 5;
        /// <summary>
        /// Every row sits at x = topX, and rows are stepY apart; getY centres them around zero.
        /// </summary>
        private const float topX = -0.56f;
        private const float centerY = 0f;
        private const float stepY = 0.9f;

        public bool isHoverableIcons = false;
        public bool isUseGameplayTime = false;


        private List<CalcVar> myVariables;

        /// <summary>
        /// Subscribes to level load and unload. The destroy handler unsubscribes both and resets,
        /// which destroys the updaters and the components.
        /// </summary>
        public void initialize()
        {
            IListenerHolder levelLoadedEventListenerHolder = GameContext.eventRouter.registerListener<LevelLoadedEvent>(new EventCallback<LevelLoadedEvent>(evn =>
            {
                createResourcesAmountUpdaters();
            }));
            IListenerHolder levelUnLoadedEventListenerHolder = GameContext.eventRouter.registerListener<LevelUnLoadedEvent>(new EventCallback<LevelUnLoadedEvent>(evn =>
            {
                reset();
            }));

            addDestroyHandler(new HookHandler(() =>
            {
                levelLoadedEventListenerHolder.unlisten();
                levelUnLoadedEventListenerHolder.unlisten();
                reset();
            }));
        }


        /// <summary>
        /// Updaters are destroyed first, which removes their value listeners before the components
        /// they feed are destroyed. Both collections are then emptied so the list and the map stay
        /// in step.
        /// </summary>
        public override void reset()
        {
            for (int i = 0; i < myUpdaters.Count; i++)
            {
                if (myUpdaters[i] != null) myUpdaters[i].destroy();
            }
            myUpdaters.Clear();

            foreach (HashMap<Str, SpecialResourceComponent>.Entry entry in mySpecialResourceComponentsMap)
            {
                SpecialResourceComponent component = entry.Value;
                if (component != null)
                {
                    component.destroy();
                }
            }
            mySpecialResourceComponentsMap.Clear();
            mySpecialResourceList.Clear();

            currentlyDisplayed = 0;
        }

        public void setSpecialResourceComponentValue(Str varName, int varValue)
        {
            // A zero or negative amount removes the row instead of showing 0. Removing a name that
            // has no row does nothing.
            if (varValue <= 0)
            {
                removeSpecialResourceComponent(varName);
                return;
            }

            // A null result is treated as no component existing yet for this name.
            SpecialResourceComponent uiComponent = mySpecialResourceComponentsMap[varName];

            if (uiComponent == null)
            {
                uiComponent = GameContext.windowManager
                    .createAsControl<SpecialResourceComponent>("SpecialResourceComponent_" + specialResourceComponentID++);
                uiComponent.loadFromFile(str_SpecialResourceComponentPath);
                uiComponent.setIcon(LogicHelper.getIcon2Name(varName), isHoverableIcons);
                uiComponent.setVarName(varName);
                mySpecialResourceComponentsMap.Put(varName, uiComponent);
                mySpecialResourceList.Add(varName);
                // getY reads the list count, which already includes this entry.
                // updateSpecialResourceComponentsPosition recomputes every visible row afterwards.
                addChild(uiComponent, new Vector3(topX, getY(currentlyDisplayed), 0), false);

                // Past maxDisplayed entries the new component is kept but hidden. It becomes
                // active only when an earlier entry is removed and the positions are recomputed.
                if (currentlyDisplayed < maxDisplayed)
                {
                    ++currentlyDisplayed;
                    // Runs a 0.5 zoom on gameplay or UI time, as chosen by isUseGameplayTime. When
                    // it completes, an ActionEvent named "shown_specialResourceComponent:" plus
                    // the variable name is fired.
                    ITween tween = TweenEffects.zoomEffect(uiComponent.transform, isUseGameplayTime, 0.5f);
                    tween.rewind();
                    tween.setTweenCompletedDelegate(delegate
                    {
                        GameContext.eventRouter.fireEvent(new ActionEvent("shown_specialResourceComponent:" + varName));
                    });
                    TweenEngine.addTween(tween);
                    // Ties the tween to the component: destroying the component finalises,
                    // unregisters and destroys the tween, even mid-animation.
                    uiComponent.addDestroyHandler(new HookHandler(() =>
                    {
                        tween.finalise(false);
                        TweenEngine.removeTween(tween);
                        tween.destroy(false);
                    }));
                    updateSpecialResourceComponentsPosition();
                }
                else
                {
                    uiComponent.setActive(false);
                }
            }
            // Runs for new and existing components alike, so a repeated value only refreshes the
            // count.
            uiComponent.setValue(varValue);
        }

        /// <summary>
        /// Returns the y of the row at componentIndex. With 3 entries, top = (3-1)*0.9/2 = 0.9, so
        /// rows 0, 1 and 2 get 0.9, 0 and -0.9. With 7 entries only 5 count, so top = 1.8, giving
        /// 1.8 down to -1.8. Results are rounded to two decimals.
        /// </summary>
        private float getY(int componentIndex)
        {
            int count = mySpecialResourceList.Count;

            if (count <= 1) return centerY;

            float top = (Math.Min(count, maxDisplayed) - 1) * stepY / 2.0f;
            return NIMathUtils.roundXdigits(top - stepY * componentIndex, 2);
        }

        /// <summary>
        /// Removes the name from both collections, destroys the component, then lays the rows out
        /// again. The remaining rows close the gap, and the first hidden entry, if any, is
        /// activated.
        /// </summary>
        public void removeSpecialResourceComponent(Str varName)
        {
            SpecialResourceComponent uiComponent = mySpecialResourceComponentsMap[varName];
            if (uiComponent != null)
            {
                mySpecialResourceComponentsMap.Remove(varName);
                mySpecialResourceList.Remove(varName);
                uiComponent.destroy();
                updateSpecialResourceComponentsPosition();
            }
        }

        /// <summary>
        /// Walks the list in insertion order, activating and placing the first maxDisplayed
        /// components and recounting currentlyDisplayed. Later entries are left as they are. Every
        /// list entry has a map entry, so the lookup is not null-checked.
        /// </summary>
        private void updateSpecialResourceComponentsPosition()
        {
            IEnumerator<Str> iterator = mySpecialResourceList.GetEnumerator();
            currentlyDisplayed = 0;
            while (iterator.MoveNext())
            {
                if (currentlyDisplayed >= maxDisplayed) break;
                SpecialResourceComponent comp = mySpecialResourceComponentsMap[iterator.Current];
                comp.setActive(true);
                comp.transform.localPosition = new Vector3(topX, getY(currentlyDisplayed), 0);
                ++currentlyDisplayed;
            }
        }

        private void createResourcesAmountUpdaters()
        {
            // Clears any earlier level's state first, so loading again does not duplicate updaters
            // or components.
            reset();
            myVariables = GameContext.logicManager.getVariables(SystemStrings.str_specialResources);
            for(int i = 0; i < myVariables.Count; i++)
            {
                myUpdaters.Add(new SpecialResourceAmountUpdater(this, myVariables[i]));
            }
        }

        /// <summary>
        /// Links one logic variable to the panel by listening to it and forwarding each new value
        /// as an int. Destroying it removes the listener.
        /// </summary>
        private class SpecialResourceAmountUpdater : DestroyableHook
        {
            private readonly Str myVarName;
            private int myVarValue;
            private readonly LevelInventoryPanel myPanel;

            public SpecialResourceAmountUpdater(LevelInventoryPanel panel, CalcVar calcVar) : base(null)
            {
                myPanel = panel;
                myVarName = calcVar.getName();
                ulong listenerId = calcVar.addValueListener(varListenerHolder);
                addHandler(new HookHandler(delegate
                {
                    calcVar.removeValueListener(listenerId);
                }));
                // A variable that is already non-zero is reported once right away, as if it had
                // changed from 0. Resources held at load time therefore appear without waiting for
                // a change.
                if (! NIMathUtils.zero(calcVar.getValue()))
                {
                    varListenerHolder(calcVar, 0, calcVar.getValue());
                }
            }

            public void varListenerHolder(CalcVar calcVar, float oldValue, float newValue)
            {
                myVarValue = TypeConvert.asInt(newValue);
                myPanel.setSpecialResourceComponentValue(myVarName, myVarValue);
            }
        }

    }

}
