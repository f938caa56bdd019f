/*
 * Turns a container into a scrolling viewport that moves its content vertically. A
 * GridLayoutControl child holds the items, a named mask child is set up as a stencil, and a
 * ScrollMeshControl named "Scroll" drives the offset. Deserialization creates the mask and the
 * scroll control as children; onObjectCreated then finds them by name, builds the content grid,
 * and binds the scroll control so that each change calls _setContentPosition. The offset is a
 * percentage from 0 to 1, mapped onto the height by which the content exceeds this control.
 */
using System;

using ni.game.based;
using ni.utils.str;
using ni.utils.math;
using UnityEngine;
using ni.game.logic;
using ni.ui.alignment;
using ni.game.based.text;
using ni.serialization;
using ni.ui.controls;
using ni.animation;
using ni.animation.mesh;
using ni.utils.material;

namespace ni.ui.controls.scroll
{
   public class SliderControl : NIContainer
   {
      /// <summary>
      /// Read from the serialized type name and handed to the grid in resetContent as its item
      /// type.
      /// </summary>
      private Type GRID_ITEM;

      private ControlBinder myScrollBinder;
      private bool isWheelEnabled = true; 

      private GridLayoutControl myContent;
      /// <summary>
      /// Chooses the wheel step. When true, the step is one item's width or height; otherwise it is
      /// the collider's size. Either is divided by the content's size.
      /// </summary>
      private bool isSingleItemWheelStep = true;
      private IScroll myScrollControl;

      #region onObjectCreated

      public override void onObjectCreated()
      {
         addCollider();
         base.onObjectCreated();

         // The mask child may be absent, so it is only set up and given a collider when it is
         // found.
         NeedRepack = false;
         MeshAnimator mask = findChildByNameAndTypeDeep<MeshAnimator>(SystemStrings.SliderMaskName.String);
         if(mask != null)
         {
            mask.rendererHolder.allocMaterial("mask", MaterialUtils.shaderStencilMask);
            mask.stencilMask = 255;
            mask.stencilComp = (int)UnityEngine.Rendering.CompareFunction.Always;
            mask.updateShader();
         }

         // The grid is built fresh here rather than deserialized. setEventMask below receives the
         // mask, which is null when no mask child was found.
         myContent = GridLayoutControlClass.build("Content");
         myContent.IgnoredChildForResize = true;
         myContent.NeedRepack = false;
         if(mask != null)
         {
            mask.addCollider();
         }
         myContent.setEventMask(mask);
         addChild(myContent, Vector3.zero, false);
         
         // myScrollBinder is still null at this point, so resetContent sizes the grid but skips
         // its percentage reset.
         resetContent();

         // The first function finds the ScrollMeshControl named "Scroll". The second runs once it
         // is matched: it sends scroll changes to _setContentPosition, starts at 0, and gives the
         // same control to the grid, where bubbleWheelEvent later reads it back.
         myScrollBinder = new ControlBinder(this,
                                              (parent) => {
                                                 ScrollMeshControl scrollBar = parent.findChildByNameAndTypeDeep<ScrollMeshControl>("Scroll");

                                                 if(scrollBar != null)
                                                 {
                                                    return scrollBar;
                                                 }

                                                 return parent.findChildByNameAndTypeDeep<ScrollMeshControl>("Scroll");
                                              },
                                              (matchedControl) => {
                                                 myScrollControl = (IScroll)myScrollBinder.getControl();
                                                 myScrollControl.setChangeScrollDelegate(() => {
                                                    float percentage = myScrollControl.getPercentage();
                                                    _setContentPosition(percentage);
                                                 });
                                                 myScrollControl.setPercentage(0);
                                                 myContent.setScrollControl(myScrollControl);
                                              });
         myScrollBinder.bindControls();
      }
      #endregion

      #region global methods

      /// <summary>
      /// Re-applies the current scroll percentage after base layout, so a change in either
      /// control's height moves the content to the matching offset.
      /// </summary>
      public override void layout()
      {
         base.layout();
         if(myScrollControl != null)
         {
            _setContentPosition(myScrollControl.getPercentage());
         }
      }

      public bool isAnyItemHovered()
      {
         return myContent.isAnyItemHovered();
      }

      public void setContentPosition(float percentage)
      {
         _setContentPosition(percentage);
      }

      /// <summary>
      /// Maps a percentage onto the overflow height. With content 500 high in a control 200 high,
      /// diff is 300, and 0.5 puts the content at Y 150. Content shorter than the control gives
      /// diff 0, so it stays at 0 whatever the percentage.
      /// </summary>
      private void _setContentPosition(float percentage)
      {
         percentage = Mathf.Clamp(percentage, 0, 1);
         float diff = myContent.getWindowHeight() - getWindowHeight();
         if(diff < 0)
         {
            diff = 0;
         }

         myContent.setControlX(0);
         myContent.setControlY(diff * percentage);
         myContent.changePosition();

         myContent.forEachChildren<TextObjectTMP>((child) => {
            child.forceUpdatePatch();
            return true;
         }, true);
      }

      public void setWheelEnabled(bool wheelEnabled)
      {
         isWheelEnabled = wheelEnabled;
         myContent.setWheelEnabled(isWheelEnabled);
      }

