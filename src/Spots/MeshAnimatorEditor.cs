/*
 * Edits composite mesh animators. A composite is one main entity plus one editor entity for each
 * independent part, and the editor lets parts be added, selected, layered in depth and moved. The
 * editor entities mirror the parts' transforms through EntityTransform.
 * CopyPartTransformsToEntities pulls the parts' current transforms into them, and
 * UpdateKeyframesForCompositeSequence then records them as keyframes at the active frame.
 * LoadAnimator must run first, because it creates the composite animator the other calls use.
 * SaveAnimator serializes the sequences and independent parts, and ResetEditor and CloseEditor
 * tear the state down.
 */
#region

using System.Collections.Generic;
using ni.ui;
using ni.serialization;
using System;
using System.IO;
using Collections;
using Core;
using Components;
using ni;
using Animation2;
using ni.animation;
using ni.animation.mesh;
using ni.events;
using ni.game.based;
using ni.game.logic;
using ni.utils;
using ni.utils.math;
using UnityEngine;
using App;
using Lifecycle;
using ni.leveleditor;
using ni.utils.str;
using Vector2 = UnityEngine.Vector2;
using Vector3 = UnityEngine.Vector3;
using Object = UnityEngine.Object;
#endregion

namespace Spots
{
    /// <summary>
    /// Keeps three views of the parts in step: myEntities holds the part editor entities,
    /// myPartNames holds their order and myParts looks them up by name. The main entity is in the
    /// last two only, under the name Main.
    /// </summary>
    public class MeshAnimatorEditor : DestroyableHook
    {
        /// <summary>
        /// The composite's entity. LoadAnimator sets it and ResetEditor destroys it and sets it to
        /// null; HasMainEntity and AddPart test it for null.
        /// </summary>
        public Core.Entity myMainEntity;
        
        #region variables
        
        /// <summary>
        /// The composite animator built by createMainEntity. Most editing calls do nothing, or
        /// fail, while it is null, that is, before LoadAnimator or after ResetEditor.
        /// </summary>
        private MeshAnimator myMainMeshAnimator;
        /// <summary>
        /// Holds the editor entities of the parts only, not the main entity. ClearSelection,
        /// SetTechPartsHighlight, CopyPartTransformsToEntities and ResetEditor walk this list.
        /// </summary>
        private readonly List<Core.Entity> myEntities = new List<Core.Entity>();
        /// <summary>
        /// Category that SaveAnimator writes when no category is passed. LoadAnimator replaces it
        /// from the registry for existing files, and ResetEditor leaves it as it is.
        /// </summary>
        private string myCategory = "<No category>";
        /// <summary>
        /// Kept in the order of selection. GetSelectedEntity and SetSelectedPartType act on it only
        /// when it holds exactly one entity.
        /// </summary>
        private readonly List<Core.Entity> mySelectedObjects = new List<Core.Entity>();
        /// <summary>
        /// Starts at the sequence's first frame, which a loaded animator shows, until
        /// SetActiveFrame assigns another.
        /// </summary>
        private int myActiveFrameIndex = 0;
        /// <summary>
        /// Name under which the main entity sits in myPartNames and myParts. Its index splits the
        /// list into the parts placed above the composite in z and those placed below it.
        /// </summary>
        private static readonly Str str_MainPartName = Str.create("Main");

        /// <summary>
        /// Written as the base field on save. LoadAnimator sets it from the file, or to the path
        /// itself for a plain animator or when the file's base is empty.
        /// </summary>
        public Str nameOfBase = Str.Empty;

        /// <summary>
        /// Depth order of all parts, Main included. updatePartsZ derives each part's z from its
        /// distance to Main in this list, and SortPartsByDepth rebuilds the order from z.
        /// </summary>
        private readonly List<Str> myPartNames = new List<Str>();
        /// <summary>
        /// Maps each name in myPartNames to its editor entity; GetPartEntity and
        /// compareByPartZOrder read it.
        /// </summary>
        private readonly HashMap<Str, Core.Entity> myParts = new HashMap<Str, Core.Entity>(false, "");

        /// <summary>
        /// Gap in local z between neighbouring entries of myPartNames, used by updatePartsZ and
        /// CalculateZLocalPosition.
        /// </summary>
        private static readonly float zOffset = 0.0001f;

        #endregion

       
        

        #region constructor

        /// <summary>
        /// The handler added to the hook below captures the listener holder and is the only place
        /// that unlistens OnMouseClick from the event router.
        /// </summary>
        public MeshAnimatorEditor(HookHandler h = null) : base(h) {
            IListenerHolder mouseClickListener = GameContext.eventRouter.registerListener<MouseClickEvent>(OnMouseClick);

            addHandler (new HookHandler (delegate () {
                mouseClickListener.unlisten();
            }), null);
        }


        #endregion

       
        #region getters

        /// <summary>
        /// Null until LoadAnimator has run, and null again after ResetEditor.
        /// </summary>
        public MeshAnimator MainMeshAnimator {
            get {
                return myMainMeshAnimator;
            }
        }
        
        /// <summary>
        /// Frame at which UpdateKeyframesForCompositeSequence writes keyframes. The setter only
        /// stores the value, whereas SetActiveFrame first saves the old frame's keyframes and moves
        /// the animator.
        /// </summary>
        public int ActiveFrameIndex {
            get {
                return myActiveFrameIndex;
            }

            set {
                myActiveFrameIndex = value;
            }
        }
        
        /// <summary>
        /// Returns the live list, not a copy, so reordering it changes the layering that
        /// updatePartsZ applies.
        /// </summary>
        public List<Str> PartNames {
            get { return myPartNames; }
        }

        /// <summary>
        /// For example, the name Hero gives Assets/Resources/Common/Animation/custom/HeroMA.txt,
        /// which is where SaveAnimator writes.
        /// </summary>
        public static string GetCustomAnimationPath(string name) {
            return "Assets/Resources/Common/Animation/custom/" + name + "MA.txt";
        }

        #endregion


        #region methods

        public bool HasMainEntity() {
            return myMainEntity != null;
        }

        /// <summary>
        /// Whether there is a composite whose keyframes SetActiveFrame, RefreshParts,
        /// LoadAnimator and SaveAnimator write from the parts' transforms.
        /// </summary>
        public bool CanSyncTransforms() {
            return myMainMeshAnimator != null;
        }

        /// <summary>
        /// Gives a new part the z that updatePartsZ would give a name appended after the last one.
        /// With [A, Main, B] the count is 3 and Main is at index 1, so the result is -0.0001 * 2 =
        /// -0.0002, which is the z for index 3. If Main is missing, IndexOf gives -1 and the result
        /// is -0.0001 * (count + 1).
        /// </summary>
        private float CalculateZLocalPosition() {
            int mainIdx = myPartNames.IndexOf(str_MainPartName);
            return -zOffset * (myPartNames.Count - mainIdx);
        }

