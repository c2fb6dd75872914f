/*
 * Base for cut-scene prefabs: the manager calls Run with its arguments, ParentTo to place it, and
 * Delete to destroy it.
 */
using UnityEngine;

namespace SelneRa.SoccerHeroes.Cutscene
{
	public abstract class CutSceneBase : MonoBehaviour {
        public abstract void Run(params object[] parameters);

		public virtual void Delete() {
			Destroy(gameObject);
		}
		
		public virtual void ParentTo(Transform parent) {
			gameObject.transform.parent = parent;
		}
	}
}
