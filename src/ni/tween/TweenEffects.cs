/*
 * Builds the game's reusable tween effects as static factories. Each one reads an object's current
 * scale, position, rotation, alpha or colour when it is called, then returns a Tween or
 * TweenChain. The per-update callback writes interpolated values back to a Unity Transform, an
 * EntityTransform component or a BaseObject's shader colour. Most factories only build the tween
 * and leave starting it to the caller; moveLevelWithCinemaEffect, addMoveUpDownTween and
 * activateRadarTween also store it in the entity's tween component and hand it to TweenEngine.
 * Start values are captured at build time, so a factory should run just before its tween starts.
 * Several factories return Tween.Empty for a null transform, a dead entity or a missing
 * EntityTransform.
 */
namespace ni.tween
{
    using game.based;
    using MathUtils = ni.utils.math.NIMathUtils;
    using UnityEngine;
    using ni.ui.windows.notification;
    using ni.ui;
    using Str = utils.str.Str;
    using EntityUtils = ni.utils.EntityUtils;
    using utils.math;
    using Components;
    using Collections;

    /// <summary>
    /// The class keeps no per-call state between factories; the only mutable shared data are the
    /// bounce settings further down, which bounceScaleEffect reads.
    /// </summary>
    public static class TweenEffects
    {
        /// <summary>
        /// Chooses which window-show effect foregroundJumpTweenCreator returns; as a readonly field
        /// set to true, the alpha fade is the branch taken.
        /// </summary>
        public static readonly bool useAlphaTweenForShowWindows = true;
        /// <summary>
        /// Key under which addMoveUpDownTween stores its looping tween in the entity's tween
        /// component, created once so every call uses the same Str instance.
        /// </summary>
        private static readonly Str strMoveUpDownTween = Str.create("moveUpDownTween");
    
        //------------------------------------
        ///	Effect for the scale change of a windows during showing 
        ///	in the time is use
        //------------------------------------
        public static ITween showPopupScaleTween( BaseObject baseObject, bool useGameplayTime, float duration, bool byTwoTweens )
        {        
            // Scale is captured once and every update multiplies this base, so the animation is
            // relative. With a base scale of 2, the two-tween form goes 1.2 → 2.12 → 2.
            float scaleX0 = baseObject.TransformDataComponent.GetScaleX();
            float scaleY0 = baseObject.TransformDataComponent.GetScaleY();

            ITween[] tweens;
            // The two-tween form overshoots to 1.06 over duration and then settles to 1 in a fixed
            // 0.1 s, so it lasts duration + 0.1 s. The single form goes straight from 0.6 to 1.
            if( byTwoTweens ) {
                tweens = new ITween[] {
                    new Tween( duration, 0.6f, 1.06f, ease.EaseQuadratic.easeInOut, ( float value ) => {
                        float scale = value;
                        baseObject.TransformDataComponent.SetScale(scaleX0 * scale, scaleY0 * scale);
                        baseObject.TransformDataComponent.ApplyChanges();
                    }, useGameplayTime ),
                    
                    new Tween( 0.1f, 1.06f, 1f, ease.EaseQuadratic.easeInOut, ( float value ) => {
                        float scale = value;
                        baseObject.TransformDataComponent.SetScale(scaleX0 * scale, scaleY0 * scale);
                        baseObject.TransformDataComponent.ApplyChanges();
                    }, useGameplayTime ) };
            } else {
                tweens = new ITween[] {
                    new Tween( duration, 0.6f, 1f, ease.EaseQuadratic.easeInOut, ( float value ) => {
                        float scale = value;
                        baseObject.TransformDataComponent.SetScale(scaleX0 * scale, scaleY0 * scale);
                        baseObject.TransformDataComponent.ApplyChanges();
                    }, useGameplayTime ) };
            }

            // Even the single tween is wrapped in a TweenChain, so both branches return the same
            // kind of object to the caller.
            return new TweenChain( tweens, useGameplayTime );
        }


        public static ITween showPopupJumpTween( BaseObject baseObject, bool useGameplayTime, float duration = 0.5f )
        {
            // The tween offsets y from this captured value, starting 0.3 below it and easing back
            // to it. Any y set by other code while the tween runs is overwritten on the next
            // update.
            float y0 = baseObject.TransformDataComponent.GetY();

            return        
                new TweenChain(
                    new Tween( duration, -0.3f, 0f, ease.EaseQuadratic.easeInOut, ( float value ) => {
                        float distance = value;
                        baseObject.TransformDataComponent.SetY(y0 + distance);
						baseObject.TransformDataComponent.ApplyChanges();
                    }, useGameplayTime ) ,
                    useGameplayTime );
        }

        public static ITween windowAlphaShowTween( BaseObject baseObject, bool useGameplayTime = false, float duration = 0.75f )
        {
            // Each NIContainer child is stored with the alpha it had at call time and set to 0 at
            // once, before the tween starts. If the returned tween is never run, those children
            // stay invisible.
            var alphableChildren = new System.Collections.Generic.List<ChildAlphaPair<NIContainer, float>>();
            baseObject.forEachChildren<NIContainer>( (child) => {
                var myChild = (NIContainer)child;
                alphableChildren.Add( new ChildAlphaPair<NIContainer, float>( myChild, myChild.getAlpha() ) );
                myChild.setAlpha( 0 );
                return true;
            }, true );

            return
                new TweenChain(
                    new Tween( duration, 0f, 1f, ease.EaseQuadratic.easeInOut, ( float value ) => {
						float alpha = value;
                        for( int i=0; i<alphableChildren.Count; ++i ) {
                            float mult = alphableChildren[i].getSecond(); 
                            alphableChildren[i].getFirst().setAlpha(alpha * mult);
                        }
                    }, useGameplayTime ) ,
                    useGameplayTime );
        }


        public static ITween windowJumpScaleTween( BaseObject baseObject, bool useGameplayTime = false )
        {        
            // The object is lowered by 0.3 immediately at build time, in both the Unity transform
            // and the TransformDataComponent, so it already sits in the lowered pose before the
            // first update.
            Vector3 baseObjectOriginalPosition = baseObject.transform.localPosition;
            baseObject.transform.localPosition = new Vector3(baseObjectOriginalPosition.x, baseObjectOriginalPosition.y - 0.3f, baseObjectOriginalPosition.z );
            baseObject.TransformDataComponent.SetY(baseObjectOriginalPosition.y - 0.3f);

            // The two inner tweens are built with false for their time flag, while the chain
            // receives useGameplayTime.
            return
                new TweenChain(
                    new ITween[] {
                        new Tween( 0.5f, 0f, 1f, ease.EaseExponential.easeOut, ( float value ) => {
                            float scale = value;
                            // Scale here is absolute, not relative to the starting scale. Value 0
                            // gives 0.6 and value 1 gives 1.06, which the second tween then brings
                            // back to exactly 1.
                            float scaleValue = 0.6f + 0.46f * scale;
                            baseObject.transform.localScale = new Vector3(scaleValue, scaleValue, 1f);
                            baseObject.TransformDataComponent.SetScale(scaleValue, scaleValue);
 
                            // The y offset rises from -0.3 to 0 with the same eased value, so the
                            // object is back at its original position exactly when the scale
                            // reaches 1.06.
                            float distance = -0.3f + 0.3f * scale;
                            baseObject.transform.localPosition = new Vector3(baseObjectOriginalPosition.x, baseObjectOriginalPosition.y + distance, baseObjectOriginalPosition.z);
                            baseObject.TransformDataComponent.SetPositionXY(baseObjectOriginalPosition.x, baseObjectOriginalPosition.y + distance);
                       }, false ),
                        
                        new Tween( 0.1f, 1.06f, 1f, ease.EaseLinear.easeNone, ( float value ) => {
                            float scale = value;
                            baseObject.transform.localScale = new Vector3(scale, scale, 1f);
                            baseObject.TransformDataComponent.SetScale(scale, scale);
                        }, false ) },
                    useGameplayTime );
        }