        /// <summary>
        /// With nothing selected, or with several entities selected, the main entity stands in for
        /// the selection.
        /// </summary>
        public Core.Entity GetSelectedEntity()
        {
            if (mySelectedObjects.Count == 1)
            {
                return mySelectedObjects[0];
            }

            return myMainEntity;
        }

        /// <summary>
        /// The keyframe builders pass part names from the composite's part list here, so each such
        /// name needs an entry in myParts.
        /// </summary>
        public Core.Entity GetPartEntity(Str partName) {
            return myParts[partName];
        }

        /// <summary>
        /// Records one keyframe for every composite part at frameIndex in the animator's current
        /// sequence, each built from that part's editor entity. Does nothing before an animator is
        /// loaded.
        /// </summary>
        public void ApplyFrameToParts(int frameIndex) {
            if (myMainMeshAnimator != null) {
                bool changeFrameForCameras = false;
                Sequence seq = myMainMeshAnimator.getSequence (myMainMeshAnimator.getCurrentSequenceName (false));
                
                if (seq.myCameras == null || changeFrameForCameras == false) {
                    _UpdateMainMeshAnimatorKeyFramesFor (frameIndex, myMainMeshAnimator.getCurrentSequence ());
                } else {
                    for (int i = 0; i < seq.myCameras.GetCount (); i++) {
                        if (seq.myCameras.getElement (i) != null) {
                               _UpdateMainMeshAnimatorKeyFramesFor (frameIndex, seq.myCameras.getElement (i), i);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Adds one keyframe per composite part to seq at frameIndex. When camIndex is given, a
        /// keyframe is tagged with that camera only if the part is itself a mesh animator whose
        /// current sequence has a sequence in that camera slot. Other keyframes keep the camera
        /// that KeyFrameBuilder gave them.
        /// </summary>
        private void _UpdateMainMeshAnimatorKeyFramesFor (int frameIndex, Sequence seq, int camIndex = -1) {
            IReadOnlyList<SequencePart> parts = myMainMeshAnimator.getParts ();
            
            for (int i = 0; i < parts.Count; i++) {
                Str nameOfEntity = parts [i].mySequenceName;
                KeyFrame keyFrame = KeyFrameBuilder.CreateKeyFrame (nameOfEntity, GetPartEntity (nameOfEntity), frameIndex);
                MeshAnimator part = parts[i].mySequencePart as MeshAnimator;
                
                if (camIndex != -1) {
                    if (part != null) {
                        Sequence partSeq = part.getSequence (part.getCurrentSequenceName (false));
                        
                        if (partSeq.myCameras != null && partSeq.myCameras.getElement (camIndex) != null) {
                            keyFrame.myCamera = camIndex;    
                        }
                    }
                }
                
                
                KeyFrameBuilder.AddKeyFrame (keyFrame, seq);
            }
        }

        /// <summary>
        /// Saves the parts' current transforms as keyframes at the active frame of the composite's
        /// current sequence. SetActiveFrame calls it before changing frame; RefreshParts, the end
        /// of LoadAnimator and the start of SaveAnimator also call it.
        /// </summary>
        private void UpdateKeyframesForCompositeSequence() {
            if (! CanSyncTransforms()) {
                return;
            }

            bool changeFrameForCameras = false;
            
            // The parts' transforms are pulled into their editor entities first, because the
            // keyframes are built from those entities.
            CopyPartTransformsToEntities();
            IReadOnlyList<SequencePart> parts = myMainMeshAnimator.getParts ();
            Sequence seq = myMainMeshAnimator.getSequence (myMainMeshAnimator.getCurrentSequenceName (false));
            
            if (seq.myCameras == null || changeFrameForCameras == false) {
                // A sequence that is split by camera is edited through the slot of the animator's
                // current camera. If that slot is empty, the keyframes go to the outer sequence.
                if (seq.myCameras != null) {
                    int camIndex = myMainMeshAnimator.getCameraIndex ();
                    if (seq.myCameras.getElement (camIndex) != null) {
                        seq = seq.myCameras.getElement (camIndex);
                    }
                }
                
                UpdateKeyframesForCompositeSequence (parts, seq);
            } else {
                for (int i = 0; i < seq.myCameras.GetCount (); i++) {
                    if (seq.myCameras.getElement (i) != null) {
                        UpdateKeyframesForCompositeSequence (parts, seq.myCameras.getElement (i), i);
                    }
                }
            }
        }

        /// <summary>
        /// For each part, reuses the keyframes already at the active frame or adds a new one, so
        /// repeated syncs do not stack duplicate keyframes on the same frame. The camera tag goes
        /// on the last keyframe written for a part.
        /// </summary>
        private void UpdateKeyframesForCompositeSequence(IReadOnlyList<SequencePart> parts, Sequence seq, int camIndex = -1) {
            ItemList<KeyFrame> keyFrames = new ItemList<KeyFrame> (8);
            KeyFrame currentKeyFrame = null;
            KeyFrame lastCreatedOrUpdatedKeyFrame = null;
            
            for (int i = 0; i < parts.Count; i++) {
                Str nameOfEntity = parts[i].mySequenceName;
                Str partName = parts [i].mySequenceName;
                // Collects into the scratch list this part's keyframes at the active frame. The
                // list is emptied at the end of each pass, so the next part's emptiness check
                // starts from nothing.
                seq.loadKeyFrames (ActiveFrameIndex, partName, keyFrames);
                
                if (keyFrames.isEmpty()) {
                    currentKeyFrame = KeyFrameBuilder.CreateKeyFrame (nameOfEntity, GetPartEntity (nameOfEntity), ActiveFrameIndex);
                    
                    // A sequence that has no keyframes yet is given a new list before its first
                    // keyframe is appended.
                    if (seq.myKeyFrames == null) {
                        seq.myKeyFrames = new ItemList<KeyFrame> (8);
                    }
                    
                    seq.myKeyFrames.add (currentKeyFrame);
                    lastCreatedOrUpdatedKeyFrame = currentKeyFrame;
                } else {
                    for (int j = 0; j < keyFrames.GetCount (); j++) {
                        currentKeyFrame = keyFrames.getElement (j);
                        // The existing keyframe object is refilled in place, so it keeps its
                        // position in the sequence. Its tween settings are cleared and it takes
                        // the entity's current transform.
                        currentKeyFrame.clearTweenParameters();
                        
                        KeyFrameBuilder.FillKeyFrame (currentKeyFrame, nameOfEntity, GetPartEntity (nameOfEntity), ActiveFrameIndex);
                        
                        lastCreatedOrUpdatedKeyFrame = currentKeyFrame;
                    }
                }
                
                // set camera property to the keyframes of camera sequences.
                if (camIndex != -1) {
                    MeshAnimator part = parts[i].mySequencePart as MeshAnimator;
                    
                    if (part != null) {
                        Sequence partSeq = part.getSequence (part.getCurrentSequenceName (false));
                        
                        if (partSeq.myCameras != null && lastCreatedOrUpdatedKeyFrame != null && partSeq.myCameras.getElement (camIndex) != null) {
                            lastCreatedOrUpdatedKeyFrame.myCamera = camIndex;    
                        }
                    }
                }
                
                myMainMeshAnimator._resetKeyFrames (seq);
                keyFrames.clear();
            }
            
            
        }

        /// <summary>
        /// Gives a frame-0 keyframe for each part to every sequence that has no keyframe list, and
        /// to every such camera slot of a split sequence. The keyframes are built from the parts'
        /// current transforms and tagged with the sequence name and camera. Sequences that already
        /// have keyframes are left untouched, so loading keeps the saved animation.
        /// </summary>
        private void UpdateAllOtherSequencesKeyframe (IReadOnlyList<SequencePart> parts) {
            ItemList<Str> sequenceNames = myMainMeshAnimator.getSequences ();
            
            for (int sequenceIndex = 0; sequenceIndex < sequenceNames.GetCount (); sequenceIndex++) {
                Sequence seq = myMainMeshAnimator.getSequence (sequenceNames.getElement (sequenceIndex));
                // Split sequences are checked slot by slot; the outer sequence's own keyframe list
                // is not looked at.
                if (seq.myCameras != null) {
                    for (int camIndex = 0; camIndex < seq.myCameras.GetCount (); camIndex++) {
                        if (seq.myCameras.getElement (camIndex) != null && seq.myCameras.getElement (camIndex).myKeyFrames == null) {
                            
                            for (int i = 0; i < parts.Count; i++) {
                                KeyFrame key = KeyFrameBuilder.CreateKeyFrame (parts[i].mySequenceName, GetPartEntity (parts[i].mySequenceName), 0);
                                key.mySequence = sequenceNames.getElement (sequenceIndex);
                                key.myCamera = camIndex;
                                KeyFrameBuilder.AddKeyFrame (key, seq.myCameras.getElement (camIndex));
                            }
                        }
                    }
                } else if (seq.myKeyFrames == null) {
                    for (int i = 0; i < parts.Count; i++) {
                        KeyFrame key = KeyFrameBuilder.CreateKeyFrame (parts[i].mySequenceName, GetPartEntity (parts[i].mySequenceName), 0);
                        key.mySequence = sequenceNames.getElement (sequenceIndex);
                        key.myCamera = 6;
                        KeyFrameBuilder.AddKeyFrame (key, seq);
                    }
                }
            }
        }

        /// <summary>
        /// Removes the keyframes at frameIndex from the current sequence only; other sequences and
        /// camera slots keep theirs.
        /// </summary>
        public void RemoveKeyFrames (int frameIndex) {
            if (myMainMeshAnimator != null) {
                myMainMeshAnimator.getCurrentSequence ().removeKeyFrames (frameIndex);
            }
        }

        /// <summary>
        /// An entity with the common components and those the editor reads: the name, the
        /// animator and its renderer.
        /// </summary>
        private static Core.Entity createEditorEntity() {
            var mediaEntity = EntityUtils.createEntityWithCommonComponents();
            mediaEntity.add(GameContext.entityEngine.getComponentPool<BlackboardComponent>());
            mediaEntity.add(GameContext.entityEngine.getComponentPool<MeshAnimatorComponent>());
            mediaEntity.add(GameContext.entityEngine.getComponentPool<RendererComponent>());
            return mediaEntity;
        }

        /// <summary>
        /// Builds the composite itself. The animator comes from AnimatorRegistry.createFromJson, is
        /// marked as a composite and started on its default sequence, and the entity's transform is
        /// bound to it. Setting myMainMeshAnimator here is what lets the other editing calls act.
        /// </summary>
        private Core.Entity createMainEntity(Str path) {
            var mediaEntity = createEditorEntity();
            MeshAnimatorComponent mediaEntityNameComponent = mediaEntity.getComponent<MeshAnimatorComponent> (GameContext.entityEngine.getIndexOf<MeshAnimatorComponent> ());
            // LoadAnimator passes _sys_ here when the composite has no file of its own.
            mediaEntityNameComponent.SetMeshAnimator (AnimatorRegistry.createFromJson<MeshAnimator> (path));
            mediaEntity.getComponent<RendererComponent> (GameContext.entityEngine.getIndexOf<RendererComponent> ()).baseObject = mediaEntityNameComponent.GetMeshAnimator ();
            myMainMeshAnimator = mediaEntityNameComponent.GetMeshAnimator ();
            myMainMeshAnimator._sys_setCompositeFromInit (true);
            myMainMeshAnimator.setSequence (myMainMeshAnimator.getDefaultSequence (), SequenceSwitchType.Normal);
            mediaEntity.getComponent<EntityTransform> (EntityTransform.index).SetBaseObject (myMainMeshAnimator);
            GameContext.entityEngine.addEntity (mediaEntity);
            return mediaEntity;
        }

        /// <summary>
        /// Creates a part from the animator at meshAnimatorPath and attaches it to the composite
        /// under a unique name derived from newEntityName. Returns null and adds nothing when no
        /// composite is loaded.
        /// </summary>
        public Core.Entity AddPart(Str meshAnimatorPath, Str newEntityName, PartTypeEnum typeOfPart, bool isPositionAsMousePoint = true) {
            if (myMainEntity != null) {
                Core.Entity mediaEntity = createEditorEntity();
                MeshAnimatorComponent meshAnimatorComponent = mediaEntity.getComponent<MeshAnimatorComponent> (GameContext.entityEngine.getIndexOf<MeshAnimatorComponent> ());
                meshAnimatorComponent.AutoUpdate = false;
                meshAnimatorComponent.SetMeshAnimator (AnimatorRegistry.createFromJson<MeshAnimator> (meshAnimatorPath));
                mediaEntity.getComponent<RendererComponent> (GameContext.entityEngine.getIndexOf<RendererComponent> ()).baseObject = meshAnimatorComponent.GetMeshAnimator ();
                GameContext.entityEngine.addEntity (mediaEntity);
                MeshAnimator meshAnimator = meshAnimatorComponent.GetMeshAnimator ();
                meshAnimator.setSequence (meshAnimator.getDefaultSequence (), SequenceSwitchType.Normal);
                
                // The name must be made unique before the blackboard, the composite and myParts
                // use it, since all three key on it.
                newEntityName = createUniquePartName (newEntityName);
                
                mediaEntity.getComponent<BlackboardComponent> (BlackboardComponent.index).SetNameComponentData (newEntityName);
                
                // Mouse placement also sets z to the slot at the end of the layering order;
                // otherwise the part goes to the origin with z 0.
                Vector3 position = _getMousePosition (isPositionAsMousePoint);
                 
                _setEntityPosition (mediaEntity, position);
                // Independent, as the parts of a loaded composite are, so that saving writes it.
                myMainMeshAnimator.addPart (newEntityName, meshAnimator, position, typeOfPart, true);
                HighlightEntity (mediaEntity, true);
                
                // The part is recorded in all three lists, at the end of myPartNames, which
                // matches the z chosen above.
                myEntities.Add (mediaEntity);
                myPartNames.Add (newEntityName);
                myParts.Put (newEntityName, mediaEntity);
                return mediaEntity;
            }

            return null;
        }
        
        /// <summary>
        /// Binds the entity's transform to the part and leaves auto update on. ClearSelection later
        /// turns it off along with the other part entities.
        /// </summary>
        private void _setEntityPosition(Core.Entity mediaEntity, Vector3 position) {
            var meshAnimatorComponent = mediaEntity.getComponent<MeshAnimatorComponent> (MeshAnimatorComponent.index);
            var positionComponent = mediaEntity.getComponent<EntityTransform>(EntityTransform.index);
            positionComponent.SetBaseObject(meshAnimatorComponent.GetMeshAnimator());
            positionComponent.SetAutoUpdate (true);
            positionComponent.SetPosition(position);
        }

        /// <summary>
        /// Converts the mouse point from screen to world coordinates through the main camera, keeps
        /// x and y, and takes z from CalculateZLocalPosition.
        /// </summary>
        private Vector3 _getMousePosition(bool isPositionAsMousePoint)
        {
            if (isPositionAsMousePoint)
            {
                var mousePoint = WindowManager.getMousePoint ();
                mousePoint = GameContext.MainCamera.ScreenToWorldPoint(mousePoint);
                return new Vector3 (mousePoint.x, mousePoint.y, CalculateZLocalPosition ());
            }
            return Vector3.zero;
        }
        
        /// <summary>
        /// Appends a counter to the original name until no composite part has that name. With Leg
        /// and Leg0 taken, Leg becomes Leg1. The counter is added to the original text each time,
        /// so suffixes never stack.
        /// </summary>
        private Str createUniquePartName(Str name) {
            string result = name.String;
            int dupObject = 0;
            while (myMainMeshAnimator.getPart (Str.create (result)) != null) {
                result = name.String + (dupObject++);
            }

            return Str.create(result);
        }
     
        /// <summary>
        /// Wraps a part that is already inside a loaded composite in an editor entity. Unlike
        /// AddPart, it creates no animator and takes the entity's transform from the part's current
        /// local transform.
        /// </summary>
        private void AddCompositePartToPartsList(SequencePart part) {
            var mediaEntity = createEditorEntity();
     
            // Only a MeshAnimator or a subclass of it is attached to the animator component. Any
            // other part object still gets a renderer, a name and a transform.
            var isMeshAnimator = part.mySequencePart.GetType().IsSubclassOf(typeof(MeshAnimator)) || part.mySequencePart.GetType() == typeof(MeshAnimator);
            if (isMeshAnimator) {
                MeshAnimatorComponent mediaEntityNameComponent = mediaEntity.getComponent<MeshAnimatorComponent> (GameContext.entityEngine.getIndexOf<MeshAnimatorComponent> ());
                mediaEntityNameComponent.AutoUpdate = false;
                mediaEntityNameComponent.SetMeshAnimator(part.mySequencePart as MeshAnimator);
            }

            mediaEntity.getComponent<RendererComponent> (GameContext.entityEngine.getIndexOf<RendererComponent> ()).baseObject = part.mySequencePart;

            // Tech parts have their alpha set and the shader updated right after. Every alpha
            // change in this class is followed by updateShader.
            if (BaseObject.isTechPartType(part.mySequencePart.PartType))
            {
                part.mySequencePart.setAlpha (100f);
                part.mySequencePart.updateShader ();
            }

            mediaEntity.getComponent<BlackboardComponent> (BlackboardComponent.index).SetNameComponentData (part.mySequenceName);

            var positionComponent = mediaEntity.getComponent<EntityTransform>(EntityTransform.index);
            positionComponent.SetBaseObject(part.mySequencePart);

            // The entity takes the part's local position, z angle and x, y scale. Auto update
            // stays off until the entity is selected.
            positionComponent.SetPosition(part.mySequencePart.transform.localPosition);
            Vector3 scale = part.mySequencePart.transform.localScale;
            positionComponent.SetXYAngle (EntityTransform.NormalizeAngle (part.mySequencePart.transform.localEulerAngles.z));
            positionComponent.SetScale (scale.x, scale.y);
            positionComponent.SetAutoUpdate (false);

            GameContext.entityEngine.addEntity (mediaEntity);
            myEntities.Add (mediaEntity);
            myPartNames.Add (part.mySequenceName);
            myParts.Put (part.mySequenceName, mediaEntity);
            HighlightEntity(mediaEntity, true);
        }

        private void HighlightEntity(Core.Entity mediaEntity, bool isHighlighted = true)
        {
        }

        /// <summary>
        /// Clears without a UI update and then adds with one, so OnSelectionChanged runs once.
        /// </summary>
        public void SelectOnly(Core.Entity mediaEntity)
        {
            ClearSelection(false);
            AddToSelection(mediaEntity, true);
        }

        /// <summary>
        /// There is no duplicate check: an entity added twice is listed twice, and
        /// GetSelectedEntity then returns the main entity. The transform is refreshed from the part
        /// before auto update is turned on, so the entity starts from where the part is.
        /// </summary>
        public void AddToSelection(Core.Entity mediaEntity, bool isUpdateUI = true)
        {
            mySelectedObjects.Add(mediaEntity);
            EntityHelpers.SetSelectorVisible(mediaEntity, true, null); 
            EntityTransform positionComponent = mediaEntity.getComponent<EntityTransform>(EntityTransform.index);
            positionComponent.SetPosition(positionComponent.GetBaseObject().transform.localPosition);
            Vector3 scale = positionComponent.GetBaseObject().transform.localScale;
            positionComponent.SetXYAngle (EntityTransform.NormalizeAngle (positionComponent.GetBaseObject().transform.localEulerAngles.z));
            positionComponent.SetScale (scale.x, scale.y);
            positionComponent.SetAutoUpdate (true);

            if (isUpdateUI)
            {
                OnSelectionChanged();
            }
        }

        /// <summary>
        /// List.Remove drops only the first occurrence. The selector is hidden and auto update
        /// turned off even if the entity was not selected.
        /// </summary>
        public void RemoveFromSelection(Core.Entity mediaEntity, bool isUpdateUI = true)
        {
            EntityHelpers.SetSelectorVisible(mediaEntity, false, null); 
            mySelectedObjects.Remove(mediaEntity);
            mediaEntity.getComponent<EntityTransform>(EntityTransform.index).SetAutoUpdate (false);
            if (isUpdateUI)
            {
                OnSelectionChanged();
            }
        }

        /// <summary>
        /// After the selected entities are cleared, auto update is turned off for every part entity
        /// too. This covers parts that _setEntityPosition left with it on.
        /// </summary>
        public void ClearSelection(bool isUpdateUI = true)
        {
            for (int i = 0; i < mySelectedObjects.Count; i++)
            {
                Core.Entity mediaEntity = mySelectedObjects[i];
                EntityHelpers.SetSelectorVisible(mediaEntity, false, null); 
                mediaEntity.getComponent<EntityTransform>(EntityTransform.index).SetAutoUpdate (false);
            }

            mySelectedObjects.Clear();
            for (int i = 0; i < myEntities.Count; i++)
            {
                myEntities[i].getComponent<EntityTransform>(EntityTransform.index).SetAutoUpdate (false);
            }

            if (isUpdateUI)
            {
                OnSelectionChanged();
            }
        }

        /// <summary>
        /// Re-spaces the parts in z from their order in myPartNames, keeping x and y. Main goes to
        /// 0, names before it step up by zOffset and names after it step down by zOffset. For [A,
        /// B, Main, C], A gets 0.0002, B 0.0001, Main 0 and C -0.0001. Main must be in the list: if
        /// IndexOf gives -1, the second loop indexes -1 and throws.
        /// </summary>
        public void updatePartsZ()
        {
            ClearSelection(true);
            int mainIdx = myPartNames.IndexOf(str_MainPartName);
            // The main entity's base object is the composite animator, so the second loop sets
            // this same z again.
            myMainMeshAnimator.transform.localPosition = new Vector3(myMainMeshAnimator.transform.localPosition.x, myMainMeshAnimator.transform.localPosition.y, 0);
            for (int i = mainIdx - 1; i >= 0; i--)
            {
                BaseObject partOfMeshAnimator = myParts[myPartNames[i]].getComponent<EntityTransform>(EntityTransform.index).GetBaseObject();
                Vector3 localPosition = new Vector3(partOfMeshAnimator.transform.localPosition.x, partOfMeshAnimator.transform.localPosition.y, 
                                                    zOffset * (mainIdx - i));
                partOfMeshAnimator.transform.localPosition = localPosition;
            }

            for (int i = mainIdx; i < myPartNames.Count; i++)
            {
                BaseObject part = myParts[myPartNames[i]].getComponent<EntityTransform>(EntityTransform.index).GetBaseObject();
                Vector3 localPosition = new Vector3(part.transform.localPosition.x, part.transform.localPosition.y,
                                                    -zOffset * (i - mainIdx));
                part.transform.localPosition = localPosition;
            }
            
               
        }
        
        /// <summary>
        /// Orders names by their part's current z, highest first, which is the order updatePartsZ
        /// lays out. List.Sort is not stable, so parts at equal z may swap places.
        /// </summary>
        public void SortPartsByDepth()
        {
            myPartNames.Sort(compareByPartZOrder);
        }

        private void UpdatePositionForMediaEntity(Core.Entity mediaEntity, bool tenTimesFaster,float x, float y)
        {
            if (tenTimesFaster)
            {
                x *= 10f;
                y *= 10f;
            }

            var positionComponent = mediaEntity.getComponent<EntityTransform>(EntityTransform.index);
            positionComponent.SetAutoUpdate (true);
            positionComponent.SetX (positionComponent.GetX () + x);
            positionComponent.SetY (positionComponent.GetY () + y);
            positionComponent.SetAutoUpdate (false);
        }

        /// <summary>
        /// Affects only part entities whose base object has a tech part type; the main entity is
        /// not in myEntities. Shown parts get alpha 0.5 and hidden ones 0.1.
        /// </summary>
        public void SetTechPartsHighlight(bool drawStatus)
        {
            foreach (Core.Entity mediaEntity in myEntities)
            {
                EntityTransform mediaEntityPositionComponent = mediaEntity.getComponent<EntityTransform>(EntityTransform.index);
                RendererComponent mediaEntityRendererComponent =
                        mediaEntity.getComponent<RendererComponent>(RendererComponent.index);
                
                if (BaseObject.isTechPartType(mediaEntityPositionComponent.GetBaseObject().PartType)) {
                    if (drawStatus) {
                        mediaEntityRendererComponent.baseObject.setAlpha (0.5f);
                    } else {
                        mediaEntityRendererComponent.baseObject.setAlpha (0.1f);
                    }
                    
                    mediaEntityRendererComponent.baseObject.updateShader();
                
                    HighlightEntity(mediaEntity, drawStatus); 
                }
            }
        }
        
        public void OnSelectionChanged()
        {
            
        }
        
        /// <summary>
        /// Destroys each live part's base object and entity, empties every list and the name map,
        /// then destroys the main entity and the composite animator. nameOfBase, myCategory and the
        /// active frame index are kept.
        /// </summary>
        public void ResetEditor() {
            for (int i = 0; i < myEntities.Count; i++) {
                Core.Entity mediaEntity = myEntities[i];
                if (mediaEntity.isAlive()) {
                    var positionComponent = mediaEntity.getComponent<EntityTransform>(EntityTransform.index);
                    // A part with no base object still has its entity destroyed.
                    if (positionComponent.GetBaseObject () != null) {
                        positionComponent.GetBaseObject ().destroy ();
                    }

                    GameContext.entityEngine.destroyEntity(mediaEntity);
                }
            }

            mySelectedObjects.Clear();
            myEntities.Clear();
            myPartNames.Clear();
            myParts.Clear();
            // The main entity is not in myEntities, so it is destroyed separately here.
            if (EntityUtils.isEntityValid(myMainEntity)) {
                GameContext.entityEngine.destroyEntity(myMainEntity);
                myMainEntity = null;
            }

            if (myMainMeshAnimator != null) {
                myMainMeshAnimator.destroy ();
                myMainMeshAnimator = null;
            }
        }

        /// <summary>
        /// Replaces any loaded composite with one built from path. With no JSON, the result is an
        /// empty composite holding only Main. A composite file is rebuilt with one editor entity
        /// per independent part. Any other animator becomes the single part of a new composite
        /// whose sequences mirror its own. At the end Main is put at x, y 0 and the current
        /// transforms are stored as keyframes at the active frame.
        /// </summary>
        public void LoadAnimator(Str path) {
            if (HasMainEntity()) {
                ResetEditor();
            }

            JsonSerializer json = AnimatorRegistry.getJson (path);

            if (json == null) {
                myMainEntity = createMainEntity(Str.create("_sys_"));
                myMainEntity.getComponent<BlackboardComponent> (BlackboardComponent.index).SetNameComponentData (str_MainPartName);
                myPartNames.Add (str_MainPartName);
                myParts.Put (str_MainPartName, myMainEntity);
            } else if ((json.getBool ("composite"))){
                nameOfBase = json.getStr ("base");

                // This is a reference comparison: the path becomes the base only when getStr hands
                // back the Str.Empty instance itself.
                if((object) nameOfBase == (object) Str.Empty)
                {
                    nameOfBase = path;
                }

                myMainEntity = createMainEntity(path);
                myCategory = AnimatorRegistry.getCategory (path);
                myMainEntity.getComponent<BlackboardComponent> (BlackboardComponent.index).SetNameComponentData (str_MainPartName);
                myPartNames.Add (str_MainPartName);
                myParts.Put (str_MainPartName, myMainEntity);
                
                IReadOnlyList<SequencePart> parts = myMainMeshAnimator.getParts ();
                
                for (int i = 0; i < parts.Count; i++) {
                    SequencePart part = parts [i];
                    
                    // Parts that are not marked independent get no editor entity and are not
                    // listed.
                    if (part.myIndependent) {
                        AddCompositePartToPartsList (part);
                    }
                }
                
                // Fills the sequences the file gave no keyframes with frame-0 keyframes from the
                // parts as loaded.
                UpdateAllOtherSequencesKeyframe (parts);
                
            } else {
                Debug.Log ("create empty object with name: " + path + " and add as part object with name: " + path + "\n");
                // The composite comes from the _sys_ entry, as in the missing-file branch, and the
                // plain animator becomes its single part, named by its path.
                myMainEntity = createMainEntity(Str.create("_sys_"));
                nameOfBase = path;
                myCategory = AnimatorRegistry.getCategory (path);
                myMainEntity.getComponent<BlackboardComponent> (BlackboardComponent.index).SetNameComponentData (str_MainPartName);
                myPartNames.Add (str_MainPartName);
                myParts.Put (str_MainPartName, myMainEntity);
                HighlightEntity (myMainEntity, true);

                // The part is placed at the origin rather than at the mouse, and AddPart registers
                // it as independent.
                var mediaEntity = AddPart (path, path, PartTypeEnum.normal, false);
                    
                MeshAnimator newEntityMeshAnimator = mediaEntity.getComponent<MeshAnimatorComponent> (MeshAnimatorComponent.index).GetMeshAnimator ();
                newEntityMeshAnimator.setSequence (newEntityMeshAnimator.getDefaultSequence (), SequenceSwitchType.Normal);

                // The composite takes over the part's sequence names, so its default sequence is
                // set again afterwards.
                AddSequences (myMainMeshAnimator, newEntityMeshAnimator);

                myMainMeshAnimator.setSequence (myMainMeshAnimator.getDefaultSequence (), SequenceSwitchType.Normal);
                
                UpdateAllOtherSequencesKeyframe(myMainMeshAnimator.getParts());
            }

            // The main entity goes to x, y 0 before the transforms are copied and written as
            // keyframes at the active frame.
            var positionComponent = myMainEntity.getComponent<EntityTransform>(EntityTransform.index);
            positionComponent.SetX(0);
            positionComponent.SetY(0); 
            CopyPartTransformsToEntities ();
            UpdateKeyframesForCompositeSequence ();
        }

        /// <summary>
        /// Mirrors each sequence of meshAnimator in mainMeshAnimator as a placeholder. Each
        /// placeholder has one empty frame at 30 fps, copies the original, flipped and copy camera
        /// settings, and keeps the part's frame count in myFramesCountForComposite. A part's
        /// 12-frame walk becomes a one-frame walk on the composite with a count of 12, which
        /// SerializeMeshAnimatorSequenceIntoJson later uses as the saved frame count.
        /// </summary>
        private static void AddSequences(MeshAnimator mainMeshAnimator, MeshAnimator meshAnimator) {
            // The sequence named by SystemStrings.str_idle0 is removed from the composite first,
            // whether or not the part has one.
            mainMeshAnimator._sys_removeSequence (SystemStrings.str_idle0);
            ItemList<Str> sequenceNames = meshAnimator.getSequences ();


            for (int i = 0; i < sequenceNames.GetCount (); i++) {
                Str name = sequenceNames.getElement (i);

                Sequence seq = meshAnimator.getSequence (name);

                // The composite's own sequence of that name (new, del) gives way to the part's, so
                // that no name is listed twice.
                if (mainMeshAnimator.getSequence (name) != null) {
                    mainMeshAnimator._sys_removeSequence (name);
                }

                // A sequence split by camera is mirrored slot by slot; empty slots stay empty in
                // the copy.
                if (seq.myCameras != null) {
                    Sequence camSequence = new Sequence ();
                    camSequence.myCameras = new ItemList<Sequence> (8);

                    for (int j = 0; j < seq.myCameras.GetCount (); j++) {
                        if (seq.myCameras.getElement (j) != null) {
                            camSequence.myCameras.set (j, new Sequence ());
                            camSequence.myCameras.getElement (j).isOriginalSequence = seq.myCameras.getElement (j).isOriginalSequence;
                            camSequence.myCameras.getElement (j).isFlippedSequence = seq.myCameras.getElement (j).isFlippedSequence;
                            camSequence.myCameras.getElement (j).myCopyCamera = seq.myCameras.getElement (j).myCopyCamera;
                            camSequence.myCameras.getElement (j).myFPS = 30;
                            camSequence.myCameras.getElement (j).myFrames = new Frame[1];

                            var dummyFrame1 = new Frame ();

                            camSequence.myCameras.getElement (j).myFrames [0] = dummyFrame1;


                            // A part slot without frames leaves myFramesCountForComposite unset
                            // here.
                            if (seq.myCameras.getElement (j).myFrames != null) {
                                camSequence.myCameras.getElement (j).myFramesCountForComposite = seq.myCameras.getElement (j).myFrames.Length;
                            }
                        }
                    }

                    mainMeshAnimator._sys_addSequence (name, camSequence);
                } else {
                    Sequence newSeq = new Sequence ();
                    newSeq.isOriginalSequence = seq.isOriginalSequence;
                    newSeq.isFlippedSequence = seq.isFlippedSequence;
                    newSeq.myCopyCamera = seq.myCopyCamera;
                    newSeq.myFPS = 30;
                    newSeq.myFrames = new Frame[1];

                    var dummyFrame = new Frame ();

                    newSeq.myFrames [0] = dummyFrame;


                    if (seq.myFrames != null) {
                        newSeq.myFramesCountForComposite = seq.myFrames.Length;
                    }

                    mainMeshAnimator._sys_addSequence (name, newSeq);
                }
            }
        }

        /// <summary>
        /// Writes seq to exportedJson, recursing into camera slots so that each slot becomes its
        /// own sequence named after the animation and the slot. For example, walk with slots 0 and
        /// 1 gives walk/0 and walk/1. Null slots return at once and write nothing.
        /// </summary>
        private void SerializeMeshAnimatorSequenceIntoJson(AnimationObject exportedJson, Sequence seq, Str nameOfAnimation, int camIndex) {
            if (seq == null) {
                return;
            }


            if (seq.myCameras != null) {
                for (int i = 0; i < seq.myCameras.GetCount (); i++) {
                    SerializeMeshAnimatorSequenceIntoJson (exportedJson, seq.myCameras.getElement (i), nameOfAnimation, i);
                }
            } else {
                string nameOfSequence;
                if (camIndex > -1) {
                    nameOfSequence = nameOfAnimation.String + '/' + camIndex.ToString ();
                } else {
                    nameOfSequence = nameOfAnimation.String;
                }

                AnimationSequence exportedSequenceJson = new AnimationSequence (exportedJson, nameOfSequence, 30);
                exportedJson.AddSequence (exportedSequenceJson);

                // The saved frame count is the largest of the recorded count and the frame counts
                // of the same-named sequence in each independent mesh animator part. When that
                // part's sequence is split, the same camera slot is used. A recorded 12 with a
                // part of 20 frames saves 20; a recorded count of 0 skips this step.
                if (seq.myFramesCountForComposite > 0) {
                    int framesLength = seq.myFramesCountForComposite;
                    
                    IReadOnlyList<SequencePart> parts = myMainMeshAnimator.getParts ();
                    
                    for (int j = 0; j < parts.Count; j++) {
                        MeshAnimator part = parts[j].mySequencePart as MeshAnimator;

                        if (parts [j].myIndependent && part != null) {
                            Sequence currentSeq = part.getSequence (nameOfAnimation);

                            if (currentSeq != null && camIndex > -1 && currentSeq.myCameras != null) {
                                currentSeq = currentSeq.myCameras.getElement (camIndex);
                            }

                            if (currentSeq != null && currentSeq.myFrames.Length > framesLength) {
                                framesLength = currentSeq.myFrames.Length;
                            }
                        }
                    }
                    exportedSequenceJson.SetCompositeFrameCount (framesLength);
                }


                // Every saved sequence holds one empty frame, and the animation itself lives in
                // the keyframes below.
                SpriteFrame exportedLayersJson = new SpriteFrame ();
                exportedSequenceJson.AddFrame (exportedLayersJson);
                exportedSequenceJson.IsOriginalSequence = seq.isOriginalSequence;
                exportedSequenceJson.IsFlippedSequence = seq.isFlippedSequence;
                exportedSequenceJson.CopyCamera = seq.myCopyCamera;

                // The keyframes array is written only for a sequence that has at least one
                // keyframe, and each keyframe's part is resolved against the composite before it
                // is serialized.
                if (seq.myKeyFrames != null && seq.myKeyFrames.GetCount () > 0) {
                    JsonSerializer.Array keyFramesJsonArray = exportedSequenceJson.Serializer.addArray ("keyframes", null);
                    for (int i = 0; i < seq.myKeyFrames.GetCount (); i++) {
                        JsonSerializer keyFrameJson = keyFramesJsonArray.addItem ();

                        KeyFrame keyFrame = seq.myKeyFrames.getElement (i);
                        keyFrame.myPart = keyFrame.getPart(myMainMeshAnimator);
                        keyFrame.serialize (keyFrameJson);
                    }
                }
            }




        }

        /// <summary>
        /// Builds the export for the composite under name. When save is true, it also writes the
        /// file to GetCustomAnimationPath, registers it and runs the exporter. The returned object
        /// is built either way, and null comes back only when there is no main entity.
        /// </summary>
        public AnimationObject SaveAnimator(Str name, string category = null, bool save = true) {
            // Pending edits at the active frame are written before the null check;
            // UpdateKeyframesForCompositeSequence itself returns when there is no animator.
            UpdateKeyframesForCompositeSequence ();
            
            if (myMainEntity == null) {
                return null;
            }

            if (category == null) {
                category = myCategory;
            }

            // One document holds one animation object, to which sequences, base and parts are
            // added in that order.
            AtlasDocument exportedNameJson = new AtlasDocument (Str.Empty, "", AnimatorType.meshAnimator);
            AnimationObject exportedJson = new AnimationObject (name, category, true, false);
            exportedNameJson.AddObject (exportedJson);
            ItemList<Str> sequenceNames = myMainMeshAnimator.getSequences ();

            for (int i = 0; i < sequenceNames.GetCount (); i++) {
                Str nameOfAnimation = sequenceNames.getElement (i);


                Sequence seq = myMainMeshAnimator.getSequence (nameOfAnimation);
                SerializeMeshAnimatorSequenceIntoJson (exportedJson, seq, nameOfAnimation, -1);
            }

            exportedJson.Serializer.add ("base", nameOfBase);

            IReadOnlyList<SequencePart> meshAnimatorPart = myMainMeshAnimator.getParts ();
            for (int i = 0; i < meshAnimatorPart.Count; i++) {
                SequencePart part = meshAnimatorPart [i];
                // Only independent parts are saved, each by object name, part name and part type;
                // LoadAnimator likewise makes editor entities only for these.
                if (part.myIndependent) {
                    PartDefinition exportedPartJson =
                            new PartDefinition (part.mySequencePart.getName ().String, part.mySequenceName.String, part.mySequencePart.PartType);

                    exportedJson.AddPart (exportedPartJson);
                }
            }

            if (save) {
                const bool overrideFile = true;
                string saveFilePath = GetCustomAnimationPath(name.String);

                // An existing file is logged as an error and deleted before saving, so a save
                // replaces it.
                if (File.Exists (saveFilePath)) {
                    Debug.LogError ("file " + saveFilePath + " already exists");
                    File.Delete (saveFilePath);
                }

                exportedNameJson.Save (saveFilePath, overrideFile);

                // These fields are added after the file is written and before the serializer is
                // registered. Category copies the t field, or an empty string when t is absent.
                exportedJson.Serializer.add ("ver", "1.0");
                exportedJson.Serializer.add ("format", "meshAnimator");
                exportedJson.Serializer.add ("category", exportedJson.Serializer.getString ("t", ""));



                AnimatorRegistry.registerNewObject (exportedJson.Serializer);


                AnimatorExporter.ExportEverything(false);
            }


            return exportedJson;
        }
        
        /// <summary>
        /// Tells the level editor window, if there is one, that the editor is closing. Then it
        /// clears the selection and all editor state, switches editor mode off, returns to the
        /// previous level or window and destroys this hook last.
        /// </summary>
        public void CloseEditor() {
            var meshAnimatorPathSelection = GameContext.getCurrentLevelEditorWindow(null);
            if (meshAnimatorPathSelection != null)
            {
                meshAnimatorPathSelection.publishEvent("Close MeshAnimator Editor");
            }

            ClearSelection(false);
            ResetEditor();
            CheatManager.clearMeshAnimatorEditor();
            GameContext.setMeshAnimatorEditor (false);
            GameContext.levelManager.loadLevelOrWindow (GameContext.levelManager.getPreviousStatePath (), 0);
            destroy ();
        }

        /// <summary>
        /// Copies each part's local position, z angle and x, y scale into its editor entity. The
        /// main entity is not in myEntities and is skipped.
        /// </summary>
        private void CopyPartTransformsToEntities() {
            for (int i = 0; i < myEntities.Count; i++) {
                var positionComponent = myEntities[i].getComponent<EntityTransform> (EntityTransform.index);
                positionComponent.SetPosition(positionComponent.GetBaseObject().transform.localPosition);
                Vector3 scale = positionComponent.GetBaseObject().transform.localScale;
                positionComponent.SetXYAngle (EntityTransform.NormalizeAngle (positionComponent.GetBaseObject().transform.localEulerAngles.z));
                positionComponent.SetScale (scale.x, scale.y);
            }
        }
        
        /// <summary>
        /// Order matters here. Keyframes are first written at the old active frame; then the index
        /// changes, the composite's animation is paused on the new frame, and the parts' resulting
        /// transforms are pulled into the entities. Moving from frame 3 to 5 saves the edits at 3,
        /// whereas swapping the first two steps would write them into 5.
        /// </summary>
        public void SetActiveFrame(int index) {
            if (myMainMeshAnimator != null) {
                UpdateKeyframesForCompositeSequence ();
                myActiveFrameIndex = index;
                myMainMeshAnimator.getEntity ().getComponent<AnimationComponent> (AnimationComponent.index).SetPaused (true);
                myMainMeshAnimator.setFrame (index);
                CopyPartTransformsToEntities ();
            }
        }

        public void RefreshParts()
        {
            UpdateKeyframesForCompositeSequence();
        }

        /// <summary>
        /// Adds a sequence to the composite, either split into 8 camera slots of one empty frame
        /// each or as a single such sequence. It then gives the sequence a frame-0 keyframe per
        /// part from the current transforms and fires an event. In the split case the keyframes go
        /// to the outer sequence, not into the slots.
        /// </summary>
        public void AddSequence(string sequenceName, bool isSequenceWithCameras = true) {
            Str sequenceMame = Str.create(sequenceName);
            Sequence dummy;
            const int defaultNumberOfSequenceCameras = 8;
            if (isSequenceWithCameras)
            {
                dummy = new Sequence();
                dummy.myCameras = new ItemList<Sequence> (defaultNumberOfSequenceCameras);
                for (int i = 0; i < defaultNumberOfSequenceCameras; i++)
                {
                    dummy.myCameras.set (i, createDummySequence());
                }
                myMainMeshAnimator._sys_addSequence(sequenceMame, dummy);
                
            }
            else
            {
                dummy = createDummySequence();
                myMainMeshAnimator._sys_addSequence(sequenceMame, dummy);
            }
            
            IReadOnlyList<SequencePart> parts = myMainMeshAnimator.getParts();
            for (int i = 0; i < parts.Count; i++) {
                Str nameOfEntity = parts[i].mySequenceName;
                KeyFrameBuilder.AddKeyFrame(KeyFrameBuilder.CreateKeyFrame(nameOfEntity, GetPartEntity(nameOfEntity), 0), dummy);
            }
            
            GameContext.eventRouter.fireEvent(new EmptyEventC());
        }

        /// <summary>
        /// A sequence with one empty frame and nothing else set.
        /// </summary>
        private static Sequence createDummySequence()
        {
            Sequence dummy = new Sequence();
            dummy.myFrames = new Frame[1];

            var dummyFrame = new Frame ();
                    
            dummy.myFrames [0] = dummyFrame;
            return dummy;
        }

        /// <summary>
        /// Changes the part type of the single selected part; with none or several selected,
        /// nothing happens. The string must be a PartTypeEnum name, since Enum.Parse throws
        /// ArgumentException otherwise. A tech type gets alpha 0.5, and other types keep their
        /// alpha.
        /// </summary>
        public void SetSelectedPartType(Str partType) {
            if (mySelectedObjects.Count == 1) {
                EntityTransform positionComponent = mySelectedObjects[0].getComponent<EntityTransform>(EntityTransform.index);
                RendererComponent rendererComponent =
                        mySelectedObjects[0].getComponent<RendererComponent>(RendererComponent.index);
                positionComponent.GetBaseObject().PartType = (PartTypeEnum)Enum.Parse (typeof(PartTypeEnum), partType.String); 

                if (BaseObject.isTechPartType((PartTypeEnum)Enum.Parse (typeof(PartTypeEnum), partType.String))) {
                    rendererComponent.baseObject.setAlpha (0.5f);
                    rendererComponent.baseObject.updateShader ();
                }
            }
        }

        #endregion

        #region callbacks
        
        /// <summary>
        /// Clicks outside mesh animator editor mode, or with Alt or Control held, are ignored. A
        /// click that hits nothing, or a non-left click, clears the selection, and
        /// OnSelectionChanged runs only if something was selected.
        /// </summary>
        private void OnMouseClick(MouseClickEvent clickEvent) {
            if (!GameContext.isMeshAnimatorEditor()) {
                return;
            }

            if (GameContext.windowManager.isAnyAltPressed() || GameContext.windowManager.isAnyControlPressed()) {
                return;
            }

            if (GameContext.windowManager.isRaycastHitsEmpty() || !clickEvent.isLeftButtonClick) {
                ClearSelection(mySelectedObjects.Count != 0);
            }
            
        }
        
        /// <summary>
        /// Sorts higher z first: parts at 0.0002 and -0.0001 return -1, so the first stays ahead.
        /// Values that NIMathUtils.equal treats as equal return 0.
        /// </summary>
        private int compareByPartZOrder(Str first, Str second)
        {
            Core.Entity firstEntity = myParts[first];
            Core.Entity secondEntity = myParts[second];
            BaseObject firstPart = firstEntity.getComponent<EntityTransform>(EntityTransform.index).GetBaseObject();
            BaseObject secondPart = secondEntity.getComponent<EntityTransform>(EntityTransform.index).GetBaseObject();
            if (NIMathUtils.equal (firstPart.transform.localPosition.z, secondPart.transform.localPosition.z))
            {
                return 0;
            }

            return firstPart.transform.localPosition.z > secondPart.transform.localPosition.z ? -1 : 1;
        }

        #endregion
    }
}
