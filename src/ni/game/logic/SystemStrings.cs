/*
 * Holds the fixed text keys used across the game logic, each built by Str.create and stored in a
 * static readonly field during type initialisation. Every field is readonly, so no reference can
 * be reassigned once the class is first used. Several fields share the same text under different
 * names. Some store text that differs from their field name in case, separators or wording, so the
 * string passed to Str.create, not the field name, is the key. A few hold dotted, slash-separated
 * or percent-delimited text that must be kept exactly as written.
 */
using ni.utils.str;

namespace ni.game.logic
{
	/// <summary>
	/// Being static, the class has no instances; every member is a field initialised in declaration
	/// order.
	/// </summary>
	public static class SystemStrings
	{
		/// <summary>
		/// Only the string passed to Str.create defines each key; the field name is just how code
		/// reaches it, and several names below do not match their text.
		/// </summary>
		public static readonly Str str_meshAnimator = Str.create("meshAnimator");

		public static readonly Str str_splineAnimator = Str.create("splineAnimator");

		public static readonly Str str_spineAnimator = Str.create("spineAnimator");

		public static readonly Str str_spot = Str.create("spot");

		public static readonly Str str_terrain = Str.create("terrain");
		
		public static readonly Str str_default = Str.create("default");

		public static readonly Str str_repair = Str.create("repair");

		public static readonly Str str_help = Str.create("help");

		public static readonly Str str_particle = Str.create("particle");

		public static readonly Str str_destroy = Str.create("destroy");

		public static readonly Str str_moveLevel = Str.create("moveLevel");

		public static readonly Str str_gameplayModeIndex = Str.create("gameplayModeIndex");

		public static readonly Str str_show = Str.create("show");

		public static readonly Str str_role = Str.create("role");

		public static readonly Str str_label = Str.create("label");

		public static readonly Str str_hide = Str.create("hide");

		public static readonly Str str_click = Str.create("click");

		public static readonly Str str_blackboard = Str.create("blackboard");

		public static readonly Str str_timer = Str.create("timer");
		
		public static readonly Str str_byVar = Str.create("byVar");

		public static readonly Str str_position = Str.create("position");

		public static readonly Str str_ownerspawn = Str.create("ownerspawn");

		public static readonly Str str_unbinded = Str.create("unbinded");

		public static readonly Str str_clickActionsDisabled = Str.create("clickActionsDisabled");

		public static readonly Str str_none = Str.create("none");

		public static readonly Str str_worker = Str.create("worker");

		public static readonly Str str_busyWorkers = Str.create("busyWorkers");

		public static readonly Str str_character = Str.create("character");

		public static readonly Str str_idle = Str.create("idle");

		public static readonly Str str_afterParking = Str.create("afterParking");

		public static readonly Str str_emptyBrain = Str.create("emptyBrain");
		
		/// <summary>
		/// The numbered idle keys run 0 to 2 while the work keys below run 0 to 4; str_idle0 holds
		/// the same text as str_defaultSequenceIdle, so two fields carry this key.
		/// </summary>
		public static readonly Str str_idle0 = Str.create("idle0");
		public static readonly Str str_idle1 = Str.create("idle1");
		public static readonly Str str_idle2 = Str.create("idle2");

		public static readonly Str str_idleCount = Str.create("idleCount");

		public static readonly Str str_work0 = Str.create("work0");

		public static readonly Str str_work1 = Str.create("work1");

		public static readonly Str str_work2 = Str.create("work2");

		public static readonly Str str_work3 = Str.create("work3");

		public static readonly Str str_work4 = Str.create("work4");

		public static readonly Str str_indicator = Str.create("indicator");

		/// <summary>
		/// The text stored here is questready, not the field name, so anything matching by text
		/// must use that value.
		/// </summary>
		public static readonly Str str_indicatorDefaultName = Str.create("questready");
		
		public static readonly Str str_notUpdated = Str.create("notUpdated");
		
		/// <summary>
		/// run0 is also the text of str_defaultSequenceRun, giving two fields with equal text.
		/// </summary>
		public static readonly Str str_run0 = Str.create("run0");
		
