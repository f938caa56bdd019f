/*
 * Holds the setup of a work job done by actors grouped by role. The setup covers how many actors
 * each role needs, per-actor animation and dot data, work time and repeats, progress bar, sound,
 * and the sub-features that run before work, on completion, on return to base or when queuing
 * fails. loadFromJson fills all of it in one pass. The work logic then reads it through the
 * getters and doActions* helpers, and getSubFeature resolves bind-key chains back to the same
 * sub-feature instances. canDoActions adds worker availability to the base checks, and ActorData
 * is the record built for each element of the actors array.
 */
using System.Collections.Generic;
using App;
using App.Processing;
using Collections;
using Components;
using Core;
using Events;
using ni.utils.math;
using ni.utils.str;
using ni.serialization;
using ni.game.based;
using ni.game.logic.actions;
using Entity = Core.Entity;

namespace ni.game.logic.features
{
public class ActorWorkFeature : FeatureBase
{
    /// <summary>
    /// Distinct roles in the order they first appear in the actors array; canDoActions walks this
    /// list and isProductionWork reads its first entry.
    /// </summary>
    private readonly List<Str> myActorRoles = new List<Str>();
    /// <summary>
    /// Required actor count per role, summed over every entry of that role; getWorkersAmount and
    /// getRequiredWorkersCount both read it.
    /// </summary>
    private readonly KeyedRegistry<Str, int> myActorCounts = new KeyedRegistry<Str, int>(false, "");

    //data for worker action
    private readonly KeyedRegistry<Str, List<ActorData>> myActorsData = new KeyedRegistry<Str, List<ActorData>>(false, "");
    /// <summary>
    /// One ActorData per actors-array entry, in JSON order, whereas the per-role lists above hold
    /// one reference per required actor; getSubFeature indexes this list with the bind key's Index,
    /// which matches the index each entry was loaded with.
    /// </summary>
    private readonly List<ActorData> myActorsDataPlainList = new List<ActorData>();

    /**
     * Show progress bar, default true
     */
    private bool myShowProgressBar;

    /**
     * Progress bar is over target not worker, default false
     */
    private bool myProgressBarOverTarget;

    /**
     * Progress bar resource fo binding to screen

     */
    public Str myProgressBarResource;
    private FeatureBase myFeatureBeforeWorkTarget;
    private FeatureBase myFeatureCannotQueue;
    private FeatureBase myWorkCompletedFeature;
    private FeatureBase myReturnedToBaseFeature;
    /// <summary>
    /// Fallback sound, returned by soundPath only when no delegate is set and no random options
    /// were loaded.
    /// </summary>
    private Str mySoundPath = null;
    public StrGetter mySoundPathDelegate;
    /// <summary>
    /// Alternatives from randomSoundPathOptions; while this holds any entry, each soundPath read
    /// picks one of them.
    /// </summary>
    private readonly ItemList<Str> mySoundPathOptions = new ItemList<Str>(8);
    public Str mySoundLabel = null;

    public int mySoundDelayBetweenSounds = 0;

    public int mySoundCount = 1;
    public bool mySoundDuringAction = false;
    /// <summary>
    /// When false, addShowPopupListener skips the base registration, so this feature adds no popup
    /// listener to the entity.
    /// </summary>
    private bool myShowPopup = true;
    private bool myBlockUnbind = false;
    private bool myBlockCheckMarkAdd = false;
    /// <summary>
    /// Comes from the bool result of reading distanceToWork, not from the distance value itself.
    /// </summary>
    private bool myDoActionsAtDistance = false;
    private bool myCreateReferencesWithActors = false;
    public bool searchPathToDot = true;
    /// <summary>
    /// Used only by isEnoughWorkers, which counts the str_worker role alone and needs strictly more
    /// available workers than this value.
    /// </summary>
    private int myMinWorkers = -1; //-1 это значит, что никакой минимум не задан


    /// <summary>
    /// Used by getWorkTime only while myWorkTimeVarName is empty; it stays 0 when workTime is given
    /// as a "$" variable reference.
    /// </summary>
    public int myWorkTime = 0;

    /**
     * Разрешает повторить несколько раз рабочий процесс без возвращения воркера на базу
     */
    public int myWorkRepeats = 1;

    /**
	 * Стоп рабочий процесс если игрок везет воркера, то сколько клеток воркер пройдет прежде чем процесс остановится.
	 * Т.е. это возможность сделать мандаринку которую нельзя начать пока воркер не дошел,
	 * но если игрок повез воркера далеко, то он все таки пройдет хоть часть пути.
	 */
    private float myDistanceToWork;

