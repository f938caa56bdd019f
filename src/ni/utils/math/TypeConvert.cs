/*
 * Converts boxed numbers to int or float by checking the runtime type and converting from it;
 * anything else falls through to a direct unboxing cast.
 */
using System;
using App;

namespace ni.utils.math {
    public static class TypeConvert {
        public static int asInt(object value) {
            try {
                if (value is float f) return (int) f;

                if (value is double doubleValue) return (int) doubleValue;

                if (value is long longValue) return (int) longValue;

                // The direct cast only unboxes an int; any other remaining type throws, and the
                // catch logs its runtime type and rethrows.
                return (int) value;
            } catch (InvalidCastException ) {
                GameContext.GetLogger(LogLevel.error)?.Log("red", "type = " + value.GetType());
                throw;
            }
        }

        public static float asFloat(object value) {
            // A boxed int or long must be unboxed to its own type before widening, because casting
            // it straight to float throws.
            if (value is int) return (int) value;

            if (value is long) return (long) value;

            if (value is double) return (float) (double) value;

            return (float) value;
        }
    }
}
