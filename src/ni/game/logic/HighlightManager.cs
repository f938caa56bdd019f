/*
 * Highlights game entities in response to task, tip and entity-lifecycle events, and removes those
 * highlights again. An entity can be held by an untimed claim (kept in a list until removed) and
 * by a timed claim (a registry entry whose scheduled job removes it after five seconds). The pulse
 * tween and selector are applied only when the first claim appears and are taken off only when the
 * last claim goes. A second claim or a partial release fires only the timed add/remove events. The
 * registered handlers drive addHighlight and removeHighlight, which keep both collections
 * consistent.
 */
using System.Collections.Generic;
using Components;
using Core;
using Events;
using ni.events;
using ni.game;
using ni.game.based;
using ni.game.logic;
using ni.game.logic.workqueue;
using ni.tween;
using ni.ui.window.tasks;
using ni.ui.windows.notification;
using ni.utils;
using ni.utils.str;
using static App.GameContext;

namespace ni.game.logic
{
public static class HighlightManager
{
    /**
     * Регистрация обработчиков подсветок
     */
    public static void registerListeners()
    {
        //Remove highlight on entity event or start work on item
        eventRouter.registerListener<StartWorkOnItemEvent>(evt => removeHighlight(evt.myEntity.getTarget()));
        eventRouter.registerListener<EntityRemovedEvent>(evt => removeHighlight(evt.myEntity.getTarget()));

        //Highlight on task selected or hovered
        eventRouter.registerListener<TaskSelectedEvent>(evt =>
        {
            // A selected task gives each of its entities a timed highlight, which clears itself
            // five seconds after the last selection.
            var entities = evt.Task.getTaskEntities();
            for (int i = entities.Count - 1; i >= 0; i--)
            {
                HighlightManager.addHighlight(entities[i], true);
            }
        });
        eventRouter.registerListener<TaskHoverEnterEvent>(evt =>
        {
            // Hovering adds an untimed claim that lasts until the matching hover-leave handler
            // releases it.
            var entities = evt.Task.getTaskEntities();
            for (int i = entities.Count - 1; i >= 0; i--)
            {
                HighlightManager.addHighlight(entities[i]);
            }
        });
        eventRouter.registerListener<TaskHoverLeaveEvent>(evt =>
        {
            var entities = evt.Task.getTaskEntities();
            for (int i = entities.Count - 1; i >= 0; i--)
            {
                HighlightManager.removeHighlight(entities[i]);
            }
        });

        //Highlight/unhighlight by notification show/hide
        eventRouter.registerListener<HighlightEntitiesForTipsEvent>(evt =>
        {
            var entities = evt.Entities;
            for (int i = entities.GetCount() - 1; i >= 0; i--)
            {
                // The event's AddArrow flag is passed as the isTimed argument, so tips that set it
                // get a highlight that expires by itself.
                addHighlight(entities.GetItem(i), evt.AddArrow);
            }
        });
        eventRouter.registerListener<UnHighlightEntitiesForTipsEvent>(evt =>
        {
            var entities = evt.Entities;
            for (int i = entities.GetCount() - 1; i >= 0; i--)
            {
                HighlightManager.removeHighlight(entities.GetItem(i));
            }
        });

        //Unhighlight after task completion
        eventRouter.registerListener<TaskCompletedEvent>(evt =>
        {
            var task = evt.Task;
            // A completion event may carry no task, and there is nothing to release then.
            if (task == null)
            {
                return;
            }
            var entities = task.getTaskEntities();
            for (int i = entities.Count - 1; i >= 0; i--)
            {
                HighlightManager.removeHighlight(entities[i]);
            }
        });
    }

    /// <summary>
    /// Delay before a timed highlight removes itself, passed to the gameplay processor's scheduler.
    /// </summary>
    private const long HIGHLIGHT_TIME_MILLISECONDS = 5000;

    /// <summary>
    /// Entities holding an untimed claim; addHighlight checks Contains before adding, so each
    /// entity appears at most once.
    /// </summary>
    private static readonly List<Entity> myUnTimedHighlightedEntitiesList = new List<Entity>();
    /// <summary>
    /// Entities holding a timed claim, each mapped to the entry that owns its pending unhighlight
    /// job.
    /// </summary>
    private static readonly KeyedRegistry<Entity, TimedHighlightEntry> myTimedHighlightEntryList = new KeyedRegistry<Entity, TimedHighlightEntry>(true, "HighlightManager.myTimedHighlightEntryList");

