/*
 * Keeps static per-key multipliers in four tables (character speed, character work time,
 * production time, cost) and four global balance coefficients. Getters return the key's
 * multiplier, or 1 when the key is absent. When isBalanceCoefficientsChanged is set, the getters
 * scale that value through applyBalanceCoefficient with the matching balance coefficient. Balance
 * coefficients are loaded from and saved to a JSON text file, while the per-key tables go into a
 * caller's JSON container as key/value arrays. All state is static and shared, and persists until
 * reset or resetBalanceCoefficients clears it.
 */
namespace ni.game.logic {
	using UnityEngine;
	using Spine.Unity;
	using System.Collections;
	using System.Collections.Generic;
	using System;
	using Collections;
	using ni;
	using ni.utils.str;
	using ni.utils.math;
	using ni.serialization;
	using ni.utils;

	public class GameplayCoefficientsManager {
		private static readonly Str str_key = Str.create("key");
		private static readonly Str str_value = Str.create("value");

		private static readonly Str str_characterSpeed = Str.create("characterSpeed");
		/// <summary>
		/// setCoefficientWithType matches the type argument against this exact spelling, including
		/// the capital I.
		/// </summary>
		private static readonly Str str_characterWorkTIme = Str.create("characterWorkTIme");
		private static readonly Str str_productionTime = Str.create("productionTime");
		private static readonly Str str_cost = Str.create("cost");

		private static readonly HashMap<Str, float> myCharacterSpeedCoefficientMap = new HashMap<Str, float>(true, "GameplayCoefficientsManager.myCharacterSpeedCoefficientMap");
		private static readonly HashMap<Str, float> myCharacterWorkTimeCoefficientMap = new HashMap<Str, float>(true, "GameplayCoefficientsManager.myCharacterWorkTimeCoefficientMap");
		private static readonly HashMap<Str, float> myProductionTimeCoefficientMap = new HashMap<Str, float>(true, "GameplayCoefficientsManager.myProductionTimeCoefficientMap");
		private static readonly HashMap<Str, float> myCostCoefficientMap = new HashMap<Str, float>(true, "GameplayCoefficientsManager.myCostCoefficientMap");

		/// <summary>
		/// A value of 0 means no adjustment; these values only take effect in the getters while
		/// isBalanceCoefficientsChanged is true.
		/// </summary>
		public static float myCharacterRunSpeedBalanceCoefficient = 0f;
		public static float myCharacterWorkTimeBalanceCoefficient = 0f;
		public static float myProductionTimeBalanceCoefficient = 0f;
		public static float myCostBalanceCoefficient = 0f;
		/// <summary>
		/// Set only by checkBalanceCoefficients; assigning the public coefficient fields directly
		/// does not update it.
		/// </summary>
		public static bool isBalanceCoefficientsChanged = false;

		/// <summary>
		/// The full path is used for saving and for the first load attempt; the short path is the
		/// resource fallback when that file cannot be read.
		/// </summary>
		private static readonly string balanceDataFullPath = "Assets/Resources/Common/Config/BalanceData.txt";
		private static readonly Str balanceDataShortPath = Str.create("Config/BalanceData");


		public static void resetBalanceCoefficients() {
			myCharacterRunSpeedBalanceCoefficient = 0f;
			myCharacterWorkTimeBalanceCoefficient = 0f;
			myProductionTimeBalanceCoefficient = 0f;
			myCostBalanceCoefficient = 0f;
			isBalanceCoefficientsChanged = false;
		}

		/// <summary>
		/// The four keys written here must match those read in loadBalanceCoefficients;
		/// isBalanceCoefficientsChanged is not saved and is recomputed on load.
		/// </summary>
		public static void saveBalanceCoefficients() {
			JsonSerializer coefficientsContainer = new JsonSerializer();
			coefficientsContainer.add("CharacterSpeed", myCharacterRunSpeedBalanceCoefficient);
			coefficientsContainer.add("CharacterWork", myCharacterWorkTimeBalanceCoefficient);
			coefficientsContainer.add("ProductionTime", myProductionTimeBalanceCoefficient);
			coefficientsContainer.add("CostBalance", myCostBalanceCoefficient);
			Animation2.TextFileWriter fileWriter = new Animation2.TextFileWriter(balanceDataFullPath, System.Text.Encoding.UTF8);
			fileWriter.WriteAll(coefficientsContainer.serialize());
		}

