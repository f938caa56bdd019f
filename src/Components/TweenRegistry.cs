/*
 * Keeps the tweens that belong to one component. Named tweens sit in a red-black tree ordered by
 * name, and unnamed ones sit in a plain list. AddTween replaces a tween that has the same name,
 * and the old one is finalised and destroyed first. FindTween and destroyTween search the tree
 * with one static probe tween that carries only a name. DestroyAllTweens finalises and destroys
 * every tween with completion delegates suppressed, then empties both stores.
 */
using System.Collections;
using System.Collections.Generic;
using Collections;
using Core;
using ni.tween;
using ni.utils.str;

namespace Components
{
    public class TweenRegistry : ComponentKey    {
        public   static readonly int         index = Animation2.TypeRegistry.getTypeInfo(typeof(TweenRegistry)).getIndex();
        readonly ObjectRedBlackTree          myTweens     = new ObjectRedBlackTree(tweenNameComparer);
        readonly List<ITween>                myNoNameTweens  = new List<ITween>();

        /// <summary>
        /// Orders tweens by name. A null name sorts after any non-null name, so Compare(null, "a")
        /// returns 1 and Compare("a", null) returns -1.
        /// </summary>
        class TweenNameComparer : IComparer {
            public    int Compare(object x, object y) {
                var a = ((ITween) x).getName();
                var b = ((ITween) y).getName();

                if (a == null && b == null) {
                    return 0;
                }

                if (a == null) {
                    return 1;
                }

                if (b == null) {
                    return -1;
                }

                return a.CompareTo(b);
            }
        }

        static readonly TweenNameComparer tweenNameComparer = new TweenNameComparer();

        public override void DestroyAllTweens() {
            for (var i = 0; i < myNoNameTweens.Count; i++) {
                var tween = myNoNameTweens[i];
                
                tween.finalise(true);
                tween.destroy(true);
            }

            // Taking the maximum node again after each removal avoids walking a tree that is
            // changing under the loop.
            var it = myTweens.MaxNode();
            while (it != null) {
                var tween = (ITween) it.Key;
                
                tween.finalise(true);
                tween.destroy(true);
                myTweens.RemoveNode(it);
                it = myTweens.MaxNode();
            }
            
            myTweens.Clear();
            
            myNoNameTweens.Clear();
        }

        public override void Reset() {
        }

        public void AddTween(Str name, ITween tween) {
            if (name == null) {
                myNoNameTweens.Add(tween);

                return;
            }

            // The name has to be set before Find, because the comparer reads it from the tween
            // itself.
            tween.setName(name);
            var it = myTweens.Find(tween);

            if (it != null) {
                var foundTween = (ITween) it.Key;
                
                // The replaced tween is finalised and destroyed without suppressing its completion
                // delegate. The new tween goes into the same node, which keeps the tree order
                // because both tweens share the same name.
                foundTween.finalise();
                foundTween.destroy();
                it.Key = tween;
            }
            else
                myTweens.Insert(tween);
        }

        /// <summary>
        /// A lookup probe whose only working members are the name accessors; every other member
        /// does nothing.
        /// </summary>
        class NameSearchTween : ITween {
            Str myName;
            public  ITween repeatable(bool flag) { return null;}
            public  bool   isUseGameplayTime() {           return false;}

            public void setDuration(float sec)    { }

            public void setTweenCompletedDelegate(TweenCompleted cb) { }

            public ITween nextTween(float duration, object target, TweenEaseFunc easeFunc, TweenSetter setter) { return null;}

            public void destroy(bool suppressCompletedDelegate = false) { }

            public void finalise(bool suppressCompletedDelegate = false) { }

            public void update(bool suppressCompletedDelegate = false) { }

            public float remainingTime() { return 0;}

            public bool isCompleted() {        return false;}

            public void rewind()      { }

            public void  setName(Str name) {        myName     = name;}
            public Str getName()  { return myName; }
        }

        /// <summary>
        /// One probe is shared by all registries, and its name is overwritten on each lookup.
        /// </summary>
        static readonly NameSearchTween tweenSearcher = new NameSearchTween();

        public ITween FindTween(Str id) {
            tweenSearcher.setName(id);

            var it = myTweens.Find(tweenSearcher);

            if (it != null) {
                return (ITween) it.Key;
            }

            return null;
        }

        public void destroyTween(Str key, bool withFinalise = false) {
            tweenSearcher.setName(key);

            var it = myTweens.Find(tweenSearcher);

            if (it != null) {
                var   tween = (ITween) it.Key;

                if (withFinalise) {
                    tween.finalise();
                }

                // With finalise the completion delegate is not suppressed again on destroy;
                // without finalise it is suppressed, so destroyTween(key) ends the tween silently.
                tween.destroy(!withFinalise);
                myTweens.RemoveNode(it);
            }
        }
    }
}
