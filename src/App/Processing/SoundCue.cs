/*
 * Plain record of one cue read from JSON: sound key, variable, role, label, a special value and a
 * time range.
 */
using ni.serialization;
using ni.utils.str;

namespace App.Processing
{
    public class SoundCue
    {
        public Str SoundKey;
        public Str VariableName;
        public Str Role;
        public Str Label;
        public int SpecialValue;
        public int MinTime;
        public int MaxTime;

        public void LoadFromJson(JsonSerializer x)
        {
            SoundKey = x.getStr("soundKey");
            VariableName = x.getStr("variable");
            Role = x.getStr("role");
            Label = x.getStr("label");
            SpecialValue = x.getInt("specialValue", 0);
            MinTime = x.getInt("minTime", 25000);
            // MaxTime defaults to MinTime, so a cue without either gets 25000 for both.
            MaxTime = x.getInt("maxTime", MinTime);
        }
    }
}