        public static ITween foregroundJumpTweenCreator( BaseObject window )
        {
            // With useAlphaTweenForShowWindows readonly and true, this returns the alpha fade.
            // Either branch uses its default of real time rather than gameplay time.
            if( useAlphaTweenForShowWindows ) {
                return TweenEffects.windowAlphaShowTween( window );
            } else {
                return TweenEffects.windowJumpScaleTween( window );
            }
        }


        public static ITween foregroundZoomTweenCreator( BaseObject window )
        {
            // Scales the window from 0.6 to 1 times its current scale over 0.9 s of real time.
            return TweenEffects.zoomEffect2( window );
        }


        //------------------------------------
        /// resource produced effect
        //------------------------------------
        public static ITween resourceProducedEffect( Transform transform, bool useGameplayTime )
        {        
            if( transform == null ) return Tween.Empty;

            // Only x and y of the current scale are kept; z is forced to 1 on every update.
            var localScale = transform.localScale;
            float scaleX0 = localScale.x; 
            float scaleY0 = localScale.y; 

            // Grows from 0.6 to 1.2 times the base scale in 0.5 s, then drops linearly to 1 in 0.1
            // s. The total is 0.6 s, and the object ends at its starting x and y scale.
            return
                new TweenChain(
                    new ITween[] {
                        new Tween( 0.5f, 0.6f, 1.2f, ease.EaseQuadratic.easeInOut, ( float value ) => {
                            float scale = value;
                            transform.localScale = new Vector3( scaleX0 * scale, scaleY0 * scale, 1f );
                        }, useGameplayTime ),
                        
                        new Tween( 0.1f, 1.2f, 1f, ease.EaseLinear.easeNone, ( float value ) => {
                            float scale = value;
                            transform.localScale = new Vector3( scaleX0 * scale, scaleY0 * scale, 1f );
                        }, useGameplayTime ) },
                    useGameplayTime );
        }

        //------------------------------------
        /// zoom effect
        //------------------------------------
        public static ITween zoomEffect( Transform transform, bool useGameplayTime, float duration = 0.5f )
        {        
            // A null transform returns Tween.Empty instead of a tween.
            if( transform == null ) return Tween.Empty;

            var localScale = transform.localScale;

            // Scale starts at 0.01 of the captured scale rather than 0. The exponential ease-out
            // puts most of the growth early in the duration.
            return
                new TweenChain(
                    new ITween[] {
                        new Tween( duration, 0.01f, 1f, ease.EaseExponential.easeOut, ( float value ) => {
							// The transform is checked again inside the callback because a
							// destroyed UnityEngine.Object compares equal to null while the tween
							// may still be running.
							if( transform != null ) {	
								float scale = value;
								transform.localScale = new Vector3(localScale.x * scale, localScale.y * scale, 1f);
							} 
                        	}, useGameplayTime ) },
                    useGameplayTime );
        }


        //------------------------------------
        /// zoom effect 2
        //------------------------------------
        public static ITween zoomEffect2( BaseObject baseObject )
        {                
            // Returns a bare Tween, not a chain, and keeps the original z scale. Timing is fixed
            // at 0.9 s of real time.
            Vector3 localScale = baseObject.transform.localScale;
            return 
                new Tween( 0.9f, 0.6f, 1f, ease.EaseExponential.easeOut, ( float value ) => {
                    float scale = value;
                    baseObject.transform.localScale = new Vector3( localScale.x * scale, localScale.y * scale, localScale.z );
                }, false );
        }


        //------------------------------------
        /// zoom out effect
        //------------------------------------
        public static ITween zoomOutEffect( Transform transform, bool useGameplayTime, float duration = 0.5f )
        {        
            // Mirror of zoomEffect that shrinks from 1 to 0.01 of the captured scale. The object
            // is left at 1% size, not hidden or removed.
            if( transform == null ) return Tween.Empty;

            var localScale = transform.localScale;
			float scaleX0 = localScale.x; 
			float scaleY0 = localScale.y; 

            return
                new TweenChain(
                    new ITween[] {
                        new Tween( duration, 1f, 0.01f, ease.EaseExponential.easeOut, ( float value ) => {
							if( transform != null ) {	
								float scale = value;
								transform.localScale = new Vector3(scaleX0 * scale, scaleY0 * scale, 1f);
							} 
                        }, useGameplayTime ) },
                    useGameplayTime );
        }


        //------------------------------------
        /// Scale Effect
        //------------------------------------
        public static ITween scaleEffect( Core.Entity entity, float fromScale, float toScale, bool useGameplayTime = false, float timeInSeconds = 0.5f )
        {
            // Entity validity and the EntityTransform component are both checked; either one
            // failing returns Tween.Empty.
            if( ! EntityUtils.isEntityValid( entity ) ) return Tween.Empty;

            EntityTransform transformDataComponent = entity.getComponent<EntityTransform>( EntityTransform.index );
            if( transformDataComponent == null ) return Tween.Empty;
            // fromScale and toScale multiply these captured values. For example, scaleEffect(e,
            // 0.5f, 1f) on an entity of scale 2 animates from 1 to 2.
            float scaleX0 = transformDataComponent.GetScaleX();
            float scaleY0 = transformDataComponent.GetScaleY();

            return new Tween( timeInSeconds, fromScale, toScale, ease.EaseQuadratic.easeInOut,
                value => { 
                    transformDataComponent.SetScaleX(scaleX0 * value);
                    transformDataComponent.SetScaleY(scaleY0 * value);
            }, useGameplayTime );        
        }


        //------------------------------------
        /// Scale Effect
        //------------------------------------
        public static ITween scaleEffect( Transform transform, float fromScale, float toScale, bool useGameplayTime = false, float timeInSeconds = 0.5f, TweenEaseFunc easeFunc = null )
        {        
            if( transform == null ) return Tween.Empty;
            // A null easeFunc falls back to quadratic ease-in-out, the same ease the entity
            // overload always uses.
            if( easeFunc == null ) easeFunc = ease.EaseQuadratic.easeInOut;

            // x and y are multiplied by the tweened value, while z keeps this captured value.
            Vector3 scale0 = transform.localScale;
            return new Tween( timeInSeconds, fromScale, toScale, easeFunc,
                value => { 
					if( transform != null ) {	
	                    transform.localScale = new Vector3(scale0.x * value, scale0.y * value, scale0.z );
					}
            }, useGameplayTime );        
        }

