/*
 * Describes one key frame of a mesh animation for a named part and turns it into per-parameter
 * tweens. unSerialize and serialize move the frame number, part name, sequence, camera, commands
 * and tween parameters to and from JSON. process resolves the part from the parent and applies the
 * frame's sequence, camera and transform. It then pairs each tween parameter with the next key
 * frame of the same part that holds a parameter of the same name, and builds TweenParam objects
 * from each pair. Those objects are cached in myTweens and rebuilt only after _reset or
 * clearTweenParameters empties the list. runTween then hands the offset into each span to
 * KeyParameter.processTween.
 */
using System.Collections.Generic;
using Collections;
using ni.game.based;
using ni.serialization;
using ni.utils;
using ni.utils.math;
using ni.utils.str;

namespace ni.animation.mesh
{
    public class KeyFrame : KeyParameters
    {
        public Str myPartName;
        public int myFrame;
        public Str mySequence;
        /// <summary>
        /// Overwritten by unSerialize, which reads -1 when "camera" is absent; process treats -1 as
        /// leaving the part's camera unchanged.
        /// </summary>
        public int myCamera = 6;
        /// <summary>
        /// Cache filled by getPart. serialize reads its PartType, so it must be resolved before a
        /// frame with tween parameters is serialized.
        /// </summary>
        public BaseObject myPart;
        public ItemList<KeyFrameCommand> myCommands;
        /// <summary>
        /// Source parameters as loaded or added; myTweens holds the TweenParam objects that process
        /// builds from them.
        /// </summary>
        public List<KeyParameter> myTweenParameters;
        private List<TweenParam> myTweens;

        public List<TweenParam> getTweens() { return myTweens; }

        /// <summary>
        /// Interpolation of one parameter from this key frame to the matching key frame, with the
        /// span length counted in sequence frames.
        /// </summary>
        public class TweenParam
        {
            private readonly MeshAnimator ma;
            private readonly int frameStart;
            private readonly int frameFinish;
            private readonly int framesCount;
            private readonly KeyParameter startTweenParam;
            private readonly KeyParameter finishTweenParam;

            public TweenParam(MeshAnimator ma, int frameStart, int frameFinish, int framesCount, KeyParameter startTweenParam, KeyParameter finishTweenParam)
            {
                this.ma = ma;
                this.frameStart = frameStart;
	            this.frameFinish = frameFinish;
	            this.framesCount = framesCount;
                this.startTweenParam = startTweenParam;
                this.finishTweenParam = finishTweenParam;
            }

            /// <summary>
            /// Picks one of three cases for the given sequence frame and calls processTween on the
            /// start parameter; a frame outside the span that matches neither special case applies
            /// nothing.
            /// </summary>
            public bool runTween(int frame)
            {
                if (framesCount == 0) // special case - frame has stopping only
                {
                    // Applies the finish value with a count of 1. This happens when the end frame
                    // directly follows the start: start 10 and end 11 give calculateFrames 1, so
                    // framesCount is 1 - 1 = 0.
                    startTweenParam.processTween(ma, frameStart, 1, finishTweenParam, finishTweenParam);
                    return false;
                }
                // Hold tweens, which process builds when no end frame is found, have frameStart
                // equal to frameFinish and apply the start value only on that exact frame.
                if (frameStart == frameFinish && frame == frameStart)
                {
                    startTweenParam.processTween(ma, frameStart, framesCount, startTweenParam, startTweenParam);
                    return false;
                }

                // The span test is done by NIMathUtils.insideCircularSegment; the correction below
                // covers a frame that is numerically before frameStart.
                if (NIMathUtils.insideCircularSegment(frameStart, frameFinish, frame))
                {
                    int currentFrame = frame - frameStart;
                    // Wrapped case: start 90 and frame 5 in a 100-frame sequence give -85 + 100 = 15,
                    // the offset from the start after the wrap.
                    if (currentFrame < 0)
                        currentFrame += ma.SequenceFrameCount;

                    startTweenParam.processTween(ma, currentFrame, framesCount, startTweenParam, finishTweenParam);
                    return false;
                }
                return false;
            }
        }

        /// <summary>
        /// Camera defaults to -1 and frame to 0 when absent. If "tweens" is missing,
        /// myTweenParameters keeps its prior value. Otherwise a new list is filled by passing each
        /// array item, together with the list, to KeyParameter.unSerialize.
        /// </summary>
        public override void unSerialize(JsonSerializer serializer)
        {
            myPartName = serializer.getStr("partName");
            mySequence = serializer.getStr("sequence");
            myFrame = serializer.getInt("frame", 0);
            myCamera = serializer.getInt("camera", -1);
            base.unSerialize(serializer);

            myCommands = KeyFrameCommand.loadCommandsFromJson(serializer, "commands");
            JsonSerializer.Array tweenParamsJson = serializer.getJsonSerializerArray("tweens");
            if (tweenParamsJson != null)
            {
                myTweenParameters = new List<KeyParameter>();
                for (int i = 0; i < tweenParamsJson.size(); i++)
                    KeyParameter.unSerialize(myTweenParameters, tweenParamsJson.getItem(i));
            }
        }