		/// <summary>
		/// Everything is zeroed first, so if neither the file nor the resource loads, the
		/// coefficients stay neutral with the flag false. Keys missing from the JSON also read as
		/// 0.
		/// </summary>
		public static void loadBalanceCoefficients() {
			myCharacterRunSpeedBalanceCoefficient = 0f;
			myCharacterWorkTimeBalanceCoefficient = 0f;
			myProductionTimeBalanceCoefficient = 0f;
			myCostBalanceCoefficient = 0f;
			isBalanceCoefficientsChanged = false;
			JsonSerializer coefficientsContainer = JsonSerializer.create(balanceDataFullPath, true);
			if (coefficientsContainer == null) {
				coefficientsContainer = JsonSerializer.createFromCommonTextFile(balanceDataShortPath, false);
				if (coefficientsContainer == null) return;
			}
			myCharacterRunSpeedBalanceCoefficient = coefficientsContainer.getFloat("CharacterSpeed", 0f);
			myCharacterWorkTimeBalanceCoefficient = coefficientsContainer.getFloat("CharacterWork", 0f);
			myProductionTimeBalanceCoefficient = coefficientsContainer.getFloat("ProductionTime", 0f);
			myCostBalanceCoefficient = coefficientsContainer.getFloat("CostBalance", 0f);
			checkBalanceCoefficients();
		}

		/// <summary>
		/// Only ever sets the flag to true; it is cleared by resetBalanceCoefficients and at the
		/// start of loadBalanceCoefficients.
		/// </summary>
		public static void checkBalanceCoefficients() {
			if (!NIMathUtils.zero(myCharacterRunSpeedBalanceCoefficient) ||
				!NIMathUtils.zero(myCharacterWorkTimeBalanceCoefficient) ||
				!NIMathUtils.zero(myProductionTimeBalanceCoefficient) ||
				!NIMathUtils.zero(myCostBalanceCoefficient)) {
				isBalanceCoefficientsChanged = true;
			}
		}

		public static void reset() {
			myCharacterSpeedCoefficientMap.Clear();
			myCharacterWorkTimeCoefficientMap.Clear();
			myProductionTimeCoefficientMap.Clear();
			myCostCoefficientMap.Clear();
		}

		/// <summary>
		/// An unrecognised type is ignored without error.
		/// </summary>
		public static void setCoefficientWithType(Str type, Str key, float value) {
			if (type == str_characterSpeed) {
				setModifierValue(key, value, myCharacterSpeedCoefficientMap);
			} else if (type == str_characterWorkTIme) {
				setModifierValue(key, value, myCharacterWorkTimeCoefficientMap);
			} else if (type == str_productionTime) {
				setModifierValue(key, value, myProductionTimeCoefficientMap);
			} else if (type == str_cost) {
				setModifierValue(key, value, myCostCoefficientMap);
			}
		}

		/// <summary>
		/// Positive and negative values give reciprocal factors: base 2 with balance 0.5 gives 2 *
		/// 1.5 = 3, with -0.5 gives 2 / 1.5 ≈ 1.333, and 0 leaves 2. For any negative balance the
		/// divisor is above 1, so no division by zero occurs.
		/// </summary>
		public static float applyBalanceCoefficient(float baseCoeff, float balanceCoeff) {
			if (balanceCoeff > 0) {
				return baseCoeff * (1f + balanceCoeff);
			} else {
				return baseCoeff / (1f - balanceCoeff);
			}
		}

		/// <summary>
		/// A key with no entry starts from 1, e.g. with a run speed balance of 0.2 and the flag
		/// set, the result is 1.2.
		/// </summary>
		public static float getCharacterSpeedCoefficient(Str key) {
			float result = getModifierValue(key, myCharacterSpeedCoefficientMap);
			if (isBalanceCoefficientsChanged) {
				result = applyBalanceCoefficient(result, myCharacterRunSpeedBalanceCoefficient);
			}
			return result;
		}

		public static float getCharacterWorkTimeCoefficient(Str key) {
			float result = getModifierValue(key, myCharacterWorkTimeCoefficientMap);
			if (isBalanceCoefficientsChanged) {
				result = applyBalanceCoefficient(result, myCharacterWorkTimeBalanceCoefficient);
			}
			return result;
		}

		public static float getProductionTimeCoefficient(Str key) {
			float result = getModifierValue(key, myProductionTimeCoefficientMap);
			if (isBalanceCoefficientsChanged) {
				result = applyBalanceCoefficient(result, myProductionTimeBalanceCoefficient);
			}
			return result;
		}

		public static float getCostCoefficient(Str key) {
			float result = getModifierValue(key, myCostCoefficientMap);
			if (isBalanceCoefficientsChanged) {
				result = applyBalanceCoefficient(result, myCostBalanceCoefficient);
			}
			return result;
		}