        //------------------------------------
        /// Scale Effect
        //------------------------------------
        public static ITween scaleAndAlpaEffect( BaseObject baseObject, float fromScale, float toScale, float fromAlpha, float toAlpha, bool useGameplayTime = false, float timeInSeconds = 0.5f, TweenEaseFunc easeFunc = null )
        {        
            if( baseObject == null ) return Tween.Empty;
            Transform transform = baseObject.transform;
            if( transform == null ) return Tween.Empty;
            if( easeFunc == null ) easeFunc = ease.EaseQuadratic.easeInOut;

            Vector3 scale0 = transform.localScale;
            return new Tween( timeInSeconds, fromScale, toScale, easeFunc,
                value => { 
                    if( transform != null ) {	
                        transform.localScale = new Vector3(scale0.x * value, scale0.y * value, scale0.z );
                        // Alpha is set to the same tweened value that multiplies the scale, in the
                        // same update.
                        baseObject.setAlpha(value);
                    }
            }, useGameplayTime );        
        }


        //------------------------------------
        /// Scale Effect
        //------------------------------------
        public static ITween scaleEffectAbsolute( Transform transform, float fromScale, float toScale, bool useGameplayTime = false, float timeInSeconds = 0.5f )
        {        
            if( transform == null ) return Tween.Empty;

            // Scale is set outright to value on x and y with z at 1, ignoring the transform's
            // current scale. scaleEffectAbsolute(t, 0, 1) grows from nothing to unit size.
            return new Tween( timeInSeconds, fromScale, toScale, ease.EaseQuadratic.easeInOut,
                value => { 
					if( transform != null ) {	
	                    transform.localScale = new Vector3( value, value, 1 );
					}
                }, useGameplayTime);
        }


		//------------------------------------
		/// Rotate Effect
		//------------------------------------
		public static Tween rotateEffect( Transform transform, float turnsCount = 1f, float durationInSeconds = 0.8f )
		{                
			// turnsCount counts full turns added to the starting z angle. For example, 1.5 turns
			// over 0.8 s ends 540° past the start, which shows as 180°.
			Vector3 rotation0 = transform.localRotation.eulerAngles;
			return
				new Tween( durationInSeconds, 0, turnsCount, ease.EaseQuadratic.easeInOut,
					value => {
						transform.localRotation = Quaternion.Euler(rotation0.x, rotation0.y, rotation0.z + value * 360);
					}, false);
		}

		//------------------------------------
		/// Rotate Effect
		//------------------------------------
		public static Tween rotateEffectZ( BaseObject baseObject, float fromAngle, float toAngle, float durationInSeconds = 0.8f, TweenEaseFunc tweenFunc = null )
		{                
            // Defaults to a linear ease. fromAngle and toAngle are absolute z angles in degrees;
            // only x and y come from the captured rotation.
            if( tweenFunc == null ) tweenFunc = ease.EaseLinear.easeNone; 

			Vector3 rotation0 = baseObject.transform.localRotation.eulerAngles;
			return
				new Tween( durationInSeconds, fromAngle, toAngle, tweenFunc,
					value => {
						baseObject.transform.localRotation = Quaternion.Euler(rotation0.x, rotation0.y, value);
					}, false);
		}
	
        public static ITween compassJumpEffect( BaseObject baseObject )
        {
            Vector3 localScale = baseObject.transform.localScale;
            // Start and end values are both 1. Each update multiplies the captured x and y scale
            // by whatever value the tween delivers with the elastic ease, over 1.5 s of real time.
            return 
                new Tween( 1.5f, 1f, 1f, ease.EaseElastic.easeInOut(1.2f, 0.5f), ( float value ) => {
                    // The per-update null check means a destroyed BaseObject is no longer written.
                    if( baseObject != null ) {
                        float scale = value;
                        baseObject.transform.localScale = new Vector3( localScale.x * scale, localScale.y * scale, 1f );
                    }
                }, false );     
        }


	    //------------------------------------
	    /// Move position effect
	    //------------------------------------
	    	private static Tween moveLocalPositionEffect( EntityTransform tdc, Vector3 destination, bool useGameplayTime = false, float timeInSeconds = 0.5f )
	    	{
                if( tdc == null ) return Tween.Empty;

                // The start position comes from the EntityTransform component, not from the Unity
                // transform, and is read once at build time.
                Vector3 position = tdc.GetPosition();
				float x0 = position.x;
				float y0 = position.y;	        
				float z0 = position.z;	        
	            return new Tween( timeInSeconds, 0f, 1f, ease.EaseExponential.easeOut,
                value => {
                    // Each axis is interpolated from the captured start toward destination with
                    // the eased 0..1 value. x and y also pass through roundXdigits with 2; z does
                    // not.
                    tdc.SetPosition(new Vector3(
                        MathUtils.roundXdigits( x0 + (destination.x - x0) * value, 2),
                        MathUtils.roundXdigits( y0 + (destination.y - y0) * value, 2),
                        z0 + (destination.z - z0) * value ));
	            }, useGameplayTime);
	    	}

		//------------------------------------
		/// Move position effect
		//------------------------------------
			public static Tween moveEffect( Transform transform, Vector3 destination, bool useGameplayTime = false, float timeInSeconds = 0.5f )
			{
                if( transform == null ) return Tween.Empty;

				// Works on the Unity transform's world position, captured here, with the same
				// interpolation and rounding as the component-based move.
				float x0 = transform.position.x;
				float y0 = transform.position.y;	        
				float z0 = transform.position.z;	        
                return new Tween( timeInSeconds, 0f, 1f, ease.EaseExponential.easeOut,
	                value => {
                        transform.position = new Vector3(
                            MathUtils.roundXdigits( x0 + (destination.x - x0) * value, 2),
                            MathUtils.roundXdigits( y0 + (destination.y - y0) * value, 2),
                            z0 + (destination.z - z0) * value );
	                }, useGameplayTime);
			}

        //------------------------------------
        public static Tween arcMotionEffect( Transform transform, Vector3 destination, bool useGameplayTime = false, float timeInSeconds = 0.5f )
        {
            if( transform == null ) return Tween.Empty;

            float x0 = transform.position.x;
            float y0 = transform.position.y;	        
            return new Tween( timeInSeconds, 0f, 1f, ease.EaseExponential.easeOut,
                value => {
                    // x and y interpolate in a straight line as in moveEffect. z is set to
                    // destination.z on every update rather than interpolated.
                    transform.position = new Vector3(
                        MathUtils.roundXdigits( x0 + (destination.x - x0) * value, 2),
                        MathUtils.roundXdigits( y0 + (destination.y - y0) * value, 2),
                        destination.z );
                }, useGameplayTime);
        }