		public static readonly Str str_queueForWork = Str.create("queueForWork");

		public static readonly Str str_actorWork = Str.create("actorWork");
		
		public static readonly Str str_buyObject = Str.create("buyObject");
		
		/// <summary>
		/// The dotted text actorWork.unbinded equals the texts of str_actorWork and str_unbinded
		/// joined by a dot, but here it is one fixed key, not built from those fields.
		/// </summary>
		public static readonly Str str_actorWorkFeature_unbinded = Str.create("actorWork.unbinded");

		public static readonly Str str_workCompleted = Str.create("workCompleted");
		
		public static readonly Str str_demolishMode = Str.create("demolishMode");

		public static readonly Str str_highlight = Str.create("highlight");
		
		public static readonly Str str_unhighlight = Str.create("unhighlight");
		
		/// <summary>
		/// Stored all lowercase as blueselector, unlike the capital S in the field name.
		/// </summary>
		public static readonly Str str_blueSelector = Str.create("blueselector");
		
		public static readonly Str str_highlightByManager = Str.create("highlightByManager");
		
		public static readonly Str str_demolishHighlight = Str.create("demolishHighlight");

		public static readonly Str str_onFinishFeature = Str.create("onFinishFeature");

		public static readonly Str str_itemProduction = Str.create("itemProduction");

		public static readonly Str str_runToBase = Str.create("runToBase");
		
		public static readonly Str str_runToWork = Str.create("runToWork");
		
		public static readonly Str str_returnedToBase = Str.create("returnedToBase");

		public static readonly Str str_actorWorkFeatureKey = Str.create("actorWorkFeatureKey");

		public static readonly Str str_featuresMenu = Str.create("featuresMenu");

		public static readonly Str str_importedIdle = Str.create("importedIdle");

		public static readonly Str str_creator = Str.create("creator");

		public static readonly Str str_newEntity = Str.create("newEntity");

		public static readonly Str str_tutorial = Str.create("tutorial");

		/// <summary>
		/// The text begins with a lowercase i although the field name starts with a capital I;
		/// str_IsGamePlayStarted below follows the same pattern.
		/// </summary>
		public static readonly Str str_IsTutorialActive = Str.create("isTutorialActive");

		public static readonly Str str_IsGamePlayStarted = Str.create("isGamePlayStarted");

		public static readonly Str str_returnToBaseSwitch = Str.create("returnToBaseSwitch");
		
		public static readonly Str str_actorSequenceOnWork = Str.create("actorSequenceOnWork");
		
		public static readonly Str str_actorSequenceOnFinish = Str.create("actorSequenceOnFinish");

		public static readonly Str str_actorBagOnFinish = Str.create("actorBagOnFinish");

		public static readonly Str str_createObject = Str.create("createObject");
		
		public static readonly Str str_stopMeshAnimator = Str.create("stopMeshAnimator");

		public static readonly Str str_startMeshAnimator = Str.create("startMeshAnimator");

		public static readonly Str str_pauseMeshAnimator = Str.create("pauseMeshAnimator");
		
		public static readonly Str str_unpauseMeshAnimator = Str.create("unpauseMeshAnimator");

		public static readonly Str str_changeMeshAnimator = Str.create("changeMeshAnimator");

		public static readonly Str str_changeObjName = Str.create("changeObjName");

		public static readonly Str str_bind = Str.create("bind");

		public static readonly Str str_unbind = Str.create("unbind");

		public static readonly Str str_changeObjNameLocale = Str.create("changeObjNameLocale");

		public static readonly Str str_resource = Str.create("resource");
		
		public static readonly Str str_lastLevelStars = Str.create("lastLevelStars");
		
		public static readonly Str str_lastLevelTime = Str.create("lastLevelTime");
		
		public static readonly Str str_lastLevelBestTime = Str.create("lastLevelBestTime");
		
		public static readonly Str str_levelCompletedDelay = Str.create("levelCompletedDelay");
		
