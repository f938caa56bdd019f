/*
 * Imports animation sources from a resources folder's Animation directory into AtlasDocument
 * objects, saves each one as "<name>MA.txt", and then rewrites the folder's meshAnimator index.
 * Supported sources are Lua texture descriptions, tpsheet text, JSON sprite atlases or spine
 * files, and AML XML. JSON frame names are split into object, sequence and camera. Missing cameras
 * are filled by mirroring or copying, and marker suffixes route frames into composite parts. State
 * lives in static collections: import fills the per-run ones, BuildComposites reads them, then the
 * atlases are saved and the queued index jobs run. ExportEverything loads the config registries
 * first, because import and composite building read them.
 */
namespace App {
    public static class AnimatorExporter {
        /// <summary>
        /// Prefix of the Lua line that opens a sequence. ParseLuaSequence takes the sequence name
        /// from between this prefix and the line's last three characters.
        /// </summary>
        private const string BEGIN_SEQUENCE = "texinfo = createTextureInfoEx('";
        /// <summary>
        /// A trimmed Lua line starting with this closes the current sequence and carries its fps
        /// after FRAMES.
        /// </summary>
        private const string BEGIN_SEQUENCE_INFO = "addTextureInfoExNodes(texinfo";
        private const string FRAMES = "frames, ";
        /// <summary>
        /// Fallback sequence name. Parts without the current sequence play it instead, and shadow,
        /// bounds or hotzone sequences left empty after their marker is stripped are renamed to it.
        /// </summary>
        private static readonly ni.utils.str.Str str_sysSequenceName = ni.utils.str.Str.create("system_all");
        /// <summary>
        /// Shared by SanitizeName and cleared on each call, so SanitizeName calls must not overlap.
        /// </summary>
        private static readonly System.Text.StringBuilder myStringBuilder = new System.Text.StringBuilder();
        /// <summary>
        /// Parallel to animatorSerializerList: index i pairs a composite's name with the atlas it
        /// was first registered from. RegisterComposite adds each name once, and BuildComposites
        /// walks both lists by index.
        /// </summary>
        private static readonly System.Collections.Generic.List<ni.utils.str.Str> animatorNameList = new System.Collections.Generic.List<ni.utils.str.Str>();
        /// <summary>
        /// Maps an object name to the atlas where it appeared with a regular sequence.
        /// BuildComposites adds the composed object to this atlas in preference to the one in
        /// animatorSerializerList.
        /// </summary>
        private static readonly global::Collections.HashMap<string, AtlasDocument> animatorSerializerMap = new global::Collections.HashMap<string, AtlasDocument>(false, "");
        /// <summary>
        /// Each imported atlas and the MA.txt path it is saved to once the composites are built.
        /// </summary>
        private static readonly global::Collections.HashMap<AtlasDocument, string> mapToWrite = new global::Collections.HashMap<AtlasDocument, string>(false, "");
        private static readonly System.Collections.Generic.List<AtlasDocument> animatorSerializerList = new System.Collections.Generic.List<AtlasDocument>();
        /// <summary>
        /// Maps a composite base name to the parts the Extract*Part methods gathered for it during
        /// JSON import.
        /// </summary>
        private static readonly System.Collections.Generic.Dictionary<ni.utils.str.Str, AnimatorExporter.CompositeGroup> compositesMap = new System.Collections.Generic.Dictionary<ni.utils.str.Str, AnimatorExporter.CompositeGroup>();
        /// <summary>
        /// Every AnimationObject created by JSON import, keyed by its final name including any
        /// $suffix. BuildComposites adds $base entries and replaces composite names with the
        /// composed objects.
        /// </summary>
        private static readonly System.Collections.Generic.Dictionary<ni.utils.str.Str, AnimationObject> objectsMap = new System.Collections.Generic.Dictionary<ni.utils.str.Str, AnimationObject>();
        /// <summary>
        /// Lookup for MirrorCameraIndex with 8 cameras. Entry i names the camera whose flipped
        /// frames fill camera i, and -1 means camera i is not filled by mirroring. Camera 0 takes
        /// camera 4's frames, while camera 2 is left for the neighbour copy passes. The 16- and
        /// 24-camera tables follow the same rule.
        /// </summary>
        private static readonly int[] mirrorCamera8 = new int[]{4, 3, -1, 1, 0, 7, -1, 5};
        private static readonly int[] mirrorCamera16 = new int[]{8, 7, 6, 5, -1, 3, 2, 1, 0, 15, 14, 13, -1, 11, 10, 9};
        private static readonly int[] mirrorCamera24 = new int[]{12, 11, 10, 9, 8, 7, -1, 5, 4, 3, 2, 1, 0, 23, 22, 21, 20, 19, -1, 17, 16, 15, 14, 13};
        /// <summary>
        /// Stack of AML parent nodes. ImportAml pushes each animation and ParseAmlPoints pushes an
        /// image before nested parts are parsed, so Peek yields the node whose pivot and offset the
        /// points are relative to. Its bound is the largest uint.
        /// </summary>
        private static readonly global::Collections.BoundedList<ni.serialization.JsonSerializer> myNodesStack = new global::Collections.BoundedList<ni.serialization.JsonSerializer>(4294967295u);
        /// <summary>
        /// Queued MeshJob.RunMeshJob calls, one per imported locale folder. They run after all
        /// atlases are saved because the index they write reads the saved MA.txt files.
        /// </summary>
        private static readonly System.Collections.Generic.List<global::App.Processing.ActionHandler> PrepareMeshAnimatorTxtDelegate = new System.Collections.Generic.List<global::App.Processing.ActionHandler>();
        private static readonly ni.utils.str.Str strConfigMeshAnimatorMapping = ni.utils.str.Str.create("Config/meshAnimatorMapping");
        /// <summary>
        /// From Config/sequenceRevert: animator name to the sequence names that get a reversed copy
        /// in BuildComposites.
        /// </summary>
        private static readonly System.Collections.Generic.Dictionary<ni.utils.str.Str, System.Collections.Generic.List<ni.utils.str.Str>> SEQ_REVERT_REGISTRY = new System.Collections.Generic.Dictionary<ni.utils.str.Str, System.Collections.Generic.List<ni.utils.str.Str>>();
        /// <summary>
        /// From the mapping config: source animator name to the mappings that clone its composed
        /// object under another name.
        /// </summary>
        private static readonly System.Collections.Generic.Dictionary<ni.utils.str.Str, System.Collections.Generic.List<ni.animation.AnimatorMappingDataHolder>> MAPPING_REGISTRY = new System.Collections.Generic.Dictionary<ni.utils.str.Str, System.Collections.Generic.List<ni.animation.AnimatorMappingDataHolder>>();
        /// <summary>
        /// Maps a mapping target name back to its source name. ImportJsonFrame uses it to drop a
        /// mapping whose target already exists as an object in an atlas.
        /// </summary>
        private static readonly System.Collections.Generic.Dictionary<ni.utils.str.Str, ni.utils.str.Str> MAPPING_TARGET_NAMES = new System.Collections.Generic.Dictionary<ni.utils.str.Str, ni.utils.str.Str>();
        /// <summary>
        /// Sequence name prefixes from Config/sequenceDictionary. CheckSequenceName logs names that
        /// start with none of them.
        /// </summary>
        private static readonly global::Collections.ItemList<string> SEQUENCE_DICTIONARY = new global::Collections.ItemList<string>(8);

        /// <summary>
        /// Returns the number after key, up to the first comma, the first space or the line's end,
        /// divided by divider. For "dx=12.5, dy=3" with key "dx=" and divider 100, the text is
        /// "12.5" and the result is 0.125.
        /// </summary>
        private static float ParseLuaValue(string line, string key, float divider = 1f) {
            int valueStart = line.IndexOf(key, System.StringComparison.Ordinal) + key.Length;
            int valueEnd = line.IndexOf(",", valueStart, System.StringComparison.Ordinal);
            int spaceIndex = line.IndexOf(" ", valueStart, System.StringComparison.Ordinal);

            // A space before the comma, or a space with no comma at all, ends the value at the
            // space.
            if (spaceIndex != -1 && (valueEnd == -1 || valueEnd > spaceIndex)) {
                valueEnd = spaceIndex;
            }

            if (valueEnd == -1) {
                valueEnd = line.Length;
            }

            return ni.utils.math.NIMathUtils.ParseToFloat(line.Substring(valueStart, valueEnd - valueStart)) / divider;
        }

        /// <summary>
        /// Reads one sequence starting at its header line. Each later line containing "u=" becomes
        /// a frame, and the closing line sets fps and ends the sequence. Returns the closing line's
        /// index so the caller resumes after it.
        /// </summary>
        private static int ParseLuaSequence(ni.serialization.JsonSerializer.Array sequences, string[] lines, int startLine) {
            string line = lines[startLine];
            // The header line is used untrimmed, so the prefix must start at column 0. For
            // "texinfo = createTextureInfoEx('walk');" the last three characters "');" are
            // dropped, leaving "walk".
            string sequenceName = line.Substring(BEGIN_SEQUENCE.Length, line.Length - BEGIN_SEQUENCE.Length - 3);
            ni.serialization.JsonSerializer sequence = sequences.addItem();
            sequence.add("name", sequenceName);
            ni.serialization.JsonSerializer.Array frames = sequence.addArray("frames", null);

            for (int lineIndex = startLine + 1; lineIndex < lines.Length; lineIndex++) {
                line = lines[lineIndex].Trim();

                if (line.StartsWith(BEGIN_SEQUENCE_INFO)) {
                    // Fps is the text between FRAMES and the first closing parenthesis, parsed as
                    // an int.
                    int fpsStart = line.IndexOf(FRAMES, System.StringComparison.Ordinal) + FRAMES.Length;
                    int fpsEnd = line.IndexOf(")", System.StringComparison.Ordinal);
                    int fps = ni.utils.math.NIMathUtils.ParseToInt(line.Substring(fpsStart, fpsEnd - fpsStart));
                    sequence.add("fps", fps);
                    return lineIndex;
                } else if (line.Contains("u=")) {
                    ni.serialization.JsonSerializer frame = frames.addItem();
                    // Offsets and sizes are divided by 100, turning pixels into units; texture
                    // coordinates and crop sizes are kept as they are.
                    frame.add("px", ParseLuaValue(line, "dx=", 100f));
                    frame.add("py", ParseLuaValue(line, "dy=", 100f));
                    frame.add("w", ParseLuaValue(line, "w=", 100f));
                    frame.add("h", ParseLuaValue(line, "h=", 100f));
                    frame.add("u", ParseLuaValue(line, "u=", 1f));
                    frame.add("v", ParseLuaValue(line, "v=", 1f));
                    frame.add("cu", ParseLuaValue(line, "cu=", 1f));
                    frame.add("cv", ParseLuaValue(line, "cv=", 1f));
                }
            }

            return startLine + 1;
        }

        /// <summary>
        /// Builds a mesh atlas holding one object named after the animator, fills its sequences
        /// from the Lua file and queues the atlas for saving.
        /// </summary>
        private static void ImportLuaAtlas(string filePath, ni.utils.str.Str animatorName, string outputPath, string atlasPath) {
            AtlasDocument atlas = new AtlasDocument(animatorName, atlasPath, ni.leveleditor.AnimatorType.meshAnimator);
            AnimationObject animationObject = new AnimationObject(animatorName, "object", false, true);
            atlas.AddObject(animationObject);
            global::Animation2.TextFileWriter reader = new global::Animation2.TextFileWriter(filePath, System.Text.Encoding.UTF8);
            string[] lines = reader.ReadAll().Split('\n');

            // A header line moves the index to the sequence's closing line, and the loop's
            // increment then steps past it.
            for (int lineIndex = 0; lineIndex < lines.Length; lineIndex++) {
                if (lines[lineIndex].Trim().StartsWith(BEGIN_SEQUENCE)) {
                    lineIndex = ParseLuaSequence(animationObject.SequenceArray, lines, lineIndex);
                }
            }

            mapToWrite.Put(atlas, outputPath);
        }