    /**
     * Override workTime from logic var. For group market
     */
    public Str myWorkTimeVarName;

    public ActorWorkFeature(Str bindingKey, int index, FeatureBindKeyChain chain) : base(bindingKey, index, chain)
    {
    }

    /**
	 * Sound for anything, give priority of playMultiple sound
	 */
    public Str soundPath
    {
        // Resolves in priority order: the delegate, then a random pick from the options, then the
        // fixed path, so two reads can return different values.
        get
        {
            if (mySoundPathDelegate != null)
            {
                return mySoundPathDelegate();
            }

            if (mySoundPathOptions.Count() > 0)
            {
                int index = NIMathUtils.randomNormal(0, mySoundPathOptions.Count());
                return mySoundPathOptions[index];
            }

            return mySoundPath;
        }
        // The setter changes only the fixed fallback, so it has no visible effect while a delegate
        // or random options exist.
        set { mySoundPath = value; }
    }

    /// <summary>
    /// Appends to the actor collections without clearing them, so running it twice on one instance
    /// would add every actor entry again and double the counts.
    /// </summary>
    public override void loadFromJson(JsonSerializer json)
    {
        base.loadFromJson(json);
        string strWorkTime = json.getString("workTime", "");
        // A value such as "$marketTime" stores the name "marketTime", which getWorkTime looks up
        // on each call; any other value is read as a plain integer.
        if (strWorkTime.StartsWith("$"))
        {
            myWorkTimeVarName = Str.create(strWorkTime.Substring(1));
        }
        else
        {
            myWorkTime = json.getInt("workTime", 0);
        }

        myWorkRepeats = json.getInt("workRepeats", 1);
        myMinWorkers = json.getInt("minWorkers", -1);

        //load actors
        JsonSerializer.Array actors = json.getJsonSerializerArray("actors");

        // Without an actors array all role collections stay empty and the total stays 0, so
        // canDoActions checks only the base conditions and the minimum.
        if (actors != null)
        {
            for (int i = 0; i < actors.size(); i++)
            {
                JsonSerializer child = actors.getItem(i);
                // Each entry gets its array index and a copy of the binding key chain, so its own
                // sub-features can later be reached through getSubFeature with that index.
                ActorData actorData = ActorData.loadFromJson(child, i, BindingKey.clone());
                myActorsDataPlainList.Add(actorData);

                // Defaults to 1; an amount of 0 still registers the role with count 0 but adds no
                // reference to its list.
                int actorsAmount = child.getInt("actorsAmount", 1);
                actorData.myResult = json.getStr("result", Str.Empty);
                // The first entry of a role creates its list and a zero count, so the Get calls
                // below always find the role.
                if (myActorsData.ContainsKey(actorData.myActorRole) == false)
                {
                    myActorsData.Set(actorData.myActorRole, new List<ActorData>());
                    myActorCounts.Set(actorData.myActorRole, 0);
                }

                // The same reference is added actorsAmount times: a worker entry A with amount 2
                // followed by a worker entry B with amount 1 gives the list [A, A, B], count 3 and
                // 3 added to the total, and getActorData(worker, 2) returns B.
                for (int j = 0; j < actorsAmount; j++)
                {
                    myActorsData.Get(actorData.myActorRole).Add(actorData);
                }

                if (myActorRoles.Contains(actorData.myActorRole) == false)
                {
                    myActorRoles.Add(actorData.myActorRole);
                }

                int count = myActorCounts.Get(actorData.myActorRole);
                myActorCounts.Set(actorData.myActorRole, count + actorsAmount);
                // Summed over all roles; getTotalActorsCount returns it.
                totalWorkersAmount += actorsAmount;
            }
        }


        //Do action on workTargetId before start work (always, not only first time)
        //or start another income work if need
        //e.g. golden brick - after normal mining set next mining to golden brick

        JsonSerializer FeatureBeforeWorkTarget = json.getObject("FeatureBeforeWorkTarget");
        if (FeatureBeforeWorkTarget != null)
        {
            // Loaded under the same name getSubFeature matches, with index 0, so the bind-key
            // chain built here resolves back to this instance; the other top-level sub-features
            // below follow the same pattern.
            myFeatureBeforeWorkTarget =
                FeatureFabric.loadFromJson(FeatureBeforeWorkTarget, Str.create("FeatureBeforeWorkTarget"), 0,
                    BindingKey.clone());
        }

        //Do action on workTargetId if cannot queue for fork
        JsonSerializer FeatureCannotQueue = json.getObject("FeatureCannotQueue");
        if (FeatureCannotQueue != null)
        {
            myFeatureCannotQueue =
                FeatureFabric.loadFromJson(FeatureCannotQueue, Str.create("FeatureCannotQueue"), 0, BindingKey.clone());
        }

        //create references for actions when query is started/canceled
        //needs for values without query, like `add icon to resource counter`;
        myCreateReferencesWithActors = json.getBool("createReferencesWithActors", false);

        //progress bar
        myShowProgressBar = !json.getBool("hideProgressBar", false);
        myProgressBarOverTarget = json.getBool("progressBarOverTarget", false);
        // Falls back to str_unitWorkProgressBarControl when progressBarResource is absent.
        myProgressBarResource = json.getStr("progressBarResource", SystemStrings.str_unitWorkProgressBarControl);
        myShowPopup = json.getBool("showPopup", true);


        //Do actions when work completed
        JsonSerializer workCompletedFeatureJSON = json.getObject("workCompleted");
        if (workCompletedFeatureJSON != null)
        {
            myWorkCompletedFeature =
                FeatureFabric.loadFromJson(workCompletedFeatureJSON, Str.create("workCompleted"), 0,
                    BindingKey.clone());
        }


        //Do actions when returned to base
        JsonSerializer returnedToBaseJSON = json.getObject("returnedToBase");
        if (returnedToBaseJSON != null)
        {
            myReturnedToBaseFeature =
                FeatureFabric.loadFromJson(returnedToBaseJSON, Str.create("returnedToBase"), 0, BindingKey.clone());
        }


        //Sound on work
        mySoundLabel = json.getStr("soundLabel", Str.create("loopSound"));
        // No default is passed, so without playSound the fixed path is whatever getStr returns for
        // a missing key.
        mySoundPath = json.getStr("playSound");

        JsonSerializer.Array soundPathOptions = json.getJsonSerializerArray("randomSoundPathOptions");
        // Each option object supplies its own playSound path.
        if (soundPathOptions != null)
        {
            for (int i = 0; i < soundPathOptions.size(); i++)
            {
                JsonSerializer child = soundPathOptions.getItem(i);
                mySoundPathOptions.Add(child.getStr("playSound"));
            }
        }

        mySoundDelayBetweenSounds = json.getInt("soundDelayBetween", 0);
        mySoundCount = json.getInt("soundCount", 1);
        mySoundDuringAction = json.getBool("soundDuringWork", false);


        myBlockUnbind = json.getBool("blockUnbind", false);
        myBlockCheckMarkAdd = json.getBool("blockCheckMarkAdd", false);
        // _getFloat's bool result becomes myDoActionsAtDistance while its out value fills
        // myDistanceToWork, with 0 as default, so both come from the one distanceToWork key.
        myDoActionsAtDistance = json._getFloat("distanceToWork", out myDistanceToWork, 0f);
        searchPathToDot = json.getBool("searchPathToDot", true);
    }

