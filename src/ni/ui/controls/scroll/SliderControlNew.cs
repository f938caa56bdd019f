/*
 * Makes a button act as the draggable thumb of a scroll bar that moves a separate content object,
 * masked by a stencil. initScroll sets up the mask and must run before changeContent, which relies
 * on it. _initScroll records the start positions once, derives the thumb's travel from its
 * parent's size, and hooks dragging. Every thumb move becomes a 0 to 1 fraction of that travel,
 * which setContentXPosition or setContentYPosition applies to the content while remembering the
 * thumb position for that content.
 */
using App.Processing;
using Collections;
using ni.game.based;
using ni.utils.str;
using ni.utils.math;
using UnityEngine;
using ni.animation.mesh;
using ni.game.logic;
using ni.animation;

namespace ni.ui.controls.scroll
{
   public class SliderControlNew : ButtonControl
   {
      /// <summary>
      /// Holds the last thumb position seen for each content object. applyPrevPosition reads it, so
      /// returning to a content restores its scroll; resetPrevPositions forgets all of them.
      /// </summary>
      private readonly HashMap<BaseObject, float> myPositionsByContent = new HashMap<BaseObject, float>(false, "");

      private bool isHorizontal;
      private float buttonStartPosition;
      private float buttonFinishPosition;
      /// <summary>
      /// Length of the thumb's travel, used to turn a thumb position into a fraction of it.
      /// </summary>
      private float buttonDistance;

      private BaseObject myContent;
      private float contentStartPosition;
      private ni.animation.mesh.MeshAnimator mySliderMask;
      private float myCurrentPercentage;

      private ActionHandler myOnShowDelegate;
      private ActionHandler myOnHideDelegate;

      /// <summary>
      /// Scales each mouse wheel value before it is applied as a thumb movement.
      /// </summary>
      private const int multipler = 4;
      private bool isInitialized;

      public bool WheelEnabled { get; set; }

      public bool IsHorizontal
      {
         get => isHorizontal;
         set => isHorizontal = value;
      }
      
      #region layout

      public override void layout()
      {
         base.layout();
         setPercent(myCurrentPercentage);
      }

      #endregion
      
      #region global methods

      /// <summary>
      /// RendererHolder.initializeMask returns the stencil id that the content is then given. The
      /// scroll bar is shown only when the content is larger than the mask along the scrolling
      /// axis.
      /// </summary>
      public void initScroll(BaseObject content, MeshAnimator sliderMask)
      {
         myContent = content;
         myContent.IgnoredChildForResize = true;
         myContent.NeedRepack = false;
         mySliderMask = sliderMask;
         int sliderMaskId = RendererHolder.initializeMask(myContent, mySliderMask);
         BaseObject.setStencilMask(myContent, sliderMaskId, true);
         _initScroll();

         if(IsHorizontal)
         {
            showScroll(myContent.getWindowWidth() > mySliderMask.getWindowWidth());
         }
         else
         {
            showScroll(myContent.getWindowHeight() > mySliderMask.getWindowHeight());
         }
      }

      public void changeContent(BaseObject content)
      {
         // Runs while myContent still points at the old content, so the wheel delegates are
         // removed from the old content and the mask before the new content is hooked.
         resetMouseWheelDelegate();

         myContent = content;
         myContent.IgnoredChildForResize = true;
         myContent.NeedRepack = false;
         content.setEventMask(mySliderMask);
         // Reuses the mask's existing stencil value instead of initializing the mask again.
         BaseObject.setStencilMask(myContent, mySliderMask.stencilMask, true);
         _initScroll();

         if(IsHorizontal)
         {
            showScroll(myContent.getWindowWidth() > mySliderMask.getWindowWidth());
         }
         else
         {
            showScroll(myContent.getWindowHeight() > mySliderMask.getWindowHeight());
         }
      }

      private void resetMouseWheelDelegate()
      {
         mySliderMask.setOnMouseWheelDelegate(null);
         myContent.setOnMouseWheelDelegate(null);
      }

