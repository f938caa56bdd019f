/*
 * Shows the player's global resource amounts as icon-and-number items. The static registry maps
 * each resource to its icon. initialize builds one item per entry, shows the profile's current
 * value and gives each item its own updater, driven by GlobalResourceUpdateEvent filtered to that
 * resource. On LevelInitializedEvent it fires an update for each of the three resources, so the
 * displayed numbers are re-read.
 */
using System;
using ni.ui.levelui;
using ni.animation;
using ni.animation.mesh;
using ni.ui;
using ni.events;
using ni.game.based.text;
using ni.game;
using ni.game.based;
using ni.utils.str;
using ni.core;
using App;
using Events;

using Type = System.Type;

namespace rescueteam.ui
{
	public class RescueTeamBaseLevelStatusPanel : MeshAnimator
	{
		/// <summary>
		/// The insertion order in this registry sets the order of the items on screen, since
		/// initialize reads it by index.
		/// </summary>
		public static readonly KeyedRegistry<SpecialResource, Str> shopIcons;

		static RescueTeamBaseLevelStatusPanel()
		{
			KeyedRegistry<SpecialResource, Str> icons = new KeyedRegistry<SpecialResource, Str>(false, "");
			icons.Add(SpecialResource.GLOBAL_COINS, Str.create("rtgmgeneralsource1"));
			icons.Add(SpecialResource.RESEARCH_POINTS, Str.create("rtgmgeneralsource2"));
			icons.Add(SpecialResource.HONOR_POINTS, Str.create("rtgmgeneralsource3"));
			shopIcons = icons;
		}
		
		public void initialize()
		{
			MeshAnimatorContainer shopItems = this.findChildByNameAndTypeDeep<MeshAnimatorContainer>("itemsContainer");
			for (int i = 0; i < shopIcons.Count(); i++)
			{
				MeshAnimator drawer = shopItems.addItem();
				
				// res is declared inside the loop, so each event handler closure keeps its own
				// resource rather than the last one.
				SpecialResource res = shopIcons.GetKey(i);
				MeshAnimator icon = RescueTeamUIHelper.addProduceIcon(drawer, shopIcons.GetValue(i));
				TextObjectTMP text = RescueTeamUIHelper.getProduceText(drawer);
				text.setText(StringUtils.formatInt(GameContext.userProfile.GetInt(res.ToString())));

				ResourceAmountUpdater amountUpdater = new ResourceAmountUpdater(text, icon) { MaxNumber = 9999 };

				this.listenEvents<GlobalResourceUpdateEvent>(evt =>
				{
					if (evt.ResName == res)
					{
						amountUpdater.setNewValue(GameContext.userProfile.GetInt(res.ToString()));
					}
				});
			}

			// Firing the three update events after level init makes the handlers above re-read the
			// profile values. This refreshes every item without rebuilding the panel.
			this.listenEvents<LevelInitializedEvent>(evt =>
			{
				GameContext.eventRouter.fireEvent(new GlobalResourceUpdateEvent(SpecialResource.GLOBAL_COINS));
				GameContext.eventRouter.fireEvent(new GlobalResourceUpdateEvent(SpecialResource.RESEARCH_POINTS));
				GameContext.eventRouter.fireEvent(new GlobalResourceUpdateEvent(SpecialResource.HONOR_POINTS));
			});

			// Layout runs once, after all items have been added.
			shopItems.layout();
		}
	}
}