    /// <summary>
    /// Maps the bind key at position index of the chain to one of this feature's sub-features,
    /// using the key's Index into myActorsDataPlainList for the two per-actor keys. Any other key
    /// throws GameDataException, and a sub-feature that was never loaded comes back as null.
    /// </summary>
    public override FeatureBase getSubFeature(FeatureBindKeyChain featureBindKeyChain, int index)
    {
        FeatureBindKey key = featureBindKeyChain.get(index);
        FeatureBase subFeature;
        if (key.BindKey == Str.create("workCompleted"))
        {
            subFeature = myWorkCompletedFeature;
        }
        else if (key.BindKey == Str.create("returnedToBase"))
        {
            subFeature = myReturnedToBaseFeature;
        }
        else if (key.BindKey == SystemStrings.str_workCompletedWorker)
        {
            // An Index beyond the number of actor entries throws from the list indexer.
            subFeature = myActorsDataPlainList[key.Index].myWorkCompletedWorkerFeature;
        }
        else if (key.BindKey == Str.create("FeatureBeforeWorkWorker"))
        {
            subFeature = myActorsDataPlainList[key.Index].myFeatureBeforeWorkWorker;
        }
        else if (key.BindKey == Str.create("FeatureBeforeWorkTarget"))
        {
            subFeature = myFeatureBeforeWorkTarget;
        }
        else if (key.BindKey == Str.create("FeatureCannotQueue"))
        {
            subFeature = myFeatureCannotQueue;
        }
        else
        {
            throw new Animation2.GameDataException();
        }

        return subFeature;
    }

