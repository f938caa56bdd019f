/*
 * Extends a dropdown list so each button can carry an icon: a scaled, paused mesh animator preview
 * or a spot. Two lists parallel to myDropdownListButtons hold each button's resource name and icon
 * object. They are sized from the button count in onObjectCreated. Setting an icon does nothing
 * when the stored name already matches. Otherwise the old icon's container is destroyed and a new
 * container is placed on the button at (-0.8, 0, -0.01).
 */
using System;
using System.Collections.Generic;
using ni.animation;
using ni.animation.mesh;
using ni.game.based;
using ni.game.based.ui;
using ni.game.logic;
using ni.ui;
using ni.utils.str;
using Spots;
using UnityEngine;

namespace App.Coloring
{
	public class IconDropDownList : NIDropDownList
	{
		public override void onObjectCreated()
		{
			base.onObjectCreated();
			this.myResNames = new List<Str>(this.myDropdownListButtons.Count);
			this.myIcons = new List<BaseObject>(this.myDropdownListButtons.Count);
			for (int i = 0; i < this.myDropdownListButtons.Count; i++)
			{
				this.myResNames.Add(Str.Empty);
				this.myIcons.Add(null);
			}
		}

		/// <summary>
		/// The scale is min(iconSize.x / extents.x, iconSize.y / extents.y), so an icon size of
		/// (0.5,0.5) with extents (1,2) gives 0.25. A zero extent keeps a scale of 1. Spline
		/// animators use frame bounds instead of the maximum AABB. Subtracting the scaled bounds
		/// centre moves the animator's content onto the container origin.
		/// </summary>
		public void SetIconForResource(int index, Str resName, Vector2 iconSize)
		{
			if (!this.myResNames[index].Equals(resName))
			{
				if (this.myIcons[index] != null)
				{
					this.myIcons[index].Parent.destroy();
				}
				this.myResNames[index] = resName;
				NIContainer nicontainer = NIContainerClass.build("container", 0f, 0f);
				MeshAnimator meshAnimator = AnimatorRegistry.createFromJson<MeshAnimator>(resName, false, false, null, null, null, false, false);
				meshAnimator.setSequence(meshAnimator.getDefaultSequence(), SequenceSwitchType.Normal);
				Bounds bounds = meshAnimator.calculateMaxAABB();
				if (object.ReferenceEquals(meshAnimator.getAnimatorType(), SystemStrings.str_splineAnimator))
				{
					bounds = meshAnimator.calculateFrameAABB();
				}
				float num = 1f;
				if (bounds.extents.x > 0f && bounds.extents.y > 0f)
				{
					num = Mathf.Min(iconSize.x / bounds.extents.x, iconSize.y / bounds.extents.y);
				}
				meshAnimator.transform.localScale *= num;
				this.myIcons[index] = meshAnimator;
				AnimationComponent component = meshAnimator.getEntity().getComponent<AnimationComponent>(AnimationComponent.index);
				if (component != null)
				{
					component.SetPaused(true);
				}
				nicontainer.addChild(meshAnimator, Vector3.zero, false);
				meshAnimator.transform.localPosition -= bounds.center * num;
				this.myDropdownListButtons[index].Parent.addChild(nicontainer, new Vector3(-0.8f, 0f, -0.01f), true);
			}
		}

		/// <summary>
		/// Resets scrolling to the first item and the selection to -1 before the list is rebuilt.
		/// </summary>
		public override void initialize(List<Str> items)
		{
			this.myAllItems = items;
			this.myFirstVisibleItemIndex = 0;
			this.mySelectedItemIndex = -1;
			this.setupDropdownList();
		}

		/// <summary>
		/// The index must be within myAllItems, because the displayed text is read from that list.
		/// </summary>
		public override void setSelectedItemIndex(int index)
		{
			this.mySelectedItemIndex = index;
			this.myText = this.myAllItems[this.mySelectedItemIndex];
		}

		public void SetSpotIcon(int myListIndex, int spotType)
		{
			// The resource key is "spot" followed by the type number, for example spot3, so
			// changing the type replaces the icon.
			Str strOrEmpty = Str.create("spot" + spotType.ToString());
			if (!this.myResNames[myListIndex].Equals(strOrEmpty))
			{
				if (this.myIcons[myListIndex] != null)
				{
					this.myIcons[myListIndex].Parent.destroy();
				}
				this.myResNames[myListIndex] = strOrEmpty;
				NIContainer nicontainer = NIContainerClass.build("container", 0f, 0f);
				this.myDropdownListButtons[myListIndex].Parent.addChild(nicontainer, new Vector3(-0.8f, 0f, -0.01f), true);
				Spot spot = SpotClass.build("spot");
				spot.setup(0.16f, true);
				spot.setType(spotType);
				nicontainer.addChild(spot, Vector3.zero, false);
				this.myIcons[myListIndex] = spot;
			}
		}

		/// <summary>
		/// Parallel to myDropdownListButtons, where an empty name means no icon has been set yet.
		/// </summary>
		private List<Str> myResNames;

		private List<BaseObject> myIcons;
	}
}
