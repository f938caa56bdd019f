/*
 * Per-type pools of reusable List<T> and PooledList<T>. Each closed T gets its own static maps,
 * keyed only by typeof(T). Pop returns a stacked list or a new one, and push clears the list
 * before stacking it.
 */
namespace ni.algo.cache {
    using System;
    using System.Collections.Generic;
    using Collections;
    using Events;

    public static class CacheUtils<T> {
        private static readonly HashMap<Type, Stack<List<T>>> map = new HashMap<Type, Stack<List<T>>>(true, "CacheUtils");

        private static readonly HashMap<Type, Stack<PooledList<T>>> mapUniqueLists = new HashMap<Type, Stack<PooledList<T>>>(true, "CacheUtils");

        public static List<T> popList() {
            Type key = typeof(T);
            // The map yields null for a missing key, so the stack is created on the first pop.
            Stack<List<T>> stack = map[key];
            if (stack == null) {
                stack = new Stack<List<T>>();
                map.Put(key, stack);
            }
            if (stack.Count != 0) {
                return stack.Pop();
            }
            return new List<T>();
        }

        public static void pushList(List<T> list) {
            list.Clear();
            // Assumes popList has already run for T; before that, no stack exists to push onto.
            map[typeof(T)].Push(list);
        }

        public static PooledList<T> popUniqueList() {
            Type key = typeof(T);
            Stack<PooledList<T>> stack = mapUniqueLists[key];
            if (stack == null) {
                stack = new Stack<PooledList<T>>();
                mapUniqueLists.Put(key, stack);
            }
            if (stack.Count != 0) {
                return stack.Pop();
            }
            return new PooledList<T>(4, false, "");
        }

        public static void pushUniqueList(PooledList<T> list) {
            list.Clear();
            mapUniqueLists[typeof(T)].Push(list);
        }
    }
}
