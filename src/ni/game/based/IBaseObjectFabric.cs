namespace ni.game.based {
    using System;
    /// <summary>
    /// Makes the objects of one kind, e.g. the windows that WindowManager opens by path: a new
    /// instance, and whether it is then filled from its data file.
    /// </summary>
    public interface IBaseObjectFabric {
        Boolean needLoadFromFile();

        BaseObject createInstance();
    }
}
