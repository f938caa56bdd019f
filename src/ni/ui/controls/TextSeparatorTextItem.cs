/*
 * Exposes three named text parts of a loaded mesh animator. They are looked up once unSerialize
 * has run, and until then the properties return null.
 */
using ni.animation.mesh;
using ni.game.based.text;
using ni.utils.str;
using ni.serialization;

namespace ni.ui.controls
{
    public class TextSeparatorTextItem: MeshAnimator
    {
        TextObjectTMP myCurrentValue;
        TextObjectTMP mySeparator;
        TextObjectTMP myTotalValue;
        static readonly Str str_currentValue = Str.create("currentValue");
        static readonly Str str_separator = Str.create("separator");
        static readonly Str str_totalValue = Str.create("totalValue");

        public TextObjectTMP CurrentValue
        {
            get
            {
                return myCurrentValue;
            }
        }

        public TextObjectTMP Separator
        {
            get
            {
                return mySeparator;
            }
        }

        public TextObjectTMP TotalValue
        {
            get
            {
                return myTotalValue;
            }
        }

        /// <summary>
        /// The parts are fetched by name only after the base load, then cast; the cast throws if a
        /// part of that name is not a TextObjectTMP.
        /// </summary>
        public override void unSerialize(JsonSerializer serializer)
        {
            base.unSerialize(serializer);
            myCurrentValue = (TextObjectTMP)getPart(str_currentValue);
            mySeparator = (TextObjectTMP)getPart(str_separator);
            myTotalValue = (TextObjectTMP)getPart(str_totalValue);
        }
    }
}