        /// <summary>
        /// Builds a mesh atlas with one object from a tpsheet text file. Each sprite line adds a
        /// frame to the sequence named after its folder, and the size line scales the texture
        /// coordinates.
        /// </summary>
        private static void ImportTpSheet(string filePath, ni.utils.str.Str animatorName, string outputPath, string atlasPath) {
            AtlasDocument atlas = new AtlasDocument(animatorName, atlasPath, ni.leveleditor.AnimatorType.meshAnimator);
            AnimationObject animationObject = new AnimationObject(animatorName, "object", false, true);
            atlas.AddObject(animationObject);
            global::Animation2.TextFileWriter reader = new global::Animation2.TextFileWriter(filePath, System.Text.Encoding.ASCII);
            string[] lines = reader.ReadAll().Split('\n');
            System.Collections.Generic.Dictionary<string, ni.serialization.JsonSerializer.Array> sequenceFrames = new System.Collections.Generic.Dictionary<string, ni.serialization.JsonSerializer.Array>();
            // Both stay 1 until a size line is read, so sprite lines before it get texture
            // coordinates in pixels rather than fractions of the atlas.
            float atlasWidth = 1;
            float atlasHeight = 1;

            for (int lineIndex = 0; lineIndex < lines.Length; ++lineIndex) {
                string line = lines[lineIndex].Trim();

                // Sprite lines are recognised by this text. The first space-separated column holds
                // the path and rectangle fields separated by semicolons, and the second column
                // holds the pivot.
                if (line.Contains("0;0;0;0")) {
                    string[] columns = line.Split(' ');
                    // The sequence is the folder that holds the sprite. For a first column
                    // "hero/walk/0001;10;20;64;32", the last slash precedes "0001" and the one
                    // before it follows "hero", so the name is "walk".
                    int lastSlash = columns[0].LastIndexOf("/", System.StringComparison.Ordinal);
                    int nameStart = columns[0].Substring(0, lastSlash).LastIndexOf("/", System.StringComparison.Ordinal) + 1;
                    string sequenceName = columns[0].Substring(nameStart, lastSlash - nameStart);
                    ni.serialization.JsonSerializer.Array frames;

                    // Frames from one folder collect in a single sequence, created on first sight
                    // with a fixed 30 fps.
                    if (sequenceFrames.ContainsKey(sequenceName)) {
                        frames = sequenceFrames[sequenceName];
                    } else {
                        ni.serialization.JsonSerializer sequence = animationObject.SequenceArray.addItem();
                        sequence.add("name", sequenceName);
                        sequence.add("fps", 30);
                        frames = sequence.addArray("frames", null);
                        sequenceFrames[sequenceName] = frames;
                    }

                    string[] pivot = columns[1].Split(';');
                    // Field 0 is the path; fields 1 to 4 are x, y, width and height in pixels.
                    string[] rect = columns[0].Split(';');
                    ni.serialization.JsonSerializer frame = frames.addItem();
                    frame.add("px", ni.utils.math.NIMathUtils.ParseToFloat(pivot[0]));
                    frame.add("py", ni.utils.math.NIMathUtils.ParseToFloat(pivot[1]));
                    // Width and height become units by dividing by 100. u, v and the crop sizes
                    // are pixel values divided by the atlas size, and v is not flipped.
                    frame.add("w", ni.utils.math.NIMathUtils.ParseToFloat(rect[3]) / 100f);
                    frame.add("h", ni.utils.math.NIMathUtils.ParseToFloat(rect[4]) / 100f);
                    frame.add("u", ni.utils.math.NIMathUtils.ParseToFloat(rect[1]) / atlasWidth);
                    frame.add("v", ni.utils.math.NIMathUtils.ParseToFloat(rect[2]) / atlasHeight);
                    frame.add("cu", ni.utils.math.NIMathUtils.ParseToFloat(rect[3]) / atlasWidth);
                    frame.add("cv", ni.utils.math.NIMathUtils.ParseToFloat(rect[4]) / atlasHeight);
                } else if (line.Contains(":size=")) {
                    // Expects the line to start with ":size="; ":size=1024x512" gives a width of
                    // 1024 and a height of 512.
                    var parts = line.Substring(":size=".Length).Trim().Split('x');
                    atlasWidth = ni.utils.math.NIMathUtils.ParseToFloat(parts[0]);
                    atlasHeight = ni.utils.math.NIMathUtils.ParseToFloat(parts[1]);
                }
            }

            mapToWrite.Put(atlas, outputPath);
        }

        /// <summary>
        /// Returns the group stored under name, adding an empty one first when the name is new.
        /// </summary>
        private static AnimatorExporter.CompositeGroup GetOrCreateComposite(System.Collections.Generic.Dictionary<ni.utils.str.Str, AnimatorExporter.CompositeGroup> composites, ni.utils.str.Str name) {
            AnimatorExporter.CompositeGroup composite;
            composites.TryGetValue(name, out composite);

            if (composite == null) {
                composite = new AnimatorExporter.CompositeGroup();
                composites.Add(name, composite);
            }

            return composite;
        }

        /// <summary>
        /// Finds the first depth marker in name, checking "Up", then "Fup", then "Down", and
        /// returns its index with the part type and z offset it implies. Without a marker it
        /// returns -1, z 0 and a normal type. "Up" and "Down" scale 0.0001 by one more than the
        /// integer readIntPostfix reads after the marker. If it reads 2 after "Up", z is -0.0003; a
        /// "Down" reading 0 gives 0.0001. "Fup" always gives -0.0001.
        /// </summary>
        private static int DetectDepthSuffix(string name, out ni.game.based.PartTypeEnum partType, out float z) {
            int sub_index = name.IndexOf("Up", System.StringComparison.Ordinal);

            if (sub_index != -1) {
                z = -0.0001f * (ni.utils.str.StringUtils.readIntPostfix(name, sub_index + 2) + 1);
                partType = ni.game.based.PartTypeEnum.up;
                return sub_index;
            }

            sub_index = name.IndexOf("Fup", System.StringComparison.Ordinal);

            if (sub_index != -1) {
                z = -0.0001f;
                partType = ni.game.based.PartTypeEnum.fup;
                return sub_index;
            }

            sub_index = name.IndexOf("Down", System.StringComparison.Ordinal);

            if (sub_index != -1) {
                z = 0.0001f * (ni.utils.str.StringUtils.readIntPostfix(name, sub_index + 4) + 1);
                partType = ni.game.based.PartTypeEnum.normal;
                return sub_index;
            }

            z = 0;
            partType = ni.game.based.PartTypeEnum.normal;
            return sub_index;
        }

        /// <summary>
        /// Keeps letters, digits, underscore, slash, hyphen, space and dot, and drops every other
        /// character, so "hero#1!" becomes "hero1".
        /// </summary>
        private static string SanitizeName(string name) {
            myStringBuilder.Clear();

            for (int charIndex = 0; charIndex < name.Length; charIndex++) {
                char character = name[charIndex];

                if (char.IsLetter(character) || char.IsDigit(character) || character == '_' || character == '/' || character == '-' || character == ' ' || character == '.') {
                    myStringBuilder.Append(character);
                }
            }

            return myStringBuilder.ToString();
        }

