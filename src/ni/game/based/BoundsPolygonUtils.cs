/*
 * Holds the display colour for each kind of bounds polygon part and picks one by part type. The
 * public Color fields are turned into Vector4 copies once, and getColorByMode returns those as
 * Color through Unity's implicit Vector4-to-Color conversion.
 */
using ni.utils.str;
using UnityEngine;

namespace ni.game.based {
    public static class BoundsPolygonUtils {
        public static readonly Color _HotZoneColor = Color.cyan;
        public static readonly Color _BoundsColor = Color.yellow;
        public static readonly Color _LockAreaColor = StringUtils.fromHex("D726D0");
        public static readonly Color _GameLogicBoundsColor = Color.green;

        private static readonly Vector4 myHotZoneColor = StringUtils.vector4FromColor(_HotZoneColor);
        private static readonly Vector4 myBoundsColor = StringUtils.vector4FromColor(_BoundsColor);
        private static readonly Vector4 myLockAreaColor = StringUtils.vector4FromColor(_LockAreaColor);
        private static readonly Vector4 myGameLogicBoundsColor = StringUtils.vector4FromColor(_GameLogicBoundsColor);
        private static readonly Vector4 myNoneColor = StringUtils.vector4ColorFromHex("");

        /// <summary>
        /// Only hotzone, bounds, blockerBounds and gameLogicBounds have a colour. Any other mode
        /// falls out of the switch and returns default, which is Color(0, 0, 0, 0), a fully
        /// transparent black.
        /// </summary>
        public static Color getColorByMode(PartTypeEnum mode) {
            switch (mode) {
                case PartTypeEnum.hotzone:
                    return myHotZoneColor;
                case PartTypeEnum.bounds:
                    return myBoundsColor;
                case PartTypeEnum.blockerBounds:
                    return myLockAreaColor;
                case PartTypeEnum.gameLogicBounds:
                    return myGameLogicBoundsColor;
            }

            return default;
        }
    }
}
