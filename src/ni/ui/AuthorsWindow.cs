using ni.ui.controls.scroll;
using UnityEngine;
using ni.utils.str;
using ni.game.based;
using App;
using App.Processing;

namespace ni.ui
{
    public class AuthorsWindow : UIWindowBase
    {
        /// <summary>
        /// Static and readonly, so the probe runs once per process when the type is initialized;
        /// the locale must be ready by then, and later language changes do not alter the count.
        /// </summary>
        private static readonly uint myItemsCount = getItemsCount();

        public override void onObjectCreated()
        {
            base.onObjectCreated();

            mySlider = findChildByNameAndTypeDeep<NISlideAreaNew>("NISlideAreaNew");
            setup();
        }

        public void setBackButtonAction(ActionHandler voidDelegate)
        {
            if (myBackButtonMesh != null)
            {
                // Without a back button no listener is attached.
                myBackButtonMesh.addListener((evt) => { voidDelegate(); });
            }
        }

        private static uint getItemsCount()
        {
            uint result = 0;
            // Counts keys until the locale hands one back unchanged. Example: keys 1 to 3
            // translate and key 4 does not, so the result is 3.
            while (true)
            {
                string str = StringUtils.createString("%credits_", (result + 1).ToString(), "%");
                if (GameContext.locale.GetString(Str.create(str)) == str)
                {
                    return result;
                }
                result++;
            }
        }

        private void setup()
        {
            var container = mySlider.getContentContainer();
            container.setGridItemTemplate("Data/Windows/AuthorsBoxLine");
            container.setParameters(1, 0, 0.1f, 0.1f);
            container.setup((Str.isNullOrEmpty(ConfigConstants.CopyrightLocalizationKey())) ? myItemsCount : myItemsCount + 10,
                (id, item) =>
                {
                    if (id < myItemsCount)
                    {
                        ((BaseObject)item).setText("lineText", StringUtils.createString("%credits_", (id + 1).ToString(), "%"));
                    }
                    else if (id == myItemsCount)
                    {
                        ((BaseObject)item).setText("lineText", ConfigConstants.CopyrightLocalizationKey().String);
                    }
                    else
                    {
                        ((BaseObject)item).setText("lineText", string.Empty);
                    }
                });

            var tween = new ni.tween.TweenChain(
                                   new ni.tween.Tween((myItemsCount * 1.2f), 0, 1, ni.tween.ease.EaseLinear.easeNone,
                                                                (float value) =>
                                                                {
                                                                    mySlider.setContentPosition(value);
                                                                },
                                                                false
                                                     )
                                        , false
                               ).repeatable(true);

            ni.tween.TweenEngine.addTween(tween);
            addDestroyHandler(() =>
            {
                tween.destroy();
            });
        }

        private NISlideAreaNew mySlider;
    }
}
