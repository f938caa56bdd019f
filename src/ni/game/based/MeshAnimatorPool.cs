/*
 * Reuses MeshAnimator instances per resource name. pushMeshAnimator resets an animator and stores
 * it on a stack for that name, under one shared holder object. popMeshAnimator hands back the most
 * recently stored live animator, or builds a new one from JSON when none remain.
 */
using System.Collections.Generic;
using Collections;
using ni.animation.mesh;
using ni.utils.str;
using ni.ui;
using UnityEngine;

namespace ni.game.based
{
  public static class MeshAnimatorPool
  {
    static readonly HashMap<Str, Stack<MeshAnimator>> myMeshAnimatorPool;
    static readonly BaseObject meshAnimatorsHolder;

    static MeshAnimatorPool()
    {
      myMeshAnimatorPool = new HashMap<Str, Stack<MeshAnimator>>(true, "MeshAnimatorPool.myMeshAnimatorPool");

      // Every pooled animator is reparented under this holder, which is parked only if a parking
      // place exists when the class is first initialised.
      meshAnimatorsHolder = BaseObjectClass.build("MeshAnimatorsHolder", false);

      if (WindowManager.getParkingPlace() != null)
        WindowManager.park(meshAnimatorsHolder);
    }

    public static void pushMeshAnimator(Str resName, MeshAnimator meshAnimator)
    {
      // Animators that are no longer alive, and empty or null names, are not pooled.
      if (!meshAnimator.isAlive()) return;
      if (Str.isNullOrEmpty(resName)) return;

      meshAnimatorsHolder.addChild(meshAnimator, Vector3.zero, false);

      // Resets alpha, stencil settings and the Unity layer so a reused animator starts from plain
      // defaults.
      meshAnimator.setAlpha(1f);
      meshAnimator.stencilMask = 0;
      meshAnimator.stencilComp = 0;
      meshAnimator.updateShader();
      meshAnimator.gameObject.layer = LayerMask.NameToLayer("Default");

      Stack<MeshAnimator> meshAnimatorPool = getMeshAnimatorPool(resName);
      meshAnimatorPool.Push(meshAnimator);
    }

    public static MeshAnimator popMeshAnimator(Str resName, bool returnNull = false)
    {
      Stack<MeshAnimator> meshAnimatorPool = getMeshAnimatorPool(resName);

      // Discards null or no-longer-alive entries from the top before reuse.
      while (meshAnimatorPool.Count > 0 && (meshAnimatorPool.Peek() == null || !meshAnimatorPool.Peek().isAlive()))
        meshAnimatorPool.Pop();

      if (meshAnimatorPool.Count == 0)
        return ni.animation.AnimatorRegistry.createFromJson<MeshAnimator>(resName, false, returnNull);

      return meshAnimatorPool.Pop();
    }

    static Stack<MeshAnimator> getMeshAnimatorPool(Str resName)
    {
      Stack<MeshAnimator> meshAnimatorPool = myMeshAnimatorPool[resName];

      // A missing name yields null here, so a stack is created and stored on first use.
      if (meshAnimatorPool == null)
      {
        meshAnimatorPool = new Stack<MeshAnimator>();
        myMeshAnimatorPool.Put(resName, meshAnimatorPool);
      }

      return meshAnimatorPool;
    }
  }
}