		public static readonly Str str_lastLevelNum = Str.create("lastLevelNum");

		/// <summary>
		/// The percent signs are part of the key itself, as with the company, product, seconds and
		/// other percent keys further down.
		/// </summary>
		public static readonly Str str_digitGroupingSymbolKey = Str.create("%digit_grouping_symbol%");

		public static readonly Str str_ObjectSelectorHover = Str.create("ObjectSelectorHover");
		
		public static readonly Str str_EntityUnderConstruction = Str.create("EntityUnderConstruction");

		public static readonly Str str_levelUpBoost = Str.create("levelUpBoost");

		public static readonly Str str_blocker = Str.create("blocker");

		public static readonly Str str_interaction = Str.create("interaction");

		/// <summary>
		/// people.dot and the three spawn keys use a dot where their field names use an underscore.
		/// </summary>
		public static readonly Str str_people_dot = Str.create("people.dot");

		public static readonly Str str_spawn_item = Str.create("spawn.item");

		public static readonly Str str_spawn_food = Str.create("spawn.food");

		public static readonly Str str_spawn_character = Str.create("spawn.character");

		public static readonly Str str_owner = Str.create("owner");

		public static readonly Str str_itemCreated = Str.create("itemCreated");
				
		public static readonly Str str_building = Str.create("building");

		public static readonly Str str_bigSelector = Str.create("bigSelector");

		public static readonly Str str_smallSelector = Str.create("smallSelector");

		/// <summary>
		/// worker.parked also stores a dot in place of the underscore in its field name.
		/// </summary>
		public static readonly Str str_worker_parked = Str.create("worker.parked");

		public static readonly Str str_pathFindingRequestAccepted = Str.create("pathFindingRequestAccepted");

		public static readonly Str str_acceptedForWork = Str.create("acceptedForWork");

		public static readonly Str str_workerBase = Str.create("workerBase");

		/// <summary>
		/// workerbase differs from the text of str_workerBase only in letter case, so the two are
		/// distinct texts under any exact, case-sensitive comparison.
		/// </summary>
		public static readonly Str str_workerBaseLowercase = Str.create("workerbase");

		public static readonly Str str_arrivedAtPlace = Str.create("arrivedAtPlace");

		public static readonly Str str_simpleAirDelivery = Str.create("simpleAirDelivery");

		public static readonly Str str_workCompletedWorker = Str.create("workCompletedWorker");

		public static readonly Str str_changeVariables = Str.create("changeVariables");

		public static readonly Str str_setTargetPlaceName = Str.create("setTargetPlaceName");

		public static readonly Str str_createParticleEffect = Str.create("createParticleEffect");

		public static readonly Str str_workerParkedCamera = Str.create("workerParkedCamera");

		public static readonly Str str_workerParkedPosition = Str.create("workerParkedPosition");

		public static readonly Str str_workerParkedSequence = Str.create("workerParkedSequence");

		public static readonly Str str_disableMoving = Str.create("disableMoving");

		public static readonly Str str_checkmark = Str.create("checkmark");

		/// <summary>
		/// checkmarkAdded and checkmarkRemoved extend the checkmark text with a suffix; each is
		/// still its own separate key.
		/// </summary>
		public static readonly Str str_checkmarkAdded = Str.create("checkmarkAdded");

		public static readonly Str str_checkmarkRemoved = Str.create("checkmarkRemoved");

		public static readonly Str str_descriptionText = Str.create("descriptionText");
		
		public static readonly Str str_pathFollowing = Str.create("pathFollowing");

		public static readonly Str str_pathFollowingStart = Str.create("pathFollowingStart");

		public static readonly Str str_pathFollowingFinish = Str.create("pathFollowingFinish");

		public static readonly Str str_tweenHideProgressBar = Str.create("tweenHideProgressBar");

		public static readonly Str str_tweenShowProgressBar = Str.create("tweenShowProgressBar");

		/// <summary>
		/// The field name says bagResult, but the stored text is just bag.
		/// </summary>
		public static readonly Str str_bagResult = Str.create("bag");

