/*
 * Owns the particle objects attached to an entity, keyed by id in a map and also kept in a list
 * for iteration, with both created together on first use. Adding under an existing id destroys and
 * replaces the earlier particle. Reset destroys every particle still alive before emptying both
 * collections.
 */
using Animation2;
using Collections;
using Core;
using ni.game.based;
using ni.utils.str;

namespace Components {
	public class ParticlesComponent : ComponentKey {
		public static readonly int index = TypeRegistry.Get(typeof(ParticlesComponent)).GetIndex();

		private HashMap<Str, ParticlesObject> myParticlesMap;
		private ItemList<ParticlesObject> myParticles;

		public ItemList<ParticlesObject> EnsureParticles() {
			if (myParticles == null) {
				myParticlesMap = new HashMap<Str, ParticlesObject>(false, "");
				myParticles = new ItemList<ParticlesObject>(8);
			}

			return myParticles;
		}

		override public void Reset() {
			if (myParticles != null) {
				for (int i = 0; i < myParticles.GetCount(); ++i) {
					ParticlesObject particle = myParticles.GetAt(i);
					if (particle.isAlive()) {
						particle.destroy();
					}
				}

				myParticles.Clear();
				myParticlesMap.Clear();
			}
		}

		public ParticlesObject FindParticles(Str particleId) {
			if (myParticlesMap != null) {
				// Before any particle has been added the map does not exist, and null is returned.
				return myParticlesMap[particleId];
			}

			return null;
		}

		public void AddParticles(Str particleId, ParticlesObject particle) {
			EnsureParticles();

			// An earlier particle under the same id is destroyed and dropped from the list before
			// the new one is stored.
			ParticlesObject old_particle = myParticlesMap[particleId];
			if (old_particle != null) {
				old_particle.destroy();
				myParticles.Remove(old_particle);
			}

			myParticlesMap.Put(particleId, particle);
			myParticles.Add(particle);
		}
	}
}
