/*
 * Loads a tab-separated sound table into entries keyed by name and answers lookups by rolling a
 * silence chance and picking one of the entry's files. A keyed row starts an entry; following rows
 * with an empty key add alternative files to it.
 */
using System;
using Animation2;
using Collections;
using ni.utils.math;
using ni.utils.str;
using UnityEngine;

namespace App.Processing
{
    public class SoundRegistry
    {
        private readonly HashMap<Str, SoundEntry> myMap = new HashMap<Str, SoundEntry>(false, "");

        public void LoadRegistry()
        {
            myMap.Clear();

            string text;
            // A local DontCommit copy wins over the bundled Resources asset. With neither, the
            // registry stays empty after the Clear above.
            TextFileWriter config = new TextFileWriter("Assets/DontCommit/Resources/Common/Config/SoundsRegistry.txt", System.Text.Encoding.UTF8);
            if (config.Exists())
            {
                text = config.ReadAllWithEncoding(System.Text.Encoding.UTF8);
            }
            else
            {
                TextAsset textAsset = (TextAsset)Resources.Load("Common/Config/SoundsRegistry");
                if (textAsset == null)
                    return;
                text = textAsset.text;
            }

            // Both CRLF and LF line endings split rows.
            var lines = text.Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);

            // Files from key-less rows before the first keyed row land in this entry, which is
            // never added to the map.
            SoundEntry stake = new SoundEntry();

            for (int i = 0; i < lines.Length; i++)
            {
                var cells = lines[i].Split('\t');

                // Columns are key, silence percent, file name, volume percent and resource path;
                // shorter rows are skipped.
                if (cells.Length >= 5)
                {
                    var key = (cells[0]);
                    Str fileName = Str.create(cells[2]);

                    if (string.IsNullOrEmpty(key))
                    {
                        stake.myFiles.Add(fileName);
                        stake.myPathMap.Put(fileName, Str.create((cells[4])));
                    }
                    else
                    {
                        stake = new SoundEntry
                        {
                            myKey = Str.create(key),
                        };

                        int.TryParse(cells[1], out int percent);
                        stake.mySilenceProbability = percent;

                        float.TryParse(cells[3], out float volume);
                        // A zero or unparsable volume keeps the default 1; 80 becomes 0.8.
                        if (volume != 0f)
                        {
                            stake.myVolume = volume / 100f;
                        }

                        stake.myFiles.Add(fileName);
                        stake.myPathMap.Put(fileName, Str.create((cells[4])));

                        myMap.Put(stake.myKey, stake);
                    }
                }
            }
        }

        /// <summary>
        /// Returns null when the name is unknown or the roll falls at or below the silence
        /// percentage, which callers treat as play nothing. Otherwise the roll minus that
        /// percentage, modulo the file count, picks the index: with silence 20, three files and a
        /// roll of 70, index is 50 % 3 = 2.
        /// </summary>
        public SoundEntry PickRandomFile(Str name, out int index)
        {
            index = -1;

            SoundEntry stake = myMap[name];

            if (stake != null)
            {
                int randomness = NIMathUtils.randomNormal(1, 100);

                if (randomness > stake.mySilenceProbability)
                {
                    randomness -= stake.mySilenceProbability;
                    index = randomness % stake.myFiles.Count;
                    return stake;
                }
            }

            return null;
        }
    }
}