        /// <summary>
        /// Reads every frame of a JSON atlas into objects and sequences, then completes each camera
        /// set. Sequences read from the file are marked original. Empty cameras are first filled
        /// with mirrored frames, and the rest by copying neighbouring cameras until no slot is
        /// empty.
        /// </summary>
        private static void ImportJsonAtlas(ni.serialization.JsonSerializer atlasJson, AtlasDocument atlas) {
            var meta = atlasJson.getObject("meta");
            var size = meta.getObject("size");
            float width = size.getInt("w", 0);
            float height = size.getInt("h", 0);
            // A size that is not a multiple of 4 is only reported through the debug logger; the
            // import continues.
            int wmods = size.getInt("w", 0) % 4;
            int hmods = size.getInt("h", 0) % 4;
            string atlasImageName = meta.getString("image", "");

            if (wmods != 0 || hmods != 0) {
                GameContext.GetLogger(LogLevel.debug)?.Log("red", atlasImageName + " атлас имеет неэффективные размеры " + width.ToString() + "x" + height.ToString());
            }

            ni.serialization.JsonSerializer.Array frames = atlasJson.getJsonSerializerArray("frames");

            if (frames != null) {
                // Keyed by object name plus base sequence name. Holds the per-camera sequences
                // that ImportJsonFrame sorts into slots.
                global::Collections.HashMap<string, AnimatorExporter.SequenceSet> sequenceSets = new global::Collections.HashMap<string, AnimatorExporter.SequenceSet>(false, "");
                // Keyed by object name plus full sequence name, so repeated frames of one sequence
                // land in the same AnimationSequence.
                System.Collections.Generic.Dictionary<string, AnimationSequence> sequences = new System.Collections.Generic.Dictionary<string, AnimationSequence>();
                System.Collections.IEnumerator enumerator;

                for (int frameIndex = 0; frameIndex < frames.size(); frameIndex++) {
                    ImportJsonFrame(frames.getItem(frameIndex), atlas, atlasJson, sequenceSets, sequences);
                }

                enumerator = sequenceSets.GetEnumerator();

                while (enumerator.MoveNext()) {
                    var entry = enumerator.Current as global::Collections.HashMap<string, AnimatorExporter.SequenceSet>.Entry;
                    int filledCount = 0;
                    global::Collections.ItemList<AnimationSequence> sequenceData = entry.Value.SequenceData;
                    int cameraCount;

                    // Counts filled slots and marks each sequence read from the atlas as original
                    // before any mirrored or copied ones are added.
                    for (int camera = 0; camera < sequenceData.GetCount(); camera++) {
                        if (sequenceData.get(camera) != null) {
                            filledCount++;
                            sequenceData.get(camera).IsOriginalSequence = true;
                        }
                    }

                    // The slot count the set is completed to: 5 slots round up to 8, 12 to 16, and
                    // anything above 16 to 24.
                    cameraCount = RoundUpCameraCount(sequenceData.GetCount());

                    // Mirroring runs only when some slot is empty. Each empty camera takes the
                    // flipped frames of the camera MirrorCameraIndex names; a -1 or an empty
                    // source leaves it for the copy passes.
                    if (filledCount < cameraCount) {
                        for (int camera = 0; camera < cameraCount; camera++) {
                            if (sequenceData.get(camera) == null) {
                                int mirrorCamera = MirrorCameraIndex(camera, cameraCount);

                                if (mirrorCamera != -1) {
                                    MirrorSequenceFrames(entry.Value, sequenceData, mirrorCamera, camera);
                                }
                            }
                        }
                    }

                    // Sets the slots between the current count and cameraCount to null so the fill
                    // loop below sees them.
                    for (int camera = sequenceData.GetCount(); camera < cameraCount; camera++) {
                        sequenceData.set(camera, null);
                    }

                    // Repeats passes until no slot is empty. Each pass copies the last camera into
                    // an empty first slot or the reverse, then fills gaps forward from the left
                    // neighbour and backward from the right. Skipping the slot after each fill
                    // means a fresh copy is not the source for its neighbour in that direction.
                    // With 8 cameras and only camera 0 filled, pass one fills 7, 1 and 6, pass two
                    // fills 2 and 5, and pass three fills 3 and 4.
                    while (true) {
                        int emptyCount = 0;
                        AnimationSequence lastSequence = null;
                        AnimationSequence firstCamera;
                        AnimationSequence lastCamera;

                        for (int camera = 0; camera < sequenceData.GetCount(); camera++) {
                            if (sequenceData.get(camera) == null) {
                                emptyCount++;
                            } else {
                                lastSequence = sequenceData.get(camera);
                            }
                        }

                        if (emptyCount == 0) {
                            break;
                        }

                        // A set that needs copied cameras marks its owning object enabled.
                        lastSequence.Owner.IsEnabled = true;

                        firstCamera = sequenceData.get(0);
                        lastCamera = sequenceData.get(sequenceData.GetCount() - 1);

                        // The first and last cameras count as neighbours: whichever end is empty
                        // copies the other.
                        if (firstCamera == null && lastCamera != null) {
                            CopySequenceFrames(entry.Value, sequenceData, sequenceData.GetCount() - 1, 0);
                        } else if (firstCamera != null && lastCamera == null) {
                            CopySequenceFrames(entry.Value, sequenceData, 0, sequenceData.GetCount() - 1);
                        }

                        // Forward pass: an empty slot copies its left neighbour and the extra
                        // increment skips the next slot. When the source is empty,
                        // CopySequenceFrames does nothing and the slot waits for a later pass.
                        for (int camera = 1; camera < sequenceData.GetCount(); ++camera) {
                            if (sequenceData.get(camera) == null) {
                                CopySequenceFrames(entry.Value, sequenceData, camera - 1, camera);
                                ++camera;
                            }
                        }

                        // Backward pass: an empty slot copies its right neighbour and the extra
                        // decrement skips the next slot.
                        for (int camera = sequenceData.GetCount() - 2; camera >= 0; camera--) {
                            if (sequenceData.get(camera) == null) {
                                CopySequenceFrames(entry.Value, sequenceData, camera + 1, camera);
                                --camera;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Splits a frame path into its category, which is the first segment, and the remaining
        /// name parts: object, sequence, then optional camera and frame segments. A single
        /// remaining segment is split on underscores, so "units/hero_walk" gives hero, walk and an
        /// empty third part. "units/hero" gives hero and idle0. A path with no slash leaves no name
        /// parts and returns false.
        /// </summary>
        private static bool SplitFrameName(string fileName, out string[] nameParts, out string category) {
            nameParts = fileName.Split('/');
            category = nameParts[0];

            string[] rest = new string[nameParts.Length - 1];

            for (int partIndex = 0; partIndex < rest.Length; partIndex++) {
                rest[partIndex] = nameParts[partIndex + 1];
            }

            nameParts = rest;

            if (nameParts.Length == 1) {
                nameParts = nameParts[0].Split('_');

                if (nameParts.Length == 2) {
                    rest = new string[] { nameParts[0], nameParts[1], string.Empty };
                    nameParts = rest;
                }
            }

            if (nameParts.Length < 2) {
                if (nameParts.Length == 1) {
                    nameParts = new string[] { nameParts[0], "idle0" };
                } else {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Sanitizes the object and sequence parts in place and warns when either one changed;
        /// later parts are left as they are.
        /// </summary>
        private static void SanitizeNames(string[] nameParts) {
            string sanitized = SanitizeName(nameParts[0]);

            if (nameParts[0] != sanitized) {
                UnityEngine.Debug.LogWarning("Имя объекта было изменено: " + nameParts[0] + " --> " + sanitized + "\n");
            }

            nameParts[0] = sanitized;

            sanitized = SanitizeName(nameParts[1]);

            if (nameParts[1] != sanitized) {
                UnityEngine.Debug.LogWarning("Сиквенс объекта был изменен: " + nameParts[1] + " --> " + sanitized + "\n");
            }

            nameParts[1] = sanitized;
        }

        /// <summary>
        /// If the object name carries a depth marker, the text before the marker becomes a
        /// composite base and the object is renamed to base + "$" + the lower-cased marker. For
        /// example, "heroUp1" with sequence "walk" registers composite "hero" and adds part
        /// "hero$up1" for "walk".
        /// </summary>
        private static void ExtractNameDepthPart(ref ni.utils.str.Str objectName, ref ni.utils.str.Str sequenceName, AtlasDocument atlas) {
            ni.game.based.PartTypeEnum partType;
            float z;
            int suffixIndex;

            suffixIndex = DetectDepthSuffix(objectName.String, out partType, out z);

            if (suffixIndex != -1) {
                var baseName = ni.utils.str.Str.create(objectName.String.Substring(0, suffixIndex));
                string suffix = objectName.String.Substring(suffixIndex);
                RegisterComposite(baseName, atlas);
                var composite = GetOrCreateComposite(compositesMap, baseName);
                objectName = ni.utils.str.Str.create(baseName.String + "$" + suffix.ToLower());
                composite.AddPart(objectName, sequenceName, partType, z);
            }
        }

        /// <summary>
        /// Works like ExtractNameDepthPart, but for a marker in the sequence: the marker and the
        /// rest of the name move from the sequence to the object. Object "hero" with sequence
        /// "walkDown" becomes "hero$down" with sequence "walk".
        /// </summary>
        private static void ExtractSequenceDepthPart(ref ni.utils.str.Str objectName, ref ni.utils.str.Str sequenceName, AtlasDocument atlas) {
            ni.game.based.PartTypeEnum partType;
            float z;
            int suffixIndex;

            suffixIndex = DetectDepthSuffix(sequenceName.String, out partType, out z);

            if (suffixIndex != -1) {
                RegisterComposite(objectName, atlas);
                var composite = GetOrCreateComposite(compositesMap, objectName);
                string suffix = sequenceName.String.Substring(suffixIndex);
                // Replace removes every occurrence of the suffix text, not only the trailing one.
                sequenceName = ni.utils.str.Str.create(sequenceName.String.Replace(suffix, string.Empty));
                objectName = ni.utils.str.Str.create(objectName.String + "$" + suffix.ToLower());
                composite.AddPart(objectName, sequenceName, partType, z);
            }
        }

        /// <summary>
        /// A sequence starting with "shadow" makes the object a shadow part. The word is removed
        /// from the sequence, an empty result becomes the fallback sequence, the object gains
        /// "$shadow", and z is fixed at 0.0002. ExtractBoundsPart and ExtractHotzonePart take the
        /// same steps for their own words.
        /// </summary>
        private static void ExtractShadowPart(ref ni.utils.str.Str objectName, ref ni.utils.str.Str sequenceName, AtlasDocument atlas) {
            if (sequenceName.String.StartsWith("shadow")) {
                RegisterComposite(objectName, atlas);
                var composite = GetOrCreateComposite(compositesMap, objectName);
                string partSuffix = "shadow";
                sequenceName = ni.utils.str.Str.create(sequenceName.String.Replace(partSuffix, string.Empty));

                if (ni.utils.str.Str.isNullOrEmpty(sequenceName)) {
                    sequenceName = str_sysSequenceName;
                }

                objectName = ni.utils.str.Str.create(objectName.String + "$" + partSuffix);
                composite.AddPart(objectName, sequenceName, ni.game.based.PartTypeEnum.shadow, 0.0002f);
            }
        }

        /// <summary>
        /// Same steps as ExtractShadowPart for "bounds"; BuildComposites adds no key frames for
        /// these parts.
        /// </summary>
        private static void ExtractBoundsPart(ref ni.utils.str.Str objectName, ref ni.utils.str.Str sequenceName, AtlasDocument atlas) {
            if (sequenceName.String.StartsWith("bounds")) {
                RegisterComposite(objectName, atlas);
                var composite = GetOrCreateComposite(compositesMap, objectName);
                string partSuffix = "bounds";
                sequenceName = ni.utils.str.Str.create(sequenceName.String.Replace(partSuffix, string.Empty));

                if (ni.utils.str.Str.isNullOrEmpty(sequenceName)) {
                    sequenceName = str_sysSequenceName;
                }

                objectName = ni.utils.str.Str.create(objectName.String + "$" + partSuffix);
                composite.AddPart(objectName, sequenceName, ni.game.based.PartTypeEnum.bounds, 0.0002f);
            }
        }

        /// <summary>
        /// Same steps for "hotzone"; like bounds parts, these get no key frames in BuildComposites.
        /// </summary>
        private static void ExtractHotzonePart(ref ni.utils.str.Str objectName, ref ni.utils.str.Str sequenceName, AtlasDocument atlas) {
            if (sequenceName.String.StartsWith("hotzone")) {
                RegisterComposite(objectName, atlas);
                var composite = GetOrCreateComposite(compositesMap, objectName);
                string partSuffix = "hotzone";
                sequenceName = ni.utils.str.Str.create(sequenceName.String.Replace(partSuffix, string.Empty));

                if (ni.utils.str.Str.isNullOrEmpty(sequenceName)) {
                    sequenceName = str_sysSequenceName;
                }

                objectName = ni.utils.str.Str.create(objectName.String + "$" + partSuffix);
                composite.AddPart(objectName, sequenceName, ni.game.based.PartTypeEnum.hotzone, 0.0002f);
            }
        }

        /// <summary>
        /// A "Left" or "Right" in the sequence makes a side part with alignment -1 for Left
        /// (checked first) or 1 for Right. The marker and everything after it move in lower case
        /// from the sequence to the object, so "hero" with "walkRight" becomes "hero$right" playing
        /// "walk".
        /// </summary>
        private static void ExtractSidePart(ref ni.utils.str.Str objectName, ref ni.utils.str.Str sequenceName, AtlasDocument atlas) {
            int alignment;
            int sideIndex = sequenceName.String.IndexOf("Left", System.StringComparison.Ordinal);

            if (sideIndex == -1) {
                sideIndex = sequenceName.String.IndexOf("Right", System.StringComparison.Ordinal);
                alignment = 1;
            } else {
                alignment = -1;
            }

            if (sideIndex != -1) {
                RegisterComposite(objectName, atlas);
                var composite = GetOrCreateComposite(compositesMap, objectName);
                string suffix = sequenceName.String.Substring(sideIndex);
                sequenceName = ni.utils.str.Str.create(sequenceName.String.Replace(suffix, string.Empty));
                objectName = ni.utils.str.Str.create(objectName.String + "$" + suffix.ToLower());
                composite.AddPart(objectName, sequenceName, ni.game.based.PartTypeEnum.normal, 0f, alignment);
            }
        }

        /// <summary>
        /// Picks the sequence a shadow part plays for a composite sequence. A plain name uses the
        /// exact sequence, else the fallback, else "&lt;no sequence&gt;". If the part has all four
        /// In, Out, New and Del variants, the caller's choice stays. A name with a transition
        /// marker the part lacks drops the marker and forces visibility. "walkIn" resolves to
        /// "walk" or the fallback and flags appearing, while Del or Out flag disappearing.
        /// </summary>
        private static void ResolveShadowSequence(AnimatorExporter.PartEntry part, string sequenceName, ref string resolvedName, ref bool isVisible, out bool isAppearing, out bool isDisappearing) {
            isAppearing = false;
            isDisappearing = false;

            bool hasNew = sequenceName.Contains("New");
            bool hasDel = sequenceName.Contains("Del");
            bool hasIn = sequenceName.Contains("In");
            bool hasOut = sequenceName.Contains("Out");

            if (!hasIn & !hasOut & !hasNew & !hasDel) {
                if (!part.HasSequence(sequenceName + "In") || !part.HasSequence(sequenceName + "Out") || !part.HasSequence(sequenceName + "New") || !part.HasSequence(sequenceName + "Del")) {
                    if (part.HasSequence(sequenceName)) {
                        resolvedName = sequenceName;
                    } else if (part.HasSequence(str_sysSequenceName.String)) {
                        resolvedName = str_sysSequenceName.String;
                    } else {
                        resolvedName = "<no sequence>";
                    }
                }
            } else if (!part.HasSequence(sequenceName)) {
                string strippedName = StripTransitionSuffix(sequenceName, hasNew, hasDel, hasIn, hasOut);

                if (part.HasSequence(strippedName)) {
                    resolvedName = strippedName;
                } else if (part.HasSequence(str_sysSequenceName.String)) {
                    resolvedName = str_sysSequenceName.String;
                }

                isVisible = true;

                if ((hasNew | hasIn)) {
                    isAppearing = true;
                } else {
                    isDisappearing = true;
                }
            }
        }

        /// <summary>
        /// Removes only the first marker kind found, in the order New, Del, In, Out, and removes
        /// every occurrence of it.
        /// </summary>
        private static string StripTransitionSuffix(string sequenceName, bool hasNew, bool hasDel, bool hasIn, bool hasOut) {
            if (hasNew) {
                return sequenceName.Replace("New", "");
            } else if (hasDel) {
                return sequenceName.Replace("Del", "");
            } else if (hasIn) {
                return sequenceName.Replace("In", "");
            } else if (hasOut) {
                return sequenceName.Replace("Out", "");
            }

            return sequenceName;
        }

        /// <summary>
        /// Builds a key frame that places a side part beside the base. It forces the base part's
        /// mesh animator to frame 0 of this sequence, measures both parts' largest bounds and sets
        /// the key frame's x tween. A right-aligned part with max.x 0.4 next to a base with max.x
        /// 1.2 gets x 1.6; a left-aligned part adds the two min.x values. If either part is not
        /// found, keyFrame stays null.
        /// </summary>
        private static void CreateAlignedKeyFrame(global::Spots.MeshAnimatorEditor editor, ni.utils.str.Str baseName, AnimationSequence sequence, string partSequence, AnimatorExporter.PartEntry part, out FrameEntry keyFrame) {
            keyFrame = null;
            ni.game.based.BaseObject basePart = editor.MainMeshAnimator.getPart(baseName);
            global::Components.MeshAnimatorComponent component = basePart.getEntity().getComponent<global::Components.MeshAnimatorComponent>(global::Components.MeshAnimatorComponent.index);
            component.GetMeshAnimator().setSequence(ni.utils.str.Str.create(sequence.Name), ni.animation.mesh.SequenceSwitchType.Force);
            component.GetMeshAnimator().setFrame(0);
            ni.game.based.BaseObject alignedPart = editor.MainMeshAnimator.getPart(part.name);

            if (basePart != null && alignedPart != null) {
                UnityEngine.Bounds baseBounds;
                UnityEngine.Bounds partBounds;
                float offsetX;
                baseBounds = basePart.calculateMaxAABB();
                partBounds = alignedPart.calculateMaxAABB();
                keyFrame = new FrameEntry(0, part.name, ni.utils.str.Str.create(partSequence), 6);
                sequence.AddKeyFrame(keyFrame);

                if (part.alignment == 1) {
                    offsetX = partBounds.max.x + baseBounds.max.x;
                } else {
                    offsetX = partBounds.min.x + baseBounds.min.x;
                }

                keyFrame.Tweens.addItem().add("x", offsetX);
            }
        }

        /// <summary>
        /// Adds the key frame that switches one part on or off for one composite sequence. The part
        /// plays the sequence's first name segment, else the fallback. Shadow parts resolve
        /// separately, and side parts listed for this sequence get an aligned key frame. A visible
        /// part gets its z tween plus play and visible commands; a hidden one gets stop and
        /// invisible.
        /// </summary>
        private static void AddPartKeyFrame(AnimatorExporter.PartEntry part, AnimationSequence sequence, ni.utils.str.Str baseName, global::Spots.MeshAnimatorEditor editor) {
            string[] nameParts = sequence.Name.Split('/');
            string partSequence = nameParts[0];
            bool isVisible = part.HasSequence(partSequence);

            if (!isVisible) {
                isVisible = part.HasSequence(str_sysSequenceName.String);

                if (isVisible) {
                    partSequence = str_sysSequenceName.String;
                }
            }

            bool isAppearing = false;
            bool isDisappearing = false;

            if (part.name.String.Contains("shadow")) {
                ResolveShadowSequence(part, nameParts[0], ref partSequence, ref isVisible, out isAppearing, out isDisappearing);
            }

            FrameEntry keyFrame = null;

            if (part.alignment != 0 && part.sequences.IndexOf(ni.utils.str.Str.create(sequence.Name)) != -1) {
                CreateAlignedKeyFrame(editor, baseName, sequence, partSequence, part, out keyFrame);
            }

            if (keyFrame == null) {
                // The last argument is the sequence's second segment as an integer, so "walk/3"
                // passes 3 and a one-segment name passes 6. int.Parse throws if that segment is
                // not a number.
                keyFrame = new FrameEntry(0, part.name, ni.utils.str.Str.create(partSequence), nameParts.Length > 1 ? int.Parse(nameParts[1]) : 6);
                sequence.AddKeyFrame(keyFrame);
            }

            if (isVisible) {
                keyFrame.Tweens.addItem().add("z", part.z);
                keyFrame.Commands.addItem().add("command", "play");
                keyFrame.Commands.addItem().add("command", "visible");
            } else {
                keyFrame.Commands.addItem().add("command", "stop");
                keyFrame.Commands.addItem().add("command", "invisible");
            }
        }

        /// <summary>
        /// Imports one JSON frame. It parses the file name into object, sequence and camera, routes
        /// marked names into composite parts, and finds or creates the object and sequence. It then
        /// appends a SpriteFrame with pivot and texture coordinates and widens the object's stored
        /// bounds. For "frames/units/hero/walk/3/0", the object is "hero", the sequence "walk/3"
        /// and the camera 3.
        /// </summary>
        private static void ImportJsonFrame(ni.serialization.JsonSerializer frameJson, AtlasDocument atlas, ni.serialization.JsonSerializer atlasJson, global::Collections.HashMap<string, AnimatorExporter.SequenceSet> sequenceSets, System.Collections.Generic.Dictionary<string, AnimationSequence> sequences) {
            ni.serialization.JsonSerializer meta = atlasJson.getObject("meta");
            ni.serialization.JsonSerializer size = meta.getObject("size");
            float atlasWidth = size.getInt("w", 0);
            float atlasHeight = size.getInt("h", 0);
            string imageName = meta.getString("image", "");
            string fileName = frameJson.getString("filename", "").Replace("frames/", string.Empty);
            // "Ico" and "Mask" are lower-cased in the name used for splitting. The flags later
            // place new objects in the "icons" or "masks" category.
            bool isIcon = fileName.Contains("Ico");
            string iconFileName = fileName.Replace("Ico", "ico");
            bool isMask = iconFileName.Contains("Mask");
            string[] nameParts;
            string category;
            AnimationObject animationObject;
            AnimatorExporter.SequenceSet sequenceSet;
            int cameraIndex;
            AnimationSequence sequence;

            if (!SplitFrameName(iconFileName.Replace("Mask", "mask"), out nameParts, out category)) {
                return;
            }

            SanitizeNames(nameParts);
            var objectName = ni.utils.str.Str.create(nameParts[0]);
            var sequenceName = ni.utils.str.Str.create(nameParts[1]);

            // The mapping config would create this object from another animator, but the object is
            // in this atlas. Its mapping holder is removed by a reference match on the target
            // name, so ApplyMappings will not produce a clone under this name.
            if (MAPPING_TARGET_NAMES.ContainsKey(objectName)) {
                UnityEngine.Debug.LogWarning("Warning! Mapping override for name: " + objectName + "; Please, remove it from Assets/Resources/Common/Config/meshAnimatorMapping.txt");
                var mapping_name = MAPPING_TARGET_NAMES[objectName];
                var holders = MAPPING_REGISTRY[mapping_name];

                for (int holderIndex = 0; holderIndex < holders.Count; holderIndex++) {
                    if (object.ReferenceEquals(holders[holderIndex].myTargetName, objectName)) {
                        holders.Remove(holders[holderIndex]);
                        break;
                    }
                }

                MAPPING_TARGET_NAMES.Remove(objectName);
            }

            // Frames whose sequence is exactly shadow, bounds or hotzone do not claim the atlas
            // for the object.
            if (sequenceName.String != "shadow" && sequenceName.String != "bounds" && sequenceName.String != "hotzone") {
                animatorSerializerMap.Put(objectName.String, atlas);
            }

            // Order matters: each step may rename objectName with a $suffix and trim sequenceName,
            // and the later steps work on the result. A name marker is therefore split off before
            // sequence markers are looked for.
            ExtractNameDepthPart(ref objectName, ref sequenceName, atlas);
            ExtractSequenceDepthPart(ref objectName, ref sequenceName, atlas);
            ExtractShadowPart(ref objectName, ref sequenceName, atlas);
            ExtractBoundsPart(ref objectName, ref sequenceName, atlas);
            ExtractHotzonePart(ref objectName, ref sequenceName, atlas);
            ExtractSidePart(ref objectName, ref sequenceName, atlas);

            // Objects are shared across frames and atlases by final name. A new one is added to
            // the atlas, to objectsMap and to AnimatorRegistry.
            if (objectsMap.ContainsKey(objectName)) {
                animationObject = objectsMap[objectName];
            } else {
                animationObject = new AnimationObject(objectName, category, false, true);

                if (isIcon) {
                    animationObject.Category = "icons";
                } else if (isMask) {
                    animationObject.Category = "masks";
                }

                atlas.AddObject(animationObject);
                objectsMap.Add(objectName, animationObject);
                ni.animation.AnimatorRegistry.registerNewObject(animationObject.Serializer, null, true);
            }

            CheckSequenceName(objectName, sequenceName, imageName);
            // The set is looked up under object plus base sequence before the camera segments are
            // appended. It is created only when a camera index parses.
            sequenceSet = sequenceSets[objectName.String + sequenceName.String];
            cameraIndex = -1;

            if (nameParts.Length > 2) {
                string baseSequenceName = sequenceName.String;

                // Each segment between the sequence and the last one is appended, and the
                // second-to-last segment is read as the camera index; the last segment is not used
                // here.
                for (int partIndex = 2; partIndex < nameParts.Length - 1; partIndex++) {
                    sequenceName = ni.utils.str.Str.create(sequenceName.String + "/" + nameParts[partIndex]);
                }

                if (nameParts.Length > 2 && !string.IsNullOrEmpty(nameParts[nameParts.Length - 2])) {
                    cameraIndex = TryParseIndex(nameParts[nameParts.Length - 2]);

                    if (sequenceSet == null && cameraIndex != -1) {
                        sequenceSet = new AnimatorExporter.SequenceSet(animationObject, nameParts[1]);
                        sequenceSets.Put(objectName.String + baseSequenceName, sequenceSet);
                    }
                }
            }

            if (sequences.ContainsKey(objectName.String + sequenceName.String)) {
                sequence = sequences[objectName.String + sequenceName.String];
            } else {
                sequence = new AnimationSequence(animationObject, sequenceName.String, 30);
                animationObject.AddSequence(sequence);
                sequences[objectName.String + sequenceName.String] = sequence;

                // A new per-camera sequence takes its slot in the set. The set also records the
                // object's sequence array for the mirrored or copied sequences added later.
                if (cameraIndex != -1) {
                    sequenceSet.SetSequence(animationObject.SequenceArray, cameraIndex, sequence);
                }
            }

            ni.serialization.JsonSerializer pivot = frameJson.getObject("pivot");
            ni.serialization.JsonSerializer frameRect = frameJson.getObject("frame");
            ni.serialization.JsonSerializer spriteSourceSize = frameJson.getObject("spriteSourceSize");
            float pivotX = 0;
            float pivotY = 0;

            if (pivot != null) {
                pivotX = pivot.getFloat("x", 0);
                pivotY = pivot.getFloat("y", 0);
            }

            float spriteWidth = spriteSourceSize.getFloat("w", 0);
            float spriteHeight = spriteSourceSize.getFloat("h", 0);
            SpriteFrame spriteFrame = new SpriteFrame();
            sequence.AddFrame(spriteFrame);

            // For a rotated frame the trimmed width and height swap, so the crop sizes below match
            // the rectangle as stored in the atlas.
            if (frameJson.getBool("rotated", false)) {
                spriteFrame.Rotation = 1;
                float swap = spriteWidth;
                spriteWidth = spriteHeight;
                spriteHeight = swap;
            }

            ni.serialization.JsonSerializer sourceSize = frameJson.getObject("sourceSize");
            float sourceWidth = sourceSize.getFloat("w", 0);
            float sourceHeight = sourceSize.getFloat("h", 0);
            spriteFrame.SourceWidth = sourceWidth / 100f;
            spriteFrame.SourceHeight = sourceHeight / 100f;
            float sourceX = spriteSourceSize.getFloat("x", 0);
            float sourceY = spriteSourceSize.getFloat("y", 0);
            spriteFrame.SourceX = sourceX / 100f;
            spriteFrame.SourceY = sourceY / 100f;
            // The pivot in units relative to the trimmed rectangle; sourceHeight - h - y is the
            // source space left under that rectangle. With a 200x200 source, pivot 0.5/0.5 and a
            // 120x100 trimmed rectangle at x 40, y 30: px is 1.0 - 0.4 = 0.6 and py is 1.0 -
            // (200-100-30)/100 = 0.3.
            float framePivotX = (sourceWidth / 100f * pivotX) - sourceX / 100f;
            float framePivotY = (sourceHeight / 100f * (1 - pivotY)) - ((sourceHeight - spriteSourceSize.getFloat("h", 0) - sourceY) / 100f);
            spriteFrame.PivotX = framePivotX;
            spriteFrame.PivotY = framePivotY;
            spriteFrame.Width = frameRect.getFloat("w", 0) / 100f;
            spriteFrame.Height = frameRect.getFloat("h", 0) / 100f;
            float texCoordU = frameRect.getFloat("x", 0) / atlasWidth;
            // v flips the atlas row: a 200-pixel-high frame at y 100 in a 1024-pixel atlas gets v
            // = (1024-200-100)/1024 ≈ 0.707.
            float texCoordV = (atlasHeight - spriteHeight - frameRect.getFloat("y", 0)) / atlasHeight;
            float cropU = spriteWidth / atlasWidth;
            float cropV = spriteHeight / atlasHeight;
            spriteFrame.TexCoordU = texCoordU;
            spriteFrame.TexCoordV = texCoordV;
            spriteFrame.CropU = cropU;
            spriteFrame.CropV = cropV;
            // The frame spans from minus the pivot to size minus pivot, so a 1.2-wide frame with
            // px 0.6 covers -0.6 to 0.6. The object's stored min and max start at the float
            // extremes, so the first frame sets them and later frames only widen them.
            float minX = -framePivotX;
            float minY = -framePivotY;
            float maxX = spriteFrame.Width - framePivotX;
            float maxY = spriteFrame.Height - framePivotY;
            float currentMinX = animationObject.Serializer.getFloat("minX", float.MaxValue);
            float currentMinY = animationObject.Serializer.getFloat("minY", float.MaxValue);
            float currentMaxX = animationObject.Serializer.getFloat("maxX", float.MinValue);
            float currentMaxY = animationObject.Serializer.getFloat("maxY", float.MinValue);

            if (currentMinX > minX) {
                animationObject.Serializer.add("minX", minX);
            }

            if (currentMinY > minY) {
                animationObject.Serializer.add("minY", minY);
            }

            if (currentMaxX < maxX) {
                animationObject.Serializer.add("maxX", maxX);
            }

            if (currentMaxY < maxY) {
                animationObject.Serializer.add("maxY", maxY);
            }

            animationObject.Serializer.add("import", true);
        }

        /// <summary>
        /// Adds the name with its atlas once; repeated calls for the same name keep the first
        /// atlas.
        /// </summary>
        private static void RegisterComposite(ni.utils.str.Str name, AtlasDocument atlas) {
            if (animatorNameList.IndexOf(name) == -1) {
                animatorNameList.Add(name);
                animatorSerializerList.Add(atlas);
            }
        }

        /// <summary>
        /// Turns each registered composite into one animator. The object under the plain name
        /// becomes "&lt;name&gt;$base" in the hidden "z" category, and the editor combines it with
        /// its parts. The result is saved under the plain name and original category. Mappings,
        /// per-part key frames and reverse sequences are added, and the composed object joins the
        /// atlas. A name with no plain object is logged and skipped.
        /// </summary>
        private static void BuildComposites() {
            ni.animation.RendererHolder.clearCache();
            GameContext.locale.SetKey(ConfigConstants.Locale());
            global::Spots.MeshAnimatorEditor editor = new global::Spots.MeshAnimatorEditor(null);

            for (int index = 0; index < animatorNameList.Count; index++) {
                AtlasDocument atlas = animatorSerializerList[index];
                ni.utils.str.Str animatorName = animatorNameList[index];
                // Prefer the atlas where the plain object appeared with a regular sequence, and
                // fall back to the atlas of first registration.
                AtlasDocument mappedAtlas = animatorSerializerMap[animatorName.String];

                if (mappedAtlas != null) {
                    atlas = mappedAtlas;
                }

                if (!objectsMap.ContainsKey(animatorName)) {
                    UnityEngine.Debug.LogError("Невозможно заипортировать объект: " + animatorName);
                    continue;
                }

                AnimationObject baseObject = objectsMap[animatorName];
                // Both names point to the base object, so later lookups by either name succeed.
                ni.utils.str.Str baseName = ni.utils.str.Str.create(animatorName + "$base");
                baseObject.Name = baseName;
                objectsMap[baseName] = baseObject;
                string category = baseObject.Category;
                baseObject.Category = "z";
                ni.animation.AnimatorRegistry.registerNewObject(baseObject.Serializer, baseObject.Name, true);
                editor.LoadAnimator(baseObject.Name);
                AnimatorExporter.CompositeGroup composite = compositesMap[animatorName];

                for (int partIndex = 0; partIndex < composite.myParts.Count; partIndex++) {
                    AnimatorExporter.PartEntry part = composite.myParts[partIndex];

                    // Parts are compared with the base by reference, and every part, base
                    // included, is hidden in the "z" category.
                    if (!object.ReferenceEquals(part.name, baseObject.Name)) {
                        editor.AddPart(part.name, part.name, part.partType, false);
                    }

                    objectsMap[part.name].Category = "z";
                }

                // The composed object replaces the plain name's entry in objectsMap, so the
                // mappings and reverse sequences below see it.
                AnimationObject composed = editor.SaveAnimator(animatorName, category, false);
                objectsMap[animatorName] = composed;

                if (MAPPING_REGISTRY.ContainsKey(animatorName)) {
                    ApplyMappings(editor, atlas, MAPPING_REGISTRY[animatorName], composed);
                }

                System.Collections.Generic.List<AnimationSequence> sequences = composed.Sequences;

                for (int partIndex = 0; partIndex < composite.myParts.Count; partIndex++) {
                    AnimatorExporter.PartEntry part = composite.myParts[partIndex];

                    // Key frames are added for every composed sequence, except for the base and
                    // for bounds and hotzone parts.
                    if (!object.ReferenceEquals(part.name, baseObject.Name) && !part.name.String.Contains("bounds") && !part.name.String.Contains("hotzone")) {
                        for (int sequenceIndex = 0; sequenceIndex < sequences.Count; sequenceIndex++) {
                            AddPartKeyFrame(part, sequences[sequenceIndex], baseName, editor);
                        }
                    }
                }

                // Reverse copies go on every part, the base and the composed object, each found in
                // objectsMap by name.
                if (SEQ_REVERT_REGISTRY.ContainsKey(animatorName)) {
                    System.Collections.Generic.List<ni.utils.str.Str> revertSequences = SEQ_REVERT_REGISTRY[animatorName];

                    for (int partIndex = 0; partIndex < composite.myParts.Count; partIndex++) {
                        AddRevertSequences(composite.myParts[partIndex].name, revertSequences);
                    }

                    AddRevertSequences(baseName, revertSequences);
                    AddRevertSequences(animatorName, revertSequences);
                }

                atlas.AddObject(composed);
            }

            editor.ResetEditor();
        }

        /// <summary>
        /// Appends source frames to target last-first, so A, B, C become C, B, A.
        /// </summary>
        private static void CopyFramesReversed(ni.serialization.JsonSerializer.Array source, ni.serialization.JsonSerializer.Array target) {
            for (int frameIndex = source.size() - 1; frameIndex >= 0; frameIndex--) {
                ni.serialization.JsonSerializer sourceFrame = source.getItem(frameIndex);
                ni.serialization.JsonSerializer targetFrame = target.addItem();
                CopyFrame(sourceFrame, targetFrame);
            }
        }

        /// <summary>
        /// Copies the nine frame fields and writes 0 for any that are absent.
        /// </summary>
        private static void CopyFrame(ni.serialization.JsonSerializer source, ni.serialization.JsonSerializer target) {
            target.add("px", source.getFloat("px", 0));
            target.add("py", source.getFloat("py", 0));
            target.add("w", source.getFloat("w", 0));
            target.add("h", source.getFloat("h", 0));
            target.add("r", source.getInt("r", 0));
            target.add("u", source.getFloat("u", 0));
            target.add("v", source.getFloat("v", 0));
            target.add("cu", source.getFloat("cu", 0));
            target.add("cv", source.getFloat("cv", 0));
        }

        /// <summary>
        /// For each sequence whose first name segment is listed, adds a reversed copy named
        /// "&lt;base&gt;revert", or "&lt;base&gt;revert/&lt;second&gt;" for two segments, so
        /// "walk/3" gives "walkrevert/3". Key frames are cloned through serialize and unSerialize,
        /// and those playing the base sequence are pointed at its reverse. New sequences are added
        /// after the scan, so the scan covers only the existing ones.
        /// </summary>
        private static void AddRevertSequences(ni.utils.str.Str objectName, System.Collections.Generic.List<ni.utils.str.Str> revertSequences) {
            AnimationObject animationObject;
            System.Collections.Generic.List<AnimationSequence> addedSequences;

            animationObject = objectsMap[objectName];
            addedSequences = new System.Collections.Generic.List<AnimationSequence>();

            for (int sequenceIndex = 0; sequenceIndex < animationObject.Sequences.Count; sequenceIndex++) {
                AnimationSequence sequence = animationObject.Sequences[sequenceIndex];
                string[] nameParts = sequence.Name.Split('/');
                string baseName = nameParts[0];

                for (int revertIndex = 0; revertIndex < revertSequences.Count; revertIndex++) {
                    if (baseName == revertSequences[revertIndex].String) {
                        string revertName;

                        if (nameParts.Length == 2) {
                            revertName = baseName + "revert/" + nameParts[1];
                        } else {
                            revertName = baseName + "revert";
                        }

                        AnimationSequence revertSequence = new AnimationSequence(animationObject, revertName, sequence.Fps);

                        // A copied camera keeps pointing at the camera it was copied from.
                        if (sequence.CopyCamera != -1) {
                            revertSequence.CopyCamera = sequence.CopyCamera;
                        }

                        revertSequence.IsOriginalSequence = sequence.IsOriginalSequence;
                        revertSequence.IsFlippedSequence = sequence.IsFlippedSequence;
                        revertSequence.SetCompositeFrameCount(sequence.CompositeFrameCount());
                        ni.serialization.JsonSerializer.Array sourceKeyFrames = sequence.KeyFrames;
                        ni.serialization.JsonSerializer.Array targetKeyFrames = revertSequence.KeyFrames;

                        for (int keyFrameIndex = 0; keyFrameIndex < sourceKeyFrames.size(); keyFrameIndex++) {
                            ni.serialization.JsonSerializer keyFrame = new ni.serialization.JsonSerializer();
                            keyFrame.unSerialize(sourceKeyFrames.getItem(keyFrameIndex).serialize());

                            if (keyFrame.getString("sequence", "") == baseName) {
                                keyFrame.add("sequence", baseName + "revert");
                            }

                            targetKeyFrames.addItem(keyFrame);
                        }

                        CopyFramesReversed(sequence.Frames, revertSequence.Frames);
                        addedSequences.Add(revertSequence);
                    }
                }
            }

            for (int sequenceIndex = 0; sequenceIndex < addedSequences.Count; sequenceIndex++) {
                animationObject.AddSequence(addedSequences[sequenceIndex]);
            }
        }

        /// <summary>
        /// Returns 1 for 1 or less, 8 for 2 to 8, 16 for 9 to 16 and 24 for anything larger; 5
        /// becomes 8 and 12 becomes 16.
        /// </summary>
        public static int RoundUpCameraCount(int count) {
            if (count > 1 && count <= 8) {
                return 8;
            }

            if (count > 8 && count <= 16) {
                return 16;
            }

            if (count > 16) {
                return 24;
            }

            return 1;
        }

        /// <summary>
        /// Returns the table entry for camera, where -1 means no mirror source. A count other than
        /// 8, 16 or 24 throws GameLoadException.
        /// </summary>
        public static int MirrorCameraIndex(int camera, int cameraCount) {
            switch (cameraCount) {
                case 8:
                    return mirrorCamera8[camera];
                case 16:
                    return mirrorCamera16[camera];
                case 24:
                    return mirrorCamera24[camera];
            }

            throw new global::Animation2.GameLoadException("Invalid cameras count: " + cameraCount.ToString());
        }

        /// <summary>
        /// For each mapping, the composed object is reloaded and saved again under the target name
        /// and category, then added to the atlas and objectsMap. When a hide category is set, the
        /// composed object moves into it.
        /// </summary>
        private static void ApplyMappings(global::Spots.MeshAnimatorEditor editor, AtlasDocument atlas, System.Collections.Generic.List<ni.animation.AnimatorMappingDataHolder> mappings, AnimationObject composed) {
            for (int mappingIndex = 0; mappingIndex < mappings.Count; mappingIndex++) {
                editor.LoadAnimator(composed.Name);
                AnimationObject mapped = editor.SaveAnimator(mappings[mappingIndex].myTargetName, mappings[mappingIndex].myTargetCategory.String, false);

                if (!ni.utils.str.Str.isNullOrEmpty(mappings[mappingIndex].myHideIntoCategory)) {
                    composed.Category = mappings[mappingIndex].myHideIntoCategory.String;
                }

                objectsMap[mappings[mappingIndex].myTargetName] = mapped;
                atlas.AddObject(mapped);
            }
        }

        /// <summary>
        /// Creates the target camera's sequence from the source camera flipped horizontally;
        /// "walk/4" mirrored into camera 0 becomes "walk/0". Pivot x becomes width minus pivot, and
        /// the texture start moves to the far edge with a negated crop, so u 0.2 and cu 0.1 become
        /// u 0.3 and cu -0.1. An empty source does nothing.
        /// </summary>
        private static void MirrorSequenceFrames(AnimatorExporter.SequenceSet sequenceSet, global::Collections.ItemList<AnimationSequence> sequenceData, int sourceIndex, int targetIndex) {
            ni.serialization.JsonSerializer sequenceJson;
            ni.serialization.JsonSerializer.Array sourceFrames;
            ni.serialization.JsonSerializer.Array targetFrames;

            if (sequenceData.get(sourceIndex) == null) {
                return;
            }

            string sequenceName = sequenceData.get(sourceIndex).Name.Split('/')[0] + "/" + targetIndex.ToString();
            sequenceJson = sequenceSet.AddSequence(targetIndex, sequenceName, sequenceData.get(sourceIndex).Fps);
            sequenceJson.add("name", sequenceName);
            sequenceJson.add("fps", sequenceData.get(sourceIndex).Fps);
            sourceFrames = sequenceData.get(sourceIndex).Frames;
            targetFrames = sequenceData.get(targetIndex).Frames;

            for (int frameIndex = 0; frameIndex < sourceFrames.size(); frameIndex++) {
                ni.serialization.JsonSerializer sourceFrame = sourceFrames.getItem(frameIndex);
                ni.serialization.JsonSerializer targetFrame = targetFrames.addItem();
                float pivotX = sourceFrame.getFloat("px", 0);
                float width = sourceFrame.getFloat("w", 0);
                float pivotY = sourceFrame.getFloat("py", 0);
                float height = sourceFrame.getFloat("h", 0);
                targetFrame.add("w", width);
                targetFrame.add("h", height);

                // Rotated frames keep u and cu and flip v and cv instead, matching the swapped
                // axes of a rotated rectangle.
                if (sourceFrame.getInt("r", 0) == 1) {
                    targetFrame.add("px", width - pivotX);
                    targetFrame.add("py", pivotY);
                    targetFrame.add("r", 1);
                    targetFrame.add("u", sourceFrame.getFloat("u", 0));
                    targetFrame.add("v", sourceFrame.getFloat("v", 0) + sourceFrame.getFloat("cv", 0));
                    targetFrame.add("cu", sourceFrame.getFloat("cu", 0));
                    targetFrame.add("cv", -sourceFrame.getFloat("cv", 0));
                } else {
                    targetFrame.add("px", width - pivotX);
                    targetFrame.add("py", pivotY);
                    targetFrame.add("u", sourceFrame.getFloat("u", 0) + sourceFrame.getFloat("cu", 0));
                    targetFrame.add("v", sourceFrame.getFloat("v", 0));
                    targetFrame.add("cu", -sourceFrame.getFloat("cu", 0));
                    targetFrame.add("cv", sourceFrame.getFloat("cv", 0));
                }
            }

            sequenceData.get(targetIndex).IsFlippedSequence = true;
        }

        /// <summary>
        /// Creates the target camera's sequence, named "&lt;base&gt;/&lt;target&gt;", as an
        /// unchanged copy of the source's frames. The target's CopyCamera points to the first
        /// original camera in the chain: copying 0 to 1 and then 1 to 2 leaves both with CopyCamera
        /// 0. Both sequences are paused, and an empty source does nothing.
        /// </summary>
        public static void CopySequenceFrames(AnimatorExporter.SequenceSet sequenceSet, global::Collections.ItemList<AnimationSequence> sequenceData, int sourceIndex, int targetIndex) {
            ni.serialization.JsonSerializer sequenceJson;
            ni.serialization.JsonSerializer.Array sourceFrames;
            ni.serialization.JsonSerializer.Array targetFrames;

            if (sequenceData.get(sourceIndex) == null) {
                return;
            }

            string sequenceName = sequenceData.get(sourceIndex).Name.Split('/')[0] + "/" + targetIndex.ToString();
            sequenceJson = sequenceSet.AddSequence(targetIndex, sequenceName, sequenceData.get(sourceIndex).Fps);
            sequenceJson.add("name", sequenceName);
            sequenceJson.add("fps", sequenceData.get(sourceIndex).Fps);
            sourceFrames = sequenceData.get(sourceIndex).Frames;
            targetFrames = sequenceData.get(targetIndex).Frames;

            for (int frameIndex = 0; frameIndex < sourceFrames.size(); frameIndex++) {
                ni.serialization.JsonSerializer sourceFrame = sourceFrames.getItem(frameIndex);
                ni.serialization.JsonSerializer targetFrame = targetFrames.addItem();
                targetFrame.add("px", sourceFrame.getFloat("px", 0));
                targetFrame.add("py", sourceFrame.getFloat("py", 0));
                targetFrame.add("w", sourceFrame.getFloat("w", 0));
                targetFrame.add("h", sourceFrame.getFloat("h", 0));
                targetFrame.add("r", sourceFrame.getInt("r", 0));
                targetFrame.add("u", sourceFrame.getFloat("u", 0));
                targetFrame.add("v", sourceFrame.getFloat("v", 0));
                targetFrame.add("cu", sourceFrame.getFloat("cu", 0));
                targetFrame.add("cv", sourceFrame.getFloat("cv", 0));
            }

            if (sequenceData.get(sourceIndex).CopyCamera != -1) {
                sequenceData.get(targetIndex).CopyCamera = sequenceData.get(sourceIndex).CopyCamera;
            } else {
                sequenceData.get(targetIndex).CopyCamera = sourceIndex;
            }

            sequenceData.get(sourceIndex).IsPaused = true;
            sequenceData.get(targetIndex).IsPaused = true;
        }

        /// <summary>
        /// Returns -1 when ParseToInt throws, so a camera segment that fails to parse means no
        /// camera.
        /// </summary>
        private static int TryParseIndex(string text) {
            try {
                return ni.utils.math.NIMathUtils.ParseToInt(text);
            } catch (System.Exception) {
            }

            return -1;
        }

        /// <summary>
        /// A spine atlas gets one object named after the atlas, in the "spine" category.
        /// </summary>
        private static void AddSpineObject(AtlasDocument atlas) {
            AnimationObject spineObject = new AnimationObject(atlas.AtlasName, "spine", false, true);
            atlas.AddObject(spineObject);
        }

        /// <summary>
        /// JSON with a "meta" object is a sprite atlas and is imported into a mesh atlas; any other
        /// JSON becomes a spine atlas with a single object. Either way the atlas is queued for
        /// saving.
        /// </summary>
        private static void ImportJsonFile(string filePath, ni.utils.str.Str animatorName, string outputPath, string atlasPath) {
            global::Animation2.TextFileWriter reader = new global::Animation2.TextFileWriter(filePath, System.Text.Encoding.ASCII);
            string text = reader.ReadAll();
            ni.serialization.JsonSerializer json = new ni.serialization.JsonSerializer();
            json.unSerialize(text);
            AtlasDocument atlas;

            if (json.getObject("meta") != null) {
                atlas = new AtlasDocument(animatorName, atlasPath, ni.leveleditor.AnimatorType.meshAnimator);
                ImportJsonAtlas(json, atlas);
            } else {
                atlas = new AtlasDocument(animatorName, atlasPath, ni.leveleditor.AnimatorType.spineAnimator);
                AddSpineObject(atlas);
            }

            mapToWrite.Put(atlas, outputPath);
        }

        /// <summary>
        /// Adds an index entry for one saved animator file if it parses as JSON with atlas, ver and
        /// format entries.
        /// </summary>
        private static void AddAtlasEntry(string filePath, string localePath, ni.serialization.JsonSerializer.Array atlases) {
            global::Animation2.TextFileWriter reader = new global::Animation2.TextFileWriter(filePath, System.Text.Encoding.UTF8);
            string text = reader.ReadAll();
            ni.serialization.JsonSerializer json;

            json = new ni.serialization.JsonSerializer();
            json.unSerialize(text);

            if (!json.validate() || json.getString("atlas", "") == null || json.getString("ver", "") == null || json.getString("format", "") == null) {
                return;
            }

            string atlasName;

            atlasName = json.getString("atlas", "");

            if (string.IsNullOrEmpty(atlasName)) {
                atlasName = System.IO.Path.GetFileNameWithoutExtension(filePath);

                if (string.IsNullOrEmpty(atlasName)) {
                    return;
                }

                atlasName = atlasName.Substring(0, atlasName.Length - 2);
            }

            // The stored path drops the last six characters and then the locale prefix.
            // "Assets/Resources/Common/Animation/hero/heroMA.txt" with locale
            // "Assets/Resources/Common" becomes "Animation/hero/hero".
            filePath = filePath.Substring(0, filePath.Length - 6);

            if (string.IsNullOrEmpty(filePath)) {
                return;
            }

            filePath = filePath.Replace(localePath + "/", string.Empty);
            ni.serialization.JsonSerializer atlasEntry = atlases.addItem();
            atlasEntry.add("path", filePath);
        }

        /// <summary>
        /// Reads the "pos" children of an AML part as points relative to the parent on
        /// myNodesStack. x and y are pixel values divided by 100 minus the parent's pivot and
        /// offset, with y flipped. A nested movingPart pushes this image as the parent while
        /// partNode's movingPart children are parsed into it.
        /// </summary>
        private static void ParseAmlPoints(ni.serialization.JsonSerializer image, System.Xml.XmlNode partNode, UnityEngine.Texture2D texture) {
            ni.serialization.JsonSerializer.Array points;
            System.Xml.XmlNodeList children;

            points = image.addArray("points", null);
            children = partNode.ChildNodes;

            for (int childIndex = 0; childIndex < children.Count; childIndex++) {
                System.Xml.XmlNode child = children.Item(childIndex);

                if (child == null) {
                    continue;
                }

                if (child.Name == "pos") {
                    System.Xml.XmlAttributeCollection attributes = child.Attributes;

                    if (attributes == null) {
                        continue;
                    }

                    // Peek needs a parent on the stack; ImportAml pushes the animation before its
                    // images are parsed.
                    ni.serialization.JsonSerializer parent = myNodesStack.Peek();
                    float parentPivotX = parent.getFloat("px", 0);
                    // h minus py: with h 2.0 and py 0.5, the parent pivot y used here is 1.5.
                    float parentPivotY = parent.getFloat("h", 0) - parent.getFloat("py", 0);
                    float offsetX = parent.getFloat("ox", 0);
                    float offsetY = parent.getFloat("oy", 0);
                    ni.serialization.JsonSerializer point = points.addItem();

                    if (attributes["time"] != null && !string.IsNullOrEmpty(attributes["time"].Value)) {
                        point.add("t", ni.utils.math.NIMathUtils.ParseToFloat(attributes["time"].Value));
                    }

                    if (attributes["x"] != null && !string.IsNullOrEmpty(attributes["x"].Value)) {
                        // x 150 with parent px 0.3 and ox 0.1 gives 1.5 - 0.3 - 0.1 = 1.1; a
                        // missing x counts as 0 pixels.
                        point.add("x", ni.utils.math.NIMathUtils.ParseToFloat(attributes["x"].Value) / 100 - parentPivotX - offsetX);
                    } else {
                        point.add("x", -parentPivotX - offsetX);
                    }

                    if (attributes["y"] != null && !string.IsNullOrEmpty(attributes["y"].Value)) {
                        point.add("y", -ni.utils.math.NIMathUtils.ParseToFloat(attributes["y"].Value) / 100 + parentPivotY + offsetY);
                    } else {
                        point.add("y", parentPivotY + offsetY);
                    }

                    if (attributes["angle"] != null && !string.IsNullOrEmpty(attributes["angle"].Value)) {
                        // 57.29578 is 180/π, so the angle goes from radians to degrees with its
                        // sign reversed.
                        point.add("r", -ni.utils.math.NIMathUtils.ParseToFloat(attributes["angle"].Value) * 57.29578f);
                    }

                    if (attributes["scaleX"] != null && !string.IsNullOrEmpty(attributes["scaleX"].Value)) {
                        point.add("sX", ni.utils.math.NIMathUtils.ParseToFloat(attributes["scaleX"].Value));
                    }

                    if (attributes["scaleY"] != null && !string.IsNullOrEmpty(attributes["scaleY"].Value)) {
                        point.add("sY", ni.utils.math.NIMathUtils.ParseToFloat(attributes["scaleY"].Value));
                    }

                    if (attributes["alpha"] != null && !string.IsNullOrEmpty(attributes["alpha"].Value)) {
                        point.add("a", ni.utils.math.NIMathUtils.ParseToFloat(attributes["alpha"].Value));
                    }
                } else if (child.Name == "movingPart") {
                    myNodesStack.Push(image);
                    ParseAmlImages(image, partNode, texture);
                    myNodesStack.Pop();
                }
            }
        }

        /// <summary>
        /// Adds an "images" array to parent and fills it from parentNode's movingPart children. The
        /// texture attribute holds six colon-separated numbers read as x, y, width, height, offset
        /// x and offset y. These become size, pivot and texture coordinates, and each image then
        /// gets its points.
        /// </summary>
        private static void ParseAmlImages(ni.serialization.JsonSerializer parent, System.Xml.XmlNode parentNode, UnityEngine.Texture2D texture) {
            ni.serialization.JsonSerializer.Array images;
            System.Xml.XmlNodeList children;

            images = parent.addArray("images", null);
            children = parentNode.ChildNodes;

            for (int childIndex = 0; childIndex < children.Count; childIndex++) {
                System.Xml.XmlNode child = children.Item(childIndex);

                if (child == null || child.Name != "movingPart") {
                    continue;
                }

                System.Xml.XmlAttributeCollection attributes = child.Attributes;

                if (attributes == null) {
                    continue;
                }

                ni.serialization.JsonSerializer image = images.addItem();
                float textureX = 0;
                float textureY = 0;
                float textureWidth = 0;
                float textureHeight = 0;
                float offsetX = 0;
                float offsetY = 0;

                if (attributes["texture"] != null) {
                    string[] textureValues = attributes["texture"].Value.Split(':');
                    textureX = ni.utils.math.NIMathUtils.ParseToFloat(textureValues[0]);
                    textureY = ni.utils.math.NIMathUtils.ParseToFloat(textureValues[1]);
                    textureWidth = ni.utils.math.NIMathUtils.ParseToFloat(textureValues[2]);
                    textureHeight = ni.utils.math.NIMathUtils.ParseToFloat(textureValues[3]);
                    offsetX = ni.utils.math.NIMathUtils.ParseToFloat(textureValues[4]);
                    offsetY = ni.utils.math.NIMathUtils.ParseToFloat(textureValues[5]);
                }

                image.add("ox", offsetX / 100);
                image.add("oy", offsetY / 100);

                if (attributes["name"] != null && !string.IsNullOrEmpty(attributes["name"].Value)) {
                    image.add("name", attributes["name"].Value);
                }

                if (attributes["moving_type"] != null && !string.IsNullOrEmpty(attributes["moving_type"].Value)) {
                    image.add("type", attributes["moving_type"].Value);
                }

                if (attributes["order"] != null && !string.IsNullOrEmpty(attributes["order"].Value)) {
                    image.add("order", ni.utils.math.NIMathUtils.ParseToInt(attributes["order"].Value));
                }

                if (attributes["centerX"] != null && !string.IsNullOrEmpty(attributes["centerX"].Value)) {
                    image.add("px", ni.utils.math.NIMathUtils.ParseToFloat(attributes["centerX"].Value) / 100 - (offsetX / 100f));
                } else {
                    image.add("px", -(offsetX / 100f));
                }

                if (attributes["centerY"] != null && !string.IsNullOrEmpty(attributes["centerY"].Value)) {
                    // Pivot y is flipped against the texture height: height 200, centerY 50 and
                    // offset y 10 give 2.0 - 0.5 + 0.1 = 1.6.
                    image.add("py", (textureHeight / 100f) - ni.utils.math.NIMathUtils.ParseToFloat(attributes["centerY"].Value) / 100f + offsetY / 100);
                } else {
                    image.add("py", textureHeight / 100f + offsetY / 100);
                }

                image.add("w", textureWidth / 100f);
                image.add("h", textureHeight / 100f);
                float texCoordU = textureX / texture.width;
                // v is flipped as in the JSON import, counting from the bottom of the texture.
                float texCoordV = (texture.height - textureHeight - textureY) / texture.height;
                float cropU = textureWidth / texture.width;
                float cropV = textureHeight / texture.height;
                image.add("u", texCoordU);
                image.add("v", texCoordV);
                image.add("cu", cropU);
                image.add("cv", cropV);
                ParseAmlPoints(image, child, texture);
            }
        }

        /// <summary>
        /// Imports an AML file into a spline atlas. It loads the texture named after the file in
        /// the same folder, reads the first "root" element and turns each "Animation" child into an
        /// animation entry with its images. A missing folder or root ends the import without
        /// queuing an atlas.
        /// </summary>
        private static void ImportAml(string localePath, string filePath, string folderPath, ni.utils.str.Str animatorName, string outputPath) {
            global::Animation2.TextFileWriter reader;
            string text;
            System.Xml.XmlDocument document = new System.Xml.XmlDocument();
            System.Xml.XmlNodeList roots;
            AtlasDocument atlas;
            string texturePath;
            UnityEngine.Texture2D texture;

            if (folderPath == null) {
                return;
            }

            texturePath = folderPath.Replace(localePath + "/", string.Empty);
            texture = GameContext.resourceManager.Load<UnityEngine.Texture2D>(ni.utils.str.Str.create(texturePath + "/" + animatorName.String)).Asset();
            reader = new global::Animation2.TextFileWriter(filePath, System.Text.Encoding.ASCII);
            text = reader.ReadAll();
            // With no resolver, external resources referenced by the XML are not fetched while
            // loading.
            document.XmlResolver = null;
            document.LoadXml(text);
            roots = document.GetElementsByTagName("root");

            if (roots.Count == 0) {
                return;
            }

            atlas = new AtlasDocument(animatorName, folderPath + "/" + animatorName.String, ni.leveleditor.AnimatorType.splineAnimator);
            System.Xml.XmlNode root = roots.Item(0);

            if (root != null) {
                ni.serialization.JsonSerializer.Array animations = atlas.Animations;
                System.Xml.XmlNodeList children = root.ChildNodes;

                for (int childIndex = 0; childIndex < children.Count; childIndex++) {
                    System.Xml.XmlNode child = children.Item(childIndex);

                    if (child == null || child.Name != "Animation") {
                        continue;
                    }

                    System.Xml.XmlAttributeCollection attributes = child.Attributes;

                    if (attributes == null) {
                        continue;
                    }

                    ni.serialization.JsonSerializer animation = animations.addItem();
                    animation.add("name", attributes["id"].Value);
                    animation.add("t", ni.utils.math.NIMathUtils.ParseToFloat(attributes["time"].Value));

                    if (attributes["pivotX"] != null && !string.IsNullOrEmpty(attributes["pivotX"].Value)) {
                        animation.add("px", ni.utils.math.NIMathUtils.ParseToFloat(attributes["pivotX"].Value) / 100);
                    }

                    if (attributes["pivotY"] != null && !string.IsNullOrEmpty(attributes["pivotY"].Value)) {
                        // Pivot y is negated and divided by 100.
                        animation.add("py", -ni.utils.math.NIMathUtils.ParseToFloat(attributes["pivotY"].Value) / 100);
                    }

                    // The animation is the parent that its top-level points read their pivot from.
                    myNodesStack.Push(animation);
                    ParseAmlImages(animation, child, texture);
                    myNodesStack.Pop();
                }

                mapToWrite.Put(atlas, outputPath);
            }
        }

        /// <summary>
        /// Wraps AddAtlasEntry so WriteMeshAnimatorTxt can run it after the other entries.
        /// </summary>
        private static global::App.Processing.ActionHandler CreateAtlasJob(string filePath, string localePath, ni.serialization.JsonSerializer.Array atlases) {
            return delegate() {
                AddAtlasEntry(filePath, localePath, atlases);
            };
        }

        /// <summary>
        /// Returns the first match with forward slashes, or an empty string when there is none.
        /// </summary>
        public static string GetEmptyPath(string path) {
            // The animator's own file, found by its name: <name>MA.txt under the animations (an
            // atlas of its own, or the composite editor's custom/ file).
            string[] files = System.IO.Directory.GetFiles("Assets/Resources/Common/Animation", path + "MA.txt", System.IO.SearchOption.AllDirectories);
            return files.Length > 0 ? files[0].Replace("\\", "/") : string.Empty;
        }

        /// <summary>
        /// Rewrites the folder's index. Each .txt under the animation path, other than the index
        /// files, is offered to AddAtlasEntry. The collected entries are written as the "atlases"
        /// array of meshAnimator.txt, or engineMeshAnimator.txt for engine folders. Files under the
        /// Common custom folder are added last, so their entries follow all others.
        /// </summary>
        private static void WriteMeshAnimatorTxt(string animationPath, string localePath, bool isEngine) {
            ni.serialization.JsonSerializer document = new ni.serialization.JsonSerializer();
            ni.serialization.JsonSerializer.Array atlases;
            string fileName;
            System.Collections.Generic.List<global::App.Processing.ActionHandler> customJobs;

            atlases = document.addArray("atlases", null);
            customJobs = new System.Collections.Generic.List<global::App.Processing.ActionHandler>();

            foreach (string file in System.IO.Directory.GetFiles(animationPath, "*.txt", System.IO.SearchOption.AllDirectories)) {
                if (file.Contains("meshAnimator.txt") || file.Contains("engineMeshAnimator.txt")) {
                    continue;
                }

                string filePath = file.Replace("\\", "/");

                if (!filePath.StartsWith("Assets/Resources/Common/Animation/custom")) {
                    AddAtlasEntry(filePath, localePath, atlases);
                } else {
                    customJobs.Add(CreateAtlasJob(filePath, localePath, atlases));
                }
            }

            for (int jobIndex = 0; jobIndex < customJobs.Count; jobIndex++) {
                customJobs[jobIndex]();
            }

            if (isEngine) {
                fileName = "/engineMeshAnimator.txt";
            } else {
                fileName = "/meshAnimator.txt";
            }

            string outputPath = animationPath + fileName;

            // The old index is deleted before the new one is written.
            if (System.IO.File.Exists(outputPath)) {
                System.IO.File.Delete(outputPath);
            }

            global::Animation2.TextFileWriter writer = new global::Animation2.TextFileWriter(outputPath, System.Text.Encoding.UTF8);
            writer.WriteAll(document.serialize());
        }

        /// <summary>
        /// Imports each animation source file of one locale folder and queues a MeshJob that
        /// rebuilds the folder's index later. The MA.txt path derived from each file is deleted
        /// before dispatch, whatever the file's extension. With importFiles false, only the index
        /// job is queued.
        /// </summary>
        private static void ImportFolder(string localePath, bool isGlobal, bool importFiles = true) {
            AnimatorExporter.MeshJob job = new AnimatorExporter.MeshJob();

            job.localePath = localePath;
            job.@global = isGlobal;
            job.path = job.localePath + ("/Animation");

            if (!System.IO.Directory.Exists(job.path)) {
                return;
            }

            if (importFiles) {
                foreach (string file in System.IO.Directory.GetFiles(job.path, "*.*", System.IO.SearchOption.AllDirectories)) {
                    string filePath = file.Replace("\\", "/");
                    string folderPath = global::Animation2.PathUtils.GetDirectoryPath(filePath);
                    ni.utils.str.Str animatorName = ni.utils.str.Str.create(global::Animation2.PathUtils.GetFileNameWithoutExtension(filePath));
                    // For ".../Animation/units/hero.json" in locale "Assets/Resources/Common",
                    // outputPath is ".../Animation/units/heroMA.txt" and atlasPath is
                    // "Animation/units/hero".
                    string outputPath = folderPath + ("/") + animatorName.String + ("MA.txt");
                    string atlasPath = folderPath.Replace(job.localePath + ("/"), string.Empty) + ("/") + animatorName.String;

                    if (System.IO.File.Exists(outputPath)) {
                        System.IO.File.Delete(outputPath);
                    }

                    if (filePath.EndsWith(".lua")) {
                        ImportLuaAtlas(filePath, animatorName, outputPath, atlasPath);
                    } else if (filePath.EndsWith(".tpsheet")) {
                        ImportTpSheet(filePath, animatorName, outputPath, atlasPath);
                    } else if (filePath.EndsWith(".json")) {
                        ImportJsonFile(filePath, animatorName, outputPath, atlasPath);
                    } else if (filePath.EndsWith(".aml")) {
                        ImportAml(job.localePath, filePath, folderPath, animatorName, outputPath);
                    }
                }
            }

            PrepareMeshAnimatorTxtDelegate.Add(job.RunMeshJob);
        }

        /// <summary>
        /// Writes placeholder atlas JSON for lone PNGs in each top-level engine resources folder.
        /// </summary>
        public static void ExportEngineResources() {
            foreach (string directory in System.IO.Directory.GetDirectories("Assets/Engine/Resources", "*.*", System.IO.SearchOption.TopDirectoryOnly)) {
                CreateTempAtlasJsons(directory.Replace("\\", "/"));
            }
        }

        /// <summary>
        /// Writes placeholder atlas JSON for lone PNGs in each top-level game resources folder.
        /// </summary>
        public static void ExportGameResources() {
            foreach (string directory in System.IO.Directory.GetDirectories("Assets/Resources", "*.*", System.IO.SearchOption.TopDirectoryOnly)) {
                CreateTempAtlasJsons(directory.Replace("\\", "/"));
            }
        }

        /// <summary>
        /// For each PNG without an .aml beside it, writes a one-frame JSON that covers the whole
        /// texture with a centred pivot. A JSON carrying the tempJson flag is deleted and rewritten
        /// each run. An existing JSON without the flag is never touched.
        /// </summary>
        private static void CreateTempAtlasJsons(string resourcesPath) {
            string animationPath = resourcesPath + "/Animation";

            if (!System.IO.Directory.Exists(animationPath)) {
                return;
            }

            foreach (string file in System.IO.Directory.GetFiles(animationPath, "*.png", System.IO.SearchOption.AllDirectories)) {
                string imagePath = file.Replace("\\", "/");
                string folderPath = global::Animation2.PathUtils.GetDirectoryPath(imagePath);
                ni.utils.str.Str imageName = ni.utils.str.Str.create(global::Animation2.PathUtils.GetFileNameWithoutExtension(imagePath));

                if (System.IO.File.Exists(folderPath + "/" + imageName + ".aml")) {
                    continue;
                }

                string jsonPath = folderPath + "/" + imageName + ".json";
                bool needsJson = !System.IO.File.Exists(jsonPath);

                if (!needsJson) {
                    global::Animation2.TextFileWriter reader = new global::Animation2.TextFileWriter(jsonPath, System.Text.Encoding.ASCII);
                    string text = reader.ReadAll();
                    ni.serialization.JsonSerializer existingJson = new ni.serialization.JsonSerializer();
                    existingJson.unSerialize(text);
                    needsJson = existingJson.getBool("tempJson", false);

                    if (needsJson) {
                        System.IO.File.Delete(jsonPath);
                    }
                }

                if (!needsJson) {
                    continue;
                }

                string relativeFolder = folderPath.Replace(resourcesPath + "/", "");
                ni.utils.str.Str texturePath = ni.utils.str.Str.create(relativeFolder + "/" + imageName);
                global::Events.ResourceHandle<UnityEngine.Texture2D> texture = GameContext.resourceManager.Load<UnityEngine.Texture2D>(texturePath);

                // A texture that fails to load is logged and skipped.
                if (texture == null) {
                    UnityEngine.Debug.LogError("cannot load texture: " + texturePath);
                    continue;
                }

                ni.serialization.JsonSerializer json = new ni.serialization.JsonSerializer();
                global::Animation2.TextFileWriter writer = new global::Animation2.TextFileWriter(jsonPath, System.Text.Encoding.ASCII);
                json.add("tempJson", true);
                ni.serialization.JsonSerializer frame = json.addArray("frames", null).addItem();
                string[] folderParts = folderPath.Split('/');
                string folderName = folderParts[folderParts.Length - 1];
                string frameName;

                // A name without an underscore gets "_idle0" so SplitFrameName finds a sequence.
                // "props/barrel" becomes "props/barrel_idle0", with object "barrel" and sequence
                // "idle0".
                if (imageName.String.Contains("_")) {
                    frameName = folderName + "/" + imageName;
                } else {
                    frameName = folderName + "/" + imageName + "_idle0";
                }

                frame.add("filename", frameName);
                int width = texture.Asset().width;
                int height = texture.Asset().height;
                ni.serialization.JsonSerializer frameRect = frame.addObject("frame");
                frameRect.add("x", 0);
                frameRect.add("y", 0);
                frameRect.add("w", width);
                frameRect.add("h", height);
                frame.add("rotated", false);
                ni.serialization.JsonSerializer spriteSourceSize = frame.addObject("spriteSourceSize");
                spriteSourceSize.add("x", 0);
                spriteSourceSize.add("y", 0);
                spriteSourceSize.add("w", width);
                spriteSourceSize.add("h", height);
                ni.serialization.JsonSerializer sourceSize = frame.addObject("sourceSize");
                sourceSize.add("w", width);
                sourceSize.add("h", height);
                ni.serialization.JsonSerializer pivot = frame.addObject("pivot");
                pivot.add("x", 0.5f);
                pivot.add("y", 0.5f);
                ni.serialization.JsonSerializer meta = json.addObject("meta");
                meta.add("image", imageName + ".png");
                ni.serialization.JsonSerializer size = meta.addObject("size");
                size.add("w", width);
                size.add("h", height);
                writer.WriteAll(json.serialize());
            }
        }

        /// <summary>
        /// Exports every engine resource folder as one batch. It clears the per-run maps, imports
        /// each folder, builds composites across them and saves each queued atlas. Only then does
        /// it run the index jobs, which read the saved files.
        /// </summary>
        public static void ExportAll(bool importFiles = true) {
            PrepareMeshAnimatorTxtDelegate.Clear();
            animatorNameList.Clear();
            mapToWrite.Clear();
            animatorSerializerList.Clear();
            compositesMap.Clear();
            objectsMap.Clear();

            // A project without engine resources has no such folder; its game resources are still exported.
            if (System.IO.Directory.Exists("Assets/Engine/Resources")) {
                foreach (string directory in System.IO.Directory.GetDirectories("Assets/Engine/Resources", "*.*", System.IO.SearchOption.TopDirectoryOnly)) {
                    ImportFolder(directory.Replace("\\", "/"), true, importFiles);
                }
            }

            BuildComposites();
            // Each atlas is saved to its MA.txt path before any index job runs.
            System.Collections.IEnumerator efor = mapToWrite.GetEnumerator();

            while (efor.MoveNext()) {
                var pair = ((global::Collections.HashMap<AtlasDocument, string>.Entry)efor.Current);
                AtlasDocument atlas = pair.Key;
                string path = pair.Value;
                atlas.Save(path, false);
            }

            for (int jobIndex = 0; jobIndex < PrepareMeshAnimatorTxtDelegate.Count; jobIndex++) {
                PrepareMeshAnimatorTxtDelegate[jobIndex]();
            }
        }

        /// <summary>
        /// Runs the same steps as ExportAll for a single game resources folder, so composites
        /// combine objects from that folder only.
        /// </summary>
        private static void ExportFolder(string resourcesPath, bool importFiles = true) {
            PrepareMeshAnimatorTxtDelegate.Clear();
            animatorNameList.Clear();
            mapToWrite.Clear();
            animatorSerializerList.Clear();
            compositesMap.Clear();
            objectsMap.Clear();
            ImportFolder(resourcesPath.Replace("\\", "/"), false, importFiles);
            BuildComposites();
            System.Collections.IEnumerator efor = mapToWrite.GetEnumerator();

            while (efor.MoveNext()) {
                var pair = ((global::Collections.HashMap<AtlasDocument, string>.Entry)efor.Current);
                AtlasDocument atlas = pair.Key;
                string path = pair.Value;
                atlas.Save(path, false);
            }

            for (int jobIndex = 0; jobIndex < PrepareMeshAnimatorTxtDelegate.Count; jobIndex++) {
                PrepareMeshAnimatorTxtDelegate[jobIndex]();
            }
        }

        /// <summary>
        /// Each top-level game folder is exported on its own, with freshly cleared state.
        /// </summary>
        public static void ExportResourcesFolders(bool importFiles = true) {
            foreach (string directory in System.IO.Directory.GetDirectories("Assets/Resources", "*.*", System.IO.SearchOption.TopDirectoryOnly)) {
                ExportFolder(directory, importFiles);
            }
        }

        /// <summary>
        /// The engine folders are exported as one batch before each game folder.
        /// </summary>
        public static void ExportEverything(bool importFiles = true) {
            // The mappings, reverse sequences and sequence names that the import and the composites read.
            LoadConfigRegistries();
            ExportAll(importFiles);
            ExportResourcesFolders(importFiles);
        }

        /// <summary>
        /// Logs, through the debug logger, a sequence whose name starts with no dictionary entry. A
        /// matching prefix or a missing logger keeps it silent, and with an empty dictionary every
        /// name is logged.
        /// </summary>
        private static void CheckSequenceName(ni.utils.str.Str objectName, ni.utils.str.Str sequenceName, string atlasName) {
            for (int entryIndex = 0; entryIndex < SEQUENCE_DICTIONARY.GetCount(); entryIndex++) {
                if (sequenceName.String.StartsWith(SEQUENCE_DICTIONARY.get(entryIndex))) {
                    return;
                }
            }

            Logger logger = GameContext.GetLogger(LogLevel.debug);

            if (logger == null) {
                return;
            }

            logger.Log("blue", "Подозрительное имя сиквенса: " + sequenceName.String + " для объекта " + objectName + (" в атласе ") + atlasName);
        }

        /// <summary>
        /// Reloads three configs: reverse sequences by animator with duplicates dropped, the
        /// sequence-name dictionary, and the animator mappings. Without a mapping config, the
        /// mapping registries stay empty.
        /// </summary>
        public static void LoadConfigRegistries() {
            SEQ_REVERT_REGISTRY.Clear();
            MAPPING_REGISTRY.Clear();
            MAPPING_TARGET_NAMES.Clear();
            SEQUENCE_DICTIONARY.clear();
            ni.serialization.JsonSerializer revertConfig = ni.serialization.JsonSerializer.createFromCommonTextFile(ni.utils.str.Str.create("Config/sequenceRevert"), false);

            if (revertConfig != null) {
                ni.serialization.JsonSerializer.Array items = revertConfig.getJsonSerializerArray("items");

                if (items != null) {
                    for (int itemIndex = 0; itemIndex < items.size(); itemIndex++) {
                        ni.serialization.JsonSerializer item = items.getItem(itemIndex);
                        ni.utils.str.Str animatorName = item.getStr("animatorName");

                        if (!SEQ_REVERT_REGISTRY.ContainsKey(animatorName)) {
                            SEQ_REVERT_REGISTRY.Add(animatorName, new System.Collections.Generic.List<ni.utils.str.Str>());
                        }

                        ni.utils.str.Str seqName = item.getStr("seqName");

                        if (!SEQ_REVERT_REGISTRY[animatorName].Contains(seqName)) {
                            SEQ_REVERT_REGISTRY[animatorName].Add(seqName);
                        }
                    }
                }
            }

            ni.serialization.JsonSerializer dictionaryConfig = ni.serialization.JsonSerializer.createFromCommonTextFile(ni.utils.str.Str.create("Config/sequenceDictionary"), true);

            if (dictionaryConfig != null) {
                ni.serialization.JsonSerializer.Array dictionarySequences = dictionaryConfig.getJsonSerializerArray("sequences");

                if (dictionarySequences != null) {
                    for (int sequenceIndex = 0; sequenceIndex < dictionarySequences.size(); sequenceIndex++) {
                        ni.serialization.JsonSerializer sequence = dictionarySequences.getItem(sequenceIndex);
                        SEQUENCE_DICTIONARY.add(sequence.getString("name", ""));
                    }
                }
            }

            ni.serialization.JsonSerializer mappingConfig = ni.serialization.JsonSerializer.createFromCommonTextFile(strConfigMeshAnimatorMapping, false);

            if (mappingConfig == null) {
                return;
            }

            ni.serialization.JsonSerializer.Array mappings = mappingConfig.getJsonSerializerArray("animatorMapping");

            // Each mapping is added to its source name's list. A second mapping with the same
            // target name makes Dictionary.Add throw.
            for (int mappingIndex = 0; mappingIndex < mappings.size(); mappingIndex++) {
                ni.utils.str.Str name = mappings.getItem(mappingIndex).getStr("name");
                ni.utils.str.Str targetName = mappings.getItem(mappingIndex).getStr("targetName");
                ni.utils.str.Str targetCategory = mappings.getItem(mappingIndex).getStr("targetCategory");
                ni.utils.str.Str hideIntoCategory = mappings.getItem(mappingIndex).getStr("hideIntoCategory");
                ni.serialization.JsonSerializer.Array mappedSequences = mappings.getItem(mappingIndex).getJsonSerializerArray("sequences");
                // Stays null when the mapping lists no sequence renames.
                global::Collections.HashMap<ni.utils.str.Str, ni.utils.str.Str> sequenceMap = null;

                if (mappedSequences != null) {
                    sequenceMap = new global::Collections.HashMap<ni.utils.str.Str, ni.utils.str.Str>(false, "");

                    for (int sequenceIndex = 0; sequenceIndex < mappedSequences.size(); sequenceIndex++) {
                        sequenceMap.Put(mappedSequences.getItem(sequenceIndex).getStr("name"), mappedSequences.getItem(sequenceIndex).getStr("targetName"));
                    }
                }

                if (!MAPPING_REGISTRY.ContainsKey(name)) {
                    MAPPING_REGISTRY.Add(name, new System.Collections.Generic.List<ni.animation.AnimatorMappingDataHolder>());
                }

                MAPPING_REGISTRY[name].Add(new ni.animation.AnimatorMappingDataHolder(name, targetName, targetCategory, hideIntoCategory, sequenceMap));
                MAPPING_TARGET_NAMES.Add(targetName, name);
            }
        }

        /// <summary>
        /// Slots of one object's sequence, one per camera index. SetSequence must run before
        /// AddSequence, because it records the object's sequence array that AddSequence appends to.
        /// </summary>
        public class SequenceSet {
            private ni.serialization.JsonSerializer.Array mySequences;
            private readonly AnimationObject myOwner;
            private string myName;
            private readonly global::Collections.ItemList<AnimationSequence> mySequencesData = new global::Collections.ItemList<AnimationSequence>(8);

            /// <summary>
            /// The set registers itself as the owner's Builder.
            /// </summary>
            public SequenceSet(AnimationObject owner, string name) {
                myOwner = owner;
                this.Owner.Builder = this;
                this.Name = name;
            }

            public void SetSequence(ni.serialization.JsonSerializer.Array sequences, int index, AnimationSequence sequence) {
                mySequences = sequences;
                mySequencesData.set(index, sequence);
            }

            /// <summary>
            /// Creates a sequence for a camera slot and appends its serializer to the recorded
            /// array and the sequence to the owner's Sequences. Returns the serializer.
            /// </summary>
            public ni.serialization.JsonSerializer AddSequence(int index, string name, int fps) {
                AnimationSequence sequence = new AnimationSequence(this.Owner, name, fps);
                ni.serialization.JsonSerializer serializer = sequence.Serializer;
                mySequences.addItem(serializer);
                mySequencesData.set(index, sequence);
                this.Owner.Sequences.Add(sequence);
                return serializer;
            }

            public AnimationObject Owner {
                get {
                    return myOwner;
                }
            }

            public string Name {
                get {
                    return myName;
                }
                set {
                    myName = value;
                }
            }

            public global::Collections.ItemList<AnimationSequence> SequenceData {
                get {
                    return mySequencesData;
                }
            }
        }

        /// <summary>
        /// One part of a composite: its name, the sequences it has frames for, its z offset, its
        /// part type and its side alignment (-1 left, 1 right, 0 none).
        /// </summary>
        private class PartEntry {
            public readonly ni.utils.str.Str name;
            public readonly System.Collections.Generic.List<ni.utils.str.Str> sequences = new System.Collections.Generic.List<ni.utils.str.Str>();
            public float z;
            public ni.game.based.PartTypeEnum partType;
            public int alignment;

            public PartEntry(ni.utils.str.Str name) {
                this.name = name;
            }

            /// <summary>
            /// Compares by text, unlike the reference checks elsewhere.
            /// </summary>
            public bool HasSequence(string sequenceName) {
                for (int sequenceIndex = 0; sequenceIndex < sequences.Count; sequenceIndex++) {
                    ni.utils.str.Str sequence = sequences[sequenceIndex];

                    if (sequenceName == sequence.String) {
                        return true;
                    }
                }

                return false;
            }
        }

        private class CompositeGroup {
            public readonly System.Collections.Generic.List<PartEntry> myParts = new System.Collections.Generic.List<PartEntry>();

            /// <summary>
            /// The first call for a part fixes its type, z and alignment. Later calls with the same
            /// name, matched by reference, only add new sequence names.
            /// </summary>
            public void AddPart(ni.utils.str.Str partName, ni.utils.str.Str sequenceName, ni.game.based.PartTypeEnum partType, float z, int alignment = 0) {
                PartEntry part = null;

                for (int partIndex = 0; partIndex < myParts.Count; partIndex++) {
                    if (object.ReferenceEquals(myParts[partIndex].name, partName)) {
                        part = myParts[partIndex];
                    }
                }

                if (part == null) {
                    part = new PartEntry(partName);
                    part.partType = partType;
                    part.z = z;
                    part.alignment = alignment;
                    myParts.Add(part);
                }

                if (part.sequences.IndexOf(sequenceName) == -1) {
                    part.sequences.Add(sequenceName);
                }
            }
        }

        /// <summary>
        /// Holds one locale folder so its index can be written after all atlases are saved.
        /// </summary>
        private sealed class MeshJob {
            public string path;
            public string localePath;
            public bool @global;

            internal void RunMeshJob() {
                AnimatorExporter.WriteMeshAnimatorTxt(path, localePath, @global);
            }
        }
    }
}