		public static readonly Str str_extraModeFlag = Str.create("extraModeFlag");

		public static readonly Str str_yellow = Str.create("yellow");

		public static readonly Str str_green = Str.create("green");

		public static readonly Str str_red = Str.create("red");

		public static readonly Str str_blue = Str.create("blue");

		/// <summary>
		/// The invisible variant below adds a further .invisible segment to this text, so the two
		/// share a prefix but are separate keys.
		/// </summary>
		public static readonly Str str_levelLogicResource = Str.create("levellogic.resource");

		public static readonly Str str_levelLogicResourceInvisible = Str.create("levellogic.resource.invisible");

		public static readonly Str str_arrowapply = Str.create("arrowapply");

		public static readonly Str str_decor = Str.create("decor");

		/// <summary>
		/// The text starts with a capital L, as do ConditionBlock, ObjectSelectorHover and the
		/// other mixed-case keys here, so case must be kept exactly.
		/// </summary>
		public static readonly Str str_levelWindowIcon = Str.create("LevelWindowIcon");

		/// <summary>
		/// These two hold slash-separated paths rather than single words, and differ only in the
		/// colour word before Pixel.
		/// </summary>
		public static readonly Str str_blackPixelPath = Str.create("Textures/utils/BlackPixel");
		public static readonly Str str_whitePixelPath = Str.create("Textures/utils/WhitePixel");

		public static readonly Str str_conditionBlock = Str.create("ConditionBlock");

		/// <summary>
		/// Stored in upper case with underscores, unlike the camel-case keys around it.
		/// </summary>
		public static readonly Str str_lastMapEntered = Str.create("LAST_MAP_ENTERED");
				
		public static readonly Str str_DataWindows_map = Str.create("Data/Windows/map");

		public static readonly Str str_productionFeature = Str.create("productionFeature");

		public static readonly Str str_insertBrain = Str.create("insertBrain");
		
		/// <summary>
		/// The text is productionOnArea, without the Feature suffix that the field name carries.
		/// </summary>
		public static readonly Str str_productionOnAreaFeature = Str.create("productionOnArea");

		public static readonly Str str_rule = Str.create("rule");
		
		public static readonly Str str_result = Str.create("result");

		public static readonly Str str_yes = Str.create("yes");

		/// <summary>
		/// The two timer progress bar fields store only hover and always, so the field names carry
		/// context the text lacks.
		/// </summary>
		public static readonly Str str_timerProgressBarHover = Str.create("hover");

		public static readonly Str str_timerProgressBarAlways = Str.create("always");

		public static readonly Str str_produceTween = Str.create("produceTween");

		public static readonly Str str_unitWorkProgressBarControl = Str.create("UnitWorkProgressBarControl");

		/// <summary>
		/// Holds the two-letter text CE; str_productNameCEKey further down has the same letters
		/// inside its percent key.
		/// </summary>
		public static readonly Str str_collectorsEditionPostfix = Str.create("CE");

		public static readonly Str str_gameplayMode = Str.create("gameplayMode");

		public static readonly Str str_currentGameplayMode = Str.create("currentGameplayMode");

		public static readonly Str str_chosenGameplayMode = Str.create("chosenGameplayMode");

		public static readonly Str str_effectsphere1rotate = Str.create("effectsphere1rotate");

		public static readonly Str str_companyNameKey = Str.create("%CompanyName%");

		public static readonly Str str_productNameKey = Str.create("%ProductName%");

		public static readonly Str str_productNameCEKey = Str.create("%ProductName_CE%");

		/// <summary>
		/// The field name speaks of a base, yet the stored percent key is destroy_no_character.
		/// </summary>
		public static readonly Str str_cantDestroyBase = Str.create("%destroy_no_character%");

		/// <summary>
		/// This field lacks the str_ prefix and separating underscore used by most names here;
		/// workerIndicator and SliderMaskName below are further exceptions.
		/// </summary>
		public static readonly Str strsyswhitepixel = Str.create("syswhitepixel");