        /// <summary>
        /// Leaves myTweens alone, so a list that is already built ignores the new parameter until
        /// _reset or clearTweenParameters empties it.
        /// </summary>
        public void addTweenParameters(KeyParameter keyParameter)
        {
            if (myTweenParameters == null)
                myTweenParameters = new List<KeyParameter>();
            myTweenParameters.Add(keyParameter);
        }

        /// <summary>
        /// Also empties myTweens, so the next process call rebuilds from the now empty parameter
        /// list.
        /// </summary>
        public void clearTweenParameters()
        {
            if (myTweenParameters != null)
                myTweenParameters.Clear();
            _reset();
        }

        /// <summary>
        /// Sets SuppressZ only on transform parameters and leaves the others untouched. Built
        /// TweenParam entries reference these same objects as their start parameters.
        /// </summary>
        public void removeZKeyParameter()
        {
            if (myTweenParameters != null)
            {
                for (int i = 0; i < myTweenParameters.Count; i++)
                {
                    KeyParameter.TransformParameter transformParameter = myTweenParameters[i] as KeyParameter.TransformParameter;
                    if (transformParameter != null)
                        transformParameter.SuppressZ = true;
                }
            }
        }

        /// <summary>
        /// Same as removeZKeyParameter, but it sets SuppressY.
        /// </summary>
        public void removeYKeyParameter()
        {
            if (myTweenParameters != null)
            {
                for (int i = 0; i < myTweenParameters.Count; i++)
                {
                    KeyParameter.TransformParameter transformParameter = myTweenParameters[i] as KeyParameter.TransformParameter;
                    if (transformParameter != null)
                        transformParameter.SuppressY = true;
                }
            }
        }

        /// <summary>
        /// Clears the list but keeps the instance, so process sees a count of 0 and rebuilds on its
        /// next call.
        /// </summary>
        public void _reset()
        {
            if (myTweens != null)
                myTweens.Clear();
        }

        /// <summary>
        /// frame, partName and camera are always written, while sequence and tweens are written
        /// only when non-empty. Commands go through saveCommandsFromJson, which skips a null or
        /// empty list.
        /// </summary>
        public override void serialize(JsonSerializer serializer)
        {
            serializer.add("frame", myFrame);
            serializer.add("partName", myPartName);
            if (!Str.isNullOrEmpty(mySequence))
                serializer.add("sequence", mySequence);
            serializer.add("camera", myCamera);
            base.serialize(serializer);

            if (myTweenParameters != null && myTweenParameters.Count > 0)
            {
                JsonSerializer.Array parametersJson = serializer.addArray("tweens");
                for (int i = 0; i < myTweenParameters.Count; i++)
                {
                    KeyParameter parameter = myTweenParameters[i];
                    // For a part whose type BaseObject.isTechPartType accepts, only
                    // TransformParameter entries are saved; for other parts every parameter is
                    // saved.
                    if (!BaseObject.isTechPartType(myPart.PartType) || parameter is KeyParameter.TransformParameter)
                        parameter.serialize(parametersJson);
                }
            }

            KeyFrameCommand.saveCommandsFromJson(serializer, "commands", myCommands);
        }
        
        /// <summary>
        /// Returns the first parameter in keyFrame's list whose getName() equals key, or null when
        /// the list is null or has no match.
        /// </summary>
        private KeyParameter _findEndKeyParameter(KeyFrame keyFrame, Str key)
        {
            List<KeyParameter> keyFrameParams = keyFrame.myTweenParameters;
            if (keyFrameParams != null)
            {
                for (int i = 0; i < keyFrameParams.Count; i++)
                {
                    KeyParameter param = keyFrameParams[i];
                    if (param.getName() == key)
                        return param;
                }
            }
            return null;
        }