      private void _initScroll()
      {
         enableDD(true);

         // Start positions are captured only on the first call, so later content changes keep the
         // same origin for both thumb and content.
         if(!isInitialized)
         {
            if(IsHorizontal)
            {
               contentStartPosition = myContent.getControlX();
               buttonStartPosition = getControlX();
            }
            else
            {
               contentStartPosition = myContent.getControlY();
               buttonStartPosition = getControlY();
            }

            isInitialized = true;
         }

         if(IsHorizontal)
         {
            buttonFinishPosition = buttonStartPosition + Parent.getWindowWidth() - calculateMaxAABB().size.x;
            setDDListeners(null,
                           (delta, baseObject) => {
                              XMoving(delta.x);
                           },
                           onHorizontalButtonUnpressed);
            buttonDistance = buttonFinishPosition - buttonStartPosition;
         }
         else
         {
            // The vertical thumb travels toward lower Y. With start 0, a parent 10 high and a
            // thumb 2 high, the finish is -8 and buttonDistance is 8.
            buttonFinishPosition = buttonStartPosition - Parent.getWindowHeight() + calculateMaxAABB().size.y;
            setDDListeners(null,
                           (delta, baseObject) => {
                              YMoving(delta.y);
                           },
                           onVerticalButtonUnpressed);
            buttonDistance = buttonStartPosition - buttonFinishPosition;
         }

         applyPrevPosition();
      }

      public void setContentStartPosition(float value)
      {
         contentStartPosition = value;
      }

      public void resetPrevPositions()
      {
         myPositionsByContent.Clear();
      }

      private void applyPrevPosition()
      {
         bool hasVal = myPositionsByContent.TryGetValue(myContent, out float prevVal);
         if(hasVal)
         {
            float val = prevVal;
            // A saved position is turned back into a fraction; in the vertical case it comes out
            // negative, and setContentYPosition makes it positive.
            float scrollingPercentage = (val - buttonStartPosition) / buttonDistance;
            if(IsHorizontal)
            {
               setControlX(val);
               setContentXPosition(scrollingPercentage);
            }
            else
            {
               setControlY(val);
               setContentYPosition(scrollingPercentage);
            }
         }
         else
         {
            if(IsHorizontal)
            {
               setControlX(buttonStartPosition);
               setContentXPosition(0);
            }
            else
            {
               setControlY(buttonStartPosition);
               setContentYPosition(0);
            }
         }
      }

      public void setShowHideDelegates(ActionHandler showDelegate, ActionHandler hideDelegate)
      {
         myOnShowDelegate = showDelegate;
         myOnHideDelegate = hideDelegate;
      }

      private void showScroll(bool isVisible)
      {
         if(isVisible)
         {
            if(IsHorizontal)
            {
               // WheelEnabled is checked only for horizontal scrolling; the vertical branch
               // installs the wheel delegates regardless. Horizontal wheel values are negated
               // before they move the thumb.
               if(WheelEnabled)
               {
                  mySliderMask.setOnMouseWheelDelegate((f) => {
                     XMoving(-f * multipler);
                  });
                  myContent.setOnMouseWheelDelegate((f) => {
                     XMoving(-f * multipler);
                  });
               }

            }
            else
            {
               mySliderMask.setOnMouseWheelDelegate((f) => {
                  YMoving(f * multipler);
               });
               myContent.setOnMouseWheelDelegate((f) => {
                  YMoving(f * multipler);
               });
            }

            if(myOnShowDelegate != null)
            {
               myOnShowDelegate();
            }
         }
         else
         {
            resetMouseWheelDelegate();

            if(myOnHideDelegate != null)
            {
               myOnHideDelegate();
            }
         }

         // A child named "ScrollBack" anywhere under the parent, when present, is shown or hidden
         // together with the thumb.
         var scrollBack = Parent.findChildByNameAndTypeDeep<BaseObject>("ScrollBack");
         if(scrollBack != null)
         {
            scrollBack.setActive(isVisible);
         }
         
         setActive(isVisible);
      }

