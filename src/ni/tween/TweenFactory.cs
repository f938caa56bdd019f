/*
 * Builds ready-made scale, position and alpha animations for UI containers and game objects from
 * Tween and TweenChain pieces. alphaZoomEffect only returns its chain. standardPopupJump registers
 * its own tweens with TweenEngine and removes them when the scale chain finishes.
 */
namespace ni.tween
{
	using App.Processing;
	using ni.game.based;
	using ni.tween.ease;
	using ni.ui;
	using UnityEngine;
	public static class TweenFactory
	{
		public static ITween alphaZoomEffect(ref NIContainer container)
		{
			// A lambda cannot capture a ref parameter, so the container is copied to a local
			// first.
			NIContainer _yellow = container;
			Vector3 scaleVec = container.transform.localScale;
			float scaleX0 = scaleVec.x;
			float scaleY0 = scaleVec.y;
			float zoom0 = 0.9f;
			float zoom1 = 1f;
			float alpha0 = 0f;
			float alpha1 = 1f;
			return new TweenChain(new ITween[]
			{
				new Tween(1f, zoom0, zoom1, EaseExponential.easeOut, delegate (float value)
				{
					if (_yellow != null)
					{
						float delta = value;
						_yellow.transform.localScale = new Vector3(scaleX0 * delta, scaleY0 * delta, 1f);
						// Alpha follows the zoom value linearly: 0.9 gives 0, 0.95 gives 0.5, 1
						// gives 1.
						float alpha = alpha0 + (alpha1 - alpha0) * (delta - zoom0) / (zoom1 - zoom0);
						_yellow.setAlpha(alpha);
					}
				}, false),
			}, false);
		}
		public static void standardPopupJump(BaseObject baseObject, Vector3 position = default, ActionHandler complete = null)
		{
			// The object starts small and 0.3 below the target. The scale chain overshoots to 1.06
			// in 0.5, then settles to 1 in 0.1, while the position rises back over 0.5.
			baseObject.transform.localScale = new Vector3(0.6f, 0.6f, 0.6f);
			baseObject.transform.localPosition = new Vector3(position.x, position.y - 0.3f, position.z);
			ITween tween1 = TweenEngine.addTween(new TweenChain(new ITween[]
				{
					new Tween(0.5f, 0.6f, 1.06f, EaseExponential.easeOut, delegate (float value)
					{
						float delta = value;
						if (baseObject != null)
						{
							baseObject.transform.localScale = new Vector3(delta, delta, baseObject.transform.localScale.z);
						}
					}, false),
					new Tween(0.1f, 1.06f, 1f, EaseLinear.easeNone, delegate (float value)
					{
						float delta = value;
						if (baseObject != null)
						{
							baseObject.transform.localScale = new Vector3(delta, delta, baseObject.transform.localScale.z);
						}
					}, false),
				}, false));
			ITween tween2 = TweenEngine.addTween(new Tween(0.5f, -0.3f , 0f, null, delegate (float value)
			{
				if (baseObject != null)
				{
					baseObject.transform.localPosition = new Vector3(position.x, position.y + value, position.z);
				}
			}, false));
			// When the 0.6-long scale chain completes, it destroys both tweens, including the
			// shorter position tween, and then calls complete.
			tween1.setTweenCompletedDelegate(delegate ()
			{
				tween1.destroy(false);
				tween2.destroy(false);
				if (complete != null)
				{
					complete();
				}
			});
		}
	}
}
