/*
 * One row of the base guide: an icon, a text taken from a GuideForBase entry, and an optional
 * category title. initialize fills the text directly and builds the icon through setIcon. An empty
 * category collapses and hides the title container so the row lays out without it.
 */
using App;
using ni.animation;
using ni.animation.mesh;
using ni.game.based;
using ni.game.based.text;
using ni.ui;
using ni.ui.alignment;
using ni.utils.math;
using ni.utils.str;
using ni.utils.ui;
using UnityEngine;
namespace rescueteam.ui.extra;

public class BaseGuideItemControl: MeshAnimator
{
    private TextObjectTMP myLocaleKeyText;
    private TextObjectTMP myTitle;
    private BaseObject myCategoryContainer;
    private BaseObject myIconContainer;

    // положение по умолчанию для иконки
    private static readonly Vector3 defaultPositionForIcon = new (1.11f, 1.05f, -0.001f);

    public override void onObjectCreated()
    {
        base.onObjectCreated();
        myIconContainer = findChildByHierarchyPath("iconAndText/iconContainer");
        myLocaleKeyText = (TextObjectTMP)findChildByHierarchyPath("iconAndText/text");
        myCategoryContainer = findChildByNameAndTypeDeep<BaseObject>("titleAndBack");
        myTitle = myCategoryContainer.findChildByNameAndTypeDeep<TextObjectTMP>("text");
    }
    
    public void initialize(GuideForBase guideForBase)
    {
        setIcon(guideForBase.myIconName, guideForBase.myIconSequence, guideForBase.myIconPosition,
            guideForBase.myIconScale);
        myLocaleKeyText.setText(guideForBase.myLocaleKey.String, "");

        Str category = guideForBase.myCategoryLocale;
        if (Str.isNullOrEmpty(category))
        {
            // The empty category shrinks to height 0.2 and width 0 and is left out of resizing as
            // well as hidden.
            myCategoryContainer.setWindowHeight(0.2f);
            myCategoryContainer.setWindowWidth(0);
            myCategoryContainer.IgnoredChildForResize = true;
            myCategoryContainer.setActive(false);
        }
        else
        {
            myTitle.setText(category.String, "");
            myCategoryContainer.IgnoredChildForResize = false;
            myCategoryContainer.setActive(true);
        }
    }
    
    private MeshAnimator setIcon(Str iconName, Str iconSequence = null,
        Vector2 position = default , Vector2 scale = default)
    {
        // A missing animation logs a debug message and is replaced by an error animator, so the
        // row is never left without an icon.
        var icon = AnimatorRegistry.createFromJson<MeshAnimator>(iconName, false, false, null, null, null,false,false);
        if (icon == null)
        {
            GameContext.GetLogger(LogLevel.debug)?.Log("Нету иконки="+iconName);
            icon = MeshAnimator.createErrorAnimator<MeshAnimator>(iconName);
        }

        Str[] split;
        if (!Str.isNullOrEmpty(iconSequence))
        {
            if (iconSequence.String.Contains("/"))
            {
                // "name/3" sets sequence "name" and camera index 3; a value split into other than
                // two parts, like "a/b/c", sets nothing.
                split = iconSequence.split('/');
                if (split.Length == 2)
                {
                    icon.setSequence(split[0], SequenceSwitchType.Force);
                    icon.setCameraIndex(NIMathUtils.ParseToInt(split[1].String));
                }
            }
            else
            {
                icon.setSequence(iconSequence, SequenceSwitchType.Force);
                // A plain sequence name uses camera index 5.
                icon.setCameraIndex(5);
            }
        }

        // With neither position nor scale given, the icon is centred in the container. Otherwise
        // the container is emptied, the icon is placed at the given position (or at
        // defaultPositionForIcon when only scale is given), repacking is turned off, and any scale
        // is applied.
        if (scale == default && position == default)
        {
            UIUtils.addIcon(myIconContainer, icon,
                new CenterLayout(icon, myIconContainer, Anchor.CENTER, 0, 0), false, false, true);
        }
        else
        {
            if (position == default)
            {
                position = defaultPositionForIcon;
            }
            UIUtils.destroyAllChildAndClearLayouts(myIconContainer);
            myIconContainer.addChild(icon, 
                new Vector3(position.x, position.y, defaultChildPosition.z) , true);
            myIconContainer.NeedRepack = false;
            if (scale != default)
            {
                icon.TransformDataComponent.SetScale(scale.x, scale.y);
                icon.TransformDataComponent.ApplyChanges();
            }
        }
        // The icon's per-frame updates are disabled, so it stays on its set sequence and frame.
        icon.DeltaTimeUpdaterComponent.SetUpdateEnabled(false);
        return icon;
    }
}