        //------------------------------------
        public static Tween arcMotionEffect( Core.Entity entity, Vector3 destination, bool useGameplayTime = false, float timeInSeconds = 0.5f )
        {
            if( ! EntityUtils.isEntityValid( entity ) ) return Tween.Empty;

            EntityTransform transformDataComponent = entity.getComponent<EntityTransform>( EntityTransform.index );
            if( transformDataComponent == null ) return Tween.Empty;

            float x0 = transformDataComponent.GetX();
            float y0 = transformDataComponent.GetY();
            return new Tween( timeInSeconds, 0f, 1f, ease.EaseExponential.easeOut,
                value => {
                    transformDataComponent.SetX( x0 + (destination.x - x0) * value );
                    // The sine term bends the path. It is 0 at both ends and reaches 1 at value
                    // 0.5, so the entity passes one unit below the straight line halfway along.
                    transformDataComponent.SetY( y0 + (destination.y - y0) * value - Mathf.Sin( Mathf.PI * value ) );
                    transformDataComponent.SetZ(destination.z);
                }, useGameplayTime);
        }

	//------------------------------------
	/// Move position effect
	//------------------------------------
		public static Tween moveEntityTween( EntityTransform tdc, Vector2 start, Vector2 destination, bool useGameplayTime = false, float timeInSeconds = 0.5f, TweenEaseFunc tweenFunc = null, App.Processing.ActionHandler updateDelegate = null )
		{
            if( tweenFunc == null ) tweenFunc = ease.EaseQuadratic.easeInOut;

            // delta is computed once. Each update places the component at start + value * delta
            // and only then calls updateDelegate, so the delegate sees the new position.
            Vector2 delta = destination - start;
			return new Tween( timeInSeconds, 0f, 1f, tweenFunc,
                value => {
                    Vector2 position = start + value * delta;
                    tdc.SetPositionXY( position.x, position.y );
                    if( updateDelegate != null ) updateDelegate();
                }, useGameplayTime );
		}

		//------------------------------------
		/// Move position effect
		//------------------------------------
		public static Tween moveEntityTween( Core.Entity entity, Vector2 start, Vector2 destination, bool useGameplayTime = false, float timeInSeconds = 0.5f, TweenEaseFunc tweenFunc = null )
		{
            if( ! EntityUtils.isEntityValid( entity ) ) return Tween.Empty;
            if( tweenFunc == null ) tweenFunc = ease.EaseQuadratic.easeInOut;

            // Resolves the entity's EntityTransform and delegates to the component overload
            // without an update delegate.
            if( entity == null || !entity.isAlive() ) return Tween.Empty;
            var tdc = entity.getComponent<EntityTransform>(EntityTransform.index);
			if( tdc == null ) return Tween.Empty;
			return moveEntityTween( tdc, start, destination, useGameplayTime, timeInSeconds, tweenFunc, null );
		}

	//------------------------------------
	/// Move position effect
	//------------------------------------
        public static Tween moveLevelTween( Core.Entity entity, Vector2 destination, bool useGameplayTime = false, float timeInSeconds = 0.5f, TweenEaseFunc tweenFunc = null )
	    {
            if( ! EntityUtils.isEntityValid( entity ) ) return Tween.Empty;

            var tdc = entity.getComponent<EntityTransform>(EntityTransform.index);
			if( tdc == null ) return Tween.Empty;
            if( tweenFunc == null ) tweenFunc = ease.EaseQuadratic.easeInOut;
			// Starts from the component's current 2D position, which is read at build time.
			return moveEntityTween( tdc, tdc.GetPosition2D(), destination, useGameplayTime, timeInSeconds, tweenFunc, null ); 
	    }

	//------------------------------------
	/// Move position to a specific point & remove input depend on the parameters
	//------------------------------------
		public static void moveLevelWithCinemaEffect( Vector2 destination, App.Processing.ActionHandler completeDelegate, bool useGameplayTime = false, bool lockScrollAtPlace = false )
		{
			var levelObject = LevelObject.getLevelObject();
			var tdc = levelObject.getEntity().getComponent<EntityTransform>( EntityTransform.index );
			var currPos = tdc.GetPosition2D();
			// Returns at once, without calling completeDelegate or locking scroll, when the level
			// already sits at destination.
			if( currPos == destination ) return;

			// Scrolling stays locked for the whole move. The completion delegate then sets it to
			// lockScrollAtPlace, so passing true keeps it locked afterwards.
			levelObject.setScrollLocked( true );

			var dis = destination - currPos;
			// Duration grows with distance at 10 units per second. For example, a move of 5 units
			// takes 0.5 s and one of 20 units takes 2 s.
			var tweenTime = dis.magnitude / 10f;
			// The target is levelObject.clampPosition(-destination). UpdatePinsPositionEvent fires
			// after every position update so pins follow the level.
			ITween tween =	moveEntityTween( tdc, currPos, levelObject.clampPosition( -destination ), useGameplayTime, tweenTime, ease.EaseQuadratic.easeInOut, () => {
													UpdatePinsPositionEvent.fire();
												});

			// completeDelegate is invoked with no null check, so callers must pass one.
			tween.setTweenCompletedDelegate( 
				() => {
					if( levelObject != null ) {
						levelObject.setScrollLocked( lockScrollAtPlace );
					}
					completeDelegate();
				});

            // The tween is stored in the level entity's tween component under moveLevelTween
            // before being added to TweenEngine.
            EntityUtils.addTweenToTweenComponent( levelObject.getEntity(), Str.create("moveLevelTween"), tween, false );
	        TweenEngine.addTween( tween );
		}


	//------------------------------------
	/// Move position effect for indicators
	//------------------------------------
		public static ITween moveEffectXYForIndicators( EntityTransform indicatorTransformDataComponent, Transform parentTransform, Vector2 start, Vector2 destination, bool useGameplayTime = false, float timeInSeconds = 0.5f, TweenEaseFunc tweenFunc = null )
		{
			// Defaults to a linear ease. The given start and destination are used as passed rather
			// than read from the indicator, and x and y pass through roundXdigits with 2.
			if( tweenFunc == null ) tweenFunc = ease.EaseLinear.easeNone;

			return new Tween( timeInSeconds, 0f, 1f, tweenFunc,
				value => {
					indicatorTransformDataComponent.SetPositionXY(
						MathUtils.roundXdigits( start.x + (destination.x - start.x) * value, 2),
						MathUtils.roundXdigits( start.y + (destination.y - start.y) * value, 2) );
				}, useGameplayTime);
		}