    public bool isUnbindBlocked()
    {
        return myBlockUnbind;
    }

    public bool isCheckMarkBlocked()
    {
        return myBlockCheckMarkAdd;
    }

    public bool isDoActionsAtDistance()
    {
        return myDoActionsAtDistance;
    }

    public float getDistanceToWork()
    {
        return myDistanceToWork;
    }

    /// <summary>
    /// Collects matches from the sub-features in a fixed order (work completed, returned to base,
    /// before-work target, cannot-queue), then from this feature's own actions; per-actor
    /// sub-features are not searched. Each call builds a new list, empty when nothing matches.
    /// </summary>
    public override IReadOnlyList<ActionBase> getActionsByType(Str actionType)
    {
        List<ActionBase> actions = new List<ActionBase>();
        if (myWorkCompletedFeature != null)
        {
            actions.AddRange(myWorkCompletedFeature.getActionsByType(actionType));
        }

        if (myReturnedToBaseFeature != null)
        {
            actions.AddRange(myReturnedToBaseFeature.getActionsByType(actionType));
        }

        if (myFeatureBeforeWorkTarget != null)
        {
            actions.AddRange(myFeatureBeforeWorkTarget.getActionsByType(actionType));
        }

        if (myFeatureCannotQueue != null)
        {
            actions.AddRange(myFeatureCannotQueue.getActionsByType(actionType));
        }

        for (int i = 0; i < myActions.Count(); i++)
        {
            if (myActions[i].getType() == actionType)
            {
                actions.Add(myActions[i]);
            }
        }

        return actions;
    }

    /// <summary>
    /// The variable is read on every call with 0 as its default, so a change to it affects work
    /// started afterwards.
    /// </summary>
    public int getWorkTime()
    {
        if (!Str.isNullOrEmpty(myWorkTimeVarName))
        {
            return GameContext.logicManager.getVariableValueAsInt(myWorkTimeVarName, 0);
        }

        return myWorkTime;
    }

    /// <summary>
    /// Returns the feature of the first reference in the role's list, which belongs to the earliest
    /// entry of that role with a positive actorsAmount; an unknown role throws GameLoadException.
    /// </summary>
    public FeatureBase getWorkCompletedWorkerFeature(Str actorRole)
    {
        return getActorData(actorRole, 0).myWorkCompletedWorkerFeature;
    }

    public FeatureBase getWorkCompletedFeature()
    {
        return myWorkCompletedFeature;
    }

    public FeatureBase getReturnedToBaseFeature()
    {
        return myReturnedToBaseFeature;
    }

    /// <summary>
    /// Returns null when no before-work target feature was loaded.
    /// </summary>
    public ActionBase getActionBeforeWorkTargetByType(Str actionType)
    {
        if (myFeatureBeforeWorkTarget != null)
        {
            return myFeatureBeforeWorkTarget.getActionByType(actionType);
        }

        return null;
    }

    /**
     * Hide or show progress bar
     *
     * @return
     */
    public bool isProgressBarVisible()
    {
        return myShowProgressBar;
    }

    protected override void addShowPopupListener(BaseObject baseObject,
        GameObjectDescriptorComponent descriptorComponent)
    {
        if (myShowPopup)
        {
            base.addShowPopupListener(baseObject, descriptorComponent);
        }
    }

    /// <summary>
    /// Below the feature's minimum level it returns before base.bind, so nothing is bound for the
    /// entity. Otherwise myIndicator is taken from the descriptor data for the entity's binding
    /// key, and is left unchanged when no data exists.
    /// </summary>
    public override void bind(Entity entity)
    {
        if (getMinLevel() > LevelObject.getLevelObject().getLevelNum())
        {
            return;
        }

        Str unitName = entity.GetComponent<GameObjectDescriptorComponent>(GameObjectDescriptorComponent.index)
            .GetGameObjectDescriptor().getBindingKey();
        GameObjectDescriptorData descriptorData =
            GameContext.gameObjectDescriptorManager.getGameObjectDescriptorData(unitName);
        if (descriptorData != null)
        {
            myIndicator = descriptorData.Indicator;
        }

        base.bind(entity);
    }