    /// <summary>
    /// Fired when a timed claim is added to an entity that is already lit by an untimed claim, so
    /// no new visuals are applied.
    /// </summary>
    public class AddTimedHighlightEntityEvent : AbstractEvent
    {
        public static void fire(Entity entity)
        {
            // The event object is a single shared static instance, so each fire overwrites its
            // fields and a handler must read them during the call.
            _event.myEntity = entity;
            eventRouter.fireEvent(_event);
        }
        private static readonly AddTimedHighlightEntityEvent _event = new AddTimedHighlightEntityEvent();

        public Entity myEntity;
    }
    /// <summary>
    /// Fired when the timer ends on an entity that still has an untimed claim, so the visuals stay.
    /// </summary>
    public class RemoveTimedHighlightEntityEvent : AbstractEvent
    {
        public static void fire(Entity entity)
        {
            _event.myEntity = entity;
            eventRouter.fireEvent(_event);
        }
        private static readonly RemoveTimedHighlightEntityEvent _event = new RemoveTimedHighlightEntityEvent();

        public Entity myEntity;
    }
    /// <summary>
    /// Fired only when the entity goes from no claim to its first claim, after the tween and
    /// selector have been applied.
    /// </summary>
    public class HighlightEntityEvent : AbstractEvent
    {
        public static void fire(Entity entity, bool isTimed)
        {
            _event.myEntity = entity;
            _event.myIsTimed = isTimed;
            eventRouter.fireEvent(_event);
        }
        private static readonly HighlightEntityEvent _event = new HighlightEntityEvent();

        public Entity myEntity;
        public bool myIsTimed;
    }
    /// <summary>
    /// Fired only when the last claim is released, after the tween and selector have been removed.
    /// </summary>
    public class UnHighlightEntityEvent : AbstractEvent
    {
        public static void fire(Entity entity)
        {
            _event.myEntity = entity;
            eventRouter.fireEvent(_event);
        }
        private static readonly UnHighlightEntityEvent _event = new UnHighlightEntityEvent();

        public Entity myEntity;
        public bool myIsTimed;
    }

    /**
     * Добавление подсветки для сущности.
     */
    private static void addHighlight(Entity entity, bool isTimed = false)
    {
        // Destroyed entities are ignored, so a late event or timer cannot touch a dead entity.
        if (entity == null || !entity.isAlive())
        {
            return; //Entity already was destroyed
        }
        bool isAlreadyAdded = false;
        // The entity is already lit by the other kind of claim, so only the claim is recorded and
        // the visuals are left as they are.
        if (isTimed && myUnTimedHighlightedEntitiesList.Contains(entity))
        {
            if (!myTimedHighlightEntryList.ContainsKey(entity))
            {
                myTimedHighlightEntryList.Put(entity, new TimedHighlightEntry(entity));
                AddTimedHighlightEntityEvent.fire(entity);
            }
            isAlreadyAdded = true;
        }
        else if (!isTimed && myTimedHighlightEntryList.ContainsKey(entity))
        {
            if (!myUnTimedHighlightedEntitiesList.Contains(entity))
            {
                myUnTimedHighlightedEntitiesList.Add(entity);
            }
            isAlreadyAdded = true;
        }
        if (isAlreadyAdded)
        {
            return;
        }

        // From here the entity holds no claim of the other kind. A repeated claim of the same kind
        // returns before the visuals are added a second time.
        if (isTimed)
        {
            if (!myTimedHighlightEntryList.ContainsKey(entity))
            {
                myTimedHighlightEntryList.Put(entity, new TimedHighlightEntry(entity));
            }
            else
            {
                // A repeated timed highlight restarts the five-second countdown instead of
                // stacking another job.
                myTimedHighlightEntryList.GetValueByKey(entity).updateJob();
                return; //Already highlighted
            }
        }
        else
        {
            if(!myUnTimedHighlightedEntitiesList.Contains(entity))
            {
                myUnTimedHighlightedEntitiesList.Add(entity);
            }
            else
            {
                return; //Already highlighted
            }
        }
        // The visuals and the event follow the bookkeeping, so handlers of HighlightEntityEvent
        // already see the entity recorded.
        addPulseBrightnessHighlight(entity);
        addSelectorHighlight(entity);
        HighlightEntityEvent.fire(entity, isTimed);
    }

    /**
     * Добавляет селекторы для кнопок.
     */
    private static void addSelectorHighlight(Entity entity)
    {
        ObjectSelector.addSimpleSelector(entity, SystemStrings.str_blueSelector);
    }