		public static void addMoveUpDownTween( BaseObject baseObject, float distance, bool useGamePlayTime = false )
		{
			// The world position is captured once. Both halves set y to this base plus the tweened
			// offset, so the object bobs between pos.y and pos.y + distance, one second each way.
			Vector3 pos = baseObject.transform.position;
			var tween =
				new TweenChain( 
					new ITween[] {
						new Tween( 1, 0, distance, ease.EaseQuadratic.easeInOut, (float value) => {
							App.PositionUtils.SetY( baseObject.transform, pos.y + value );
						}, false),
						new Tween( 1, distance, 0, ease.EaseQuadratic.easeInOut, (float value) => {
							App.PositionUtils.SetY( baseObject.transform, pos.y + value );
						}, false)},
					useGamePlayTime );
			// Marked repeatable so the two-second cycle loops, then stored under
			// strMoveUpDownTween and started. The method returns nothing, so later access to the
			// tween goes through the tween component.
			tween.repeatable( true );
	        EntityUtils.addTweenToTweenComponent( baseObject.getEntity(), strMoveUpDownTween, tween, true );
            TweenEngine.addTween( tween );
		}

	//------------------------------------
	// Alpha effect alone
	//------------------------------------
        public static ITween alphaEffect( IAlphable alphableObject, bool useGameplayTime, float startAlpha, float finishAlpha, float duration = 0.5f, TweenEaseFunc tweenFunc = null )
        {        
            if( tweenFunc == null ) tweenFunc = ease.EaseLinear.easeNone;

            return new Tween( duration, startAlpha, finishAlpha, tweenFunc,
                value => {                        
                    // isAlive is checked on each update, so an object that is gone stops receiving
                    // alpha writes.
                    if( alphableObject.isAlive() ) {
                        float alpha = value;
                        alphableObject.setAlpha( alpha );
                    }
                }, useGameplayTime );
        }

	//------------------------------------
	// Lightness effect
	//------------------------------------
		public static ITween lightnessEffect( BaseObject baseObject, bool useGameplayTime, float startLightness, float finishLightness, float duration = 0.5f, TweenEaseFunc tweenFunc = null )
		{        
			if( tweenFunc == null ) tweenFunc = ease.EaseLinear.easeNone;

			return new Tween( duration, startLightness, finishLightness, tweenFunc,
				value => {                        
						if( baseObject != null ) {
						float lightness = value;
							// Only the brightness component (z) of HSBA is replaced. Hue,
							// saturation and alpha are re-read each update and kept.
							Vector4 hsba = baseObject.HSBA;
							baseObject.HSBA = new Vector4(hsba.x, hsba.y, lightness, hsba.w);
							baseObject.updateShader();
					}
				}, useGameplayTime );
		}

		public static ITween hsbaShiftEffect( BaseObject baseObject, bool useGameplayTime, Vector3 finishHSBA, float startValue, float finishValue, float duration = 0.5f, TweenEaseFunc tweenFunc = null )
		{        
			if( tweenFunc == null ) tweenFunc = ease.EaseLinear.easeNone;

			// Only the w of this captured HSBA is used. The effect HSBA receives finishHSBA scaled
			// by the tweened value, so with startValue 0 and finishValue 1 it grows from zero to
			// finishHSBA.
			Vector4 originalHSBA = baseObject.HSBA;
			return new Tween( duration, startValue, finishValue, tweenFunc,
				value => {
					baseObject.setEffectHSBA(
							new Vector4(
								finishHSBA.x * value,
								finishHSBA.y * value,
								finishHSBA.z * value,
								originalHSBA.w ) );
					baseObject.updateShader();
				}, useGameplayTime );
		}

		public static ITween hsbaShift( BaseObject baseObject, bool useGameplayTime, Vector3 finishHSBA, float startValue, float finishValue, float duration = 0.5f, TweenEaseFunc tweenFunc = null )
		{        
            if( tweenFunc == null ) tweenFunc = ease.EaseLinear.easeNone;

			Vector4 originalHSBA = baseObject.HSBA;
			return new Tween( duration, startValue, finishValue, tweenFunc,
				value => {
					// Writes HSBA itself, unlike hsbaShiftEffect, interpolating from the captured
					// HSBA toward finishHSBA with value as the fraction. Value 0 keeps the
					// original, value 1 reaches finishHSBA, and w stays as captured.
					baseObject.HSBA = new Vector4( originalHSBA.x + (finishHSBA.x - originalHSBA.x) * value, 
                        originalHSBA.y + (finishHSBA.y - originalHSBA.y) * value, 
                        originalHSBA.z + (finishHSBA.z - originalHSBA.z) * value, 
                        originalHSBA.w );
					baseObject.updateShader();
                }, useGameplayTime );
		}

            public static ITween rgbtShiftEffect( BaseObject baseObject, bool useGameplayTime, Vector4 finishRGBT, float startValue, float finishValue, float duration = 0.5f, TweenEaseFunc tweenFunc = null )
            {        
                if( tweenFunc == null ) tweenFunc = ease.EaseLinear.easeNone;

                // Interpolates from this captured RGBT toward finishRGBT and writes the result
                // into the effect RGBT. The w component always keeps its original value.
                Vector4 originalRGBT = baseObject.RGBT;
                return new Tween( duration, startValue, finishValue, tweenFunc,
                    value => {
                        baseObject.setEffectRGBT(
                                new Vector4(
                                    originalRGBT.x + (finishRGBT.x - originalRGBT.x) * value,
                                    originalRGBT.y + (finishRGBT.y - originalRGBT.y) * value,
                                    originalRGBT.z + (finishRGBT.z - originalRGBT.z) * value,
                                    originalRGBT.w ) );
                        baseObject.updateShader();
                    }, useGameplayTime );
            }


        //------------------------------------
        /// Remove effect
        //------------------------------------
        public static ITween removeEntityEffect( Core.Entity entity, bool useGameplayTime )
        {   
            if( entity == null || !entity.isAlive() ) return Tween.Empty;

            EntityTransform transformDataComponent = entity.getComponent<EntityTransform>( EntityTransform.index );
            if( transformDataComponent == null ) return Tween.Empty;
            BaseObject baseObject = transformDataComponent.GetBaseObject();
            float scaleX0 = transformDataComponent.GetScaleX();
            float scaleY0 = transformDataComponent.GetScaleY();

            // tweenAlpha is fixed at build time from whether a rendererHolder exists. The callback
            // checks it again, so a renderer lost mid-tween stops the alpha writes.
            bool tweenAlpha = baseObject.rendererHolder != null;
            return
                new TweenChain(
                    new ITween[] {
                        new Tween( 0.5f, 0.6f, 1.2f, ease.EaseQuadratic.easeInOut, ( float value ) => {
                            float scale = value;
                            if( transformDataComponent != null ) {
                                transformDataComponent.SetScaleX(scaleX0 * scale);
                                transformDataComponent.SetScaleY(scaleY0 * scale);
                            } else if( baseObject != null ) {
                                baseObject.transform.localScale = new Vector3(scaleX0 * scale, scaleY0 * scale, 1f);
                            }
                            if( tweenAlpha && baseObject != null && baseObject.rendererHolder != null ) {
                                // Maps the scale range 0.6..1.2 onto alpha 1..0.05. At value 0.9,
                                // halfway, alpha is 1 - 0.95 * 0.5 = 0.525.
                                float alpha = 1f - (1f - 0.05f) * ((value - 0.6f) / 0.6f);    // from 1.0f to 0.05f
                                Vector4 hsba = baseObject.HSBA;
                                baseObject.HSBA = new Vector4(hsba.x, hsba.y, hsba.z, alpha);
                                baseObject.updateShader();
                            }
                        }, useGameplayTime ) },
                    useGameplayTime );
        }