    /// <summary>
    /// Adds worker checks after the base ones: first the str_worker minimum, then each role's
    /// required count against currently available workers. For example, a role needing 3 with 2
    /// available makes the result false.
    /// </summary>
    public override bool canDoActions(Core.Entity entity = null)
    {
        if (base.canDoActions(entity))
        {
            if (isEnoughWorkers() == false)
            {
                return false;
            }

            for (int i = 0; i < myActorRoles.Count; i++)
            {
                int neededUnitCount = myActorCounts.Get(myActorRoles[i]);
                int unitCount = UnitWorkComponent.CountAvailableWorkers(myActorRoles[i]);
                if (neededUnitCount > unitCount)
                {
                    return false;
                }
            }

            return true;
        }

        return false;
    }

    /// <summary>
    /// True when no minimum is set (0 or below) or available workers strictly exceed it: with
    /// minWorkers 2, two available workers fail and three pass.
    /// </summary>
    public bool isEnoughWorkers()
    {
        return myMinWorkers <= 0 || UnitWorkComponent.CountAvailableWorkers(SystemStrings.str_worker) >
            myMinWorkers;
    }

    /// <summary>
    /// Runs only the before-work feature of the role's first ActorData, with no completion handler.
    /// </summary>
    public void doActionsBeforeWorkWorker(Entity entity, Str actorRole)
    {
        FeatureBase feature = getActorData(actorRole, 0).myFeatureBeforeWorkWorker;
        if (feature != null)
        {
            feature.doActions(entity, null);
        }
    }

    /// <summary>
    /// Without a before-work target feature nothing runs and complete is not called.
    /// </summary>
    public void doActionsBeforeWorkTarget(Entity entity, ActionHandler complete = null)
    {
        if (myFeatureBeforeWorkTarget != null)
        {
            myFeatureBeforeWorkTarget.doActions(entity, complete);
        }
    }

    public void doActionsWhenCannotQueueForFork(Entity entity)
    {
        if (myFeatureCannotQueue != null)
        {
            myFeatureCannotQueue.doActions(entity, null);
        }
    }

    /// <summary>
    /// Looks up the role's expanded list, which holds one reference per required actor, and returns
    /// the element at actorNumber. An unknown role throws GameLoadException, and an actorNumber
    /// past the list's end throws from the list indexer.
    /// </summary>
    public ActorData getActorData(Str actorRole, int actorNumber = 0)
    {
        if (myActorsData == null)
        {
            throw new Animation2.GameLoadException("myActorsData=null");
        }

        List<ActorData> result = myActorsData.Get(actorRole);
        if (result == null)
        {
            throw new Animation2.GameLoadException("Try get ActorData but return null. actorRole=" + actorRole +
                                                   ", actorNumber=" + actorNumber);
        }

        return result[actorNumber];
    }

    public int getWorkersAmount(Str key)
    {
        return myActorCounts.Get(key);
    }

    public bool isCreateReferencesWithActors()
    {
        return myCreateReferencesWithActors;
    }

    /// <summary>
    /// Sum of actorsAmount over all entries and roles, written only by loadFromJson.
    /// </summary>
    private int totalWorkersAmount = 0;

    public int getTotalActorsCount()
    {
        return totalWorkersAmount;
    }

    /// <summary>
    /// Returns the internal list through a read-only interface, so callers see later additions.
    /// </summary>
    public IReadOnlyList<Str> getActorRoles()
    {
        return myActorRoles;
    }

    public int getRequiredWorkersCount(Str role)
    {
        return myActorCounts.Get(role);
    }

    public bool isProgressBarOverTarget()
    {
        return myProgressBarOverTarget;
    }

    public Str getProgressBarResourceName()
    {
        return myProgressBarResource;
    }


    /// <summary>
    /// Counts as production work when the completion feature of the first role's first actor holds
    /// an str_insertBrain action. It needs at least one role, because indexing an empty role list
    /// throws.
    /// </summary>
    public bool isProductionWork()
    {
        FeatureBase actorWorkFeature = getActorData(getActorRoles()[0]).myWorkCompletedWorkerFeature;
        if (actorWorkFeature == null)
        {
            return false;
        }

        return actorWorkFeature.getActionByType(SystemStrings.str_insertBrain) != null;
    }
}

/// <summary>
/// Per-entry settings for one actor of a work: role, run, work and finish sequences, interaction
/// and rotation dots, camera orientation, and the actor's own before-work and work-completed
/// features.
/// </summary>
public class ActorData
{
    /// <summary>
    /// True only for records built by getDefaultActorData.
    /// </summary>
    public readonly bool myIsDefault;
    public Str myActorRole = Str.Empty;
    public Str myActorRunSequence = Str.Empty;

