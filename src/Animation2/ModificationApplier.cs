/*
 * Holds the BaseObject given at construction, and apply forwards to its applyModifications; the
 * class is marked Serializable and adds no other logic.
 */
using System;
using ni.game.based;

namespace Animation2
{
    [Serializable]
    public class ModificationApplier
    {
        #region Private Fields

        private BaseObject myObject;
        #endregion

        #region Public Methods

        public ModificationApplier(BaseObject baseObject)
        {
            myObject = baseObject;
        }

        public void apply()
        {
            myObject.applyModifications();
        }
        #endregion
    }
}