        public static ITween createEntityTween( Core.Entity entity, float startValue, float finishValue, bool useAlpha, bool useGameplayTime )
        {   
            if( entity == null || !entity.isAlive() ) return Tween.Empty;

			EntityTransform transformDataComponent = entity.getComponent<EntityTransform>( EntityTransform.index );
			if( transformDataComponent == null ) return Tween.Empty;
			float scaleX0 = transformDataComponent.GetScaleX();
			float scaleY0 = transformDataComponent.GetScaleY();
			BaseObject baseObject = transformDataComponent.GetBaseObject();
			
			// Alpha is tweened only when useAlpha is set and the object has a rendererHolder at
			// build time.
			bool tweenAlpha = useAlpha && baseObject.rendererHolder != null;

			// Overshoots to 1.05 times finishValue in 0.5 s, then settles to finishValue in 0.1 s.
			// Both steps scale relative to the captured scale.
			return
				new TweenChain(
					new ITween[] {
						new Tween( 0.5f, startValue, finishValue * 1.05f, ease.EaseQuadratic.easeInOut, ( float value ) => {
							// Each update returns early if the BaseObject or its rendererHolder is
							// gone, so neither scale nor alpha is written then.
							if( baseObject == null || baseObject.rendererHolder == null ) return;
							
                            float scale = value;
							transformDataComponent.SetScaleX(scaleX0 * scale);
							transformDataComponent.SetScaleY(scaleY0 * scale);
							// The equality check keeps the alpha formula from dividing by zero
							// when startValue and finishValue match.
							if( tweenAlpha && ! MathUtils.equal( finishValue, startValue ) ) {
								// Alpha is the fraction of the way from startValue to finishValue.
								// For 0 → 1, it rises to 1.05 at the overshoot and returns to 1 in
								// the second step.
								float alpha = (value - startValue) / (finishValue - startValue);
								baseObject.setAlpha( alpha );
								baseObject.updateShader();
							}
						}, useGameplayTime ),

						new Tween( 0.1f, finishValue * 1.05f, finishValue, ease.EaseQuadratic.easeInOut, ( float value ) => {
							if( baseObject == null || baseObject.rendererHolder == null ) return;
								
							float scale = value;
							if( transformDataComponent != null ) {
								transformDataComponent.SetScaleX(scaleX0 * scale);
								transformDataComponent.SetScaleY(scaleY0 * scale);
							} else {
								transformDataComponent.GetBaseObject().transform.localScale = new Vector3(scaleX0 * scale, scaleY0 * scale, 1f);
							}
							if( tweenAlpha && ! MathUtils.equal( finishValue, startValue ) ) {
								float alpha = (value - startValue) / (finishValue - startValue);
								baseObject.setAlpha( alpha );
								baseObject.updateShader();
							}
						}, useGameplayTime )},
					useGameplayTime );
        }

        //------------------------------------
        // Fly Up effect
        //------------------------------------
        public static Tween flyUpEffectForResource( Core.Entity entity, Vector3 startPosition )
        {
            // Moves one unit up from startPosition over 0.8 s of gameplay time. The Vector3
            // arguments become Vector2 for moveEntityTween, so z is not animated.
            Vector3 finishPosition = new Vector3(startPosition.x, startPosition.y + 1, startPosition.z);
            return moveEntityTween( entity, startPosition, finishPosition, true, 0.8f, ease.EaseExponential.easeOut );
        }

        //------------------------------------
        // Fly Up effect
        //------------------------------------
        public static Tween flyUpEffectForResource( Transform parentTransform, BaseObject shadow, float finishZ )
        {
            if( parentTransform == null ) return Tween.Empty;

            Vector3 startPosition = parentTransform.position;
            // finishZ is written as z on every update from the first one, while x and y ease from
            // the parent's current world position to one unit above it.
            Vector3 finishPosition = new Vector3(startPosition.x, startPosition.y + 1, finishZ);

			float startX = parentTransform.position.x;
			float startY = parentTransform.position.y;	        
            if( shadow == null ) {
                return new Tween( 0.8f, 0f, 1f, ease.EaseExponential.easeOut,
                    value => {
                        parentTransform.position = new Vector3(
                            MathUtils.roundXdigits( startX + (finishPosition.x - startX) * value, 2),
                            MathUtils.roundXdigits( startY + (finishPosition.y - startY) * value, 2),
                            finishPosition.z );
                    }, true);
            }

            Transform shadowTransform = shadow.transform;
            Vector3 shadowPosition = shadowTransform.localPosition;
            return new Tween( 0.8f, 0f, 1f, ease.EaseExponential.easeOut,
                value => {
                    parentTransform.position = new Vector3(
                        MathUtils.roundXdigits( startX + (finishPosition.x - startX) * value, 2),
                        MathUtils.roundXdigits( startY + (finishPosition.y - startY) * value, 2),
                        finishPosition.z );

                    // The shadow's local position is offset by the opposite of the parent's world
                    // displacement: as the parent rises by d, the shadow's local position falls by
                    // d from where it started.
                    shadowTransform.localPosition = shadowPosition - (parentTransform.position - startPosition);
                }, true);
        }

		//------------------------------------
		// Fly Up effect
		//------------------------------------
		public static Tween moveLocalPositionEffect( EntityTransform tdc, bool useGameplayTime )
		{
			// Builds a 0.8 s move one unit up in the component's position through the private
			// overload, with exponential ease-out on the chosen time base.
			Vector3 localPosition = tdc.GetPosition();
			Vector3 finishLocalPosition = new Vector3(localPosition.x, localPosition.y + 1, localPosition.z);
			return moveLocalPositionEffect( tdc, finishLocalPosition, useGameplayTime, 0.8f );
		}

        //------------------------------------
        // Pulse Scale Effect
        //------------------------------------
        public static ITween pulseScaleForSelectorEntityEffect( Core.Entity entity, bool useGameplayTime )
        {   
            if( entity == null || !entity.isAlive() ) return Tween.Empty;

			EntityTransform transformDataComponent = entity.getComponent<EntityTransform>( EntityTransform.index );
			if( transformDataComponent == null ) return Tween.Empty;
			float scaleX0 = transformDataComponent.GetScaleX();
			float scaleY0 = transformDataComponent.GetScaleY();

            // Scales 1 → 1.2 → 1 times the captured scale, 0.5 s each way, and loops because the
            // chain is repeatable.
            return
                new TweenChain(
                    new ITween[] {
                        new Tween( 0.5f, 1f, 1.2f, ease.EaseQuadratic.easeInOut, ( float value ) => {
                            float scale = value;
                            transformDataComponent.SetScaleX(scaleX0 * scale);
                            transformDataComponent.SetScaleY(scaleY0 * scale);
                        }, useGameplayTime ),

                        new Tween( 0.5f, 1.2f, 1f, ease.EaseQuadratic.easeInOut, ( float value ) => {
                            float scale = value;
                            transformDataComponent.SetScaleX(scaleX0 * scale);
                            transformDataComponent.SetScaleY(scaleY0 * scale);
                        }, useGameplayTime )},
                    useGameplayTime ).repeatable( true );
        }

