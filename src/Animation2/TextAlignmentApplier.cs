/*
 * Holds the TextObjectTMP given at construction, and apply forwards to its applyAlignment; the
 * class is marked Serializable and has no other state.
 */
using System;
using ni.game.based.text;

namespace Animation2
{
    [Serializable]
    public class TextAlignmentApplier
    {
        #region Private Fields

        private TextObjectTMP myTextObjectTMP;
        #endregion

        #region Public Methods

        public TextAlignmentApplier(TextObjectTMP text)
        {
            myTextObjectTMP = text;
        }

        public void apply()
        {
            myTextObjectTMP.applyAlignment();
        }
        #endregion
    }
}