      /// <summary>
      /// Reads the grid's flag rather than isWheelEnabled; bubbleWheelEvent requires both to be
      /// true.
      /// </summary>
      public bool getWheelEnabled()
      {
         return myContent.getWheelEnabled();
      }

      /// <summary>
      /// Only the sign of wheelValue is used: a negative value raises the percentage by one step,
      /// and any other value lowers it. The event is dropped when the percentage is already at the
      /// end it would move past.
      /// </summary>
      public override void bubbleWheelEvent(float wheelValue, IEvent evt)
      {
         if(isWheelEnabled && myContent.getWheelEnabled())
         {
            IScroll scrollControl = myContent.getScrollControl();
            if(scrollControl != null)
            {
               float scrollValue = scrollControl.getPercentage();

               bool isUp = wheelValue < 0;
               if(!isUp && NIMathUtils.equal(scrollValue, 0))
               {
                  return;
               }
               if(isUp && NIMathUtils.equal(scrollValue, 1))
               {
                  return;
               }

               // With single-item steps, an item 50 high in content 500 high gives 0.1, so a
               // negative wheel value at 0.3 moves the percentage to 0.4.
               float step = calculateStep(scrollControl);

               if(isUp)
               {
                  step *= -1;
               }

               scrollControl.setPercentage(scrollValue - step);
            }
         }
      }

      private float calculateStep(IScroll scrollControl)
      {
         bool isHorizontal = scrollControl.isHorizontal();

         float stepNumerator = getStepNumerator(isHorizontal);
         float stepDenominator = getStepDenominator(isHorizontal);

         return stepNumerator / stepDenominator;
      }

      private float getStepDenominator(bool isHorizontal)
      {
         if(isHorizontal)
         {
            return myContent.getWindowWidth();
         }

         return myContent.getWindowHeight();
      }

      private float getStepNumerator(bool isHorizontal)
      {
         if(isSingleItemWheelStep)
         {
            if(isHorizontal)
            {
               return myContent.getItemWidth();
            }

            return myContent.getItemHeight();
         }
         else
         {
            if(isHorizontal)
            {
               return myColliderWidth;
            }

            return myColliderHeight;
         }
      }

      public void resetContent()
      {
         myContent.resetContent();
         myContent.setWindowWidth(getWindowWidth());
         myContent.setWindowHeight(getWindowHeight());
         myContent.applyModifications();
         myContent.setGridItemType(GRID_ITEM);
         myContent.setBounds(getWindowWidth(), getWindowHeight());

         if(myScrollBinder != null && myScrollBinder.getControl() != null)
         {
            ((IScroll)myScrollBinder.getControl()).setPercentage(0);
         }
      }

      public IGridLayoutControl getContentContainer()
      {
         return myContent;
      }

      #endregion
      
      #region serialization

      public override void serialize(JsonSerializer serializer)
      {
         base.serialize(serializer);
         serializer.add("myColliderWidth", myColliderWidth);
         serializer.add("myColliderHeight", myColliderHeight);
         serializer.add("GRID_ITEM", GRID_ITEM.ToString());
         serializer.add("wheelEnabled", isWheelEnabled);
         serializer.add("singleItemWheelStep", isSingleItemWheelStep);
      }

      protected override void _unSerializeImpl(JsonSerializer serializer)
      {
         base._unSerializeImpl(serializer);

         myColliderWidth = serializer.getFloat("myColliderWidth", 1);
         myColliderHeight = serializer.getFloat("myColliderHeight", 1);
         // Type.GetType returns null for a name it cannot resolve, and that null is what
         // resetContent then hands to the grid.
         GRID_ITEM = Type.GetType(serializer.getString("GRID_ITEM", ""));
         isWheelEnabled = serializer.getBool("wheelEnabled", true);
         isSingleItemWheelStep = serializer.getBool("singleItemWheelStep", true);

         // The mask and scroll children are created here under the names that onObjectCreated and
         // the binder look up. The mask is sized to the collider and kept at this control's
         // left-top corner by a LeftTopLayout.
         MeshAnimator maskControl = AnimatorRegistry.createFromJson<MeshAnimator>(SystemStrings.strsyswhitepixel);
         maskControl.setWindowWidth(myColliderWidth);
         maskControl.setWindowHeight(myColliderHeight);
         maskControl.name = SystemStrings.SliderMaskName.String;
         addChild(maskControl, Vector3.zero, false);
         addLayout(new LeftTopLayout(maskControl, this, Anchor.LEFT_TOP));

         ScrollMeshControl scrollControl = ScrollMeshControlClass.build("Scroll", 0, 0, serializer.getString("scrollButton", "ScrollButton"));
         scrollControl.ScrollHorizontal = false;
         addChild(scrollControl, new Vector3(2.14f, 3f, 0));
      }


      #endregion

      /// <summary>
      /// Calls bindControls on every update event before the base handling, so the binder is asked
      /// again to match the scroll control.
      /// </summary>
      protected override void onUpdateEvent()
      {
         if(myScrollBinder != null)
         {
            myScrollBinder.bindControls();
         }
         base.onUpdateEvent();
      }
   }
}