    //------------------------------------
    /// Pulse Scale Effect
    //------------------------------------
        public static ITween pulseScaleEffect( Core.Entity entity, bool useGameplayTime, float fromScale = 1f, float toScale = 1.2f, float cycleDuration = 1f )
        {
            if( ! EntityUtils.isEntityValid( entity ) ) return Tween.Empty;

			EntityTransform transformDataComponent = entity.getComponent<EntityTransform>( EntityTransform.index );
			if( transformDataComponent == null ) return Tween.Empty;
			float scaleX0 = transformDataComponent.GetScaleX();
			float scaleY0 = transformDataComponent.GetScaleY();

			// Each half takes cycleDuration / 2, so the default of 1 gives 0.5 s up to toScale and
			// 0.5 s back. The chain then repeats.
			return 
                new TweenChain(
                    new ITween[] {
                        new Tween( cycleDuration / 2f, fromScale, toScale, ease.EaseQuadratic.easeInOut,
                            value => {
                                float scale = value;
                                transformDataComponent.SetScaleX(scaleX0 * scale);
                                transformDataComponent.SetScaleY(scaleY0 * scale);
                            }, useGameplayTime ),

                        new Tween( cycleDuration / 2f, toScale, fromScale, ease.EaseQuadratic.easeInOut,
                            value => {
                                float scale = value;
                                transformDataComponent.SetScaleX(scaleX0 * scale);
                                transformDataComponent.SetScaleY(scaleY0 * scale);
                            }, useGameplayTime )},
                    useGameplayTime ).repeatable( true );
        } 

    //------------------------------------
    /// Pulse Scale Effect (connected to Transform)
    //------------------------------------
        public static ITween pulseScaleEffect( Transform transform, bool useGameplayTime, float fromScale = 1f, float toScale = 1.2f, float cycleDuration = 1f )
        {
            if( transform == null ) return Tween.Empty;

			// Same pulse as the entity overload but on the Transform's local scale. z keeps its
			// captured value, and the transform is checked on each update.
			Vector3 scale0 = transform.localScale;
			return 
                new TweenChain(
                    new ITween[] {
                        new Tween( cycleDuration / 2f, fromScale, toScale, ease.EaseQuadratic.easeInOut,
                            value => {
								if( transform != null ) {	
                                    float scale = value;
                                    transform.localScale = new Vector3(scale0.x * scale, scale0.y * scale, scale0.z );
								}
                            }, useGameplayTime ),

                        new Tween( cycleDuration / 2f, toScale, fromScale, ease.EaseQuadratic.easeInOut,
                            value => {
								if( transform != null ) {	
                                    float scale = value;
                                    transform.localScale = new Vector3(scale0.x * scale, scale0.y * scale, scale0.z );
								}	
                            }, useGameplayTime )},
                    useGameplayTime ).repeatable( true );
        } 

        //------------------------------------
        // Pulse Scale Effect
        //------------------------------------
        public static readonly ni.utils.str.Str str_pulseScaleForBlockerEntityEffect = ni.utils.str.Str.create( "pulseScaleForBlockerEntityEffect" );
        public static ITween pulseScaleForBlockerEntityEffect( Core.Entity entity, bool useGameplayTime )
        {   
            if( entity == null || !entity.isAlive() ) return Tween.Empty;

			EntityTransform tdc = entity.getComponent<EntityTransform>( EntityTransform.index );
			if( tdc == null ) return Tween.Empty;
			float scaleX0 = tdc.GetScaleX();
			float scaleY0 = tdc.GetScaleY();

			// A quick one-shot pulse of 1 → 1.4 → 1 times the captured scale, 0.1 s each way, not
			// repeatable.
			return
                new TweenChain(
                    new ITween[] {
                        new Tween( 0.1f, 1f, 1.4f, ease.EaseQuadratic.easeInOut, ( float value ) => {
                            float scale = value;
							tdc.SetScaleX(scaleX0 * scale);
							tdc.SetScaleY(scaleY0 * scale);
                        }, useGameplayTime ),

                        new Tween( 0.1f, 1.4f, 1f, ease.EaseQuadratic.easeInOut, ( float value ) => {
                            float scale = value;
							tdc.SetScaleX(scaleX0 * scale);
							tdc.SetScaleY(scaleY0 * scale);
                        }, useGameplayTime )},
                    useGameplayTime );
        }

        //------------------------------------
        // Pulse Scale Effect
        //------------------------------------
        public static ITween pulseScaleForClickedEntityEffect( Core.Entity entity, bool useGameplayTime )
        {   
            if( entity == null || !entity.isAlive() ) return Tween.Empty;

			EntityTransform tdc = entity.getComponent<EntityTransform>( EntityTransform.index );
			if( tdc == null ) return Tween.Empty;
			// Works on the view scale rather than the main scale, and every step writes through
			// SetViewScaleX and SetViewScaleY.
			float scaleX0 = tdc.GetViewScaleX();
			float scaleY0 = tdc.GetViewScaleY();
            float minRatio = 0.8f;
            float maxRatio = 1.1f;
            Bounds aABB = tdc.GetBaseObject().calculateMaxAABB();
            float width = aABB.max.x - aABB.min.x;
            float height = aABB.max.y - aABB.min.y;
            // Ratios depend on the larger side of the object's bounds. Sizes up to 1 keep the
            // defaults 0.8 and 1.1; a larger side s gives (s - 0.2) / s and (s + 0.1) / s, so a
            // side of 2 yields 0.9 and 1.05.
            if( width > height ) {
                if( width > 1f ) {
                    minRatio = (width - 0.2f)/width;
                    maxRatio = (width + 0.1f)/width;
                }
            } else if( height > 1f ) {
                minRatio = (height - 0.2f)/height;
                maxRatio = (height + 0.1f)/height;
            }
            // Shared by the first and last steps of the chain: the first records the component's
            // tween-anim flag, and the last uses it to decide whether to turn the flag off.
            bool oldUseTweenAnim = false;
            return
                new TweenChain(
                    new ITween[] {
                        new Tween( 0.0f, 1f, 1f, ease.EaseLinear.easeNone, ( float value ) => {
                            // This zero-length first step saves the current flag and then turns
                            // tween anim on for the pulse steps that follow.
                            oldUseTweenAnim = tdc.IsUseTweenAnim();
                            tdc.SetUseTweenAnim( true );
                        }, useGameplayTime ),

                        new Tween( 0.1f, 1f, minRatio, ease.EaseQuadratic.easeInOut, ( float value ) => {
                            float scale = value;
                            if( tdc != null ) {
                                tdc.SetViewScaleX(scaleX0 * scale);
                                tdc.SetViewScaleY(scaleY0 * scale);
                            }
                        }, useGameplayTime ),

                        new Tween( 0.2f, minRatio, maxRatio, ease.EaseQuadratic.easeInOut, ( float value ) => {
                            float scale = value;
                            if( tdc != null ) {
                                tdc.SetViewScaleX(scaleX0 * scale);
                                tdc.SetViewScaleY(scaleY0 * scale);
                            }
                        }, useGameplayTime ), 

                        new Tween( 0.1f, maxRatio, 1f, ease.EaseQuadratic.easeInOut, ( float value ) => {
                            float scale = value;
                            if( tdc != null ) {
                                tdc.SetViewScaleX(scaleX0 * scale);
                                tdc.SetViewScaleY(scaleY0 * scale);
                            }
                        }, useGameplayTime ),

                        new Tween( 0.0f, 1f, 1f, ease.EaseLinear.easeNone, ( float value ) => {
                            // Restores the flag: tween anim is switched off only if it was off
                            // before the pulse, and left on otherwise.
                            if( !oldUseTweenAnim ) {
                                tdc.SetUseTweenAnim( false );
                            }                            
                        }, useGameplayTime )},
                    useGameplayTime );
        }

