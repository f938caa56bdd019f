/*
 * Holds one object's x, y, width and height CalcVars, and a two-sided registry of the CalcRules
 * that tie it to other holders. Each rule added through addAlignmentRule is wrapped in a RuleLink,
 * and that link is stored in the lists of both its source and its target, so either side can find
 * and remove it. Every removal path takes the link out of both lists and calls removeRule on its
 * CalcRule. The link list is created lazily, and read-only lookups fall back to a shared empty
 * list.
 */
using System.Collections.Generic;
using ni.game.based;
using ni.utils.math;
using ni.utils.str;
using ni.utils.calc;

namespace ni.ui.alignment
{
   public class AlignmentHolder
   {
      /// <summary>
      /// These instance initializers read the static Str fields declared below, and static
      /// initialization finishes before any instance is built, so their order in the file does not
      /// matter.
      /// </summary>
      private readonly CalcVar myCalcVarX = new CalcVar(str_x, 0);
      private readonly CalcVar myCalcVarY = new CalcVar(str_y, 0);
      private readonly CalcVar myCalcVarHeight = new CalcVar(str_height, 0, 0.0001f, CalcVar.POSITIVE_STRONG_VALIDATOR);
      private readonly CalcVar myCalcVarWidth = new CalcVar(str_width, 0, 0.0001f, CalcVar.POSITIVE_STRONG_VALIDATOR);

      private static readonly Str str_x = Str.create("x");
      private static readonly Str str_y = Str.create("y");
      private static readonly Str str_width = Str.create("width");
      private static readonly Str str_height = Str.create("height");

      /// <summary>
      /// One link object is shared by both endpoints' lists, so removing it by reference from each
      /// list keeps the two sides in step.
      /// </summary>
      class RuleLink{
         public AlignmentHolder Source;
         public AlignmentHolder Target; 
         public CalcRule myCalcRule;
      }

      private List<RuleLink> myAlignmentLinks;

      #region alignments controlling

      /// <summary>
      /// getAlignmentLinks(false) returns this list when no list exists yet. It must stay empty, so
      /// it is only looped over or cleared, and nothing is added to it.
      /// </summary>
      private static readonly List<RuleLink> EMPTY = new List<RuleLink>();

      /// <summary>
      /// The link records this holder as Source and linkedObject as Target. For example,
      /// a.addAlignmentRule(b, r) puts the same link into both a's list and b's list.
      /// </summary>
      public void addAlignmentRule(AlignmentHolder linkedObject, CalcRule rule)
      {
         RuleLink link = new RuleLink();
         link.myCalcRule = rule;
         link.Source = this;
         link.Target = linkedObject;
         _addAlignmentRule(link);
         linkedObject._addAlignmentRule(link);
      }

      public void removeAlignmentRules(AlignmentHolder linkedObject)
      {
         List<RuleLink> links = getAlignmentLinks(false);
         // Walks backwards because _removeAlignmentRule takes the link out of this same list
         // during the loop.
         for(int i = links.Count - 1; i >= 0; i--)
         {
            var link = links[i];
            if(link.Source == linkedObject || link.Target == linkedObject)
            {
               _removeAlignmentRule(link);
               linkedObject._removeAlignmentRule(link);
               link.myCalcRule.removeRule();
            }
         }
      }

      public void removeAlignmentRule(CalcRule rule)
      {
         List<RuleLink> links = getAlignmentLinks(false);
         for(int i = links.Count - 1; i >= 0; i--)
         {
            var link = links[i];
            if(link.myCalcRule == rule)
            {
               link.Source._removeAlignmentRule(link);
               link.Target._removeAlignmentRule(link);
               link.myCalcRule.removeRule();
            }
         }
      }

      /// <summary>
      /// Matches links in either direction, so it is true whether this holder was the Source or the
      /// Target of the rule.
      /// </summary>
      public bool hasAlignmentRule(AlignmentHolder linkedObject)
      {
         List<RuleLink> links = getAlignmentLinks(false);
         for(int i = links.Count - 1; i >= 0; i--)
         {
            var link = links[i];
            if(link.Source == linkedObject || link.Target == linkedObject)
            {
               return true;
            }
         }

         return false;
      }

      public void removeAlignmentRules()
      {
         List<RuleLink> links = getAlignmentLinks(false);
         for(int i = links.Count - 1; i >= 0; i--)
         {
            RuleLink link = links[i];
            link.myCalcRule.removeRule();
            // Only the other endpoint's list is edited inside the loop; this holder's own list is
            // emptied in one step by the Clear after it.
            if(link.Source == this)
            {
               link.Target._removeAlignmentRule(link);
            }
            else
            {
               link.Source._removeAlignmentRule(link);
            }
         }

         links.Clear();
      }

      private List<RuleLink> getAlignmentLinks(bool autoCreate)
      {
         if(myAlignmentLinks == null)
         {
            if(autoCreate)
            {
               myAlignmentLinks = new List<RuleLink>();
            }
            else
            {
               return EMPTY;
            }
         }

         return myAlignmentLinks;
      }

      private void _addAlignmentRule(RuleLink link)
      {
         getAlignmentLinks(true).Add(link);
      }

      private void _removeAlignmentRule(RuleLink link)
      {
         getAlignmentLinks(true).Remove(link);
      }

      #endregion

      #region global methods

      public CalcVar getWidthCalcVar()
      {
         return myCalcVarWidth;
      }

      public CalcVar getHeightCalcVar()
      {
         return myCalcVarHeight;
      }

      public CalcVar getAbsoluteX()
      {
         return myCalcVarX;
      }

      public CalcVar getAbsoluteY()
      {
         return myCalcVarY;
      }

      /// <summary>
      /// The value goes through NIMathUtils.roundXdigits with 2 before it is stored, so the
      /// CalcVar, and anything reading it, gets that result rather than the raw float.
      /// </summary>
      public void setAbsoluteX(float value)
      {
         myCalcVarX.setValue(NIMathUtils.roundXdigits(value, 2));
      }

      public void setAbsoluteY(float value)
      {
         myCalcVarY.setValue(NIMathUtils.roundXdigits(value, 2));
      }

      #endregion
   }
}