      /// <summary>
      /// Takes a fraction of the travel; for example, 0.25 of a vertical distance of 8 from start 0
      /// puts the thumb at -2. The thumb is clamped to its travel, but the fraction reaches the
      /// content unclamped.
      /// </summary>
      public void setPercent(float percent)
      {
         if(IsHorizontal)
         {
            setControlX(Mathf.Clamp(buttonStartPosition +  percent * buttonDistance, buttonStartPosition, buttonFinishPosition));
            setContentXPosition(percent);
         }
         else
         {
            setControlY(Mathf.Clamp(buttonStartPosition - percent * buttonDistance, buttonFinishPosition, buttonStartPosition));
            setContentYPosition(percent);
         }
      }

      private void XMoving(float deltaX)
      {
         float buttonPosition = getControlX();
         // A push past either end is ignored; otherwise the new position is clamped to the travel
         // before the content follows.
         if(buttonPosition >= buttonFinishPosition && deltaX > 0)
         {
            return;
         }
         if(buttonPosition <= buttonStartPosition && deltaX < 0)
         {
            return;
         }

         buttonPosition += deltaX;
         buttonPosition = Mathf.Clamp(buttonPosition, buttonStartPosition, buttonFinishPosition);

         setControlX(buttonPosition);

         setContentXPosition((buttonPosition - buttonStartPosition) / buttonDistance);
      }

      private void YMoving(float deltaY)
      {
         float buttonPosition = getControlY();
         // A positive deltaY moves the thumb toward buttonStartPosition, which is the larger end
         // of its vertical range.
         if(buttonPosition >= buttonStartPosition && deltaY > 0)
         {
            return;
         }
         if(buttonPosition <= buttonFinishPosition && deltaY < 0)
         {
            return;
         }

         buttonPosition += deltaY;
         buttonPosition = Mathf.Clamp(buttonPosition, buttonFinishPosition, buttonStartPosition);

         setControlY(buttonPosition);

         setContentYPosition((buttonPosition - buttonStartPosition) / buttonDistance);
      }

      /// <summary>
      /// Passed to setDDListeners after the move handler; stores the thumb's current Y for the
      /// current content.
      /// </summary>
      private void onVerticalButtonUnpressed()
      {
         myPositionsByContent.Put(myContent, getControlY());
      }

      private void onHorizontalButtonUnpressed()
      {
         myPositionsByContent.Put(myContent, getControlX());
      }

      #endregion

      /// <summary>
      /// Mirrors setContentYPosition but subtracts, so a larger fraction moves the content toward
      /// lower X, by up to the width by which it exceeds the mask.
      /// </summary>
      private void setContentXPosition(float percentage)
      {
         if(percentage < 0)
         {
            percentage = -percentage;
         }
         myCurrentPercentage = percentage;

         float diff = myContent.getWindowWidth() - mySliderMask.getWindowWidth();
         if(diff < 0)
         {
            diff = 0;
         }

         myContent.setControlX(contentStartPosition - diff * percentage);

         // Every content move also records the thumb position for the current content, not only
         // the unpress handlers.
         myPositionsByContent.Put(myContent, getControlX());
      }

      private void setContentYPosition(float percentage)
      {
         // Vertical fractions from YMoving and applyPrevPosition are negative. For example, a
         // thumb at -4 with start 0 and distance 8 gives -0.5, which is applied as 0.5.
         if(percentage < 0)
         {
            percentage = -percentage;
         }
         myCurrentPercentage = percentage;

         float diff = myContent.getWindowHeight() - mySliderMask.getWindowHeight();
         if(diff < 0)
         {
            diff = 0;
         }

         myContent.setControlY(contentStartPosition + diff * percentage);
         myPositionsByContent.Put(myContent, getControlY());
      }

      public override void serialize(ni.serialization.JsonSerializer serializer)
      {
         base.serialize(serializer);
         serializer.add("isHorizontal", IsHorizontal);
         serializer.add("wheelEnabled", WheelEnabled);
      }

      public override void unSerializeExtra(ni.serialization.JsonSerializer serializer)
      {
         base.unSerializeExtra(serializer);
         // When the keys are missing, the defaults are vertical scrolling with the wheel enabled.
         IsHorizontal = serializer.getBool("isHorizontal", false);
         WheelEnabled = serializer.getBool("wheelEnabled", true);
      }
   }
}
