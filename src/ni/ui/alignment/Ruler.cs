/*
 * Watches a set of CalcVars and recomputes an aggregate of them. addSource registers a value
 * listener and keeps its id, and each call of that listener runs applyRuler, which calls the
 * subclass's calculate and then the one registered delegate. Holders store no right or bottom
 * edge, so the watch methods for those build a private CalcRule that sums position and size into a
 * new CalcVar, and then watch that CalcVar instead. clear detaches every listener and removes
 * every rule.
 */
using System;
using System.Collections.Generic;
using App.Processing;
using Collections;
using Events;
using ni.utils.str;
using ni.game.based;
using ni.utils.calc;

namespace ni.ui.alignment
{
   public class Ruler
   {
      /// <summary>
      /// Maps each watched CalcVar to the listener id returned by addValueListener; clear needs
      /// that id to detach the listener.
      /// </summary>
      protected readonly KeyedRegistry<CalcVar, ulong> mySources = new KeyedRegistry<CalcVar, ulong>(false, "");
      private readonly ItemList<CalcRule> myRules = new ItemList<CalcRule>(8);

      private ActionHandler myDelegate;

      private float myResult;

      #region global methods

      protected void setResult(float result)
      {
         myResult = result;
      }
      public float getResult()
      {
         return myResult;
      }

      /// <summary>
      /// Replaces any earlier delegate rather than adding to it, so only one callback is kept.
      /// </summary>
      public void addDelegate(ActionHandler voidDelegate)
      {
         myDelegate = voidDelegate;
      }

      public void addSource(CalcVar src)
      {
         ulong srcGuid = src.addValueListener(SetValueListener);
         mySources.Add(src, srcGuid);
      }

      public void watchLeftX(BaseObject baseObject)
      {
         addSource(baseObject.getAlignmentHolder().getAbsoluteX());
      }

      public void watchTopY(BaseObject baseObject)
      {
         addSource(baseObject.getAlignmentHolder().getAbsoluteY());
      }

      public void watchRightX(BaseObject baseObject)
      {
         CalcVar rightX = new CalcVar(Str.Empty, 0);
         CalcRule rule = new CalcRule(Str.Empty, rightX);
         myRules.Add(rule);

         rule.addSourceValue(baseObject.getAlignmentHolder().getAbsoluteX());
         rule.addSourceValue(baseObject.getAlignmentHolder().getWidthCalcVar());

         // Reads the sources in the order they were added, so it computes x + width; for example,
         // x 10 and width 30 give 40.
         rule.delegateCalcFunction = () => {
            List<CalcVar> srcValues = rule.getSourceValues();
            return srcValues[0].getValue() + srcValues[1].getValue();
         };
         // Runs before addSource, so the initial value is in place when watching starts, and this
         // first computation cannot trigger the ruler.
         rule.calculate();

         addSource(rightX);
      }

      public void watchBottomY(BaseObject baseObject)
      {
         CalcVar bottomY = new CalcVar(Str.Empty, 0);
         CalcRule rule = new CalcRule(Str.Empty, bottomY);
         myRules.Add(rule);

         rule.addSourceValue(baseObject.getAlignmentHolder().getAbsoluteY());
         rule.addSourceValue(baseObject.getAlignmentHolder().getHeightCalcVar());

         rule.delegateCalcFunction = () => {
            List<CalcVar> srcValues = rule.getSourceValues();
            return srcValues[0].getValue() + srcValues[1].getValue();
         };
         rule.calculate();

         addSource(bottomY);
      }

      public void clear()
      {
         myDelegate = null;

         for(int i = mySources.Count() - 1; i >= 0; i--)
         {
            CalcVar item = mySources.GetKey(i);
            item.removeValueListener(mySources.GetValue(item));
         }
         mySources.Clear();

         myResult = 0;

         for(int i = myRules.Count() - 1; i >= 0; i--)
         {
            myRules.Get(i).removeRule();
         }
         myRules.Clear();
      }

      #endregion

      private void SetValueListener(CalcVar calcVar, float oldValue, float newValue)
      {
         applyRuler();
      }

      public void applyRuler()
      {
         calculate();
         if(myDelegate != null)
         {
            myDelegate();
         }
      }

      /// <summary>
      /// The base version leaves the result unchanged; subclasses such as MinRuler and MaxRuler
      /// override it.
      /// </summary>
      public virtual void calculate()
      {
      }
   }
}
