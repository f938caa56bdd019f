/*
 * Mutable holder for a position, a path of spot nodes, a worker entity and a WorkerBase. Each
 * constructor sets the position plus the base, the worker or both, and leaves the rest null. Path
 * starts null and is set only through its property.
 */
using UnityEngine;
using ni.utils;
using ni.game.spots;
using Core;
using Events;

namespace ni.game.logic {
	public class WorkerData {

		private Vector2 myPosition;

		public Vector2 Position {
			get { return myPosition; }
			set { myPosition = value; }
		}

		private PooledList<SpotNode> myPath;

		public PooledList<SpotNode> Path {
			get { return myPath; }
			set { myPath = value; }
		}

		private Entity myWorker;

		public Entity Worker {
			get { return myWorker; }
			set { myWorker = value; }
		}

		private WorkerBase myWorkerBase;

		public WorkerBase WorkerBase {
			get { return myWorkerBase; }
			set { myWorkerBase = value; }
		}

		public WorkerData (Vector2 position, WorkerBase workerBase) {
			this.myPosition = position;
			this.myWorkerBase = workerBase;
		}
		public WorkerData (Vector2 position, Entity worker) {
			this.myPosition = position;
			this.Worker = worker;
		}
		public WorkerData (Vector2 position, Entity worker, WorkerBase workerBase) {
			this.myPosition = position;
			this.Worker = worker;
			this.WorkerBase = workerBase;
		}
	}
}