		public static readonly Str str_isDecorBuilding = Str.create("isDecorBuilding");

		public static readonly Str str_isWaterBuilding = Str.create("isWaterBuilding");

		public static readonly Str str_stationWorkRequest = Str.create("stationWorkRequest");

		public static readonly Str str_stationedProductionActive = Str.create("stationedProductionActive");

		public static readonly Str str_stationedProductionCoefficient = Str.create("stationedProductionCoefficient");

		public static readonly Str str_stationedProductionLevel = Str.create("stationedProductionLevel");


		public static readonly Str str_arrivedActorsList = Str.create("arrivedActorsList");

		public static readonly Str str_arrivedActorsCount = Str.create("arrivedActorsCount");

		/// <summary>
		/// The four default fields repeat the texts already held by str_idle0, str_run0, str_work0
		/// and str_worker, so each pair holds the same text in separate fields.
		/// </summary>
		public static readonly Str str_defaultSequenceIdle = Str.create("idle0");

		public static readonly Str str_defaultSequenceRun = Str.create("run0");

		public static readonly Str str_defaultSequenceWork = Str.create("work0");

		public static readonly Str str_defaultWorkerRole = Str.create("worker");

		public static readonly Str str_calculatedWorkTime = Str.create("calculatedWorkTime");

		public static readonly Str str_requiredByBuilding = Str.create("requiredByBuilding");

		/// <summary>
		/// Unlike the other fields, the text here includes the str_ prefix, so the key is
		/// str_internalJobRequest rather than internalJobRequest.
		/// </summary>
		public static readonly Str str_internalJobRequest = Str.create("str_internalJobRequest");

		public static readonly Str str_idleAssignee = Str.create("idleAssignee");

		public static readonly Str str_carryStuffToBase = Str.create("carryStuffToBase");

		public static readonly Str str_getBackToWorkPlace = Str.create("getBackToWorkPlace");

		public static readonly Str str_findNearestWorker = Str.create("findNearestWorker");

		/// <summary>
		/// The four pathFinding keys keep the underscore inside the text itself, matching their
		/// field names exactly.
		/// </summary>
		public static readonly Str str_pathFinding_targetEntity = Str.create("pathFinding_targetEntity");

		public static readonly Str str_pathFinding_targetPosition = Str.create("pathFinding_targetPosition");
		
		public static readonly Str str_pathFinding_targetSpot = Str.create("pathFinding_targetSpot");

		public static readonly Str str_pathFinding_request = Str.create("pathFinding_request");

		public static readonly Str str_workTimeSpeedMultiplier = Str.create("workTimeSpeedMultiplier");

		public static readonly Str str_preWorkFps = Str.create("preWorkFps");

		public static readonly Str str_levelCompleted = Str.create("levelCompleted");

		public static readonly Str str_levelTask = Str.create("levelTask");

		public static readonly Str str_weather = Str.create("weather");

		public static readonly Str str_stop = Str.create("stop");
		
		public static readonly Str str_stopLightning = Str.create("stopLightning");

		public static readonly Str str_logicManager = Str.create("logicManager");

		public static readonly Str str_switchVar = Str.create("switchVar");

		public static readonly Str str_repeatsVar = Str.create("repeatsVar");

		/// <summary>
		/// Holds the two-character operator text != rather than a word.
		/// </summary>
		public static readonly Str str_notEqual = Str.create("!=");

		public static readonly Str str_tempBase = Str.create("tempBase");

		/// <summary>
		/// The text is workerheadindicator, all lowercase and longer than the field name.
		/// </summary>
		public static readonly Str workerIndicator = Str.create("workerheadindicator");

		public static readonly Str str_blockItem = Str.create("blockItem");

		/// <summary>
		/// TRUE is stored in capitals; a lowercase true would be a different text.
		/// </summary>
		public static readonly Str str_TRUE = Str.create("TRUE");

		public static readonly Str str_positive = Str.create("positive");