    /**
     * Добавляет тусклую подсветку.
     */
    private static void addPulseBrightnessHighlight(Entity entity)
    {
        // Entities without a mesh animator get no brightness pulse, but they still get the
        // selector.
        MeshAnimatorComponent meshAnimatorComponent = entity.getComponent<MeshAnimatorComponent>(MeshAnimatorComponent.index);
        if (meshAnimatorComponent == null)
        {
            return;
        }

        ITween tween = TweenEffects.pulseBrightnessForSelectedMAEffect(meshAnimatorComponent.GetMeshAnimator(), false, 0.5f);
        // The tween is stored under the str_highlightByManager key, which is the key
        // removePulseBrightnessHighlight uses to find it again.
        EntityUtils.addTweenToTweenComponent(entity, SystemStrings.str_highlightByManager, tween, false);
        tween.rewind();
        TweenEngine.addTween(tween);
    }

    /// <summary>
    /// Owns the pending job that ends one timed claim; the job id is kept so the job can be
    /// cancelled or replaced.
    /// </summary>
    private class TimedHighlightEntry
    {
        public readonly Entity myEntity;
        public int myUnhighlightJob;
        public TimedHighlightEntry(Entity entity)
        {
            myEntity = entity;
            // The scheduled callback calls removeHighlight with isRemoveByTime set, which releases
            // only the timed claim.
            myUnhighlightJob = gameplayProcessor.Schedule(HIGHLIGHT_TIME_MILLISECONDS, delegate()
            {
                HighlightManager.removeHighlight(entity, true);
            },"unhighlightJob");
        }

        /// <summary>
        /// The old job is cancelled before a new one is scheduled, so only one expiry is pending
        /// for each entry.
        /// </summary>
        public void updateJob()
        {
            gameplayProcessor.Cancel(myUnhighlightJob);
            myUnhighlightJob = gameplayProcessor.Schedule(HIGHLIGHT_TIME_MILLISECONDS, delegate()
            {
                HighlightManager.removeHighlight(myEntity, true);
            },"unhighlightJob");
        }

        public void cancelJob()
        {
            gameplayProcessor.Cancel(myUnhighlightJob);
        }
    }

    /**
     * Убирает подсвтку с сущности
     */
    private static void removeHighlight(Entity entity, bool isRemoveByTime = false)
    {
        if (entity == null || !entity.isAlive())
        {
            return; //Entity already was destroyed
        }
        bool isAlreadyRemoved = false;
        // An untimed claim still holds the entity, so only the timed entry is cancelled and
        // dropped and the visuals stay.
        if (isRemoveByTime && myUnTimedHighlightedEntitiesList.Contains(entity))
        {
            if (myTimedHighlightEntryList.ContainsKey(entity))
            {
                myTimedHighlightEntryList.GetValueByKey(entity).cancelJob();
                myTimedHighlightEntryList.Remove(entity);
                RemoveTimedHighlightEntityEvent.fire(entity);
            }
            isAlreadyRemoved = true;
        }
        else if (!isRemoveByTime && myTimedHighlightEntryList.ContainsKey(entity))
        {
            // A timed claim still holds the entity, so only the untimed claim is dropped; its
            // timer will remove the visuals later.
            myUnTimedHighlightedEntitiesList.Remove(entity);
            isAlreadyRemoved = true;
        }
        if (isAlreadyRemoved)
        {
            return;
        }

        if (isRemoveByTime)
        {
            // The job is cancelled before the entry is dropped.
            if (myTimedHighlightEntryList.ContainsKey(entity))
            {
                myTimedHighlightEntryList.GetValueByKey(entity).cancelJob();
                myTimedHighlightEntryList.Remove(entity);
            }
        }
        else
        {
            myUnTimedHighlightedEntitiesList.Remove(entity);
        }
        // Reached whenever neither collection keeps the entity, so the tween and selector are
        // removed and the unhighlight event fires.
        removePulseBrightnessHighlight(entity);
        removeSelectorHighlight(entity);
        UnHighlightEntityEvent.fire(entity);
    }

    /**
     * Удаляет селекторы для кнопок.
     */
    private static void removeSelectorHighlight(Entity entity)
    {
        ObjectSelector.removeObjectSelector(entity);
    }

    /**
     * Удаляет подсветку.
     */
    private static void removePulseBrightnessHighlight(Entity entity)
    {
        EntityUtils.removeTweenFromTweenComponent(entity, SystemStrings.str_highlightByManager, true);
    }
}
}
