/*
 * Builds the crafting list, with one row per available recipe showing the product, its icon, the
 * cost, the player's current stock and a craft button. initialize hides the window, rebuilds the
 * rows in createItems, lays them out and adds the scroll button. Rows stay current through value
 * listeners on logic variables. The stock counter follows the product variable, and the button's
 * enabled state is checked again whenever a cost variable or the recipe's repeats variable
 * changes. Each listener is removed by a destroy handler on the row or button that it updates.
 */
using System.Collections.Generic;
using UnityEngine;
using App;
using ni.ui.controls;
using ni.game.based.text;
using ni.ui;
using ni.game.gameresources;
using ni.game.logic;
using ni.game.logic.craft;
using ni.ui.levelui;
using ni.ui.window;
using ni.ui.windows;
using ni.ui.window.tasks;
using ni.animation.mesh;
using ni.game.based;
using ni.utils.str;
using ni.utils.calc;
using rescueteam.utils;
using ni.events;
using ni.animation;
using ni.tween;

namespace rescueteam.ui
{
    public class CraftWindow : LevelUISingularWindow
    {
        public override void onObjectCreated()
        {
            base.onObjectCreated();
            BuyItemUtil.setWindowName(this, "%craftWindow%");
        }
        public override void initialize()
        {
            // The window is hidden before the rows are rebuilt; base initialization runs last,
            // after the list and scroll button exist.
            hideWindow();
            createItems();
            layout();
            BuyItemUtil.createScrollButton(this);
            base.initialize();
        }
        void createItems()
        {
            List<CraftRecipe> availableCraftRecipes = LogicHelper.getAvailableCraftRecipes();
            MeshAnimatorContainer itemContainer = findChildByNameAndTypeDeep<MeshAnimatorContainer>("itemContainer");
            // Removes rows from an earlier initialize so that recipes are not listed twice.
            itemContainer.clear();
            for (int i = 0; i < availableCraftRecipes.Count; i++)
            {
                MeshAnimator item = itemContainer.addItem();
                // Only the first product of a recipe is shown; its name selects the game resource
                // and its value becomes the produced amount shown on the row.
                CalcVar calcVar = availableCraftRecipes[i].getCraftProduct()[0];
                IReadOnlyList<CalcVar> craftCost = availableCraftRecipes[i].getCraftCost();
                GameResource resource = GameContext.GetBootManager().getGameDataModel().getResource(calcVar.getName());
                // A product with no resource entry is logged at debug level and the rest of this
                // recipe's setup is skipped.
                if (resource == null)
                {
                    GameContext.GetLogger(LogLevel.debug)?.Log("Не найден ресурс по имени" + calcVar.getName());
                    continue;
                }
                updateCurrentResourceText(resource.getName(), item);
                Str str = availableCraftRecipes[i].getName();
                // Localisation keys wrap the recipe name in percent signs: a recipe named rope
                // gives %rope% for the title and %rope_desc% for the info text, while the button
                // label key is rope_buyButton without percent signs.
                Str resName = Str.create("%" + str + "%");
                Str str2 = Str.create("%" + str + "_desc%");
                BuyItemUtil.setResName(item, resName);

                MeshAnimator animator2;
                // A recipe with its own icon name uses its own sequence, position and scale;
                // otherwise the product resource's icon is used.
                if (!Str.isNullOrEmpty(availableCraftRecipes[i].IconName))
                    animator2 = BuyItemUtil.setBigIconForItem(item, availableCraftRecipes[i].IconName, availableCraftRecipes[i].IconSequence,
                        availableCraftRecipes[i].BigIconPosition, availableCraftRecipes[i].BigIconScale);
                else
                    animator2 = BuyItemUtil.setBigIconForItem(item, resource.getIcon2());

                BuyItemUtil.setProduceInfo(item, resource.getIcon2(), (int)calcVar.getValue(), 0.8f);
                BuyItemUtil.setInfoIcon(item, resName, str2);
                BuyItemUtil.setCost(item, "%need%", craftCost);
                ButtonControl craftButton = BuyItemUtil.setBuyButton(item, "%buyCraft%");
                BuyItemUtil.addLabelToButton(craftButton, Str.create(str + "_buyButton"));
                setupCraftButton(craftButton, availableCraftRecipes[i]);
                BuyItemUtil.setItemState(item, animator2, true, null);
            }
        }
        /// <summary>
        /// Looks up the logic variable named after the product; when it exists, the counter shows
        /// its value now and is updated whenever the value changes.
        /// </summary>
        static void updateCurrentResourceText(Str calcVarName, MeshAnimator item)
        {
            var shopResourceCountCalvVar = GameContext.logicManager.getVariable(calcVarName);
            if (shopResourceCountCalvVar != null)
            {
                int resourceCurrentCount = (int)shopResourceCountCalvVar.getValue();
                TextObjectTMP resCountText;
                MeshAnimator currentShopResCount = BuyItemUtil.setCurrentShopResCount(item, resourceCurrentCount, out resCountText);
                // The counter's parent is laid out again after each text change so that the
                // container fits the new number.
                var childContainer = currentShopResCount.Parent;
                childContainer.layout();
                setCurrentResCount(currentShopResCount, resCountText, resourceCurrentCount);
                var valueListenerId = shopResourceCountCalvVar.addValueListener((calcVar, oldValue, newValue) =>
                {
                    setCurrentResCount(currentShopResCount, resCountText, (int)newValue);
                    childContainer.layout();
                });
                // The listener sits on a shared logic variable, so it is removed when the row is
                // destroyed; otherwise it would keep updating a row that no longer exists.
                item.addDestroyHandler(() => { shopResourceCountCalvVar.removeValueListener(valueListenerId); });
            }
            else
                GameContext.GetLogger(LogLevel.debug)?.Log("Переменная не найдена для покупки");
        }
        static void setCurrentResCount(MeshAnimator currentShopResCount, TextObjectTMP countText, int count)
        {
            // The display is capped to 0..999: 1500 shows as 999 and -3 shows as 0.
            int maxShownCountCoin = Mathf.Clamp(count, 0, 999);
            countText.setText(maxShownCountCoin.ToString(), "");
        }
        static void setupCraftButton(ButtonControl craftButton, CraftRecipe recipe)
        {
            // The enabled state is set once now and then checked again by the listeners added
            // below.
            craftButton.setButtonEnabled(recipe.canBeCompletedCraft());
            craftButton.setListener((btn) =>
            {
                // The recipe is checked again at click time because resources may have changed
                // since the button state was last updated.
                if (recipe.canBeCompletedCraft())
                {
                    recipe.completeCraft();
                }
            });
            addCostListeners(craftButton, recipe);
            addRepeatsVarListener(craftButton, recipe);
        }
        static void addRepeatsVarListener(ButtonControl button, CraftRecipe recipe)
        {
            var repeatsVarName = recipe.getRepeatsVarName();
            // A recipe with no repeats variable name, or whose variable does not exist, gets no
            // extra listener.
            if (!Str.isNullOrEmpty(repeatsVarName))
            {
                var variable = GameContext.logicManager.tryGetVariable(repeatsVarName);
                if (variable == null)
                {
                    return;
                }

                addButtonUpdateListenerSingleVar(button, recipe, variable);
            }
        }
        /// <summary>
        /// Adds one listener per cost entry on the logic variable with the same name, not on the
        /// cost value itself, so any change in that resource checks the button again.
        /// </summary>
        static void addCostListeners(ButtonControl button, CraftRecipe recipe)
        {
            var cost = recipe.getCraftCost();
            for (var i = 0; i < cost.Count; i++)
            {
                var calcVar = cost[i];
                var variable = GameContext.logicManager.getVariable(calcVar.getName());
                addButtonUpdateListenerSingleVar(button, recipe, variable);
            }
        }

        static void addButtonUpdateListenerSingleVar(ButtonControl button, CraftRecipe recipe, CalcVar realVariable)
        {
            var valueListenerId = realVariable.addValueListener((calcVar, oldValue, newValue) =>
            {
                updateButtonState(button, recipe);
            });
            // The listener's removal is tied to the button's lifetime.
            button.addDestroyHandler(() => { realVariable.removeValueListener(valueListenerId); });
        }

        static void updateButtonState(ButtonControl buyButton, CraftRecipe recipe)
        {
            buyButton.setButtonEnabled(recipe.canBeCompletedCraft());
        }
    }
}