        /// <summary>
        /// Searches from just after keyFrameIndex to the end, then wraps to the start, for a key
        /// frame of the same part that holds a parameter named key. With five frames and index 3,
        /// the order is 4, 0, 1, 2, and index 3 itself is never checked. Returns null when nothing
        /// matches.
        /// </summary>
        private KeyFrame _findEndKeyFrame(ItemList<KeyFrame> keyFrames, KeyFrame keyFrame, int keyFrameIndex, Str key, out KeyParameter param)
        {
            param = null;
            for (int i = keyFrameIndex + 1; i < keyFrames.Count(); i++)
            {
                KeyFrame frame = keyFrames.Get(i);
                if (keyFrame.myPartName == frame.myPartName)
                {
                    param = _findEndKeyParameter(frame, key);
                    if (param != null)
                        return frame;
                }
            }
            for (int i = 0; i < keyFrameIndex; i++)
            {
                KeyFrame frame = keyFrames.Get(i);
                if (keyFrame.myPartName == frame.myPartName)
                {
                    param = _findEndKeyParameter(frame, key);
                    if (param != null)
                        return frame;
                }
            }
            return null;
        }

        /// <summary>
        /// Returns null when the part is not a MeshAnimator. Otherwise it returns myTweens, which
        /// stays null if this frame has never had tween parameters.
        /// </summary>
        public List<TweenParam> process(MeshAnimator parent, ItemList<KeyFrame> keyFrames, KeyFrame keyFrame, int keyFrameIndex, bool isGameplayTime)
        {
            MeshAnimator part = getPart(parent) as MeshAnimator;
            if (part == null)
            {
                return null;
            }

            // применяем свойства ключевого кадра (sequence, camera, transform)
            Str sequenceName = keyFrame.mySequence;
            if (!Str.isNullOrEmpty(sequenceName))
            {
                int seqIndex = part.getSequenceIndex(sequenceName);
                // Switches only when the sequence exists on the part and is not already current,
                // so repeated process calls on the same frame do not force a restart.
                if (seqIndex != -1 && part.getCurrentSequenceIndex() != seqIndex)
                {
                    part.setSequence(sequenceName, SequenceSwitchType.Force);
                }
            }
            int camera = keyFrame.myCamera;
            // A camera index of -1 leaves the part's camera as it is.
            if (camera != -1 && part.getCameraIndex() != camera)
            {
                part.setCameraIndex(camera);
            }
            applyTransform(part);
            // парсим список параметров анимации, которые хранятся в myTweenParameters
            if (myTweenParameters != null)
            {
                // Built once; later calls reuse the cached list until _reset empties it.
                if (myTweens == null || myTweens.Count == 0)
                {
                    if (myTweens == null)
                        myTweens = new List<TweenParam>();

                    int parametersCount = myTweenParameters.Count;

                    for (int i = 0; i < parametersCount; ++i)
                    {
                        KeyParameter keyParameter = myTweenParameters[i];
                        KeyParameter keyParameter2;
                        KeyFrame endFrame = _findEndKeyFrame(keyFrames, keyFrame, keyFrameIndex, keyParameter.getName(), out keyParameter2);
                        int startFrameIndex = keyFrame.myFrame;
                        // A real tween needs a matching end frame at a different frame number. The
                        // count passed is the span minus one: frames 10 to 30 give calculateFrames
                        // 20 and a framesCount of 19.
                        if (endFrame != null && keyParameter2 != null && startFrameIndex != endFrame.myFrame)
                        {
                            int frames = calculateFrames(part, myFrame, endFrame.myFrame);
                            TweenParam tweenParam = new TweenParam(part, startFrameIndex, endFrame.myFrame, frames - 1, keyParameter, keyParameter2);
                            myTweens.Add(tweenParam);
                        }
                        else
                        {
                            // Otherwise the tween is a hold: start and finish frames are equal,
                            // the same parameter sits at both ends, and the count is 1.
                            endFrame = keyFrame;
                            TweenParam tweenParam = new TweenParam(part, startFrameIndex, endFrame.myFrame, 1, keyParameter, keyParameter);
                            myTweens.Add(tweenParam);
                        }
                    }
                }
            }
            return myTweens;
        }

        /// <summary>
        /// Counts the frames from startFrame to finishFrame and wraps past the sequence end when
        /// finish is smaller. With 100 sequence frames, start 90 and finish 5 give 100 - 90 + 5 =
        /// 15, and start 10 and finish 30 give 20.
        /// </summary>
        private int calculateFrames(MeshAnimator parent, int startFrame, int finishFrame)
        {
            if (finishFrame < startFrame)
            {
                return parent.SequenceFrameCount - startFrame + finishFrame;
            }
            return finishFrame - startFrame;
        }

        /// <summary>
        /// Looks the part up by myPartName once and caches it; a null result is not cached, so the
        /// lookup repeats on the next call.
        /// </summary>
        public BaseObject getPart(BaseObject parent)
        {
            if (myPart == null)
                myPart = parent.getPart(myPartName);
            return myPart;
        }
        
    }
}
