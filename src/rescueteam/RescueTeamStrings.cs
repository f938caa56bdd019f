/*
 * Holds a fixed set of shared Str values used as keys and names elsewhere in the game. Each field
 * is static readonly and is built once by Str.create when the class is first touched, so callers
 * reuse the same instances instead of creating new ones at each use. The fields are grouped by the
 * Russian section comments. No field depends on another, so the order of initialization does not
 * matter.
 */
using UnityEngine;

namespace rescueteam {
	//Строки - оптимизация позиций
	public static class RescueTeamStrings {
		/// <summary>
		/// Reading any one of these fields runs the static initializers for all of them, in the
		/// order they are written.
		/// </summary>
		public static readonly ni.utils.str.Str str_deltaShopResource = ni.utils.str.Str.create("deltaShopResource");
		/// <summary>
		/// The field name differs from its text, which is "base". Search by the text when tracing
		/// where this key is stored.
		/// </summary>
		public static readonly ni.utils.str.Str str_mainbase = ni.utils.str.Str.create("base");
		public static readonly ni.utils.str.Str str_boosterUpgradeProduction = ni.utils.str.Str.create("boosterUpgradeProduction");
		public static readonly ni.utils.str.Str str_building = ni.utils.str.Str.create("building");
		public static readonly ni.utils.str.Str str_lastShopPoints = ni.utils.str.Str.create("lastShopPoints");
		public static readonly ni.utils.str.Str str_gold = ni.utils.str.Str.create("gold");
		public static readonly ni.utils.str.Str str_food = ni.utils.str.Str.create("food");
		public static readonly ni.utils.str.Str str_arrivedActorsCount = ni.utils.str.Str.create("arrivedActorsCount");
		public static readonly ni.utils.str.Str str_luggage = ni.utils.str.Str.create("luggage");
		/// <summary>
		/// The field name matches its text exactly, so it can be found either way.
		/// </summary>
		public static readonly ni.utils.str.Str str_canGoHome = ni.utils.str.Str.create("canGoHome");//можно ли будет через хелипад уйти домой
		//-----бомба
		public static readonly ni.utils.str.Str str_particlestar = ni.utils.str.Str.create("particlestar");
		/// <summary>
		/// The name differs from the related text only by letter case ("armageddon",
		/// "armageddonfire", "armageddonTween"). Keep the exact spelling, because keys built from
		/// these strings must match character for character.
		/// </summary>
		public static readonly ni.utils.str.Str str_armageddonfire = ni.utils.str.Str.create("armageddonfire");
		public static readonly ni.utils.str.Str str_armageddon = ni.utils.str.Str.create("armageddon");
		public static readonly ni.utils.str.Str str_armageddonTween = ni.utils.str.Str.create("armageddonTween");
		//-----пирамида
		public static readonly ni.utils.str.Str str_thickfog = ni.utils.str.Str.create("thickfog");
		/// <summary>
		/// "heli" and "helipad1" are separate keys. The trailing digit is part of the text and is
		/// not added at run time.
		/// </summary>
		public static readonly ni.utils.str.Str str_heli = ni.utils.str.Str.create("heli");
		public static readonly ni.utils.str.Str str_helipad1 = ni.utils.str.Str.create("helipad1");
		public static readonly ni.utils.str.Str str_transport = ni.utils.str.Str.create("transport");

		//вертолет
		public static readonly ni.utils.str.Str str_heliIdle= ni.utils.str.Str.create("heliIdle");
		public static readonly ni.utils.str.Str str_heliRunToWork = ni.utils.str.Str.create("heliRunToWork");
		public static readonly ni.utils.str.Str str_heliRunToBase = ni.utils.str.Str.create("heliRunToBase");
		
		/// <summary>
		/// This key stands on its own without a section comment. It sits next to
		/// str_electricindicator further down by meaning of name only.
		/// </summary>
		public static readonly ni.utils.str.Str str_electrohouse = ni.utils.str.Str.create("electrohouse");

