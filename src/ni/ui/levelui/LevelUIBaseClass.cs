/*
 * Builds one level UI object of type T, named after the type, set up by onObjectCreated, parented
 * under the boot manager's transform and left inactive.
 */
using App;
using ni.game.based;

namespace ni.ui.levelui{
public abstract class LevelUIBaseClass<T> where T : LevelUIBase{
    public static LevelUIBase build(){
        var levelBaseUI = (LevelUIBase) BaseObject.startObjectCreation<T>();
        levelBaseUI.name = typeof(T).ToString();
        levelBaseUI.onObjectCreated();
        levelBaseUI.transform.parent = GameContext.GetBootManager().transform;
        levelBaseUI.setActive(false);
        return levelBaseUI;
    }
}
}