		/// <summary>
		/// switch.resource joins two words with a dot, as do special.resource and the levellogic
		/// keys.
		/// </summary>
		public static readonly Str str_switchresource = Str.create("switch.resource");

		public static readonly Str str_rebind = Str.create("rebind");

		public static readonly Str str_syslevelbounds = Str.create("syslevelbounds");

		public static readonly Str str_newbie = Str.create("newbie");

		public static readonly Str str_expert = Str.create("expert");

		public static readonly Str str_relax = Str.create("relax");

		/// <summary>
		/// Every booster key starts with booster and a dot, and the three worker ones share the
		/// longer prefix booster.worker.
		/// </summary>
		public static readonly Str str_booster_gather = Str.create("booster.gather");

		public static readonly Str str_booster_remove_blockers = Str.create("booster.remove.blockers");

		public static readonly Str str_booster_upgrade_production = Str.create("booster.upgrade.production");

		public static readonly Str str_booster_runspeed = Str.create("booster.runspeed");

		public static readonly Str str_booster_jobspeed = Str.create("booster.jobspeed");
		
		public static readonly Str str_booster_produce = Str.create("booster.produce");

		public static readonly Str str_booster_productionspeed = Str.create("booster.productionspeed");

		public static readonly Str str_booster_worker_runspeed = Str.create("booster.worker.runspeed");

		public static readonly Str str_booster_worker_jobspeed = Str.create("booster.worker.jobspeed");

		public static readonly Str str_booster_worker_add = Str.create("booster.worker.add");

		public static readonly Str str_removeBlockersBoosterItem = Str.create("removeBlockersBoosterItem");

		public static readonly Str str_gatherItem = Str.create("gatherItem");

		/// <summary>
		/// Named for a shop resource, this field stores the text coin.
		/// </summary>
		public static readonly Str str_shopResource = Str.create("coin");

		public static readonly Str str_alphaTweenShow = Str.create("alphaTweenShow");

		public static readonly Str str_alphaTweenHide = Str.create("alphaTweenHide");

		/// <summary>
		/// The percent key here is seconds, though the field name calls it a time word.
		/// </summary>
		public static readonly Str str_timeWordLocale = Str.create("%seconds%");

		/// <summary>
		/// Named without the str_ prefix and starting with a capital letter; its text SliderMask
		/// also drops the Name suffix.
		/// </summary>
		public static readonly Str SliderMaskName = Str.create("SliderMask");

		public static readonly Str str_sysConfirmationWindow = Str.create("sys.confirmation.window");

		/// <summary>
		/// The three postfix keys each begin with a dot and are all lowercase, so they differ in
		/// case from the texts of str_queueForWork and str_workCompleted.
		/// </summary>
		public static readonly Str str_QueueForWorkPostfix = Str.create(".queueforwork");

		public static readonly Str str_WorkStartedPostfix = Str.create(".workstarted");

		public static readonly Str str_WorkCompletedPostfix = Str.create(".workcompleted");

		public static readonly Str str_visibleAtBase = Str.create("visibleAtBase");

		public static readonly Str str_copyOrientation = Str.create("copyOrientation");

		public static readonly Str str_autoMissionTitle = Str.create("%automission_title%");

		/// <summary>
		/// The field name is plural, but the text special.resource is singular.
		/// </summary>
		public static readonly Str str_specialResources = Str.create("special.resource");

		public static readonly Str str_notEnoughWorkers = Str.create("%needmoreworker%");

		public static readonly Str str_mainMenu = Str.create("mainMenu");

		/// <summary>
		/// These three keys keep their leading capital letters in the stored text.
		/// </summary>
		public static readonly Str str_FeatureBeforeWorkTarget = Str.create("FeatureBeforeWorkTarget");

		public static readonly Str str_FeatureBeforeWorkWorker = Str.create("FeatureBeforeWorkWorker");

		public static readonly Str str_DotToBeOccupied = Str.create("DotToBeOccupied");

		/// <summary>
		/// Separates the parts of an action event name, as in "gameplay:started".
		/// </summary>
		public static readonly Str str_colon = Str.create(":");
	}
}