        //------------------------------------
        // Pulse Brightness Effect For Indicator
        //------------------------------------
            public static ITween pulseBrightnessForSelectedMAEffect( BaseObject baseObject, bool useGameplayTime = false, float stepTime = 0.5f )
            {   
                // Brightness of the effect HSBA goes 0 → 0.4 → 0, stepTime each way, and repeats.
                // The other three components are read back each update and kept.
                return
                    new TweenChain(
                        new ITween[] {
                            new Tween( stepTime, 0f, 0.4f, ease.EaseQuadratic.easeInOut, ( float value ) => {

                                // Skips the update when the object or its rendererHolder is gone,
                                // so nothing is written to the shader then.
                                if( baseObject == null || baseObject.rendererHolder == null ) return;
                                
                                float brightness = value;

                                var hsbt = baseObject.getEffectHSBA();
                                baseObject.setEffectHSBA( new Vector4( hsbt.x, hsbt.y, brightness, hsbt.w ) );
                                baseObject.updateShader();
                                
                            }, useGameplayTime ),
                            new Tween( stepTime, 0.4f, 0f, ease.EaseQuadratic.easeInOut, ( float value ) => {

                                 if( baseObject == null || baseObject.rendererHolder == null ) return;
                                
                                float brightness = value;

                                var hsbt = baseObject.getEffectHSBA();
                                baseObject.setEffectHSBA( new Vector4( hsbt.x, hsbt.y, brightness, hsbt.w ) );
                                baseObject.updateShader();
                            }, useGameplayTime )
                        },
                        useGameplayTime ).repeatable( true );
            }

    //------------------------------------
    // Bounce Scale Effect
    //------------------------------------
        private static float bounceDelta = 0.1f;
        /// <summary>
        /// Shared static settings. bounceDuration is read only when a tween is built, but
        /// bounceDelta is also read inside the callbacks, so changing it alters bounce tweens that
        /// are already running.
        /// </summary>
        private static float bounceDuration = 1.5f;
        public static ITween bounceScaleEffect( Core.Entity entity, bool useGameplayTime )
        {   
            if( entity == null || !entity.isAlive() ) return Tween.Empty;

            EntityTransform tdc = entity.getComponent<EntityTransform>( EntityTransform.index );
            if( tdc == null ) return Tween.Empty;
            float scaleX0 = tdc.GetScaleX();
            float scaleY0 = tdc.GetScaleY();
            float downScaleX = scaleX0 - bounceDelta;
            float downScaleY = scaleY0 - bounceDelta;
            float upScaleX = scaleX0 + bounceDelta;
            float upScaleY = scaleY0 + bounceDelta;

            // With the default 1.5 s, the three steps take 0.375, 0.75 and 0.375 s. x widens by
            // 0.1 while y shrinks, then the two swap to the opposite extremes, then both return to
            // the captured scale so the loop restarts from rest.
            return
                new TweenChain(
                    new ITween[] {
                        new Tween( bounceDuration * 0.25f, 0, 1.0f, ease.EaseQuadratic.easeInOut, ( float value ) => {
                            float delta = value;
                            if( tdc != null ) {
                                tdc.SetScaleX(scaleX0 + bounceDelta * delta);
                                tdc.SetScaleY(scaleY0 - bounceDelta * delta);
                            }
                        }, useGameplayTime ),

                        new Tween( bounceDuration * 0.5f, 0, 1.0f, ease.EaseQuadratic.easeInOut, ( float value ) => {
                            float delta = value;
                            if( tdc != null ) {
                                tdc.SetScaleX(upScaleX - 2f * bounceDelta * delta);
                                tdc.SetScaleY(downScaleY + 2f * bounceDelta * delta);
                            }
                        }, useGameplayTime ), 

                        new Tween( bounceDuration * 0.25f, 0, 1.0f, ease.EaseQuadratic.easeInOut, ( float value ) => {
                            float delta = value;
                            if( tdc != null ) {
                                tdc.SetScaleX(downScaleX + bounceDelta * delta);
                                tdc.SetScaleY(upScaleY - bounceDelta * delta);
                            }
                        }, useGameplayTime )},
                    useGameplayTime ).repeatable( true );
        }

    //------------------------------------
	/// Radar effect
    //------------------------------------
        public static ITween activateRadarTween( Core.Entity entity )
        {
            // Reuses the tween stored under str_radarTween on the entity, creating and storing one
            // only when none is found.
            ITween tween = utils.EntityUtils.getTweenFromTweenComponent( entity, str_radarTween );
	    	if( tween == null ) {
                tween = radarTween( entity );
	            ni.utils.EntityUtils.addTweenToTweenComponent( entity, str_radarTween, tween, true );	    		
	    	}
	    			
	        // Rewound before every start, so a reused tween runs again from its beginning.
	        tween.rewind();
	        TweenEngine.addTween( tween );

            return tween;
        }
        //------------------------------------
        private static readonly Str str_radarTween = Str.create("radarTween");
        //------------------------------------
        private static ITween radarTween( Core.Entity radar )
        {
            // A dead or missing entity gives Tween.Empty, which activateRadarTween then stores and
            // starts like any other tween.
            if( radar == null || !radar.isAlive() ) return Tween.Empty;

            EntityTransform radarTdc = radar.getComponent<EntityTransform>( EntityTransform.index );
			// Frame pivot and view deform are switched on when the tween is built, before any
			// rotation update runs.
			radarTdc.SetUseFramePivot(true);
			radarTdc.SetUseViewDeform(true);

			// The view angle runs linearly from 360 down to 0 over 2 s of real time, so the sweep
			// goes in decreasing angle, and it repeats.
			ITween tween = 
				new Tween( 2f, 360, 0, ease.EaseLinear.easeNone,
						value => {
							float scale = value;
                            radarTdc.SetViewAngle(scale);
						}, false);
			tween.repeatable( true );
			return tween;		}
    }
}