		/// <summary>
		/// The field name carries a "PartName" suffix, but its text is just "productionArea".
		/// </summary>
		public static readonly ni.utils.str.Str str_productionAreaPartName = ni.utils.str.Str.create("productionArea");
		public static readonly ni.utils.str.Str str_firemantrainee = ni.utils.str.Str.create("firemantrainee");
		public static readonly ni.utils.str.Str str_fireman = ni.utils.str.Str.create("fireman");
		public static readonly ni.utils.str.Str str_firehotshot = ni.utils.str.Str.create("firehotshot");
		public static readonly ni.utils.str.Str str_therapist = ni.utils.str.Str.create("therapist");
		public static readonly ni.utils.str.Str str_resuscitator = ni.utils.str.Str.create("resuscitator");
		public static readonly ni.utils.str.Str str_virologist = ni.utils.str.Str.create("virologist");
		public static readonly ni.utils.str.Str str_patrol = ni.utils.str.Str.create("patrol");
		public static readonly ni.utils.str.Str str_ranger = ni.utils.str.Str.create("ranger");
		public static readonly ni.utils.str.Str str_sapper = ni.utils.str.Str.create("sapper");
		public static readonly ni.utils.str.Str str_firemachine = ni.utils.str.Str.create("firemachine");
		public static readonly ni.utils.str.Str str_mediccar = ni.utils.str.Str.create("mediccar");
		public static readonly ni.utils.str.Str str_boat = ni.utils.str.Str.create("boat");
		public static readonly ni.utils.str.Str str_veterinarian = ni.utils.str.Str.create("veterinarian");
		public static readonly ni.utils.str.Str str_doglifeguard = ni.utils.str.Str.create("doglifeguard");
		public static readonly ni.utils.str.Str str_policecar = ni.utils.str.Str.create("policecar");
		public static readonly ni.utils.str.Str str_cranemachine = ni.utils.str.Str.create("cranemachine");
		public static readonly ni.utils.str.Str str_buldozer = ni.utils.str.Str.create("buldozer");

		/// <summary>
		/// This key is kept outside the group of names above it.
		/// </summary>
		public static readonly ni.utils.str.Str str_electricindicator = ni.utils.str.Str.create("electricindicator");

		//статистика бойцов
		public static readonly ni.utils.str.Str str_automissionsCompleted = ni.utils.str.Str.create("automissionsCompleted");
		public static readonly ni.utils.str.Str str_bonusTasksCompleted = ni.utils.str.Str.create("bonusTasksCompleted");

		//бонусное хранилище для резерва
		public static readonly ni.utils.str.Str str_warehouseBaseVar= ni.utils.str.Str.create("warehouseBase");

/// <summary>
/// The text is wrapped in percent signs, the same %…% form that TrainWorkersData.isAvailable builds
/// for its failed-condition text. It is kept apart from the plain keys.
/// </summary>
static public readonly ni.utils.str.Str str_notEnoughResources = ni.utils.str.Str.create("%noRes%");

//Метеор
		public static readonly ni.utils.str.Str str_meteorTarget= ni.utils.str.Str.create("meteorTarget");
		/// <summary>
		/// actionOnImpact is followed by three plain keys, destroy, fire and break. They are kept
		/// together and declared in that order.
		/// </summary>
		public static readonly ni.utils.str.Str str_actionOnImpact = ni.utils.str.Str.create("actionOnImpact");
		public static readonly ni.utils.str.Str str_destroy = ni.utils.str.Str.create("destroy");
		public static readonly ni.utils.str.Str str_fire = ni.utils.str.Str.create("fire");
		public static readonly ni.utils.str.Str str_break = ni.utils.str.Str.create("break");
		public static readonly ni.utils.str.Str str_motorpump = ni.utils.str.Str.create("motorpump");
		public static readonly ni.utils.str.Str str_vaccine3 = ni.utils.str.Str.create("vaccine3");

		/// <summary>
		/// "baseForPin" is a separate key from str_mainbase ("base"). The two are not
		/// interchangeable.
		/// </summary>
		public static readonly ni.utils.str.Str str_baseForPin = ni.utils.str.Str.create("baseForPin");

	}
}