    /**
     * Secquece играется, когда ворер работает (каждый раз когда начинается работа и повогоряется пока работа продолжается).
     */
    private Str _actorSequence = Str.Empty;
    public Str myActorSequenceOnFinish = Str.Empty;
    /// <summary>
    /// Default dot, also used by loadFromJson when interactionDot is absent.
    /// </summary>
    public Str myInteractionDot = SystemStrings.str_interaction;
    public Str myRotateActorToTargetDot = Str.Empty;
    public bool myMirrorRotation;
    /// <summary>
    /// Stays -1 when orientationCamera is absent.
    /// </summary>
    public int myOrientationCamera = -1;
    public Str myRotateTargetToActorDot = Str.Empty;
    public bool myRotateTargetToActor;
    public FeatureBase myFeatureBeforeWorkWorker;
    public FeatureBase myWorkCompletedWorkerFeature;
    /// <summary>
    /// Filled by ActorWorkFeature.loadFromJson from the feature's own result key, so every entry of
    /// one feature gets the same value.
    /// </summary>
    public Str myResult;

    public ActorData(bool isDefault)
    {
        myIsDefault = isDefault;
    }

    /// <summary>
    /// A set delegate takes priority over the stored value, so assigning the property has no
    /// visible effect while the delegate is set.
    /// </summary>
    public Str myActorSequence
    {
        get
        {
            if (myActorSequenceDelegate != null)
            {
                return myActorSequenceDelegate();
            }

            return _actorSequence;
        }
        set { _actorSequence = value; }
    }

    public StrGetter myActorSequenceDelegate;


    /// <summary>
    /// Apart from interactionDot, absent string keys take getStr's default. The two sub-features
    /// are loaded under the names ActorWorkFeature.getSubFeature matches, with this entry's index,
    /// so a bind-key chain can find them again.
    /// </summary>
    public static ActorData loadFromJson(JsonSerializer child, int index, FeatureBindKeyChain bindKeyChain)
    {
        ActorData actorData = new ActorData(false);
        actorData.myActorRole = child.getStr("actor");
        actorData.myActorRunSequence = child.getStr("actorRunSequence");
        actorData.myActorSequence = child.getStr("actorSequence");
        actorData.myActorSequenceOnFinish = child.getStr("actorSequenceOnFinish");
        actorData.myInteractionDot = child.getStr("interactionDot", SystemStrings.str_interaction);
        actorData.myOrientationCamera = child.getInt("orientationCamera", -1);
        actorData.myRotateActorToTargetDot = child.getStr("rotateActorToTargetDot");
        actorData.myMirrorRotation = child.getBool("mirrorRotation", false);
        actorData.myRotateTargetToActorDot = child.getStr("rotateTargetToActorDot");
        actorData.myRotateTargetToActor = child.getBool("rotateTargetToActor", false);
	        
        //Do actions when act start work
        JsonSerializer FeatureBeforeWorkWorker = child.getObject("FeatureBeforeWorkWorker");
        if (FeatureBeforeWorkWorker != null)
        {
            actorData.myFeatureBeforeWorkWorker = FeatureFabric.loadFromJson(FeatureBeforeWorkWorker,
                Str.create("FeatureBeforeWorkWorker"), index, bindKeyChain);
        }

        //Finish work for worker, create and add param
        JsonSerializer workCompletedWorker = child.getObject("workCompletedWorker");
        if (workCompletedWorker != null)
        {
            actorData.myWorkCompletedWorkerFeature =
                FeatureFabric.loadFromJson(workCompletedWorker, SystemStrings.str_workCompletedWorker, index,
                    bindKeyChain);
        }

        return actorData;
    }

    /// <summary>
    /// Builds a record flagged as default for the role, with the default run and work sequences,
    /// the run sequence reused on finish, and no sub-features.
    /// </summary>
    public static ActorData getDefaultActorData(Str actorRole)
    {
        return new ActorData(true)
        {
            myActorRole = actorRole,
            myActorRunSequence = SystemStrings.str_defaultSequenceRun,
            myActorSequence = SystemStrings.str_defaultSequenceWork,
            myActorSequenceOnFinish = SystemStrings.str_defaultSequenceRun,
        };
    }
}
}