		public static void setCharacterSpeedCoefficient(Str key, float value) {
			setModifierValue(key, value, myCharacterSpeedCoefficientMap);
		}
		
		public static void setCharacterWorkTimeCoefficient(Str key, float value) {
			setModifierValue(key, value, myCharacterWorkTimeCoefficientMap);
		}

		public static void setProductionTimeCoefficient(Str key, float value) {
			setModifierValue(key, value, myProductionTimeCoefficientMap);
		}

		public static void setCostCoefficient(Str key, float value) {
			setModifierValue(key, value, myCostCoefficientMap);
		}

		/// <summary>
		/// 1 acts as the neutral multiplier for keys that were never set.
		/// </summary>
		static float getModifierValue(Str key, HashMap<Str, float> map) {
			if (map.ContainsKey(key)) {
				return map[key];
			}
			return 1f;
		}

		static void setModifierValue(Str key, float value, HashMap<Str, float> map) {
			map.Put(key, value);
		}

		/// <summary>
		/// Appends four arrays to the given container, or to a new one when null, and returns it;
		/// balance coefficients are not included.
		/// </summary>
		public static JsonSerializer serialize(JsonSerializer coefficientsContainer = null) {
			if (coefficientsContainer == null) {
				coefficientsContainer = new JsonSerializer();
			}

			JsonSerializer.Array savedCharacterSpeedCoefficients = coefficientsContainer.addArray("CharacterSpeedCoefficients");
			JsonSerializer.Array savedCharacterWorkTImeCoefficients = coefficientsContainer.addArray("CharacterWorkTImeCoefficients");
			JsonSerializer.Array savedProductionTimeCoefficients = coefficientsContainer.addArray("ProductionTimeCoefficients");
			JsonSerializer.Array savedCostCoefficients = coefficientsContainer.addArray("CostCoefficients");

			serializeMapToArray(myCharacterSpeedCoefficientMap, savedCharacterSpeedCoefficients);
			serializeMapToArray(myCharacterWorkTimeCoefficientMap, savedCharacterWorkTImeCoefficients);
			serializeMapToArray(myProductionTimeCoefficientMap, savedProductionTimeCoefficients);
			serializeMapToArray(myCostCoefficientMap, savedCostCoefficients);
			return coefficientsContainer;
		}

		/// <summary>
		/// Entries are merged into the existing maps without clearing them, and absent arrays are
		/// skipped, so call reset first to replace rather than merge.
		/// </summary>
		public static void unserialize(JsonSerializer coefficientsContainer) {
			JsonSerializer.Array characterSpeedCoefficients = coefficientsContainer.getJsonSerializerArray("CharacterSpeedCoefficients");
			JsonSerializer.Array characterWorkTImeCoefficients = coefficientsContainer.getJsonSerializerArray("CharacterWorkTImeCoefficients");
			JsonSerializer.Array productionTimeCoefficients = coefficientsContainer.getJsonSerializerArray("ProductionTimeCoefficients");
			JsonSerializer.Array costCoefficients = coefficientsContainer.getJsonSerializerArray("CostCoefficients");

			unserializeArrayToMap(characterSpeedCoefficients, myCharacterSpeedCoefficientMap);
			unserializeArrayToMap(characterWorkTImeCoefficients, myCharacterWorkTimeCoefficientMap);
			unserializeArrayToMap(productionTimeCoefficients, myProductionTimeCoefficientMap);
			unserializeArrayToMap(costCoefficients, myCostCoefficientMap);
		}

		static void unserializeArrayToMap(JsonSerializer.Array array, HashMap<Str, float> map) {
			if (array != null) {
				for (int i = 0; i < array.size(); i++) {
					JsonSerializer item = array.getItem(i);
					Str key = item.getStr(str_key.String);
					// An item without a value loads as 1, the same neutral multiplier
					// getModifierValue returns for absent keys.
					float value = item.getFloat(str_value.String, 1f);
					setModifierValue(key, value, map);
				}
			}
		}

		/// <summary>
		/// Walks the map with its non-generic enumerator, writing one {key, value} object per entry
		/// and skipping items that are not HashMap&lt;Str, float&gt;.Entry.
		/// </summary>
		static void serializeMapToArray(HashMap<Str, float> map, JsonSerializer.Array array) {
			IEnumerator enumerator = map.GetEnumerator();
			while (enumerator.MoveNext()) {
				if (enumerator.Current is HashMap<Str, float>.Entry coeff) {
					JsonSerializer mapItemContainer = array.addItem();
					mapItemContainer.add(str_key.String, coeff.Key);
					mapItemContainer.add(str_value.String, coeff.Value);
				}
			}
		}
	}
}
