/*
 * Loads a registry of shop items from a JSON config file into a static table keyed by name, and
 * lets callers look items up and apply their gameplay effects. loadShopData must run before
 * getShopItem can find anything. Each array entry is parsed by ShopItem.unserialize, which builds
 * that item's ShopItemModifier list. applyModifiers then passes each modifier to
 * GameplayCoefficientsManager.
 */
using System;
using System.Collections.Generic;

using ni.utils;
using ni.serialization;
using ni.utils.str;
using Collections;

namespace ni.game.logic
{
    public static class ShopManager
    {
        private static readonly HashMap<Str, ShopItem> myShopItems = new HashMap<Str, ShopItem>(true, "ShopManager.myShopItems");
        private static readonly Str strShopRegistryPath = Str.create("Config/shopRegistry");

        /// <summary>
        /// Clearing first means a second call replaces the table instead of merging into it; if the
        /// registry file yields no serializer, the table stays empty.
        /// </summary>
        public static void loadShopData()
        {
            myShopItems.Clear();
            JsonSerializer jsonDeserializer = JsonSerializer.createFromCommonTextFile(strShopRegistryPath);
            if (jsonDeserializer != null)
            {

                JsonSerializer.Array listOfItems = jsonDeserializer.getJsonSerializerArray("shopRegistry");
                for (int i = 0; i < listOfItems.size(); i++)
                {
                    // The key is read from the same "name" field that unserialize stores in
                    // myName, so the table key and item.myName agree.
                    Str itemName = listOfItems.getItem(i).getStr("name");
                    ShopItem item = ShopItem.unserialize(listOfItems.getItem(i));
                    myShopItems.Put(itemName, item);
                }
            }
        }   // loadShopData()

        /// <summary>
        /// Returns null for an unknown name, including any lookup made before loadShopData has
        /// filled the table.
        /// </summary>
        public static ShopItem getShopItem(Str itemName)
        {
            if (myShopItems.ContainsKey(itemName))
            {
                return myShopItems[itemName];
            }
            return null;
        }   // getShopItem()
    }   // ShopManager

    public class ShopItem
    {
        public Str myName;
        public int myCost;
        public int myTime;
        public Str myConditions;

        public List<ShopItemModifier> myModifiers = new List<ShopItemModifier>();

        public static ShopItem unserialize(JsonSerializer jsonSerializer)
        {
            ShopItem newItem = new ShopItem();
            newItem.myName = jsonSerializer.getStr("name");
            newItem.myCost = jsonSerializer.getInt("cost");
            newItem.myTime = jsonSerializer.getInt("time");
            newItem.myConditions = jsonSerializer.getStr("conditions");

            JsonSerializer.Array modifiers = jsonSerializer.getJsonSerializerArray("modifiers");
            for (int i = 0; i < modifiers.size(); i++)
            {
                newItem.myModifiers.Add(ShopItemModifier.unserialize(modifiers.getItem(i)));
            }

            return newItem;
        }   // unserialize()

        /// <summary>
        /// Modifiers are applied in list order, one setCoefficientWithType call each; myCost,
        /// myTime and myConditions are not consulted here.
        /// </summary>
        public void applyModifiers()
        {
            for (int i = 0; i < myModifiers.Count; i++)
            {
                GameplayCoefficientsManager.setCoefficientWithType(myModifiers[i].myType, myModifiers[i].myKey, myModifiers[i].myValue);
            }
        }   // applyModifiers()
    }   // class ShopItem

    public class ShopItemModifier
    {
        public Str myType;
        public Str myKey;
        public float myValue;

        /// <summary>
        /// Together, type and key pick the coefficient that applyModifiers sets to value.
        /// </summary>
        public static ShopItemModifier unserialize(JsonSerializer jsonSerializer)
        {
            return new ShopItemModifier {
                myType = jsonSerializer.getStr("type"),
                myKey = jsonSerializer.getStr("key"),
                myValue = jsonSerializer.getFloat("value")
            };
        }
    }   // ShopItemModifier
}   // namespace ni.game.logic
